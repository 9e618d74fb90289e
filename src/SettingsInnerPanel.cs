using BGC.UI.Panels;

/// <summary>
/// The first screen: chooses the user and the settings before the title screen.
/// </summary>
public class SettingsInnerPanel : ModePanel
{
    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }
}
