// Stand-in for the UniWebView native web view plugin: keeps the URL it is given and logs what a
// browser would show; no page is loaded.
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public delegate void KeyCodeReceivedDelegate(UniWebView webView, int keyCode);
    /// <summary>Raised by the native view for device keys; this host has none.</summary>
#pragma warning disable CS0067
    public event KeyCodeReceivedDelegate OnKeyCodeReceived;
#pragma warning restore CS0067

    public string urlOnStart;
    public bool IsShowing { get; private set; }

    public void Show()
    {
        IsShowing = true;
        Debug.Log("[webview] would show " + urlOnStart);
    }

    public void Hide()
    {
        IsShowing = false;
        Debug.Log("[webview] hidden");
    }

    public void CleanCache() { }

    public static void ClearCookies() { }
}
