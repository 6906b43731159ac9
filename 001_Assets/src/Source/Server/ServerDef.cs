/*
 * Works out the base URLs for the web API, realtime, websocket, help, promo and store hosts from
 * the build's region (China or global), environment name and IPv6 status. Host, RealtimeHost and
 * RealtimeApiHost can be overridden at runtime. Each setter accepts only values that
 * UrlUtil.IsValidUrl approves, and an empty override means the predefined host is used. Every
 * getter recomputes its value on each read, so a change to the build config or a new override
 * applies at once.
 */
using I2.Loc;

public class ServerDef
{
    public const string DefaultLocalHost = "http://localhost:3000";
    public const string DefaultRealtimeLocalHost = "http://localhost:3020";
    public const string DefaultRealtimeLocalApiHost = "http://localhost:3010";

    public static string WebSocektHost
    {
        get
        {
            if (Singleton<BuildConfig>.Instance.IsChinaVersion())
            {
                // In the China region, development and release builds share the same socket host.
                if (Singleton<BuildConfig>.Instance.Env == "development" || Singleton<BuildConfig>.Instance.Env == "release")
                {
                    return "wss://ws-release.china-site.example/ws";
                }

                return "wss://ws.china-site.example/ws";
            }

            if (Singleton<BuildConfig>.Instance.Env == "development")
            {
                return "wss://ws-develop.global-site.example/ws";
            }
            if (Singleton<BuildConfig>.Instance.Env == "release")
            {
                return "wss://ws-release.global-site.example/ws";
            }

            return "wss://ws.global-site.example/ws";
        }
    }

    public static string RealtimeHostSocketIo
    {
        // Built from RealtimeHost, so it follows a custom realtime override.
        get { return UrlUtil.GetSocketIoUrl(RealtimeHost); }
    }

    public static string RealtimeHost
    {
        get
        {
            if (!string.IsNullOrEmpty(_customRealtimeHost))
            {
                return _customRealtimeHost;
            }

            return GetPredefinedRealtimeHost();
        }
        set
        {
            // An invalid value is ignored without any error and leaves the previous override in
            // place. For that reason the setter cannot clear an override, since an empty string
            // never passes as a URL.
            if (UrlUtil.IsValidUrl(value))
            {
                _customRealtimeHost = value;
            }
        }
    }

    public static string RealtimeApiHost
    {
        get
        {
            if (!string.IsNullOrEmpty(_customRealtimeApiHost))
            {
                return _customRealtimeApiHost;
            }

            return GetPredefinedRealtimeApiHost();
        }
        set
        {
            if (UrlUtil.IsValidUrl(value))
            {
                _customRealtimeApiHost = value;
            }
        }
    }

    public static string Host
    {
        get
        {
            if (!string.IsNullOrEmpty(_customHost))
            {
                return _customHost;
            }

            return GetPredefinedHost();
        }
        set
        {
            // ResetCustomHost is the way to clear this override. No matching reset method exists
            // in this class for the two realtime overrides.
            if (UrlUtil.IsValidUrl(value))
            {
                _customHost = value;
            }
        }
    }

    public static string HelpHost
    {
        get
        {
            if (Singleton<BuildConfig>.Instance.IsChinaVersion())
            {
                return "https://help.china-site.example";
            }

            return "https://help.global-site.example";
        }
    }

    public static string ITunesHost
    {
        get
        {
            if (Singleton<BuildConfig>.Instance.IsChinaVersion())
            {
                return "http://itunes.apple.com/cn/";
            }

            // A build that is neither China nor global gets the same store path as China.
            if (Singleton<BuildConfig>.Instance.IsGlobalVersion())
            {
                return "http://itunes.apple.com/us/";
            }

            return "http://itunes.apple.com/cn/";
        }
    }

    public static string PromoHost
    {
        get
        {
            if (Singleton<BuildConfig>.Instance.IsChinaVersion())
            {
                return "http://app.china-site.example/";
            }

            return "http://app.global-site.example/";
        }
    }

    /// <summary>
    /// Reset the Host to the default Host
    /// </summary>
    public static void ResetCustomHost()
    {
        // An empty string is the "no override" marker that the Host getter and IsCustomHost check
        // for.
        _customHost = "";
    }

    /// <summary>
    /// Check if the custom host is set
    /// </summary>
    public static bool IsCustomHost()
    {
        return !string.IsNullOrEmpty(_customHost);
    }

    private static string GetPredefinedHost()
    {
        // IPv6 takes priority over the environment, so even development builds on IPv6 get the
        // IPv6 host.
        if (Singleton<NetworkUtil>.Instance.IsIpv6())
        {
            if (Singleton<BuildConfig>.Instance.IsChinaVersion())
            {
                return "https://ipv6.china-site.example";
            }
            return "https://ipv6.global-site.example";
        }

        if (Singleton<BuildConfig>.Instance.IsChinaVersion())
        {
            // China development builds always use DevHost, while global development builds use it
            // only when isLocalDevHost is set. An unknown environment name falls back to
            // production in China and to release for global builds.
            switch (Singleton<BuildConfig>.Instance.Env)
            {
                case "development":
                    return Singleton<BuildConfig>.Instance.DevHost;
                case "release":
                    return "https://release.china-site.example";
                case "production":
                    return "https://www.china-site.example";
            }
            return "https://www.china-site.example";
        }

        if (Singleton<BuildConfig>.Instance.IsGlobalVersion())
        {
            switch (Singleton<BuildConfig>.Instance.Env)
            {
                case "development":
                    if (Singleton<BuildConfig>.Instance.isLocalDevHost)
                        return Singleton<BuildConfig>.Instance.DevHost;
                    return "https://develop.global-site.example";
                case "release":
                    return "https://release.global-site.example";
                case "production":
                    return "https://www.global-site.example";
            }
            return "https://release.global-site.example";
        }

        // Default Host
        return "https://unity-test.global-site.example";
    }

    private static string GetPredefinedRealtimeHost()
    {
        // Uses RealtimeEnv, which is separate from Env. Only "development" gives a different
        // result here.
        switch (Singleton<BuildConfig>.Instance.RealtimeEnv)
        {
            case "development":
                return Singleton<BuildConfig>.Instance.RealtimeDevHost;
            case "release":
            case "production":
                return "http://203.0.113.4:3020";
        }
        return "http://203.0.113.4:3020";
    }

    private static string GetPredefinedRealtimeApiHost()
    {
        switch (Singleton<BuildConfig>.Instance.RealtimeEnv)
        {
            case "development":
                return Singleton<BuildConfig>.Instance.realtimeDevelopApiHost;
            case "release":
            case "production":
                return "http://203.0.113.4";
        }
        return "http://203.0.113.4";
    }

    private static string _customHost = "";
    private static string _customRealtimeHost = "";
    private static string _customRealtimeApiHost = "";
}
