/*
 * Walks a player through linking an existing account on start. A true/false confirm opens either
 * the merge panel or the reset-password panel through its two callbacks. The mergeAccount panel's
 * two fields feed the merge request and later the sign-in. The resetPassword panel's two fields
 * are checked with User.CheckChangePassword against the stored password. Both successful paths end
 * in DoSignIn, which signs in and loads the hexagon map scene. Giving up the merge falls back to
 * the reset-password path, and failures show a tip.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class AccountMerge : MonoBehaviour {
    [SerializeField]
    private AccountMergeData mergeAccount = default;
    [SerializeField]
    private AccountMergeData resetPassword = default;

    private void Start() {
        ConfirmAccountMerge();
    }

    private void ConfirmAccountMerge() {
        Singleton<ModalFactory>.Instance.ShowConfirm(
            Modal.ConfirmType.TrueFalse,
            ScriptLocalization.Get("AccountMerge/Tip/LinkExistedAccount"),
            LinkPaGamOAccount,
            ShowResetPasswordModal
            );
    }

    private async void LinkPaGamOAccount() {
        var title = ScriptLocalization.Get("AccountMerge/Title/FillInOriginalAccountPwd");
        // Binds SubmitAccountMerge to the panel's positive button and GiveUpMerge to its negative
        // button, replacing any earlier listeners.
        mergeAccount.InitPanel(title, SubmitAccountMerge, GiveUpMerge);
    }

    private void ShowResetPasswordModal() {
        var title = ScriptLocalization.Get("AccountMerge/Title/ResetPassword");
        resetPassword.InitPanel(title, ResetPassword);
    }

    private async void SubmitAccountMerge() {
        try {
            // Both fields are read again in MergeSuccess for the sign-in, so their text must still
            // be there after the panel closes.
            await Singleton<UserManager>.Instance.MergeItTeacherAccount(
                mergeAccount.inputField1.text,
                mergeAccount.inputField2.text
            );
            MergeSuccess();
        } catch (System.Exception error) {
            // Only the exception message is passed on, and HandleMergeException maps known codes
            // in it to localized text.
            HandleMergeException(error.Message);
        }
    }

    private void GiveUpMerge() {
        mergeAccount.ClosePanel();
        ShowResetPasswordModal();
    }

    private void MergeSuccess() {
        // ClosePanel only deactivates the panel, so the fields still hold the credentials that the
        // tip callback reads below.
        mergeAccount.ClosePanel();
        Singleton<ModalFactory>.Instance.ShowTip(
            ScriptLocalization.Get("AccountMerge/Tip/MergeSuccess"),
            () => {
                Singleton<AnalyticsManager>.Instance.Log(
                    Valderix.AnalyticsEvents.SignInEvents.MergeAccountSuccess()
                );
                DoSignIn(
                    mergeAccount.inputField1.text,
                    mergeAccount.inputField2.text
                );
            }
        );
    }

    /// <summary>
    /// Stores the credentials on the provider, shows a loading modal, switches to the newest course
    /// and then signs in. On any failure it hides the loading modal, shows the error and stays in
    /// the current scene. On success it changes scene without hiding the modal here.
    /// </summary>
    private async static void DoSignIn(string username, string password) {
        var provider = Singleton<AccountProviderManager>.Instance.providerPaGamO;
        provider.SetUserInfo(username, password, "");
        Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, "", ModalFactory.HasProgress.No);
        try {
            await Singleton<CourseManager>.Instance.SwitchToNewestCourse();
            await Singleton<AccountProviderManager>.Instance.SignIn(provider);
        } catch (System.Exception err) {
            Singleton<ModalFactory>.Instance.HideLoadingModal();
            Singleton<ModalFactory>.Instance.ShowTip(err.Message);
            return;
        }
        ScenesController.ToScenes(ScenesController.ScenesHexagonMap, isReloadScene: false);
    }

    private async void ResetPassword() {
        // Returns string.Empty when the entries are acceptable; otherwise the message is shown and
        // the panel stays open for another try.
        var errMessage = User.CheckChangePassword(
            PreferenceManager.Password,
            resetPassword.inputField1.text,
            resetPassword.inputField2.text
        );
        if (errMessage == string.Empty) {
            Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, "", ModalFactory.HasProgress.No);
            // The panel is closed before the request, so the failure tip's callback reopens it
            // through ShowResetPasswordModal.
            resetPassword.ClosePanel();
            try {
                await Singleton<UserManager>.Instance.DoChangePassword(
                    PreferenceManager.Password,
                    resetPassword.inputField1.text
                    );
                ActivateItTeacherAccountSuccess();
            } catch (System.Exception err) {
                Singleton<ModalFactory>.Instance.HideLoadingModal();
                Singleton<ModalFactory>.Instance.ShowTip(
                    ScriptLocalization.Get("MainMenu/Setting/ChangePasswordFailed") + "\n" + err.Message,
                    ShowResetPasswordModal
                    );
            }
        } else {
            Singleton<ModalFactory>.Instance.ShowTip(errMessage);
        }
    }

    private void ActivateItTeacherAccountSuccess() {
        Singleton<ModalFactory>.Instance.HideLoadingModal();
        // The stored password is the lowercased first field, and DoSignIn then signs in with the
        // stored account and this lowercased value.
        PreferenceManager.Password = resetPassword.inputField1.text.ToLower();
        Singleton<AnalyticsManager>.Instance.Log(
                 Valderix.AnalyticsEvents.SignInEvents.ActivateItTeacherAccountSuccess()
                );
        Singleton<ModalFactory>.Instance
        .ShowTip(ScriptLocalization.Get("MainMenu/Setting/ChangePasswordSuccess"), () => {
            DoSignIn(PreferenceManager.Account, PreferenceManager.Password);
        });
    }

    private void HandleMergeException(string errMsg) {

        // The failure is logged before the message is mapped, and the merge panel stays open so
        // the player can retry.
        Singleton<AnalyticsManager>.Instance.Log(
            Valderix.AnalyticsEvents.SignInEvents.MergeAccountFailed()
        );

        string message = "";
        // Only the exact codes "INVALID_PARAMETER" and "CANT_MERGE" get their own text; any other
        // message, including non-server errors, falls to the data-incorrect text.
        switch (errMsg) {
            case "INVALID_PARAMETER":
                message = ScriptLocalization.Get("AccountMerge/Error/InvalidParams");
                break;
            case "CANT_MERGE":
                message = ScriptLocalization.Get("AccountMerge/Error/CantMerge");
                break;
            default:
                message = ScriptLocalization.Get("AccountMerge/Error/DataIncorrect");
                break;
        }
        Singleton<ModalFactory>.Instance.ShowMessage(
            message,
            TMPro.TextAlignmentOptions.Center
        );
    }
}
