/*
 * Builds RealtimeAction objects for the "/contest/question" namespace. Sending factories pass an
 * ActionData built from the uid and their payload as the third argument. Listener factories pass
 * no data and put the handler in the fourth argument; Refresh is the only sender with a handler,
 * given as the fifth. Six event names are used both for sending and for listening, so a sent event
 * and its listener share one name. The connect, disconnect, allMemberJoined, nextQuestion,
 * startContest and showResult events are only listened for. Disconnect closes this namespace
 * through RealtimeCenter.
 */
using DaltetoRealtime;

public class ActionContestQuestion
{
    #region const variable
    /// <summary>
    /// Names in this group are each used by both a sending factory and a listener factory.
    /// </summary>
    private const string EventConnect = "connect";
    private const string EventDisconnect = "disconnect";
    private const string EventRefresh = "refresh";
    private const string EventJoinRoom = "joinRoom";
    private const string EventPlayerReady = "playerReady";
    private const string EventQuestionLoaded = "questionLoaded";
    private const string EventSubmitAnswer = "submitAnswer";
    private const string EventLeaveRoom = "leaveRoom";

    /// <summary>
    /// These names appear only in listener factories.
    /// </summary>
    private const string EventAllMemberJoined = "allMemberJoined";
    private const string EventNextQuestion = "nextQuestion";
    private const string EventStartContest = "startContest";
    private const string EventShowResult = "showResult";

    // namespace
    public const string Namespace = "/contest/question";
    #endregion

    #region disconnect
    public static void Disconnect()
    {
        RealtimeCenter.Instance.Disconnect(Namespace);
    }
    #endregion

    #region inform server event
    public static RealtimeAction Refresh(int uid, RealtimeAction.OnActionResponse onRefresh)
    {
        // Unlike the listeners, the refresh handler goes in the fifth argument.
        return new RealtimeAction(EventRefresh, Namespace, new ActionData(uid), null, onRefresh);
    }

    public static RealtimeAction JoinRoom(int uid, string userName, int characterId, bool isResume)
    {
        // isResume is sent along with the uid, name and character id.
        return new RealtimeAction(EventJoinRoom, Namespace, new ActionData(uid, userName, characterId, isResume), null, null);
    }

    public static RealtimeAction PlayerReady(int uid)
    {
        return new RealtimeAction(EventPlayerReady, Namespace, new ActionData(uid), null, null);
    }

    public static RealtimeAction QuestionLoaded(int uid)
    {
        return new RealtimeAction(EventQuestionLoaded, Namespace, new ActionData(uid), null, null);
    }

    public static RealtimeAction SubmitAnswer(int uid, ContestAnswer contestAns)
    {
        // Sends the isCorrect flag and answer taken from contestAns, which must not be null.
        return new RealtimeAction(EventSubmitAnswer, Namespace, new ActionData(uid, contestAns.isCorrect, contestAns.answer), null, null);
    }

    public static RealtimeAction LeaveRoom(int uid, bool isPending)
    {
        // isPending is sent with the uid.
        return new RealtimeAction(EventLeaveRoom, Namespace, new ActionData(uid, isPending), null, null);
    }
    #endregion

    #region response event
    public static RealtimeAction OnConnect(RealtimeAction.OnActionResponse onConnect)
    {
        // Listener: no payload, handler in the fourth argument.
        return new RealtimeAction(EventConnect, Namespace, null, onConnect, null);
    }

    public static RealtimeAction OnDisconnect(RealtimeAction.OnActionResponse onDisconnect)
    {
        return new RealtimeAction(EventDisconnect, Namespace, null, onDisconnect, null);
    }

    public static RealtimeAction OnRefresh(RealtimeAction.OnActionResponse onRefresh)
    {
        return new RealtimeAction(EventRefresh, Namespace, null, onRefresh, null);
    }

    public static RealtimeAction OnPlayerJoined(RealtimeAction.OnActionResponse onPlayerJoined)
    {
        // Listens on joinRoom, the same name JoinRoom sends.
        return new RealtimeAction(EventJoinRoom, Namespace, null, onPlayerJoined, null);
    }

    public static RealtimeAction OnPlayerReady(RealtimeAction.OnActionResponse onPlayerReady)
    {
        return new RealtimeAction(EventPlayerReady, Namespace, null, onPlayerReady, null);
    }

    public static RealtimeAction OnQuestionLoaded(RealtimeAction.OnActionResponse onQuestionLoaded)
    {
        return new RealtimeAction(EventQuestionLoaded, Namespace, null, onQuestionLoaded, null);
    }

    public static RealtimeAction OnReceiveAnswer(RealtimeAction.OnActionResponse onReceiveAnswer)
    {
        // Listens on submitAnswer, the name SubmitAnswer sends.
        return new RealtimeAction(EventSubmitAnswer, Namespace, null, onReceiveAnswer, null);
    }

    public static RealtimeAction OnPlayerLeft(RealtimeAction.OnActionResponse onPlayerLeft)
    {
        // Listens on leaveRoom, the name LeaveRoom sends.
        return new RealtimeAction(EventLeaveRoom, Namespace, null, onPlayerLeft, null);
    }

    public static RealtimeAction OnAllMemberJoined(RealtimeAction.OnActionResponse onAllMemberJoined)
    {
        // The remaining listeners cover events that nothing here sends.
        return new RealtimeAction(EventAllMemberJoined, Namespace, null, onAllMemberJoined, null);
    }

    public static RealtimeAction OnNextQuestion(RealtimeAction.OnActionResponse onNextQuestion)
    {
        return new RealtimeAction(EventNextQuestion, Namespace, null, onNextQuestion, null);
    }

    public static RealtimeAction OnStartContest(RealtimeAction.OnActionResponse onStartContest)
    {
        return new RealtimeAction(EventStartContest, Namespace, null, onStartContest, null);
    }

    public static RealtimeAction OnShowResult(RealtimeAction.OnActionResponse onShowResult)
    {
        return new RealtimeAction(EventShowResult, Namespace, null, onShowResult, null);
    }
    #endregion
}
