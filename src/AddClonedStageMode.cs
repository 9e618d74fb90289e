/*
 * Copies a stage from a saved battery into the battery being built. The battery dropdown lists
 * saved battery names, and picking one reloads that battery and fills the stage dropdown with its
 * stages' display texts. The valid flag records whether there is a real stage to clone. When there
 * is no battery or no stage, the dropdown shows "None".
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class AddClonedStageMode : AddSpecialModeBase {
    public override string Name => "Clone Battery Stage";

    readonly AddSpecial.DropdownContainer batteryDropdown;
    readonly AddSpecial.DropdownContainer stageDropdown;

    /// <summary>
    /// Battery whose stages fill the stage dropdown; GetNewBatteryStageUIInfo indexes its
    /// batteryStages.
    /// </summary>
    BatteryInfo selectedBattery;

    bool valid = true;

    public AddClonedStageMode() {
        var batteryNames = Serialization.BatterySerialization.GetBatteryNames();
        IEnumerable<string> stageNames;

        // With no saved batteries, both dropdowns show a single "None" entry and submitting is
        // refused.
        if (batteryNames.Count() == 0) {
            batteryNames = new string[] { "None" };
            stageNames = new string[] { "None" };
            valid = false;
        } else {
            valid = true;
            selectedBattery = Serialization.BatterySerialization.GetBattery(batteryNames.First());
            stageNames = selectedBattery.batteryStages.Select(x => x.DisplayText);

            if (stageNames.Count() == 0) {
                stageNames = new string[] { "None" };
                valid = false;
            }
        }

        batteryDropdown = new AddSpecial.DropdownContainer("Battery", batteryNames, OnBatteryChange);
        stageDropdown = new AddSpecial.DropdownContainer("Stage", stageNames);
    }

    void OnBatteryChange(int index) {
        // The battery is looked up by the selected name rather than by index; a null result leads
        // to an empty list and the "None" placeholder.
        selectedBattery = Serialization.BatterySerialization.GetBattery(batteryDropdown.CurrentText);
        var stageNames = selectedBattery?.batteryStages.Select(x => x.DisplayText) ?? new string[] { };
        if (stageNames.Count() == 0) {
            stageNames = new string[] { "None" };
            valid = false;
        } else {
            valid = true;
        }

        stageDropdown.UpdateSelections(stageNames);
    }

    public override void FillFrameWithWidgets(GameObject parent) {
        AddWidgetToFrame(parent, batteryDropdown.GetSettingWidget());
        AddWidgetToFrame(parent, stageDropdown.GetSettingWidget());
    }

    public override bool CurrentValuesValid() {
        return valid;
    }

    public override void MarkInvalidFields() {
        Debug.LogError("Currently Unimplemented");
    }

    public override BatteryStageUIInfo GetNewBatteryStageUIInfo() {
        // The stage dropdown was filled from batteryStages in order, so its index selects the
        // matching stage; the result of Clone is wrapped rather than the stage itself.
        return new BatteryStageUIInfo(selectedBattery.batteryStages[stageDropdown.CurrentIndex].Clone());
    }

    public override void LoadFromBatteryStageUIInfo(BatteryStageUIInfo info) {
        throw new Exception("Unexpected LoadFromBatteryStageUIInfo on Shared");
    }

    public override void UpdateBatteryStageUIInfo(BatteryStageUIInfo info) {
        throw new Exception("Unexpected UpdateBatteryStageUIInfo on Shared");
    }

    public override void Reset() {
        var batteryNames = Serialization.BatterySerialization.GetBatteryNames();

        if (batteryNames.Count() == 0) {
            batteryNames = new string[] { "None" };
            valid = false;
        } else {
            valid = true;
        }

        batteryDropdown.UpdateSelections(batteryNames);

        // Reloads the stages of the first battery so the stage dropdown matches the refreshed
        // battery list.
        if (valid)
            OnBatteryChange(0);
    }
}
