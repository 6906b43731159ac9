// Stand-in for I2 Localization (I2.Loc): no translation data ships with the code, so a term translates to itself.
// The current language (English, Chinese (Traditional), Chinese (Simplified)) is kept in PlayerPrefs as I2 does;
// LocalizationParamsManager fills the {[NAME]} parameters of its GameObject's Text.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
	/// <summary>The class I2 generates into a project; here only the lookup by term.</summary>
	public static class ScriptLocalization
	{
		public static string Get(string Term) => LocalizationManager.GetTranslation(Term);
	}

	public static class LocalizationManager
	{
		const string PrefsKey = "I2 Language";

		static readonly Dictionary<string, string> Languages = new Dictionary<string, string>
		{
			["English"] = "en",
			["Chinese (Traditional)"] = "zh-TW",
			["Chinese (Simplified)"] = "zh-CN",
		};

		static string _language;

		public static event Action OnLocalizeEvent;

		public static string CurrentLanguage
		{
			get => _language ??= Languages.ContainsKey(PlayerPrefs.GetString(PrefsKey, "")) ? PlayerPrefs.GetString(PrefsKey, "") : "English";
			set
			{
				if (!Languages.ContainsKey(value ?? "") || value == CurrentLanguage) return;
				_language = value;
				PlayerPrefs.SetString(PrefsKey, value);
				OnLocalizeEvent?.Invoke();
			}
		}

		public static string CurrentLanguageCode
		{
			get => Languages[CurrentLanguage];
			set => CurrentLanguage = GetLanguageFromCode(value);
		}

		public static List<string> GetAllLanguages() => Languages.Keys.ToList();

		/// <summary>The code of a language name (a code is answered as is); "" when unknown.</summary>
		public static string GetLanguageCode(string language) =>
			Languages.TryGetValue(language ?? "", out var code) ? code : Languages.ContainsValue(language ?? "") ? language : "";

		public static string GetLanguageFromCode(string code) =>
			Languages.FirstOrDefault(kv => string.Equals(kv.Value, code, StringComparison.OrdinalIgnoreCase)).Key;

		public static string GetTranslation(string Term) => Term;

		public static string ApplyLocalizationParams(string translation, Func<string, string> getParam)
		{
			if (translation == null) return null;
			for (int start = translation.IndexOf("{[", StringComparison.Ordinal); start >= 0; start = translation.IndexOf("{[", start + 1, StringComparison.Ordinal))
			{
				var end = translation.IndexOf("]}", start, StringComparison.Ordinal);
				if (end < 0) break;
				var value = getParam(translation.Substring(start + 2, end - start - 2));
				if (value == null) continue;
				translation = translation.Substring(0, start) + value + translation.Substring(end + 2);
				start += value.Length - 1;
			}
			return translation;
		}
	}

	public class LocalizationParamsManager : MonoBehaviour
	{
		[Serializable]
		public struct ParamValue
		{
			public string Name, Value;
		}

		public List<ParamValue> _Params = new List<ParamValue>();
		string _template;

		public string GetParameterValue(string ParamName) => _Params.FirstOrDefault(p => p.Name == ParamName).Value;

		public void SetParameterValue(string ParamName, string ParamValue, bool localize = true)
		{
			_Params.RemoveAll(p => p.Name == ParamName);
			_Params.Add(new ParamValue { Name = ParamName, Value = ParamValue });
			var text = GetComponent<Text>();
			if (text == null) return;
			_template ??= text.text;
			text.text = LocalizationManager.ApplyLocalizationParams(_template, GetParameterValue);
		}
	}
}
