// Working replacement of the maker's toolkit, called members only: stream combiners and level filters.
using System.Collections.Generic;

namespace BGC.Audio.Filters
{
    /// <summary>Sample sum; length of the longest input, mono inputs up-channelled when mixed with stereo.</summary>
    public class StreamAdder : BGCStream
    {
        private readonly List<IBGCStream> streams;

        public StreamAdder(params IBGCStream[] streams)
        {
            this.streams = new List<IBGCStream>(streams);
        }

        public StreamAdder(IEnumerable<IBGCStream> streams)
        {
            this.streams = new List<IBGCStream>(streams);
        }

        public void AddStream(IBGCStream stream) => streams.Add(stream);
    }

    /// <summary>Plays streams one after the other.</summary>
    public class StreamConcatenator : BGCStream
    {
        private readonly List<IBGCStream> streams = new List<IBGCStream>();

        public void AddStream(IBGCStream stream) => streams.Add(stream);
    }

    /// <summary>N mono streams become one N-channel stream.</summary>
    public class StreamMergeFilter : BGCStream
    {
        private readonly List<IBGCStream> monoStreams;

        public StreamMergeFilter(IEnumerable<IBGCStream> monoStreams)
        {
            this.monoStreams = new List<IBGCStream>(monoStreams);
        }
    }

    /// <summary>Scales a stream (endless allowed) to a dB SPL level of a calibration profile.</summary>
    public class NormalizerFilter : BGCStream
    {
        private readonly IBGCStream stream;
        private readonly double levelDB;
        private readonly Calibration.Source source;

        public NormalizerFilter(IBGCStream stream, double levelDB, Calibration.Source source)
        {
            this.stream = stream;
            this.levelDB = levelDB;
            this.source = source;
        }
    }
}
