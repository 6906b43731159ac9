/*
 * A popup for joining a class by class code and, if the current course needs one, a seat number.
 * The panel hides itself on Start. ShowPanel sets the seat-number fields and background for the
 * course and then plays a scale bounce. Confirm sends a JoinGroup POST while a loading modal is
 * shown. Success shows a tip whose confirm callback refreshes the parent UserInfoPanel's classes
 * and hides the panel. Failure maps known server error keys to localised messages.
 */
using System.Collections.Generic;
using BestHTTP;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class JoinClassPanel : MonoBehaviour
{
    const float ScaleTimeInSeconds = 0.2f;

    const string WrongClassCodeKey = "WRONG_CLASSCODE_MESSAGE";
    const string WrongSeatNumberKey = "WRONG_SEAT_NUMBER";
    const string AlreadyJoinedKey = "YOU_HAD_JOINED_CLASS";
    const string WrongClassCode = "Map/UserInfo/Info/Class/WrongClassCode";
    const string WrongSeatNumber = "Map/UserInfo/Info/Class/WrongSeatNumber";
    const string AlreadyJoined = "Map/UserInfo/Info/Class/ClassAlreadyJoined";

    /// <summary>
    /// Keys are exception messages returned by the server. Values are localisation terms; the
    /// WrongClassCode term is also used for an empty class code.
    /// </summary>
    static readonly Dictionary<string, string> ErrorMessages = new Dictionary<string, string>
    {
        {WrongClassCodeKey, WrongClassCode},
        {WrongSeatNumberKey, WrongSeatNumber},
        {AlreadyJoinedKey, AlreadyJoined}
    };

    public Button btnBack;
    public Button btnConfirm;
    public InputField ifClassCode;
    public InputField ifSeatNumber;
    public GameObject frameJoinClass;
    public Image imgBackground;
    public Text txtSeatNumber;

    public Sprite spriteWithSeatCode;
    public Sprite spriteWithoutSeatCode;

    UserInfoPanel _userInfoPanel;

    public async void ShowPanel()
    {
        gameObject.SetActive(true);
        AdjustSeatNumberVisibility();
        await Singleton<EffectUtil>.Instance.ScaleBounce(frameJoinClass, ScaleTimeInSeconds);
    }

    void Start()
    {
        // The parent UserInfoPanel is found once here and later used to reload classes after a
        // successful join.
        _userInfoPanel = GetComponentInParent<UserInfoPanel>();
        AddListeners();
        // Hiding on Start also clears both input fields.
        HidePanel();
    }

    void AdjustSeatNumberVisibility()
    {
        // The current course's config decides whether the seat-number label, field and matching
        // background sprite are used.
        var isNeedSeatNumber = Singleton<CourseManager>.Instance.CurrentCourse.parameter.Config.IsNeedSeatNumber;
        txtSeatNumber.gameObject.SetActive(isNeedSeatNumber);
        ifSeatNumber.gameObject.SetActive(isNeedSeatNumber);
        imgBackground.sprite = isNeedSeatNumber ? spriteWithSeatCode : spriteWithoutSeatCode;
    }

    async void HidePanel()
    {
        // The inputs are cleared before the shrink animation. Any exception is swallowed, so a
        // failed animation can leave the panel active.
        try
        {
            ifClassCode.text = "";
            ifSeatNumber.text = "";
            await Singleton<EffectUtil>.Instance.Scale(frameJoinClass, ScaleTimeInSeconds, false);
            gameObject.SetActive(false);
        }
        catch
        {
        }
    }

    void AddListeners()
    {
        if (btnBack != null)
            btnBack.onClick.AddListener(HidePanel);
        if (btnConfirm != null)
            btnConfirm.onClick.AddListener(DoAddClass);
    }

    async void DoAddClass()
    {
        // A blank or whitespace-only class code shows the wrong-code tip without any request.
        if (ifClassCode.text.Trim() == "")
        {
            Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get(WrongClassCode), null, null);
            return;
        }

        try
        {
            Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes);
            var request = APIGameCharacter.JoinGroup(ifClassCode.text.Trim(), ifSeatNumber.text.Trim());
            // A failed request is expected to throw, which sends control to the catch block with
            // the server's error text as the message.
            await Singleton<RequestManager>.Instance.DoQueryAsync(request, HTTPMethods.Post);
            Singleton<AnalyticsManager>.Instance.Log(Valderix.AnalyticsEvents.UserInfoEvents.JoinClassSuccess());
            Singleton<ModalFactory>.Instance.HideLoadingModal();

            Singleton<ModalFactory>.Instance.ShowTip(
                ScriptLocalization.Get("Map/UserInfo/Info/Class/ClassJoined"), () =>
                {
                    // The refresh and the hide run only when the user confirms the success tip.
                    RefreshClasses();
                    HidePanel();
                }, null);
        }
        catch (System.Exception e)
        {
            Singleton<AnalyticsManager>.Instance.Log(Valderix.AnalyticsEvents.UserInfoEvents.JoinClassFailure());
            Singleton<ModalFactory>.Instance.HideLoadingModal();

            // For unknown keys message stays null, so the raw exception message is shown
            // unlocalised.
            ErrorMessages.TryGetValue(e.Message, out var message);
            Singleton<ModalFactory>.Instance.ShowTip(
                string.IsNullOrEmpty(message)
                    ? e.Message
                    : ScriptLocalization.Get(message),
                null, null);
        }
    }

    async void RefreshClasses()
    {
        // Async void, so the caller does not wait for the reload to finish.
        await _userInfoPanel.GetClassesFromServer();
    }
}
