// Working replacement of the maker's toolkit, called members only: server version check and log uploads.
using System;
using BGC.UI.Panels;
using LightJson;

namespace BGC.Web
{
    public static class AWSServer
    {
        /// <summary>Calls back with (internet, validServerVersion); internet is false when the server cannot be reached.</summary>
        public static void UsingAcceptedServerVersion(StatusPanel panel, Action<bool, bool> callback) =>
            throw new NotImplementedException("waits for: uploads");
    }

    public static class LogFilesTos3
    {
        public static System.Threading.Tasks.Task ReUploadFiles(JsonObject migrationData, IProgress<string> userName, IProgress<int> remainingFiles, string appName) =>
            throw new NotImplementedException("waits for: uploads");

        public static System.Threading.Tasks.Task MigrateFiles(JsonObject migrationData, IProgress<string> userName, IProgress<int> remainingFiles, string appName) =>
            throw new NotImplementedException("waits for: uploads");
    }
}
