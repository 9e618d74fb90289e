using System;
using System.Collections.Generic;
using BGC.Scripting;
using BGC.UI.Panels;

/// <summary>
/// Battery stage that shows the value stored under each element's key, plotting lists of points.
/// </summary>
public class ReportPanelUI : ModePanel
{
    public void ShowReport(string header, string body, List<ReportStageElement> reportElements, GlobalRuntimeContext context)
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
