// Stand-in for UnityEngine's Application (paths, the data folder, quitting, log events), Time
// (driven by the frame loop, Engine.cs), AsyncOperation and the enums beside them.
namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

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

    public class AsyncOperation : YieldInstruction
    {
        private System.Action<AsyncOperation> onCompleted;

        public bool isDone { get; private set; }
        /// <summary>
        /// Only 0 or 1 here; Unity also reports the values in between while the operation runs.
        /// </summary>
        public float progress => isDone ? 1f : 0f;

        public event System.Action<AsyncOperation> completed
        {
            add { if (isDone) value?.Invoke(this); else onCompleted += value; }
            remove { onCompleted -= value; }
        }

        internal void Complete()
        {
            isDone = true;
            onCompleted?.Invoke(this);
            onCompleted = null;
        }
    }

    // Paths, events and settings of the running program. persistentDataPath is the data folder:
    // the environment variable GAME_DATA_DIR names it, else the folder "GameData" beside the program.
    public static class Application
    {
        public const string DataFolderVariable = "GAME_DATA_DIR";

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void LowMemoryCallback();

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event System.Action quitting;
        public static event LowMemoryCallback lowMemory;

        public static string persistentDataPath
        {
            get
            {
                string dir = System.Environment.GetEnvironmentVariable(DataFolderVariable);
                if (string.IsNullOrEmpty(dir)) dir = System.IO.Path.Combine(System.AppContext.BaseDirectory, "GameData");
                dir = System.IO.Path.GetFullPath(dir);
                System.IO.Directory.CreateDirectory(dir);
                return dir.Replace('\\', '/');
            }
        }

        // The player's "<name>_Data" folder; here the program's own folder.
        public static string dataPath => System.AppContext.BaseDirectory.TrimEnd('/', '\\').Replace('\\', '/');

        public static bool isPlaying => true;
        public static bool isEditor => false;
        /// <summary>
        /// Fixed here; Unity reports whether the player window has focus.
        /// </summary>
        public static bool isFocused => true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// productName and version are fixed here; Unity takes them from the player settings.
        /// </summary>
        public static string productName => "Program";
        public static string version => "1.0";
        public static string unityVersion => "stand-in";

        public static SystemLanguage systemLanguage
        {
            get
            {
                var c = System.Globalization.CultureInfo.CurrentUICulture;
                switch (c.TwoLetterISOLanguageName)
                {
                    case "zh": return c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                    case "en": return SystemLanguage.English;
                    case "ja": return SystemLanguage.Japanese;
                    case "ko": return SystemLanguage.Korean;
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "es": return SystemLanguage.Spanish;
                    case "pt": return SystemLanguage.Portuguese;
                    case "th": return SystemLanguage.Thai;
                    case "ru": return SystemLanguage.Russian;
                    case "iv": return SystemLanguage.English;
                    default: return SystemLanguage.Unknown;
                }
            }
        }

        /// No browser here: the last URL asked for is kept.
        public static string lastOpenedURL { get; private set; }

        public static void OpenURL(string url) { lastOpenedURL = url; }

        /// Ends the frame loop at the end of the current frame.
        public static void Quit() => Engine.RequestQuit();

        internal static void RaiseQuitting() => quitting?.Invoke();

        internal static void RaiseLowMemory() => lowMemory?.Invoke();

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }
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
        /// <summary>
        /// Equal to deltaTime here; Unity smooths it over recent frames.
        /// </summary>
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
}
