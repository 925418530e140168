/*
 * Summons blood-flesh mushroom pets next to the caster. The pets inherit magic stats through a
 * 宠物生成配置, with 400 base health plus 100 per level and a summon time per pet. The description is
 * built from localised texts with the same health and attack figures.
 */
using System.Collections;
using UnityEngine;
public class 血肉蘑菇_技能 : SkillBase
{
    public override void 生成主描述()
    {
        string 血量文本 = 本地化("通用_生命值", "");
        string 魔攻文本 = 本地化("角色面板_魔法攻击", "");
        string 召唤文本 = 严格本地化格式("技能_血肉蘑菇描述1", "", 子弹数量);
        string 规则文本 = 严格本地化("技能_血肉蘑菇描述2", "");
        string 持续文本 = 严格本地化格式("通用描述_持续秒数", "", 20);
        // For example, level 2 gives 600 health and a lower attack value of 110.
        int 生命 = 400 + 等级 * 100;
        int 攻击下限 = 50 + 等级 * 30;

        主描述 = 召唤文本 + ", " + 血量文本 + ": " + 生命 + ", " + 魔攻文本 + ": " + 攻击下限 + "\n" + 规则文本 + "\n" + 持续文本;
    }

    public override IEnumerator 释放技能()
    {
        if (可作为召唤主人(释放者))
        {
            宠物生成配置 配置 = new 宠物生成配置()
            {
                名称 = "血肉蘑菇",
                种族 = character.角色种族.外神,
                继承类型 = 宠物继承类型.魔法继承,
                使用倍率档 = true,
                倍率档 = 宠物倍率档.精英终结技,
                生命使用主人最大生命 = true,
                生命继承倍率 = 1f,
                攻击继承倍率 = 1f,
                宠物掌握生命系数 = 10f,
                宠物掌握攻击系数 = 1f,
                基础生命值 = 400f,
                每级生命成长 = 100f,
                基础攻击下限 = 0f,
                基础攻击上限 = 50f,
                每级攻击下限成长 = 30f,
                每级攻击上限成长 = 30f,
                技能等级同步召唤技能等级 = true
            };

            for (int i = 0; i < 子弹数量; i++)
            {
                float 偏移 = Random.Range(-0.5f, 0.5f);
                Vector3 生成位置 = 释放者.transform.position + new Vector3(偏移, 0, 0);

                Monster 宠物 = 创建并初始化宠物(子弹, 生成位置, 配置);
                if (宠物 == null)
                {
                    // If one pet fails to spawn, the whole cast stops and no later pets are
                    // summoned.
                    yield break;
                }

                宠物.允许行为 = true;

                // Pets appear 0.3 s apart, each one at a random x offset within ±0.5 of the
                // caster.
                yield return 协程优化工具.等待(0.3f);
            }
        }
    }
}
