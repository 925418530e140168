/*
 * Sets the skill's description from a single localized key.
 */
using UnityEngine;
using I2.Loc;

public class 寒冰箭_成长 : 技能成长
{
    public override void 生成主描述()
    {
        SkillBase 技能 = GetComponent<SkillBase>();
        技能.主描述 = LocalizationManager.GetTranslation("技能_寒冰箭描述");
    }
}
