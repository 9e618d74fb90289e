// Part of the plain stand-in for the Unity engine: logging to the console (errors to stderr).
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write(LogLevel.Log, message);

        public static void LogError(object message) => Write(LogLevel.Error, message);

        public static void LogException(Exception exception) => Write(LogLevel.Exception, exception);

        private static void Write(LogLevel level, object message)
        {
            string text = message?.ToString() ?? "Null";
            if (level == LogLevel.Log)
            {
                Console.Out.WriteLine(text);
            }
            else
            {
                Console.Error.WriteLine($"{level}: {text}");
            }
            PlayerLoop.RaiseLog(level, text);
        }
    }
}
