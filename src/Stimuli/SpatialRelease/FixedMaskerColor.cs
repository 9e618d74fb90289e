/*
 * Gives the masker a single configured color regardless of the tracks, and supplies the dropdown
 * entries from which the color is chosen.
 */
using System.Collections.Generic;

namespace Stimuli.SpatialRelease
{
	[PropertyChoiceTitle("Fixed Color", "", ChoiceRenderingModifier.Normal)]
	[EnumDropdownDisplay(nameof(Color), "Color", 0, nameof(GetColorsList))]
	public class FixedMaskerColor : StimulusPropertyGroup, IMaskerColorSelection
	{
		[DisplayInputField(nameof(Color))]
		public SelectionColor Color { get; set; }

		SelectionColor IMaskerColorSelection.GetColor()
		{
			// Both interface methods return the configured value, so no phase reset or caching is
			// needed.
			return Color;
		}

		SelectionColor IMaskerColorSelection.GenerateColor(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
		{
			return Color;
		}

		public static List<ValueNamePair> GetColorsList()
		{
			var parameters = new List<ValueNamePair>();
			// One entry per color from Blue up to but not including MAX, with the enum's integer
			// value and its ToCleanString text.
			for (var color = SelectionColor.Blue; color < SelectionColor.MAX; color++)
			{
				parameters.Add(new ValueNamePair((int)color, color.ToCleanString()));
			}
			return parameters;
		}
	}
}
