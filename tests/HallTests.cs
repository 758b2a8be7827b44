/*
 * Opens the Hall scene in the host's hall mode and works its dialogs through typed lines: the
 * update prompt, the rules page, the in-app browser, the unlock offer, logout, quit, a failed
 * start and the encyclopedia filter dropdown. The constructor resets the engine, fixes the seed
 * and portrait orientation, and fills NetManager's system config with URLs and update text before
 * starting the host, so the dialogs find these values when they open. Tests check results through
 * scene lookups, the message tip's text, the host's output, and the console lines that Logged
 * captures. Every test gets a new instance, so a test may change config fields before it activates
 * a dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using SG;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The Hall scene's dialogs, opened as the host's `hall` mode does (the callers the program lacks
/// are the host's typed lines).
/// </summary>
[Collection("engine")]
public class HallTests
{
    StringWriter output = new StringWriter();
    HostShell shell;

    public HallTests()
    {
        Engine.Reset();
        // A fixed seed keeps the random choices, such as the Hall background, repeatable between
        // runs.
        UnityEngine.Random.InitState(3);
        Screen.orientation = ScreenOrientation.Portrait;
        // The config is filled before shell.Start because the dialogs read it when shown; tests
        // that need other values overwrite fields before activating a dialog.
        SystemConfigData cfg = NetManager.Instance().systemConfigData;
        cfg.ruleintroduceurl = "http://127.0.0.1:1/rules.html";
        cfg.updateInfo.downloadurl = "http://127.0.0.1:1/app.apk";
        // ismust 0 is the optional-update case, the one that shows Later and Close.
        cfg.updateInfo.ismust = 0;
        cfg.updateInfo.updateinfo = "Version 2: new tiles";
        shell = new HostShell(output);
        shell.Start(new[] { "hall" });
    }

    static GameObject At(string path) { return HostShell.Lookup(path); }

    static string TextAt(string path) { return At(path).GetComponent<Text>().text; }

    // the message CommonFunc.ShowMessage puts on the Canvas
    static string Message()
    {
        // Transform.Find looks only at the Canvas's direct children, and the result is null when
        // no message has been shown.
        Transform tip = GameObject.Find("Canvas").transform.Find("MessageTip");
        return tip != null ? tip.GetComponent<Text>().text : null;
    }

    // what the stand-ins log (the browser, the web views) while the lines run
    string Logged(params string[] lines)
    {
        // Console output is global, so the old writer is kept and put back in finally, even when a
        // line throws.
        TextWriter old = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            foreach (string l in lines) shell.Run(l);
        }
        finally
        {
            Console.SetOut(old);
        }
        return log.ToString();
    }

    [Fact]
    public void EachLoadShowsOneOfTheAssignedBackgroundsAndNoneLeavesTheImage()
    {
        HashSet<string> seen = new HashSet<string>();
        // Twelve loads of the Hall; the pick is random, so seeing more than one of the three
        // sprites shows that the choice varies.
        for (int i = 0; i < 12; i++)
        {
            SceneManager.LoadScene("Hall");
            shell.Frames(1);
            seen.Add(At("Canvas/Background/ImageBG").GetComponent<Image>().sprite.name);
        }
        Assert.Subset(new HashSet<string> { "hall_bkg0", "hall_bkg1", "hall_bkg2" }, seen);
        Assert.True(seen.Count > 1);

        SceneManager.LoadScene("Hall");
        // The pending load is applied at once, so bkgs can be emptied before the scene's first
        // frame picks an image.
        Engine.LoadPendingScene();
        At("Canvas/Background").GetComponent<BkgImageDlg>().bkgs = new Sprite[0];
        shell.Frames(1);
        // With no sprites to choose from, the image keeps its own sprite, hall_bkg.
        Assert.Equal("hall_bkg", At("Canvas/Background/ImageBG").GetComponent<Image>().sprite.name);
        Assert.Equal(0, Engine.ExceptionCount);
    }

    [Fact]
    public void AnOptionalUpdateShowsItsTextOpensTheDownloadAndLaterHidesIt()
    {
        // Activating the dialog is what fills it from the config.
        shell.Run("send Canvas/UpdateDlg SetActive true");
        Assert.Equal("Version 2: new tiles", TextAt("Canvas/UpdateDlg/ImageBG/TextMessage"));
        Assert.True(At("Canvas/UpdateDlg/ImageBG/Btn/ButtonLater").activeInHierarchy);
        Assert.True(At("Canvas/UpdateDlg/BtnClose").activeInHierarchy);
        // With a URL, Update Now opens it in the browser, which logs the address.
        Assert.Contains("[browser] would open http://127.0.0.1:1/app.apk", Logged("send Canvas/UpdateDlg OnClick_UpdateNow"));
        shell.Run("send Canvas/UpdateDlg OnClick_UpdateLater");
        Assert.False(At("Canvas/UpdateDlg").activeSelf);
        Assert.Equal(0, Engine.ExceptionCount);
    }

    [Fact]
    public void AForcedUpdateWithoutUrlKeepsOnlyUpdateNowWhichSendsToTheStore()
    {
        // ismust 1 with an empty URL is a forced update that has nowhere to download from.
        NetManager.Instance().systemConfigData.updateInfo.ismust = 1;
        NetManager.Instance().systemConfigData.updateInfo.downloadurl = "";
        shell.Run("send Canvas/UpdateDlg SetActive true");
        // Later and Close are hidden, so Update Now is the only way on.
        Assert.False(At("Canvas/UpdateDlg/ImageBG/Btn/ButtonLater").activeSelf);
        Assert.False(At("Canvas/UpdateDlg/BtnClose").activeSelf);
        Assert.True(At("Canvas/UpdateDlg/ImageBG/Btn/ButtonUpdate").activeSelf);
        // Without a URL nothing opens, and the tip message appears instead.
        Assert.DoesNotContain("[browser]", Logged("send Canvas/UpdateDlg OnClick_UpdateNow"));
        Assert.Equal("未获取到应用下载地址，请前往应用市场下载", Message());
        Assert.Equal(0, Engine.ExceptionCount);
    }

    [Fact]
    public void TheRulesPageShowsTheRuleUrlAndReturnRestoresTheHall()
    {
        // The Hall's panels are hidden first, so that Return putting them back is visible.
        foreach (string p in new[] { "HallBottom", "Hall", "Background" }) shell.Run("send Canvas/" + p + " SetActive false");
        shell.Run("send Canvas/RuleIntroduce SetActive true");
        UniWebView view = At("Canvas/RuleIntroduce/WebView").GetComponent<UniWebView>();
        // The web view gets the config's rule URL and is shown.
        Assert.Equal("http://127.0.0.1:1/rules.html", view.urlOnStart);
        Assert.True(view.IsShowing);

        shell.Run("send Canvas/RuleIntroduce ReturnBtnClick");
        Assert.False(view.IsShowing);
        // Unity's == treats a destroyed object as null, so this shows that Return destroyed the
        // view.
        Assert.True(view == null);
        Assert.False(At("Canvas/RuleIntroduce").activeSelf);
        foreach (string p in new[] { "HallBottom", "Hall", "Background" }) Assert.True(At("Canvas/" + p).activeSelf);

        // the Back key returns as well, after other keys too
        shell.Run("send Canvas/RuleIntroduce SetActive true");
        // The host's key line takes the key code as a number, hence the cast of BACK to int.
        shell.Run("key " + (int)AndroidKeyCode.BACK);
        Assert.False(At("Canvas/RuleIntroduce").activeSelf);
        shell.Run("send Canvas/RuleIntroduce SetActive true");
        // Another key leaves the page open, and BACK afterwards still closes it.
        shell.Run("key 3");
        Assert.True(At("Canvas/RuleIntroduce").activeSelf);
        shell.Run("key " + (int)AndroidKeyCode.BACK);
        Assert.False(At("Canvas/RuleIntroduce").activeSelf);
        Assert.Equal(0, Engine.ExceptionCount);
    }

    [Fact]
    public void TheRulesPageWithoutUrlTellsTheUserAndMakesNoView()
    {
        NetManager.Instance().systemConfigData.ruleintroduceurl = "";
        shell.Run("send Canvas/RuleIntroduce SetActive true");
        // Without a URL, no WebView child is created.
        Assert.Null(At("Canvas/RuleIntroduce/WebView"));
        Assert.Equal("未获取到链接，请退出重试", Message());
        Assert.Equal(0, Engine.ExceptionCount);
    }

    [Fact]
    public void TheBrowserLoadsAnHttpUrlStopsItsSpinnerAndReturnRestoresTheCaller()
    {
        // The browser is opened from landscape with a landscape reference resolution, so the test
        // can check that Return sets both back to portrait values.
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        GameObject.Find("Canvas").GetComponent<CanvasScaler>().referenceResolution = new Vector2(1334, 750);
        // The URL is quoted because it contains a space.
        shell.Run("webview \"http://127.0.0.1:1/a b.html\" News");
        shell.Frames(1);
        GameObject page = At("Canvas/WebView");
        Assert.False(At("Canvas/Hall").activeSelf);
        Assert.Equal("News", TextAt("Canvas/WebView/NavBar/TextTitle"));
        WebViewObject view = page.transform.Find("WebView").GetComponent<WebViewObject>();
        // The space is escaped as %20 before loading.
        Assert.Equal("http://127.0.0.1:1/a%20b.html", view.Url);
        Assert.True(view.Visible);
        Assert.True(At("Canvas/WebView/ImageLoading").activeSelf);
        // The spinner still shows at 29 seconds and is gone by 31, so without a finished load it
        // stops on a timeout between the two.
        shell.Wait(29);
        Assert.True(At("Canvas/WebView/ImageLoading").activeSelf);
        shell.Wait(2);
        Assert.False(At("Canvas/WebView/ImageLoading").activeSelf);

        // Return reactivates the Hall, restores Portrait, swaps the reference resolution to 750 by
        // 1334 and destroys the page object.
        shell.Run("send Canvas/WebView ReturnBtnClick");
        Assert.True(At("Canvas/Hall").activeSelf);
        Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
        Assert.Equal(new Vector2(750, 1334), GameObject.Find("Canvas").GetComponent<CanvasScaler>().referenceResolution);
        Assert.True(page == null);
        Assert.Equal(0, Engine.ExceptionCount);
    }

    [Fact]
    public void ALocalPageIsCopiedWithItsPictureAndScriptAndLoadedAsAFile()
    {
        // A unique temp folder per run keeps copies from earlier runs out of the check.
        string dir = Path.Combine(Path.GetTempPath(), "carc-hall-" + Guid.NewGuid().ToString("N"));
        string src = Path.Combine(dir, "streaming"), dst = Path.Combine(dir, "persistent");
        string oldDst = Application.persistentDataPath;
        Directory.CreateDirectory(src);
        // Each file's content names its own extension, so every copy can be matched to its source.
        foreach (string ext in new[] { ".html", ".jpg", ".js" }) File.WriteAllText(Path.Combine(src, "help" + ext), "page" + ext);
        // With the streaming and persistent paths pointed at the temp folders, a plain file name
        // is looked up in streaming and copied into persistent.
        Application.streamingAssetsPath = src;
        Application.persistentDataPath = dst;
        try
        {
            shell.Run("webview help.html Help");
            shell.Frames(1);
            foreach (string ext in new[] { ".html", ".jpg", ".js" }) Assert.Equal("page" + ext, File.ReadAllText(Path.Combine(dst, "help" + ext)));
            Assert.Equal("file://" + Path.Combine(dst, "help.html"), At("Canvas/WebView/WebView").GetComponent<WebViewObject>().Url);
            Assert.Equal(0, Engine.ExceptionCount);
        }
        finally
        {
            // The paths are reset and the folder removed even when an assert fails.
            Application.streamingAssetsPath = null;
            Application.persistentDataPath = oldDst;
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void APushedPageGetsTheDefaultTitleAndALoadErrorStopsTheSpinnerWithTheMessage()
    {
        shell.Run("pushweb http://127.0.0.1:1/news");
        shell.Frames(1);
        // A page pushed without a title gets the default one, and unlike the webview line the Hall
        // stays active.
        Assert.Equal("哇哦桌游", TextAt("Canvas/WebView/NavBar/TextTitle"));
        Assert.True(At("Canvas/Hall").activeSelf);
        Assert.True(At("Canvas/WebView/ImageLoading").activeSelf);

        // the native view reports the error through the callback it was given
        WebViewObject view = At("Canvas/WebView/WebView").GetComponent<WebViewObject>();
        // onError is a private field, so it is read by reflection and called the way the native
        // view would call it.
        Action<string> err = (Action<string>)typeof(WebViewObject).GetField("onError", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
        err("net::ERR_CONNECTION_REFUSED");
        Assert.False(At("Canvas/WebView/ImageLoading").activeSelf);
        Assert.Equal("加载出错：net::ERR_CONNECTION_REFUSED", Message());
        // A second later the spinner is still off, so the load timeout does not bring it back.
        shell.Wait(1);
        Assert.False(At("Canvas/WebView/ImageLoading").activeSelf);
        Assert.Equal(0, Engine.ExceptionCount);
    }

    /// <summary>
    /// Runs an unlock line and returns the dialog found under the pop-window root, or null if none
    /// opened.
    /// </summary>
    Transform Unlock(string line)
    {
        shell.Run(line);
        return UIRootManager.Instance.transPopWindow.Find("UnlockGameDlg");
    }

    static int Count(string text, string part)
    {
        // Splitting on part gives one more piece than there are matches: "a x b x" split on "x"
        // gives three pieces, so the count is 2.
        return text.Split(new[] { part }, StringSplitOptions.None).Length - 1;
    }

    [Fact]
    public void UnlockShowsTheDiscountAndEachChoiceCallsItsCallbackOnceAndCloses()
    {
        // By the asserts, 99 and 0.85 are the gold price and discount, 30 and 1.5 the stone price
        // and discount, followed by the label.
        Transform dlg = Unlock("unlock 99 0.85 30 1.5 \"Weekend sale\"");
        Assert.Equal("Weekend sale", TextAt("UIRoot/PopWindow/UnlockGameDlg/TextLabel"));
        Assert.True(dlg.Find("ButtonGold").gameObject.activeSelf);
        Assert.False(dlg.Find("ButtonGoldOrigin").gameObject.activeSelf);
        // 99 × 0.85 = 84.15 is shown as 84, and the discount as 0.85 × 10 = 8.5.
        Assert.Equal("84", TextAt("UIRoot/PopWindow/UnlockGameDlg/ButtonGold/TextDiscountPrice"));
        Assert.Equal("99", TextAt("UIRoot/PopWindow/UnlockGameDlg/ButtonGold/TextOriginPrice"));
        Assert.Equal("8.5折", TextAt("UIRoot/PopWindow/UnlockGameDlg/ButtonGold/TextDiscount"));
        // A stone discount of 1.5 is not applied, so only the plain-price button shows.
        Assert.False(dlg.Find("ButtonStone").gameObject.activeSelf);
        Assert.Equal("30", TextAt("UIRoot/PopWindow/UnlockGameDlg/ButtonStoneOrigin/TextPrice"));

        shell.Run("send UIRoot/PopWindow/UnlockGameDlg OnClick_Gold");
        // Making a choice destroys the dialog.
        Assert.True(dlg == null);
        // A second dialog, without a label, is used for the stone choice.
        Unlock("unlock 99 0.85 30 1.5");
        shell.Run("send UIRoot/PopWindow/UnlockGameDlg OnClick_Stone");
        // Each callback wrote its line exactly once.
        Assert.Equal(1, Count(output.ToString(), "[unlock] gold chosen"));
        Assert.Equal(1, Count(output.ToString(), "[unlock] stone chosen"));

        dlg = Unlock("unlock 99 0.85 30 1.5");
        shell.Run("send UIRoot/PopWindow/UnlockGameDlg OnClick_Cancel");
        Assert.True(dlg == null);
        // Cancel closes the dialog without calling either callback, so the total stays at two.
        Assert.Equal(2, Count(output.ToString(), "chosen"));
        Assert.Equal(0, Engine.ExceptionCount);
    }

    [Fact]
    public void ADiscountOfZeroIsStillADiscountAndOneIsThePlainPrice()
    {
        // A discount of 0 makes the gold price 0 with the text 0.0, while a stone discount of 1
        // shows the plain button.
        Transform dlg = Unlock("unlock 99 0 30 1");
        Assert.True(dlg.Find("ButtonGold").gameObject.activeSelf);
        Assert.Equal("0", TextAt("UIRoot/PopWindow/UnlockGameDlg/ButtonGold/TextDiscountPrice"));
        Assert.Equal("0.0折", TextAt("UIRoot/PopWindow/UnlockGameDlg/ButtonGold/TextDiscount"));
        Assert.False(dlg.Find("ButtonStone").gameObject.activeSelf);
        Assert.True(dlg.Find("ButtonStoneOrigin").gameObject.activeSelf);
        Assert.Equal("30", TextAt("UIRoot/PopWindow/UnlockGameDlg/ButtonStoneOrigin/TextPrice"));
    }

    [Fact]
    public void LogOutForgetsTheAccountDisconnectsAndGoesToLogin()
    {
        // The saved login keys are set beforehand, so their removal can be checked.
        foreach (string key in new[] { "account", "password", "logintype" }) PlayerPrefs.SetString(key, "tom");
        ResourceManager resources = ResourceManager.Instance;
        // Port 0 lets the OS choose a free port, which is read back from LocalEndpoint.
        TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        XMPP.XMPPClient.Config config = new XMPP.XMPPClient.Config();
        config.host = "127.0.0.1";
        config.port = ((IPEndPoint)server.LocalEndpoint).Port;
        config.username = "tom";
        config.password = "pw";
        config.resource = "game";
        NetManager.Instance().client = new XMPP.XMPPClient(config);
        // connect starts before the accept below, and the accept then takes the client's
        // connection.
        NetManager.Instance().client.connect();
        try
        {
            using (TcpClient conn = server.AcceptTcpClient())
            {
                // the client's stream header: it is connected
                conn.ReceiveTimeout = 5000;
                // Peek blocks until the first byte arrives, up to the 5-second receive timeout, so
                // a client that never connects fails the test instead of hanging it.
                StreamReader r = new StreamReader(conn.GetStream());
                Assert.Equal('<', (char)r.Peek());
                shell.Run("send Canvas/QuitTip SetActive true");
                // Cancel only hides the tip.
                shell.Run("send Canvas/QuitTip OnClick_Cancel");
                Assert.False(At("Canvas/QuitTip").activeSelf);

                shell.Run("send Canvas/QuitTip SetActive true");
                // Confirm clears the saved login, destroys ResourceManager and GlobalListener,
                // loads Login and ends the chat stream.
                shell.Run("send Canvas/QuitTip OnClick_Confirm");
                foreach (string key in new[] { "account", "password", "logintype" }) Assert.False(PlayerPrefs.HasKey(key));
                // ResourceManager was captured before the confirm, so comparing it with null now
                // shows it was destroyed.
                Assert.True(resources == null);
                Assert.Null(GameObject.Find("GlobalListener"));
                Assert.Equal("Login", SceneManager.GetActiveScene().name);
                // the client ends its stream: the server reads to the end
                Assert.EndsWith("</stream:stream>", r.ReadToEnd());
            }
        }
        finally
        {
            // The client is removed from NetManager and the server stopped even on failure, so
            // later tests cannot reuse them.
            NetManager.Instance().client = null;
            server.Stop();
        }
        // Two frames after the scene change let pending work run before exceptions are counted.
        shell.Frames(2);
        Assert.Equal(0, Engine.ExceptionCount);
    }

    [Fact]
    public void QuitAppEndsTheHostAndCancelHidesTheTip()
    {
        shell.Run("send Canvas/QuitAppTip SetActive true");
        shell.Run("send Canvas/QuitAppTip OnClick_Cancel");
        Assert.False(At("Canvas/QuitAppTip").activeSelf);
        Assert.False(Engine.QuitRequested);
        shell.Run("send Canvas/QuitAppTip SetActive true");
        shell.Run("send Canvas/QuitAppTip OnClick_Confirm");
        // Confirm sets QuitRequested, where Cancel had left it false.
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void ConfirmingAFailedStartReloadsTheHall()
    {
        shell.Run("send Canvas/StartGameFail SetActive true");
        GameObject dlg = At("Canvas/StartGameFail");
        // The method on this dialog is spelled Onclick_Confirm.
        shell.Run("send Canvas/StartGameFail Onclick_Confirm");
        Assert.True(dlg == null);
        // There are two loads: the one from the constructor's start and the reload.
        Assert.Equal(2, Count(output.ToString(), "scene Hall loaded"));
        // In the reloaded Hall the dialog starts inactive again.
        Assert.False(At("Canvas/StartGameFail").activeSelf);
    }

    [Fact]
    public void TheFilterDropdownDimsUpToTheFilterGroupAndItsArrowShowsTheChoice()
    {
        const string dd = "UIRoot/MainPanel/UpPanel/Encyclopedia/FilterGroup/Dropdown";
        Image arrow = At(dd + "/Arrow").GetComponent<Image>();
        Transform main = UIRootManager.Instance.transMainPanel;
        // Opening twice still leaves a single mask, so a repeated open does not stack them.
        shell.Run("dropdown " + dd + " open");
        shell.Run("dropdown " + dd + " open");
        List<Transform> masks = new List<Transform>();
        foreach (Transform t in main) if (t.name == "maskImage") masks.Add(t);
        Assert.Single(masks);
        // The mask is the last child, so it draws over the rest of the main panel.
        Assert.Equal(masks[0], main.GetChild(main.childCount - 1));
        Assert.Equal(new Color(0, 0, 0, 0.4f), masks[0].GetComponent<Image>().color);
        // the filter group's top at y 500 (750 wide screen, width matched), less its 80 height
        Assert.Equal(420f, ((RectTransform)masks[0]).offsetMax.y, 2);
        // Opening the dropdown shows the up arrow.
        Assert.Equal("blue_arrow_up", arrow.sprite.name);

        // Choosing option 2 closes the list, removes the mask and shows the blue down arrow;
        // option 0 gives the gray one.
        shell.Run("dropdown " + dd + " 2");
        Assert.Null(main.Find("maskImage"));
        Assert.Equal("blue_arrow_down", arrow.sprite.name);
        shell.Run("dropdown " + dd + " open");
        shell.Run("dropdown " + dd + " 0");
        Assert.Equal("gray_arrow_down", arrow.sprite.name);
        Assert.Equal(0, Engine.ExceptionCount);
    }
}
