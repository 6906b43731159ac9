/*
 * Singleton front end that finds a Modal by GameObject name in the inspector-assigned modals array
 * and forwards show and hide requests to it. Most public methods wrap the lookup and the call in
 * try/catch. As a result, a missing modal (GetModal returns null) surfaces as a logged exception
 * rather than one thrown to the caller, and ShowError falls back to a tip. The confirm overloads
 * turn loose positive/negative arguments into left/right config objects, with right driving the
 * modal's positive button and left its negative one. Loading-progress modals are chosen per scene
 * by prefixing the name.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class ModalFactory : Singleton<ModalFactory>
{
    public enum HasBackground
    {
        Yes,
        No
    }

    public enum HasProgress
    {
        Yes,
        No
    }

    /// <summary>
    /// Names looked up here include "ModalTip", "ModalConfirm", "ModalError" and "ModalLoading".
    /// When two modals share a name, the first in the array wins.
    /// </summary>
    public Modal[] modals;

    public void ShowRewardTip(Monster reward, string getRewardMessage, UnityAction action = null, string btnText = null, TextAlignmentOptions messageAlignment = TextAlignmentOptions.Center)
    {
        try
        {
            // A missing modal leaves this null, so the next line throws and the catch logs it.
            var modal = GetModal("ModalRewardTip");
            modal.ShowRewardTip(reward, getRewardMessage, action, btnText, messageAlignment);
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }

    public void ShowTip(string message, UnityAction action = null, string btnText = null, TextAlignmentOptions messageAlignment = TextAlignmentOptions.TopLeft)
    {
        try
        {
            // The call is forwarded unchanged, including the TopLeft default alignment.
            var modal = GetModal("ModalTip");
            modal.ShowTip(message, action, btnText, messageAlignment);
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }

    /// <summary>
    /// 顯示確認視窗
    /// </summary>
    /// <param name="type">確認視窗的類型：False Ture | NO yes</param>
    /// <param name="message">文字</param>
    /// <param name="leftButtonConfig">左邊按鈕的action、button text、color code</param>
    /// <param name="rightButtonConfig">右邊按鈕的action、button text、color code</param>
    /// <param name="alignment">文字排版</param>
    public void ShowConfirm(Modal.ConfirmType type, string message, ModalButtonSimpleConfig leftButtonConfig, ModalButtonSimpleConfig rightButtonConfig, TextAlignmentOptions alignment = TextAlignmentOptions.Center)
    {
        try
        {
            // The right config feeds every positive argument (action, text, auto-close) and the
            // left config every negative one. Colors are applied through each button's
            // CommonButton after the modal is set up.
            var modal = GetModal("ModalConfirm");
            modal.ShowConfirm(type, message, rightButtonConfig.ButtonAction, leftButtonConfig.ButtonAction, rightButtonConfig.ButtonText, leftButtonConfig.ButtonText, alignment, rightButtonConfig.IsAutoClose, leftButtonConfig.IsAutoClose);
            modal.btnPositive.GetComponent<CommonButton>().SetBgColor(rightButtonConfig.ColorHex, true);
            modal.btnNegative.GetComponent<CommonButton>().SetBgColor(leftButtonConfig.ColorHex, true);
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }

    /// <summary>
    /// 含理解了確認的確認視窗
    /// </summary>
    /// <param name="type">確認視窗的類型：False Ture | NO yes</param>
    /// <param name="message">文字</param>
    /// <param name="leftButtonConfig">左邊按鈕的action、button text、color code</param>
    /// <param name="rightButtonConfig">右邊按鈕的action、button text、color code</param>
    /// <param name="alignment">文字排版</param>
    public void ShowConfirm(Modal.ConfirmType type, string message, ModalButtonUnderstoodConfig leftButtonConfig, ModalButtonUnderstoodConfig rightButtonConfig, TextAlignmentOptions alignment = TextAlignmentOptions.Center)
    {
        try
        {
            // Same left/right to negative/positive mapping as the plain overload, but the actions
            // take the understood-toggle state.
            var modal = GetModal("ModalConfirm");
            modal.ShowConfirmWithUnderstoodCheck(type, message, rightButtonConfig.ButtonUnderstoodAction, leftButtonConfig.ButtonUnderstoodAction, rightButtonConfig.ButtonText, leftButtonConfig.ButtonText, alignment, rightButtonConfig.IsAutoClose, leftButtonConfig.IsAutoClose);
            modal.btnPositive.GetComponent<CommonButton>().SetBgColor(rightButtonConfig.ColorHex, true);
            modal.btnNegative.GetComponent<CommonButton>().SetBgColor(leftButtonConfig.ColorHex, true);
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }

    /// <summary>
    /// 顯示確認視窗
    /// </summary>
    /// <param name="type">確認視窗的類型：False Ture | NO yes</param>
    /// <param name="message">文字</param>
    /// <param name="positiveAction">positive按鈕的event 為positive故不會夾帶是否已經知道內容訊息</param>
    /// <param name="negativeAction">negative按鈕的event 為negative故不會夾帶是否已經知道內容訊息</param>
    /// <param name="positiveText">positive按鈕的文字 沒輸入時只有type 優先使用</param>
    /// <param name="negativeText">negative按鈕的文字 沒輸入時只有type 優先使用</param>
    /// <param name="alignment">文字排版</param>
    /// <param name="positiveColor">positive按鈕顏色 沒輸入時採用默認色碼</param>
    /// <param name="negativeColor">negative按鈕顏色 沒輸入時採用默認色碼</param>
    /// <param name="positiveAutoClose">positive按鈕是否自動關閉視窗</param>
    /// <param name="negativeAutoClose">negative按鈕是否自動關閉視窗</param>
    public void ShowConfirm(Modal.ConfirmType type, string message, UnityAction positiveAction, UnityAction negativeAction = null, string positiveText = null, string negativeText = null, TextAlignmentOptions alignment = TextAlignmentOptions.Center, string positiveColor = "#5ADB00", string negativeColor = "#FF4D00", bool positiveAutoClose = true, bool negativeAutoClose = true)
    {
        // The negative arguments become the left config and the positive ones the right config.
        // The overload above maps them back, so each argument reaches the button of the same role.
        ShowConfirm(type, message, new ModalButtonSimpleConfig
        {
            ButtonText = negativeText,
            ColorHex = negativeColor,
            ButtonAction = negativeAction,
            IsAutoClose = negativeAutoClose
        }, new ModalButtonSimpleConfig
        {
            ButtonText = positiveText,
            ColorHex = positiveColor,
            ButtonAction = positiveAction,
            IsAutoClose = positiveAutoClose
        }, alignment);
    }

    /// <summary>
    /// 顯示確認視窗 含理解了確認選項
    /// </summary>
    /// <param name="type">確認視窗的類型：False Ture | NO yes</param>
    /// <param name="message">文字</param>
    /// <param name="positiveAction">positive按鈕的event</param>
    /// <param name="negativeAction">negative按鈕的event</param>
    /// <param name="positiveText">positive按鈕的文字 沒輸入時只有type 優先使用</param>
    /// <param name="negativeText">negative按鈕的文字 沒輸入時只有type 優先使用</param>
    /// <param name="alignment">文字排版</param>
    /// <param name="positiveColor">positive按鈕顏色 沒輸入時採用默認色碼</param>
    /// <param name="negativeColor">negative按鈕顏色 沒輸入時採用默認色碼</param>
    /// <param name="positiveAutoClose">positive按鈕是否自動關閉視窗</param>
    /// <param name="negativeAutoClose">negative按鈕是否自動關閉視窗</param>
    public void ShowConfirmWithUnderstoodCheck(Modal.ConfirmType type, string message, UnityAction<bool> positiveAction, UnityAction<bool> negativeAction, string positiveText = null, string negativeText = null, TextAlignmentOptions alignment = TextAlignmentOptions.Center, string positiveColor = "#5ADB00", string negativeColor = "#FF4D00", bool positiveAutoClose = true, bool negativeAutoClose = true)
    {
        // Packs the arguments as the plain overload does, then routes them to the understood
        // overload so the modal shows its toggle.
        ShowConfirm(type, message, new ModalButtonUnderstoodConfig
        {
            ButtonText = negativeText,
            ColorHex = negativeColor,
            ButtonUnderstoodAction = negativeAction,
            IsAutoClose = negativeAutoClose
        }, new ModalButtonUnderstoodConfig
        {
            ButtonText = positiveText,
            ColorHex = positiveColor,
            ButtonUnderstoodAction = positiveAction,
            IsAutoClose = positiveAutoClose
        }, alignment);
    }

    /// <summary>
    /// 單一確認視窗
    /// </summary>
    public void ShowMessage(string message, TextAlignmentOptions alignment = TextAlignmentOptions.Center)
    {
        try
        {
            // The modal fades out and closes by itself after about 3 s.
            var modal = GetModal("ModalMessage");
            modal.ShowMessage(message, alignment);
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }

    /// <summary>
    /// 錯誤視窗
    /// </summary>
    public void ShowError(string message, UnityAction retryAction, TextAlignmentOptions alignment = TextAlignmentOptions.Center)
    {
        try
        {
            // ModalError's negative button also triggers GameController.ForceQuitGame.
            var modal = GetModal("ModalError");
            modal.ShowError(message, retryAction, alignment);
        }
        catch (Exception e)
        {
            // Logged at info level. The same message is then shown in the tip modal with
            // retryAction as its OK action, which runs before that tip closes.
            Debug.Log(e.ToString());
            ShowTip(message, retryAction);
        }
    }

    #region Loading有轉轉圈的阻擋畫面        

    public void ShowLoadingModal(ModalFactory.HasBackground hasBackground = ModalFactory.HasBackground.Yes, string msg = "", ModalFactory.HasProgress hasProgress = ModalFactory.HasProgress.No, float progress = 1f)
    {
        try
        {
            // An empty msg uses the localized "Global/Loading". With HasProgress.Yes and progress
            // 0.456 the suffix is "45%". The cast truncates, so 0.999 gives "99%", and no
            // separator is inserted.
            string text = String.IsNullOrEmpty(msg) ? I2.Loc.ScriptLocalization.Get("Global/Loading"): msg;
            if (hasProgress == ModalFactory.HasProgress.Yes)
            {
                text += (int)(progress * 100) + "%";
            }

            Modal modal = GetModal("ModalLoading");
            // The text is written before ShowLoadingModal, which returns early without showing if
            // "ModalBackground" is missing.
            modal.GetTextMessage().text = text;
            modal.ShowLoadingModal(hasBackground, hasProgress, progress);
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }

    public void HideLoadingModal()
    {
        try
        {
            Modal modal = GetModal("ModalLoading");
            modal.HideLoadingModal();
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }

    #endregion

    #region Loading有Progress的阻擋畫面   

    public LoadingProgress ShowLoadingProgressModal()
    {
        try
        {
            // With scene "HexagonMap" this looks up "HexModalLoadingProgress". On any unlisted
            // scene it looks up just "ModalLoadingProgress".
            Modal modal = GetModal(GetModalFirstName() + "ModalLoadingProgress");
            return modal.ShowLoadingProgressModal();
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
            return null;
        }
    }
    /// <summary>
    /// Closes every modal in the array with the given delay choice. A null array does nothing.
    /// </summary>
    public void HideAllModals(bool isDelay = true)
    {
        if (modals == null)
        {
            return;
        }
        foreach(Modal modal in modals)
        {
            modal.Close(isDelay);
        }
    }
    public void HideLoadingProgressModal(bool isNeedToResetProgressBar = true)
    {
        try
        {
            // The name is resolved the same way as in ShowLoadingProgressModal, so the same modal
            // is hidden only while the scene has not changed.
            Modal modal = GetModal(GetModalFirstName() + "ModalLoadingProgress");
            modal.HideLoadingProgressModal(isNeedToResetProgressBar);
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }

    /// <summary>
    /// "SignIn" and "SignUp" share the "Signinup" prefix. Any other scene gets an empty string.
    /// </summary>
    private string GetModalFirstName()
    {
        string firstName = string.Empty;
        switch (ScenesController.CurrentScene)
        {
            case "HexagonMap":
                firstName = "Hex";
                break;                
            case "SignIn":
            case "SignUp":
                firstName = "Signinup";
                break;
        }
        return firstName;
    }
    #endregion
    
    /// <summary>
    /// Matches names exactly. Returns null when modals is null or nothing matches.
    /// </summary>
    private Modal GetModal(string n)
    {
        return modals?.FirstOrDefault(modal => modal.name == n);
    }

    /// <summary>
    /// 單按鈕確認視窗的配置基底類
    /// </summary>
    public abstract class ModalButtonConfig
    {
        /// <summary>
        /// A null ButtonText makes the modal use the confirm type's localized default.
        /// </summary>
        public string ButtonText { get; set; }
        public string ColorHex { get; set; }
        /// <summary>
        /// When true, the modal adds a close listener after the button's action.
        /// </summary>
        public bool IsAutoClose { get; set; }
    }
    
    /// <summary>
    /// 單按鈕確認視窗的配置
    /// </summary>
    public class ModalButtonSimpleConfig : ModalButtonConfig
    {
        /// <summary>
        /// Ends up as the modal button's listener, added only when non-null.
        /// </summary>
        public UnityAction ButtonAction { get; set; }
    }
    
    /// <summary>
    /// 單按鈕確認視窗的配置
    /// </summary>
    public class ModalButtonUnderstoodConfig : ModalButtonConfig
    {
        /// <summary>
        /// Receives the understood toggle's state at the moment of the click.
        /// </summary>
        public UnityAction<bool> ButtonUnderstoodAction { get; set; }
    }
}
