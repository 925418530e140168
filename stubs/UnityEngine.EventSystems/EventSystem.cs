// Stand-in for UnityEngine.EventSystems' event system (UIBehaviour, EventSystem, the input modules,
// the raycasters, RaycastResult, ExecuteEvents): no input device here; the stand-in EventSystem
// hands pointer events to the handlers of the object they are sent to.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
    }

    public abstract class BaseInputModule : UIBehaviour
    {
    }

    public abstract class PointerInputModule : BaseInputModule
    {
    }

    public class StandaloneInputModule : PointerInputModule
    {
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
    }

    public struct RaycastResult
    {
    }

    public static class ExecuteEvents
    {
    }
}
