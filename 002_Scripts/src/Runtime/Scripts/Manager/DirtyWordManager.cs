using System;
using System.Collections.Generic;
using DirtyWords.Filter;
using DirtyWords.Provider;
using UnityEngine;

namespace DirtyWords.Manager
{
	[DisallowMultipleComponent]
	public class DirtyWordManager : MonoBehaviour
	{
		[Header ("Specific Settings")]
		[SerializeField]
		private string replaceChars = "*";

		[Header ("Bad Word Providers")]
		[SerializeField]
		private DirtyWordProvider dirtyWordProvider;

		/// <summary>
		/// Static state means the first manager to run Init wins; later ones return early until
		/// Reset.
		/// </summary>
		private static DirtyWordManager Instance { get; set; }
		private static DirtyWordFilter Filter { get; set; }

		/// <summary>
		/// Start runs after every Awake in the scene, so the provider has built its regexes before
		/// the filter is created.
		/// </summary>
		private void Start()
		{
			Init();
		}

		private void Init()
		{
			if (Instance != null)
			{
				return;
			}

			Instance = this;
			Load();
		}

		/// <summary>
		/// After this, the static methods return empty or unchanged results until another manager
		/// runs Init.
		/// </summary>
		public static void Reset()
		{
			Filter = null;
			Instance = null;
		}

		private static void Load()
		{
			if (Instance != null)
			{
				Filter = new DirtyWordFilter(Instance.dirtyWordProvider, Instance.replaceChars);
			}
		}

		/// <summary>
		/// Checks whether text contains dirty words of the given dirty word sources,
		/// else it tests with any of the dirty word sources
		/// </summary>
		public static bool Contains(string text, params string[] sourceNames)
		{
			return !string.IsNullOrEmpty(text) && (Filter?.Contains(text, sourceNames) ?? false);
		}

		/// <summary>
		/// Gets all dirty words that matches the text
		/// with any of the given dirty word sources
		/// </summary>
		public static List<string> GetAll(string text, params string[] sourceNames)
		{
			var result = new List<string>();
			// Returns an empty list, never null, when text is empty or no filter is loaded.
			return !string.IsNullOrEmpty(text) ? Filter?.GetAll(text, sourceNames) ?? result : result;
		}

		/// <summary>
		/// Replaces all dirty words that matches the text
		/// with any of the given dirty word sources
		/// </summary>
		public static string ReplaceAll(string text, string prefix = "", string postfix = "", params string[] sourceNames)
		{
			string result = text;
			return !string.IsNullOrEmpty(text) ? Filter?.ReplaceAll(text, prefix, postfix, sourceNames) ?? result : result;
		}
	}
}
