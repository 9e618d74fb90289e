/*
 * Picks a callsign at random from the ticked ones, with no guard against repeats, and supports
 * Task, Trial, Interval and per-call Instance frequencies. The eight bool properties are views
 * onto _callsigns. Task and Trial draws land in _callsign, Interval draws land in a per-thread
 * slot, and Instance draws are made fresh on each GetCallsign call. InitiatePhase fills the stored
 * values and GetCallsign picks which store to read from GenerationFrequency, so the two must be
 * set up consistently.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Random Callsign", "CustomRandomSimpleCallsign")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq123")]
    [BoolDisplay("Charlie", "Charlie", true)]
    [BoolDisplay("Ringo", "Ringo", true)]
    [BoolDisplay("Laker", "Laker", true)]
    [BoolDisplay("Hopper", "Hopper", true)]
    [BoolDisplay("Arrow", "Arrow", true)]
    [BoolDisplay("Tiger", "Tiger", true)]
    [BoolDisplay("Eagle", "Eagle", true)]
    [BoolDisplay("Baron", "Baron", true)]
    public class CustomRandomSimpleCallsign : RandomizingStimulusPropertyGroup, ICallsignSelection
    {
        // User specified variables
        
        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        /// <summary>
        /// Each flag reads or writes its slot in _callsigns, which is the whole ticked set.
        /// </summary>
        [DisplayInputField("Charlie")]
        public bool Charlie { get {return _callsigns[(int)Callsign.Charlie];} set{_callsigns[(int)Callsign.Charlie] = value;}}
     
        [DisplayInputField("Ringo")]
        public bool Ringo { get {return _callsigns[(int)Callsign.Ringo];} set{_callsigns[(int)Callsign.Ringo] = value;}}
     
        [DisplayInputField("Laker")]
        public bool Laker { get {return _callsigns[(int)Callsign.Laker];} set{_callsigns[(int)Callsign.Laker] = value;}}

        [DisplayInputField("Hopper")]
        public bool Hopper { get {return _callsigns[(int)Callsign.Hopper];} set{_callsigns[(int)Callsign.Hopper] = value;}}
     
        [DisplayInputField("Arrow")]
        public bool Arrow { get {return _callsigns[(int)Callsign.Arrow];} set{_callsigns[(int)Callsign.Arrow] = value;}}
     
        [DisplayInputField("Tiger")]
        public bool Tiger { get {return _callsigns[(int)Callsign.Tiger];} set{_callsigns[(int)Callsign.Tiger] = value;}}
     
        [DisplayInputField("Eagle")]
        public bool Eagle { get {return _callsigns[(int)Callsign.Eagle];} set{_callsigns[(int)Callsign.Eagle] = value;}}

        [DisplayInputField("Baron")]
        public bool Baron { get {return _callsigns[(int)Callsign.Baron];} set{_callsigns[(int)Callsign.Baron] = value;}}

        // End user specified variables
        
        private bool[] _callsigns = new bool[(int)Callsign.MAX];
        /// <summary>
        /// Holds the Interval draw per thread; a thread that never ran the Interval phase reads
        /// MAX, the factory value.
        /// </summary>
        private ThreadLocal<Callsign> _threadLocalCallsign = new ThreadLocal<Callsign>(() => Callsign.MAX);
        /// <summary>
        /// Starts at MAX, so GetCallsign yields MAX for Task or Trial frequency until a Task phase
        /// has drawn.
        /// </summary>
        private Callsign _callsign = Callsign.MAX;
        
        private List<Callsign> GetCallsigns()
        {
            List<Callsign> callsigns = new List<Callsign>();
            // Collects ticked callsigns from Charlie up to but not including MAX, in enum order.
            for (Callsign callsign = Callsign.Charlie; callsign < Callsign.MAX; callsign++)
            {
                if (_callsigns[(int)callsign])
                    callsigns.Add(callsign);
            }
            return callsigns;
        }

        private Callsign GetRandomValue()
        {
            // Nothing is excluded here, so the same callsign can be drawn twice in a row.
            return GetCallsigns().GetRandomElement(Randomizer);
        }
        
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Task:
                    // Task always draws into _callsign, whatever the frequency; that value is also
                    // the fallback GetCallsign returns for an unknown frequency.
                    _callsign = GetRandomValue();
                    break;
                
                case GenerationPhase.Interval:
                    // The Interval draw goes into the calling thread's slot, so only GetCallsign
                    // calls on that same thread see it.
                    if (phase == GenerationFrequency)
                        _threadLocalCallsign.Value = GetRandomValue();
                    break;
                
                case GenerationPhase.Trial:
                    if (phase == GenerationFrequency)
                        _callsign = GetRandomValue();
                    break;
                
                // Instance needs no stored value, since GetCallsign draws on every call.
                case GenerationPhase.Instance:
                    
                    break;
                
                default:
                    // An unknown phase is logged and no value changes.
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                    break;
            }
            
        }

        List<Callsign> ICallsignSelection.GetCallsigns()
        {
            return GetCallsigns();
        }

        Callsign ICallsignSelection.GetCallsign()
        {
            // GenerationFrequency decides the source: a fresh draw, the per-thread Interval value,
            // or the stored Task/Trial value.
            switch (GenerationFrequency)
            {
                case GenerationPhase.Instance:
                    // Every call draws anew, so two calls in one instance can differ.
                    return GetRandomValue();
                
                case GenerationPhase.Interval:
                    return _threadLocalCallsign.Value;
                
                case GenerationPhase.Trial:
                case GenerationPhase.Task:
                    return _callsign;

                default:
                    // Falls back to the Task/Trial value after logging the unexpected frequency.
                    Debug.LogError(string.Format("Unexpected GenerationFrequency value: {0}", GenerationFrequency));
                    return _callsign;
            }
        }
    }
}
