using System;
using BGC.Scripting;
using Stimuli;
using BGC.UI.Panels;

/// <summary>
/// Engine of the REABX task, answered by swiping.
/// </summary>
public class SwipeTaskEngine : ModePanel
{
    public void BeginTask(AssessmentInfo assessment, GlobalRuntimeContext context)
    {
        throw new NotImplementedException("waits for: task engines");
    }

    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }
}
