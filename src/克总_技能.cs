/*
 * Builds the skill's description from level-scaled inheritance percentages. When cast by a valid
 * summoner, it spawns as many 克苏鲁 pets as the caster may still add, one at a time, all from one
 * shared 宠物生成配置. Both the description and the config scale with 1.2 plus 0.1 per level, so a
 * change to one formula has to be matched in the other.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 克总技能：释放时召唤克苏鲁召唤物
/// </summary>
public class 克总_技能 : SkillBase
{
    public override void 生成主描述()
    {
        string base描述 = 本地化("技能_克总降临描述", "召唤克苏鲁");
        // Percentage shown in the text. At 等级 3 it is (1.2 + 0.3) * 100 = 150.
        int 倍率 = (int)((1.2f + 等级 * 0.1f) * 100f);
        string 属性描述 = 召唤继承属性描述("通用_生命值", "宠物描述_主人生命值", 倍率,
            召唤加成("角色面板_宠物掌握", 30f));
        属性描述 += 召唤继承属性描述("角色面板_魔法攻击", "宠物描述_主人魔法攻击", 倍率,
            召唤加成("角色面板_宠物掌握", 3f));

        主描述 = base描述 + 属性描述;
    }
    
    public override IEnumerator 释放技能()
    {
        if (可作为召唤主人(释放者))
        {
            // Caps the batch at how many more pets of this kind the caster may own. Zero or less
            // ends the cast with nothing spawned.
            int 可新增数量 = Monster.计算可新增同类宠物数量(释放者, "", 技能名, 子弹数量);
            if (可新增数量 <= 0)
            {
                yield break;
            }

            宠物生成配置 配置 = new 宠物生成配置
            {
                名称 = "克苏鲁",
                种族 = character.角色种族.外神,
                继承类型 = 宠物继承类型.魔法继承,
                使用倍率档 = true,
                倍率档 = 宠物倍率档.精英终结技,
                生命使用主人最大生命 = true,
                生命继承倍率 = 1.2f + 等级 * 0.1f,
                攻击继承倍率 = (1.2f + 等级 * 0.1f) * 0.5f,
                宠物掌握生命系数 = 30f,
                宠物掌握攻击系数 = 3f,
                技能等级同步召唤技能等级 = true,
                造成伤害倍率 = 0.8f,
            };

            for (int i = 0; i < 可新增数量; i++)
            {
                // 计算召唤物生成位置（在释放者位置偏移-0.5到0.5）
                float 偏移量 = UnityEngine.Random.Range(-0.5f, 0.5f);
                Vector3 召唤物位置 = 释放者.transform.position + new Vector3(偏移量, 0, 0);

                Monster 宠物 = 创建并初始化宠物(子弹, 召唤物位置, 配置);
                if (宠物 == null)
                {
                    // A failed creation also abandons any pets still left to spawn.
                    yield break;
                }
                宠物.允许行为 = true;

                // The pause also runs after the last pet, so the coroutine ends 0.3 s after the
                // final spawn.
                yield return 协程优化工具.等待(0.3f); // 等待0.3秒后再生成下一个召唤物
            }
        }
    }
}
