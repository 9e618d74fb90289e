// Part of the plain stand-in for the Unity engine: preferences kept in a file under the persistent data path.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, int> values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        private static Dictionary<string, int> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, int>();
                    if (File.Exists(FilePath))
                    {
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            // A stub-only format: key, tab, value per line, split at the last tab.
                            int tab = line.LastIndexOf('\t');
                            if (tab > 0 && int.TryParse(line.Substring(tab + 1), out int value))
                            {
                                values[line.Substring(0, tab)] = value;
                            }
                        }
                    }
                }
                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out int value) ? value : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = value;

        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, int> pair in Values)
            {
                lines.Add($"{pair.Key}\t{pair.Value}");
            }
            File.WriteAllLines(FilePath, lines);
        }

        /// <summary>
        /// Not in Unity: drops unsaved values; the next access rereads the file.
        /// </summary>
        internal static void Unload() => values = null;
    }
}
