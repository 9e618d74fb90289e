/*
 * Creates a new auditory assessment stage from a name and an "Add As Local" toggle. A local stage
 * embeds the new assessment directly. Otherwise the assessment is first saved to shared storage
 * without overwriting, and the stage then refers to it by name. Editing an existing stage is not
 * supported here, because both Load and Update throw.
 */
using System;
using BGC.UI.Dialogs;
using UnityEngine;

public class AddNewAssessmentMode : AddSpecialModeBase
{
    public override string Name
    {
        get
        {
            return "New Auditory Assessment";
        }
    }
    private readonly AddSpecial.StringWidgetContainer newAssessmentName;
    private readonly AddSpecial.LTWidgetContainer addAsLocal;

    public AddNewAssessmentMode()
    {
        newAssessmentName = new AddSpecial.StringWidgetContainer("Stage Name", "");
        // Local is on by default, and Reset restores that.
        addAsLocal = new AddSpecial.LTWidgetContainer("Add As Local", true);
    }
    public override void FillFrameWithWidgets(GameObject parent)
    {
        AddWidgetToFrame(parent, newAssessmentName.GetSettingWidget());
        AddWidgetToFrame(parent, addAsLocal.GetSettingWidget());
    }

    /// <summary>
    /// An empty name is always rejected. With local off, the name must not already belong to a
    /// shared assessment, because the save below is called with overwrite set to false.
    /// </summary>
    public override bool CurrentValuesValid()
    {
        if (newAssessmentName.Text == "")
        {
            return false;
        }

        return addAsLocal.Toggled || Serialization.AssessmentSerialization.GetSharedAssessment(newAssessmentName.Text) == null;
    }

    public override void MarkInvalidFields()
    {
        Debug.LogError("Currently Unimplemented");
    }

    public override BatteryStageUIInfo GetNewBatteryStageUIInfo()
    {
        var newInfo = new Stimuli.AssessmentInfo()
        {
            Name = newAssessmentName.Text
        };
        // Runs on the new info before either branch stores or saves it.
        Stimuli.PropertyGroupExtensions.BuildPartialPropertyGroup(newInfo);
        if (addAsLocal.Toggled)
        {
            return new BatteryStageUIInfo(new LocalAssessmentStageInfo(newInfo));
        }
        else
        {
            // Only SavedNew yields a stage. Every other result shows a dialog and returns null, so
            // callers must handle a null result.
            var newSharedResult = Serialization.AssessmentSerialization.AddSharedAssessment(newInfo, overwrite: false);
            switch (newSharedResult)
            {
                case SaveDataResult.SavedNew:
                    return new BatteryStageUIInfo(new SharedAssessmentStageInfo(newAssessmentName.Text));
                case SaveDataResult.OverwriteLocked:
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Assessment Creation Failed", $"Standard Shared Assessment already exists with name {newAssessmentName.Text}.");
                    return null;
                case SaveDataResult.OverwriteQuery:
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Assessment Creation Failed", $"Shared assessment already exists with name {newAssessmentName.Text}.");
                    return null;
                default:
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Assessment Creation Failed", $"Unable to save with name {newAssessmentName.Text}.  Result: {newSharedResult}.");
                    Debug.LogError($"Unable to save with name {newAssessmentName.Text}.  Result: {newSharedResult}");
                    return null;
            }
        }
    }

    public override void LoadFromBatteryStageUIInfo(BatteryStageUIInfo info)
    {
        throw new Exception("Unexpected LoadFromBatteryStageUIInfo on Shared");
    }

    public override void UpdateBatteryStageUIInfo(BatteryStageUIInfo info)
    {
        throw new System.Exception("Unexpected UpdateBatteryStageUIInfo on Shared");
    }

    public override void Reset()
    {
        newAssessmentName.Text = "";
        addAsLocal.Toggled = true;
    }
}
