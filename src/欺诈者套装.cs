/*
 * A trickster set effect that turns damage from a negative buff back onto a target as direct
 * damage scaled by piece count. 返还负面Buff伤害 scales and rounds the damage, caps it at the target's
 * health, and records it. It then subtracts it, shows a purple number with ring and flash effects,
 * and starts death at zero. The description overrides fill localized templates with the matching
 * percentages. 尝试触发替身 always returns false.
 */
using UnityEngine;

public class 欺诈者套装 : 套装效果
{
    /// <summary>
    /// Tiers are checked from highest down: 5+ pieces give 0.6, 4 give 0.5, 3 give 0.4, 1–2 give
    /// 0.3, and none give 0.
    /// </summary>
    public float 获取伤害返还比例()
    {
        if (套装件数 >= 5)
        {
            return 0.6f;
        }
        if (套装件数 >= 4)
        {
            return 0.5f;
        }
        if (套装件数 >= 3)
        {
            return 0.4f;
        }
        if (套装件数 >= 1)
        {
            return 0.3f;
        }
        return 0f;
    }

    public bool 尝试触发替身()
    {
        return false;
    }

    public void 返还负面Buff伤害(character 目标, long 持续期间伤害, string 来源Buff名 = null)
    {
        if (套装件数 < 1 || 释放人 == null || 目标 == null || 持续期间伤害 <= 0L) return;
        float ratio = 获取伤害返还比例();
        if (ratio <= 0f) return;
        // 250 damage at 0.4 returns 100. The floor of 1 makes small amounts still return
        // something.
        long 返还伤害 = System.Math.Max(1L, character.安全四舍五入到Long(持续期间伤害 * (double)ratio));
        // Caps the damage at remaining health, so the recorded amount never exceeds it. A target
        // already at 0 ends here.
        long 实际伤害 = System.Math.Min(目标.true_hp, 返还伤害);
        if (实际伤害 <= 0L) return;
        string 来源 = string.IsNullOrEmpty(来源Buff名) ? "欺诈者返还" : "欺诈者返还-" + 来源Buff名;
        伤害统计工具.记录伤害(释放人, 目标, 实际伤害, 来源, false, null, 0, null, character.职业.刺客, "Set:欺诈者");
        目标.true_hp = System.Math.Max(0L, 目标.true_hp - 实际伤害);
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(目标.transform.position, 伤害数字.伤害类型.紫色, 实际伤害.ToString());
        }
        // 反伤命中视觉：紫色圆环 + 核心闪光
        Vector3 反伤中心 = 目标.transform.position;
        AffixVFXHelper.播放圆环扩散特效(反伤中心, new Color(0.55f, 0.1f, 0.75f, 0.55f), new Color(0.35f, 0.05f, 0.5f, 0f), 0.1f, 0.7f, 0.4f, 20);
        AffixVFXHelper.播放闪光核心特效(反伤中心 + Vector3.up * 0.2f, new Color(0.7f, 0.2f, 0.9f), 0.16f, 0.5f);
        if (目标.true_hp <= 0L)
        {
            // The set's wearer is credited as the killer.
            目标.凶手 = 释放人;
            目标.开始死亡();
        }
    }

    public override void 主描述刷新()
    {
        string template = I2.Loc.LocalizationManager.GetTranslation("套装_欺诈者_基础");
        // The 30/40/50/60 values are the return ratios as percentages. A null template formats as
        // empty.
        主描述 = string.Format(template ?? string.Empty, 30);
    }

    public override void 三件效果()
    {
        string template = I2.Loc.LocalizationManager.GetTranslation("套装_欺诈者_成长");
        三件描述 = string.Format(template ?? string.Empty, 40);
    }

    public override void 四件效果()
    {
        string template = I2.Loc.LocalizationManager.GetTranslation("套装_欺诈者_成长");
        四件描述 = string.Format(template ?? string.Empty, 50);
    }

    public override void 五件效果()
    {
        string template = I2.Loc.LocalizationManager.GetTranslation("套装_欺诈者_成长");
        五件描述 = string.Format(template ?? string.Empty, 60);
    }
}
