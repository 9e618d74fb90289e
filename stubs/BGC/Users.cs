// Working replacement of the maker's toolkit, called members only: the current user's data and battery reports.
using System;
using LightJson;

namespace BGC.Users
{
    public static class PlayerData
    {
        public static string UserName { get; private set; }

        /// <summary>Persists the current user's data.</summary>
        public static void Save() => throw new NotImplementedException("waits for: battery run");

        /// <summary>Per user name, an object holding the values of the given keys.</summary>
        public static JsonObject GetMigrationData(params string[] keys) =>
            throw new NotImplementedException("waits for: uploads");
    }
}

namespace BGC.Reports
{
    /// <summary>The report of one battery run.</summary>
    public class ReportElement
    {
        private readonly string userName;
        private readonly string batteryName;
        private readonly DateTime start;

        public ReportElement(string userName, string batteryName, DateTime start)
        {
            this.userName = userName;
            this.batteryName = batteryName;
            this.start = start;
        }

        /// <summary>Writes the report if it changed since the last write.</summary>
        public void SaveIfNecessary() => throw new NotImplementedException("waits for: battery run");
    }
}
