/*
 * After a 0.2-second wind-up, the living monster with the lowest current-to-max HP fraction is
 * healed for 28% of its max HP. The caster is included in that search. If no candidate is found,
 * the caster heals itself. A purple ring plays at the caster, and a line and flash run to the
 * target.
 */
using System.Collections;
using UnityEngine;

public class DLC神虹祝福 : SkillBase
{
    private void Awake()
    {
        技能名 = "神虹祝福";
        技能种类 = 种类.战技;
        攻击距离 = 距离.全屏;
        是治疗技能 = true;
        消耗 = 0;
        CDtime = 5.5f;
        等待释放子弹时间 = 0.2f;
        释放动画 = 攻击动画.技能施法;
    }

    public override void 生成主描述()
    {
        主描述 = "为伤势最重的怪物回复大量生命";
    }

    public override IEnumerator 释放技能()
    {
        yield return new WaitForSeconds(等待释放子弹时间);
        if (释放者 == null)
        {
            yield break;
        }

        // Must run before the effects below, because the line's end point depends on the chosen
        // target.
        character 目标 = 选取伤势最重();
        if (目标 == null)
        {
            // Fallback for when the enemy layer is missing or holds no usable monster.
            目标 = 释放者;
        }

        Vector3 起点 = 释放者.transform.position + Vector3.up * 0.4f;
        Vector3 目标点 = 目标.transform.position + Vector3.up * 0.25f;
        Color 紫光 = new Color(0.75f, 0.45f, 1f, 1f);
        AffixVFXHelper.播放圆环扩散特效(起点, 紫光, new Color(0.4f, 0.8f, 1f, 0f), 0.15f, 1.1f, 0.4f, 22);
        DLC怪物支援辅助.播放连线(起点, 目标点, 紫光);
        AffixVFXHelper.播放治疗触发特效(目标点, 0f);
        AffixVFXHelper.播放闪光核心特效(目标点, new Color(1f, 0.7f, 1f, 1f), 0.32f, 0.45f);
        DLC怪物支援辅助.治疗怪物(目标, 0.28f, "");
    }

    private character 选取伤势最重()
    {
        character 目标 = null;
        // Starts above any normal fraction so the first valid unit wins. The strict less-than
        // keeps the earliest unit in enemy-layer order when fractions tie.
        float 最低比例 = 2f;
        var 列表 = DLC怪物支援辅助.收集存活怪物(释放者, true);
        for (int i = 0; i < 列表.Count; i++)
        {
            character 单位 = 列表[i];
            if (单位 == null || 单位.true_maxHP <= 0) continue;
            // For example, 300 HP out of 1000 gives 0.3, which is chosen over a unit at 0.5.
            float 比例 = (float)单位.true_hp / (float)单位.true_maxHP;
            if (比例 < 最低比例)
            {
                最低比例 = 比例;
                目标 = 单位;
            }
        }
        return 目标;
    }
}
