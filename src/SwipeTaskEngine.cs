using BGC.Scripting;
using BGC.UI.Dialogs;
using BGC.UI.Panels;
using Stimuli;
using UnityEngine;

/// <summary>
/// Engine of the REABX task, answered by swiping. No task configuration of the app yields that task, so an
/// assessment reaching it is reported and its stage ends.
/// </summary>
public class SwipeTaskEngine : ModePanel
{
    [SerializeField] private MenuManager menuManager = null;

    public void BeginTask(AssessmentInfo assessment, GlobalRuntimeContext context)
    {
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Unsupported Task",
            $"Swipe (REABX) tasks are not available in this version: {assessment.Name}", _ => menuManager.PopWindowState(false));
    }

    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }
}
