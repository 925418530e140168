/*
 * Holds a home drop item's index, ID and type, and shows its sprite through an Image found lazily
 * among its children, including inactive ones.
 */
using UnityEngine;
using UnityEngine.UI;

public class 家园掉落物 : MonoBehaviour
{
    public int 数据索引 = -1;
    public string 数据ID = string.Empty;
    public 家园掉落物类型 掉落类型;
    public UnityEngine.UI.Image 图标;

    private void Awake()
    {
        if (图标 == null)
        {
            图标 = GetComponentInChildren<UnityEngine.UI.Image>(true);
        }
    }

    public void 设置图标(Sprite sprite)
    {
        if (图标 == null)
        {
            图标 = GetComponentInChildren<UnityEngine.UI.Image>(true);
        }
        if (图标 == null) return;
        图标.sprite = sprite;
        // A null sprite hides the Image instead of drawing an empty one.
        图标.enabled = sprite != null;
        图标.preserveAspect = true;
    }
}
