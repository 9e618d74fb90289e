/*
 * Supplies a constant masker temporal coherence in chords, set in the UI from 1 to 10000 with a
 * default of 1.
 */
using BGC.UI.Layout;
using BGC.Localization;

namespace Stimuli.MultiBurst
{
    [IntFieldDisplay("Value", "Temporal Coherence", 1, 1, 10000, "chords")]
    public class FixedMaskerCoherence : SimpleValueStore<int>, IMaskerCoherence
    {
        int IMaskerCoherence.GetMaskerTemporalCoherence()
        {
            return Value;
        }
    }
}
