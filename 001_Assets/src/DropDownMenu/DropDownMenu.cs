/*
 * A panel with a selectable item list that slides in and out. Start records the laid-out position
 * as the shown position, moves the panel down by its height to hide it, and deactivates the
 * object. CreateItems fills the ListViewSelect, marks the initial item and raises OnCreated.
 * Confirm raises OnConfirm with the current item and order, then slides the panel out.
 * PanelStatus.Sliding blocks new show or hide requests until the running slide ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UniRx.Async;

public class DropDownMenu : MonoBehaviour
{
    public delegate void OnConfirm(object selectedObj, int selectedObjOrder);
    public delegate void OnCreated(object selectedObj, int selectedObjOrder);

    public enum PanelStatus
    {
        Closed,
        Opened,
        Sliding
    }

    public Button btnBack;
    public Button btnConfirm;
    public ListViewSelect listViewSelect;
    public ToggleGroup toggleGroup;
    public float slideTime = 0.2f;

    private RectTransform _scrollSelectRect;
    private float _scrollSelectHeight;
    private Vector2 _scrollSelectShowPos;
    private Vector2 _scrollSelectHidePos;

    private PanelStatus _panelStatus;

    private event OnConfirm OnConfirmCallback;
    private event OnCreated OnCreatedCallback;
    private object _selectedItem;
    private int _selectedItemOrder;

    void Start()
    {
        InitScrollSelect();
        gameObject.SetActive(false);
    }

    void InitScrollSelect()
    {
        InitPanel();
        InitScrollList();
        AddButtonListeners();
    }

    void InitPanel()
    {
        _scrollSelectRect = gameObject.GetComponent<RectTransform>();
        _scrollSelectHeight = _scrollSelectRect.rect.height;
        _scrollSelectShowPos = _scrollSelectRect.anchoredPosition;
        // For an anchored position of (0, 100) and a height of 400, the hidden position is (0,
        // -300).
        _scrollSelectHidePos = _scrollSelectShowPos - new Vector2(0, _scrollSelectHeight);
        
        SetPanelPosition(_scrollSelectHidePos);

        _panelStatus = PanelStatus.Closed;
    }

    void InitScrollList()
    {
        if (listViewSelect != null)
        {
            listViewSelect.InitProperties();
        }
    }

    void AddButtonListeners()
    {
        if (btnBack != null)
        {
            btnBack.onClick.AddListener(OnBtnBackClicked);
        }

        if (btnConfirm != null)
        {
            btnConfirm.onClick.AddListener(OnBtnConfirmClicked);
        }
    }
    
    public void CreateItems(string itemPrefab, List<object> items, object initSelectedItem = null)
    {
        // An empty list or a missing list view changes nothing and raises no created event.
        if (listViewSelect == null || items.Count == 0)
        {
            return;
        }
        
        listViewSelect.ClearList();
        listViewSelect.SetOnAddedEvent(OnItemAdded);
        
        // Without an initial item, the first item is selected.
        var selectedItem = initSelectedItem ?? items[0];
        _selectedItemOrder = 0;

        for (var i = 0; i < items.Count; i++)
        {
            if (items[i].Equals(selectedItem))
            {
                // Orders are stored as index + 1, so for items A, B, C with B selected the order
                // is 2. If several items are equal the last one wins; with no match, the order
                // stays 0.
                _selectedItemOrder = i + 1;
            }
            listViewSelect.AddToList(itemPrefab, items[i]);
        }

        SelectItem(selectedItem, _selectedItemOrder);
        
        if (GetOnCreatedCallback() != null)
        {
            EmitOnCreated(_selectedItem, _selectedItemOrder);
        }
    }

    private void OnItemAdded(GameObject go, object data, int order)
    {
        var dropDownMenuItem = go.GetComponent<DropDownMenuItem>();
        if (toggleGroup != null)
        {
            dropDownMenuItem.SetToggleGroup(toggleGroup);
        }
        dropDownMenuItem.SetItem(data, order);
        // The item whose order equals the stored order is selected as it is set up.
        if (order == _selectedItemOrder)
        {
            dropDownMenuItem.SelectItem();
        }
    }

    public async void SelectItem(object item, int order, bool isAnim = false)
    {
        // The item and order are stored before the null check, so they are kept even without a
        // list view.
        var historyItem = _selectedItem;

        _selectedItem = item;
        _selectedItemOrder = order;
        if (listViewSelect == null)
        {
            return;
        }

        var selection = listViewSelect.GetItem(order);
        var dropDownMenuItem = selection.GetComponent<DropDownMenuItem>();
        dropDownMenuItem.SelectItem();

        // != on object is a reference comparison. The list scrolls with animation only when isAnim
        // is set and a different object is chosen; otherwise it jumps to the item.
        if (isAnim && historyItem != item)
        {
            await listViewSelect.ScrollToItem(order);
        }
        else
        {
            listViewSelect.SetToItem(order);
        }
    }

    void OnBtnBackClicked()
    {
        HidePanel();
    }

    void OnBtnConfirmClicked()
    {
        if (GetOnConfirmCallback() != null)
        {
            EmitOnConfirm(_selectedItem, _selectedItemOrder);
        }
        HidePanel();
    }

    public void EmitOnConfirm(object selectedItem, int selectedItemOrder)
    {
        // There is no null check here, so callers must test GetOnConfirmCallback first, as
        // OnBtnConfirmClicked does.
        OnConfirmCallback(selectedItem, selectedItemOrder);
    }

    public OnConfirm GetOnConfirmCallback()
    {
        return OnConfirmCallback;
    }
    
    public void SetOnConfirmEvent(OnConfirm onConfirmEvent)
    {
        // Replaces any earlier handler with the given one.
        OnConfirmCallback = null;
        OnConfirmCallback += onConfirmEvent;
    }
    
    public void EmitOnCreated(object selectedItem, int selectedItemOrder)
    {
        if (OnCreatedCallback != null)
        {
            OnCreatedCallback(selectedItem, selectedItemOrder);
        }
    }

    public OnCreated GetOnCreatedCallback()
    {
        return OnCreatedCallback;
    }
    
    public void SetOnCreatedEvent(OnCreated onCreatedEvent)
    {
        OnCreatedCallback = null;
        OnCreatedCallback += onCreatedEvent;
    }

    public async void TogglePanel()
    {
        // A toggle while Sliding is ignored.
        if (_panelStatus == PanelStatus.Closed)
        {
            await ShowPanel();
        } 
        else if (_panelStatus == PanelStatus.Opened)
        {
            await HidePanel();
        }
    }

    public async UniTask ShowPanel()
    {
        if (_panelStatus == PanelStatus.Opened || _panelStatus == PanelStatus.Sliding)
        {
            return;
        }
        _panelStatus = PanelStatus.Sliding;
        // The status stays Sliding for the whole move by the panel height over slideTime, and
        // becomes Opened only when it ends.
        await Singleton<EffectUtil>.Instance.SlideDisplacement(_scrollSelectRect, _scrollSelectHeight, slideTime);
        _panelStatus = PanelStatus.Opened;
    }

    public async UniTask HidePanel()
    {
        if (_panelStatus == PanelStatus.Closed || _panelStatus == PanelStatus.Sliding)
        {
            return;
        }
        _panelStatus = PanelStatus.Sliding;
        await Singleton<EffectUtil>.Instance.SlideDisplacement(_scrollSelectRect, _scrollSelectHeight, slideTime, false, false);
        _panelStatus = PanelStatus.Closed;
        // The object is deactivated only after the slide ends, and DropDownList activates it again
        // before showing.
        gameObject.SetActive(false);
    }

    private void SetPanelPosition(Vector2 position)
    {
        _scrollSelectRect.anchoredPosition = position;
    }

    public void AddBtnConfirmListener(UnityAction callback)
    {
        // Extra listeners run alongside the confirm handler added in Start.
        if (btnConfirm != null)
        {
            btnConfirm.onClick.AddListener(callback);
        }
    }
    
    public void AddBtnBackListener(UnityAction callback)
    {
        if (btnBack != null)
        {
            btnBack.onClick.AddListener(callback);
        }
    }
}
