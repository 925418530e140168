/*
 * Exposes the set's bonuses as query methods for other code to read. One piece gives an experience
 * multiplier of 1.15, three pieces give a revive-time reduction of 10, and four or five pieces
 * give a death-experience ratio of 0.25 or 0.45. All four description methods use the localized
 * text without formatting.
 */
using UnityEngine;

public class 探险者套装 : 套装效果
{
    private const float 基础经验加成 = 0.15f;

    private const float 复活时间缩减 = 10f;

    private const float 死亡经验获取_四件 = 0.25f;
    private const float 死亡经验获取_五件 = 0.45f;

    public float 获取经验加成倍率()
    {
        if (套装件数 >= 1)
        {
            return 1f + 基础经验加成;
        }
        return 1f;
    }

    public float 获取复活时间缩减()
    {
        if (套装件数 >= 3)
        {
            return 复活时间缩减;
        }
        return 0f;
    }

    public float 获取死亡经验比例()
    {
        // The five-piece check comes first so the higher tier wins; four pieces yield 0.25.
        if (套装件数 >= 5)
        {
            return 死亡经验获取_五件;
        }
        else if (套装件数 >= 4)
        {
            return 死亡经验获取_四件;
        }
        return 0f;
    }

    public bool 有死亡经验效果()
    {
        // This is true exactly when 获取死亡经验比例 returns a nonzero ratio.
        return 套装件数 >= 4;
    }

    public override void 主描述刷新()
    {
        string 描述 = I2.Loc.LocalizationManager.GetTranslation("套装_探险者_基础");
        主描述 = 描述 ?? string.Empty;
    }

    public override void 三件效果()
    {
        string 描述 = I2.Loc.LocalizationManager.GetTranslation("套装_探险者_三件");
        三件描述 = 描述 ?? string.Empty;
    }

    public override void 四件效果()
    {
        string 描述 = I2.Loc.LocalizationManager.GetTranslation("套装_探险者_四件");
        四件描述 = 描述 ?? string.Empty;
    }

    public override void 五件效果()
    {
        string 描述 = I2.Loc.LocalizationManager.GetTranslation("套装_探险者_五件");
        五件描述 = 描述 ?? string.Empty;
    }
}
