/*
 * Maps a whole-number parameter onto a simple staircase by step number, mirroring the double
 * template. Values come from a linear or scripted integer step template. This class adds the slot
 * choice as the parameter class and stores the final threshold as a double.
 */
using System.Collections.Generic;
using BGC.App;
using BGC.Datafile;
using BGC.Extensions;
using BGC.IO;
using BGC.Scripting;
using BGC.Study;
using BGC.Task;
using BGC.Task.Feedback;
using BGC.Task.Omissions;
using BGC.UI.Panels;
using BGC.Utility;
using UnityEngine;

namespace Stimuli.Algorithms.SimpleStaircase
{
    [EnumDropdownDisplay(nameof(AlgorithmSlot), "Algorithm Slot", (int)StaircaseParameter.Unassigned, "GetAlgorithmChoiceList")]
    [StringFieldDisplay(nameof(Threshold), "Output Threshold")]
    public class SimpleStaircaseIntParameterTemplate : ControlledParameterTemplate, IIntParameterTemplate
    {
        public SimpleStaircaseIntParameterTemplate(IControlled controlledParameter) : base(controlledParameter) { }

        // Algorithm choice and relevant assignment parameters
        [DisplayInputField(nameof(AlgorithmSlot))]
        public StaircaseParameter AlgorithmSlot { get; set; }

        // Step choice
        [AppendSelection(typeof(SimpleIntLinearSteps), typeof(ScriptedIntSteps))]
        public ISimpleIntStepTemplate StepTemplate { get; set; }

        // Output fields
        [OutputField(nameof(Threshold))]
        public double Threshold { get; set; }
        [DisplayOutputFieldKey(nameof(Threshold))]
        public string ThresholdKey { get; set; }



        public override int ParameterClass { get { return (int)AlgorithmSlot; } }



        /// <summary>
        /// Called with the final, possibly fractional, step value; the result lands in Threshold,
        /// which GetThresholdEstimate returns.
        /// </summary>
        public override void FinalizeParameters(double thresholdStepValue)
        {
            Threshold = GetThresholdValue(thresholdStepValue);
        }

        /// <summary>
        /// StepTemplate must already hold a selection, since this dereferences it without a check.
        /// </summary>
        public override void Initialize(GlobalRuntimeContext context)
        {
            StepTemplate.Initialize(context);
        }

        public override bool CouldStepTo(int stepNumber)
        {
            return StepTemplate.CouldStepTo(stepNumber);
        }



        /// <summary>
        /// Only GetValue yields an int; partial values between steps and the threshold estimate
        /// stay double.
        /// </summary>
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

        /// <summary>
        /// Named by string in the class's dropdown attribute, so its name and that attribute must
        /// change together.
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
}
