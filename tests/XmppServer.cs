using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

/// <summary>
/// The chat server the chat tests run against: the project's prosody (prosody/start.sh, port 15222),
/// started if it is not up yet. Tests that need prosody join the "prosody" collection, so they do
/// not run beside the test that restarts it.
/// </summary>
public class ProsodyFixture
{
    public const int Port = 15222;
    const string PidFile = "/tmp/carc-prosody-15222/prosody.pid";

    public ProsodyFixture()
    {
        Start();
    }

    public static bool Up()
    {
        try
        {
            using (TcpClient tcp = new TcpClient()) tcp.Connect("127.0.0.1", Port);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    public static void Start()
    {
        string dir = AppContext.BaseDirectory;
        while (dir != null && !File.Exists(Path.Combine(dir, "prosody/start.sh"))) dir = Path.GetDirectoryName(dir);
        if (dir != null) Process.Start("bash", Path.Combine(dir, "prosody/start.sh")).WaitForExit();
        if (!Up()) throw new InvalidOperationException("prosody is not reachable on 127.0.0.1:" + Port + "; install it (apt-get install prosody prosody-modules) and run: bash prosody/start.sh");
    }

    /// <summary>The server goes away at once, as in a crash: no stream is closed.</summary>
    public static void Kill()
    {
        Process.GetProcessById(int.Parse(File.ReadAllText(PidFile).Trim())).Kill();
        while (Up()) Thread.Sleep(50);
    }
}

[CollectionDefinition("prosody")]
public class ProsodyCollection : ICollectionFixture<ProsodyFixture> { }

/// <summary>
/// A SynchronizationContext pumped by the test's thread, as the engine's frame loop pumps its own:
/// Send queues the callback and waits until Until runs it.
/// </summary>
public class Loop : SynchronizationContext, IDisposable
{
    readonly Queue<Action> queue = new Queue<Action>();
    bool done;

    public override void Send(SendOrPostCallback d, object state)
    {
        ManualResetEventSlim ran = new ManualResetEventSlim();
        bool queued;
        lock (queue)
        {
            queued = !done;
            if (queued) queue.Enqueue(() => { try { d(state); } finally { ran.Set(); } });
            Monitor.Pulse(queue);
        }
        if (queued) ran.Wait(); else d(state);
    }

    public bool Until(Func<bool> condition, double seconds = 10)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > end) return false;
            Action next = null;
            lock (queue)
            {
                if (queue.Count == 0) Monitor.Wait(queue, 50);
                if (queue.Count > 0) next = queue.Dequeue();
            }
            if (next != null) next();
        }
        return true;
    }

    public void Dispose()
    {
        lock (queue) done = true;
        while (queue.Count > 0) queue.Dequeue()();
    }
}
