// Stand-in for UnityEngine.Debug and its ILogger: log lines go to the console (warnings and
// errors to stderr) and to Application.logMessageReceived; Debug.unityLogger.logEnabled = false
// silences them. isDebugBuild answers false, as a shipped player.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Every Log overload funnels into Write, which returns early when logEnabled is off, prints
    /// the text and hands it to Application.RaiseLog with Environment.StackTrace for all but plain
    /// logs. The context argument is always ignored.
    /// </summary>
    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    public static class Debug
    {
        private sealed class Logger : ILogger
        {
            public bool logEnabled { get; set; } = true;
        }

        public static ILogger unityLogger { get; } = new Logger();

        public static bool isDebugBuild => false;

        private static void Write(LogType type, object message)
        {
            if (!unityLogger.logEnabled) return;
            string text = message == null ? "Null" : message.ToString();
            string stack = type == LogType.Log ? "" : Environment.StackTrace;
            if (type == LogType.Log) Console.Out.WriteLine(text);
            else Console.Error.WriteLine((type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ") + text);
            Application.RaiseLog(text, stack, type);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);
    }
}
