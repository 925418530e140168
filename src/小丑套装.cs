/*
 * Fills the clown set's localized description strings. The base text gets the base firework chance
 * and heal ratio as whole percentages (15 and 45) plus a literal 2. The 3-, 4- and 5-piece texts
 * each get that tier's firework chance (22, 28, 35), formatted into a template. Nothing here
 * changes gameplay.
 */
using UnityEngine;

public class 小丑套装 : 套装效果
{
    // 烟花基础触发概率
    private const float 烟花基础概率 = 0.15f;
    // 烟花回血比例
    private const float 烟花回血比例 = 0.45f;
    // 暴击增伤持续时间（秒）
    private const float 暴击增伤持续秒数 = 2.0f;
    // 3件时烟花触发概率
    private const float 三件烟花概率 = 0.22f;
    // 4件时烟花触发概率
    private const float 四件烟花概率 = 0.28f;
    // 5件时烟花触发概率
    private const float 五件烟花概率 = 0.35f;

    public override void 主描述刷新()
    {
        // A missing translation falls back to an empty string, so string.Format returns an empty
        // string instead of throwing.
        string 模板 = I2.Loc.LocalizationManager.GetTranslation("套装_小丑套描述", true, 0, true, false, null, null, true) ?? string.Empty;
        主描述 = string.Format(模板,
            Mathf.RoundToInt(烟花基础概率 * 100f),
            Mathf.RoundToInt(烟花回血比例 * 100f),
            2);
    }

    public override void 三件效果()
    {
        string 模板 = I2.Loc.LocalizationManager.GetTranslation("套装_小丑套描述_3件", true, 0, true, false, null, null, true) ?? string.Empty;
        三件描述 = string.Format(模板, Mathf.RoundToInt(三件烟花概率 * 100f));
    }

    public override void 四件效果()
    {
        string 模板 = I2.Loc.LocalizationManager.GetTranslation("套装_小丑套描述_3件", true, 0, true, false, null, null, true) ?? string.Empty;
        四件描述 = string.Format(模板, Mathf.RoundToInt(四件烟花概率 * 100f));
    }

    public override void 五件效果()
    {
        string 模板 = I2.Loc.LocalizationManager.GetTranslation("套装_小丑套描述_3件", true, 0, true, false, null, null, true) ?? string.Empty;
        五件描述 = string.Format(模板, Mathf.RoundToInt(五件烟花概率 * 100f));
    }
}
