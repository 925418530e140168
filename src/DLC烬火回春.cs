/*
 * After a 0.15-second wind-up, monsters within 2.6 units of the caster, scaled by the caster's
 * scene scale, each recover 8% of their max HP. The caster is included. Two orange rings and a
 * flash play at a point raised above the caster, and a heal burst plays on each target.
 */
using System.Collections;
using UnityEngine;

public class DLC烬火回春 : SkillBase
{
    private void Awake()
    {
        技能名 = "烬火回春";
        技能种类 = 种类.战技;
        攻击距离 = 距离.全屏;
        是治疗技能 = true;
        消耗 = 0;
        CDtime = 4.2f;
        等待释放子弹时间 = 0.15f;
        释放动画 = 攻击动画.技能施法;
    }

    public override void 生成主描述()
    {
        主描述 = "为身边怪物回复生命";
    }

    public override IEnumerator 释放技能()
    {
        yield return new WaitForSeconds(等待释放子弹时间);
        if (释放者 == null)
        {
            yield break;
        }

        // If the caster has no settings object, the scale falls back to 1 and the radius stays at
        // 2.6.
        float 缩放 = 释放者.设置 != null ? 释放者.设置.场景缩放 : 1f;
        float 半径 = 2.6f * 缩放;
        Vector3 中心 = 释放者.transform.position + Vector3.up * 0.45f;
        Color 橙火 = new Color(1f, 0.45f, 0.12f, 1f);
        AffixVFXHelper.播放圆环扩散特效(中心, 橙火, new Color(1f, 0.2f, 0.05f, 0f), 0.3f, 半径 * 0.55f, 0.5f, 21);
        AffixVFXHelper.播放圆环扩散特效(中心, new Color(1f, 0.75f, 0.2f, 1f), new Color(1f, 0.4f, 0.05f, 0f), 0.18f, 半径 * 0.38f, 0.4f, 22);
        AffixVFXHelper.播放闪光核心特效(中心, new Color(1f, 0.85f, 0.35f, 1f), 0.28f, 0.4f);

        // The range is measured from the caster's own position, not from the raised effect centre.
        var 怪物列表 = DLC怪物支援辅助.收集存活怪物(释放者, true, 半径);
        for (int i = 0; i < 怪物列表.Count; i++)
        {
            character 目标 = 怪物列表[i];
            if (目标 == null) continue;
            Vector3 目标点 = 目标.transform.position + Vector3.up * 0.2f;
            DLC怪物支援辅助.治疗怪物(目标, 0.08f, "");
            AffixVFXHelper.播放治疗触发特效(目标点, 0f);
        }
    }
}
