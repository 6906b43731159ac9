/*
 * Extends the validating input field with two extras: an error block that is shown only while the
 * displayed message differs from ValidString, and a toggle that switches the field between masked
 * and plain text. The toggle's listener is attached and detached through the base class's listener
 * hooks, so it reacts only while the component is enabled. Each switch rewrites the content type
 * and forces a label redraw. It then notifies the subscribers registered through the add and
 * remove methods.
 */
#region

using TMPro;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class PasswordValidateInputField : ValidateInputField
{
    public delegate void OnSeePasswordToggled(bool isOn);

    public GameObject validateErrorBlock;
    public ToggleButton toggleBtnSeePassword;

    /// <summary>
    /// Subscribers receive the new toggle state after the content type has already changed.
    /// </summary>
    private event OnSeePasswordToggled OnSeePasswordToggledHandler;

    protected override void ResetValid()
    {
        base.ResetValid();
        if (validateErrorBlock != null)
        {
            validateErrorBlock.gameObject.SetActive(false);
        }
    }

    protected override void SetValidateMsg(string msg)
    {
        base.SetValidateMsg(msg);
        if (validateErrorBlock != null)
        {
            // The block follows the message: any text other than ValidString shows it, so the
            // error text and its block change together.
            validateErrorBlock.gameObject.SetActive(!msg.Equals(ValidString));
        }
    }

    protected override void ResetValidateErrorMsg()
    {
        base.ResetValidateErrorMsg();
        if (validateErrorBlock != null)
        {
            validateErrorBlock.gameObject.SetActive(false);
        }
    }

    protected override void AddListeners()
    {
        base.AddListeners();
        if (toggleBtnSeePassword != null)
        {
            toggleBtnSeePassword.onValueChanged.AddListener(ToggleSeePassword);
        }
    }

    protected override void RemoveListeners()
    {
        base.RemoveListeners();
        if (toggleBtnSeePassword != null)
        {
            toggleBtnSeePassword.onValueChanged.RemoveListener(ToggleSeePassword);
        }
    }

    public void AddOnSeePasswordToggledListener(OnSeePasswordToggled onSeePasswordToggledListener)
    {
        OnSeePasswordToggledHandler += onSeePasswordToggledListener;
    }

    public void RemoveOnSeePasswordToggledListener(OnSeePasswordToggled onSeePasswordToggledListener)
    {
        OnSeePasswordToggledHandler -= onSeePasswordToggledListener;
    }

    /// <summary>
    /// Changes only the toggle and does nothing when no toggle is assigned.
    /// </summary>
    public void SetPasswordVisible(bool isOn)
    {
        if (toggleBtnSeePassword != null)
        {
            toggleBtnSeePassword.isOn = isOn;
        }
    }

    private void ToggleSeePassword(bool isOn)
    {
        // On shows plain text; off masks the input again.
        contentType = isOn ? ContentType.Standard : ContentType.Password;

        // Redraws the displayed text so the new content type is visible at once.
        ForceLabelUpdate();

        OnSeePasswordToggledHandler?.Invoke(isOn);
    }
}
