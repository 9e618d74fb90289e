// Working replacement of the maker's toolkit, called members only: the users' data and battery reports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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

        /// <summary>A number kept with the current user's data (defaultValue if it holds none).</summary>
        public static int GetInt(string key, int defaultValue = 0) => data[key].IsNull ? defaultValue : data[key];

        /// <summary>Sets a number of the current user's data; Save persists it.</summary>
        public static void SetInt(string key, int value) => data[key] = value;

        /// <summary>
        /// A record per user folder, its values read from the user's saved data under the given keys; unset, the logs
        /// are pushed and the organization and study are "Default".
        /// </summary>
        public static List<MigrationData> GetMigrationData(string pushLogsKey, string organizationKey, string studyKey)
        {
            List<MigrationData> users = new List<MigrationData>();
            foreach (string folder in Directory.GetDirectories(DataManagement.PathForDataSubDirectory("Users")).Order(StringComparer.Ordinal))
            {
                string file = Path.Combine(folder, "PlayerData.json");
                JsonObject stored = File.Exists(file) ? JsonReader.Parse(File.ReadAllText(file)).AsJsonObject : new JsonObject();
                users.Add(new MigrationData(
                    stored["UserName"].AsString ?? Path.GetFileName(folder),
                    stored[pushLogsKey].IsNull || stored[pushLogsKey].AsBoolean,
                    stored[organizationKey].AsString ?? "Default",
                    stored[studyKey].AsString ?? "Default"));
            }
            return users;
        }
    }

    /// <summary>What the log uploads need of a user: whether their logs go to the server, and where they are filed.</summary>
    public sealed record MigrationData(string UserName, bool PushLogs, string Organization, string Study);
}

namespace BGC.Reports
{
    /// <summary>
    /// The report of one battery run: what its report stages showed, kept as one JSON file in its user's report
    /// folder, named by the battery and the start of the run.
    /// </summary>
    public class ReportElement
    {
        public static string ReportDirectory(string userName) => Users.PlayerData.UserDirectory(userName, "Reports");

        private readonly string userName;
        private readonly JsonObject data = new JsonObject();
        private readonly JsonArray reports = new JsonArray();
        private readonly string fileName;
        private bool changed;

        public ReportElement(string userName, string batteryName, DateTime start)
        {
            this.userName = userName;
            data["Battery"] = batteryName;
            data["User"] = userName;
            data["Start"] = start.ToString("s");
            data["Reports"] = reports;
            fileName = FilePath.SanitizeForFilename($"{batteryName} {start:yyyy-MM-dd HH-mm-ss}", '_', "Report") + ".json";
        }

        /// <summary>Adds what one report stage showed: its header and each label's value.</summary>
        public void AddReport(string header, JsonObject values)
        {
            reports.Add(new JsonObject { ["Header"] = header, ["Values"] = values });
            changed = true;
        }

        /// <summary>Writes the report if it changed since the last write; a run that reported nothing leaves no file.</summary>
        public void SaveIfNecessary()
        {
            if (changed)
            {
                File.WriteAllText(Path.Combine(ReportDirectory(userName), fileName), data.ToString(true));
                changed = false;
            }
        }
    }
}
