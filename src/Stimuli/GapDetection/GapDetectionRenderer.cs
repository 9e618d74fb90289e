/*
 * Builds one gap presentation by taking the stimulus's carrier stream and multiplying it by an
 * on/off envelope that covers the whole stimulus length.
 */
using BGC.Audio;
using BGC.Audio.Envelopes;

namespace Stimuli.GapDetection
{
	public class GapDetectionRenderer : SoundBase
	{
		private GapDetectionStimulus Stimulus => stimBase as GapDetectionStimulus;

		public GapDetectionRenderer(GapDetectionStimulus stimulus) : base(stimulus) { }

		protected override IBGCStream BuildBuffer(bool target, int index)
		{
			double duration = Stimulus.StimulusDuration.GetStimulusDuration(target);
			// The added sample makes the count inclusive: at 44100 Hz, 0.5 s gives floor(22050 +
			// 1) = 22051 samples.
			int numberOfSamples = (int)System.Math.Floor(Stimulus.SamplingRate * duration + 1);

			var carrierStream = Stimulus.CarrierComposition.GetCarrierStream(target);

			var gapDurationInSamples = (int)(Stimulus.GapDuration.GetDuration(target) * Stimulus.SamplingRate);
			if (gapDurationInSamples > 0)
			{
				var gapMidPoint = (int)(Stimulus.GapPosition.GetOffset(target) * Stimulus.SamplingRate) + numberOfSamples / 2;

				// The gap is centred on the midpoint plus the offset and then clamped so that it
				// fits. For example, 1001 samples, a 100-sample gap and zero offset give envelope
				// segments of 450, 100 and 451 samples.
				var gapPreviousSamplesCount = System.Math.Max(0, System.Math.Min(numberOfSamples - gapDurationInSamples, gapMidPoint - gapDurationInSamples / 2));

				var envelopeStream = new EnvelopeConcatenator(new IBGCEnvelopeStream[]
				{
					new ConstantEnvelope(1, gapPreviousSamplesCount),
					new ConstantEnvelope(0, gapDurationInSamples),
					new ConstantEnvelope(1, numberOfSamples - gapDurationInSamples - gapPreviousSamplesCount)
				});

				carrierStream = carrierStream.ApplyEnvelope(envelopeStream);
			}
			else
			{
				carrierStream = carrierStream.ApplyEnvelope(new ConstantEnvelope(1, numberOfSamples));
			}

			return carrierStream;
		}
	}
}
