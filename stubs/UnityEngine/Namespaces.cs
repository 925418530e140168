// Stand-in for the smaller UnityEngine namespaces the scripts name: UnityEngine.Tilemaps (Tilemap, its colour),
// UnityEngine.Video (VideoPlayer, holding its state), UnityEngine.Profiling (Profiler), and one type each of
// UnityEngine.UIElements, UnityEngine.SocialPlatforms and UnityEngine.PostProcessing, whose
// `using` lines name them though no script uses a type of theirs.
namespace UnityEngine.Tilemaps
{
    public class Tilemap : Component
    {
        public Color color { get; set; } = Color.white;
    }
}

namespace UnityEngine.Video
{
    // No video is decoded: the player holds its settings and whether it plays.
    public class VideoPlayer : Behaviour
    {
        public bool isLooping { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetMonoUsedSizeLong() => System.GC.GetTotalMemory(false);
        public static long GetMonoHeapSizeLong() => System.GC.GetGCMemoryInfo().HeapSizeBytes;
    }
}

namespace UnityEngine.UIElements
{
    public class VisualElement
    {
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
    }
}

namespace UnityEngine.PostProcessing
{
    public class PostProcessingBehaviour : MonoBehaviour
    {
    }
}
