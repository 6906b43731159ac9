/*
 * Shows one friend row in the gift list and sends the gift when the row is tapped. Initialize
 * stores the friend, monster id and quantity, and the click handler (wired once in Awake) posts
 * these to the server. Initialize also fills the name, level, last-login text and avatar. Every
 * outcome of the click ends by hiding the loading modal and closing the gift panel.
 */
using UniRx.Async;
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;
using System;

public class GiftListFrame : MonoBehaviour
{
    public Button btnGift;
    public Text txtName;
    public Text txtLevel;
    public Text txtOnline;
    public Image imgAvatar;
    public Image imgOnline;

    Friend _friend;
    int _monsterId;
    int _quantity;

    private void Awake()
    {
        // Wired once in Awake, so the handler reads whatever Initialize last stored in the fields.
        btnGift.onClick.AddListener(async () =>
        {
            try
            {
                Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes);
                ValderixRequest req = APIGameCharacter.SendGift(_friend.gcId, _monsterId, _quantity);
                await Singleton<RequestManager>.Instance.DoQueryAsync(req, HTTPMethods.Post);
                // After the gift request completes, the map is force-refreshed before the
                // confirmation message is shown.
                await Singleton<MapManager>.Instance.ForceRefreshMap();
                Singleton<ModalFactory>.Instance.ShowMessage(ScriptLocalization.Get("Gift/Sent"), TextAlignmentOptions.Center);
            }
            catch (Exception e)
            {
                if (e is Valderix.Exceptions.ResponseHasErrorException ex)
                {
                    // The response's "data" field names the error and becomes part of the
                    // localization key "Gift/Error/<data>".
                    string error = ex.ServerResponse.GetJsonData()["data"].ToString();
                    Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get("Gift/Error/" + error), null, null, TextAlignmentOptions.TopLeft);
                }
                else
                {
                    // Errors of any other type propagate, with the finally block still running
                    // first.
                    throw e;
                }
            }
            finally
            {
                Singleton<ModalFactory>.Instance.HideLoadingModal();
                // Closes the gift list after a success, a handled error or a propagated error
                // alike.
                Singleton<PanelGiftList>.Instance.Close();
            }
        });
    }

    public async void Initialize(Friend friend, int monsterId, int quantity)
    {
        _friend = friend;
        _monsterId = monsterId;
        _quantity = quantity;
        txtName.text = _friend.name;
        txtLevel.text = _friend.level.ToString();
        ConvertLastLogin();

        if (_friend.photoUrl == "null") return;
        try
        {
            var user = await Singleton<UserManager>.Instance.GetUserByGcId(_friend.gcId);
            imgAvatar.sprite = Singleton<CharacterManager>.Instance.GetCharacterHexSprite(user.Gc().Character().key);
        }
        catch { }
    }

    void ConvertLastLogin()
    {
        System.TimeSpan lastLogin = _friend.LastLogin;
        int days = lastLogin.Days;
        int hours = lastLogin.Hours;
        int minutes = lastLogin.Minutes;

        // Unlike FriendsFrame, this row hides the online icon instead of swapping sprites; the
        // icon is enabled only in the under-15-minutes case.
        imgOnline.enabled = false;
        string timeStr;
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
            imgOnline.enabled = true;
        }

        txtOnline.text = timeStr;
    }
}
