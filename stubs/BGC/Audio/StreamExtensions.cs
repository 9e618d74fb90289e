// Working replacement of the maker's toolkit, called members only: stream operations (lengths in frames, 44100 Hz).
using System;
using System.Collections.Generic;
using System.Linq;
using BGC.Audio.Envelopes;
using BGC.Audio.Filters;

namespace BGC.Audio
{
    /// <summary>
    /// Builds chains of streams: most operations wrap the source in a lazy stream (channel gains,
    /// silence padding, truncation, envelope, fork readers) that pulls from it on Read and passes
    /// Reset down to it. Cache, StreamCache, Split and SlowRangeFitter instead render a finite
    /// stream into memory, resetting it before and after, and throw for an endless one.
    /// ChannelGainStream and EnvelopedStream keep calling Read until their count is met or the
    /// source returns 0. Fork's two readers share one ForkBuffer, which holds the samples between
    /// their positions and restarts the source when a reader rewinds after samples were dropped.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>Renders the whole finite stream from its start.</summary>
        public static SimpleAudioClip Cache(this IBGCStream stream)
        {
            if (stream.ChannelSamples == int.MaxValue)
            {
                throw new InvalidOperationException("An endless stream can't be cached; truncate it or apply an envelope.");
            }

            stream.Reset();
            float[] samples = new float[stream.TotalSamples];
            int position = 0;
            int read;
            while (position < samples.Length && (read = stream.Read(samples, position, samples.Length - position)) > 0)
            {
                position += read;
            }

            stream.Reset();
            return new SimpleAudioClip(samples, stream.Channels, stream.SamplingRate);
        }

        /// <summary>Caching wrapper, so later splits read the source once.</summary>
        public static IBGCStream StreamCache(this IBGCStream stream) => stream.Cache();

        /// <summary>Mono becomes duplicated stereo; stereo is unchanged.</summary>
        public static IBGCStream SafeStereoUpChannel(this IBGCStream stream) =>
            stream.Channels == 1 ? stream.UpChannel(2) : stream;

        /// <summary>Mono duplicated into the given number of channels.</summary>
        public static IBGCStream UpChannel(this IBGCStream stream, int channels) =>
            stream.Channels == channels ? stream : new ChannelGainStream(stream, Enumerable.Repeat(1.0, channels).ToArray());

        /// <summary>Mono to stereo: Left = [x,0], Right = [0,x], Both = [x,x].</summary>
        public static IBGCStream SelectiveUpChannel(this IBGCStream stream, AudioChannel channel)
        {
            switch (channel)
            {
                case AudioChannel.Left: return new ChannelGainStream(stream, new[] { 1.0, 0.0 });
                case AudioChannel.Right: return new ChannelGainStream(stream, new[] { 0.0, 1.0 });
                case AudioChannel.Both: return new ChannelGainStream(stream, new[] { 1.0, 1.0 });
                default: throw new ArgumentException($"Unexpected AudioChannel: {channel}");
            }
        }

        /// <summary>Scales the whole stream by 1/peak when its peak exceeds 1.</summary>
        public static IBGCStream SlowRangeFitter(this IBGCStream stream)
        {
            SimpleAudioClip clip = stream.Cache();
            float peak = clip.Samples.Length == 0 ? 0f : clip.Samples.Max(Math.Abs);
            if (peak > 1f)
            {
                for (int i = 0; i < clip.Samples.Length; i++)
                {
                    clip.Samples[i] /= peak;
                }
            }

            return clip;
        }

        /// <summary>Seconds.</summary>
        public static double Duration(this IBGCStream stream) => stream.ChannelSamples / (double)stream.SamplingRate;

        /// <summary>Stereo to mono: returns the left channel, gives the right.</summary>
        public static IBGCStream Split(this IBGCStream stream, out IBGCStream right)
        {
            SimpleAudioClip clip = stream.Cache();
            float[] left = new float[clip.ChannelSamples];
            float[] rightSamples = new float[clip.ChannelSamples];
            for (int i = 0; i < left.Length; i++)
            {
                left[i] = clip.Samples[2 * i];
                rightSamples[i] = clip.Samples[2 * i + 1];
            }

            right = new SimpleAudioClip(rightSamples, 1, clip.SamplingRate);
            return new SimpleAudioClip(left, 1, clip.SamplingRate);
        }

        /// <summary>Two readers of identical samples of one source (endless allowed; only the lag is buffered).</summary>
        public static IBGCStream Fork(this IBGCStream stream, out IBGCStream other)
        {
            ForkBuffer buffer = new ForkBuffer(stream);
            other = new ForkReader(buffer, 1);
            return new ForkReader(buffer, 0);
        }

        /// <summary>Delays by round(seconds·fs) silent frames.</summary>
        public static IBGCStream TimeShift(this IBGCStream stream, double seconds)
        {
            int frames = (int)Math.Round(seconds * stream.SamplingRate);
            if (frames < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(seconds), "Only delays are supported.");
            }

            return stream.Center(frames, 0);
        }

        /// <summary>Keeps the first frames.</summary>
        public static IBGCStream Truncate(this IBGCStream stream, int frames) => new TruncatedStream(stream, frames);

        /// <summary>Pads silence before and after.</summary>
        public static IBGCStream Center(this IBGCStream stream, int preFrames, int postFrames) =>
            new PaddedStream(stream, preFrames, postFrames);

        /// <summary>Scales a finite stream to the toolkit's standard RMS.</summary>
        public static IBGCStream StandardizeRMS(this IBGCStream stream) => stream.StandardizeRMS(Normalization.StandardRMS);

        /// <summary>Scales a stream so that its loudest channel has the target RMS.</summary>
        public static IBGCStream StandardizeRMS(this IBGCStream stream, double rms)
        {
            double current = stream.GetChannelRMS().Max();
            return new NormalizerFilter(stream, current > 0.0 ? rms / current : 0.0);
        }

        /// <summary>Multiplies every channel by the mono envelope; length = the shorter of both.</summary>
        public static IBGCStream ApplyEnvelope(this IBGCStream stream, IBGCEnvelopeStream envelope) =>
            new EnvelopedStream(stream, envelope);

        /// <summary>Fades in over the first and out over the last frames with the given shape.</summary>
        public static IBGCStream Window(this IBGCStream stream, Windowing.Function function, int frames) =>
            stream.ApplyEnvelope(new Windowing.WindowEnvelope(function, frames, stream.ChannelSamples));

        public static IBGCStream Window(this IBGCStream stream, Windowing.Windowing.Function function, int frames) =>
            stream.Window((Windowing.Function)function, frames);

        /// <summary>Pads every stream symmetrically to the longest length (at least minimumDuration seconds).</summary>
        public static IEnumerable<IBGCStream> EqualizeAndCenter(this IEnumerable<IBGCStream> streams, double minimumDuration)
        {
            List<IBGCStream> list = streams.ToList();
            int length = list.Count == 0 ? 0 :
                Math.Max(list.Max(x => x.ChannelSamples), (int)Math.Round(minimumDuration * list[0].SamplingRate));
            return list.Select(x => x.Center((length - x.ChannelSamples) / 2, length - x.ChannelSamples - (length - x.ChannelSamples) / 2));
        }

        /// <summary>Reads frames from a stream into a buffer sized to hold them; returns the frames read.</summary>
        internal static int ReadFrames(this IBGCStream stream, ref float[] buffer, int frames)
        {
            int count = frames * stream.Channels;
            if (buffer == null || buffer.Length < count)
            {
                buffer = new float[count];
            }

            int total = 0;
            int read;
            while (total < count && (read = stream.Read(buffer, total, count - total)) > 0)
            {
                total += read;
            }

            return total / stream.Channels;
        }
    }

    /// <summary>Mono source spread over channels with a gain each.</summary>
    internal sealed class ChannelGainStream : BGCStream
    {
        private readonly IBGCStream source;
        private readonly double[] gains;
        private float[] buffer;

        public ChannelGainStream(IBGCStream source, double[] gains)
        {
            if (source.Channels != 1)
            {
                throw new ArgumentException("Up-channelling needs a mono stream.");
            }

            this.source = source;
            this.gains = gains;
        }

        public override int Channels => gains.Length;
        public override float SamplingRate => source.SamplingRate;
        public override int ChannelSamples => source.ChannelSamples;

        public override int Read(float[] data, int offset, int count)
        {
            int frames = source.ReadFrames(ref buffer, count / gains.Length);
            for (int i = 0; i < frames; i++)
            {
                for (int channel = 0; channel < gains.Length; channel++)
                {
                    data[offset + i * gains.Length + channel] = (float)(gains[channel] * buffer[i]);
                }
            }

            return frames * gains.Length;
        }

        public override void Reset() => source.Reset();

        public override IEnumerable<double> GetChannelRMS()
        {
            double rms = source.GetChannelRMS().First();
            return gains.Select(gain => Math.Abs(gain) * rms).ToArray();
        }
    }

    /// <summary>Silence before and after a stream.</summary>
    internal sealed class PaddedStream : BGCStream
    {
        private readonly IBGCStream source;
        private readonly int preFrames;
        private readonly int postFrames;
        private int preLeft;
        private int postLeft;

        public PaddedStream(IBGCStream source, int preFrames, int postFrames)
        {
            this.source = source;
            this.preFrames = preFrames;
            this.postFrames = postFrames;
            Reset();
        }

        public override int Channels => source.Channels;
        public override float SamplingRate => source.SamplingRate;
        public override int ChannelSamples =>
            source.ChannelSamples == int.MaxValue ? int.MaxValue : source.ChannelSamples + preFrames + postFrames;

        public override int Read(float[] data, int offset, int count)
        {
            int written = Silence(ref preLeft, data, offset, count);
            while (written < count && preLeft == 0)
            {
                int read = source.Read(data, offset + written, count - written);
                if (read == 0)
                {
                    return written + Silence(ref postLeft, data, offset + written, count - written);
                }

                written += read;
            }

            return written;
        }

        private int Silence(ref int framesLeft, float[] data, int offset, int count)
        {
            int samples = Math.Min(count, framesLeft * Channels);
            Array.Clear(data, offset, samples);
            framesLeft -= samples / Channels;
            return samples;
        }

        public override void Reset()
        {
            source.Reset();
            preLeft = preFrames;
            postLeft = postFrames;
        }
    }

    /// <summary>The first frames of a stream.</summary>
    internal sealed class TruncatedStream : BGCStream
    {
        private readonly IBGCStream source;
        private readonly int frames;
        private int samplesLeft;

        public TruncatedStream(IBGCStream source, int frames)
        {
            this.source = source;
            this.frames = Math.Min(frames, source.ChannelSamples);
            samplesLeft = this.frames * source.Channels;
        }

        public override int Channels => source.Channels;
        public override float SamplingRate => source.SamplingRate;
        public override int ChannelSamples => frames;

        public override int Read(float[] data, int offset, int count)
        {
            int read = source.Read(data, offset, Math.Min(count, samplesLeft));
            samplesLeft -= read;
            return read;
        }

        public override void Reset()
        {
            source.Reset();
            samplesLeft = frames * source.Channels;
        }
    }

    /// <summary>Every channel multiplied by a mono envelope; ends with the shorter of both.</summary>
    internal sealed class EnvelopedStream : BGCStream
    {
        private readonly IBGCStream source;
        private readonly IBGCEnvelopeStream envelope;
        private float[] gains;

        public EnvelopedStream(IBGCStream source, IBGCEnvelopeStream envelope)
        {
            this.source = source;
            this.envelope = envelope;
        }

        public override int Channels => source.Channels;
        public override float SamplingRate => source.SamplingRate;
        public override int ChannelSamples => Math.Min(source.ChannelSamples, envelope.Samples);

        public override int Read(float[] data, int offset, int count)
        {
            int channels = source.Channels;
            int frames = count / channels;
            if (gains == null || gains.Length < frames)
            {
                gains = new float[frames];
            }

            int gainFrames = 0;
            int read;
            while (gainFrames < frames && (read = envelope.Read(gains, gainFrames, frames - gainFrames)) > 0)
            {
                gainFrames += read;
            }

            int samples = 0;
            while (samples < gainFrames * channels && (read = source.Read(data, offset + samples, gainFrames * channels - samples)) > 0)
            {
                samples += read;
            }

            for (int i = 0; i < samples; i++)
            {
                data[offset + i] *= gains[i / channels];
            }

            return samples;
        }

        public override void Reset()
        {
            source.Reset();
            envelope.Reset();
        }
    }

    /// <summary>Holds the samples one fork reader has and the other has not read yet.</summary>
    internal sealed class ForkBuffer
    {
        public readonly IBGCStream source;
        private readonly List<float> buffer = new List<float>();
        private readonly long[] positions = new long[2];
        private long bufferStart;
        private float[] chunk = new float[4096];

        public ForkBuffer(IBGCStream source)
        {
            this.source = source;
        }

        public int Read(int reader, float[] data, int offset, int count)
        {
            long position = positions[reader];
            while (bufferStart + buffer.Count < position + count)
            {
                int read = source.Read(chunk, 0, chunk.Length - chunk.Length % source.Channels);
                if (read == 0)
                {
                    break;
                }

                buffer.AddRange(new ArraySegment<float>(chunk, 0, read));
            }

            int copied = (int)Math.Max(0, Math.Min(count, bufferStart + buffer.Count - position));
            buffer.CopyTo((int)(position - bufferStart), data, offset, copied);
            positions[reader] += copied;
            long keepFrom = Math.Min(positions[0], positions[1]);
            buffer.RemoveRange(0, (int)(keepFrom - bufferStart));
            bufferStart = keepFrom;
            return copied;
        }

        /// <summary>One reader rewinds: the source restarts, the other reader's samples are read again from it.</summary>
        public void Reset(int reader)
        {
            positions[reader] = 0;
            if (bufferStart > 0)
            {
                source.Reset();
                buffer.Clear();
                bufferStart = 0;
            }
        }
    }

    internal sealed class ForkReader : BGCStream
    {
        private readonly ForkBuffer fork;
        private readonly int reader;

        public ForkReader(ForkBuffer fork, int reader)
        {
            this.fork = fork;
            this.reader = reader;
        }

        public override int Channels => fork.source.Channels;
        public override float SamplingRate => fork.source.SamplingRate;
        public override int ChannelSamples => fork.source.ChannelSamples;
        public override int Read(float[] data, int offset, int count) => fork.Read(reader, data, offset, count);
        public override void Reset() => fork.Reset(reader);
        public override IEnumerable<double> GetChannelRMS() => fork.source.GetChannelRMS();
    }
}
