/*
 * Gives the masker a single configured number regardless of the tracks, and supplies the dropdown
 * entries from which the number is chosen.
 */
using System.Collections.Generic;

namespace Stimuli.SpatialRelease
{
	[PropertyChoiceTitle("Fixed Number", "", ChoiceRenderingModifier.Normal)]
	[EnumDropdownDisplay(nameof(Number), "Number", 0, nameof(GetNumbersList))]
	public class FixedMaskerNumber : StimulusPropertyGroup, IMaskerNumberSelection
	{
		[DisplayInputField(nameof(Number))]
		public SelectionNumber Number { get; set; }

		SelectionNumber IMaskerNumberSelection.GetNumber()
		{
			// Both interface methods return the configured value, so this type keeps no cached
			// state.
			return Number;
		}

		SelectionNumber IMaskerNumberSelection.GenerateNumber(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
		{
			return Number;
		}

		public static List<ValueNamePair> GetNumbersList()
		{
			var parameters = new List<ValueNamePair>();
			// One entry per number from _1 up to but not including MAX, pairing the integer value
			// with its ToCleanString text.
			for (var number = SelectionNumber._1; number < SelectionNumber.MAX; number++)
			{
				parameters.Add(new ValueNamePair((int)number, number.ToCleanString()));
			}
			return parameters;
		}
	}
}
