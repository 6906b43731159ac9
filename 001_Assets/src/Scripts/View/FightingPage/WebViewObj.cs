using System;
using System.IO;
using UniRx.Async;
using UnityEngine;

/// <summary>
/// The web view a question or an explanation page (HTML, PDF) is shown in, over its target object.
/// No browser runs here: it loads and holds the page it is given, and whether it is shown.
/// </summary>
public class WebViewObj : MonoBehaviour {
	public string Url { get; private set; }
	public string Page { get; private set; }
	public int Progress { get; private set; }
	public bool IsLoading { get; private set; }
	public bool IsShowing { get; private set; }

	private bool _isShowOnLoaded = true;

	public void Init(string url, bool isShowOnLoaded) {
		Url = url;
		Page = null;
		Progress = 0;
		_isShowOnLoaded = isShowOnLoaded;
	}

	public async UniTask Load() {
		IsLoading = true;
		try {
			Page = await File.ReadAllTextAsync(new Uri(Url).LocalPath);
			Progress = 100;
		} finally {
			IsLoading = false;
		}
		if(_isShowOnLoaded) ShowWebView();
	}

	public void ShowWebView() {
		IsShowing = true;
	}

	public void HideWebView() {
		IsShowing = false;
	}

	public void Pause() {
		HideWebView();
	}

	public void Resume() {
		ShowWebView();
	}

	public void Destroy() {
		HideWebView();
		Page = null;
	}
}
