/*
 * Edits a break stage with a label, a duration, and toggles for ending the break automatically and
 * allowing it to be skipped. The four widget containers hold the values. Load copies a
 * BreakStageInfo into them, Update writes them back into the same object, and
 * GetNewBatteryStageUIInfo builds a new one from them.
 */
using System;
using UnityEngine;

public class AddBreakMode : AddSpecialModeBase {
    public override string Name => "Break";
    public override BatteryStageType EditorOfType => BatteryStageType.Break;

    readonly AddSpecial.StringWidgetContainer breakLabel;
    readonly AddSpecial.IntWidgetContainer breakDuration;
    readonly AddSpecial.LTWidgetContainer allowSkipBreak;
    readonly AddSpecial.LTWidgetContainer automaticallyEndBreak;

    public AddBreakMode() {
        breakLabel = new AddSpecial.StringWidgetContainer("Label", "Battery will resume after a short break.");
        breakDuration = new AddSpecial.IntWidgetContainer("Duration", 30);
        automaticallyEndBreak = new AddSpecial.LTWidgetContainer("Automatically End Break", true);
        // Widgets show in the order FillFrameWithWidgets adds them, not the order they are built
        // here.
        allowSkipBreak = new AddSpecial.LTWidgetContainer("Allow \"Skip Break\"", true);
    }

    public override void FillFrameWithWidgets(GameObject parent) {
        AddWidgetToFrame(parent, breakLabel.GetSettingWidget());
        AddWidgetToFrame(parent, breakDuration.GetSettingWidget());
        AddWidgetToFrame(parent, automaticallyEndBreak.GetSettingWidget());
        AddWidgetToFrame(parent, allowSkipBreak.GetSettingWidget());
    }

    public override bool CurrentValuesValid() {

        // Only a positive duration passes: 30 is accepted, while 0 or -5 are rejected.
        if (breakDuration.Value <= 0)
            return false;

        return true;
    }

    public override void MarkInvalidFields() {
        Debug.LogError("Currently Unimplemented");
    }

    public override BatteryStageUIInfo GetNewBatteryStageUIInfo() {
        return new BatteryStageUIInfo(new BreakStageInfo(
            breakDuration.Value,
            breakLabel.Text,
            automaticallyEndBreak.Toggled,
            allowSkipBreak.Toggled));
    }

    public override void LoadFromBatteryStageUIInfo(BatteryStageUIInfo info) {
        // A stage of any other type makes the cast yield null, which is reported as an
        // ArgumentException.
        BreakStageInfo breakInfo = info.StageInfo as BreakStageInfo;
        if (breakInfo == null)
            throw new ArgumentException("Unable to cast BreakUIInfo.  Probably wrong type.");

        breakLabel.Text = breakInfo.breakText;
        breakDuration.Value = breakInfo.breakDuration;
        automaticallyEndBreak.Toggled = breakInfo.automaticallyEndBreak;
        allowSkipBreak.Toggled = breakInfo.allowSkipBreak;
    }

    public override void UpdateBatteryStageUIInfo(BatteryStageUIInfo info) {
        BreakStageInfo breakInfo = info.StageInfo as BreakStageInfo;
        if (breakInfo == null)
            throw new ArgumentException("Unable to cast BreakUIInfo.  Probably wrong type.");

        // The existing BreakStageInfo is changed in place, so the caller's BatteryStageUIInfo
        // keeps the same stage object.
        breakInfo.breakDuration = breakDuration.Value;
        breakInfo.breakText = breakLabel.Text;
        breakInfo.automaticallyEndBreak = automaticallyEndBreak.Toggled;
        breakInfo.allowSkipBreak = allowSkipBreak.Toggled;
    }

    public override void Reset() {
        // These defaults repeat the constructor's values and must stay in step with them.
        breakLabel.Text = "Battery will resume after a short break.";
        breakDuration.Value = 30;
        automaticallyEndBreak.Toggled = true;
        allowSkipBreak.Toggled = true;
    }
}
