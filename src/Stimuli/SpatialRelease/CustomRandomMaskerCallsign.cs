/*
 * Picks a masker callsign at random from the callsigns switched on by their flags, and holds that
 * pick until a phase reset clears it. InitiatePhase puts the cached value back to the MAX sentinel
 * at every Task phase, and at a Trial phase only when GenerationFrequency is Trial. The next
 * GenerateCallsign call then draws afresh from the enabled callsigns, leaving out the target and
 * masking tracks' callsigns when EnforceExclusivity is set. GetCallsign only reads the cached
 * value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
	[PropertyChoiceTitle("Custom Random Callsign", "", ChoiceRenderingModifier.Normal)]
	[EnumDropdownDisplay(nameof(GenerationFrequency), "Generation Frequency", 2, "GenFreq23")]
	[BoolDisplay(nameof(EnforceExclusivity), "Enforce Callsign Exclusivity", true)]
	[BoolDisplay(nameof(Charlie), "Charlie", true)]
	[BoolDisplay(nameof(Ringo), "Ringo", true)]
	[BoolDisplay(nameof(Laker), "Laker", true)]
	[BoolDisplay(nameof(Hopper), "Hopper", true)]
	[BoolDisplay(nameof(Arrow), "Arrow", true)]
	[BoolDisplay(nameof(Tiger), "Tiger", true)]
	[BoolDisplay(nameof(Eagle), "Eagle", true)]
	[BoolDisplay(nameof(Baron), "Baron", true)]
	public class CustomRandomMaskerCallsign : RandomizingStimulusPropertyGroup, IMaskerCallsignSelection
	{
		/// <summary>
		/// One flag per callsign, indexed by the enum's integer value and sized by MAX; the eight
		/// bool properties read and write this array. A new array starts all false.
		/// </summary>
		private bool[] _callsigns = new bool[(int)Callsign.MAX];
		/// <summary>
		/// MAX marks that no callsign has been drawn yet. Both reset paths and the first-draw check
		/// depend on this value.
		/// </summary>
		private Callsign _callsign = Callsign.MAX;

		[DisplayInputField(nameof(GenerationFrequency))]
		public GenerationPhase GenerationFrequency { get; set; }

		[DisplayInputField(nameof(EnforceExclusivity))]
		public bool EnforceExclusivity { get; set; }

		[DisplayInputField(nameof(Charlie))]
		public bool Charlie
		{
			get => _callsigns[(int)Callsign.Charlie];
			set => _callsigns[(int)Callsign.Charlie] = value;
		}

		[DisplayInputField(nameof(Ringo))]
		public bool Ringo
		{
			get => _callsigns[(int)Callsign.Ringo];
			set => _callsigns[(int)Callsign.Ringo] = value;
		}

		[DisplayInputField(nameof(Laker))]
		public bool Laker
		{
			get => _callsigns[(int)Callsign.Laker];
			set => _callsigns[(int)Callsign.Laker] = value;
		}

		[DisplayInputField(nameof(Hopper))]
		public bool Hopper
		{
			get => _callsigns[(int)Callsign.Hopper];
			set => _callsigns[(int)Callsign.Hopper] = value;
		}

		[DisplayInputField(nameof(Arrow))]
		public bool Arrow
		{
			get => _callsigns[(int)Callsign.Arrow];
			set => _callsigns[(int)Callsign.Arrow] = value;
		}

		[DisplayInputField(nameof(Tiger))]
		public bool Tiger
		{
			get => _callsigns[(int)Callsign.Tiger];
			set => _callsigns[(int)Callsign.Tiger] = value;
		}

		[DisplayInputField(nameof(Eagle))]
		public bool Eagle
		{
			get => _callsigns[(int)Callsign.Eagle];
			set => _callsigns[(int)Callsign.Eagle] = value;
		}

		[DisplayInputField(nameof(Baron))]
		public bool Baron
		{
			get => _callsigns[(int)Callsign.Baron];
			set => _callsigns[(int)Callsign.Baron] = value;
		}

		private List<Callsign> GetCallsigns()
		{
			var callsigns = new List<Callsign>();
			// Walks the enum from Charlie up to but not including MAX and keeps each enabled
			// callsign in enum order; with no flag set the list is empty.
			for (var callsign = Callsign.Charlie; callsign < Callsign.MAX; callsign++)
			{
				if (_callsigns[(int)callsign])
				{
					callsigns.Add(callsign);
				}
			}

			return callsigns;
		}

		public override void InitiatePhase(GenerationPhase phase)
		{
			switch (phase)
			{
				case GenerationPhase.Task:
					_callsign = Callsign.MAX;
					break;
				case GenerationPhase.Trial:
					// For a Trial phase the pick is redrawn only when GenerationFrequency is
					// Trial; otherwise it lasts until the next Task phase.
					if (phase == GenerationFrequency)
					{
						_callsign = Callsign.MAX;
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

		Callsign IMaskerCallsignSelection.GenerateCallsign(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
		{
			// Draws only on the first call after a reset and then returns the cached value. For
			// example, with Charlie, Ringo and Laker enabled, target Ringo and masking Charlie,
			// exclusivity leaves only Laker, so Laker is returned.
			if (_callsign == Callsign.MAX)
			{
				var callsigns = GetCallsigns();
				if (EnforceExclusivity)
				{
					// List.Remove drops only the first match and does nothing when the value is
					// absent, so a callsign that is disabled or shared by both tracks is handled
					// without error.
					callsigns.Remove(targetTrack.GetCallsign());
					callsigns.Remove(maskingTrack.GetCallsign());
				}
				_callsign = callsigns.GetRandomElement(Randomizer);
			}
			return _callsign;
		}

		Callsign IMaskerCallsignSelection.GetCallsign()
		{
			return _callsign;
		}
	}
}
