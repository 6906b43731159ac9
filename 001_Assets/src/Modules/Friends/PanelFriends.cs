/*
 * Hosts the friends panel with two stacked tabs, the friend list and add-friend, and swaps them
 * with a slide. Awake initializes both tabs and records their resting and off-screen positions.
 * OnEnable refreshes the energy counters and both tabs and registers the map back action. Either
 * tab's switch control triggers AnimationSwitch, which slides the tab behind out, raises it to the
 * front and slides it back in.
 */
using Valderix.AnalyticsEvents;
using Valderix.RequestModel;
using Valderix.ResponseModel;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PanelFriends : Singleton<PanelFriends>
{
    public const string PrefabPath = "Prefabs/PanelFriends/FriendsFrame";

    const float OutRatio = 1.2f;
    const float SwitchTime = 0.3f;

    public Text txtEnergySent;
    public Text txtEnergyLimit;

    public PanelTabAddFriend tabAddFriend;
    public PanelTabFriend tabFriends;

    Vector3 _origPosition;
    Vector3 _outPosition;
    bool _isSwitching = false;

    bool _isTabFriends = true;

    void Awake()
    {
        Initialize();
    }

    void OnEnable()
    {
        RefreshData();
        OnMapBackReceiver();
    }

    public void RefreshData()
    {
        txtEnergySent.text = Singleton<FriendsManager>.Instance.SentEnergyCount().ToString();
        txtEnergyLimit.text = Singleton<FriendsManager>.Instance.MaxSendEnergyCount().ToString();
        tabFriends.RefreshData();
        tabAddFriend.RefreshData();
    }

    void SwitchTab()
    {
        AnimationSwitch();   
        
    }

    void Initialize()
    {
        AddListeners();
        tabFriends.Initialize();
        tabAddFriend.Initialize();

        _origPosition = tabFriends.transform.localPosition;
        // Example: an x of 0 and a width of 800 give an out x of (0 + 800) * 1.2 = 960; y and z
        // stay unchanged.
        _outPosition = new Vector3((_origPosition.x + tabFriends.GetComponent<RectTransform>().rect.width) * OutRatio, _origPosition.y, _origPosition.z);
    }

    void AddListeners()
    {
        tabAddFriend.SetSwitchListener(SwitchTab);
        tabFriends.SetSwitchListener(SwitchTab);
    }
    async void AnimationSwitch()
    {
        // Switch requests are ignored while a slide is still running.
        if (_isSwitching) return;
        _isSwitching = true;
        Transform tabOne = tabFriends.transform;
        Transform tabTwo = tabAddFriend.transform;
        Transform transformToFront = _isTabFriends ? tabTwo : tabOne;
        Transform transformToBack = _isTabFriends ? tabOne : tabTwo;

        // The event is chosen from the flag before it flips at the end of this method.
        Singleton<AnalyticsManager>.Instance.Log(_isTabFriends ? FriendEvents.ClickTabMyFriends() : FriendEvents.ClickTabSearch());

        // Move to out position.
        await Singleton<AnimationUtil>.Instance.AnimateMove(_origPosition, _outPosition, SwitchTime, transformToFront, MoveTab);

        // Back to orig position.
        transformToFront.SetAsLastSibling();
        // Not awaited, so the flag flips and switching is allowed again while the tab is still
        // sliding back.
        Singleton<AnimationUtil>.Instance.AnimateMove(_outPosition, _origPosition, SwitchTime, transformToFront, MoveTab);
        transformToBack.SetAsFirstSibling();

        _isTabFriends = !_isTabFriends;
        _isSwitching = false;
    }

    static void MoveTab(Transform target, Vector3 position)
    {
        target.localPosition = position;
    }

    void OnMapBackReceiver()
    {
        // Registers a back action that returns to the previous screen.
        Singleton<MapMenu>.Instance.OnBackReceiverAsync(() => Singleton<ScenesController>.Instance.BackToPreviousScreenAsync());
    }
}
