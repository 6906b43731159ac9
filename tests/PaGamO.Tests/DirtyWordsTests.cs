/*
 * Wires a DirtyWordProvider and a DirtyWordManager on one GameObject and feeds the provider a
 * three-line word list. It runs one frame, then checks the manager's static Contains and
 * ReplaceAll.
 */
using DirtyWords.Data;
using DirtyWords.Manager;
using DirtyWords.Provider;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PaGamO.Tests
{
	public class DirtyWordsTests
	{
		[Fact]
		public void ManagerFindsAndMasksListedWordsOnly()
		{
			FrameLoop.Reset();
			var source = ScriptableObject.CreateInstance<Source>();
			source.sourceName = "names";
			source.resource = new TextAsset("# comment line\nbadword\nrude#trailing note");
			var holder = new GameObject("DirtyWords");
			// The holder stays inactive until both components have their fields set. When it is
			// activated, their enable-time code sees the source and provider already in place.
			holder.SetActive(false);
			var provider = holder.AddComponent<DirtyWordProvider>();
			PaGamO.Player.Scenes.Set(provider, "sources", new[] { source });
			PaGamO.Player.Scenes.Set(holder.AddComponent<DirtyWordManager>(), "dirtyWordProvider", provider);
			holder.SetActive(true);
			FrameLoop.RunFrame();
			try
			{
				Assert.True(DirtyWordManager.Contains("a badword here"));
				Assert.True(DirtyWordManager.Contains("so RUDE"));
				// Two cases are expected not to match: a listed word glued to other letters and
				// digits, and the text of a line that starts with '#'.
				Assert.False(DirtyWordManager.Contains("badwords2 are glued"));
				Assert.False(DirtyWordManager.Contains("comment line"));
				Assert.Equal("a ******* here", DirtyWordManager.ReplaceAll("a badword here"));
				Assert.Equal("clean text", DirtyWordManager.ReplaceAll("clean text"));
			}
			finally
			{
				Object.DestroyImmediate(holder);
			}
		}
	}
}
