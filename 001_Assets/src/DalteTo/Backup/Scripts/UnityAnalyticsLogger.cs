using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class UnityAnalyticsLogger : MonoBehaviour, IAnalyticsLogger
{
    private const long DefaultValue = -1;

    private const string ScreenEventName = "Screen";

    // screen view keys
    private const string ScreenTitle = "Title";

    private const string TimingInterval = "Interval";
    private const string TimingName = "Name";
    private const string TimingLabel = "Label";

    private const string EventAction = "Action";
    private const string EventLabel = "Label";
    private const string EventValue = "Value";

    private bool _isInitialized;

    public bool IsEnabled()
    {
#if UNITY_EDITOR
        return false;
#else
      return Singleton<BuildConfig>.Instance.IsProduction();
#endif
    }

    public void Initialize()
    {
        if (!IsEnabled())
        {
            return;
        }

        if (_isInitialized)
        {
            return;
        }

        _isInitialized = true;
    }

    // screen is tracked by sending event
    public void LogScreen(string title)
    {
        if (!_isInitialized)
        {
            Initialize();
        }

        var analyticParams = new Dictionary<string, object>
        {
            { ScreenTitle, title }
        };
        Analytics.CustomEvent(ScreenEventName, analyticParams);
    }

    public void LogEvent(string category, string action, string label, long value, IDictionary<string, object> properties = null)
    {
        if (!_isInitialized)
        {
            Initialize();
        }

        var analyticParams = new Dictionary<string, object>
        {
            { EventAction, action }
        };
        if (label != null)
        {
            analyticParams.Add(EventLabel, label);
        }
        if (value != DefaultValue)
        {
            analyticParams.Add(EventValue, value);
        }

        Analytics.CustomEvent(category, analyticParams);
    }

    public void LogEvent(string eventName, IDictionary<string, object> properties = null)
    {
    }

    public void LogTiming(string category, long interval, string timingName, string label)
    {
        if (!_isInitialized)
        {
            Initialize();
        }

        var analyticParams = new Dictionary<string, object>
        {
            { TimingInterval, interval }
        };
        if (timingName != null)
        {
            analyticParams.Add(TimingName, timingName);
        }
        if (label != null)
        {
            analyticParams.Add(TimingLabel, label);
        }

        Analytics.CustomEvent(category, analyticParams);
    }
}
