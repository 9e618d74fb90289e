using System;
using BGC.Scripting;
using Stimuli;
using BGC.UI.Panels;

/// <summary>
/// Battery stage that plots each stimulus of an assessment.
/// </summary>
public class VisualizationPanelUI : ModePanel
{
    public void ShowVisualization(AssessmentInfo assessment, GlobalRuntimeContext context)
    {
        throw new NotImplementedException("waits for: battery run");
    }

    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }
}
