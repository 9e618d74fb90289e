/*
 * Manages the downloadable CRM talker recordings on disk and turns a track's selections into a
 * ready audio stream. Initialize fixes the module directory that every path is built from.
 * DownloadCRMTalker fetches a talker's .zip, LoadDownloadedTalkerAsync unpacks it into a folder
 * named by the talker's asset name, and GetCRMTalkerAvailable and GetCRMAvailable test for those
 * folders. A shared count of running downloads lets WaitForLoaded poll until all have finished.
 * GetSRClip loads one sentence's .wav from the talker folder, standardizes its RMS level, applies
 * a short window and centers it.
 */
using UnityEngine;
using System.IO;
using System;
using BGC.Audio;
using BGC.Audio.Filters;
using BGC.Audio.Windowing;
using System.Net;
using System.ComponentModel;
using BGC.IO;
using BGC.Unity;
using BGC.IO.Compression;
using System.Threading.Tasks;

namespace Stimuli.SpatialRelease
{
    public static class SpatialReleaseLibrary
    {
        /// <summary>
        /// The CRM_MODULE_ADDRESS environment variable, when set, replaces the built-in base
        /// address; it is read again on every use.
        /// </summary>
        private static string BASE_ADDRESS => Environment.GetEnvironmentVariable("CRM_MODULE_ADDRESS") ?? "http://modules.example/PART/Modules";

        private static string moduleDir = "";
        private static bool _initialized = false;
        /// <summary>
        /// Incremented when a download starts and decremented by DownloadFinishedCallback;
        /// WaitForLoaded returns only once it is back to zero.
        /// </summary>
        private static int _downloadsInProgress = 0;

        private const int MONO_SILENT_SAMPLES = 1024;
        private const float WINDOW_DURATION = 0.02f;

        private const string MODULE_DIRECTORY = "Modules";
        private const string CRM_DIRECTORY = "CRMCorpus";

        public static IBGCStream GetSRClip(SpatialReleaseTrackInfo trackInfo)
        {
            return GetPreparedData(trackInfo);
        }

        public static async Task WaitForLoaded()
        {
            while (_downloadsInProgress > 0)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(100));
            }
        }

        public static void Initialize()
        {
            // Later calls return at once, so the module directory and the old-bundle cleanup are
            // set up once per process. Other methods build paths from moduleDir, which stays empty
            // until this runs.
            if (_initialized) { return; }
            _initialized = true;

            moduleDir = DataManagement.PathForDataSubDirectory(MODULE_DIRECTORY, CRM_DIRECTORY);
            DeleteOldBundles();
        }
        

        public static void LoadDownloadedTalkerAsync(Talker talker)
        {
            string assetArchive = Path.Combine(moduleDir, talker.ToAssetName() + ".zip");
            if (File.Exists(assetArchive))
            {
                var assetFolder = Path.Combine(moduleDir, talker.ToAssetName());
                // If the unpack fails, the archive is kept and the method stops; the archive is
                // deleted only after a successful unpack.
                var success = Zip.DecompressFile(assetArchive, assetFolder);
                if (!success)
                {
                    Debug.LogError("Unable to unarchive asset: " + assetArchive);
                    return;
                }
                File.Delete(assetArchive);
            }
        }
        

        public static void DeleteOldBundles()
        {
            for (int talkerInt = (int)Talker._0; talkerInt < (int)Talker.MAX; ++talkerInt)
            {
                // Only files are removed; File.Exists is false for a directory, so a folder with
                // the same name is left alone.
                string path = Path.Combine(moduleDir, ((Talker)talkerInt).ToAssetName().ToLower());
                if (File.Exists(path)) { File.Delete(path); }
            }
        }

        public static void DeleteAssets(Talker talker)
        {
            string assetArchive = Path.Combine(moduleDir, talker.ToAssetName() + ".zip");
            string assetFolder = Path.Combine(moduleDir, talker.ToAssetName());
            if (File.Exists(assetArchive))
            {
                File.Delete(assetArchive);
            }
            if (Directory.Exists(assetFolder))
            {
                Directory.Delete(assetFolder, true);
            }
        }

        public static void DownloadCRMTalker(Talker talker, System.Action<object, AsyncCompletedEventArgs> callback)
        {
            var assetArchiveDir = Path.Combine(moduleDir, talker.ToAssetName());
            // An existing talker folder counts as installed, so the download is refused with an
            // error and the callback is not called.
            if (Directory.Exists(assetArchiveDir))
            {
                Debug.LogError("Tried to download exiting module: " + assetArchiveDir);
                return;
            }

            // The count goes up before the request starts, so WaitForLoaded sees the download at
            // once. A leftover .zip is removed so the new file replaces it.
            _downloadsInProgress++;
            string assetArchive = Path.Combine(moduleDir, talker.ToAssetName() + ".zip");
            if (File.Exists(assetArchive)) { File.Delete(assetArchive); }
            Debug.Log(BASE_ADDRESS + "/" + talker.ToAssetName() + ".zip");
            var web_client = new WebClient();
            web_client.DownloadFileCompleted +=
                new AsyncCompletedEventHandler(callback);
            // Handlers run in the order they were added, so the caller's callback still sees this
            // download included in the count.
            web_client.DownloadFileCompleted +=
                new AsyncCompletedEventHandler(DownloadFinishedCallback);
            web_client.DownloadFileAsync(new System.Uri(BASE_ADDRESS + "/" + talker.ToAssetName() + ".zip"), assetArchive);
        }

        public static void DownloadFinishedCallback(object sender, AsyncCompletedEventArgs e)
        {
            _downloadsInProgress--;
        }

        public static bool GetCRMTalkerAvailable(Talker talker)
        {
            var assetArchiveDir = Path.Combine(moduleDir, talker.ToAssetName());
            return Directory.Exists(assetArchiveDir);
        } 

        public static bool GetCRMAvailable()
        {
            var result = true;
            for (int talkerInt = (int)Talker._0; talkerInt < (int)Talker.MAX; talkerInt++)
            {
                string talkerPath = Path.Combine(moduleDir, ((Talker)talkerInt).ToAssetName());
                // The &= keeps looping after a missing folder, and the result is true only when
                // every talker from _0 up to MAX has its folder.
                result &= Directory.Exists(talkerPath);
            }
            return result;
        }

        private static IBGCStream GetPreparedData(SpatialReleaseTrackInfo trackInfo)
        {
            // The clip name joins the callsign, color and number codes inside the talker's folder;
            // for example, Charlie, Green and _8 give 000307.wav.
            string filePath = Path.Combine(moduleDir, trackInfo.talker.ToAssetName(), trackInfo.callsign.ToFilename() + trackInfo.color.ToFilename() + trackInfo.number.ToFilename() + ".wav");

            IBGCStream read;
            WaveEncoding.LoadBGCStream(filePath, out read);

            var leveledStream = read.StandardizeRMS(0.0078125);

            // The window length is WINDOW_DURATION seconds expressed in samples; at a 44100 Hz
            // rate it is 882 samples.
            var windowLength = (int)(WINDOW_DURATION * read.SamplingRate);
            var windowedStream = leveledStream.Window(Windowing.Function.ApproximateKBDWindow, windowLength);

            return windowedStream.Center(MONO_SILENT_SAMPLES, MONO_SILENT_SAMPLES);
        }
    }
}
