/*
 * Puts a mergeable buff on the caster and turns on the caster's magic shield for the buff's
 * duration. 释放技能 gets or reuses a buff built from the 子弹 template, points its follower at the
 * caster, sets its timers, attaches the shield visual and then calls 开启魔法盾. The description shows
 * the per-level bonus and the template's duration.
 */
using System.Collections;
using UnityEngine;

public class 魔法护盾 : SkillBase
{
    public const float 每级伤害加成百分比 = 3.4f;

    // 注入简化的描述
    public override void 生成主描述()
    {
        // When the template has no Buff, 3 s is shown.
        float 当前buff时长 = 子弹 != null && 子弹.GetComponent<Buff>() != null ? 子弹.GetComponent<Buff>().持续时间 : 3f;
        // For example, level 5 gives 5 × 3.4 = 17.
        float 当前伤害加成 = 等级 * 每级伤害加成百分比;

        string 增益描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_魔法护盾描述"), 当前伤害加成);
        string 最终描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("通用描述_持续秒数"), 当前buff时长);
        this.主描述 = 增益描述 + "\n" + 最终描述;
    }

    public override System.Collections.IEnumerator 释放技能()
    {
        bool bIsNewBuffCreated;
        Buff 魔法盾Buff = Buff.获取或创建可合并Buff(子弹, this.释放者.buff, out bIsNewBuffCreated);
        if (魔法盾Buff != null)
        {
            子弹跟随 魔法盾跟随 = 魔法盾Buff.GetComponent<子弹跟随>();
            if (魔法盾跟随 != null)
            {
                魔法盾跟随.目标 = this.释放者.transform;
            }

            float bonusDuration = 子弹 != null && 子弹.GetComponent<Buff>() != null ? 子弹.GetComponent<Buff>().持续时间 : 3f;
            float talentBonus = TalentEffectHelper.获取魔法盾持续时间加成(this.释放者);
            魔法盾Buff.触发角色 = this.释放者;
            魔法盾Buff.释放角色 = this.释放者;
            // The duration is the template's duration plus the talent bonus, floored at 0.1 s. For
            // example, 3 s with a −5 s bonus gives 0.1 s.
            魔法盾Buff.持续时间 = Mathf.Max(0.1f, bonusDuration + talentBonus);
            // Resetting the remaining time makes a reused buff start its full timer again.
            魔法盾Buff.剩余时间 = 魔法盾Buff.持续时间;
            魔法盾Buff.池化激活();

            // 套上视觉效果
            套上护盾视觉(魔法盾Buff, this.释放者);

            this.释放者.开启魔法盾(魔法盾Buff.持续时间);
        }
        else
        {
            // If no buff could be obtained, the shield still opens, using the template's duration.
            Buff 兼容旧buff = 子弹 != null ? 子弹.GetComponent<Buff>() : null;
            if (兼容旧buff != null)
            {
                this.释放者.开启魔法盾(兼容旧buff.持续时间);
            }
        }

        yield return new WaitForSeconds(0f);
    }

    private static void 套上护盾视觉(Buff buff, character 释放者)
    {
        if (buff == null) return;
        魔法护盾视觉 视觉 = buff.GetComponent<魔法护盾视觉>();
        if (视觉 == null)
        {
            // The visual component is added only once and then rebound on later casts.
            视觉 = buff.gameObject.AddComponent<魔法护盾视觉>();
        }
        视觉.绑定(释放者);
    }
}
