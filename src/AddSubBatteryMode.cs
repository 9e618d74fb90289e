/*
 * Adds or edits a stage that runs another saved battery, chosen by name from a dropdown. When no
 * suitable battery exists, a placeholder entry is put first in the list and firstInvalid marks it,
 * so selecting index 0 fails validation. The constructor, Load and Reset each re-query the saved
 * battery names.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using BGC.UI.Dialogs;
using UnityEngine;

public class AddSubBatteryMode : AddSpecialModeBase
{
    public override string Name
    {
        get
        {
            return "SubBattery";
        }
    }

    public override BatteryStageType EditorOfType
    {
        get { return BatteryStageType.SubBattery; }
    }

    private readonly AddSpecial.StringWidgetContainer stageName;
    private readonly AddSpecial.DropdownContainer batteryDropdown;
    /// <summary>
    /// True only when index 0 of batteryNames is a placeholder rather than a real battery name.
    /// </summary>
    private bool firstInvalid;
    private List<string> batteryNames;

    public AddSubBatteryMode()
    {
        stageName = new AddSpecial.StringWidgetContainer("Stage Name", "SubBattery");
        firstInvalid = false;
        batteryNames = Serialization.BatterySerialization.GetBatteryNames().ToList();
        if (batteryNames.Count == 0)
        {
            batteryNames.Add("None");
            firstInvalid = true;
        }
        batteryDropdown = new AddSpecial.DropdownContainer("SubBattery", batteryNames, null, "");
    }

    public override void FillFrameWithWidgets(GameObject parent)
    {
        AddWidgetToFrame(parent, stageName.GetSettingWidget());
        AddWidgetToFrame(parent, batteryDropdown.GetSettingWidget());
    }

    public override bool CurrentValuesValid()
    {
        // Requires a non-empty stage name and, when a placeholder exists, a selection other than
        // index 0.
        return !String.IsNullOrEmpty(stageName.Text) && !(firstInvalid && batteryDropdown.CurrentIndex == 0);
    }

    public override void MarkInvalidFields()
    {
        Debug.LogError("Currently Unimplemented");
    }

    public override BatteryStageUIInfo GetNewBatteryStageUIInfo()
    {
        return new BatteryStageUIInfo(new SubBatteryStageInfo(stageName.Text, batteryDropdown.CurrentText));
    }

    public override void LoadFromBatteryStageUIInfo(BatteryStageUIInfo info)
    {
        SubBatteryStageInfo asSubBatteryStageInfo = info.StageInfo as SubBatteryStageInfo;
        if (asSubBatteryStageInfo == null)
        {
            throw new System.ArgumentException("Unable to cast SubBatteryStageInfo.  Probably wrong type.");
        }
        stageName.Text = asSubBatteryStageInfo.stageName;
        firstInvalid = false;
        batteryNames = Serialization.BatterySerialization.GetBatteryNames().ToList();
        // With no saved batteries, the "<Missing>" placeholder is the only entry.
        if (batteryNames.Count == 0)
        {
            batteryNames.Add("<Missing> " + asSubBatteryStageInfo.batteryName);
            firstInvalid = true;
        }
        else if (batteryNames.IndexOf(asSubBatteryStageInfo.batteryName) == -1)
        {
            // Example: saved names ["A", "B"] and a stored battery "C" give ["<Missing> C", "A",
            // "B"] with firstInvalid true.
            batteryNames.Insert(0, "<Missing> " + asSubBatteryStageInfo.batteryName);
            firstInvalid = true;
        }
        batteryDropdown.UpdateSelections(batteryNames);
        batteryDropdown.SetSelection(asSubBatteryStageInfo.batteryName, false);
    }

    public override void UpdateBatteryStageUIInfo(BatteryStageUIInfo info)
    {
        SubBatteryStageInfo asSubBatteryStageInfo = info.StageInfo as SubBatteryStageInfo;
        if (asSubBatteryStageInfo == null)
        {
            throw new System.ArgumentException("Unable to cast SubBatteryStageInfo.  Probably wrong type.");
        }
        // Both values are written straight from the widgets.
        asSubBatteryStageInfo.stageName = stageName.Text;
        asSubBatteryStageInfo.batteryName = batteryDropdown.CurrentText;
    }

    /// <summary>
    /// Restores the default name and rebuilds the dropdown from the current battery names, using
    /// "None" as the placeholder when there are none.
    /// </summary>
    public override void Reset()
    {
        firstInvalid = false;
        batteryNames = Serialization.BatterySerialization.GetBatteryNames().ToList();
        if (batteryNames.Count == 0)
        {
            batteryNames.Add("None");
            firstInvalid = true;
        }
        batteryDropdown.UpdateSelections(batteryNames);
        stageName.Text = "SubBattery";
    }
}
