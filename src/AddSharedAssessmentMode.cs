/*
 * Adds a stage for an existing shared assessment chosen from a dropdown. With "Copy As Local" on,
 * the stage holds a clone of that assessment in a local stage; otherwise it refers to the
 * assessment by name. Editing an existing stage is not supported here, because Load and Update
 * throw.
 */
using System;
using System.Linq;
using BGC.UI.Dialogs;
using UnityEngine;

public class AddSharedAssessmentMode : AddSpecialModeBase
{
    public override string Name
    {
        get
        {
            return "Shared Assessment";
        }
    }
    private readonly AddSpecial.DropdownContainer sharedAssessmentDropdown;
    /// <summary>
    /// False when no shared assessments exist and the dropdown holds only "None";
    /// CurrentValuesValid returns it directly.
    /// </summary>
    private bool valid = true;
    private readonly AddSpecial.LTWidgetContainer copyAsLocal;

    public AddSharedAssessmentMode()
    {
        var sharedAssessments = Serialization.AssessmentSerialization.GetSharedAssessmentNames();
        if (sharedAssessments.Count() == 0)
        {
            // The placeholder keeps the dropdown non-empty, while valid blocks saving with it.
            sharedAssessments = new string[] { "None" };
            valid = false;
        }
        else
        {
            valid = true;
        }
        sharedAssessmentDropdown = new AddSpecial.DropdownContainer("Assessment", sharedAssessments, null, "");
        copyAsLocal = new AddSpecial.LTWidgetContainer("Copy As Local", false);
    }

    public override void FillFrameWithWidgets(GameObject parent)
    {
        AddWidgetToFrame(parent, sharedAssessmentDropdown.GetSettingWidget());
        AddWidgetToFrame(parent, copyAsLocal.GetSettingWidget());
    }

    public override bool CurrentValuesValid()
    {
        return valid;
    }

    public override void MarkInvalidFields()
    {
        Debug.LogError("Currently Unimplemented");
    }

    public override BatteryStageUIInfo GetNewBatteryStageUIInfo()
    {
        BatteryStageInfo stageInfo;
        if (copyAsLocal.Toggled)
        {
            // Looks up the shared assessment by the selected name and wraps a Clone of it in a
            // local stage.
            stageInfo = new LocalAssessmentStageInfo(Serialization.AssessmentSerialization.GetSharedAssessment(sharedAssessmentDropdown.CurrentText).Clone());
        }
        else
        {
            stageInfo = new SharedAssessmentStageInfo(sharedAssessmentDropdown.CurrentText);
        }

        return new BatteryStageUIInfo(stageInfo);
    }

    public override void LoadFromBatteryStageUIInfo(BatteryStageUIInfo info)
    {
        throw new Exception("Unexpected LoadFromBatteryStageUIInfo on Shared");
    }

    public override void UpdateBatteryStageUIInfo(BatteryStageUIInfo info)
    {
        throw new System.Exception("Unexpected UpdateBatteryStageUIInfo on Shared");
    }

    /// <summary>
    /// Re-queries the shared names, so the dropdown and valid reflect assessments saved since
    /// construction, and turns copying off again.
    /// </summary>
    public override void Reset()
    {
        copyAsLocal.Toggled = false;
        var sharedAssessments = Serialization.AssessmentSerialization.GetSharedAssessmentNames();
        if (sharedAssessments.Count() == 0)
        {
            sharedAssessments = new string[] { "None" };
            valid = false;
        }
        else
        {
            valid = true;
        }
        sharedAssessmentDropdown.UpdateSelections(sharedAssessments);
    }
}
