/*
 * Defines settings for staged staircase runs and the parameters they control. Staircase2Stage and
 * Staircase3Stage each extend the previous stage class. Each adds one stage's reversal and step
 * counts and passes them on, with a higher stage limit, through protected overrides. The two
 * parameter templates turn step numbers into real or whole values by delegating to a chosen step
 * template. After the run they store the threshold for output, and that stored value is later
 * returned as the threshold estimate.
 */
using System.Collections.Generic;
using BGC.App;
using BGC.Extensions;
using BGC.Scripting;
using BGC.Task;
using BGC.UI.Panels;
using BGC.Utility;
using Stimuli.Algorithms.SimpleStaircase;
using UnityEngine;
using UnityEngine.UI;

namespace Stimuli.Algorithms.StagedStaircase
{
    [PropertyChoiceTitle("2 Stages", "2Stages", ChoiceRenderingModifier.Normal)]
    [FieldMirrorDisplay(nameof(Stage2Reversals), "Reversals", "Stage 2 Reversals")]
    [FieldMirrorDisplay(nameof(Stage2StepsUp), "Steps", "Stage 2 Steps Up")]
    [FieldMirrorDisplay(nameof(Stage2StepsDown), "Steps", "Stage 2 Steps Down")]
    public class Staircase2Stage : Staircase1Stage
    {
        [DisplayInputField(nameof(Stage2Reversals))]
        public int Stage2Reversals { get; set; }

        [DisplayInputField(nameof(Stage2StepsUp))]
        public int Stage2StepsUp { get; set; }

        [DisplayInputField(nameof(Stage2StepsDown))]
        public int Stage2StepsDown { get; set; }

        protected override StaircaseStage _StageLimit { get { return StaircaseStage.Stage2; } }
        protected override int _Stage2StepsUp { get { return Stage2StepsUp; } }
        protected override int _Stage2StepsDown { get { return Stage2StepsDown; } }
        protected override int _Stage2Reversals { get { return Stage2Reversals; } }
    }

    [PropertyChoiceTitle("3 Stages", "3Stages", ChoiceRenderingModifier.Normal)]
    [FieldMirrorDisplay(nameof(Stage3Reversals), "Reversals", "Stage 3 Reversals")]
    [FieldMirrorDisplay(nameof(Stage3StepsUp), "Steps", "Stage 3 Steps Up")]
    [FieldMirrorDisplay(nameof(Stage3StepsDown), "Steps", "Stage 3 Steps Down")]
    public class Staircase3Stage : Staircase2Stage
    {
        [DisplayInputField(nameof(Stage3Reversals))]
        public int Stage3Reversals { get; set; }

        [DisplayInputField(nameof(Stage3StepsUp))]
        public int Stage3StepsUp { get; set; }

        [DisplayInputField(nameof(Stage3StepsDown))]
        public int Stage3StepsDown { get; set; }

        protected override StaircaseStage _StageLimit { get { return StaircaseStage.Stage3; } }
        protected override int _Stage3StepsUp { get { return Stage3StepsUp; } }
        protected override int _Stage3StepsDown { get { return Stage3StepsDown; } }
        protected override int _Stage3Reversals { get { return Stage3Reversals; } }
    }

    [EnumDropdownDisplay(nameof(AlgorithmSlot), "Algorithm Slot", (int)StaircaseParameter.Unassigned, "GetAlgorithmChoiceList")]
    [StringFieldDisplay(nameof(Threshold), "Output Threshold")]
    public class StagedStaircaseDoubleParameterTemplate : ControlledParameterTemplate, IDoubleParameterTemplate
    {
        public StagedStaircaseDoubleParameterTemplate(IControlled controlledParameter) : base(controlledParameter) { }

        [DisplayInputField(nameof(AlgorithmSlot))]
        public StaircaseParameter AlgorithmSlot { get; set; }

        [OutputField(nameof(Threshold))]
        public double Threshold { get; set; }

        [DisplayOutputFieldKey(nameof(Threshold))]
        public string ThresholdKey { get; set; }

        /// <summary>
        /// Picked from the three listed step types; every method below dereferences it without a
        /// check, so a selection must exist before Initialize or any value request.
        /// </summary>
        [AppendSelection(typeof(SimpleDoubleLinearSteps), typeof(SimpleDoubleExponentialSteps), typeof(ScriptedDoubleSteps))]
        public ISimpleDoubleStepTemplate StepTemplate { get; set; }



        /// <summary>
        /// Casts the slot enum to int, so Unassigned and StaircaseParameter give distinct parameter
        /// classes.
        /// </summary>
        public override int ParameterClass { get { return (int)AlgorithmSlot; } }



        /// <summary>
        /// Converts the final, possibly fractional, step value through the base GetThresholdValue
        /// and keeps the result in the output field; until this runs, Threshold holds its default
        /// of zero.
        /// </summary>
        public override void FinalizeParameters(double thresholdStepValue)
        {
            Threshold = GetThresholdValue(thresholdStepValue);
        }

        public override void Initialize(GlobalRuntimeContext context)
        {
            StepTemplate.Initialize(context);
        }

        public override bool CouldStepTo(int stepNumber)
        {
            return StepTemplate.CouldStepTo(stepNumber);
        }



        /// <summary>
        /// Explicit interface members, reachable only through an IDoubleParameterTemplate
        /// reference: whole steps go to GetValue, fractional steps to GetPartialValue.
        /// </summary>
        double IDoubleParameterTemplate.GetValue(int stepNumber)
        {
            return StepTemplate.GetValue(stepNumber);
        }

        double IDoubleParameterTemplate.GetPartialValue(double stepValue)
        {
            return StepTemplate.GetPartialValue(stepValue);
        }

        /// <summary>
        /// Returns the stored Threshold, so the estimate reflects the run only after
        /// FinalizeParameters.
        /// </summary>
        double IDoubleParameterTemplate.GetThresholdEstimate()
        {
            return Threshold;
        }

        /// <summary>
        /// The class's dropdown attribute names this method as a string, so renaming it means
        /// updating that attribute; it offers exactly the two slot values.
        /// </summary>
        public static List<ValueNamePair> GetAlgorithmChoiceList()
        {
            return new List<ValueNamePair>()
            {
                new ValueNamePair((int)StaircaseParameter.Unassigned, StaircaseParameter.Unassigned.ToDisplayName()),
                new ValueNamePair((int)StaircaseParameter.StaircaseParameter, StaircaseParameter.StaircaseParameter.ToDisplayName())
            };
        }
    }

    [EnumDropdownDisplay(nameof(AlgorithmSlot), "Algorithm Slot", (int)StaircaseParameter.Unassigned, "GetAlgorithmChoiceList")]
    [StringFieldDisplay(nameof(Threshold), "Output Threshold")]
    public class StagedStaircaseIntParameterTemplate : ControlledParameterTemplate, IIntParameterTemplate
    {
        public StagedStaircaseIntParameterTemplate(IControlled controlledParameter) : base(controlledParameter) { }

        [DisplayInputField(nameof(AlgorithmSlot))]
        public StaircaseParameter AlgorithmSlot { get; set; }

        [OutputField(nameof(Threshold))]
        public double Threshold { get; set; }

        [DisplayOutputFieldKey(nameof(Threshold))]
        public string ThresholdKey { get; set; }

        [AppendSelection(typeof(SimpleIntLinearSteps))]
        public ISimpleIntStepTemplate StepTemplate { get; set; }



        public override int ParameterClass { get { return (int)AlgorithmSlot; } }



        public override void FinalizeParameters(double thresholdStepValue)
        {
            Threshold = GetThresholdValue(thresholdStepValue);
        }

        public override void Initialize(GlobalRuntimeContext context)
        {
            StepTemplate.Initialize(context);
        }

        public override bool CouldStepTo(int stepNumber)
        {
            return StepTemplate.CouldStepTo(stepNumber);
        }



        int IIntParameterTemplate.GetValue(int stepNumber)
        {
            return StepTemplate.GetValue(stepNumber);
        }

        double IIntParameterTemplate.GetPartialValue(double stepValue)
        {
            return StepTemplate.GetPartialValue(stepValue);
        }

        double IIntParameterTemplate.GetThresholdEstimate()
        {
            return Threshold;
        }

        public static List<ValueNamePair> GetAlgorithmChoiceList()
        {
            return new List<ValueNamePair>()
            {
                new ValueNamePair((int)StaircaseParameter.Unassigned, StaircaseParameter.Unassigned.ToDisplayName()),
                new ValueNamePair((int)StaircaseParameter.StaircaseParameter, StaircaseParameter.StaircaseParameter.ToDisplayName())
            };
        }
    }
}
