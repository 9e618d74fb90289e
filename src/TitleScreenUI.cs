using BGC.UI.Panels;

/// <summary>
/// The title screen: leads to the manage, reports and settings screens.
/// </summary>
public class TitleScreenUI : ModePanel
{
    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }
}
