/*
 * Two summon skills that build their description from the skill level and, on release, spawn pets
 * one at a time beside the caster through 创建并初始化宠物 with one shared 宠物生成配置. Each class uses the
 * same level formulas in its description text and in its config, so changing one without the other
 * makes the text disagree with the pets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class 熊猫战士 : SkillBase
{
    public override void 生成主描述()
    {
        string pandaName = 严格本地化("技能_熊猫战士", "");
        string summonText = 严格本地化格式("技能_通用召唤", "", new object[] { 子弹数量, pandaName });
        string durationText = 严格本地化格式("通用描述_持续秒数", "", new object[] { 30 });
        // The rate is truncated to a whole percent; at level 0 health shows 200 and attack 150.
        int hpRate = (int)((2f + 等级 * 0.3f) * 100f);
        int atkRate = (int)((1.5f + 等级 * 0.2f) * 100f);
        string inheritText = 召唤继承属性描述("通用_生命值", "宠物描述_主人生命值", hpRate, new 召唤属性加成项[] { 召唤加成("角色面板_宠物掌握", 100) });
        inheritText += 召唤继承属性描述("角色面板_物理攻击", "宠物描述_主人物理攻击", atkRate, new 召唤属性加成项[] { 召唤加成("角色面板_宠物掌握", 10) });
        主描述 = summonText + "\n" + durationText + inheritText;
    }

    public override IEnumerator 释放技能()
    {
        // Only a caster that may own summons can cast; otherwise the coroutine ends before any pet
        // is made.
        if (!可作为召唤主人(释放者))
        {
            yield break;
        }

        var config = new 宠物生成配置
        {
            名称 = "熊猫",
            继承类型 = 宠物继承类型.物理继承,
            使用倍率档 = true,
            倍率档 = 宠物倍率档.精英终结技,
            生命使用主人最大生命 = true,
            生命继承倍率 = 2f + 等级 * 0.3f,
            攻击继承倍率 = 1.5f + 等级 * 0.2f,
            宠物掌握生命系数 = 100f,
            宠物掌握攻击系数 = 10f,
            技能等级同步召唤技能等级 = true
        };

        // Spawns only as many pandas as this helper allows, at most 子弹数量; zero or less ends the
        // cast with no summon.
        int 可新增数量 = Monster.计算可新增同类宠物数量(释放者, "", 技能名, 子弹数量);
        if (可新增数量 <= 0)
        {
            yield break;
        }

        for (int i = 0; i < 可新增数量; i++)
        {
            // 计算召唤位置，使用随机偏移量防止完全重叠
            float randomOffsetX = UnityEngine.Random.Range(-0.5f, 0.5f); // 随机X轴偏移
            // The offset is along x only, so pets line up within half a unit on either side of the
            // caster.
            Vector3 spawnPosition = 释放者.transform.position + new Vector3(randomOffsetX, 0, 0);

            Monster summonedMonster = 创建并初始化宠物(子弹, spawnPosition, config);
            if (summonedMonster == null)
            {
                // One failed creation ends the whole cast, and later pets in the loop are not
                // attempted.
                yield break;
            }

            // A new panda starts with full mana.
            summonedMonster.true_mp = summonedMonster.true_maxMP;
            summonedMonster.允许行为 = true;
            // Pets appear 0.3 seconds apart rather than all at once.
            yield return 协程优化工具.等待(0.3f);
        }
    }
}
public class 狼群 : SkillBase
{
    public override void 生成主描述()
    {
        string wolfName = 本地化("技能_白狼", "");
        string summonText = 严格本地化格式("技能_通用召唤", "", new object[] { 子弹数量, wolfName });
        string durationText = 严格本地化格式("通用描述_持续秒数", "", new object[] { 25 });
        float hpMultiplier = 1f + 等级 * 0.1f;
        float atkMultiplier = 1.5f + 等级 * 0.2f;
        int hpRate = (int)(hpMultiplier * 100f);
        int atkRate = (int)(atkMultiplier * 100f);
        string inheritText = 召唤继承属性描述("通用_生命值", "宠物描述_主人生命值", hpRate, new 召唤属性加成项[] { 召唤加成("角色面板_宠物掌握", 20) });
        inheritText += 召唤继承属性描述("角色面板_物理攻击", "宠物描述_主人物理攻击", atkRate, new 召唤属性加成项[] { 召唤加成("角色面板_宠物掌握", 5) });
        主描述 = summonText + "\n" + durationText + inheritText;
    }

    public override IEnumerator 释放技能()
    {
        if (!可作为召唤主人(释放者))
        {
            yield break;
        }

        var config = new 宠物生成配置
        {
            名称 = "白狼",
            继承类型 = 宠物继承类型.物理继承,
            使用倍率档 = false,
            生命使用主人最大生命 = true,
            生命继承倍率 = 1f + 等级 * 0.1f,
            攻击继承倍率 = 1.5f + 等级 * 0.2f,
            宠物掌握生命系数 = 20f,
            宠物掌握攻击系数 = 5f
        };

        // Unlike the panda, the wolf count is not checked against pets already present; every cast
        // tries 子弹数量 wolves.
        for (int i = 0; i < 子弹数量; i++)
        {
            // 计算召唤位置，使用随机偏移量防止完全重叠
            float randomOffsetX = UnityEngine.Random.Range(-0.5f, 0.5f);
            Vector3 spawnPosition = 释放者.transform.position + new Vector3(randomOffsetX, 0, 0);

            Monster summonedMonster = 创建并初始化宠物(子弹, spawnPosition, config);
            if (summonedMonster == null)
            {
                yield break;
            }

            var summonedCharacter = summonedMonster;
            // Wolves move at least 1.6 times the caster's current speed: a caster at 5 gives
            // wolves at least 8, and a wolf that is already faster keeps its own speed.
            float wolfSpeed = Mathf.Max(summonedCharacter.移动速度, 释放者.true_移动速度 * 1.6f);
            // All three speed fields get the same value so they agree with each other.
            summonedCharacter.移动速度 = wolfSpeed;
            summonedCharacter.true_移动速度 = wolfSpeed;
            summonedCharacter.速度记录 = wolfSpeed;
            summonedMonster.允许行为 = true;
            yield return 协程优化工具.等待(0.3f);
        }
    }
}
