/*
 * Plays short combat effects as DOTween sequences on generated sprite objects, and keeps a
 * frame-animated sheep attached to characters. Sprites are loaded from Resources on first use and
 * cached in static fields; a failed load leaves the field null, so the next call tries again. The
 * hammer and tower containers are created under AffixVFXHelper.获取统一特效层() and destroy themselves
 * when their sequence completes. Sheep objects are tracked in _活跃绵羊 by the character's instance
 * ID, and DLC绵羊帧动画 advances their frames each LateUpdate and removes the sheep when its target
 * ends.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// DLC词条特效辅助：雷神之锤、玲珑宝塔、变形术（绵羊）等词条的视觉效果，
/// 由 DOTween 驱动，落在各个实际目标上。
/// </summary>
public static class DLC词条特效辅助
{
    private const string 雷神之锤资源 = "DLC词条特效/雷神之锤";
    private const string 玲珑宝塔资源 = "DLC词条特效/玲珑宝塔";

    /// <summary>
    /// Null until a load succeeds, so each call retries loading while the resource is missing.
    /// </summary>
    private static Sprite _锤Sprite;
    private static Sprite _塔Sprite;

    // === 变形术（羊）帧动画资源 ===
    private const string 羊idle资源 = "DLC词条特效/羊idle";
    private const string 羊walking资源 = "DLC词条特效/羊walking";
    private static Sprite[] _羊idle帧;
    private static Sprite[] _羊walking帧;

    /// <summary>
    /// Maps a character's GetInstanceID() to the sheep object on it; mounting removes any existing
    /// entry first, so there is at most one sheep per character.
    /// </summary>
    private static readonly Dictionary<int, GameObject> _活跃绵羊 = new Dictionary<int, GameObject>();

    /// <summary>优先取资源路径下的第一张切片；没有则直接按路径加载单张精灵。</summary>
    private static Sprite 加载精灵(string 资源路径)
    {
        Sprite[] 帧 = Resources.LoadAll<Sprite>(资源路径);
        if (帧 == null || 帧.Length == 0)
        {
            // May also return null; 播放雷神之锤特效 and 播放镇压特效 then return without showing their sprite.
            return Resources.Load<Sprite>(资源路径);
        }
        return 帧[0];
    }

    /// <summary>加载帧动画序列（按名字前缀过滤并自然排序）。</summary>
    private static Sprite[] 加载帧序列(string 资源路径, string 帧名前缀)
    {
        Sprite[] 全部 = Resources.LoadAll<Sprite>(资源路径);
        // Returns null rather than an empty array when nothing is found, so callers check for both
        // null and length zero.
        if (全部 == null || 全部.Length == 0) return null;
        List<Sprite> 选中 = new List<Sprite>();
        foreach (Sprite s in 全部)
        {
            if (s == null) continue;
            // A null or empty prefix keeps every non-null sprite.
            if (string.IsNullOrEmpty(帧名前缀) || s.name.StartsWith(帧名前缀)) 选中.Add(s);
        }
        if (选中.Count == 0)
        {
            // 退路：直接用目录里全部帧
            foreach (Sprite s in 全部) { if (s != null) 选中.Add(s); }
        }
        // 按文件名中“最后一段整数序号”排序
        选中.Sort((a, b) => 自然序号(a.name).CompareTo(自然序号(b.name)));
        return 选中.Count > 0 ? 选中.ToArray() : null;
    }

    /// <summary>
    /// Reads the integer after the last underscore, so "x_12" gives 12. A name with no underscore
    /// or a non-numeric tail such as "x_a" gives 0 and sorts ahead of frame 1. List.Sort is not
    /// stable, so frames with equal numbers may come out in any order.
    /// </summary>
    private static int 自然序号(string 名)
    {
        int 下划线 = 名.LastIndexOf('_');
        if (下划线 < 0) return 0;
        int n;
        if (int.TryParse(名.Substring(下划线 + 1), out n)) return n;
        return 0;
    }

    // ================================================================
    //  公共接口
    // ================================================================

    public static void 播放雷神之锤特效(Vector3 起点, Vector3 终点)
    {
        if (_锤Sprite == null)
        {
            _锤Sprite = 加载精灵(雷神之锤资源);
        }
        if (_锤Sprite == null) return;

        // A null container means effects are blocked or no effect layer exists; returning here
        // also skips the launch flash at the end of this method.
        GameObject 容器 = 创建实体特效容器(string.Empty, 起点);
        if (容器 == null) return;

        SpriteRenderer 渲染 = 容器.AddComponent<SpriteRenderer>();
        渲染.sprite = _锤Sprite;
        渲染.sortingOrder = 层级.限制战斗特效层级(18);

        float 目标尺寸 = 0.16f;
        容器.transform.localScale = Vector3.one * 目标尺寸;
        // -1080 degrees on z is three full turns in 0.9 s; FastBeyond360 keeps the whole angle
        // instead of taking the shortest path.
        容器.transform.DORotate(new Vector3(0f, 0f, -1080f), 0.9f, RotateMode.FastBeyond360).SetEase(Ease.Linear);

        // SetLink kills the sequence if the container is destroyed first, so its callbacks never
        // run on a destroyed object.
        Sequence 序列 = DOTween.Sequence().SetLink(容器);
        // Goes out with one jump of height 0.28 over 0.38 s. The impact callback fires on landing,
        // then the hammer jumps back over 0.42 s and is destroyed.
        序列.Append(容器.transform.DOJump(终点, 0.28f, 1, 0.38f).SetEase(Ease.OutQuad));
        序列.AppendCallback(() =>
        {
            AffixVFXHelper.播放圆环扩散特效(终点, new Color(0.55f, 0.75f, 1f, 0.95f), new Color(0.25f, 0.45f, 1f, 0f), 0.05f, 0.5f, 0.30f, 19);
            AffixVFXHelper.播放闪光核心特效(终点, new Color(0.85f, 0.95f, 1f, 1f), 0.20f, 0.26f);
            for (int i = 0; i < 5; i++)
            {
                // Places five sparks along the throw direction beyond 终点, at 0.05, 0.11, 0.17,
                // 0.23 and 0.29 units. If 起点 equals 终点, the normalized direction is zero and all
                // five sit on 终点.
                AffixVFXHelper.播放上浮光点特效(终点 + (终点 - 起点).normalized * (0.05f + i * 0.06f), new Color(0.6f, 0.8f, 1f, 0.9f), 1, 0.30f);
            }
        });
        序列.Append(容器.transform.DOJump(起点, 0.34f, 1, 0.42f).SetEase(Ease.InQuad));
        序列.OnComplete(() =>
        {
            UnityEngine.Object.Destroy(容器);
        });

        // Plays as soon as the throw starts, not when the sequence ends.
        AffixVFXHelper.播放闪光核心特效(起点, new Color(0.7f, 0.85f, 1f, 1f), 0.16f, 0.20f);
    }

    public static void 播放变形术特效(character 目标, character 攻击者)
    {
        if (目标 == null || 目标.transform == null) return;
        Vector3 中心 = 目标.transform.position;

        AffixVFXHelper.播放圆环扩散特效(中心, new Color(1f, 0.92f, 0.97f, 0.95f), new Color(0.9f, 0.6f, 0.85f, 0f), 0.05f, 0.9f, 0.45f, 20);
        AffixVFXHelper.播放圆环扩散特效(中心, new Color(0.85f, 0.65f, 1f, 0.9f), new Color(0.6f, 0.3f, 0.9f, 0f), 0.03f, 0.55f, 0.35f, 21);
        AffixVFXHelper.播放碎片粒子特效(中心, new Color(0.95f, 0.8f, 1f, 1f), 7, 0.6f, 0.5f);
        AffixVFXHelper.播放闪光核心特效(中心, new Color(1f, 0.95f, 1f, 1f), 0.24f, 0.30f);

        挂载绵羊外观(目标, 攻击者);
    }

    /// <summary>挂载绵羊外观（在角色身上挂一只帧动画绵羊）。</summary>
    private static void 挂载绵羊外观(character 目标, character 攻击者)
    {
        if (目标 == null || 目标.transform == null) return;
        int key = 目标.GetInstanceID();
        // Clearing any earlier sheep for this key keeps one sheep per character and leaves no
        // orphaned object in the dictionary.
        移除绵羊外观(key);

        // Both sequences load together. The walking frames may be null, and 初始化 then reuses the
        // idle frames.
        if (_羊idle帧 == null)
        {
            _羊idle帧 = 加载帧序列(DLC词条特效辅助.羊idle资源, "Sheep 1 - idle_");
            _羊walking帧 = 加载帧序列(DLC词条特效辅助.羊walking资源, "Sheep 1 - walking_");
        }
        // With no idle frames, no sheep is created; any old one has already been removed above.
        if (_羊idle帧 == null || _羊idle帧.Length == 0) return;

        GameObject 羊 = new GameObject("_DLC_绵羊外观");
        // Parented with worldPositionStays false and zero local position, so the sheep sits on the
        // character's pivot and follows it. Its 3.2 scale is relative to the character.
        羊.transform.SetParent(目标.transform, false);
        羊.transform.localPosition = Vector3.zero;
        SpriteRenderer sr = 羊.AddComponent<SpriteRenderer>();
        sr.sprite = _羊idle帧[0];
        sr.sortingOrder = 层级.限制战斗特效层级(12);
        羊.transform.localScale = Vector3.one * 3.2f;
        羊.AddComponent<DLC绵羊帧动画>().初始化(_羊idle帧, _羊walking帧, 目标);
        // Recorded only once setup is complete, so a later removal destroys exactly this object.
        _活跃绵羊[key] = 羊;
    }

    public static void 移除绵羊外观(character 目标)
    {
        if (目标 == null)
        {
            return;
        }
        // A null character is ignored; otherwise its sheep is removed by instance ID.
        移除绵羊外观(目标.GetInstanceID());
    }

    private static void 移除绵羊外观(int key)
    {
        GameObject 羊;
        if (_活跃绵羊.TryGetValue(key, out 羊))
        {
            // The Unity null check skips Destroy for an object that is already destroyed, but the
            // stale entry is still removed.
            if (羊 != null) UnityEngine.Object.Destroy(羊);
            _活跃绵羊.Remove(key);
        }
    }
    public static void 播放镇压特效(Vector3 目标位置)
    {
        if (_塔Sprite == null)
        {
            _塔Sprite = 加载精灵(玲珑宝塔资源);
        }
        if (_塔Sprite == null) return;

        AffixVFXHelper.播放光芒放射特效(目标位置, new Color(1f, 0.9f, 0.45f, 1f), 6, 0.5f, 0.35f);

        // The rays above are played before this check, so they still run when the container is
        // null. The tower starts 1.4 units above the target.
        GameObject 容器 = 创建实体特效容器("_DLC_玲珑塔", 目标位置 + new Vector3(0f, 1.4f, 0f));
        if (容器 == null) return;

        SpriteRenderer 渲染 = 容器.AddComponent<SpriteRenderer>();
        渲染.sprite = _塔Sprite;
        渲染.sortingOrder = 层级.限制战斗特效层级(19);
        容器.transform.localScale = Vector3.one * 0.20f;

        Sequence 序列 = DOTween.Sequence().SetLink(容器);
        // The fall target Y is read when the sequence is built. The tower drops 1.15 local units
        // in 0.22 s, squashes to 0.23×0.17, then springs back to 0.20 with OutBack, 0.42 s in all
        // before the impact callback.
        序列.Append(容器.transform.DOLocalMoveY(容器.transform.localPosition.y - 1.15f, 0.22f).SetEase(Ease.InQuad));
        序列.Append(容器.transform.DOScale(new Vector3(0.23f, 0.17f, 0.2f), 0.08f).SetEase(Ease.OutQuad));
        序列.Append(容器.transform.DOScale(new Vector3(0.20f, 0.20f, 0.20f), 0.12f).SetEase(Ease.OutBack));
        序列.AppendCallback(() =>
        {
            Vector3 撞击点 = 目标位置;
            AffixVFXHelper.播放圆环扩散特效(撞击点, new Color(1f, 0.88f, 0.40f, 0.95f), new Color(0.8f, 0.6f, 0.15f, 0f), 0.06f, 1.00f, 0.4f, 20);
            AffixVFXHelper.播放圆环扩散特效(撞击点, new Color(1f, 0.97f, 0.75f, 0.9f), new Color(0.9f, 0.75f, 0.30f, 0f), 0.04f, 0.6f, 0.32f, 21);
            AffixVFXHelper.播放碎片粒子特效(撞击点, new Color(0.85f, 0.72f, 0.50f, 1f), 7, 0.7f, 0.5f);
            AffixVFXHelper.播放光芒放射特效(撞击点, new Color(1f, 0.9f, 0.5f, 1f), 8, 0.6f, 0.45f);
            AffixVFXHelper.播放闪光核心特效(撞击点, new Color(1f, 0.95f, 0.7f, 1f), 0.30f, 0.35f);
        });
        // Holds 0.32 s after impact. Join runs the rise alongside the 0.30 s fade; its Y was read
        // at build time, so the tower ends 0.5 above its start, a 1.65-unit climb from where it
        // landed.
        序列.AppendInterval(0.32f);
        序列.Append(渲染.DOFade(0f, 0.30f).SetEase(Ease.InQuad));
        序列.Join(容器.transform.DOLocalMoveY(容器.transform.localPosition.y + 0.5f, 0.30f).SetEase(Ease.OutQuad));
        序列.OnComplete(() =>
        {
            UnityEngine.Object.Destroy(容器);
        });
    }

    public static void 播放封神榜复活特效(Vector3 位置)
    {
        AffixVFXHelper.播放光芒放射特效(位置, new Color(1f, 0.92f, 0.55f, 1f), 8, 0.55f, 0.40f);
        AffixVFXHelper.播放圆环扩散特效(位置, new Color(1f, 0.9f, 0.5f, 0.95f), new Color(0.9f, 0.7f, 0.2f, 0f), 0.05f, 0.90f, 0.40f, 20);
        AffixVFXHelper.播放圆环扩散特效(位置, new Color(1f, 0.97f, 0.8f, 0.9f), new Color(0.95f, 0.85f, 0.5f, 0f), 0.03f, 0.55f, 0.32f, 21);
        AffixVFXHelper.播放闪光核心特效(位置, new Color(1f, 0.98f, 0.85f, 1f), 0.28f, 0.32f);
        // Seven sparks are stacked upward from 0.1 to 0.58 above 位置, with random horizontal jitter
        // within ±0.18. The last argument grows from 0.5 to 0.74.
        for (int i = 0; i < 7; i++)
        {
            AffixVFXHelper.播放上浮光点特效(位置 + new Vector3(UnityEngine.Random.Range(-0.18f, 0.18f), 0.1f + i * 0.08f, 0f), new Color(1f, 0.93f, 0.6f, 0.95f), 1, 0.5f + i * 0.04f);
        }
    }

    public static void 播放盾反特效(Vector3 位置)
    {
        AffixVFXHelper.播放圆环扩散特效(位置, new Color(1f, 0.9f, 0.55f, 0.95f), new Color(0.95f, 0.85f, 0.6f, 0f), 0.06f, 0.55f, 0.32f, 20);
        AffixVFXHelper.播放圆环扩散特效(位置, new Color(0.95f, 0.97f, 1f, 0.9f), new Color(0.75f, 0.85f, 1f, 0f), 0.03f, 0.35f, 0.24f, 21);
        AffixVFXHelper.播放闪光核心特效(位置, new Color(1f, 0.96f, 0.8f, 1f), 0.20f, 0.26f);
        AffixVFXHelper.播放碎片粒子特效(位置, new Color(1f, 0.9f, 0.6f, 1f), 5, 0.6f, 0.35f);
    }

    public static void 播放八九玄功特效(Vector3 位置)
    {
        AffixVFXHelper.播放圆环扩散特效(位置, new Color(0.6f, 1f, 0.9f, 0.9f), new Color(0.3f, 0.8f, 0.7f, 0f), 0.15f, 0.85f, 0.45f, 20);
        AffixVFXHelper.播放圆环扩散特效(位置, new Color(1f, 0.9f, 0.5f, 0.85f), new Color(0.9f, 0.75f, 0.35f, 0f), 0.05f, 0.50f, 0.32f, 21);
        AffixVFXHelper.播放闪光核心特效(位置, new Color(0.85f, 1f, 0.9f, 1f), 0.24f, 0.3f);
        AffixVFXHelper.播放上浮光点特效(位置, new Color(1f, 0.9f, 0.55f, 0.95f), 3, 0.50f);
    }

    public static void 播放七分熟特效(Vector3 位置)
    {
        AffixVFXHelper.播放圆环扩散特效(位置, new Color(1f, 0.6f, 0.3f, 0.85f), new Color(0.9f, 0.4f, 0.15f, 0f), 0.05f, 0.7f, 0.5f, 18);
        AffixVFXHelper.播放闪光核心特效(位置, new Color(1f, 0.75f, 0.45f, 0.95f), 0.28f, 0.42f);
        AffixVFXHelper.播放上浮光点特效(位置, new Color(1f, 0.72f, 0.4f, 0.95f), 5, 0.6f);
    }

    public static void 播放充电特效(Vector3 位置)
    {
        AffixVFXHelper.播放光芒放射特效(位置, new Color(0.6f, 0.85f, 1f, 0.95f), 3, 0.3f, 0.22f);
        AffixVFXHelper.播放圆环扩散特效(位置, new Color(0.7f, 0.9f, 1f, 0.7f), new Color(0.3f, 0.6f, 1f, 0f), 0.04f, 0.35f, 0.20f, 18);
        AffixVFXHelper.播放闪光核心特效(位置, new Color(0.85f, 0.95f, 1f, 0.9f), 0.13f, 0.2f);
    }

    public static void 播放挖矿特效(Vector3 位置)
    {
        AffixVFXHelper.播放闪光核心特效(位置, new Color(1f, 0.9f, 0.5f, 0.9f), 0.18f, 0.26f);
        AffixVFXHelper.播放碎片粒子特效(位置, new Color(0.75f, 0.6f, 0.4f, 1f), 6, 0.55f, 0.40f);
        AffixVFXHelper.播放光芒放射特效(位置, new Color(0.9f, 0.75f, 0.45f, 0.9f), 4, 0.28f, 0.26f);
    }

    private static GameObject 创建实体特效容器(string 名称, Vector3 世界位置)
    {
        // Callers treat null as "skip the sprite part of the effect".
        if (设置UI.特效已屏蔽) return null;

        Transform 根 = AffixVFXHelper.获取统一特效层();
        if (根 == null) return null;

        GameObject 容器 = new GameObject(名称);
        容器.transform.SetParent(根, false);
        // The world position is set after parenting, so the container lands at 世界位置 whatever the
        // layer's transform.
        容器.transform.position = 世界位置;
        return 容器;
    }
}

/// <summary>绵羊帧动画驱动：idle / walking 两套序列，按是否移动切换 + 循环播放。</summary>
public class DLC绵羊帧动画 : MonoBehaviour
{
    private Sprite[] idle帧;
    private Sprite[] walking帧;
    private SpriteRenderer sr;
    private character 目标;
    private Vector3 上次位置;
    private float 计时;
    /// <summary>
    /// 0.14 s per frame is about 7 frames a second.
    /// </summary>
    private const float 帧间隔 = 0.14f;

    public void 初始化(Sprite[] idle, Sprite[] walking, character 跟随目标)
    {
        idle帧 = idle;
        // Falls back to idle, so the walking branch has frames whenever idle does.
        walking帧 = (walking != null && walking.Length > 0) ? walking : idle;
        sr = GetComponent<SpriteRenderer>();
        目标 = 跟随目标;
        上次位置 = (目标 != null) ? 目标.transform.position : Vector3.zero;
    }

    void LateUpdate()
    {
        // Stops when the target is gone or its 状态 casts to 0, first calling 移除绵羊外观.
        if (目标 == null || 目标.transform == null || (int)目标.状态 == 0)
        {
            DLC词条特效辅助.移除绵羊外观(目标);
            return;
        }
        Vector3 当前位置 = 目标.transform.position;
        // The threshold is 0.02 units per frame, squared. A 0.03-unit step (0.0009) counts as
        // walking; a 0.01-unit step (0.0001) counts as idle.
        bool 在动 = (当前位置 - 上次位置).sqrMagnitude > 0.0004f;
        上次位置 = 当前位置;

        Sprite[] 帧 = 在动 ? walking帧 : idle帧;
        if (帧 == null || 帧.Length == 0) return;

        计时 += Time.deltaTime;
        if (计时 >= 帧间隔)
        {
            // Resetting to zero rather than subtracting drops any time past 0.14 s.
            计时 = 0f;
            // The next index is the number in the current sprite's name plus one, wrapped by the
            // sequence length. Showing "_3" in a 4-frame sequence gives index 0. Switching
            // sequences continues from that number instead of restarting.
            int 在播 = (sr.sprite != null) ? 自然序号(sr.sprite.name) + 1 : 0;
            sr.sprite = 帧[在播 % 帧.Length];
        }
    }

    private static int 自然序号(string 名)
    {
        int 下划线 = 名.LastIndexOf('_');
        int n;
        // Returns 0 when there is no underscore or the tail is not an integer.
        if (下划线 >= 0 && int.TryParse(名.Substring(下划线 + 1), out n)) return n;
        return 0;
    }
}
