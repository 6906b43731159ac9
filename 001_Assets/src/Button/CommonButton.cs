/*
 * Wraps a UI Button with a coloured background image, a TMP label and a state icon. The background
 * colour is set from an HTML colour string, and the last saved one is kept in _hexadecimal. This
 * lets SetButtonState switch to the white inactive look and later restore the saved colour.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class CommonButton : MonoBehaviour
{
    public enum ButtonState
    {
        Interactable = 0,
        Inactive,
        Warning
    }

    [SerializeField]
    private Image middleColor;

    [SerializeField]
    private TMP_Text text;

    [SerializeField]
    private Image imgState;

    [SerializeField]
    private Button useButton;

    [SerializeField]
    private Sprite warning;

    [SerializeField]
    private Sprite inactive;
    [SerializeField]
    private string _hexadecimal;

    public void SetBgColor(string hexadecimal, bool isNeedSave = true)
    {
        // A null colour string is ignored and leaves both the colour and the saved value
        // unchanged.
        if (hexadecimal == null)
            return;

        if (isNeedSave)
            _hexadecimal = hexadecimal;

        Color color;
        // Accepts the forms ColorUtility understands, such as "#RRGGBB". A string it cannot parse
        // keeps the old colour and only logs an error.
        if (ColorUtility.TryParseHtmlString(hexadecimal, out color))
            middleColor.color = color;
        else
            Debug.LogError("colorNotFound");
    }

    public virtual void SetText(string contentText)
    {
        text.text = contentText;
    }

    public void SetBgColorAndText(string hexadecimal, string contentText)
    {
        SetBgColor(hexadecimal);
        SetText(contentText);
    }

    public void AddClick(UnityAction action, bool isOverride = false)
    {
        // With isOverride, earlier listeners are removed first so only the new action runs.
        if (isOverride)
            useButton.onClick.RemoveAllListeners();

        useButton.onClick.AddListener(action);
    }

    public Image GetBgImage()
    {
        return middleColor;
    }

    public void SetButtonState(ButtonState buttonState)
    {
        // With no saved colour, the current background is captured as "#RRGGBB" so that
        // Interactable can restore it.
        if (string.IsNullOrEmpty(_hexadecimal))
            _hexadecimal = "#" + ColorUtility.ToHtmlStringRGB(middleColor.color);

        switch (buttonState)
        {
            case ButtonState.Interactable:
                useButton.interactable = true;
                imgState.gameObject.SetActive(false);

                if (_hexadecimal != "")
                    SetBgColor(_hexadecimal);

                break;
            // Warning only shows the warning icon; interactability and colour stay as they were.
            case ButtonState.Warning:
                imgState.gameObject.SetActive(true);
                imgState.sprite = warning;
                break;
            case ButtonState.Inactive:
                imgState.gameObject.SetActive(true);
                useButton.interactable = false;
                // White is applied without saving, so the stored colour survives for the next
                // Interactable.
                SetBgColor("#FFFFFF", false);
                imgState.sprite = inactive;
                break;
        }
    }
}
