// Starts the game server's stand-in (the real server can't be had here) with the settings file
// given as the argument, or servidor.json beside it; runs until "quit" is typed or it is stopped
// (Ctrl+C). With no input (started in the background) it keeps running.
using System;
using System.IO;
using System.Threading;

namespace Renredor.Servidor
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "servidor.json");
            var server = new GameServer(Settings.Load(path));
            server.StartInBackground();
            Console.WriteLine("[server] ready; type quit to stop");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit") { }
            if (line == null) Thread.Sleep(Timeout.Infinite);
            server.Stop();
            return 0;
        }
    }
}
