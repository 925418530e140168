/*
 * Keeps one furnace per living wearer of this set, held in a static registry shared by every
 * instance. Each wearer's Update calls 尝试创建炼丹炉, which does its work at most once per frame. It
 * gathers the wearers in player-layer child order, then gives each one a furnace: the cached field
 * first, then a registry match, then a new copy of the Resources prefab. Each furnace is placed by
 * its slot and given a sorting order, and any furnace whose owner no longer qualifies is
 * destroyed. The instance getters turn the piece count into tier values.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using TMPro;

/// <summary>
/// 炼丹师套装（无主模式）：装备套装时自动生成 1 座独立炼丹炉；
/// 多穿戴者获得多座炉，按地图左侧由左到右排序（穿戴序号稳定）。
/// 炉不挂在玩家身上，主角与伙伴各自拥有炉。
/// </summary>
public class 炼丹师套装 : 套装效果
{
    /// <summary>
    /// Cooldown that 获取冷却 returns below 5 pieces.
    /// </summary>
    public const float 基础冷却 = 2f;
    public const float 自动冷却 = 5f;
    /// <summary>
    /// 是炼丹炉对象 matches names that start with this, so sprite and scene scans skip furnaces.
    /// </summary>
    public const string 炼丹炉对象名 = "炼丹炉";
    /// <summary>
    /// Horizontal gap between neighbouring furnaces before scene scale is applied.
    /// </summary>
    public const float 多炉间距 = 0.275f;
    public const int 炼丹炉默认排序 = 2;

    /// <summary>
    /// Every furnace created or found, across all wearers; entries for destroyed objects are pruned
    /// during the backward scans.
    /// </summary>
    private static readonly List<炼丹炉交互> 场上炉 = new List<炼丹炉交互>(8);
    /// <summary>
    /// Reused on every sync; the index of a wearer in this list is its furnace slot.
    /// </summary>
    private static readonly List<character> 穿戴缓存 = new List<character>(8);
    /// <summary>
    /// Frame stamp of the last sync, so many wearers calling in one frame cost one sync; 清理炼丹炉
    /// resets it to -1 so the next call syncs at once.
    /// </summary>
    private static int 本帧已同步 = -1;

    // 延迟刷新排序：避免每帧全图scene SpriteRenderer扫描，保证无明显卡顿
    private static int 缓存排序 = 2;
    /// <summary>
    /// Unscaled time after which 计算炼丹炉排序 rescans the scene instead of returning 缓存排序.
    /// </summary>
    private static float 下次刷新排序时间 = 0f;

    /// <summary>
    /// This wearer's furnace, cached so later syncs skip the registry search.
    /// </summary>
    private 炼丹炉交互 我的炼丹炉;

    private void Update()
    {
        if (!当前允许炼丹炉()) return;
        if (套装件数 < 1) return;
        // Any single wearer triggers placement for all wearers, not only for 释放人.
        尝试创建炼丹炉(释放人);
    }

    public override void 主描述刷新()
    {
        名字 = LocalizationManager.GetTranslation("套装_炼丹师", true, 0, true, false, null, null, true);
        套装描述 = LocalizationManager.GetTranslation("套装_炼丹师描述", true, 0, true, false, null, null, true);
        主描述 = LocalizationManager.GetTranslation("套装_炼丹师主描述", true, 0, true, false, null, null, true);
        三件描述 = LocalizationManager.GetTranslation("套装_炼丹师三件", true, 0, true, false, null, null, true);
        四件描述 = LocalizationManager.GetTranslation("套装_炼丹师四件", true, 0, true, false, null, null, true);
        五件描述 = LocalizationManager.GetTranslation("套装_炼丹师五件", true, 0, true, false, null, null, true);
    }

    public float 获取冷却()
    {
        // Example: 4 pieces gives 2 seconds, 5 pieces gives 5.
        return 套装件数 >= 5 ? 自动冷却 : 基础冷却;
    }

    public float 获取仙丹恢复比例()
    {
        return 套装件数 >= 3 ? 0.25f : 0.1f;
    }

    public float 获取火球倍率()
    {
        return 套装件数 >= 4 ? 10f : 5f;
    }

    public bool 自动点击()
    {
        return 套装件数 >= 5;
    }

    /// <summary>
    /// 南天门视为主城，允许炼丹炉；其余外域禁用。
    /// </summary>
    public static bool 当前允许炼丹炉()
    {
        if (层级.Instance == null || 层级.Instance.战斗画面 == null) return false;
        战斗画面 bf = 层级.Instance.战斗画面.GetComponent<战斗画面>();
        if (bf == null) return false;
        // 南天门 passes whatever 外域管理.是外域场景 says about it; any other scene passes only when that
        // check returns false.
        return bf.当前场景 == 战斗画面.场景.南天门 || !外域管理.是外域场景(bf.当前场景);
    }

    /// <summary>
    /// 集中维护每名穿戴者的炼丹炉：数量=穿戴者数，坐标按环境左侧排序。
    /// </summary>
    public static void 尝试创建炼丹炉(character 任意玩家)
    {
        if (层级.Instance == null) return;
        if (炼丹炉父层() == null) return;
        if (!当前允许炼丹炉()) return;
        if (Time.frameCount == 本帧已同步) return;
        本帧已同步 = Time.frameCount;

        // Dead characters and those with no pieces are left out, so their furnaces are removed by
        // 回收无主炼丹炉 below.
        收集穿戴炼丹师的角色(穿戴缓存);

        for (int i = 0; i < 穿戴缓存.Count; i++)
        {
            // Index and count give each furnace its own offset around the shared start X.
            确保角色炼丹炉(穿戴缓存[i], i, 穿戴缓存.Count);
        }

        // Must run after every wearer has been given a furnace, so that furnaces just found or
        // created are in the registry with their owner set.
        回收无主炼丹炉(穿戴缓存);
    }

    private static void 收集穿戴炼丹师的角色(List<character> 列表)
    {
        列表.Clear();
        if (层级.Instance == null || 层级.Instance.玩家层 == null) return;

        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            character c = 层级.Instance.玩家层.GetChild(i)?.GetComponent<character>();
            if (c == null || c.状态 == 角色状态.死亡) continue;
            炼丹师套装 s = c.套装层 != null ? c.套装层.炼丹师 : null;
            if (s == null || s.套装件数 < 1) continue;
            列表.Add(c);
        }
    }

    private static void 确保角色炼丹炉(character 角色, int 序号, int 总数)
    {
        if (角色 == null) return;
        炼丹师套装 suit = 角色.套装层 != null ? 角色.套装层.炼丹师 : null;
        if (suit == null || suit.套装件数 < 1) return;

        // Cached field first; otherwise the registry is searched by 归属角色.
        炼丹炉交互 炉 = suit.我的炼丹炉;
        if (炉 == null)
        {
            炉 = 查找角色炼丹炉(角色);
        }

        if (炉 == null)
        {
            // If the prefab is missing, the wearer gets no furnace this frame and the next sync
            // tries again.
            var prefab = Resources.Load<GameObject>("东方神话包/炼丹炉");
            if (prefab == null) return;
            Transform 父层 = 炼丹炉父层();
            GameObject obj = Instantiate(prefab, 父层);
            // Renamed so 是炼丹炉对象 matches it exactly rather than relying on the "(Clone)" suffix.
            obj.name = 炼丹炉对象名;
            炉 = obj.GetComponent<炼丹炉交互>();
            if (炉 == null) 炉 = obj.AddComponent<炼丹炉交互>();
        }

        suit.我的炼丹炉 = 炉;
        // Contains keeps the registry free of duplicates across repeated syncs.
        if (!场上炉.Contains(炉)) 场上炉.Add(炉);
        if (!炉.gameObject.activeSelf) 炉.gameObject.SetActive(true);

        // Owner, slot and count are set again on every sync, because the slots shift when wearers
        // join or leave.
        炉.设置归属(角色, suit, 序号, 总数);
        摆放炼丹炉(炉.transform, 序号, 总数);
    }

    private static void 摆放炼丹炉(Transform 炉, int 序号, int 总数)
    {
        if (炉 == null || 层级.Instance == null) return;

        float 缩放 = 获取场景缩放();

        Transform 父层 = 炼丹炉父层();
        if (父层 != null && 炉.parent != 父层)
        {
            炉.SetParent(父层, true);
        }

        // Example: scene scale 1.25 gives a base scale of 1.0.
        Vector3 基准缩放 = Vector3.one * (0.8f * 缩放);
        炉.localScale = 基准缩放;

        // Scale is set first because the ground lift in 计算炉父层坐标 reads localScale.y.
        炉.localPosition = 计算炉父层坐标(炉, 缩放, 序号, 总数);

        var 交互 = 炉.GetComponent<炼丹炉交互>();
        if (交互 != null)
        {
            交互.设置基础缩放(基准缩放);
        }

        应用炼丹炉排序(炉);

        var col = 炉.GetComponent<BoxCollider2D>();
        if (col != null)
        {
            col.enabled = true;
            col.isTrigger = true;
            col.size = new Vector2(0.7f, 0.9f);
            // Layers whose names are missing return -1 and are left out of the mask; for example
            // Monster at 8 and Player at 9 give mask 0x300.
            int mask = 0;
            int idx1 = LayerMask.NameToLayer("Monster");
            int idx2 = LayerMask.NameToLayer("Player");
            if (idx1 >= 0) mask |= (1 << idx1);
            if (idx2 >= 0) mask |= (1 << idx2);
            col.excludeLayers = mask;
        }
    }

    private static Transform 炼丹炉父层()
    {
        if (层级.Instance == null) return null;
        // Uses the pet layer when there is no scene layer.
        return 层级.Instance.场景层 != null ? 层级.Instance.场景层 : 层级.Instance.宠物层;
    }

    public static int 计算炼丹炉排序()
    {
        // Unscaled time, so pausing or a time scale of 0 still lets the one-second cache expire.
        if (Time.unscaledTime < 下次刷新排序时间)
            return 缓存排序;

        int 最大场景排序 = 0;
        Transform 活动场景节点 = 找当前活动场景节点();
        if (活动场景节点 != null)
        {
            foreach (SpriteRenderer sr in 活动场景节点.GetComponentsInChildren<SpriteRenderer>(false))
            {
                if (sr == null || !sr.enabled) continue;
                // Furnaces are skipped, or their own order would push the maximum up by one on
                // every refresh.
                if (是炼丹炉对象(sr.transform)) continue;
                if (sr.sortingOrder > 最大场景排序)
                    最大场景排序 = sr.sortingOrder;
            }
        }

        // One above the highest scene sprite, kept in 2..11; for example, a maximum of 4 gives 5,
        // 20 gives 11, and an empty scene gives 2.
        缓存排序 = Mathf.Clamp(最大场景排序 + 1, 2, 11);
        下次刷新排序时间 = Time.unscaledTime + 1f;
        return 缓存排序;
    }

    private static Transform 找当前活动场景节点()
    {
        Transform root = 层级.Instance != null ? 层级.Instance.场景层 : null;
        if (root == null) return null;
        for (int i = 0; i < root.childCount; i++)
        {
            Transform child = root.GetChild(i);
            if (child == null) continue;
            // Returns the first active child of the scene layer that is not a furnace; inactive
            // children are treated as unloaded scenes.
            if (!child.gameObject.activeInHierarchy) continue;
            if (是炼丹炉对象(child)) continue;
            return child;
        }
        return null;
    }

    public static void 应用炼丹炉排序(Transform 炉)
    {
        if (炉 == null) return;
        SpriteRenderer sr = 炉.GetComponent<SpriteRenderer>();
        if (sr == null) return;
        sr.enabled = true;
        sr.sortingLayerName = "Default";
        sr.sortingOrder = 计算炼丹炉排序();
        if (sr.sharedMaterial != null)
        {
            // Changes the shared material, so every renderer that uses it is affected.
            sr.sharedMaterial.renderQueue = 3000;
        }
        Color c = sr.color; c.a = 1f; sr.color = c;
    }

    private static 炼丹炉交互 查找角色炼丹炉(character 角色)
    {
        // Walks backward so RemoveAt does not skip the next entry.
        for (int i = 场上炉.Count - 1; i >= 0; i--)
        {
            炼丹炉交互 炉 = 场上炉[i];
            if (炉 == null)
            {
                场上炉.RemoveAt(i);
                continue;
            }
            if (炉.归属角色 == 角色) return 炉;
        }
        return null;
    }

    private static void 回收无主炼丹炉(List<character> 有效穿戴者)
    {
        for (int i = 场上炉.Count - 1; i >= 0; i--)
        {
            炼丹炉交互 炉 = 场上炉[i];
            if (炉 == null)
            {
                场上炉.RemoveAt(i);
                continue;
            }
            // A null list removes every furnace.
            if (有效穿戴者 == null || !有效穿戴者.Contains(炉.归属角色))
            {
                场上炉.RemoveAt(i);
                UnityEngine.Object.Destroy(炉.gameObject);
            }
        }
    }

    /// <summary>
    /// Affects only this wearer's furnace; the others stay registered.
    /// </summary>
    private void 回收我的炼丹炉()
    {
        if (我的炼丹炉 == null) return;
        场上炉.Remove(我的炼丹炉);
        if (我的炼丹炉.gameObject != null)
        {
            UnityEngine.Object.Destroy(我的炼丹炉.gameObject);
        }
        我的炼丹炉 = null;
    }

    public static float 获取场景缩放()
    {
        if (层级.Instance != null && 层级.Instance.设置UI != null)
        {
            设置UI 设置脚本 = 层级.Instance.设置UI.GetComponent<设置UI>();
            // A missing settings script or a non-positive scale falls back to 1.
            if (设置脚本 != null && 设置脚本.场景缩放 > 0f)
                return 设置脚本.场景缩放;
        }
        return 1f;
    }

    /// <summary>地图左侧三分之一处世界X（炉排布起点）。</summary>
    public static float 获取地图左三分之一X(float 场景缩放)
    {
        float 地图左边缘 = -7f * 场景缩放;
        float 地图右边缘 = 7f * 场景缩放;
        float 三等分 = (地图右边缘 - 地图左边缘) / 3f;
        // The map spans -7..7 times the scale; at scale 1 this is -7 + 14/3 ≈ -2.333.
        return 地图左边缘 + 三等分;
    }

    /// <summary>多炉水平间隔（世界坐标，已乘场景缩放）。</summary>
    public static float 获取炉X(float 场景缩放, int 序号, int 总数)
    {
        float 起点X = 获取地图左三分之一X(场景缩放);
        if (总数 <= 1) return 起点X;

        float 间距 = 多炉间距 * 场景缩放;
        // Centres the group on the start X; with 3 furnaces the offsets are -0.275, 0 and +0.275
        // times the scale, and with 2 they are ±0.1375.
        return 起点X + (序号 - (总数 - 1) * 0.5f) * 间距;
    }

    private static Vector3 计算炉父层坐标(Transform 炉, float 场景缩放, int 序号, int 总数)
    {
        Transform 父层 = 炼丹炉父层();

        // Used only when no active, living player is found.
        float 脚底Y = -2.7f * 场景缩放;
        float 目标X = 获取炉X(场景缩放, 序号, 总数);

        if (父层 != null && 层级.Instance != null && 层级.Instance.玩家层 != null)
        {
            for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
            {
                Transform 角色 = 层级.Instance.玩家层.GetChild(i);
                if (角色 == null || !角色.gameObject.activeInHierarchy) continue;
                character c = 角色.GetComponent<character>();
                if (c == null || c.状态 == 角色状态.死亡) continue;
                // Every furnace uses the feet height of the first active, living child of the
                // player layer, converted into the parent's local space.
                脚底Y = 父层.InverseTransformPoint(角色.position).y;
                break;
            }
        }

        return new Vector3(目标X, 脚底Y + 获取炉底贴地抬高(炉), 0f);
    }

    /// <summary>炉图底边（按精灵顶点最低点，含透明留白）贴地下移，单位=炉父层局部空间。</summary>
    public static float 获取炉底贴地抬高(Transform 炉)
    {
        if (炉 == null) return 0.38f;

        SpriteRenderer sr = 炉.GetComponent<SpriteRenderer>();
        if (sr == null || sr.sprite == null)
        {
            return 0.38f * Mathf.Abs(炉.localScale.y);
        }

        // Starts from the bottom of the sprite bounds, then moves up to the lowest mesh vertex
        // when that sits higher.
        float 图底 = -sr.sprite.bounds.extents.y;
        Vector2[] verts = sr.sprite.vertices;
        if (verts != null && verts.Length > 0)
        {
            float 顶点图底 = float.MaxValue;
            for (int i = 0; i < verts.Length; i++)
            {
                if (verts[i].y < 顶点图底) 顶点图底 = verts[i].y;
            }
            if (顶点图底 > 图底) 图底 = 顶点图底;
        }

        // Example: bounds bottom -0.5, lowest vertex -0.42, scale y 0.8 gives (0.42 - 0.01) × 0.8
        // = 0.328.
        return (-图底 - 0.01f) * Mathf.Abs(炉.localScale.y);
    }

    public static void 清理炼丹炉()
    {
        for (int i = 场上炉.Count - 1; i >= 0; i--)
        {
            炼丹炉交互 炉 = 场上炉[i];
            if (炉 != null && 炉.gameObject != null)
            {
                Destroy(炉.gameObject);
            }
        }
        // Cleared after the destroys, because Destroy takes effect only at the end of the frame.
        场上炉.Clear();
        本帧已同步 = -1;
    }

    public static bool 是炼丹炉对象(Transform t)
    {
        return t != null && (t.name == 炼丹炉对象名 || t.name.StartsWith(炼丹炉对象名));
    }

    protected override void OnDestroy()
    {
        回收我的炼丹炉();
        base.OnDestroy();
    }

    /// <summary>返回当前任意存活穿戴者的炼丹师套装（用于火球倍率/缩放等中性查询）。</summary>
    public static 炼丹师套装 获取队伍炼丹师套装(character 任意玩家)
    {
        if (层级.Instance == null || 层级.Instance.玩家层 == null) return null;

        炼丹师套装 优先 = null;
        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            character c = 层级.Instance.玩家层.GetChild(i)?.GetComponent<character>();
            if (c == null || c.状态 == 角色状态.死亡) continue;
            炼丹师套装 s = c.套装层 != null ? c.套装层.炼丹师 : null;
            if (s == null || s.套装件数 <= 0) continue;
            // The highest piece count wins; on a tie, the earlier child in the player layer is
            // kept.
            if (优先 == null || s.套装件数 > 优先.套装件数)
                优先 = s;
        }

        return 优先;
    }
}
