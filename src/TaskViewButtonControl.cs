using UnityEngine;
using UnityEngine.UI;
using static Theme.Tabs;

/// <summary>
/// Highlights a stage button of the battery editor while its stage is selected, in the tab colours.
/// </summary>
public class TaskViewButtonControl : MonoBehaviour
{
    public void SetButtonState(bool selected)
    {
        TabButtonState state = selected ? TabButtonState.Selected : TabButtonState.Enabled;
        GetComponent<Image>().color = GetButtonColor(state);
        GetComponentInChildren<Text>().color = GetButtonTextColor(state);
    }
}
