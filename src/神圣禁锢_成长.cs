/*
 * Holy skills: 神圣禁锢 places one bullet over every enemy, and 群体治愈 heals every child of the player
 * layer and then every child of the pet area. Each heal is computed per target from 计算基础治疗值,
 * scaled in turn by the bulwark talent, the sanctuary talent and the skill-heal bonus, then by an
 * independent crit roll, and clamped to the target's maximum health. The bulwark talent also
 * restores mana in proportion to the final heal. The _成长 classes only write description text onto
 * the SkillBase on the same object.
 */
using System;
using System.Collections;
using I2.Loc;
using UnityEngine;

public class 神圣禁锢_成长 : 技能成长
{
    public override void 生成主描述()
    {
        // Writes onto the SkillBase on the same object rather than onto this component, so that
        // component must be present.
        this.GetComponent<SkillBase>().主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_神圣禁锢描述");
    }
}

public class 神圣禁锢_技能 : SkillBase
{
    public override void 生成主描述()
    {
        主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_神圣禁锢描述");
    }

    public override IEnumerator 释放技能()
    {
        // Nothing is spawned during the first half second of the cast.
        yield return new WaitForSeconds(0.5f);

        // Enemies are read after the delay; one bullet is created for each direct child of the
        // enemy layer, 0.3 units above it.
        if (层级.Instance.敌人层.childCount >0)
        {
            foreach (Transform 敌人 in 层级.Instance.敌人层)
            {
                创建自由子弹(子弹, 敌人.position + new Vector3(0, 0.3f, 0));
            }
        }
    }
}

public class 群体治愈_成长 : 技能成长
{
    public override void 生成主描述()
    {
        var getComponent = this.GetComponent<SkillBase>();
        // Level 2 shows 150, the same flat part used in the heal of 群体治愈_技能.
        int persistentValue = 50 + getComponent.等级 * 50;
        getComponent.主描述 = string.Format(LocalizationManager.GetTranslation("技能_群体治愈描述"), persistentValue);
    }
}

public class 群体治愈_技能 : SkillBase
{
    // 群体治愈 50% * 神圣掌握的治疗倍率
    private const float 基础神圣掌握倍率 = 0.50f; // 50%

    private void Start()
    {
        // Marks the skill as a heal for code that reads 是治疗技能.
        是治疗技能 = true;
    }

    private float 获取神圣掌握倍率()
    {
        // Adds whatever 获取额外属性增伤值 returns for the 0.5 base; with no extra the ratio stays 0.5.
        return 基础神圣掌握倍率 + 获取额外属性增伤值(基础神圣掌握倍率);
    }

    private long 计算基础治疗值()
    {
        // 固定公式：(50 + 等级*50 + 神圣掌握*倍率) * 1.7
        float ratio = 获取神圣掌握倍率();
        // Example: level 1 with 200 holy mastery and ratio 0.5 gives (50 + 50 + 100) × 1.7 = 340.
        return (long)Math.Round((50 + 等级 * 50 + (double)释放者.true_神圣掌握 * ratio) * 1.7);
    }

    public override void 生成主描述()
    {
        // The local shadows the field and holds the flat heal shown to the player; level 3 gives
        // 200.
        int 等级 = this.等级 * 50 + 50;
        string 属性名 = "<color=#F6C24E>" + LocalizationManager.GetTranslation("角色面板_神圣掌握") + "</color>";
        // The ratio is shown as a whole percent, 50 when nothing extra applies.
        string 属性倍率描述 = string.Format(
            LocalizationManager.GetTranslation("技能_元素加成"),
            属性名,
            Mathf.RoundToInt(获取神圣掌握倍率() * 100f).ToString()
        );
        主描述 = string.Format(LocalizationManager.GetTranslation("技能_群体治愈描述"), 等级) + "\n" + 属性倍率描述;
    }

    public override IEnumerator 释放技能()
    {
        yield return new WaitForSeconds(0.5f);
        // The spawned object is not referenced again here; the healing below runs without it.
        GameObject 光剑 = GameObject.Instantiate(子弹, 释放者.transform.position + new Vector3(0, 0.3f, 0), Quaternion.identity, 层级.Instance.子弹层);

        if (层级.Instance.玩家层.childCount >0)
        {
            foreach (Transform 玩家 in 层级.Instance.玩家层)
            {
                // The base is recomputed for each target and each target gets its own crit roll,
                // so heals in one cast can differ.
                long 基础值 = 计算基础治疗值();
                int 盾牌等级 = 天赋管理器.Instance != null ? 天赋管理器.Instance.获取天赋点数(释放者, "node_40_bsp_bulwark") : 0;
                if (盾牌等级 > 0)
                {
                    // Each bulwark point adds 5 %: with 2 points, 340 becomes 374.
                    基础值 = (long)Math.Round(基础值 * (1 + 0.05 * 盾牌等级));
                }

                if (天赋管理器.Instance != null)
                {
                    float 治疗专精加成 = 天赋管理器.Instance.获取天赋浮点加成(释放者, "node_41_priest_sanctuary");
                    if (治疗专精加成 > 0)
                    {
                        基础值 = (long)Math.Round(基础值 * (1.0 + 治疗专精加成));
                        // The original value in this log is recovered by dividing back, so it can
                        // differ from the real pre-bonus amount by rounding.
                        UnityEngine.Debug.Log($"[治疗专精天赋] 角色: {释放者.Cname}, 治疗专精加成: {治疗专精加成}, 原始治疗: {(long)(基础值 / (1.0 + 治疗专精加成))}, 最终治疗: {基础值}");
                    }
                }

                float 技能治疗加成 = TalentEffectHelper.获取技能治疗加成(释放者, "");
                if (技能治疗加成 > 0)
                {
                    基础值 = (long)Math.Round(基础值 * (1.0 + 技能治疗加成));
                }

                bool 是暴击 = false;
                if (释放者.true_暴击概率 > 0 && UnityEngine.Random.value < 释放者.true_暴击概率)
                {
                    是暴击 = true;
                    // A negative crit damage counts as zero, so a crit never heals less than a
                    // normal heal.
                    float 暴击效果倍率 = 1f + Mathf.Max(0f, 释放者.true_暴击伤害);
                    基础值 = (long)Math.Round(基础值 * 暴击效果倍率);
                }

                // The statistic counts the full heal, including any part lost to the clamp below.
                释放者.治疗统计 += 基础值;
                玩家.GetComponent<character>().true_hp += 基础值;

                if (玩家.GetComponent<character>().true_hp > 玩家.GetComponent<character>().true_maxHP)
                {
                    玩家.GetComponent<character>().true_hp = 玩家.GetComponent<character>().true_maxHP;
                }

                // Crits are shown with a "!+" prefix and the crit number type.
                GamePlay.Instance.发射飞字(玩家.transform.position, 是暴击 ? 伤害数字.伤害类型.治疗暴击 : 伤害数字.伤害类型.治疗, 是暴击 ? "!+" + 基础值.ToString() : 基础值.ToString());

                if (是暴击)
                {
                    // Runs once per critical heal, so one cast can trigger it several times.
                    TalentEffectHelper.触发仁慈(释放者);
                }

                if (盾牌等级 > 0)
                {
                    character 玩家角色 = 玩家.GetComponent<character>();
                    if (玩家角色 != null)
                    {
                        long 原蓝量 = 玩家角色.true_mp;
                        // Mana gained is 20 % of the final heal per bulwark point: 374 with 2
                        // points gives 149.6, rounded to 150, then capped at maximum mana.
                        long 蓝量提升 = (long)Math.Round(基础值 * 0.20 * 盾牌等级);
                        玩家角色.true_mp = Math.Min(玩家角色.true_mp + 蓝量提升, 玩家角色.true_maxMP);
                        // Only the mana actually added after the cap is shown, and nothing is
                        // shown when the target was already full.
                        long 实际增加 = 玩家角色.true_mp - 原蓝量;
                        if (实际增加 > 0 && GamePlay.Instance != null)
                        {
                            GamePlay.Instance.发射飞字(玩家角色.transform.position, 伤害数字.伤害类型.回蓝, 实际增加.ToString());
                        }
                    }
                }
            }
        }

        if (层级.Instance.宠物区.childCount >0)
        {
            // The same per-target steps as the player loop, applied to every child of the pet
            // area.
            foreach (Transform 玩家 in 层级.Instance.宠物区)
            {
                long 基础值 = 计算基础治疗值();
                int 盾牌等级 = 天赋管理器.Instance != null ? 天赋管理器.Instance.获取天赋点数(释放者, "node_40_bsp_bulwark") : 0;
                if (盾牌等级 > 0)
                {
                    基础值 = (long)Math.Round(基础值 * (1 + 0.05 * 盾牌等级));
                }

                if (天赋管理器.Instance != null)
                {
                    float 治疗专精加成 = 天赋管理器.Instance.获取天赋浮点加成(释放者, "node_41_priest_sanctuary");
                    if (治疗专精加成 > 0)
                    {
                        基础值 = (long)Math.Round(基础值 * (1.0 + 治疗专精加成));
                    }
                }

                float 技能治疗加成_宠物 = TalentEffectHelper.获取技能治疗加成(释放者, "");
                if (技能治疗加成_宠物 > 0)
                {
                    基础值 = (long)Math.Round(基础值 * (1.0 + 技能治疗加成_宠物));
                }

                bool 是暴击 = false;
                if (释放者.true_暴击概率 > 0 && UnityEngine.Random.value < 释放者.true_暴击概率)
                {
                    是暴击 = true;
                    float 暴击效果倍率 = 1f + Mathf.Max(0f, 释放者.true_暴击伤害);
                    基础值 = (long)Math.Round(基础值 * 暴击效果倍率);
                }

                释放者.治疗统计 += 基础值;
                玩家.GetComponent<character>().true_hp += 基础值;

                if (玩家.GetComponent<character>().true_hp > 玩家.GetComponent<character>().true_maxHP)
                {
                    玩家.GetComponent<character>().true_hp = 玩家.GetComponent<character>().true_maxHP;
                }

                GamePlay.Instance.发射飞字(玩家.transform.position, 是暴击 ? 伤害数字.伤害类型.治疗暴击 : 伤害数字.伤害类型.治疗, 是暴击 ? "!+" + 基础值.ToString() : 基础值.ToString());

                if (是暴击)
                {
                    TalentEffectHelper.触发仁慈(释放者);
                }

                if (盾牌等级 > 0)
                {
                    character 宠物角色 = 玩家.GetComponent<character>();
                    if (宠物角色 != null)
                    {
                        long 原蓝量 = 宠物角色.true_mp;
                        long 蓝量提升 = (long)Math.Round(基础值 * 0.20 * 盾牌等级);
                        宠物角色.true_mp = Math.Min(宠物角色.true_mp + 蓝量提升, 宠物角色.true_maxMP);
                        long 实际增加 = 宠物角色.true_mp - 原蓝量;
                        if (实际增加 > 0 && GamePlay.Instance != null)
                        {
                            GamePlay.Instance.发射飞字(宠物角色.transform.position, 伤害数字.伤害类型.回蓝, 实际增加.ToString());
                        }
                    }
                }
            }
        }

        // Called once per cast after both loops, even when no target was healed.
        TalentEffectHelper.触发神迹(释放者);
    }
}
