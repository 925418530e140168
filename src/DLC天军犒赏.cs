/*
 * After a 0.25-second wind-up, every living monster on the field, the caster included, is healed
 * for 12% of its own maximum HP. A golden ring and heal burst play at the caster, and a dotted
 * line runs from the caster to each monster it heals.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DLC天军犒赏 : SkillBase
{
    private void Awake()
    {
        技能名 = "天军犒赏";
        技能种类 = 种类.战技;
        攻击距离 = 距离.全屏;
        是治疗技能 = true;
        消耗 = 0;
        CDtime = 7f;
        等待释放子弹时间 = 0.25f;
        释放动画 = 攻击动画.技能施法;
    }

    public override void 生成主描述()
    {
        主描述 = "为全场怪物回复生命";
    }

    public override IEnumerator 释放技能()
    {
        yield return new WaitForSeconds(等待释放子弹时间);
        if (释放者 == null)
        {
            yield break;
        }

        var 释放点 = 释放者.transform.position + Vector3.up * 0.35f;
        AffixVFXHelper.播放治疗触发特效(释放点, 0f);
        AffixVFXHelper.播放圆环扩散特效(
            释放点,
            new Color(1f, 0.92f, 0.35f, 1f),
            new Color(1f, 0.75f, 0.1f, 0f),
            0.2f,
            1.8f,
            0.55f,
            22
        );

        // Passing true keeps the caster in the list. The distance is left at its default of 0, so
        // there is no range limit and the whole enemy layer is scanned.
        var 怪物列表 = DLC怪物支援辅助.收集存活怪物(释放者, true);
        for (int i = 0; i < 怪物列表.Count; i++)
        {
            character 目标 = 怪物列表[i];
            if (目标 == null) continue;
            Vector3 目标点 = 目标.transform.position + Vector3.up * 0.2f;
            DLC怪物支援辅助.播放连线(释放点, 目标点, new Color(1f, 0.9f, 0.35f, 1f));
            // With an empty prefix the floating text is just "+" and the amount actually restored.
            DLC怪物支援辅助.治疗怪物(目标, 0.12f, "");
            AffixVFXHelper.播放治疗触发特效(目标点, 0f);
        }
    }
}
