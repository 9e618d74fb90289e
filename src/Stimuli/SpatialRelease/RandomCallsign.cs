/*
 * Draws a callsign at random from every callsign in the enum, with no user filter, and serves it
 * through ICallsignSelection. InitiatePhase redraws _callsign at each Task phase and at Trial
 * phases only under Trial frequency. GetCallsign returns the stored draw, and ExcludePrevious
 * keeps a draw from repeating the previous callsign.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Random Callsign", "")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    public class RandomCallsign : RandomizingStimulusPropertyGroup, ICallsignSelection
    {
        // User specified variables
        
        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }

        // End user specified variables
        
        private Callsign _callsign = Callsign.MAX;
     
        private List<Callsign> GetCallsigns()
        {
            List<Callsign> callsigns = new List<Callsign>();
            for (Callsign callsign = Callsign.Charlie; callsign < Callsign.MAX; callsign++)
            {
                // Every callsign from Charlie up to but not including MAX is a candidate.
                callsigns.Add(callsign);
            }
            return callsigns;
        }

        private Callsign GetRandomValue()
        {
            List<Callsign> validCallsigns = GetCallsigns();
            // On the first draw _callsign is MAX, which is not in the list, so nothing is removed;
            // after that the last callsign is dropped and one of the rest is drawn.
            if (ExcludePrevious)
                validCallsigns.Remove(_callsign);
            return validCallsigns.GetRandomElement(Randomizer);
        }
        
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Task:
                    _callsign = GetRandomValue();
                    break;
            
                case GenerationPhase.Trial:
                    // Trial draws happen only under Trial frequency; otherwise the Task draw lasts
                    // the whole task.
                    if (phase == GenerationFrequency)
                        _callsign = GetRandomValue();
                    break;
                
                // Instance and Interval phases keep the current callsign.
                case GenerationPhase.Instance:
                    
                    break;
                
                case GenerationPhase.Interval:
                    
                    break;

                default:
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                    break;
            }
            
        }

        List<Callsign> ICallsignSelection.GetCallsigns()
        {
            return GetCallsigns();
        }

        /// <summary>
        /// Reports the stored draw without redrawing, so every call between phases agrees.
        /// </summary>
        Callsign ICallsignSelection.GetCallsign()
        {
            return _callsign;
        }
    }
}
