/*
 * Edits an instructions stage made of a window name and an ordered list of text entries. Each
 * entry is a header row with an "X" delete button, followed by an input row. The lists
 * instructionsHeaderElements and instructionsElements are kept parallel, so index i in one always
 * belongs with index i in the other, and every add, delete, load and reset changes both together.
 * LoadFromBatteryStageUIInfo copies stored stage data into the widgets, while
 * GetNewBatteryStageUIInfo and UpdateBatteryStageUIInfo build or rewrite stage data from the
 * widgets in row order.
 */
using System;
using System.Collections.Generic;
using BGC.UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;

public partial class AddInstructionsMode : AddSpecialModeBase
{
    public override string Name
    {
        get
        {
            return "Instructions Screen";
        }
    }
    public override BatteryStageType EditorOfType
    {
        get { return BatteryStageType.Instructions; }
    }

    /// <summary>
    /// Its default "Instructions Window" is the same value Reset restores.
    /// </summary>
    private readonly AddSpecial.StringWidgetContainer windowName;

    private readonly AddSpecial.SpacerWidgetContainer instructionsSpacer;
    private readonly AddSpecial.HeaderButtonButtonWidgetContainer instructionsLabel;

    /// <summary>
    /// Holds one header row per entry of instructionsElements at the same index;
    /// FillFrameWithWidgets and DeleteTextPressed index this list by positions taken from
    /// instructionsElements.
    /// </summary>
    private readonly List<AddSpecial.InputWidgetHeaderContainer> instructionsHeaderElements = new List<AddSpecial.InputWidgetHeaderContainer>();
    private readonly List<AddSpecial.InputWidgetContainer> instructionsElements = new List<AddSpecial.InputWidgetContainer>();


    public AddInstructionsMode()
    {
        windowName = new AddSpecial.StringWidgetContainer("Window Name", "Instructions Window");

        instructionsSpacer = new AddSpecial.SpacerWidgetContainer();
        instructionsLabel = new AddSpecial.HeaderButtonButtonWidgetContainer("Instructions", "Add Text", "Add Image");
        instructionsLabel.GetButton1().onClick.AddListener(AddInstructions);
        instructionsLabel.GetButton2().onClick.AddListener(AddImage);
        // The second button is wired to AddImage but starts non-interactable, so only text entries
        // can be added from the UI.
        instructionsLabel.GetButton2().interactable = false;
    }

    public override void FillFrameWithWidgets(GameObject parent)
    {
        AddWidgetToFrame(parent, windowName.GetSettingWidget());

        AddWidgetToFrame(parent, instructionsSpacer.GetSettingWidget());
        AddWidgetToFrame(parent, instructionsLabel.GetSettingWidget());
        // Each entry is placed header first, then input, so its delete row sits directly above the
        // text it removes.
        for (int i = 0; i < instructionsElements.Count; i++)
        {
            AddWidgetToFrame(parent, instructionsHeaderElements[i].GetSettingWidget());
            AddWidgetToFrame(parent, instructionsElements[i].GetSettingWidget());
        }
    }

    /// <summary>
    /// Appends a new header/input pair to both lists and inserts its widgets into the live frame
    /// right after the previous last entry, or right after the Instructions label when there are no
    /// entries.
    /// </summary>
    public void AddInstructions()
    {
        var newHeaderEntry = new AddSpecial.InputWidgetHeaderContainer("Text Element", "X");
        AddSpecial.InputWidgetContainer newEntry = new AddSpecial.InputWidgetContainer("Explanatory Text", 400);

        // The handler captures the container itself, not an index, so it still finds the right
        // pair after earlier entries are deleted.
        newHeaderEntry.GetButton().onClick.AddListener(() => DeleteTextPressed(newEntry));

        int siblingIndex;
        GameObject parentObject;
        // The anchor is read before the new pair joins the lists; read afterwards, the last
        // element would be the new entry itself.
        if (instructionsElements.Count == 0)
        {
            siblingIndex = instructionsLabel.GetSettingWidget().transform.GetSiblingIndex();
            parentObject = instructionsLabel.GetSettingWidget().transform.parent.gameObject;
        }
        else
        {
            siblingIndex = instructionsElements[instructionsElements.Count - 1].GetSettingWidget().transform.GetSiblingIndex();
            parentObject = instructionsElements[instructionsElements.Count - 1].GetSettingWidget().transform.parent.gameObject;
        }
        instructionsHeaderElements.Add(newHeaderEntry);
        instructionsElements.Add(newEntry);

        AddWidgetToFrame(parentObject, newHeaderEntry.GetSettingWidget());
        AddWidgetToFrame(parentObject, newEntry.GetSettingWidget());

        // AddWidgetToFrame appends both widgets as the parent's last children, and these two moves
        // pull them back behind the anchor. Moving the input first and then the header to the same
        // index pushes the input one place further. Example: with the label at sibling index 5 and
        // no entries, the input moves to 6, then the header takes 6 and the input shifts to 7.
        newEntry.GetSettingWidget().transform.SetSiblingIndex(siblingIndex + 1);
        newHeaderEntry.GetSettingWidget().transform.SetSiblingIndex(siblingIndex + 1);
    }

    /// <summary>
    /// Finds the pair by reference, then destroys and removes both widgets at that index; a
    /// container that is not in the list throws ArgumentException and changes nothing.
    /// </summary>
    public void DeleteTextPressed(AddSpecial.InputWidgetContainer container)
    {
        int index;
        bool foundIt = false;
        for (index = 0; index < instructionsElements.Count; index++)
        {
            if (instructionsElements[index] == container)
            {
                foundIt = true;
                break;
            }
        }
        if (!foundIt)
        {
            throw new System.ArgumentException("Unable to find expected input widget container");
        }

        instructionsHeaderElements[index].Obliterate();
        instructionsHeaderElements.RemoveAt(index);
        instructionsElements[index].Obliterate();
        instructionsElements.RemoveAt(index);
    }

    public override bool CurrentValuesValid()
    {
        return true;
    }
    public override void MarkInvalidFields()
    {
        Debug.LogError("Currently Unimplemented");
    }

    public override BatteryStageUIInfo GetNewBatteryStageUIInfo()
    {
        // Every input row becomes a text element in row order; header rows carry no data.
        var elements = new List<InstructionsUIElement>();
        foreach (var component in instructionsElements)
        {
            elements.Add(new InstructionsUITextElement(component.Text));
        }
        return new BatteryStageUIInfo(new InstructionsStageInfo(windowName.Text, elements));
    }

    /// <summary>
    /// Reuses the rows already present and overwrites them in order, creates rows for extra stored
    /// elements, and destroys rows past the stored count. Example: three rows and a stage with one
    /// element overwrite row 0, then destroy rows 1 and 2 with RemoveRange(1, 2).
    /// </summary>
    public override void LoadFromBatteryStageUIInfo(BatteryStageUIInfo info)
    {
        InstructionsStageInfo asInstructionsStage = info.StageInfo as InstructionsStageInfo;
        if (asInstructionsStage == null)
        {
            throw new System.ArgumentException("Unable to cast InstructionsUIInfo.  Probably wrong type.");
        }
        windowName.Text = asInstructionsStage.header;

        for (int i = 0; i < asInstructionsStage.instructionsElements.Count; i++)
        {
            var element = asInstructionsStage.instructionsElements[i];
            if (i < instructionsElements.Count)
            {
                switch (element.ElementType)
                {
                    case InstructionsUIElement.InstructionType.Text:
                        instructionsElements[i].Text = (element as InstructionsUITextElement).text;
                        break;
                    // A non-text element logs an error and leaves that row's old text in place.
                    default:
                        Debug.LogError($"Unexpected Type: {element.ElementType}");
                        break;
                }
            }
            else
            {
                switch (element.ElementType)
                {
                    case InstructionsUIElement.InstructionType.Text:
                        var textElement = element as InstructionsUITextElement;
                        // New rows are only recorded in the lists; this method does not place them
                        // in a frame, and FillFrameWithWidgets does that for every listed row.
                        var newHeaderEntry = new AddSpecial.InputWidgetHeaderContainer("Text", "X");
                        AddSpecial.InputWidgetContainer newEntry = new AddSpecial.InputWidgetContainer(textElement.text, 400);


                        newHeaderEntry.GetButton().onClick.AddListener(() => DeleteTextPressed(newEntry));

                        instructionsHeaderElements.Add(newHeaderEntry);
                        instructionsElements.Add(newEntry);
                        break;
                    // An element of another type logs an error and gets no row.
                    default:
                        Debug.LogError($"Unexpected Type: {element.ElementType}");
                        break;
                }
            }
        }
        if (instructionsElements.Count > asInstructionsStage.instructionsElements.Count)
        {
            for (int i = asInstructionsStage.instructionsElements.Count; i < instructionsElements.Count; i++)
            {
                instructionsHeaderElements[i].Obliterate();
                instructionsElements[i].Obliterate();
            }
            instructionsHeaderElements.RemoveRange(asInstructionsStage.instructionsElements.Count, instructionsHeaderElements.Count - asInstructionsStage.instructionsElements.Count);
            instructionsElements.RemoveRange(asInstructionsStage.instructionsElements.Count, instructionsElements.Count - asInstructionsStage.instructionsElements.Count);
        }
    }

    /// <summary>
    /// Rewrites the given stage in place instead of building a new one. Matching elements get the
    /// row text, extra rows append new text elements, and stored elements beyond the row count are
    /// removed. Example: four stored elements and two rows update elements 0 and 1, then
    /// RemoveRange(2, 2).
    /// </summary>
    public override void UpdateBatteryStageUIInfo(BatteryStageUIInfo info)
    {
        InstructionsStageInfo asInstructionsStage = info.StageInfo as InstructionsStageInfo;
        if (asInstructionsStage == null)
        {
            throw new System.ArgumentException("Unable to cast InstructionsUIInfo.  Probably wrong type.");
        }
        asInstructionsStage.header = windowName.Text;

        for (int i = 0; i < instructionsElements.Count; i++)
        {
            var component = instructionsElements[i];
            if (i < asInstructionsStage.instructionsElements.Count)
            {
                switch (asInstructionsStage.instructionsElements[i].ElementType)
                {
                    case InstructionsUIElement.InstructionType.Text:
                        (asInstructionsStage.instructionsElements[i] as InstructionsUITextElement).text = component.Text;
                        break;
                    default:
                        Debug.LogError($"Unexpected Type: {asInstructionsStage.instructionsElements[i].ElementType}");
                        break;
                }
            }
            else
            {
                asInstructionsStage.instructionsElements.Add(new InstructionsUITextElement(component.Text));
            }
        }
        if (asInstructionsStage.instructionsElements.Count > instructionsElements.Count)
        {
            asInstructionsStage.instructionsElements.RemoveRange(instructionsElements.Count, asInstructionsStage.instructionsElements.Count - instructionsElements.Count);
        }
    }

    /// <summary>
    /// Restores the default window name and destroys every entry pair; the label and spacer widgets
    /// stay.
    /// </summary>
    public override void Reset()
    {
        windowName.Text = "Instructions Window";
        for (int i = 0; i < instructionsElements.Count; i++)
        {
            instructionsHeaderElements[i].Obliterate();
            instructionsElements[i].Obliterate();
        }
        instructionsHeaderElements.Clear();
        instructionsElements.Clear();
    }
}
