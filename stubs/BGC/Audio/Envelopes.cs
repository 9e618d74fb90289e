// Working replacement of the maker's toolkit, called members only: mono gain envelopes (lengths in frames, 44100 Hz).
using System;
using System.Collections.Generic;
using System.Linq;

namespace BGC.Audio.Envelopes
{
    /// <summary>Mono gain per frame; Samples is int.MaxValue for endless envelopes.</summary>
    public interface IBGCEnvelopeStream
    {
        float SamplingRate { get; }
        int Samples { get; }

        int Read(float[] data, int offset, int count);
        void Reset();
    }

    /// <summary>Base of the toolkit's envelopes: a gain computed per frame index.</summary>
    public abstract class BGCEnvelopeStream : IBGCEnvelopeStream
    {
        protected const float Rate = 44100f;

        private readonly Func<int, double> gain;
        private int position;

        protected BGCEnvelopeStream(int samples, Func<int, double> gain)
        {
            Samples = samples;
            this.gain = gain;
        }

        public float SamplingRate => Rate;
        public virtual int Samples { get; }

        public virtual int Read(float[] data, int offset, int count)
        {
            int frames = Math.Min(count, Samples - position);
            for (int i = 0; i < frames; i++)
            {
                data[offset + i] = (float)gain(position + i);
            }

            position += frames;
            return frames;
        }

        public virtual void Reset() => position = 0;
    }

    /// <summary>exp(−½((t−peakTime)/σ)²) with σ = width/(2·sigmaFloor), from 0 to peakTime + width/2 (seconds).</summary>
    public class GaussianEnvelope : BGCEnvelopeStream
    {
        public GaussianEnvelope(double width, double peakTime, double sigmaFloor)
            : base((int)Math.Round((peakTime + width / 2.0) * Rate),
                i => Math.Exp(-0.5 * Math.Pow((i / (double)Rate - peakTime) * 2.0 * sigmaFloor / width, 2.0)))
        {
        }
    }

    /// <summary>Constant gain, endless unless a frame count is given.</summary>
    public class ConstantEnvelope : BGCEnvelopeStream
    {
        public ConstantEnvelope(double value, int frames = int.MaxValue)
            : base(Math.Max(frames, 0), i => value)
        {
        }
    }

    public static class CosineEnvelope
    {
        /// <summary>Onset ramp 0.54 − 0.46·cos(πt/T) over T seconds.</summary>
        public static IBGCEnvelopeStream HammingWindow(double seconds) => new HammingRamp(seconds);

        private sealed class HammingRamp : BGCEnvelopeStream
        {
            public HammingRamp(double seconds)
                : base((int)Math.Round(seconds * Rate), i => 0.54 - 0.46 * Math.Cos(Math.PI * i / (seconds * Rate)))
            {
            }
        }
    }

    /// <summary>Plays envelopes back to back.</summary>
    public class EnvelopeConcatenator : BGCEnvelopeStream
    {
        private readonly List<IBGCEnvelopeStream> envelopes;
        private int current;

        public EnvelopeConcatenator(params IBGCEnvelopeStream[] envelopes)
            : base(0, null)
        {
            this.envelopes = new List<IBGCEnvelopeStream>(envelopes);
        }

        public override int Samples =>
            (int)Math.Min(int.MaxValue, envelopes.Sum(x => (long)x.Samples));

        public override int Read(float[] data, int offset, int count)
        {
            int written = 0;
            while (written < count && current < envelopes.Count)
            {
                int read = envelopes[current].Read(data, offset + written, count - written);
                if (read == 0)
                {
                    current++;
                }

                written += read;
            }

            return written;
        }

        public override void Reset()
        {
            current = 0;
            envelopes.ForEach(x => x.Reset());
        }
    }
}
