namespace DaltetoRealtime
{
    /// <summary>The arguments of a socket.io emit, in order.</summary>
    public class ActionData
    {
        public ActionData(params object[] args)
        {
            Args = args;
        }

        public object[] Args { get; }
    }
}
