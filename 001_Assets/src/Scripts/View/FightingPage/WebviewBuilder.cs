using UnityEngine;

/// <summary>
/// Builds the web view of a page: where it is shown, whether it shows itself once loaded (Purpose), and its url.
/// </summary>
public class WebviewBuilder {
	private GameObject _targetObject;
	private bool _isPurposed = true;
	private string _url;

	public WebviewBuilder TargetObject(GameObject targetObject) {
		_targetObject = targetObject;
		return this;
	}

	public WebviewBuilder Purpose(bool isPurposed) {
		_isPurposed = isPurposed;
		return this;
	}

	public WebviewBuilder Url(string url) {
		_url = url;
		return this;
	}

	public WebViewObj Build() {
		var webViewObj = _targetObject.GetComponent<WebViewObj>();
		if(webViewObj == null) webViewObj = _targetObject.AddComponent<WebViewObj>();
		webViewObj.Init(_url, _isPurposed);
		return webViewObj;
	}
}
