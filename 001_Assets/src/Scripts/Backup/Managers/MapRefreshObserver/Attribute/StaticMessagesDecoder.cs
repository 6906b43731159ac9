/*
 * Turns a refresh's static_messages list into display strings and keeps only messages that produce
 * non-empty text. A message with msg uses that text, with msg_time appended when that time lies in
 * the future. Otherwise msg_key is translated with parameters from msg_params. Times are read as
 * seconds and are formatted only if they are later than now.
 */
using System.Collections.Generic;
using Util;


public class StaticMessagesDecoder :IDecode<List<object>, StaticMessagesAttr>
{
  public StaticMessagesAttr Decode(List<object> jsonData) {
    StaticMessagesAttr result = new StaticMessagesAttr();
    
    if (jsonData.Count > 0) {
      result = ParseStaticMessages(jsonData, result);
    }
    
    return result;
  }

  /// <summary>
  /// 解析靜態訊息，將其填入捲軸內容
  /// </summary>
  /// <param name="messagesData">靜態訊息回應資料</param>
  /// <param name="attr">靜態訊息集資訊</param>
  /// <returns>靜態訊息集資訊</returns>
  private StaticMessagesAttr ParseStaticMessages(List<object> messagesData, StaticMessagesAttr attr) {
    foreach (var currentMessage in messagesData) {
      var data = currentMessage as Dictionary<string, object>;
      var content = ParseStaticMessage(data);
      // Messages that render empty, such as those with neither msg nor msg_key, are left out.
      if (!string.IsNullOrEmpty(content)) {
        attr.StaticMessages.Add(content);
      }
    }
    
    return attr;
  }
  
  /// <summary>
  /// 解析各靜態訊息細項
  /// </summary>
  /// <param name="messageData">各個靜態訊息細項回應data</param>
  /// <returns>靜態訊息內容</returns>
  private string ParseStaticMessage(Dictionary<string, object> messageData) {

    if (messageData.ContainsKey("msg")) {
      var content = messageData["msg"].ToString();
      if (!messageData.ContainsKey("msg_time") || 
          messageData["msg_time"] == null || 
          string.IsNullOrEmpty(messageData["msg_time"].ToString())) {
        return content;
      }
      
      var isoTime = ConvertToTimeFormatStr(System.Convert.ToInt32(messageData["msg_time"]));
      // A past msg_time yields an empty string, so the text is kept without a time. A future time
      // is appended with no separator.
      if (!string.IsNullOrEmpty(isoTime)) {
        content +=  isoTime;
      }
      
      return content;
    }
    
    if (!messageData.ContainsKey("msg_key")) {
      return string.Empty;
    }
    
    var msgKey = messageData["msg_key"].ToString();
    var param = new Dictionary<string, string>();
    if (!messageData.ContainsKey("msg_params")) {
      return Singleton<ServerTranslationManager>.Instance.T(msgKey, param);
    }

    // A null or empty result from ParseParams, for example when ended_at is already past, drops
    // the message. A msg_key with no msg_params is translated with no parameters.
    param = ParseParams(messageData["msg_params"] as Dictionary<string, object>);

    if (param == null || param.Count <= 0) {
      return string.Empty;
    }

    return Singleton<ServerTranslationManager>.Instance.T(msgKey, param);;
  }

  /// <summary>
  /// 解析靜態訊息 Params參數
  /// </summary>
  /// <param name="paramsData">靜態訊息 Params參數回應資料</param>
  /// <returns>Params參數資訊</returns>
  private static Dictionary<string, string> ParseParams(Dictionary<string, object> paramsData) {
    var param = new Dictionary<string, string>();
    
    foreach (var currentParam in paramsData) {
      var value = string.Empty;
      if (currentParam.Value != null) {
        // Values under time, date and ended_at are formatted as times. A null value stays empty,
        // which also discards the message.
        value = currentParam.Key == "time" || 
                currentParam.Key == "date" || 
                currentParam.Key == "ended_at" ? 
          ConvertToTimeFormatStr(System.Convert.ToInt32(currentParam.Value)) : 
          currentParam.Value.ToString();
      }
      
      if (string.IsNullOrEmpty(value)) {
        return null;
      }
      
      param.Add(currentParam.Key, value);
    }
    return param;
  }

  /// <summary>
  /// 轉換時間為捲軸可看懂之字串
  /// </summary>
  /// <param name="time">時間</param>
  /// <returns>可滾動時間格式</returns>
  private static string ConvertToTimeFormatStr(int time) {
    // Seconds are multiplied by 1000 in long arithmetic, so 2,000,000,000 becomes
    // 2,000,000,000,000 without int overflow.
    var dateTime = CommonUtil.ConvertToDateTimeFromLong(time * 1000L);

    if (dateTime <= System.DateTime.Now) {
      return string.Empty;
    }
    
    // hh is a 12-hour clock followed by the AM/PM designator. The / separator and the designator
    // follow the current culture.
    return dateTime.ToString("yyyy/MM/dd hh:mm:ss tt");
  }
}
