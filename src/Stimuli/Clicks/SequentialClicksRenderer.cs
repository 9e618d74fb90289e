/*
 * Renders two successive clicks for SequentialClicksStimulus. It reads the duration, gap and
 * channels from the stimulus options and places the two peaks. It builds each click through
 * ClickStimulus.ConstructClick according to the carrier scheme, routes each click to its channel,
 * and sums the two with StreamAdder. The options are read on each BuildBuffer call, so randomized
 * options are sampled there.
 */
using BGC.Audio;
using BGC.Audio.Envelopes;
using BGC.Audio.Extensions;
using BGC.Audio.Filters;
using System;
using System.Linq;

namespace Stimuli.Clicks
{
    public class SequentialClicksRenderer : SoundBase
    {
        private SequentialClicksStimulus Stimulus => stimBase as SequentialClicksStimulus;

        public SequentialClicksRenderer(SequentialClicksStimulus stimulus) : base(stimulus) { }

        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            double duration = Stimulus.ClickDuration.GetDuration(target);
            double delay = Stimulus.InterClickDelay.GetDelay(target);
            // The first peak sits half a click width in, and the second follows after one full
            // duration plus the gap; with duration 0.002 and delay 0.020, the peaks fall at 0.001
            // and 0.023.
            double firstPeakTime = 0.5 * duration;
            double secondPeakTime = firstPeakTime + duration + delay;

            AudioChannel firstChannel = Stimulus.PresentationOptions.GetPrimaryAudioChannel();
            AudioChannel secondChannel = Stimulus.PresentationOptions.GetSecondaryAudioChannel();

            // The offset is the part of the mean peak time beyond the preceding sample boundary,
            // in [0, 1/SamplingRate). Both peaks move by it, so their spacing holds. At 44100 Hz,
            // a mean of 0.012 is 529.2 samples, so the offset is 0.2/44100, about 4.5
            // microseconds.
            var meanPeakTime = (firstPeakTime + secondPeakTime) / 2.0;
            var subSampleOffset = meanPeakTime - Math.Floor(meanPeakTime * Stimulus.SamplingRate) / Stimulus.SamplingRate;
            firstPeakTime += subSampleOffset;
            secondPeakTime += subSampleOffset;

            switch (Stimulus.CarrierComposition.CarrierScheme)
            {
                case CarrierScheme.Tone:
                {
                    // One tone serves both clicks, and the default peak alignment sets the carrier
                    // phase of each click at that click's own peak.
                    var carrierTone = Stimulus.CarrierComposition.GetCarrierTone(target);
                    var firstStream = ClickStimulus.ConstructClick(duration, firstPeakTime,
                        Stimulus.CarrierComposition.GetWaveform(), carrierTone);
                    var secondStream = ClickStimulus.ConstructClick(duration, secondPeakTime,
                        Stimulus.CarrierComposition.GetWaveform(), carrierTone);

                    return new StreamAdder(firstStream.SelectiveUpChannel(firstChannel), secondStream.SelectiveUpChannel(secondChannel));
                }
                case CarrierScheme.ToneCollection:
                {
                    // Each click's peak time is also passed as the time shift applied to every
                    // tone in the collection.
                    var collection = Stimulus.CarrierComposition.GetCarrierTones(target).ToArray();
                    var firstStream = ClickStimulus.ConstructClick(duration, firstPeakTime,
                        Stimulus.CarrierComposition.GetWaveform(), collection, firstPeakTime);
                    var secondStream = ClickStimulus.ConstructClick(duration, secondPeakTime,
                        Stimulus.CarrierComposition.GetWaveform(), collection, secondPeakTime);

                    return new StreamAdder(firstStream.SelectiveUpChannel(firstChannel), secondStream.SelectiveUpChannel(secondChannel));
                }
                case CarrierScheme.Stream:
                {
                    var carrierStream = Stimulus.CarrierComposition.GetCarrierStream(target);

                    // Fork yields two branches of the carrier stream, one returned and one through
                    // out, so each click is enveloped from its own branch.
                    var first = carrierStream.Fork(out var second);
                    var firstStream = ClickStimulus.ConstructClick(duration, firstPeakTime, first, firstPeakTime);
                    var secondStream = ClickStimulus.ConstructClick(duration, secondPeakTime, second, secondPeakTime);
                    return new StreamAdder(firstStream.SelectiveUpChannel(firstChannel), secondStream.SelectiveUpChannel(secondChannel));
                }
                // Schemes without a case here throw, so any new CarrierScheme needs its own
                // branch.
                default:
                    throw new NotSupportedException($"Unexpected CarrierScheme: {Stimulus.CarrierComposition.CarrierScheme}");
            }
        }
    }
}
