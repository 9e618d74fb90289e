/*
 * Builds the audio stream for one presentation of a ChiSTMStimulus. BuildBuffer asks each
 * configured property for its value under the target flag and converts the ripple direction to the
 * clip's own enum. It then hands everything, plus the sound's Randomizer, to a new
 * ChiSTMAudioClip.
 */
using Stimuli;
using UnityEngine;
using BGC.Audio.Envelopes;
using BGC.Audio;
using BGC.Audio.Synthesis;

namespace Stimuli.STM
{
    public class ChiSTMRenderer: SoundBase
    {
        private ChiSTMStimulus Stimulus { get { return stimBase as ChiSTMStimulus; } }

        public ChiSTMRenderer(ChiSTMStimulus stimulus) : base(stimulus) { }

        protected override BGC.Audio.IBGCStream BuildBuffer(bool target, int index)
        {
            var modRate = Stimulus.TemporalModulationRate.GetTemporalModulationRate(target);
            var spectralRate = Stimulus.SpectralModulationRate.GetSpectralModulationRate(target);
            var rippleDirection = Stimulus.RippleDirection.GetRippleDirection(target);
            ChiSTMAudioClip.RippleDirection direction;
            // Any value other than Up or Down logs an error and falls back to Up. One such value
            // is the MAX that a RandomRippleDirection thread-local holds before its first draw.
            switch (rippleDirection)
            {
                case RippleDirection.Up:
                    direction = ChiSTMAudioClip.RippleDirection.Up;
                    break;
                case RippleDirection.Down:
                    direction = ChiSTMAudioClip.RippleDirection.Down;
                    break;
                default:
                    Debug.LogError($"Unexpected RippleDirection: {Stimulus.RippleDirection.GetRippleDirection(target)}");
                    direction = ChiSTMAudioClip.RippleDirection.Up;
                    break;
            }

            // The component distribution getters take no target flag, so carrier bandwidth,
            // spacing and spacing kind are the same for target and standard.
            return new ChiSTMAudioClip(
                duration: Stimulus.StimulusDuration.GetStimulusDuration(target),
                carrierLowFrequency: Stimulus.LowestFrequency.GetLowestFrequency(target),
                carrierBandwidth: Stimulus.ComponentDistribution.GetBandwidth(), 
                carrierSpacing: Stimulus.ComponentDistribution.GetFrequencySpacing(),
                modulationDepth: Stimulus.ModulationDepth.GetModulationDepth(target),
                spectralModRate: spectralRate,
                temporalModRate: modRate,
                rippleFrequency: 120.0,
                rippleDirection: direction,
                componentSpacing: Stimulus.ComponentDistribution.GetComponentSpacing(),
                randomizer: Randomizer
            );
        }
    }
}
