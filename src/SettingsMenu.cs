using BGC.Users;

/// <summary>
/// Session and run counters that name the log files: a session per battery run, a run per stage. The session
/// number is kept per user with the user's data, which the task engines save after each assessment.
/// </summary>
public static class SettingsMenu
{
    public static int SessionNumber
    {
        get => PlayerData.GetInt("SessionNumber");
        set => PlayerData.SetInt("SessionNumber", value);
    }

    public static int RunNumber { get; set; }
}
