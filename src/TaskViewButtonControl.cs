using System;
using UnityEngine;

/// <summary>
/// Highlights a stage button of the battery editor while its stage is selected.
/// </summary>
public class TaskViewButtonControl : MonoBehaviour
{
    public void SetButtonState(bool selected)
    {
        throw new NotImplementedException("waits for: battery editor");
    }
}
