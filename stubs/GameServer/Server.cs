// Stand-in for the game's server (a game's server is not rebuilt): logs in to the chat server as
// the server user, sees each game room's occupants (it joins the room), deals when a room has its
// player count, relays placements, deals the next card, answers recovery requests, ranks the game
// and keeps each user's counts; serves the web requests (GetUserInfoService, CanJoinService) on
// loopback. Users and counts live in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using LitJson;
using XMPP;
using XMPP.protocol.client;

namespace GameServer
{
    public class Server
    {
        readonly object sync = new object();
        readonly NetManager.Settings settings;
        readonly int playerCount;
        readonly string password;
        readonly Random random = new Random();
        readonly Dictionary<string, UserData> users = new Dictionary<string, UserData>();
        readonly Dictionary<string, GameRoom> rooms = new Dictionary<string, GameRoom>();
        int nextRoomId = 1;
        HttpListener http;
        XMPPClient client;

        public Action<string> log = Console.WriteLine;

        public Server(NetManager.Settings settings, int playerCount, string password)
        {
            this.settings = settings;
            this.playerCount = playerCount;
            this.password = password;
        }

        /// <summary>
        /// Set once the server is logged in to the chat server.
        /// </summary>
        public readonly ManualResetEventSlim connected = new ManualResetEventSlim();

        public void Start()
        {
            http = new HttpListener();
            http.Prefixes.Add(settings.weburl.TrimEnd('/') + "/");
            http.Start();
            new Thread(HttpLoop) { IsBackground = true }.Start();

            XMPPClient.Config config = new XMPPClient.Config();
            config.host = settings.chathost;
            config.port = settings.chatport;
            config.username = settings.serveruser;
            config.password = password;
            config.resource = settings.resource;
            client = new XMPPClient(config);
            client.connectCallback = OnConnect;
            client.disConnectCallback = OnDisConnect;
            client.reConnectingCallback = c => log("chat reconnecting");
            client.receivedMessageCallback = OnMessage;
            XmppClientConnection conn = (XmppClientConnection)typeof(XMPPClient)
                .GetField("mConn", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            conn.OnPresence += OnPresence;
            client.connect();
        }

        //the chat server went away (e.g. shut down): log in again
        void OnDisConnect(XMPPClient c, XMPPClient.DisConnType type)
        {
            log("chat disconnected: " + type);
            if (type != XMPPClient.DisConnType.UserDisConnect)
            {
                new Thread(() => { Thread.Sleep(1000); c.connect(); }) { IsBackground = true }.Start();
            }
        }

        public void Stop()
        {
            http.Stop();
            client.disConnect();
        }

        //------------------------------------------------------------------ web
        void HttpLoop()
        {
            while (http.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = http.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => HandleHttp(ctx));
            }
        }

        void HandleHttp(HttpListenerContext ctx)
        {
            JsonData reply = new JsonData();
            try
            {
                NameValueCollection form = ReadForm(ctx.Request);
                string path = ctx.Request.Url.AbsolutePath;
                log("web " + path + " userid=" + form["userid"]);
                lock (sync)
                {
                    switch (path)
                    {
                        case "/GetUserInfoService":
                            reply["data"] = UserJson(GetUser(form["userid"]));
                            break;
                        case "/CanJoinService":
                            reply["data"] = CanJoin(form["userid"], form["roomname"], form["watch"] == "1");
                            break;
                        default:
                            throw new ArgumentException("no service " + path);
                    }
                }
                reply["result"] = (int)WebResult.Success;
            }
            catch (Exception e)
            {
                log("web error: " + e.Message);
                reply = new JsonData();
                reply["result"] = (int)WebResult.Failed;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply.ToJson());
            ctx.Response.ContentType = "application/json";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        //url-encoded or multipart form
        static NameValueCollection ReadForm(HttpListenerRequest request)
        {
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            string type = request.ContentType ?? string.Empty;
            NameValueCollection form = new NameValueCollection();
            int b = type.IndexOf("boundary=");
            if (b < 0)
            {
                form.Add(System.Web.HttpUtility.ParseQueryString(body));
                return form;
            }
            string boundary = "--" + type.Substring(b + 9).Trim('"');
            foreach (string part in body.Split(boundary))
            {
                int n = part.IndexOf("name=\"");
                int sep = part.IndexOf("\r\n\r\n");
                if (n < 0 || sep < 0)
                {
                    continue;
                }
                string name = part.Substring(n + 6, part.IndexOf('"', n + 6) - n - 6);
                form.Add(name, part.Substring(sep + 4).TrimEnd('\r', '\n'));
            }
            return form;
        }

        UserData GetUser(string userid)
        {
            if (string.IsNullOrEmpty(userid))
            {
                throw new ArgumentException("no userid");
            }
            userid = userid.ToLower();
            UserData u;
            if (!users.TryGetValue(userid, out u))
            {
                u = new UserData();
                u.userid = userid;
                u.username = userid;
                u.nickname = userid;
                u.level = 1;
                users[userid] = u;
            }
            return u;
        }

        static JsonData UserJson(UserData u)
        {
            JsonData d = new JsonData();
            d["userid"] = u.userid;
            d["username"] = u.username;
            d["nickname"] = u.nickname;
            d["avatarurl"] = u.avatarurl;
            d["level"] = u.level;
            d["win_game_num"] = u.win_game_num;
            d["lose_game_num"] = u.lose_game_num;
            d["leave_game_num"] = u.leave_game_num;
            return d;
        }

        JsonData CanJoin(string userid, string roomname, bool watch)
        {
            GetUser(userid);
            userid = userid.ToLower();
            roomname = roomname.ToLower();
            GameRoom room;
            if (!rooms.TryGetValue(roomname, out room))
            {
                room = new GameRoom();
                room.roomid = nextRoomId++;
                room.roomname = roomname;
                room.limitNum = playerCount;
                rooms[roomname] = room;
                if (client.isconnected)
                {
                    JoinMuc(room);
                }
            }
            if (watch)
            {
                room.watchers.Add(userid);
            }
            else
            {
                room.watchers.Remove(userid);
            }
            return RoomJson(room);
        }

        static JsonData RoomJson(GameRoom room)
        {
            JsonData d = new JsonData();
            d["roomid"] = room.roomid;
            d["roomname"] = room.roomname;
            d["roomTitle"] = room.roomname;
            d["limitNum"] = room.limitNum;
            return d;
        }

        //------------------------------------------------------------------ chat
        void OnConnect(XMPPClient c)
        {
            log("chat connected as " + settings.serveruser);
            lock (sync)
            {
                foreach (GameRoom room in rooms.Values)
                {
                    //the room's presences come again on joining
                    room.present.Clear();
                    room.stateSent.Clear();
                    JoinMuc(room);
                }
            }
            connected.Set();
        }

        void JoinMuc(GameRoom room)
        {
            if (room.muc == null)
            {
                XMPPRoom.Config config = new XMPPRoom.Config();
                config.roomname = room.roomname;
                config.roomserver = settings.roomserver;
                room.muc = new XMPPRoom(config);
                room.muc.leaveCallback = r => log(r.config.roomname + ": left");
            }
            room.muc.join(client);
        }

        void OnPresence(object sender, Presence pres)
        {
            if (pres.From == null || pres.From.Server != settings.roomserver)
            {
                return;
            }
            string userid = pres.From.Resource;
            lock (sync)
            {
                GameRoom room;
                if (userid == null || userid == settings.serveruser || !rooms.TryGetValue(pres.From.User, out room))
                {
                    return;
                }
                if (pres.Type == PresenceType.available)
                {
                    Arrive(room, userid);
                }
                else if (pres.Type == PresenceType.unavailable)
                {
                    Leave(room, userid);
                }
            }
        }

        void Arrive(GameRoom room, string userid)
        {
            if (!room.present.Add(userid))
            {
                return;
            }
            log(room.roomname + ": " + userid + " in");
            if (room.playing)
            {
                if (room.IsPlayer(userid))
                {
                    SendOthers(room, userid, MemberMsg("RefreshMemberRejoin", userid));
                }
                return;
            }
            if (room.ended || room.watchers.Contains(userid) || room.IsPlayer(userid) || room.players.Count >= room.limitNum)
            {
                return;
            }
            room.players.Add(userid);
            if (room.players.Count == room.limitNum)
            {
                room.Deal(random);
                log(room.roomname + ": dealt, " + room.deck.Count + " cards");
                foreach (string u in room.present)
                {
                    SendState(room, u, "GameStart");
                }
            }
        }

        void Leave(GameRoom room, string userid)
        {
            if (!room.present.Remove(userid))
            {
                return;
            }
            log(room.roomname + ": " + userid + " out");
            room.stateSent.Remove(userid);
            if (room.playing)
            {
                if (room.IsPlayer(userid))
                {
                    SendOthers(room, userid, MemberMsg("RefreshMemberOffLine", userid));
                }
                return;
            }
            if (!room.ended)
            {
                room.players.Remove(userid);
            }
            if (room.present.Count == 0)
            {
                room.Reset();
            }
        }

        void OnMessage(XMPPClient c, string message, string username, XMPPClient.MessageType type)
        {
            if (message == null || username == null)
            {
                return;
            }
            try
            {
                JsonData msg = JsonMapper.ToObject(message);
                string action = (string)msg["action"];
                log("from " + username + ": " + action);
                lock (sync)
                {
                    GameRoom room = RoomOf(username);
                    if (room == null)
                    {
                        return;
                    }
                    switch (action)
                    {
                        case "RequestRecover":
                            if (room.playing && !room.stateSent.Contains(username))
                            {
                                SendState(room, username, "RequestRecover");
                            }
                            break;
                        case "GameRoundPrepareEnd":
                            OnPlace(room, JsonMapper.ToObject<RecordData>(message), username);
                            break;
                        case "GameEnd":
                            OnGameEnd(room, JsonMapper.ToObject<MsgGameEnd>(message), username);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                log("bad message from " + username + ": " + e.Message);
            }
        }

        GameRoom RoomOf(string userid)
        {
            foreach (GameRoom room in rooms.Values)
            {
                if (room.present.Contains(userid))
                {
                    return room;
                }
            }
            //a message that came before the user's presence
            foreach (GameRoom room in rooms.Values)
            {
                if (room.IsPlayer(userid) || room.watchers.Contains(userid))
                {
                    return room;
                }
            }
            return null;
        }

        void OnPlace(GameRoom room, RecordData record, string userid)
        {
            record.userid = userid;
            if (!room.Place(record))
            {
                log(room.roomname + ": placement refused from " + userid);
                return;
            }
            JsonData relay = JsonMapper.ToObject(JsonMapper.ToJson(record));
            relay["msgType"] = (int)MsgType.gameCtrl;
            relay["action"] = "GameRoundPrepareEnd";
            SendAll(room, relay.ToJson());

            JsonData card = new JsonData();
            card["msgType"] = (int)MsgType.gameCtrl;
            card["action"] = "GameRoundCard";
            card["userid"] = room.curUserid;
            card["tileIndex"] = room.curTileIndex;
            card["tileID"] = room.curTileID;
            SendAll(room, card.ToJson());
        }

        void OnGameEnd(GameRoom room, MsgGameEnd report, string userid)
        {
            if (!room.playing || room.curTileID != -1 || !room.IsPlayer(userid))
            {
                return;
            }
            MsgGameEnd result = room.Rank(report);
            List<string> winners = new List<string>(result.winner.Split(','));
            foreach (string p in room.players)
            {
                UserData u = GetUser(p);
                if (!room.present.Contains(p))
                {
                    u.leave_game_num++;
                }
                else if (winners.Contains(p))
                {
                    u.win_game_num++;
                }
                else
                {
                    u.lose_game_num++;
                }
            }
            log(room.roomname + ": game end, winner " + result.winner);
            SendAll(room, JsonMapper.ToJson(result));
        }

        static string MemberMsg(string action, string userid)
        {
            JsonData d = new JsonData();
            d["msgType"] = (int)MsgType.gameCtrl;
            d["action"] = action;
            d["userid"] = userid;
            return d.ToJson();
        }

        //the game: room, seats, records and the current round
        void SendState(GameRoom room, string userid, string action)
        {
            JsonData d = new JsonData();
            d["msgType"] = (int)MsgType.gameCtrl;
            d["action"] = action;
            d["room"] = RoomJson(room);
            d["countdown"] = settings.countdown;
            JsonData members = new JsonData();
            members.SetJsonType(JsonType.Array);
            foreach (string p in room.players)
            {
                UserData u = GetUser(p);
                JsonData m = new JsonData();
                m["userid"] = u.userid;
                m["nickName"] = u.nickname;
                m["avatarurl"] = u.avatarurl;
                m["level"] = u.level;
                m["offLine"] = !room.present.Contains(p);
                members.Add(m);
            }
            d["members"] = members;
            d["records"] = JsonMapper.ToObject(JsonMapper.ToJson(room.records));
            d["curUserid"] = room.curUserid;
            d["curTileIndex"] = room.curTileIndex;
            d["curTileID"] = room.curTileID;
            room.stateSent.Add(userid);
            Send(userid, d.ToJson());
        }

        void SendAll(GameRoom room, string text)
        {
            SendOthers(room, null, text);
        }

        void SendOthers(GameRoom room, string except, string text)
        {
            foreach (string u in room.present)
            {
                if (u != except)
                {
                    Send(u, text);
                }
            }
        }

        void Send(string userid, string text)
        {
            client.sendMessage(userid, text);
        }
    }
}
