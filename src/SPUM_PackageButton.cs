/*
 * Component linking a toggle and a title text to an index and the UI manager.
 */
using UnityEngine;
using UnityEngine.UI;
public class SPUM_PackageButton : MonoBehaviour
{
    public int _index;
    public Text _title;
    public Toggle PackageToggleButton;
    public SPUM_UIManager _Manager;
}
