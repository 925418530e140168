/*
 * Summons or refreshes the caster's 赤炎号 pets and reuses existing ones instead of adding more. For
 * each of the 子弹数量 slots it reuses a current pet or takes a new one from the pool. It reactivates
 * and reparents that object, moves it to a jittered spawn point and applies a magic-inheriting
 * config. Objects without Monster, or that fail configuration, go back to the pool. Pets beyond
 * the count are killed, then the global summon cap is applied.
 */
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class 赤炎号_技能 : SkillBase
{
    private static readonly WaitForSeconds 刷新间隔 = 协程优化工具.等待(0.3f);

    public override void 生成主描述()
    {
        // 赤炎号吃魔法系数，因此描述继续只展示生命和魔法攻击，不显示物理攻击。
        string 召唤 = 本地化格式("技能_赤炎号描述", "", 子弹数量);
        // Level 2 gives 140, matching the 1.4 inheritance ratio passed to the config.
        int 属性倍率 = (int)((1.2f + 等级 * 0.1f) * 100f);
        string 属性文本 = 召唤继承属性描述("通用_生命值", "宠物描述_主人生命值", 属性倍率, 召唤加成("角色面板_宠物掌握", 30f));
        属性文本 += 召唤继承属性描述("角色面板_魔法攻击", "宠物描述_主人魔法攻击", 属性倍率, 召唤加成("角色面板_宠物掌握", 3f));
        主描述 = 召唤 + 属性文本;
    }

    public override IEnumerator 释放技能()
    {
        if (释放者 == null || 子弹 == null || !SkillBase.可作为召唤主人(释放者))
        {
            yield break;
        }

        Transform 宠物层 = this.获取召唤物父层();
        if (宠物层 == null)
        {
            yield break;
        }

        SkillBase.宠物生成配置 配置 = new SkillBase.宠物生成配置
        {
            名称 = "赤炎号",
            种族 = character.角色种族.机械,
            继承类型 = SkillBase.宠物继承类型.魔法继承,
            使用倍率档 = true,
            倍率档 = SkillBase.宠物倍率档.精英终结技,
            生命使用主人最大生命 = true,
            生命继承倍率 = 1.2f + 等级 * 0.1f,
            攻击继承倍率 = 1.2f + 等级 * 0.1f,
            宠物掌握生命系数 = 30f,
            宠物掌握攻击系数 = 3f,
            技能等级同步召唤技能等级 = true
        };

        List<Monster> 现有列表 = 获取现有赤炎号(宠物层);
        for (int i = 0; i < 子弹数量; i++)
        {
            float 偏移 = UnityEngine.Random.Range(-0.5f, 0.5f);
            Vector3 召唤点 = 释放者.transform.position + new Vector3(偏移, 0f, 0f);
            // 赤炎号始终保持子弹数量个；重复释放时让现有对象回到召唤点并刷新配置。
            Monster 赤炎号 = i < 现有列表.Count ? 现有列表[i] : null;
            GameObject 目标物体 = 赤炎号 != null
                ? 赤炎号.gameObject
                : 子弹对象池辅助.创建子弹(子弹, 召唤点, Quaternion.identity, 宠物层);
            // A failed pool spawn only skips this slot, while the other summon skills here stop
            // their loop.
            if (目标物体 == null)
            {
                continue;
            }

            if (!目标物体.activeSelf)
            {
                目标物体.SetActive(true);
            }
            // With worldPositionStays false, the position is set explicitly afterwards, so a
            // reused pet moves to the new spawn point wherever it was before.
            目标物体.transform.SetParent(宠物层, false);
            目标物体.transform.position = 召唤点;

            赤炎号 = 目标物体.GetComponent<Monster>();
            if (赤炎号 == null)
            {
                子弹对象池辅助.归还子弹(目标物体);
                continue;
            }
            if (!配置宠物实例(赤炎号, 配置))
            {
                子弹对象池辅助.归还子弹(目标物体);
                continue;
            }
            赤炎号.transform.localRotation = Quaternion.identity;

            // 移除旧版本额外挂载的 AI
            赤焰号AI 旧AI = 目标物体.GetComponent<赤焰号AI>();
            if (旧AI != null)
            {
                Destroy(旧AI);
            }

            赤炎号.允许行为 = true;
            yield return 刷新间隔;
        }

        // 超出数量的旧赤炎号直接死亡
        for (int i = 子弹数量; i < 现有列表.Count; i++)
        {
            Monster 多余 = 现有列表[i];
            // Pets that are already dead are skipped; with 3 existing pets and 子弹数量 2, only index
            // 2 is killed.
            if (多余 != null && 多余.状态 != 角色状态.死亡)
            {
                多余.生存时间 = 0.1f;
                多余.true_hp = 0;
                多余.开始死亡();
            }
        }
        Monster.强制限制玩家召唤物数量();
    }

    private List<Monster> 获取现有赤炎号(Transform 宠物层)
    {
        // Current pets are looked up through Monster by owner, this skill's name and this skill
        // instance.
        return Monster.获取同类玩家召唤物列表(释放者, "", 技能名, this);
    }
}
