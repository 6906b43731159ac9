namespace DirtyWords.Extensions.Custom
{
	public static class CustomStringExtensions
	{
		/// <summary>
		/// Masks the dirty words in a name shown to other players
		/// </summary>
		public static string SanitizeDirtyWordsWithLovePaGamO(this string str)
		{
			return str.SanitizeDirtyWords();
		}
	}
}
