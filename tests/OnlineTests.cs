/*
 * Plays online games against a running prosody chat server and a GameServer.Server that starts
 * once for the whole class. The program's own NetManager and scenes hold one seat, and Bot clients
 * hold the others. Bots join through the web CanJoinService and the chat room, read the server's
 * JSON messages from an inbox, and answer with GameRoundPrepareEnd records as the game's client
 * does. Until steps the engine frame by frame with short real sleeps so that network threads can
 * deliver, and most checks wait on the server log, the back-tile list or UI texts. The tests cover
 * a two-player game, watching and returning, a chat server restart, and recovery from stored
 * records.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using XMPP;
using Xunit;

/// <summary>
/// Online play: the game's own client (NetManager, scenes of the host) against
/// prosody and the game server stand-in; other seats are bots speaking the server's messages.
/// </summary>
[Collection("prosody")]
public class OnlineTests : IDisposable
{
    /// <summary>
    /// These are static, so the server, its log and the settings outlive each test instance; the
    /// first constructor to run starts them.
    /// </summary>
    static GameServer.Server server;
    /// <summary>
    /// The server's log callback fills this from another thread, so every read and write locks it.
    /// </summary>
    static readonly List<string> serverLog = new List<string>();
    static NetManager.Settings settings;
    readonly HostShell shell;
    readonly List<Bot> bots = new List<Bot>();

    public OnlineTests(ProsodyFixture prosody)
    {
        if (server == null)
        {
            settings = NetManager.LoadSettings(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "settings.json"));
            server = new GameServer.Server(settings, 2, "gameserver");
            server.log = line => { lock (serverLog) serverLog.Add(line); };
            server.Start();
        }
        // Each test waits up to 20 seconds for the server to connect, since the first test may
        // still be starting it.
        Assert.True(server.connected.Wait(20000));
        Engine.Reset();
        // The host's output is discarded, because these tests check state rather than host text.
        shell = new HostShell(TextWriter.Null);
    }

    public void Dispose()
    {
        // Every seat is disconnected, so this test's rooms and sessions do not reach the next one.
        foreach (Bot b in bots) b.client.disConnect();
        if (NetManager.Instance().client != null) NetManager.Instance().client.disConnect();
    }

    static string U(string prefix)
    {
        // Six hex characters of a new Guid keep users and rooms distinct across tests and runs.
        return prefix + Guid.NewGuid().ToString("N").Substring(0, 6);
    }

    /// <summary>Frames (with a little real time for the network) until the condition holds.</summary>
    static bool Until(Func<bool> condition, double seconds = 30)
    {
        // The deadline is in real time rather than engine time, because the network answers in
        // real time.
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > end) return false;
            // Each step is one 30th of a second, and the 2 ms sleep gives the network threads time
            // to run.
            Engine.Step(1f / 30f);
            Thread.Sleep(2);
        }
        return true;
    }

    static TilesMgr Board
    {
        get { GameObject go = GameObject.Find("TileRoot"); return go != null ? go.GetComponent<TilesMgr>() : null; }
    }

    static int BackTiles
    {
        get { TilesMgr b = Board; return b != null && b.GetBackTileList() != null ? b.GetBackTileList().Count : 0; }
    }

    static string Text(string path)
    {
        GameObject go = HostShell.Lookup(path);
        return go != null && go.activeInHierarchy ? go.GetComponent<Text>().text : null;
    }

    static bool Active(string path)
    {
        GameObject go = HostShell.Lookup(path);
        return go != null && go.activeInHierarchy;
    }

    /// <summary>Another seat: a chat client and the web requests, as the game's client makes them.</summary>
    public class Bot
    {
        public readonly string user;
        public XMPPClient client;
        /// <summary>
        /// The receive callback runs on the client's thread, so messages go into a concurrent
        /// queue, and only Next moves them into seen.
        /// </summary>
        readonly ConcurrentQueue<JsonData> inbox = new ConcurrentQueue<JsonData>();
        readonly List<JsonData> seen = new List<JsonData>();

        public Bot(string user, string roomname, bool watch = false)
        {
            this.user = user;
            // The web service is asked to allow the join first, as the game's client does, and
            // only then is the chat room joined.
            Post("/CanJoinService", "userid=" + user + "&roomname=" + roomname + "&watch=" + (watch ? 1 : 0));
            ManualResetEventSlim joined = new ManualResetEventSlim();
            // The client is built and connected on a pool thread, and this waits for that task;
            // the room join itself is awaited below through joined.
            Task.Run(() =>
            {
                client = new XMPPClient(new XMPPClient.Config { host = settings.chathost, port = settings.chatport, username = user, password = "pw", resource = settings.resource });
                // Only messages from the server user are kept, each parsed as JSON.
                client.receivedMessageCallback = (c, m, from, t) => { if (from == settings.serveruser) inbox.Enqueue(JsonMapper.ToObject(m)); };
                client.connectCallback = c =>
                {
                    XMPPRoom room = new XMPPRoom(new XMPPRoom.Config { roomname = roomname, roomserver = settings.roomserver });
                    room.joinCallback = (r, a, ro) => joined.Set();
                    room.leaveCallback = r => { };
                    room.join(c);
                };
                client.connect();
            }).Wait();
            // Then it waits until the room join has answered and the server has logged the user
            // in.
            Assert.True(Until(() => joined.IsSet));
            SeenIn(roomname, user);
        }

        public static string Post(string path, string form)
        {
            // Blocks on the POST and returns the response body; each call uses its own HttpClient.
            using (HttpClient http = new HttpClient())
                return http.PostAsync(settings.weburl + path, new StringContent(form, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>The next message with this action (earlier others are kept aside).</summary>
        public JsonData Next(string action)
        {
            JsonData found = null;
            Assert.True(Until(() =>
            {
                JsonData m;
                while (inbox.TryDequeue(out m)) seen.Add(m);
                // seen keeps arrival order, so the earliest matching message is returned.
                found = seen.FirstOrDefault(x => (string)x["action"] == action);
                return found != null;
            }), user + " got no " + action);
            // Only the returned message is removed, and the others stay for later Next calls.
            seen.Remove(found);
            return found;
        }

        public void Send(string json)
        {
            client.sendMessage(settings.serveruser, json);
        }

        /// <summary>Places the card on a free spot of the watching board, with the tile's first flag spot.</summary>
        public RecordData Place(JsonData card, TilesMgr board)
        {
            // Waits until the watching client shows back tiles and has received the same tile
            // index as the card (curTileIndex, or tileIndex in a start message), so the spot
            // chosen below belongs to the current round.
            Assert.True(Until(() => BackTiles > 0 && NetManager.Instance().netRecvMsg.GetNetRecvTileIndex() == (int)card[card.ContainsKey("curTileIndex") ? "curTileIndex" : "tileIndex"]));
            // The first back tile is the same spot that PlaceOwnTile and the tests' clicks use.
            BackTileController spot = board.GetBackTileList()[0].GetComponent<BackTileController>();
            int tileID = Turn(card).tile;
            RecordData r = new RecordData { userid = user, tileID = tileID, indexX = spot.GetIndexX(), indexY = spot.GetIndexY() };
            // Takes the first rotation from 0 to 3 that fits; First throws if none does.
            r.direct = Enumerable.Range(0, 4).First(d => Fits(board, tileID, r.indexX, r.indexY, d));
            // Takes the first flag position listed for this tile kind.
            r.seq = GameData.Instance().tileInfoMgr.flagPosInfoList.First(f => f.tileID == tileID).sequence;
            // The record is serialised and given msgType and action, the shape the server relays
            // as GameRoundPrepareEnd.
            JsonData msg = JsonMapper.ToObject(JsonMapper.ToJson(r));
            msg["msgType"] = (int)MsgType.gameCtrl;
            msg["action"] = "GameRoundPrepareEnd";
            Send(msg.ToJson());
            return r;
        }
    }

    /// <summary>Whether the tile turned to direct meets each neighbour with an edge it may touch.</summary>
    static bool Fits(TilesMgr board, int tileID, int x, int y, int direct)
    {
        for (int side = 0; side < 4; side++)
        {
            // Side 0 is x-1, side 1 is y-1, side 2 is x+1 and side 3 is y+1.
            TileController t = board.GetTile(x + (side == 0 ? -1 : side == 2 ? 1 : 0), y + (side == 1 ? -1 : side == 3 ? 1 : 0));
            List<int> edges = new List<int>();
            // An empty neighbour places no constraint on the tile.
            if (t == null) continue;
            // The neighbour's edge that faces the new tile is (side+2)%4, adjusted for the
            // neighbour's rotation; the call fills edges with the sides of the new tile that may
            // meet it.
            GameData.Instance().tileInfoMgr.GetTileEdgeList(t.GetTileID(), board.ModifyEdgeByDirect((side + 2) % 4, t.GetDirect()), tileID, ref edges);
            // This is the new tile's side before turning: side 2 with direct 1 gives (2+4-1)%4 =
            // 1, and that side must be in the allowed list.
            if (!edges.Contains((side + 4 - direct) % 4)) return false;
        }
        return true;
    }

    /// <summary>Whose round and which tile: a round card, or the game's state (start, recovery).</summary>
    static (string user, int tile) Turn(JsonData m)
    {
        // Round cards carry curUserid and curTileID, while other messages carry userid and tileID.
        return m.ContainsKey("curUserid") ? ((string)m["curUserid"], (int)m["curTileID"]) : ((string)m["userid"], (int)m["tileID"]);
    }

    Bot AddBot(string user, string room, bool watch = false)
    {
        Bot b = new Bot(user, room, watch);
        bots.Add(b);
        return b;
    }

    void StartOnline(string user, string room, bool watch)
    {
        NetManager.Instance().StartOnline(user, "pw", room, watch);
        // Returns only after the server has logged the user in the room.
        SeenIn(room, user);
    }

    static string ServerTail()
    {
        // The last six log lines, used in failure messages.
        lock (serverLog) return string.Join(" | ", serverLog.Skip(Math.Max(0, serverLog.Count - 6)));
    }

    /// <summary>Until the game server has seen the user come into the room.</summary>
    static void SeenIn(string room, string user)
    {
        // The server logs "room: user in" when a user joins.
        Assert.True(Until(() => { lock (serverLog) return serverLog.Contains(room + ": " + user + " in"); }));
    }

    static void AssertTileOnBoard(RecordData r)
    {
        TileController tc = Board.GetTile(r.indexX, r.indexY);
        Assert.NotNull(tc);
        // Tile ID, rotation and flag sequence are compared together as one array.
        Assert.Equal(new[] { r.tileID, r.direct, r.seq }, new[] { tc.GetTileID(), tc.GetDirect(), tc.GetPlacedFlagDataSequence() });
    }

    /// <summary>The acting client places on the first free spot (and the first flag spot) and presses OK.</summary>
    void PlaceOwnTile()
    {
        // Clicks the first back tile; a set NewTile shows that the client accepted the click.
        Vector3 p = Board.GetBackTileList()[0].transform.position;
        shell.Click(p.x, p.y);
        Assert.NotNull(Board.NewTile);
        shell.Send("Canvas/GameBottom", "OnClick_OK", null);
        shell.Wait(0.5f);
        FlagBorderController[] borders = UnityEngine.Object.FindObjectsOfType<FlagBorderController>();
        // There is a flag step only when flag borders exist.
        if (borders.Length > 0)
        {
            Vector3 f = borders[0].transform.position;
            shell.Click(f.x, f.y);
            shell.Send("Canvas/GameBottom", "OnClick_OK", null);
            shell.Wait(0.5f);
        }
    }

    [Fact]
    public void NetGame_TwoPlayersPlayRounds_BoardsAgree()
    {
        string me = U("n"), room = U("r");
        StartOnline(me, room, false);
        Bot other = AddBot(U("o"), room);

        // Waits until the game has started on this client.
        Assert.True(Until(() => BackTiles > 0));
        Assert.Equal(RunMode.Net, GameData.Instance().runMode);
        Assert.Equal(room, Text("Canvas/GameTop/ImageBg/Title"));
        Assert.Equal(me, Text("Canvas/GameTop/ImageBg/Player/PlayerInfo0/TextName"));
        Assert.Equal(other.user, Text("Canvas/GameTop/ImageBg/Player/PlayerInfo1/TextName"));
        // The bot's GameStart names whose round it is and which tile is in play.
        JsonData card = other.Next("GameStart");
        (string cur, int tileID) = Turn(card);

        for (int round = 0; round < 4; round++)
        {
            // The tiles left drop by one per round from 70; the failure message carries the board
            // state, the last engine exception and the tail of the server log.
            Assert.True(Until(() => BackTiles > 0 && Text("Canvas/GameBottom/TileLeftCount") == (70 - round).ToString()),
                "round " + round + " tile " + tileID + " back tiles " + BackTiles + " left " + Text("Canvas/GameBottom/TileLeftCount") + " " + Engine.LastException + " " + ServerTail());
            // Seat 0 is this client and seat 1 is the bot.
            Assert.True(Active("Canvas/GameTop/ImageBg/Player/PlayerInfo" + (cur == me ? 0 : 1) + "/ImageSelect"));
            if (cur == me)
            {
                Assert.True(GameData.Instance().netControllClickable);
                PlaceOwnTile();
                // The server relays this client's record to the bot.
                RecordData relayed = JsonMapper.ToObject<RecordData>(other.Next("GameRoundPrepareEnd").ToJson());
                Assert.Equal(me, relayed.userid);
                Assert.Equal(tileID, relayed.tileID);
                // NewTile clears once the round is done.
                Assert.True(Until(() => Board.NewTile == null));
                AssertTileOnBoard(relayed);
            }
            else
            {
                // the other's round: this board stays locked
                Assert.False(GameData.Instance().netControllClickable);
                Assert.True(Active("Canvas/HintBG"));
                Vector3 p = Board.GetBackTileList()[0].transform.position;
                // A click during the other player's round places nothing.
                shell.Click(p.x, p.y);
                Assert.Null(Board.NewTile);

                RecordData r = other.Place(card, Board);
                other.Next("GameRoundPrepareEnd");
                Assert.True(Until(() => Board.GetTile(r.indexX, r.indexY) != null));
                AssertTileOnBoard(r);
            }
            // The card for the next round.
            card = other.Next("GameRoundCard");
            (cur, tileID) = Turn(card);
        }
        // The start tile plus the four placed tiles.
        Assert.Equal(5, UnityEngine.Object.FindObjectsOfType<TileController>().Length);
        // The flags left shown at the bottom match the player's flag count at the top.
        Assert.Equal(Text("Canvas/GameBottom/FlagLeftCount").Split('/')[0], Text("Canvas/GameTop/ImageBg/Player/PlayerInfo0/TextFlagNum"));

        // the other player's info comes from GetUserInfoService, then from memory
        shell.Send("Canvas/GameTop", "OnClick_PlayerInfo", "1");
        Assert.True(Until(() => Active("Canvas/PlayerInfo")));
        PlayerInfoDlg info = HostShell.Lookup("Canvas/PlayerInfo").GetComponent<PlayerInfoDlg>();
        // defaultUserData holds the clicked player's id.
        Assert.Equal(other.user, PlayerInfoDlg.defaultUserData.userid);
        // For this new user the dialog shows Lv.1 and 0%.
        Assert.Contains("Lv.1", info.GetComponentsInChildren<Text>().Select(t => t.text));
        Assert.Contains("0%", info.GetComponentsInChildren<Text>().Select(t => t.text));
    }

    [Fact]
    public void Watch_RunningGame_ReplaysAndFollows_ThenPlayerComesBack()
    {
        string me = U("w"), room = U("r");
        // Passing true joins as a watcher.
        StartOnline(me, room, true);
        Bot p1 = AddBot(U("p"), room), p2 = AddBot(U("q"), room);
        JsonData card = p1.Next("GameStart");
        Assert.True(Until(() => BackTiles > 0));
        Assert.Equal(RunMode.Watch, GameData.Instance().runMode);
        Assert.True(Active("Canvas/Watch"));

        List<RecordData> records = new List<RecordData>();
        for (int round = 0; round < 3; round++)
        {
            // The bot that the card names plays the round.
            Bot actor = Turn(card).user == p1.user ? p1 : p2;
            Assert.True(Until(() => BackTiles > 0 && Text("Canvas/GameBottom/TileLeftCount") == (70 - round).ToString()),
                "round " + round + " tile " + Turn(card).tile + " back tiles " + BackTiles + " left " + Text("Canvas/GameBottom/TileLeftCount") + " " + Engine.LastException + " " + ServerTail());
            Assert.True(Active("Canvas/GameTop/ImageBg/Player/PlayerInfo" + (actor == p1 ? 0 : 1) + "/ImageSelect"));
            Vector3 p = Board.GetBackTileList()[0].transform.position;
            // A watcher's click places nothing.
            shell.Click(p.x, p.y);
            Assert.Null(Board.NewTile);
            records.Add(actor.Place(card, Board));
            Assert.True(Until(() => Board.GetTile(records[round].indexX, records[round].indexY) != null));
            // Both bots receive the relayed record and the next card; both queues are drained each
            // round, so later Next calls find no stale messages.
            p1.Next("GameRoundPrepareEnd");
            p2.Next("GameRoundPrepareEnd");
            card = p1.Next("GameRoundCard");
            p2.Next("GameRoundCard");
        }

        // offline marks: a player drops out and comes back
        p2.client.disConnect();
        // Dropping the connection shows the offline mark.
        Assert.True(Until(() => Active("Canvas/GameTop/ImageBg/Player/PlayerInfo1/TextOffLine")));
        // p2 is removed from bots before it is replaced, so Dispose disconnects only the new
        // client.
        bots.Remove(p2);
        // The same user rejoins, which clears the mark.
        p2 = AddBot(p2.user, room);
        Assert.True(Until(() => !Active("Canvas/GameTop/ImageBg/Player/PlayerInfo1/TextOffLine")));

        // Return leaves the room; watching again replays the records
        shell.Send("Canvas/GameTop", "OnClick_Return", null);
        Assert.True(Until(() => SceneManager.GetActiveScene().name == "Hall"));
        // Return leaves the chat room.
        Assert.Null(NetManager.Instance().room);
        StartOnline(me, room, true);
        Assert.True(Until(() => BackTiles > 0));
        records.ForEach(AssertTileOnBoard);
        // Replaying the three records sets the received tile index to 3.
        Assert.Equal(3, NetManager.Instance().netRecvMsg.GetNetRecvTileIndex());

        // a player who comes back gets the game: records replayed, its round goes on
        Bot actorNow = Turn(card).user == p1.user ? p1 : p2;
        Bot waiting = actorNow == p1 ? p2 : p1;
        // The player whose round it is leaves; a reset engine and a new host then act as that
        // player's restarted client.
        actorNow.client.disConnect();
        bots.Remove(actorNow);
        Engine.Reset();
        new HostShell(TextWriter.Null);
        StartOnline(actorNow.user, room, false);
        // The client recovers with its own round open.
        Assert.True(Until(() => BackTiles > 0 && GameData.Instance().netControllClickable));
        Assert.Equal(RunMode.Net, GameData.Instance().runMode);
        records.ForEach(AssertTileOnBoard);
        PlaceOwnTile();
        // The waiting bot receives the record from the returning player.
        Assert.Equal(actorNow.user, (string)waiting.Next("GameRoundPrepareEnd")["userid"]);
    }

    [Fact]
    public void Drop_ChatServerRestart_RejoinsAndRecoversTheGame()
    {
        string me = U("d"), room = U("r");
        StartOnline(me, room, false);
        Bot other = AddBot(U("o"), room);
        JsonData card = other.Next("GameStart");
        Assert.True(Until(() => BackTiles > 0));
        List<RecordData> records = new List<RecordData>();
        for (int round = 0; round < 2; round++)
        {
            if (Turn(card).user == me)
            {
                PlaceOwnTile();
                records.Add(JsonMapper.ToObject<RecordData>(other.Next("GameRoundPrepareEnd").ToJson()));
            }
            else
            {
                records.Add(other.Place(card, Board));
                other.Next("GameRoundPrepareEnd");
            }
            card = other.Next("GameRoundCard");
        }
        Assert.True(Until(() => records.All(r => Board.GetTile(r.indexX, r.indexY) != null)));

        TilesMgr before = Board;
        // The chat server is killed and restarted, and the client has to reconnect by itself.
        ProsodyFixture.Kill();
        ProsodyFixture.Start();
        // A new TilesMgr shows that the Game scene was reloaded; 40 seconds allow for the restart.
        Assert.True(Until(() => Board != null && Board != before && BackTiles > 0, 40));
        records.ForEach(AssertTileOnBoard);
        // Input is unlocked only when the round belongs to this client.
        Assert.Equal(Turn(card).user == me, GameData.Instance().netControllClickable);
    }

    /// <summary>Loads the Game scene in the mode with the given records and recovery round.</summary>
    static void Recover(RunMode mode, List<RecordData> records, string curUser, int curIndex, int curTile)
    {
        Engine.Reset();
        new HostShell(TextWriter.Null);
        // The recovery state is placed in userData before the scene loads and reads it.
        UserData u = NetManager.Instance().userData;
        u.userid = "me";
        u.roomMemberDataList = new List<RoomMemberData> { new RoomMemberData { userid = "me" }, new RoomMemberData { userid = "you" } };
        u.recordDataList = records;
        u.recoverCurUserid = curUser;
        u.recoverCurTileIndex = curIndex;
        u.recoverCurTileID = curTile;
        GameData.Instance().runMode = mode;
        Scenes.Load("Game");
        // A condition that never holds just runs 0.2 seconds of frames and returns false.
        Until(() => false, 0.2);
    }

    [Fact]
    public void Recovery_Branches()
    {
        // a record with no matching back tile stops the replay; the round still goes on
        RecordData far = new RecordData { userid = "you", tileID = 0, indexX = 5, indexY = 5, seq = -1 };
        // The second record is this client's tile at 1,0.
        Recover(RunMode.Net, new List<RecordData> { far, new RecordData { userid = "me", tileID = 0, indexX = 1, indexY = 0, seq = -1 } }, "me", 2, 6);
        // Only the start tile is on the board: the replay stopped at the first record, so the
        // second was not placed either.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<TileController>());
        Assert.True(GameData.Instance().netControllClickable);
        Assert.Equal("68", Text("Canvas/GameBottom/TileLeftCount"));

        // a recovery round of another player keeps the board locked
        Recover(RunMode.Net, new List<RecordData>(), "you", 0, 6);
        Assert.False(GameData.Instance().netControllClickable);
        Assert.True(Active("Canvas/HintBG"));

        // the deck is done: only a playing client reports the game's end
        string me = U("e");
        // A real online session under this user, so the server can log GameEnd from it.
        StartOnline(me, U("r"), false);
        foreach (RunMode mode in new[] { RunMode.Watch, RunMode.Net })
        {
            // Cleared so that each mode's check sees only its own messages.
            lock (serverLog) serverLog.Clear();
            // Index 71 with tile -1 means the deck is done.
            Recover(mode, new List<RecordData>(), "you", 71, -1);
            // Waits two seconds for the report, which only Net mode is expected to send.
            bool sent = Until(() => { lock (serverLog) return serverLog.Contains("from " + me + ": GameEnd"); }, 2);
            Assert.Equal(mode == RunMode.Net, sent);
        }
    }
}
