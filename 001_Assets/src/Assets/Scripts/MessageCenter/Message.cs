using System;
using System.Collections.Generic;

namespace Valderix.Messages
{
    /// <summary>
    /// A message of the message centre; it counts as read when it was sent before the last check.
    /// </summary>
    public abstract class Message
    {
        public int id;
        public string title;
        public string content;
        public bool isRead;
        public DateTime createdAt;

        protected virtual void RestoreFromJson(Dictionary<string, object> data)
        {
            id = Convert.ToInt32(data["id"]);
            title = data["title"]?.ToString();
            content = data["content"]?.ToString();
            createdAt = DateTime.Parse(data["created_at"].ToString());
            isRead = DateTime.Compare(createdAt, Singleton<MessageCenter>.Instance.LastCheckTimestampLocal()) < 0;
        }
    }
}
