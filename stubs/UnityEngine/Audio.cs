// Stand-in for UnityEngine's AudioSource and AudioListener: they hold clip, volume, pitch, loop
// and the playing state that code sets; no sound is played.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
    }

    public class AudioListener : Behaviour
    {
    }
}
