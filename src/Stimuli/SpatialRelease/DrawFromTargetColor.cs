/*
 * Chooses the masker color at random from the list of colors the target track returns, optionally
 * minus the target and masking tracks' current colors. The choice is cached until InitiatePhase
 * clears it, which happens at every Task phase and at Trial phases when GenerationFrequency is
 * Trial.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
	[PropertyChoiceTitle("Draw From Target Set", "", ChoiceRenderingModifier.Normal)]
	[EnumDropdownDisplay(nameof(GenerationFrequency), "Generation Frequency", 2, "GenFreq23")]
	[BoolDisplay(nameof(EnforceExclusivity), "Enforce Color Exclusivity", true)]
	public class DrawFromTargetColor : RandomizingStimulusPropertyGroup, IMaskerColorSelection
	{
		/// <summary>
		/// MAX marks that no color has been drawn since the last reset.
		/// </summary>
		private SelectionColor _color = SelectionColor.MAX;

		[DisplayInputField(nameof(GenerationFrequency))]
		public GenerationPhase GenerationFrequency { get; set; }

		[DisplayInputField(nameof(EnforceExclusivity))]
		public bool EnforceExclusivity { get; set; }

		public override void InitiatePhase(GenerationPhase phase)
		{
			switch (phase)
			{
				case GenerationPhase.Task:
					_color = SelectionColor.MAX;
					break;
				case GenerationPhase.Trial:
					// Per-trial redraw happens only when the chosen frequency is Trial.
					if (phase == GenerationFrequency)
					{
						_color = SelectionColor.MAX;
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

		SelectionColor IMaskerColorSelection.GenerateColor(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
		{
			if (_color == SelectionColor.MAX)
			{
				// The pool is targetTrack.GetColors(), and the Remove calls below act on that
				// returned list. With exclusivity on and the target pool limited to the two
				// tracks' colors, the list left for the draw is empty.
				var colors = targetTrack.GetColors();
				if (EnforceExclusivity)
				{
					colors.Remove(targetTrack.GetColor());
					colors.Remove(maskingTrack.GetColor());
				}
				_color = colors.GetRandomElement(Randomizer);
			}
			return _color;
		}

		SelectionColor IMaskerColorSelection.GetColor()
		{
			return _color;
		}
	}
}
