// The chat wrapper's example: XMPPClient and XMPPRoom against the project's prosody
// (bash prosody/start.sh, localhost:15222). It prints every callback with the thread it ran on;
// the main thread calls connect() and pumps its SynchronizationContext, as the engine's frame loop does.
//   dotnet run --project XMPP/example [-- SECONDS]
// With SECONDS, user a stays online that long at the end: restart prosody meanwhile to see it reconnect.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using XMPP;
using XMPP.protocol.client;
using XMPP.protocol.x.muc;

class Program
{
    /// <summary>
    /// Callbacks handed to the main thread by Pump.Send, run only while Until pumps.
    /// </summary>
    static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
    /// <summary>
    /// Printed lines that Until has not yet taken.
    /// </summary>
    static readonly List<string> seen = new List<string>();

    class Pump : SynchronizationContext
    {
        /// <summary>
        /// Queues the callback and blocks the calling thread until the main thread runs it inside
        /// Until. It must not be called on the pumping thread, which would then wait on itself;
        /// XMPPRoom's callback runs the delegate directly on the main thread.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            ManualResetEventSlim done = new ManualResetEventSlim();
            queue.Add(() => { d(state); done.Set(); });
            done.Wait();
        }
    }

    static void Print(string line)
    {
        // Locked because Print and Until may run on different threads.
        lock (seen) seen.Add(line);
        Console.WriteLine("[thread " + Environment.CurrentManagedThreadId + "] " + line);
    }

    /// <summary>Pumps callbacks until the line is printed (and takes it), or for SECONDS.</summary>
    static void Until(string line, double seconds = 10)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (DateTime.Now < end)
        {
            // Taking the line removes it, so the same text must be printed again to be seen again;
            // "connect a" is awaited twice, once on the first connect and again after the
            // reconnect.
            lock (seen) if (seen.Remove(line)) return;
            Action next;
            // The 50 ms wait lets the deadline and the seen list be checked again even when
            // nothing arrives.
            if (queue.TryTake(out next, 50)) next();
        }
        // A null line just pumps for the given time and reports nothing.
        if (line != null) Console.WriteLine("  (no \"" + line + "\" in " + seconds + " s)");
    }

    static XMPPClient Client(string name, string password = "pw", string resource = "game")
    {
        XMPPClient c = new XMPPClient(new XMPPClient.Config { host = "localhost", port = 15222, username = name, password = password, resource = resource });
        c.connectCallback = x => Print("connect " + name);
        c.disConnectCallback = (x, type) => Print("dis " + name + " " + type);
        c.reConnectingCallback = x => Print("reconnecting " + name);
        c.receivedMessageCallback = (x, message, from, type) => Print("msg " + name + " " + message + " " + from + " " + type);
        c.connect();
        return c;
    }

    static XMPPRoom Room(XMPPClient c, string name, string server = "conference.localhost")
    {
        XMPPRoom room = new XMPPRoom(new XMPPRoom.Config { roomname = name, roomserver = server });
        string who = c.config.username;
        room.joinCallback = (x, affiliation, role) => Print("join " + who + " " + x.xlRoom + " " + affiliation + " " + role);
        room.joinFailCallback = (x, type, code) => Print("fail " + who + " " + x.xlRoom + " " + type + " " + code);
        room.leaveCallback = x => Print("leave " + who + " " + x.xlRoom);
        room.receivedMessageCallback = (x, nickname, body) => Print("room " + who + " " + x.xlRoom + " " + nickname + " " + body);
        room.join(c);
        return room;
    }

    static void Main(string[] args)
    {
        // Installed before the first client is made, so the main thread's context is Pump from
        // then on.
        SynchronizationContext.SetSynchronizationContext(new Pump());
        Console.WriteLine("main thread " + Environment.CurrentManagedThreadId);
        // Names carry the start time as HHmmss, so each run gets new users and a new room.
        string run = DateTime.Now.ToString("HHmmss"), a = "a" + run, b = "b" + run, r = "room" + run;

        Console.WriteLine("1. connect: new users (registered on the way), an existing user, a wrong password");
        XMPPClient ca = Client(a);
        Until("connect " + a);
        XMPPClient cb = Client(b);
        Until("connect " + b);
        ca.disConnect();
        Until("dis " + a + " UserDisConnect");
        ca = Client(a);
        Until("connect " + a);
        XMPPClient wrong = Client(b, "wrong");
        // A wrong password is expected to end in a disconnect of type RegisterError.
        Until("dis " + b + " RegisterError");
        wrong.disConnect();
        Until("dis " + b + " UserDisConnect");

        Console.WriteLine("2. chat, with the same resource and with a given one");
        ca.sendMessage(b, "hello");
        Until("msg " + b + " hello " + a + " Chat");
        ca.sendMessage(b, "hi", "game");
        Until("msg " + b + " hi " + a + " Chat");

        Console.WriteLine("3. broadcast from admin@localhost");
        XMPPClient admin = Client("admin", "admin", "example");
        Until("connect admin");
        admin.sendBroadcastMessage("news");
        Until("msg " + a + " news admin Chat");
        Until("msg " + b + " news admin Chat");

        Console.WriteLine("4. rooms: join, a groupchat message from a third member, a failed join, leave");
        XMPPRoom ra = Room(ca, r);
        // The first member to join makes the room and is expected as owner and moderator; the
        // second is expected as none and participant.
        Until("join " + a + " " + r + "@conference.localhost owner moderator");
        Room(cb, r);
        Until("join " + b + " " + r + "@conference.localhost none participant");
        // The library's own connection (as another member, e.g. the game server, uses it) says something.
        XmppClientConnection speaker = new XmppClientConnection { Server = "localhost", Port = 15222, Username = "admin", Password = "admin", Resource = "speaker" };
        // The speaker joins only after its roster arrives, and the one-second pump below gives it
        // time to enter before it sends.
        speaker.OnRosterEnd += x => new MucManager(speaker).JoinRoom(r + "@conference.localhost", "admin");
        speaker.Open();
        Until(null, 1);
        speaker.Send(new Message { To = r + "@conference.localhost", Type = MessageType.groupchat, Body = "move" });
        Until("room " + a + " " + r + "@conference.localhost admin move");
        Until("room " + b + " " + r + "@conference.localhost admin move");
        // A join through a different room server; the one-second pump only lets its callback print
        // and checks nothing.
        Room(ca, r, "broadcast.localhost");
        Until(null, 1);
        ra.leave();
        Until("leave " + a + " " + r + "@conference.localhost");

        if (args.Length > 0)
        {
            Console.WriteLine("6. reconnect: restart prosody within " + args[0] + " s");
            // Pumps for the given number of seconds so the client's reconnect callbacks can be
            // watched.
            Until(null, double.Parse(args[0]));
        }

        Console.WriteLine("5. disconnect");
        speaker.Close();
        foreach (XMPPClient c in new[] { ca, cb, admin }) c.disConnect();
        // Gives the disconnect callbacks a second to print before the program exits.
        Until(null, 1);
    }
}
