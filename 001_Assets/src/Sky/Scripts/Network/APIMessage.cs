/// <summary>
/// Builds two message requests: fetching all messages from the messages base, and deleting one
/// private message by putting its type and id into the path.
/// </summary>
public class APIMessage
{
    private static string Module
    {
        get
        {
            return $"{ServerDef.Host}/api/messages";
        }
    }

    public static ValderixRequest AllMessages()
    {
        return new ValderixRequest(Module);
    }

    public static ValderixRequest DeletePrivateMessage(string type, int msgId)
    {
        var module = $"{Module}/delete_private_msg/{type}/{msgId.ToString()}";
        return new ValderixRequest(module);
    }
}
