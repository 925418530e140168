/*
 * Scales a set bonus by the equipped piece count: the share of magic converted to physical attack,
 * a matching rise in magic cost, localized tier descriptions, and a purple flash-and-ring effect.
 */
using UnityEngine;
using I2.Loc;

public class 猎魔人套装 : 套装效果
{
    /// <summary>
    /// Tiers are checked from highest down, so two pieces get the one-piece rate of 0.10, and zero
    /// pieces get 0.
    /// </summary>
    public float 获取当前魔法转物攻比例()
    {
        if (套装件数 >= 5)
        {
            return 0.40f;
        }

        if (套装件数 >= 4)
        {
            return 0.30f;
        }

        if (套装件数 >= 3)
        {
            return 0.20f;
        }

        if (套装件数 >= 1)
        {
            return 0.10f;
        }

        return 0f;
    }

    public float 获取魔法消耗增加比例()
    {
        if (套装件数 >= 5)
        {
            return 3.5f;
        }

        if (套装件数 >= 4)
        {
            return 3.0f;
        }

        if (套装件数 >= 3)
        {
            return 2.5f;
        }

        if (套装件数 >= 1)
        {
            return 2.0f;
        }

        return 0f;
    }

    public float 获取魔法消耗倍率()
    {
        // Adds the base cost, so four pieces give 1 + 3.0 = 4.0 times the normal magic cost.
        return 1f + 获取魔法消耗增加比例();
    }

    public override void 主描述刷新()
    {
        string 描述模板 = LocalizationManager.GetTranslation("套装_囚徒_基础");
        // The two numbers are the one-piece conversion percent and cost increase percent, 10 and
        // 200.
        主描述 = string.Format(描述模板 ?? string.Empty, 10, 200);
    }

    public override void 三件效果()
    {
        string 描述模板 = LocalizationManager.GetTranslation("套装_囚徒_基础");
        三件描述 = string.Format(描述模板 ?? string.Empty, 20, 250);
    }

    public override void 四件效果()
    {
        string 描述模板 = LocalizationManager.GetTranslation("套装_囚徒_基础");
        四件描述 = string.Format(描述模板 ?? string.Empty, 30, 300);
    }

    public override void 五件效果()
    {
        string 描述模板 = LocalizationManager.GetTranslation("套装_囚徒_基础");
        五件描述 = string.Format(描述模板 ?? string.Empty, 40, 350);
    }

    public void 播放魔法转化特效(Vector3 位置, float 强度比例)
    {
        // Mathf.Lerp clamps the intensity to 0..1, so the core size stays between 0.10 and 0.28.
        float 核心大小 = Mathf.Lerp(0.10f, 0.28f, 强度比例);
        AffixVFXHelper.播放闪光核心特效(位置, new Color(0.72f, 0.25f, 1f), 核心大小, 0.50f);
        AffixVFXHelper.播放圆环扩散特效(位置, new Color(0.65f, 0.20f, 0.95f, 0.40f), new Color(0.50f, 0.15f, 0.85f, 0f), 0.06f, 0.45f, 0.35f, 16);
    }
}
