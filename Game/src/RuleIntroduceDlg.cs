/*
 * Shows the rules page in a web view. Enabling the panel loads a WebView prefab, points it at the
 * configured rule URL and shows it. The return button or Android Back key hides that view, clears
 * its cache and cookies, and destroys it. It then re-enables the hall panels under Canvas and
 * deactivates this panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class RuleIntroduceDlg : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
    }

    public void ReturnBtnClick()
    {
        AudioManager.Instance.PlayEfxSound(AudioType.btn_click);

        Transform webviewGo = transform.Find("WebView");
        if (webviewGo != null)
        {
            UniWebView webview = webviewGo.GetComponent<UniWebView>();
            if (webview != null)
            {
                webview.Hide();
                webview.CleanCache();
            }
            DestroyImmediate(webviewGo.gameObject);
        }
        UniWebView.ClearCookies();

        Transform canvas = GameObject.Find("Canvas").transform;
        Transform tran = canvas.Find("HallBottom");
        tran.gameObject.SetActive(true);
        Transform tran1 = canvas.Find("Hall");
        tran1.gameObject.SetActive(true);
        Transform tran2 = canvas.Find("Background");
        tran2.gameObject.SetActive(true);
        this.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        Debug.Log("8");
        // With no URL configured, only a message is shown and no web view is created, although the
        // panel stays active.
        if (string.IsNullOrEmpty(NetManager.Instance().systemConfigData.ruleintroduceurl))
        {
            CommonFunc.ShowMessage("未获取到链接，请退出重试");
            return;
        }

        Transform webviewGo = transform.Find("WebView");
        if (webviewGo != null)
        {
            // A view left from an earlier enable is removed first, so only one child named WebView
            // exists.
            DestroyImmediate(webviewGo.gameObject);
        }
        GameObject prefab = Resources.Load("Prefabs/WebView") as GameObject;
        GameObject webview = GameObject.Instantiate(prefab);
        webview.name = "WebView";
        webview.transform.SetParent(transform, false);
        // The handler unsubscribes itself when the Back key closes the page; other keys leave it in
        // place.
        webview.GetComponent<UniWebView>().OnKeyCodeReceived += OnKeyCodeReceived;
        webview.GetComponent<UniWebView>().urlOnStart = NetManager.Instance().systemConfigData.ruleintroduceurl;
        webview.GetComponent<UniWebView>().Show();
    }

    private void OnKeyCodeReceived(UniWebView webView, int keyCode)
    {
        // The activeSelf check ignores Back presses once the panel is already inactive.
        if (keyCode == (int)AndroidKeyCode.BACK && transform.gameObject.activeSelf)
        {
            webView.GetComponent<UniWebView>().OnKeyCodeReceived -= OnKeyCodeReceived;
            ReturnBtnClick();
        }
    }
}
