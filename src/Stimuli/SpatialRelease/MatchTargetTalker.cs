/*
 * Sets the masker talker to the target track's current talker and records it for GetTalker.
 * InitiatePhase clears the record at Instance and Interval phases.
 */
using UnityEngine;

namespace Stimuli.SpatialRelease
{
	[PropertyChoiceTitle("Match Target", "", ChoiceRenderingModifier.Normal)]
	public class MatchTargetTalker : StimulusPropertyGroup, IMaskerTalkerSelection
	{
		/// <summary>
		/// MAX until GenerateTalker runs, and again after each Instance or Interval reset.
		/// </summary>
		private Talker _talker = Talker.MAX;

		public override void InitiatePhase(GenerationPhase phase)
		{
			switch (phase)
			{
				case GenerationPhase.Task:
				case GenerationPhase.Trial:
					break;
				case GenerationPhase.Instance:
				case GenerationPhase.Interval:
					_talker = Talker.MAX;
					break;
				default:
					Debug.LogError($"Unexpected GenerationPhase value: {phase}");
					break;
			}
		}

		Talker IMaskerTalkerSelection.GenerateTalker(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
		{
			// Takes the target's talker on every call, so the recorded value tracks the most
			// recent generation.
			_talker = targetTrack.GetTalker();
			return _talker;
		}

		Talker IMaskerTalkerSelection.GetTalker()
		{
			return _talker;
		}
	}
}
