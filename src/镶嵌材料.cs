/*
 * Socketable gem item whose stats come from one core attribute scaled by quality. On enable, it
 * takes its core from a same-named prefab in the recruit UI's gem pool. If none is found, it takes
 * the core from the first same-named item in the save's item table. It then resets all stat
 * fields, sets the item's value from quality, and writes only the field matching the core.
 * 根据品质匹配属性 is public, so it can be rerun after 品质 or 核心 changes.
 */
using UnityEngine;

public class 镶嵌材料 : Goodsbase
{
    public enum 核心属性
    {
        物理伤害,
        魔法伤害,
        防御,
        移动速度,
        暴击概率,
        暴击伤害,
        闪避率,
        火焰掌握,
        冰霜掌握,
        神圣掌握,
        黑暗掌握,
        雷电掌握,
        毒掌握,
        宠物掌握,
        吸血,
        反弹伤害,
        hp,
        hp回复,
        mp,
        mp回复,
        冷却缩减,
    }

    /// <summary>
    /// Selects which single stat field is filled; all other stat fields are reset to zero each time
    /// stats are matched.
    /// </summary>
    public 核心属性 核心;

    public float 物理伤害;
    public float 魔法伤害;
    public float 防御;
    public float 移动速度;
    public float 暴击概率;
    public float 暴击伤害;
    public float 闪避率;
    public float 火焰掌握;
    public float 冰霜掌握;
    public float 神圣掌握;
    public float 黑暗掌握;
    public float 雷电掌握;
    public float 毒掌握;
    public float 宠物掌握;
    public float 吸血;
    public float 反弹伤害;
    public float hp;
    /// <summary>
    /// The two regen stats are integers and receive the quality level itself rather than a multiple
    /// of it.
    /// </summary>
    public int hp回复;
    public float mp;
    public int mp回复;
    public float 冷却缩减;
    
    // 启用时同步核心属性并匹配属性
    private void OnEnable()
    {
        // Runs on every enable, so the core and stats are rebuilt each time and any stat values
        // set by hand are overwritten.
        同步预制体核心并匹配属性();
    }
    
    // 按物品名字从招募池或背包中同步核心属性
    private void 同步预制体核心并匹配属性()
    {
        // 没有物品名字时无法查找，直接按当前核心匹配属性
        if (string.IsNullOrEmpty(物品名字))
        {
            // Without a name nothing can be matched, so the current 核心 is used as it is.
            根据品质匹配属性();
            return;
        }
        
        // 从招募池中查找同名预制体来获取核心属性
        bool 找到匹配预制体 = false;
        
        // 从招募池中查找对应的预制体（预制体始终保存在招募池中）
        try
        {
            // Any exception while reaching the recruit UI or its pool is swallowed, and the save
            // lookup below is used instead.
            招募 招募组件 = 层级.Instance.招募UI.GetComponent<招募>();
            if (招募组件 != null && 招募组件.宝石池 != null)
            {
                foreach (GameObject 预制体 in 招募组件.宝石池)
                {
                    if (预制体 == null) continue;
                    
                    Goodsbase 物品信息 = 预制体.GetComponent<Goodsbase>();
                    // The first item with a matching name ends the search even if it has no 镶嵌材料,
                    // in which case 找到匹配预制体 stays false.
                    if (物品信息 != null && 物品信息.物品名字 == 物品名字)
                    {
                        镶嵌材料 预制体材料 = 预制体.GetComponent<镶嵌材料>();
                        if (预制体材料 != null)
                        {
                            核心 = 预制体材料.核心;
                            找到匹配预制体 = true;
                        }
                        break;
                    }
                }
            }
        }
        catch
        {
            // 如果无法访问招募池，尝试从背包查找
        }
        
        // 如果在招募池中找不到，尝试从背包中查找（用于兼容旧存档）
        if (!找到匹配预制体)
        {
            // Fallback: the first same-named item in the save's item table supplies the core if it
            // carries a 镶嵌材料; otherwise 核心 keeps its current value.
            存档 存档 = 层级.Instance.存档;
            if (存档 != null && 存档.物品管理 != null && 存档.物品管理.物品表 != null)
            {
                Goodsbase 背包物品 = null;
                foreach (Goodsbase 物品 in 存档.物品管理.物品表)
                {
                    if (物品 != null && 物品.物品名字 == 物品名字)
                    {
                        背包物品 = 物品;
                        break;
                    }
                }
                
                if (背包物品 != null)
                {
                    镶嵌材料 背包材料 = 背包物品.GetComponent<镶嵌材料>();
                    if (背包材料 != null)
                    {
                        核心 = 背包材料.核心;
                    }
                }
            }
        }
        
        // 根据核心和品质填充属性
        根据品质匹配属性();
    }
    
    // 根据品质匹配属性（公共方法，供其他模块调用）
    public void 根据品质匹配属性()
    {
        int 品质等级 = this.品质;
        
        // 设置价值
        设置价值(品质等级);
        
        // 重置所有属性
        重置所有属性();
        
        // 根据核心和品质设置对应属性
        switch (核心)
        {
            case 核心属性.物理伤害:
                // Example: quality 3 with core 物理伤害 gives 240 physical damage; core 防御 would give
                // 210 defence.
                物理伤害 = 80 * 品质等级;
                break;
            case 核心属性.魔法伤害:
                魔法伤害 = 80 * 品质等级;
                break;
            case 核心属性.火焰掌握:
                火焰掌握 = 100 * 品质等级;
                break;
            case 核心属性.冰霜掌握:
                冰霜掌握 = 100 * 品质等级;
                break;
            case 核心属性.神圣掌握:
                神圣掌握 = 100 * 品质等级;
                break;
            case 核心属性.黑暗掌握:
                黑暗掌握 = 100 * 品质等级;
                break;
            case 核心属性.雷电掌握:
                雷电掌握 = 100 * 品质等级;
                break;
            case 核心属性.毒掌握:
                毒掌握 = 100 * 品质等级;
                break;
            case 核心属性.宠物掌握:
                宠物掌握 = 100 * 品质等级;
                break;
            case 核心属性.防御:
                防御 = 70 * 品质等级;
                break;
            case 核心属性.暴击伤害:
                // Fractional stats use small steps: quality 10 gives 0.3 crit damage, 0.05 dodge
                // or crit chance, and 0.2 speed or cooldown reduction.
                暴击伤害 = 0.03f * 品质等级;
                break;
            case 核心属性.移动速度:
                移动速度 = 0.02f * 品质等级;
                break;
            case 核心属性.吸血:
                吸血 = 100 * 品质等级;
                break;
            case 核心属性.反弹伤害:
                反弹伤害 = 100 * 品质等级;
                break;
            case 核心属性.hp:
                hp = 500 * 品质等级;
                break;
            case 核心属性.mp:
                mp = 500 * 品质等级;
                break;
            case 核心属性.闪避率:
                闪避率 = 0.005f * 品质等级;
                break;
            case 核心属性.暴击概率:
                暴击概率 = 0.005f * 品质等级;
                break;
            case 核心属性.hp回复:
                hp回复 = 品质等级;
                break;
            case 核心属性.mp回复:
                mp回复 = 品质等级;
                break;
            case 核心属性.冷却缩减:
                冷却缩减 = 0.02f * 品质等级;
                break;
        }
    }
    
    // 设置价值（根据品质等级）
    private void 设置价值(int 品质等级)
    {
        // Value grows steeply, from 25 at quality 1 to 2000000000 at quality 20; any quality
        // outside 1 to 20, including 0 or negative, is priced like quality 1.
        switch (品质等级)
        {
            case 1: 价值 = 25;break;
            case 2: 价值 = 135;break;
            case 3: 价值 = 1450; break;
            case 4: 价值 = 4200; break;
            case 5: 价值 = 7600; break;
            case 6: 价值 = 12500; break;
            case 7: 价值 = 30000; break;
            case 8: 价值 = 75000; break;
            case 9: 价值 = 200000; break;
            case 10: 价值 = 500000; break;
            case 11: 价值 = 1200000; break;
            case 12: 价值 = 3000000; break;
            case 13: 价值 = 7500000; break;
            case 14: 价值 = 18000000; break;
            case 15: 价值 = 45000000; break;
            case 16: 价值 = 100000000; break;
            case 17: 价值 = 250000000; break;
            case 18: 价值 = 600000000; break;
            case 19: 价值 = 1500000000; break;
            case 20: 价值 = 2000000000; break;
            default: 价值 = 25; break;
        }
    }
    
    // 重置所有属性
    private void 重置所有属性()
    {
        // Clears every stat so that, after matching, only the field for the current core is
        // non-zero, even if the core changed since the last call.
        物理伤害 = 0f;
        魔法伤害 = 0f;
        防御 = 0f;
        移动速度 = 0f;
        暴击概率 = 0f;
        暴击伤害 = 0f;
        闪避率 = 0f;
        火焰掌握 = 0f;
        冰霜掌握 = 0f;
        神圣掌握 = 0f;
        黑暗掌握 = 0f;
        雷电掌握 = 0f;
        毒掌握 = 0f;
        宠物掌握 = 0f;
        吸血 = 0f;
        反弹伤害 = 0f;
        hp = 0f;
        hp回复 = 0;
        mp = 0f;
        mp回复 = 0;
        冷却缩减 = 0f;
    }
}
