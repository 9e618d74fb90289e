/*
 * Wraps one battery stage together with the button that represents it in the editor list. Each
 * instance takes a process-wide unique ID from a static counter, and its button reports clicks
 * back to the editor using that ID. The other methods move, highlight or remove that button, or
 * scroll its list so the button is visible; AddToUI must run before any of them, since they all
 * use the button it creates.
 */
using System;
using BGC.Extensions;
using BGC.Mathematics;
using UnityEngine;
using UnityEngine.UI;

public class BatteryStageUIInfo
{
    /// <summary>
    /// Shared across all instances, so IDs never repeat within a run even after wrappers are
    /// removed.
    /// </summary>
    private static int nextID = 0;
    public int ID { get; private set; }

    protected GameObject Button { get; private set; }
    public BatteryStageInfo StageInfo { get; private set; }
    public BatteryStageType StageType => StageInfo.StageType;

    public BatteryStageUIInfo(BatteryStageInfo stageInfo)
    {
        ID = nextID++;
        StageInfo = stageInfo;
    }

    public void AddToUI(GameObject container, BatteryCustomizationUI manager, GameObject template)
    {
        Button = UnityEngine.Object.Instantiate(template);
        Button.transform.SetParent(container.transform, false);
        Button.gameObject.name = string.Format("Stage{0}Button", ID);
        Button.GetComponentInChildren<Text>().text = StageInfo.DisplayText;
        // The lambda captures the ID, so each click reaches BatteryButtonPressed with this
        // wrapper's ID.
        Button.GetComponent<Button>().onClick.AddListener(() => manager.BatteryButtonPressed(ID));
        SetButtonState(false);
    }

    public void RefreshName()
    {
        if (Button != null)
        {
            Button.GetComponentInChildren<Text>().text = StageInfo.DisplayText;
        }
    }

    public void SetButtonState(bool active)
    {
        Button.GetComponent<TaskViewButtonControl>().SetButtonState(active);
    }

    /// <summary>
    /// Detaching before Destroy takes the button out of the layout at once, because Destroy only
    /// takes effect later in the frame.
    /// </summary>
    public void DestroyButton()
    {
        Button.transform.SetParent(null);
        UnityEngine.Object.Destroy(Button);
        Button = null;
    }

    public void SetButtonPosition(int position)
    {
        if (Button.transform.GetSiblingIndex() != position)
        {
            Button.transform.SetSiblingIndex(position);
        }
    }

    /// <summary>
    /// Moves the button by a relative number of siblings; the editor passes -1 or 1.
    /// </summary>
    public void AdjustButtonPosition(int adjustment)
    {
        int prevIndex = Button.transform.GetSiblingIndex();
        int relativePosition = prevIndex + adjustment;

        Button.transform.SetSiblingIndex(relativePosition);
    }

    /// <summary>
    /// Scrolls only when the button is not fully visible. It assumes the button's parent has a
    /// VerticalLayoutGroup and that the ScrollRect sits three levels up.
    /// </summary>
    public void SetProperScrollPosition()
    {
        VerticalLayoutGroup parentLayoutGroup = Button.transform.parent.GetComponent<VerticalLayoutGroup>();
        if (parentLayoutGroup == null)
        {
            Debug.LogError("No Vertical Layout Group!");
            return;
        }

        ScrollRect scroller = Button.transform.parent.parent.parent.GetComponent<ScrollRect>();
        if (scroller == null)
        {
            Debug.LogError("No scrollrect!");
            return;
        }

        if (scroller.viewport.IsChildFullyVisible(Button.GetComponent<RectTransform>()))
        {
            return;
        }


        float spacing = parentLayoutGroup.spacing;
        float myHeight = Button.GetComponent<RectTransform>().rect.height;
        float currPos = Button.transform.position.y;
        float topMargin = Button.transform.parent.GetChild(0).transform.position.y;
        float scrollerHeight = scroller.GetComponent<RectTransform>().rect.height;
        int childCount = Button.transform.parent.childCount;

        // Distance below the first button divided by the scrollable range, clamped to 0..1.
        // Example: 10 buttons 40 high with spacing 10 make 500; a 200-high viewport leaves 300; a
        // button 150 below the first gives 0.5.
        float mapped = GeneralMath.Clamp((topMargin - currPos) / ((childCount * (myHeight + spacing)) - scrollerHeight), 0f, 1f);
        // Normalized position 1 is the top of the list, so the fraction is inverted.
        scroller.verticalNormalizedPosition = 1f - mapped;
    }
}
