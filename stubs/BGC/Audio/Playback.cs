// Working replacement of the maker's toolkit, called members only: playback, WAV files and level normalization.
using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;
using UnityEngine;

namespace BGC.Audio
{
    /// <summary>
    /// Plays one stream (finite or endless). No audio device: in each Update it pulls round(deltaTime·rate) frames, in
    /// step with the frame loop's clock, and keeps them in Played, so IsPlaying turns false once a finite stream's
    /// duration has passed.
    /// </summary>
    public class BGCClipPlayer : MonoBehaviour
    {
        private const double FadeSeconds = 0.01;

        private IBGCStream stream;
        private float[] buffer;
        private int fadeFrames;
        private int fadeFramesLeft;

        /// <summary>What was played, one entry per Play: channel count and interleaved samples.</summary>
        public readonly List<(int channels, List<float> samples)> Played = new List<(int channels, List<float> samples)>();

        public bool IsPlaying { get; private set; }

        public void SetStream(IBGCStream stream)
        {
            Stop();
            this.stream = stream;
        }

        public void PlayStream(IBGCStream stream)
        {
            SetStream(stream);
            Play();
        }

        /// <summary>Plays the stream from its start.</summary>
        public void Play()
        {
            if (stream == null)
            {
                return;
            }

            stream.Reset();
            fadeFrames = 0;
            IsPlaying = true;
            Played.Add((stream.Channels, new List<float>()));
        }

        /// <summary>immediate = false: short fade, then stop.</summary>
        public void Stop(bool immediate = true)
        {
            if (immediate || !IsPlaying)
            {
                IsPlaying = false;
            }
            else if (fadeFrames == 0)
            {
                fadeFrames = fadeFramesLeft = Math.Max(1, (int)Math.Round(FadeSeconds * stream.SamplingRate));
            }
        }

        /// <summary>Stops and drops the stream.</summary>
        public void Clear()
        {
            Stop();
            stream = null;
        }

        private void Update()
        {
            if (!IsPlaying)
            {
                return;
            }

            int frames = (int)Math.Round(Time.deltaTime * stream.SamplingRate);
            if (fadeFrames > 0)
            {
                frames = Math.Min(frames, fadeFramesLeft);
            }

            int channels = stream.Channels;
            int read = stream.ReadFrames(ref buffer, frames);
            if (fadeFrames > 0)
            {
                for (int i = 0; i < read * channels; i++)
                {
                    buffer[i] *= (fadeFramesLeft - i / channels) / (float)fadeFrames;
                }

                fadeFramesLeft -= read;
            }

            Played[Played.Count - 1].samples.AddRange(new ArraySegment<float>(buffer, 0, read * channels));
            if (read < frames || (fadeFrames > 0 && fadeFramesLeft == 0))
            {
                IsPlaying = false;
            }
        }
    }

    /// <summary>RIFF/WAV reading (PCM 8/16/24/32 bit, float) and writing (16-bit PCM), through NAudio.</summary>
    public static class WaveEncoding
    {
        public static bool LoadBGCStream(string path, out IBGCStream stream)
        {
            bool loaded = Load(path, out int channels, out float[] samples, out int rate);
            stream = loaded ? new SimpleAudioClip(samples, channels, rate) : null;
            return loaded;
        }

        /// <summary>Interleaved samples in [-1, 1].</summary>
        public static bool LoadFile(string path, out int channels, out float[] samples) =>
            Load(path, out channels, out samples, out _);

        private static bool Load(string path, out int channels, out float[] samples, out int rate)
        {
            channels = 0;
            samples = null;
            rate = 0;
            try
            {
                using (WaveFileReader reader = new WaveFileReader(path))
                {
                    ISampleProvider provider = reader.ToSampleProvider();
                    List<float> all = new List<float>();
                    float[] chunk = new float[8192 * reader.WaveFormat.Channels];
                    int read;
                    while ((read = provider.Read(chunk)) > 0)
                    {
                        all.AddRange(new ArraySegment<float>(chunk, 0, read));
                    }

                    channels = reader.WaveFormat.Channels;
                    rate = reader.WaveFormat.SampleRate;
                    samples = all.ToArray();
                    return true;
                }
            }
            catch (Exception e) when (e is IOException || e is FormatException || e is ArgumentException || e is InvalidDataException)
            {
                Debug.LogError($"Unable to read WAV file {path}: {e.Message}");
                return false;
            }
        }

        /// <summary>Writes the whole stream from its start; false if the file exists and overwrite is false.</summary>
        public static bool SaveStream(string path, IBGCStream stream, bool overwrite)
        {
            if (File.Exists(path) && !overwrite)
            {
                return false;
            }

            SimpleAudioClip clip = stream.Cache();
            using (WaveFileWriter writer = new WaveFileWriter(path, new WaveFormat((int)clip.SamplingRate, 16, clip.Channels)))
            {
                writer.WriteSamples(clip.Samples, 0, clip.Samples.Length);
            }

            return true;
        }
    }

    /// <summary>Ties the toolkit's standard RMS to calibrated levels (dB SPL).</summary>
    public static class Normalization
    {
        /// <summary>
        /// The toolkit's one standard RMS: 2^-7 (about −42 dB re full-scale RMS; the corpus clips are brought to it).
        /// A stream at this RMS plays at Calibration.GetReferenceLevel(source) dB SPL.
        /// </summary>
        public const double StandardRMS = 0.0078125;

        /// <summary>Gains that bring a stream at the standard RMS to the given levels (default calibration).</summary>
        public static void GetAmplitudeFactors(double levelLeft, double levelRight, out double leftFactor, out double rightFactor)
        {
            leftFactor = Math.Pow(10.0, (levelLeft - Calibration.DefaultReferenceLevel) / 20.0);
            rightFactor = Math.Pow(10.0, (levelRight - Calibration.DefaultReferenceLevel) / 20.0);
        }

        /// <summary>Scales a mono buffer in place to the standard RMS.</summary>
        public static void StandardizeSoundRMSMono(float[] samples)
        {
            double sum = 0.0;
            foreach (float sample in samples)
            {
                sum += sample * (double)sample;
            }

            double rms = samples.Length == 0 ? 0.0 : Math.Sqrt(sum / samples.Length);
            for (int i = 0; rms > 0.0 && i < samples.Length; i++)
            {
                samples[i] = (float)(samples[i] * StandardRMS / rms);
            }
        }
    }

    /// <summary>Endless stereo loop of a mono buffer, crossfaded (equal power) at the seam, each side scaled by its factor.</summary>
    public class CrossFadingRefClip : BGCStream
    {
        private const int CrossFadeFrames = 2205;

        private readonly float[] loop;
        private readonly double leftFactor;
        private readonly double rightFactor;
        private int position;

        public CrossFadingRefClip(float[] monoSamples, double leftFactor, double rightFactor)
        {
            int fade = Math.Min(CrossFadeFrames, monoSamples.Length / 2);
            loop = new float[monoSamples.Length - fade];
            Array.Copy(monoSamples, loop, loop.Length);
            for (int i = 0; i < fade; i++)
            {
                double angle = 0.5 * Math.PI * i / fade;
                loop[i] = (float)(monoSamples[i] * Math.Sin(angle) + monoSamples[loop.Length + i] * Math.Cos(angle));
            }

            this.leftFactor = leftFactor;
            this.rightFactor = rightFactor;
        }

        public override int Channels => 2;
        public override int ChannelSamples => int.MaxValue;

        public override int Read(float[] data, int offset, int count)
        {
            for (int i = 0; i < count / 2; i++)
            {
                data[offset + 2 * i] = (float)(loop[position] * leftFactor);
                data[offset + 2 * i + 1] = (float)(loop[position] * rightFactor);
                position = (position + 1) % loop.Length;
            }

            return count / 2 * 2;
        }

        public override void Reset() => position = 0;
    }
}
