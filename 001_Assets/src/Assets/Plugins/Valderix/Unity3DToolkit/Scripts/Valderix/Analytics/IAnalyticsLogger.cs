/*
 * A sink for screen views and for events that are either named or given as category, action, label
 * and value, each with optional extra properties.
 */
using System.Collections.Generic;

public interface IAnalyticsLogger
{
    void LogScreen(string title);

    void LogEvent(string category, string action, string label, long value, IDictionary<string, object> properties = null);

    void LogEvent(string eventName, IDictionary<string, object> properties = null);
}
