using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace PaGamO.Player
{
	/// Sign in, sign up, account merge and user info scenes.
	public static partial class Scenes
	{
		static List<InputField> Inputs(GameObject parent, params string[] names) =>
			names.Select(name => Child<InputField>(parent, name)).ToList();

		static void RegisterAccountScenes()
		{
			SceneManager.RegisterScene(ScenesController.ScenesSignIn, () =>
			{
				var signIn = Root<SignIn>();
				signIn.modalChooseRegion = RegionModal(signIn.gameObject);
				var panel = Root<SignInPanel>();
				Set(panel, "signInData", signIn);
				var general = Go(panel.gameObject, "generalPanel");
				Set(panel, "generalPanel", general);
				Set(panel, "generalInputList", Inputs(general, "inputAccount", "inputPassword"));
				var group = Go(panel.gameObject, "groupPanel");
				Set(panel, "groupPanel", group);
				Set(panel, "groupInputList", Inputs(group, "inputGroupId", "inputAccount", "inputPassword"));
				var error = Go(panel.gameObject, "errorMessage");
				Child<Text>(error, "Text");
				Set(panel, "errorMessage", error);
			});
			SceneManager.RegisterScene(ScenesController.ScenesSignUp, () =>
			{
				Root<SignUp>();
			});
		}
	}
}
