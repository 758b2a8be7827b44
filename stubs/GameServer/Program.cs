// Stand-in for the game's server: the console program. Reads the game's settings.json (chat
// server, room server, server user, web URL) and runs until stopped.
// Usage: GameServer [--players N] [--password PASSWORD] [--settings PATH]
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string settingsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "settings.json");
            int players = 2;
            string password = "gameserver";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--players":
                        players = int.Parse(args[i + 1]);
                        break;
                    case "--password":
                        password = args[i + 1];
                        break;
                    case "--settings":
                        settingsPath = args[i + 1];
                        break;
                }
            }
            Server server = new Server(NetManager.LoadSettings(settingsPath), players, password);
            server.Start();
            Console.WriteLine("game server: rooms of " + players + " players");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
