/*
 * Draws a small ring of four rotating circle-sprite markers around a character's visible body. 初始化
 * must be called with the character first, because LateUpdate destroys the whole object while _角色
 * is null or inactive. 初始化 strips any 统一特效跟随器 and every existing child, then builds the four
 * markers. Each LateUpdate removes leftover legacy ring nodes, rebuilds the markers if they
 * disappeared, re-centres on the visible sprite, and advances the shared angle that drives
 * position, rotation and colour.
 */
using UnityEngine;

public class 幻化站桩施法特效控制 : MonoBehaviour
{
    private character _角色;
    private SpriteRenderer[] _符文;
    private float _角度;

    public void 初始化(character 角色)
    {
        _角色 = 角色;
        统一特效跟随器 跟随器 = GetComponent<统一特效跟随器>();
        if (跟随器 != null)
        {
            跟随器.enabled = false;
            Destroy(跟随器);
        }
        // Every existing child is destroyed, so a repeat call from LateUpdate also wipes the old
        // markers before new ones are made.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
        // 仅保留细小符文环
        _符文 = new SpriteRenderer[4];
        for (int 序号 = 0; 序号 < _符文.Length; 序号++)
        {
            _符文[序号] = 创建节点($"站桩施法_符文{序号}", new Color(0.92f, 0.86f, 0.50f, 0.78f),
                Vector3.zero, new Vector3(0.06f, 0.018f, 1f), 4);
        }
        对齐可见身形();
    }

    private SpriteRenderer 创建节点(string 名称, Color 颜色, Vector3 位置, Vector3 缩放, int 排序层级)
    {
        GameObject 节点 = new GameObject(名称);
        节点.transform.SetParent(transform, false);
        节点.transform.localPosition = 位置;
        节点.transform.localScale = 缩放;
        SpriteRenderer 渲染器 = 节点.AddComponent<SpriteRenderer>();
        渲染器.sprite = BOSS_VFX辅助.获取圆形精灵();
        渲染器.color = 颜色;
        渲染器.sortingLayerName = "Default";
        // The requested order is capped at 4 before 层级.限制战斗特效层级 adjusts it further.
        渲染器.sortingOrder = 层级.限制战斗特效层级(Mathf.Min(排序层级, 4));
        return 渲染器;
    }

    private void LateUpdate()
    {
        // 旧场景组件若仍挂在法阵上则停用；旧外环/核心/内环节点拆除
        统一特效跟随器 旧跟随器 = GetComponent<统一特效跟随器>();
        if (旧跟随器 != null)
        {
            旧跟随器.enabled = false;
        }
        拆除("站桩施法_外环");
        拆除("站桩施法_核心");
        拆除("站桩施法_内环");
        if (_角色 == null || !_角色.gameObject.activeInHierarchy)
        {
            // 角色已销毁/隐藏则整件法阵销毁
            Destroy(gameObject);
            return;
        }
        // Rebuilds when the array is missing or the first marker node can no longer be found under
        // this object.
        if (_符文 == null || transform.Find("站桩施法_符文0") == null)
        {
            初始化(_角色);
        }
        对齐可见身形();
        // Turns at 42 degrees per second, so a full circle takes about 8.6 seconds.
        _角度 += Time.deltaTime * 42f;
        if (_符文 == null)
        {
            return;
        }
        float 符文半径 = 0.22f;
        SpriteRenderer 身形 = 取可见身形(_角色);
        if (身形 != null)
        {
            // The radius follows the smaller half-size of the sprite. Extents 0.5 by 0.8 give 0.5
            // × 0.62 = 0.31, which is inside the range. Extents of 1.0 give 0.62, which is clamped
            // to 0.38.
            符文半径 = Mathf.Clamp(Mathf.Min(身形.bounds.extents.x, 身形.bounds.extents.y) * 0.62f, 0.16f, 0.38f);
        }
        for (int 序号 = 0; 序号 < _符文.Length; 序号++)
        {
            if (_符文[序号] == null)
            {
                continue;
            }
            // The four markers sit 90 degrees apart on the same circle.
            float 角度 = (_角度 + 序号 * 90f) * Mathf.Deg2Rad;
            _符文[序号].transform.localPosition = new Vector3(Mathf.Cos(角度) * 符文半径, Mathf.Sin(角度) * 符文半径, 0f);
            // The extra 90 degrees lines each marker's long local x axis (scale 0.06 against
            // 0.018) along the circle's tangent.
            _符文[序号].transform.localRotation = Quaternion.Euler(0f, 0f, _角度 + 序号 * 90f + 90f);
            // Blends between cyan and gold on a sine with a period of about 1.26 seconds,
            // phase-shifted by index so the markers do not pulse together.
            _符文[序号].color = Color.Lerp(new Color(0.42f, 0.92f, 1f, 0.65f), new Color(1f, 0.84f, 0.38f, 0.82f), (Mathf.Sin(Time.time * 5f + 序号) + 1f) * 0.5f);
        }
    }

    private void 对齐可见身形()
    {
        if (_角色 == null)
        {
            return;
        }
        SpriteRenderer 身形 = 取可见身形(_角色);
        // Without any usable sprite, the ring centres on the character's transform position.
        transform.position = 身形 != null ? 身形.bounds.center : _角色.transform.position;
    }

    private void 拆除(string 名称)
    {
        Transform 旧节点 = transform.Find(名称);
        if (旧节点 != null)
        {
            Destroy(旧节点.gameObject);
        }
    }

    /// <summary>取身形当作魔法阵高度与中心基准（幻化时以运行时外观层为准，跳过复用的空壳预制体渲染器）</summary>
    private static SpriteRenderer 取可见身形(character 角色)
    {
        if (角色 == null)
        {
            return null;
        }
        // Checks in priority order: first the renderer under __幻化外观层 (inactive ones included) if
        // it has a sprite, then the first enabled, active child renderer with a sprite, and
        // finally the root's own SpriteRenderer, which may be null or disabled.
        Transform 外观层 = 角色.transform.Find("__幻化外观层");
        if (外观层 != null)
        {
            SpriteRenderer 已挂 = 外观层.GetComponentInChildren<SpriteRenderer>(true);
            if (已挂 != null && 已挂.sprite != null)
            {
                return 已挂;
            }
        }
        SpriteRenderer[] 渲染器 = 角色.GetComponentsInChildren<SpriteRenderer>(false);
        for (int 序号 = 0; 序号 < 渲染器.Length; 序号++)
        {
            if (渲染器[序号] != null && 渲染器[序号].enabled && 渲染器[序号].sprite != null && 渲染器[序号].gameObject.activeInHierarchy)
            {
                return 渲染器[序号];
            }
        }
        return 角色.GetComponent<SpriteRenderer>();
    }
}
