/*
 * Runs the shop screen, switching between a store panel and a bag panel, filtering either one by
 * item kind through toggle buttons, and showing the user's money. A single _isToggling flag
 * serialises all switching. It is set before any hide-then-show animation, disables the visible
 * group's toggles, and is cleared only when the async open or kind switch finishes. _isStore and
 * _currentKind record which panel and kind are shown, and the toggle handlers read them. Start
 * wires everything, then forces the store open.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Valderix;
using AnalyticsEvents = Valderix.AnalyticsEvents;
using UniRx.Async;

public class ShopScreen : MonoBehaviour
{
    public ShopPanel shopPanel;
    public BagPanel bagPanel;
    public ModalCheckout checkoutPanel;
    public ModalSell sellPanel;
    public GameObject bagTitle;
    public GameObject shopTitle;
    public ToggleButton toggleAll;
    public Text txtMoney;
    public CommonButton btnBuy;

    private bool _isToggling;
    private const string GroupButtonName = "Group{0}Buttons";
    private const string MonsterButtonName = "ButtonMonster";
    private const string PropButtonName = "ButtonProp";
    private const string LandButtonName = "ButtonLand";
    private const string AllButtonName = "ButtonAll";
    private const string MaterialButtonName = "ButtonMaterial";

    //Currently shop mode or bag mode is open
    //store = true, bag = false
    private bool _isStore = true;
    /// <summary>
    /// Shared by both panels' toggles and reset to "All" whenever the mode switches, so reselecting
    /// the kind already shown does nothing.
    /// </summary>
    private string _currentKind = "All";

    private ShopItemPage _shopItem;
    
    [SerializeField]
    private GameObject groupButtonParent;

    public void ToggleStoreBag()
    {
        if (_isToggling)
        {
            return;
        }

        // Locks first, so that if the isOn change below raises the All button's listener, that
        // listener returns on its _isToggling check.
        SetToggling(true);
        // Must run before toggleAll is used, because it replaces toggleAll with the All button of
        // the group that becomes visible.
        SwitchGroupButton();

        toggleAll.isOn = true;
        // _isStore still holds the old mode here, so true means the bag is about to open and its
        // title is shown.
        bagTitle.SetActive(_isStore);
        shopTitle.SetActive(!_isStore);

        _shopItem = shopPanel.swipePage.GetCurrentPage().GetComponent<ShopItemPage>();

        if (_isStore)
        {
            OpenBagPanel();
        }
        else
        {
            OpenShopPanel();
        }
    }

    void Start()
    {
        UpdateTextMoney();
        bagPanel.Initialize();
        shopPanel.Initialize();

        checkoutPanel.SetOnProcessSuccess(OnPurchaseSuccess);
        sellPanel.SetOnProcessSuccess(OnSellSuccess);

        _shopItem = shopPanel.swipePage.GetCurrentPage().GetComponent<ShopItemPage>();

        // The store page starts shrunk so that the opening store animation grows its items from
        // zero.
        _shopItem.HideAllItems();

        SetToggleButtons();

        // Pretending the bag is open makes the toggle below take the store path.
        _isStore = false;
        ToggleStoreBag();

        btnBuy.AddClick(checkoutPanel.BuyItems);
    }

    void OnEnable()
    {
        OnMapBackReceiver();
    }

    private void OnMapBackReceiver()
    {
        MapMenu.Instance.OnBackReceiverAsync(() => ScenesController.Instance.BackToPreviousScreenAsync());
    }

    void Update()
    {
        // Re-read every frame. When CurrentGc returns null, the last text stays, including any
        // purchase or sale adjustment.
        UpdateTextMoney();
    }

    private void SetToggleButtons()
    {
        var groupButtons = groupButtonParent.GetAllChild();

        foreach (var go in groupButtons)
        {
            IItemPanel activePanel;
            // Any group whose name lacks "Shop" drives the bag panel, and child names not matched
            // below get no listener.
            if (!go.name.Contains("Shop"))
            {
                activePanel = bagPanel;
            }
            else
            {
                activePanel = shopPanel;
            }

            List<GameObject> children = go.GetAllChild();
            for (int i = 0; i < children.Count; i++)
            {
                ToggleButton tBtn = children[i].GetComponent<ToggleButton>();
                switch (children[i].name)
                {
                    case AllButtonName:
                        SetToggleButton(tBtn, "All", activePanel);
                        break;
                    case MonsterButtonName:
                        SetToggleButton(tBtn, "Monster", activePanel);
                        break;
                    case PropButtonName:
                        SetToggleButton(tBtn, "Prop", activePanel);
                        break;
                    case LandButtonName:
                        SetToggleButton(tBtn, "Terrain", activePanel);
                        break;
                    case MaterialButtonName:
                        SetToggleButton(tBtn, "Material", activePanel);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// The hide finishes before the new kind is loaded and shown, and the lock clears only after
    /// both are done.
    /// </summary>
    private async void SwitchItemKind(string kind, IItemPanel panel)
    {
        try
        {
            await panel.AnimationHidePanel();
            await panel.AnimationShowPanel(kind);
            SetToggling(false);
        }
        catch
        {
        }
    }

    private async void OpenBagPanel()
    {
        AnalyticsManager.Instance.Log(AnalyticsEvents.ShopEvents.ClickBagTab(), null);

        // _isStore flips only after both animations finish. Until then the _isToggling lock blocks
        // another switch.
        await shopPanel.AnimationHidePanel();

        await bagPanel.AnimationShowPanel("All");

        _currentKind = "All";

        SetToggling(false);

        _isStore = false;
    }

    private async void OpenShopPanel()
    {
        AnalyticsManager.Instance.Log(AnalyticsEvents.ShopEvents.ClickStoreTab(), null);

        await bagPanel.AnimationHidePanel();

        await shopPanel.AnimationShowPanel("All");

        _currentKind = "All";

        SetToggling(false);

        _isStore = true;
    }

    private void SwitchGroupButton()
    {
        // With _isStore true (store showing), "GroupShopButtons" is hidden and every other group
        // is shown, so the buttons of the mode being opened appear.
        string groupType = _isStore ? "Shop" : "Bag";
        string groupObjName = string.Format(GroupButtonName, groupType);

        var groups = groupButtonParent.GetAllChild();
        foreach (var go in groups)
        {
            go.SetActive(go.name != groupObjName);
            // activeInHierarchy also requires the parent to be active. Each group still visible
            // replaces toggleAll, so if there are several, the last one wins.
            if (go.activeInHierarchy)
            {
                toggleAll = go.FindChild(AllButtonName).GetComponent<ToggleButton>();
            }
        }
    }

    private void SetToggleButton(ToggleButton tBtn, string kind, IItemPanel openPanel)
    {
        AnalyticsManager.Instance.Log(AnalyticsEvents.ShopEvents.ClickStoreItemCategory(), null);

        tBtn.onValueChanged.AddListener(delegate(bool value)
        {
            // Ignores turn-off events, clicks made while an animation runs, and reselecting the
            // kind already shown.
            if (_isToggling || !value) return;
            if (kind == _currentKind) return;

            SetToggling(true);
            _currentKind = kind;
            sellPanel.currentKind = kind;
            SwitchItemKind(kind, openPanel);
        });
    }

    private void SetToggling(bool isToggling)
    {
        _isToggling = isToggling;

        if (toggleAll == null)
        {
            return;
        }

        // Only toggles under toggleAll's parent, i.e. the visible group, are locked or unlocked.
        var togglesInSameButton = toggleAll.transform.parent.gameObject.GetComponentsInChildren<ToggleButton>();

        if (togglesInSameButton == null)
        {
            return;
        }
        foreach (var tBtn in togglesInSameButton)
        {
            tBtn.interactable = !isToggling;
        }
    }

    private void OnPurchaseSuccess(Monster monster)
    {
        // Adjusts the displayed number by parsing the text itself, e.g. "500" minus a price of 120
        // shows "380". Non-numeric text makes Convert throw.
        txtMoney.text = (Convert.ToInt32(txtMoney.text) - monster.money).ToString();
    }

    private void OnSellSuccess(Monster monster)
    {
        txtMoney.text = (Convert.ToInt32(txtMoney.text) + monster.sell_price).ToString();
    }

    private void SwitchImageActive(List<GameObject> imageObjs)
    {
        for (int i = 0; i < imageObjs.Count; i++)
        {
            // Shows only the objects whose name matches the current language code.
            imageObjs[i].SetActive(LanguageUtil.Instance.IsCurrentLanguageCode(imageObjs[i].name));
        }
    }

    private void UpdateTextMoney()
    {
        var gc = UserManager.Instance.CurrentGc();
        if (gc != null)
        {
            txtMoney.text = gc.money.ToString();
        }
    }
}
