/*
 * Sets the masker color to the target track's current color and records it so GetColor can report
 * it. InitiatePhase clears the record at Instance and Interval phases.
 */
using UnityEngine;

namespace Stimuli.SpatialRelease
{
	[PropertyChoiceTitle("Match Target", "", ChoiceRenderingModifier.Normal)]
	public class MatchTargetColor : StimulusPropertyGroup, IMaskerColorSelection
	{
		/// <summary>
		/// MAX until GenerateColor runs, and again after each Instance or Interval reset.
		/// </summary>
		private SelectionColor _color = SelectionColor.MAX;

		public override void InitiatePhase(GenerationPhase phase)
		{
			switch (phase)
			{
				case GenerationPhase.Task:
				case GenerationPhase.Trial:
					break;
				case GenerationPhase.Instance:
				case GenerationPhase.Interval:
					_color = SelectionColor.MAX;
					break;
				default:
					Debug.LogError($"Unexpected GenerationPhase value: {phase}");
					break;
			}
		}

		SelectionColor IMaskerColorSelection.GenerateColor(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
		{
			// Copies the target's color on every call without a cache check, so it follows the
			// target whenever it is regenerated.
			_color = targetTrack.GetColor();
			return _color;
		}

		SelectionColor IMaskerColorSelection.GetColor()
		{
			return _color;
		}
	}
}
