// Working replacement of the maker's toolkit, called members only: stream operations (lengths in frames, 44100 Hz).
using System;
using System.Collections.Generic;
using BGC.Audio.Envelopes;

namespace BGC.Audio
{
    public static class StreamExtensions
    {
        /// <summary>Renders the whole finite stream from its start.</summary>
        public static SimpleAudioClip Cache(this IBGCStream stream) =>
            throw new NotImplementedException("waits for: audio synthesis");

        /// <summary>Caching wrapper, so later splits read the source once.</summary>
        public static IBGCStream StreamCache(this IBGCStream stream) =>
            throw new NotImplementedException("waits for: audio synthesis");

        /// <summary>Mono becomes duplicated stereo; stereo is unchanged.</summary>
        public static IBGCStream SafeStereoUpChannel(this IBGCStream stream) =>
            throw new NotImplementedException("waits for: audio synthesis");

        /// <summary>Mono duplicated into the given number of channels.</summary>
        public static IBGCStream UpChannel(this IBGCStream stream, int channels) =>
            throw new NotImplementedException("waits for: audio synthesis");

        /// <summary>Mono to stereo: Left = [x,0], Right = [0,x], Both = [x,x].</summary>
        public static IBGCStream SelectiveUpChannel(this IBGCStream stream, AudioChannel channel) =>
            throw new NotImplementedException("waits for: audio synthesis");

        /// <summary>Scales the whole stream by 1/peak when its peak exceeds 1.</summary>
        public static IBGCStream SlowRangeFitter(this IBGCStream stream) =>
            throw new NotImplementedException("waits for: audio synthesis");

        /// <summary>Seconds.</summary>
        public static double Duration(this IBGCStream stream) => stream.ChannelSamples / (double)stream.SamplingRate;

        /// <summary>Stereo to mono: returns the left channel, gives the right.</summary>
        public static IBGCStream Split(this IBGCStream stream, out IBGCStream right) =>
            throw new NotImplementedException("waits for: audio synthesis");

        /// <summary>Two readers of identical samples of one source.</summary>
        public static IBGCStream Fork(this IBGCStream stream, out IBGCStream other) =>
            throw new NotImplementedException("waits for: audio synthesis");

        /// <summary>Delays by round(seconds·fs) silent frames (negative: drops frames).</summary>
        public static IBGCStream TimeShift(this IBGCStream stream, double seconds) =>
            throw new NotImplementedException("waits for: audio synthesis");

        /// <summary>Keeps the first frames.</summary>
        public static IBGCStream Truncate(this IBGCStream stream, int frames) =>
            throw new NotImplementedException("waits for: audio synthesis");

        /// <summary>Pads silence before and after.</summary>
        public static IBGCStream Center(this IBGCStream stream, int preFrames, int postFrames) =>
            throw new NotImplementedException("waits for: audio synthesis");

        /// <summary>Scales a finite stream to the toolkit's standard RMS.</summary>
        public static IBGCStream StandardizeRMS(this IBGCStream stream) =>
            throw new NotImplementedException("waits for: audio synthesis");

        /// <summary>Scales a finite stream to the target RMS.</summary>
        public static IBGCStream StandardizeRMS(this IBGCStream stream, double rms) =>
            throw new NotImplementedException("waits for: audio synthesis");

        /// <summary>Multiplies every channel by the mono envelope; length = the shorter of both.</summary>
        public static IBGCStream ApplyEnvelope(this IBGCStream stream, IBGCEnvelopeStream envelope) =>
            throw new NotImplementedException("waits for: audio synthesis");

        /// <summary>Fades in over the first and out over the last frames with the given shape.</summary>
        public static IBGCStream Window(this IBGCStream stream, Windowing.Function function, int frames) =>
            throw new NotImplementedException("waits for: audio synthesis");

        public static IBGCStream Window(this IBGCStream stream, Windowing.Windowing.Function function, int frames) =>
            throw new NotImplementedException("waits for: audio synthesis");

        /// <summary>Pads every stream symmetrically to the longest length (at least minimumDuration seconds).</summary>
        public static IEnumerable<IBGCStream> EqualizeAndCenter(this IEnumerable<IBGCStream> streams, double minimumDuration) =>
            throw new NotImplementedException("waits for: audio synthesis");
    }
}
