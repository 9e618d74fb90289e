using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine.StandIn;

namespace Example
{
    /// <summary>
    /// Does Unity's part: builds the scene, then runs frames of fixed length until the app quits or standard input
    /// closes. Each line of standard input is a command (see SceneConsole.Help); the screen is printed whenever
    /// what it shows changes.
    /// </summary>
    public static class Program
    {
        private static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        private static volatile bool inputClosed;

        public static void Main()
        {
            PlayerLoop.Install();
            AppScene scene = AppScene.Build();
            Console.WriteLine(SceneConsole.Help);
            scene.RunFrames(1);

            new Thread(ReadInput) { IsBackground = true }.Start();
            string shown = null;
            while (!PlayerLoop.QuitRequested)
            {
                string view = SceneConsole.Describe(scene);
                if (view != shown)
                {
                    Console.WriteLine(view);
                    shown = view;
                }

                if (lines.TryDequeue(out string line))
                {
                    Console.WriteLine("> " + line);
                    string reply = SceneConsole.Execute(scene, line);
                    if (reply != null)
                    {
                        Console.WriteLine(reply);
                    }
                }
                else if (inputClosed && lines.IsEmpty)
                {
                    break;
                }
                Thread.Sleep((int)(AppScene.FrameTime * 1000));
                scene.RunFrames(1);
            }
            PlayerLoop.Quit();
        }

        /// <summary>Not Console.ReadLine: on some systems it holds the console's lock and stops the main thread's output.</summary>
        private static void ReadInput()
        {
            using StreamReader input = new StreamReader(Console.OpenStandardInput());
            string line;
            while ((line = input.ReadLine()) != null)
            {
                lines.Enqueue(line);
            }
            inputClosed = true;
        }
    }
}
