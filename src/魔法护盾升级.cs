/*
 * Formats the sibling skill's description with 3.4 per level of 技能, for example 17 at level 5.
 */
using UnityEngine;

public class 魔法护盾升级 : 技能成长
{
    public override void 生成主描述()
    {
        float 伤害加成 = 技能.等级 * 3.4f;
        SkillBase 魔法护盾 = GetComponent<SkillBase>();
        魔法护盾.主描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_魔法护盾描述"), 伤害加成);
    }
}
