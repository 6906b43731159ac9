/*
 * Builds mask strings and splits a resource's text into its usable lines.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DirtyWords.Util
{
	public abstract class Helper
	{
		private static readonly Regex LineEndingsRegex = new Regex(@"\r\n|\r|\n");
		private static readonly System.Random Rnd = new System.Random();
    
		public static string CreateString(string replaceChars, int stringLength)
		{
			// With several replace characters, each position gets a random one, so 'ab' for length
			// 3 might give 'bab'.
			if (replaceChars.Length is > 1)
			{
				char[] chars = new char[stringLength];
				for (int i = 0; i < stringLength; i++)
				{
					chars[i] = replaceChars[Rnd.Next(0, replaceChars.Length)];
				}
            
				return new string(chars);
			}

			return replaceChars.Length == 1 ? new string(replaceChars[0], stringLength) : string.Empty;
		}

		public static List<string> SplitStringToLines(string text,
			bool ignoreCommentedLines = true,
			int skipHeaderLines = 0,
			int skipFooterLines = 0)
		{
			var result = new List<string>(100);
			if (string.IsNullOrEmpty(text))
			{
				return result;
			}

			string[] lines = LineEndingsRegex.Split(text);
			for (var i = 0; i < lines.Length; i++)
			{
				// Index i is skipped when it is among the first skipHeaderLines or the last
				// skipFooterLines lines; with 5 lines and one of each, indexes 0 and 4 go. Empty
				// lines, such as the one after a trailing newline, are dropped too.
				if (i + 1 <= skipHeaderLines || i >= lines.Length - skipFooterLines ||
				    string.IsNullOrEmpty(lines[i]))
				{
					continue;
				}

				if (ignoreCommentedLines)
				{
					if (!lines[i].StartsWith("#"))
					{
						result.Add(lines[i]);
					}
				}
				else
				{
					result.Add(lines[i]);
				}
			}

			return result;
		}
	}
}
