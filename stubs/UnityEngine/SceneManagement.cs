// Stand-in for UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode): scenes are
// names; loading one goes through the frame loop (Engine.cs), which drops the objects of the
// scene left and raises sceneLoaded.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
    }

    public static class SceneManager
    {
    }
}
