using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

public static class AppInfo
{
    /// <summary>The country sent with sign-up and OpenId sign-in: China for the China build, else the chosen region.</summary>
    public static string GetCountryKey()
    {
        return Singleton<BuildConfig>.Instance.IsChinaVersion() ? "China" : PreferenceManager.Region;
    }

    /// <summary>The global build asks for a region until a valid one is saved.</summary>
    public static bool NeedChooseRegion()
    {
        return Singleton<BuildConfig>.Instance.IsGlobalVersion() && !Singleton<BuildConfig>.Instance.IsValidRegion(PreferenceManager.Region);
    }

    /// <summary>The IPv4 address of the game's server, pinged to check the network.</summary>
    public static string GetPingIp()
    {
        return Dns.GetHostAddresses(new Uri(ServerDef.Host).Host).First(address => address.AddressFamily == AddressFamily.InterNetwork).ToString();
    }
}
