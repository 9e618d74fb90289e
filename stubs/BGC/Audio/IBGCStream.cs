// Working replacement of the maker's toolkit, called members only: the audio stream model, channels, carrier tones, calibration.
using System;
using System.Collections.Generic;
using System.Linq;
using BGC.Mathematics;

namespace BGC.Audio
{
    /// <summary>
    /// Lazy pull stream of float samples, channel-interleaved (counts are whole frames). Lengths are int.MaxValue for
    /// endless streams. Reset rewinds the whole chain; generators replay the same samples after it.
    /// </summary>
    public interface IBGCStream
    {
        int Channels { get; }
        float SamplingRate { get; }
        int TotalSamples { get; }
        int ChannelSamples { get; }

        /// <summary>Writes up to count interleaved samples; returns the number written, 0 at the end.</summary>
        int Read(float[] data, int offset, int count);
        void Reset();
        IEnumerable<double> GetChannelRMS();
    }

    /// <summary>Base of the toolkit's streams: 44100 Hz unless said otherwise, RMS measured unless known.</summary>
    public abstract class BGCStream : IBGCStream
    {
        public abstract int Channels { get; }
        public virtual float SamplingRate => 44100f;
        public abstract int ChannelSamples { get; }
        public int TotalSamples => ChannelSamples == int.MaxValue ? int.MaxValue : ChannelSamples * Channels;

        public abstract int Read(float[] data, int offset, int count);
        public abstract void Reset();

        /// <summary>Measured over the whole stream, or over its first second when endless; leaves it reset.</summary>
        public virtual IEnumerable<double> GetChannelRMS()
        {
            int channels = Channels;
            double[] sums = new double[channels];
            int limit = ChannelSamples == int.MaxValue ? (int)SamplingRate * channels : int.MaxValue;
            float[] buffer = new float[4096 * channels];
            long count = 0;
            Reset();
            int read;
            while (count < limit && (read = Read(buffer, 0, (int)Math.Min(buffer.Length, limit - count))) > 0)
            {
                for (int i = 0; i < read; i++)
                {
                    sums[i % channels] += buffer[i] * (double)buffer[i];
                }

                count += read;
            }

            Reset();
            long frames = count / channels;
            return sums.Select(sum => frames == 0 ? 0.0 : Math.Sqrt(sum / frames)).ToArray();
        }
    }

    /// <summary>Whole clip held in memory (interleaved samples).</summary>
    public class SimpleAudioClip : BGCStream
    {
        private readonly int channels;
        private readonly float samplingRate;
        private int position;

        public float[] Samples { get; }
        public override int Channels => channels;
        public override float SamplingRate => samplingRate;
        public override int ChannelSamples => Samples.Length / channels;

        public SimpleAudioClip(float[] samples, int channels, float samplingRate = 44100f)
        {
            Samples = samples;
            this.channels = channels;
            this.samplingRate = samplingRate;
        }

        public override int Read(float[] data, int offset, int count)
        {
            int copied = Math.Min(count, Samples.Length - position);
            Array.Copy(Samples, position, data, offset, copied);
            position += copied;
            return copied;
        }

        public override void Reset() => position = 0;
    }

    /// <summary>Left and Right are 0 and 1 (random draws rely on it); MAX marks "not yet set".</summary>
    public enum AudioChannel
    {
        Left = 0,
        Right = 1,
        Both = 2,
        MAX
    }

    public static class AudioChannelExtensions
    {
        public static AudioChannel Flip(this AudioChannel channel)
        {
            switch (channel)
            {
                case AudioChannel.Left: return AudioChannel.Right;
                case AudioChannel.Right: return AudioChannel.Left;
                default: return channel;
            }
        }

        /// <summary>Display label: "Left", "Right" or "Both".</summary>
        public static string ToPresentationName(this AudioChannel channel) => channel.ToString();
    }

    /// <summary>A carrier rendered as |A|·sin(2πft + arg A).</summary>
    public readonly struct ComplexCarrierTone
    {
        public readonly double frequency;
        public readonly Complex64 amplitude;

        public ComplexCarrierTone(double frequency)
            : this(frequency, new Complex64(1.0, 0.0))
        {
        }

        public ComplexCarrierTone(double frequency, Complex64 amplitude)
        {
            this.frequency = frequency;
            this.amplitude = amplitude;
        }

        public ComplexCarrierTone WithNewPhase(double phase) =>
            new ComplexCarrierTone(frequency, Complex64.FromPolarCoordinates(amplitude.Magnitude, phase));

        /// <summary>The same tone delayed by the given time: A·e^(−i2πf·Δt).</summary>
        public ComplexCarrierTone TimeShift(double seconds) =>
            new ComplexCarrierTone(frequency, amplitude * Complex64.FromPolarCoordinates(1.0, -2.0 * Math.PI * frequency * seconds));
    }

    public static class Calibration
    {
        public enum Tone
        {
            Tone2kHz,
            Tone1kHz,
            Tone800Hz,
            Tone400Hz,
            Tone250Hz,
            Tone125Hz,
            ContinuousWhiteNoise
        }

        /// <summary>Which calibration profile sets the reference level.</summary>
        public enum Source
        {
            Default,
            Custom
        }

        /// <summary>
        /// The level tie of the whole toolkit: a stream whose RMS is Normalization.StandardRMS plays at this many dB SPL
        /// with the device at full volume. Default profile: 70 dB SPL (so 0 dBFS RMS is about 112 dB SPL, leaving 40 dB
        /// of headroom above the reference for peaks); Custom is that of a device measured by the user.
        /// </summary>
        public const double DefaultReferenceLevel = 70.0;

        public static double CustomReferenceLevel { get; set; } = DefaultReferenceLevel;

        public static double GetReferenceLevel(Source source) =>
            source == Source.Custom ? CustomReferenceLevel : DefaultReferenceLevel;

        public static double GetFrequency(Tone tone)
        {
            switch (tone)
            {
                case Tone.Tone2kHz: return 2000.0;
                case Tone.Tone1kHz: return 1000.0;
                case Tone.Tone800Hz: return 800.0;
                case Tone.Tone400Hz: return 400.0;
                case Tone.Tone250Hz: return 250.0;
                case Tone.Tone125Hz: return 125.0;
                default: throw new ArgumentException($"Calibration tone without a frequency: {tone}");
            }
        }
    }
}
