using System.Collections.Generic;

namespace Serialization
{
    /// <summary>
    /// The store of saved batteries, one JSON file per name in the data folder's Batteries folder. GetBattery
    /// returns one cached instance per name. Standard batteries are read-only; the app ships none.
    /// </summary>
    public static class BatterySerialization
    {
        private static readonly JsonFileStore<BatteryInfo> store = new JsonFileStore<BatteryInfo>("Batteries",
            (json, name, path) => new BatteryInfo(json, false) { filePath = path });

        public static BatteryInfo GetBattery(string name) => store.Get(name);

        public static IEnumerable<string> GetBatteryNames() => store.GetNames();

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
            stored.filePath = store.GetPath(battery.Name);
            store.Save(battery.Name, stored, stored.Serialize());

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
