using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PaGamO.Player
{
	/// The scenes' root scripts, read off the code (there are no scene files): each scene is built from them, and the
	/// engine stand-in fills their remaining serialized references with blank placeholders, as Unity would from scene
	/// data. What the code looks up by name or by child is laid out here.
	public static partial class Scenes
	{
		static readonly string[] ModalNames =
		{
			"ModalTip", "ModalConfirm", "ModalMessage", "ModalError", "ModalLoading", "ModalRewardTip",
			"ModalLoadingProgress", "HexModalLoadingProgress", "SigninupModalLoadingProgress",
		};

		static readonly string[] Regions = { "Taiwan", "Malaysia", "HongKong" };

		static GameObject _persistent;

		public static void Register()
		{
			SceneManager.RegisterScene(ScenesController.ScenesInit, () =>
			{
				Persistent();
				var splash = Root<InitSplashController>();
				splash.modalChooseRegion = RegionModal(splash.gameObject);
			});
			RegisterAccountScenes();
			RegisterMapScenes();
			RegisterBattle();
			RegisterItems();
			RegisterSocial();
			RegisterContent();
			RegisterPet();
			RegisterRealtime();
		}

		// Each area's scenes and prefabs, in Scenes.<Area>.cs; the Map* parts add the area's objects to the HexagonMap scene.
		static partial void RegisterBattle();
		static partial void RegisterItems();
		static partial void RegisterSocial();
		static partial void RegisterContent();
		static partial void RegisterPet();
		static partial void RegisterRealtime();
		static partial void MapBattle(GameObject map);
		static partial void MapItems(GameObject map);
		static partial void MapSocial(GameObject map);
		static partial void MapContent(GameObject map);
		static partial void MapPet(GameObject map);

		/// The objects kept across scenes that carry scene data: the modals, the scene controller, audio, analytics, input.
		static void Persistent()
		{
			if (_persistent != null) return;
			_persistent = new GameObject("Persistent");
			UnityEngine.Object.DontDestroyOnLoad(_persistent);
			var factory = Child<ModalFactory>(_persistent, "ModalFactory");
			factory.modals = ModalNames.Select(name => Modal(factory.gameObject, name)).ToArray();
			Child<ScenesController>(_persistent, "ScenesController");
			Child<AudioController>(_persistent, "AudioController");
			Child<AnalyticsManager>(_persistent, "AnalyticsManager");
			Child<InputManager>(_persistent, "InputManager");
			Child<GameController>(_persistent, "GameController");
		}

		static Modal Modal(GameObject parent, string name)
		{
			var modal = Child<Modal>(parent, name);
			var panel = modal.modalPanelObject = Go(modal.gameObject, "modalPanelObject");
			Child<Image>(panel, "Background");
			modal.message = Child<TMPro.TextMeshProUGUI>(panel, "message");
			modal.btnPositive = ModalButton(panel, "btnPositive");
			modal.btnNegative = ModalButton(panel, "btnNegative");
			modal.btnBackground = Child<Button>(panel, "btnBackground");
			modal.blockUnderstood = Go(panel, "blockUnderstood");
			modal.toggleUnderstood = Child<Toggle>(modal.blockUnderstood, "toggleUnderstood");
			foreach (var info in new[] { "txtAccount", "txtGc", "txtCourse", "txtTimestamp", "txtVersion" })
			{
				typeof(Modal).GetField(info).SetValue(modal, Child<Text>(panel, info));
			}
			if (name.EndsWith("LoadingProgress")) modal.gameObject.AddComponent<LoadingProgress>().progressBar = Child<ValueBar>(panel, "progressBar");
			if (name == "ModalLoading") Child<Image>(Child<Image>(modal.gameObject, "ModalBackground").gameObject, "ImgLoading");
			panel.SetActive(false);
			return modal;
		}

		static Button ModalButton(GameObject parent, string name)
		{
			var button = Child<Button>(parent, name);
			button.gameObject.AddComponent<CommonButton>();
			Child<Text>(button.gameObject, "Text");
			Child<TMPro.TextMeshProUGUI>(button.gameObject, "Text (TMP)");
			return button;
		}

		/// The region chooser: a drop-down whose menu lists the regions.
		static ModalChooseRegion RegionModal(GameObject parent)
		{
			var modal = Child<ModalChooseRegion>(parent, "modalChooseRegion");
			Set(modal, "dropdownController", RegionDropdown(modal.gameObject));
			return modal;
		}

		static DropDownParent RegionDropdown(GameObject parent)
		{
			var dropdown = Child<DropDownParent>(parent, "dropdownController");
			dropdown.gameObject.AddComponent<Image>();
			var menu = Ui<DropDownMenuManager>(dropdown.gameObject, "menu");
			var items = Go(menu.gameObject, "toggleGroup");
			Set(menu, "toggleGroup", items);
			var group = items.AddComponent<ToggleGroup>();
			foreach (var region in Regions)
			{
				var toggle = Child<ToggleButton>(items, region);
				toggle.group = group;
				Child<Text>(toggle.gameObject, "Text").text = "ChooseRegion/Region/" + region;
			}
			return dropdown;
		}

		static GameObject Go(GameObject parent, string name)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		/// A UI object (with a RectTransform) under parent (none: a prefab's root).
		static GameObject Ui(GameObject parent, string name)
		{
			var go = new GameObject(name, typeof(RectTransform));
			if (parent != null) go.transform.SetParent(parent.transform, false);
			return go;
		}

		static T Ui<T>(GameObject parent, string name) where T : Component => Ui(parent, name).AddComponent<T>();

		static GameObject Hidden(GameObject go)
		{
			go.SetActive(false);
			return go;
		}

		static T Hidden<T>(T component) where T : Component
		{
			component.gameObject.SetActive(false);
			return component;
		}

		static T Sized<T>(T c, float width, float height) where T : Component
		{
			((RectTransform)c.transform).sizeDelta = new Vector2(width, height);
			return c;
		}

		/// An object a tutorial step may highlight (it looks among the tagged ones by name).
		static T Highlightable<T>(T c) where T : Component
		{
			c.tag = "TutorialHighlight";
			return c;
		}

		static CommonButton CommonButtonChild(GameObject parent, string name)
		{
			var button = Child<Button>(parent, name);
			var common = button.gameObject.AddComponent<CommonButton>();
			Set(common, "useButton", button);
			return common;
		}

		static T Root<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();

		static T Child<T>(GameObject parent, string name) where T : Component
		{
			var child = new GameObject(name);
			child.transform.SetParent(parent.transform, false);
			return child.AddComponent<T>();
		}

		/// Sets a serialized field (also a private one), as Unity does from scene data.
		public static void Set(object target, string field, object value)
		{
			for (var type = target.GetType(); type != null; type = type.BaseType)
			{
				var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (info != null)
				{
					info.SetValue(target, value);
					return;
				}
			}
			throw new MissingFieldException(target.GetType().Name, field);
		}
	}
}
