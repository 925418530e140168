// Stand-in for UnityEngine's application services: Application, Time, Debug, PlayerPrefs,
// Resources, Screen, SystemInfo, QualitySettings, JsonUtility, ColorUtility, StackTraceUtility
// and their enums. Time is driven by the frame loop (Engine.cs); PlayerPrefs and
// persistentDataPath keep their data in files under the data folder.
namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8,
        Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17,
        Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25,
        Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33,
        Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40,
        ChineseTraditional = 41, Unknown = 42
    }

    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public enum Space { World = 0, Self = 1 }

    public struct Resolution
    {
    }

    public class AsyncOperation : YieldInstruction
    {
    }

    public static class Application
    {
    }

    // Advanced by the frame loop (Engine.Step) by a fixed step; realtimeSinceStartup and
    // unscaledTime follow the unscaled step too, so a test's run is the same each time.
    public static class Time
    {
        private static float scale = 1f;

        public static float timeScale
        {
            get => scale;
            set { if (value < 0f) throw new System.ArgumentException("Time.timeScale cannot be negative"); scale = value; }
        }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float smoothDeltaTime => deltaTime;
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float realtimeSinceStartup => unscaledTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            scale = 1f;
            deltaTime = 0f; unscaledDeltaTime = 0f; time = 0f; unscaledTime = 0f; frameCount = 0;
            fixedDeltaTime = 0.02f; maximumDeltaTime = 0.3333333f;
        }

        internal static void Advance(float step)
        {
            unscaledDeltaTime = step;
            unscaledTime += step;
            deltaTime = System.Math.Min(step, maximumDeltaTime) * scale;
            time += deltaTime;
            frameCount++;
        }
    }

    public static class Debug
    {
    }

    public static class PlayerPrefs
    {
    }

    public static class Resources
    {
    }

    public static class Screen
    {
    }

    public static class SystemInfo
    {
    }

    public static class QualitySettings
    {
    }

    public static class JsonUtility
    {
    }

    public static class ColorUtility
    {
    }

    public static class StackTraceUtility
    {
    }
}
