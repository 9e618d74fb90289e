/*
 * Picks the masker number at random from every number, optionally excluding the target and masking
 * tracks' numbers. The pick is cached until InitiatePhase clears it, which happens at each Task
 * phase and at Trial phases when GenerationFrequency is Trial. GetNumber returns the cache, which
 * is MAX before the first draw.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
	[PropertyChoiceTitle("Random Number", "", ChoiceRenderingModifier.Normal)]
	[EnumDropdownDisplay(nameof(GenerationFrequency), "Generation Frequency", 2, "GenFreq23")]
	[BoolDisplay(nameof(EnforceExclusivity), "Enforce Number Exclusivity", true)]
	public class RandomMaskerNumber : RandomizingStimulusPropertyGroup, IMaskerNumberSelection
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
					// A Trial phase clears the pick only when the frequency is Trial.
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

		private List<SelectionNumber> GetNumbers()
		{
			var numbers = new List<SelectionNumber>();
			// Builds the full pool from _1 up to but not including MAX, with no user filter.
			for (var number = SelectionNumber._1; number < SelectionNumber.MAX; number++)
			{
				numbers.Add(number);
			}
			return numbers;
		}

		SelectionNumber IMaskerNumberSelection.GenerateNumber(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
		{
			// Draws lazily and then reuses the result. With exclusivity, target _3 and masking _5
			// remove two entries, and the draw is made from the numbers that remain.
			if (_number == SelectionNumber.MAX)
			{
				var numbers = GetNumbers();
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
