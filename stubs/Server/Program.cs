// Part of the stand-in for the app's web server: starts it with its options and prints the settings that point the app at it.
using System;
using System.IO;
using System.Threading;

namespace Server
{
    public static class Program
    {
        /// <summary>Arguments: [port (default 8765)] [--refuse] [--uploads FOLDER]. Runs until stopped (Ctrl+C).</summary>
        public static void Main(string[] args)
        {
            int port = StandInServer.DefaultPort;
            bool accept = true;
            string uploads = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--refuse":
                        accept = false;
                        break;
                    case "--uploads":
                        uploads = Path.GetFullPath(args[++i]);
                        break;
                    default:
                        port = int.Parse(args[i]);
                        break;
                }
            }
            using StandInServer server = new StandInServer(port) { AcceptsVersion = accept };
            server.UploadFolder = uploads ?? server.UploadFolder;
            Console.WriteLine($"Stand-in server at {server.Address}; version check: {(accept ? "accepted" : "refused")}; uploads stored under {server.UploadFolder}.");
            Console.WriteLine("Point the app at it with:");
            Console.WriteLine($"export ASSESSMENT_SERVER={server.Address}");
            foreach ((string name, string value) in StandInServer.Settings(server.Address))
            {
                Console.WriteLine($"export {name}={value}");
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
