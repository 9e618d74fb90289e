/*
 * Picks the masker talker at random from every talker, optionally excluding the target and masking
 * tracks' talkers. The pick is cached until InitiatePhase clears it, which happens at each Task
 * phase and at Trial phases when GenerationFrequency is Trial. GetTalker returns the cache, which
 * is MAX before the first draw.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
	[PropertyChoiceTitle("Random Talker", "", ChoiceRenderingModifier.Normal)]
	[EnumDropdownDisplay(nameof(GenerationFrequency), "Generation Frequency", 2, "GenFreq23")]
	[BoolDisplay(nameof(EnforceExclusivity), "Enforce Talker Exclusivity", true)]
	public class RandomMaskerTalker : RandomizingStimulusPropertyGroup, IMaskerTalkerSelection
	{
		/// <summary>
		/// MAX marks that no talker has been drawn since the last reset.
		/// </summary>
		private Talker _talker = Talker.MAX;

		[DisplayInputField(nameof(GenerationFrequency))]
		public GenerationPhase GenerationFrequency { get; set; }

		[DisplayInputField(nameof(EnforceExclusivity))]
		public bool EnforceExclusivity { get; set; }

		public override void InitiatePhase(GenerationPhase phase)
		{
			switch (phase)
			{
				case GenerationPhase.Task:
					_talker = Talker.MAX;
					break;
				case GenerationPhase.Trial:
					// A Trial phase clears the pick only when the frequency is Trial.
					if (phase == GenerationFrequency)
					{
						_talker = Talker.MAX;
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

		private List<Talker> GetTalkers()
		{
			var talkers = new List<Talker>();
			// Builds the full pool from _0 up to but not including MAX.
			for (var talker = Talker._0; talker < Talker.MAX; talker++)
			{
				talkers.Add(talker);
			}
			return talkers;
		}

		Talker IMaskerTalkerSelection.GenerateTalker(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
		{
			// Draws on the first call after a reset. If both tracks share a talker, exclusivity
			// removes just that one entry.
			if (_talker == Talker.MAX)
			{
				var talkers = GetTalkers();
				if (EnforceExclusivity)
				{
					talkers.Remove(targetTrack.GetTalker());
					talkers.Remove(maskingTrack.GetTalker());
				}
				_talker = talkers.GetRandomElement(Randomizer);
			}
			return _talker;
		}

		Talker IMaskerTalkerSelection.GetTalker()
		{
			return _talker;
		}
	}
}
