/*
 * Builds RealtimeAction descriptors for the /contest/question namespace. Methods without an On
 * prefix carry an ActionData payload to be emitted; On methods carry only a handler, passed as
 * onGetData, for subscribing to server pushes. Several events are used in both directions:
 * joinRoom, leaveRoom, playerReady, roundTimeSync, refresh and fightAgain each appear as an
 * outgoing action and as a listener.
 */
using DaltetoRealtime;

// ReSharper disable once CheckNamespace
public class ActionArena
{
    public const string Namespace = "/contest/question";

    /// <summary>
    /// Connection lifecycle events; connect, disconnect and reconnecting only get listeners, while
    /// refresh is also emitted.
    /// </summary>
    private const string EventConnect = "connect";
    private const string EventDisconnect = "disconnect";
    private const string EventReconnecting = "reconnecting";
	private const string EventRefresh = "refresh";

    /// <summary>
    /// Room membership events, each both emitted by the client and listened for.
    /// </summary>
    private const string EventJoinRoom = "joinRoom";
    private const string EventLeaveRoom = "leaveRoom";
    private const string EventPlayerReady = "playerReady";
	private const string EventFightAgain = "fightAgain";

    /// <summary>
    /// Contest flow events; allMemberJoined and startContest are only listened for, roundTimeSync
    /// is both emitted and listened for.
    /// </summary>
    private const string EventAllMemberJoined = "allMemberJoined";
    private const string EventStartContest = "startContest";
    private const string EventRoundTimeSync = "roundTimeSync";

    /// <summary>
    /// useProp is only emitted here; the other three prop events are only listened for.
    /// </summary>
    private const string EventUseProp = "useProp";
    private const string EventPropEffectReceived = "propEffectReceived";
    private const string EventFailedToUseProp = "failedToUseProp";
    private const string EventUsePropSuccess = "usePropSuccess";

    public static RealtimeAction Refresh(int gcId, RealtimeAction.OnActionResponse onRefresh)
    {
        // Unlike the other emitters, this one also takes a handler, passed as onGetResponse rather
        // than onGetData as OnRefresh does.
        return new RealtimeAction(EventRefresh, Namespace, new ActionData(gcId), onGetResponse: onRefresh);
    }
	
    public static RealtimeAction JoinRoom(ArenaPlayer player, bool isResume)
    {
        // This overload packs the player fields into one keyed map and sends it with isResume; the
        // other overload sends the values positionally, so the two produce differently shaped
        // payloads.
        var req = new System.Collections.Generic.Dictionary<string, object>
        {
            {"gcId", player.gcId},
            {"nickname", player.nickname},
            {"characterId", player.characterId},
            {"level", player.level},
        };
        return new RealtimeAction(EventJoinRoom, Namespace, new ActionData(req, isResume));
    }

    public static RealtimeAction JoinRoom(int gcId, string userName, int characterId, bool isResume)
    {
        return new RealtimeAction(EventJoinRoom, Namespace, new ActionData(gcId, userName, characterId, isResume));
    }

    public static RealtimeAction PlayerReady(int gcId)
    {
        return new RealtimeAction(EventPlayerReady, Namespace, new ActionData(gcId));
    }
    public static RealtimeAction LeaveRoom(int gcId, bool isPending)
    {
        return new RealtimeAction(EventLeaveRoom, Namespace, new ActionData(gcId, isPending));
	}
	
    public static RealtimeAction EmitRoundTimeSync(int gcId)
    {
        return new RealtimeAction(EventRoundTimeSync, Namespace, new ActionData(gcId));
    }

    public static RealtimeAction EmitUseProp(int gcId, int arenaPropId)
    {
        return new RealtimeAction(EventUseProp, Namespace, new ActionData(gcId, arenaPropId));
    }
	public static RealtimeAction FightAgain(int gcId)
	{
		return new RealtimeAction(EventFightAgain, Namespace, new ActionData(gcId));
	}
    
    public static RealtimeAction OnConnect(RealtimeAction.OnActionResponse onConnect)
    {
        return new RealtimeAction(EventConnect, Namespace, onGetData: onConnect);
    }

    public static RealtimeAction OnDisconnect(RealtimeAction.OnActionResponse onDisconnect)
    {
        return new RealtimeAction(EventDisconnect, Namespace, onGetData: onDisconnect);
    }

    public static RealtimeAction OnReconnecting(RealtimeAction.OnActionResponse onReconnecting)
    {
        // Passes null for the namespace, unlike every other action in this class.
        return new RealtimeAction(EventReconnecting, null, onGetData: onReconnecting);
    }
    
	public static RealtimeAction OnRefresh(RealtimeAction.OnActionResponse onRefresh)
    {
        return new RealtimeAction(EventRefresh, Namespace, onGetData: onRefresh);
    }

    public static RealtimeAction OnPlayerJoined(RealtimeAction.OnActionResponse onPlayerJoined)
    {
        // Listens on joinRoom, the same event JoinRoom emits.
        return new RealtimeAction(EventJoinRoom, Namespace, onGetData: onPlayerJoined);
    }

    public static RealtimeAction OnPlayerReady(RealtimeAction.OnActionResponse onPlayerReady)
    {
        return new RealtimeAction(EventPlayerReady, Namespace, onGetData: onPlayerReady);
    }

    public static RealtimeAction OnPlayerLeft(RealtimeAction.OnActionResponse onPlayerLeft)
    {
        // Listens on leaveRoom, the same event LeaveRoom emits.
        return new RealtimeAction(EventLeaveRoom, Namespace, onGetData: onPlayerLeft);
    }
    
    public static RealtimeAction OnAllMemberJoined(RealtimeAction.OnActionResponse onAllMemberJoined)
    {
        return new RealtimeAction(EventAllMemberJoined, Namespace, onGetData: onAllMemberJoined);
    }

    public static RealtimeAction OnStartContest(RealtimeAction.OnActionResponse onStartContest)
    {
        return new RealtimeAction(EventStartContest, Namespace, onGetData: onStartContest);
    }

    public static RealtimeAction OnRoundTimeSync(RealtimeAction.OnActionResponse onRoundTimeSync)
    {
        return new RealtimeAction(EventRoundTimeSync, Namespace, onGetData: onRoundTimeSync);
    }
    
    public static RealtimeAction OnPropEffectReceived(RealtimeAction.OnActionResponse onPropEffectReceived)
    {
        return new RealtimeAction(EventPropEffectReceived, Namespace, onGetData: onPropEffectReceived);
    }

    public static RealtimeAction OnFailedToUseProp(RealtimeAction.OnActionResponse onFailedToUseProp)
    {
        return new RealtimeAction(EventFailedToUseProp, Namespace, onGetData: onFailedToUseProp);
    }

    public static RealtimeAction OnUsePropSuccess(RealtimeAction.OnActionResponse onUsePropSuccess)
    {
        return new RealtimeAction(EventUsePropSuccess, Namespace, onGetData: onUsePropSuccess);
    }
	
	public static RealtimeAction OnFightAgain(RealtimeAction.OnActionResponse onFightAgain) {
		return new RealtimeAction(EventFightAgain, Namespace, onGetData: onFightAgain);
	}
}
