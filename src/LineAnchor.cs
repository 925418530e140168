/*
 * Reports a UI anchored position, preferring the assigned anchor RectTransform, then this object's
 * own RectTransform, and zero when neither exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class LineAnchor : MonoBehaviour
{
    public RectTransform anchor;

    public Vector2 AnchorPosition
    {
        get
        {
            if (anchor != null)
                return anchor.anchoredPosition;
            else
            {
                RectTransform rt = GetComponent<RectTransform>();
                return rt != null ? rt.anchoredPosition : Vector2.zero;
            }
        }
    }
}
