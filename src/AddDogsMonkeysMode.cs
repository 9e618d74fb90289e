/*
 * Edits a Dogs and Monkeys assessment stage: an assessment label and whether the ending score is
 * shown. The two containers are copied from or into a DogsAndMonkeysStageInfo, or used to build a
 * new one.
 */
using System;
using UnityEngine;

public class AddDogsMonkeysMode : AddSpecialModeBase {
    public override string Name => "Cognitive: Dogs And Monkeys";
    public override BatteryStageType EditorOfType => BatteryStageType.DogsAndMonkeys;

    readonly AddSpecial.StringWidgetContainer assessmentLabel;
    readonly AddSpecial.LTWidgetContainer showEndingScore;

    public AddDogsMonkeysMode() {
        assessmentLabel = new AddSpecial.StringWidgetContainer("Assessment Label", "Dogs & Monkeys");
        showEndingScore = new AddSpecial.LTWidgetContainer("Show Ending Score", false);
    }

    public override void FillFrameWithWidgets(GameObject parent) {
        AddWidgetToFrame(parent, assessmentLabel.GetSettingWidget());
        AddWidgetToFrame(parent, showEndingScore.GetSettingWidget());
    }

    public override bool CurrentValuesValid() {
        // Neither field is constrained, so any values are accepted.
        return true;
    }

    public override void MarkInvalidFields() {
        Debug.LogError("Currently Unimplemented");
    }

    public override BatteryStageUIInfo GetNewBatteryStageUIInfo() {
        return new BatteryStageUIInfo(new DogsAndMonkeysStageInfo(assessmentLabel.Text, showEndingScore.Toggled));
    }

    public override void LoadFromBatteryStageUIInfo(BatteryStageUIInfo info) {
        DogsAndMonkeysStageInfo dogsInfo = info.StageInfo as DogsAndMonkeysStageInfo;
        // Any other stage type makes the cast yield null, which is reported as an
        // ArgumentException.
        if (dogsInfo == null)
            throw new ArgumentException("Unable to cast DogsAndMonkeysStageInfo.  Probably wrong type.");

        assessmentLabel.Text = dogsInfo.assessmentLabel;
        showEndingScore.Toggled = dogsInfo.showScore;
    }

    public override void UpdateBatteryStageUIInfo(BatteryStageUIInfo info) {
        DogsAndMonkeysStageInfo dogsInfo = info.StageInfo as DogsAndMonkeysStageInfo;
        if (dogsInfo == null)
            throw new ArgumentException("Unable to cast DogsAndMonkeysStageInfo.  Probably wrong type.");

        // The existing stage info is changed in place instead of being replaced.
        dogsInfo.assessmentLabel = assessmentLabel.Text;
        dogsInfo.showScore = showEndingScore.Toggled;
    }

    public override void Reset() {
        // These must match the constructor defaults.
        assessmentLabel.Text = "Dogs & Monkeys";
        showEndingScore.Toggled = false;
    }
}
