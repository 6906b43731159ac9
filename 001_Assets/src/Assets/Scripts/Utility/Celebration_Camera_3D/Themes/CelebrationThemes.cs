/*
 * Maps a terrain kind and name to the terrain path to load, swapping in theme variants when the
 * theme string contains winter2016.
 */
using System.Collections.Generic;
using Debug = UnityEngine.Debug;
public static class CelebrationThemes
{
    public const string ThemeWinter2016 = "winter2016";
    public const string ThemeXmas = "Xmas";

    private static readonly Dictionary<string, string> ThemeWinter2016Map = new Dictionary<string, string>(){
        {"hill/forest", "snow/snowtree"},
        {"hill/mountain","snow/snowmountain"}
    };

    public static string GetThemeTerrain(string theme, string terrainKind, string terrainName)
    {
        /* Return terrain path to be loaded */
        var path = string.Format("{0}/{1}", terrainKind, terrainName);

        // This is a case-sensitive substring match, and a null theme throws. Example: hill and
        // forest give snow/snowtree, while hill and lake stay hill/lake.
        if (theme.Contains(ThemeWinter2016))
            path = GetThemeTerrainFromMap(ThemeWinter2016Map, terrainKind, terrainName);

        return path;
    }

    private static string GetThemeTerrainFromMap(Dictionary<string, string> themeMap, string terrainKind, string terrainName)
    {
        var path = string.Format("{0}/{1}", terrainKind, terrainName);
        if (themeMap.ContainsKey(path))
            path = themeMap[path];
        return path;
    }
}
