/*
 * Holds two testing toggles, one for showing parameters and one for showing feedback, and returns
 * them through ITestingFeatures. Feedback defaults to on and parameter display defaults to off.
 */
using BGC.Scripting;
using BGC.UI;

namespace Stimuli
{
    [BoolDisplay("DisplayParams", "Display Parameters", false)]
    [BoolDisplay("DisplayFeedback", "Display Feedback", true)]
    public class TestingFeatures : StimulusPropertyGroup, ITestingFeatures
    {
        [DisplayInputField("DisplayParams")]
        public bool DisplayParameters { get; set; }

        [DisplayInputField("DisplayFeedback")]
        public bool DisplayFeedback { get; set; }

        bool ITestingFeatures.GetDisplayParameters() { return DisplayParameters; }
        bool ITestingFeatures.GetDisplayFeedback() { return DisplayFeedback; }
    }
}
