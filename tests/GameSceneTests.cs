/*
 * Drives the Game scene through HostShell's typed lines and checks the result through scene-path
 * lookups and GameData. Each test calls Start, which resets the engine, fixes the random seed and
 * the orientation, unlocks input and starts the host with the test's mode arguments. PlayTurn and
 * AwaitTurn then play rounds by clicking back tiles and sending OnClick_OK to Canvas/GameBottom,
 * or wait for them. The tests cover a whole standalone game, the tile library's counts, the
 * camera's glide, zoom and clamping, leaving for the Hall, and the per-round countdown. Each test
 * ends by checking that Engine.ExceptionCount is zero.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The Game scene's other jobs: standalone play, the tile library, the camera, leaving and the
/// countdown, through the scene the host builds and its typed lines.
/// </summary>
[Collection("engine")]
public class GameSceneTests
{
    /// <summary>
    /// Collects everything the host writes, so tests can search it for lines such as "scene Hall
    /// loaded".
    /// </summary>
    StringWriter output = new StringWriter();
    HostShell shell;

    /// <summary>
    /// Looked up again on every use, because each Start or scene load rebuilds the Game scene and
    /// its TileRoot.
    /// </summary>
    static TilesMgr Mgr { get { return GameObject.Find("TileRoot").GetComponent<TilesMgr>(); } }

    static Camera Cam { get { return Camera.main; } }

    static string TextAt(string path) { return HostShell.Lookup(path).GetComponent<Text>().text; }

    /// <summary>
    /// The countdown text ends in 's', so "29s" parses to 29.
    /// </summary>
    static int Countdown() { return int.Parse(TextAt("Canvas/GameBottom/TextCountDown").TrimEnd('s')); }

    void Start(params string[] args)
    {
        // Resetting first means no objects, scenes or exception counts carry over from the
        // previous test.
        Engine.Reset();
        // A fixed seed makes Random-based results, such as the shuffled deal, repeat from run to
        // run.
        UnityEngine.Random.InitState(7);
        // The Game scene's tests start in landscape, and the library test checks that
        // LandscapeLeft comes back.
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        // as in a new process: a game left before (e.g. at its end) may have locked the input
        GameData.Instance().netControllClickable = true;
        shell = new HostShell(output);
        shell.Start(args);
    }

    // the player's turn: a click on the first back tile, OK, and in the flag step a flag and OK
    // when flag is set (else OK alone); returns the placed tile
    TileController PlayTurn(bool flag)
    {
        TilesMgr tm = Mgr;
        // The first back tile is a free spot beside the board, so clicking it places the tile in
        // hand there.
        Vector3 p = tm.GetBackTileList()[0].transform.position;
        // InvariantCulture keeps '.' as the decimal point, so the host reads the coordinates the
        // same way on any machine locale.
        shell.Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "click {0} {1}", p.x, p.y));
        // Read right after the click and before OK, while NewTile still points at the tile just
        // placed.
        TileController tc = tm.NewTile.GetComponent<TileController>();
        shell.Run("send Canvas/GameBottom OnClick_OK");
        shell.Wait(0.5f);
        // An active Cancel after the first OK marks the flag step; without a flag step the round
        // has already ended, and the second OK is skipped.
        if (HostShell.Lookup("Canvas/GameBottom/ButtonCancel").activeSelf)
        {
            if (flag)
            {
                // The flag border is a child of the placed tile, so a click at its position puts a
                // flag on that tile.
                Vector3 b = tc.GetComponentInChildren<FlagBorderController>().transform.position;
                shell.Click(b.x, b.y);
            }
            shell.Run("send Canvas/GameBottom OnClick_OK");
            shell.Wait(0.5f);
        }
        return tc;
    }

    // waits for the player's turn in the game against the computer
    void AwaitTurn()
    {
        // At most 40 waits of half a second, which is 20 simulated seconds. It stops early once
        // input is unlocked and no tile is pending; on timeout it returns silently and leaves the
        // later asserts to fail.
        for (int i = 0; i < 40 && (!GameData.Instance().netControllClickable || Mgr.NewTile != null); i++)
        {
            shell.Wait(0.5f);
        }
    }

    [Fact]
    public void AStandaloneGameDealsTheWholeShuffledDeckToOnePlayer()
    {
        Start("standalone");
        Assert.Equal(RunMode.Standalone, GameData.Instance().runMode);
        List<Player> players = GameData.Instance().playerList;
        Assert.Single(players);
        Assert.Equal("Carc", players[0].name);
        Assert.Same(players[0], GameData.Instance().curPlayer);

        TilesMgr tm = Mgr;
        // Per-kind counts indexed by tile ID, compared at the end with tileCountArray.
        int[] dealt = new int[24];
        List<int> order = new List<int>();
        int flags = 0;
        // The cap of 80 ends the loop if the game never reports that it is over; a full game takes
        // 71 turns.
        while (!GameData.Instance().bGameOver && order.Count < 80)
        {
            int index = tm.GetCurTileIndex();
            order.Add(tm.GetCurTileID());
            dealt[tm.GetCurTileID()]++;
            // A flag is placed while the score is still zero or fewer than three flags are down,
            // which gives the final flags > 0 and score > 0 check something to count.
            TileController tc = PlayTurn(players[0].score == 0 || flags < 3);
            flags += tc.GetFlag() != null ? 1 : 0;
            // each OK ends the round: the tile stays, the buttons go and the next tile is dealt
            Assert.Same(tc, tm.GetTile(tc.GetIndexX(), tc.GetIndexY()));
            Assert.False(HostShell.Lookup("Canvas/GameBottom/ButtonOK").activeSelf || HostShell.Lookup("Canvas/GameBottom/ButtonCancel").activeSelf);
            // The index moves up by exactly one on each OK, unless that OK ended the game.
            Assert.True(tm.GetCurTileIndex() == index + 1 || GameData.Instance().bGameOver);
        }
        // Twenty seconds after the end let end-of-game scoring and any delayed work run before the
        // checks.
        shell.Wait(20);
        Assert.Equal(0, Engine.ExceptionCount);
        // 71 turns is the 72 tiles less the start tile, which tileCountArray leaves out (see the
        // kind 3 adjustment in the library test).
        Assert.Equal(71, order.Count);
        Assert.Equal(GameData.Instance().tileInfoMgr.tileCountArray, dealt);
        List<int> sorted = new List<int>(order);
        sorted.Sort();
        // A deck dealt in ID order would equal its sorted copy, so a difference shows it was
        // shuffled.
        Assert.NotEqual(sorted, order);
        Assert.True(flags > 0 && players[0].score > 0);
        Assert.Equal(players[0].score.ToString(), TextAt("Canvas/GameTop/ImageBg/Player/PlayerInfo0/TextScore"));
        // In standalone play the end panel stays hidden.
        Assert.False(HostShell.Lookup("Canvas/GameEnd").activeSelf);
    }

    [Fact]
    public void TheTileLibraryCountsDownAsTilesArePlayedAndReturnRestoresTheGame()
    {
        Start("ai", "Tom");
        for (int round = 0; round < 2; round++)
        {
            // Each round waits for the computer's turn to finish before the player plays.
            AwaitTurn();
            PlayTurn(false);
        }
        AwaitTurn();
        TilesMgr tm = Mgr;
        int[] used = GameData.Instance().usedTileIDArray;
        int kind = tm.GetCurTileID();
        shell.Run("send Canvas/GameBottom OnClick_TileLibrary");
        Assert.True(HostShell.Lookup("Canvas/TileLibrary").activeSelf);
        Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
        // five dealt: two of the player's, two of the computer's and the one in hand
        Assert.Equal(5, tm.GetCurTileIndex());
        // 66 remain: 72, less the five dealt and less the start tile, which the library counts as
        // used.
        Assert.Equal("66/72", TextAt("Canvas/TileLibrary/ImageTop/Number"));
        // tileCountArray leaves out the start tile, so kind 3 adds one to its total; a count of 3,
        // for example, would show as x/4.
        int total = GameData.Instance().tileInfoMgr.tileCountArray[kind] + (kind == 3 ? 1 : 0);
        Assert.Equal((total - used[kind]) + "/" + total, TextAt(string.Format("Canvas/TileLibrary/CardContent/CardInfo ({0})/Text", kind)));
        // The shown kind was dealt as the tile in hand, so its used count already includes that
        // tile, on top of the start tile's one for kind 3.
        Assert.True(used[kind] > (kind == 3 ? 1 : 0));

        shell.Run("send Canvas/TileLibrary OnClick_Return");
        Assert.False(HostShell.Lookup("Canvas/TileLibrary").activeSelf);
        // Return also puts back the landscape orientation that the portrait library replaced.
        Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
        foreach (string path in new[] { "Canvas/GameTop", "Canvas/GameBottom", "TileRoot" })
        {
            Assert.True(HostShell.Lookup(path).activeSelf);
        }
        Assert.Equal(0, Engine.ExceptionCount);
    }

    [Fact]
    public void TheLibraryCountsTheStartTileAsUsedAndGreysAKindThatIsUsedUp()
    {
        // an online game's records: a city cap (kind 2, one in the deck) and a kind 3 like the start tile
        shell = RulesTests.LoadRecordedGame(output, new[] { "a" },
            new RecordData { userid = "a", tileID = 2, indexX = 0, indexY = 1, direct = 0, seq = -1 },
            new RecordData { userid = "a", tileID = 3, indexX = 1, indexY = 0, direct = 0, seq = -1 });
        // The record at 1,0 is on the board, so the recorded game was replayed before the library
        // opens.
        Assert.NotNull(Mgr.GetTile(1, 0));

        shell.Run("send Canvas/GameBottom OnClick_TileLibrary");
        // Local helpers read one card's text and image by its tile-kind index.
        string Card(int i) { return TextAt(string.Format("Canvas/TileLibrary/CardContent/CardInfo ({0})/Text", i)); }
        Image Img(int i) { return HostShell.Lookup(string.Format("Canvas/TileLibrary/CardContent/CardInfo ({0})/Image", i)).GetComponent<Image>(); }
        // 69/72: the two records and the start tile count as used.
        Assert.Equal("69/72", TextAt("Canvas/TileLibrary/ImageTop/Number"));
        // A used-up kind shows 0 left in red markup, and its image is tinted away from white.
        Assert.Equal("<color=#ff0000ff>0/1</color>", Card(2));
        Assert.NotEqual(Color.white, Img(2).color);
        Assert.Equal("2/4", Card(3));
        Assert.Equal(Color.white, Img(3).color);
        // A kind that appears in no record shows its full count.
        Assert.Equal("2/2", Card(0));
        Assert.Equal(0, Engine.ExceptionCount);
    }

    [Fact]
    public void TheCameraGlidesToTheNewTileZoomsForTheFlagStepAndFollowsTheFingers()
    {
        Start("ai", "Tom");
        // One second lets the scene settle before the click.
        shell.Wait(1);
        Vector3 p = Mgr.GetBackTileList()[0].transform.position;
        shell.Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "click {0} {1}", p.x, p.y));
        shell.Wait(1);
        // A second after the click the camera has glided to the clicked spot, keeping z at -10.
        Assert.Equal(new Vector2(p.x, p.y), (Vector2)Cam.transform.position);
        Assert.Equal(-10f, Cam.transform.position.z);

        shell.Run("send Canvas/GameBottom OnClick_OK");
        shell.Wait(1);
        Assert.True(HostShell.Lookup("Canvas/GameBottom/ButtonCancel").activeSelf);
        // The flag step zooms in to size 3, and the OK that ends it goes back to 6.67 within 0.6
        // seconds.
        Assert.Equal(3f, Cam.orthographicSize);
        shell.Run("send Canvas/GameBottom OnClick_OK");
        shell.Wait(0.6f);
        Assert.Equal(6.67f, Cam.orthographicSize, 3);
        // then to the computer's tile
        AwaitTurn();
        shell.Wait(1);
        // The computer's tile is the one placed neither at the origin, where the start tile sits,
        // nor at the player's spot p.
        TileController ai = System.Array.Find(Object.FindObjectsOfType<TileController>(), t => (Vector2)t.transform.position != Vector2.zero && (Vector2)t.transform.position != (Vector2)p);
        Assert.Equal((Vector2)ai.transform.position, (Vector2)Cam.transform.position);
        // Show() reports the camera's position to two decimals together with its size, matching
        // the values read from Cam.
        Assert.Contains(string.Format(System.Globalization.CultureInfo.InvariantCulture, "camera {0:F2},{1:F2} size 6.67", ai.transform.position.x, ai.transform.position.y), HostShell.Show());

        Vector3 before = Cam.transform.position;
        shell.Run("drag 100 -50");
        Vector3 after = Cam.transform.position;
        // Dragging right and down moves the camera left and up, so the board follows the finger.
        Assert.True(after.x < before.x && after.y > before.y);
        // A negative pinch zooms out to a larger size, and a positive one zooms back in.
        shell.Run("pinch -200");
        float out1 = Cam.orthographicSize;
        Assert.True(out1 > 6.67f);
        shell.Run("pinch 100");
        Assert.True(Cam.orthographicSize < out1);
        // two fingers moved together keep their distance, so the size stays
        for (int i = 0; i < 5; i++)
        {
            // Both fingers move one pixel per frame, so their 300-pixel spread never changes.
            Engine.QueueTouches(new Touch { fingerId = 0, position = new Vector2(100 + i, 300), phase = TouchPhase.Moved },
                new Touch { fingerId = 1, position = new Vector2(400 + i, 300), phase = TouchPhase.Moved });
        }
        // The size is sampled after one frame and compared after five more, so only frames with an
        // unchanged spread are checked.
        shell.Frames(1);
        float held = Cam.orthographicSize;
        shell.Frames(5);
        Assert.Equal(held, Cam.orthographicSize);
        Assert.Equal(0, Engine.ExceptionCount);
    }

    [Fact]
    public void TheOtherCameraHandlerFollowsTheDeviceToLandscapeAndBack()
    {
        Start("ai", "Tom");
        // Portrait is set first, so the move to LandscapeLeft is a change the handler sees on the
        // next frame.
        Input.deviceOrientation = DeviceOrientation.Portrait;
        // Disabling CameraController leaves CCS_CameraController as the only camera handler.
        Cam.gameObject.GetComponent<CameraController>().enabled = false;
        Cam.gameObject.AddComponent<CCS_CameraController>();
        CanvasScaler scaler = GameObject.Find("Canvas").GetComponent<CanvasScaler>();
        Input.deviceOrientation = DeviceOrientation.LandscapeLeft;
        shell.Frames(1);
        // In landscape the scaler matches height (1); in portrait it matches width (0).
        Assert.Equal(1f, scaler.matchWidthOrHeight);
        Input.deviceOrientation = DeviceOrientation.Portrait;
        shell.Frames(1);
        Assert.Equal(0f, scaler.matchWidthOrHeight);
        Assert.Equal(0, Engine.ExceptionCount);
    }

    [Fact]
    public void TheFingersAreClampedToTheZoomRangeAndTheBoard()
    {
        Start("ai", "Tom");
        // the board: the start tile and back tiles from -1.36,-1.36 to 1.36,1.36
        Assert.Equal(new Vector2(-1.36f, -1.36f), Mgr.GetMapRangeMin());
        Assert.Equal(new Vector2(1.36f, 1.36f), Mgr.GetMapRangeMax());
        // A large inward pinch stops at 6.67, the smallest size.
        shell.Run("pinch 400");
        Assert.Equal(6.67f, Cam.orthographicSize);
        // at size 6.67 the view is 7.5 by 11.34, and half a view may pass the board's edge
        shell.Run("drag -30000 30000");
        // Huge drags stop at the clamp of x 4.265 and y -7.145, and the reverse drag gives the
        // mirrored values.
        Assert.Equal(4.265f, Cam.transform.position.x, 3);
        Assert.Equal(-7.145f, Cam.transform.position.y, 3);
        shell.Run("drag 30000 -30000");
        Assert.Equal(-4.265f, Cam.transform.position.x, 3);
        Assert.Equal(7.145f, Cam.transform.position.y, 3);
        shell.Run("pinch -3000");
        // A large outward pinch stops at 20.01, three times the smallest size.
        Assert.Equal(20.01f, Cam.orthographicSize, 3);
        Assert.Equal(0, Engine.ExceptionCount);
    }

    [Fact]
    public void TheTopBarsReturnLeavesTheGameForTheHall()
    {
        Start("ai", "Tom");
        shell.Run("send Canvas/GameTop OnClick_Return");
        Assert.Equal("Hall", SceneManager.GetActiveScene().name);
        Assert.Contains("scene Hall loaded", output.ToString());
        Assert.Equal(0, Engine.ExceptionCount);
    }

    [Fact]
    public void TheEndPanelsReturnResetsTheGameDataAndLoadsTheHall()
    {
        Start("ai", "Tom");
        AwaitTurn();
        PlayTurn(false);
        // The same array is read again after Return, so the reset has to clear it in place.
        int[] used = GameData.Instance().usedTileIDArray;
        Assert.True(System.Linq.Enumerable.Sum(used) > 1);
        // The end is forced by setting the flag and then calling the computer game's end handler
        // directly.
        GameData.Instance().bGameOver = true;
        Mgr.AI_GameOver();
        shell.Wait(1);
        Assert.True(HostShell.Lookup("Canvas/GameEnd").activeSelf);
        shell.Run("send Canvas/GameEnd OnClick_Return");
        Assert.Equal("Hall", SceneManager.GetActiveScene().name);
        Assert.Contains("scene Hall loaded", output.ToString());
        Assert.False(GameData.Instance().bGameOver);
        // After the reset, only kind 3, the start tile's kind, is still marked as used.
        Assert.Equal(1, System.Linq.Enumerable.Sum(used));
        Assert.Equal(1, used[3]);
        Assert.Equal(0, Engine.ExceptionCount);
    }

    [Fact]
    public void TheCountdownRunsEachSecondRestartsEachRoundAndStopsAtZero()
    {
        Start("ai", "Tom");
        // The first round shows 29 at its start and 24 after five seconds.
        Assert.Equal(29, Countdown());
        shell.Wait(5);
        Assert.Equal(24, Countdown());
        PlayTurn(false);
        AwaitTurn();
        // A new round restarts the count; the bound of 27 allows for the seconds spent in
        // AwaitTurn.
        Assert.True(Countdown() >= 27);
        shell.Wait(40);
        // After 40 seconds without a move, the count rests at 0 rather than going below it.
        Assert.Equal(0, Countdown());
        Assert.Equal(0, Engine.ExceptionCount);
    }
}
