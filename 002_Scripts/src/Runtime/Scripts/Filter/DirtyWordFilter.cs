/*
 * Applies the per-source regexes built by DirtyWordProvider to text to report a match, list the
 * matched strings, or mask them. Each public method first normalizes the input, then runs either
 * every source's regex or only the named ones, skipping unknown names. Masking chains the sources,
 * and each capture is replaced by prefix, a mask as long as the capture, and postfix.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DirtyWords.Provider;
using DirtyWords.Util;

namespace DirtyWords.Filter
{
	public class DirtyWordFilter
	{
		private string ReplaceCharacters { get; }
		private DirtyWordProvider DirtyWordProvider { get; }

		private Dictionary<string, Regex> DirtyWordsRegex => DirtyWordProvider.DirtyWordsRegex;

		public DirtyWordFilter(DirtyWordProvider dirtyWordProvider, string replaceCharacters)
		{
			DirtyWordProvider = dirtyWordProvider;
			ReplaceCharacters = replaceCharacters;
		}

		public bool Contains(string text, params string[] sourceNames)
		{
			if (string.IsNullOrEmpty(text))
			{
				return false;
			}

			string normalizedText = NormalizedText(text);
			// With no source names, a match from any source counts; otherwise only the named
			// sources are tried.
			if (sourceNames == null || sourceNames.Length == 0)
			{
				return DirtyWordsRegex.Values.Any(regex => regex.Match(normalizedText).Success);
			}

			return sourceNames.Any(sourceName =>
				DirtyWordsRegex.TryGetValue(sourceName, out Regex regex) && regex.Match(normalizedText).Success);
		}

		public List<string> GetAll(string text, params string[] sourceNames)
		{
			var result = new List<string>();
			if (string.IsNullOrEmpty(text))
			{
				return result;
			}

			string normalizedText = NormalizedText(text);
			if (sourceNames == null || sourceNames.Length == 0)
			{
				foreach (Regex regex in DirtyWordsRegex.Values)
				{
					foreach (Match match in regex.Matches(normalizedText))
					{
						foreach (Capture capture in match.Captures)
						{
							if (!result.Contains(capture.Value))
							{
								result.Add(capture.Value);
							}
						}
					}
				}
			}
			else
			{
				foreach (string sourceName in sourceNames)
				{
					if (DirtyWordsRegex.TryGetValue(sourceName, out Regex regex))
					{
						foreach (Match match in regex.Matches(normalizedText))
						{
							foreach (Capture capture in match.Captures)
							{
								if (!result.Contains(capture.Value))
								{
									result.Add(capture.Value);
								}
							}
						}
					}
				}
			}

			// Duplicates are already kept out above, so this mainly sorts the matches
			// alphabetically.
			return result.Distinct().OrderBy(x => x).ToList();
		}

		public string ReplaceAll(string text, string prefix = "", string postfix = "", params string[] sourceNames)
		{
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}

			// The result is the normalized text even when nothing matched, so full-width letters
			// and similar forms can differ from the input.
			string result = NormalizedText(text);
			if (sourceNames == null || sourceNames.Length == 0)
			{
				// Each later regex runs on text already masked by earlier ones, including any
				// inserted prefix and postfix.
				foreach (Regex regex in DirtyWordsRegex.Values)
				{
					MatchCollection matches = regex.Matches(result);
					result = ReplaceMatches(result, matches, ReplaceCharacters, prefix, postfix);
				}
			}
			else
			{
				foreach (string sourceName in sourceNames)
				{
					if (DirtyWordsRegex.TryGetValue(sourceName, out Regex regex))
					{
						MatchCollection matches = regex.Matches(result);
						result = ReplaceMatches(result, matches, ReplaceCharacters, prefix, postfix);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Compatibility decomposition folds ligatures and full-width forms into base characters,
		/// so plain patterns still match them.
		/// </summary>
		private static string NormalizedText(string text)
		{
			return text.Normalize(NormalizationForm.FormKD);
		}

		private static string ReplaceMatches(string text,
			MatchCollection matches,
			string replaceChars,
			string prefix,
			string postfix)
		{
			if (matches.Count == 0)
			{
				return text;
			}

			string result = text;
			// Capture indexes refer to the unmasked text, so offset holds how much the result has
			// grown. For example, masking 'bad' at index 2 of 'a bad b' with '<m>' and '</m>' adds
			// 7 characters, so a later capture is shifted 7 to the right.
			int offset = 0;
			foreach (var capture in from Match match in matches from Capture capture in match.Captures select capture)
			{
				result = ReplaceCapture(result, capture, replaceChars, prefix, postfix, offset);

				// will be lower if replaceChars set as empty
				offset = (result.Length - text.Length); 
			}

			return result;
		}

		private static string ReplaceCapture(string text,
			Capture capture,
			string replaceChars,
			string prefix,
			string postfix,
			int offset)
		{
			var result = new StringBuilder(text);
			// The mask is as long as the capture, so only prefix and postfix change the length; an
			// empty replaceChars gives an empty mask.
			string replacement = prefix + Helper.CreateString(replaceChars, capture.Value.Length) + postfix;
			result.Remove(capture.Index + offset, capture.Value.Length);
			result.Insert(capture.Index + offset, replacement);

			return result.ToString();
		}
	}
}
