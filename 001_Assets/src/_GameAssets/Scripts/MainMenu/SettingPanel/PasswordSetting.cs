/*
 * Runs the password tab of the settings panel: tab buttons, a change-password submit and linked
 * show-password toggles. Submit first checks the three fields locally through
 * User.CheckChangePassword. Only if they pass does it call UserManager behind a loading modal.
 * Success stores the new password in PreferenceManager and clears the fields; a thrown error or a
 * failed check is shown as a tip.
 */
using Valderix;
using AnalyticsEvents = Valderix.AnalyticsEvents;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PasswordSetting : MonoBehaviour
{
    public Button btnGameTab;
    public Button btnAccountTab;
    public Button btnPasswordSubmit;
    public SettingPanel setting;
    public PasswordValidateInputField inputOldPassword;
    public PasswordValidateInputField inputPassword;
    public PasswordValidateInputField inputPasswordAgain;


    void Start()
    {
        btnGameTab.onClick.AddListener(() =>
        {
            Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.SettingsEvents.ClickPanelSound());
            setting.ChangeToPanel(SettingPanel.Tabs.Game);
        });
        btnAccountTab.onClick.AddListener(() =>
        {
            Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.SettingsEvents.ClickPanelLanguage());
            setting.ChangeToPanel(SettingPanel.Tabs.Account);
        });
        btnPasswordSubmit.onClick.AddListener(async () =>
        {
            Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.SettingsEvents.ClickPasswordOk());
            
            // An empty string means the three inputs passed; any other value is the message to
            // show.
            var check = User.CheckChangePassword(inputOldPassword.text, inputPassword.text, inputPasswordAgain.text);
            if (check == string.Empty)
            {
                Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, "",
                    ModalFactory.HasProgress.No, 1);

                try
                {
                    // The modal is hidden on both the success path and the exception path, after
                    // the await returns or throws.
                    await Singleton<UserManager>.Instance.DoChangePassword(inputOldPassword.text, inputPassword.text);
                    Singleton<ModalFactory>.Instance.HideLoadingModal();

                    //save new password
                    PreferenceManager.Password = inputPassword.text.ToLower();
                    Singleton<ModalFactory>.Instance.ShowTip(
                        ScriptLocalization.Get("MainMenu/Setting/ChangePasswordSuccess"), null, null, TextAlignmentOptions.TopLeft);
                    // Fields are cleared only on success, so a failed attempt keeps what was
                    // typed.
                    inputOldPassword.text = string.Empty;
                    inputPassword.text = string.Empty;
                    inputPasswordAgain.text = string.Empty;

                    Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.SettingsEvents.ChangePasswordSuccess());
                }
                catch (System.Exception e)
                {
                    Singleton<ModalFactory>.Instance.HideLoadingModal();
                    // The localized failure text is followed, on a new line, by the exception's
                    // own message.
                    Singleton<ModalFactory>.Instance.ShowTip(
                        ScriptLocalization.Get("MainMenu/Setting/ChangePasswordFailed") + "\n" + e.Message, null, null,
                        TextAlignmentOptions.TopLeft);
                }
            }
            else
            {
                // When the check fails, only the check's message is shown and no server call is
                // made.
                Singleton<ModalFactory>.Instance.HideLoadingModal();
                Singleton<ModalFactory>.Instance.ShowTip(check, null, null, TextAlignmentOptions.TopLeft);
            }
        });

        // Each field's see-password toggle sets the other two fields to the same visibility, so
        // all three show or hide together.
        inputOldPassword.AddOnSeePasswordToggledListener(isOn =>
            ToggleSeePassword(new[] { inputPassword, inputPasswordAgain }, isOn));
        inputPassword.AddOnSeePasswordToggledListener(isOn =>
            ToggleSeePassword(new[] { inputOldPassword, inputPasswordAgain }, isOn));
        inputPasswordAgain.AddOnSeePasswordToggledListener(isOn =>
            ToggleSeePassword(new[] { inputOldPassword, inputPassword }, isOn));
    }

    /// <summary>
    /// Applies isOn only to the fields passed in; the field whose toggle fired is not in the list.
    /// </summary>
    private static void ToggleSeePassword(System.Collections.Generic.IEnumerable<PasswordValidateInputField> otherInputFields, bool isOn)
    {
        foreach (var otherInputField in otherInputFields)
        {
            otherInputField.SetPasswordVisible(isOn);
        }
    }
}
