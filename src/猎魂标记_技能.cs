/*
 * Builds the description from a localized term and, when a caster is set, appends a localized
 * damage line filled with 25 + 8 per level and the caster's talent bonus as a percent.
 */
using UnityEngine;

    public class 猎魂标记_技能 : SkillBase
    {
        public override void 生成主描述()
        {
            主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_暗影猎手_猎魂标记描述", true, 0, true, false, null, null, true);
            
            // 添加DOT伤害描述
            if (释放者 != null)
            {
                // At level 3 the value is 49; a talent bonus of 0.1 shows as (+10%天赋), and zero or
                // less adds no text.
                int DOT伤害值 = 25 + 8 * 等级;
                float 天赋加成 = TalentEffectHelper.获取猎魂标记伤害加成(释放者) * 100;
                string 天赋加成文本 = 天赋加成 > 0 ? $"(+{天赋加成:F0}%天赋)" : "";
                
                string DOT伤害描述 = I2.Loc.LocalizationManager.GetTranslation("技能_猎魂标记_DOT伤害描述", true, 0, true, false, null, null, true);
                if (!string.IsNullOrEmpty(DOT伤害描述))
                {
                    主描述 += "\n" + string.Format(DOT伤害描述, DOT伤害值, 天赋加成文本);
                }
            }
        }
    }
