using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public partial class AppScene
    {
        /// <summary>The panels of the battery's own stages.</summary>
        private void BuildStages()
        {
            BuildBreak();
            BuildInput();
            BuildSurvey();
            BuildReport();
            BuildInstructions();
        }

        private void BuildInput()
        {
            Transform t = Panel<InputPanelUI>("Input", "inputPanelUI");
            Transform templates = Templates(t);
            Wire(t.GetComponent<InputPanelUI>(),
                ("headerText", Add<Text>(t, "Header")),
                ("bodyText", Add<Text>(t, "Body")),
                ("inputArea", Child(t, "Inputs").transform),
                ("labelTemplate", Add<Text>(templates, "Label")),
                ("inputFieldTemplate", Add<InputField>(templates, "Field")),
                ("submitButton", Button(t, "Submit")),
                ("quitButton", Button(t, "Quit")));
        }

        /// <summary>A five-point scale between the two end labels.</summary>
        private void BuildSurvey()
        {
            Transform t = Panel<SurveyPanelUI>("Survey", "surveyPanelUI");
            Text title = Add<Text>(t, "Title");
            Text question = Add<Text>(t, "Question");
            Text lower = Add<Text>(t, "LowerBound");
            Toggle[] scale = new Toggle[5];
            for (int i = 0; i < scale.Length; i++)
            {
                scale[i] = Add<Toggle>(t, (i + 1).ToString());
            }
            Wire(t.GetComponent<SurveyPanelUI>(),
                ("titleText", title),
                ("questionText", question),
                ("lowerBoundText", lower),
                ("scaleToggles", scale),
                ("upperBoundText", Add<Text>(t, "UpperBound")),
                ("submitButton", Button(t, "Submit")));
        }

        private void BuildReport()
        {
            Transform t = Panel<ReportPanelUI>("Report", "reportPanelUI");
            Transform templates = Templates(t);
            Wire(t.GetComponent<ReportPanelUI>(),
                ("headerText", Add<Text>(t, "Header")),
                ("bodyText", Add<Text>(t, "Body")),
                ("reportArea", Child(t, "Values").transform),
                ("valueTemplate", Add<Text>(templates, "Value")),
                ("plotTemplate", Add<RawImage>(templates, "Plot")),
                ("continueButton", Button(t, "Continue")));
        }

        /// <summary>Art is left out: the panel has no images, so image elements show their blank placeholder.</summary>
        private void BuildInstructions()
        {
            Transform t = Panel<InstructionsPanelUI>("Instructions", "instructionsPanelUI");
            Transform templates = Templates(t);
            Wire(t.GetComponent<InstructionsPanelUI>(),
                ("headerText", Add<Text>(t, "Header")),
                ("instructionsArea", Child(t, "Instructions").transform),
                ("textTemplate", Add<Text>(templates, "Text")),
                ("imageTemplate", Add<Image>(templates, "Image")),
                ("continueButton", Button(t, "Continue")));
        }

        /// <summary>A hidden holder of the templates a panel instantiates.</summary>
        private static Transform Templates(Transform panel)
        {
            GameObject templates = Child(panel, "Templates");
            templates.SetActive(false);
            return templates.transform;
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
