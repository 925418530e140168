// Stand-in for I2 Localization (I2.Loc): the current language, the term table and the Localize component.
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
    }

    public class TermData
    {
    }

    public class Localize : MonoBehaviour
    {
    }
}
