/*
 * In-app browser dialog. A static Creat method instantiates the prefab with a URL and title. Start
 * then adds a WebViewObject to the WebView child, sets its top margin below the nav bar and loads
 * the page. http addresses load directly; other pages load after their local files are copied from
 * streaming assets to persistent storage. Update spins the loading image until loading is closed
 * or 30 seconds pass. ReturnBtnClick shows the calling panel again, clears cookies, returns to
 * portrait and destroys the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class WebViewDlg_New : MonoBehaviour {
	public string Url;
    /// <summary>
    /// While true, Start skips the iPhone X margin and layout adjustment; ReturnBtnClick resets it.
    /// </summary>
    public static bool isForceLandscape = false;
	private WebViewObject webViewObject;
	public Text textTitle;
    public Transform transCall;
	public Transform navBar;
	public Image loadingImage;
	private int rotateSpeed = 5;

	private int i = 0;
	private RectTransform rectTran;
	/// <summary>
	/// Seconds since the loading image was shown. CloseLoadingDlg sets it to 30 so Update stops the
	/// spinning.
	/// </summary>
	private float loadingWaitTime = 0;
    public static float defaultMatchWidthOrHeight = 0;

    public void ReturnBtnClick()
    {
        if (transCall)
        {
            transCall.gameObject.SetActive(true);
        }

		Transform webviewTrans = transform.Find ("WebView");
		if (webviewTrans != null) {
			WebViewObject webview = webviewTrans.GetComponent<WebViewObject> ();
			if (webview != null) {
				webview.ClearCookies ();
			}
			DestroyImmediate (webview.gameObject);
		}
        SysInfo.SetScreenOrientation(ScreenOrientation.Portrait);
        if (transform.root.GetComponent<CanvasScaler>())
        {
            transform.root.GetComponent<CanvasScaler>().referenceResolution = new Vector2(750, 1334);
        }
        isForceLandscape = false;
        Destroy(gameObject);
    }

	IEnumerator Start () {
		webViewObject =
			transform.Find("WebView").gameObject.AddComponent<WebViewObject> ();

		rectTran = loadingImage.GetComponent<RectTransform> ();
		ShowLoadingDlg ();

     
		// Load errors hide the spinner and show the message. An HTTP error hides the spinner and
		// asks the page to report its user agent through Unity.call, which reaches cb and is
		// ignored.
		webViewObject.Init(
                        cb: (msg) =>
                        {
                            return;
                        },
                        err: (msg) =>
                        {
                            CloseLoadingDlg();
                            CommonFunc.ShowMessage("加载出错：" + msg, 0);
                            return;
                        },
                        httpErr: (msg) =>
                        {
                            CloseLoadingDlg();
                            webViewObject.EvaluateJS("Unity.call('ua=' + navigator.userAgent)");
                            return;
                        },
                        enableWKWebView: true);

        // The nav bar height is scaled from a 1334 unit reference height to pixels using integer
        // math; for example, 100 on a 2668 pixel screen gives 200. On iPhone X, 60 more is added.
        int navBarHeight = Mathf.FloorToInt(navBar.GetComponent<RectTransform>().sizeDelta.y);

        if (CommonFunc.IsiPhoneX && !isForceLandscape)
        {
            webViewObject.SetMargins(0, (navBarHeight * Screen.height / 1334) + 60, 0, 0);
            FitiPhoneX();
        }
        else
        {
            webViewObject.SetMargins(0, (navBarHeight * Screen.height / 1334), 0, 0);
        }

		webViewObject.SetVisibility (true);

		if (Url.StartsWith ("http")) {
			webViewObject.LoadURL (Url.Replace (" ", "%20"));
		} else {
			// Each sibling file name comes from swapping the extension, so help.html gives
			// help.jpg and help.js. All of them are copied before the page is loaded.
			var exts = new string[] {
				".jpg", ".js", ".html"  // should be last
			};
			foreach (var ext in exts) {
				var url = Url.Replace (".html", ext);
				var src = System.IO.Path.Combine (Application.streamingAssetsPath, url);
				var dst = System.IO.Path.Combine (Application.persistentDataPath, url);
				byte[] result = null;
				if (src.Contains ("://")) {  // for Android
					var www = new WWW (src);
					yield return www;
					result = www.bytes;
				} else {
					result = System.IO.File.ReadAllBytes (src);
				}
				System.IO.File.WriteAllBytes (dst, result);
				if (ext == ".html") {
					webViewObject.LoadURL ("file://" + dst.Replace(" ", "%20"));
					break;
				}
			}
		}
	}

    public static void CreatWebView(Transform transCall, string url, string title, GameObject prefab, Transform trans)
    {
        var obj = Instantiate(prefab);
        obj.name = "WebView";
        obj.GetComponent<WebViewDlg_New>().Url = url;
        obj.GetComponent<WebViewDlg_New>().transCall = transCall;
		obj.GetComponent<WebViewDlg_New>().textTitle.text = title;
		obj.transform.SetParent(trans, false);
        // Hides the calling panel; ReturnBtnClick shows it again.
        transCall.gameObject.SetActive(false);
    }

	/// <summary>
	/// Used without a calling panel. An empty title is replaced by a default one, and
	/// SetAsLastSibling draws the dialog above its siblings.
	/// </summary>
	public static void CreatPushWebView(string url,string title,  GameObject prefab, Transform trans)
	{
		var obj = Instantiate(prefab);
		obj.name = "WebView";
		obj.GetComponent<WebViewDlg_New>().Url = url;
		if (string.IsNullOrEmpty (title)) {
            title = "哇哦桌游";
		}
			
		obj.GetComponent<WebViewDlg_New>().textTitle.text = title;
		obj.transform.SetParent(trans, false);
		obj.transform.SetAsLastSibling();
	}

	#region 解决ios url不识别字符串编码问题 

	/// <summary>
	/// Round-trips through UTF-8, so valid text comes back unchanged and unpaired surrogates become
	/// replacement characters.
	/// </summary>
	public string UTF8String(string input) {
		System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
		return encoding.GetString (encoding.GetBytes(input));
	}
	#endregion

	private void FitiPhoneX()
	{
		navBar.GetComponent<RectTransform> ().sizeDelta = new Vector2 (0, 158);
		var webview = transform.Find ("WebView");
		webview.GetComponent<RectTransform> ().offsetMax = new Vector2(webview.GetComponent<RectTransform> ().offsetMax.x, -158);
		webview.GetComponent<RectTransform> ().offsetMin = new Vector2(webview.GetComponent<RectTransform> ().offsetMin.x, -20);
	}

	private void Update ()
	{
		// Once the time passes 30, the loading image is hidden on every frame; before that, it
		// turns 30 degrees every fifth frame.
		loadingWaitTime += Time.deltaTime;
		if (loadingWaitTime > 30f) {
			CloseLoadingDlg ();
		} else {
			i++;
			if (i % rotateSpeed == 0) {
				rectTran.Rotate (Vector3.forward, 30);
			}
		}
	}

	public void ShowLoadingDlg ()
	{
		loadingImage.gameObject.SetActive (true);
		loadingWaitTime = 0;
	}

	public void CloseLoadingDlg ()
	{
		loadingImage.gameObject.SetActive (false);
		loadingWaitTime = 30;
	}
}
