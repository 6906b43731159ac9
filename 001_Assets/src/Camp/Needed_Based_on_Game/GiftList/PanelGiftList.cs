/*
 * Lists the friends who can receive a gift and lets the player search among them. Open stores the
 * monster id, item and quantity, then fills the header and the friend list. SwitchType toggles
 * between the full friend list and search results and reloads the list. Each row is built through
 * one shared callback, which passes the friend plus the stored item id and quantity to the row's
 * GiftListFrame.
 */
using MapThemeManage;
using UniRx.Async;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PanelGiftList : Singleton<PanelGiftList>
{
    public PropImage imgGift;
    public Button btnBack;
    public Button btnSearch;
    public Button btnClear;
    public InputField ifSearch;
    public Text txtGiftCount;
    public Text txtGiftAmount;
    public Text txtGiftName;
    public GameObject panelObject;
    public GameObject friendListPlate;
    public ScrollPanelController scrollPanelController;
    public ScrollerContentCaculator scrollerContentCaculator;

    List<Friend> _friends;
    bool _isSearch = false;

    int _monsterId;
    int _giftQuantity;
    Monster _item;

    ScrollPanelController.InitItemDetailEvent _callback;

    void Awake()
    {
        // Built once and reused for every row initialized in RefreshFriends.
        _callback = new ScrollPanelController.InitItemDetailEvent(OnItemInit);
    }

    void Start()
    {
        btnBack.onClick.AddListener(Close);
        btnSearch.onClick.AddListener(SwitchType);
        btnClear.onClick.AddListener(SwitchType);
    }

    public void Close()
    {
        Singleton<MapMenu>.Instance.ShowBtnBack();
        panelObject.SetActive(false);
    }

    public void Open(int monsterId, Monster item, int quantity)
    {
        panelObject.SetActive(true);
        // The fields are set before UpdateValues and RefreshFriends because both of them read
        // these values.
        _monsterId = monsterId;
        _item = item;
        _giftQuantity = quantity;
        UpdateValues();
        RefreshFriends();
    }

    void UpdateValues()
    {
        // The remaining gift quota comes from the user manager's CurrentGc, not from this panel.
        txtGiftCount.text = "x" + Singleton<UserManager>.Instance.CurrentGc().left_gift_quota.ToString();
        txtGiftAmount.text = "x" + _giftQuantity.ToString();
        txtGiftName.text = _item.GetTranslatedName();
        imgGift.SetPropImageData(Singleton<PropsManager>.Instance.GetPropImageData(_monsterId,false));
    }

    void SwitchType()
    {
        _isSearch = !_isSearch;
        btnSearch.gameObject.SetActive(!_isSearch);
        btnClear.gameObject.SetActive(_isSearch);
        // In search mode the query box is locked and keeps its text. Leaving search clears the
        // text, so the next fetch lists all friends.
        ifSearch.readOnly = _isSearch;
        ifSearch.text = _isSearch ? ifSearch.text : "";
        friendListPlate.SetActive(!_isSearch);
        RefreshFriends();
    }

    async void RefreshFriends()
    {
        Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes);
        try
        {
            List<Friend> friends = await GetFriends();
            _friends = friends;

            for (var i = 0; i < _friends.Count; i++)
            {
                scrollPanelController.InitScrollPanelItem(i, _friends[i], _callback);
            }
            // Rows left over from a longer previous list are closed after the new rows are filled.
            scrollPanelController.CloseSurplusItem();
            scrollerContentCaculator.MoveToTop();
        }
        finally
        {
            // Runs when the fetch throws as well, so the loading modal is also hidden on failure.
            Singleton<ModalFactory>.Instance.HideLoadingModal();
        }
    }

    void OnItemInit(GameObject item, object data)
    {
        GiftListFrame listItem = item.GetComponent<GiftListFrame>();
        if (listItem == null)
        {
            // Rows without a GiftListFrame are left untouched.
            return;
        }
        listItem.Initialize((Friend)data, _item.id, _giftQuantity);
    }

    async UniTask<List<Friend>> GetFriends()
    {
        if (_isSearch)
        {
            return await Singleton<FriendsManager>.Instance.Search(ifSearch.text);
        }
        else
        {
            // Full-list mode refreshes the manager's data first and then returns its cached friend
            // list.
            await Singleton<FriendsManager>.Instance.RefreshData();
            return Singleton<FriendsManager>.Instance.Friends();
        }
    }
}
