/*
 * A poison-master set whose static queries return each tier's bonus for a character by reading its
 * 套装层.毒师 and comparing the piece count against 1, 3, 4 and 5. A missing character, set layer or
 * set yields no bonus: 0, or the base 10 s cooldown. 主描述刷新 fills the name and all description
 * strings from localization, with Chinese fallbacks.
 */
using UnityEngine;

/// <summary>
/// 毒师（镜世界副本专属）：
/// 1件：每次攻击概率给目标叠1层中毒（概率取自施害者佩戴的毒师套装）
/// 3件：毒掌握 +30%
/// 4件：毒爆伤害 +50%
/// 5件：毒爆冷却 10秒 → 5秒
/// </summary>
public class 毒师套装 : 套装效果
{
    /// <summary>
    /// A flat 15% chance for any piece count of 1 or more.
    /// </summary>
    private const float 基础叠毒概率 = 0.15f;
    private const float 三件毒掌握加成 = 0.30f;
    private const float 四件毒爆增伤 = 0.50f;
    private const float 五件毒爆冷却 = 5f;

    public override void 主描述刷新()
    {
        名字 = 取翻译("套装_毒师", "毒师");
        套装描述 = 取翻译("套装_毒师描述", "镜世界副本套装");
        主描述 = 取翻译("套装_毒师主描述", "每次攻击都有15%的概率给目标叠1层中毒");
        三件描述 = 取翻译("套装_毒师三件", "毒掌握+30%");
        四件描述 = 取翻译("套装_毒师四件", "毒爆造成的伤害+50%");
        五件描述 = 取翻译("套装_毒师五件", "毒爆的CD降低为5秒");
    }

    /// <summary>
    /// Returns the fallback when the translation is null or empty.
    /// </summary>
    private static string 取翻译(string key, string 兜底)
    {
        string s = I2.Loc.LocalizationManager.GetTranslation(key);
        if (!string.IsNullOrEmpty(s)) return s;
        return 兜底;
    }

    /// <summary>
    /// 静态：查询哪些角色佩戴毒师套装（1件及以上有概率触发叠毒）
    /// </summary>
    public static float 获取叠毒概率(character 攻击者)
    {
        毒师套装 套装 = 获取套装(攻击者);
        if (套装 == null || 套装.套装件数 < 1) return 0f;
        return 基础叠毒概率;
    }

    public static float 获取毒掌握加成(character 角色)
    {
        毒师套装 套装 = 获取套装(角色);
        if (套装 == null || 套装.套装件数 < 3) return 0f;
        return 三件毒掌握加成;
    }

    public static float 获取毒爆增伤(character 释放者)
    {
        毒师套装 套装 = 获取套装(释放者);
        if (套装 == null || 套装.套装件数 < 4) return 0f;
        return 四件毒爆增伤;
    }

    public static float 获取毒爆冷却秒(character 释放者)
    {
        毒师套装 套装 = 获取套装(释放者);
        // The base cooldown is 10 s. At 5 pieces it drops to 5 s.
        if (套装 == null || 套装.套装件数 < 5) return 10f;
        return 五件毒爆冷却;
    }

    private static 毒师套装 获取套装(character 角色)
    {
        // A null here makes every query return its no-bonus value.
        if (角色 == null || 角色.套装层 == null) return null;
        return 角色.套装层.毒师;
    }
}
