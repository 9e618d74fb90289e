using BGC.UI.Panels;

/// <summary>
/// Lists the user's saved battery reports.
/// </summary>
public class ViewReportsPanelUI : ModePanel
{
    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }
}
