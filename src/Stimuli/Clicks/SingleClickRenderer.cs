/*
 * Renders a single dichotic click as two clicks with the same carrier. The first plays on the
 * leading channel and the second plays on that channel's flip after the interaural delay, and
 * StreamAdder sums them. Timing and channel are read from the stimulus options each time
 * BuildBuffer runs.
 */
using BGC.Audio;
using BGC.Audio.Envelopes;
using BGC.Audio.Extensions;
using BGC.Audio.Filters;
using System;
using System.Linq;

namespace Stimuli.Clicks
{
    public class SingleClickRenderer : SoundBase
    {
        private SingleClickStimulus Stimulus => stimBase as SingleClickStimulus;

        public SingleClickRenderer(SingleClickStimulus stimulus) : base(stimulus) { }

        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            double duration = Stimulus.ClickDuration.GetDuration(target);
            double delay = Stimulus.InterAuralDelay.GetDelay(target);
            double firstPeakTime = 0.5 * duration;
            // No click duration is added here, so the delay is the distance between the two peaks;
            // with duration 0.002 and delay 0.0005, the peaks are 0.001 and 0.0015.
            double secondPeakTime = firstPeakTime + delay;

            AudioChannel firstChannel = Stimulus.PresentationOptions.GetLeadingAudioChannel();

            // The remainder of the mean peak past the preceding sample boundary is added to both
            // peaks, which keeps the interaural delay between them unchanged.
            var meanPeakTime = (firstPeakTime + secondPeakTime) / 2.0;
            var subSampleOffset = meanPeakTime - Math.Floor(meanPeakTime * Stimulus.SamplingRate) / Stimulus.SamplingRate;
            firstPeakTime += subSampleOffset;
            secondPeakTime += subSampleOffset;

            switch (Stimulus.CarrierComposition.CarrierScheme)
            {
                case CarrierScheme.Tone:
                {
                    var carrierTone = Stimulus.CarrierComposition.GetCarrierTone(target);
                    var firstStream = ClickStimulus.ConstructClick(duration, firstPeakTime,
                        Stimulus.CarrierComposition.GetWaveform(), carrierTone);
                    var secondStream = ClickStimulus.ConstructClick(duration, secondPeakTime,
                        Stimulus.CarrierComposition.GetWaveform(), carrierTone);

                    // The second click goes to Flip() of the leading channel, so
                    // PresentationOptions chooses only the leading side.
                    return new StreamAdder(firstStream.SelectiveUpChannel(firstChannel), secondStream.SelectiveUpChannel(firstChannel.Flip()));
                }
                case CarrierScheme.ToneCollection:
                {
                    // For the tone collection, each click's peak time doubles as the carrier time
                    // shift.
                    var collection = Stimulus.CarrierComposition.GetCarrierTones(target).ToArray();
                    var firstStream = ClickStimulus.ConstructClick(duration, firstPeakTime,
                        Stimulus.CarrierComposition.GetWaveform(), collection, firstPeakTime);
                    var secondStream = ClickStimulus.ConstructClick(duration, secondPeakTime,
                        Stimulus.CarrierComposition.GetWaveform(), collection, secondPeakTime);

                    return new StreamAdder(firstStream.SelectiveUpChannel(firstChannel), secondStream.SelectiveUpChannel(firstChannel.Flip()));
                }
                case CarrierScheme.Stream:
                {
                    var carrierStream = Stimulus.CarrierComposition.GetCarrierStream(target);

                    // Fork gives each click its own branch of the one carrier stream.
                    var first = carrierStream.Fork(out var second);
                    var firstStream = ClickStimulus.ConstructClick(duration, firstPeakTime, first, firstPeakTime);
                    var secondStream = ClickStimulus.ConstructClick(duration, secondPeakTime, second, secondPeakTime);
                    return new StreamAdder(firstStream.SelectiveUpChannel(firstChannel), secondStream.SelectiveUpChannel(firstChannel.Flip()));
                }
                // Any scheme without a case here throws a NotSupportedException.
                default:
                    throw new NotSupportedException($"Unexpected CarrierScheme: {Stimulus.CarrierComposition.CarrierScheme}");
            }
        }
    }
}
