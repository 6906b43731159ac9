namespace DaltetoRealtime
{
    /// <summary>
    /// One socket.io event of a namespace (null: every namespace): emitted with ActionEmitData, its ack handed to OnGetResponse;
    /// when subscribed, the data the server pushes under that name handed to OnGetData.
    /// </summary>
    public class RealtimeAction
    {
        public delegate void OnActionResponse(ActionResponse response);

        public RealtimeAction(string eventName, string nsp, ActionData actionEmitData = null,
            OnActionResponse onGetData = null, OnActionResponse onGetResponse = null)
        {
            EventName = eventName;
            Namespace = nsp;
            ActionEmitData = actionEmitData;
            OnGetData = onGetData;
            OnGetResponse = onGetResponse;
        }

        public string EventName { get; }
        public string Namespace { get; }
        public ActionData ActionEmitData { get; }
        public OnActionResponse OnGetData { get; }
        public OnActionResponse OnGetResponse { get; }
    }
}
