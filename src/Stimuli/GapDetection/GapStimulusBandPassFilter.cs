/*
 * Provides two filters for gap stimuli that work in place on an interleaved two-channel sample
 * buffer. One is a biquad band-pass, and the other leaves the samples untouched.
 */
using System;

namespace Stimuli.GapDetection
{
	[PropertyChoiceTitle("BiQuadBandPassFilter", "", ChoiceRenderingModifier.Normal)]
	[DoubleFieldDisplay("CenterFrequency", "Center Frequency", 1000, 0, 20000, "Hz")]
	[DoubleFieldDisplay("QualityFactor", "Quality Factor", 0.707f, 0, 1000000, "")]
	public class BiQuadBandPassFilter : StimulusPropertyGroup, IGapStimulusFilter
	{
		[DisplayInputField("CenterFrequency")]
		public double CenterFrequency { get; set; }

		[DisplayInputField("QualityFactor")]
		public double QualityFactor { get; set; }

		void IGapStimulusFilter.ApplyFilter(float[] samples)
		{
			// The coefficients assume a 44100 Hz sample rate whatever the stimulus uses, and b2 =
			// -b0 places zeros at DC and Nyquist.
			var omega = Math.Tan(Math.PI * CenterFrequency / 44100);
			var alpha = 1 / (1 + omega / QualityFactor + omega * omega);
			var b0 = omega / QualityFactor * alpha;
			var b1 = 0;
			var b2 = -b0;

			var a1 = 2 * (omega * omega - 1) * alpha;
			var a2 = (1 - omega / QualityFactor + omega * omega) * alpha;
			var x1 = 0d;
			var y1 = 0d;
			// Even indices form one channel. Here x0 is the output, and x1 and y1 carry the two
			// delay states of a transposed direct form II.
			for (int i = 0; i < samples.Length; i += 2)
			{
				var x0 = samples[i] * b0 + x1;
				x1 = samples[i] * b1 + y1 - a1 * x0;
				y1 = samples[i] * b2 - a2 * x0;
				samples[i] = (float)x0;
			}

			// The state is cleared so that the odd-index channel starts fresh instead of
			// inheriting the even channel's history.
			x1 = 0d;
			y1 = 0d;
			for (int i = 1; i < samples.Length; i += 2)
			{
				var x0 = samples[i] * b0 + x1;
				x1 = samples[i] * b1 + y1 - a1 * x0;
				y1 = samples[i] * b2 - a2 * x0;
				samples[i] = (float)x0;
			}
		}
	}

	[PropertyChoiceTitle("No Filter", "", ChoiceRenderingModifier.Normal)]
	public class NoGapStimulusFilter : StimulusPropertyGroup, IGapStimulusFilter
	{
		void IGapStimulusFilter.ApplyFilter(float[] samples) {}
	}
}
