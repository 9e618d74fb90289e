using BGC.UI.Panels;

/// <summary>
/// Panel of the QCCQ task, which no battery starts.
/// </summary>
public class QCCQTaskEngine : ModePanel
{
    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }
}
