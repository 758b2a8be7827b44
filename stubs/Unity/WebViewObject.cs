// Stand-in for the WebViewObject native web view plugin: keeps the callbacks, margins and
// visibility it is given and logs what a browser would show; a missing file:// page is reported
// through the error callback.
using System;
using System.IO;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    Action<string> onMessage, onError, onHttpError;
    public bool Visible { get; private set; }
    public string Url { get; private set; }

    public void Init(Action<string> cb = null, Action<string> err = null, Action<string> httpErr = null, bool enableWKWebView = false)
    {
        onMessage = cb;
        onError = err;
        onHttpError = httpErr;
    }

    public void SetMargins(int left, int top, int right, int bottom)
    {
        Debug.Log("[webview] margins " + left + "," + top + "," + right + "," + bottom);
    }

    public void SetVisibility(bool v) { Visible = v; }

    public void LoadURL(string url)
    {
        Url = url;
        Debug.Log("[webview] would show " + url);
        if (url.StartsWith("file://") && !File.Exists(new Uri(url).LocalPath) && onError != null)
            onError("file not found: " + url);
    }

    public void EvaluateJS(string js) { Debug.Log("[webview] would run " + js); }

    public void ClearCookies() { }
}
