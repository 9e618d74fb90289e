using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the details of the battery stage selected in the battery editor: its display text and, but for
/// assessments (whose settings the assessment editor shows), its stored fields. The text follows edits of the stage.
/// </summary>
public class InfoPanelControl : MonoBehaviour
{
    [SerializeField]
    private Text infoText;

    private BatteryStageInfo shown;

    public void ShowBatteryStage(BatteryStageInfo stageInfo)
    {
        shown = stageInfo;
        Update();
    }

    public void ClearPanel()
    {
        shown = null;
        infoText.text = "";
    }

    private void Update()
    {
        if (shown != null)
        {
            infoText.text = shown is AssessmentStageInfo ? shown.DisplayText : $"{shown.DisplayText}\n{shown.Serialize().ToString(true)}";
        }
    }
}
