using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

/// <summary>
/// The device and app information sent with an error report.
/// </summary>
public static class AppSystemInfo
{
    public static Dictionary<string, string> InfoData => new Dictionary<string, string>
    {
        { "platform", Application.platform.ToString() },
        { "os", Environment.OSVersion.ToString() },
        { "app_version", Application.version },
        { "resolution", $"{Screen.width}x{Screen.height}" },
        { "language", LocalizationManager.CurrentLanguageCode },
    };
}
