using System;
using System.Collections.Generic;
using System.Linq;
using BGC.Scripting;
using LightJson;

namespace Stimuli.Algorithms
{
    /// <summary>
    /// Runs one assessment with an algorithm: takes trial results, says when it is done. On creation it
    /// finds the parameter templates of the assessment's controlled settings, initializes them and attaches
    /// those with a slot (ParameterClass) to that slot's step; it also starts the algorithm's Task phase.
    /// </summary>
    public abstract class AlgorithmHandlerBase
    {
        private readonly List<(ControlledParameterTemplate template, string path)> attached =
            new List<(ControlledParameterTemplate, string)>();

        protected AlgorithmHandlerBase(StimulusPropertyGroup algorithm, GlobalRuntimeContext context)
        {
            Dictionary<IPropertyGroup, string> paths = PropertyTree.Walk(algorithm.Parent, "")
                .ToDictionary(x => x.group, x => x.path.TrimStart('.'));
            foreach (ControlledParameterTemplate template in paths.Keys.OfType<ControlledParameterTemplate>())
            {
                template.Initialize(context);
                template.Step = 0;
                if (template.ParameterClass != 0)
                {
                    attached.Add((template, paths[template.Parent]));
                }
            }

            foreach (StimulusPropertyGroup group in PropertyTree.GetSubtree(algorithm).OfType<StimulusPropertyGroup>())
            {
                group.InitiatePhase(GenerationPhase.Task);
            }
        }

        public abstract bool IsDone();

        public abstract void SubmitTrialResult(bool correct);

        /// <summary>The step (possibly fractional) of the slot's threshold.</summary>
        protected abstract double GetThresholdStep(int slot);

        private IEnumerable<ControlledParameterTemplate> InSlot(int slot) =>
            attached.Select(x => x.template).Where(x => x.ParameterClass == slot);

        protected bool CouldStepTo(int slot, int step) => InSlot(slot).All(x => x.CouldStepTo(step));

        protected void SetStep(int slot, int step)
        {
            foreach (ControlledParameterTemplate template in InSlot(slot))
            {
                template.Step = step;
            }
        }

        /// <summary>Moves the slot from step toward step + move, as far as its templates allow.</summary>
        protected int MoveStep(int slot, int step, int move)
        {
            int target = step + move;
            while (target != step && !CouldStepTo(slot, target))
            {
                target -= Math.Sign(move);
            }

            SetStep(slot, target);
            return target;
        }

        private void FinalizeThresholds()
        {
            foreach ((ControlledParameterTemplate template, string _) in attached)
            {
                template.FinalizeParameters(GetThresholdStep(template.ParameterClass));
            }
        }

        /// <summary>Writes the algorithm's output keys (thresholds) into the context.</summary>
        public void PopulateScriptContext(GlobalRuntimeContext context)
        {
            FinalizeThresholds();
            foreach ((ControlledParameterTemplate template, string _) in attached)
            {
                if (!string.IsNullOrWhiteSpace(template.OutputKey))
                {
                    context.SetVariable(template.OutputKey, template.ThresholdEstimate);
                }
            }
        }

        /// <summary>The thresholds reached, for the assessment log, by the controlled settings' paths.</summary>
        public JsonObject GetThresholds()
        {
            FinalizeThresholds();
            JsonObject data = new JsonObject();
            foreach ((ControlledParameterTemplate template, string path) in attached)
            {
                data[path] = template.ThresholdEstimate;
            }

            return data;
        }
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

        /// <summary>The current step, set by the handler; the controlled setting's target value is the value there.</summary>
        internal int Step { get; set; }

        internal double CurrentValue => this is IDoubleParameterTemplate doubleTemplate
            ? doubleTemplate.GetValue(Step)
            : ((IIntParameterTemplate)this).GetValue(Step);

        internal double ThresholdEstimate => this is IDoubleParameterTemplate doubleTemplate
            ? doubleTemplate.GetThresholdEstimate()
            : ((IIntParameterTemplate)this).GetThresholdEstimate();

        internal string OutputKey => PropertyTree.GetLayout(GetType()).OutputKeys
            .Select(x => (string)x.property.GetValue(this)).FirstOrDefault();

        /// <summary>The parameter's value at a fractional step.</summary>
        protected double GetThresholdValue(double thresholdStepValue) =>
            this is IDoubleParameterTemplate doubleTemplate
                ? doubleTemplate.GetPartialValue(thresholdStepValue)
                : ((IIntParameterTemplate)this).GetPartialValue(thresholdStepValue);
    }

    // Step templates. Their fields are declared (keys and defaults) on the controlled setting they serve.

    /// <summary>A double step template whose values are limited to [Min, Max].</summary>
    public abstract class BoundedDoubleSteps : StimulusPropertyGroup, ISimpleDoubleStepTemplate
    {
        [DisplayInputField("Min")]
        public double Min { get; set; }

        [DisplayInputField("Max")]
        public double Max { get; set; }

        /// <summary>The value at a (fractional) step before the limits apply.</summary>
        protected abstract double Unbounded(double stepValue);

        void ISimpleDoubleStepTemplate.Initialize(GlobalRuntimeContext context) { }

        bool ISimpleDoubleStepTemplate.CouldStepTo(int stepNumber)
        {
            double value = Unbounded(stepNumber);
            return value >= Min && value <= Max;
        }

        double ISimpleDoubleStepTemplate.GetValue(int stepNumber) => Math.Clamp(Unbounded(stepNumber), Min, Max);

        double ISimpleDoubleStepTemplate.GetPartialValue(double stepValue) => Math.Clamp(Unbounded(stepValue), Min, Max);
    }

    /// <summary>BaseValue + step * BaseStepSize, limited to [Min, Max].</summary>
    [PropertyChoiceTitle("Linear")]
    public class SimpleDoubleLinearSteps : BoundedDoubleSteps
    {
        [DisplayInputField("BaseValue")]
        public double BaseValue { get; set; }

        [DisplayInputField("BaseStepSize")]
        public double BaseStepSize { get; set; }

        protected override double Unbounded(double stepValue) => BaseValue + stepValue * BaseStepSize;
    }

    /// <summary>
    /// ConvergenceValue + (BaseValue - ConvergenceValue) * BaseMajorFactor^(step / StepsToMajorFactor),
    /// limited to [Min, Max].
    /// </summary>
    [PropertyChoiceTitle("Exponential")]
    public class SimpleDoubleExponentialSteps : BoundedDoubleSteps
    {
        [DisplayInputField("BaseValue")]
        public double BaseValue { get; set; }

        [DisplayInputField("ConvergenceValue")]
        public double ConvergenceValue { get; set; }

        [DisplayInputField("BaseMajorFactor")]
        public double BaseMajorFactor { get; set; }

        [DisplayInputField("StepsToMajorFactor")]
        public double StepsToMajorFactor { get; set; }

        protected override double Unbounded(double stepValue) =>
            ConvergenceValue + (BaseValue - ConvergenceValue) * Math.Pow(BaseMajorFactor, stepValue / StepsToMajorFactor);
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

    /// <summary>
    /// Step values from a user script, run once at Initialize with the battery's variables: its
    /// GetStepValues() lists the value of step 0 (where the algorithms start), then one value per step
    /// harder (steps -1, -2, ...).
    /// </summary>
    internal static class ScriptedSteps
    {
        public const string FUNCTION = "GetStepValues";

        public static Script Parse<T>(string text) => ScriptParser.LexAndParseScript(text, new FunctionSignature(FUNCTION, typeof(List<T>)));

        /// <summary>The group's step script, parsed, or null for a group that is not a scripted step template.</summary>
        public static Script Parse(IPropertyGroup group) => group switch
        {
            ScriptedDoubleSteps steps => Parse<double>(steps.Script),
            ScriptedIntSteps steps => Parse<int>(steps.Script),
            _ => null
        };

        public static List<T> Run<T>(string text, GlobalRuntimeContext context)
        {
            Script script = Parse<T>(text);
            List<T> values = script.ExecuteFunction<List<T>>(FUNCTION, script.PrepareScript(context));
            return values.Count > 0 ? values : throw new ScriptRuntimeException($"{FUNCTION} returned no values");
        }

        public static bool CouldStepTo(int count, int stepNumber) => stepNumber <= 0 && -stepNumber < count;

        public static int Index(int count, int stepNumber) => Math.Clamp(-stepNumber, 0, count - 1);

        public static double GetPartialValue(IList<double> values, double stepValue)
        {
            double index = Math.Clamp(-stepValue, 0, values.Count - 1);
            int lower = (int)Math.Floor(index);
            int upper = Math.Min(lower + 1, values.Count - 1);
            return values[lower] + (index - lower) * (values[upper] - values[lower]);
        }
    }

    [PropertyChoiceTitle("Scripted")]
    [StringFieldDisplay("Script", "Step Script", "Defines List<double> GetStepValues(): the value of step 0, then one per step harder")]
    public class ScriptedDoubleSteps : StimulusPropertyGroup, ISimpleDoubleStepTemplate
    {
        [DisplayInputField("Script")]
        public string Script { get; set; }

        private List<double> values;

        void ISimpleDoubleStepTemplate.Initialize(GlobalRuntimeContext context) => values = ScriptedSteps.Run<double>(Script, context);

        bool ISimpleDoubleStepTemplate.CouldStepTo(int stepNumber) => ScriptedSteps.CouldStepTo(values.Count, stepNumber);

        double ISimpleDoubleStepTemplate.GetValue(int stepNumber) => values[ScriptedSteps.Index(values.Count, stepNumber)];

        double ISimpleDoubleStepTemplate.GetPartialValue(double stepValue) => ScriptedSteps.GetPartialValue(values, stepValue);
    }

    [PropertyChoiceTitle("Scripted")]
    [StringFieldDisplay("Script", "Step Script", "Defines List<int> GetStepValues(): the value of step 0, then one per step harder")]
    public class ScriptedIntSteps : StimulusPropertyGroup, ISimpleIntStepTemplate
    {
        [DisplayInputField("Script")]
        public string Script { get; set; }

        private List<int> values;

        void ISimpleIntStepTemplate.Initialize(GlobalRuntimeContext context) => values = ScriptedSteps.Run<int>(Script, context);

        bool ISimpleIntStepTemplate.CouldStepTo(int stepNumber) => ScriptedSteps.CouldStepTo(values.Count, stepNumber);

        int ISimpleIntStepTemplate.GetValue(int stepNumber) => values[ScriptedSteps.Index(values.Count, stepNumber)];

        double ISimpleIntStepTemplate.GetPartialValue(double stepValue) =>
            ScriptedSteps.GetPartialValue(values.ConvertAll(x => (double)x), stepValue);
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

        /// <summary>Steps up, steps down and reversals of each stage in use.</summary>
        internal (int up, int down, int reversals)[] GetStages() => new[]
        {
            (Stage1StepsUp, Stage1StepsDown, Stage1Reversals),
            (_Stage2StepsUp, _Stage2StepsDown, _Stage2Reversals),
            (_Stage3StepsUp, _Stage3StepsDown, _Stage3Reversals)
        }.Take((int)_StageLimit + 1).ToArray();
    }
}
