/*
 * Casts a chalice that is spawned on the bullet layer after a half-second delay and then pulses
 * every half second for six seconds. 圣杯_技能 computes the heal and damage values from skill level
 * and holy mastery and hands them, with the caster, to the spawned 圣杯单位. That unit scans the
 * caster's active affixes to pick one of four pulse modes. Each pulse may heal or restore a player
 * and then damage enemies, with 允许回血 and 允许减血 acting as one-shot gates that Update reopens.
 * Targets rotate by index across pulses in three of the modes.
 */
using System.Collections;
using UnityEngine;
using I2.Loc;

public class 圣杯_技能 : SkillBase
{
    // 圣杯默认属性基础倍率：10% * 神圣掌握
    private const float 基础神圣掌握倍率 = 0.10f;

    /// <summary>
    /// The multiplier is the 0.10 base plus one fifth of what 获取额外属性增伤值 returns for that base. When
    /// that call returns 0 the result is 0.10, which the description shows as 10.
    /// </summary>
    private float 获取神圣掌握倍率()
    {
        return 基础神圣掌握倍率 + 获取额外属性增伤值(基础神圣掌握倍率) * 0.20f;
    }
    
    public override void 生成主描述()
    {
        // The heal and damage shown here are the flat per-level parts used in 释放技能, before the
        // mastery bonus and the 1.7 factor are added; level 3 shows 30 and 15.
        int 等级 = this.等级 * 10;
        int 等级2 = this.等级 * 5;
        string 属性名 = "<color=#F6C24E>" + LocalizationManager.GetTranslation("角色面板_神圣掌握") + "</color>";
        string 属性倍率描述 = string.Format(
            LocalizationManager.GetTranslation("技能_元素加成"),
            属性名,
            Mathf.RoundToInt(获取神圣掌握倍率() * 100f).ToString()
        );
        // The 6 seconds in the text matches the 持续时间 that 释放技能 gives the unit.
        主描述 = string.Format(LocalizationManager.GetTranslation("技能_圣杯描述"), 等级, 等级2) + "\n" + 属性倍率描述 + "\n"  + string.Format(LocalizationManager.GetTranslation("通用描述_持续秒数"), 6);
    }
    
    public override IEnumerator 释放技能()
    {
        // The chalice appears half a second after the cast starts.
        yield return new WaitForSeconds(0.5f);
        // The spawn point sits above the caster, and its 0.15 offset is multiplied by the scene
        // scale from the settings UI.
        Vector3 生成点 = 释放者.transform.position + new Vector3(0f, 0.15f * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放, 0f);
        GameObject obj = GameObject.Instantiate(子弹, 生成点, Quaternion.identity, 层级.Instance.子弹层);
        
        long 神圣掌握值 = 释放者.GetComponent<character>().true_神圣掌握;
        if (obj != null)
        {
            float 有效倍率 = 获取神圣掌握倍率();
            int 增益属性 = Mathf.RoundToInt(神圣掌握值 * 有效倍率);
            // Each value is the flat part plus the mastery bonus, times 1.7. Example: level 2,
            // holy mastery 100 and multiplier 0.10 give a bonus of 10, a heal of (20+10)*1.7 = 51
            // and damage of (10+10)*1.7 = 34.
            int 回复 = Mathf.RoundToInt((this.等级 * 10 + 增益属性) * 1.7f);
            int 减少 = Mathf.RoundToInt((this.等级 * 5 + 增益属性) * 1.7f);
            
            float 治疗加成 = TalentEffectHelper.获取技能治疗加成(释放者.GetComponent<character>(), "圣杯");
            // The talent healing bonus scales both numbers. With 0.2 the example becomes 61 and 41
            // after rounding.
            if (治疗加成 > 0)
            {
                回复 = Mathf.RoundToInt(回复 * (1f + 治疗加成));
                减少 = Mathf.RoundToInt(减少 * (1f + 治疗加成));
            }
            
            // These assignments replace the component's defaults of 20, 10 and 5.1.
            obj.GetComponent<圣杯单位>().回复 = 回复;
            obj.GetComponent<圣杯单位>().减少 = 减少;
            obj.GetComponent<圣杯单位>().持续时间 = 6;
            obj.GetComponent<圣杯单位>().释放者 = 释放者;
            // This call sets the flags right away; Start scans again before the unit's first
            // Update.
            obj.GetComponent<圣杯单位>().检测圣杯词条();
        }
    }
}

/// <summary>
/// Sits on the spawned chalice, fires pulses from Update, picks its mode from the caster's affixes
/// and destroys itself when 持续时间 runs out.
/// </summary>
public class 圣杯单位 : MonoBehaviour
{
    /// <summary>
    /// Seconds since the last pulse. Update fires a pulse once this exceeds 0.5 and then resets it
    /// to 0.
    /// </summary>
    public float 触发时间;
    
    public character 释放者;

    public Transform 玩家层;
    /// <summary>
    /// Round-robin position in 玩家层. It is advanced before each pulse, so with two or more players
    /// the first pulse targets child 1.
    /// </summary>
    public int 玩家索引;
    public character 目标玩家;

    /// <summary>
    /// Heal per pulse for players, or mana per pulse in the 克莱因杯 mode; 释放技能 replaces this value.
    /// </summary>
    public int 回复 = 20;

    public int 敌人索引;
    public character 目标敌人;
    /// <summary>
    /// Raw damage per pulse, before crit and defence are applied; 释放技能 replaces this value.
    /// </summary>
    public int 减少 = 10;
    public Transform 敌人层;



    /// <summary>
    /// Remaining lifetime in seconds. 释放技能 sets it to 6, which allows roughly a dozen pulses.
    /// </summary>
    public float 持续时间 = 5.1f;

    /// <summary>
    /// These gates cover the heal half and the damage half of a pulse. Update sets both to true at
    /// each pulse, and each effect clears them once used, so each half runs at most once per pulse.
    /// </summary>
    public bool 允许回血 = true;
    public bool 允许减血 = true;
    /// <summary>
    /// Mode flags filled by 检测圣杯词条. 堕落圣杯词条 keeps the matching affix because its 属性增伤百分比 drives that
    /// mode's damage.
    /// </summary>
    private bool 有堕落圣杯;
    private bool 有智能圣杯;
    private bool 有克莱因杯;
    private 词条base 堕落圣杯词条;
    
    private void Start()
    {
        // The layers are fetched here, so Update and every effect rely on Start having run.
        玩家层 = 层级.Instance.玩家层;
        敌人层 = 层级.Instance.敌人层;
        
        检测圣杯词条();
    }
    
    // 检测并存储圣杯相关词条（供外部调用刷新）
    public void 检测圣杯词条()
    {
        // With no caster the scan is skipped and the flags keep their previous values.
        if (释放者 == null) return;
        
        // All flags are cleared first, so a rescan reflects only the affixes that are active now.
        有堕落圣杯 = false;
        有智能圣杯 = false;
        有克莱因杯 = false;
        堕落圣杯词条 = null;
        
        var activeAffixes = 释放者.获取当前生效词条();
        for (int i = 0; i < activeAffixes.Count; i++)
        {
            var affix = activeAffixes[i];
            if (affix == null) continue;
            
            string affixName = affix.词条名称;
            if (string.IsNullOrEmpty(affixName)) continue;
            
            // Matching is by substring on the affix name. The else-if chain lets one affix set at
            // most one flag, and with several 堕落圣杯 matches the last one is kept.
            if (affixName.Contains("堕落圣杯"))
            {
                有堕落圣杯 = true;
                堕落圣杯词条 = affix;
            }
            else if (affixName.Contains("智能圣杯"))
            {
                有智能圣杯 = true;
            }
            else if (affixName.Contains("克莱因杯"))
            {
                有克莱因杯 = true;
            }
        }
    }
    
    private void 执行圣杯效果()
    {
        // With no matching affix the default mode runs. Otherwise exactly one mode runs, in the
        // order 堕落圣杯, then 智能圣杯, then 克莱因杯.
        if (!有堕落圣杯 && !有智能圣杯 && !有克莱因杯)
        {
            执行默认圣杯效果();
            return;
        }
        
        if (有堕落圣杯)
        {
            执行堕落圣杯效果();
        }
        else if (有智能圣杯)
        {
            执行智能圣杯效果();
        }
        else if (有克莱因杯)
        {
            执行克莱因杯效果();
        }
    }
    
    private void 执行堕落圣杯效果()
    {
        // This mode never heals, so the heal gate is closed at the start of the pulse.
        允许回血 = false;
        
        if (允许减血 && 堕落圣杯词条 != null)
        {
            if (敌人层 != null && 敌人层.childCount > 0)
            {
                // Damage is the caster's dark mastery times the affix percentage times 12, and
                // never below 1. Example: mastery 100 with 0.05 gives 60.
                int 基础伤害 = Mathf.Max(1, character.安全四舍五入到Int(
                    (double)释放者.true_黑暗掌握 * 堕落圣杯词条.属性增伤百分比 * 12));
                
                // A single crit roll covers every enemy hit in this pulse.
                bool 是暴击 = false;
                if (释放者 != null && Random.value < 释放者.true_暴击概率)
                {
                    是暴击 = true;
                    基础伤害 = Mathf.Max(1, character.安全四舍五入到Int(基础伤害 * character.计算暴击倍率(释放者.true_暴击伤害)));
                }
                
                // Every child of the enemy layer is hit, except non-monsters, dead units and units
                // already at 0 hp.
                for (int i = 0; i < 敌人层.childCount; i++)
                {
                    character 敌人 = 敌人层.GetChild(i).GetComponent<character>();
                    if (敌人 == null || 敌人.角色队伍 != character.队伍.怪物 || 敌人.状态 == 角色状态.死亡 || 敌人.true_hp <= 0)
                        continue;
                    
                    // Damage comes from character.计算防御后伤害 with the fixed arguments shown. A result
                    // of 0 or less skips that enemy, with no floating text, no stats and no hit
                    // reaction.
                    int 实际伤害 = character.计算防御后伤害(敌人, 基础伤害, 释放者,
                        防御k: 150f, 最低伤害比例: -1f);
                    if (实际伤害 <= 0) continue;
                    
                    敌人.true_hp -= 实际伤害;
                    // HP is clamped at 0 before the death check.
                    if (敌人.true_hp <= 0) 敌人.true_hp = 0;
                    
                    if (GamePlay.Instance != null)
                    {
                        // A leading ! marks a crit in the floating text.
                        string 飞字文本 = 是暴击 ? "!" + 实际伤害.ToString() : 实际伤害.ToString();
                        GamePlay.Instance.发射飞字(敌人.transform.position,
                            是暴击 ? 伤害数字.伤害类型.暴击 : 伤害数字.伤害类型.紫色, 飞字文本);
                    }
                    
                    if (释放者 != null)
                    {
                        // The damage is recorded under the source name 圣杯.
                        伤害统计工具.记录伤害(释放者, 敌人, 实际伤害, "圣杯",
                            是暴击, 释放者.战技, 0, null, character.职业.刺客, null, false);
                    }
                    
                    // A killing blow sets the caster as 凶手 before death starts; otherwise the hit
                    // reaction plays.
                    if (敌人.true_hp <= 0)
                    {
                        敌人.凶手 = 释放者;
                        敌人.开始死亡();
                    }
                    else
                    {
                        敌人.开始受伤();
                    }
                }
            }
            允许减血 = false;
        }
    }
    
    private void 执行智能圣杯效果()
    {
        if (允许回血)
        {
            // The player with the lowest health fraction wins. Because the search starts at 1 and
            // uses a strict less-than, players at full health are never chosen, and if everyone is
            // full nobody is healed. Example: with 50/100 and 30/100, the second player is chosen.
            character 最低血量目标 = null;
            float 最低血量百分比 = 1f;
            
            for (int i = 0; i < 玩家层.childCount; i++)
            {
                character 玩家 = 玩家层.GetChild(i).GetComponent<character>();
                if (玩家 != null && 玩家.状态 != 角色状态.死亡 && 玩家.true_maxHP > 0)
                {
                    float 当前血量百分比 = (float)玩家.true_hp / 玩家.true_maxHP;
                    if (当前血量百分比 < 最低血量百分比)
                    {
                        最低血量百分比 = 当前血量百分比;
                        最低血量目标 = 玩家;
                    }
                }
            }
            
            if (最低血量目标 != null)
            {
                // The talent bonus multiplies 回复, which already includes the healing bonus applied
                // in 释放技能.
                int 实际回复 = 回复;
                if (释放者 != null && 天赋管理器.Instance != null)
                {
                    float 治疗专精加成 = 天赋管理器.Instance.获取天赋浮点加成(释放者, "node_41_priest_sanctuary");
                    if (治疗专精加成 > 0)
                    {
                        实际回复 = Mathf.RoundToInt(回复 * (1f + 治疗专精加成));
                    }
                }
                
                bool 是暴击 = false;
                if (释放者 != null && Random.value < 释放者.true_暴击概率)
                {
                    是暴击 = true;
                    实际回复 = Mathf.RoundToInt(实际回复 * character.计算暴击倍率(释放者.true_暴击伤害));
                }
                
                // Healing is capped at max HP, but 治疗统计 still adds the full amount, including any
                // overheal.
                最低血量目标.true_hp = System.Math.Min(最低血量目标.true_maxHP, 最低血量目标.true_hp + 实际回复);
                释放者.治疗统计 += 实际回复;
                
                // A healing crit is shown as !+ followed by the amount; a normal heal shows only
                // the number.
                string 飞字文本 = 是暴击 ? "!+" + 实际回复.ToString() : 实际回复.ToString();
                GamePlay.Instance.发射飞字(最低血量目标.transform.position,
                    是暴击 ? 伤害数字.伤害类型.治疗暴击 : 伤害数字.伤害类型.治疗, 飞字文本);
            }
            
            允许回血 = false;
        }
        
        if (允许减血)
        {
            if (敌人层 != null && 敌人层.childCount > 0)
            {
                // This half hits a single target at the rotating enemy index, and only if it is a
                // monster; dead enemies are not filtered out here.
                目标敌人 = 敌人层.GetChild(敌人索引).GetComponent<character>();
                if (目标敌人 != null && 目标敌人.角色队伍 == character.队伍.怪物)
                {
                    int 基础减少 = 减少;
                    bool 是暴击 = false;
                    if (释放者 != null && Random.value < 释放者.true_暴击概率)
                    {
                        是暴击 = true;
                        基础减少 = character.安全四舍五入到Int(基础减少 * character.计算暴击倍率(释放者.true_暴击伤害));
                    }
                    
                    int 实际伤害 = character.计算防御后伤害(目标敌人, 基础减少, 释放者,
                        防御k: 150f, 最低伤害比例: -1f);
                    
                    // A non-positive result closes the damage gate and leaves the method; the heal
                    // half has already run by this point.
                    if (实际伤害 <= 0)
                    {
                        允许减血 = false;
                        return;
                    }
                    
                    目标敌人.true_hp -= 实际伤害;
                    if (目标敌人.true_hp <= 0) 目标敌人.true_hp = 0;
                    
                    if (GamePlay.Instance != null)
                    {
                        string 飞字文本 = 是暴击 ? "!" + 实际伤害.ToString() : 实际伤害.ToString();
                        GamePlay.Instance.发射飞字(目标敌人.transform.position,
                            是暴击 ? 伤害数字.伤害类型.暴击 : 伤害数字.伤害类型.紫色, 飞字文本);
                    }
                    
                    if (释放者 != null)
                    {
                        伤害统计工具.记录伤害(释放者, 目标敌人, 实际伤害, "圣杯",
                            是暴击, 释放者.战技, 0, null, character.职业.刺客, null, false);
                    }
                    
                    if (目标敌人.true_hp <= 0)
                    {
                        目标敌人.凶手 = 释放者;
                        目标敌人.开始死亡();
                    }
                    else
                    {
                        目标敌人.开始受伤();
                    }
                }
            }
            允许减血 = false;
        }
    }
    
    private void 执行克莱因杯效果()
    {
        if (允许回血)
        {
            // Mana goes to the player at the rotating index, with no talent bonus and no crit.
            目标玩家 = 玩家层.GetChild(玩家索引).GetComponent<character>();
            if (目标玩家 != null && 目标玩家.状态 != 角色状态.死亡)
            {
                // Mana is capped at max MP.
                目标玩家.true_mp = System.Math.Min(目标玩家.true_maxMP, 目标玩家.true_mp + 回复);
                GamePlay.Instance.发射飞字(目标玩家.transform.position, 伤害数字.伤害类型.回蓝, 回复.ToString());
            }
            允许回血 = false;
        }
        
        if (允许减血)
        {
            if (敌人层 != null && 敌人层.childCount > 0)
            {
                目标敌人 = 敌人层.GetChild(敌人索引).GetComponent<character>();
                if (目标敌人 != null && 目标敌人.角色队伍 == character.队伍.怪物)
                {
                    int 基础减少 = 减少;
                    bool 是暴击 = false;
                    if (释放者 != null && Random.value < 释放者.true_暴击概率)
                    {
                        是暴击 = true;
                        基础减少 = character.安全四舍五入到Int(基础减少 * character.计算暴击倍率(释放者.true_暴击伤害));
                    }
                    
                    int 实际伤害 = character.计算防御后伤害(目标敌人, 基础减少, 释放者,
                        防御k: 150f, 最低伤害比例: -1f);
                    
                    if (实际伤害 <= 0)
                    {
                        允许减血 = false;
                        return;
                    }
                    
                    目标敌人.true_hp -= 实际伤害;
                    if (目标敌人.true_hp <= 0) 目标敌人.true_hp = 0;
                    
                    if (GamePlay.Instance != null)
                    {
                        string 飞字文本 = 是暴击 ? "!" + 实际伤害.ToString() : 实际伤害.ToString();
                        GamePlay.Instance.发射飞字(目标敌人.transform.position,
                            是暴击 ? 伤害数字.伤害类型.暴击 : 伤害数字.伤害类型.紫色, 飞字文本);
                    }
                    
                    if (释放者 != null)
                    {
                        伤害统计工具.记录伤害(释放者, 目标敌人, 实际伤害, "圣杯",
                            是暴击, 释放者.战技, 0, null, character.职业.刺客, null, false);
                    }
                    
                    if (目标敌人.true_hp <= 0)
                    {
                        目标敌人.凶手 = 释放者;
                        目标敌人.开始死亡();
                    }
                    else
                    {
                        目标敌人.开始受伤();
                    }
                }
            }
            允许减血 = false;
        }
    }
    
    private void 执行默认圣杯效果()
    {
        if (允许回血)
        {
            // The default heal targets the player at the rotating index rather than the one with
            // the lowest health. It uses the same talent bonus and crit as the 智能圣杯 heal.
            目标玩家 = 玩家层.GetChild(玩家索引).GetComponent<character>();
            if (目标玩家 != null && 目标玩家.状态 != 角色状态.死亡)
            {
                int 实际回复 = 回复;
                if (释放者 != null && 天赋管理器.Instance != null)
                {
                    float 治疗专精圣光加成 = 天赋管理器.Instance.获取天赋浮点加成(释放者, "node_41_priest_sanctuary");
                    if (治疗专精圣光加成 > 0)
                    {
                        实际回复 = Mathf.RoundToInt(回复 * (1f + 治疗专精圣光加成));
                    }
                }

                bool 是暴击 = false;
                if (释放者 != null && Random.value < 释放者.true_暴击概率)
                {
                    是暴击 = true;
                    实际回复 = Mathf.RoundToInt(实际回复 * character.计算暴击倍率(释放者.true_暴击伤害));
                }

                目标玩家.true_hp = System.Math.Min(目标玩家.true_maxHP, 目标玩家.true_hp + 实际回复);
                释放者.治疗统计 += 实际回复;

                string 飞字文本 = 是暴击 ? "!+" + 实际回复.ToString() : 实际回复.ToString();
                GamePlay.Instance.发射飞字(目标玩家.transform.position, 是暴击 ? 伤害数字.伤害类型.治疗暴击 : 伤害数字.伤害类型.治疗, 飞字文本);
            }
            允许回血 = false;
        }
        
        if (允许减血)
        {
            if (敌人层 != null && 敌人层.childCount > 0)
            {
                // This is the same single-target damage as in the other two rotating modes.
                目标敌人 = 敌人层.GetChild(敌人索引).GetComponent<character>();
                if (目标敌人 != null && 目标敌人.角色队伍 == character.队伍.怪物)
                {
                    int 基础减少 = 减少;
                    bool 是暴击 = false;
                    if (释放者 != null && Random.value < 释放者.true_暴击概率)
                    {
                        是暴击 = true;
                        基础减少 = character.安全四舍五入到Int(基础减少 * character.计算暴击倍率(释放者.true_暴击伤害));
                    }
                    
                    int 实际伤害 = character.计算防御后伤害(目标敌人, 基础减少, 释放者,
                        防御k: 150f, 最低伤害比例: -1f);
                    
                    if (实际伤害 <= 0)
                    {
                        允许减血 = false;
                        return;
                    }
                    
                    目标敌人.true_hp -= 实际伤害;
                    if (目标敌人.true_hp <= 0) 目标敌人.true_hp = 0;
                    
                    if (GamePlay.Instance != null)
                    {
                        string 飞字文本 = 是暴击 ? "!" + 实际伤害.ToString() : 实际伤害.ToString();
                        GamePlay.Instance.发射飞字(目标敌人.transform.position,
                            是暴击 ? 伤害数字.伤害类型.暴击 : 伤害数字.伤害类型.紫色, 飞字文本);
                    }
                    
                    if (释放者 != null)
                    {
                        伤害统计工具.记录伤害(释放者, 目标敌人, 实际伤害, "圣杯",
                            是暴击, 释放者.战技, 0, null, character.职业.刺客, null, false);
                    }
                    
                    if (目标敌人.true_hp <= 0)
                    {
                        目标敌人.凶手 = 释放者;
                        目标敌人.开始死亡();
                    }
                    else
                    {
                        目标敌人.开始受伤();
                    }
                }
            }
            允许减血 = false;
        }
    }
    
    void Update()
    {
        // The lifetime and the pulse timer advance together each frame.
        持续时间 -= Time.deltaTime;
        
        触发时间 += Time.deltaTime;
        
        // A pulse fires once more than 0.5 s has built up. Resetting the timer to 0 discards any
        // leftover time.
        if (触发时间 > 0.5f)
        {
            触发时间 = 0f;
            
            允许回血 = true;
            允许减血 = true;
            
            // Both indices advance before the effect runs and wrap to 0, so successive pulses walk
            // through players and enemies in child order.
            玩家索引++;
            if (玩家索引 >= 玩家层.childCount)
            {
                玩家索引 = 0;
            }
            
            if (敌人层 != null && 敌人层.childCount > 0)
            {
                敌人索引++;
                if (敌人索引 >= 敌人层.childCount)
                {
                    敌人索引 = 0;
                }
            }
            
            执行圣杯效果();
        }
        
        if (持续时间 <= 0)
        {
            // Destroy takes effect at the end of the frame, so the index checks below still run in
            // this frame.
            Destroy(gameObject);
        }
        
        // If the player index is greater than the current child count, a random index in range
        // replaces it.
        if (玩家索引 > 玩家层.childCount)
        {
            玩家索引 = Random.Range(0, 玩家层.childCount);
        }
        
        // Likewise, the enemy index is re-picked at random once it reaches the enemy count.
        if (敌人层 != null && 敌人层.childCount > 0 && 敌人索引 >= 敌人层.childCount)
        {
            敌人索引 = Random.Range(0, 敌人层.childCount);
        }
    }
}
