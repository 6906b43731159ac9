/*
 * Sends analytics events to Amplitude when AmplitudeAnalyticsDef.IsEnabled is true. Initialize
 * first sets Amplitude's logging flag from IsEnabled. Once per component, it then initializes the
 * SDK with the API key and records app-level user properties. Of the logging methods, only the
 * category/action/label LogEvent sends anything. It initializes on first use, builds one event
 * name from three parts, and refreshes the current user's properties before every event it logs.
 */
using System.Collections.Generic;
using UnityEngine;

public class AmplitudeAnalyticsLogger : MonoBehaviour, IAnalyticsLogger
{
    private const string AppPlatform = "Platform";
    private const string AppResolution = "Resolution";
    private const string ProductName = "ProductName";
    private const string BundleIdentifier = "BundleIdentifier";
    private const string BundleVersion = "BundleVersion";
    private const string UserAccount = "account";
    private const string UserGcId = "gc_id";
    private const string UserCurrentCourse = "course_name";
    private const string EventNameFormat = "{0}_{1}_{2}";
    /// <summary>
    /// Set only after InitAmplitude has run, so the SDK init and the app-level properties happen
    /// once per component.
    /// </summary>
    private bool _isInitialized;
    public bool IsEnabled()
    {
        return AmplitudeAnalyticsDef.IsEnabled;
    }
    public void Initialize()
    {
        // Runs before the enabled check, so Amplitude's logging flag follows IsEnabled even when
        // initialization is skipped.
        CheckEnable();
        if (!IsEnabled())
        {
            return;
        }
        if (_isInitialized)
        {
            return;
        }
        InitAmplitude();
        _isInitialized = true;
    }
    public void LogScreen(string title)
    {
    }
    public void LogEvent(string category, string action, string label, long value, IDictionary<string, object> properties = null)
    {
        if (!_isInitialized)
        {
            Initialize();
        }
        // The parts are joined with underscores, for example "Map", "Open", "Menu" gives
        // "Map_Open_Menu"; a null label formats as empty, giving "Map_Open_". The value argument
        // is not sent.
        LogAmplitudeEvent(string.Format(EventNameFormat, category, action, label), properties);
    }
    public void LogEvent(string eventName, IDictionary<string, object> properties = null)
    {
    }
    public void LogTiming(string category, long interval, string timingName, string label)
    {
    }
    private void CheckEnable()
    {
        Amplitude.Instance.logging = IsEnabled();
    }
    private static void InitAmplitude()
    {
        Amplitude.Instance.init(AmplitudeAnalyticsDef.ApiKey);
        InitSuperProperties();
    }
    /// <summary>
    /// Stops at the first missing piece: with no user nothing is set; with no game character only
    /// the id and account are set; with no CourseManager the course name is not set.
    /// </summary>
    private static void SetUser()
    {
        var user = UserManager.Instance.currentUser;
        if (user == null)
        {
            return;
        }
        Amplitude.Instance.setUserId(user.account);
        Amplitude.Instance.setUserProperty(UserAccount, user.account);
        var gamecharacter = user.Gc();
        if (gamecharacter == null)
        {
            return;
        }
        Amplitude.Instance.setUserProperty(UserGcId, gamecharacter.id);
        if (CourseManager.Instance == null)
        {
            return;
        }
        var currentCourse = CourseManager.Instance.CurrentCourse;
        Amplitude.Instance.setUserProperty(UserCurrentCourse, currentCourse.course_name);
    }
    private static void InitSuperProperties()
    {
        Amplitude.Instance.setUserProperty(AppPlatform, Application.platform.ToString());
        // Screen size is read once at init, e.g. "1920x1080", so later resolution changes are not
        // reflected.
        Amplitude.Instance.setUserProperty(AppResolution, string.Format("{0}x{1}", Screen.width.ToString(), Screen.height.ToString()));
        Amplitude.Instance.setUserProperty(ProductName, AmplitudeAnalyticsDef.ProductName);
        Amplitude.Instance.setUserProperty(BundleIdentifier, AmplitudeAnalyticsDef.BundleIdentifier);
        Amplitude.Instance.setUserProperty(BundleVersion, AmplitudeAnalyticsDef.BundleVersion);
    }
    private static void LogAmplitudeEvent(string eventName, IDictionary<string, object> properties)
    {
        // Refreshed before each event so the user id and properties match whoever is logged in at
        // that moment.
        SetUser();
        if (properties == null)
        {
            Amplitude.Instance.logEvent(eventName);
        }
        else
        {
            Amplitude.Instance.logEvent(eventName, properties);
        }
    }
}
