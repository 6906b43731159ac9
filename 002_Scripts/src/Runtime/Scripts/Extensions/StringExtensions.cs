using System.Linq;
using DirtyWords.Manager;

namespace DirtyWords.Extensions
{
	public static class StringExtensions
	{
		/// <summary>
		/// Checks whether a string is containing any dirty words
		/// </summary>
		public static bool HasDirtyWords(this string str)
		{
			// Returns false until a DirtyWordManager has started, because the static filter is
			// null before then.
			return DirtyWordManager.Contains(str);
		}

		/// <summary>
		/// Returns all dirty words found in a string
		/// </summary>
		public static string[] DirtyWords(this string str)
		{
			return DirtyWordManager.GetAll(str).ToArray();
		}

		/// <summary>
		/// Replaces any found dirty words
		/// </summary>
		public static string SanitizeDirtyWords(this string str)
		{
			return DirtyWordManager.ReplaceAll(str);
		}
		
		/// <summary>
		/// Replaces any found dirty words and wraps them with prefix and suffix
		/// e.g. dick -> <mark>****</mark> with prefix = "<mark>" and suffix = "</mark>"
		/// </summary>
		public static string WrapDirtyWordsWith(this string str, string prefix, string postfix)
		{
			// Each match becomes prefix, then mask, then postfix; the mask uses the manager's
			// replace characters.
			return DirtyWordManager.ReplaceAll(str, prefix, postfix);
		}
		
		/// <summary>
		/// Replaces the whole string with given string if a dirty words is found
		/// </summary>
		public static string SanitizeDirtyWordsWithFullString(this string str, string replaceString)
		{
			// Checks every loaded source; a single match discards the whole input.
			return str.HasDirtyWords() ? replaceString : str;
		}
	}
}
