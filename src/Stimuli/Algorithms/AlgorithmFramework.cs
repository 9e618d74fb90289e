using System;
using BGC.Scripting;
using LightJson;

namespace Stimuli.Algorithms
{
    /// <summary>Runs one assessment with an algorithm: takes trial results, says when it is done.</summary>
    public abstract class AlgorithmHandlerBase
    {
        public abstract bool IsDone();

        public abstract void SubmitTrialResult(bool correct);

        /// <summary>Writes the algorithm's output keys (thresholds) into the context.</summary>
        public abstract void PopulateScriptContext(GlobalRuntimeContext context);

        /// <summary>The thresholds reached, for the assessment log.</summary>
        public abstract JsonObject GetThresholds();
    }

    /// <summary>Ties a controlled setting to an algorithm slot and maps step numbers to values.</summary>
    public abstract class ControlledParameterTemplate : StimulusPropertyGroup
    {
        protected IControlled ControlledParameter { get; }

        protected ControlledParameterTemplate(IControlled controlledParameter)
        {
            ControlledParameter = controlledParameter;
        }

        public abstract int ParameterClass { get; }

        public abstract void FinalizeParameters(double thresholdStepValue);

        public abstract void Initialize(GlobalRuntimeContext context);

        public abstract bool CouldStepTo(int stepNumber);

        /// <summary>The parameter's value at a fractional step.</summary>
        protected double GetThresholdValue(double thresholdStepValue) =>
            this is IDoubleParameterTemplate doubleTemplate
                ? doubleTemplate.GetPartialValue(thresholdStepValue)
                : ((IIntParameterTemplate)this).GetPartialValue(thresholdStepValue);
    }

    // Step templates. Their fields are declared (keys and defaults) on the controlled setting they serve.

    /// <summary>BaseValue + step * BaseStepSize, limited to [Min, Max].</summary>
    [PropertyChoiceTitle("Linear")]
    public class SimpleDoubleLinearSteps : StimulusPropertyGroup, ISimpleDoubleStepTemplate
    {
        [DisplayInputField("BaseValue")]
        public double BaseValue { get; set; }

        [DisplayInputField("Min")]
        public double Min { get; set; }

        [DisplayInputField("Max")]
        public double Max { get; set; }

        [DisplayInputField("BaseStepSize")]
        public double BaseStepSize { get; set; }

        private double Unbounded(double stepValue) => BaseValue + stepValue * BaseStepSize;

        void ISimpleDoubleStepTemplate.Initialize(GlobalRuntimeContext context) { }

        bool ISimpleDoubleStepTemplate.CouldStepTo(int stepNumber)
        {
            double value = Unbounded(stepNumber);
            return value >= Min && value <= Max;
        }

        double ISimpleDoubleStepTemplate.GetValue(int stepNumber) => Math.Clamp(Unbounded(stepNumber), Min, Max);

        double ISimpleDoubleStepTemplate.GetPartialValue(double stepValue) => Math.Clamp(Unbounded(stepValue), Min, Max);
    }

    /// <summary>
    /// ConvergenceValue + (BaseValue - ConvergenceValue) * BaseMajorFactor^(step / StepsToMajorFactor),
    /// limited to [Min, Max].
    /// </summary>
    [PropertyChoiceTitle("Exponential")]
    public class SimpleDoubleExponentialSteps : StimulusPropertyGroup, ISimpleDoubleStepTemplate
    {
        [DisplayInputField("BaseValue")]
        public double BaseValue { get; set; }

        [DisplayInputField("ConvergenceValue")]
        public double ConvergenceValue { get; set; }

        [DisplayInputField("Min")]
        public double Min { get; set; }

        [DisplayInputField("Max")]
        public double Max { get; set; }

        [DisplayInputField("BaseMajorFactor")]
        public double BaseMajorFactor { get; set; }

        [DisplayInputField("StepsToMajorFactor")]
        public double StepsToMajorFactor { get; set; }

        private double Unbounded(double stepValue) =>
            ConvergenceValue + (BaseValue - ConvergenceValue) * Math.Pow(BaseMajorFactor, stepValue / StepsToMajorFactor);

        void ISimpleDoubleStepTemplate.Initialize(GlobalRuntimeContext context) { }

        bool ISimpleDoubleStepTemplate.CouldStepTo(int stepNumber)
        {
            double value = Unbounded(stepNumber);
            return value >= Min && value <= Max;
        }

        double ISimpleDoubleStepTemplate.GetValue(int stepNumber) => Math.Clamp(Unbounded(stepNumber), Min, Max);

        double ISimpleDoubleStepTemplate.GetPartialValue(double stepValue) => Math.Clamp(Unbounded(stepValue), Min, Max);
    }

    /// <summary>BaseValue + step, limited to [Min, Max].</summary>
    [PropertyChoiceTitle("Linear")]
    public class SimpleIntLinearSteps : StimulusPropertyGroup, ISimpleIntStepTemplate
    {
        [DisplayInputField("BaseValue")]
        public int BaseValue { get; set; }

        [DisplayInputField("Min")]
        public int Min { get; set; }

        [DisplayInputField("Max")]
        public int Max { get; set; }

        void ISimpleIntStepTemplate.Initialize(GlobalRuntimeContext context) { }

        bool ISimpleIntStepTemplate.CouldStepTo(int stepNumber)
        {
            int value = BaseValue + stepNumber;
            return value >= Min && value <= Max;
        }

        int ISimpleIntStepTemplate.GetValue(int stepNumber) => Math.Clamp(BaseValue + stepNumber, Min, Max);

        double ISimpleIntStepTemplate.GetPartialValue(double stepValue) => Math.Clamp(BaseValue + stepValue, Min, Max);
    }

    /// <summary>Step values computed by a user script bound at Initialize.</summary>
    [PropertyChoiceTitle("Scripted")]
    public class ScriptedDoubleSteps : StimulusPropertyGroup, ISimpleDoubleStepTemplate
    {
        void ISimpleDoubleStepTemplate.Initialize(GlobalRuntimeContext context) => throw new NotImplementedException("waits for: script language");
        bool ISimpleDoubleStepTemplate.CouldStepTo(int stepNumber) => throw new NotImplementedException("waits for: script language");
        double ISimpleDoubleStepTemplate.GetValue(int stepNumber) => throw new NotImplementedException("waits for: script language");
        double ISimpleDoubleStepTemplate.GetPartialValue(double stepValue) => throw new NotImplementedException("waits for: script language");
    }

    [PropertyChoiceTitle("Scripted")]
    public class ScriptedIntSteps : StimulusPropertyGroup, ISimpleIntStepTemplate
    {
        void ISimpleIntStepTemplate.Initialize(GlobalRuntimeContext context) => throw new NotImplementedException("waits for: script language");
        bool ISimpleIntStepTemplate.CouldStepTo(int stepNumber) => throw new NotImplementedException("waits for: script language");
        int ISimpleIntStepTemplate.GetValue(int stepNumber) => throw new NotImplementedException("waits for: script language");
        double ISimpleIntStepTemplate.GetPartialValue(double stepValue) => throw new NotImplementedException("waits for: script language");
    }
}

namespace Stimuli.Algorithms.StagedStaircase
{
    /// <summary>
    /// One-stage staircase settings. Staircase2Stage and Staircase3Stage add a stage each and report
    /// it through the protected members; stages beyond the limit report 0.
    /// </summary>
    [PropertyChoiceTitle("1 Stage", "1Stage", ChoiceRenderingModifier.Normal)]
    [FieldMirrorDisplay(nameof(Stage1Reversals), "Reversals", "Stage 1 Reversals")]
    [FieldMirrorDisplay(nameof(Stage1StepsUp), "Steps", "Stage 1 Steps Up")]
    [FieldMirrorDisplay(nameof(Stage1StepsDown), "Steps", "Stage 1 Steps Down")]
    public class Staircase1Stage : StimulusPropertyGroup
    {
        [DisplayInputField(nameof(Stage1Reversals))]
        public int Stage1Reversals { get; set; }

        [DisplayInputField(nameof(Stage1StepsUp))]
        public int Stage1StepsUp { get; set; }

        [DisplayInputField(nameof(Stage1StepsDown))]
        public int Stage1StepsDown { get; set; }

        protected virtual StaircaseStage _StageLimit => StaircaseStage.Stage1;
        protected virtual int _Stage2StepsUp => 0;
        protected virtual int _Stage2StepsDown => 0;
        protected virtual int _Stage2Reversals => 0;
        protected virtual int _Stage3StepsUp => 0;
        protected virtual int _Stage3StepsDown => 0;
        protected virtual int _Stage3Reversals => 0;
    }
}
