/*
 * Locates, downloads, loads and serves the TEN noise WAV file kept under the Modules/PreBuiltNoise
 * data subdirectory. Initialize must run first, because it sets the shared directory that every
 * path is built from. DownloadTEN fetches the file, and CheckLoadRawSamples reads it once into a
 * cached sample array. FillBuffer copies a random slice of that cache, and GetContinuousRefClip
 * wraps the whole cache in a cross-fading clip for ContinuousClipPlayer.
 */
using BGC.Audio;
using BGC.IO;
using BGC.Mathematics;
using BGC.MonoBehaviours;
using UnityEngine;
using Crossplatform;
using System;
using System.Net;
using System.ComponentModel;

namespace Stimuli.PreBuiltNoise
{
    /// <summary>
    /// Loads, manipulates and provides pre-built noise assets, such as the TEN noise
    /// </summary>
    public static class PreBuiltNoiseLibrary
    {
        /// <summary>
        /// The download source is read from the TEN_NOISE_ADDRESS environment variable on each
        /// access, and the built-in default is used when the variable is unset.
        /// </summary>
        static string FILE_ADDRESS => Environment.GetEnvironmentVariable("TEN_NOISE_ADDRESS") ?? "http://files.example/PART/Modules/TEN+noise+HDA-200.wav";
        const string MODULE_DIRECTORY = "Modules";
        const string TEN_MODULE_DIRECTORY = "PreBuiltNoise";
        const string TEN_FILE_NAME = "TEN noise HDA-200.wav";
        private static string moduleDir = "";
        private static bool _initialized = false;
        private static float[] rawNoiseSamples;

        /// <summary>
        /// The body runs only once. Until it runs, moduleDir is empty, so Path.Combine yields the
        /// bare file name and the other methods resolve it against the working directory.
        /// </summary>
        public static void Initialize()
        {
            if (_initialized)
                return;
            _initialized = true;

            moduleDir = DataManagement.PathForDataSubDirectory(MODULE_DIRECTORY, TEN_MODULE_DIRECTORY);
            DeleteOldBundles();
        }

        public static void DeleteFailedStub()
        {
            var assetFilePath = System.IO.Path.Combine(moduleDir, TEN_FILE_NAME);
            if (System.IO.File.Exists(assetFilePath))
                System.IO.File.Delete(assetFilePath);
        }

        public static void DeleteOldBundles()
        {
            var assetFilePath = System.IO.Path.Combine(moduleDir, "tenoise");
            if (System.IO.File.Exists(assetFilePath))
                System.IO.File.Delete(assetFilePath);
        }

        /// <summary>
        /// Download starts only when no file exists at the target path, so a partial file left
        /// behind must first be removed with DeleteFailedStub. The callback fires when the
        /// WebClient finishes.
        /// </summary>
        public static void DownloadTEN(Action<object, AsyncCompletedEventArgs> callback)
        {
            var path = System.IO.Path.Combine(moduleDir, TEN_FILE_NAME);

            if (System.IO.File.Exists(path))
            {
                Debug.LogError("Tried to download exiting file: " + path);
                return;
            }

            var client = new WebClient();
            client.DownloadFileCompleted += new AsyncCompletedEventHandler(callback);
            client.DownloadFileAsync(new Uri(FILE_ADDRESS), path);
        }

        public static bool GetTENAvailable()
            => System.IO.File.Exists(System.IO.Path.Combine(moduleDir, TEN_FILE_NAME));

        private static void CheckLoadRawSamples()
        {
            if (rawNoiseSamples == null)
            {
                var path = System.IO.Path.Combine(moduleDir, TEN_FILE_NAME);
                if (!System.IO.File.Exists(path))
                {
                    Debug.LogError("TENoise file doesn't exist: " + path);
                    return;
                }

                WaveEncoding.LoadFile(path, out int channels, out rawNoiseSamples);
                Normalization.StandardizeSoundRMSMono(rawNoiseSamples);
            }
        }

        public static void FillBuffer(float[] buffer)
        {
            CheckLoadRawSamples();
            if (rawNoiseSamples == null)
                return;
            // Offset is always even. For example, with 1000 cached samples and a 100-sample
            // buffer, half the slack is 450; a draw of 37 gives offset 74, and samples 74 to 173
            // are copied.
            var offset = 2 * CustomRandom.Next(0, (rawNoiseSamples.Length - buffer.Length) / 2);
            Array.Copy(rawNoiseSamples, offset, buffer, 0, buffer.Length);
        }

        public static CrossFadingRefClip GetContinuousRefClip(double leftFactor, double rightFactor)
        {
            CheckLoadRawSamples();
            if (rawNoiseSamples == null)
                return null;
            return new CrossFadingRefClip(rawNoiseSamples, leftFactor, rightFactor);
        }
    }
}
