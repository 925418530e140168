/*
 * Supplies piece-count-based parameters for the 穿梭 effect: trigger count, per-hop damage decay,
 * five-piece damage bonus and whether it is enabled. It also formats localized tier descriptions.
 */
using Random = UnityEngine.Random;
using UnityEngine;

public class 剑圣套装 : 套装效果
{
    /// <summary>
    /// 穿梭额外触发次数，1件=1次，3件=2次，4件=3次，5件=5次
    /// </summary>
    public int 获取穿梭次数()
    {
        if (套装件数 >= 5) return 5;
        if (套装件数 >= 4) return 3;
        if (套装件数 >= 3) return 2;
        if (套装件数 >= 1) return 1;
        return 0;
    }

    /// <summary>
    /// 穿梭伤害衰减系数，低于4件时每段衰减20%（ ×0.8）
    /// </summary>
    public float 获取穿梭伤害衰减()
    {
        if (套装件数 >= 4) return 1.0f; // 4件及以上不衰减
        return 0.8f;                      // 4件以下每段×0.8
    }

    /// <summary>
    /// 5件加成：穿梭伤害加成倍率0.1
    /// </summary>
    public float 获取穿梭伤害加成()
    {
        if (套装件数 >= 5) return 0.1f;
        return 0f;
    }

    /// <summary>
    /// 穿梭是否启用（无论多少件均启用）
    /// </summary>
    public bool 是否启用穿梭()
    {
        // False at zero pieces, so at least one piece is required.
        return 套装件数 >= 1;
    }

    // 套装描述
    public override void 主描述刷新()
    {
        string 基础模板 = I2.Loc.LocalizationManager.GetTranslation("套装_剑圣_基础");
        主描述 = 基础模板 ?? string.Empty;
    }

    public override void 三件效果()
    {
        string 成长模板 = I2.Loc.LocalizationManager.GetTranslation("套装_剑圣_成长");
        // 2, 3 and 5 are the counts 获取穿梭次数 returns at three, four and five pieces.
        三件描述 = string.Format(成长模板 ?? string.Empty, 2);
    }

    public override void 四件效果()
    {
        string 成长模板 = I2.Loc.LocalizationManager.GetTranslation("套装_剑圣_成长");
        四件描述 = string.Format(成长模板 ?? string.Empty, 3);
    }

    public override void 五件效果()
    {
        string 成长模板 = I2.Loc.LocalizationManager.GetTranslation("套装_剑圣_成长");
        五件描述 = string.Format(成长模板 ?? string.Empty, 5);
    }
}
