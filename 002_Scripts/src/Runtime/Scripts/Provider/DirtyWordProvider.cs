/*
 * On Awake, reads the lines of each source's text asset and compiles one regex per source name
 * into DirtyWordsRegex, which DirtyWordFilter reads by reference. A source's lines become
 * alternatives in one group, wrapped to match only whole words with an optional trailing s unless
 * the source is a simple check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DirtyWords.Data;
using DirtyWords.Model;
using DirtyWords.Util;
using UnityEngine;

namespace DirtyWords.Provider
{
	public class DirtyWordProvider : MonoBehaviour
	{
		[Header ("Regex Options")]
		[SerializeField]
		private RegexOptions regexOption1 = RegexOptions.IgnoreCase;
		[SerializeField]
		private RegexOptions regexOption2 = RegexOptions.CultureInvariant;
		[SerializeField]
		private RegexOptions regexOption3;
		[SerializeField]
		private RegexOptions regexOption4;
		[SerializeField]
		private RegexOptions regexOption5;
    
		[Header ("Sources")]
		[SerializeField]
		private Source[] sources;

		private readonly List<DirtyWords.Model.DirtyWords> _dirtyWords = new List<DirtyWords.Model.DirtyWords>();

		public Dictionary<string, Regex> DirtyWordsRegex { get; } = new Dictionary<string, Regex>();

		private const string ExactRegexStart = @"(?<![\w\d])";
		private const string ExactRegexEnd = @"s?(?![\w\d])";

		/// <summary>
		/// Null sources and sources without a text asset are ignored; if none remain, Load returns
		/// before DirtyWordsRegex is rebuilt.
		/// </summary>
		private bool HasAvailableSources => sources != null && AvailableSources.Length != 0;

		private Source[] AvailableSources =>
			sources.Where(source => source != null && source.resource != null).ToArray();

		private void Awake()
		{
			Load();
		}

		private void Load()
		{
			_dirtyWords.Clear();

			if (!HasAvailableSources)
			{
				return;
			}

			_dirtyWords.AddRange(ParseResources(AvailableSources));
			InitDirtyWordsRegex();
		}

		private static DirtyWords.Model.DirtyWords[] ParseResources(IEnumerable<Source> sources)
		{
			return sources.Select(ParseResource).Where(source => source != null).ToArray();
		}

		private static DirtyWords.Model.DirtyWords ParseResource(Source source)
		{
			List<string> lines = Helper.SplitStringToLines(source.resource.text);
			return lines.Count <= 0 ? null : new DirtyWords.Model.DirtyWords(source, lines);
		}

		private void InitDirtyWordsRegex()
		{
			DirtyWordsRegex.Clear();
			foreach (DirtyWords.Model.DirtyWords dirtyWords in _dirtyWords)
			{
				try
				{
					// If two sources share a name, only the first is compiled and the other's
					// lines are dropped.
					if (!DirtyWordsRegex.ContainsKey(dirtyWords.Source.sourceName))
					{
						// For lines 'cat' and 'dog', the exact pattern is
						// (?<![\w\d])(cat|dog)s?(?![\w\d]), which matches 'cats' but not 'concat'.
						string regexPattern = dirtyWords.Source.isSimpleCheck
							? "(" + string.Join("|", dirtyWords.DirtyWordList.ToArray()) + ")"
							: ExactRegexStart + "(" + string.Join("|", dirtyWords.DirtyWordList.ToArray()) + ")" + ExactRegexEnd;

						DirtyWordsRegex.Add(dirtyWords.Source.sourceName,
							new Regex(regexPattern, regexOption1 | regexOption2 | regexOption3 | regexOption4 | regexOption5));
					}
				}
				catch (Exception e)
				{
					Debug.LogError($"Could not generate exact regex for source '{dirtyWords.Source.sourceName}': {e}");
				}
			}
		}
	}
}
