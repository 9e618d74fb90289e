/*
 * Edits a stage that runs a saved sub-battery only when a user script allows it. The widgets hold
 * a stage name, a battery chosen by name, and script text. Before a submit is accepted, the script
 * is parsed against a RunBattery signature that returns bool. When the needed battery is not
 * available, a placeholder entry is put at index 0, and firstInvalid marks it so that it cannot be
 * submitted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using BGC.UI.Dialogs;
using BGC.Scripting;

public class AddConditionalSubBatteryMode : AddSpecialModeBase {
    public override string Name => "Conditional SubBattery";
    public override BatteryStageType EditorOfType => BatteryStageType.ConditionalSubBattery;

    readonly AddSpecial.StringWidgetContainer stageName;
    readonly AddSpecial.DropdownContainer batteryDropdown;
    readonly AddSpecial.ScriptInputWidgetContainer scriptText;

    /// <summary>
    /// Shared by the constructor and Reset as the starting script.
    /// </summary>
    const string DEFAULT_SCRIPT = "//Should the associated battery run?\nbool RunBattery()\n{\n    return true;\n}";

    /// <summary>
    /// True when dropdown entry 0 is a placeholder ("None" or "&lt;Missing&gt; name") rather than a
    /// real battery.
    /// </summary>
    bool firstInvalid;
    List<string> batteryNames;

    public AddConditionalSubBatteryMode() {
        stageName = new AddSpecial.StringWidgetContainer("Stage Name", "SubBattery");
        firstInvalid = false;

        batteryNames = Serialization.BatterySerialization.GetBatteryNames().ToList();
        if (batteryNames.Count == 0) {
            batteryNames.Add("None");
            firstInvalid = true;
        }
        batteryDropdown = new AddSpecial.DropdownContainer("SubBattery", batteryNames);

        scriptText = new AddSpecial.ScriptInputWidgetContainer(DEFAULT_SCRIPT, 800f);
    }

    public override void FillFrameWithWidgets(GameObject parent) {
        AddWidgetToFrame(parent, stageName.GetSettingWidget());
        AddWidgetToFrame(parent, batteryDropdown.GetSettingWidget());
        AddWidgetToFrame(parent, scriptText.GetSettingWidget());
    }

    public override bool CurrentValuesValid() {
        // Rejects an empty stage name, or the placeholder when it is the selected entry.
        if (string.IsNullOrEmpty(stageName.Text) || (firstInvalid && batteryDropdown.CurrentIndex == 0))
            return false;

        try {
            // Parsing only checks the script; a failure shows a modal with the line, column and
            // message, and submitting is refused.
            ScriptParser.LexAndParseScript(
                scriptText.Text,
                new FunctionSignature[] { new FunctionSignature("RunBattery", typeof(bool)) }
                );
        } catch (ScriptParsingException ex) {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Parsing Error", $"A parsing error occurred on Line {ex.line}, Column {ex.column}:\n{ex.Message}", null);
            return false;
        }

        return true;
    }

    public override void MarkInvalidFields() {
        Debug.LogError("Currently Unimplemented");
    }

    public override BatteryStageUIInfo GetNewBatteryStageUIInfo() {
        return new BatteryStageUIInfo(new ConditionalSubBatteryStageInfo(stageName.Text, batteryDropdown.CurrentText, scriptText.Text));
    }

    public override void LoadFromBatteryStageUIInfo(BatteryStageUIInfo info) {
        ConditionalSubBatteryStageInfo subBatteryInfo = info.StageInfo as ConditionalSubBatteryStageInfo;
        if (subBatteryInfo == null)
            throw new ArgumentException("Unable to cast ConditionalSubBatteryStageInfo.  Probably wrong type.");

        stageName.Text = subBatteryInfo.stageName;

        firstInvalid = false;
        // The name list is rebuilt so that a battery saved in the stage but no longer present
        // still appears. For example, with batteries A and B and a saved C, the list becomes
        // "<Missing> C", A, B.
        batteryNames = Serialization.BatterySerialization.GetBatteryNames().ToList();
        if (batteryNames.Count == 0) {
            // With no batteries at all, the placeholder names the missing battery instead of
            // "None".
            batteryNames.Add("<Missing> " + subBatteryInfo.batteryName);
            firstInvalid = true;
        } else if (batteryNames.IndexOf(subBatteryInfo.batteryName) == -1) {
            batteryNames.Insert(0, "<Missing> " + subBatteryInfo.batteryName);
            firstInvalid = true;
        }
        batteryDropdown.UpdateSelections(batteryNames);
        batteryDropdown.SetSelection(subBatteryInfo.batteryName, false);

        scriptText.Text = subBatteryInfo.scriptText;
    }

    public override void UpdateBatteryStageUIInfo(BatteryStageUIInfo info) {
        ConditionalSubBatteryStageInfo subBatteryInfo = info.StageInfo as ConditionalSubBatteryStageInfo;
        if (subBatteryInfo == null)
            throw new ArgumentException("Unable to cast SubBatteryStageInfo.  Probably wrong type.");

        subBatteryInfo.stageName  = stageName.Text;
        // Stores the selected entry's text as the battery name.
        subBatteryInfo.batteryName = batteryDropdown.CurrentText;
        subBatteryInfo.scriptText = scriptText.Text;
    }

    public override void Reset() {
        firstInvalid = false;

        // Same placeholder rule as the constructor, applied to the refreshed list of battery
        // names.
        batteryNames = Serialization.BatterySerialization.GetBatteryNames().ToList();
        if (batteryNames.Count == 0) {
            batteryNames.Add("None");
            firstInvalid = true;
        }
        batteryDropdown.UpdateSelections(batteryNames);

        stageName.Text = "SubBattery";
        scriptText.Text = DEFAULT_SCRIPT; 
    }
}
