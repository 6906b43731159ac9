/*
 * Names one source of regular expressions held in a text asset; isSimpleCheck makes its patterns
 * match anywhere instead of only as whole words.
 */
using UnityEngine;

namespace DirtyWords.Data
{
	[CreateAssetMenu(fileName = "NewDirtyWordSource", menuName = "ValdeRix/DirtyWords/Source", order = 1000)]
	public class Source : ScriptableObject
	{
		[Tooltip("Simple check")]
		public bool isSimpleCheck;

		[Header ("Information")]
		[Tooltip("Name of the source.")]
		public string sourceName = string.Empty;
		[Header ("Settings")]
		[Tooltip("Text file containing all regular expressions for this source.")]
		public TextAsset resource;
	}
}
