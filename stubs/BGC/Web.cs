// Working replacement of the maker's toolkit, called members only: server version check and log uploads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using BGC.UI.Panels;
using BGC.Users;
using LightJson;

namespace BGC.Web
{
    /// <summary>
    /// The server is at the address in the environment variable ASSESSMENT_SERVER (default http://127.0.0.1:8765).
    /// GET {address}/version?v={Application.version} answers {"Accepted": true|false}.
    /// </summary>
    public static class AWSServer
    {
        internal static string Address =>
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

    /// <summary>
    /// Sends the files in users' "Logs" folders to the server, one request each:
    /// PUT {address}/upload/{app}/{organization}/{study}/{user}/{file}. A file the server took is listed in the user's
    /// SentLogs.txt. Per user with files to send, reports the name and then the number of their files still to send.
    /// A failed request ends the pass; what it did not send waits for the next.
    /// </summary>
    public static class LogFilesTos3
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>Sends every log file, sent before or not.</summary>
        public static System.Threading.Tasks.Task ReUploadFiles(List<MigrationData> users, IProgress<string> userName, IProgress<int> remainingFiles, string appName) =>
            Upload(users, userName, remainingFiles, appName, true);

        /// <summary>Sends the log files not sent yet.</summary>
        public static System.Threading.Tasks.Task MigrateFiles(List<MigrationData> users, IProgress<string> userName, IProgress<int> remainingFiles, string appName) =>
            Upload(users, userName, remainingFiles, appName, false);

        private static async System.Threading.Tasks.Task Upload(List<MigrationData> users, IProgress<string> userName, IProgress<int> remainingFiles, string appName, bool all)
        {
            foreach (MigrationData user in users.Where(u => u.PushLogs))
            {
                string sentList = Path.Combine(PlayerData.UserDirectory(user.UserName), "SentLogs.txt");
                HashSet<string> sent = File.Exists(sentList) ? new HashSet<string>(File.ReadAllLines(sentList)) : new HashSet<string>();
                string[] files = Directory.GetFiles(PlayerData.UserDirectory(user.UserName, "Logs"))
                    .Where(f => all || !sent.Contains(Path.GetFileName(f))).Order(StringComparer.Ordinal).ToArray();
                if (files.Length == 0)
                {
                    continue;
                }
                userName.Report(user.UserName);
                remainingFiles.Report(files.Length);
                for (int i = 0; i < files.Length; i++)
                {
                    // The reports run on the main loop's next pass, and so would a single yield: yield twice so the
                    // panel shows them for a frame before a fast request can end the pass.
                    await System.Threading.Tasks.Task.Yield();
                    await System.Threading.Tasks.Task.Yield();
                    string name = Path.GetFileName(files[i]);
                    string address = AWSServer.Address + "/upload/" +
                        string.Join("/", new[] { appName, user.Organization, user.Study, user.UserName, name }.Select(Uri.EscapeDataString));
                    try
                    {
                        using HttpResponseMessage response = await client.PutAsync(address, new ByteArrayContent(File.ReadAllBytes(files[i])));
                        response.EnsureSuccessStatusCode();
                    }
                    catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
                    {
                        return;
                    }
                    if (sent.Add(name))
                    {
                        File.AppendAllLines(sentList, new[] { name });
                    }
                    remainingFiles.Report(files.Length - i - 1);
                }
            }
        }
    }
}
