/*
 * Picks a masker color at random from the colors switched on by their flags, and caches it until
 * InitiatePhase resets it. A Task phase always clears the cached color, and a Trial phase clears
 * it only when GenerationFrequency is Trial. GenerateColor then draws from the enabled colors,
 * with the target and masking tracks' colors removed when EnforceExclusivity is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
	[PropertyChoiceTitle("Custom Random Color", "", ChoiceRenderingModifier.Normal)]
	[EnumDropdownDisplay(nameof(GenerationFrequency), "Generation Frequency", 2, "GenFreq23")]
	[BoolDisplay(nameof(EnforceExclusivity), "Enforce Color Exclusivity", true)]
	[BoolDisplay(nameof(Blue), "Blue", true)]
	[BoolDisplay(nameof(Red), "Red", true)]
	[BoolDisplay(nameof(White), "White", true)]
	[BoolDisplay(nameof(Green), "Green", true)]
	public class CustomRandomMaskerColor : RandomizingStimulusPropertyGroup, IMaskerColorSelection
	{
		/// <summary>
		/// One flag per color, indexed by the enum's integer value; the four bool properties map
		/// onto it. All entries start false.
		/// </summary>
		private bool[] _colors = new bool[(int)SelectionColor.MAX];
		/// <summary>
		/// MAX means no color has been drawn since the last reset.
		/// </summary>
		private SelectionColor _color = SelectionColor.MAX;

		[DisplayInputField(nameof(GenerationFrequency))]
		public GenerationPhase GenerationFrequency { get; set; }

		[DisplayInputField(nameof(EnforceExclusivity))]
		public bool EnforceExclusivity { get; set; }

		[DisplayInputField(nameof(Blue))]
		public bool Blue
		{
			get => _colors[(int)SelectionColor.Blue];
			set => _colors[(int)SelectionColor.Blue] = value;
		}

		[DisplayInputField(nameof(Red))]
		public bool Red
		{
			get => _colors[(int)SelectionColor.Red];
			set => _colors[(int)SelectionColor.Red] = value;
		}

		[DisplayInputField(nameof(White))]
		public bool White
		{
			get => _colors[(int)SelectionColor.White];
			set => _colors[(int)SelectionColor.White] = value;
		}

		[DisplayInputField(nameof(Green))]
		public bool Green
		{
			get => _colors[(int)SelectionColor.Green];
			set => _colors[(int)SelectionColor.Green] = value;
		}

		private List<SelectionColor> GetColors()
		{
			var colors = new List<SelectionColor>();
			// Collects the enabled colors from Blue up to, but not including, MAX, in enum order.
			for (var color = SelectionColor.Blue; color < SelectionColor.MAX; color++)
			{
				if (_colors[(int)color])
				{
					colors.Add(color);
				}
			}

			return colors;
		}

		public override void InitiatePhase(GenerationPhase phase)
		{
			switch (phase)
			{
				case GenerationPhase.Task:
					_color = SelectionColor.MAX;
					break;
				case GenerationPhase.Trial:
					// Trial resets apply only when the chosen frequency is Trial; other settings
					// keep one color for the whole task.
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
			// Draws lazily and caches the result. For example, with Blue and Red enabled and the
			// target already Red, exclusivity leaves Blue as the only choice.
			if (_color == SelectionColor.MAX)
			{
				var colors = GetColors();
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
