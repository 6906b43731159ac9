/*
 * Registers builders for the two partner pets and the pet's dialogue and choose panels, and MapPet
 * adds the partner manager and its canvas to a map object. Every builder makes a fresh hierarchy
 * with the Go, Ui and Child helpers, hides the parts that start closed, and wires serialized
 * fields by name through Set. Set throws MissingFieldException when a name matches no field on the
 * component or its base types, so a renamed field fails when the builder runs. HelpModal builds
 * the help modal and its tutorial controller under whatever parent it is given.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PaGamO.Player
{
	/// The partner pet (the dog and cat prefabs, the choose and dialogue panels) and the help modal with its tutorial list.
	public static partial class Scenes
	{
		static partial void RegisterPet()
		{
			// Both pets come from PartnerPrefab, so they differ only in the name of the root
			// object.
			Resources.RegisterPrefab("Prefabs/Partner/PartnerDog", () => PartnerPrefab("PartnerDog"));
			Resources.RegisterPrefab("Prefabs/Partner/PartnerCat", () => PartnerPrefab("PartnerCat"));
			// The panel builders take no arguments, so they are passed as method groups rather
			// than wrapped in lambdas.
			Resources.RegisterPrefab("Prefabs/Partner/PanelPartnerDialogue", DialoguePanel);
			Resources.RegisterPrefab("Prefabs/Partner/PanelPartnerChoose", ChoosePanel);
		}

		static partial void MapPet(GameObject map)
		{
			var manager = Child<PartnerManager>(map, "PartnerManager");
			// The container is a plain child of the manager's own object, stored in the manager's
			// partnerContainer field.
			Set(manager, "partnerContainer", Go(manager.gameObject, "PartnerContainer"));
			// The canvas is created empty, and no field refers to it.
			Child<Canvas>(map, "CanvasPartner");
		}

		/// A pet on the map: body (animated; taps hit its collider), shadow and question mark first (the AI reads them by
		/// index), then the effect bubble.
		static GameObject PartnerPrefab(string name)
		{
			var pet = new GameObject(name) { tag = "Partner" };
			// The collider goes on Body, the same object as the Animator, not on the root.
			Child<Animator>(pet, "Body").gameObject.AddComponent<BoxCollider>();
			Go(pet, "Shadow");
			Go(pet, "Question");
			// PartnerEffect carries both an Animator and a SpriteRenderer on one object.
			Child<Animator>(pet, "PartnerEffect").gameObject.AddComponent<SpriteRenderer>();
			// markObject is the fifth child, after PartnerEffect, and starts hidden until
			// PartnerMarker, which receives it, shows it.
			var mark = Child<SpriteRenderer>(pet, "markObject").gameObject;
			mark.SetActive(false);
			// The behaviours go on the root only after every child exists.
			pet.AddComponent<PartnerCollider>();
			Set(pet.AddComponent<PartnerMarker>(), "markObject", mark);
			pet.AddComponent<PartnerClickIndicator>();
			pet.AddComponent<PartnerAi>();
			return pet;
		}

		static GameObject DialoguePanel()
		{
			var root = new GameObject("PanelPartnerDialogue", typeof(RectTransform)).AddComponent<PartnerDialoguePanel>();
			var panel = Ui(root.gameObject, "panel");
			// While panel is off, everything under it, panelDialogue included, is inactive in the
			// hierarchy.
			panel.SetActive(false);
			var dialogue = Ui(panel, "panelDialogue");
			Set(root, "panel", panel);
			Set(root, "panelDialogue", dialogue);
			// Each field name doubles as the child's name, so the six fields below point at six
			// same-named children of panelDialogue.
			foreach (var field in new[] { "imgCharacterLeft", "imgCharacterRight" }) Set(root, field, Child<Image>(dialogue, field));
			foreach (var field in new[] { "textTitle", "textDialogue" }) Set(root, field, Child<Text>(dialogue, field));
			foreach (var field in new[] { "btnSkip", "btnNext" }) Set(root, field, Child<Button>(dialogue, field));
			return root.gameObject;
		}

		/// The choice of pet: a frame each (left: the first pet, right: the second), a confirm button below.
		static GameObject ChoosePanel()
		{
			var root = new GameObject("PanelPartnerChoose", typeof(RectTransform)).AddComponent<PartnerChooseController>();
			var panel = Ui(root.gameObject, "Panel");
			panel.SetActive(false);
			var top = Ui(panel, "TopGroup");
			// ChooseText starts hidden and is not wired to any field.
			Ui(top, "ChooseText").SetActive(false);
			var middle = Ui(panel, "MiddleGroup");
			// Both partner frames are built under this hidden group.
			middle.SetActive(false);
			var bottom = Ui(panel, "BottomGroup");
			Set(root, "panel", panel);
			Set(root, "topGroup", top);
			Set(root, "middleGroup", middle);
			Set(root, "bottomGroup", bottom);
			// Only the top and middle groups get a FadeIn; the bottom group has none.
			Set(root, "topFade", top.AddComponent<FadeIn>());
			Set(root, "midFade", middle.AddComponent<FadeIn>());
			Set(root, "partnerFrameL", PartnerFrame(middle, "partnerFrameL", 0));
			Set(root, "partnerFrameR", PartnerFrame(middle, "partnerFrameR", 1));
			// The stored value is the CommonButton, whose useButton already points at its Button.
			Set(root, "btnConfirm", CommonButtonChild(bottom, "btnConfirm"));
			return root.gameObject;
		}

		static PartnerFrame PartnerFrame(GameObject parent, string name, int index)
		{
			// PartnerFrame exposes its members, so they are assigned directly instead of through
			// Set; the frame's FadeIn is added but not stored.
			var frame = Ui(parent, name).AddComponent<PartnerFrame>();
			frame.gameObject.AddComponent<FadeIn>();
			frame.PartnerIndex = index;
			frame.PartnerName = Child<Text>(frame.gameObject, "PartnerName");
			frame.PartnerBtn = Child<Button>(frame.gameObject, "PartnerBtn");
			frame.PartnerDarkBtn = Child<Button>(frame.gameObject, "PartnerDarkBtn");
			// The dark button and finalSelectedObject start hidden, while GlowFrame stays active.
			frame.PartnerDarkBtn.gameObject.SetActive(false);
			frame.GlowFrame = Child<Image>(frame.gameObject, "GlowFrame").gameObject;
			frame.finalSelectedObject = Child<Image>(frame.gameObject, "finalSelectedObject").gameObject;
			frame.finalSelectedObject.SetActive(false);
			return frame;
		}

		/// The help modal of MainMenu (support chat, help centre, tutorials) and, beside it, the tutorial list it opens.
		static ModalHelp HelpModal(GameObject parent)
		{
			var help = Child<ModalHelp>(parent, "modalHelp");
			help.gameObject.SetActive(false);
			foreach (var field in new[] { "btnIntercom", "btnHelp", "btnTutorial" }) Set(help, field, Child<Button>(help.gameObject, field));
			// The tutorial controller is a sibling of the modal under the same parent, not one of
			// its children.
			var tutorials = Child<GameTutorialController>(parent, "GameTutorialController");
			Set(help, "tutorialController", tutorials);
			var list = Go(tutorials.gameObject, "TutorialsList");
			// The tutorial list and the success modal both start hidden.
			list.SetActive(false);
			Set(tutorials, "btnItemVideo", Child<Button>(list, "btnItemVideo"));
			Set(tutorials, "btnItemTutorial", Child<Button>(list, "btnItemTutorial"));
			var success = Go(tutorials.gameObject, "ModalTutorialSuccess");
			success.SetActive(false);
			Set(tutorials, "successedTip", Child<Text>(success, "successedTip"));
			Set(tutorials, "petSprite", Child<Image>(success, "petSprite"));
			Set(tutorials, "btnBack", CommonButtonChild(success, "btnBack"));
			Set(tutorials, "btnExit", CommonButtonChild(success, "btnExit"));
			return help;
		}
	}
}
