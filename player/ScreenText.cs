using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PaGamO.Player
{
	/// What a person would see: the active scene and the texts of the objects shown, with their paths.
	public static class ScreenText
	{
		public static string Describe()
		{
			var text = new StringBuilder("scene " + SceneManager.GetActiveScene().name);
			foreach (var t in Object.FindObjectsOfType<Transform>().Where(t => t.parent == null && t.gameObject.activeInHierarchy))
			{
				Add(text, t, t.name);
			}
			return text.ToString();
		}

		static void Add(StringBuilder text, Transform t, string path)
		{
			var shown = t.GetComponent<InputField>()?.text ?? t.GetComponent<Text>()?.text ?? t.GetComponent<TMPro.TMP_Text>()?.text;
			if (!string.IsNullOrEmpty(shown)) text.Append('\n').Append(path).Append(": ").Append(shown);
			else if (t.GetComponent<Button>() != null) text.Append('\n').Append(path).Append(" [button]");
			for (int i = 0; i < t.childCount; i++)
			{
				var child = t.GetChild(i);
				if (child.gameObject.activeInHierarchy && child.localScale.x != 0 && child.localScale.y != 0) Add(text, child, path + "/" + child.name);
			}
		}
	}
}
