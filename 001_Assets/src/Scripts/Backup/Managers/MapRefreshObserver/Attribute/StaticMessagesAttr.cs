/*
 * Holds the display strings decoded from a refresh's static messages; the list starts empty.
 */
using System.Collections.Generic;

/// <summary>
/// 靜態訊息集資訊
/// </summary>
public class StaticMessagesAttr : IAttribute
{
  public List<string> StaticMessages = new List<string>();
}
