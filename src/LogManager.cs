/*
 * Keeps one log path in a static field. CreateNewAssessmentLogFile builds that path from the
 * assessment name, session and run numbers and the local time, then writes the header line. Every
 * later call appends one JSON object and a newline to that same path, until the next
 * CreateNewAssessmentLogFile redirects all lines to a new file. A Log call made before any file
 * was created has a null path to write to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LightJson;
using BGC.IO;
using BGC.Users;
using BGC.Utility;
using Stimuli;
using Stimuli.SpatialRelease;

/// <summary>
/// Writes the log file of each assessment run in the user's "Logs" folder, one JSON object a line: a header with
/// the user, session and run numbers, the assessment and the battery's variables, one line per trial, and the
/// final thresholds.
/// </summary>
public static class LogManager
{
    /// <summary>
    /// Shared by every writer; replaced on each CreateNewAssessmentLogFile call.
    /// </summary>
    private static string logFile;

    public static void CreateNewAssessmentLogFile(string assessmentName, TaskType taskType, AssessmentInfo assessment, JsonObject contextJson)
    {
        // The time of day uses hyphens rather than colons, and with seconds in the name, runs
        // started in different seconds get different names; the whole name then goes through
        // SanitizeForFilename.
        string name = FilePath.SanitizeForFilename(
            $"{assessmentName} {SettingsMenu.SessionNumber}-{SettingsMenu.RunNumber} {DateTime.Now:yyyy-MM-dd HH-mm-ss}", '_', "Log");
        // Placed in the current user's Logs folder with a .log extension; File.AppendAllText
        // creates the file on the first write.
        logFile = Path.Combine(PlayerData.UserDirectory(PlayerData.UserName, "Logs"), name + ".log");
        // The header holds the assessment's serialized settings and the battery variables as
        // passed in, with Epoch.Time as the start.
        Write(new JsonObject
        {
            ["User"] = PlayerData.UserName,
            ["Session"] = SettingsMenu.SessionNumber,
            ["Run"] = SettingsMenu.RunNumber,
            ["Assessment"] = assessmentName,
            ["TaskType"] = taskType.ToString(),
            ["Settings"] = assessment.Serialize(),
            ["Variables"] = contextJson,
            ["Start"] = Epoch.Time
        });
    }

    /// <summary>
    /// Closing line of a run: the caller's task start time, and Epoch.Time at this call as the end.
    /// </summary>
    public static void LogAssessment(string assessmentName, double taskStartTime, JsonValue thresholds)
    {
        Write(new JsonObject
        {
            ["Assessment"] = assessmentName,
            ["TaskStartTime"] = taskStartTime,
            ["EndTime"] = Epoch.Time,
            ["Thresholds"] = thresholds
        });
    }

    public static void LogIntervalTrial(int trial, int targetId, int choiceId, bool correct, JsonArray intervalTimes, double responseTime, JsonObject loggedParameters)
    {
        Write(new JsonObject
        {
            ["Trial"] = trial,
            ["Target"] = targetId,
            ["Choice"] = choiceId,
            ["Correct"] = correct,
            ["IntervalTimes"] = intervalTimes,
            ["ResponseTime"] = responseTime,
            ["Parameters"] = loggedParameters
        });
    }

    public static void LogSRTrial(
        int trial,
        SelectionColor targetColor,
        SelectionNumber targetNumber,
        SelectionColor color,
        SelectionNumber number,
        bool correct,
        double presentationTime,
        double responseTime,
        JsonObject loggedParameters)
    {
        // Colors are written by name, and numbers one-based, e.g. a SelectionNumber with
        // underlying value 0 is logged as 1.
        Write(new JsonObject
        {
            ["Trial"] = trial,
            ["TargetColor"] = targetColor.ToString(),
            ["TargetNumber"] = (int)targetNumber + 1,
            ["Color"] = color.ToString(),
            ["Number"] = (int)number + 1,
            ["Correct"] = correct,
            ["PresentationTime"] = presentationTime,
            ["ResponseTime"] = responseTime,
            ["Parameters"] = loggedParameters
        });
    }

    public static void LogDichoticSentenceTrial(
        int trial,
        IEnumerable<int> targets,
        List<int> responses,
        bool correct,
        double presentationTime,
        List<double> responseTimes,
        JsonObject loggedParameters)
    {
        // Targets and responses are widened to double because the one ToArray helper takes
        // doubles.
        Write(new JsonObject
        {
            ["Trial"] = trial,
            ["Targets"] = ToArray(targets.Select(x => (double)x)),
            ["Responses"] = ToArray(responses.Select(x => (double)x)),
            ["Correct"] = correct,
            ["PresentationTime"] = presentationTime,
            ["ResponseTimes"] = ToArray(responseTimes),
            ["Parameters"] = loggedParameters
        });
    }

    /// <summary>
    /// Copies the values in order into a new array; an empty sequence gives an empty array.
    /// </summary>
    private static JsonArray ToArray(IEnumerable<double> values)
    {
        JsonArray array = new JsonArray();
        foreach (double value in values)
        {
            array.Add(value);
        }
        return array;
    }

    /// <summary>
    /// Each call opens, appends and closes the file, so every line is written out when the call
    /// returns, and one object per line lets the log be read line by line.
    /// </summary>
    private static void Write(JsonObject line) => File.AppendAllText(logFile, line.ToString() + "\n");
}
