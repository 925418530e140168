// Stand-in for the smaller UnityEngine namespaces the scripts name: UnityEngine.Tilemaps (Tilemap),
// UnityEngine.Video (VideoPlayer), UnityEngine.Profiling (Profiler), and one type each of
// UnityEngine.UIElements, UnityEngine.SocialPlatforms and UnityEngine.PostProcessing, whose
// `using` lines name them though no script uses a type of theirs.
namespace UnityEngine.Tilemaps
{
    public class Tilemap : Component
    {
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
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
