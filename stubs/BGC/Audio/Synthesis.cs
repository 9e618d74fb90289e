// Working replacement of the maker's toolkit, called members only: tone and noise generators (44100 Hz, mono).
using System;
using System.Collections.Generic;

namespace BGC.Audio.Synthesis
{
    /// <summary>Endless |A|·sin(2πft + arg A).</summary>
    public class SineWave : BGCStream
    {
        private readonly ComplexCarrierTone tone;

        public SineWave(ComplexCarrierTone tone)
        {
            this.tone = tone;
        }
    }

    /// <summary>Endless white noise of known RMS.</summary>
    public class ContinuousWhiteNoiseStream : BGCStream
    {
    }

    /// <summary>Endless sum of tones by inverse FFT overlap-add (hop = frameSize/overlapFactor), phase-continuous.</summary>
    public class ContinuousFrequencyDomainToneComposer : BGCStream
    {
        private readonly List<ComplexCarrierTone> carrierTones;
        private readonly int frameSize;
        private readonly int overlapFactor;

        public ContinuousFrequencyDomainToneComposer(IEnumerable<ComplexCarrierTone> carrierTones, int frameSize, int overlapFactor)
        {
            this.carrierTones = new List<ComplexCarrierTone>(carrierTones);
            this.frameSize = frameSize;
            this.overlapFactor = overlapFactor;
        }
    }

    /// <summary>Sum of tones from one inverse FFT frame, duration seconds long.</summary>
    public class SingleFrequencyDomainToneComposer : BGCStream
    {
        private readonly List<ComplexCarrierTone> carrierTones;
        private readonly double duration;

        public SingleFrequencyDomainToneComposer(IEnumerable<ComplexCarrierTone> carrierTones, double duration)
        {
            this.carrierTones = new List<ComplexCarrierTone>(carrierTones);
            this.duration = duration;
        }
    }

    public static class ToneExtensions
    {
        public static IBGCStream ToWaveStream(this ComplexCarrierTone tone) => new SineWave(tone);
    }

    /// <summary>
    /// Finite moving-ripple noise: components from carrierLowFrequency over carrierBandwidth octaves (spacing in
    /// octaves for Log, Hz for Harmonic), random phases, envelope 1 + m·sin(2π(ω·t ± Ω·x)), x in octaves above the lowest.
    /// </summary>
    public class ChiSTMAudioClip : BGCStream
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

        private readonly double duration;
        private readonly double carrierLowFrequency;
        private readonly double carrierBandwidth;
        private readonly double carrierSpacing;
        private readonly double modulationDepth;
        private readonly double spectralModRate;
        private readonly double temporalModRate;
        private readonly double rippleFrequency;
        private readonly RippleDirection rippleDirection;
        private readonly ComponentSpacing componentSpacing;
        private readonly Random randomizer;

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
        {
            this.duration = duration;
            this.carrierLowFrequency = carrierLowFrequency;
            this.carrierBandwidth = carrierBandwidth;
            this.carrierSpacing = carrierSpacing;
            this.modulationDepth = modulationDepth;
            this.spectralModRate = spectralModRate;
            this.temporalModRate = temporalModRate;
            this.rippleFrequency = rippleFrequency;
            this.rippleDirection = rippleDirection;
            this.componentSpacing = componentSpacing;
            this.randomizer = randomizer;
        }
    }
}
