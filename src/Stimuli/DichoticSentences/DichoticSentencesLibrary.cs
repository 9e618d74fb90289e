/*
 * Downloads, unpacks, deletes and loads the dichotic sentence recordings kept in the DSI module
 * directory. Initialize must run first because every path is built from moduleDir, which stays
 * empty until then. A download deletes any stale archive, fetches a new one and counts itself as
 * in progress until its completion event fires. LoadDownloadedSentencesAsync then extracts the
 * archive and removes it. Each sentence is later read from its numbered WAV file and prepared as a
 * windowed, level-standardized stream.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using BGC.Audio;
using BGC.Audio.Filters;
using BGC.Audio.Transforms;
using BGC.Audio.Windowing;
using BGC.IO;
using BGC.IO.Compression;
using UnityEngine;

namespace Stimuli.DichoticSentences {
    public static class DichoticSentencesLibrary {
        
        /// <summary>
        /// Read on every use, so a DSI_MODULE_ADDRESS environment variable overrides the built-in
        /// default without a restart.
        /// </summary>
        private static string BASE_ADDRESS => Environment.GetEnvironmentVariable("DSI_MODULE_ADDRESS") ?? "https://downloads.example/PART/Modules";

        private const int MONO_SILENT_SAMPLES = 1024;
        /// <summary>
        /// Ramp length in seconds for the Hann window, converted to samples per file.
        /// </summary>
        private const float WINDOW_DURATION = 0.02f;

        private const string MODULE_DIRECTORY = "Modules";
        private const string DSI_DIRECTORY = "DSI";

        /// <summary>
        /// Empty until Initialize sets it; every file path in this class is combined with it.
        /// </summary>
        private static string moduleDir = "";
        
        private static bool _initialized = false;

        public static IBGCStream GetSentenceTrack(int sentenceIndex) {
            return GetPreparedData(sentenceIndex);
        }

        /// <summary>
        /// Raised by each started download and lowered by DownloadFinishedCallback; WaitForLoaded
        /// polls it.
        /// </summary>
        private static int _downloadsInProgress = 0;
        /// <summary>
        /// Checks the counter every 100 ms and completes once no download is pending; it returns at
        /// once if none was started.
        /// </summary>
        public static async Task WaitForLoaded() {
            while (_downloadsInProgress > 0) {
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Guarded so that repeated calls keep the directory resolved the first time.
        /// </summary>
        public static void Initialize() {
            if (_initialized) {
                return;
            }

            _initialized = true;
            moduleDir = DataManagement.PathForDataSubDirectory(MODULE_DIRECTORY, DSI_DIRECTORY);
        }

        /// <summary>
        /// Runs synchronously. The archive is deleted only after a successful extraction; on
        /// failure it is logged and left in place, so a later call can retry.
        /// </summary>
        public static void LoadDownloadedSentencesAsync() {
            string archive = Path.Combine(moduleDir, "DSI.zip");
            if (File.Exists(archive)) {
                bool success = Zip.DecompressFile(archive, moduleDir);
                if (!success) {
                    Debug.LogError("Unable to unarchive asset: " + archive);
                    return;
                }
                File.Delete(archive);
            }
        }

        /// <summary>
        /// Removes the archive and the whole module directory, including extracted WAV files, so
        /// GetDichoticSentencesAvailable reports false afterwards.
        /// </summary>
        public static void DeleteAssets() {
            string archive = Path.Combine(moduleDir, "DSI.zip");
            if (File.Exists(archive)) {
                File.Delete(archive);
            }
            if (Directory.Exists(moduleDir)) {
                Directory.Delete(moduleDir, true);
            }
        }

        /// <summary>
        /// The counter is raised before the request starts, so a WaitForLoaded call made right
        /// after this one already waits for it.
        /// </summary>
        public static void DownloadDichoticSentences(Action<object, AsyncCompletedEventArgs> callback) {
            ++_downloadsInProgress;
            string archive = Path.Combine(moduleDir, "DSI.zip");
            // A leftover archive is deleted first, so the new download cannot be mixed up with an
            // older one.
            if (File.Exists(archive)) {
                File.Delete(archive);
            }
            WebClient wc = new WebClient();
            // Handlers run in the order they were added, so the caller's callback runs before the
            // in-progress counter is lowered.
            wc.DownloadFileCompleted += new AsyncCompletedEventHandler(callback.Invoke);
            wc.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadFinishedCallback);
            wc.DownloadFileAsync(new Uri($"{BASE_ADDRESS}/{DSI_DIRECTORY}.zip"), archive);
        }

        /// <summary>
        /// WebClient raises DownloadFileCompleted on success, on failure and on cancellation, so
        /// the counter drops in each case.
        /// </summary>
        public static void DownloadFinishedCallback(object sender, AsyncCompletedEventArgs e) {
            --_downloadsInProgress;
        }

        /// <summary>
        /// Only the first sentence file is checked; its presence is taken to mean the set was
        /// extracted.
        /// </summary>
        public static bool GetDichoticSentencesAvailable() {
            return File.Exists(Path.Combine(moduleDir, "DSI_1.wav"));
        }
        
        /// <summary>
        /// Sentence index 0 loads DSI_1.wav, so indices run one below the file numbers. The stream
        /// is brought to a standard RMS level and given a Hann window of 20 ms worth of samples.
        /// That is roughly 882 at 44.1 kHz, truncated toward zero. Center is then given 1024 for
        /// both arguments.
        /// </summary>
        private static IBGCStream GetPreparedData(int sentenceIndex) {
            WaveEncoding.LoadBGCStream(Path.Combine(moduleDir, $"DSI_{sentenceIndex+1}.wav"), out var preliminaryStream);
            return preliminaryStream
                .StandardizeRMS()
                .Window(Function.Hann, (int)(WINDOW_DURATION * preliminaryStream.SamplingRate))
                .Center(MONO_SILENT_SAMPLES, MONO_SILENT_SAMPLES);
        }
    }
}
