/*
 * Component that holds references for the animation state panel: a label, three buttons, a parent
 * transform and an element prefab.
 */
using UnityEngine;
using UnityEngine.UI;

public class SPUM_AnimationStatePanel : MonoBehaviour
{
    public Text SelectedStateText;

    public Button AddClipButton;
    public Button ResetButton;
    public Button CloseButton;
    
    public Transform parent;

    public SPUM_AnimationStateElement StateElementPrefab;
}
