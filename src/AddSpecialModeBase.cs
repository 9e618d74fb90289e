/*
 * Abstract base for the stage editor modes: each mode fills a frame with its widgets, validates
 * them, and converts between those widgets and BatteryStageUIInfo.
 */
using UnityEngine;

public abstract class AddSpecialModeBase
{
    public abstract string Name { get; }

    public abstract void FillFrameWithWidgets(GameObject parent);

    public abstract bool CurrentValuesValid();

    public abstract void MarkInvalidFields();

    public abstract BatteryStageUIInfo GetNewBatteryStageUIInfo();
    public abstract void LoadFromBatteryStageUIInfo(BatteryStageUIInfo info);
    public abstract void UpdateBatteryStageUIInfo(BatteryStageUIInfo info);
    public abstract void Reset();

    public void AddWidgetToFrame(GameObject parent, GameObject widget)
    {
        // Passing false means the widget does not keep its world placement, and the widget becomes
        // the parent's last child.
        widget.transform.SetParent(parent.transform, false);
        widget.transform.localScale = new Vector3(1, 1, 1);
        widget.SetActive(true);
    }

    /// <summary>
    /// Modes that do not override this report MAX.
    /// </summary>
    public virtual BatteryStageType EditorOfType
    {
        get { return BatteryStageType.MAX; }
    }
}
