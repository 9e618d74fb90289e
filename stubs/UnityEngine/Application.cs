// Part of the plain stand-in for the Unity engine: application paths and the quit request.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        private static string dataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "UnityStandIn");

        internal static bool quitRequested;

        /// <summary>The version of the program that runs the app.</summary>
        public static string version { get; } = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "1.0.0";

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
        }

        internal static void SetPersistentDataPath(string path)
        {
            dataPath = path;
            PlayerPrefs.Unload();
        }

        public static void Quit() => quitRequested = true;
    }
}
