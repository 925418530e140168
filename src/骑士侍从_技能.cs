/*
 * Summons 子弹数量 knight squires near the caster, 0.3 s apart, through the pet helper. Each inherits
 * 1.2 + 0.1 × level of the owner's max life and attack. Each squire's defense becomes 20 × the
 * larger of its two defense fields, floored at 1, and its skill cooldowns are divided by 3 with a
 * 0.05 s floor. The description shows matching inheritance and fixed cooldown and defense figures.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

//骑士侍从_技能
public class 骑士侍从_技能 : SkillBase
{
    private const float 侍从技能频率倍率 = 3f;
    private const int 侍从防御倍率 = 20;

    private static long 安全放大防御(long 原始防御, int 倍率)
    {
        // Defense 0 becomes 1 × 20 = 20; defense 50 becomes 1000.
        return Math.Max(1L, 原始防御) * 倍率;
    }

    private static void 强化侍从技能频率(Monster 侍从)
    {
        if (侍从 == null || 侍从.技能表 == null) return;

        foreach (var 技能 in 侍从.技能表.GetComponentsInChildren<SkillBase>(true))
        {
            if (技能 == null || 技能.CDtime <= 0f) continue;
            // A 3 s cooldown becomes 1 s, and 0.1 s becomes the 0.05 s floor; skills without a
            // positive cooldown are skipped.
            技能.CDtime = Mathf.Max(0.05f, 技能.CDtime / 侍从技能频率倍率);
            if (技能.CDkey > 技能.CDtime)
            {
                技能.CDkey = 技能.CDtime;
            }
        }
    }

    public override void 生成主描述()
    {
        string 冷却缩减标签 = this.本地化("角色面板_冷却缩减", "");
        string 防御标签 = this.本地化("角色面板_防御", "");

        // +200% and +1900% match triple skill frequency and the ×20 defense applied on summon.
        int 冷却缩减加成 = Mathf.RoundToInt(200f);
        int 防御趴加成 = 1900;

        int 攻击基础系数 = 120 + 等级 * 10;
        string 侍从技能 = this.严格本地化格式("技能_骑士侍从描述", "", 攻击基础系数);
        // Same multiplier as the 生命继承倍率 and 攻击继承倍率 set in the summon config.
        int 契约加成百分比 = (int)((1.2f + 等级 * 0.1f) * 100f);
        string 属性继承文本 =
            this.召唤继承属性描述("通用_生命值", "宠物描述_主人生命值", 契约加成百分比,
                this.召唤加成("角色面板_宠物掌握", 30f))
            + this.召唤继承属性描述("角色面板_物理攻击", "宠物描述_主人物理攻击", 契约加成百分比,
                this.召唤加成("角色面板_宠物掌握", 3f))
            + this.召唤成长绿色行(冷却缩减标签 + ": +" + 冷却缩减加成.ToString() + "%")
            + this.召唤成长绿色行(防御标签 + ": +" + 防御趴加成.ToString() + "%");

        主描述 = 侍从技能 + 属性继承文本;
    }

    public override IEnumerator 释放技能()
    {
        // Nothing is summoned if the caster cannot act as a summon owner.
        if (!SkillBase.可作为召唤主人(释放者))
            yield break;

        var 配置 = new SkillBase.宠物生成配置
        {
            名称 = "骑士侍从",
            继承类型 = SkillBase.宠物继承类型.物理继承,
            使用倍率档 = true,
            倍率档 = SkillBase.宠物倍率档.精英终结技,
            生命使用主人最大生命 = true,
            生命继承倍率 = 1.2f + 等级 * 0.1f,
            攻击继承倍率 = 1.2f + 等级 * 0.1f,
            宠物掌握生命系数 = 30f,
            宠物掌握攻击系数 = 3f,
            技能等级同步召唤技能等级 = true
        };

        for (int i = 0; i < this.子弹数量; i++)
        {
            // Each squire is offset at random within ±0.5 horizontally.
            float 水平偏移 = UnityEngine.Random.Range(-0.5f, 0.5f);
            Vector3 位置 = 释放者.transform.position + new Vector3(水平偏移, 0f, 0f);
            Monster 侍从 = this.创建并初始化宠物(this.子弹, 位置, 配置);
            // A failed creation stops the remaining summons.
            if (侍从 == null) yield break;

            long 防御倍率基础防御 = 安全放大防御(Math.Max(侍从.true_防御, 侍从.防御), 侍从防御倍率);
            侍从.true_防御 = 防御倍率基础防御;
            侍从.防御 = 防御倍率基础防御;
            强化侍从技能频率(侍从);
            // Behavior is enabled only after defense and cooldowns are adjusted.
            侍从.允许行为 = true;
            yield return 协程优化工具.等待(0.3f);
        }
    }

}
