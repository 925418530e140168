/*
 * Summons a drone swarm whose stats scale from the caster's own stats instead of fixed numbers.
 * Each pet is taken from the bullet pool, tagged with this skill and its owner, initialised, set
 * to the owner's level, then given health and both attack ranges as the owner's value times (1.2 +
 * 0.1 per level) plus mastery bonuses before 应用宠物 runs. Pets spawn 0.3 s apart, and a failed spawn
 * ends the loop.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;

public class 无人机群_技能: SkillBase
{
    public override void 生成主描述()
    {
        string 召唤数量 = 本地化格式("技能_无人机描述", "", 子弹数量);
        string 持续时间 = 本地化格式("通用描述_持续秒数", "", 20);
        // Same multiplier as the release, shown as a percentage truncated to an int: level 3 gives
        // (1.2 + 0.3) * 100 = 150.
        int 属性倍率 = (int)((1.2f + 等级 * 0.1f) * 100f);
        string 属性文本 = 召唤继承属性描述("通用_生命值", "宠物描述_主人生命值", 属性倍率, 召唤加成("角色面板_宠物掌握", 30f));
        属性文本 += 召唤继承属性描述("角色面板_物理攻击", "宠物描述_主人物理攻击", 属性倍率, 召唤加成("角色面板_宠物掌握", 3f));
        属性文本 += 召唤继承属性描述("角色面板_魔法攻击", "宠物描述_主人魔法攻击", 属性倍率, 召唤加成("角色面板_宠物掌握", 3f));
        主描述 = 召唤数量 + "\n" + 持续时间 + 属性文本;
    }
    public override IEnumerator 释放技能()
    {
        if (!SkillBase.可作为召唤主人(释放者))
        {
            yield break;
        }

        for (int i = 0; i < 子弹数量; i++)
        {
            float 偏移 = UnityEngine.Random.Range(-0.5f, 0.5f);
            Vector3 召唤点 = 释放者.transform.position + new Vector3(偏移, 0f, 0f);

            GameObject 实例 = 子弹对象池辅助.创建子弹(子弹, 召唤点, Quaternion.identity, this.获取召唤物父层());
            if (实例 == null)
            {
                yield break;
            }

            Monster 宠物 = 实例.GetComponent<Monster>();
            宠物.Cname = "无人机";
            宠物.召唤技能名 = 技能名;
            宠物.召唤技能引用 = this;
            宠物.主人 = 释放者;
            宠物.类型 = character.角色类型.宠物;
            宠物.种族 = character.角色种族.机械;
            宠物.初始化属性();
            宠物.实例化技能();

            // 同步主人当前等级和动态属性，避免复用对象池时还保留旧创建时的成长。
            宠物.level = 释放者.level;
            宠物.根据等级计算属性();
            float 单个倍率 = 1.2f + 等级 * 0.1f;
            // Health is the owner's max health times the multiplier plus 30 per mastery point, so
            // level 3 with 1000 health and 10 mastery gives 1500 + 300 = 1800; the pet starts at
            // full health.
            宠物.true_maxHP = character.安全四舍五入到Long((double)释放者.true_maxHP * 单个倍率 + 释放者.true_宠物掌握 * 30d);
            宠物.true_hp = 宠物.true_maxHP;
            宠物.true_最小魔法伤害 = character.安全四舍五入到Long((double)释放者.true_最小魔法伤害 * 单个倍率 + 释放者.true_宠物掌握 * 3d);
            宠物.true_最大魔法伤害 = character.安全四舍五入到Long((double)释放者.true_最大魔法伤害 * 单个倍率 + 释放者.true_宠物掌握 * 3d);
            宠物.true_最小物理伤害 = character.安全四舍五入到Long((double)释放者.true_最小物理伤害 * 单个倍率 + 释放者.true_宠物掌握 * 3d);
            宠物.true_最大物理伤害 = character.安全四舍五入到Long((double)释放者.true_最大物理伤害 * 单个倍率 + 释放者.true_宠物掌握 * 3d);

            宠物.应用宠物();

            // 允许主逻辑接管
            宠物.允许行为 = true;
            yield return 协程优化工具.等待(0.3f);
        }
    }
}
