/*
 * Displays another player's profile with friend actions: messaging, jumping to their territory,
 * unfriending, and sending or cancelling a friend invitation. SetUser stores the user. Only when
 * the friend system is enabled does it read the pending-invitation flag and set the add-friend
 * sprites. After slide-in, the base calls RefreshGcProfile, which shows either the three friend
 * buttons or the add button. _isInvited chooses the next invitation request and the button
 * sprites, and it flips only after a request succeeds. Button listeners are attached once, in
 * Awake.
 */
using System;
using UniRx.Async;
using DG.Tweening;
using I2.Loc;
using TMPro;
using Valderix;
using Valderix.AnalyticsEvents;
using UnityEngine;
using UnityEngine.UI;

public class OtherUserInfoPanel : UserInfoPanelBasic
{

    private const string TxtKeyFriendDeleted = "Friends/FriendDeleted";
    private const string TxtKeyDeleteFriendConfirm = "Friends/ConfirmDeleteFriend";
    private const string TxtKeyInvitationCanceled = "Friends/InvitationCanceled";
    private const string TxtKeyInvitationSent = "Friends/InvitationSent";

    public Button btnMessage, btnLocation, btnDelete, btnAddFriend;

    public Sprite spriteInvite, spriteInvitePressed;
    public Sprite spriteCancelInvite, spriteCancelInvitePressed;

    /// <summary>
    /// True while an invitation to this user is pending. It is read from the game character in
    /// SetUser and flipped only in SendOrCancelInvitation.
    /// </summary>
    bool _isInvited;


    private void Awake()
    {
        init();
        AddListeners();
    }

    public override void SetUser(User user)
    {
        base.SetUser(user);
        if (!Singleton<FriendsManager>.Instance.IsEnableFriendSystem())
            return;
        _isInvited = _user.Gc().isInvited;
        SwitchAddButtonSprite();
    }

    public override void TogglePanel()
    {
        base.TogglePanel();
        // IsPanelHidden is read after base.TogglePanel has run, so this branch follows the state
        // the toggle produced.
        if (IsPanelHidden)
            OnMapBackReceiver();
    }

    protected override void RefreshGcProfile()
    {
        base.RefreshGcProfile();
        // The add button shows only for non-friends and the other three only for friends. All four
        // are hidden when the friend system is off.
        SetFriendButtonsVisibility(Singleton<FriendsManager>.Instance.IsEnableFriendSystem(), _gc.is_friend);
    }

    void AddListeners()
    {
        btnMessage.onClick.AddListener(async () =>
        {
            Singleton<AnalyticsManager>.Instance.Log(HexagonMapEvents.ClickFriendMessage());

            var sendMessagePanel = Singleton<HexagonInfoPanel>.Instance.sendMessagePanel;
            sendMessagePanel.gameObject.SetActive(true);
            Singleton<MapMenu>.Instance.HideBtnBack();
            // The back button is hidden before the await, and the send panel is shown only once
            // its receiver has been refreshed.
            await sendMessagePanel.RefreshReceiver(_user);
            sendMessagePanel.Show();
        });
        btnLocation.onClick.AddListener(MoveToPlayer);
        btnDelete.onClick.AddListener(() =>
            Singleton<ModalFactory>.Instance.ShowConfirm(Modal.ConfirmType.YesNo,
                ScriptLocalization.Get(TxtKeyDeleteFriendConfirm),
                DeleteFriend)
        );
        btnAddFriend.onClick.AddListener(async () =>
        {
            try
            {
                Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.No, "");
                await SendOrCancelInvitation();
                // This runs only if the request did not throw, so the sprite keeps matching
                // _isInvited. The finally block hides the loading modal either way.
                SwitchAddButtonSprite();
            }
            finally
            {
                Singleton<ModalFactory>.Instance.HideLoadingModal();
            }
        });
    }

    async UniTask SendOrCancelInvitation()
    {
        // The request and the tip key are both chosen from the state before the flip. For example,
        // when _isInvited is false, this sends an invitation, picks InvitationSent, and then sets
        // the flag to true.
        var invitationTask = _isInvited
            ? Singleton<FriendsManager>.Instance.CancelInvitation(_user.Gc().id)
            : Singleton<FriendsManager>.Instance.SendInvitation(_user.Gc().id);
        var invitationTextKey = _isInvited
            ? TxtKeyInvitationCanceled
            : TxtKeyInvitationSent;
        Singleton<AnalyticsManager>.Instance.Log(
            _isInvited ? FriendEvents.ClickCancelInvitation() : FriendEvents.ClickSendInvitation());

        await invitationTask;
        // If the awaited task throws, the flag is not flipped and no tip is shown.
        _isInvited = !_isInvited;
        Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get(invitationTextKey), null, null,
            TextAlignmentOptions.TopLeft);
    }

    void SetFriendButtonsVisibility(bool isFriendSystemEnabled, bool isFriend)
    {
        // The non-short-circuit & gives the same result as && for these bool arguments.
        btnMessage.gameObject.SetActive(isFriendSystemEnabled & isFriend);
        btnLocation.gameObject.SetActive(isFriendSystemEnabled & isFriend);
        btnDelete.gameObject.SetActive(isFriendSystemEnabled & isFriend);
        btnAddFriend.gameObject.SetActive(isFriendSystemEnabled && !isFriend);
    }

    async void MoveToPlayer()
    {
        Singleton<AnalyticsManager>.Instance.Log(FriendEvents.ClickToFriendLocation());

        // The order is: travel to the friend's territory, clear map UIs, switch the renderer,
        // return to the map, wait two seconds, then look up the friend's centre hex by _gc.id and
        // select it.
        await Singleton<FriendsManager>.Instance.ToFriendTerritory(_gc.id);
        Singleton<MapSceneManager>.Instance.ClearMapUIs();
        Singleton<MapSceneManager>.Instance.SwitchMapRenderer(true);
        Singleton<MapMenu>.Instance.BackCommandToMap();
        await UniTask.Delay(TimeSpan.FromSeconds(2));

        var hexCoord = await Singleton<HexagonManager>.Instance.GetCenterHexCoordByUserGcId(_gc.id);
        await Singleton<HexagonSelectManager>.Instance.SelectHexagonOn(hexCoord);
    }

    /// <summary>
    /// Reached only through the Yes button of the confirm dialog. After unfriending, it reloads
    /// friend data and refreshes a PanelFriends if one is found, including inactive ones. It then
    /// re-runs RefreshGcProfile so button visibility is recomputed from _gc.is_friend.
    /// </summary>
    async void DeleteFriend()
    {
        try
        {
            Singleton<AnalyticsManager>.Instance.Log(FriendEvents.ClickDeleteFriend());
            Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, "");
            await Singleton<FriendsManager>.Instance.UnFriend(_gc.id);
            await Singleton<FriendsManager>.Instance.RefreshData();
            FindObjectOfType<PanelFriends>(true)?.RefreshData();
            RefreshGcProfile();
            Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get(TxtKeyFriendDeleted), null, null,
                TextAlignmentOptions.TopLeft);
        }
        finally
        {
            Singleton<ModalFactory>.Instance.HideLoadingModal();
        }
    }

    void SwitchAddButtonSprite()
    {
        // The pressed look comes from the Button's SpriteState, while the normal look comes from
        // the image sprite; both follow _isInvited.
        var pressedState = new SpriteState
        {
            pressedSprite = _isInvited
                ? spriteCancelInvitePressed
                : spriteInvitePressed
        };
        btnAddFriend.image.sprite = _isInvited
            ? spriteCancelInvite
            : spriteInvite;
        btnAddFriend.spriteState = pressedState;
    }
}
