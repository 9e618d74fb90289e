/*
 * A component that pairs a settings name with the Transform that groups that setting's entries.
 */
using UnityEngine;

public class SettingsSet : MonoBehaviour
{
    public string settingName;
    public Transform setGroup;
}
