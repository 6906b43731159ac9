using System.Collections.Generic;
using System.Linq;
using System.Text;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PaGamO.Player
{
	/// What a person would see and touch: the active scene, the texts of the objects shown, the buttons and the objects
	/// that can be tapped, by path. A path names each object from a root down; "name#N" is the Nth (from 0) of the
	/// siblings that share that name.
	public static class ScreenText
	{
		public static string Describe()
		{
			var text = new StringBuilder("scene " + SceneManager.GetActiveScene().name);
			foreach (var (t, path) in Shown(Roots(), "")) Add(text, t, path);
			return text.ToString();
		}

		/// The object at path, among the objects shown.
		public static GameObject Find(string path)
		{
			IEnumerable<Transform> level = Roots();
			Transform found = null;
			foreach (var part in path.Split('/'))
			{
				found = Shown(level, "").FirstOrDefault(shown => shown.path == part).t;
				if (found == null) return null;
				level = Enumerable.Range(0, found.childCount).Select(found.GetChild);
			}
			return found?.gameObject;
		}

		/// A tap on the object: a click on a UI element, else a finger on the screen where the object is.
		public static bool Tap(GameObject go)
		{
			if (go == null) return false;
			if (UIInput.Click(go)) return true;
			var camera = Camera.main ?? Object.FindObjectOfType<Camera>();
			if (camera == null || go.transform is RectTransform) return false;
			Vector2 point = camera.WorldToScreenPoint(go.transform.position);
			foreach (var gesture in Object.FindObjectsOfType<TapGesture>()) gesture.RaiseTapped(point);
			Input.Touch(point);
			FrameLoop.RunFrame();
			Input.Release();
			FrameLoop.RunFrame();
			return true;
		}

		static IEnumerable<Transform> Roots() => Object.FindObjectsOfType<Transform>().Where(t => t.parent == null);

		static IEnumerable<(Transform t, string path)> Shown(IEnumerable<Transform> level, string prefix)
		{
			var seen = new Dictionary<string, int>();
			foreach (var t in level.Where(t => t.gameObject.activeInHierarchy && t.localScale.x != 0 && t.localScale.y != 0))
			{
				seen[t.name] = seen.TryGetValue(t.name, out var n) ? n + 1 : 0;
				yield return (t, prefix + (seen[t.name] == 0 ? t.name : t.name + "#" + seen[t.name]));
			}
		}

		/// A drop-down shows its chosen option, as its caption would.
		static string Chosen(Dropdown d) => d != null && d.value < d.options.Count ? d.options[d.value].text : null;

		static void Add(StringBuilder text, Transform t, string path)
		{
			var shown = t.GetComponent<InputField>()?.text ?? t.GetComponent<Text>()?.text ?? t.GetComponent<TMPro.TMP_Text>()?.text
				?? t.GetComponent<Slider>()?.value.ToString() ?? Chosen(t.GetComponent<Dropdown>());
			if (!string.IsNullOrEmpty(shown)) text.Append('\n').Append(path).Append(": ").Append(shown);
			else if (t.GetComponent<Selectable>() != null) text.Append('\n').Append(path).Append(" [button]");
			else if (t.GetComponent<Collider>() != null) text.Append('\n').Append(path).Append(" [tap]");
			foreach (var (child, childPath) in Shown(Enumerable.Range(0, t.childCount).Select(t.GetChild), path + "/")) Add(text, child, childPath);
		}
	}
}
