// Stand-in for unity-webview's WebViewObject: it keeps the URL and the visibility it is given, in
// members a test or the host can read. It renders nothing, loads nothing and never calls back.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	public string url { get; private set; }
	public bool visibility { get; private set; }

	public void Init(Action<string> cb, bool transparent, string ua, Action<string> err, bool enableWKWebView)
	{
	}

	public void LoadURL(string url)
	{
		this.url = url;
	}

	public void SetMargins(int left, int top, int right, int bottom)
	{
	}

	public void SetVisibility(bool v)
	{
		visibility = v;
	}
}
