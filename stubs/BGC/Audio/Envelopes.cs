// Working replacement of the maker's toolkit, called members only: mono gain envelopes (lengths in frames, 44100 Hz).
using System;
using System.Collections.Generic;

namespace BGC.Audio.Envelopes
{
    /// <summary>Mono gain per frame; Samples is int.MaxValue for endless envelopes.</summary>
    public interface IBGCEnvelopeStream
    {
        float SamplingRate { get; }
        int Samples { get; }

        int Read(float[] data, int offset, int count);
        void Seek(int position);
        void Reset();
    }

    /// <summary>Base of the toolkit's envelopes whose rendering is still to be written.</summary>
    public abstract class BGCEnvelopeStream : IBGCEnvelopeStream
    {
        public virtual float SamplingRate => throw new NotImplementedException("waits for: audio synthesis");
        public virtual int Samples => throw new NotImplementedException("waits for: audio synthesis");
        public virtual int Read(float[] data, int offset, int count) => throw new NotImplementedException("waits for: audio synthesis");
        public virtual void Seek(int position) => throw new NotImplementedException("waits for: audio synthesis");
        public virtual void Reset() => throw new NotImplementedException("waits for: audio synthesis");
    }

    /// <summary>exp(−½((t−peakTime)/σ)²) with σ = width/(2·sigmaFloor), from 0 to peakTime + width/2 (seconds).</summary>
    public class GaussianEnvelope : BGCEnvelopeStream
    {
        private readonly double width;
        private readonly double peakTime;
        private readonly double sigmaFloor;

        public GaussianEnvelope(double width, double peakTime, double sigmaFloor)
        {
            this.width = width;
            this.peakTime = peakTime;
            this.sigmaFloor = sigmaFloor;
        }
    }

    /// <summary>Constant gain, endless unless a frame count is given.</summary>
    public class ConstantEnvelope : BGCEnvelopeStream
    {
        private readonly double value;
        private readonly int frames;

        public ConstantEnvelope(double value, int frames = int.MaxValue)
        {
            this.value = value;
            this.frames = frames;
        }
    }

    public static class CosineEnvelope
    {
        /// <summary>Onset ramp 0.54 − 0.46·cos(πt/T) over T seconds.</summary>
        public static IBGCEnvelopeStream HammingWindow(double seconds) =>
            throw new NotImplementedException("waits for: audio synthesis");
    }

    /// <summary>Plays envelopes back to back.</summary>
    public class EnvelopeConcatenator : BGCEnvelopeStream
    {
        private readonly List<IBGCEnvelopeStream> envelopes;

        public EnvelopeConcatenator(params IBGCEnvelopeStream[] envelopes)
        {
            this.envelopes = new List<IBGCEnvelopeStream>(envelopes);
        }
    }
}
