/*
 * Turns FMOtherEar and FMBothEarsModulation values into the text shown for them, and each known
 * case returns a fixed label.
 */
using UnityEngine;

namespace Stimuli.FM
{
	public static class FMEnumExtensions
	{
		public static string ToDisplayName(this FMOtherEar modulation)
		{
			switch (modulation)
			{
				case FMOtherEar.Reference:

					return "Reference";
				case FMOtherEar.Silence:

					return "Silence";
				default:

					// Any value outside the listed cases is reported to the Unity console and gets
					// an empty label instead of an exception.
					Debug.LogError(string.Format("Unexpected FMOtherEar: {0}", modulation));
					return "";
			}
		}

		public static string ToDisplayName(this FMBothEarsModulation modulation)
		{
			switch (modulation)
			{
				case FMBothEarsModulation.Diotic:

					return "Diotic";

				case FMBothEarsModulation.Inverted:

					return "Inverted";

				default:

					Debug.LogError(string.Format("Unexpected FMBothEarsModulation: {0}", modulation));
					return "";
			}
		}
	}
}
