/*
 * Leaves fading sprite copies behind a moving object. 播放 resolves its arguments against the
 * inspector defaults and restarts one coroutine that spawns a ghost frame per interval until the
 * duration ends. Each frame copies up to three current sprite renderers under a new root and hands
 * it to 残影淡出, which fades it out and destroys it. A static counter shared by all instances caps
 * live ghost frames: 生成一帧残影 raises it and 残影淡出 lowers it through 减少残影计数.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class 位移残影效果 : MonoBehaviour
{
    [Header("默认参数")]
    public float 默认持续时间 = 0.3f;
    public float 默认生成间隔 = 0.04f;
    public float 默认残影存活时间 = 0.2f;
    [Range(0f, 1f)]
    public float 默认透明度 = 0.45f;

    [Header("性能优化")]
    public int 最大残影数量 = 8;

    readonly List<SpriteRenderer> 缓存渲染器 = new List<SpriteRenderer>();
    
    // 残影对象池
    private static readonly Queue<GameObject> 残影对象池 = new Queue<GameObject>();
    /// <summary>
    /// Shared across every instance, while the cap it is compared with is each instance's own
    /// 最大残影数量.
    /// </summary>
    private static int 当前残影数量 = 0;

    private Coroutine 播放协程;

    /// <summary>
    /// Zero or negative arguments fall back to the defaults, except 透明度, where zero is accepted and
    /// values above 1 are clamped.
    /// </summary>
    public void 播放(float 持续时间 = -1f, float 生成间隔 = -1f, float 残影存活时间 = -1f, float 透明度 = -1f)
    {
        float 本次持续时间 = 持续时间 > 0f ? 持续时间 : 默认持续时间;
        float 本次生成间隔 = 生成间隔 > 0f ? 生成间隔 : 默认生成间隔;
        float 本次残影存活时间 = 残影存活时间 > 0f ? 残影存活时间 : 默认残影存活时间;
        float 本次透明度 = 透明度 >= 0f ? Mathf.Clamp01(透明度) : 默认透明度;

        // A new call cuts off the previous run, so one play coroutine runs at a time per
        // component.
        if (播放协程 != null)
        {
            StopCoroutine(播放协程);
        }

        播放协程 = StartCoroutine(播放残影(本次持续时间, 本次生成间隔, 本次残影存活时间, 本次透明度));
    }

    private IEnumerator 播放残影(float 持续时间, float 生成间隔, float 残影存活时间, float 透明度)
    {
        float 结束时间 = Time.time + Mathf.Max(0.02f, 持续时间);
        float 间隔 = Mathf.Max(0.01f, 生成间隔);

        // The first frame spawns at once; with the defaults (0.3 s, 0.04 s) spawns land near 0,
        // 0.04 … 0.28 s, about eight frames.
        while (Time.time < 结束时间)
        {
            生成一帧残影(残影存活时间, 透明度);
            yield return new WaitForSeconds(间隔);
        }

        播放协程 = null;
    }

    private void 收集渲染器()
    {
        缓存渲染器.Clear();

        // Prefers the character's 精灵表, filling it through 获取精灵表 when empty; disabled or
        // sprite-less renderers are left out.
        character 角色组件 = GetComponent<character>();
        if (角色组件 != null)
        {
            if (角色组件.精灵表 == null)
            {
                角色组件.精灵表 = new List<SpriteRenderer>();
            }

            if (角色组件.精灵表.Count == 0)
            {
                角色组件.获取精灵表();
            }

            if (角色组件.精灵表.Count > 0)
            {
                for (int i = 0; i < 角色组件.精灵表.Count; i++)
                {
                    SpriteRenderer 渲染器 = 角色组件.精灵表[i];
                    if (渲染器 == null || !渲染器.enabled || 渲染器.sprite == null)
                    {
                        continue;
                    }

                    缓存渲染器.Add(渲染器);
                }
            }
        }

        if (缓存渲染器.Count == 0)
        {
            SpriteRenderer[] 子渲染器 = GetComponentsInChildren<SpriteRenderer>();
            for (int i = 0; i < 子渲染器.Length; i++)
            {
                SpriteRenderer 渲染器 = 子渲染器[i];
                if (渲染器 == null || !渲染器.enabled || 渲染器.sprite == null)
                {
                    continue;
                }

                缓存渲染器.Add(渲染器);
            }
        }
    }

    private void 生成一帧残影(float 残影存活时间, float 透明度)
    {
        // 性能优化：限制最大残影数量
        if (当前残影数量 >= 最大残影数量)
        {
            return;  // 达到限制，跳过本帧生成
        }

        收集渲染器();
        if (缓存渲染器.Count == 0)
        {
            return;
        }

        // 性能优化：每帧残影最多复制3个渲染器
        int 最大组件数 = Mathf.Min(缓存渲染器.Count, 3);

        GameObject 残影根物体 = new GameObject("位移残影帧");
        // 【特效屏蔽】残影本身属于特效，标记为特效根，避免被当作角色本体再次复刻。
        特效屏蔽工具.标记为特效根(残影根物体);
        int 实际生成数 = 0;

        for (int i = 0; i < 最大组件数; i++)
        {
            SpriteRenderer 原渲染器 = 缓存渲染器[i];
            if (原渲染器 == null || 原渲染器.sprite == null || !原渲染器.enabled)
            {
                continue;
            }

            GameObject 残影对象 = new GameObject("残影");
            残影对象.transform.SetParent(残影根物体.transform, false);
            // The new root sits at the origin with unit scale, so world position and rotation are
            // set directly and lossyScale serves as localScale to match the source's world size.
            残影对象.transform.position = 原渲染器.transform.position;
            残影对象.transform.rotation = 原渲染器.transform.rotation;
            残影对象.transform.localScale = 原渲染器.transform.lossyScale;

            SpriteRenderer 新渲染器 = 残影对象.AddComponent<SpriteRenderer>();
            新渲染器.sprite = 原渲染器.sprite;
            新渲染器.sharedMaterial = 原渲染器.sharedMaterial;
            新渲染器.sortingLayerID = 原渲染器.sortingLayerID;
            新渲染器.sortingOrder = 原渲染器.sortingOrder - 1;
            新渲染器.flipX = 原渲染器.flipX;
            新渲染器.flipY = 原渲染器.flipY;

            Color 原颜色 = 原渲染器.color;
            // Alpha is scaled, not replaced: an opaque sprite at 0.45 gives 0.45, one already at
            // 0.5 gives 0.225.
            新渲染器.color = new Color(原颜色.r, 原颜色.g, 原颜色.b, Mathf.Clamp01(原颜色.a * 透明度));

            实际生成数++;
        }

        // Nothing copied means no counter increase, so the empty root is removed here rather than
        // by 残影淡出.
        if (实际生成数 == 0)
        {
            Destroy(残影根物体);
            return;
        }

        // 增加残影计数，由残影淡出脚本在销毁前减少
        当前残影数量++;

        残影淡出 淡出组件 = 残影根物体.AddComponent<残影淡出>();
        淡出组件.初始化(Mathf.Max(0.05f, 残影存活时间));
    }

    /// <summary>
    /// 由残影淡出脚本在销毁前调用，减少计数
    /// </summary>
    public static void 减少残影计数()
    {
        当前残影数量 = Mathf.Max(0, 当前残影数量 - 1);
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
        播放协程 = null;
        缓存渲染器?.Clear();
    }
}

public class 残影淡出 : MonoBehaviour
{
    private SpriteRenderer[] 渲染器;
    private Color[] 初始颜色;
    private float 存活时间 = 0.15f;

    public void 初始化(float 时间)
    {
        存活时间 = Mathf.Max(0.05f, 时间);
        渲染器 = GetComponentsInChildren<SpriteRenderer>();
        初始颜色 = new Color[渲染器.Length];

        for (int i = 0; i < 渲染器.Length; i++)
        {
            初始颜色[i] = 渲染器[i].color;
        }

        StartCoroutine(淡出协程());
    }

    private IEnumerator 淡出协程()
    {
        float 已经过时间 = 0f;
        while (已经过时间 < 存活时间)
        {
            已经过时间 += Time.deltaTime;
            // With 存活时间 0.2 s and 0.1 s counted, 比例 is 0.5 and a copy that started at 0.45 alpha
            // shows 0.225.
            float 比例 = Mathf.Clamp01(已经过时间 / 存活时间);

            for (int i = 0; i < 渲染器.Length; i++)
            {
                if (渲染器[i] == null)
                {
                    continue;
                }

                Color 颜色 = 初始颜色[i];
                颜色.a *= 1f - 比例;
                渲染器[i].color = 颜色;
            }

            yield return null;
            yield return null;
        }

        // 性能优化：销毁前减少残影计数
        位移残影效果.减少残影计数();
        Destroy(gameObject);
    }
}
