// Working replacement of the maker's toolkit, called members only: stream combiners and level filters.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BGC.Audio.Filters
{
    /// <summary>
    /// Sample sum; length of the longest input, mono inputs up-channelled when mixed with stereo.
    /// Without inputs it is empty mono.
    /// </summary>
    public class StreamAdder : BGCStream
    {
        private readonly List<IBGCStream> streams;
        private float[] buffer;

        public StreamAdder(params IBGCStream[] streams)
        {
            this.streams = new List<IBGCStream>(streams);
        }

        public StreamAdder(IEnumerable<IBGCStream> streams)
        {
            this.streams = new List<IBGCStream>(streams);
        }

        public void AddStream(IBGCStream stream) => streams.Add(stream);

        public override int Channels => streams.Count == 0 ? 1 : streams.Max(x => x.Channels);
        public override float SamplingRate => streams.Count == 0 ? 44100f : streams[0].SamplingRate;
        public override int ChannelSamples => streams.Count == 0 ? 0 : streams.Max(x => x.ChannelSamples);

        public override int Read(float[] data, int offset, int count)
        {
            int channels = Channels;
            int frames = count / channels;
            Array.Clear(data, offset, frames * channels);
            int maxFrames = 0;
            foreach (IBGCStream stream in streams)
            {
                int read = stream.ReadFrames(ref buffer, frames);
                int inChannels = stream.Channels;
                for (int i = 0; i < read; i++)
                {
                    for (int channel = 0; channel < channels; channel++)
                    {
                        data[offset + i * channels + channel] += buffer[i * inChannels + (inChannels == 1 ? 0 : channel)];
                    }
                }

                maxFrames = Math.Max(maxFrames, read);
            }

            return maxFrames * channels;
        }

        public override void Reset() => streams.ForEach(x => x.Reset());
    }

    /// <summary>Plays streams one after the other.</summary>
    public class StreamConcatenator : BGCStream
    {
        private readonly List<IBGCStream> streams = new List<IBGCStream>();
        private int current;

        public void AddStream(IBGCStream stream) => streams.Add(stream);

        public override int Channels => streams.Count == 0 ? 1 : streams[0].Channels;
        public override float SamplingRate => streams.Count == 0 ? 44100f : streams[0].SamplingRate;
        public override int ChannelSamples => (int)Math.Min(int.MaxValue, streams.Sum(x => (long)x.ChannelSamples));

        public override int Read(float[] data, int offset, int count)
        {
            int written = 0;
            while (written < count && current < streams.Count)
            {
                int read = streams[current].Read(data, offset + written, count - written);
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
            streams.ForEach(x => x.Reset());
        }
    }

    /// <summary>N mono streams become one N-channel stream (as long as the longest).</summary>
    public class StreamMergeFilter : BGCStream
    {
        private readonly List<IBGCStream> monoStreams;
        private float[] buffer;

        public StreamMergeFilter(IEnumerable<IBGCStream> monoStreams)
        {
            this.monoStreams = new List<IBGCStream>(monoStreams);
        }

        public override int Channels => monoStreams.Count;
        public override float SamplingRate => monoStreams[0].SamplingRate;
        public override int ChannelSamples => monoStreams.Max(x => x.ChannelSamples);

        public override int Read(float[] data, int offset, int count)
        {
            int channels = Channels;
            int frames = count / channels;
            Array.Clear(data, offset, frames * channels);
            int maxFrames = 0;
            for (int channel = 0; channel < channels; channel++)
            {
                int read = monoStreams[channel].ReadFrames(ref buffer, frames);
                for (int i = 0; i < read; i++)
                {
                    data[offset + i * channels + channel] = buffer[i];
                }

                maxFrames = Math.Max(maxFrames, read);
            }

            return maxFrames * channels;
        }

        public override void Reset() => monoStreams.ForEach(x => x.Reset());
    }

    /// <summary>
    /// Scales a stream (endless allowed) so that its loudest channel plays at a dB SPL level of a calibration profile:
    /// gain = (StandardRMS / RMS) · 10^((level − reference level) / 20). Channels keep their ratios; silence stays silent.
    /// </summary>
    public class NormalizerFilter : BGCStream
    {
        private readonly IBGCStream stream;
        private readonly double gain;

        public NormalizerFilter(IBGCStream stream, double levelDB, Calibration.Source source)
            : this(stream, LevelGain(stream, levelDB, source))
        {
        }

        internal NormalizerFilter(IBGCStream stream, double gain)
        {
            this.stream = stream;
            this.gain = gain;
        }

        private static double LevelGain(IBGCStream stream, double levelDB, Calibration.Source source)
        {
            double rms = stream.GetChannelRMS().Max();
            return rms > 0.0
                ? Normalization.StandardRMS / rms * Math.Pow(10.0, (levelDB - Calibration.GetReferenceLevel(source)) / 20.0)
                : 0.0;
        }

        public override int Channels => stream.Channels;
        public override float SamplingRate => stream.SamplingRate;
        public override int ChannelSamples => stream.ChannelSamples;

        public override int Read(float[] data, int offset, int count)
        {
            int read = stream.Read(data, offset, count);
            for (int i = offset; i < offset + read; i++)
            {
                data[i] = (float)(data[i] * gain);
            }

            return read;
        }

        public override void Reset() => stream.Reset();

        public override IEnumerable<double> GetChannelRMS() => stream.GetChannelRMS().Select(x => x * gain).ToArray();
    }
}
