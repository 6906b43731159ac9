using SimpleJSON;

namespace DaltetoRealtime
{
    /// <summary>The data of a pushed event or of an ack (its first argument).</summary>
    public class ActionResponse
    {
        public ActionResponse(JSONNode responseJsonObj)
        {
            ResponseJsonObj = responseJsonObj;
        }

        public JSONNode ResponseJsonObj { get; }
    }
}
