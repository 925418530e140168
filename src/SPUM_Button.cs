/*
 * Component whose only member is one Toggle reference for the inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class SPUM_Button : MonoBehaviour
{
    public Toggle _toggle;
}
