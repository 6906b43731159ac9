/*
 * URL helpers built on System.Uri; IsHttp, GetUrlDomain and GetLocalFileUrl throw on a string Uri
 * cannot parse.
 */
using System;

public static class UrlUtil
{
    public static bool IsValidUrl(string url)
    {
        return Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    public static bool IsHttp(string url)
    {
        return new Uri(url).Scheme == Uri.UriSchemeHttp;
    }

    /// <summary>Host and port, without scheme or path.</summary>
    public static string GetUrlDomain(string url)
    {
        return new Uri(url).Authority;
    }

    public static string GetLocalFileUrl(string path)
    {
        return new Uri(path).AbsoluteUri;
    }

    public static string GetSocketIoUrl(string host)
    {
        return host.TrimEnd('/') + "/socket.io/";
    }
}
