/*
 * Shows one Section as a row with a name label, an optional source label, a check image and a
 * button; the checked state exists only as whether that image is active. A click never changes
 * that state: it passes the current value to the callback from SetSection, and any change is left
 * to ToggleCheck or SetChecked.
 */
using UnityEngine;
using UnityEngine.UI;


public class SectionItem : MonoBehaviour
{
    [SerializeField] private Text txtName;
    [SerializeField] private Text txtPublisherPath;
    [SerializeField] private Image imgChecked;
    [SerializeField] private Button btnClick;

    public delegate void OnCheckToggled(bool isChecked);

    public Section Section { get; private set; }

    private OnCheckToggled _onCheckToggledCallback;

    public void SetSection(Section section, bool isShowPublisherPath = false, OnCheckToggled onCheckToggled = null)
    {
        Section = section;
        txtName.text = section.name;

        if (txtPublisherPath != null)
        {
            txtPublisherPath.text = isShowPublisherPath ? section.source : "";
        }

        _onCheckToggledCallback = onCheckToggled;

        // Clearing first keeps a single click handler when a row is bound to a new section.
        btnClick.onClick.RemoveAllListeners();
        btnClick.onClick.AddListener(OnBtnClick);
    }
    
    public bool ToggleCheck()
    {
        bool toggled = !GetChecked();
        imgChecked.gameObject.SetActive(toggled);
        return toggled;
    }

    public bool GetChecked()
    {
        if (Section.HasChildren()) return false;

        return imgChecked != null && imgChecked.gameObject.activeInHierarchy;
    }
    
    public void SetChecked(bool isChecked)
    {
        if (Section.HasChildren()) return;
        imgChecked.gameObject.SetActive(isChecked);
    }

    private void OnBtnClick()
    {
        _onCheckToggledCallback?.Invoke(GetChecked());
    }
}
