// Working replacement of the maker's toolkit, called members only: tone and noise generators (44100 Hz, mono).
using System;
using System.Collections.Generic;
using System.Linq;
using BGC.Mathematics;
using MathNet.Numerics.IntegralTransforms;
using NComplex = System.Numerics.Complex;

namespace BGC.Audio.Synthesis
{
    /// <summary>Endless |A|·sin(2πft + arg A).</summary>
    public class SineWave : BGCStream
    {
        private readonly ComplexCarrierTone tone;
        private long position;

        public SineWave(ComplexCarrierTone tone)
        {
            this.tone = tone;
        }

        public override int Channels => 1;
        public override int ChannelSamples => int.MaxValue;

        public override int Read(float[] data, int offset, int count)
        {
            double magnitude = tone.amplitude.Magnitude;
            double phase = tone.amplitude.Phase;
            double step = 2.0 * Math.PI * tone.frequency / SamplingRate;
            for (int i = 0; i < count; i++)
            {
                data[offset + i] = (float)(magnitude * Math.Sin(step * position++ + phase));
            }

            return count;
        }

        public override void Reset() => position = 0;

        public override IEnumerable<double> GetChannelRMS() => new[] { tone.amplitude.Magnitude / Math.Sqrt(2.0) };
    }

    /// <summary>Endless white noise, uniform in [-1, 1] (RMS 1/√3); replays the same noise after Reset.</summary>
    public class ContinuousWhiteNoiseStream : BGCStream
    {
        private readonly int seed = CustomRandom.Next();
        private Random random;

        public ContinuousWhiteNoiseStream()
        {
            Reset();
        }

        public override int Channels => 1;
        public override int ChannelSamples => int.MaxValue;

        public override int Read(float[] data, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                data[offset + i] = (float)(2.0 * random.NextDouble() - 1.0);
            }

            return count;
        }

        public override void Reset() => random = new Random(seed);

        public override IEnumerable<double> GetChannelRMS() => new[] { 1.0 / Math.Sqrt(3.0) };
    }

    /// <summary>
    /// Endless sum of tones by inverse FFT overlap-add (hop = frameSize/overlapFactor). Each frame's spectrum holds
    /// every tone's Hann-windowed spectrum (the window's transform at the tone's exact frequency, its nearest bins), so
    /// the frames add up to Σ|A|·sin(2πft + arg A) without rounding frequencies to bins.
    /// </summary>
    public class ContinuousFrequencyDomainToneComposer : BGCStream
    {
        /// <summary>Bins on each side of a tone (the Hann transform falls off as the cube of the distance).</summary>
        private const int SideBins = 8;

        private readonly List<ComplexCarrierTone> carrierTones;
        private readonly int frameSize;
        private readonly int hop;
        private readonly double[] overlap;
        private readonly NComplex[] spectrum;
        private long frameStart;
        private int blockPosition;

        public ContinuousFrequencyDomainToneComposer(IEnumerable<ComplexCarrierTone> carrierTones, int frameSize, int overlapFactor)
        {
            this.carrierTones = new List<ComplexCarrierTone>(carrierTones);
            this.frameSize = frameSize;
            hop = Math.Max(1, frameSize / Math.Max(1, overlapFactor));
            overlap = new double[frameSize];
            spectrum = new NComplex[frameSize];
            Reset();
        }

        public override int Channels => 1;
        public override int ChannelSamples => int.MaxValue;

        public override int Read(float[] data, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                while (blockPosition == hop || frameStart < 0)
                {
                    NextFrame();
                }

                data[offset + i] = (float)overlap[blockPosition++];
            }

            return count;
        }

        /// <summary>Drops the emitted hop, adds the next frame; overlap[0..hop) is then complete.</summary>
        private void NextFrame()
        {
            Array.Copy(overlap, hop, overlap, 0, frameSize - hop);
            Array.Clear(overlap, frameSize - hop, hop);
            frameStart += hop;
            blockPosition = 0;

            // Rectangular frames (no overlap) need every bin; overlapping Hann frames sum to frameSize / (2·hop).
            bool rectangular = hop == frameSize;
            double norm = rectangular ? 1.0 : 2.0 * hop / frameSize;
            Array.Clear(spectrum, 0, frameSize);
            foreach (ComplexCarrierTone tone in carrierTones)
            {
                double centre = tone.frequency * frameSize / SamplingRate;
                double phase = 2.0 * Math.PI * tone.frequency * frameStart / SamplingRate + tone.amplitude.Phase - Math.PI / 2.0;
                NComplex scale = NComplex.FromPolarCoordinates(tone.amplitude.Magnitude * norm, phase);
                int low = rectangular ? 0 : (int)Math.Floor(centre) - SideBins;
                int high = rectangular ? frameSize - 1 : (int)Math.Ceiling(centre) + SideBins;
                for (int k = low; k <= high; k++)
                {
                    double v = k - centre;
                    NComplex weight = rectangular ? Dirichlet(v) : 0.5 * Dirichlet(v) - 0.25 * Dirichlet(v - 1.0) - 0.25 * Dirichlet(v + 1.0);
                    spectrum[((k % frameSize) + frameSize) % frameSize] += scale * weight;
                }
            }

            Fourier.Inverse(spectrum, FourierOptions.Matlab);
            for (int i = 0; i < frameSize; i++)
            {
                overlap[i] += spectrum[i].Real;
            }
        }

        /// <summary>Σ_{m&lt;N} e^(−i2πνm/N): the transform of a rectangular frame, ν bins from the tone.</summary>
        private NComplex Dirichlet(double v)
        {
            double denominator = Math.Sin(Math.PI * v / frameSize);
            double magnitude = Math.Abs(denominator) < 1e-12 ? frameSize : Math.Sin(Math.PI * v) / denominator;
            return NComplex.FromPolarCoordinates(magnitude, -Math.PI * v * (frameSize - 1) / frameSize);
        }

        public override void Reset()
        {
            Array.Clear(overlap, 0, frameSize);
            frameStart = -frameSize;
            blockPosition = hop;
        }

        public override IEnumerable<double> GetChannelRMS() =>
            new[] { Math.Sqrt(carrierTones.Sum(x => x.amplitude.Magnitude * x.amplitude.Magnitude) / 2.0) };
    }

    /// <summary>Sum of tones from one inverse FFT frame (tones in their nearest bins), duration seconds long.</summary>
    public class SingleFrequencyDomainToneComposer : SimpleAudioClip
    {
        public SingleFrequencyDomainToneComposer(IEnumerable<ComplexCarrierTone> carrierTones, double duration)
            : base(Compose(carrierTones, (int)Math.Round(duration * 44100.0)), 1)
        {
        }

        private static float[] Compose(IEnumerable<ComplexCarrierTone> carrierTones, int frames)
        {
            NComplex[] spectrum = new NComplex[FrameSize(frames)];
            foreach (ComplexCarrierTone tone in carrierTones)
            {
                AddTone(spectrum, tone.frequency, tone.amplitude.Magnitude, tone.amplitude.Phase);
            }

            return Render(spectrum, frames);
        }

        internal static int FrameSize(int frames)
        {
            int size = 1;
            while (size < frames)
            {
                size <<= 1;
            }

            return size;
        }

        /// <summary>Adds magnitude·sin(2πft + phase) (frequency rounded to a bin) to a spectrum for Render.</summary>
        internal static void AddTone(NComplex[] spectrum, double frequency, double magnitude, double phase)
        {
            int bin = (int)Math.Round(frequency * spectrum.Length / 44100.0);
            if (bin >= 0 && bin < spectrum.Length / 2)
            {
                spectrum[bin] += NComplex.FromPolarCoordinates(magnitude * spectrum.Length, phase - Math.PI / 2.0);
            }
        }

        /// <summary>Inverse FFT (in place); the first frames of its real part.</summary>
        internal static float[] Render(NComplex[] spectrum, int frames)
        {
            Fourier.Inverse(spectrum, FourierOptions.Matlab);
            float[] samples = new float[frames];
            for (int i = 0; i < frames; i++)
            {
                samples[i] = (float)spectrum[i].Real;
            }

            return samples;
        }
    }

    public static class ToneExtensions
    {
        public static IBGCStream ToWaveStream(this ComplexCarrierTone tone) => new SineWave(tone);
    }

    /// <summary>
    /// Finite moving-ripple noise: components from carrierLowFrequency over carrierBandwidth octaves (spacing in
    /// octaves for Log, Hz for Harmonic), random phases, each scaled by the ripple g(sin(2π(ω·t ∓ Ω·x))), x in octaves
    /// above the lowest, minus for Up (the ripple moves up in frequency). The depth is in dB peak to trough
    /// (g(u) = 10^(depth·u/40)); 0 gives a flat envelope. rippleFrequency is not used.
    /// </summary>
    public class ChiSTMAudioClip : SimpleAudioClip
    {
        public enum RippleDirection
        {
            Up,
            Down
        }

        public enum ComponentSpacing
        {
            Log,
            Harmonic
        }

        /// <summary>Points of the numeric Fourier series of the ripple, and the highest harmonic kept.</summary>
        private const int SeriesPoints = 64;
        private const int MaxHarmonic = 24;

        public ChiSTMAudioClip(
            double duration,
            double carrierLowFrequency,
            double carrierBandwidth,
            double carrierSpacing,
            double modulationDepth,
            double spectralModRate,
            double temporalModRate,
            double rippleFrequency,
            RippleDirection rippleDirection,
            ComponentSpacing componentSpacing,
            Random randomizer)
            : base(Render(duration, carrierLowFrequency, carrierBandwidth, carrierSpacing, modulationDepth, spectralModRate,
                temporalModRate, rippleDirection, componentSpacing, randomizer), 1)
        {
        }

        /// <summary>
        /// Σ_k g(sin θ_k(t))·s_k(t) with θ_k = α(t) ∓ β_k is expanded in the harmonics of g: c₀·Σs_k plus, per
        /// harmonic n, time functions of nα times the static sums Σcos(nβ_k)s_k and Σsin(nβ_k)s_k, each one inverse FFT.
        /// </summary>
        private static float[] Render(double duration, double lowFrequency, double bandwidth, double spacing, double depth,
            double spectralRate, double temporalRate, RippleDirection direction, ComponentSpacing componentSpacing, Random random)
        {
            int frames = (int)Math.Round(duration * 44100.0);
            double highFrequency = lowFrequency * Math.Pow(2.0, bandwidth);
            List<double> frequencies = new List<double>();
            for (int k = 0; spacing > 0.0; k++)
            {
                double f = componentSpacing == ComponentSpacing.Log ? lowFrequency * Math.Pow(2.0, k * spacing) : lowFrequency + k * spacing;
                if (f > highFrequency * (1.0 + 1e-9))
                {
                    break;
                }

                frequencies.Add(f);
            }

            double amplitude = 1.0 / Math.Sqrt(Math.Max(1, frequencies.Count));
            double[] phases = frequencies.Select(x => 2.0 * Math.PI * random.NextDouble()).ToArray();
            double[] beta = frequencies.Select(x => 2.0 * Math.PI * spectralRate * Math.Log(x / lowFrequency, 2.0)).ToArray();
            double sign = direction == RippleDirection.Up ? -1.0 : 1.0;

            // Fourier series of g(sin θ) = c₀ + Σ a_n cos nθ + b_n sin nθ.
            double[] g = Enumerable.Range(0, SeriesPoints)
                .Select(j => Math.Pow(10.0, depth * Math.Sin(2.0 * Math.PI * j / SeriesPoints) / 40.0)).ToArray();
            double c0 = g.Average();
            float[] output = Static(frequencies, phases, amplitude, k => c0, frames);
            for (int n = 1; n <= MaxHarmonic; n++)
            {
                int harmonic = n;
                double a = 2.0 / SeriesPoints * Enumerable.Range(0, SeriesPoints).Sum(j => g[j] * Math.Cos(2.0 * Math.PI * harmonic * j / SeriesPoints));
                double b = 2.0 / SeriesPoints * Enumerable.Range(0, SeriesPoints).Sum(j => g[j] * Math.Sin(2.0 * Math.PI * harmonic * j / SeriesPoints));
                if (Math.Abs(a) + Math.Abs(b) < 1e-6 * c0)
                {
                    continue;
                }

                // With θ = α + sign·β: cos nθ = cos nα·cos nβ − sign·sin nα·sin nβ, sin nθ = sin nα·cos nβ + sign·cos nα·sin nβ.
                float[] cosSum = Static(frequencies, phases, amplitude, k => Math.Cos(harmonic * beta[k]), frames);
                float[] sinSum = Static(frequencies, phases, amplitude, k => Math.Sin(harmonic * beta[k]), frames);
                for (int i = 0; i < frames; i++)
                {
                    double alpha = 2.0 * Math.PI * temporalRate * harmonic * i / 44100.0;
                    double cosAlpha = Math.Cos(alpha);
                    double sinAlpha = Math.Sin(alpha);
                    output[i] += (float)(a * (cosAlpha * cosSum[i] - sign * sinAlpha * sinSum[i])
                        + b * (sinAlpha * cosSum[i] + sign * cosAlpha * sinSum[i]));
                }
            }

            return output;
        }

        /// <summary>Σ_k weight(k)·amplitude·sin(2πf_k t + φ_k) over the first frames.</summary>
        private static float[] Static(List<double> frequencies, double[] phases, double amplitude, Func<int, double> weight, int frames)
        {
            NComplex[] spectrum = new NComplex[SingleFrequencyDomainToneComposer.FrameSize(frames)];
            for (int k = 0; k < frequencies.Count; k++)
            {
                SingleFrequencyDomainToneComposer.AddTone(spectrum, frequencies[k], weight(k) * amplitude, phases[k]);
            }

            return SingleFrequencyDomainToneComposer.Render(spectrum, frames);
        }
    }
}
