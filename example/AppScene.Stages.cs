using System;
using System.Collections.Generic;
using System.Reflection;
using BGC.UI.Dialogs;
using BGC.UI.Panels;
using Cognitive.DogsAndMonkeys;
using Cognitive.MatrixReasoning;
using Stimuli;
using UI.Dialogs;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Example
{
    public partial class AppScene
    {
        /// <summary>The panels of the battery's own stages.</summary>
        private void BuildStages()
        {
            BuildBreak();
            Panel<InputPanelUI>("Input", "inputPanelUI");
            Panel<SurveyPanelUI>("Survey", "surveyPanelUI");
            Panel<ReportPanelUI>("Report", "reportPanelUI");
            Panel<InstructionsPanelUI>("Instructions", "instructionsPanelUI");
        }

        private void BuildBreak()
        {
            Transform t = Panel<BreakPanelUI>("Break", "breakPanelUI");
            Wire(t.GetComponent<BreakPanelUI>(),
                ("breakText", Add<Text>(t, "BreakText")),
                ("countDownText", Add<Text>(t, "CountDown")),
                ("skipBreakButton", Button(t, "Skip Break")),
                ("quitButton", Button(t, "Quit")));
        }
    }
}
