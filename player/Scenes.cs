using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PaGamO.Player
{
	/// The scenes' root scripts, read off the code (there are no scene files): each scene is built from them, and the
	/// engine stand-in fills their serialized references with blank placeholders, as Unity would from scene data.
	public static class Scenes
	{
		static readonly string[] ModalNames =
		{
			"ModalTip", "ModalConfirm", "ModalMessage", "ModalError", "ModalLoading", "ModalRewardTip",
			"ModalLoadingProgress", "HexModalLoadingProgress", "SigninupModalLoadingProgress",
		};

		static GameObject _persistent;

		public static void Register()
		{
			SceneManager.RegisterScene(ScenesController.ScenesInit, () =>
			{
				Persistent();
				Root<InitSplashController>();
			});
			SceneManager.RegisterScene(ScenesController.ScenesSignIn, () =>
			{
				Root<SignIn>();
			});
			SceneManager.RegisterScene(ScenesController.ScenesSignUp, () =>
			{
				Root<SignUp>();
			});
			SceneManager.RegisterScene(ScenesController.ScenesHexagonMap, () =>
			{
				Root<MapSceneManager>();
			});
		}

		/// The objects kept across scenes that carry scene data: the modals and the scene controller.
		static void Persistent()
		{
			if (_persistent != null) return;
			_persistent = new GameObject("Persistent");
			UnityEngine.Object.DontDestroyOnLoad(_persistent);
			var factory = Child<ModalFactory>(_persistent, "ModalFactory");
			factory.modals = ModalNames.Select(name => Modal(factory.gameObject, name)).ToArray();
			Child<ScenesController>(_persistent, "ScenesController");
		}

		static Modal Modal(GameObject parent, string name)
		{
			var modal = Child<Modal>(parent, name);
			if (name.EndsWith("LoadingProgress")) modal.gameObject.AddComponent<LoadingProgress>();
			if (name == "ModalLoading") Child<Image>(Child<Image>(modal.gameObject, "ModalBackground").gameObject, "ImgLoading");
			return modal;
		}

		static T Root<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();

		static T Child<T>(GameObject parent, string name) where T : Component
		{
			var child = new GameObject(name);
			child.transform.SetParent(parent.transform, false);
			return child.AddComponent<T>();
		}
	}
}
