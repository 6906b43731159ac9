using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The build's settings: country, environment and development hosts, read from the
/// BuildConfig TextAsset shipped in Resources (BuildConfig.json); the switch-server panel may change them.
/// </summary>
public class BuildConfig : Singleton<BuildConfig>
{
    private const string ConfigResourcePath = "BuildConfig";

    public static readonly string[] Countries = { "Global", "China" };
    public static readonly string[] Environments = { "development", "release", "production" };
    private static readonly string[] Regions = { "Taiwan", "Malaysia", "HongKong" };

    public int countryIndex;
    public int environmentIndex;
    public bool skipTutorials;
    public bool isLocalDevHost;
    public string realtimeDevelopApiHost = ServerDef.DefaultRealtimeLocalApiHost;

    public string DevHost = ServerDef.DefaultLocalHost;
    public string RealtimeEnv = "development";
    public string RealtimeDevHost = ServerDef.DefaultRealtimeLocalHost;

    public string Country => Countries[countryIndex];
    public string Env => Environments[environmentIndex];

    protected override void Initialize()
    {
        var configAsset = Resources.Load<TextAsset>(ConfigResourcePath);
        if (configAsset != null && !string.IsNullOrEmpty(configAsset.text))
        {
            JsonConvert.PopulateObject(configAsset.text, this);
        }
    }

    public bool IsChinaVersion() => Country == "China";

    public bool IsGlobalVersion() => Country == "Global";

    public bool IsProduction() => Env == "production";

    public bool IsSkipTutorials() => skipTutorials && !IsProduction();

    public bool IsValidRegion(string region) => Regions.Contains(region);

    /// <summary>The region whose id or shown name (ChooseRegion/Region/X) is given, else the given text.</summary>
    public string GetRegionById(string regionId)
    {
        return Regions.FirstOrDefault(region => region == regionId || ScriptLocalization.Get("ChooseRegion/Region/" + region) == regionId) ?? regionId;
    }
}
