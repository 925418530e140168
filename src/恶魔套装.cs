/*
 * Runs a timed cycle for the set owner. After a cooldown (120 s, or 90 s with four or more
 * pieces), Update switches on a 30-second active state and then switches it off and schedules the
 * next one. While the state is active, the public query methods report a damage multiplier and
 * true-damage, no-crit and control-immunity flags, each gated by piece count, and 技能释放时触发 heals
 * 15% of max HP per call. Entering the state builds a follower effect container (prefab particles,
 * a pulsing halo and four orbiting smoke sprites made from procedurally generated textures cached
 * in statics). With three or more pieces, entering also strips control buffs from the owner.
 * Exiting, disabling or destroying the component removes the effect.
 */
using System;
using UnityEngine;

public class 恶魔套装 : 套装效果
{

    [UnityEngine.SerializeField]
    private GameObject 恶魔粒子预制体;

    [NonSerialized]
    public bool 恶魔状态 = false;
    /// <summary>
    /// Absolute Time.time at which the active state ends; it is read only while 恶魔状态 is true.
    /// </summary>
    [NonSerialized]
    public float 恶魔状态结束时间 = 0f;
    /// <summary>
    /// Absolute Time.time of the next entry, set in Start and again on every exit.
    /// </summary>
    [NonSerialized]
    public float 下次恶魔状态时间 = 0f;

    private const float 基础冷却 = 120f;

    private const float 恶魔持续时间 = 30f;

    private const float 技能回复比例 = 0.15f;

    /// <summary>
    /// Fallback Resources path, loaded lazily by 获取恶魔粒子预制体 when the serialized prefab is
    /// unassigned.
    /// </summary>
    private const string 恶魔粒子路径 = "SetVFX/套装_恶魔_状态特效";

    private GameObject 恶魔特效;

    /// <summary>
    /// These caches are static, so the textures are generated once and shared by every instance of
    /// this set.
    /// </summary>
    private static Sprite 缓存圆形精灵;
    private static Texture2D 缓存圆形纹理;

    private static Sprite 缓存烟雾精灵;
    private static Texture2D 缓存烟雾纹理;

    void Start()
    {

        // The first entry waits one full cooldown, using the piece count at Start; for example,
        // with four pieces it fires at Time.time + 90.
        下次恶魔状态时间 = Time.time + 获取冷却时间();
    }

    void Update()
    {
        // Because the timers are absolute times, a skipped frame does not delay anything: once an
        // owner and a piece are present, an overdue entry fires immediately.
        if (释放人 == null || 套装件数 < 1)
        {
            return;
        }

        if (!恶魔状态 && Time.time >= 下次恶魔状态时间)
        {
            进入恶魔状态();
        }

        if (恶魔状态 && Time.time >= 恶魔状态结束时间)
        {
            退出恶魔状态();
        }
    }

    private float 获取冷却时间()
    {
        // Only the four-piece tier shortens the cooldown. The wait is counted from exit, so the
        // full cycle is 30 s active + 90 s idle, versus 30 + 120 below four pieces.
        if (套装件数 >= 4)
        {
            return 90f;
        }
        return 基础冷却;
    }

    private void 进入恶魔状态()
    {
        恶魔状态 = true;
        恶魔状态结束时间 = Time.time + 恶魔持续时间;

        创建恶魔特效();

        // The cleanse runs once on entry. Control effects that arrive later are handled only
        // through 是否控制免疫.
        if (套装件数 >= 3 && 释放人 != null)
        {
            清除当前控制效果();
        }
    }

    private void 退出恶魔状态()
    {
        恶魔状态 = false;
        // The cooldown is recomputed here, so a piece-count change during the active state affects
        // the next wait.
        下次恶魔状态时间 = Time.time + 获取冷却时间();

        移除恶魔特效();
    }

    public void 技能释放时触发()
    {
        if (!恶魔状态 || 释放人 == null)
        {
            return;
        }

        // Example: with true_maxHP 1000 the heal is 150, and Min clamps the result so HP never
        // exceeds the maximum.
        long 回复量 = character.安全四舍五入到Long(释放人.true_maxHP * 技能回复比例);
        释放人.true_hp = System.Math.Min(释放人.true_hp + 回复量, 释放人.true_maxHP);
    }

    public float 获取伤害修正()
    {
        if (!恶魔状态) return 1f;

        // Only five or more pieces change the multiplier; an active state with fewer pieces still
        // returns 1.
        if (套装件数 >= 5)
        {
            return 0.55f;
        }

        return 1f;
    }

    /// <summary>
    /// This flag and 是否禁止暴击 share the same five-piece gate, so they are always true or false
    /// together.
    /// </summary>
    public bool 是否真实伤害()
    {
        return 恶魔状态 && 套装件数 >= 5;
    }

    public bool 是否禁止暴击()
    {
        return 恶魔状态 && 套装件数 >= 5;
    }

    public bool 是否控制免疫()
    {
        return 恶魔状态 && 套装件数 >= 3;
    }

    private void 创建恶魔特效()
    {
        // The old container is cleared first, so re-entering never leaves two effect containers on
        // the owner.
        移除恶魔特效();
        if (释放人 == null) return;

        // 跟随释放人的统一特效容器；特效屏蔽时为 null
        恶魔特效 = AffixVFXHelper.创建统一特效容器("恶魔状态特效", 释放人.transform.position, 释放人.transform);
        // Returning here keeps the halo and smoke from being built without a parent.
        if (恶魔特效 == null) return;

        GameObject 粒子预制体 = 获取恶魔粒子预制体();
        if (粒子预制体 != null)
        {
            // worldPositionStays false places the prefab at the container's local origin, which
            // follows the owner.
            Instantiate(粒子预制体, 恶魔特效.transform, false);
        }

        // 暗红光环，脉冲缩放
        GameObject 光环 = new GameObject("恶魔光环");
        光环.transform.SetParent(恶魔特效.transform, false);
        SpriteRenderer 光环渲染 = 光环.AddComponent<SpriteRenderer>();
        光环渲染.sprite = 创建圆形精灵();
        光环渲染.color = new Color(0.7f, 0f, 0.05f, 0.2f);
        光环渲染.sortingOrder = 9;
        // 恶魔光环脉冲 looks up the SpriteRenderer in its Start, so the renderer must already exist when
        // it is added.
        光环.AddComponent<恶魔光环脉冲>();

        // 黑烟：四团环绕
        for (int i = 0; i < 4; i++)
        {
            GameObject 烟雾 = new GameObject("恶魔烟雾");
            烟雾.transform.SetParent(恶魔特效.transform, false);
            烟雾.transform.localScale = Vector3.one * 0.8f;
            SpriteRenderer sr = 烟雾.AddComponent<SpriteRenderer>();
            sr.sprite = 创建烟雾精灵();
            sr.color = new Color(0.18f, 0f, 0.05f, 0.6f);
            sr.sortingOrder = 10;
            // The four smokes start at 0, 90, 180 and 270 degrees, orbit at radius 0.3 and turn at
            // 60 degrees per second.
            烟雾.AddComponent<恶魔烟雾环绕>().初始化(90f * i, 0.3f, 60f);
        }
    }

    void OnDisable()
    {
        // Disabling during the active state ends it and restarts the cooldown from the moment of
        // disabling.
        if (恶魔状态)
        {
            退出恶魔状态();
        }
        StopAllCoroutines();
    }

    void OnDestroy()
    {
        移除恶魔特效();
        StopAllCoroutines();
    }

    private void 移除恶魔特效()
    {
        if (恶魔特效 != null)
        {
            UnityEngine.Object.Destroy(恶魔特效);
            恶魔特效 = null;
        }
    }

    private Sprite 创建圆形精灵()
    {
        if (缓存圆形精灵 != null) return 缓存圆形精灵;

        int 尺寸 = 32;
        Texture2D 纹理 = new Texture2D(尺寸, 尺寸, TextureFormat.RGBA32, false);
        Color[] 像素 = new Color[尺寸 * 尺寸];
        Vector2 中心 = new Vector2(尺寸 / 2f, 尺寸 / 2f);
        float 半径 = 尺寸 / 2f;

        for (int y = 0; y < 尺寸; y++)
        {
            for (int x = 0; x < 尺寸; x++)
            {
                float 距离 = Vector2.Distance(new Vector2(x, y), 中心);
                // Alpha falls off linearly from the centre (16,16) with radius 16. A pixel 8 units
                // away gets alpha 0.5, and the corners clamp to 0.
                float 透明度 = Mathf.Clamp01(1f - (距离 / 半径));
                像素[y * 尺寸 + x] = new Color(1f, 1f, 1f, 透明度);
            }
        }

        纹理.SetPixels(像素);
        纹理.Apply();
        纹理.wrapMode = TextureWrapMode.Clamp;
        纹理.filterMode = FilterMode.Bilinear;

        缓存圆形纹理 = 纹理;
        // The pivot is the centre. At Unity's default 100 pixels per unit, the sprite is 0.32
        // world units wide before scaling.
        缓存圆形精灵 = Sprite.Create(纹理, new Rect(0, 0, 尺寸, 尺寸), new Vector2(0.5f, 0.5f));
        return 缓存圆形精灵;
    }

    private GameObject 获取恶魔粒子预制体()
    {
        if (恶魔粒子预制体 != null)
        {
            return 恶魔粒子预制体;
        }

        // The loaded prefab is stored in the serialized field, so later calls skip Resources.Load.
        // If the load returns null, the next call tries again.
        恶魔粒子预制体 = Resources.Load<GameObject>(恶魔粒子路径);
        return 恶魔粒子预制体;
    }

    private void 清除当前控制效果()
    {
        if (释放人 == null || 释放人.debuff == null)
        {
            return;
        }

        // The loop walks children from the last index down. Destroy takes effect at the end of the
        // frame, so every child is visited.
        for (int i = 释放人.debuff.childCount - 1; i >= 0; i--)
        {
            Transform child = 释放人.debuff.GetChild(i);
            Buff 状态 = child != null ? child.GetComponent<Buff>() : null;
            if (状态 == null)
            {
                continue;
            }

            if (是控制类型Buff(状态))
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }
    }

    private bool 是控制类型Buff(Buff 状态)
    {
        if (状态 == null)
        {
            return false;
        }

        // A buff counts as control if it matches any of the three listed 类型 values or either of
        // the two 形式 values.
        return 状态.类型 == Buff.buff类型.眩晕 ||
            状态.类型 == Buff.buff类型.冻结 ||
            状态.类型 == Buff.buff类型.减速 ||
            状态.形式 == Buff.生效形式.停止行为 ||
            状态.形式 == Buff.生效形式.减速;
    }

    private Sprite 创建烟雾精灵()
    {
        if (缓存烟雾精灵 != null) return 缓存烟雾精灵;

        int 尺寸 = 24;
        Texture2D 纹理 = new Texture2D(尺寸, 尺寸, TextureFormat.RGBA32, false);
        Color[] 像素 = new Color[尺寸 * 尺寸];
        Vector2 中心 = new Vector2(尺寸 / 2f, 尺寸 / 2f);

        for (int y = 0; y < 尺寸; y++)
        {
            for (int x = 0; x < 尺寸; x++)
            {
                float 距离 = Vector2.Distance(new Vector2(x, y), 中心);
                // Perlin noise sampled at 0.2 per pixel breaks the radial falloff (radius 12) into
                // uneven patches.
                float 噪点 = Mathf.PerlinNoise(x * 0.2f, y * 0.2f);
                float 透明度 = Mathf.Clamp01((1f - 距离 / (尺寸 / 2f)) * 噪点);
                像素[y * 尺寸 + x] = new Color(1f, 1f, 1f, 透明度);
            }
        }

        纹理.SetPixels(像素);
        纹理.Apply();
        纹理.wrapMode = TextureWrapMode.Clamp;
        纹理.filterMode = FilterMode.Bilinear;

        缓存烟雾纹理 = 纹理;
        缓存烟雾精灵 = Sprite.Create(纹理, new Rect(0, 0, 尺寸, 尺寸), new Vector2(0.5f, 0.5f));
        return 缓存烟雾精灵;
    }

    public override void 主描述刷新()
    {
        string 描述 = I2.Loc.LocalizationManager.GetTranslation("套装_恶魔_基础");
        // The placeholders receive the literal 2, the 30-second duration and 15 (0.15 × 100).
        主描述 = string.Format(描述 ?? string.Empty, 2f, 恶魔持续时间, 技能回复比例 * 100f);
    }

    public override void 三件效果()
    {
        string 描述 = I2.Loc.LocalizationManager.GetTranslation("套装_恶魔_3件");
        三件描述 = 描述 ?? string.Empty;
    }

    public override void 四件效果()
    {
        string 描述 = I2.Loc.LocalizationManager.GetTranslation("套装_恶魔_4件");
        // The 30 here and the 45 below are literals, so changing the constants does not update the
        // text.
        四件描述 = string.Format(描述 ?? string.Empty, 30);
    }

    public override void 五件效果()
    {
        string 描述 = I2.Loc.LocalizationManager.GetTranslation("套装_恶魔_5件");
        五件描述 = string.Format(描述 ?? string.Empty, 45);
    }
}

/// <summary>
/// Moves its object around the parent origin. The angle advances 速度 degrees per second on a circle
/// of radius 半径, with a vertical bob of ±0.1 and a spin of 30 degrees per second about Z.
/// </summary>
public class 恶魔烟雾环绕 : MonoBehaviour
{
    private float 角度 = 0f;
    private float 半径 = 0f;
    private float 速度 = 0f;

    /// <summary>
    /// Must be called right after AddComponent; without it every field stays 0 and the object sits
    /// still at the origin.
    /// </summary>
    public void 初始化(float 初始角度, float 环绕半径, float 旋转速度)
    {
        角度 = 初始角度;
        半径 = 环绕半径;
        速度 = 旋转速度;
    }

    void Update()
    {
        角度 += 速度 * Time.deltaTime;

        float 弧度 = 角度 * Mathf.Deg2Rad;
        // The bob uses Time.time rather than the orbit angle, so all smokes bob in phase.
        float 摆动 = Mathf.Sin(Time.time * 2f) * 0.1f;

        transform.localPosition = new Vector3(
            Mathf.Cos(弧度) * 半径,
            Mathf.Sin(弧度) * 半径 + 摆动,
            0f
        );

        transform.Rotate(0, 0, 30f * Time.deltaTime);
    }
}

/// <summary>
/// Pulses its object's scale and its SpriteRenderer alpha on the same sine wave.
/// </summary>
public class 恶魔光环脉冲 : MonoBehaviour
{
    private SpriteRenderer sr;
    private float 时间 = 0f;

    void Start()
    {
        sr = GetComponent<SpriteRenderer>();
    }

    void Update()
    {
        时间 += Time.deltaTime * 2f;
        // The phase advances at 2 radians per second, so scale swings between 0.85 and 1.15 with a
        // period of π (about 3.14) seconds.
        float 缩放 = 1f + Mathf.Sin(时间) * 0.15f;
        transform.localScale = Vector3.one * 缩放;

        if (sr != null)
        {
            Color 颜色 = sr.color;
            // This overwrites the 0.2 alpha set at creation, oscillating between 0.1 and 0.3.
            颜色.a = 0.2f + Mathf.Sin(时间) * 0.1f;
            sr.color = 颜色;
        }
    }
}
