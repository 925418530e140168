/*
 * For a player-team caster, gets or merges a Buff from the skill's bullet prefab into the caster's
 * buff container. Its duration is set to the prefab's own duration plus the talent duration bonus,
 * with a floor of 0.1 seconds, and it is then activated. 获取注入额外伤害 returns the caster's max MP ×
 * level × 6.9%, but at most once per 0.5 seconds of game time; any call inside that window returns
 * 0.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;

/// <summary>
/// 精灵王祝福战技 - 使用BUFF系统实现防抖光环
/// 读取配置的光环Buff作为模板，创建动态Buff并激活防抖光环
/// </summary>
public class 精灵王祝福 : SkillBase
{
    /// <summary>
    /// 上次触发注入额外伤害的时间戳
    /// </summary>
    private float 上次触发时间 = 0f;

    // 生成主描述
    public override void 生成主描述()
    {
        // Uses the same 6.9 factor per level as 获取注入额外伤害, shown as a percentage.
        float 伤害百分比 = 等级 * 6.9f;
        主描述 = string.Format(
            LocalizationManager.GetTranslation("技能_精灵王祝福描述"),
            伤害百分比);
    }

    // 释放技能
    public override IEnumerator 释放技能()
    {
        if (释放者 == null || 释放者.buff == null) yield break;

        // 仅玩家队伍生效
        if (释放者.角色队伍 == character.队伍.玩家)
        {
            bool _unused;
            Buff 祝福光环 = Buff.获取或创建可合并Buff(子弹, 释放者.buff, out _unused);
            if (祝福光环 == null) yield break;

            祝福光环.触发角色 = 释放者;
            祝福光环.释放角色 = 释放者;

            // 持续时间：自带持续时间（配置的BUFF持续时间）+ 持续加成（增加）
            float 技能自带持续 = (子弹 != null && 子弹.GetComponent<Buff>() != null) ?
                子弹.GetComponent<Buff>().持续时间 : 祝福光环.持续时间;
            float 持续加成 = TalentEffectHelper.获取技能持续加成(释放者, "");
            if (持续加成 > 0f)
            {
                技能自带持续 += 持续加成;
            }
            // The remaining time is reset to match, so a merged buff restarts its full duration.
            祝福光环.持续时间 = Mathf.Max(0.1f, 技能自带持续);
            祝福光环.剩余时间 = 祝福光环.持续时间;

            祝福光环.池化激活();
            祝福光环.transform.localPosition = Vector3.zero;
        }

        yield return new WaitForEndOfFrame();
    }
    public float 获取注入额外伤害()
    {
        // A call inside the window returns 0 and does not move the timestamp. Since the timestamp
        // starts at 0, calls in the first half second of game time also return 0.
        if (Time.time - 上次触发时间 < 0.5f) return 0f;
        if (释放者 == null) return 0f;

        // Example: 1000 max MP at level 2 gives 1000 × 2 × 6.9 / 100 = 138.
        float 额外伤害 = (释放者.true_maxMP * (float)等级 * 6.9f) / 100f;

        // Invalid or negative results return 0 without starting a new cooldown window.
        if (float.IsNaN(额外伤害) || float.IsInfinity(额外伤害) || 额外伤害 < 0f) return 0f;

        上次触发时间 = Time.time;
        return 额外伤害;
    }
}
