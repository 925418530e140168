/*
 * A summon skill. 生成主描述 builds a header with the summon count, then lines showing how pet health
 * and attack follow the caster's stats, using 骷髅升级's attack range when that component exists. 释放技能
 * asks how many more pets of this kind may be added and spawns that many skeletons near the
 * caster, 0.3 s apart. Each pet's stats are then overwritten from the caster's 黑暗掌握, 宠物掌握 and
 * magic damage, and it joins the player team hunting the enemy layer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

/// <summary>
/// 骷髅傀儡技能类
/// 召唤骷髅战斗伙伴
/// </summary>
public class 骷髅傀儡 : SkillBase
{
    public override void 生成主描述()
    {
        string 生命值键 = 本地化("通用_生命值", "");
        string 物理攻击键 = 本地化("角色面板_物理攻击", "");
        string 宠物掌握键 = 本地化("角色面板_宠物掌握", "");
        string 黑暗掌握键 = 本地化("角色面板_黑暗掌握", "");
        string 技能名 = 严格本地化("技能_骷髅傀儡", "");
        string 开头信息 = 严格本地化格式("技能_通用召唤", "", 子弹数量, 技能名);

        骷髅升级 升级脚本 = GetComponent<骷髅升级>();
        int 设置最低攻击 = 升级脚本 != null ? 升级脚本.最低攻击 : 0;
        int 设置最大攻击 = 升级脚本 != null ? 升级脚本.最大攻击 : 0;
        string 魔法攻击文本 = 本地化("角色面板_魔法攻击", "");

        string 设置 = 召唤成长绿色行(生命值键 + ": " + 黑暗掌握键 + " x10");
        设置 += 召唤成长绿色行(物理攻击键 + ": " + 本地化("宠物描述_主人魔法攻击", "") + " + " + 设置最低攻击 + "-" + 设置最大攻击 + " + (" + 宠物掌握键 + " + " + 黑暗掌握键 + ")");
        设置 += 召唤成长绿色行(魔法攻击文本 + ": " + 物理攻击键);

        主描述 = 开头信息 + 设置;
    }


    public override IEnumerator 释放技能()
    {
        if (可作为召唤主人(释放者))
        {
            骷髅升级 骷髅升级组件 = GetComponent<骷髅升级>();
            SkillBase.宠物生成配置 配置 = new SkillBase.宠物生成配置
            {
                名称 = "骷髅",
                继承类型 = SkillBase.宠物继承类型.魔法继承,
                使用倍率档 = true,
                倍率档 = SkillBase.宠物倍率档.常规,
                附加掌握类型 = SkillBase.宠物附加掌握类型.黑暗掌握,
                附加掌握生命系数 = 10f,
                附加掌握攻击系数 = 1f,
            };
            // The request is the actual bullet count clamped to 1..30; the helper may lower it,
            // and zero or less ends the cast.
            int 召唤数量 = Monster.计算可新增同类宠物数量(释放者, 配置.名称, 技能名, Mathf.Clamp(获取实际子弹数量(), 1, 30));
            if (召唤数量 <= 0)
            {
                yield break;
            }

            for (int i = 0; i < 召唤数量; i++)
            {
                // Each pet appears up to 0.5 units to either side of the caster, at the same
                // height.
                float 偏移位置 = Random.Range(-0.5f, 0.5f);
                Vector3 召唤位置 = 释放者.transform.position + new Vector3(偏移位置, 0, 0);
                Monster 宠物 = 创建并初始化宠物(子弹, 召唤位置, 配置);
                if (宠物 == null)
                {
                    continue;
                }
                // Health is ten times the caster's 黑暗掌握 and starts full, so 黑暗掌握 40 gives 400 HP.
                宠物.true_maxHP = 释放者.true_黑暗掌握 * 10;
                宠物.true_hp = 宠物.true_maxHP;
                宠物.true_mp = 宠物.true_maxMP;

                // With 骷髅升级 present, physical damage is the caster's magic damage plus the
                // upgrade's attack plus 黑暗掌握 + 宠物掌握; magic 10-20, attack 5-8 and bonus 30 give
                // 45-58. Without it, the physical values from pet creation stay.
                long 属性加成 = 释放者.true_黑暗掌握 + 释放者.true_宠物掌握;
                if (骷髅升级组件 != null)
                {
                    宠物.true_最小物理伤害 = 释放者.true_最小魔法伤害 + 骷髅升级组件.最低攻击 + 属性加成;
                    宠物.true_最大物理伤害 = 释放者.true_最大魔法伤害 + 骷髅升级组件.最大攻击 + 属性加成;
                }
                // Magic damage and the non-true copies mirror the true physical values, so every
                // damage field agrees.
                宠物.true_最小魔法伤害 = 宠物.true_最小物理伤害;
                宠物.true_最大魔法伤害 = 宠物.true_最大物理伤害;
                宠物.最小物理伤害 = 宠物.true_最小物理伤害;
                宠物.最大物理伤害 = 宠物.true_最大物理伤害;
                宠物.最小魔法伤害 = 宠物.true_最小魔法伤害;
                宠物.最大魔法伤害 = 宠物.true_最大魔法伤害;
                // Team, type and tag all mark the pet as player side; its target is cleared and
                // searched again in the enemy layer before behaviour is enabled.
                宠物.角色队伍 = character.队伍.玩家;
                宠物.类型 = character.角色类型.宠物;
                宠物.gameObject.tag = "Player";

                宠物.目标层 = 层级.Instance.敌人层;
                宠物.等待唤醒 = false;
                宠物.状态 = 角色状态.闲置;
                宠物.目标 = null;
                宠物.查找目标();
                宠物.允许行为 = true;

                yield return 协程优化工具.等待(0.3f);
            }
        }
    }
    
    /// <summary>
    /// 计算实际召唤数量（不再限制玩家单位上限）
    /// </summary>
    /// <param name="目标数量">目标召唤数量</param>
    /// <returns>实际可以召唤的数量</returns>
    private int 计算可召唤数量(int 目标数量)
    {
        return 目标数量;
    }
}
