/*
 * Sets the masker number to the target track's current number and records it for GetNumber.
 * InitiatePhase clears that record at Instance and Interval phases.
 */
using UnityEngine;

namespace Stimuli.SpatialRelease
{
	[PropertyChoiceTitle("Match Target", "", ChoiceRenderingModifier.Normal)]
	public class MatchTargetNumber : StimulusPropertyGroup, IMaskerNumberSelection
	{
		/// <summary>
		/// MAX until GenerateNumber runs, and again after each Instance or Interval reset.
		/// </summary>
		private SelectionNumber _number = SelectionNumber.MAX;

		public override void InitiatePhase(GenerationPhase phase)
		{
			switch (phase)
			{
				case GenerationPhase.Task:
				case GenerationPhase.Trial:
					break;
				case GenerationPhase.Instance:
				case GenerationPhase.Interval:
					_number = SelectionNumber.MAX;
					break;
				default:
					Debug.LogError($"Unexpected GenerationPhase value: {phase}");
					break;
			}
		}

		SelectionNumber IMaskerNumberSelection.GenerateNumber(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
		{
			// Reads the target's number on every call with no cache check, so the masker always
			// reports the target's latest number.
			_number = targetTrack.GetNumber();
			return _number;
		}

		SelectionNumber IMaskerNumberSelection.GetNumber()
		{
			return _number;
		}
	}
}
