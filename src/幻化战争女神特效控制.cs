/*
 * Draws a war-goddess aura made of circle sprites (an outer ring, an inner ring, a core and five
 * orbiting sparks) parented under this object. 初始化 builds the nodes. 更新层数 stores a stack count
 * clamped to 0–5 and gives a punch only when the count changes. Update reads that count every
 * frame to drive spin speed, colour, size and the number of visible sparks, and it destroys the
 * whole effect once the character is gone or inactive.
 */
using DG.Tweening;
using UnityEngine;

public class 幻化战争女神特效控制 : MonoBehaviour
{
    private character _角色;
    private SpriteRenderer _外环;
    private SpriteRenderer _内环;
    private SpriteRenderer _核心;
    private SpriteRenderer[] _火花;
    /// <summary>
    /// -1 means no count has been set yet. In Update it gives an intensity of 0 and one visible
    /// spark.
    /// </summary>
    private int _当前层数 = -1;
    private float _角度;

    /// <summary>
    /// Must run in the same frame the component is added, because Update destroys the object while
    /// _角色 is null.
    /// </summary>
    public void 初始化(character 角色)
    {
        _角色 = 角色;
        _外环 = 创建节点("战争女神_外环", new Color(1f, 0.62f, 0.18f, 0.18f), new Vector3(0f, 0.02f, 0f), new Vector3(0.28f, 0.1f, 1f), 18);
        _内环 = 创建节点("战争女神_内环", new Color(1f, 0.9f, 0.5f, 0.2f), new Vector3(0f, 0.02f, 0f), new Vector3(0.16f, 0.06f, 1f), 19);
        _核心 = 创建节点("战争女神_核心", new Color(1f, 0.92f, 0.7f, 0.15f), new Vector3(0f, 0.08f, 0f), new Vector3(0.06f, 0.06f, 1f), 20);
        _火花 = new SpriteRenderer[5];
        for (int i = 0; i < _火花.Length; i++)
        {
            _火花[i] = 创建节点("战争女神_火花" + i, new Color(1f, 0.52f, 0.14f, 0.55f), Vector3.zero, Vector3.one * 0.04f, 20 + i);
        }
    }

    public void 更新层数(int 层数)
    {
        // A repeated count returns early, so the punch plays only on a real change.
        int clamped = Mathf.Clamp(层数, 0, 5);
        if (_当前层数 == clamped)
        {
            return;
        }

        _当前层数 = clamped;
        if (_外环 != null)
        {
            // SetLink ends the tween if its node is destroyed.
            _外环.transform.DOPunchScale(new Vector3(0.08f, 0.04f, 0f), 0.18f, 1, 0f).SetLink(_外环.gameObject);
        }
        if (_核心 != null)
        {
            _核心.transform.DOPunchScale(Vector3.one * 0.09f, 0.2f, 1, 0f).SetLink(_核心.gameObject);
        }
    }

    private SpriteRenderer 创建节点(string 名称, Color 颜色, Vector3 位置, Vector3 缩放, int 排序层级)
    {
        GameObject node = new GameObject(名称);
        node.transform.SetParent(transform, false);
        node.transform.localPosition = 位置;
        node.transform.localScale = 缩放;
        SpriteRenderer sr = node.AddComponent<SpriteRenderer>();
        sr.sprite = BOSS_VFX辅助.获取圆形精灵();
        sr.color = 颜色;
        sr.sortingLayerName = "Default";
        sr.sortingOrder = 排序层级;
        return sr;
    }

    private void Update()
    {
        if (_角色 == null || !_角色.gameObject.activeInHierarchy)
        {
            Destroy(gameObject);
            return;
        }

        // For a count of 3: spin is 70 + 48 = 118 degrees per second, intensity is 0.12 + 0.51 =
        // 0.63, the spark radius is about 0.16, and 3 sparks show.
        _角度 += Time.deltaTime * (70f + _当前层数 * 16f);
        float pulse = 0.78f + Mathf.Sin(Time.time * (4f + _当前层数)) * 0.18f;
        float intensity = Mathf.Clamp01(0.12f + _当前层数 * 0.17f);

        if (_外环 != null)
        {
            _外环.color = new Color(1f, 0.56f + _当前层数 * 0.04f, 0.16f, 0.12f + intensity * 0.4f);
            _外环.transform.localScale = new Vector3(0.28f + intensity * 0.08f, 0.1f + intensity * 0.025f, 1f);
        }
        if (_内环 != null)
        {
            _内环.color = new Color(1f, 0.88f, 0.48f, 0.14f + intensity * 0.35f);
            _内环.transform.localScale = new Vector3((0.16f + intensity * 0.05f) * pulse, (0.06f + intensity * 0.015f) * pulse, 1f);
        }
        if (_核心 != null)
        {
            _核心.color = new Color(1f, 0.96f, 0.74f, 0.1f + intensity * 0.45f);
            float coreScale = 0.055f + intensity * 0.04f + Mathf.Sin(Time.time * 8f) * 0.008f;
            _核心.transform.localScale = new Vector3(coreScale, coreScale, 1f);
        }

        // At least one spark is always visible, even at count 0.
        int visibleSparks = Mathf.Clamp(_当前层数, 1, _火花.Length);
        float radius = 0.11f + intensity * 0.08f;
        for (int i = 0; i < _火花.Length; i++)
        {
            if (_火花[i] == null)
            {
                continue;
            }

            bool visible = i < visibleSparks;
            _火花[i].enabled = visible;
            if (!visible)
            {
                continue;
            }

            // The sparks are spaced 360/5 = 72 degrees apart around the shared spin angle.
            float angle = (_角度 + i * (360f / _火花.Length)) * Mathf.Deg2Rad;
            float sw = 0.08f + Mathf.Sin(Time.time * 3.5f + i) * 0.02f;
            _火花[i].transform.localPosition = new Vector3(Mathf.Cos(angle) * radius, sw + Mathf.Sin(angle) * 0.04f, 0f);
            float scale = 0.028f + intensity * 0.03f + Mathf.Sin(Time.time * 10f + i) * 0.004f;
            _火花[i].transform.localScale = new Vector3(scale, scale, 1f);
            // The colour factor is i/4, so spark 0 is pale yellow and spark 4 is deep orange.
            _火花[i].color = Color.Lerp(new Color(1f, 0.92f, 0.58f, 0.65f), new Color(1f, 0.36f, 0.12f, 0.95f), (float)i / Mathf.Max(1, _火花.Length - 1));
        }
    }
}
