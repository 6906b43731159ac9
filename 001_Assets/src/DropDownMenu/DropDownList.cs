/*
 * Connects two open buttons and a label to a DropDownMenu. CreateDropDownList passes the items to
 * the menu, whose created callback records the initial selection and deactivates the menu. An open
 * button reactivates the menu, restores the recorded selection and slides the panel in. When the
 * menu confirms a different item, it is recorded and OnSelectedChangeCallback is raised. The menu
 * callbacks are registered only in Start, so a list created before Start gets no created
 * notification.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DropDownList : MonoBehaviour
{
    public delegate void OnSelectedChange(object newSelected);
    
    public Button btnOpenMenu;
    public Button btnSelected;
    public Text textSelected;
    public DropDownMenu dropDownMenu;
    
    public event OnSelectedChange OnSelectedChangeCallback;
    public object SelectedData { get; private set; }
    private int _selectedObjOrder;
    private const string DefaultDropdownMenuItemPrefab = "Prefabs/Ranking/DropDownMenuItem";

    private void Start()
    {
        AddListeners();    
    }

    private void AddListeners()
    {
        if (btnOpenMenu != null)
        {
            btnOpenMenu.onClick.AddListener(OnBtnOpenMenuClicked);
        }

        if (btnSelected != null)
        {
            btnSelected.onClick.AddListener(OnBtnOpenMenuClicked);
        }

        if (dropDownMenu == null)
        {
            return;
        }
        
        // These setters replace the menu's earlier callbacks, so only this list receives them.
        dropDownMenu.SetOnCreatedEvent(OnDropDownMenuCreated);
        dropDownMenu.SetOnConfirmEvent(OnDropDownMenuConfirmed);        
    }
    
    public void EmitOnSelectedChange(object selected)
    {
        if (OnSelectedChangeCallback != null)
        {
            OnSelectedChangeCallback(selected);
        }
    }

    public OnSelectedChange GetOnSelectedChangeCallback()
    {
        return OnSelectedChangeCallback;
    }
    
    public void SetOnSelectedChangeEvent(OnSelectedChange onSelectedChangeEvent)
    {
        // Clears all earlier subscribers so only the given handler remains.
        OnSelectedChangeCallback = null;
        OnSelectedChangeCallback += onSelectedChangeEvent;
    }

    private void OnBtnOpenMenuClicked()
    {
        if (dropDownMenu == null)
        {
            return;
        }

        // The menu is activated before selecting and toggling, because the created callback and
        // HidePanel leave it inactive.
        dropDownMenu.gameObject.SetActive(true);
        dropDownMenu.SelectItem(SelectedData, _selectedObjOrder);
        dropDownMenu.TogglePanel();
    }
    
    private void OnDropDownMenuCreated(object selectedObj, int selectedObjOrder)
    {
        SetSelectedObj(selectedObj, selectedObjOrder);
        
        if (dropDownMenu != null)
        {
            dropDownMenu.gameObject.SetActive(false);
        }
    }

    private void OnDropDownMenuConfirmed(object selectedObj, int selectedObjOrder)
    {
        // Confirming the current item again raises nothing. SelectedData must already be set,
        // normally by the created callback, because Equals is called on it.
        if (SelectedData.Equals(selectedObj))
        {
            return;
        }

        SetSelectedObj(selectedObj, selectedObjOrder);
        if (GetOnSelectedChangeCallback() != null)
        {
            EmitOnSelectedChange(SelectedData);
        }
    }
    
    public void CreateDropDownList(List<object> items, object initSelectedItem = null, string listItemPrefab = DefaultDropdownMenuItemPrefab)
    {
        if (dropDownMenu != null)
        {
            dropDownMenu.CreateItems(listItemPrefab, items, initSelectedItem);
        }
    }

    public void Hide()
    {
        if (dropDownMenu != null)
        {
            dropDownMenu.HidePanel();
        }
    }

    private void SetSelectedObj(object selectedObj, int selectedObjOrder)
    {
        SelectedData = selectedObj;
        _selectedObjOrder = selectedObjOrder;
        
        // Only string data is shown; any other type sets the label text to null.
        var show = SelectedData as string;
        if (textSelected != null)
        {
            textSelected.text = show;
        }
    }

    /// <summary>
    /// Adds to, rather than replaces, the open-menu listener registered in Start.
    /// </summary>
    public void AddBtnOpenMenuListener(UnityAction callback)
    {
        if (btnOpenMenu != null)
        {
            btnOpenMenu.onClick.AddListener(callback);
        }
    }
    
    public void AddBtnSelectedListener(UnityAction callback)
    {
        if (btnSelected != null)
        {
            btnSelected.onClick.AddListener(callback);
        }
    }
    
    public void AddBtnConfirmListener(UnityAction callback)
    {
        if (dropDownMenu != null)
        {
            dropDownMenu.AddBtnConfirmListener(callback);
        }
    }
    
    public void AddBtnBackListener(UnityAction callback)
    {
        if (dropDownMenu != null)
        {
            dropDownMenu.AddBtnBackListener(callback);
        }
    }
}
