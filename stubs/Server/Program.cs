// Part of the stand-in for the app's web server: starts it and prints the settings that point the app at it.
using System;
using System.Threading;

namespace Server
{
    public static class Program
    {
        /// <summary>Argument: the port (default 8765). Runs until stopped (Ctrl+C).</summary>
        public static void Main(string[] args)
        {
            using StandInServer server = new StandInServer(args.Length > 0 ? int.Parse(args[0]) : StandInServer.DefaultPort);
            Console.WriteLine($"Stand-in server at {server.Address}. Point the app at it with:");
            foreach ((string name, string value) in StandInServer.Settings(server.Address))
            {
                Console.WriteLine($"export {name}={value}");
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
