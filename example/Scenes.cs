// Host program (stand-in for the scenes made in the Unity editor): builds the scenes the scripts
// load -- Game, Hall and Login -- with just the objects, paths, components and prefabs the scripts
// look up, and the inspector's values. Sprites and clips are blank placeholders.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Builds each scene as plain objects through Engine. The two prefab fields below stay null until
/// the Hall has been built at least once, and each Hall build replaces them. HostShell passes them
/// to the web view and unlock dialog commands.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Side of the square BoxCollider2D on every tile and on the back tile, in world units; a
    /// collider of 1.36 spans 0.68 either side of its object's centre.
    /// </summary>
    public const float TileSize = 1.36f;

    /// <summary>The Hall's in-app browser prefab (WebViewDlg_New.CreatWebView/CreatPushWebView).</summary>
    public static GameObject WebViewPrefab;
    /// <summary>The Hall's unlock dialog prefab (UnlockGameDlg.CreatUnlockDlg).</summary>
    public static GameObject UnlockPrefab;

    /// <summary>
    /// Registers the scene builders (SceneManager.LoadScene runs them) and the Resources
    /// prefabs; each load is reported to log when given.
    /// </summary>
    public static void Register(TextWriter log = null)
    {
        // Only these three names get builders, so loading any other name is left to Engine.
        foreach (string scene in new[] { "Login", "Hall", "Game" })
        {
            // Each closure captures its own copy of the name, so it builds and reports the scene
            // it was registered for.
            string name = scene;
            Engine.RegisterScene(name, () =>
            {
                Build(name);
                // Load calls Register without a log, so scenes loaded that way are not reported.
                if (log != null)
                {
                    log.WriteLine("scene " + name + " loaded");
                }
            });
        }
        // The WebView prefab carries a UniWebView component; HostShell.Key finds shown views by
        // searching for that component type.
        GameObject webView = Engine.CreatePrefab("WebView");
        webView.AddComponent<UniWebView>();
        Engine.RegisterResource("Prefabs/WebView", webView);
    }

    /// <summary>Registers the scenes and loads one now, as SceneManager.LoadScene does at frame end.</summary>
    public static void Load(string scene)
    {
        // Registers again on every call, so Load works without a HostShell having been made first.
        Register();
        SceneManager.LoadScene(scene);
        // Loads the pending scene at once instead of waiting for the frame end, so a caller can
        // look up the scene's objects as soon as Load returns.
        Engine.LoadPendingScene();
    }

    /// <summary>Builds a scene into the current one (Awake once it is whole).</summary>
    public static void Build(string scene)
    {
        // Only the three registered names reach a builder; any other name throws ArgumentException
        // before anything is built.
        switch (scene)
        {
            case "Game": Engine.Build(BuildGame); break;
            case "Hall": Engine.Build(BuildHall); break;
            case "Login": Engine.Build(BuildLogin); break;
            default: throw new ArgumentException("no scene " + scene);
        }
    }

    #region Game

    static void BuildGame()
    {
        AddAudioManager();

        // before the camera, whose Awake looks it up
        GameObject tileRoot = Obj("TileRoot", null);
        TilesMgr tm = tileRoot.AddComponent<TilesMgr>();
        // 25 slots: indices 0 to 23 hold tile prefabs whose kind equals the index (Tile5 has
        // sprite tile5), and index 24 holds the back tile.
        tm.tiles = new GameObject[25];
        for (int i = 0; i < 24; i++)
        {
            tm.tiles[i] = Tile(Prefab("Tile" + i), i);
        }
        GameObject back = Sprite2D(Prefab("BackTile"), "back_tile");
        // The back tile has the same collider size as a tile but a BackTileController instead of a
        // TileController, so Show lists it as a backtile.
        back.AddComponent<BoxCollider2D>().size = new Vector2(TileSize, TileSize);
        back.AddComponent<BackTileController>();
        tm.tiles[24] = back;

        // One UI prefab per tile kind, indexed like tiles 0 to 23, each an Image whose sprite is
        // named image_tileN.
        tm.imageTiles_Prefab = new GameObject[24];
        for (int i = 0; i < 24; i++)
        {
            GameObject img = Prefab("ImageTile" + i);
            img.AddComponent<Image>().sprite = Blank("image_tile" + i);
            tm.imageTiles_Prefab[i] = img;
        }
        GameObject border = Sprite2D(Prefab("FlagBorder"), "flag_border");
        // Show looks up a TileController above each active border to print its indices, so
        // instances of this prefab are expected to sit under a tile.
        border.AddComponent<BoxCollider2D>().size = new Vector2(0.3f, 0.3f);
        border.AddComponent<FlagBorderController>();
        tm.flagBorder_Prefab = border;
        tm.circle_Prefab = Sprite2D(Prefab("Circle"), "circle");
        tm.completeTileBorder_Prefab = Sprite2D(Prefab("CompleteTileBorder"), "complete_border");
        tm.flag_Prefab = new GameObject[5];
        tm.lastStep_borders = new GameObject[5];
        tm.sprCompleteBorders = new Sprite[5];
        // Five entries per array, one for each FlagColor value from 0 to 4; ToString gives a
        // member's name, or the number itself when FlagColor has no member with that value.
        for (int i = 0; i < 5; i++)
        {
            string colour = ((FlagColor)i).ToString();
            tm.flag_Prefab[i] = Sprite2D(Prefab("Flag" + colour), "flag_" + colour);
            tm.sprCompleteBorders[i] = Blank("complete_border_" + colour);
            // Unlike the flags, the last-step borders are inactive scene objects under TileRoot,
            // not prefabs.
            tm.lastStep_borders[i] = Sprite2D(Obj("LastStepBorder" + i, tileRoot.transform, false), "last_step_" + colour);
        }
        // A kind-3 tile already placed on the board, at TileRoot's origin since its position is
        // left at zero.
        Tile(Obj("Tile3", tileRoot.transform), 3);
        Sprite2D(Obj("Background", tileRoot.transform), "board_background");

        MainCamera().AddComponent<CameraController>();

        Transform canvas = CanvasRoot().transform;
        BuildGameTop(canvas);
        BuildGameBottom(canvas);

        GameObject hint = Obj("HintBG", canvas, false);
        hint.AddComponent<Image>().sprite = Blank("hint_bg");
        Label("Text", hint.transform, "等待其他玩家...");
        Label("Text", Obj("Watch", canvas, false).transform, "观战中");

        // GainScore starts off to the left at x -1000 and fully transparent; while its alpha is
        // below 1, Show marks its texts with that alpha.
        GameObject gain = Obj("GainScore", canvas);
        gain.transform.localPosition = new Vector3(-1000, 300, 0);
        gain.AddComponent<CanvasGroup>().alpha = 0f;
        GainScoreDlg gainDlg = gain.AddComponent<GainScoreDlg>();
        // Flag sprites for the score popup, indexed by FlagColor like the board's flag prefabs.
        gainDlg.spriteFlag = new Sprite[5];
        for (int i = 0; i < 5; i++)
        {
            gainDlg.spriteFlag[i] = Blank("score_flag_" + (FlagColor)i);
        }
        UIImage("ImageFlag", gain.transform, "score_flag");
        Label("TextScore", gain.transform, "");

        BuildGameEnd(canvas);
        BuildTileLibrary(canvas, tileRoot.transform);
        BuildPlayerInfo(canvas);
    }

    static void BuildGameTop(Transform canvas)
    {
        GameObject top = Obj("GameTop", canvas);
        top.AddComponent<GameTopDlg>();
        GameObject bg = Obj("ImageBg", top.transform);
        bg.AddComponent<Image>().sprite = Blank("top_bg");
        Label("Title", bg.transform, "");
        Button("ButtonReturn", bg.transform);
        GameObject players = Obj("Player", bg.transform);
        // Eight seats, all created inactive.
        for (int i = 0; i < 8; i++)
        {
            // shown by GameTopDlg for the seats in use
            GameObject info = Obj("PlayerInfo" + i, players.transform, false);
            info.AddComponent<AsyncImageDownload>();
            Obj("ImageHead", info.transform).AddComponent<CircleImage>().sprite = Blank("head");
            UIImage("ImageSword", info.transform, "sword");
            UIImage("ImageFlagNum", info.transform, "flag_num");
            Label("TextName", info.transform, "");
            Label("TextLv", info.transform, "");
            Label("TextFlagNum", info.transform, "7");
            Label("TextScore", info.transform, "0");
            // The offline label and the selection image start hidden inside each seat.
            Label("TextOffLine", info.transform, "离线").gameObject.SetActive(false);
            UIImage("ImageSelect", info.transform, "select").gameObject.SetActive(false);
        }
    }

    static void BuildGameBottom(Transform canvas)
    {
        GameObject bottom = Obj("GameBottom", canvas);
        bottom.AddComponent<GameBottomDlg>();
        UIImage("ImageBg", bottom.transform, "bottom_bg");
        Obj("ImageTile", bottom.transform);
        Label("TileLeftCount", bottom.transform, "70");
        Label("FlagLeftCount", bottom.transform, "7/7");
        Label("TextCountDown", bottom.transform, "");
        // OK and Cancel start hidden, while the tile library button is shown.
        Button("ButtonOK", bottom.transform).gameObject.SetActive(false);
        Button("ButtonCancel", bottom.transform).gameObject.SetActive(false);
        Button("ButtonTileLibrary", bottom.transform);
    }

    static void BuildGameEnd(Transform canvas)
    {
        GameObject end = Obj("GameEnd", canvas, false);
        end.AddComponent<GameEndDlg>();
        GameObject bg = Obj("ImageBg", end.transform);
        Button("ButtonReturn", bg.transform);
        GameObject grid = Obj("ScoreGrid", bg.transform);
        for (int i = 0; i < 5; i++)
        {
            // children 1..3 are the frame and the two rank icons (GameEndDlg.ResetGameEnd)
            GameObject row = Obj("playerScore" + i, grid.transform, false);
            // The creation order below sets child indices: head 0, frame 1, cup 2, rank 3, then
            // the name and score labels; moving one shifts what GameEndDlg reads by index.
            row.AddComponent<AsyncImageDownload>();
            UIImage("ImageScoreHead", row.transform, "head");
            UIImage("ImageFrame", row.transform, "frame").gameObject.SetActive(false);
            UIImage("ImageCup", row.transform, "cup").gameObject.SetActive(false);
            Image rank = UIImage("ImageRank", row.transform, "rank");
            rank.gameObject.SetActive(false);
            Label("Text", rank.transform, "");
            Label("TextName", row.transform, "");
            Label("TextScore", row.transform, "");
        }
    }

    static void BuildTileLibrary(Transform canvas, Transform tileRoot)
    {
        GameObject lib = Obj("TileLibrary", canvas, false);
        ((RectTransform)lib.transform).sizeDelta = new Vector2(750, 1334);
        GameTileLibraryDlg dlg = lib.AddComponent<GameTileLibraryDlg>();
        dlg.tileRoot = tileRoot;
        GameObject imgTop = Obj("ImageTop", lib.transform);
        Label("Number", imgTop.transform, "");
        Button("ButtonReturn", imgTop.transform);
        GameObject content = Obj("CardContent", lib.transform);
        GridLayoutGroup grid = content.AddComponent<GridLayoutGroup>();
        // Four columns of 120 by 160 cells, so the 24 cards fill six rows.
        grid.constraintCount = 4;
        grid.cellSize = new Vector2(120, 160);
        SetField(dlg, "cardContent", grid);
        for (int i = 0; i < 24; i++)
        {
            // Cards are named CardInfo (0) to CardInfo (23).
            GameObject card = Obj(string.Format("CardInfo ({0})", i), content.transform);
            UIImage("Image", card.transform, "image_tile" + i);
            Label("Text", card.transform, "");
        }
    }

    static void BuildPlayerInfo(Transform canvas)
    {
        GameObject info = Obj("PlayerInfo", canvas, false);
        PlayerInfoDlg dlg = info.AddComponent<PlayerInfoDlg>();
        string[] names = { "TextNickname", "TextLevel", "TextUserID", "TextWin", "TextTotal", "TextEscape" };
        // The array keeps the order of names, so textes[0] is the nickname label and textes[5] the
        // escape label.
        Text[] textes = new Text[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            textes[i] = Label(names[i], info.transform, "");
        }
        SetField(dlg, "textes", textes);
        Button("ButtonClose", info.transform);
    }

    #endregion

    #region Hall and Login

    static void BuildHall()
    {
        AddAudioManager();
        MainCamera();
        // An empty root object with no components.
        Obj("GlobalListener", null);

        Transform canvas = CanvasRoot().transform;
        GameObject background = Obj("Background", canvas);
        BkgImageDlg bkg = background.AddComponent<BkgImageDlg>();
        // Three backgrounds for BkgImageDlg to choose from.
        bkg.bkgs = new Sprite[] { Blank("hall_bkg0"), Blank("hall_bkg1"), Blank("hall_bkg2") };
        UIImage("ImageBG", background.transform, "hall_bkg");
        UIImage("Hall", canvas, "hall");
        UIImage("HallBottom", canvas, "hall_bottom");

        // The update, rule, quit and start-failure dialogs below are all built inactive, each with
        // its dialog component and named children.
        GameObject update = Obj("UpdateDlg", canvas, false);
        UpdateDlg updateDlg = update.AddComponent<UpdateDlg>();
        GameObject updateBg = Obj("ImageBG", update.transform);
        updateDlg.updateMessage = Label("TextMessage", updateBg.transform, "");
        GameObject btns = Obj("Btn", updateBg.transform);
        Button("ButtonLater", btns.transform);
        Button("ButtonUpdate", btns.transform);
        Button("BtnClose", update.transform);

        GameObject rule = Obj("RuleIntroduce", canvas, false);
        rule.AddComponent<RuleIntroduceDlg>();
        Button("ButtonReturn", rule.transform);

        GameObject quitTip = Obj("QuitTip", canvas, false);
        quitTip.AddComponent<QuitTipDlg>();
        Label("Text", quitTip.transform, "确定退出登录吗？");
        Button("ButtonConfirm", quitTip.transform);
        Button("ButtonCancel", quitTip.transform);

        GameObject quitApp = Obj("QuitAppTip", canvas, false);
        quitApp.AddComponent<QuitAppTip>();
        Label("Text", quitApp.transform, "确定退出游戏吗？");
        Button("ButtonConfirm", quitApp.transform);
        Button("ButtonCancel", quitApp.transform);

        GameObject fail = Obj("StartGameFail", canvas, false);
        fail.AddComponent<StartGameFailDlg>();
        Label("Text", fail.transform, "开始游戏失败");
        Button("ButtonConfirm", fail.transform);

        // UIRoot is a second root canvas, and both prefabs are rebuilt on every Hall build,
        // replacing the static fields.
        BuildUIRoot();
        WebViewPrefab = BuildWebViewPrefab();
        UnlockPrefab = BuildUnlockPrefab();
    }

    static void BuildUIRoot()
    {
        // HostShell.Dropdown takes the Canvas on the dropdown's transform root, which for this
        // dropdown is UIRoot.
        GameObject root = CanvasRoot("UIRoot");
        UIRootManager mgr = root.AddComponent<UIRootManager>();
        GameObject main = Obj("MainPanel", root.transform);
        GameObject up = Obj("UpPanel", main.transform);
        // UpPanel sits 500 units above MainPanel's origin, in local space because Obj parents
        // without keeping world position.
        up.transform.localPosition = new Vector3(0, 500, 0);
        GameObject filter = Obj("FilterGroup", Obj("Encyclopedia", up.transform).transform);
        ((RectTransform)filter.transform).sizeDelta = new Vector2(750, 80);
        GameObject dropdownObj = Obj("Dropdown", filter.transform);
        // The arrow component is added before XPDropdown and given all three arrow sprites.
        XPDropdownArrow arrows = dropdownObj.AddComponent<XPDropdownArrow>();
        arrows.gray_arrow_down = Blank("gray_arrow_down");
        arrows.blue_arrow_down = Blank("blue_arrow_down");
        arrows.blue_arrow_up = Blank("blue_arrow_up");
        XPDropdown dropdown = dropdownObj.AddComponent<XPDropdown>();
        dropdown.captionImage = UIImage("Arrow", dropdownObj.transform, "gray_arrow_down");
        dropdown.captionText = Label("Label", dropdownObj.transform, "");
        mgr.transMainPanel = main.transform;
        // Pop-up windows go under their own root child beside MainPanel, not inside it.
        mgr.transPopWindow = Obj("PopWindow", root.transform).transform;
    }

    static GameObject BuildWebViewPrefab()
    {
        // Built with Prefab, so it stays out of the scene until instantiated; the empty WebView
        // child is only a named placeholder.
        GameObject prefab = Prefab("WebViewDlg");
        GameObject nav = Obj("NavBar", prefab.transform);
        ((RectTransform)nav.transform).sizeDelta = new Vector2(0, 100);
        Button("ButtonReturn", nav.transform);
        Text title = Label("TextTitle", nav.transform, "");
        Image loading = UIImage("ImageLoading", prefab.transform, "loading");
        Obj("WebView", prefab.transform);
        // The dialog is added after its children exist, and its fields point at the nav bar, its
        // title label and the loading image.
        WebViewDlg_New dlg = prefab.AddComponent<WebViewDlg_New>();
        dlg.navBar = nav.transform;
        dlg.textTitle = title;
        dlg.loadingImage = loading;
        return prefab;
    }

    static GameObject BuildUnlockPrefab()
    {
        GameObject prefab = Prefab("UnlockGameDlg");
        UnlockGameDlg dlg = prefab.AddComponent<UnlockGameDlg>();
        // Each price button holds labels with the same names (TextDiscountPrice, TextOriginPrice,
        // TextDiscount), which differ only by their parent button's path.
        dlg.textlebal = Label("TextLabel", prefab.transform, "");
        dlg.stoneButton = Button("ButtonStone", prefab.transform).gameObject;
        dlg.stoneDiscountPrice = Label("TextDiscountPrice", dlg.stoneButton.transform, "");
        dlg.stoneButtonOriginPrice = Label("TextOriginPrice", dlg.stoneButton.transform, "");
        dlg.stoneDiscount = Label("TextDiscount", dlg.stoneButton.transform, "");
        dlg.stoneOriginButton = Button("ButtonStoneOrigin", prefab.transform).gameObject;
        dlg.stoneOriginPrice = Label("TextPrice", dlg.stoneOriginButton.transform, "");
        dlg.goldButton = Button("ButtonGold", prefab.transform).gameObject;
        dlg.goldDiscountPrice = Label("TextDiscountPrice", dlg.goldButton.transform, "");
        dlg.goldButtonOriginPrice = Label("TextOriginPrice", dlg.goldButton.transform, "");
        dlg.goldDiscount = Label("TextDiscount", dlg.goldButton.transform, "");
        dlg.goldOriginButton = Button("ButtonGoldOrigin", prefab.transform).gameObject;
        dlg.goldOriginPrice = Label("TextPrice", dlg.goldOriginButton.transform, "");
        // Cancel is given no dialog field.
        Button("ButtonCancel", prefab.transform);
        return prefab;
    }

    static void BuildLogin()
    {
        // The Login scene has only the audio manager, a camera and an empty canvas.
        AddAudioManager();
        MainCamera();
        CanvasRoot();
    }

    #endregion

    #region Helpers

    static GameObject MainCamera()
    {
        GameObject cam = Obj("Main Camera", null);
        // The tag lets Camera.main find this camera, which Show uses to print its position and
        // size.
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        Camera camera = cam.AddComponent<Camera>();
        camera.orthographic = true;
        // An orthographic size is half the visible height, so 13.34 world units are shown top to
        // bottom, about 9.8 tiles of 1.36.
        camera.orthographicSize = 6.67f;
        return cam;
    }

    static void AddAudioManager()
    {
        GameObject go = Obj("AudioManager", null);
        AudioManager am = go.AddComponent<AudioManager>();
        // Two separate sources: the first goes to efxSource, the second to musicSource.
        SetField(am, "efxSource", go.AddComponent<AudioSource>());
        SetField(am, "musicSource", go.AddComponent<AudioSource>());
        // GetFields without flags returns only public fields, so each public AudioClip field gets
        // a blank clip named after the field, while non-public clip fields stay unset.
        foreach (FieldInfo f in typeof(AudioManager).GetFields())
        {
            if (f.FieldType == typeof(AudioClip))
            {
                f.SetValue(am, new AudioClip(f.Name));
            }
        }
    }

    static GameObject CanvasRoot(string name = "Canvas")
    {
        GameObject go = Obj(name, null);
        go.AddComponent<Canvas>();
        // A match value of 0 scales the UI by width alone against the 750-pixel reference width.
        CanvasScaler scaler = go.AddComponent<CanvasScaler>();
        scaler.referenceResolution = new Vector2(750, 1334);
        scaler.matchWidthOrHeight = 0f;
        // The GraphicRaycaster comes last, after the Canvas and scaler.
        go.AddComponent<GraphicRaycaster>();
        return go;
    }

    /// <summary>A new object under parent (a scene root when parent is null).</summary>
    static GameObject Obj(string name, Transform parent, bool active = true)
    {
        // A new object starts at the root of the current scene; parenting and deactivation follow.
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            // Passing false keeps local position, rotation and scale, so values set afterwards are
            // relative to the parent.
            go.transform.SetParent(parent, false);
        }
        if (!active)
        {
            go.SetActive(false);
        }
        return go;
    }

    // a prefab asset: kept out of the scene, copied in by Instantiate
    static GameObject Prefab(string name)
    {
        // Engine keeps prefab assets out of the scene.
        return Engine.CreatePrefab(name);
    }

    static GameObject Tile(GameObject go, int kind)
    {
        // Sprite tileN, a square collider of TileSize and a TileController; the prefabs and the
        // scene's Tile3 all go through here.
        Sprite2D(go, "tile" + kind);
        go.AddComponent<BoxCollider2D>().size = new Vector2(TileSize, TileSize);
        go.AddComponent<TileController>();
        return go;
    }

    static GameObject Sprite2D(GameObject go, string sprite)
    {
        // Adds a SpriteRenderer with a new blank sprite and returns the same object, so calls can
        // be chained.
        go.AddComponent<SpriteRenderer>().sprite = Blank(sprite);
        return go;
    }

    static Image UIImage(string name, Transform parent, string sprite)
    {
        Image img = Obj(name, parent).AddComponent<Image>();
        img.sprite = Blank(sprite);
        return img;
    }

    static Text Label(string name, Transform parent, string text)
    {
        // Each label is an active child object holding one Text.
        Text t = Obj(name, parent).AddComponent<Text>();
        t.text = text;
        return t;
    }

    static Button Button(string name, Transform parent)
    {
        GameObject go = Obj(name, parent);
        // The button's own Image gets a sprite named button; Show lists such objects as buttons
        // and leaves out their Image.
        go.AddComponent<Image>().sprite = Blank("button");
        return go.AddComponent<Button>();
    }

    /// <summary>A blank placeholder sprite.</summary>
    public static Sprite Blank(string name)
    {
        // Every call makes a new Sprite, so no two objects share a sprite instance even when the
        // names match.
        return new Sprite(name);
    }

    // sets a [SerializeField] private field, as the inspector does
    static void SetField(object target, string field, object value)
    {
        // The lookup is on the target's runtime type; if that type has no field with this name,
        // GetField returns null and the call throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    #endregion
}
