/*
 * Runs the contest session over the ActionContestQuestion realtime namespace and turns its JSON
 * pushes into typed events for the UI. Start subscribes the server events, adding the connect
 * handler only when the namespace is not yet open; either an already open namespace or a later
 * connect leads to CheckJoin. CheckJoin emits a refresh whose reply decides between a fresh join
 * and a resume. Screens register through the Add and Remove methods, and each handler parses its
 * payload into ContestUser, ContestRoom, ContestAnswer or ContestResult before raising the
 * matching event. Pausing the app leaves the room as pending, and resuming runs CheckJoin again.
 */
using System.Collections.Generic;
using DaltetoRealtime;
using SimpleJSON;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class ContestManager : Singleton<ContestManager>
{
    /// <summary>
    /// Delegates for the events below; each handler invokes at most one of them with the parsed
    /// payload.
    /// </summary>
    public delegate void OnAllMemberJoined(List<ContestUser> roomPlayers);

    public delegate void OnNextQuestion(int nextQNum, int maxQNum);

    public delegate void OnPlayerJoined(ContestUser joinedPlayer);

    public delegate void OnPlayerLeft(ContestUser user);

    public delegate void OnPlayerReady(List<ContestUser> readyPlayers);

    public delegate void OnReceiveAnswer(ContestUser user, ContestAnswer ans, int score);

    public delegate void OnRefresh(ContestRoom room);

    public delegate void OnShowResult(List<ContestResult> results);

    public delegate void OnStartContest();

    /// <summary>
    /// Every action passed to SubscribeAction is kept here so UnsubscribeActions can hand the same
    /// instances back in OnDestroy.
    /// </summary>
    private readonly List<RealtimeAction> _subscribedContestActions = new List<RealtimeAction>();

    /// <summary>
    /// Private events: outside code can only attach and detach through the Add and Remove methods,
    /// and raising stays inside this class.
    /// </summary>
    private event OnPlayerJoined OnPlayerJoinedListener;
    private event OnAllMemberJoined OnAllMemberJoinedListener;
    private event OnPlayerReady OnPlayerReadyListener;
    private event OnNextQuestion OnNextQuestionListener;
    private event OnStartContest OnStartContestListener;
    private event OnReceiveAnswer OnReceiveAnswerListener;
    private event OnShowResult OnShowResultListener;
    private event OnPlayerLeft OnPlayerLeftListener;
    private event OnRefresh OnRefreshListener;

    private void Start()
    {
        // When the namespace is already open no connect event is expected, so the connect handler
        // is skipped and CheckJoin is called directly below; otherwise HandlConnect runs CheckJoin
        // once connected.
        SubscribeActions(!IsOpen());

        ModalFactory.Instance.ShowLoadingModal();

        if (IsOpen())
        {
            CheckJoin();
        }
    }

    private void OnApplicationPause(bool isPause)
    {
        Debug.Log($"Application Pause: {isPause}");
        // Going to background sends LeaveRoom with isPending true; returning to foreground runs
        // CheckJoin, which resumes if the refresh reply still carries a room.
        if (isPause)
        {
            LeaveRoom(true);
        }
        else
        {
            CheckJoin();
        }
    }

    private void OnDestroy()
    {
        UnsubscribeActions();
    }

    public bool IsOpen() => RealtimeCenter.Instance.IsOpen(ActionContestQuestion.Namespace);

    public void PlayerReady()
    {
        RealtimeCenter.Instance.EmitAction(
            ActionContestQuestion.PlayerReady(UserManager.Instance.currentUser.id));
    }

    public void QuestionLoaded()
    {
        RealtimeCenter.Instance.EmitAction(
            ActionContestQuestion.QuestionLoaded(UserManager.Instance.currentUser.id));
    }

    public void SubmitAnswer(ContestAnswer ans)
    {
        RealtimeCenter.Instance.EmitAction(
            ActionContestQuestion.SubmitAnswer(UserManager.Instance.currentUser.id, ans));
    }

    /// <summary>
    /// isPending defaults to false; within this class only OnApplicationPause passes true.
    /// </summary>
    public void LeaveRoom(bool isPending = false)
    {
        RealtimeCenter.Instance.EmitAction(
            ActionContestQuestion.LeaveRoom(UserManager.Instance.currentUser.id, isPending));
    }

    /// <summary>
    /// These use delegate combination, so adding the same handler twice makes it fire twice until
    /// it is removed twice.
    /// </summary>
    public void AddOnPlayerJoinedListener(OnPlayerJoined l) => OnPlayerJoinedListener += l;
    public void AddOnAllMemberJoinedListener(OnAllMemberJoined l) => OnAllMemberJoinedListener += l;

    public void AddOnPlayerReadyListener(OnPlayerReady l) => OnPlayerReadyListener += l;

    public void AddOnNextQuestionListener(OnNextQuestion l) => OnNextQuestionListener += l;
    public void AddOnStartContestListener(OnStartContest l) => OnStartContestListener += l;

    public void AddOnReceiveAnswerListener(OnReceiveAnswer l) => OnReceiveAnswerListener += l;

    public void AddOnShowResultListener(OnShowResult l) => OnShowResultListener += l;

    public void AddOnPlayerLeftListener(OnPlayerLeft l) => OnPlayerLeftListener += l;

    public void AddOnRefreshListener(OnRefresh l) => OnRefreshListener += l;

    public void RemoveOnPlayerJoinedListener(OnPlayerJoined l) => OnPlayerJoinedListener -= l;

    public void RemoveOnAllMemberJoinedListener(OnAllMemberJoined l) => OnAllMemberJoinedListener -= l;

    public void RemoveOnPlayerReadyListener(OnPlayerReady l) => OnPlayerReadyListener -= l;

    public void RemoveOnNextQuestionListener(OnNextQuestion l) => OnNextQuestionListener -= l;

    public void RemoveOnStartContestListener(OnStartContest l) => OnStartContestListener -= l;

    public void RemoveOnReceiveAnswerListener(OnReceiveAnswer l) => OnReceiveAnswerListener -= l;

    public void RemoveOnShowResultListener(OnShowResult l) => OnShowResultListener -= l;

    public void RemoveOnPlayerLeftListener(OnPlayerLeft l) => OnPlayerLeftListener -= l;

    public void RemoveOnRefreshListener(OnRefresh l) => OnRefreshListener -= l;

    /// <summary>
    /// The reply goes to HandleCheckJoin, which picks between a fresh join and a resume.
    /// </summary>
    private void CheckJoin()
    {
        User user = UserManager.Instance.currentUser;
        RealtimeCenter.Instance.EmitAction(
            ActionContestQuestion.Refresh(user.id, HandleCheckJoin));
    }

    /// <summary>
    /// isResume comes from HandleCheckJoin: true only when a refresh reply carried a room.
    /// </summary>
    private static void JoinRoom(bool isResume = false)
    {
        Debug.Log($"Join room (isResume: {isResume})");

        User user = UserManager.Instance.currentUser;
        Gamecharacter currentGc = UserManager.Instance.CurrentGc();

        RealtimeCenter.Instance.EmitAction(
            ActionContestQuestion.JoinRoom(user.id, user.account, currentGc.character_id, isResume));
    }

    private void HandlConnect(ActionResponse res)
    {
        Debug.Log("Contest Realtime Server connected");
        // Connect only triggers the join check; the join itself waits for the refresh reply.
        CheckJoin();
    }

    private void HandleCheckJoin(ActionResponse res)
    {
        Debug.Log("Check Join Refresh data received");

        // ParseRoom returns null when the reply has no room object, which leads to a fresh join;
        // any parsed room, whatever its status, leads to a resume.
        if (ParseRoom(res.ResponseJsonObj) == null)
        {
            JoinRoom();
        }
        else
        {
            JoinRoom(true);
        }
    }

    private void HandleRefresh(ActionResponse res)
    {
        Debug.Log("Refresh data received");
        // Passes null to listeners when the reply carries no room object.
        OnRefreshListener?.Invoke(ParseRoom(res.ResponseJsonObj));
    }

    private void HandlePlayerJoined(ActionResponse res)
    {
        OnPlayerJoinedListener?.Invoke(ParsePlayer(res.ResponseJsonObj));
    }

    private void HandleAllMemberJoined(ActionResponse res)
    {
        OnAllMemberJoinedListener?.Invoke(ParsePlayers(res.ResponseJsonObj));
    }

    private void HandlePlayerReady(ActionResponse res)
    {
        OnPlayerReadyListener?.Invoke(ParsePlayers(res.ResponseJsonObj));
    }

    private void HandleNextQuestion(ActionResponse res)
    {
        // Returns before parsing when nobody listens; curQuestionNum and maxQuestionNum read as 0
        // if missing, since AsInt on an absent node gives 0.
        if (OnNextQuestionListener == null) return;
        JSONNode obj = res.ResponseJsonObj;
        int nextQNum = obj["curQuestionNum"].AsInt;
        int maxQNum = obj["maxQuestionNum"].AsInt;
        OnNextQuestionListener.Invoke(nextQNum, maxQNum);
    }

    private void HandleStartContest(ActionResponse res)
    {
        OnStartContestListener?.Invoke();
    }

    private void HandleReceiveAnswer(ActionResponse res)
    {
        // Skips parsing when there is no listener; the payload holds player and answer as nested
        // objects and score as an int.
        if (OnReceiveAnswerListener == null) return;
        JSONNode obj = res.ResponseJsonObj;
        ContestUser user = ParsePlayer(obj["player"]);
        ContestAnswer ans = ParseAnswer(obj["answer"]);
        int score = obj["score"].AsInt;
        OnReceiveAnswerListener?.Invoke(user, ans, score);
    }

    private void HandleShowResult(ActionResponse res)
    {
        OnShowResultListener?.Invoke(ParseResults(res.ResponseJsonObj));
    }

    private void HandlePlayerLeft(ActionResponse res)
    {
        OnPlayerLeftListener?.Invoke(ParsePlayer(res.ResponseJsonObj));
    }

    private static void HandleDisconnect(ActionResponse res)
    {
        Debug.Log("On Server Disconnect");
        // Shows a tip and hands ShowTip the switch to HexagonMap as its callback.
        ModalFactory.Instance.ShowTip("Disconnected From Server",
            () => ScenesController.ToScenes("HexagonMap"));
    }

    private void SubscribeActions(bool isAddOnConnect = false)
    {
        // Added only when Start found the namespace closed, so an already open connection does not
        // run CheckJoin a second time through this handler.
        if (isAddOnConnect)
            _subscribedContestActions.Add(ActionContestQuestion.OnConnect(HandlConnect));
        _subscribedContestActions.Add(ActionContestQuestion.OnRefresh(HandleRefresh));
        _subscribedContestActions.Add(ActionContestQuestion.OnPlayerJoined(HandlePlayerJoined));
        _subscribedContestActions.Add(ActionContestQuestion.OnAllMemberJoined(HandleAllMemberJoined));
        _subscribedContestActions.Add(ActionContestQuestion.OnPlayerReady(HandlePlayerReady));
        _subscribedContestActions.Add(ActionContestQuestion.OnNextQuestion(HandleNextQuestion));
        _subscribedContestActions.Add(ActionContestQuestion.OnStartContest(HandleStartContest));
        _subscribedContestActions.Add(ActionContestQuestion.OnReceiveAnswer(HandleReceiveAnswer));
        _subscribedContestActions.Add(ActionContestQuestion.OnShowResult(HandleShowResult));
        _subscribedContestActions.Add(ActionContestQuestion.OnPlayerLeft(HandlePlayerLeft));
        _subscribedContestActions.Add(ActionContestQuestion.OnDisconnect(HandleDisconnect));

        // Only Start calls this, once, so each action is subscribed a single time.
        foreach (RealtimeAction contestAction in _subscribedContestActions)
        {
            RealtimeCenter.Instance.SubscribeAction(contestAction);
        }
    }

    private void UnsubscribeActions()
    {
        foreach (RealtimeAction contestAction in _subscribedContestActions)
        {
            RealtimeCenter.Instance.UnsubscribeAction(contestAction);
        }
    }


    private ContestRoom ParseRoom(JSONNode roomData)
    {
        JSONNode room = roomData["room"];
        // AsObject is null when room is missing, JSON null or not an object, which is how
        // HandleCheckJoin and HandleRefresh see no room.
        if (room.AsObject == null) return null;
        return new ContestRoom
        {
            id = room["id"].Value, status = room["status"].Value, maxPlayers = room["maxPlayers"].AsInt,
            maxQuestions = room["maxQuestions"].AsInt, curQuestion = room["curQuestion"].AsInt,
            players = ParsePlayers(room["players"])
        };
    }

    private static ContestUser ParsePlayer(JSONNode playerData)
    {
        // Numeric fields read through AsInt become 0 when missing; resumeDeadline stays the raw
        // string.
        return new ContestUser
        {
            id = playerData["id"].AsInt, status = playerData["status"].Value, name = playerData["name"].Value,
            numCorrect = playerData["numCorrect"].AsInt, numIncorrect = playerData["numIncorrect"].AsInt,
            characterId = playerData["characterId"].AsInt, resumeDeadline = playerData["resumeDeadline"].Value
        };
    }

    private static ContestAnswer ParseAnswer(JSONNode answerData)
    {
        // The server's qNum key fills qid.
        return new ContestAnswer {qid = answerData["qNum"].AsInt, isCorrect = answerData["isCorrect"].AsBool};
    }

    private static ContestResult ParseResult(JSONNode resultData)
    {
        // Results reuse the player keys, with id mapped to uid and name to nickname.
        return new ContestResult
        {
            uid = resultData["id"].AsInt, nickname = resultData["name"].Value,
            characterId = resultData["characterId"].AsInt,
            numCorrect = resultData["numCorrect"].AsInt, numIncorrect = resultData["numIncorrect"].AsInt
        };
    }

    private static List<ContestUser> ParsePlayers(JSONNode roomPlayerData)
    {
        // An empty array yields an empty list; order follows the server's array.
        JSONArray arr = roomPlayerData.AsArray;
        var players = new List<ContestUser>();
        foreach (JSONNode playerData in arr)
        {
            players.Add(ParsePlayer(playerData));
        }

        return players;
    }

    private static List<ContestResult> ParseResults(JSONNode resultsData)
    {
        JSONArray arr = resultsData.AsArray;
        var players = new List<ContestResult>();
        foreach (JSONNode playerData in arr)
        {
            players.Add(ParseResult(playerData));
        }

        return players;
    }
}
