using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The web view a question or an explanation page (HTML, PDF) is shown in, over its target object.
/// No browser runs here: it loads and holds the page it is given, and while shown puts the page's text on its object.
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
			// Url must be an absolute URI, and only its local path is read. If the read throws,
			// IsLoading is still cleared and the page is not shown.
			Page = await File.ReadAllTextAsync(new Uri(Url).LocalPath);
			Progress = 100;
		} finally {
			IsLoading = false;
		}
		if(_isShowOnLoaded) ShowWebView();
	}

	public void ShowWebView() {
		IsShowing = true;
		Render();
	}

	public void HideWebView() {
		IsShowing = false;
		Render();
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

	// The page's text (no comments, styles or scripts), as the page shows it.
	private void Render() {
		var text = GetComponent<Text>();
		if(text == null) text = gameObject.AddComponent<Text>();
		// Comments and style/script blocks are removed first, along with their contents.
		// Singleline lets them span lines.
		var page = IsShowing && Page != null ? Regex.Replace(Page, @"<!--.*?-->|<(style|script)[^>]*>.*?</\1>", "", RegexOptions.Singleline) : "";
		// Tags become spaces before entities are decoded, so a decoded &lt; stays as text. For
		// example, "<p>a</p><p>b &amp; c</p>" gives "a b & c".
		text.text = Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(page, "<[^>]*>", " ")), @"\s+", " ").Trim();
	}
}
