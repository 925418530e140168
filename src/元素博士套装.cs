/*
 * Raises a character's seven mastery stats to a floor equal to a fraction of their highest
 * mastery, with the fraction set by piece count. It also plays a staggered ring of colored flashes
 * at the character. Descriptions use the same fractions as percentages.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class 元素博士套装 : 套装效果
{
    public float 获取保底比例()
    {
        // Tiers: 0.75 at five pieces, 0.6 at four, 0.45 at three, 0.3 at one or two, and 0 at
        // none.
        if (套装件数 >= 5) return 0.75f;
        if (套装件数 >= 4) return 0.6f;
        if (套装件数 >= 3) return 0.45f;
        if (套装件数 >= 1) return 0.3f;
        return 0f;
    }

    public void 应用掌握保底(character 角色)
    {
        if (角色 == null)
        {
            return;
        }

        float 比例 = 获取保底比例();
        if (比例 <= 0f)
        {
            return;
        }

        // The effect plays before the mastery check, so it still shows when every mastery is zero.
        播放元素保底特效(角色.transform.position, 比例);

        long 最高掌握 = Math.Max(角色.true_火焰掌握,
            Math.Max(角色.true_冰霜掌握,
            Math.Max(角色.true_雷电掌握,
            Math.Max(角色.true_神圣掌握,
            Math.Max(角色.true_黑暗掌握,
            Math.Max(角色.true_毒掌握, 角色.true_宠物掌握))))));

        if (最高掌握 <= 0)
        {
            return;
        }

        // For example, a highest mastery of 1000 at three pieces gives a floor of 450; masteries
        // below 450 rise to it and higher ones stay unchanged.
        long 九类保底值 = character.安全四舍五入到Long((double)最高掌握 * 比例);
        角色.true_火焰掌握 = Math.Max(角色.true_火焰掌握, 九类保底值);
        角色.true_冰霜掌握 = Math.Max(角色.true_冰霜掌握, 九类保底值);
        角色.true_雷电掌握 = Math.Max(角色.true_雷电掌握, 九类保底值);
        角色.true_神圣掌握 = Math.Max(角色.true_神圣掌握, 九类保底值);
        角色.true_黑暗掌握 = Math.Max(角色.true_黑暗掌握, 九类保底值);
        角色.true_毒掌握 = Math.Max(角色.true_毒掌握, 九类保底值);
        角色.true_宠物掌握 = Math.Max(角色.true_宠物掌握, 九类保底值);
    }

    public override void 主描述刷新()
    {
        // 30, 45, 60 and 75 match the ratios returned by 获取保底比例.
        主描述 = 格式化描述(30);
    }

    public override void 三件效果()
    {
        三件描述 = 格式化描述(45);
    }

    public override void 四件效果()
    {
        四件描述 = 格式化描述(60);
    }

    public override void 五件效果()
    {
        五件描述 = 格式化描述(75);
    }

    private static string 格式化描述(int 百分比)
    {
        string 模板 = I2.Loc.LocalizationManager.GetTranslation("套装_元素博士_基础");
        return string.Format(模板 ?? string.Empty, 百分比);
    }

    private void 播放元素保底特效(Vector3 位置, float 强度比例)
    {
        Color[] 元素色 = new Color[]
        {
            new Color(1f, 0.25f, 0.1f),
            new Color(0.2f, 0.7f, 1f),
            new Color(1f, 0.9f, 0.15f),
            new Color(1f, 1f, 0.85f),
            new Color(0.6f, 0.15f, 0.9f),
            new Color(0.25f, 0.85f, 0.3f),
        };

        // Flash size interpolates from 0.06 at ratio 0 to 0.14 at ratio 1, so a ratio of 0.75
        // gives 0.12.
        float 大小 = Mathf.Lerp(0.06f, 0.14f, 强度比例);
        for (int i = 0; i < 元素色.Length; i++)
        {
            // Six flashes sit 60 degrees apart on an ellipse 0.4 wide and 0.25 tall, raised 0.15,
            // each delayed 0.06 s more than the last.
            float 角度 = i * (360f / 6f) * Mathf.Deg2Rad;
            Vector3 偏移 = new Vector3(Mathf.Cos(角度) * 0.4f, Mathf.Sin(角度) * 0.25f + 0.15f, 0f);
            Vector3 目标 = 位置 + 偏移;
            // A per-iteration copy is needed because the lambda would otherwise capture the shared
            // loop variable and read 6 when it runs.
            int 颜色索引 = i;
            DG.Tweening.DOVirtual.DelayedCall(i * 0.06f, () =>
            {
                AffixVFXHelper.播放闪光核心特效(目标, 元素色[颜色索引], 大小, 0.45f);
            });
        }
    }
}
