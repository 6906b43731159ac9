/*
 * Runs the sign-in screen, which switches between a general and a group login form through two
 * tabs. Start sets the general state and wires the buttons, and both login buttons call
 * LoginAction. LoginAction checks the active form's fields and sets the region. It then passes the
 * trimmed input to the account provider, signs in and loads the HexagonMap scene. Failures go
 * through HandleSignInError, which shows group-form server errors inline through ShowErrorMessage
 * and reports everything else as a modal tip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valderix.Exceptions;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SignInPanel : MonoBehaviour
{
    /// <summary>
    /// Error code that ShowErrorMessage maps to the incorrect-group-ID text; any other non-empty
    /// code gets the account-or-password text.
    /// </summary>
    private const string ErrorGroupId = "SIGNIN04";

    private enum LoginFieldState{
        General,Group
    }

    [SerializeField]
    private SignIn signInData;
    [SerializeField]
    private List<InputField> groupInputList = new List<InputField>();
    [SerializeField]
    private List<InputField> generalInputList = new List<InputField>();

    [SerializeField]
    private ValderixButton btnGeneralLoginTab, btnGroupLoginTab;

    [SerializeField]
    private Button btnGroupLogin, btnGeneralLogin;

    [SerializeField]
    private GameObject generalPanel, groupPanel;

    [SerializeField]
    private GameObject errorMessage;

    /// <summary>
    /// Chooses which input list LoginAction checks and reads, and how errors are shown; Start sets
    /// it to General and only ChangeLoginFieldState changes it.
    /// </summary>
    private LoginFieldState _currentTableState;


    private void Start()
    {
        _currentTableState = LoginFieldState.General;
        AddEvent();
    }

    private void AddEvent()
    {
        // Both tabs share one handler, which picks the state by comparing the clicked tab's name
        // with the general tab's name.
        btnGeneralLoginTab.button.onClick.AddListener(() => { ChangeLoginFieldState(btnGeneralLoginTab.gameObject); });
        btnGroupLoginTab.button.onClick.AddListener(() => { ChangeLoginFieldState(btnGroupLoginTab.gameObject); });

        btnGroupLogin.onClick.AddListener(LoginAction);
        btnGeneralLogin.onClick.AddListener(LoginAction);
    }

    private async void LoginAction()
    {
        // The general form reports an empty or whitespace-only field through a modal tip, the
        // group form through the inline error text; either way nothing is sent.
        var inputFieldEmpty = IsInputFieldEmpty(_currentTableState == LoginFieldState.General
            ? generalInputList
            : groupInputList);

        if (inputFieldEmpty)
        {
            var tip = ScriptLocalization.Get("SignIn/Tip/FieldEmpty");
            if (_currentTableState == LoginFieldState.General)
            {
                Singleton<ModalFactory>.Instance.ShowTip(tip, null, null, TextAlignmentOptions.TopLeft);
            }
            else
            {
                ShowErrorMessage(null, tip);
            }
            return;
        }

        // A stored region of "Unknown" is replaced by the region from signInData; any other stored
        // value is kept.
        PreferenceManager.Region = PreferenceManager.Region == "Unknown" ? signInData.regionData : PreferenceManager.Region;

        var provider = Singleton<AccountProviderManager>.Instance.providerPaGamO;
        if (_currentTableState == LoginFieldState.Group)
        {
            // Group form: fields 1 and 2 become the first two arguments and field 0 the third; the
            // general form passes an empty string as the third.
            provider.SetUserInfo(groupInputList[1].text.Trim(),
                groupInputList[2].text.Trim(),
                groupInputList[0].text.Trim());
        }
        else
        {
            provider.SetUserInfo(generalInputList[0].text.Trim(),
                generalInputList[1].text.Trim(),
                "");
        }

        // This method hides the loading modal only on failure; on success it stays up while the
        // HexagonMap scene loads.
        Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, "", ModalFactory.HasProgress.No, 1);
        try
        {
            await Singleton<AccountProviderManager>.Instance.SignIn(provider);
            await ScenesController.ToScenes("HexagonMap", false);
        }
        catch (Exception e)
        {
            HandleSignInError(e);
            Singleton<ModalFactory>.Instance.HideLoadingModal();
        }
    }

    /// <summary>
    /// True if any field trims to empty; an empty list yields false.
    /// </summary>
    private static bool IsInputFieldEmpty(IEnumerable<InputField> checkEmptyList) => 
        checkEmptyList.Any(t => t.text.Trim() == "");

    private void ChangeLoginFieldState(GameObject nowLoginTab)
    {
        _currentTableState = nowLoginTab.name == btnGeneralLoginTab.name
            ? LoginFieldState.General
            : LoginFieldState.Group;

        switch (_currentTableState)
        {
            case LoginFieldState.General:
                btnGeneralLoginTab.MakeEnable();
                btnGroupLoginTab.MakeDisable();
                break;
            case LoginFieldState.Group:
                btnGroupLoginTab.MakeEnable();
                btnGeneralLoginTab.MakeDisable();
                break;
        }
        // 置頂
        nowLoginTab.gameObject.transform.SetAsLastSibling();

        // Exactly one panel stays active, matching the state chosen above.
        generalPanel.SetActive(_currentTableState == LoginFieldState.General);
        groupPanel.SetActive(_currentTableState == LoginFieldState.Group);
    }

    private void HandleSignInError(Exception error)
    {
        // Only group-login ResponseHasErrorException errors get the inline message, and they are
        // not reported; everything else is reported to ErrorManager and shown as a tip.
        if (_currentTableState == LoginFieldState.Group)
        {
            if (error is ResponseHasErrorException e)
            {
                ShowErrorMessage(e.ErrorCode, e.Message);
                return;
            }
        }

        Singleton<ErrorManager>.Instance.ReportExceptionError(error);
        // A NullReferenceException shows a localized generic tip instead of its own message.
        var tip = 
            error is NullReferenceException ? ScriptLocalization.Get("Error/NullReferenceTip") : error.Message;
        Singleton<ModalFactory>.Instance.ShowTip(
            tip,
            null,
            null,
            TextAlignmentOptions.TopLeft);
    }

    private void ShowErrorMessage(string errorCode, string message)
    {
        var errorMessageText = errorCode == ErrorGroupId
            ? ScriptLocalization.Get("Global/Login/ErrorMessage/IncorrectGroupID")
            : ScriptLocalization.Get("Global/Login/ErrorMessage/IncorrectAccountOrPassword");
        errorMessage.SetActive(true);
        var text = errorMessage.GetComponentInChildren<Text>();
        // With no code, as in the empty-field case from LoginAction, the passed message replaces
        // the mapped text.
        if (string.IsNullOrEmpty(errorCode))
        {
            errorMessageText = message;
        }
        text.text = errorMessageText;
    }
}
