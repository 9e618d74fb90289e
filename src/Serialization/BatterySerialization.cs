using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BGC.IO;
using LightJson;

namespace Serialization
{
    /// <summary>
    /// The store of saved batteries, one JSON file per name in the data folder's Batteries folder (the file name
    /// is the escaped battery name). GetBattery returns one cached instance per name. Standard batteries are
    /// read-only; the app ships none.
    /// </summary>
    public static class BatterySerialization
    {
        private const string BATTERY_DIRECTORY = "Batteries";
        private const string EXTENSION = ".json";

        private static readonly Dictionary<string, BatteryInfo> loadedBatteries = new Dictionary<string, BatteryInfo>();
        private static string loadedDirectory;

        private static string Directory
        {
            get
            {
                string directory = DataManagement.PathForDataSubDirectory(BATTERY_DIRECTORY);
                if (directory != loadedDirectory)
                {
                    // The data folder moved (e.g. a test folder): forget what was read from the old one.
                    loadedBatteries.Clear();
                    loadedDirectory = directory;
                }

                return directory;
            }
        }

        private static string GetPath(string name) => Path.Combine(Directory, Uri.EscapeDataString(name) + EXTENSION);

        public static BatteryInfo GetBattery(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            string path = GetPath(name);
            if (!loadedBatteries.TryGetValue(name, out BatteryInfo battery) && File.Exists(path))
            {
                battery = new BatteryInfo(JsonReader.Parse(File.ReadAllText(path)), false) { filePath = path };
                loadedBatteries[name] = battery;
            }

            return battery;
        }

        public static IEnumerable<string> GetBatteryNames() =>
            System.IO.Directory.GetFiles(Directory, "*" + EXTENSION)
                .Select(x => Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(x)))
                .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
                .ToList();

        /// <summary>Stores a copy of the battery under its name.</summary>
        public static SaveDataResult AddBattery(BatteryInfo battery, bool overwrite = false)
        {
            BatteryInfo existing = GetBattery(battery.Name);
            if (existing != null && existing.Standard)
            {
                return SaveDataResult.OverwriteLocked;
            }
            if (existing != null && !overwrite)
            {
                return SaveDataResult.OverwriteQuery;
            }

            BatteryInfo stored = battery.Clone(battery.Name);
            stored.filePath = GetPath(battery.Name);
            File.WriteAllText(stored.filePath, stored.Serialize().ToString(true));
            loadedBatteries[battery.Name] = stored;

            return existing != null ? SaveDataResult.Overwritten : SaveDataResult.SavedNew;
        }

        /// <summary>True if no battery of that name is stored, or the stored one differs.</summary>
        public static bool HasUnsavedChanges(BatteryInfo battery)
        {
            BatteryInfo stored = GetBattery(battery.Name);
            return stored == null || stored.Serialize().ToString(false) != battery.Serialize().ToString(false);
        }
    }
}
