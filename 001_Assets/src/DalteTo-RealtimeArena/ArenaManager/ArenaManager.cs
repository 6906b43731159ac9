/*
 * Client-side hub for a realtime arena match: it turns local actions (joining, readiness, answers,
 * prop use, rematch requests) into actions emitted through RealtimeCenter, and turns server pushes
 * into typed callbacks. Awake registers one RealtimeAction per server event, each bound to a
 * private Handle method that parses the SimpleJSON payload and raises the matching private event;
 * screens subscribe to these events through the Add/Remove listener methods. Some handlers update
 * shared state before notifying: HandlePlayerJoined sets CurrentPlayer, and HandleAllMemberJoined
 * loads questions into ArenaQuestionManager and reads the last-round multiplier. Opponent and
 * result lists are kept here for later queries such as IsWon.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using DaltetoRealtime;
using UnityEngine;

public class ArenaManager : Singleton<ArenaManager>
{
    #region Static Fields
    
    /// <summary>
    /// Answer text that SubmitTimeoutAnswer sends, together with a false flag, in place of a chosen
    /// answer when time runs out.
    /// </summary>
    private const string TimeoutAnswerString = "T";
    
    #endregion

    #region Delegates

    /// <summary>
    /// Each delegate below except OnConnect types one private event; callers attach handlers
    /// through the matching Add/Remove method, and a Handle method raises the event when the server
    /// pushes it.
    /// </summary>
    public delegate void OnAllMemberJoined(List<ArenaPlayer> roomPlayers);
    public delegate void OnConnect();
    public delegate void OnDisconnect();
    public delegate void OnFailedToUseProp(string errorMsg);
    public delegate void OnFightAgain(ArenaPlayer user, bool allAccepted);
    public delegate void OnNextQuestion(int nextQNum, int maxQNum);
    public delegate void OnPlayerJoined(ArenaPlayer joinedPlayer);
    public delegate void OnPlayerLeft(ArenaPlayer user);
    public delegate void OnPlayerReady(List<ArenaPlayer> readyPlayers);
    public delegate void OnPropEffectReceived(ArenaProp prop);
    public delegate void OnReceiveAnswer(ArenaPlayer user, ContestAnswer ans, int score);
    public delegate void OnReconnecting();
    public delegate void OnRefresh(ArenaRoom room);
    public delegate void OnRoundTimeSync(int remainSeconds, int totalSeconds);
    public delegate void OnShowResult(List<ContestResult> results);
    public delegate void OnStartContest();
    public delegate void OnUsePropSuccess(ArenaProp prop);

    #endregion

    #region Properties

    /// <summary>
    /// Set only in HandlePlayerJoined, when the joined player's gcId equals the current game
    /// character's id; it stays null until then, so the result lookups that dereference it need
    /// that join event first.
    /// </summary>
    public ArenaPlayer CurrentPlayer { get; private set; }
    public List<ArenaPlayer> OpponentPlayers => _opponentPlayers;
    public List<ContestResult> LastContestResults => _lastContestResults;
    /// <summary>
    /// Filled by ParseConfig when all members join; ArenaQuestionManager uses it as the score
    /// multiplier of the final question.
    /// </summary>
    public float LastRoundMultiply { get; private set; }

    public bool IsFightAgain { get; set; }

    #endregion

    #region Member Variables
    
    /// <summary>
    /// One-shot callback from Connect: EmitConnected runs it once and clears it, and a second
    /// Connect before the connection opens replaces it.
    /// </summary>
    private OnConnect _onConnectCallback;

    private event OnDisconnect OnDisconnectListener;
    private event OnReconnecting OnReconnectingListener;
    private event OnPlayerJoined OnPlayerJoinedListener;
    private event OnNextQuestion OnNextQuestionListener;
    private event OnAllMemberJoined OnAllMemberJoinedListener;
    private event OnPlayerReady OnPlayerReadyListener;
    private event OnStartContest OnStartContestListener;
    private event OnPlayerLeft OnPlayerLeftListener;
    private event OnReceiveAnswer OnReceiveAnswerListener;
    private event OnShowResult OnShowResultListener;
    private event OnRefresh OnRefreshListener;
    private event OnRoundTimeSync OnRoundTimeSyncListener;
    private event OnPropEffectReceived OnPropEffectReceivedListener;
    private event OnFailedToUseProp OnFailedToUsePropListener;
    private event OnUsePropSuccess OnUsePropSuccessListener;
    private event OnFightAgain OnFightAgainListener;

    /// <summary>
    /// Keeps the exact action instances subscribed in Awake so OnDestroy can unsubscribe the same
    /// objects.
    /// </summary>
    private readonly List<RealtimeAction> _subscribedContestActions = new List<RealtimeAction>();
    private List<ArenaPlayer> _opponentPlayers = new List<ArenaPlayer>();
    private List<ContestResult> _lastContestResults = new List<ContestResult>();
    #endregion

    #region Constructors

    public ArenaManager()
    {
        this.IsFightAgain = false;
        CurrentPlayer = null;
    }
    #endregion

    #region Unity Life Cycle

    private void Awake() { SubscribeActions(); }
    private void OnDestroy() { UnsubscribeActions(); }

    #endregion

    #region Public Functions

    /// <summary>
    /// List.Find returns null when no result carries CurrentPlayer's gcId; IsWon dereferences that
    /// result, so it needs the stored results to include the local player.
    /// </summary>
    public ContestResult GetMyLastContestResult() { return _lastContestResults.Find(c => c.gcId == CurrentPlayer.gcId); }

    /// <summary>
    /// Every result whose gcId differs from the local player's, in list order; empty after
    /// ResetContestResults.
    /// </summary>
    public List<ContestResult> GetOpponentResults() { return _lastContestResults.FindAll(c => (c.gcId != CurrentPlayer.gcId)); }

    public bool IsWon() { return GetMyLastContestResult().isWinner; }

    /// <summary>
    /// Stores the caller's list itself, not a copy, so ResetOpponents later clears that same list
    /// object, and the caller's later changes to it show up here.
    /// </summary>
    public void SetOpponentPlayer(List<ArenaPlayer> players) { _opponentPlayers = players; }

    /// <summary>
    /// Same reference rule as SetOpponentPlayer: ResetContestResults clears the very list passed in
    /// here.
    /// </summary>
    public void SetContestResults(List<ContestResult> results) { _lastContestResults = results; }

    /// <summary>
    /// Clears both lists in place; CurrentPlayer and LastRoundMultiply keep their values.
    /// </summary>
    public void RestAllData()
    {
        ResetOpponents();
        ResetContestResults();
    }

    public void ResetOpponents() { _opponentPlayers.Clear(); }

    public void ResetContestResults() { _lastContestResults.Clear(); }

    public void SetOpponentLeft(ArenaPlayer opponent)
    {
        try
        {
            // Find yields null for an unknown gcId, so setting isLeft throws a
            // NullReferenceException, which the catch turns into a log line; the list is left
            // unchanged in that case.
            _opponentPlayers.Find(p => p.gcId == opponent.gcId).isLeft = true;
        }
        catch (Exception)
        {
            Debug.Log("Make Opponent Left, Opponent Not Found");
        }
    }

    public void SetOpponentResume(ArenaPlayer opponent)
    {
        try
        {
            _opponentPlayers.Find(p => p.gcId == opponent.gcId).isLeft = false;
        }
        catch (Exception)
        {
            Debug.Log("Make Opponent Resume,Opponent Not Found");
        }
    }

    public bool IsOpponentLeft(ArenaPlayer opponent)
    {
        try
        {
            // An opponent missing from the list is reported as left: the null from Find throws on
            // isLeft, and the catch returns true.
            return _opponentPlayers.Find(p => p.gcId == opponent.gcId).isLeft;
        }
        catch (Exception)
        {
            Debug.Log("Find Opponent Left,Opponent Not Found");
            return true;
        }
    }
    
    /// <summary>
    /// Connection state is judged only by whether the "/contest/question" path is open on
    /// RealtimeCenter.
    /// </summary>
    public bool IsConnected() { return RealtimeCenter.Instance.IsOpen("/contest/question"); }

    /// <summary>
    /// If already open, the callback runs at once; otherwise RealtimeCenter.Connect is started, and
    /// HandleConnect runs the stored callback when the connect event arrives.
    /// </summary>
    public void Connect(OnConnect onConnect = null)
    {
        _onConnectCallback = onConnect;
        if (IsConnected())
        {
            EmitConnected();
        }
        else
        {
            RealtimeCenter.Instance.Connect();
        }
    }

    public void Disconnect() { RealtimeCenter.Instance.Disconnect(null); }

    /// <summary>
    /// Pause leaves with isPending true, and Resume rejoins through the refresh check in
    /// TryJoinRoom.
    /// </summary>
    public void Pause() { LeaveRoom(true); }

    public void Resume() { TryJoinRoom(); }

    /// <summary>
    /// Sends a Refresh for the current game character and passes HandleCheckJoin as the response
    /// handler, which then chooses between a fresh join and a resume join.
    /// </summary>
    public void TryJoinRoom()
    {
        var requestUserId = UserManager.Instance.CurrentGc().id;
        RealtimeCenter.Instance.EmitAction(ActionArena.Refresh(requestUserId, HandleCheckJoin));
    }

    public void LeaveRoom(bool isPending = false)
    {
        // Each emit reads UserManager's current game character id at call time rather than caching
        // it.
        var requestUserId = UserManager.Instance.CurrentGc().id;
        RealtimeCenter.Instance.EmitAction(ActionArena.LeaveRoom(requestUserId, isPending));
    }

    /// <summary>
    /// 玩家準備完成，離開互動式畫面，等待開始答題
    /// </summary>
    public void PlayerReady()
    {
        var requestUserId = UserManager.Instance.CurrentGc().id;
        RealtimeCenter.Instance.EmitAction(ActionArena.PlayerReady(requestUserId));
    }

    /// <summary>
    /// 題目圖片與選項按鈕(如果有的話)都下載完成了
    /// </summary>
    public void QuestionLoaded()
    {
        var requestUserId = UserManager.Instance.CurrentGc().id;
        RealtimeCenter.Instance.EmitAction(ActionContestQuestion.QuestionLoaded(requestUserId));
    }

    public void SubmitAnswer(ContestAnswer ans)
    {
        var requestUserId = UserManager.Instance.CurrentGc().id;
        RealtimeCenter.Instance.EmitAction(ActionContestQuestion.SubmitAnswer(requestUserId, ans));
    }

    public void SubmitTimeoutAnswer()
    {
        // Uses the same SubmitAnswer action as a chosen answer; only the answer content differs.
        var timeoutAnswer = new ContestAnswer(false, TimeoutAnswerString);
        var requestUserId = UserManager.Instance.CurrentGc().id;
        RealtimeCenter.Instance.EmitAction(ActionContestQuestion.SubmitAnswer(requestUserId, timeoutAnswer));
    }

    public void EmitRoundTimeSync()
    {
        var requestUserId = UserManager.Instance.CurrentGc().id;
        RealtimeCenter.Instance.EmitAction(ActionArena.EmitRoundTimeSync(requestUserId));
    }

    public void EmitUseProp(int arenaPropId)
    {
        var requestUserId = UserManager.Instance.CurrentGc().id;
        RealtimeCenter.Instance.EmitAction(ActionArena.EmitUseProp(requestUserId, arenaPropId));	
    }

    public void EmitFightAgain()
    {
        var requestUserId = UserManager.Instance.CurrentGc().id;
        RealtimeCenter.Instance.EmitAction(ActionArena.FightAgain(requestUserId));
    }

    public void AddOnDisconnectListener(OnDisconnect l) { OnDisconnectListener += l; }

    public void AddOnReconnectingListener(OnReconnecting l) { OnReconnectingListener += l; }

    public void AddOnPlayerJoinedListener(OnPlayerJoined l) { OnPlayerJoinedListener += l; }

    public void AddOnAllMemberJoinedListener(OnAllMemberJoined l) { OnAllMemberJoinedListener += l; }

    public void AddOnPlayerReadyListener(OnPlayerReady l) { OnPlayerReadyListener += l; }

    public void AddOnStartContestListener(OnStartContest l) { OnStartContestListener += l; }

    public void AddOnPlayerLeftListener(OnPlayerLeft l) { OnPlayerLeftListener += l; }

    public void AddOnRefreshListener(OnRefresh l) { OnRefreshListener += l; }

    public void AddOnNextQuestionListener(OnNextQuestion l) { OnNextQuestionListener += l; }

    public void AddOnReceiveAnswerListener(OnReceiveAnswer l) { OnReceiveAnswerListener += l; }

    public void AddOnShowResultListener(OnShowResult l) { OnShowResultListener += l; }

    public void AddOnRoundTimeSync(OnRoundTimeSync l) { OnRoundTimeSyncListener += l; }

    public void AddOnPropEffectReceivedListener(OnPropEffectReceived l) { OnPropEffectReceivedListener += l; }

    public void AddOnFailedToUsePropListener(OnFailedToUseProp l) {  OnFailedToUsePropListener += l; }

    public void AddOnUsePropSuccessListener(OnUsePropSuccess l) {  OnUsePropSuccessListener += l; }

    public void AddOnFightAgainListener(OnFightAgain l) { OnFightAgainListener += l; }

    public void RemoveOnDisconnectListener(OnDisconnect l) { OnDisconnectListener -= l; }
    
    public void RemoveOnReconnectingListener(OnReconnecting l) { OnReconnectingListener -= l; }

    public void RemoveOnPlayerJoinedListener(OnPlayerJoined l) { OnPlayerJoinedListener -= l; }

    public void RemoveOnAllMemberJoinedListener(OnAllMemberJoined l) { OnAllMemberJoinedListener -= l; }

    public void RemoveOnPlayerReadyListener(OnPlayerReady l) { OnPlayerReadyListener -= l; }

    public void RemoveOnStartContestListener(OnStartContest l) { OnStartContestListener -= l; }

    public void RemoveOnPlayerLeftListener(OnPlayerLeft l) { OnPlayerLeftListener -= l; }

    public void RemoveOnRefreshListener(OnRefresh l) { OnRefreshListener -= l; }

    public void RemoveOnReceiveAnswerListener(OnReceiveAnswer l) { OnReceiveAnswerListener -= l; }

    public void RemoveOnShowResultListener(OnShowResult l) { OnShowResultListener -= l; }

    public  void RemoveOnNextQuestionListener(OnNextQuestion l) { OnNextQuestionListener -= l; }

    public void RemoveOnRoundTimeSyncListener(OnRoundTimeSync l) { OnRoundTimeSyncListener -= l; }

    public void RemoveOnPropEffectReceivedListener(OnPropEffectReceived l) { OnPropEffectReceivedListener -= l; }

    public void RemoveOnFailedToUsePropListener(OnFailedToUseProp l) { OnFailedToUsePropListener -= l; }

    public void RemoveOnUsePropSuccessListener(OnUsePropSuccess l) { OnUsePropSuccessListener -= l; }

    public void RemoveOnFightAgainListener(OnFightAgain l) { OnFightAgainListener -= l; }

    #endregion



    #region Private Serialization Functions

    /// <summary>
    /// Builds the joining player from UserManager's current user; HandleCheckJoin passes isResume
    /// true when the refresh found a room holding this player.
    /// </summary>
    private static void JoinRoom(bool isResume = false)
    {
        Debug.Log(string.Format("Join room (isResume: {0})", isResume.ToString()));
        var joinedUser = ArenaPlayer.GetArenaPlayerFromUser(UserManager.Instance.currentUser);
        RealtimeCenter.Instance.EmitAction(ActionArena.JoinRoom(joinedUser, isResume));
    }

    #endregion

    #region Private Event Callback Handler

    private void EmitConnected()
    {
        // With no pending callback nothing runs, so a later connect event doesn't repeat an old
        // callback; clearing it after the call limits it to one run per Connect.
        if (_onConnectCallback == null) return;

        _onConnectCallback();
        _onConnectCallback = null;
    }
    
    private void HandleConnect(ActionResponse res)
    {
        Debug.Log("Contest Realtime Server connected");
        EmitConnected();
    }

    /// <summary>
    /// An event with no subscribers is null, so every handler checks it before invoking.
    /// </summary>
    private void HandleDisconnect(ActionResponse res)
    {
        Debug.Log("Contest Realtime Server disconnected");
        if (OnDisconnectListener != null)
            OnDisconnectListener();
    }

    private void HandleReconnecting(ActionResponse res)
    {
        Debug.Log("Reconnecting To Realtime Server...");
        if (OnReconnectingListener != null)
            OnReconnectingListener();
    }

    /// <summary>
    /// Response handler given to the Refresh action in TryJoinRoom, separate from the subscribed
    /// HandleRefresh; Resume therefore runs Refresh, then HandleCheckJoin, then JoinRoom.
    /// </summary>
    private void HandleCheckJoin(ActionResponse res)
    {
        Debug.Log("Check Join Refresh data received");
        var room = ParseRoom(res.ResponseJsonObj);
        // No room holds this player: join fresh
        if (room == null) JoinRoom();
        // The player was disconnected from this room: join again as resume
        else JoinRoom(true);
    }

    /// <summary>
    /// Pushes the parsed room to listeners; the room is null when the payload's room value is not a
    /// JSON object.
    /// </summary>
    private void HandleRefresh(ActionResponse res)
    {
        Debug.Log("Refresh data received");
        if (OnRefreshListener != null)
            OnRefreshListener(ParseRoom(res.ResponseJsonObj));
    }

    private void HandlePlayerJoined(ActionResponse res)
    {
        Debug.Log("player joined");
        var joinedPlayer = ArenaPlayer.ParsePlayer(res.ResponseJsonObj);
        // Only the local player's own join sets CurrentPlayer; joins by others are just forwarded.
        if (joinedPlayer.gcId == UserManager.Instance.CurrentGc().id)
            SetCurrentPlayer(joinedPlayer);

        if (OnPlayerJoinedListener != null)
            OnPlayerJoinedListener(joinedPlayer);
    }

    private void HandleAllMemberJoined(ActionResponse res)
    {
        Debug.Log("all member joined");
        // Parse and setup questions
        var qm = ArenaQuestionManager.Instance;
        // Questions and config load before any listener check and whether or not one exists, so
        // question state is ready when OnAllMemberJoined fires; RefreshQuestions also resets the
        // question index to unknown.
        qm.RefreshQuestions(res.ResponseJsonObj["questions"]);

        ParseConfig(res.ResponseJsonObj["config"]);

        // Invoke callback
        if (OnAllMemberJoinedListener != null)
        {
            // Players are parsed only when a listener is attached.
            var roomPlayers = ArenaPlayer.ParsePlayers(res.ResponseJsonObj["players"]);
            OnAllMemberJoinedListener(roomPlayers);
        }
    }

    private void HandlePlayerReady(ActionResponse res)
    {
        if (OnPlayerReadyListener != null)
        {
            var readyPlayers = ArenaPlayer.ParsePlayers(res.ResponseJsonObj);
            OnPlayerReadyListener(readyPlayers);
        }        
    }

    private void HandleStartContest(ActionResponse res)
    {
        if (OnStartContestListener != null)
            OnStartContestListener();
    }

    private void HandlePlayerLeft(ActionResponse res)
    {
        if (OnPlayerLeftListener != null)
        {
            // This handler leaves the opponents' isLeft flags untouched; SetOpponentLeft is what
            // changes them.
            var leftUser = ArenaPlayer.ParsePlayer(res.ResponseJsonObj);
            OnPlayerLeftListener(leftUser);
        }
    }

    private void HandleReceiveAnswer(ActionResponse res)
    {
        if (OnReceiveAnswerListener == null) return;

        var json = res.ResponseJsonObj;
        // The payload holds the answering player, the answer object and an integer score under
        // separate keys.
        var user = ArenaPlayer.ParsePlayer(json["player"]);
        var ans = ParseAnswer(json["answer"]);
        var score = json["score"].AsInt;
        if (OnReceiveAnswerListener != null) OnReceiveAnswerListener(user, ans, score);
    }
	
    private void HandleShowResult(ActionResponse res)
    {
        if (OnShowResultListener != null)
            OnShowResultListener(ParseResults(res.ResponseJsonObj));
    }

    private void HandleNextQuestion(ActionResponse res)
    {
        if (OnNextQuestionListener == null) return;

        var json = res.ResponseJsonObj;
        // Question numbers are passed on as the server sends them, with no conversion to
        // ArenaQuestionManager's zero-based index.
        var curQuestionNum = json["curQuestionNum"].AsInt;
        var maxQuestionNum = json["maxQuestionNum"].AsInt;
        OnNextQuestionListener(curQuestionNum, maxQuestionNum);
    }

    private void HandleRoundTimeSync(ActionResponse res)
    {
        if (OnRoundTimeSyncListener == null) return;
        // A parse error is logged, and that sync never reaches the listener.
        try
        {
            var remain = res.ResponseJsonObj["remainSeconds"].AsInt;
            var total = res.ResponseJsonObj["totalSeconds"].AsInt;
            OnRoundTimeSyncListener(remain, total);
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed To Parse Time Sync: {e.Message}");
        }

    }

    private void HandlePropEffectReceived(ActionResponse res)
    {
        if(OnPropEffectReceivedListener != null)
            OnPropEffectReceivedListener(ArenaProp.ParseProp(res.ResponseJsonObj));
    }

    private void HandleUsePropSuccess(ActionResponse res)
    {
        if (OnUsePropSuccessListener != null)
            OnUsePropSuccessListener(ArenaProp.ParseProp(res.ResponseJsonObj));
    }

    private void HandleFailedToUseProp(ActionResponse res)
    {
        if (OnFailedToUsePropListener != null)
        {
            // SimpleJSON converts the errMsg value to a string before it goes to the listener.
            OnFailedToUsePropListener((string)res.ResponseJsonObj["errMsg"]);
        }
    }

    private void HandleFightAgain(ActionResponse res)
    {
        if (OnFightAgainListener != null)
            OnFightAgainListener(ArenaPlayer.ParsePlayer(res.ResponseJsonObj["player"]),
                res.ResponseJsonObj["allAccepted"].AsBool);
    }
    #endregion
    
    #region Action Subscription
    
    /// <summary>
    /// Each action pairs a server event with its handler: ActionArena covers connection, room, prop
    /// and rematch events, and ActionContestQuestion covers answers, results and next question. All
    /// actions are built first, then subscribed in list order.
    /// </summary>
    private void SubscribeActions()
    {
        _subscribedContestActions.Add(ActionArena.OnConnect(HandleConnect));
        _subscribedContestActions.Add(ActionArena.OnDisconnect(HandleDisconnect));
        _subscribedContestActions.Add(ActionArena.OnReconnecting(HandleReconnecting));
        _subscribedContestActions.Add(ActionArena.OnRefresh(HandleRefresh));
        _subscribedContestActions.Add(ActionArena.OnPlayerJoined(HandlePlayerJoined));
        _subscribedContestActions.Add(ActionArena.OnAllMemberJoined(HandleAllMemberJoined));
        _subscribedContestActions.Add(ActionArena.OnPlayerReady(HandlePlayerReady));
        _subscribedContestActions.Add(ActionArena.OnStartContest(HandleStartContest));
        _subscribedContestActions.Add(ActionContestQuestion.OnReceiveAnswer(HandleReceiveAnswer));
        _subscribedContestActions.Add(ActionContestQuestion.OnShowResult(HandleShowResult));
        _subscribedContestActions.Add(ActionContestQuestion.OnNextQuestion(HandleNextQuestion));
        _subscribedContestActions.Add(ActionArena.OnPlayerLeft(HandlePlayerLeft));
        _subscribedContestActions.Add(ActionArena.OnRoundTimeSync(HandleRoundTimeSync));
        _subscribedContestActions.Add(ActionArena.OnPropEffectReceived(HandlePropEffectReceived));
        _subscribedContestActions.Add(ActionArena.OnFailedToUseProp(HandleFailedToUseProp));
        _subscribedContestActions.Add(ActionArena.OnUsePropSuccess(HandleUsePropSuccess));
        _subscribedContestActions.Add(ActionArena.OnFightAgain(HandleFightAgain));
        
        foreach (RealtimeAction act in _subscribedContestActions)
        {
            RealtimeCenter.Instance.SubscribeAction(act);
        }
    }
    
    /// <summary>
    /// Unsubscribes the same instances that SubscribeActions built.
    /// </summary>
    private void UnsubscribeActions()
    {
        foreach (RealtimeAction act in _subscribedContestActions)
        {
            RealtimeCenter.Instance.UnsubscribeAction(act);
        }
    }
    #endregion
    #region Parse Data From SimpleJSON

    private void SetCurrentPlayer(ArenaPlayer player) { CurrentPlayer = player; }

    private void ParseConfig(JSONNode configData) { LastRoundMultiply = configData["lastRoundMultiply"].AsFloat; }

    /// <summary>
    /// Reads the room key and returns null unless it reads as a JSON object; HandleCheckJoin uses
    /// that null to choose a fresh join.
    /// </summary>
    private static ArenaRoom ParseRoom(JSONNode roomData)
    {
        var roomJsonData = roomData["room"];
        return roomJsonData.AsObject == null ? null : ArenaRoom.ParseRoom(roomJsonData);
    }

    private static ContestAnswer ParseAnswer(JSONNode answerData)
    {
        // The payload's qNum field becomes qid.
        return new ContestAnswer()
        {
            qid = answerData["qNum"].AsInt,
            isCorrect = answerData["isCorrect"].AsBool,
            answer = answerData["answer"].Value
        };
    }

    private static ContestResult ParseResult(JSONNode resultData)
    {
        // gainMoney is read as a double and cast to int, which truncates toward zero: 12.9 becomes
        // 12 and -3.7 becomes -3.
        return new ContestResult()
        {
            uid = resultData["id"].AsInt,
            gcId = resultData["gcId"].AsInt,
            isWinner = resultData["isWinner"].AsBool,
            isDraw = resultData["isDraw"].AsBool,
            nickname = resultData["nickname"].Value,
            characterId = resultData["characterId"].AsInt,
            gainMoney = (int) resultData["gainMoney"].AsDouble,
            numCorrect = resultData["numCorrect"].AsInt,
            numIncorrect = resultData["numIncorrect"].AsInt,
            maxAccumCorrect = resultData["maxAccumCorrect"].AsInt,
            totalScore = resultData["totalScore"].AsInt
        };
    }

    /// <summary>
    /// Parses each array element into a ContestResult, keeping the payload's order.
    /// </summary>
    private static List<ContestResult> ParseResults(JSONNode resultsData)
    {
        JSONArray arr = resultsData.AsArray;
        var results = new List<ContestResult>();
        foreach (JSONNode node in arr)
        {
            results.Add(ParseResult(node));
        }
        return results;
    }
    #endregion
}
