/*
 * Summons mechanical dog pets beside the caster. The description shows health of 200 + 200 per
 * level and one physical figure of 20 + 15 per level, which uses the same numbers as the config's
 * upper attack bound. Release skips casters that cannot own summons and spawns 子弹数量 pets 0.3 s
 * apart, ending at the first failed creation.
 */
using I2.Loc;
using System.Collections;
using UnityEngine;

public class 机械狗_技能 : SkillBase
{
    public override void 生成主描述()
    {
        string 生命 = 本地化("通用_生命值");
        string 物理 = 本地化("角色面板_物理攻击");
        string 召唤 = 本地化格式("技能_机械狗描述", "", 子弹数量);
        string 时间 = 本地化格式("通用描述_持续秒数", "", 20);
        // Level 2 shows 600 health and 50 physical attack.
        int 血量 = 200 + 等级 * 200;
        int 攻击下限 = 20 + 等级 * 15;

        主描述 = 召唤 + ", " + 生命 + ": " + 血量 + ", " + 物理 + ": " + 攻击下限 + "\n" + 时间;
    }

    public override IEnumerator 释放技能()
    {
        if (!SkillBase.可作为召唤主人(释放者))
        {
            yield break;
        }

        SkillBase.宠物生成配置 配置 = new SkillBase.宠物生成配置
        {
            名称 = "机械狗",
            种族 = character.角色种族.机械,
            继承类型 = SkillBase.宠物继承类型.机械双攻分离,
            基础生命值 = 200f,
            每级生命成长 = 200f,
            基础攻击下限 = 0f,
            每级攻击下限成长 = 15f,
            基础攻击上限 = 20f,
            每级攻击上限成长 = 15f,
            宠物掌握生命系数 = 10f,
            攻击继承倍率 = 1f,
            宠物掌握攻击系数 = 1f
        };

        for (int i = 0; i < 子弹数量; i++)
        {
            float 偏移 = UnityEngine.Random.Range(-0.5f, 0.5f);
            Vector3 召唤点 = 释放者.transform.position + new Vector3(偏移, 0f, 0f);
            Monster 实例 = 创建并初始化宠物(子弹, 召唤点, 配置);
            if (实例 == null)
            {
                yield break;
            }

            实例.允许行为 = true;
            yield return 协程优化工具.等待(0.3f);
        }
    }
}
