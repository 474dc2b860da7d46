// The start of the client, in place of the Unity player (which can't be had here): sets the
// project up, loads 00_Login and runs the frames with the console as screen and input.
using System;
using System.IO;
using UnityEngine;

namespace Renredor.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string settings = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "cliente.json");
            Game.Setup(ClientSettings.Load(settings));
            Host.Start("00_Login");
            Console.WriteLine("Type show to see the screen; help lists the commands.");
            HostConsole.Run(Console.In, Console.Out);
            return 0;
        }
    }
}
