/*
 * Grants the caster a timed shield: after a short delay it adds level-scaled defense and fire
 * mastery, and records the amounts, target and countdown in a 失去BUFF降属性 component under the
 * caster's buff transform. Recasting updates an existing shield in place rather than adding
 * another.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// 「炽热护甲」技能实现。
/// 职责：维护数值读取、主描述拼装与技能释放入口流程。
/// </summary>
public class 炽热护甲_技能 : SkillBase
{
    private const float 基础持续秒数 = 14f;

    /// <summary>
    /// 获取护盾防御加成。
    /// </summary>
    /// <returns>当前等级防御加成。</returns>
    private int 获取防御加成()
    {
        // Level 2 gives 30 + 2 × 16 = 62 defense.
        return 30 + 等级 * 16;
    }

    /// <summary>
    /// 获取护盾火焰掌握加成。
    /// </summary>
    /// <returns>当前等级火焰掌握加成。</returns>
    private int 获取火焰掌握加成()
    {
        // Level 2 gives 45 + 2 × 24 = 93 fire mastery.
        return 45 + 等级 * 24;
    }

    /// <summary>
    /// 获取护盾持续秒数。
    /// </summary>
    /// <returns>当前持续秒数。</returns>
    private float 获取持续时间()
    {
        float 技能持续加成 = 释放者 != null ? TalentEffectHelper.获取技能持续加成(释放者, 技能名) : 0f;
        // With no caster the talent bonus is 0, and the 0.1 second floor keeps a large negative
        // bonus from giving a zero or negative countdown.
        return Mathf.Max(0.1f, 基础持续秒数 + 技能持续加成);
    }

    /// <summary>
    /// 生成本技能的本地化主描述文本。
    /// </summary>
    public override void 生成主描述()
    {
        int 防御加成 = 获取防御加成();
        int 火焰掌握加成 = 获取火焰掌握加成();
        主描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_炽热护甲描述"), 防御加成, 火焰掌握加成) + "\n" + string.Format(I2.Loc.LocalizationManager.GetTranslation("通用描述_持续秒数"), 基础持续秒数);
    }

    /// <summary>
    /// 释放技能入口：施放护盾并维护数值计算与 BUFF 刷新逻辑【不要更改该函数名】。
    /// </summary>
    /// <returns>协程枚举器。</returns>
    public override IEnumerator 释放技能()
    {
        yield return 协程优化工具.等待(0.3f);
        if (释放者 == null || 释放者.buff == null) { yield break; }
        float 倒计时 = 获取持续时间();
        int 应用防御 = 获取防御加成();
        int 应用火焰抵抗 = 获取火焰掌握加成();

        失去BUFF降属性 当前激活护盾 = null;
        foreach (Transform 子对象 in 释放者.buff)
        {
            if (子对象 == null || 子对象.GetComponent<失去BUFF降属性>() == null) { continue; }

            失去BUFF降属性 候选 = 子对象.GetComponent<失去BUFF降属性>();
            // A child counts as this shield if either spelling is in its name, or if it already
            // holds positive defense and fire mastery bound to this caster.
            bool 可识别为炽热护甲 = 子对象.name.Contains("炽热护甲") || 子对象.name.Contains("炙热护甲");
            bool 已绑定炽热护甲数值 = 候选.目标 == 释放者 && 候选.防御 > 0 && 候选.火焰掌握 > 0;
            if (可识别为炽热护甲 || 已绑定炽热护甲数值)
            {
                当前激活护盾 = 候选;
                break;
            }
        }

        if (当前激活护盾 != null)
        {
            // The old amounts are subtracted first, clamped at zero, so a recast replaces the
            // bonus rather than stacking it.
            释放者.true_防御 = Math.Max(0, 释放者.true_防御 - 当前激活护盾.防御);
            释放者.true_火焰掌握 = Math.Max(0, 释放者.true_火焰掌握 - 当前激活护盾.火焰掌握);
            释放者.true_防御 = character.安全四舍五入到Long(释放者.true_防御 + 应用防御);
            释放者.true_火焰掌握 = character.安全四舍五入到Long(释放者.true_火焰掌握 + 应用火焰抵抗);
            当前激活护盾.目标 = 释放者;
            当前激活护盾.防御 = 应用防御;
            当前激活护盾.火焰掌握 = 应用火焰抵抗;
            当前激活护盾.倒计数 = 倒计时;
            当前激活护盾.transform.localPosition = new Vector3(0, 1, 0);
            yield break;
        }

        GameObject 炽热护甲对象 = 子弹对象池辅助.创建子弹(子弹, 释放者.transform.position, Quaternion.identity, 释放者.buff);
        if (炽热护甲对象 == null) { yield break; }
        炽热护甲对象.transform.localPosition = new Vector3(0, 1, 0);

        释放者.true_防御 = character.安全四舍五入到Long(释放者.true_防御 + 应用防御);
        释放者.true_火焰掌握 = character.安全四舍五入到Long(释放者.true_火焰掌握 + 应用火焰抵抗);

        失去BUFF降属性 新增护盾脚本 = 炽热护甲对象.GetComponent<失去BUFF降属性>();
        // Stats were added before this check, so without the component the bonus is taken back and
        // the object is returned to the pool.
        if (新增护盾脚本 == null)
        {
            释放者.true_防御 = Math.Max(0, 释放者.true_防御 - 应用防御);
            释放者.true_火焰掌握 = Math.Max(0, 释放者.true_火焰掌握 - 应用火焰抵抗);
            子弹对象池辅助.归还子弹(炽热护甲对象);
            yield break;
        }

        新增护盾脚本.目标 = 释放者;
        新增护盾脚本.防御 = 应用防御;
        新增护盾脚本.火焰掌握 = 应用火焰抵抗;
        新增护盾脚本.倒计数 = 倒计时;
    }
}
