/*
 * Defines three abstract controlled groups whose values come from an attached parameter template:
 * one with a separate standard value, one double and one integer. Each offers only the template
 * types that match its value type.
 */
using Stimuli.Algorithms;
using Stimuli.Algorithms.AdaptiveScan;
using Stimuli.Algorithms.ConstantStimulus;
using Stimuli.Algorithms.SimpleStaircase;
using Stimuli.Algorithms.StagedStaircase;

namespace Stimuli
{
    // Controlled settings: the step fields (BaseValue, Min, Max, ...) declared on the subclasses belong
    // to the step template of the parameter template attached here; the target value is that template's
    // value at its current step, which the algorithm's handler moves.

    [PropertyChoiceTitle("Controlled", "", ChoiceRenderingModifier.Controlled)]
    public abstract class ControlledDoubleProperty : StimulusPropertyGroup, IControlled
    {
        [DisplayInputField("StandardValue")]
        public double StandardValue { get; set; }

        [AppendSelection(typeof(SimpleStaircaseDoubleParameterTemplate), typeof(StagedStaircaseDoubleParameterTemplate),
            typeof(AdaptiveScanDoubleParameterTemplate), typeof(ConstantStimulusDoubleParameterTemplate))]
        public ControlledParameterTemplate ParameterTemplate { get; set; }

        /// <summary>
        /// When target is true, the template's value at its current step is returned; otherwise the
        /// fixed StandardValue is returned.
        /// </summary>
        public double GetValue(bool target) => target ? ParameterTemplate.CurrentValue : StandardValue;
    }

    [PropertyChoiceTitle("Controlled", "", ChoiceRenderingModifier.Controlled)]
    public abstract class ControlledSimpleDoubleProperty : StimulusPropertyGroup, IControlled
    {
        [AppendSelection(typeof(SimpleStaircaseDoubleParameterTemplate), typeof(StagedStaircaseDoubleParameterTemplate),
            typeof(AdaptiveScanDoubleParameterTemplate), typeof(ConstantStimulusDoubleParameterTemplate))]
        public ControlledParameterTemplate ParameterTemplate { get; set; }

        /// <summary>
        /// Reads the template's value at its current step, with no standard value to fall back to.
        /// </summary>
        public double GetValue() => ParameterTemplate.CurrentValue;
    }

    [PropertyChoiceTitle("Controlled", "", ChoiceRenderingModifier.Controlled)]
    public abstract class ControlledSimpleIntProperty : StimulusPropertyGroup, IControlled
    {
        [AppendSelection(typeof(SimpleStaircaseIntParameterTemplate), typeof(StagedStaircaseIntParameterTemplate),
            typeof(AdaptiveScanIntParameterTemplate), typeof(ConstantStimulusIntParameterTemplate))]
        public ControlledParameterTemplate ParameterTemplate { get; set; }

        /// <summary>
        /// The cast truncates toward zero: a current value of 2.7 gives 2, and -2.7 gives -2.
        /// </summary>
        public int GetValue() => (int)ParameterTemplate.CurrentValue;
    }
}
