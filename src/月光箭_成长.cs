/*
 * Builds the skill description from two parts: a base line showing level × 20, then a second line
 * showing an extra damage percentage of level × 2. The second line comes out empty when the
 * localization term is missing, or when its translation is blank or contains the term key itself.
 */
using UnityEngine;
using I2.Loc;

/// <summary>
/// 月光箭技能成长组件
/// </summary>
public class 月光箭_成长 : 技能成长
{
    private static string 获取月光箭额外伤害描述(int 伤害百分比)
    {
        if (LocalizationManager.GetTermData("技能_月光箭额外伤害描述") == null)
        {
            return string.Empty;
        }

        string 模板 = LocalizationManager.GetTranslation("技能_月光箭额外伤害描述");
        // A translation that contains its own key is treated as untranslated, so no raw key
        // reaches the player.
        if (string.IsNullOrEmpty(模板) || 模板.Contains("技能_月光箭额外伤害描述"))
        {
            return string.Empty;
        }

        return string.Format(模板, 伤害百分比);
    }

    public override void 生成主描述()
    {
        // 获取当前技能等级
        int 当前等级 = GetComponent<SkillBase>().等级;

        // 计算伤害值（20*技能等级）
        float 伤害数值 = 当前等级 * 20;
        // Example: level 3 gives 6 here and 60 for the base value.
        int 额外伤害百分比 = 当前等级 * 2;

        // 从多语言配置文件获取描述模板并生成主描述
        GetComponent<SkillBase>().主描述 = string.Format(
            LocalizationManager.GetTranslation("技能_月光箭描述"), 伤害数值) +
            "\n" + 获取月光箭额外伤害描述(额外伤害百分比);
    }
}
