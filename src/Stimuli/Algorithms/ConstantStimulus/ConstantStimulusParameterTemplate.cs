/*
 * Binds the constant-stimulus procedure's dimension slots to parameter step sequences, in
 * double-valued and int-valued forms. Each template picks a slot through its AlgorithmSlot
 * dropdown, which gets its options from GetAlgorithmChoiceList and its labels from ToDisplayName,
 * and it exposes that slot's integer value as ParameterClass. Value lookups go to the chosen
 * StepTemplate, which must be set before Initialize or any step query runs. FinalizeParameters
 * fixes the threshold, which is then reported back as the estimate.
 */
namespace Stimuli.Algorithms.ConstantStimulus
{
    using System.Collections.Generic;
    using BGC.Scripting;
    using UnityEngine;

    public static class ConstantStimulusExtensions
    {
        /// <summary>
        /// Maps each slot to its dropdown label. MAX and any value outside the enum log an error
        /// and yield an empty label.
        /// </summary>
        public static string ToDisplayName(this ConstantStimulusParameter constantStimulusParameter)
        {
            switch (constantStimulusParameter)
            {
                case ConstantStimulusParameter.Unassigned: return "Unassigned";
                case ConstantStimulusParameter.Dimension_1: return "Dimension_1";
                case ConstantStimulusParameter.Dimension_2: return "Dimension_2";
                case ConstantStimulusParameter.Dimension_3: return "Dimension_3";
                case ConstantStimulusParameter.Dimension_4: return "Dimension_4";

                case ConstantStimulusParameter.MAX:
                default:
                    Debug.LogError($"Unexpected ProgressiveParameter: {constantStimulusParameter}");
                    return "";
            }
        }
    }

    /// <summary>
    /// The dropdown finds its options through the method named in optionsGetter, so renaming
    /// GetAlgorithmChoiceList means changing this string too.
    /// </summary>
    [EnumDropdownDisplay(
        key: "AlgorithmSlot",
        formalName: "Algorithm Slot",
        defaultValue: (int)ConstantStimulusParameter.Unassigned,
        optionsGetter: "GetAlgorithmChoiceList")]
    [StringFieldDisplay(
        key: "Threshold",
        formalName: "Output Threshold",
        helpDescription: "")]
    public class ConstantStimulusDoubleParameterTemplate :
        ControlledParameterTemplate,
        IDoubleParameterTemplate
    {
        [DisplayInputField("AlgorithmSlot")]
        public ConstantStimulusParameter AlgorithmSlot { get; set; }

        /// <summary>
        /// Only the three listed step types can be chosen. Every value, partial-value and
        /// reachability query below goes straight to this object, so it must be assigned before
        /// use.
        /// </summary>
        [AppendSelection(typeof(SimpleDoubleLinearSteps),
            typeof(SimpleDoubleExponentialSteps), typeof(ScriptedDoubleSteps))]
        public ISimpleDoubleStepTemplate StepTemplate { get; set; }
        [OutputField("Threshold")]
        public double Threshold { get; set; }
        [DisplayOutputFieldKey("Threshold")]
        public string ThresholdKey { get; set; }
        /// <summary>
        /// Exposes the chosen slot as an integer, so changing AlgorithmSlot changes ParameterClass
        /// with no other state involved.
        /// </summary>
        public override int ParameterClass => (int)AlgorithmSlot;

        public ConstantStimulusDoubleParameterTemplate(IControlled controlledParameter) : base(controlledParameter) {}

        /// <summary>
        /// Converts the final step value into the stored Threshold through the base class's
        /// GetThresholdValue. Until this runs, GetThresholdEstimate reports whatever Threshold
        /// already holds.
        /// </summary>
        public override void FinalizeParameters(double thresholdStepValue)
        {
            Threshold = GetThresholdValue(thresholdStepValue);
        }

        public override void Initialize(GlobalRuntimeContext context) => StepTemplate.Initialize(context);

        public override bool CouldStepTo(int stepNumber) => StepTemplate.CouldStepTo(stepNumber);

        /// <summary>
        /// These explicit interface members can only be reached through an IDoubleParameterTemplate
        /// reference, not through the class type.
        /// </summary>
        double IDoubleParameterTemplate.GetValue(int stepNumber) => StepTemplate.GetValue(stepNumber);

        double IDoubleParameterTemplate.GetPartialValue(double stepValue) => StepTemplate.GetPartialValue(stepValue);

        double IDoubleParameterTemplate.GetThresholdEstimate() => Threshold;
        /// <summary>
        /// Lists Unassigned and the four dimensions but leaves out MAX, so the dropdown never
        /// offers it. Each label comes from ToDisplayName.
        /// </summary>
        public static List<ValueNamePair> GetAlgorithmChoiceList()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)ConstantStimulusParameter.Unassigned, ConstantStimulusParameter.Unassigned.ToDisplayName()),
                new ValueNamePair((int)ConstantStimulusParameter.Dimension_1, ConstantStimulusParameter.Dimension_1.ToDisplayName()),
                new ValueNamePair((int)ConstantStimulusParameter.Dimension_2, ConstantStimulusParameter.Dimension_2.ToDisplayName()),
                new ValueNamePair((int)ConstantStimulusParameter.Dimension_3, ConstantStimulusParameter.Dimension_3.ToDisplayName()),
                new ValueNamePair((int)ConstantStimulusParameter.Dimension_4, ConstantStimulusParameter.Dimension_4.ToDisplayName()),
            };
        }
    }

    [EnumDropdownDisplay(
        key: "AlgorithmSlot",
        formalName: "Algorithm Slot",
        defaultValue: (int)ConstantStimulusParameter.Unassigned,
        optionsGetter: "GetAlgorithmChoiceList")]
    [StringFieldDisplay(
        key: "Threshold",
        formalName: "Output Threshold",
        helpDescription: "")]
    public class ConstantStimulusIntParameterTemplate :
        ControlledParameterTemplate,
        IIntParameterTemplate
    {
        [DisplayInputField("AlgorithmSlot")]
        public ConstantStimulusParameter AlgorithmSlot { get; set; }

        /// <summary>
        /// The int template offers only linear and scripted steps, with no exponential choice as in
        /// the double template.
        /// </summary>
        [AppendSelection(typeof(SimpleIntLinearSteps), typeof(ScriptedIntSteps))]
        public ISimpleIntStepTemplate StepTemplate { get; set; }
        [OutputField("Threshold")]
        public double Threshold { get; set; }
        [DisplayOutputFieldKey("Threshold")]
        public string ThresholdKey { get; set; }
        public override int ParameterClass => (int)AlgorithmSlot;

        public ConstantStimulusIntParameterTemplate(IControlled controlledParameter) : base(controlledParameter) {}

        /// <summary>
        /// Threshold stays a double even though GetValue returns int, so the estimate is not
        /// rounded here.
        /// </summary>
        public override void FinalizeParameters(double thresholdStepValue)
        {
            Threshold = GetThresholdValue(thresholdStepValue);
        }

        public override void Initialize(GlobalRuntimeContext context) => StepTemplate.Initialize(context);

        public override bool CouldStepTo(int stepNumber) => StepTemplate.CouldStepTo(stepNumber);

        int IIntParameterTemplate.GetValue(int stepNumber) => StepTemplate.GetValue(stepNumber);

        double IIntParameterTemplate.GetPartialValue(double stepValue) => StepTemplate.GetPartialValue(stepValue);

        double IIntParameterTemplate.GetThresholdEstimate() => Threshold;

        /// <summary>
        /// This is the same option list as the double template. Both lists and ToDisplayName have
        /// to change together when a slot is added.
        /// </summary>
        public static List<ValueNamePair> GetAlgorithmChoiceList()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)ConstantStimulusParameter.Unassigned, ConstantStimulusParameter.Unassigned.ToDisplayName()),
                new ValueNamePair((int)ConstantStimulusParameter.Dimension_1, ConstantStimulusParameter.Dimension_1.ToDisplayName()),
                new ValueNamePair((int)ConstantStimulusParameter.Dimension_2, ConstantStimulusParameter.Dimension_2.ToDisplayName()),
                new ValueNamePair((int)ConstantStimulusParameter.Dimension_3, ConstantStimulusParameter.Dimension_3.ToDisplayName()),
                new ValueNamePair((int)ConstantStimulusParameter.Dimension_4, ConstantStimulusParameter.Dimension_4.ToDisplayName()),
            };
        }
    }
}
