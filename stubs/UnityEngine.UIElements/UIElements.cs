// Stand-in for the UnityEngine.UIElements namespace: the scripts name it in a using and call
// nothing of it, so it holds one internal marker type that makes the namespace exist.
namespace UnityEngine.UIElements
{
    internal static class NamespaceMarker
    {
    }
}
