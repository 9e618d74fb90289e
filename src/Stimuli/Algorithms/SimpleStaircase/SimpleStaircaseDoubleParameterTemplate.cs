/*
 * Maps a real-valued parameter onto a simple staircase by step number. The chosen step template,
 * linear, exponential or scripted, produces every value. This class adds the slot choice and
 * exposes it as the parameter class. Initialize passes the runtime context on to the step
 * template. FinalizeParameters turns the final step value into the stored threshold that
 * GetThresholdEstimate later returns.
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
    public class SimpleStaircaseDoubleParameterTemplate : ControlledParameterTemplate, IDoubleParameterTemplate
    {
        public SimpleStaircaseDoubleParameterTemplate(IControlled controlledParameter) : base(controlledParameter) { }

        // Algorithm choice and relevant assignment parameters
        [DisplayInputField(nameof(AlgorithmSlot))]
        public StaircaseParameter AlgorithmSlot { get; set; }

        // Step choice
        [AppendSelection(typeof(SimpleDoubleLinearSteps), typeof(SimpleDoubleExponentialSteps), typeof(ScriptedDoubleSteps))]
        public ISimpleDoubleStepTemplate StepTemplate { get; set; }

        // Output fields
        [OutputField(nameof(Threshold))]
        public double Threshold { get; set; }
        [DisplayOutputFieldKey(nameof(Threshold))]
        public string ThresholdKey { get; set; }



        public override int ParameterClass { get { return (int)AlgorithmSlot; } }



        /// <summary>
        /// Threshold is written only here, from the base GetThresholdValue of the final step value;
        /// before this call the estimate reads zero.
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
        /// Explicit interface members: a whole step number goes to GetValue and a fractional step
        /// value to GetPartialValue, and StepTemplate answers both.
        /// </summary>
        double IDoubleParameterTemplate.GetValue(int stepNumber)
        {
            return StepTemplate.GetValue(stepNumber);
        }

        double IDoubleParameterTemplate.GetPartialValue(double stepValue)
        {
            return StepTemplate.GetPartialValue(stepValue);
        }

        double IDoubleParameterTemplate.GetThresholdEstimate()
        {
            return Threshold;
        }

        /// <summary>
        /// Referenced by name from the class's dropdown attribute; builds a fresh list of both slot
        /// values with their display names on every call.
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
