/*
 * Fills the report screen from the battery's runtime variables and also records the same values in
 * the battery report under the screen's header. ShowReport clears the previous rows, then adds a
 * text row for each element in order. Each row is chosen by the value's runtime type: unset, a
 * list of PlotPoint (a row plus a drawn plot), or anything else (text made by Format). The
 * continue button pops the window state back to the previous screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BGC.Audio.Visualization;
using BGC.Scripting;
using BGC.UI.Panels;
using LightJson;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Battery stage that shows the value stored under each element's key, plotting lists of points.
/// </summary>
public class ReportPanelUI : ModePanel
{
    /// <summary>
    /// Plot texture size in pixels; the scaling in DrawPlot maps points onto 0..plotWidth-1 and
    /// 0..plotHeight-1.
    /// </summary>
    private const int plotWidth = 256;
    private const int plotHeight = 128;

    [SerializeField]
    private MenuManager menuManager;
    [SerializeField]
    private Text headerText;
    [SerializeField]
    private Text bodyText;
    [SerializeField]
    private Transform reportArea;
    [SerializeField]
    private Text valueTemplate;
    [SerializeField]
    private RawImage plotTemplate;
    [SerializeField]
    private Button continueButton;

    private void Awake()
    {
        continueButton.onClick.AddListener(() => menuManager.PopWindowState());
    }

    /// <summary>
    /// Element types are not saved with the battery, so how a value shows depends on the value itself. What the
    /// report shows also goes into the battery's report.
    /// </summary>
    public void ShowReport(string header, string body, List<ReportStageElement> reportElements, GlobalRuntimeContext context)
    {
        headerText.text = header;
        bodyText.text = body;

        foreach (Transform row in reportArea)
        {
            // Destroy takes effect only at the end of the frame, so deactivating first hides the
            // old rows at once.
            row.gameObject.SetActive(false);
            Destroy(row.gameObject);
        }

        // The context is serialized once, so the report takes each value's JSON form from it
        // rather than the formatted text shown on screen.
        JsonObject contextValues = context.Serialize();
        JsonObject reported = new JsonObject();
        foreach (ReportStageElement element in reportElements)
        {
            Text row = Instantiate(valueTemplate, reportArea);
            row.name = element.key;
            if (!context.VariableExists(element.key))
            {
                row.text = $"{element.label}: (not set)";
                // Elements share one JsonObject keyed by label, so a later element with the same
                // label replaces an earlier one.
                reported[element.label] = default;
                continue;
            }

            object value = context.GetVariable<object>(element.key);
            if (value is List<PlotPoint> points)
            {
                row.text = $"{element.label}: plot of {points.Count} points";
                // The plot image is added right after its text row, so it appears beneath it in
                // reportArea.
                RawImage plot = Instantiate(plotTemplate, reportArea);
                plot.name = element.key + " plot";
                plot.texture = DrawPlot(points);
                JsonArray pairs = new JsonArray();
                // Each point is stored as a two-item [x, y] array.
                points.ForEach(p => pairs.Add(new JsonArray().Add(p.x).Add(p.y)));
                reported[element.label] = pairs;
            }
            else
            {
                row.text = $"{element.label}: {Format(value)}";
                reported[element.label] = contextValues[element.key];
            }
        }

        context.batteryReport.AddReport(header, reported);
    }

    private static string Format(object value)
    {
        switch (value)
        {
            // String must come before IEnumerable, or a string would be joined character by
            // character.
            case string text:
                return text;
            case IEnumerable items:
                // Items are formatted recursively, so a list of 1.5 and 2 shows as "1.5, 2".
                return string.Join(", ", items.Cast<object>().Select(Format));
            case IFormattable formattable:
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            default:
                return value?.ToString() ?? "";
        }
    }

    /// <summary>The points joined by lines, scaled so that their ranges fill the texture.</summary>
    private static Texture2D DrawPlot(List<PlotPoint> points)
    {
        Texture2D texture = new Texture2D(plotWidth, plotHeight);
        if (points.Count > 0)
        {
            double minX = points.Min(p => p.x), maxX = points.Max(p => p.x);
            double minY = points.Min(p => p.y), maxY = points.Max(p => p.y);
            // A zero range divides by 1, putting every point on the axis edge. With x from 2 to 6,
            // x = 4 maps to 2 / 4 * 255 = 127.5, which rounds to 128.
            int X(PlotPoint p) => (int)Math.Round((p.x - minX) / (maxX > minX ? maxX - minX : 1) * (plotWidth - 1));
            int Y(PlotPoint p) => (int)Math.Round((p.y - minY) / (maxY > minY ? maxY - minY : 1) * (plotHeight - 1));

            for (int i = 0; i < points.Count; i++)
            {
                // At i = 0 the line runs from the first point to itself, so a lone point is still
                // drawn.
                PlotPoint from = points[Math.Max(i - 1, 0)];
                PlotUtility.DrawLine(X(from), Y(from), X(points[i]), Y(points[i]), texture, Color.black);
            }
        }

        // Apply uploads the drawn pixels to the texture; with no points only this runs.
        texture.Apply();
        return texture;
    }

    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }
}
