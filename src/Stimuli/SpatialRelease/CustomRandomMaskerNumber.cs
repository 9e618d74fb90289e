/*
 * Picks a masker number at random from the numbers switched on by their flags, and caches it
 * between phase resets. InitiatePhase sets the cached number to the MAX sentinel at every Task
 * phase, and at a Trial phase only when GenerationFrequency is Trial. GenerateNumber draws from
 * the enabled numbers after it strips the target and masking tracks' numbers when
 * EnforceExclusivity is set. GetNumber returns whatever is cached, including MAX before the first
 * draw.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
	[PropertyChoiceTitle("Custom Random Number", "", ChoiceRenderingModifier.Normal)]
	[EnumDropdownDisplay(nameof(GenerationFrequency), "Generation Frequency", 2, "GenFreq23")]
	[BoolDisplay(nameof(EnforceExclusivity), "Enforce Number Exclusivity", true)]
	[BoolDisplay(nameof(One), "One", true)]
	[BoolDisplay(nameof(Two), "Two", true)]
	[BoolDisplay(nameof(Three), "Three", true)]
	[BoolDisplay(nameof(Four), "Four", true)]
	[BoolDisplay(nameof(Five), "Five", true)]
	[BoolDisplay(nameof(Six), "Six", true)]
	[BoolDisplay(nameof(Seven), "Seven", true)]
	[BoolDisplay(nameof(Eight), "Eight", true)]
	public class CustomRandomMaskerNumber : RandomizingStimulusPropertyGroup, IMaskerNumberSelection
	{
		/// <summary>
		/// Enable flags indexed by the SelectionNumber integer value and sized by MAX. The
		/// properties One to Eight read and write the entries for _1 to _8. All entries start
		/// false.
		/// </summary>
		private bool[] _numbers = new bool[(int)SelectionNumber.MAX];
		/// <summary>
		/// Sentinel for "not yet drawn"; GenerateNumber only draws while the field holds MAX.
		/// </summary>
		private SelectionNumber _number = SelectionNumber.MAX;

		[DisplayInputField(nameof(GenerationFrequency))]
		public GenerationPhase GenerationFrequency { get; set; }

		[DisplayInputField(nameof(EnforceExclusivity))]
		public bool EnforceExclusivity { get; set; }

		[DisplayInputField(nameof(One))]
		public bool One
		{
			get => _numbers[(int)SelectionNumber._1];
			set => _numbers[(int)SelectionNumber._1] = value;
		}

		[DisplayInputField(nameof(Two))]
		public bool Two
		{
			get => _numbers[(int)SelectionNumber._2];
			set => _numbers[(int)SelectionNumber._2] = value;
		}

		[DisplayInputField(nameof(Three))]
		public bool Three
		{
			get => _numbers[(int)SelectionNumber._3];
			set => _numbers[(int)SelectionNumber._3] = value;
		}

		[DisplayInputField(nameof(Four))]
		public bool Four
		{
			get => _numbers[(int)SelectionNumber._4];
			set => _numbers[(int)SelectionNumber._4] = value;
		}

		[DisplayInputField(nameof(Five))]
		public bool Five
		{
			get => _numbers[(int)SelectionNumber._5];
			set => _numbers[(int)SelectionNumber._5] = value;
		}

		[DisplayInputField(nameof(Six))]
		public bool Six
		{
			get => _numbers[(int)SelectionNumber._6];
			set => _numbers[(int)SelectionNumber._6] = value;
		}

		[DisplayInputField(nameof(Seven))]
		public bool Seven
		{
			get => _numbers[(int)SelectionNumber._7];
			set => _numbers[(int)SelectionNumber._7] = value;
		}

		[DisplayInputField(nameof(Eight))]
		public bool Eight
		{
			get => _numbers[(int)SelectionNumber._8];
			set => _numbers[(int)SelectionNumber._8] = value;
		}

		private List<SelectionNumber> GetNumbers()
		{
			var numbers = new List<SelectionNumber>();
			// Keeps only enabled numbers, from _1 up to but not including MAX, in enum order; the
			// list is empty when no flag is set.
			for (var number = SelectionNumber._1; number < SelectionNumber.MAX; number++)
			{
				if (_numbers[(int)number])
				{
					numbers.Add(number);
				}
			}
			return numbers;
		}

		public override void InitiatePhase(GenerationPhase phase)
		{
			switch (phase)
			{
				case GenerationPhase.Task:
					_number = SelectionNumber.MAX;
					break;
				case GenerationPhase.Trial:
					// A Trial phase forces a new draw only for per-trial generation; otherwise the
					// number lasts the whole task.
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
			// First call after a reset draws, and later calls reuse the result. For example, with
			// One, Two and Three enabled, target _2 and masking _3, exclusivity leaves [_1], so _1
			// is chosen.
			if (_number == SelectionNumber.MAX)
			{
				var numbers = GetNumbers();
				if (EnforceExclusivity)
				{
					// Remove deletes at most one occurrence and ignores absent values, so equal
					// target and masking numbers remove only one entry.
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
