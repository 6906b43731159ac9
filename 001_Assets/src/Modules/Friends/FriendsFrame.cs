/*
 * Drives one friend row that works in one of three modes: friends (receive and send energy),
 * request (accept or decline an invitation) or search (send or cancel an invitation). Initialize
 * fills the name, level and last-login text, wires the profile button, picks the mode and finally
 * loads the avatar asynchronously. Each mode sets its sprites and visibility and then replaces the
 * button listeners, so the row's buttons act on the stored _friend. A successful action either
 * updates _friend in place or asks FriendsManager and PanelFriends to reload.
 */
using Valderix.AnalyticsEvents;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

public class FriendsFrame : MonoBehaviour
{
    /// <summary>
    /// These are the display types Initialize accepts; any other value leaves the buttons as they
    /// are.
    /// </summary>
    public const string DisplayTypeFriends = "Friends";
    public const string DisplayTypeRequest = "Request";
    public const string DisplayTypeSearch = "Search";

    #region I2 Translation Keys
    const string TextKeyInvite = "Friends/Invite";
    const string TextKeyCancelInvitation = "Friends/CancelInvitation";
    const string TextKeyInvitationDeclined = "Friends/InvitationDeclined";
    const string TextKeyInvitationAccepted = "Friends/InvitationAccepted";
    const string TextKeyInvitationCanceled = "Friends/InvitationCanceled";
    const string TextKeyInvitationSent = "Friends/InvitationSent";
    #endregion

    public Button btnLeft;
    public Button btnRight;
    public CommonButton btnWhole;
    public Button btnProfile;

    public Sprite spriteSendEnergy;
    public Sprite spriteSendEnergyPressed;
    public Sprite spriteSendEnergyDisabled;
    public Sprite spriteReceiveEnergy;
    public Sprite spriteReceiveEnergyPressed;
    public Sprite spriteAccept;
    public Sprite spriteAcceptPressed;
    public Sprite spriteDelete;
    public Sprite spriteDeletePressed;
    public Sprite spriteOnline;
    public Sprite spriteOffline;

    public TMP_Text txtBtnWhole;
    public Text txtName;
    public Text txtLevel;
    public Text txtOnline;
    public Image imgAvatar;
    public Image imgOnline;

    Friend _friend;
    User _user;

    public async void Initialize(Friend friend, string type = DisplayTypeFriends)
    {
        _friend = friend;

        if (txtName != null)
        {
            txtName.text = _friend.name;
        }
        if (txtLevel != null)
        {
            txtLevel.text = _friend.level.ToString();
        }

        // A profile click fetches the user record and then opens the other-user info panel with
        // it.
        btnProfile.onClick.AddListener(async () =>
        {
            Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes);
            try
            {
                await RefreshUserData();
            }
            catch
            {
                // Only the failure path hides the loading modal in this handler, and the exception
                // is rethrown after RefreshUserData has logged it.
                Singleton<ModalFactory>.Instance.HideLoadingModal();
                throw;
            }
            Singleton<ModalPanelFactory>.Instance.ShowOtherUserInfoPanel(_user);
        });
        ConvertLastLogin();

        // A request row whose friend has no pending request is shown as a search row, so it offers
        // invite or cancel instead of accept or decline.
        if (type == DisplayTypeRequest && !friend.isRequest)
        {
            type = DisplayTypeSearch;
        }
        InitWithType(type);

        // A photoUrl holding the literal text "null" skips the avatar lookup and keeps the
        // prefab's image.
        if (_friend.photoUrl == "null") return;
        try
        {
            // The avatar lookup runs after the rest of the row is set up; any failure is swallowed
            // and the current sprite stays.
            var user = await Singleton<UserManager>.Instance.GetUserByGcId(_friend.gcId);
            imgAvatar.sprite = Singleton<CharacterManager>.Instance.GetCharacterHexSprite(user.Gc().Character().key);
        }
        catch { }
    }

    void InitWithType(string type)
    {
        // Rows that lack any of these buttons or the label show only the name, level and online
        // state.
        if (btnLeft == null || btnRight == null || btnWhole == null || txtBtnWhole == null)
        {
            return;
        }

        switch (type)
        {
            case DisplayTypeFriends:
                SetTypeFriends();
                break;
            case DisplayTypeRequest:
                SetTypeRequest();
                break;
            case DisplayTypeSearch:
                SetTypeSearch();
                break;
        }
    }

    void SetTypeFriends()
    {
        btnWhole.gameObject.SetActive(false);

        // Only the pressed sprites (and the disabled sprite for send) are set here; the normal
        // sprite comes from image.sprite below.
        SpriteState receieSprites = new SpriteState();
        SpriteState sendState = new SpriteState();
        receieSprites.pressedSprite = spriteReceiveEnergyPressed;
        sendState.pressedSprite = spriteSendEnergyPressed;
        sendState.disabledSprite = spriteSendEnergyDisabled;

        btnLeft.image.sprite = spriteReceiveEnergy;
        btnLeft.spriteState = receieSprites;

        btnRight.image.sprite = spriteSendEnergy;
        btnRight.spriteState = sendState;

        // Receive is shown only while the friend has energy waiting. Send stays visible but
        // becomes non-interactive once energy was sent, so it shows the disabled sprite.
        btnLeft.gameObject.SetActive(_friend.hasEnergyToMe);
        btnRight.interactable = !_friend.hasSentEnergyToGc;

        AddFriendListener();
    }

    void SetTypeRequest()
    {
        btnWhole.gameObject.SetActive(false);

        SpriteState acceptSprites = new SpriteState();
        SpriteState deleteState = new SpriteState();
        acceptSprites.pressedSprite = spriteAcceptPressed;
        deleteState.pressedSprite = spriteDeletePressed;

        btnLeft.image.sprite = spriteAccept;
        btnLeft.spriteState = acceptSprites;

        btnRight.image.sprite = spriteDelete;
        btnRight.spriteState = deleteState;

        btnLeft.gameObject.SetActive(true);
        btnRight.gameObject.SetActive(true);

        AddRequestListener();
    }

    void SetTypeSearch()
    {
        btnLeft.gameObject.SetActive(false);
        btnRight.gameObject.SetActive(false);
        // The invite button is hidden on rows for people who are already friends.
        btnWhole.gameObject.SetActive(!_friend.IsFriend);
        // The invited and not-invited states get different background colors and labels (cancel
        // versus invite).
        string bgColor = _friend.invited ? "#FA0010" : "#FF4D00";
        btnWhole.SetBgColor(bgColor);
        string textKey = _friend.invited ? TextKeyCancelInvitation : TextKeyInvite;
        txtBtnWhole.text = ScriptLocalization.Get(textKey);

        AddSearchListener();
    }

    void AddFriendListener()
    {
        // 消除原先設定的動作, 改為各自設定按鈕動作
        btnLeft.onClick.RemoveAllListeners();
        btnRight.onClick.RemoveAllListeners();

        // 取回能量的動作
        btnLeft.onClick.AddListener(async () =>
        {
            try
            {
                Singleton<AnalyticsManager>.Instance.Log(FriendEvents.ClickReceiveEnergy());
                Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.No);
                await Singleton<FriendsManager>.Instance.ReceiveEnergy(_friend.gcId);
                // After receiving, the map is force-refreshed and the menu's Gc values are
                // updated. The button is then hidden and the local flag cleared, so a later
                // rebuild keeps it hidden.
                await Singleton<MapManager>.Instance.ForceRefreshMap();
                Singleton<MapMenu>.Instance.UpdateGcDataValues();
                btnLeft.gameObject.SetActive(false);
                _friend.hasEnergyToMe = false;
            }
            finally
            {
                Singleton<ModalFactory>.Instance.HideLoadingModal();
            }

        });

        // 送出能量的動作
        btnRight.onClick.AddListener(async () =>
        {
            try
            {
                Singleton<AnalyticsManager>.Instance.Log(FriendEvents.ClickSendEnergy());
                Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.No);
                await Singleton<FriendsManager>.Instance.SendEnergy(_friend.gcId);
                // The local flag mirrors the server change so a later SetTypeFriends keeps the
                // button disabled.
                _friend.hasSentEnergyToGc = true;
                btnRight.interactable = false;

            }
            finally
            {
                Singleton<ModalFactory>.Instance.HideLoadingModal();
            }
        });
    }

    void AddRequestListener()
    {
        // 消除原先設定的動作, 改為各自設定按鈕動作
        btnLeft.onClick.RemoveAllListeners();
        btnRight.onClick.RemoveAllListeners();

        // 接受邀請的動作
        btnLeft.onClick.AddListener(async () =>
        {
            try
            {
                Singleton<AnalyticsManager>.Instance.Log(FriendEvents.ClickAcceptInvitation());
                Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes);
                await Singleton<FriendsManager>.Instance.AcceptInvitation(_friend.gcId);
                Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get(TextKeyInvitationAccepted), null, null, TextAlignmentOptions.TopLeft);
                // Reloads the manager data and then PanelFriends, which redraws both tabs from it.
                await RefreshData();
            }
            finally
            {
                Singleton<ModalFactory>.Instance.HideLoadingModal();
            }
        });

        // 拒絕邀請的動作
        btnRight.onClick.AddListener(async () =>
        {
            try
            {
                Singleton<AnalyticsManager>.Instance.Log(FriendEvents.ClickRejectInvitation());
                Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes);
                await Singleton<FriendsManager>.Instance.RejectInvitation(_friend.gcId);
                Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get(TextKeyInvitationDeclined), null, null, TextAlignmentOptions.TopLeft);
                await RefreshData();
            }
            finally
            {
                Singleton<ModalFactory>.Instance.HideLoadingModal();
            }
        });
    }

    void AddSearchListener()
    {
        btnWhole.AddClick(async () =>
        {
            try
            {
                Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes);
                // The invited flag decides the call: cancel when already invited, invite
                // otherwise.
                if (_friend.invited)
                {
                    Singleton<AnalyticsManager>.Instance.Log(FriendEvents.ClickCancelInvitation());
                    await Singleton<FriendsManager>.Instance.CancelInvitation(_friend.gcId);
                }
                else
                {
                    Singleton<AnalyticsManager>.Instance.Log(FriendEvents.ClickSendInvitation());
                    await Singleton<FriendsManager>.Instance.SendInvitation(_friend.gcId);
                }

                // The tip is chosen before the flag flips. With invited true the cancel has just
                // succeeded, so the "canceled" tip is shown and ResetInvitationButton(false)
                // redraws the button as Invite.
                Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get(_friend.invited ? TextKeyInvitationCanceled : TextKeyInvitationSent), null, null, TextAlignmentOptions.TopLeft);
                ResetInvitationButton(!_friend.invited);
            }
            finally
            {
                Singleton<ModalFactory>.Instance.HideLoadingModal();
            }
        }, true);
    }

    void ResetInvitationButton(bool isInvite)
    {
        // 成功後, FriendsManager 的資料不會 refresh, 自己側改 invited 內容
        _friend.invited = isInvite;
        // Redraws the button label, color and listener from the new flag.
        SetTypeSearch();
    }

    static async UniTask RefreshData()
    {
        // Manager data must reload first because PanelFriends.RefreshData reads its counters from
        // FriendsManager.
        await Singleton<FriendsManager>.Instance.RefreshData();
        Singleton<PanelFriends>.Instance.RefreshData();
    }

    async UniTask RefreshUserData()
    {
        try
        {
            var user = await Singleton<UserManager>.Instance.GetUserByGcId(_friend.gcId);
            _user = user;
        }
        catch (System.Exception e)
        {
            // Logs the message and rethrows, so the profile handler still sees the failure.
            Debug.LogError(e.Message);
            throw;
        }
    }

    void ConvertLastLogin()
    {
        // TimeSpan.Days counts whole days, while Hours and Minutes are components (0-23 and 0-59),
        // so the largest non-zero unit decides the text below.
        System.TimeSpan lastLogin = _friend.LastLogin;
        int days = lastLogin.Days;
        int hours = lastLogin.Hours;
        int minutes = lastLogin.Minutes;

        if (imgOnline == null || txtOnline == null)
        {
            return;
        }

        // 預設設成離線
        imgOnline.sprite = spriteOffline;

        string timeStr;
        // Examples: 1 day 5 h shows "1" with the days label, 3 h 40 min shows "3" with the hour
        // label and 20 min shows "20". Under 15 minutes counts as online and switches to the
        // online sprite.
        if (days >= 1)
        {
            timeStr = days + " " + ScriptLocalization.Get("Global/Days");
        }
        else if (hours >= 1)
        {
            timeStr = hours + " " + ScriptLocalization.Get("Global/InitialHour");
        }
        else if (minutes >= 15)
        {
            timeStr = minutes + " " + ScriptLocalization.Get("Global/InitialMinute");
        }
        else
        {
            timeStr = ScriptLocalization.Get("Global/Online");
            imgOnline.sprite = spriteOnline;
        }

        txtOnline.text = timeStr;
    }
}
