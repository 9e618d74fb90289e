using System.Collections.Generic;
using RALNOFEN.Mathematics;
using RALNOFEN.Localization;
using System;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Random Callsign", "", ChoiceRenderingModifier.Normal)]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    public class RandomCallsign : RandomizingStimulusPropertyGroup, ICallsignSelection
    {
        Callsign _callsign = Callsign.MAX;
        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }
        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }
        private List<Callsign> GetCallsigns()
        {
            var list = new List<Callsign>();
            for (var num = Callsign.Charlie; num < Callsign.MAX; num++)
            {
                list.Add(num);
            }

            return list;
        }
        private Callsign GetRandomValue()
        {
            var callsigns = GetCallsigns();
            if (ExcludePrevious)
                callsigns.Remove(_callsign);

            return callsigns.GetRandomElement(Randomizer);
        }
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Task:
                    _callsign = GetRandomValue();
                    break;
                case GenerationPhase.Trial:
                    if (phase == GenerationFrequency)
                    {
                        _callsign = GetRandomValue();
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
        List<Callsign> ICallsignSelection.GetCallsigns() => GetCallsigns();
        Callsign ICallsignSelection.GetCallsign() => _callsign;
    }
}
