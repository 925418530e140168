// Stand-in for UnityEngine's Screen, QualitySettings and SystemInfo: Screen holds the size and
// mode that code sets (the display answers 1920x1080 at 60 Hz); quality settings hold their
// values; SystemInfo answers from the machine.
namespace UnityEngine
{
    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;
        public double value => denominator == 0 ? 0.0 : (double)numerator / denominator;
        public override string ToString() => value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public RefreshRate refreshRateRatio { get; set; }
        public int refreshRate => (int)System.Math.Round(refreshRateRatio.value);
        public override string ToString() => width + " x " + height + " @ " + refreshRateRatio + "Hz";
    }

    public static class Screen
    {
        private static readonly Resolution display = new Resolution { width = 1920, height = 1080, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi => 96f;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }

        // The display's mode in a window; the player's own mode when full screen.
        public static Resolution currentResolution => fullScreenMode == FullScreenMode.Windowed
            ? display
            : new Resolution { width = width, height = height, refreshRateRatio = display.refreshRateRatio };

        /// <summary>
        /// The safe area is always the whole screen here, while Unity reports the part of the
        /// display not covered by notches or cut-outs.
        /// </summary>
        public static Rect safeArea => new Rect(0f, 0f, width, height);

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // Both sizes change at once here, while Unity applies a resolution change at the end
            // of the current frame.
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }

        public static void SetResolution(int width, int height, bool fullscreen) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);

        internal static void Reset()
        {
            width = 1920;
            height = 1080;
            fullScreenMode = FullScreenMode.FullScreenWindow;
        }
    }

    public static class QualitySettings
    {
        private static int level;

        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static bool softParticles { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static bool realtimeReflectionProbes { get; set; }
        public static int particleRaycastBudget { get; set; } = 256;
        public static bool billboardsFaceCameraPosition { get; set; }

        public static int GetQualityLevel() => level;
        /// <summary>
        /// Only the index is stored, so vSyncCount, antiAliasing, shadows and the rest keep their
        /// values, while Unity applies the settings of the chosen level.
        /// </summary>
        public static void SetQualityLevel(int index) { level = index; }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
    }

    public static class SystemInfo
    {
        public static int processorCount => System.Environment.ProcessorCount;
        public static int systemMemorySize => (int)(System.GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        /// <summary>
        /// The device type is always Null, which Unity reports only when running without graphics.
        /// </summary>
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
    }
}
