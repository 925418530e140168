/*
 * Summons skeleton pets for the caster and builds the matching description text. Both use the same
 * inheritance rate, 1.2 + 0.1 × level, and the same mastery coefficients: 30 for life and 3 for
 * attack. Casting first checks that the caster can own summons. It then asks Monster how many more
 * of this pet may be added and creates each one through the shared pet factory. Each skeleton is
 * made a player-side pet and woken, with a 0.3 s pause between spawns.
 */
using System.Collections;
using UnityEngine;

// 亡灵奴仆 - 召唤技能，经宠物生成基类统一创建宠物。
// 继承率 = 1.2 + 0.1×等级，另受宠物掌握与黑暗掌握加成。
public class 亡灵奴仆 : SkillBase
{
    public override void 生成主描述()
    {
        int 数量 = GetComponent<SkillBase>().子弹数量;
        string 骷髅名称 = 严格本地化("技能_亡灵奴仆", "亡灵奴仆");
        string 召唤描述 = 严格本地化格式(
            "技能_通用召唤",
            "召唤{0}个{1}来帮助你战斗 召唤持续{2}候",
            new object[] { 数量, 骷髅名称 }
        );

        // Turns the rate into a whole percent; level 3 gives (1.2 + 0.3) × 100 = 150. The attack
        // line below reuses this percentage, matching the equal life and attack rates in the cast
        // config.
        int 生命继承百分比 = (int)((1.2f + 等级 * 0.1f) * 100f);
        string 召唤生命描述 = 召唤继承属性描述(
            "通用_生命值", "宠物描述_主人生命值",
            生命继承百分比,
            召唤加成("角色面板_宠物掌握", 30f), 召唤加成("角色面板_黑暗掌握", 30f));
        string 召唤攻击描述 = 召唤继承属性描述(
            "角色面板_魔法攻击", "宠物描述_主人魔法攻击",
            生命继承百分比,
            召唤加成("角色面板_宠物掌握", 3f), 召唤加成("角色面板_黑暗掌握", 3f));

        主描述 =
            召唤描述 +
            召唤生命描述 +
            召唤攻击描述;
    }

    public override IEnumerator 释放技能()
    {
        GetComponent<技能成长>().生成主描述();
        if (!可作为召唤主人(释放者))
            yield break;

        var 配置 = new 宠物生成配置
        {
            名称 = "骷髅",
            继承类型 = 宠物继承类型.魔法继承,
            使用倍率档 = true,
            倍率档 = 宠物倍率档.精英终结技,
            生命使用主人最大生命 = true,
            生命继承倍率 = 1.2f + 等级 * 0.1f,
            攻击继承倍率 = 1.2f + 等级 * 0.1f,
            宠物掌握生命系数 = 30f,
            宠物掌握攻击系数 = 3f,
            附加掌握类型 = 宠物附加掌握类型.黑暗掌握,
            附加掌握生命系数 = 30f,
            附加掌握攻击系数 = 3f
        };

        // The requested count is the actual bullet count clamped to 1..30. The Monster helper then
        // limits it by how many skeletons of this name the caster may still add.
        int 召唤数量 = Monster.计算可新增同类宠物数量(释放者, 配置.名称, 技能名, Mathf.Clamp(获取实际子弹数量(), 1, 30));
        if (召唤数量 <= 0)
            yield break;

        for (int i = 0; i < 召唤数量; i++)
        {
            float xOffset = UnityEngine.Random.Range(-0.5f, 0.5f); // 随机横向偏移，避免重叠
            Vector3 生成位置 = 释放者.transform.position + new Vector3(xOffset, 0f, 0f);

            Monster 骷髅 = 创建并初始化宠物(子弹, 生成位置, 配置);
            // A failed creation ends the whole coroutine, so no later skeletons are spawned
            // either.
            if (骷髅 == null)
                yield break;

            // Team, type, tag and target layer are set before the pet is woken, and 允许行为 is
            // enabled last, after 查找目标.
            骷髅.角色队伍 = character.队伍.玩家;
            骷髅.类型 = character.角色类型.宠物;
            骷髅.gameObject.tag = "Player";
            骷髅.目标层 = 层级.Instance.敌人层;
            
            // 解除等待唤醒状态，让宠物立即开始寻找目标
            骷髅.等待唤醒 = false;
            骷髅.状态 = 角色状态.闲置;
            骷髅.目标 = null;
            骷髅.查找目标();
            骷髅.允许行为 = true;

            yield return 协程优化工具.等待(0.3f); // 每个骷髅生成后稍微停顿
        }
    }
}
