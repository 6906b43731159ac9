using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UniRx.Async;
using UnityEngine;

/// <summary>
/// The app settings the game's server hands out (GET /api/app_config): newest and oldest allowed app version,
/// the store link, the intro video switch, the tester accounts, and the version of a forced preferences reset.
/// </summary>
public class RemoteServerConfig : Singleton<RemoteServerConfig>
{
    private const string KeyClearedPreferencesVersion = "ClearedPreferencesVersion";

    private Dictionary<string, object> _config = new Dictionary<string, object>();

    public bool HasNewVersion => IsOlderThan(GetString("version"));
    public bool IsForceUpgrade => IsOlderThan(GetString("min_version"));
    public bool IsTurnOnVideo => _config.TryGetValue("turn_on_video", out var value) && Convert.ToBoolean(value);

    public async UniTask RefreshServerConfig()
    {
        var response = await Singleton<RequestManager>.Instance.DoQueryAsync(APIUpdate.GetAppConfig());
        _config = response.GetJsonData() ?? new Dictionary<string, object>();
    }

    public bool CheckIsTester(string account)
    {
        return _config.TryGetValue("testers", out var testers) && testers is List<object> list && list.Any(tester => tester?.ToString() == account);
    }

    public void ForceUpgrade()
    {
        Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get("Update/ForceUpgrade"), () => Application.OpenURL(GetString("store_url")));
    }

    public void ShowNewVersionTip(Action onClose)
    {
        Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get("Update/NewVersion"), () => onClose());
    }

    /// <summary>Clears the saved preferences once for each new reset version the server names.</summary>
    public void CheckClearPreferences()
    {
        var version = GetString("clear_preferences_version");
        if (string.IsNullOrEmpty(version) || PlayerPrefs.GetString(KeyClearedPreferencesVersion, "") == version)
        {
            return;
        }
        PreferenceManager.ClearAll();
        PlayerPrefs.SetString(KeyClearedPreferencesVersion, version);
        PlayerPrefs.Save();
    }

    private string GetString(string key)
    {
        return _config.TryGetValue(key, out var value) ? value?.ToString() ?? "" : "";
    }

    private static bool IsOlderThan(string version)
    {
        return Version.TryParse(version, out var other) && Version.TryParse(CommonUtil.GetVersion(), out var current) && current < other;
    }
}
