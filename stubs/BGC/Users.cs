// Working replacement of the maker's toolkit, called members only: the current user's data and battery reports.
using System;
using System.IO;
using BGC.IO;
using LightJson;

namespace BGC.Users
{
    public static class PlayerData
    {
        private static string userName;
        private static JsonObject data = new JsonObject();

        /// <summary>The current user; setting it switches to that user's saved data (null until a user is chosen).</summary>
        public static string UserName
        {
            get => userName;
            set
            {
                userName = value;
                string path = DataFile;
                data = File.Exists(path) ? JsonReader.Parse(File.ReadAllText(path)).AsJsonObject : new JsonObject();
            }
        }

        /// <summary>The folder of a user's files under the data folder.</summary>
        public static string UserDirectory(string name, params string[] parts) =>
            DataManagement.PathForDataSubDirectory(
                [ "Users", FilePath.SanitizeForFilename(name, '_', "Unnamed"), .. parts ]);

        private static string DataFile => Path.Combine(UserDirectory(userName), "PlayerData.json");

        /// <summary>Persists the current user's data; nothing to do before a user is chosen.</summary>
        public static void Save()
        {
            if (userName == null)
            {
                return;
            }
            data["UserName"] = userName;
            File.WriteAllText(DataFile, data.ToString(true));
        }

        /// <summary>Per user name, an object holding the values of the given keys.</summary>
        public static JsonObject GetMigrationData(params string[] keys) =>
            throw new NotImplementedException("waits for: uploads");
    }
}

namespace BGC.Reports
{
    /// <summary>The report of one battery run, kept as one JSON file in its user's report folder.</summary>
    public class ReportElement
    {
        public static string ReportDirectory(string userName) => Users.PlayerData.UserDirectory(userName, "Reports");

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
