/*
 * Casts a timed bone armour on the caster. Unless a Buff child whose name contains 白骨护甲 is already
 * under the caster's buff container, it spawns the armour object there, heals a share of max HP
 * plus a flat amount, and raises defence. It then waits 护甲持续秒数, takes back exactly the defence it
 * added, and returns the object to the pool. The description repeats the same level formulas, so
 * both places must change together.
 */
using I2.Loc;
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 白骨护甲技能 - 激活生成跟随玩家的持续护盾
/// </summary>
public class 白骨护甲_技能 : SkillBase
{
    /// <summary>
    /// The armour's height above the caster in world units, multiplied by the scene-scale setting.
    /// </summary>
    private const float 护甲基础Y偏移 = 0.24f;
    /// <summary>
    /// Particle counts and emission rates of the armour effect are cut to 60%.
    /// </summary>
    private const float 粒子密度倍率 = 0.6f;

    // ===== 可调参数 =====
    private const float 护甲持续秒数 = 7f;   // 护甲效果持续时间（秒）
    /// <summary>
    /// The defence gain is (20 + 15 × level) × 10, so level 1 gives 350.
    /// </summary>
    private const int 防御增益倍率 = 10;      // 防御数值乘以此倍率

    /// <summary>
    /// Falls back to 1 when the settings UI can't be found, and never returns less than 0.2.
    /// </summary>
    private float 获取场景缩放()
    {
        设置UI 设置页 = 层级.Instance?.设置UI?.GetComponent<设置UI>();
        if (设置页 == null)
        {
            return 1f;
        }
        return Mathf.Max(0.2f, 设置页.场景缩放);
    }

    private float 获取护甲Y偏移()
    {
        float 缩放 = 获取场景缩放();
        return 护甲基础Y偏移 * 缩放;
    }

    /// <summary>
    /// Thins each particle system under the armour, inactive ones included; max particles keep a
    /// floor of 8, so 100 becomes 60 and 10 becomes 8.
    /// </summary>
    private void 降低护甲特效粒子(GameObject 护甲对象)
    {
        if (护甲对象 == null)
        {
            return;
        }

        var particleSystems = 护甲对象.GetComponentsInChildren<ParticleSystem>(true);
        foreach (var ps in particleSystems)
        {
            if (ps == null)
            {
                continue;
            }

            var main = ps.main;
            main.maxParticles = Mathf.Max(8, Mathf.RoundToInt(main.maxParticles * 粒子密度倍率));

            var emission = ps.emission;
            emission.rateOverTimeMultiplier *= 粒子密度倍率;
            emission.rateOverDistanceMultiplier *= 粒子密度倍率;

            int burstCount = emission.burstCount;
            if (burstCount > 0)
            {
                var bursts = new ParticleSystem.Burst[burstCount];
                emission.GetBursts(bursts);
                for (int i = 0; i < bursts.Length; i++)
                {
                    // The burst minimum stays at least 1 and the maximum stays no lower than the
                    // new minimum, so a 5–10 burst becomes 3–6.
                    short minCount = (short)Mathf.Max(1, Mathf.RoundToInt(bursts[i].minCount * 粒子密度倍率));
                    short maxCount = (short)Mathf.Max(minCount, Mathf.RoundToInt(bursts[i].maxCount * 粒子密度倍率));
                    // 通过 ParticleSystem.Burst 的 minCount/maxCount 字段直接控制突发数量
                    bursts[i].minCount = minCount;
                    bursts[i].maxCount = maxCount;
                }
                emission.SetBursts(bursts);
            }
        }
    }

    public override void 生成主描述()
    {
        int 实际防御 = (20+ 等级 * 15) * 防御增益倍率;
        int 实际持续秒 = Mathf.RoundToInt(护甲持续秒数);
        int 回复百分比 = 8 + 等级 * 4;
        int 额外血量 = 80 + 等级 * 25;

        string 文案_生命 = LocalizationManager.GetTranslation("通用_生命值");
        string 文案_防御 = LocalizationManager.GetTranslation("角色面板_防御");
        string 文案_持续 = string.Format(LocalizationManager.GetTranslation("通用描述_持续秒数"), 实际持续秒);
        string 文案_主描述 = string.Format(LocalizationManager.GetTranslation("技能_白骨护甲描述"), 实际防御, 文案_防御);
        string 文案_回复 = string.Format(LocalizationManager.GetTranslation("技能_白骨护甲回复描述"), 回复百分比, 文案_生命, 额外血量);

        // The defence text and the duration share the first line, and the healing text goes on a
        // second line.
        主描述 = 文案_主描述 + "  " + 文案_持续 + "\n" + 文案_回复;
    }

    public override IEnumerator 释放技能()
    {
        if (释放者 == null || 释放者.buff == null)
        {
            yield break;
        }

        character 角色属性 = 释放者.GetComponent<character>();
        if (角色属性 == null)
        {
            yield break;
        }

        bool 已有白骨护甲 = false;
        // A recast is refused only when such a child is found; children without a Buff component
        // are ignored whatever their name.
        foreach (Transform child in 释放者.buff)
        {
            if (child == null || child.GetComponent<Buff>() == null)
            {
                continue;
            }

            string icon = child.name;
            if (icon.Contains("白骨护甲"))
            {
                已有白骨护甲 = true;
                break;
            }
        }

        if (已有白骨护甲)
        {
            yield break; // 已激活
        }

        // 计算额外血量
        int 百分比回血量 = character.安全四舍五入到Int(角色属性.true_maxHP * ((8 + 等级 * 4) / 100f));
        int 额外血量 = 80 + 等级 * 25;
        int 总回血量 = 百分比回血量 + 额外血量;
        float 护甲Y偏移 = 获取护甲Y偏移();
        Vector3 出生点 = 释放者.transform.position + new Vector3(0f, 护甲Y偏移, 0f);
        GameObject hujia = 子弹对象池辅助.创建子弹(子弹, 出生点, Quaternion.identity, 释放者.buff);

        if (hujia != null)
        {
            if (hujia.GetComponent<Buff>() != null)
            {
                // The position is set again in local space, so the armour sits at the offset
                // relative to the buff container.
                hujia.transform.localPosition = new Vector3(0f, 护甲Y偏移, 0f);
            }
            降低护甲特效粒子(hujia);
        }

        // 回血
        角色属性.true_hp = Math.Min(角色属性.true_hp + 总回血量, 角色属性.true_maxHP);
        GamePlay.Instance.发射飞字(释放者.transform.position, 伤害数字.伤害类型.绿色, "+" + 总回血量.ToString());

        // 增加防御
        int 数值 = (20 + 等级 * 15) * 防御增益倍率;
        角色属性.true_防御 = character.安全四舍五入到Int(角色属性.true_防御 + 数值);

        // 等待指定时间（不会与新释放相互干扰）
            yield return 协程优化工具.等待(护甲持续秒数);

        // 移除白骨护甲
        if (角色属性 != null)
        {
            // Exactly the amount added earlier is removed, floored at 0; this runs even when no
            // armour object was created.
            角色属性.true_防御 -= 数值;
            if (角色属性.true_防御 < 0)
            {
                角色属性.true_防御 = 0;
            }
        }

        子弹对象池辅助.归还子弹(hujia);

    }
}
