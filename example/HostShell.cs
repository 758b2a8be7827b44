// Host program (stand-in for the Unity player): starts a mode, runs the frame loop (30 frames a
// second) and turns typed lines into input:
//   click X Y              mouse press and release on the front-most collider at world point X,Y
//   send PATH METHOD [ARG] GameObject.Find(PATH).SendMessage(METHOD, ARG), as a UI button does;
//                          SetActive true|false switches the object (inactive ones too)
//   drag DX DY             one finger moved DX,DY screen pixels
//   pinch D                two fingers spread (D > 0) or closed by D pixels
//   wait SECONDS           runs the frames of that time
//   show                   the screen as text
//   quit
// and, for the Hall's callers that this program lacks and the device's Back key:
//   webview URL [TITLE]    WebViewDlg_New.CreatWebView from Canvas/Hall
//   pushweb URL [TITLE]    WebViewDlg_New.CreatPushWebView
//   unlock GOLD GOLDDISCOUNT STONE STONEDISCOUNT [TEXT]   UnlockGameDlg.CreatUnlockDlg
//   key CODE               a key (AndroidKeyCode) from the shown web views
//   dropdown PATH open|N   opens the Dropdown's list, or picks option N and closes it
// Words with blanks go in "double quotes".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class HostShell
{
    public const float FrameTime = 1f / 30f;

    TextWriter output;
    System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
    double nextFrame;

    /// <summary>
    /// Frames paced to the wall clock, for the online modes (net, watch), whose messages arrive
    /// in real time; otherwise frames run as fast as they can, only in the commands.
    /// </summary>
    public bool RealTime;

    /// <summary>Registers the scenes (each load reported to output); Start then loads one.</summary>
    public HostShell(TextWriter output)
    {
        this.output = output;
        Engine.Init();
        Scenes.Register(output);
    }

    /// <summary>Starts a mode (ai [NICKNAME], standalone, hall, net USER PASSWORD ROOM, watch USER PASSWORD ROOM).</summary>
    public void Start(string[] args)
    {
        string mode = args.Length > 0 ? args[0] : "ai";
        switch (mode)
        {
            case "ai":
                NetManager.Instance().userData.nickname = args.Length > 1 ? args[1] : "Player";
                GameData.Instance().runMode = RunMode.AI;
                SceneManager.LoadScene("Game");
                break;
            case "standalone":
                GameData.Instance().runMode = RunMode.Standalone;
                SceneManager.LoadScene("Game");
                break;
            case "hall":
                SceneManager.LoadScene("Hall");
                break;
            case "net":
            case "watch":
                if (args.Length < 4)
                {
                    throw new ArgumentException(mode + " USER PASSWORD ROOM");
                }
                RealTime = true;
                // ONLINE ENTRY: logs in, joins the room; the server's game state loads the Game scene
                NetManager.Instance().StartOnline(args[1], args[2], args[3], mode == "watch");
                break;
            default:
                throw new ArgumentException("unknown mode " + mode);
        }
        Frames(1);
    }

    /// <summary>Runs one typed line; false after quit. A bad line is reported and skipped.</summary>
    public bool Run(string line)
    {
        try
        {
            return Command(line);
        }
        catch (Exception e)
        {
            e = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
            output.WriteLine("error: " + e.Message);
            return true;
        }
    }

    bool Command(string line)
    {
        string[] w = Words(line);
        if (w.Length == 0 || w[0].StartsWith("#"))
        {
            return true;
        }
        switch (w[0])
        {
            case "click":
                Click(F(w[1]), F(w[2]));
                break;
            case "send":
                Send(w[1], w[2], w.Length > 3 ? string.Join(" ", w, 3, w.Length - 3) : null);
                break;
            case "drag":
                Drag(F(w[1]), F(w[2]));
                break;
            case "pinch":
                Pinch(F(w[1]));
                break;
            case "wait":
                Wait(F(w[1]));
                break;
            case "show":
                output.Write(Show());
                break;
            case "quit":
                return false;
            // the Hall's callers that are not in this program, and the device's Back key
            case "webview":
                WebViewDlg_New.CreatWebView(Lookup("Canvas/Hall").transform, w[1], w.Length > 2 ? w[2] : "", Scenes.WebViewPrefab, Lookup("Canvas").transform);
                Frames(1);
                break;
            case "pushweb":
                WebViewDlg_New.CreatPushWebView(w[1], w.Length > 2 ? w[2] : null, Scenes.WebViewPrefab, Lookup("Canvas").transform);
                Frames(1);
                break;
            case "unlock":
                Unlock(int.Parse(w[1]), D(w[2]), int.Parse(w[3]), D(w[4]), w.Length > 5 ? w[5] : null);
                break;
            case "key":
                Key(int.Parse(w[1]));
                break;
            case "dropdown":
                Dropdown(w[1], w[2]);
                break;
            default:
                output.WriteLine("unknown command: " + w[0]);
                break;
        }
        return true;
    }

    // words split at blanks; "double quotes" keep blanks in one word
    static string[] Words(string line)
    {
        List<string> words = new List<string>();
        StringBuilder cur = null;
        bool quoted = false;
        foreach (char ch in line)
        {
            if (ch == '"')
            {
                quoted = !quoted;
                cur = cur ?? new StringBuilder();
            }
            else if (char.IsWhiteSpace(ch) && !quoted)
            {
                if (cur != null)
                {
                    words.Add(cur.ToString());
                }
                cur = null;
            }
            else
            {
                cur = (cur ?? new StringBuilder()).Append(ch);
            }
        }
        if (cur != null)
        {
            words.Add(cur.ToString());
        }
        return words.ToArray();
    }

    static double D(string s)
    {
        return double.Parse(s, CultureInfo.InvariantCulture);
    }

    static float F(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    public void Frames(int n)
    {
        for (int i = 0; i < n && !Engine.QuitRequested; i++)
        {
            if (RealTime)
            {
                double now = clock.Elapsed.TotalSeconds;
                nextFrame = Math.Max(nextFrame + FrameTime, now);
                if (nextFrame > now)
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(nextFrame - now));
                }
            }
            Engine.Step(FrameTime);
        }
    }

    public void Wait(float seconds)
    {
        Frames(Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime)));
    }

    /// <summary>Mouse press and release on the front-most collider at world point x,y.</summary>
    public void Click(float x, float y)
    {
        Engine.Click(new Vector2(x, y));
        Frames(3);
    }

    public void Send(string path, string method, string arg)
    {
        GameObject go = Lookup(path);
        if (go == null)
        {
            output.WriteLine("no object " + path);
            return;
        }
        if (method == "SetActive")
        {
            go.SetActive(arg == null || arg == "true");
        }
        else if (arg == null)
        {
            go.SendMessage(method);
        }
        else
        {
            int n;
            go.SendMessage(method, int.TryParse(arg, out n) ? (object)n : arg);
        }
        Frames(1);
    }

    /// <summary>GameObject.Find, or for an inactive object its path under an active root.</summary>
    public static GameObject Lookup(string path)
    {
        GameObject go = GameObject.Find(path);
        if (go != null)
        {
            return go;
        }
        int slash = path.IndexOf('/');
        GameObject root = slash > 0 ? GameObject.Find(path.Substring(0, slash)) : null;
        Transform t = root != null ? root.transform.Find(path.Substring(slash + 1)) : null;
        return t != null ? t.gameObject : null;
    }

    const int GestureFrames = 10;

    /// <summary>One finger down at the screen's centre, moved by dx,dy pixels over 10 frames, lifted.</summary>
    public void Drag(float dx, float dy)
    {
        Vector2 p = new Vector2(Screen.width / 2f, Screen.height / 2f);
        Vector2 step = new Vector2(dx, dy) / GestureFrames;
        Engine.QueueTouches(Finger(0, p, Vector2.zero, TouchPhase.Began));
        for (int i = 0; i < GestureFrames; i++)
        {
            p += step;
            Engine.QueueTouches(Finger(0, p, step, TouchPhase.Moved));
        }
        Engine.QueueTouches(Finger(0, p, Vector2.zero, TouchPhase.Ended));
        Frames(GestureFrames + 2);
    }

    /// <summary>
    /// Two fingers about the screen's centre, held, then their distance changed by d pixels, 20
    /// pixels a frame (positive spreads them: zoom in), then lifted.
    /// </summary>
    public void Pinch(float d)
    {
        Vector2 c = new Vector2(Screen.width / 2f, Screen.height / 2f);
        int frames = Mathf.Max(2, Mathf.RoundToInt(Mathf.Abs(d) / 20f));
        // far enough apart that closing by d leaves a gap
        float half = Mathf.Max(100f, 50f - d / 2f);
        float step = d / frames / 2f;
        Engine.QueueTouches(Two(c, half, 0, TouchPhase.Began));
        Engine.QueueTouches(Two(c, half, 0, TouchPhase.Stationary));
        for (int i = 0; i < frames; i++)
        {
            half += step;
            Engine.QueueTouches(Two(c, half, step, TouchPhase.Moved));
        }
        Engine.QueueTouches(Two(c, half, 0, TouchPhase.Ended));
        Frames(frames + 3);
    }

    static Touch[] Two(Vector2 c, float half, float step, TouchPhase phase)
    {
        return new Touch[] {
            Finger(0, c - new Vector2(half, 0), new Vector2(-step, 0), phase),
            Finger(1, c + new Vector2(half, 0), new Vector2(step, 0), phase)
        };
    }

    static Touch Finger(int id, Vector2 pos, Vector2 delta, TouchPhase phase)
    {
        Touch t = new Touch();
        t.fingerId = id;
        t.position = pos;
        t.deltaPosition = delta;
        t.deltaTime = FrameTime;
        t.phase = phase;
        return t;
    }

    /// <summary>UnlockGameDlg.CreatUnlockDlg as the Hall's unlock button calls it; the choices are printed.</summary>
    public void Unlock(int goldPrice, double goldDiscount, int stonePrice, double stoneDiscount, string text)
    {
        GameUnlockCostData data = new GameUnlockCostData();
        data.goldprice = goldPrice;
        data.golddiscount = goldDiscount;
        data.stoneprice = stonePrice;
        data.stonediscount = stoneDiscount;
        data.discountcontent = text;
        UnlockGameDlg.GoldAction gold = () => output.WriteLine("[unlock] gold chosen");
        UnlockGameDlg.StoneAction stone = () => output.WriteLine("[unlock] stone chosen");
        // internal to the game's assembly
        typeof(UnlockGameDlg).GetMethod("CreatUnlockDlg", BindingFlags.Static | BindingFlags.NonPublic)
            .Invoke(null, new object[] { Scenes.UnlockPrefab, data, gold, stone });
        Frames(1);
    }

    /// <summary>A device key (AndroidKeyCode) received by each shown native web view.</summary>
    public void Key(int keyCode)
    {
        FieldInfo f = typeof(UniWebView).GetField("OnKeyCodeReceived", BindingFlags.Instance | BindingFlags.NonPublic);
        foreach (UniWebView view in UnityEngine.Object.FindObjectsOfType<UniWebView>())
        {
            UniWebView.KeyCodeReceivedDelegate handlers = (UniWebView.KeyCodeReceivedDelegate)f.GetValue(view);
            if (view.gameObject.activeInHierarchy && handlers != null)
            {
                handlers(view, keyCode);
            }
        }
        Frames(1);
    }

    GameObject blocker;

    /// <summary>
    /// What a Dropdown does when its list is opened ("open": the blocker behind the list) and
    /// when option N is picked (the value, then the blocker removed).
    /// </summary>
    public void Dropdown(string path, string action)
    {
        Dropdown dd = Lookup(path).GetComponent<Dropdown>();
        BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
        if (action == "open")
        {
            Canvas root = dd.transform.root.GetComponent<Canvas>();
            blocker = (GameObject)typeof(Dropdown).GetMethod("CreateBlocker", flags).Invoke(dd, new object[] { root });
        }
        else
        {
            dd.value = int.Parse(action);
            typeof(Dropdown).GetMethod("DestroyBlocker", flags).Invoke(dd, new object[] { blocker });
            blocker = null;
        }
        Frames(1);
    }

    /// <summary>
    /// The screen as text: the scene, the camera, each active Text, Button and Image (its sprite)
    /// with its path, the board's tiles, back tiles, flags and flag borders.
    /// </summary>
    public static string Show()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("scene " + SceneManager.GetActiveScene().name);
        Camera cam = Camera.main;
        if (cam != null)
        {
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "camera {0} size {1:F2}", P(cam.transform.position), cam.orthographicSize));
        }
        foreach (Component c in UnityEngine.Object.FindObjectsOfType<Component>())
        {
            if (!c.gameObject.activeInHierarchy)
            {
                continue;
            }
            if (c is Text)
            {
                sb.AppendLine("text " + PathOf(c.transform) + ": " + ((Text)c).text + Alpha(c.transform));
            }
            else if (c is Button)
            {
                sb.AppendLine("button " + PathOf(c.transform) + (((Button)c).interactable ? "" : " (grey)"));
            }
            else if (c is Image && c.GetComponent<Button>() == null)
            {
                Image img = (Image)c;
                sb.AppendLine("image " + PathOf(c.transform) + " " + (img.sprite != null ? img.sprite.name : "-") + (img.color != Color.white ? " (grey)" : "") + Alpha(c.transform));
            }
            else if (c is TileController)
            {
                TileController tc = (TileController)c;
                sb.AppendLine(string.Format("tile {0},{1} id {2} direct {3} at {4}", tc.GetIndexX(), tc.GetIndexY(), tc.GetTileID(), tc.GetDirect(), P(tc.transform.position)));
                GameObject flag = tc.GetFlag();
                if (flag != null)
                {
                    sb.AppendLine(string.Format("flag {0} on {1},{2} at {3}", tc.GetPlacedFlagDataFlagColor(), tc.GetIndexX(), tc.GetIndexY(), P(flag.transform.position)));
                }
            }
            else if (c is BackTileController)
            {
                BackTileController bt = (BackTileController)c;
                sb.AppendLine(string.Format("backtile {0},{1} at {2}", bt.GetIndexX(), bt.GetIndexY(), P(bt.transform.position)));
            }
            else if (c is FlagBorderController)
            {
                TileController tc = c.GetComponentInParent<TileController>();
                sb.AppendLine(string.Format("flagborder on {0},{1} at {2}", tc.GetIndexX(), tc.GetIndexY(), P(c.transform.position)));
            }
        }
        return sb.ToString();
    }

    static string P(Vector3 v)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0:F2},{1:F2}", v.x, v.y);
    }

    static string PathOf(Transform t)
    {
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }

    // a text faded out with its CanvasGroup (GainScore) is marked
    static string Alpha(Transform t)
    {
        CanvasGroup cg = t.GetComponentInParent<CanvasGroup>();
        return cg != null && cg.alpha < 1f ? string.Format(CultureInfo.InvariantCulture, " (alpha {0:F1})", cg.alpha) : "";
    }
}
