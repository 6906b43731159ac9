/*
 * Pairs a Source with its pattern lines, keeping only the text before the first '#' in each, so
 * 'abc#note' becomes 'abc'.
 */
using System;
using System.Collections.Generic;
using DirtyWords.Data;

namespace DirtyWords.Model
{
	[Serializable]
	public class DirtyWords
	{
		public Source Source { get; }
		public List<string> DirtyWordList { get; } = new List<string>();

		public DirtyWords(Source source, IEnumerable<string> dirtyWordList)
		{
			Source = source;
			foreach (string word in dirtyWordList)
			{
				DirtyWordList.Add(word.Split('#')[0]);
			}
		}
	}
}
