/*
 * Folds building, equipment, gem, passive-skill and talent bonuses into the character's true_ stat
 * fields, and also handles attack range, a physics jump, buff clearing, revive immunity, chest
 * drops and SPUM appearance refresh. Each stat method only adds to or multiplies the current
 * totals, so percentage bonuses scale whatever has already been accumulated, and the order in
 * which these methods are called changes the final numbers. 增加装备 feeds each non-null gem slot to
 * 增加镶嵌, and 应用天赋加成 sends each invested talent through 应用单项天赋加成. Moving a player into the waiting
 * area fires OnTransformParentChanged, which clears both buff containers through 清空Buff容器, and the
 * static _天赋诊断已记录 set of instance IDs is shared by every character.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public partial class character : CharacterBase
{
    /// <summary>
    /// Applies the bonus of the building this character is stationed in, and only for buildings of
    /// type 增益. Both values grow with building level as base plus (level − 1) × per-level step, so
    /// level 1 gets the base alone. For example, an integer base of 10 with a step of 5 at level 3
    /// gives 20, and a float base of 0.1 with a step of 0.05 gives 0.2, a multiplier of 1.2.
    /// </summary>
    public void 匹配入驻()
	{
        if (this.正在入驻.类型 != 建筑项.建筑类型.增益)
        {
            return;
        }
        int 整数增益or产出 = this.正在入驻.整数增益or产出 + ((this.正在入驻.建筑等级 - 1) * this.正在入驻.升级_整数增益or产出);
        float 浮加 = this.正在入驻.浮点数增益 + ((float)(this.正在入驻.建筑等级 - 1) * this.正在入驻.升级_浮点数增益);
        // Any positive float value switches the counted stats to percentage mode, in which the
        // integer value is ignored entirely. A zero or negative float falls back to adding the
        // integer.
        bool 是百分比 = 浮加 > 0f;
        float 主档位乘数 = 1f + 浮加;
        switch (this.正在入驻.增益)
        {
            case 建筑项.增益属性.hp:
                this.true_maxHP = 是百分比 ? ClampToPositiveLong(安全四舍五入到Long(this.true_maxHP * (1.0 + 浮加))) : ClampToPositiveLong(this.true_maxHP + 整数增益or产出);
                break;
            case 建筑项.增益属性.mp:
                this.true_maxMP = 是百分比 ? ClampToPositiveLong(安全四舍五入到Long(this.true_maxMP * (1.0 + 浮加))) : ClampToPositiveLong(this.true_maxMP + 整数增益or产出);
                break;
            case 建筑项.增益属性.魔法回复:
                this.true_MP回复 = 是百分比 ? this.SafeMulInt(this.true_MP回复, 主档位乘数) : this.true_MP回复 + 整数增益or产出;
                break;
            case 建筑项.增益属性.生命回复:
                this.true_HP回复 = 是百分比 ? this.SafeMulInt(this.true_HP回复, 主档位乘数) : this.true_HP回复 + 整数增益or产出;
                break;
            case 建筑项.增益属性.物理攻击:
                this.true_最大物理伤害 = 是百分比 ? this.SafeMulInt(this.true_最大物理伤害, 主档位乘数) : SafeAddInt(this.true_最大物理伤害, 整数增益or产出);
                this.true_最小物理伤害 = 是百分比 ? this.SafeMulInt(this.true_最小物理伤害, 主档位乘数) : SafeAddInt(this.true_最小物理伤害, 整数增益or产出);
                break;
            case 建筑项.增益属性.魔法攻击:
                this.true_最大魔法伤害 = 是百分比 ? this.SafeMulInt(this.true_最大魔法伤害, 主档位乘数) : SafeAddInt(this.true_最大魔法伤害, 整数增益or产出);
                this.true_最小魔法伤害 = 是百分比 ? this.SafeMulInt(this.true_最小魔法伤害, 主档位乘数) : SafeAddInt(this.true_最小魔法伤害, 整数增益or产出);
                break;
            case 建筑项.增益属性.防御:
                this.true_防御 = 是百分比 ? this.SafeMulInt(this.true_防御, 主档位乘数) : SafeAddInt(this.true_防御, 整数增益or产出);
                break;
            case 建筑项.增益属性.移动速度:
                // Rate-style stats such as speed, crit, dodge and cooldown take the float directly
                // as an additive amount, whether or not percentage mode is on.
                this.true_移动速度 += 浮加;
                break;
            case 建筑项.增益属性.暴击概率:
                this.true_暴击概率 += 浮加;
                break;
            case 建筑项.增益属性.暴击伤害:
                this.true_暴击伤害 += 浮加;
                break;
            case 建筑项.增益属性.闪避率:
                this.true_闪避率 += 浮加;
                break;
            case 建筑项.增益属性.冷却缩减:
                this.true_冷却缩减 += 浮加;
                break;
            case 建筑项.增益属性.火焰掌握:
                this.true_火焰掌握 = 是百分比 ? this.SafeMulInt(this.true_火焰掌握, 主档位乘数) : SafeAddInt(this.true_火焰掌握, 整数增益or产出);
                break;
            case 建筑项.增益属性.冰霜掌握:
                this.true_冰霜掌握 = 是百分比 ? this.SafeMulInt(this.true_冰霜掌握, 主档位乘数) : SafeAddInt(this.true_冰霜掌握, 整数增益or产出);
                break;
            case 建筑项.增益属性.雷电掌握:
                this.true_雷电掌握 = 是百分比 ? this.SafeMulInt(this.true_雷电掌握, 主档位乘数) : SafeAddInt(this.true_雷电掌握, 整数增益or产出);
                break;
            case 建筑项.增益属性.神圣掌握:
                this.true_神圣掌握 = 是百分比 ? this.SafeMulInt(this.true_神圣掌握, 主档位乘数) : SafeAddInt(this.true_神圣掌握, 整数增益or产出);
                break;
            case 建筑项.增益属性.黑暗掌握:
                this.true_黑暗掌握 = 是百分比 ? this.SafeMulInt(this.true_黑暗掌握, 主档位乘数) : SafeAddInt(this.true_黑暗掌握, 整数增益or产出);
                break;
            case 建筑项.增益属性.毒掌握:
                this.true_毒掌握 = 是百分比 ? this.SafeMulInt(this.true_毒掌握, 主档位乘数) : SafeAddInt(this.true_毒掌握, 整数增益or产出);
                break;
            case 建筑项.增益属性.宠物掌握:
                this.true_宠物掌握 = 是百分比 ? this.SafeMulInt(this.true_宠物掌握, 主档位乘数) : SafeAddInt(this.true_宠物掌握, 整数增益or产出);
                break;
            case 建筑项.增益属性.吸血:
                this.true_吸血 = 是百分比 ? this.SafeMulInt(this.true_吸血, 主档位乘数) : SafeAddInt(this.true_吸血, 整数增益or产出);
                break;
            case 建筑项.增益属性.反弹伤害:
                this.true_伤害反弹 = 是百分比 ? this.SafeMulInt(this.true_伤害反弹, 主档位乘数) : SafeAddInt(this.true_伤害反弹, 整数增益or产出);
                break;
        }
    }

    /// <summary>
    /// Quality 1 to 10 comes from the table, for example 4 gives 1.6. Any other quality uses the
    /// same 1 + (q − 1) × 0.2 rule, so 11 gives 3.0 and 0 gives 0.8.
    /// </summary>
    public void 匹配成长()
    {
        成长 = 品质 switch
        {
            1 => 1f,    
            2 => 1.2f,  
            3 => 1.4f,  
            4 => 1.6f,  
            5 => 1.8f,  
            6 => 2.0f,  
            7 => 2.2f,  
            8 => 2.4f,  
            9 => 2.6f,  
            10 => 2.8f, 
            _ => 1f + (品质 - 1) * 0.2f 
        };
    }

    /// <summary>
    /// With no pending skill the fallback range is 0.15 × scene scale, and neither 缩放 nor the
    /// talent bonus applies to it. A training-stump target uses a fixed 0.2 base that 缩放 can
    /// enlarge but the talent cannot.
    /// </summary>
    public float 获取攻击距离()
    {
        if (this.当前待施法技能 == null)
        {
            return 0.15f * (设置 != null ? 设置.场景缩放 : 1f);
        }
        // An enum value not listed in the switch leaves this at 1, with no scene scaling.
        float num = 1f;
        float scene = 设置 != null ? 设置.场景缩放 : 1f;
        if (当前目标是木桩())
        {
            float stumpRange = 0.2f * scene;
            if (缩放 > 1f) { stumpRange *= 缩放; }
            return stumpRange;
        }
        switch (this.当前待施法技能.攻击距离)
        {
            case SkillBase.距离.近战:
                num = 0.2f * scene;
                break;
            case SkillBase.距离.中近:
                num = 0.4f * scene;
                break;
            case SkillBase.距离.中距离:
                num = 0.7f * scene;
                break;
            case SkillBase.距离.远程:
                num = 0.9f * scene;
                break;
            case SkillBase.距离.全屏:
                num = 1.1f * scene;
                break;
        }
        // Only scales above 1 widen range, so shrunken characters keep the base range. For
        // example, 中距离 at scene scale 1 with 缩放 1.5 and a 0.2 eagle-eye bonus gives 0.7 × 1.5 ×
        // 1.2 = 1.26.
        if (缩放 > 1f) { num *= 缩放; }

        // 鹰眼天赋：弓箭系技能射程增强
        if (天赋管理器.Instance != null)
        {
            float 射程加成 = TalentEffectHelper.获取鹰眼射程加成(this);
            if (射程加成 > 0f) { num *= (1f + 射程加成); }
        }

        return num;
    }

    /// <summary>
    /// Adds an equipment piece's flat stats onto the current totals, then applies each of the seven
    /// gem slots that holds a gem. Nothing is multiplied here, so the result does not depend on
    /// what was added earlier.
    /// </summary>
    public void 增加装备(EquipBase bd)
    {
        this.true_最大物理伤害 = SafeAddInt(this.true_最大物理伤害, bd.最大物理伤害);
        this.true_最大魔法伤害 = SafeAddInt(this.true_最大魔法伤害, bd.最大魔法伤害);
        this.true_最小物理伤害 = SafeAddInt(this.true_最小物理伤害, bd.最小物理伤害);
        this.true_最小魔法伤害 = SafeAddInt(this.true_最小魔法伤害, bd.最小魔法伤害);
        this.true_防御 = SafeAddInt(this.true_防御, bd.防御);
        this.true_移动速度 += bd.移动速度;
        this.true_暴击概率 += bd.暴击概率;
        this.true_暴击伤害 += bd.暴击伤害;
        this.true_闪避率 += bd.闪避率;
        this.true_火焰掌握 = SafeAddInt(this.true_火焰掌握, bd.火焰掌握);
        this.true_冰霜掌握 = SafeAddInt(this.true_冰霜掌握, bd.冰霜掌握);
        this.true_雷电掌握 = SafeAddInt(this.true_雷电掌握, bd.雷电掌握);
        this.true_神圣掌握 = SafeAddInt(this.true_神圣掌握, bd.神圣掌握);
        this.true_黑暗掌握 = SafeAddInt(this.true_黑暗掌握, bd.黑暗掌握);
        this.true_毒掌握 = SafeAddInt(this.true_毒掌握, bd.毒掌握);
        this.true_宠物掌握 = SafeAddInt(this.true_宠物掌握, bd.宠物掌握);
        this.true_maxHP = SafeAddInt(this.true_maxHP, bd.hp);
        this.true_maxMP = SafeAddInt(this.true_maxMP, bd.mp);
        this.true_吸血 = SafeAddInt(this.true_吸血, bd.吸血);
        this.true_伤害反弹 = SafeAddInt(this.true_伤害反弹, bd.反弹伤害);
        this.true_冷却缩减 += bd.冷却缩减;
        this.true_MP回复 += bd.mp回复;
        this.true_HP回复 += bd.hp回复;
        if (bd.镶嵌宝石1 != null)
        {
            this.增加镶嵌(bd.镶嵌宝石1);
        }
        if (bd.镶嵌宝石2 != null)
        {
            this.增加镶嵌(bd.镶嵌宝石2);
        }
        if (bd.镶嵌宝石3 != null)
        {
            this.增加镶嵌(bd.镶嵌宝石3);
        }
        if (bd.镶嵌宝石4 != null)
        {
            this.增加镶嵌(bd.镶嵌宝石4);
        }
        if (bd.镶嵌宝石5 != null)
        {
            this.增加镶嵌(bd.镶嵌宝石5);
        }
        if (bd.镶嵌宝石6 != null)
        {
            this.增加镶嵌(bd.镶嵌宝石6);
        }
        if (bd.镶嵌宝石7 != null)
        {
            this.增加镶嵌(bd.镶嵌宝石7);
        }
    }
    /// <summary>
    /// Gem values are rounded to integers before being added. A single physical or magic damage
    /// value raises both the maximum and the minimum of that range by the same amount.
    /// </summary>
    public void 增加镶嵌(镶嵌材料 xq)
    {
        int 物理伤害 = 安全四舍五入到Int(xq.物理伤害);
        int 魔法伤害 = 安全四舍五入到Int(xq.魔法伤害);
        int 防御 = 安全四舍五入到Int(xq.防御);
        int 火焰掌握 = 安全四舍五入到Int(xq.火焰掌握);
        int 冰霜掌握 = 安全四舍五入到Int(xq.冰霜掌握);
        int 神圣掌握 = 安全四舍五入到Int(xq.神圣掌握);
        int 黑暗掌握 = 安全四舍五入到Int(xq.黑暗掌握);
        int 雷电掌握 = 安全四舍五入到Int(xq.雷电掌握);
        int 毒掌握 = 安全四舍五入到Int(xq.毒掌握);
        int 宠物掌握 = 安全四舍五入到Int(xq.宠物掌握);
        int 吸血 = 安全四舍五入到Int(xq.吸血);
        int 反弹伤害 = 安全四舍五入到Int(xq.反弹伤害);
        int hp = 安全四舍五入到Int(xq.hp);
        int mp = 安全四舍五入到Int(xq.mp);
        this.true_最大物理伤害 = SafeAddInt(this.true_最大物理伤害, 物理伤害);
        this.true_最小物理伤害 = SafeAddInt(this.true_最小物理伤害, 物理伤害);
        this.true_最大魔法伤害 = SafeAddInt(this.true_最大魔法伤害, 魔法伤害);
        this.true_最小魔法伤害 = SafeAddInt(this.true_最小魔法伤害, 魔法伤害);
        this.true_防御 = SafeAddInt(this.true_防御, 防御);
        this.true_移动速度 += xq.移动速度;
        this.true_暴击概率 += xq.暴击概率;
        this.true_暴击伤害 += xq.暴击伤害;
        this.true_闪避率 += xq.闪避率;
        this.true_火焰掌握 = SafeAddInt(this.true_火焰掌握, 火焰掌握);
        this.true_冰霜掌握 = SafeAddInt(this.true_冰霜掌握, 冰霜掌握);
        this.true_神圣掌握 = SafeAddInt(this.true_神圣掌握, 神圣掌握);
        this.true_黑暗掌握 = SafeAddInt(this.true_黑暗掌握, 黑暗掌握);
        this.true_雷电掌握 = SafeAddInt(this.true_雷电掌握, 雷电掌握);
        this.true_毒掌握 = SafeAddInt(this.true_毒掌握, 毒掌握);
        this.true_宠物掌握 = SafeAddInt(this.true_宠物掌握, 宠物掌握);
        this.true_吸血 = SafeAddInt(this.true_吸血, 吸血);
        this.true_伤害反弹 = SafeAddInt(this.true_伤害反弹, 反弹伤害);
        this.true_maxHP = SafeAddInt(this.true_maxHP, hp);
        this.true_maxMP = SafeAddInt(this.true_maxMP, mp);
        this.true_HP回复 += xq.hp回复;
        this.true_MP回复 += xq.mp回复;
        this.true_冷却缩减 += xq.冷却缩减;
    }
    /// <summary>
    /// First adds the passive's flat stats, then grants an extra 1.5% per passive level on the
    /// damage, defence, HP and MP groups that the passive itself raises with a positive value.
    /// Because that percentage is taken from the running totals, it also scales equipment and other
    /// bonuses added before this call.
    /// </summary>
    public void 增加被动(被动技能 bd)
    {
        this.true_最大物理伤害 = SafeAddInt(this.true_最大物理伤害, bd.最大物理伤害);
        this.true_最大魔法伤害 = SafeAddInt(this.true_最大魔法伤害, bd.最大魔法伤害);
        this.true_最小物理伤害 = SafeAddInt(this.true_最小物理伤害, bd.最小物理伤害);
        this.true_最小魔法伤害 = SafeAddInt(this.true_最小魔法伤害, bd.最小魔法伤害);
        this.true_防御 = SafeAddInt(this.true_防御, bd.防御);
        this.true_移动速度 += bd.移动速度;
        this.true_暴击概率 += bd.暴击概率;
        this.true_暴击伤害 += bd.暴击伤害;
        this.true_闪避率 += bd.闪避率;
        this.true_火焰掌握 = SafeAddInt(this.true_火焰掌握, bd.火焰掌握);
        this.true_冰霜掌握 = SafeAddInt(this.true_冰霜掌握, bd.冰霜掌握);
        this.true_雷电掌握 = SafeAddInt(this.true_雷电掌握, bd.雷电掌握);
        this.true_神圣掌握 = SafeAddInt(this.true_神圣掌握, bd.神圣掌握);
        this.true_黑暗掌握 = SafeAddInt(this.true_黑暗掌握, bd.黑暗掌握);
        this.true_毒掌握 = SafeAddInt(this.true_毒掌握, bd.毒掌握);
        this.true_宠物掌握 = SafeAddInt(this.true_宠物掌握, bd.宠物掌握);
        this.true_maxHP = SafeAddInt(this.true_maxHP, bd.hp);
        this.true_maxMP = SafeAddInt(this.true_maxMP, bd.mp);
        this.true_吸血 = SafeAddInt(this.true_吸血, bd.吸血);
        this.true_伤害反弹 = SafeAddInt(this.true_伤害反弹, bd.反弹伤害);
        this.true_冷却缩减 += bd.冷却缩减;
        this.true_MP回复 += bd.mp回复;
        this.true_HP回复 += bd.hp回复;
        // For example, level 10 gives 0.15, so a maximum physical damage of 200 (after the flat
        // add) gains 30.
        float 因子 = bd.等级 * 0.015f;
        if (bd.最大物理伤害 > 0 || bd.最小物理伤害 > 0)
        {
            this.true_最大物理伤害 = SafeAddInt(this.true_最大物理伤害, 安全四舍五入到Long((double)this.true_最大物理伤害 * 因子));
            this.true_最小物理伤害 = SafeAddInt(this.true_最小物理伤害, 安全四舍五入到Long((double)this.true_最小物理伤害 * 因子));
        }
        if (bd.最大魔法伤害 > 0 || bd.最小魔法伤害 > 0)
        {
            this.true_最大魔法伤害 = SafeAddInt(this.true_最大魔法伤害, 安全四舍五入到Long((double)this.true_最大魔法伤害 * 因子));
            this.true_最小魔法伤害 = SafeAddInt(this.true_最小魔法伤害, 安全四舍五入到Long((double)this.true_最小魔法伤害 * 因子));
        }
        if (bd.防御 > 0)
        {
            this.true_防御 = SafeAddInt(this.true_防御, 安全四舍五入到Long((double)this.true_防御 * 因子));
        }
        if (bd.hp > 0)
        {
            true_maxHP = ClampToPositiveLong(安全四舍五入到Long(true_maxHP * (1.0 + 因子)));
        }
        if (bd.mp > 0)
        {
            true_maxMP = ClampToPositiveLong(安全四舍五入到Long(true_maxMP * (1.0 + 因子)));
        }
    }
    /// <summary>
    /// Drops this instance's ID from the shared diagnostic set so that the next talent application
    /// records it again.
    /// </summary>
    private void 清理当前角色天赋诊断标记()
    {
        int instanceId = this.GetInstanceID();
        _天赋诊断已记录.Remove(instanceId);
    }

    /// <summary>
    /// Empties the static set for every character at once.
    /// </summary>
    public static void 清理天赋诊断缓存()
    {
        _天赋诊断已记录.Clear();
    }

    /// <summary>
    /// Only player-team characters and mirror-world mirrors receive talents, and only when the
    /// talent manager exists and returns a non-empty list for the class.
    /// </summary>
    public void 应用天赋加成()
    {
        if (角色队伍 != 队伍.玩家 && !是镜世界镜像)
        {
            return;
        }

        if (天赋管理器.Instance == null)
        {
            return;
        }

        // 获取当前职业的最终天赋列表
        List<天赋> 天赋列表 = 天赋管理器.Instance.获取职业最终天赋(this.角色职业);
        if (天赋列表 == null || 天赋列表.Count == 0)
        {
            return;
        }

        int 已解锁天赋数 = 0, 无效天赋项 = 0, 已投点天赋数 = 0;
        for (int i = 0; i < 天赋列表.Count; i++)
        {
            天赋 天赋 = 天赋列表[i];
            if (天赋 == null)
            {
                无效天赋项++;
                continue;
            }

            if (天赋.类型 == 天赋.天赋类型.属性加成)
            {
                // Invested points are read from this.天赋 by the same index as the talent list and
                // clamped to 0..最大点数. A missing points list or a short one counts as zero points.
                int 已投点 = this.天赋 != null && i < this.天赋.Count ? Mathf.Clamp(this.天赋[i], 0, 天赋.最大点数) : 0;
                if (已投点 > 0)
                {
                    已解锁天赋数++;
                    已投点天赋数 += 已投点;
                    // Both values scale linearly with points. For example, a float of 0.05 with 3
                    // points becomes 0.15 and so a ×1.15 multiplier, while an integer of 4 with 3
                    // points adds 12. The extra attribute, when set, uses the same point count.
                    应用单项天赋加成(天赋.加成属性, 天赋.加成整数值 * 已投点, 天赋.加成浮点值 * 已投点);
                    if (天赋.额外加成属性 != global::天赋.天赋加成属性.无)
                    {
                        应用单项天赋加成(天赋.额外加成属性, 天赋.额外加成整数值 * 已投点, 天赋.额外加成浮点值 * 已投点);
                    }
                }
            }
        }

        int instanceId = this.GetInstanceID();
        if (!_天赋诊断已记录.Contains(instanceId))
        {
            _天赋诊断已记录.Add(instanceId);
        }
    }

    /// <summary>
    /// Applies one talent effect. A positive float multiplies the stat by (1 + float), and
    /// otherwise the integer is added. Rate stats add the float directly.
    /// </summary>
    private void 应用单项天赋加成(global::天赋.天赋加成属性 属性, int 整加, float 浮加)
    {
        switch (属性)
        {
            case global::天赋.天赋加成属性.物理伤害:
                if (浮加 > 0f) { this.true_最大物理伤害 = this.SafeMulInt(this.true_最大物理伤害, 1f + 浮加); this.true_最小物理伤害 = this.SafeMulInt(this.true_最小物理伤害, 1f + 浮加); }
                else { this.true_最大物理伤害 = SafeAddInt(this.true_最大物理伤害, 整加); this.true_最小物理伤害 = SafeAddInt(this.true_最小物理伤害, 整加); }
                break;
            case global::天赋.天赋加成属性.魔法伤害:
                if (浮加 > 0f) { this.true_最大魔法伤害 = this.SafeMulInt(this.true_最大魔法伤害, 1f + 浮加); this.true_最小魔法伤害 = this.SafeMulInt(this.true_最小魔法伤害, 1f + 浮加); }
                else { this.true_最大魔法伤害 = SafeAddInt(this.true_最大魔法伤害, 整加); this.true_最小魔法伤害 = SafeAddInt(this.true_最小魔法伤害, 整加); }
                break;
            case global::天赋.天赋加成属性.防御:
                if (浮加 > 0f) { this.true_防御 = this.SafeMulInt(this.true_防御, 1f + 浮加); }
                else { this.true_防御 = SafeAddInt(this.true_防御, 整加); }
                break;
            case global::天赋.天赋加成属性.移动速度: this.true_移动速度 += 浮加; break;
            case global::天赋.天赋加成属性.暴击概率: this.true_暴击概率 += 浮加; break;
            case global::天赋.天赋加成属性.暴击伤害: this.true_暴击伤害 += 浮加; break;
            case global::天赋.天赋加成属性.闪避率: this.true_闪避率 += 浮加; break;
            case global::天赋.天赋加成属性.火焰掌握:
                if (浮加 > 0f) { this.true_火焰掌握 = this.SafeMulInt(this.true_火焰掌握, 1f + 浮加); }
                else { this.true_火焰掌握 = SafeAddInt(this.true_火焰掌握, 整加); }
                break;
            case global::天赋.天赋加成属性.冰霜掌握:
                if (浮加 > 0f) { this.true_冰霜掌握 = this.SafeMulInt(this.true_冰霜掌握, 1f + 浮加); }
                else { this.true_冰霜掌握 = SafeAddInt(this.true_冰霜掌握, 整加); }
                break;
            case global::天赋.天赋加成属性.神圣掌握:
                if (浮加 > 0f) { this.true_神圣掌握 = this.SafeMulInt(this.true_神圣掌握, 1f + 浮加); }
                else { this.true_神圣掌握 = SafeAddInt(this.true_神圣掌握, 整加); }
                break;
            case global::天赋.天赋加成属性.黑暗掌握:
                if (浮加 > 0f) { this.true_黑暗掌握 = this.SafeMulInt(this.true_黑暗掌握, 1f + 浮加); }
                else { this.true_黑暗掌握 = SafeAddInt(this.true_黑暗掌握, 整加); }
                break;
            case global::天赋.天赋加成属性.雷电掌握:
                if (浮加 > 0f) { this.true_雷电掌握 = this.SafeMulInt(this.true_雷电掌握, 1f + 浮加); }
                else { this.true_雷电掌握 = SafeAddInt(this.true_雷电掌握, 整加); }
                break;
            case global::天赋.天赋加成属性.毒掌握:
                if (浮加 > 0f) { this.true_毒掌握 = this.SafeMulInt(this.true_毒掌握, 1f + 浮加); }
                else { this.true_毒掌握 = SafeAddInt(this.true_毒掌握, 整加); }
                break;
            case global::天赋.天赋加成属性.宠物掌握:
                if (浮加 > 0f) { this.true_宠物掌握 = this.SafeMulInt(this.true_宠物掌握, 1f + 浮加); }
                else { this.true_宠物掌握 = SafeAddInt(this.true_宠物掌握, 整加); }
                break;
            // Lifesteal and reflect are integer stats, so a positive float is turned into points
            // at ×100. For example, 0.05 adds 5.
            case global::天赋.天赋加成属性.吸血: this.true_吸血 = SafeAddInt(this.true_吸血, 浮加 > 0 ? Mathf.RoundToInt(浮加 * 100f) : 整加); break;
            case global::天赋.天赋加成属性.反弹伤害: this.true_伤害反弹 = SafeAddInt(this.true_伤害反弹, 浮加 > 0 ? Mathf.RoundToInt(浮加 * 100f) : 整加); break;
            case global::天赋.天赋加成属性.hp:
                if (浮加 > 0f) { var val = 安全四舍五入到Long(true_maxHP * (1.0 + 浮加)); true_maxHP = ClampToPositiveLong(val); }
                else { var val = true_maxHP + 整加; true_maxHP = ClampToPositiveLong(val); }
                break;
            case global::天赋.天赋加成属性.mp:
                if (浮加 > 0f) { true_maxMP = ClampToPositiveLong(安全四舍五入到Long(true_maxMP * (1.0 + 浮加))); }
                else { true_maxMP = ClampToPositiveLong(true_maxMP + 整加); }
                break;
            case global::天赋.天赋加成属性.hp回复:
                // In percentage mode the regeneration result is floored at 0. The integer branch
                // has no floor.
                if (浮加 > 0f) { this.true_HP回复 = Math.Max(0L, 安全四舍五入到Long(this.true_HP回复 * (1f + 浮加))); }
                else { this.true_HP回复 += 整加; }
                break;
            case global::天赋.天赋加成属性.mp回复:
                if (浮加 > 0f) { this.true_MP回复 = Math.Max(0L, 安全四舍五入到Long(this.true_MP回复 * (1f + 浮加))); }
                else { this.true_MP回复 += 整加; }
                break;
            // Taking the absolute value means a negative float still adds cooldown reduction.
            case global::天赋.天赋加成属性.冷却缩减: this.true_冷却缩减 += Mathf.Abs(浮加); break;
            case global::天赋.天赋加成属性.技能等级上限: this.技能等级上限 += 整加; break;
        }
    }

    /// <summary>
    /// Recomputes the total from scratch on each call rather than adding to it, summing 提升数值 from
    /// every 血怒觉醒_buff under the buff container, including nested children. If there is no
    /// container, the total is reset to 0.
    /// </summary>
    public void 更新血怒觉醒加成()
    {
        // 只累计仍生效的血怒觉醒 buff（正在销毁的已先停用）
        float 总加成 = 0f;
        if (buff != null)
        {
            foreach (血怒觉醒_buff b in buff.GetComponentsInChildren<血怒觉醒_buff>())
            {
                if (b.isActiveAndEnabled) 总加成 += b.提升数值;
            }
        }
        血怒觉醒总加成 = 总加成;
    }



    // 狂暴被动伤害加成：HP<30%时获得伤害加成(20%+7%×等级)
    public float 获取狂暴被动伤害加成()
    {
        // Only a passive named exactly "狂暴" counts, and a non-positive max HP returns 0 before the
        // division is reached.
        if (this.被动技能 == null || this.被动技能.技能名字 != "狂暴")
        {
            return 0f;
        }

        if (true_maxHP <= 0)
        {
            return 0f;
        }

        // The check is strict, so HP at exactly 30% gives no bonus. A level-3 passive below the
        // threshold returns (20 + 21) / 100 = 0.41.
        float hpPercent = (float)true_hp / (float)true_maxHP;
        if (hpPercent >= 0.3f)
        {
            return 0f;
        }

        // 伤害加成 = 20% + 7% × 技能等级
        float bonusPercent = 20f + this.被动技能.等级 * 7f;
        return bonusPercent / 100f;
    }


    /// <summary>
    /// Spawns 数量 copies of the chest prefab around the character. A BOSS drops at a fixed height of
    /// −2.7 × scene scale instead of its own y.
    /// </summary>
    private void 掉落宝箱物品(UnityEngine.GameObject 宝箱预制体, int 数量)
    {
        float sceneScale = 1f;
        if (层级.Instance != null && 层级.Instance.设置UI != null)
        {
            设置UI toolbar = 层级.Instance.设置UI.GetComponent<设置UI>();
            if (toolbar != null) sceneScale = toolbar.场景缩放;
        }

        Vector3 basePos = this.transform.position;
        if (类型 == 角色类型.BOSS)
        {
            basePos.y = -2.7f * sceneScale;
        }

        装备掉率配置 掉落总控 = GamePlay.Instance != null ? GamePlay.Instance.掉率配置 : null;

        for (int i = 0; i < 数量; i++)
        {
            try
            {
                UnityEngine.GameObject 装备实例 = UnityEngine.Object.Instantiate(宝箱预制体);
                if (装备实例 == null) continue;

                装备实例.transform.SetParent(层级.Instance.掉落层);
                装备实例.SetActive(true);

                // The offset is random within ±1 horizontally and −0.25 to 0.35 vertically, both
                // times scene scale, and is then kept on screen with a 0.3 margin.
                UnityEngine.Vector3 dropPos = basePos + new UnityEngine.Vector3(
                    UnityEngine.Random.Range(-1f * sceneScale, 1f * sceneScale),
                    UnityEngine.Random.Range(-0.25f * sceneScale, 0.35f * sceneScale),
                    0f
                );
                if (ScreenAdapter.Instance != null)
                {
                    dropPos = ScreenAdapter.Instance.钳制世界坐标(dropPos, 0.3f);
                }
                // A clamp result that is NaN or infinite falls back to the unmodified base
                // position.
                if (float.IsNaN(dropPos.x) || float.IsNaN(dropPos.y) ||
                    float.IsInfinity(dropPos.x) || float.IsInfinity(dropPos.y))
                {
                    dropPos = basePos;
                }

                // When the drop config and its prefab exist, the item instance is wrapped in a
                // drop object, initialised and clicked, and the loop moves on. If the wrapper has
                // no 掉落物 component, it is destroyed and the bare item is placed at the drop
                // position.
                if (掉落总控 != null && 掉落总控.掉落物预制体 != null && 掉落总控.transform != null)
                {
                    UnityEngine.GameObject 掉落物物体 = UnityEngine.Object.Instantiate(掉落总控.掉落物预制体, 掉落总控.transform);
                    if (掉落物物体 != null)
                    {
                        掉落物物体.transform.position = dropPos;
                        掉落物 掉落物组件 = 掉落物物体.GetComponent<掉落物>();
                        if (掉落物组件 != null)
                        {
                            掉落物组件.装备 = 装备实例;
                            掉落物组件.初始化掉落物();
                            掉落物组件.Click_掉落物();
                            bool _ = 掉落物组件.已拾取;
                            continue;
                        }

                        UnityEngine.Object.Destroy(掉落物物体);
                    }
                }

                装备实例.transform.position = dropPos;
            }
            catch (System.Exception)
            {
            }
        }
    }

    /// <summary>
    /// Works only in SPUM mode with a SPUM_Prefabs component. The override controller is
    /// initialised before the initial pose is cached, each PlayerState animation index is reset to
    /// 0, and the sprite sheet, colours and passive and equipment stats are then refreshed in that
    /// order.
    /// </summary>
    public void 刷新立绘外观()
    {
        if (this.模式 != 动画模式.SPUM) { return; }
        _prefabs = this.GetComponent<SPUM_Prefabs>();
        if (_prefabs == null) { return; }
        if (!_prefabs.allListsHaveItemsExist())
        {
            _prefabs.PopulateAnimationLists();
        }
        _prefabs.OverrideControllerInit();
        缓存SPUM初始姿势(true);
        foreach (PlayerState player in Enum.GetValues(typeof(PlayerState)))
        {
            IndexPair[player] = 0;
        }
        if (this.transform.childCount > 0 && this.transform.GetChild(0).childCount > 1)
        {
            // When the first child has at least two children, its second child is hidden.
            this.transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
        }
        获取精灵表();
        恢复精灵原始颜色();
        刷新被动和装备属性();
    }

    /// <summary>
    /// A coroutine that makes a single jump. It exits at once if there is no body or a jump is
    /// already running, so overlapping calls do nothing.
    /// </summary>
    private IEnumerator 执行跳跃效果(UnityEngine.Vector2 移动方向 = default(UnityEngine.Vector2), float 移动速度倍数 = 1f)
    {
        if (this.rb == null || 正在跳跃)
        {
            yield break;
        }

        正在跳跃 = true;
        _跳跃开始时间 = Time.time;

        // 保存跳跃前的状态
        _跳跃前重力 = rb.gravityScale;

        // 跳跃需要物理模拟：强制切到Dynamic并开启simulated
        rb.bodyType = RigidbodyType2D.Dynamic;
        if (!rb.simulated)
        {
            rb.simulated = true;
        }

        // 重力为0时临时开启重力
        if (rb.gravityScale <= 0f)
        {
            rb.gravityScale = 1f;
        }

        float 场景缩放 = 1f;
        if (层级.Instance != null && 层级.Instance.设置UI != null)
        {
            设置UI toolbar = 层级.Instance.设置UI.GetComponent<设置UI>();
            if (toolbar != null) 场景缩放 = toolbar.场景缩放;
        }

        // 垂直起跳力
        float 垂直力 = 1.6f * 场景缩放;
        // 水平移动速度
        float 水平速度 = 0.8f * 场景缩放 * 移动速度倍数;

        // Clearing the vertical velocity first makes each jump reach the same height, however fast
        // the body was falling. Horizontal velocity is replaced only when a direction is given;
        // otherwise it keeps its current x.
        rb.linearVelocity = new Vector2(rb.linearVelocity.x, 0f);
        rb.AddForce(new Vector2(0f, 垂直力), ForceMode2D.Impulse);
        if (移动方向 != Vector2.zero)
        {
            rb.linearVelocity = new Vector2(移动方向.x * 水平速度, rb.linearVelocity.y);
        }

        // The jump flag stays set for 0.3 seconds, after which only gravity is restored. A player
        // gets gravity 1 on the player layer and 0 elsewhere, and any other character gets back
        // the value saved before the jump.
        yield return 协程优化工具.等待(0.3f);

        正在跳跃 = false;
        _跳跃开始时间 = -1f;

        // 跳跃结束后，根据角色类型恢复重力状态
        if (rb != null && 类型 == 角色类型.玩家 && 层级.Instance != null)
        {
            // 玩家角色：根据是否在玩家层决定重力状态
            if (this.transform.parent == 层级.Instance.玩家层)
            {
                // 在玩家层，开启重力
                rb.gravityScale = 1f;
            }
            else
            {
                // 在其他层级（待战区等），关闭重力
                rb.gravityScale = 0f;
            }
        }
        else if (rb != null)
        {
            // 其他角色恢复跳跃前的重力状态
            rb.gravityScale = _跳跃前重力;
        }
    }

    /// <summary>
    /// Clears only the debuff container and leaves positive buffs in place.
    /// </summary>
    private void 清除所有负面BUFF()
    {
        清空Buff容器(debuff);
    }
    /// <summary>
    /// Public entry point to the private debuff clear.
    /// </summary>
    public void 清除所有负面BUFF外部调用()
    {
        清除所有负面BUFF();
    }

    /// <summary>
    /// Clears both containers. Behaviour is turned off afterwards only when the character is dead
    /// or sits in the waiting area.
    /// </summary>
    public void 清空自身所有Buff()
    {
        清空Buff容器(buff);
        清空Buff容器(debuff);
        // 死亡或处于待战区时不允许行为
        if (状态 == 角色状态.死亡 || (层级.Instance != null && transform.parent == 层级.Instance.待战区))
        {
            允许行为 = false;
        }
    }

    /// <summary>
    /// Unity calls this when the transform's parent changes. For player-type characters, entering
    /// the waiting area strips every buff and debuff.
    /// </summary>
    private void OnTransformParentChanged()
    {
        if (类型 != 角色类型.玩家 || 层级.Instance == null || 层级.Instance.待战区 == null)
        {
            return;
        }

        if (transform.parent == 层级.Instance.待战区)
        {
            清空自身所有Buff();
        }
    }

    /// <summary>
    /// Walks the children from last to first so that indices stay valid if children leave the
    /// container during the loop. Buffs end through their own 结束并回收, and any other child object is
    /// destroyed.
    /// </summary>
    private static void 清空Buff容器(Transform 容器)
    {
        if (容器 == null)
        {
            return;
        }

        for (int i = 容器.childCount - 1; i >= 0; i--)
        {
            Transform child = 容器.GetChild(i);
            if (child == null)
            {
                continue;
            }

            Buff buff = child.GetComponent<Buff>();
            if (buff != null)
            {
                buff.结束并回收();
            }
            else
            {
                Destroy(child.gameObject);
            }
        }
    }


    /// <summary>
    /// Opens an immunity window that lasts 复活敌人Buff免疫秒 from now.
    /// </summary>
    public void 开始复活敌人Buff免疫()
    {
        敌人Buff免疫结束时间 = Time.time + 复活敌人Buff免疫秒;
    }

    /// <summary>
    /// True until Time.time reaches the stored end time.
    /// </summary>
    public bool 处于敌人Buff免疫期
    {
        get { return Time.time < 敌人Buff免疫结束时间; }
    }

    /// <summary>
    /// Blocks a buff only inside the window, only when it is a debuff (a null reference buff counts
    /// as one), and only when the caster is absent or on another team. Debuffs from allies still
    /// apply.
    /// </summary>
    public bool 应免疫该Buff(Buff 参考Buff, character 施加者)
    {
        if (!处于敌人Buff免疫期) return false;
        if (参考Buff != null && !参考Buff.isDebuff) return false;
        if (施加者 != null && 施加者.角色队伍 == this.角色队伍) return false;
        return true;
    }

    /// <summary>
    /// True when the accessory affix lookup returns an entry.
    /// </summary>
    private bool 拥有饰品词条(string 饰品名称)
    {
        return 获取饰品词条(饰品名称) != null;
    }

    /// <summary>
    /// Clears both affix lookup caches on the first call in a frame. Later calls in the same frame
    /// return early, so lookups within one frame share the cached results.
    /// </summary>
    private void 刷新装备专属词条缓存()
    {
        int frameCount = Time.frameCount;
        if (_装备专属词条缓存帧 == frameCount)
        {
            return;
        }

        _装备专属词条缓存帧 = frameCount;
        _饰品词条查询缓存.Clear();
        _副手词条查询缓存.Clear();
    }
}
