/*
 * Builds single Gaussian-enveloped clicks from one carrier tone, from a set of carrier tones, or
 * from a ready carrier stream, for the click renderers to use. Each overload first adjusts the
 * carrier's timing. It then applies one GaussianEnvelope built from the width, the peak time and
 * sigmaFloor.
 */
using System.Collections.Generic;
using System.Linq;
using BGC.Audio;
using BGC.Audio.Envelopes;
using Stimuli.Synthesized;

namespace Stimuli.Clicks
{
    public static class ClickStimulus
    {
        public static IBGCStream ConstructClick(double gaussianWidth,
            double peakTime,
            IWaveform waveform,
            ComplexCarrierTone carrierTone,
            bool peakAlign = true,
            double sigmaFloor = 3.0)
        {
            // Phase π/2 − 2πf·peakTime makes 2πf·t + phase equal π/2 at t = peakTime. For example,
            // f = 1000 with peakTime = 0.002 gives π/2 − 4π.
            if (peakAlign)
                carrierTone = carrierTone.WithNewPhase(System.Math.PI / 2 - 2 * System.Math.PI * carrierTone.frequency * peakTime);

            return waveform.GetStream(carrierTone).ApplyEnvelope(new GaussianEnvelope(gaussianWidth, peakTime, sigmaFloor));
        }

        public static IBGCStream ConstructClick(double gaussianWidth,
            double peakTime,
            IWaveform waveform,
            IEnumerable<ComplexCarrierTone> carrierTones,
            double timeShift = 0.0,
            double sigmaFloor = 3.0)
        {
            // ToArray gives a local array, so the shifted tones replace its elements without
            // touching the caller's sequence.
            var carrierTonesArray = carrierTones.ToArray();
            if (timeShift != 0.0)
                for (var i = 0; i < carrierTonesArray.Length; i++)
                    carrierTonesArray[i] = carrierTonesArray[i].TimeShift(timeShift);

            return waveform.GetStream(carrierTonesArray).ApplyEnvelope(new GaussianEnvelope(gaussianWidth, peakTime, sigmaFloor));
        }

        public static IBGCStream ConstructClick(double gaussianWidth,
            double peakTime,
            IBGCStream carrierStream,
            double timeShift = 0.0,
            double sigmaFloor = 3.0)
        {
            // A zero shift leaves the stream exactly as given.
            if (timeShift != 0.0)
                carrierStream = carrierStream.TimeShift(timeShift);

            return carrierStream.ApplyEnvelope(new GaussianEnvelope(gaussianWidth, peakTime, sigmaFloor));
        }
    }
}
