using System;
using BGC.UI.Panels;

/// <summary>
/// Battery stage that asks one question on a rating scale between two labelled ends.
/// </summary>
public class SurveyPanelUI : ModePanel
{
    public void StartSurvey(string title, string question, string lowerBound, string upperBound)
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
