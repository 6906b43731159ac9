/*
 * Builds one request that reports a problem with a question. It sends the question id as a string,
 * free text, the client info dictionary flattened into a single JSON string by Json.Serialize, and
 * the error type id list as given.
 */
using System.Collections.Generic;
using MiniJSON;

public class APIErrorReport
{
    private static string Module
    {
        get
        {
            return $"{ServerDef.Host}/api/error_reports";
        }
    }

    public static ValderixRequest ErrorReport(int qId, string content, Dictionary<string, string> clientInfo, List<int> errorTypeIds)
    {
        var data = new Dictionary<string, object>
        {
            { "qid", qId.ToString() },
            { "content", content },
            { "client_info", Json.Serialize(clientInfo) },
            { "error_type_ids", errorTypeIds }
        };

        return new ValderixRequest(Module, data, true, 20, 3);
    }
}
