/// <summary>
/// Session and run counters that name the log files: a session per battery run, a run per stage.
/// </summary>
public static class SettingsMenu
{
    public static int SessionNumber { get; set; }
    public static int RunNumber { get; set; }
}
