/*
 * Three set-effect classes build localized description text for their base, three-, four- and
 * five-piece tiers by formatting I2 translations with fixed numbers. 血族亲王套装 also runs a timed
 * form. 尝试化身吸血鬼 enters it when it is off cooldown. 更新状态 counts down the 30-second form and then
 * the 60-second cooldown. 获取吸血效果加成 returns a multiplier only while the form is active. Entering
 * the form starts a one-shot burst coroutine and attaches a following aura driven by 血族光环控制, which
 * destroys itself when its own timer runs out.
 */
using UnityEngine;
using I2.Loc;
using System.Collections.Generic;

/// <summary>
/// 火系套装
/// </summary>
public class 纵火者 : 套装效果
{
    public GameObject 烟花子弹预制体;
    /// <summary>
    /// Builds the main description as two lines. The first is the translated trigger text with 5
    /// formatted into it. The second is the damage label followed by the fire-mastery label in red
    /// and the fixed factor 2.5.
    /// </summary>
    public override void 主描述刷新()
    {
        int 沙弹数量 = 5;

        string 上升部分1 = string.Format(LocalizationManager.GetTranslation("套装_纵火者攻击时描述"), 沙弹数量);
        string 第二部分 = LocalizationManager.GetTranslation("通用描述_伤害值");
        string 火焰掌握 = LocalizationManager.GetTranslation("角色面板_火焰掌握");

        // The color tag wraps only the translated label, so the "* 2.5" factor is shown in the
        // default color.
        string 数值_1 = "<color=#FF6266> " + 火焰掌握 + "</color> * 2.5 ";
        主描述 = 上升部分1 + "\n" + 第二部分 + "： " + 数值_1;
    }
    public override void 三件效果()
    {
        string a = LocalizationManager.GetTranslation("通用描述_概率");
        string b = LocalizationManager.GetTranslation("通用描述_数量");

        // Each tier joins the translated chance and count labels with literal values: 10%/2 here,
        // 15%/3 for four pieces and 20%/4 for five pieces.
        三件描述 = a + "：10%," + b + "：2";
    }
    public override void 四件效果()
    {
        string a = LocalizationManager.GetTranslation("通用描述_概率");
        string b = LocalizationManager.GetTranslation("通用描述_数量");

        四件描述 = a + "：15%," + b + "：3";
    }
    public override void 五件效果()
    {
        string a = LocalizationManager.GetTranslation("通用描述_概率");
        string b = LocalizationManager.GetTranslation("通用描述_数量");

        五件描述 = a + "：20%," + b + "：4";

    }
}

public class 蛮王 : 套装效果
{
    public override void 主描述刷新()
    {
        string i1 = "<color=#FF6266>" + LocalizationManager.GetTranslation("BUFF_流血") + "</color>";

        // The template's first placeholder receives 5 and the second receives the bleed name
        // wrapped in a red color tag.
        string 上升部分 = string.Format(LocalizationManager.GetTranslation("套装_蛮王描述"), 5, i1);
        string 第二部分 = LocalizationManager.GetTranslation("通用描述_每秒伤害");
        // The max-HP share is formatted with 10, and any '+' characters in the translated result
        // are removed before display.
        string 数值_1 = string.Format(LocalizationManager.GetTranslation("套装_蛮王_释放者最大生命值"), 10).Replace("+", "");
        string 第三部分 = string.Format(LocalizationManager.GetTranslation("通用描述_持续秒数"), 5);
        主描述 = 上升部分 + "\n" + 第二部分 + "：" + 数值_1 + "，" + 第三部分;
    }
    public override void 三件效果()
    {
        string a = LocalizationManager.GetTranslation("通用描述_概率");
        // Tier text is the chance label plus a duration formatted with 6 seconds. The four- and
        // five-piece versions use 15% with 7 seconds and 20% with 8 seconds.
        string b = string.Format(LocalizationManager.GetTranslation("通用描述_持续秒数"), 6);

        三件描述 = a + "：10%，" + b;
    }
    public override void 四件效果()
    {
        string a = LocalizationManager.GetTranslation("通用描述_概率");
        string b = string.Format(LocalizationManager.GetTranslation("通用描述_持续秒数"), 7);

        四件描述 = a + "：15%，" + b;
    }
    public override void 五件效果()
    {
        string a = LocalizationManager.GetTranslation("通用描述_概率");
        string b = string.Format(LocalizationManager.GetTranslation("通用描述_持续秒数"), 8);

        五件描述 = a + "：20%，" + b;
    }
}

public class 血族亲王套装 : 套装效果
{
    /// <summary>
    /// These are marked NonSerialized, so every new instance starts with the form inactive and both
    /// timers at zero.
    /// </summary>
    [System.NonSerialized] public bool 吸血鬼形态;
    [System.NonSerialized] public float 形态剩余时间;
    [System.NonSerialized] public float 冷却剩余时间;

    private const float 形态持续时间 = 30f;
    private const float 冷却时间 = 60f;

    /// <summary>
    /// Kept so the aura can be destroyed when the form ends, when a new aura replaces it, or when
    /// this component is destroyed.
    /// </summary>
    private GameObject 当前光环实例;

    /// <summary>
    /// Returns a multiplier by piece count, but only while the form is active. With 5 or more
    /// pieces it is 3, with 4 it is 2, with 3 it is 1.5, with 1–2 it is 1, and otherwise 0.
    /// </summary>
    public float 获取吸血效果加成()
    {
        if (!吸血鬼形态) return 0f;

        if (套装件数 >= 5) return 3f;
        if (套装件数 >= 4) return 2f;
        if (套装件数 >= 3) return 1.5f;
        if (套装件数 >= 1) return 1f;
        return 0f;
    }

    /// <summary>
    /// Entry needs at least one piece, no active form, and no cooldown left. On success the form
    /// timer is set to 30 seconds and the aura is spawned. Returns whether the form started.
    /// </summary>
    public bool 尝试化身吸血鬼()
    {
        if (套装件数 < 1)
            return false;
        if (吸血鬼形态)
            return false;
        if (冷却剩余时间 > 0f)
            return false;

        吸血鬼形态 = true;
        形态剩余时间 = 形态持续时间;
        生成吸血鬼光环();
        return true;
    }

    /// <summary>
    /// Advances timers by Time.deltaTime, so it must be called every frame to keep real time. Only
    /// one timer runs at a time: the 60-second cooldown starts when the form expires. The cooldown
    /// may end slightly below zero, which still counts as ready.
    /// </summary>
    public void 更新状态()
    {
        if (吸血鬼形态)
        {
            形态剩余时间 -= Time.deltaTime;
            if (形态剩余时间 <= 0f)
            {
                吸血鬼形态 = false;
                冷却剩余时间 = 冷却时间;
                移除吸血鬼光环();
            }
        }
        else if (冷却剩余时间 > 0f)
        {
            冷却剩余时间 -= Time.deltaTime;
        }
    }

    private void 生成吸血鬼光环()
    {
        // Clearing first guarantees at most one aura per set. Without a 释放人, neither the burst nor
        // the aura is created.
        移除吸血鬼光环();
        if (释放人 == null) return;

        // The burst uses a position snapshot and has no parent, so it stays where the form began
        // while the caster moves.
        StartCoroutine(进入形态闪光(释放人.transform.position));

        // 光环跟随释放人，持续到形态结束；到期由 更新状态 移除
        当前光环实例 = AffixVFXHelper.创建统一特效容器("血族光环", 释放人.transform.position, 释放人.transform);
        if (当前光环实例 == null) return;
        // The controller gets the same 30-second lifetime and destroys itself on expiry. If the
        // aura is still alive when the form ends, 移除吸血鬼光环 destroys it.
        当前光环实例.AddComponent<血族光环控制>().初始化(形态持续时间);
    }

    private void 移除吸血鬼光环()
    {
        // Unity's overloaded null comparison also treats an aura that already destroyed itself as
        // null, so no double destroy is attempted.
        if (当前光环实例 != null)
        {
            Destroy(当前光环实例);
            当前光环实例 = null;
        }
    }

    /// <summary>
    /// 血族闪光特效：红色闪光 + 暗红光环快速扩散 + 血碎片
    /// </summary>
    private System.Collections.IEnumerator 进入形态闪光(Vector3 位置)
    {
        GameObject 容器 = AffixVFXHelper.创建统一特效容器("血族闪光", 位置, null);
        if (容器 == null) yield break;
        // The one-second timed destroy removes the container even if this coroutine stops before
        // its own Destroy after the 0.4-second animation.
        Destroy(容器, 1f);

        // 红色星形闪光
        GameObject 闪光 = BOSS_VFX辅助.创建2D粒子(
            "红色闪光",
            BOSS_VFX辅助.获取星形精灵(),
            new Color(1f, 0.1f, 0.1f, 1f),
            0.25f,
            容器.transform,
            Vector3.zero,
            16
        );

        // 暗红光环
        GameObject 光环 = BOSS_VFX辅助.创建2D粒子(
            "暗红光环",
            BOSS_VFX辅助.获取圆形精灵(),
            new Color(0.8f, 0f, 0f, 0.6f),
            0.08f,
            容器.transform,
            Vector3.zero,
            14
        );

        // 血碎片
        int 碎片数 = 10;
        GameObject[] 碎片 = new GameObject[碎片数];
        Vector2[] 碎片方向 = new Vector2[碎片数];
        SpriteRenderer[] 碎片SR = new SpriteRenderer[碎片数];
        for (int i = 0; i < 碎片数; i++)
        {
            // Ten fragments are spaced 36 degrees apart with ±10 degrees of random jitter. Each
            // angle is converted to a unit direction vector.
            float angle = (360f / 碎片数) * i + UnityEngine.Random.Range(-10f, 10f);
            碎片方向[i] = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad));
            // Each fragment gets a random shade between bright red and dark crimson, all at 0.9
            // alpha.
            Color 碎片颜色 = Color.Lerp(new Color(1f, 0f, 0f, 0.9f), new Color(0.6f, 0f, 0.1f, 0.9f), UnityEngine.Random.value);
            碎片[i] = BOSS_VFX辅助.创建2D粒子(
                "血碎片",
                BOSS_VFX辅助.获取圆形精灵(),
                碎片颜色,
                UnityEngine.Random.Range(0.02f, 0.05f),
                容器.transform,
                Vector3.zero,
                15
            );
            碎片SR[i] = 碎片[i].GetComponent<SpriteRenderer>();
        }

        SpriteRenderer 闪光SR = 闪光.GetComponent<SpriteRenderer>();
        SpriteRenderer 光环SR = 光环.GetComponent<SpriteRenderer>();

        float 时长 = 0.4f;
        // Progress is computed after t is incremented, so the first frame already shows partial
        // progress. The loop ends once t reaches 0.4 seconds.
        float t = 0f;
        while (t < 时长)
        {
            t += Time.deltaTime;
            float progress = t / 时长;

            // 闪光：快速缩小 + 旋转 + 淡出
            闪光.transform.localScale = Vector3.one * Mathf.Lerp(0.25f, 0.04f, progress);
            // Spins at 300 degrees per second while shrinking from 0.25 to 0.04 scale.
            闪光.transform.Rotate(0f, 0f, 300f * Time.deltaTime);
            Color c1 = 闪光SR.color;
            c1.a = 1f - progress;
            闪光SR.color = c1;

            // 光环：快速扩散 + 淡出
            光环.transform.localScale = Vector3.one * Mathf.Lerp(0.08f, 0.45f, progress);
            Color c2 = 光环SR.color;
            c2.a = 0.6f * (1f - progress);
            光环SR.color = c2;

            // 碎片：向外飞散 + 淡出
            float fragSpeed = Mathf.Lerp(2.5f, 0.3f, progress);
            for (int i = 0; i < 碎片数; i++)
            {
                if (碎片[i] == null) continue;
                碎片[i].transform.localPosition += (Vector3)碎片方向[i] * fragSpeed * Time.deltaTime;
                Color c3 = 碎片SR[i].color;
                c3.a = 0.9f * (1f - progress);
                碎片SR[i].color = c3;
            }

            yield return null;
        }

        Destroy(容器);
    }

    void OnDestroy()
    {
        // The aura is parented to the caster rather than to this component, so it has to be
        // destroyed explicitly here.
        移除吸血鬼光环();
    }

    public override void 主描述刷新()
    {
        string 基础描述 = LocalizationManager.GetTranslation("套装_血族亲王_基础");
        // A null translation falls back to an empty string. The same fallback is used before each
        // string.Format below, so formatting never receives a null template.
        主描述 = 基础描述 ?? string.Empty;
    }

    public override void 三件效果()
    {
        string 成长描述 = LocalizationManager.GetTranslation("套装_血族亲王_成长");
        // The value 150 here, and 200 and 300 in the next tiers, equal 100 times the multipliers
        // that 获取吸血效果加成 returns for 3, 4 and 5 pieces.
        三件描述 = string.Format(成长描述 ?? string.Empty, 150);
    }

    public override void 四件效果()
    {
        string 成长描述 = LocalizationManager.GetTranslation("套装_血族亲王_成长");
        四件描述 = string.Format(成长描述 ?? string.Empty, 200);
    }

    public override void 五件效果()
    {
        string 成长描述 = LocalizationManager.GetTranslation("套装_血族亲王_成长");
        五件描述 = string.Format(成长描述 ?? string.Empty, 300);
    }
}

/// <summary>
/// 血族光环控制组件：独立近身光环，低调暗红
/// </summary>
public class 血族光环控制 : MonoBehaviour
{
    /// <summary>
    /// Lifetime in seconds, set by 初始化. When it reaches zero the whole aura object is destroyed.
    /// </summary>
    private float 剩余时间;
    private float 角度;

    // 暗红配色：低调神秘
    private static readonly Color 暗红 = new Color(0.8f, 0.05f, 0.05f, 0.7f);
    private static readonly Color 深红 = new Color(0.5f, 0f, 0f, 0.5f);

    private GameObject[] 环绕球;
    /// <summary>
    /// Starts at zero, so the first rising particle spawns on the first Update.
    /// </summary>
    private float 下次粒子时间;

    /// <summary>
    /// Must run before the first Update, because Update reads 环绕球.Length. The four balls become
    /// children of this object and are destroyed along with it.
    /// </summary>
    public void 初始化(float 持续时间)
    {
        剩余时间 = 持续时间;

        // 创建4个暗红环绕小球
        环绕球 = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            // Each ball's color moves up to 30% of the way from 暗红 toward 深红.
            Color 颜色 = Color.Lerp(暗红, 深红, UnityEngine.Random.Range(0f, 0.3f));
            环绕球[i] = BOSS_VFX辅助.创建2D粒子(
                "环绕球",
                BOSS_VFX辅助.获取圆形精灵(),
                颜色,
                UnityEngine.Random.Range(0.04f, 0.064f),
                transform,
                Vector3.zero,
                12
            );
        }
    }

    void Update()
    {
        剩余时间 -= Time.deltaTime;
        if (剩余时间 <= 0f)
        {
            Destroy(gameObject);
            return;
        }

        // 旋转效果（椭圆轨道模拟透视）
        角度 += 90f * Time.deltaTime;
        float 半径 = 0.25f;

        for (int i = 0; i < 环绕球.Length; i++)
        {
            if (环绕球[i] == null) continue;
            float BallAngle = (角度 + (360f / 环绕球.Length) * i) * Mathf.Deg2Rad;
            float 波动 = Mathf.Sin(Time.time * 3f + i) * 0.04f;
            // The vertical radius is halved (0.25 wide, 0.125 tall) to suggest a tilted ring. A
            // ±0.04 sine bob is phase-shifted by each ball's index.
            环绕球[i].transform.localPosition = new Vector3(
                Mathf.Cos(BallAngle) * 半径,
                Mathf.Sin(BallAngle) * 半径 * 0.5f + 波动,
                0f
            );
        }

        // 血色上升粒子（低密度）
        if (Time.time >= 下次粒子时间)
        {
            // The next spawn comes 0.15–0.3 seconds later, about three to six particles per
            // second.
            下次粒子时间 = Time.time + UnityEngine.Random.Range(0.15f, 0.3f);
            StartCoroutine(血色上升粒子());
        }
    }

    private System.Collections.IEnumerator 血色上升粒子()
    {
        float randomX = UnityEngine.Random.Range(-0.2f, 0.2f);
        Color 颜色 = Color.Lerp(暗红, new Color(1f, 0.2f, 0.2f, 0.6f), UnityEngine.Random.value * 0.5f);

        // The particle is a child of the aura and starts 0.15 below its center at a random x
        // within ±0.2.
        GameObject go = BOSS_VFX辅助.创建2D粒子(
            "血粒子",
            BOSS_VFX辅助.获取圆形精灵(),
            颜色,
            UnityEngine.Random.Range(0.012f, 0.024f),
            transform,
            new Vector3(randomX, -0.15f, 0f),
            11
        );

        SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
        float 时长 = UnityEngine.Random.Range(0.5f, 0.8f);
        float t = 0f;
        float 速度 = UnityEngine.Random.Range(0.3f, 0.6f);

        // The loop also stops if the particle was destroyed, for example together with its parent
        // aura.
        while (t < 时长 && go != null)
        {
            t += Time.deltaTime;
            float progress = t / 时长;

            go.transform.localPosition += Vector3.up * 速度 * Time.deltaTime;
            // Sideways sway follows a sine of elapsed time, so each particle wiggles while it
            // rises.
            go.transform.localPosition += Vector3.right * Mathf.Sin(t * 5f) * 0.2f * Time.deltaTime;

            Color c = sr.color;
            c.a = 颜色.a * (1f - progress);
            sr.color = c;

            // Scale shrinks multiplicatively, about 30% per second, while alpha fades linearly to
            // zero.
            go.transform.localScale *= (1f - 0.3f * Time.deltaTime);
            yield return null;
        }

        if (go != null) Destroy(go);
    }
}
