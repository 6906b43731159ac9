/*
 * Holds client-side state and actions for the course's friend system. Each public call first
 * checks that the current course enables friends, then posts one request through RequestManager
 * and, for some calls, parses the JSON reply. RefreshData is the only call that fills the cached
 * limits, the sent-energy count, the request flag and the friend and request lists, and no other
 * call touches that cached friend data. Every failure, including the disabled check, passes
 * through HandleError, which shows a tip and rethrows, so awaiting callers still see the
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using Valderix.Exceptions;
using DirtyWords.Extensions.Custom;
using TMPro;
using UniRx.Async;

public class FriendsManager : Singleton<FriendsManager>
{
    /// <summary>
    /// Fallback for both limits, used until a refresh reads the server values and again after
    /// ResetAll.
    /// </summary>
    private const int DefaultLimit = 10;
    
    private int _limitFriendCount = DefaultLimit;
    private int _limitSendEnergyCount = DefaultLimit;
    private int _sentEnergyCount;
    private bool _hasFriendRequest;

    /// <summary>
    /// Both lists are handed out by reference through Friends() and FriendRequests(). RefreshData
    /// clears and refills these same instances, so references held elsewhere see the new contents.
    /// </summary>
    private readonly List<Friend> _friends = new List<Friend>();
    private readonly List<Friend> _requests = new List<Friend>();

    /// <summary>
    /// Read on every call, so a change of the current course takes effect at once without a
    /// refresh.
    /// </summary>
    public bool IsEnableFriendSystem() => CourseManager.Instance.CurrentCourse.IsEnableFriendSystem;

    public bool HasFriendRequest() => _hasFriendRequest;

    public int MaxFriendCount() => _limitFriendCount;

    public int MaxSendEnergyCount() => _limitSendEnergyCount;

    public int SentEnergyCount() => _sentEnergyCount;

    public List<Friend> Friends() => _friends;

    public List<Friend> FriendRequests() => _requests;

    public async UniTask RefreshData()
    {
        // State is reset before the request, so after a failure the manager reports the defaults
        // (limits of 10, zero sent, no requests, empty lists) rather than stale data.
        ResetAll();
        try
        {
            CheckFriendSystemEnabled();

            var serverResponse = await RequestManager.Instance.DoQueryAsync(APIFriends.RefreshData(), HTTPMethods.Post);
            ParseRefreshData(serverResponse.GetJsonData());
        }
        catch (Exception e)
        {
            HandleError(e);
        }
    }

    public async UniTask ToFriendTerritory(int friendGcId)
    {
        try
        {
            CheckFriendSystemEnabled();

            var serverResponse = await RequestManager.Instance.DoQueryAsync(APIFriends.ToFriendsTerritory(friendGcId), HTTPMethods.Post);
            // The reply holds a center_cell object whose x and y become the hex coordinate the
            // camera moves to.
            var json = (Dictionary<string, object>)serverResponse.GetJsonData()["center_cell"];

            // MoveToFriendsTerritory is async void, so this call returns without waiting for the
            // 0.5 second camera move, and an error inside the move does not reach HandleError
            // here.
            MoveToFriendsTerritory(Convert.ToSingle(json["x"]), Convert.ToSingle(json["y"]));
        }
        catch (Exception e)
        {
            HandleError(e);
        }
    }

    public async UniTask UnFriend(int friendGcId)
    {
        try
        {
            CheckFriendSystemEnabled();

            await RequestManager.Instance.DoQueryAsync(APIFriends.UnFriend(friendGcId), HTTPMethods.Post);
        }
        catch (Exception e)
        {
            HandleError(e);
        }
    }
    
    public async UniTask ReceiveEnergy(int friendGcId)
    {
        try
        {
            CheckFriendSystemEnabled();

            var serverResponse = await RequestManager.Instance.DoQueryAsync(APIFriends.ReceiveEnergyFromFriend(friendGcId), HTTPMethods.Post);
            // The server reply carries the new quota, which is written to the current user record.
            ParseAndAddQuota(serverResponse.GetJsonData());
        }
        catch (Exception e)
        {
            HandleError(e);
        }
    }
    
    public async UniTask SendEnergy(int friendGcId)
    {
        try
        {
            CheckFriendSystemEnabled();

            await RequestManager.Instance.DoQueryAsync(APIFriends.SendEnergyToFriend(friendGcId), HTTPMethods.Post);
        }
        catch (Exception e)
        {
            HandleError(e);
        }
    }
    
    public async UniTask SendInvitation(int friendGcId)
    {
        try
        {
            CheckFriendSystemEnabled();

            await RequestManager.Instance.DoQueryAsync(APIFriends.SendInvitation(friendGcId), HTTPMethods.Post);
        }
        catch (Exception e)
        {
            HandleError(e);
        }
    }
    
    public async UniTask AcceptInvitation(int friendGcId)
    {
        try
        {
            CheckFriendSystemEnabled();

            await RequestManager.Instance.DoQueryAsync(APIFriends.AcceptInvitation(friendGcId), HTTPMethods.Post);
        }
        catch (Exception e)
        {
            HandleError(e);
        }
    }
    
    public async UniTask RejectInvitation(int friendGcId)
    {
        try
        {
            CheckFriendSystemEnabled();

            await RequestManager.Instance.DoQueryAsync(APIFriends.RejectInvitation(friendGcId), HTTPMethods.Post);
        }
        catch (Exception e)
        {
            HandleError(e);
        }
    }

    public async UniTask CancelInvitation(int friendGcId)
    {
        try
        {
            CheckFriendSystemEnabled();

            await RequestManager.Instance.DoQueryAsync(APIFriends.RollbackInvitation(friendGcId), HTTPMethods.Post);
        }
        catch (Exception e)
        {
            HandleError(e);
        }
    }

    public async UniTask<List<Friend>> Search(string word)
    {
        List<Friend> friendList = new List<Friend>();
        // HandleError always rethrows, so the caller gets a list only after a successful parse and
        // otherwise receives the exception.
        try
        {
            CheckFriendSystemEnabled();

            ServerResponse serverResponse = await RequestManager.Instance.DoQueryAsync(APIFriends.Search(word), HTTPMethods.Post);
            friendList = ParseSearchResult(serverResponse.GetListJsonData());
        }
        catch (Exception e)
        {
            HandleError(e);
        }

        return friendList;
    }

    public async UniTask TakeReceiveAtOnce()
    {
        try
        {
            CheckFriendSystemEnabled();

            // Claims all pending received energy in one request; unlike ReceiveEnergy, it does not
            // update the local quota.
            await RequestManager.Instance.DoQueryAsync(APIFriends.TakeReceiveAtOnce(), HTTPMethods.Post);
        }
        catch (Exception e)
        {
            HandleError(e);
        }
    }

    private void CheckFriendSystemEnabled()
    {
        if (!IsEnableFriendSystem())
        {
            // The message is localized, and the exception goes through the caller's catch just
            // like a request error.
            throw new FunctionDisabledException(I2.Loc.ScriptLocalization.Get("Course/FunctionNotAvailable"));
        }
    }

    private static async void MoveToFriendsTerritory(float x, float y)
    {
        await CameraView.Instance.MoveTo(new HexCoord(x, y), 0.5f);
    }

    private void ResetAll()
    {
        _limitFriendCount = DefaultLimit;
        _limitSendEnergyCount = DefaultLimit;
        _sentEnergyCount = 0;
        _hasFriendRequest = false;
        
        _friends.Clear();
        _requests.Clear();
    }

    private static void ParseAndAddQuota(Dictionary<string, object> resultJson)
    {
        // Replaces the quota with the first entry of quota_info rather than adding to the old
        // value.
        UserManager.Instance.CurrentGc().quota = Convert.ToSingle(((List<object>) resultJson["quota_info"])[0]);
    }

    private static void HandleError(Exception e)
    {
        // Messages from ResponseHasErrorException are passed through ServerTranslationManager.T
        // before display; other exception messages are shown as they are.
        ModalFactory.Instance.ShowTip(
            e is ResponseHasErrorException
                ? ServerTranslationManager.Instance.T(e.Message)
                : e.Message, null, null, TextAlignmentOptions.TopLeft);

        // Rethrown after the tip so that the awaiting caller of each public method still fails.
        throw e;
    }

    private static List<Friend> ParseSearchResult(List<object> resultJson) => resultJson.Select(t => GetFriend((Dictionary<string, object>)t)).ToList();

    private void ParseRefreshData(Dictionary<string, object> jsonData)
    {
        // Stored as the count that SentEnergyCount returns.
        _sentEnergyCount = Convert.ToInt32(jsonData["gc_give_e"]);
        _hasFriendRequest = Convert.ToBoolean(jsonData["friend_request?"]);

        // limit is required: if the key is missing, the lookup throws, and by then ResetAll has
        // already cleared the lists.
        var limit = (Dictionary<string, object>)jsonData["limit"];
        _limitFriendCount = Convert.ToInt32(limit["friend"]);
        _limitSendEnergyCount = Convert.ToInt32(limit["energy"]);
        
        // request_info and friends_info may be absent, and the matching list then stays empty.
        if (jsonData.ContainsKey("request_info"))
        {
            foreach (var t in (List<object>) jsonData["request_info"])
            {
                _requests.Add(GetFriend((Dictionary<string, object>) t));
            }
        }
        
        if (jsonData.ContainsKey("friends_info"))
        {
            foreach (var t in (List<object>) jsonData["friends_info"])
            {
                _friends.Add(GetFriend((Dictionary<string, object>) t));
            }
        }
    }

    private static Friend GetFriend(Dictionary<string, object> jsonData)
    {
        // updated_at is converted to an int first and then to a DateTime by CommonUtil.
        int updatedAt = Convert.ToInt32(jsonData["updated_at"]);

        // nickname, profile_pic, invited and is_request must be present as keys but may be null,
        // which yields an empty string or false. send_me may be missing entirely and then reads as
        // false. Nicknames pass through the dirty-word sanitizer.
        return new Friend
        {
            gcId = Convert.ToInt32(jsonData["id"]), 
            level = Convert.ToInt32(jsonData["level"]),
            name = jsonData["nickname"] == null ? string.Empty : jsonData["nickname"].ToString().SanitizeDirtyWordsWithLovePaGamO(), 
            hasEnergyToMe = Convert.ToBoolean(jsonData["e_to_self"]), 
            hasSentEnergyToGc = Convert.ToBoolean(jsonData["e_to_gc"]), 
            updatedAt = CommonUtil.ConvertToDateTimeFromDouble(updatedAt), 
            photoUrl = jsonData["profile_pic"] == null ? string.Empty : jsonData["profile_pic"].ToString(),
            invited = jsonData["invited"] != null && Convert.ToBoolean(jsonData["invited"]),
            isRequest = jsonData["is_request"] != null && Convert.ToBoolean(jsonData["is_request"]),
            sendMe = jsonData.ContainsKey("send_me") && Convert.ToBoolean(jsonData["send_me"])
        };
    }
}
