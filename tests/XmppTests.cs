/*
 * Runs XMPPClient and XMPPRoom against a live prosody, with fresh random account and room names in
 * each test. Online connects a client and pumps the Loop until its connect line shows up in the
 * log. Room joins a room, and Speaker opens a separate raw library connection that posts room
 * messages. Every callback appends a line to a shared log: assertions either wait for a line
 * through Saw or Loop.Until, or count matching lines afterwards. Dispose disconnects every client
 * and the speaker, then drains the Loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using XMPP;
using XMPP.protocol.client;
using XMPP.protocol.x.muc;
using Xunit;

/// <summary>
/// The chat wrapper (XMPPClient, XMPPRoom) against the project's prosody. Every callback is logged
/// as a line ("connect a1", "msg b1 hello a1 Chat", "room a1 r1@conference.localhost s1 move"...).
/// </summary>
[Collection("prosody")]
public class XmppTests : IDisposable
{
    /// <summary>
    /// Callbacks handed to this context through Send run only while a test thread is inside Until,
    /// or when Dispose drains it.
    /// </summary>
    readonly Loop loop = new Loop();
    /// <summary>
    /// Written by callbacks and read by Count, so every access holds the lock.
    /// </summary>
    readonly List<string> log = new List<string>();
    readonly List<XMPPClient> clients = new List<XMPPClient>();
    XmppClientConnection speaker;
    /// <summary>
    /// thread is the id of the thread that last called Client; offThread counts log lines added
    /// from any other thread.
    /// </summary>
    int thread, offThread;

    static string U(string prefix)
    {
        // Appends the first six hex digits of a new Guid, so names from earlier runs on the same
        // server do not collide.
        return prefix + Guid.NewGuid().ToString("N").Substring(0, 6);
    }

    void Log(string line)
    {
        lock (log)
        {
            if (Environment.CurrentManagedThreadId != thread) offThread++;
            log.Add(line);
        }
    }

    int Count(Func<string, bool> match)
    {
        // Counts inside the lock, so a callback cannot add a line during the enumeration.
        lock (log) return log.Count(match);
    }

    bool Saw(string line, double seconds = 10)
    {
        // Pumps the loop while waiting, so queued callbacks can log the line; false after the
        // timeout.
        return loop.Until(() => Count(l => l == line) > 0, seconds);
    }

    XMPPClient Client(string name, string password = "pw", string resource = "game")
    {
        XMPPClient c = new XMPPClient(new XMPPClient.Config { host = "localhost", port = ProsodyFixture.Port, username = name, password = password, resource = resource });
        c.connectCallback = x => Log("connect " + name);
        c.disConnectCallback = (x, type) => Log("dis " + name + " " + type);
        c.reConnectingCallback = x => Log("reconnecting " + name);
        c.receivedMessageCallback = (x, message, from, type) => Log("msg " + name + " " + message + " " + from + " " + type);
        clients.Add(c);
        // The context is set on this thread before connect;
        // CallbacksLandOnTheThreadThatCalledConnect asserts the callbacks then run here.
        thread = Environment.CurrentManagedThreadId;
        SynchronizationContext.SetSynchronizationContext(loop);
        c.connect();
        return c;
    }

    XMPPClient Online(string name, string password = "pw", string resource = "game")
    {
        // Counts earlier connect lines first, so a second Online for the same name waits for a new
        // one and not the old one.
        int before = Count(l => l == "connect " + name);
        XMPPClient c = Client(name, password, resource);
        // On failure the whole log goes into the message.
        Assert.True(loop.Until(() => Count(l => l == "connect " + name) > before), "no connect for " + name + ": " + string.Join(", ", log));
        return c;
    }

    XMPPRoom Room(XMPPClient c, string name, string server = "conference.localhost")
    {
        XMPPRoom room = new XMPPRoom(new XMPPRoom.Config { roomname = name, roomserver = server });
        // Captured once so every line from this room names the joining user.
        string who = c.config.username;
        room.joinCallback = (x, affiliation, role) => Log("join " + who + " " + name + " " + affiliation + " " + role);
        room.joinFailCallback = (x, type, code) => Log("fail " + who + " " + name + " " + type + " " + code);
        room.leaveCallback = x => Log("leave " + who + " " + name);
        room.receivedMessageCallback = (x, nickname, body) => Log("room " + who + " " + x.xlRoom + " " + nickname + " " + body);
        room.join(c);
        return room;
    }

    /// <summary>A plain connection of the library that enters the rooms and says things there.</summary>
    string Speaker(params string[] rooms)
    {
        string name = U("s");
        // With RegisterAccount set, the first Open registers; OnRegistered clears the flag and
        // opens again to log in.
        speaker = new XmppClientConnection { Server = "localhost", Port = ProsodyFixture.Port, Username = name, Password = "pw", Resource = "game", RegisterAccount = true };
        // Released once when the roster ends after login, and once for each room presence whose
        // resource is the speaker's nickname; each Wait below consumes one release.
        SemaphoreSlim ready = new SemaphoreSlim(0);
        speaker.OnRegistered += x => { speaker.RegisterAccount = false; speaker.Open(); };
        speaker.OnRosterEnd += x => ready.Release();
        speaker.OnPresence += (x, p) => { if (p.From.Resource == name) ready.Release(); };
        speaker.Open();
        Assert.True(ready.Wait(10000));
        foreach (string room in rooms)
        {
            // The nickname equals name, so the speaker's own presence in the room has resource
            // name and releases ready.
            new MucManager(speaker).JoinRoom(room + "@conference.localhost", name);
            Assert.True(ready.Wait(10000));
        }
        return name;
    }

    void Say(string room, string body)
    {
        // Sends a groupchat message to the room's address on conference.localhost.
        speaker.Send(new Message { To = room + "@conference.localhost", Type = MessageType.groupchat, Body = body });
    }

    public void Dispose()
    {
        // Clients and the speaker close before loop.Dispose, so their final callbacks can still be
        // drained.
        foreach (XMPPClient c in clients) c.disConnect();
        if (speaker != null) speaker.Close();
        loop.Dispose();
    }

    [Fact]
    public void NewUserIsRegisteredOnTheWayThenLogsIn()
    {
        string a = U("a");
        XMPPClient first = Online(a);
        Assert.True(first.isconnected);
        first.disConnect();
        Assert.True(Saw("dis " + a + " UserDisConnect"));
        Assert.True(Online(a).isconnected);
    }

    [Fact]
    public void WrongPasswordGivesRegisterErrorAndSendsNothing()
    {
        string a = U("a"), b = U("b");
        Online(a).disConnect();
        Online(b);
        XMPPClient wrong = Client(a, "wrong");
        // A wrong password for an existing account is reported as RegisterError.
        Assert.True(Saw("dis " + a + " RegisterError"));
        Assert.False(wrong.isconnected);
        // The stream is still open but not logged in: nothing goes out on it.
        wrong.sendMessage(b, "lost");
        wrong.sendBroadcastMessage("lost");
        // Until returning false here means 1.5 s passed with no message and no StreamError line.
        Assert.False(loop.Until(() => Count(l => l.StartsWith("msg ") || l.Contains("StreamError")) > 0, 1.5));
        // The only connect for a is the one from the first Online.
        Assert.Equal(1, Count(l => l == "connect " + a));
    }

    [Fact]
    public void ChatReachesTheOtherClientWithSenderAndType()
    {
        string a = U("a"), b = U("b"), c = U("c");
        XMPPClient ca = Online(a);
        Online(b);
        Online(c, "pw", "other");
        ca.sendMessage(b, "hello");
        // The third argument is the target resource, the "other" that c logged in with.
        ca.sendMessage(c, "hi there", "other");
        Assert.True(Saw("msg " + b + " hello " + a + " Chat"));
        Assert.True(Saw("msg " + c + " hi there " + a + " Chat"));
    }

    [Fact]
    public void BroadcastReachesEveryOnlineUser()
    {
        string a = U("a"), b = U("b");
        Online(a);
        Online(b);
        // The admin account, password "admin", on a random resource, sends the broadcast;
        // receivers log the sender as "admin".
        Online("admin", "admin", U("r")).sendBroadcastMessage("news");
        Assert.True(Saw("msg " + a + " news admin Chat"));
        Assert.True(Saw("msg " + b + " news admin Chat"));
    }

    [Fact]
    public void RoomMembersJoinHearTheRoomAndLeave()
    {
        string a = U("a"), b = U("b"), r = U("r");
        XMPPRoom ra = Room(Online(a), r);
        // The first joiner creates the room and gets owner moderator; a later joiner gets none
        // participant.
        Assert.True(Saw("join " + a + " " + r + " owner moderator"));
        Room(Online(b), r);
        Assert.True(Saw("join " + b + " " + r + " none participant"));
        string s = Speaker(r);
        Say(r, "move");
        Assert.True(Saw("room " + a + " " + r + "@conference.localhost " + s + " move"));
        Assert.True(Saw("room " + b + " " + r + "@conference.localhost " + s + " move"));
        ra.leave();
        Assert.True(Saw("leave " + a + " " + r));
        Say(r, "after");
        Assert.True(Saw("room " + b + " " + r + "@conference.localhost " + s + " after"));
        // Three lines: "move" for a and b, and "after" for b only.
        Assert.Equal(3, Count(l => l.StartsWith("room ")));
        Assert.Equal(0, Count(l => l.StartsWith("msg ")));
    }

    [Fact]
    public void RoomMessagesGoOnlyToTheRoomOfThatNameAndServer()
    {
        string a = U("a"), r1 = U("r"), r2 = U("r");
        XMPPClient ca = Online(a);
        Room(ca, r1, "broadcast.localhost");
        // A room on broadcast.localhost fails with cancel ServiceUnavailable.
        Assert.True(Saw("fail " + a + " " + r1 + " cancel ServiceUnavailable"));
        Room(ca, r1);
        Room(ca, r2);
        Assert.True(Saw("join " + a + " " + r2 + " owner moderator"));
        string s = Speaker(r1, r2);
        Say(r2, "two");
        Say(r1, "one");
        Assert.True(Saw("room " + a + " " + r1 + "@conference.localhost " + s + " one"));
        Assert.True(Saw("room " + a + " " + r2 + "@conference.localhost " + s + " two"));
        // Each message is logged once, for the one room it was said in.
        Assert.Equal(2, Count(l => l.StartsWith("room ")));
    }

    [Fact]
    public void DisConnectGivesUserDisConnectAndNoReconnect()
    {
        string a = U("a");
        XMPPClient ca = Online(a);
        ca.disConnect();
        Assert.True(Saw("dis " + a + " UserDisConnect"));
        // Waits 2 s for a second connect line that must not appear.
        Assert.False(loop.Until(() => Count(l => l == "connect " + a) > 1, 2));
        Assert.False(ca.isconnected || ca.isReconnecting);
    }

    [Fact]
    public void ClientReconnectsWhenTheServerComesBack()
    {
        string a = U("a"), r = U("r");
        Room(Online(a), r);
        Assert.True(Saw("join " + a + " " + r + " owner moderator"));
        // Back within 5 s: connected again, the room rejoined, no reconnecting callback.
        ProsodyFixture.Kill();
        ProsodyFixture.Start();
        // Up to 15 s for the restarted server to accept the second connect.
        Assert.True(loop.Until(() => Count(l => l == "connect " + a) == 2, 15));
        Assert.True(loop.Until(() => Count(l => l.StartsWith("join " + a)) == 2));
        Assert.Equal(0, Count(l => l == "reconnecting " + a));
        // Away over 5 s: the reconnecting callback, the room left; connected again when back.
        ProsodyFixture.Kill();
        Assert.True(Saw("reconnecting " + a, 10));
        // Exactly one leave line for the room during the long outage.
        Assert.Equal(1, Count(l => l == "leave " + a + " " + r));
        ProsodyFixture.Start();
        Assert.True(loop.Until(() => Count(l => l == "connect " + a) == 3, 15));
        // The room is not rejoined after the long outage: the join count stays at 2 for 2 s.
        Assert.False(loop.Until(() => Count(l => l.StartsWith("join " + a)) == 3, 2));
        // No callback during either outage or reconnect ran off the connecting thread.
        Assert.Equal(0, offThread);
    }

    [Fact]
    public void CallbacksLandOnTheThreadThatCalledConnect()
    {
        string a = U("a"), b = U("b");
        XMPPClient ca = Online(a);
        Online(b);
        ca.sendMessage(b, "ping");
        Assert.True(Saw("msg " + b + " ping " + a + " Chat"));
        Assert.Equal(0, offThread);
    }
}
