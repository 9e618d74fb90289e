using System;
using System.Collections.Generic;
using LightJson;
using Stimuli;
using Stimuli.SpatialRelease;

/// <summary>
/// Writes the log file of each assessment run: a header with the assessment and the battery
/// context, one entry per trial, and the final thresholds.
/// </summary>
public static class LogManager
{
    public static void CreateNewAssessmentLogFile(string assessmentName, TaskType taskType, AssessmentInfo assessment, JsonObject contextJson)
    {
        throw new NotImplementedException("waits for: task engines");
    }

    public static void LogAssessment(string assessmentName, double taskStartTime, JsonValue thresholds)
    {
        throw new NotImplementedException("waits for: task engines");
    }

    public static void LogIntervalTrial(int trial, int targetId, int choiceId, bool correct, JsonArray intervalTimes, double responseTime, JsonObject loggedParameters)
    {
        throw new NotImplementedException("waits for: task engines");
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
        throw new NotImplementedException("waits for: task engines");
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
        throw new NotImplementedException("waits for: task engines");
    }
}
