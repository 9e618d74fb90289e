// Working replacement of the maker's toolkit, called members only: complex (analytic) streams.
using System;
using BGC.Mathematics;

namespace BGC.Audio.AnalyticStreams
{
    /// <summary>Mono stream of complex samples.</summary>
    public interface IAnalyticStream
    {
        double SamplingRate { get; }
        int Samples { get; }

        int Read(Complex64[] data, int offset, int count);
        void Seek(int position);
        void Reset();
    }

    public static class AnalyticStreamExtensions
    {
        /// <summary>Analytic signal (Hilbert transform) of a finite mono stream.</summary>
        public static IAnalyticStream ToAnalyticStream(this IBGCStream stream) =>
            throw new NotImplementedException("waits for: audio synthesis");

        /// <summary>Magnitude, same length and rate.</summary>
        public static IBGCStream ToEnvelopeStream(this IAnalyticStream stream) =>
            throw new NotImplementedException("waits for: audio synthesis");
    }
}
