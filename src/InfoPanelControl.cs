using System;
using UnityEngine;

/// <summary>
/// Shows the details of the battery stage selected in the battery editor.
/// </summary>
public class InfoPanelControl : MonoBehaviour
{
    public void ShowBatteryStage(BatteryStageInfo stageInfo)
    {
        throw new NotImplementedException("waits for: battery editor");
    }

    public void ClearPanel()
    {
        throw new NotImplementedException("waits for: battery editor");
    }
}
