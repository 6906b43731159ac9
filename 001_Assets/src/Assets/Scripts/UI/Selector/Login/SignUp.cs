/*
 * Switches the sign-up screen between a phone form and an account form through two tabs. Start
 * wires the tab buttons and the phone form's set-password listener. Init then shows the account
 * form and, only when the build country is "China", moves to the phone form; otherwise the phone
 * tab and form are hidden. _isInPhoneForm stops repeated clicks on the phone tab from
 * re-initializing its form.
 */
using UnityEngine;

public class SignUp : MonoBehaviour
{

    public ValderixButton tabPhoneSignUp;
    public ValderixButton tabAccountSignUp;

    public PhoneSignUp uiPhoneSignUp;
    public AccountSignUp uiAccountSignUp;

    private bool _isInPhoneForm;

    private void Start()
    {
        BindEvent();
        Init();
    }

    private void Init()
    {
        SetTabsVisibility(true);
        // The account form is shown first, leaving _isInPhoneForm false, so ShowPhoneSignUp
        // proceeds in the China case.
        ShowAccountSignUp();
        if(Singleton<BuildConfig>.Instance.Country == "China"){
            ShowPhoneSignUp();
        }else{
            HidePhoneSignUp();
        }        
    } 

    private void BindEvent()
    {
        uiPhoneSignUp.AddOnSetPasswordListener(OnPhoneSignUpSetPassword);
        tabPhoneSignUp.button.onClick.AddListener(ShowPhoneSignUp);
        tabAccountSignUp.button.onClick.AddListener(ShowAccountSignUp);
    }

    private void ShowPhoneSignUp()
    {
        if (_isInPhoneForm) return;
        // Placing the selected tab right after the other makes it the later sibling, so it draws
        // on top.
        tabPhoneSignUp.transform.SetSiblingIndex(tabAccountSignUp.transform.GetSiblingIndex() + 1);

        tabPhoneSignUp.MakeEnable();
        tabAccountSignUp.MakeDisable();

        uiAccountSignUp.gameObject.SetActive(false);
        uiPhoneSignUp.gameObject.SetActive(true);
        uiPhoneSignUp.Init();
        _isInPhoneForm = true;
    }

    private void HidePhoneSignUp(){
        tabPhoneSignUp.MakeDisable();
        tabPhoneSignUp.gameObject.SetActive(false);
        uiPhoneSignUp.gameObject.SetActive(false);
        uiPhoneSignUp.Init();
        _isInPhoneForm = false;
    }

    private void ShowAccountSignUp()
    {
        tabAccountSignUp.transform.SetSiblingIndex(tabPhoneSignUp.transform.GetSiblingIndex() + 1);

        tabPhoneSignUp.MakeDisable();
        tabAccountSignUp.MakeEnable();

        uiAccountSignUp.gameObject.SetActive(true);
        uiPhoneSignUp.gameObject.SetActive(false);
        _isInPhoneForm = false;
    }

    private void OnPhoneSignUpSetPassword()
    {
        // Once the phone form reaches its set-password step, both tabs are hidden, leaving no tab
        // to switch forms.
        SetTabsVisibility(false);
    }

    private void SetTabsVisibility(bool isVisible)
    {
        tabPhoneSignUp.gameObject.SetActive(isVisible);
        tabAccountSignUp.gameObject.SetActive(isVisible);
    }
}
