/*
 * Holds the monkey-king set's state on the wearer. 尝试棍花反弹 rolls a damage counter against an
 * attacker, and 尝试进入立棍 rolls for the staff stance. While 立棍状态 is on, the query methods report the
 * stance's damage bonus, damage immunity and clone attack-interval factor, and Update switches the
 * stance off once its end time passes. The counter chance and the stance both require the 猴毛分身
 * transformation effect. Description strings are filled from the display constants, not from the
 * rolled probabilities.
 */
using System;
using UnityEngine;

public class 大圣套装 : 套装效果
{
    // 立棍状态
    [NonSerialized] public bool 立棍状态;
    [NonSerialized] public float 立棍结束时间;
    [NonSerialized] public float 立棍下次可判定时间;
    /// <summary>
    /// Set to the end time plus 5 s on entry; for example, entering at t=10 ends at 12.5 and blocks
    /// a new stance until 17.5.
    /// </summary>
    [NonSerialized] public float 立棍结束后冷却截止时间;

    // 棍花触发概率（描述用）：基础15%，三件后25%
    const float 棍花概率_基础 = 0.15f;
    const float 棍花概率_三件 = 0.25f;

    // 实际触发概率
    const float 棍花实际概率_基础 = 0.6f;
    const float 棍花实际概率_三件 = 0.9f;
    // 立棍触发概率（描述用）：20%
    const float 立棍概率 = 0.2f;
    // 立棍实际判定概率修正（×2.5系数）
    const float 立棍实际判定概率 = 0.5f;
    // 立棍判定间隔（每2秒判定一次）
    const float 立棍判定间隔 = 2f;

    // 立棍持续2.5秒
    const float 立棍持续 = 2.5f;

    // 立棍结束后的冷却时间
    const float 立棍结束后冷却 = 5f;

    // 立棍伤害加成：+50%
    const float 立棍额外伤害 = 0.5f;

    void Update()
    {
        if (立棍状态 && Time.time >= 立棍结束时间) 退出立棍();
    }

    public override void 主描述刷新()
    {
        名字 = I2.Loc.LocalizationManager.GetTranslation("套装_大圣", true, 0, true, false, null, null, true);
        套装描述 = I2.Loc.LocalizationManager.GetTranslation("套装_大圣描述", true, 0, true, false, null, null, true);
        主描述 = string.Format(
            I2.Loc.LocalizationManager.GetTranslation("套装_大圣主描述", true, 0, true, false, null, null, true),
            Mathf.RoundToInt(棍花概率_基础 * 100f));
        三件描述 = string.Format(
            I2.Loc.LocalizationManager.GetTranslation("套装_大圣三件", true, 0, true, false, null, null, true),
            Mathf.RoundToInt(棍花概率_三件 * 100f));
        四件描述 = string.Format(
            I2.Loc.LocalizationManager.GetTranslation("套装_大圣四件", true, 0, true, false, null, null, true),
            Mathf.RoundToInt(立棍概率 * 100f),
            Mathf.RoundToInt(立棍额外伤害 * 100f));
        五件描述 = I2.Loc.LocalizationManager.GetTranslation("套装_大圣五件", true, 0, true, false, null, null, true);
    }

    bool 是孙悟空()
    {
        return 幻化效果辅助.检测幻化效果(释放人, 幻化效果类型.猴毛分身);
    }

    /// <summary>计算当前实际触发概率（考虑3件套条件）</summary>
    public float 获取棍花概率()
    {
        // Returns 0 unless the wearer has the 猴毛分身 effect; otherwise the rolled chance is 0.6, or
        // 0.9 from three pieces.
        if (释放人 == null || 套装件数 < 1 || !是孙悟空()) return 0f;
        return 套装件数 >= 3 ? 棍花实际概率_三件 : 棍花实际概率_基础;
    }

    /// <summary>被动受击时按概率反弹伤害</summary>
    public bool 尝试棍花反弹(character 攻击者, long 伤害值)
    {
        if (释放人 == null || 套装件数 < 1) return false;

        float 概率 = 获取棍花概率();
        // With chance 0.6, roughly 60% of calls pass; with chance 0, no call ever passes.
        if (UnityEngine.Random.value >= 概率) return false;

        // 攻击者已死则跳过
        if (攻击者 == null || (int)攻击者.状态 == 0) return false;

        // 播放棍花动画
        释放人.触发原生动画("棍花");

        // 反弹伤害
        long 实伤 = character.计算防御后伤害跳过攻击者最终增伤(
            攻击者, 伤害值, 释放人, 150f, -1f, false);
        // Once the roll passes and the attacker is alive, the method returns true even if the
        // computed damage is 0. Only positive damage is applied, with HP clamped at 0.
        if (实伤 > 0)
        {
            攻击者.true_hp = Math.Max(0, 攻击者.true_hp - 实伤);

            if (GamePlay.Instance != null)
            {
                GamePlay.Instance.发射飞字(攻击者.transform.position, 伤害数字.伤害类型.红色, 实伤.ToString());
            }

            // The killer is set before 开始死亡 so the death is credited to the wearer.
            if (攻击者.true_hp <= 0)
            {
                攻击者.凶手 = 释放人;
                攻击者.开始死亡();
            }
        }

        return true;
    }

    /// <summary>判定是否发动立棍（4件+，50%概率）</summary>
    public void 尝试进入立棍()
    {
        if (释放人 == null || 套装件数 < 4) return;
        if (立棍状态 || !是孙悟空()) return;
        if (Time.time < 立棍下次可判定时间) return;

        if (Time.time < 立棍结束后冷却截止时间) return;

        // The next check time advances before the 50% roll, so a failed roll still waits 2 s
        // before the next attempt.
        立棍下次可判定时间 = Time.time + 立棍判定间隔;
        if (UnityEngine.Random.value >= 立棍实际判定概率) return;

        立棍状态 = true;
        立棍结束时间 = Time.time + 立棍持续;
        // The cooldown counts from the end time, not from the entry time.
        立棍结束后冷却截止时间 = 立棍结束时间 + 立棍结束后冷却;

        释放人.触发原生动画("立棍");

        // 5件套：分身同击
        if (套装件数 >= 5)
        {
            触发分身同击爆发();
        }
    }

    /// <summary>返回立棍状态下的伤害加成倍率（0.5 = +50%，4件套及以上生效）</summary>
    public float 获取立棍额外伤害倍率()
    {
        if (释放人 == null || 套装件数 < 4 || !立棍状态) return 0f;
        return 立棍额外伤害;
    }

    /// <summary>立棍状态下免伤（5件套）</summary>
    public bool 立棍免伤()
    {
        return 释放人 != null && 套装件数 >= 5 && 立棍状态;
    }

    /// <summary>大圣是否正在通过5件套分身增伤</summary>
    public bool 分身同击激活()
    {
        return 释放人 != null && 套装件数 >= 5 && 立棍状态;
    }

    /// <summary>获取分身攻击间隔倍率（1 = 正常，小于1 = 加速，5件套立棍期间返回 0.35）</summary>
    public static float 获取分身攻击间隔倍率(character 分身)
    {
        // Static, so callers need only the clone: it goes through the owner's 套装层.大圣 and returns
        // 0.35 while that set's 5-piece stance is active, and 1 otherwise.
        if (分身 == null || 分身.宠物主人 == null) return 1f;
        大圣套装 套 = 分身.宠物主人.套装层 != null ? 分身.宠物主人.套装层.大圣 : null;
        if (套 == null || !套.分身同击激活()) return 1f;
        return 0.35f; // 加速65%
    }

    /// <summary>5件立棍期间：所有分身同时播放立棍动画 + 重置普攻CD</summary>
    private void 触发分身同击爆发()
    {
        if (释放人 == null || 套装件数 < 5) return;

        // 扫描宠物层上属于主人的所有影分身
        if (层级.Instance == null || 层级.Instance.宠物层 == null) return;

        foreach (Transform child in 层级.Instance.宠物层)
        {
            // A clone is recognised by the 影分身_ name prefix plus a 宠物主人 equal to the wearer.
            if (child == null || !child.name.StartsWith("影分身_")) continue;

            character 分身 = child.GetComponent<character>();
            if (分身 == null || 分身.宠物主人 != 释放人) continue;

            分身.触发原生动画("立棍");

            // 同时触发普攻：重置CD使下一帧立即攻击
            if (分身.普攻 != null)
            {
                分身.普攻.CDkey = 分身.普攻.CDtime;
            }
        }
    }

    private void 退出立棍()
    {
        // Only clears the flag; the end time and cooldown stay as they were set on entry.
        立棍状态 = false;
    }

}
