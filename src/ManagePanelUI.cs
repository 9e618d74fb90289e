using BGC.UI.Panels;

/// <summary>
/// Lists the saved batteries and shared assessments to run or edit.
/// </summary>
public class ManagePanelUI : ModePanel
{
    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }
}
