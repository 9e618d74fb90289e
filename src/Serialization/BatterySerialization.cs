using System;
using System.Collections.Generic;

namespace Serialization
{
    /// <summary>
    /// The store of saved batteries, one per name. Standard batteries are read-only.
    /// </summary>
    public static class BatterySerialization
    {
        public static BatteryInfo GetBattery(string name)
        {
            throw new NotImplementedException("waits for: battery store");
        }

        public static IEnumerable<string> GetBatteryNames()
        {
            throw new NotImplementedException("waits for: battery store");
        }

        public static SaveDataResult AddBattery(BatteryInfo battery, bool overwrite = false)
        {
            throw new NotImplementedException("waits for: battery store");
        }

        public static bool HasUnsavedChanges(BatteryInfo battery)
        {
            throw new NotImplementedException("waits for: battery store");
        }
    }
}
