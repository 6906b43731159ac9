/*
 * Builds two private message requests. One sends a message of a given type to a character, flagged
 * with from_web "true", and the other sends an existing message id to a receiver. All ids travel
 * as strings in the body.
 */
using System.Collections.Generic;
using BestHTTP;

public static class APIPrivateMessages
{
    private static string Module
    {
        get
        {
            return $"{ServerDef.Host}/private_msgs";
        }
    }

    public static ValderixRequest GamecharacterMessage(string type, int receiverGcId)
    {
        var module = $"{Module}/gamecharacter_message.json";
        var data = new Dictionary<string, object>
        {
            { "type", type },
            { "receiver_id", receiverGcId.ToString() },
            { "from_web", "true" }
        };
        return new ValderixRequest(module, data);
    }

    public static ValderixRequest SendMsgWithReceiverGcId(int msgId, int receiverGcId)
    {
        var module = $"{Module}/send_msg_with_receiver_gc_id";
        var data = new Dictionary<string, object>
        {
            { "msg_id", msgId.ToString() },
            { "receiver_gc_id", receiverGcId.ToString() }
        };

        return new ValderixRequest(module, data);
    }
}
