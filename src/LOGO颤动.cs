/*
 * Briefly shakes this object's scale each time it is enabled.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class LOGO颤动 : MonoBehaviour
{
    private void OnEnable()
    {
        transform.DOShakeScale(0.3f, 0.4f, 10, 90f);
    }

}
