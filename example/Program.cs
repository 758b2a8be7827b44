// Host program (stand-in for the Unity player): `Host MODE [ARGS] [--script FILE]` starts a mode
// and runs the typed lines of the script file or stdin; time passes only in the commands (see
// HostShell).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        List<string> rest = new List<string>(args);
        TextReader input = Console.In;
        int i = rest.IndexOf("--script");
        if (i >= 0 && i + 1 < rest.Count)
        {
            input = new StreamReader(rest[i + 1]);
            rest.RemoveRange(i, 2);
        }
        bool echo = input != Console.In || Console.IsInputRedirected;

        HostShell shell = new HostShell(Console.Out);
        try
        {
            shell.Start(rest.ToArray());
        }
        catch (ArgumentException e)
        {
            Console.Error.WriteLine(e.Message + "\nusage: Host ai [NICKNAME] | standalone | hall | net USER PASSWORD ROOM | watch USER PASSWORD ROOM [--script FILE]");
            return 2;
        }
        // in real time the frames go on while no line is typed
        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string l;
            while ((l = input.ReadLine()) != null)
            {
                lines.Add(l);
            }
            lines.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();
        while (!Engine.QuitRequested && !lines.IsCompleted)
        {
            string line;
            if (!lines.TryTake(out line, shell.RealTime ? 0 : Timeout.Infinite))
            {
                shell.Frames(1);
                continue;
            }
            if (echo)
            {
                Console.WriteLine("> " + line);
            }
            if (!shell.Run(line))
            {
                break;
            }
        }
        return 0;
    }
}
