/*
 * Gives the masker a single configured talker regardless of the tracks, and supplies the dropdown
 * entries from which the talker is chosen.
 */
using System.Collections.Generic;

namespace Stimuli.SpatialRelease
{
	[PropertyChoiceTitle("Fixed Talker", "", ChoiceRenderingModifier.Normal)]
	[EnumDropdownDisplay(nameof(Talker), "Talker", 0, nameof(GetTalkersList))]
	public class FixedMaskerTalker : StimulusPropertyGroup, IMaskerTalkerSelection
	{
		[DisplayInputField(nameof(Talker))]
		public Talker Talker { get; set; }

		Talker IMaskerTalkerSelection.GetTalker()
		{
			// Both interface methods return the configured value, so this type keeps no cached
			// state.
			return Talker;
		}

		Talker IMaskerTalkerSelection.GenerateTalker(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
		{
			return Talker;
		}

		public static List<ValueNamePair> GetTalkersList()
		{
			var parameters = new List<ValueNamePair>();
			// One entry per talker from _0 up to but not including MAX, pairing the integer value
			// with its ToCleanString text.
			for (var talker = Talker._0; talker < Talker.MAX; talker++)
			{
				parameters.Add(new ValueNamePair((int)talker, talker.ToCleanString()));
			}
			return parameters;
		}
	}
}
