/*
 * Binds the adaptive scan's single scan slot to a parameter step sequence, in double-valued and
 * int-valued forms. A template's AlgorithmSlot is either Unassigned or ScanParameter, chosen from
 * the list built by GetAlgorithmChoiceList, and its integer value is exposed as ParameterClass.
 * Step values, partial values and reachability are all delegated to the selected StepTemplate, so
 * it must be assigned before Initialize. FinalizeParameters stores the threshold that
 * GetThresholdEstimate later returns.
 */
namespace Stimuli.Algorithms.AdaptiveScan
{
    using System.Collections.Generic;
    using BGC.Scripting;
    using UnityEngine;
    /// <summary>
    /// optionsGetter names GetAlgorithmChoiceList by string, so the two have to change together.
    /// </summary>
    [EnumDropdownDisplay(
        key: "AlgorithmSlot",
        formalName: "Algorithm Slot",
        defaultValue: (int)AdaptiveScanParameter.Unassigned,
        optionsGetter: "GetAlgorithmChoiceList")]
    [StringFieldDisplay(
        key: "Threshold",
        formalName: "Output Threshold",
        helpDescription: "")]
    public class AdaptiveScanDoubleParameterTemplate :
        ControlledParameterTemplate,
        IDoubleParameterTemplate
    {
        [DisplayInputField("AlgorithmSlot")]
        public AdaptiveScanParameter AlgorithmSlot { get; set; }

        [AppendSelection(typeof(SimpleDoubleLinearSteps),
            typeof(SimpleDoubleExponentialSteps), typeof(ScriptedDoubleSteps))]
        public ISimpleDoubleStepTemplate StepTemplate { get; set; }
        [OutputField("Threshold")]
        public double Threshold { get; set; }
        [DisplayOutputFieldKey("Threshold")]
        public string ThresholdKey { get; set; }
        /// <summary>
        /// This is the integer value of the chosen slot, and nothing else is consulted.
        /// </summary>
        public override int ParameterClass => (int)AlgorithmSlot;

        public AdaptiveScanDoubleParameterTemplate(IControlled controlledParameter) : base(controlledParameter) {}

        /// <summary>
        /// Turns the last step value into Threshold through the base class's GetThresholdValue.
        /// GetThresholdEstimate simply returns that stored value, so the estimate only reflects the
        /// run after this call.
        /// </summary>
        public override void FinalizeParameters(double thresholdStepValue)
        {
            Threshold = GetThresholdValue(thresholdStepValue);
        }

        public override void Initialize(GlobalRuntimeContext context) => StepTemplate.Initialize(context);

        public override bool CouldStepTo(int stepNumber) => StepTemplate.CouldStepTo(stepNumber);

        /// <summary>
        /// These explicit interface members pass straight through to StepTemplate and can only be
        /// called through an IDoubleParameterTemplate reference.
        /// </summary>
        double IDoubleParameterTemplate.GetValue(int stepNumber) => StepTemplate.GetValue(stepNumber);

        double IDoubleParameterTemplate.GetPartialValue(double stepValue) => StepTemplate.GetPartialValue(stepValue);

        double IDoubleParameterTemplate.GetThresholdEstimate() => Threshold;

        /// <summary>
        /// Offers the two slots in enum order, each labelled by ToDisplayName.
        /// </summary>
        public static List<ValueNamePair> GetAlgorithmChoiceList()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)AdaptiveScanParameter.Unassigned, AdaptiveScanParameter.Unassigned.ToDisplayName()),
                new ValueNamePair((int)AdaptiveScanParameter.ScanParameter, AdaptiveScanParameter.ScanParameter.ToDisplayName()),

            };
        }
    }
    public static class AdaptiveScanExtensions
    {
        /// <summary>
        /// Unassigned and ScanParameter get labels. Any other value logs an error and gets an empty
        /// label.
        /// </summary>
        public static string ToDisplayName(this AdaptiveScanParameter scanParameter)
        {
            switch (scanParameter)
            {
                case AdaptiveScanParameter.Unassigned: return "Unassigned";
                case AdaptiveScanParameter.ScanParameter: return "Scan Parameter";

                default:
                    Debug.LogError($"Unexpected AdaptiveScanParameter: {scanParameter}");
                    return "";
            }
        }
    }
    [EnumDropdownDisplay(
        key: "AlgorithmSlot",
        formalName: "Algorithm Slot",
        defaultValue: (int)AdaptiveScanParameter.Unassigned,
        optionsGetter: "GetAlgorithmChoiceList")]
    [StringFieldDisplay(
        key: "Threshold",
        formalName: "Output Threshold",
        helpDescription: "")]
    public class AdaptiveScanIntParameterTemplate :
        ControlledParameterTemplate,
        IIntParameterTemplate
    {
        [DisplayInputField("AlgorithmSlot")]
        public AdaptiveScanParameter AlgorithmSlot { get; set; }

        /// <summary>
        /// Only linear and scripted integer steps can be picked here.
        /// </summary>
        [AppendSelection(typeof(SimpleIntLinearSteps), typeof(ScriptedIntSteps))]
        public ISimpleIntStepTemplate StepTemplate { get; set; }
        [OutputField("Threshold")]
        public double Threshold { get; set; }
        [DisplayOutputFieldKey("Threshold")]
        public string ThresholdKey { get; set; }
        public override int ParameterClass => (int)AlgorithmSlot;

        public AdaptiveScanIntParameterTemplate(IControlled controlledParameter) : base(controlledParameter) {}

        /// <summary>
        /// Threshold stays a double even though step values are ints, so the stored estimate is not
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
        /// Same two options as the double template. Adding a slot to the enum means updating both
        /// lists and ToDisplayName.
        /// </summary>
        public static List<ValueNamePair> GetAlgorithmChoiceList()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)AdaptiveScanParameter.Unassigned, AdaptiveScanParameter.Unassigned.ToDisplayName()),
                new ValueNamePair((int)AdaptiveScanParameter.ScanParameter, AdaptiveScanParameter.ScanParameter.ToDisplayName()),

            };
        }
    }
}
