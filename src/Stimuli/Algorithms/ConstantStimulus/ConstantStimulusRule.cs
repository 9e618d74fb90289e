/*
 * Describes how many steps the constant-stimulus procedure uses in each of up to four dimensions,
 * as a chain of classes where each one adds a dimension. ConstantStim1Dim answers GetSteps and
 * GetParameterLimit from protected virtual members. Each subclass overrides only the step count of
 * its new dimension and the limit, and inherits the rest. Dimensions beyond the chosen count
 * therefore report a single step.
 */
namespace Stimuli.Algorithms.ConstantStimulus
{
    using BGC.Scripting.Fields;

    [PropertyChoiceTitle(
       choiceTitle: "1 Dimension",
       choiceKey: "1Dim",
       modifier: ChoiceRenderingModifier.Normal)]
    [FieldMirrorDisplay(
         key: "Dim1Steps",
         formalName: "Steps",
         helpDescription: "Dimension 1 Steps")]
    public class ConstantStim1Dim : StimulusPropertyGroup, IConstantStimulusDimensions
    {
        [DisplayInputField("Dim1Steps")]
        public int Dim1Steps { get; set; }
        /// <summary>
        /// These are the defaults for the one-dimension case: dimension 1 reads the input field and
        /// the others are fixed at one step. Subclasses replace them one at a time.
        /// </summary>
        protected virtual int _Dim1Steps => Dim1Steps;
        protected virtual int _Dim2Steps => 1;
        protected virtual int _Dim3Steps => 1;
        protected virtual int _Dim4Steps => 1;
        protected virtual ConstantStimulusParameter _ParameterLimit => ConstantStimulusParameter.Dimension_1;
        /// <summary>
        /// Example: a ConstantStim3Dim with 4, 2 and 5 steps answers 4, 2, 5 and 1 for dimensions 1
        /// to 4, and its limit is Dimension_3. Unassigned, MAX and unknown values log an error and
        /// return 0 steps.
        /// </summary>
        int IConstantStimulusDimensions.GetSteps(ConstantStimulusParameter parameter)
        {
            switch (parameter)
            {
                case ConstantStimulusParameter.Dimension_1:
                    return _Dim1Steps;
                case ConstantStimulusParameter.Dimension_2:
                    return _Dim2Steps;
                case ConstantStimulusParameter.Dimension_3:
                    return _Dim3Steps;
                case ConstantStimulusParameter.Dimension_4:
                    return _Dim4Steps;
                case ConstantStimulusParameter.Unassigned:
                case ConstantStimulusParameter.MAX:
                default:
                    UnityEngine.Debug.LogError($"Unexpected ConstantStimulusParameter: {parameter}");
                    return 0;
            }
        }

        /// <summary>
        /// Returns the highest dimension this choice fills in, taken from the most derived override
        /// of _ParameterLimit.
        /// </summary>
        ConstantStimulusParameter IConstantStimulusDimensions.GetParameterLimit() => _ParameterLimit;
    }

    [PropertyChoiceTitle(
        choiceTitle: "2 Dimensions",
        choiceKey: "2Dim",
        modifier: ChoiceRenderingModifier.Normal)]
    [FieldMirrorDisplay(
         key: "Dim2Steps",
         formalName: "Steps",
         helpDescription: "Dimension 2 Steps")]
    public class ConstantStim2Dim : ConstantStim1Dim
    {
        [DisplayInputField("Dim2Steps")]
        public int Dim2Steps { get; set; }
        /// <summary>
        /// Overrides only dimension 2. Dimension 1 still comes from the inherited Dim1Steps, and
        /// dimensions 3 and 4 stay at one step.
        /// </summary>
        protected override int _Dim2Steps => Dim2Steps;
        protected override ConstantStimulusParameter _ParameterLimit => ConstantStimulusParameter.Dimension_2;
    }

    [PropertyChoiceTitle(
        choiceTitle: "3 Dimensions",
        choiceKey: "3Dim",
        modifier: ChoiceRenderingModifier.Normal)]
    [FieldMirrorDisplay(
         key: "Dim3Steps",
         formalName: "Steps",
         helpDescription: "Dimension 3 Steps")]
    public class ConstantStim3Dim : ConstantStim2Dim
    {
        [DisplayInputField("Dim3Steps")]
        public int Dim3Steps { get; set; }
        protected override int _Dim3Steps => Dim3Steps;
        protected override ConstantStimulusParameter _ParameterLimit => ConstantStimulusParameter.Dimension_3;
    }
    [PropertyChoiceTitle(
        choiceTitle: "4 Dimensions",
        choiceKey: "4Dim",
        modifier: ChoiceRenderingModifier.Normal)]
    [FieldMirrorDisplay(
         key: "Dim4Steps",
         formalName: "Steps",
         helpDescription: "Dimension 4 Steps")]
    public class ConstantStim4Dim : ConstantStim3Dim
    {
        [DisplayInputField("Dim4Steps")]
        public int Dim4Steps { get; set; }
        /// <summary>
        /// At this last level, all four step counts come from input fields.
        /// </summary>
        protected override int _Dim4Steps => Dim4Steps;
        protected override ConstantStimulusParameter _ParameterLimit => ConstantStimulusParameter.Dimension_4;
    }
}
