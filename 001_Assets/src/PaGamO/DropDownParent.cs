/*
 * Wraps a DropDownMenuManager found among the children. The arrow and open-menu buttons toggle the
 * menu. A choice from the menu, or the confirm button, writes the text onto the open-menu button's
 * label and raises OnSubmitAnswerCallback with it. The child menu and label are looked up in
 * Awake, so they must exist under this object by then.
 */
using UnityEngine;
using UnityEngine.UI;

public class DropDownParent : MonoBehaviour {
    public Button btnConfirm;
    public Button btnDropdownArrow;
    public Button btnOpenMenu;
    private DropDownMenuManager _menuObj;
    private Text _btnOpenMenuText;
    private void Awake() {
        _btnOpenMenuText = btnOpenMenu.GetComponentInChildren<Text>();
        Init();
        BindOnRegionButtonClick();
    }

    private void Init() {
        _menuObj = gameObject.GetComponentInChildren<DropDownMenuManager>();
        _menuObj.OnChangeSelectedTextCallback += SubmitSelectedItem;
    }

    private void BindOnRegionButtonClick() {
        if (btnConfirm != null) {
            // Confirm resubmits whatever the label currently shows, so it raises the callback even
            // if the menu was never opened.
            btnConfirm.onClick.AddListener(() => { SubmitSelectedItem(_btnOpenMenuText.text); });
        }
        btnDropdownArrow.onClick.AddListener(() => { _menuObj.ToggleMenuPanel(); });
        btnOpenMenu.onClick.AddListener(() => { _menuObj.ToggleMenuPanel(); });
    }

    private void ChangeSelectedText(string newChoice) {
        _btnOpenMenuText.text = newChoice;
    }

    public delegate void OnValueChanged(string answer);

    public event OnValueChanged OnSubmitAnswerCallback;

    private void SubmitSelectedItem(string newChoice) {
        ChangeSelectedText(newChoice);
        OnSubmitAnswerCallback?.Invoke(newChoice);
    }

    /// <summary>
    /// Sets the label and the menu's index without raising OnSubmitAnswerCallback, so listeners
    /// hear only submitted choices.
    /// </summary>
    public void InitializeSelectedText(string initChooseText) {
        ChangeSelectedText(initChooseText);
        _menuObj.InitializeSelectedIndex(initChooseText);
    }

    public void ClosePanel() {
        _menuObj.CloseMenuPanel();
    }
}
