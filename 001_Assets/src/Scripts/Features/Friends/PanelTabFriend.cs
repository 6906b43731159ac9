/*
 * Shows the player's friend list, sorted by level or by last login, and offers a button that takes
 * and sends energy with all friends at once. Initialize wires the list view and the buttons.
 * RefreshData updates the count labels and rebuilds the list through SetFriends, which the sort
 * toggle and the energy exchange also call.
 */
using System.Linq;
using Valderix;
using AnalyticsEvents = Valderix.AnalyticsEvents;
using UnityEngine.Serialization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UniRx.Async;

public class PanelTabFriend : MonoBehaviour
{
    public Button btnSwitch;

    public Text txtFriendsLimit;
    public Text txtFriendsCount;

    public GameObject panelFriendsEmpty;

    public ListViewLayout listFriends;

    public Button btnOrder;
    public Button btnTakeAndSend;

    [FormerlySerializedAs("spriteOrderByLV")] public Sprite spriteOrderByLv;
    public Sprite spriteOrderByTime;

    /// <summary>
    /// True sorts by level, highest first; false sorts by LastLogin in ascending order.
    /// </summary>
    private bool _isRankByLv = true;

    public void Initialize()
    {
        listFriends.InitProperties();
        AddListeners();
    }

    public void SetSwitchListener(UnityAction action)
    {
        btnSwitch.onClick.RemoveAllListeners();
        btnSwitch.onClick.AddListener(action);
    }

    public void RefreshData()
    {
        txtFriendsCount.text = Singleton<FriendsManager>.Instance.Friends().Count.ToString();
        txtFriendsLimit.text = Singleton<FriendsManager>.Instance.MaxFriendCount().ToString();

        SetFriends();
    }

    private static void OnFriendAdded(GameObject go, object data, int order)
    {

        var friend = data as Friend;
        go.GetComponent<FriendsFrame>().Initialize(friend, "Friends");

    }

    private void OnOrderChanged()
    {
        Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.FriendEvents.ClickSortList());

        _isRankByLv = !_isRankByLv;
        // The button shows the sprite of the other order, meaning the order a click would switch
        // to.
        btnOrder.image.sprite = _isRankByLv ? spriteOrderByTime : spriteOrderByLv;

        Singleton<ModalFactory>.Instance.ShowLoadingModal();
        SetFriends();
        Singleton<ModalFactory>.Instance.HideLoadingModal();
    }

    /// <summary>
    /// An empty friend list turns on panelFriendsEmpty and returns early, leaving the cleared list
    /// empty. Otherwise the empty panel is hidden and one FriendsFrame row per friend is added in
    /// sorted order.
    /// </summary>
    private void SetFriends()
    {
        listFriends.ClearList();
        var result = Singleton<FriendsManager>.Instance.Friends();
        if (result.Count == 0)
        {
            panelFriendsEmpty.SetActive(true);
            return;
        }

        result = _isRankByLv ?
                    result.OrderByDescending(f => f.level).ToList() :
                    result.OrderBy(f => f.LastLogin).ToList();

        panelFriendsEmpty.SetActive(false);
        foreach (var friend in result)
        {
            listFriends.AddToList("Prefabs/PanelFriends/FriendsFrame", friend);
        }
    }

    /// <summary>
    /// The steps run in order: exchange energy, refresh the map and its displayed values, reload
    /// friend data, then refresh the friends panel and this list so counts and rows reflect the
    /// exchange. The finally block logs the click and hides the modal even when a step throws.
    /// </summary>
    private async void TakeAndSendEnergy()
    {
        try
        {
            Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.No);
            
            await Singleton<FriendsManager>.Instance.TakeReceiveAtOnce();
            await Singleton<MapManager>.Instance.ForceRefreshMap();
            Singleton<MapMenu>.Instance.UpdateGcDataValues();

            await Singleton<FriendsManager>.Instance.RefreshData();
            Singleton<PanelFriends>.Instance.RefreshData();

            SetFriends();
        }
        finally
        {
            Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.FriendEvents.ClickReceiveSendEnergy(), AnalyticsLoggerConfig.All);
            Singleton<ModalFactory>.Instance.HideLoadingModal();
        }
    }

    private void AddListeners()
    {
        listFriends.SetOnAddedEvent(OnFriendAdded);
        btnOrder.onClick.AddListener(OnOrderChanged);
        btnTakeAndSend.onClick.AddListener(TakeAndSendEnergy);
    }
}
