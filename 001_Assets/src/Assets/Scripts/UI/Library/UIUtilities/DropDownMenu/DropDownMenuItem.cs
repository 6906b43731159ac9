/*
 * One selectable row of a dropdown menu. SetItem stores the item with its position and shows its
 * ToString in itemText. Once Start has found the parent DropDownMenu and subscribed to the toggle,
 * switching the toggle on reports the item and order back through DropDownMenu.SelectItem.
 */
using UnityEngine;
using UnityEngine.UI;

public class DropDownMenuItem : MonoBehaviour
{
    public Text itemText;
    public ToggleButton toggleButton;

    private DropDownMenu _dropDownMenu;
    private object _item;
    private int _order;

    //-------------------Public Functions-------------------------------------------
    public void SetToggleGroup(ToggleGroup toggleGroup)
    {
        if (toggleButton != null)
        {
            toggleButton.group = toggleGroup;
        }
    }

    public void SetItem(object item, int order)
    {
        _item = item;
        _order = order;

        if (itemText != null)
        {
            // A null item throws here when itemText is assigned.
            itemText.text = item.ToString();
        }
    }

    public void SelectItem()
    {
        if (toggleButton != null && !toggleButton.isOn)
        {
            toggleButton.isOn = true;
        }
    }

    //-------------------Private Functions-------------------------------------------
    private void OnItemSelected(bool value)
    {
        // Only switching on is reported; switching off is ignored.
        if (value == false) return;

        if (_dropDownMenu != null)
        {
            _dropDownMenu.SelectItem(_item, _order, true);
        }
    }

    private void AddToggleClickedListener()
    {
        if (toggleButton != null)
        {
            toggleButton.onValueChanged.AddListener(OnItemSelected);
        }
    }

    //-------------------Unity Callback Functions-------------------------------------------
    void Start()
    {
        // The listener is added in Start, so toggle changes made before Start are not reported.
        _dropDownMenu = gameObject.GetComponentInParent<DropDownMenu>();
        AddToggleClickedListener();
    }
}
