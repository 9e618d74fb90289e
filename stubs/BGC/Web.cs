// Working replacement of the maker's toolkit, called members only: server version check and log uploads.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using BGC.UI.Panels;
using LightJson;

namespace BGC.Web
{
    /// <summary>
    /// The server is at the address in the environment variable ASSESSMENT_SERVER (default http://127.0.0.1:8765).
    /// GET {address}/version?v={Application.version} answers {"Accepted": true|false}.
    /// </summary>
    public static class AWSServer
    {
        private static string Address =>
            Environment.GetEnvironmentVariable("ASSESSMENT_SERVER") is string address && address != "" ? address.TrimEnd('/') : "http://127.0.0.1:8765";

        /// <summary>
        /// Calls back with (internet, validServerVersion), on the caller's synchronization context. With no answer
        /// within two seconds, internet is false and the version counts as valid.
        /// </summary>
        public static async void UsingAcceptedServerVersion(StatusPanel panel, Action<bool, bool> callback)
        {
            panel.Title = "Server";
            panel.Status = "Checking the app version";
            (bool internet, bool accepted) = await AskServer();
            callback(internet, accepted);
        }

        private static async Task<(bool, bool)> AskServer()
        {
            try
            {
                using HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
                string answer = await client.GetStringAsync($"{Address}/version?v={Uri.EscapeDataString(UnityEngine.Application.version)}").ConfigureAwait(false);
                return (true, JsonReader.Parse(answer).AsJsonObject is JsonObject reply && reply["Accepted"].AsBoolean);
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is FormatException)
            {
                return (false, true);
            }
        }
    }

    public static class LogFilesTos3
    {
        public static System.Threading.Tasks.Task ReUploadFiles(JsonObject migrationData, IProgress<string> userName, IProgress<int> remainingFiles, string appName) =>
            throw new NotImplementedException("waits for: uploads");

        public static System.Threading.Tasks.Task MigrateFiles(JsonObject migrationData, IProgress<string> userName, IProgress<int> remainingFiles, string appName) =>
            throw new NotImplementedException("waits for: uploads");
    }
}
