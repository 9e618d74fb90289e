/*
 * Serves one callsign chosen by the user, both as the current callsign and as a one-item candidate
 * list; the static GetCallsigns supplies the dropdown entries, its name matching the one in
 * EnumDropdownDisplay.
 */
using System.Collections.Generic;
namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Fixed Callsign")]
    [EnumDropdownDisplay("Callsign", "Callsign", 0, "GetCallsigns")]
    public class FixedCallsign : StimulusPropertyGroup, ICallsignSelection
    {
        [DisplayInputField("Callsign")]
        public Callsign Callsign { get; set; }

        Callsign ICallsignSelection.GetCallsign()
        {
            return Callsign;
        }

        List<Callsign> ICallsignSelection.GetCallsigns()
        {
            // The candidate list holds just the fixed callsign, so consumers see a pool of one.
            return new List<Callsign>() { Callsign };
        }
        
        public static List<ValueNamePair> GetCallsigns()
        {
            List<ValueNamePair> values = new List<ValueNamePair>();
            for (Callsign callsign = Callsign.Charlie; callsign < Callsign.MAX; callsign++)
            {
                // Each entry pairs the enum's integer value with its ToCleanString text, for every
                // callsign from Charlie up to but not including MAX.
                values.Add(new ValueNamePair((int)callsign, callsign.ToCleanString()));
            }
            return values;
        }
    }
}
