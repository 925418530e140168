/*
 * Summons skeleton pets for the caster and writes their description. The description and the spawn
 * config use the same inheritance ratio, 1.5 + 0.15 × level, and the same mastery coefficients, 45
 * for life and 5 for attack from both pet mastery and dark mastery, so changing one side without
 * the other makes the text disagree with the pets.
 */
using I2.Loc;
using UnityEngine;
using System.Collections;

/// <summary>
/// 天灾军团技能 - 召唤骷髅军团
/// </summary>
public class 天灾军团_技能 : SkillBase
{
    public override void 生成主描述()
    {
        string 召唤物名称 = 严格本地化("技能_天灾军团", "");
        string 召唤说明 = 严格本地化格式("技能_通用召唤", "", 子弹数量, 召唤物名称);
        // Level 0 gives 150; the int cast truncates any fraction.
        int 属性继承百分比 = (int)((1.5f + 等级 * 0.15f) * 100f);
        string 继承属性 = 召唤继承属性描述("通用_生命值", "宠物描述_主人生命值", 属性继承百分比,
            召唤加成("角色面板_宠物掌握", 45f),
            召唤加成("角色面板_黑暗掌握", 45f));
        继承属性 += 召唤继承属性描述("角色面板_魔法攻击", "宠物描述_主人魔法攻击", 属性继承百分比,
            召唤加成("角色面板_宠物掌握", 5f),
            召唤加成("角色面板_黑暗掌握", 5f));
        主描述 = 召唤说明 + 继承属性;
    }
    
    public override IEnumerator 释放技能()
    {
        // Refreshes the description through the 技能成长 component before anything is summoned.
        GetComponent<技能成长>().生成主描述();

        if (可作为召唤主人(释放者))
        {
            宠物生成配置 配置 = new 宠物生成配置
            {
                名称 = "骷髅",
                继承类型 = 宠物继承类型.魔法继承,
                使用倍率档 = true,
                倍率档 = 宠物倍率档.精英终结技,
                生命使用主人最大生命 = true,
                生命继承倍率 = 1.5f + 等级 * 0.15f,
                攻击继承倍率 = 1.5f + 等级 * 0.15f,
                宠物掌握生命系数 = 45f,
                宠物掌握攻击系数 = 5f,
                附加掌握类型 = 宠物附加掌握类型.黑暗掌握,
                附加掌握生命系数 = 45f,
                附加掌握攻击系数 = 5f
            };

            // The requested count is clamped to 1–30 and then reduced by Monster.计算可新增同类宠物数量 for
            // this caster, pet name and skill; zero or less ends the cast with nothing summoned.
            int 召唤数量 = Mathf.Clamp(获取实际子弹数量(), 1, 30);
            召唤数量 = Monster.计算可新增同类宠物数量(释放者, 配置.名称, 技能名, 召唤数量);
            if (召唤数量 <= 0)
            {
                yield break;
            }

            for (int i = 0; i < 召唤数量; i++)
            {
                // Pets spawn up to half a unit left or right of the caster.
                float 偏移 = Random.Range(-0.5f, 0.5f);
                Vector3 出生点 = 释放者.transform.position + new Vector3(偏移, 0, 0);

                Monster 召唤物 = 创建并初始化宠物(子弹, 出生点, 配置);
                if (召唤物 == null)
                {
                    // A failed creation is skipped, not retried, and still uses up one iteration
                    // of the count.
                    continue;
                }
                // The pet joins the player's side, aims at the enemy layer, and has its target
                // cleared before 查找目标 picks a new one; 允许行为 is switched on last.
                召唤物.角色队伍 = character.队伍.玩家;
                召唤物.类型 = character.角色类型.宠物;
                召唤物.gameObject.tag = "Player";
                召唤物.目标层 = 层级.Instance.敌人层;
                召唤物.等待唤醒 = false;
                召唤物.状态 = 角色状态.闲置;
                召唤物.目标 = null;
                召唤物.查找目标();

                召唤物.允许行为 = true;
                yield return 协程优化工具.等待(0.3f);
            }
        }
    }
}
