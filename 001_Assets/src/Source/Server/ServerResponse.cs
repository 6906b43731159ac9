/*
 * Turns a raw response body into Status and Data. An empty body and an HTML error page are first
 * replaced with error JSON built here, which then goes through the same parser, so callers always
 * see the status/data shape. A dictionary payload becomes _jsonData, merged with the other
 * top-level keys; a list payload goes to _jsonDataList. The error accessors read from _jsonData
 * and return "" or null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valderix.Exceptions;
using I2.Loc;
using MiniJSON;
using UnityEngine;

public class ServerResponse
{
    private const string DoctypeHtml = "<!DOCTYPE html>";

    public string Status { get; private set; } = "";

    public ServerResponse(int statusCode, ValderixRequest request, string response)
    {
        _statusCode = statusCode;
        _request = request;

        // Only an exact empty string takes this path. Whitespace goes to the JSON parser instead.
        if (response == string.Empty)
        {
            HandleEmptyResponse();
            return;
        }

        if (response.StartsWith(DoctypeHtml))
        {
            HandleErrorPageResponse();
            return;
        }

        HandleNormalResponse(response);
    }

    public object Data { get; private set; }

    public bool HasError => Status == "error";

    public string ErrorCode
    {
        get
        {
            if (!HasError) return "";

            try
            {
                // A missing "code" key throws KeyNotFoundException, which the catch turns into "".
                return GetJsonData()["code"].ToString();
            }
            catch
            {
                return "";
            }
        }
    }

    public string ErrorMessage
    {
        get
        {
            if (!HasError) return "";

            try
            {
                // Keys are tried in order: "message", then "err_msg_key", then "msg". A list under
                // "msg" gives its first element, so {"msg": ["errors.x", {...}]} returns
                // "errors.x".
                if (GetJsonData().ContainsKey("message"))
                {
                    return GetJsonData()["message"].ToString();
                }
                if (GetJsonData().ContainsKey("err_msg_key"))
                {
                    return GetJsonData()["err_msg_key"].ToString();
                }
                if (GetJsonData().ContainsKey("msg"))
                {
                    object errorMsgObj = GetJsonData()["msg"];
                    if (errorMsgObj is List<object> errMessageList)
                    {
                        return errMessageList[0].ToString();
                    }
                    return errorMsgObj.ToString();
                }
            }
            catch
            {
                return "";
            }

            return "";
        }
    }

    public Dictionary<string, string> ErrorParams
    {
        get
        {
            if (!HasError) return null;

            try
            {
                if (!GetJsonData().ContainsKey("msg")) return null;
                object errorMsgObj = GetJsonData()["msg"];
                if (!(errorMsgObj is List<object> errMessageList)) return null;
                // The second list element holds the parameters, with each value converted to a
                // string. For example, ["errors.x", {"n": 3}] gives {"n": "3"}. A list with only
                // one element, or a second element that is not a dictionary, throws and ends in
                // null.
                var dict = (Dictionary<string, object>) errMessageList[1];
                return dict.ToDictionary(k => k.Key, k => k.Value.ToString());
            }
            catch
            {
                return null;
            }
        }
    }

    public Dictionary<string, object> GetJsonData()
    {
        return _jsonData;
    }

    public List<object> GetListJsonData()
    {
        return _jsonDataList;
    }

    private void HandleNormalResponse(string response)
    {
        // Anything that does not deserialize to a JSON object, such as a top-level array, is
        // replaced with an error dictionary that includes the HTTP status code.
        var dict = Json.Deserialize(response) as Dictionary<string, object>
            ?? new Dictionary<string, object>
            {
                { "status", "error" },
                { "data", new Dictionary<string, object> { { "code", "SERVER_RESPOND_INVALID" }, { "message", "Server respond with an invalid body, Status Code " + _statusCode } } }
            };
        Data = dict.ContainsKey("data") ? dict["data"] : null;
        Status = dict.ContainsKey("status") ? dict["status"].ToString() : string.Empty;

        if (Data == null) return;
        // The type must match exactly. A scalar payload such as "data": "text" sets Data but
        // leaves both _jsonData and _jsonDataList empty.
        if (dict["data"].GetType() == typeof(Dictionary<string, object>))
        {
            _jsonData.Clear();
            // The parsed dictionary itself replaces _jsonData, so CheckOtherKeyInJson then adds
            // keys directly into that payload object.
            _jsonData = (Dictionary<string, object>)dict["data"];
            CheckOtherKeyInJson(dict);
        }
        else if (dict["data"].GetType() == typeof(List<object>))
        {
            _jsonDataList.Clear();
            _jsonDataList.AddRange((List<object>)dict["data"]);
        }
    }

    // Handle responses which is not "data" and "status" keys
    private void CheckOtherKeyInJson(Dictionary<string, object> data)
    {
        // Copies top-level siblings of "data" and "status" into _jsonData without overwriting any
        // key of the payload. For example, {"status":"ok","data":{"a":1},"page":2} gives _jsonData
        // {a:1, page:2}.
        for (var i = 0; i < data.Count; i++)
        {
            if (data.ElementAt(i).Key == "data") continue;
            if (data.ElementAt(i).Key == "status") { continue; }
            if (_jsonData.ContainsKey(data.ElementAt(i).Key)) continue;
            _jsonData.Add(data.ElementAt(i).Key, data.ElementAt(i).Value);
        }
    }

    private void HandleEmptyResponse()
    {
        HandleNormalResponse("{\"status\":\"error\", \"data\": {\"code\":\"SERVER_RESPOND_NOTHING\", \"message\":\"Server respond with nothing\"}}");
    }

    private void HandleErrorPageResponse()
    {
        // Server respond with Html error page
        var msg = "{\"status\":\"error\", \"data\": {\"code\":\"SERVER_RESPOND_ERROR_PAGE\", \"message\":\"Server respond with an Html error page, Status Code " + _statusCode + ", request url:" + _request.RequestUrl + "\" }}";
        HandleNormalResponse(msg);
    }

    private readonly int _statusCode;
    private readonly ValderixRequest _request;
    private Dictionary<string, object> _jsonData = new Dictionary<string, object>();
    private readonly List<object> _jsonDataList = new List<object>();
}
