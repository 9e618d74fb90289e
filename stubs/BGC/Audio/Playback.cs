// Working replacement of the maker's toolkit, called members only: playback, WAV files and level normalization.
using System;
using UnityEngine;

namespace BGC.Audio
{
    /// <summary>Plays one stream (finite or endless) on the scene's audio output.</summary>
    public class BGCClipPlayer : MonoBehaviour
    {
        private IBGCStream stream;

        /// <summary>False once a finite stream has been played to its end.</summary>
        public bool IsPlaying { get; private set; }

        public void SetStream(IBGCStream stream) => this.stream = stream;

        public void PlayStream(IBGCStream stream) => throw new NotImplementedException("waits for: task engines");

        public void Play() => throw new NotImplementedException("waits for: task engines");

        /// <summary>immediate = false: short fade, then stop.</summary>
        public void Stop(bool immediate = true) => throw new NotImplementedException("waits for: task engines");

        /// <summary>Stops and drops the stream.</summary>
        public void Clear() => throw new NotImplementedException("waits for: task engines");
    }

    /// <summary>RIFF/WAV reading and writing.</summary>
    public static class WaveEncoding
    {
        public static bool LoadBGCStream(string path, out IBGCStream stream) =>
            throw new NotImplementedException("waits for: speech modules");

        /// <summary>Interleaved samples in [-1, 1].</summary>
        public static bool LoadFile(string path, out int channels, out float[] samples) =>
            throw new NotImplementedException("waits for: speech modules");

        public static bool SaveStream(string path, IBGCStream stream, bool overwrite) =>
            throw new NotImplementedException("waits for: audio synthesis");
    }

    /// <summary>Ties the toolkit's standard RMS to calibrated levels (dB SPL).</summary>
    public static class Normalization
    {
        public static void GetAmplitudeFactors(double levelLeft, double levelRight, out double leftFactor, out double rightFactor) =>
            throw new NotImplementedException("waits for: speech modules");

        /// <summary>Scales a mono buffer in place to the standard RMS.</summary>
        public static void StandardizeSoundRMSMono(float[] samples) =>
            throw new NotImplementedException("waits for: speech modules");
    }

    /// <summary>Endless stereo loop of a mono buffer, crossfaded at the seam, each side scaled by its factor.</summary>
    public class CrossFadingRefClip : BGCStream
    {
        private readonly float[] monoSamples;
        private readonly double leftFactor;
        private readonly double rightFactor;

        public CrossFadingRefClip(float[] monoSamples, double leftFactor, double rightFactor)
        {
            this.monoSamples = monoSamples;
            this.leftFactor = leftFactor;
            this.rightFactor = rightFactor;
        }
    }
}
