/*
 * Chooses the masker number at random from the numbers the target track returns, optionally
 * removing the target and masking tracks' current numbers. The pick is cached and cleared at each
 * Task phase, and at a Trial phase when GenerationFrequency is Trial.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
	[PropertyChoiceTitle("Draw From Target Set", "", ChoiceRenderingModifier.Normal)]
	[EnumDropdownDisplay(nameof(GenerationFrequency), "Generation Frequency", 2, "GenFreq23")]
	[BoolDisplay(nameof(EnforceExclusivity), "Enforce Number Exclusivity", true)]
	public class DrawFromTargetNumber : RandomizingStimulusPropertyGroup, IMaskerNumberSelection
	{
		/// <summary>
		/// MAX marks that no number has been drawn since the last reset.
		/// </summary>
		private SelectionNumber _number = SelectionNumber.MAX;

		[DisplayInputField(nameof(GenerationFrequency))]
		public GenerationPhase GenerationFrequency { get; set; }

		[DisplayInputField(nameof(EnforceExclusivity))]
		public bool EnforceExclusivity { get; set; }

		public override void InitiatePhase(GenerationPhase phase)
		{
			switch (phase)
			{
				case GenerationPhase.Task:
					_number = SelectionNumber.MAX;
					break;
				case GenerationPhase.Trial:
					// Redraws per trial only when GenerationFrequency is Trial; otherwise the pick
					// lasts the task.
					if (phase == GenerationFrequency)
					{
						_number = SelectionNumber.MAX;
					}
					break;
				case GenerationPhase.Instance:
				case GenerationPhase.Interval:
					break;
				default:
					Debug.LogError($"Unexpected GenerationPhase value: {phase}");
					break;
			}
		}

		SelectionNumber IMaskerNumberSelection.GenerateNumber(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
		{
			if (_number == SelectionNumber.MAX)
			{
				// The pool comes from targetTrack.GetNumbers(), and exclusivity removes entries
				// from that returned list. Example: pool [_1, _4, _7], target _4, masking _7
				// leaves [_1].
				var numbers = targetTrack.GetNumbers();
				if (EnforceExclusivity)
				{
					numbers.Remove(targetTrack.GetNumber());
					numbers.Remove(maskingTrack.GetNumber());
				}
				_number = numbers.GetRandomElement(Randomizer);
			}
			return _number;
		}

		SelectionNumber IMaskerNumberSelection.GetNumber()
		{
			return _number;
		}
	}
}
