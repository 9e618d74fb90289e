/*
 * Synthesizes frequency-modulated stereo tones. Modulation rate, range and duration come from the
 * stimulus settings, and each ear's behavior from the modulation presentation. Per-channel
 * amplitude, phase-depth and angular-rate terms are set up first. Then every carrier tone from the
 * distribution is summed sample by sample into an interleaved two-channel buffer, which is wrapped
 * as a clip.
 */
using System;
using BGC.Audio;
using BGC.Audio.Filters;
using BGC.DataStructures.Generic;
using UnityEngine;

namespace Stimuli.FM {
    public class FrequencyModulationRenderer : SoundBase {
        FrequencyModulationStimulus Stimulus => stimBase as FrequencyModulationStimulus;
        
        public FrequencyModulationRenderer(FrequencyModulationStimulus stimulus)
            : base(stimulus) { }
        
        protected override IBGCStream BuildBuffer(bool target, int index) {
            // setup some common variables
            double duration = Stimulus.StimulusDuration.GetStimulusDuration(target);
            // Frame count is floor(rate × duration + 1); for example 44100 Hz × 0.5 s gives 22051
            // frames, times the channel count for interleaved samples.
            int totalSamples = (int)Math.Floor(Stimulus.SamplingRate * duration + 1) * Stimulus.Channels;
            float[] audioData = new float[totalSamples];
            // cache some values
            FMBehavior[] behaviors = Stimulus.ModulationPresentation.GetBehavior();
            double referenceModulationRate = Stimulus.FrequencyModulationRate.GetFrequencyModulationRate(false);
            double targetModulationRate = Stimulus.FrequencyModulationRate.GetFrequencyModulationRate(true);
            double referenceModulationRange = Stimulus.FrequencyModulationRange.GetFrequencyModulationRange(false);
            double targetModulationRange = Stimulus.FrequencyModulationRange.GetFrequencyModulationRange(true);
            // handle the zeroing case due to the division
            if (referenceModulationRate == 0) {
                referenceModulationRate = 1;
                referenceModulationRange = 0;
            }
            if (targetModulationRate == 0) {
                targetModulationRate = 1;
                targetModulationRange = 0;
            }
            // prepare the left/right arrays
            double[] amplitudeCache = new double[2];
            double[] phaseScale = new double[2];
            double[] rateScale = new double[2];
            // Defaults of amplitude 1 and no modulation stay in place for any unexpected behavior,
            // so that channel carries a plain tone.
            for (int channel = 0; channel < 2; channel++) {
                amplitudeCache[channel] = 1;
                phaseScale[channel] = 0;
                rateScale[channel] = 0;
                switch (behaviors[channel]) {
                    case FMBehavior.Silence:
                        amplitudeCache[channel] = 0;
                        break;
                    case FMBehavior.Reference:
                        // Phase depth is range/rate. With the term (range/rate)(1 −
                        // cos(2π·rate·t)) the frequency deviates by up to ±range Hz from the
                        // carrier. Example: range 10, rate 2 gives depth 5 and rate term 4π.
                        phaseScale[channel] = referenceModulationRange/referenceModulationRate;
                        rateScale[channel] = 2 * Math.PI * referenceModulationRate;
                        break;
                    case FMBehavior.Modulated:
                        // Target intervals use the target rate and range, and reference intervals
                        // use the reference ones.
                        if (target) {
                            phaseScale[channel] = targetModulationRange/targetModulationRate;
                            rateScale[channel] = 2 * Math.PI * targetModulationRate;
                        }
                        else {
                            phaseScale[channel] = referenceModulationRange/referenceModulationRate;
                            rateScale[channel] = 2 * Math.PI * referenceModulationRate;
                        }

                        break;
                    case FMBehavior.InverseModulated:
                        if (target) {
                            // The negated depth moves this channel's frequency opposite to a
                            // Modulated channel. In reference intervals it matches the reference
                            // modulation unchanged.
                            phaseScale[channel] = -targetModulationRange/targetModulationRate;
                            rateScale[channel] = 2 * Math.PI * targetModulationRate;
                        }
                        else {
                            phaseScale[channel] = referenceModulationRange/referenceModulationRate;
                            rateScale[channel] = 2 * Math.PI * referenceModulationRate;
                        }

                        break;
                    default:
                        Debug.LogError($"Unexpected FMBehavior: {behaviors[channel]}");
                        break;
                }
            }
            
            // now we can generate the tones, presently without an IBGCStream
            foreach (var tone in Stimulus.CarrierDistribution.GetCarrierTones(target)) {
                double carrierRateTerm = 2 * Math.PI * tone.frequency;
                // Steps one frame (two samples) at a time and writes channels 0 and 1 in place;
                // t_s converts the sample index to seconds, e.g. index 88200 at 44100 Hz is 1 s.
                for (int sampleIndex = 0; sampleIndex < totalSamples; sampleIndex += 2) {
                    double t_s = sampleIndex/(Stimulus.SamplingRate * 2);
                    for (int channel = 0; channel < 2; channel++) {
                        // Adds each tone's contribution, so several carrier tones sum and a
                        // silenced channel still receives zeros.
                        audioData[sampleIndex + channel] +=
                            (float) (amplitudeCache[channel] *
                                     tone.amplitude.RealRotation(carrierRateTerm * t_s +
                                                                 phaseScale[channel] *
                                                                 (1 - Math.Cos(rateScale[channel] * t_s))));
                    }
                }
            }
            
            return new SimpleAudioClip(audioData, channels: 2);
        }
    }
}
