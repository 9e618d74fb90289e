using System;
using System.Collections.Generic;
using UnityEngine;

namespace Stimuli.SpatialRelease
{

    #region Talker

    [PropertyChoiceTitle("Custom Random Talker")]

    // Enum dropdown asks for GenerationPhase to create new sentence.
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]

    // Pick list of Talkers.
    [BoolDisplay("EnforceExclusivity", "Enforce Talker Exclusivity", true)]
    [BoolDisplay("Talker0", "Talker 0 (Male)", true)]
    [BoolDisplay("Talker1", "Talker 1 (Male)", true)]
    [BoolDisplay("Talker2", "Talker 2 (Male)", true)]
    [BoolDisplay("Talker3", "Talker 3 (Male)", true)]
    [BoolDisplay("Talker4", "Talker 4 (Female)", true)]
    [BoolDisplay("Talker5", "Talker 5 (Female)", true)]
    [BoolDisplay("Talker6", "Talker 6 (Female)", true)]
    [BoolDisplay("Talker7", "Talker 7 (Female)", true)]

    public class CustomRandomMaskerTalker : RandomizingStimulusPropertyGroup, IMaskerTalkerSelection
    {
        /// <summary>
        /// GenerationFrequency
        /// </summary>
        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        /// <summary>
        /// Enforce exclusivity says that, when choosing a talker for the masker, the talkers
        /// chosen for the target and for the other masker are excluded.
        /// </summary>
        [DisplayInputField("EnforceExclusivity")]
        public bool EnforceExclusivity { get; set; }

        // Talker choices.  These are set from the public bool parameters: Talker0 thru Talker7.
        private List<bool> Talkers = new List<bool> { false, false, false, false, false, false, false, false };

        // The currently chosen talker.
        private Talker _talker = Talker.MAX;

        [DisplayInputField("Talker0")]
        public bool Talker0 { get { return Talkers[(int)Talker._0]; } set{ Talkers[(int)Talker._0] = value; } }
        [DisplayInputField("Talker1")]
        public bool Talker1 { get { return Talkers[(int)Talker._1]; } set{ Talkers[(int)Talker._1] = value; } }
        [DisplayInputField("Talker2")]
        public bool Talker2 { get { return Talkers[(int)Talker._2]; } set { Talkers[(int)Talker._2] = value; } }
        [DisplayInputField("Talker3")]
        public bool Talker3 { get { return Talkers[(int)Talker._3]; } set { Talkers[(int)Talker._3] = value; } }
        [DisplayInputField("Talker4")]
        public bool Talker4 { get { return Talkers[(int)Talker._4]; } set { Talkers[(int)Talker._4] = value; } }
        [DisplayInputField("Talker5")]
        public bool Talker5 { get { return Talkers[(int)Talker._5]; } set{ Talkers[(int)Talker._5] = value; } }
        [DisplayInputField("Talker6")]
        public bool Talker6 { get { return Talkers[(int)Talker._6]; } set{ Talkers[(int)Talker._6] = value; } }
        [DisplayInputField("Talker7")]
        public bool Talker7 { get { return Talkers[(int)Talker._7]; } set { Talkers[(int)Talker._7] = value; } }

        // Gets the list of talkers that are enabled.
        private List<Talker> GetTalkers()
        {
            List<Talker> Choices = new List<Talker>();
            for (Talker talker = Talker._0; talker < Talker.MAX; talker++)
            {
                if (Talkers[(int)talker])
                {
                    Choices.Add(talker);
                };
            }

            return Choices;
        }

        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Task:
                    _talker = Talker.MAX;
                    break;
                case GenerationPhase.Trial:
                    if (phase == GenerationFrequency)
                    {
                        _talker = Talker.MAX;
                    }
                    break;
                case GenerationPhase.Instance:
                case GenerationPhase.Interval:
                    break;
                default:
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                    break;
            }
        }

        /// <summary>
        /// IMaskerTalkerSelection member function, which may be invoked.
        /// </summary>
        Talker IMaskerTalkerSelection.GenerateTalker(ITargetTrack targetTrack, IMaskingTrack maskingTrack) {

            // If Talker is already picked, return it.
            if (_talker != Talker.MAX) { return _talker; }

            // This is the list of available Talkers.
            List<Talker> talkers = GetTalkers();

            // EnforceExclusivity removes the Talkers selected for the target and the masker.
            if (EnforceExclusivity)
            {
                talkers.Remove(targetTrack.GetTalker());
                talkers.Remove(maskingTrack.GetTalker());
            }

            // Chose the winning talker.
            _talker = talkers.GetRandomElement(Randomizer);
            return _talker;
        }
 
        /// <summary>
        /// IMaskerTalkerSelection member function, which may be invoked.
        /// </summary>
        Talker IMaskerTalkerSelection.GetTalker() { return _talker; }
    }

    #endregion

    [PropertyChoiceTitle("Enabled")]
    public class MaskingTrack : StimulusPropertyGroup, IMaskingTrack
    {
        /// <summary>
        /// Talker
        /// </summary>
        [AppendSelection(typeof(DrawFromTargetTalker), typeof(MatchTargetTalker), typeof(FixedMaskerTalker), typeof(RandomMaskerTalker),typeof(CustomRandomMaskerTalker))]
        public IMaskerTalkerSelection TalkerSelection { get; set; }

        /// <summary>
        /// Callsign
        /// </summary>
        [AppendSelection(typeof(RandomMaskerCallsign), typeof(DrawFromTargetCallsign), typeof(MatchTargetCallsign), typeof(FixedMaskerCallsign),typeof(CustomRandomMaskerCallsign))]
        public IMaskerCallsignSelection CallsignSelection { get; set; }

        /// <summary>
        /// Number
        /// </summary>
        [AppendSelection(typeof(DrawFromTargetNumber), typeof(MatchTargetNumber), typeof(FixedMaskerNumber), typeof(RandomMaskerNumber),typeof(CustomRandomMaskerNumber))]
        public IMaskerNumberSelection NumberSelection { get; set; }

        /// <summary>
        /// Color
        /// </summary>
        [AppendSelection(typeof(DrawFromTargetColor), typeof(MatchTargetColor), typeof(FixedMaskerColor), typeof(RandomMaskerColor),typeof(CustomRandomMaskerColor))]
        public IMaskerColorSelection ColorSelection { get; set; }

        /// <summary>
        /// Masker Transforms
        /// </summary>
        [AppendSelection(typeof(Stimuli.Transforms.TransformCollection))]
        public Stimuli.Transforms.TransformCollection MaskerTransforms { get; set; }

        /// <summary>
        /// IMaskingTrack member function.
        /// </summary>
        Talker IMaskingTrack.GetTalker() { return TalkerSelection.GetTalker(); }
 
        /// <summary>
        /// IMaskingTrack member function.
        /// </summary>
        Talker IMaskingTrack.GenerateTalker(ITargetTrack targetTrack, IMaskingTrack maskingTrack) { return TalkerSelection.GenerateTalker(targetTrack, maskingTrack); }
 
        /// <summary>
        /// IMaskingTrack member function.
        /// </summary>
        Callsign IMaskingTrack.GetCallsign() { return CallsignSelection.GetCallsign(); }

        /// <summary>
        /// IMaskingTrack member function.
        /// </summary>
        Callsign IMaskingTrack.GenerateCallsign(ITargetTrack targetTrack, IMaskingTrack maskingTrack) { return CallsignSelection.GenerateCallsign(targetTrack, maskingTrack); }

        /// <summary>
        /// IMaskingTrack member function.
        /// </summary>
        SelectionNumber IMaskingTrack.GetNumber() { return NumberSelection.GetNumber(); }
 
        /// <summary>
        /// IMaskingTrack member function.
        /// </summary>
        SelectionNumber IMaskingTrack.GenerateNumber(ITargetTrack targetTrack, IMaskingTrack maskingTrack) { return NumberSelection.GenerateNumber(targetTrack, maskingTrack); }
 
        /// <summary>
        /// IMaskingTrack member function.
        /// </summary>
        SelectionColor IMaskingTrack.GetColor() { return ColorSelection.GetColor(); }
 
        /// <summary>
        /// IMaskingTrack member function.
        /// </summary>
        SelectionColor IMaskingTrack.GenerateColor(ITargetTrack targetTrack, IMaskingTrack maskingTrack) { return ColorSelection.GenerateColor(targetTrack, maskingTrack); }
 
        /// <summary>
        /// IMaskingTrack member function.
        /// </summary>
        bool IMaskingTrack.GetEnabled() { return true; }
 
        /// <summary>
        /// IMaskingTrack member function.
        /// </summary>
        bool IMaskingTrack.HasLevelRegulation() { return MaskerTransforms.HasLevelRegulation(); }
 
        /// <summary>
        /// IMaskingTrack member function.
        /// </summary>
        BGC.Audio.IBGCStream IMaskingTrack.ApplyTransforms(BGC.Audio.IBGCStream inputStream, bool target)
        {
            return MaskerTransforms.ApplyTransforms(inputStream, target);
        }
    }


}
