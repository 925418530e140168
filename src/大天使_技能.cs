/*
 * Summons archangel pets that inherit the caster's health and magic attack. 大天使_技能 builds one
 * 宠物生成配置 whose inheritance multiplier grows by 0.1 per skill level and whose pet and holy mastery
 * coefficients come from the class constants. 生成主描述 uses the same constants, so the text matches
 * what is spawned. 天使之剑_成长 only sets a localized description.
 */
using System.Collections;
using UnityEngine;

public class 天使之剑_成长 : 技能成长
{
    public override void 生成主描述()
    {
        this.GetComponent<SkillBase>().主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_天使之剑描述");
    }
}

public class 大天使_技能 : SkillBase
{
    /// <summary>
    /// Base multiplier for both inherited health and attack; each skill level adds 0.1.
    /// </summary>
    private const float 召唤主人生命使用主人最大生命倍率 = 1.2f;
    private const float 召唤主人生命宠物掌握倍率 = 40f;
    private const float 召唤主人生命神圣掌握倍率 = 40f;
    private const float 召唤主人攻击宠物掌握倍率 = 4f;
    private const float 召唤主人攻击神圣掌握倍率 = 4f;
    

    
    public override void 生成主描述()
    {
        string 通用描述 = 严格本地化("技能_大天使描述", "");
        // The multiplier is shown as a whole percent and truncated by the int cast; level 0 shows
        // 120.
        int 倍率百分比 = (int)((召唤主人生命使用主人最大生命倍率 + 等级 * 0.1f) * 100f);
        string 属性继承主描述 = 召唤继承属性描述("通用_生命值", "宠物描述_主人生命值", 倍率百分比, 召唤加成("角色面板_宠物掌握", 召唤主人生命宠物掌握倍率), 召唤加成("角色面板_神圣掌握", 召唤主人生命神圣掌握倍率));
        属性继承主描述 += 召唤继承属性描述("角色面板_魔法攻击", "宠物描述_主人魔法攻击", 倍率百分比, 召唤加成("角色面板_宠物掌握", 召唤主人攻击宠物掌握倍率), 召唤加成("角色面板_神圣掌握", 召唤主人攻击神圣掌握倍率));

        主描述 = 通用描述 + 属性继承主描述;
    }
    
    public override IEnumerator 释放技能()
    {
        // Nothing is summoned when the caster cannot act as a summon owner.
        if (可作为召唤主人(释放者))
        {
            var 配置 = new 宠物生成配置
            {
                名称 = "大天使",
                继承类型 = 宠物继承类型.魔法继承,
                使用倍率档 = true,
                倍率档 = 宠物倍率档.精英终结技,
                生命使用主人最大生命 = true,
                生命继承倍率 = 召唤主人生命使用主人最大生命倍率 + 等级 * 0.1f,
                攻击继承倍率 = 召唤主人生命使用主人最大生命倍率 + 等级 * 0.1f,
                宠物掌握生命系数 = 召唤主人生命宠物掌握倍率,
                宠物掌握攻击系数 = 召唤主人攻击宠物掌握倍率,
                附加掌握类型 = 宠物附加掌握类型.神圣掌握,
                附加掌握生命系数 = 召唤主人生命神圣掌握倍率,
                附加掌握攻击系数 = 召唤主人攻击神圣掌握倍率,
                造成伤害倍率 = 0.8f,
                技能等级同步召唤技能等级 = true
            };
        
            // The number of new pets comes from Monster.计算可新增同类宠物数量, given this skill's name and
            // 子弹数量. Zero or less ends the cast.
            int 可新增数量 = Monster.计算可新增同类宠物数量(释放者, "", this.技能名, this.子弹数量);
            if (可新增数量 <= 0) yield break;
        
            for (int i = 0; i < 可新增数量; i++)
            {
                // Each pet spawns at a random horizontal offset within half a unit of the caster,
                // 0.3 s apart. A failed creation stops the remaining spawns.
                float X偏移 = Random.Range(-0.5f, 0.5f);
                Vector3 生成位置 = 释放者.transform.position + new Vector3(X偏移, 0, 0);
                var monster = 创建并初始化宠物(子弹, 生成位置, 配置);
                if (monster == null) yield break;
                
                monster.允许行为 = true;
                yield return 协程优化工具.等待(0.3f);
            }
        }
    }
}
