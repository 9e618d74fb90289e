// Working replacement of the maker's toolkit, called members only: window shapes (callers use both spellings).
using System;
using BGC.Audio.Envelopes;
using MathNet.Numerics;

namespace BGC.Audio.Windowing
{
    public enum Function
    {
        Hann,
        ApproximateKBDWindow
    }

    public static class Windowing
    {
        public enum Function
        {
            Hann,
            ApproximateKBDWindow
        }
    }

    /// <summary>Rises over the first frames, falls over the last ones (mirrored), 1 between.</summary>
    internal sealed class WindowEnvelope : BGCEnvelopeStream
    {
        /// <summary>Kaiser parameter α of the Kaiser-Bessel-derived ramp.</summary>
        private const double KaiserAlpha = 4.0;

        public WindowEnvelope(Function function, int frames, int length)
            : this(Ramp(function, Math.Min(frames, length / 2)), length)
        {
        }

        private WindowEnvelope(double[] ramp, int length)
            : base(length, i => i < ramp.Length ? ramp[i] : length - 1 - i < ramp.Length ? ramp[length - 1 - i] : 1.0)
        {
        }

        private static double[] Ramp(Function function, int frames)
        {
            double[] ramp = new double[frames];
            switch (function)
            {
                case Function.Hann:
                    for (int i = 0; i < frames; i++)
                    {
                        ramp[i] = 0.5 - 0.5 * Math.Cos(Math.PI * i / frames);
                    }

                    break;
                case Function.ApproximateKBDWindow:
                    // Square root of the normalized running sum of a Kaiser window of frames + 1 points.
                    double sum = 0.0;
                    for (int i = 0; i <= frames; i++)
                    {
                        double x = 2.0 * i / frames - 1.0;
                        sum += SpecialFunctions.BesselI0(Math.PI * KaiserAlpha * Math.Sqrt(Math.Max(0.0, 1.0 - x * x)));
                        if (i < frames)
                        {
                            ramp[i] = sum;
                        }
                    }

                    for (int i = 0; i < frames; i++)
                    {
                        ramp[i] = Math.Sqrt(ramp[i] / sum);
                    }

                    break;
                default:
                    throw new ArgumentException($"Unexpected window function: {function}");
            }

            return ramp;
        }
    }
}
