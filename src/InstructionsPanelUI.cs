using System;
using System.Collections.Generic;
using BGC.UI.Panels;

/// <summary>
/// Battery stage that shows pages of text and images.
/// </summary>
public class InstructionsPanelUI : ModePanel
{
    public void ShowInstructions(string header, List<InstructionsUIElement> instructionsElements)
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
