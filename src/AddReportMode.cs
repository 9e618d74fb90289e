/*
 * Edits a report stage made of a header, a body text and an ordered list of report rows. Each row
 * holds a label, a key and a key type, plus an "X" delete button. "Add Variable" and "Add Plot"
 * append rows to the live frame, and plot rows are typed as a list of PlotPoint. The column-header
 * row is hidden while the list is empty and shown when the first row is added. Loading reuses and
 * trims rows to match the stored elements, and updating rewrites the stored list to match the
 * rows.
 */
using System;
using System.Collections.Generic;
using BGC.Audio.Visualization;
using UnityEngine;
using UnityEngine.UI;

public class AddReportMode : AddSpecialModeBase
{
    public override string Name
    {
        get
        {
            return "Report Screen";
        }
    }

    public override BatteryStageType EditorOfType
    {
        get { return BatteryStageType.Report; }
    }

    private AddSpecial.HeaderWidgetContainer header;
    private AddSpecial.StringWidgetContainer windowHeader;
    private AddSpecial.StringWidgetContainer windowText;

    private AddSpecial.SpacerWidgetContainer reportItemSpacer;
    private AddSpecial.HeaderButtonButtonWidgetContainer reportItemLabel;
    /// <summary>
    /// Visible only while at least one row exists; FillFrameWithWidgets, AddVariable, AddPlot and
    /// DeleteReportPressed switch it.
    /// </summary>
    private AddSpecial.LLLWidgetContainer reportColumnHeaders;
    private List<AddSpecial.LKBWidgetContainer> reports;

    public AddReportMode()
    {
        header = new AddSpecial.HeaderWidgetContainer("Report Variables");
        windowHeader = new AddSpecial.StringWidgetContainer("Report Header", "Results");
        windowText = new AddSpecial.StringWidgetContainer("Report Text", "Here are your results.");

        reportItemSpacer = new AddSpecial.SpacerWidgetContainer();
        reportItemLabel = new AddSpecial.HeaderButtonButtonWidgetContainer("Report Variables", "Add Variable", "Add Plot",
            WidgetFactory.ButtonFormattingOptions._ThemeType_Bit_0, WidgetFactory.ButtonFormattingOptions._ThemeType_Bit_1);
        reportColumnHeaders = new AddSpecial.LLLWidgetContainer("", "Label", "Variable Name");

        reports = new List<AddSpecial.LKBWidgetContainer>();

        reportItemLabel.GetButton1().onClick.AddListener(AddVariable);
        reportItemLabel.GetButton2().onClick.AddListener(AddPlot);
    }

    public override void FillFrameWithWidgets(GameObject parent)
    {
        AddWidgetToFrame(parent, header.GetSettingWidget());

        AddWidgetToFrame(parent, windowHeader.GetSettingWidget());
        AddWidgetToFrame(parent, windowText.GetSettingWidget());

        AddWidgetToFrame(parent, reportItemSpacer.GetSettingWidget());
        AddWidgetToFrame(parent, reportItemLabel.GetSettingWidget());
        AddWidgetToFrame(parent, reportColumnHeaders.GetSettingWidget());
        // The header row is placed first and then hidden, so even with no rows it keeps its
        // position in the frame as the anchor for later rows.
        if (reports.Count == 0)
        {
            reportColumnHeaders.GetSettingWidget().SetActive(false);
        }
        for (int i = 0; i < reports.Count; i++)
        {
            AddWidgetToFrame(parent, reports[i].GetSettingWidget());
        }
    }

    /// <summary>
    /// A single row with an empty key makes the whole stage invalid; empty labels are allowed.
    /// </summary>
    public override bool CurrentValuesValid()
    {
        for (int i = 0; i < reports.Count; i++)
        {
            if (reports[i].Key == "")
            {
                return false;
            }
        }

        return true;
    }

    public override void MarkInvalidFields()
    {
        Debug.LogError("Currently Unimplemented");
    }

    public override BatteryStageUIInfo GetNewBatteryStageUIInfo()
    {
        var elements = new List<ReportStageElement>();
        foreach (var component in reports)
        {
            // Row order becomes element order.
            elements.Add(new ReportStageElement(component.Label, component.KeyType, component.Key));
        }
        return new BatteryStageUIInfo(new ReportStageInfo(windowHeader.Text, windowText.Text, elements));
    }

    public override void LoadFromBatteryStageUIInfo(BatteryStageUIInfo info)
    {
        ReportStageInfo asReportStage = info.StageInfo as ReportStageInfo;
        if (asReportStage == null)
        {
            throw new System.ArgumentException("Unable to cast ReportUIInfo.  Probably wrong type.");
        }
        windowHeader.Text = asReportStage.header;
        windowText.Text = asReportStage.body;

        for (int i = 0; i < asReportStage.reportElements.Count; i++)
        {
            var element = asReportStage.reportElements[i];
            // Existing rows are overwritten in order, extra stored elements get new rows, and rows
            // past the stored count are destroyed. Example: five rows and two elements keep rows 0
            // and 1 and remove three with RemoveRange(2, 3).
            if (i < reports.Count)
            {
                reports[i].Label = element.label;
                reports[i].KeyType = element.type;
                reports[i].Key = element.key;
            }
            else
            {
                // New rows are only added to the list here; FillFrameWithWidgets places every
                // listed row into a frame.
                var newEntry = new AddSpecial.LKBWidgetContainer(element.label, element.key, "X", element.type);
                reports.Add(newEntry);

                // Captures the container, so deletion finds it by reference even after other rows
                // shift.
                newEntry.GetButton().onClick.AddListener(() => DeleteReportPressed(newEntry));
            }
        }
        if (reports.Count > asReportStage.reportElements.Count)
        {
            for (int i = asReportStage.reportElements.Count; i < reports.Count; i++)
            {
                reports[i].Obliterate();
            }
            reports.RemoveRange(asReportStage.reportElements.Count, reports.Count - asReportStage.reportElements.Count);
        }
    }

    public override void UpdateBatteryStageUIInfo(BatteryStageUIInfo info)
    {
        ReportStageInfo asReportStage = info.StageInfo as ReportStageInfo;
        if (asReportStage == null)
        {
            throw new System.ArgumentException("Unable to cast ReportUIInfo.  Probably wrong type.");
        }
        asReportStage.header = windowHeader.Text;
        asReportStage.body = windowText.Text;


        for (int i = 0; i < reports.Count; i++)
        {
            var container = reports[i];
            if (i < asReportStage.reportElements.Count)
            {
                // Each matching element is replaced by a fresh ReportStageElement rather than
                // edited.
                asReportStage.reportElements[i] = new ReportStageElement(container.Label, container.KeyType, container.Key);
            }
            else
            {
                asReportStage.reportElements.Add(new ReportStageElement(container.Label, container.KeyType, container.Key));
            }
        }
        // Stored elements beyond the row count are dropped, so the stored list always ends the
        // same length as reports.
        if (asReportStage.reportElements.Count > reports.Count)
        {
            asReportStage.reportElements.RemoveRange(reports.Count, asReportStage.reportElements.Count - reports.Count);
        }
    }

    /// <summary>
    /// Adds a row with default label and key right after the last row, or right after the column
    /// headers when the list is empty, under the same parent as that anchor.
    /// </summary>
    public void AddVariable()
    {
        var newEntry = new AddSpecial.LKBWidgetContainer("Variable Label", "variableName", "X");

        newEntry.GetButton().onClick.AddListener(() => DeleteReportPressed(newEntry));

        int siblingIndex;
        GameObject parentObject;
        if (reports.Count == 0)
        {
            // The column headers become visible together with the first row.
            reportColumnHeaders.GetSettingWidget().SetActive(true);
            siblingIndex = reportColumnHeaders.GetSettingWidget().transform.GetSiblingIndex();
            parentObject = reportColumnHeaders.GetSettingWidget().transform.parent.gameObject;
        }
        else
        {
            siblingIndex = reports[reports.Count - 1].GetSettingWidget().transform.GetSiblingIndex();
            parentObject = reports[reports.Count - 1].GetSettingWidget().transform.parent.gameObject;
        }
        reports.Add(newEntry);

        AddWidgetToFrame(parentObject, newEntry.GetSettingWidget());

        // AddWidgetToFrame appends the row as the parent's last child, and this pulls it back to
        // just after the anchor. Example: with the column headers at sibling index 7 and no rows,
        // the new row moves to 8; a second row anchors on that one and goes to 9.
        newEntry.GetSettingWidget().transform.SetSiblingIndex(siblingIndex + 1);
    }

    /// <summary>
    /// Uses the same placement as AddVariable, but the row's key type is List&lt;PlotPoint&gt;.
    /// </summary>
    public void AddPlot()
    {
        var newEntry = new AddSpecial.LKBWidgetContainer("Variable Label", "variableName", "X", typeof(List<PlotPoint>));

        newEntry.GetButton().onClick.AddListener(() => DeleteReportPressed(newEntry));

        int siblingIndex;
        GameObject parentObject;
        if (reports.Count == 0)
        {
            reportColumnHeaders.GetSettingWidget().SetActive(true);
            siblingIndex = reportColumnHeaders.GetSettingWidget().transform.GetSiblingIndex();
            parentObject = reportColumnHeaders.GetSettingWidget().transform.parent.gameObject;
        }
        else
        {
            siblingIndex = reports[reports.Count - 1].GetSettingWidget().transform.GetSiblingIndex();
            parentObject = reports[reports.Count - 1].GetSettingWidget().transform.parent.gameObject;
        }
        reports.Add(newEntry);

        AddWidgetToFrame(parentObject, newEntry.GetSettingWidget());

        newEntry.GetSettingWidget().transform.SetSiblingIndex(siblingIndex + 1);
    }

    /// <summary>
    /// Finds the row by reference, destroys it, and hides the column headers once no rows remain;
    /// an unknown container throws ArgumentException.
    /// </summary>
    public void DeleteReportPressed(AddSpecial.LKBWidgetContainer container)
    {
        int index;
        bool foundIt = false;
        for (index = 0; index < reports.Count; index++)
        {
            if (reports[index] == container)
            {
                foundIt = true;
                break;
            }
        }
        if (!foundIt)
        {
            throw new System.ArgumentException("Unable to find expected input widget container");
        }

        reports[index].Obliterate();
        reports.RemoveAt(index);
        if (reports.Count == 0)
        {
            reportColumnHeaders.GetSettingWidget().SetActive(false);
        }
    }

    /// <summary>
    /// Restores the default header and body text and destroys all rows.
    /// </summary>
    public override void Reset()
    {
        windowHeader.Text = "Results";
        windowText.Text = "Here are your results.";
        for (int i = 0; i < reports.Count; i++)
        {
            reports[i].Obliterate();
        }
        reports.Clear();
    }
}
