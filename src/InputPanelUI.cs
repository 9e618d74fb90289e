using System;
using System.Collections.Generic;
using BGC.Scripting;
using BGC.UI.Panels;

/// <summary>
/// Battery stage that asks for one value per input element and stores each, typed, under its key.
/// </summary>
public class InputPanelUI : ModePanel
{
    public void StartInput(string header, string body, List<InputStageElement> inputElements, GlobalRuntimeContext context)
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
