/*
 * A buff that enlarges its target for a limited time and burns nearby enemies at a fixed interval.
 * When it expires it removes the attack and HP it granted, floors the stats at 1, restores the
 * recorded scale and destroys itself. The countdown, bonus amounts and target come from the base
 * class and are filled in by the casting skill. OnDestroy also removes the outline, so it goes
 * even when the buff object is destroyed another way.
 */
using System;
using UnityEngine;

public class 战神_buff : 失去BUFF降属性
{
    // 入战前的缩放，BUFF结束时恢复
    public float 记录缩放;

    // 法天相地每 0.5 秒对周围敌人造成伤害
    private const float 点燃间隔 = 0.5f;
    private float 点燃计时 = 0.5f;

    private void OnDestroy()
    {
        if (目标 != null)
        {
            东方神话效果辅助.移除法天相地描边(目标);
        }
    }

    private void Update()
    {
        if (目标)
        {
            倒计数 -= Time.deltaTime;

            // 法天相地范围点燃：每 0.5 秒对周围敌人造成伤害
            点燃计时 -= Time.deltaTime;
            if (点燃计时 <= 0f)
            {
                点燃计时 = 点燃间隔;
                应用点燃效果();
            }

            if (倒计数 <= 0)
            {
                目标.true_maxHP -= this.生命值;
                // HP is clamped to the reduced max before the floor checks, so losing the bonus
                // cannot leave HP above max.
                if (目标.true_hp > 目标.true_maxHP)
                {
                    目标.true_hp = 目标.true_maxHP;
                }
                目标.true_最大物理伤害 -= this.物理攻击;
                目标.true_最小物理伤害 -= this.物理攻击;
                目标.true_最大魔法伤害 -= this.魔法攻击;
                目标.true_最小魔法伤害 -= this.魔法攻击;
                if (目标.true_maxHP < 1)
                {
                    目标.true_maxHP = 1;
                }
                if (目标.true_hp < 1)
                {
                    目标.true_hp = 1;
                }
                if (目标.true_最大物理伤害 < 1)
                {
                    目标.true_最大物理伤害 = 1;
                }
                if (目标.true_最小物理伤害 < 1)
                {
                    目标.true_最小物理伤害 = 1;
                }
                if (目标.true_最大魔法伤害 < 1)
                {
                    目标.true_最大魔法伤害 = 1;
                }
                if (目标.true_最小魔法伤害 < 1)
                {
                    目标.true_最小魔法伤害 = 1;
                }
                
                // 恢复缩放
                目标.缩放 = 记录缩放;
                东方神话效果辅助.移除法天相地描边(目标);
                UnityEngine.Object.Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// 法天相地点燃效果：施法者周围敌人每 0.5 秒受到与剩余时间相关的伤害
    /// 伤害 = 平均物攻 × 点燃比例 × (0.5 / 剩余秒数)
    /// </summary>
    private void 应用点燃效果()
    {
        if (目标 == null || 天赋管理器.Instance == null) return;

        float 点燃比例 = 天赋管理器.Instance.获取天赋浮点加成ByIdSuffix(目标, "war_avatar_burn");
        if (点燃比例 <= 0f) return;

        float 火焰半径 = 目标.获取攻击距离() * 1.5f;
        Transform 敌人根;
        if (层级.Instance == null) return;
        敌人根 = 层级.Instance.敌人层;
        // Monsters burn the player layer; any other team burns the enemy layer.
        if (目标.角色队伍 == character.队伍.怪物) 敌人根 = 层级.Instance.玩家层;
        if (敌人根 == null) return;

        // 剩余秒数保底 0.1，避免除零
        float 剩余 = Mathf.Max(0.1f, 倒计数);

        // 施法者平均物攻 × 比例 × (0.5 / 剩余)
        float 平均物攻 = (float)character.获取安全平均值(目标.true_最小物理伤害, 目标.true_最大物理伤害);
        float 原始火焰伤害 = 平均物攻 * 点燃比例;
        // Damage grows as the buff nears its end: average attack 1000 and ratio 0.2 give 200, so
        // 10 remaining seconds yield 10 per tick and 0.5 seconds yield 200; the floor of 1 applies
        // before defense.
        int 火焰原始伤害 = Mathf.Max(1, character.安全四舍五入到Int(原始火焰伤害 * (点燃间隔 / 剩余)));

        for (int i = 0; i < 敌人根.childCount; i++)
        {
            character 敌人 = 敌人根.GetChild(i).GetComponent<character>();
            if (敌人 == null || 敌人.状态 == 角色状态.死亡) continue;
            if (Vector3.Distance(目标.transform.position, 敌人.transform.position) >= 火焰半径) continue;

            int 火焰伤害 = 火焰原始伤害;
            火焰伤害 = character.计算防御后伤害(敌人, 火焰伤害, 目标);
            // Targets whose defense cuts the hit to zero or less are skipped with no text or
            // stats.
            if (火焰伤害 <= 0) continue;

            long 剩余HP = 敌人.true_hp - 火焰伤害;
            敌人.true_hp = 剩余HP <= 0L ? 0L : 剩余HP;
            if (GamePlay.Instance != null)
            {
                GamePlay.Instance.发射飞字(敌人.transform.position,
                    伤害数字.伤害类型.红色, 火焰伤害.ToString());
            }
            if (目标 != null)
            {
                伤害统计工具.记录伤害(目标, 敌人, 火焰伤害, "战神降临",
                    false, 目标.终结技, 0, null, character.职业.刺客);
            }
            // Setting the killer before starting death credits the kill to the buff's target.
            if (敌人.true_hp <= 0L)
            {
                敌人.凶手 = 目标;
                敌人.开始死亡();
            }
            else
            {
                敌人.开始受伤();
            }
        }
    }
}
