/*
 * A row holds free text, or a dropdown when infoContent has items, and Start fills it with one
 * option per item. ValidateUserInput returns the trimmed text or the chosen item's string, and it
 * shows the localized required error when that is empty. ValidateEmailExist only checks the text's
 * shape.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using I2.Loc;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of the update-user-info form: a text input, or a choice among infoContent.
/// </summary>
public class UserInfoData : MonoBehaviour
{
    public string infoKey;
    public List<object> infoContent;

    [SerializeField]
    private InputField inputField;

    [SerializeField]
    private Dropdown dropdown;

    [SerializeField]
    private Text txtError;

    private bool IsChoice => infoContent != null && infoContent.Count > 0;

    private void Start()
    {
        if (!IsChoice) return;
        dropdown.AddOptions(infoContent.Select(option => new Dropdown.OptionData(option.ToString())).ToList());
    }

    public string ValidateUserInput()
    {
        // dropdown.value can index infoContent because Start added the options in the same order
        // as the list.
        var input = !IsChoice ? inputField.text.Trim() : infoContent[dropdown.value].ToString();
        SetUserInputError(string.IsNullOrEmpty(input) ? ScriptLocalization.Get("UpdateUserInfo/Error/Required") : "");
        return input;
    }

    public void SetUserInputError(string errorMessage)
    {
        txtError.text = errorMessage;
    }

    public async UniTask<bool> ValidateEmailExist()
    {
        var isValid = Regex.IsMatch(inputField.text.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        if (!isValid) SetUserInputError(ScriptLocalization.Get("UpdateUserInfo/Error/Email"));
        return isValid;
    }
}
