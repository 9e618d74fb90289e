/*
 * Edits a screen that asks for input values. It holds a window name, instructions and a growable
 * list of rows, each with a label, a key type, a variable name and a delete button. Rows are added
 * and removed while the panel is open, and column headers show only when at least one row exists.
 * Load and Update line up rows with the stage's inputElements by index, reusing entries, appending
 * extras and trimming surplus, so the row order is the element order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AddExpInputMode : AddSpecialModeBase {
    public override string Name => "Input Values Screen";
    public override BatteryStageType EditorOfType => BatteryStageType.Input;

    readonly AddSpecial.StringWidgetContainer windowName;
    readonly AddSpecial.StringWidgetContainer windowInstructions;
    readonly AddSpecial.SpacerWidgetContainer inputSpacer;
    readonly AddSpecial.HeaderButtonWidgetContainer inputLabel;
    /// <summary>
    /// Row containers in on-screen and saved order.
    /// </summary>
    readonly List<AddSpecial.LKBWidgetContainer> inputs = new List<AddSpecial.LKBWidgetContainer>();
    readonly AddSpecial.LLLWidgetContainer inputColumnHeaders;

    public AddExpInputMode() {
        windowName = new AddSpecial.StringWidgetContainer("Window Name", "Input Window");
        windowInstructions = new AddSpecial.StringWidgetContainer("Window Instructions", "Enter Values");
        inputSpacer = new AddSpecial.SpacerWidgetContainer();
        inputLabel = new AddSpecial.HeaderButtonWidgetContainer("Inputs", "Add Input");
        inputColumnHeaders = new AddSpecial.LLLWidgetContainer("", "Label", "Variable Name");

        inputLabel.GetButton().onClick.AddListener(AddInput);
    }

    public override void FillFrameWithWidgets(GameObject parent) {
        AddWidgetToFrame(parent, windowName.GetSettingWidget());
        AddWidgetToFrame(parent, windowInstructions.GetSettingWidget());
        AddWidgetToFrame(parent, inputSpacer.GetSettingWidget());
        AddWidgetToFrame(parent, inputLabel.GetSettingWidget());
        AddWidgetToFrame(parent, inputColumnHeaders.GetSettingWidget());
        // Headers are added to the frame even when hidden, so AddInput can later show them and use
        // their position.
        if (inputs.Count == 0)
            inputColumnHeaders.GetSettingWidget().SetActive(false);
        
        for (int i = 0; i < inputs.Count; i++) {
            AddWidgetToFrame(parent, inputs[i].GetSettingWidget());
        }
    }

    //Called by clicking the Input + 
    public void AddInput() {
        var newEntry = new AddSpecial.LKBWidgetContainer("Variable Label", "variableName", "X");
        // The lambda captures this entry, so its delete button removes exactly this row.
        newEntry.GetButton().onClick.AddListener(() => DeleteInputPressed(newEntry));
        int offset;
        GameObject parentOfSibling;
        if (inputs.Count == 0) {
            inputColumnHeaders.GetSettingWidget().SetActive(true);
            // A new row goes just after the headers or the last row. For example, if the headers
            // are sibling 4 and there are no rows, the new row lands at 5; if the last row is at
            // 6, it lands at 7.
            offset = inputColumnHeaders.GetSettingWidget().transform.GetSiblingIndex();
            parentOfSibling = inputColumnHeaders.GetSettingWidget().transform.parent.gameObject;
        } else {
            offset = inputs[inputs.Count - 1].GetSettingWidget().transform.GetSiblingIndex();
            parentOfSibling = inputs[inputs.Count - 1].GetSettingWidget().transform.parent.gameObject;
        }
        inputs.Add(newEntry);
        AddWidgetToFrame(parentOfSibling, newEntry.GetSettingWidget());
        // Moved after being added to the frame, so the row sits at the end of the input list
        // rather than wherever AddWidgetToFrame put it.
        newEntry.GetSettingWidget().transform.SetSiblingIndex(offset + 1);
    }
    //Called by clicking one of the input rows x button
    public void DeleteInputPressed(AddSpecial.LKBWidgetContainer container) {
        int i;
        bool found = false;
        for (i = 0; i < inputs.Count; i++) {
            // Matched by reference, so the exact container is found even when two rows hold the
            // same text.
            if (inputs[i] == container) {
                found = true;
                break;
            }
        }
        if (!found)
            throw new ArgumentException("Unable to find expected input widget container");

        // The row's widget is obliterated before the container is dropped from the list.
        inputs[i].Obliterate();
        inputs.RemoveAt(i);

        if (inputs.Count == 0)
            inputColumnHeaders.GetSettingWidget().SetActive(false);
    }

    public override bool CurrentValuesValid() {
        foreach(var item in inputs) {
            // Every row needs a non-empty variable name; an empty row list is valid.
            if (item.Key == "")
                return false;
        }
        return true;
    }

    public override void MarkInvalidFields() {
        Debug.LogError("Currently Unimplemented");
    }

    public override BatteryStageUIInfo GetNewBatteryStageUIInfo() {
        var inputElts = new List<InputStageElement>();
        foreach(var item in inputs) {
            inputElts.Add(new InputStageElement(item.Label, item.KeyType, item.Key));
        }
        return new BatteryStageUIInfo(new InputStageInfo(windowName.Text, windowInstructions.Text, inputElts));
    }

    public override void LoadFromBatteryStageUIInfo(BatteryStageUIInfo info) {
        InputStageInfo inputInfo = info.StageInfo as InputStageInfo;
        if (inputInfo == null)
            throw new ArgumentException("Unable to cast InputStageInfo.  Probably wrong type.");

        windowName.Text = inputInfo.header;
        windowInstructions.Text = inputInfo.body;

        // Existing rows are reused for the first elements, and new containers are made for any
        // extra. New rows appear when FillFrameWithWidgets runs again.
        for (int i = 0; i < inputInfo.inputElements.Count; i++) {
            var elt = inputInfo.inputElements[i];
            if (i < inputs.Count) {
                inputs[i].Label = elt.label;
                inputs[i].KeyType = elt.type;
                inputs[i].Key = elt.key;
            } else {
                var newEntry = new AddSpecial.LKBWidgetContainer(elt.label, elt.key, "X", elt.type);
                // Clears existing listeners so a click runs only this row's delete handler.
                newEntry.GetButton().onClick.RemoveAllListeners();
                newEntry.GetButton().onClick.AddListener(() => DeleteInputPressed(newEntry));

                inputs.Add(newEntry);
            }
        }
        if (inputs.Count > inputInfo.inputElements.Count) {
            //Our prefab data was longer than the detail, so trim off the end
            for (int i = inputInfo.inputElements.Count; i < inputs.Count; i++) {
                inputs[i].Obliterate();
            }
            inputs.RemoveRange(inputInfo.inputElements.Count, inputs.Count - inputInfo.inputElements.Count);
        }
    }

    public override void UpdateBatteryStageUIInfo(BatteryStageUIInfo info) {
        InputStageInfo inputInfo = info.StageInfo as InputStageInfo;
        if (inputInfo == null)
            throw new ArgumentException("Unable to cast InputUIInfo.  Probably wrong type.");

        inputInfo.header = windowName.Text;
        inputInfo.body = windowInstructions.Text;

        for (int i = 0; i < inputs.Count; i++) {
            AddSpecial.LKBWidgetContainer container = inputs[i];
            if (i < inputInfo.inputElements.Count) {
                // Slots that already exist are replaced, and elements are appended for extra rows.
                inputInfo.inputElements[i] = new InputStageElement(container.Label, container.KeyType, container.Key);
            } else {
                inputInfo.inputElements.Add(new InputStageElement(container.Label, container.KeyType, container.Key));
            }
        }
        if (inputInfo.inputElements.Count > inputs.Count) {
            //Our detail was longer than the UI data, so trim off the end
            inputInfo.inputElements.RemoveRange(inputs.Count, inputInfo.inputElements.Count - inputs.Count);
        }
    }

    public override void Reset() {

        windowName.Text = "Input Window";
        windowInstructions.Text = "Enter Values";

        // All rows go away; the headers are hidden again the next time FillFrameWithWidgets runs
        // with no rows.
        for (int i = 0; i < inputs.Count; i++) {
            inputs[i].Obliterate();
        }
        inputs.Clear();
    }
}
