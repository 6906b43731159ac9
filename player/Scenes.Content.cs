/*
 * Registers a factory for the ContentChoose screen: a Screen root with a ContentChooseView under
 * its sceneObject, then a contents navigation view and a doing-chapters view stored into the
 * root's fields by name through Set. ContentPart makes every object: a RectTransform object,
 * parented, with one component added. ContentTemplate builds a part, can nest an item template in
 * a named field, and deactivates it. Templates nest up to three deep.
 */
using UnityEngine;
using UnityEngine.UI;
using Views.Contents.Components;
using Views.Contents.ContentChoose;

namespace PaGamO.Player
{
	/// The ContentChoose screen of the map scene (Prefabs/ContentChoose/ContentChoose): its root view, the contents panels
	/// (one per content level, from the templates) and the doing chapters list, as the prefab's data would join them.
	public static partial class Scenes
	{
		static partial void RegisterContent()
		{
			Resources.RegisterPrefab(ScreenPath(ScenesHexagonMap.ScreenContentChoose), () =>
			{
				var screen = Screen(null, ScenesHexagonMap.ScreenContentChoose);
				var root = ContentPart<ContentChooseView>(screen.sceneObject, nameof(ContentChooseView));
				Set(root, "contentsScrollNavigationView", ContentsNavigation(root.gameObject));
				Set(root, "doingChaptersView", DoingChapters(root.gameObject));
				return screen.gameObject;
			});
		}

		static ContentsScrollNavigationView ContentsNavigation(GameObject parent)
		{
			var navigation = ContentPart<ContentsScrollNavigationView>(parent, nameof(ContentsScrollNavigationView));
			var scroll = ContentPart<ContentsPanelScrollView>(navigation.gameObject, "contentsPanelScrollView");
			scroll.gameObject.AddComponent<ScrollRect>();
			Set(navigation, "contentsPanelScrollView", scroll);
			// The method group ContentTemplate<ContentItemView> binds to the two-argument
			// overload, matching the item callback's (parent, name) signature.
			Set(scroll, "contentsPanelTemplate", ContentTemplate<ContentsPanelView>(scroll.gameObject, "contentsPanelTemplate", "contentItemTemplate", ContentTemplate<ContentItemView>));
			// Three levels: chapter groups panel, then a ChapterGroupItemView under
			// contentItemTemplate, then a ChapterItemView under chapterItemTemplate.
			Set(scroll, "chapterGroupsPanelTemplate", ContentTemplate<ChapterGroupsPanelView>(scroll.gameObject, "chapterGroupsPanelTemplate", "contentItemTemplate", (group, name) =>
				ContentTemplate<ChapterGroupItemView>(group, name, "chapterItemTemplate", ContentTemplate<ChapterItemView>)));
			return navigation;
		}

		static DoingChaptersView DoingChapters(GameObject parent)
		{
			var doing = ContentPart<DoingChaptersView>(parent, nameof(DoingChaptersView));
			var confirm = ContentPart<CommonButton_C>(doing.gameObject, "btnConfirm");
			// The Button goes on the confirm object itself and is stored in useButton.
			Set(confirm, "useButton", confirm.gameObject.AddComponent<Button>());
			Set(doing, "btnConfirm", confirm);
			Set(doing, "doingChapterItemTemplate", ContentTemplate<DoingChapterItemView>(doing.gameObject, "doingChapterItemTemplate"));
			return doing;
		}

		/// An inactive template the views clone (with its own item template when it lists items).
		static GameObject ContentTemplate<T>(GameObject parent, string name) where T : Component => ContentTemplate<T>(parent, name, null, null);

		static GameObject ContentTemplate<T>(GameObject parent, string name, string itemField, System.Func<GameObject, string, GameObject> item) where T : Component
		{
			var template = ContentPart<T>(parent, name);
			// itemField is both the nested object's name and the field it is stored in. With a
			// null callback both are skipped.
			if (item != null) Set(template, itemField, item(template.gameObject, itemField));
			// Deactivation comes after the nested template is built, so the nested one also sits
			// under an inactive parent.
			template.gameObject.SetActive(false);
			return template.gameObject;
		}

		static T ContentPart<T>(GameObject parent, string name) where T : Component
		{
			// Passing typeof(RectTransform) gives the object a RectTransform instead of a plain
			// Transform. SetParent with false keeps local values rather than preserving the world
			// position. A null parent throws here.
			var go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent.transform, false);
			return go.AddComponent<T>();
		}
	}
}
