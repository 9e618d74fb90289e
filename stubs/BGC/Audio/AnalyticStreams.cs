// Working replacement of the maker's toolkit, called members only: complex (analytic) streams.
using System;
using System.Linq;
using BGC.Mathematics;
using MathNet.Numerics.IntegralTransforms;
using NComplex = System.Numerics.Complex;

namespace BGC.Audio.AnalyticStreams
{
    /// <summary>Mono stream of complex samples.</summary>
    public interface IAnalyticStream
    {
        double SamplingRate { get; }
        int Samples { get; }

        int Read(Complex64[] data, int offset, int count);
        void Reset();
    }

    public static class AnalyticStreamExtensions
    {
        /// <summary>Analytic signal x + i·H(x) of a finite mono stream (negative frequencies removed by FFT).</summary>
        public static IAnalyticStream ToAnalyticStream(this IBGCStream stream)
        {
            float[] samples = stream.Cache().Samples;
            int length = samples.Length;
            NComplex[] spectrum = samples.Select(x => new NComplex(x, 0.0)).ToArray();
            Fourier.Forward(spectrum, FourierOptions.Matlab);
            for (int k = 1; k < length; k++)
            {
                spectrum[k] *= 2 * k < length ? 2.0 : 2 * k == length ? 1.0 : 0.0;
            }

            Fourier.Inverse(spectrum, FourierOptions.Matlab);
            return new AnalyticClip(spectrum.Select(x => new Complex64(x.Real, x.Imaginary)).ToArray(), stream.SamplingRate);
        }

        /// <summary>Magnitude, same length and rate.</summary>
        public static IBGCStream ToEnvelopeStream(this IAnalyticStream stream)
        {
            Complex64[] samples = new Complex64[stream.Samples];
            stream.Reset();
            int position = 0;
            int read;
            while (position < samples.Length && (read = stream.Read(samples, position, samples.Length - position)) > 0)
            {
                position += read;
            }

            return new SimpleAudioClip(samples.Select(x => (float)x.Magnitude).ToArray(), 1, (float)stream.SamplingRate);
        }

        private sealed class AnalyticClip : IAnalyticStream
        {
            private readonly Complex64[] samples;
            private int position;

            public AnalyticClip(Complex64[] samples, double samplingRate)
            {
                this.samples = samples;
                SamplingRate = samplingRate;
            }

            public double SamplingRate { get; }
            public int Samples => samples.Length;

            public int Read(Complex64[] data, int offset, int count)
            {
                int copied = Math.Min(count, samples.Length - position);
                Array.Copy(samples, position, data, offset, copied);
                position += copied;
                return copied;
            }

            public void Reset() => position = 0;
        }
    }
}
