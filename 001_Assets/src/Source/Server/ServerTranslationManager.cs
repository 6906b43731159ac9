/*
 * Caches server-sent translation trees by language code and resolves dotted keys against them.
 * RefreshLocale fetches a tree through RequestManager and stores it under the language code the
 * server reports. T walks the tree for the current I2 language, returns the key itself when lookup
 * fails, and then fills %{name} placeholders. T can only translate after RefreshLocale has loaded
 * that language.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using I2.Loc;
using UniRx.Async;
using UnityEngine;

public class ServerTranslationManager : Singleton<ServerTranslationManager>
{
    protected override void Initialize()
    {
        base.Initialize();
        _serverTranslationMap.Clear();
    }
    
    public async UniTask RefreshLocale(string locale = null)
    {
        if (string.IsNullOrEmpty(locale))
        {
            locale = LocalizationManager.CurrentLanguageCode;
        }

        // The tree is stored under the server's "language" value, so the request repeats if that
        // differs from the requested code.
        if (_serverTranslationMap.ContainsKey(locale))
        {
            return;
        }

        ValderixRequest request = APIApplication.RefreshServerTranslationData(locale);
        Dictionary<string, object> data = (await Singleton<RequestManager>.Instance.DoQueryAsync(request)).GetJsonData();
        var currentLanguageCode = data["language"].ToString();
        var yourTranslation = data["data"] as Dictionary<string, object>;
        // The first tree stored for a code wins, and later responses are dropped.
        if (!_serverTranslationMap.ContainsKey(currentLanguageCode))
        {
            _serverTranslationMap.Add(currentLanguageCode, yourTranslation);
        }
    }

    /// <summary>
    /// T method will translate the key and return.
    /// Parameter string type is supported in T method. Pass the parameter in paramsMap.
    /// use case paramsMap = new Dictionary<string, string>
    /// {
    ///     {"num", num.ToString()}
    /// };
    /// example server.yml : missions.sign_in.streak_bonus.title_week_reward: Currently %{num}
    /// Finish playing 
    /// Singleton<ServerTranslationManager>.Instance.T("missions.sign_in.streak_bonus.title_week_reward", paramsMap :paramsMap) -> Currently 10
    /// Finish playing
    /// </summary>
    public string T(string key, Dictionary<string, string> paramsMap = null)
    {
        string value = key;
        var currentLanguageCode = LocalizationManager.CurrentLanguageCode;
        var rexBrackets = new Regex("%{(.*?)}", RegexOptions.Multiline);
        string[] splitString = key.Split('.');

        try
        {
            Dictionary<string, object> dataMap = _serverTranslationMap[currentLanguageCode];
            Dictionary<string, object> tmp = dataMap;
            // For "a.b.c", tmp becomes tmp["a"], then tmp["b"], and "c" is read as text; a missing
            // "c" yields the key.
            for (int i = 0; i < splitString.Length; i++)
            {
                if (i == splitString.Length - 1)
                {
                    value = tmp.ContainsKey(splitString[i]) ? tmp[splitString[i]].ToString() : key;
                }
                else
                {
                    tmp = (Dictionary<string, object>)tmp[splitString[i]];
                }
            }
        }
        catch (System.Exception e)
        {
            // A missing language or middle segment, or a node that is not a dictionary, lands
            // here.
            value = key;
            Debug.LogError($"Translate error : {e}");
        }

        if (paramsMap == null || paramsMap.Count <= 0)
        {
            return value;
        }

        // "Currently %{num}" with {"num":"10"} gives "Currently 10", and unmatched placeholders
        // stay as written.
        MatchCollection rexMatches = rexBrackets.Matches(value);
        foreach (Match match in rexMatches)
        {
            var replaceKey = match.Value.Replace("%", "").Replace("{", "").Replace("}", "");
            if (paramsMap.ContainsKey(replaceKey))
            {
                value = value.Replace(match.Value, paramsMap[replaceKey]);
            }
        }

        return value;
    }

    /// <summary>
    /// Cleared in Initialize.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, object>> _serverTranslationMap = new Dictionary<string, Dictionary<string, object>>();
}
