// Working replacement of the maker's toolkit, called members only: the audio stream model, channels, carrier tones, calibration.
using System;
using System.Collections.Generic;
using BGC.Mathematics;

namespace BGC.Audio
{
    /// <summary>
    /// Lazy pull stream of float samples, channel-interleaved. Lengths are int.MaxValue for endless streams.
    /// </summary>
    public interface IBGCStream
    {
        int Channels { get; }
        float SamplingRate { get; }
        int TotalSamples { get; }
        int ChannelSamples { get; }

        /// <summary>Writes up to count interleaved samples; returns the number written, 0 at the end.</summary>
        int Read(float[] data, int offset, int count);
        void Seek(int frame);
        void Reset();
        IEnumerable<double> GetChannelRMS();
    }

    /// <summary>Base of the toolkit's streams whose rendering is still to be written.</summary>
    public abstract class BGCStream : IBGCStream
    {
        public virtual int Channels => throw new NotImplementedException("waits for: audio synthesis");
        public virtual float SamplingRate => throw new NotImplementedException("waits for: audio synthesis");
        public virtual int TotalSamples => throw new NotImplementedException("waits for: audio synthesis");
        public virtual int ChannelSamples => throw new NotImplementedException("waits for: audio synthesis");
        public virtual int Read(float[] data, int offset, int count) => throw new NotImplementedException("waits for: audio synthesis");
        public virtual void Seek(int frame) => throw new NotImplementedException("waits for: audio synthesis");
        public virtual void Reset() => throw new NotImplementedException("waits for: audio synthesis");
        public virtual IEnumerable<double> GetChannelRMS() => throw new NotImplementedException("waits for: audio synthesis");
    }

    /// <summary>Whole clip held in memory (interleaved samples, 44100 Hz).</summary>
    public class SimpleAudioClip : IBGCStream
    {
        public float[] Samples { get; }
        public int Channels { get; }
        public float SamplingRate => 44100f;
        public int TotalSamples => Samples.Length;
        public int ChannelSamples => Samples.Length / Channels;

        private int position;

        public SimpleAudioClip(float[] samples, int channels)
        {
            Samples = samples;
            Channels = channels;
        }

        public int Read(float[] data, int offset, int count)
        {
            int copied = Math.Min(count, Samples.Length - position);
            Array.Copy(Samples, position, data, offset, copied);
            position += copied;
            return copied;
        }

        public void Seek(int frame) => position = Math.Clamp(frame * Channels, 0, Samples.Length);

        public void Reset() => position = 0;

        public IEnumerable<double> GetChannelRMS()
        {
            double[] sums = new double[Channels];
            for (int i = 0; i < Samples.Length; i++)
            {
                sums[i % Channels] += Samples[i] * Samples[i];
            }

            for (int channel = 0; channel < Channels; channel++)
            {
                yield return ChannelSamples == 0 ? 0.0 : Math.Sqrt(sums[channel] / ChannelSamples);
            }
        }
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
