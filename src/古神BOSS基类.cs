/*
 * Runs a shared Boss on top of 传奇BOSS基类 with its own phase mechanics, skill lifecycle, area damage
 * and a staged death effect. Each frame Update tilts the body toward its direction of travel,
 * advances the health-threshold phases, and starts the death coroutine once effective health
 * reaches zero. Subclasses wrap each skill in 开始技能 and 结束技能; a 10-second coroutine ends any skill
 * whose 结束技能 call never arrives. Damage helpers turn a percentage of a player's max HP into a
 * mechanic hit and add a suppression stack. 重置古神运行时状态 runs on every enable and clears tweens,
 * timers, phase flags and leftover death visuals.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using I2.Loc;

/// <summary>
/// 古神 Boss 通用基类：复刻生物机械恐鹿体验，但用于全新古神题材。
/// </summary>
public abstract class 古神BOSS基类 : 传奇BOSS基类
{
    /// <summary>
    /// Localization keys read by 获取显示名 and 获取介绍文本; when a key is empty or has no translation, those
    /// methods fall back to other text.
    /// </summary>
    [Header("古神墓地展示")]
    public string 显示名Key;
    public string 介绍Key;

    protected Animator 古神动画器;

    [Header("古神动画")]
    public string 攻击触发器 = "攻击";

    /// <summary>
    /// Facing, tilt and fall settings. 默认朝左 picks the sign of localScale.x in 应用默认朝向, and the tilt
    /// values drive 刷新古神移动侧身.
    /// </summary>
    public bool 默认朝左 = true;
    public float 移动侧身角度 = 5f;
    public float 移动侧身时长 = 0.18f;
    public float 死亡倒地角度 = 90f;
    public float 死亡倒地时长 = 0.75f;

    /// <summary>
    /// 999 is a sentinel that no real tilt target matches, so the first tilt refresh after a reset
    /// always starts a rotation tween.
    /// </summary>
    private float _当前侧身角度 = 999f;
    private Tween _侧身Tween;
    private bool _已播放倒地;

    [Header("古神独特机制")]
    public float 古神凝视伤害百分比 = 0.08f;

    public float 古神凝视回血百分比 = 0.1f;
    public float 古神凝视间隔 = 8f;
    public float 古神之躯回血百分比 = 0.35f;
    public float 古神之躯额外减伤 = 0.3f;
    public float 古神之躯减伤持续 = 15f;
    public float 深渊主宰冷却缩减 = 0.2f;
    public float 深渊主宰每秒回血百分比 = 0.05f;
    public float 深渊主宰每秒吸魔百分比 = 0.03f;

    [Header("古神平衡调节")]
    [Min(0.1f)]
    public float 古神伤害加成倍率 = 0.5f;

    /// <summary>
    /// Phase timers use -1 to mean not scheduled; the checks in 刷新古神独特机制 require a positive value
    /// before comparing against Time.time.
    /// </summary>
    private float _古神下次凝视时间 = -1f;
    private float _古神之躯减伤结束时间 = -1f;
    private float _古神下次深渊主宰回血时间 = -1f;
    private float _古神原始冷却缩减 = -1f;
    protected const float 古神对恐怖小鹿能力倍率 = 1f;
    /// <summary>
    /// Tier values that 应用古神墓地运行时配置 copies into the base-class stat, mechanic-damage and
    /// mechanic-frequency multipliers.
    /// </summary>
    protected const float 恐怖小鹿数值强度阶梯 = 18.85f;
    protected const float 恐怖小鹿机制伤害阶梯 = 11.12f;
    protected const float 恐怖小鹿机制频率阶梯 = 3.72f;
    protected const int 恐怖小鹿最大回血次数 = 3;
    protected const int 恐怖小鹿压制层数上限 = 22;
    protected const float 恐怖小鹿压制每层增伤 = 0.32f;
    protected const float 恐怖小鹿压制持续秒数 = 26f;
    /// <summary>
    /// True between 开始技能 and 结束技能; the watchdog coroutine reads it to decide whether a skill still
    /// has to be closed.
    /// </summary>
    protected bool _正在施法;
    private Coroutine _技能结束兜底;
    private bool _死亡流程已触发;
    private bool _古神阶段1已激活;
    private bool _古神阶段2已激活;
    private bool _古神阶段3已激活;
    /// <summary>
    /// Difficulty tier 0–4, set by 应用古神墓地运行时配置; it selects the suppression multiplier and the
    /// drop-level range.
    /// </summary>
    private int _古神难度索引 = 0;

    protected override bool 无次数限制回血仍受次数限制 => true;
    protected override bool 极境替身回血消耗回血次数 => true;
    protected override float 回血效率倍率 => 1f;

    public override void Start()
    {
        base.Start();
        古神动画器 = GetComponent<Animator>();
        应用默认朝向();
        同步阵营标签和层级();
    }

    /// <summary>
    /// Left empty so the base hurt reaction never runs for this Boss.
    /// </summary>
    public override void 开始受伤()
    {
    }

    public override void OnEnable()
    {
        base.OnEnable();
        重置古神运行时状态();
    }

    /// <summary>
    /// Kills transform tweens and stops the watchdog so neither outlives the object; a living Boss
    /// is put back to idle so it is usable if re-enabled.
    /// </summary>
    public override void OnDisable()
    {
        DOTween.Kill(transform, false);
        if (_技能结束兜底 != null)
        {
            StopCoroutine(_技能结束兜底);
            _技能结束兜底 = null;
        }
        _正在施法 = false;
        if (状态 != 角色状态.死亡)
        {
            允许行为 = true;
            状态 = 角色状态.闲置;
        }
        base.OnDisable();
    }

    /// <summary>
    /// Brings the Boss back to a fresh fight state. The base reset runs first, then the tweens and
    /// watchdog stop, then the flags, phases, facing, scale and sprite are restored.
    /// </summary>
    public void 重置古神运行时状态()
    {
        重置传奇BOSS运行时状态();
        DOTween.Kill(transform, false);
        if (_技能结束兜底 != null)
        {
            StopCoroutine(_技能结束兜底);
            _技能结束兜底 = null;
        }
        古神动画器 = GetComponent<Animator>();
        _已播放倒地 = false;
        _当前侧身角度 = 999f;
        _正在施法 = false;
        _死亡流程已触发 = false;
        特殊行为计时器 = 0f;
        // The first special action can come 0.2 seconds after a reset.
        下次特殊行为时间 = 0.2f;
        重置古神独特机制();
        应用默认朝向();
        transform.localScale = Vector3.one;
        var spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.enabled = true;
        }
        // Walks the children from the end and destroys the overlay object that 死亡事件 parents under
        // the Boss, in case a previous death left it behind.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            var child = transform.GetChild(i);
            if (child == null) continue;
            if (child.name == "古神死亡特效")
            {
                Destroy(child.gameObject);
            }
        }
        if (rb == null)
        {
            rb = GetComponent<Rigidbody2D>();
        }
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            rb.angularVelocity = 0f;
            // The body is frozen while alive and moved only by tweens; 死亡事件 removes these
            // constraints.
            rb.constraints = RigidbodyConstraints2D.FreezeAll;
        }
        if (状态 != 角色状态.死亡)
        {
            状态 = 角色状态.闲置;
            允许行为 = true;
        }
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        // Soft arena bound. Past |x| = 7 horizontal velocity is zeroed; past 7.5 the Boss snaps
        // back to ±5. For example, x = 7.8 becomes 5, while x = 7.2 only stops moving.
        if (rb != null && Mathf.Abs(transform.localPosition.x) > 7f)
        {
            rb.linearVelocity = new Vector2(0f, rb.linearVelocity.y);
            if (transform.localPosition.x > 7.5f)
            {
                transform.localPosition = new Vector3(5f, transform.localPosition.y, transform.localPosition.z);
            }
            else if (transform.localPosition.x < -7.5f)
            {
                transform.localPosition = new Vector3(-5f, transform.localPosition.y, transform.localPosition.z);
            }
        }
    }

    public override void Update()
    {
        base.Update();
        刷新古神移动侧身();
        刷新古神独特机制();
        // 状态 is checked against both death and hurt, and the flag makes sure 开始死亡 is called only
        // once per life even when health stays at zero for many frames.
        if (获取有效当前生命() <= 0 && 状态 != 角色状态.死亡 && 状态 != 角色状态.受伤 && !_死亡流程已触发)
        {
            _死亡流程已触发 = true;
            开始死亡();
        }
    }

    protected override bool 使用通用传奇BOSS动画驱动()
    {
        return false;
    }

    /// <summary>
    /// Uses the translation only when it is non-empty and differs from the key, since an echoed key
    /// counts as missing. Otherwise it falls back to Cname, then to the GameObject name.
    /// </summary>
    public string 获取显示名()
    {
        if (!string.IsNullOrEmpty(显示名Key))
        {
            string translated = LocalizationManager.GetTranslation(显示名Key);
            if (!string.IsNullOrEmpty(translated) && translated != 显示名Key)
                return translated;
        }
        if (!string.IsNullOrEmpty(Cname)) return Cname;
        return name;
    }

    /// <summary>
    /// Prefers 介绍Key over the caller's key. When no translation is found it returns the key itself,
    /// never an empty string.
    /// </summary>
    public string 获取介绍文本(string fallbackKey)
    {
        string key = string.IsNullOrEmpty(介绍Key) ? fallbackKey : 介绍Key;
        string translated = LocalizationManager.GetTranslation(key);
        return string.IsNullOrEmpty(translated) || translated == key ? key : translated;
    }

    /// <summary>
    /// Applies the tier stats for the given difficulty, clamped to 0–4. Suppression strength comes
    /// from a table: index 0 gives 1.68, so 2 × (1.68 − 1) = 1.36; index 4 gives 3.8, so 5.6.
    /// Results are clamped to 0.05–10.
    /// </summary>
    public virtual void 应用古神墓地运行时配置(int 难度索引)
    {
        _古神难度索引 = Mathf.Clamp(难度索引, 0, 4);
        数值强度倍率 = 恐怖小鹿数值强度阶梯;
        机制伤害倍率 = 恐怖小鹿机制伤害阶梯;
        机制频率倍率 = 恐怖小鹿机制频率阶梯;
        压制层数上限 = 5;
        压制每层增伤 = 0.1f;
        压制持续秒数 = 恐怖小鹿压制持续秒数;
        最大回血次数 = Mathf.RoundToInt(4.5f);
        攻击摄像机震动 = 0.22f;
        攻击缩放晃动 = 0.16f;
        float 难度压制强度倍率 = new float[] { 1.68f, 2.016f, 2.52f, 3.0f, 3.8f }[_古神难度索引];
        运行时难度压制倍率 = Mathf.Clamp(2f * (难度压制强度倍率 - 1f), 0.05f, 10.0f);
        // Adds 0.5 to the global damage reduction and caps it at 1, so calling this again adds
        // another 0.5 up to the cap.
        极境全局减伤比例 = Mathf.Clamp01(极境全局减伤比例 + 0.5f);
    }

    protected override void 极境强化初始化()
    {
        base.极境强化初始化();
        极境复活次数上限 = 3;
    }

    /// <summary>
    /// Cancels running transform tweens and resets the scale before the punch, so a punch that was
    /// interrupted midway cannot leave the scale stuck.
    /// </summary>
    protected void 技能开始()
    {
        DOTween.Kill(transform, false);
        transform.localScale = Vector3.one;
        状态 = 角色状态.攻击;
        允许行为 = false;
        触发古神攻击动画();
        transform.DOPunchScale(Vector3.one * 0.15f, 0.3f, 8, 0.5f).SetLink(gameObject);
        播放技能预警();
    }

    protected virtual void 播放技能预警()
    {
    }

    /// <summary>
    /// A dead Boss stays dead; only a living one returns to idle with behaviour allowed again.
    /// </summary>
    protected void 技能结束()
    {
        if (状态 != 角色状态.死亡)
        {
            允许行为 = true;
            状态 = 角色状态.闲置;
        }
    }

    /// <summary>
    /// Any previous watchdog is stopped before a new one starts, so at most one runs per skill.
    /// </summary>
    protected void 开始技能()
    {
        _正在施法 = true;
        技能开始();
        if (_技能结束兜底 != null)
        {
            StopCoroutine(_技能结束兜底);
        }
        _技能结束兜底 = StartCoroutine(技能结束兜底协程());
    }

    /// <summary>
    /// Safety net. If a skill has not called 结束技能 within 10 seconds, it is ended here so the Boss
    /// does not stay locked in the attack state.
    /// </summary>
    private IEnumerator 技能结束兜底协程()
    {
        yield return new WaitForSeconds(10f);
        if (_正在施法)
        {
            结束技能();
        }
        _技能结束兜底 = null;
    }

    protected void 结束技能()
    {
        _正在施法 = false;
        if (_技能结束兜底 != null)
        {
            StopCoroutine(_技能结束兜底);
            _技能结束兜底 = null;
        }
        技能结束();
    }

    /// <summary>
    /// Resets the trigger before setting it, so a trigger left over from an unconsumed earlier
    /// attack cannot fire a second time.
    /// </summary>
    protected void 触发古神攻击动画()
    {
        if (古神动画器 == null)
        {
            古神动画器 = GetComponent<Animator>();
        }
        if (古神动画器 != null && !string.IsNullOrEmpty(攻击触发器))
        {
            古神动画器.ResetTrigger(攻击触发器);
            古神动画器.SetTrigger(攻击触发器);
        }
        播放攻击表现(true);
    }

    protected void 播放古神特效(GameObject 特效预制体, Vector3 局部位置, float 缩放 = 0.24f, float 存活时间 = 2.5f)
    {
        播放传奇主题特效(特效预制体, 局部位置, 缩放, 存活时间);
    }

    /// <summary>
    /// Spawns 13 flashes (i = 0..12) along the line, each delayed by i × duration/12. Size shrinks
    /// from 0.12 to 0.03 and lifetime from duration + 0.08 down to 0.08. With 0.35 seconds the step
    /// is about 0.029 seconds.
    /// </summary>
    protected void 播放轨迹特效(Vector3 起点, Vector3 终点, Color 颜色, float 持续时间 = 0.35f)
    {
        int 采样点数 = 12;
        float 步进 = 持续时间 / 采样点数;
        float 强度倍率 = AffixVFXHelper.获取特效强度系数();
        for (int i = 0; i <= 采样点数; i++)
        {
            float t = i / (float)采样点数;
            Vector3 位置 = Vector3.Lerp(起点, 终点, t);
            float 尺寸 = Mathf.Lerp(0.12f, 0.03f, t) * 强度倍率;
            float 存活 = 持续时间 * (1f - t) + 0.08f;
            DOVirtual.DelayedCall(i * 步进, () =>
            {
                AffixVFXHelper.播放闪光核心特效(位置, 颜色, 尺寸, 存活);
            });
        }
    }

    /// <summary>
    /// Holds the decal at 30% alpha for 70% of the duration, then fades it out over the last 30%
    /// and destroys it. A radius of 1.6 gives a scale of 0.256.
    /// </summary>
    protected void 播放地面残留(Vector3 位置, Color 颜色, float 半径, float 持续)
    {
        GameObject go = AffixVFXHelper.创建特效对象("_GroundDecal");
        if (go == null) return;

        go.transform.position = 位置 + Vector3.back * 0.1f;
        SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
        sr.sprite = AffixVFXHelper.获取圆形Sprite();
        sr.color = new Color(颜色.r, 颜色.g, 颜色.b, 0.3f);
        sr.sortingOrder = -10;
        go.transform.localScale = Vector3.one * 半径 * 0.16f;

        Sequence seq = DOTween.Sequence().SetLink(go);
        seq.AppendInterval(持续 * 0.7f);
        seq.Append(sr.DOFade(0f, 持续 * 0.3f).SetEase(Ease.InQuad));
        seq.OnComplete(() =>
        {
            AffixVFXHelper.销毁特效对象(go);
        });
    }

    /// <summary>
    /// Damage pipeline for each player: raw mechanic damage (which also adds a suppression stack),
    /// then the Boss-mechanic hit settlement, then shield absorption, then the health deduction and
    /// a floating number. Dead or null targets are skipped.
    /// </summary>
    protected void 对范围玩家造成古神伤害(Vector3 中心, float 半径, float 伤害百分比, int 最大数量 = 4, 伤害数字.伤害类型 飞字类型 = 伤害数字.伤害类型.暴击)
    {
        float 实际系数 = 伤害百分比 * 古神伤害加成倍率;
        var 目标列表 = 选择古神范围伤害目标(中心, 半径, 最大数量);
        for (int index = 0; index < 目标列表.Count; index++)
        {
            character target = 目标列表[index];
            if (target == null || target.true_hp <= 0)
            {
                continue;
            }
            long 伤害 = 计算古神机制原始伤害(target, 实际系数, true);
            伤害 = character.结算传奇BOSS机制受击伤害(target, 伤害, this, true, 150f, 0.045f);
            伤害 = character.应用护盾吸收(target, 伤害);
            target.扣除生命值(伤害, this);
            if (GamePlay.Instance != null)
            {
                GamePlay.Instance.发射飞字(target.transform.position, 飞字类型, 伤害.ToString());
            }
        }
    }

    /// <summary>
    /// Tries the centre as given first. If that finds nobody, it retries with the centre treated as
    /// a world point converted into player-layer space. After that it treats the centre as local to
    /// the Boss's parent. The first non-empty result wins, and the list can still be empty.
    /// </summary>
    private List<character> 选择古神范围伤害目标(Vector3 中心, float 半径, int 最大数量)
    {
        var 结果 = 选择AOE目标_范围(中心, 半径, 最大数量);
        if (结果.Count > 0 || 层级.Instance == null || 层级.Instance.玩家层 == null)
        {
            return 结果;
        }

        Transform 玩家层 = 层级.Instance.玩家层;

        Vector3 世界中心 = 中心;
        Vector3 玩家层局部 = 玩家层.InverseTransformPoint(世界中心);
        结果 = 选择古神范围伤害目标_去重(结果, 玩家层局部, 世界中心, 半径, 最大数量);
        if (结果.Count > 0)
        {
            return 结果;
        }

        if (transform.parent != null)
        {
            世界中心 = transform.parent.TransformPoint(中心);
            玩家层局部 = 玩家层.InverseTransformPoint(世界中心);
            结果 = 选择古神范围伤害目标_去重(结果, 玩家层局部, 中心, 半径, 最大数量);
            if (结果.Count > 0)
            {
                return 结果;
            }
        }

        return 结果;
    }

    /// <summary>
    /// Skips the repeat search when the converted centre lies within 0.01 units of the original,
    /// since it would just repeat the same query.
    /// </summary>
    private List<character> 选择古神范围伤害目标_去重(List<character> 当前结果, Vector3 候选中心, Vector3 原始中心, float 半径, int 最大数量)
    {
        if ((候选中心 - 原始中心).sqrMagnitude <= 0.0001f)
        {
            return 当前结果;
        }
        return 选择AOE目标_范围(候选中心, 半径, 最大数量);
    }

    /// <summary>
    /// Hits every living child of the player layer with no count cap. It uses the same pipeline as
    /// the area version, with a slightly different settlement factor.
    /// </summary>
    protected void 对全体玩家造成古神伤害(float 伤害百分比)
    {
        if (层级.Instance == null || 层级.Instance.玩家层 == null)
        {
            return;
        }
        float 实际系数 = 伤害百分比 * 古神伤害加成倍率;
        foreach (Transform child in 层级.Instance.玩家层)
        {
            character target = child.GetComponent<character>();
            if (target == null || target.true_hp <= 0)
            {
                continue;
            }
            long 伤害 = 计算古神机制原始伤害(target, 实际系数, true);
            伤害 = character.结算传奇BOSS机制受击伤害(target, 伤害, this, true, 150f, 0.05f);
            伤害 = character.应用护盾吸收(target, 伤害);
            target.扣除生命值(伤害, this);
            if (GamePlay.Instance != null)
            {
                GamePlay.Instance.发射飞字(target.transform.position, 伤害数字.伤害类型.暴击, 伤害.ToString());
            }
        }
    }

    /// <summary>
    /// Damage = maxHP × percentage × max(0.05, mechanic multiplier × runtime mechanic multiplier) ×
    /// suppression, then scaled by 0.06955 and floored at 1. For example, 100000 × 0.04 × 11.12 × 1
    /// × 1 = 44480, which gives about 3094.
    /// </summary>
    private long 计算古神机制原始伤害(character target, float 基础伤害百分比, bool 附加压制层 = true)
    {
        if (target == null || target.true_maxHP <= 0)
        {
            return 1;
        }

        清理过期压制标记();

        double 倍率 = System.Math.Max(0.05, (double)机制伤害倍率 * (double)运行时难度机制伤害倍率);
        double 压制倍率 = 获取压制增伤倍率(target);
        long 伤害 = System.Math.Max(1, character.安全四舍五入到Long((double)target.true_maxHP * (double)基础伤害百分比 * 倍率 * 压制倍率));
        伤害 = System.Math.Max(1, character.安全四舍五入到Long(伤害 * 0.06955));

        // Each nonzero hit adds one suppression stack, but only when stacks are enabled with a
        // positive cap and per-stack bonus.
        if (伤害 > 0 && 附加压制层 && 压制层数上限 > 0 && 压制每层增伤 > 0f)
        {
            施加压制标记(target, 1);
        }

        return 伤害;
    }

    /// <summary>
    /// Picks uniformly among living players and returns a local position. With no player layer, no
    /// children or nobody alive, it falls back to the player centre.
    /// </summary>
    protected Vector3 获取随机玩家位置()
    {
        if (层级.Instance == null || 层级.Instance.玩家层 == null || 层级.Instance.玩家层.childCount == 0)
        {
            return 获取玩家中心位置();
        }
        List<Transform> 存活玩家 = new List<Transform>();
        foreach (Transform child in 层级.Instance.玩家层)
        {
            character target = child.GetComponent<character>();
            if (target != null && target.true_hp > 0)
            {
                存活玩家.Add(child);
            }
        }
        if (存活玩家.Count == 0)
        {
            return 获取玩家中心位置();
        }
        return 存活玩家[UnityEngine.Random.Range(0, 存活玩家.Count)].localPosition;
    }

    protected Vector3 限制古神位置(Vector3 位置)
    {
        return 限制位置范围(位置);
    }

    /// <summary>
    /// Clamps the target, clears velocity so physics does not fight the tween, and enforces a
    /// minimum duration of 0.05 seconds.
    /// </summary>
    protected Tween 移动到古神位置(Vector3 目标位置, float 时长, Ease ease = Ease.InOutSine)
    {
        目标位置 = 限制古神位置(目标位置);
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
        }
        return transform.DOLocalMove(目标位置, Mathf.Max(0.05f, 时长), false).SetEase(ease).SetLink(gameObject);
    }

    /// <summary>
    /// Staged death. The real sprite is hidden and a tinted copy is shown as a child, followed by
    /// about 1.6 seconds of flashes, rings and shakes. Then the copy is destroyed, the base death
    /// coroutine runs, and the sprite is re-enabled afterwards.
    /// </summary>
    public override IEnumerator 死亡事件()
    {
        Debug.Log($"[古神死亡] 协程开始 | name={name} Cname={Cname} | true_hp={true_hp} true_maxHP={true_maxHP} 有效当前={获取有效当前生命()} 有效最大={获取有效最大生命()} | 状态={状态} 死亡时间={死亡时间:F2} (前) Time.time={Time.time:F2}");

        // Guards against a second run within the same life; 重置古神运行时状态 clears the flag.
        if (_已播放倒地)
        {
            Debug.LogWarning($"[古神死亡] _已播放倒地=true 早退 | name={name}");
            yield break;
        }
        _已播放倒地 = true;
        允许行为 = false;
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            rb.angularVelocity = 0f;
            // Releases the freeze set during reset so the body can react physically during the
            // death sequence.
            rb.constraints = RigidbodyConstraints2D.None;
        }
        _侧身Tween?.Kill();

        SpriteRenderer bossSr = GetComponent<SpriteRenderer>();
        Vector3 pos = transform.position;
        bool flipX = bossSr != null ? bossSr.flipX : 默认朝左;

        // The overlay copies the Boss sprite, colour and flip, and is drawn 5 sorting layers above
        // it, so the effects can recolour and fade it without touching the real renderer.
        GameObject deathFx = new GameObject("古神死亡特效");
        deathFx.transform.SetParent(transform, true);
        deathFx.transform.localPosition = Vector3.zero;
        SpriteRenderer fxSr = deathFx.AddComponent<SpriteRenderer>();
        if (bossSr != null)
        {
            fxSr.sprite = bossSr.sprite;
            fxSr.color = bossSr.color;
            fxSr.sortingOrder = bossSr.sortingOrder + 5;
            fxSr.flipX = flipX;
        }

        if (bossSr != null) bossSr.enabled = false;

        deathFx.transform.localScale = Vector3.one;

        Debug.Log("[古神死亡] 阶段1: 蓄力变色 (0→0.35s) 开始");
        DOTween.Sequence();
        fxSr.DOColor(new Color(0.85f, 1f, 0.75f), 0.2f).SetLink(deathFx);
        安全摄像机震动(0.08f, 0.12f, 8);

        yield return new WaitForSeconds(0.35f);
        Debug.Log("[古神死亡] 阶段1 完成 → 进入 阶段2: 能量爆发");

        AffixVFXHelper.播放圆环扩散特效(pos,
            new Color(0.35f, 1f, 0.42f, 0.85f), new Color(0.9f, 0.15f, 0.95f, 0f),
            0.22f, 1.7f, 0.75f, 28);
        AffixVFXHelper.播放圆环扩散特效(pos,
            new Color(0.55f, 1f, 0.5f, 0.6f), new Color(0.25f, 0.75f, 0.25f, 0f),
            0.16f, 1.15f, 0.55f, 20);
        AffixVFXHelper.播放闪光核心特效(pos, new Color(0.8f, 1f, 0.65f), 0.38f, 0.65f);
        AffixVFXHelper.播放闪光核心特效(pos, new Color(0.95f, 0.35f, 0.95f), 0.24f, 0.5f);

        安全摄像机震动(0.45f, 0.55f, 32);

        fxSr.DOColor(Color.white, 0.04f).SetLoops(6, LoopType.Yoyo).SetLink(deathFx);

        yield return new WaitForSeconds(0.55f);
        Debug.Log("[古神死亡] 阶段2 完成 → 进入 阶段3: 裂解飞散");

        // Ten sparks spaced 36° apart with ±8° jitter, at a distance of 0.4–0.8. The vertical
        // spread is squashed to 60%, and the colours alternate between green and purple.
        for (int i = 0; i < 10; i++)
        {
            float 角度 = (i * 36f + UnityEngine.Random.Range(-8f, 8f)) * Mathf.Deg2Rad;
            float 距离 = 0.4f + UnityEngine.Random.Range(0f, 0.4f);
            Vector3 粒子位置 = pos + new Vector3(Mathf.Cos(角度) * 距离, Mathf.Sin(角度) * 距离 * 0.6f, 0f);
            Color 颜色 = i % 2 == 0 ? new Color(0.45f, 0.95f, 0.35f) : new Color(0.9f, 0.3f, 0.95f);
            AffixVFXHelper.播放闪光核心特效(
                粒子位置,
                颜色,
                0.08f + UnityEngine.Random.Range(0f, 0.04f),
                0.35f + UnityEngine.Random.Range(0f, 0.1f));
        }

        AffixVFXHelper.播放圆环扩散特效(pos,
            new Color(0.9f, 0.15f, 0.95f, 0.8f), new Color(0.35f, 1f, 0.42f, 0f),
            0.28f, 2.0f, 0.8f, 28);
        AffixVFXHelper.播放圆环扩散特效(pos,
            new Color(0.4f, 0.95f, 0.35f, 0.5f), new Color(0.15f, 0.5f, 0.1f, 0f),
            0.20f, 1.3f, 0.6f, 20);

        播放地面残留(pos, new Color(0.3f, 0.6f, 0.15f), 1.6f, 4f);

        安全摄像机震动(0.4f, 0.5f, 30);

        fxSr.DOFade(0f, 0.6f).SetEase(Ease.InQuad).SetLink(deathFx);

        yield return new WaitForSeconds(0.7f);
        Debug.Log("[古神死亡] 阶段3 完成 → 进入 阶段4: 最终消散");

        AffixVFXHelper.播放闪光核心特效(pos, new Color(0.7f, 1f, 0.6f), 0.45f, 0.55f);

        UnityEngine.Object.Destroy(deathFx);

        if (bossSr != null) bossSr.enabled = false;

        Debug.Log("[古神死亡] 进入 base.死亡事件() — 阶段1+2+3 约 1.6s 已过, base 等待 1.3-1.6s");
        yield return base.死亡事件();
        Debug.Log("[古神死亡] base.死亡事件() 返回 — 整个协程即将结束");

        if (bossSr != null) bossSr.enabled = true;
    }

    /// <summary>
    /// Integer Random.Range excludes its maximum, so tier 0 returns 3500–3700 inclusive and tier 4
    /// returns 4600–5000. Any other index uses the tier-0 range.
    /// </summary>
    protected override int 获取传奇掉落等级()
    {
        switch (_古神难度索引)
        {
            case 0:
                return UnityEngine.Random.Range(3500, 3701);
            case 1:
                return UnityEngine.Random.Range(3700, 4001);
            case 2:
                return UnityEngine.Random.Range(4000, 4301);
            case 3:
                return UnityEngine.Random.Range(4300, 4601);
            case 4:
                return UnityEngine.Random.Range(4600, 5001);
            default:
                return UnityEngine.Random.Range(3500, 3701);
        }
    }
    /// <summary>
    /// Keeps the scale magnitude and sets only its sign; a near-zero x is replaced by 1 so the Boss
    /// cannot stay invisibly flat. Rotation is cleared as well.
    /// </summary>
    private void 应用默认朝向()
    {
        Vector3 scale = transform.localScale;
        float x = Mathf.Abs(scale.x);
        if (x < 0.001f) x = 1f;
        scale.x = 默认朝左 ? -x : x;
        transform.localScale = scale;
        transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Tilts only while alive and allowed to act, and only when moving or when |vx| &gt; 0.15. The
    /// direction comes from the velocity sign, otherwise from the target's side. Moving right gives
    /// −5°; idle returns to 0°. A new tween starts only when the target angle changes by at least
    /// 0.1°.
    /// </summary>
    private void 刷新古神移动侧身()
    {
        if (状态 == 角色状态.死亡)
        {
            return;
        }
        float xVel = rb != null ? rb.linearVelocity.x : 0f;
        bool 应该侧身 = 允许行为 && (状态 == 角色状态.移动 || Mathf.Abs(xVel) > 0.15f);
        float 目标角度 = 0f;
        if (应该侧身)
        {
            float 方向 = Mathf.Abs(xVel) > 0.15f ? Mathf.Sign(xVel)
                : (目标 != null ? Mathf.Sign(目标.transform.position.x - transform.position.x) : 1f);
            目标角度 = -方向 * 移动侧身角度;
        }
        if (Mathf.Abs(目标角度 - _当前侧身角度) < 0.1f)
        {
            return;
        }
        _当前侧身角度 = 目标角度;
        _侧身Tween?.Kill();
        _侧身Tween = transform.DOLocalRotate(new Vector3(0f, 0f, 目标角度), 移动侧身时长, RotateMode.Fast)
            .SetEase(Ease.OutSine)
            .SetLink(gameObject);
    }

    private void 重置古神独特机制()
    {
        _古神阶段1已激活 = false;
        _古神阶段2已激活 = false;
        _古神阶段3已激活 = false;
        _古神下次凝视时间 = -1f;
        _古神之躯减伤结束时间 = -1f;
        _古神下次深渊主宰回血时间 = -1f;
        _古神原始冷却缩减 = -1f;
    }

    /// <summary>
    /// Health thresholds use true_hp / true_maxHP, and each phase activates once per reset. At 75%
    /// the gaze runs 3 seconds later and then every interval. At 50% there is a heal plus a timed
    /// damage-reduction bonus. At 25% cooldowns are reduced and a 1-second heal and drain tick
    /// starts.
    /// </summary>
    private void 刷新古神独特机制()
    {
        if (状态 == 角色状态.死亡 || true_maxHP <= 0)
        {
            return;
        }
        float 生命比例 = true_maxHP > 0 ? (float)true_hp / true_maxHP : 1f;
        if (生命比例 <= 0.75f && !_古神阶段1已激活)
        {
            _古神阶段1已激活 = true;
            _古神下次凝视时间 = Time.time + 3f;
        }
        if (_古神阶段1已激活 && _古神下次凝视时间 > 0f && Time.time >= _古神下次凝视时间)
        {
            执行古神凝视();
            _古神下次凝视时间 = Time.time + 古神凝视间隔;
        }
        if (生命比例 <= 0.5f && !_古神阶段2已激活)
        {
            _古神阶段2已激活 = true;
            执行古神之躯首次触发();
        }
        if (_古神阶段2已激活 && _古神之躯减伤结束时间 > 0f && Time.time >= _古神之躯减伤结束时间)
        {
            _古神之躯减伤结束时间 = -1f;
            // Removes exactly the bonus that was added at activation, floored at 0, once the
            // duration ends.
            极境全局减伤比例 = Mathf.Max(0f, 极境全局减伤比例 - 古神之躯额外减伤);
        }
        if (生命比例 <= 0.25f && !_古神阶段3已激活)
        {
            _古神阶段3已激活 = true;
            执行深渊主宰激活();
        }
        if (_古神阶段3已激活 && _古神下次深渊主宰回血时间 > 0f && Time.time >= _古神下次深渊主宰回血时间)
        {
            执行深渊主宰持续效果();
            _古神下次深渊主宰回血时间 = Time.time + 1f;
        }
    }

    private void 执行古神凝视()
    {
        if (GamePlay.Instance == null)
        {
            return;
        }
        对全体玩家造成古神伤害(古神凝视伤害百分比);
        回复传奇BOSS生命_无次数限制(古神凝视回血百分比, true);
    }

    /// <summary>
    /// If GamePlay is missing, the phase flag is already set, so this activation is not retried and
    /// no reduction timer starts.
    /// </summary>
    private void 执行古神之躯首次触发()
    {
        if (GamePlay.Instance == null)
        {
            return;
        }
        if (回复传奇BOSS生命_无次数限制(古神之躯回血百分比, true) > 0)
        {
            AffixVFXHelper.播放末日审判特效(transform.position + Vector3.up * 0.5f);
        }
        极境全局减伤比例 = Mathf.Clamp01(极境全局减伤比例 + 古神之躯额外减伤);
        _古神之躯减伤结束时间 = Time.time + 古神之躯减伤持续;
    }

    /// <summary>
    /// Stores the previous cooldown reduction, then raises it by 深渊主宰冷却缩减 with a cap of 0.7. For
    /// example, 0.6 + 0.2 becomes 0.7.
    /// </summary>
    private void 执行深渊主宰激活()
    {
        if (GamePlay.Instance == null)
        {
            return;
        }
        _古神原始冷却缩减 = true_冷却缩减;
        true_冷却缩减 = Mathf.Clamp(true_冷却缩减 + 深渊主宰冷却缩减, 0f, 0.7f);
        _古神下次深渊主宰回血时间 = Time.time + 1f;
        Vector3 飞字位置 = transform.position + Vector3.up * 0.5f;
        GamePlay.Instance.发射飞字(飞字位置, 伤害数字.伤害类型.暴击, 传奇BOSS基类.取本地化文本("成就名_22") + "！");
        回复传奇BOSS生命_无次数限制(0.45f, true);
        AffixVFXHelper.播放超级暴击特效(飞字位置);
        AffixVFXHelper.播放末日审判特效(飞字位置);
    }

    /// <summary>
    /// Every second, heals a share of the Boss's HP and drains 3% of each living player's current
    /// mana. The drain is at least 1 and never drops mana below 0; a floating number shows each
    /// drain.
    /// </summary>
    private void 执行深渊主宰持续效果()
    {
        if (GamePlay.Instance == null)
        {
            return;
        }
        long 回血 = 回复传奇BOSS生命_无次数限制(深渊主宰每秒回血百分比, false);
        if (回血 > 0)
        {
            Vector3 治疗位置 = transform.position + Vector3.up * 0.3f;
            GamePlay.Instance.发射飞字(治疗位置, 伤害数字.伤害类型.治疗, $"+{回血}");
        }
        if (层级.Instance != null && 层级.Instance.玩家层 != null)
        {
            foreach (Transform child in 层级.Instance.玩家层)
            {
                character target = child.GetComponent<character>();
                if (target == null || target.true_hp <= 0)
                {
                    continue;
                }
                long 消耗 = System.Math.Max(1, character.安全四舍五入到Long(target.true_mp * 深渊主宰每秒吸魔百分比));
                target.true_mp = System.Math.Max(0, target.true_mp - 消耗);
                if (target.true_mp > target.true_maxMP)
                {
                    target.true_mp = target.true_maxMP;
                }
                if (消耗 > 0)
                {
                    Vector3 位置 = child.position + Vector3.up * 0.3f;
                    GamePlay.Instance.发射飞字(位置, 伤害数字.伤害类型.暴击, $"-{消耗} MP");
                }
            }
        }
    }
}
