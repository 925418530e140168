/*
 * Enlarges a UI element and turns on its outline while the pointer is over it, then undoes both
 * when the pointer leaves or the component is disabled. Awake records the starting scale and hides
 * the outline, and enter scales from that recorded value, so repeated enters never compound the
 * enlargement.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class 模式选择悬停效果 : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Outline 描边;
    public Color 描边颜色 = Color.cyan;
    public Vector3 悬停缩放 = new Vector3(1.06f, 1.06f, 1f);

    private Vector3 _原始缩放;

    private void Awake()
    {
        _原始缩放 = transform.localScale;
        if (描边 != null)
        {
            描边.effectColor = 描边颜色;
            描边.effectDistance = new Vector2(6f, -6f);
            描边.enabled = false;
        }
        else
        {
            Debug.LogError("[模式选择] 悬停效果缺少 Outline 引用，请通过 Inspector/MCP 赋值。", this);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // A recorded scale of zero is treated as not yet captured, so the current scale is used
        // instead.
        if (_原始缩放 == Vector3.zero) { _原始缩放 = transform.localScale; }
        if (描边 != null)
        {
            描边.effectColor = 描边颜色;
            描边.enabled = true;
        }
        transform.localScale = new Vector3(_原始缩放.x * 悬停缩放.x, _原始缩放.y * 悬停缩放.y, _原始缩放.z * 悬停缩放.z);
    }

    public void OnPointerExit(PointerEventData eventData) { 重置悬停效果(); }
    private void OnDisable() { 重置悬停效果(); }

    private void 重置悬停效果()
    {
        if (描边 != null) { 描边.enabled = false; }
        if (_原始缩放 != Vector3.zero) { transform.localScale = _原始缩放; }
    }
}
