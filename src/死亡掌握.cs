/*
 * Pulls each enemy under the enemy layer toward the caster, damages it and restores caster MP for
 * each grab. Enemies are snapshotted and then handled from last to first, one at a time. For each,
 * damage is computed and passed through defence, and a grab bullet flies to the caster while the
 * enemy is tweened over. After 0.2 s the damage lands and death or hurt is triggered. The bullet
 * then returns, and on completion it grants MP and releases itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using I2.Loc;

// 死亡掌握
// 效果：把所有敌人拉向施法者，造成 (3+等级×2)% 最大生命的伤害（木桩按物理伤害计算），
//       并回复自身 (2+等级)% 的MP
public class 死亡掌握 : SkillBase
{
    public AudioClip 击中音效;

    public override void 生成主描述()
    {
        int 物理攻击基础 = 3 + 等级 * 2;
        int 回血 = 2 + 等级;
        // Five per level plus five, with negative levels counted as 0; level 2 gives 15.
        int 剑士攻击加成 = 5 + 5 * Mathf.Max(0, 等级);
        string 攻击加成描述 = string.Format(
            LocalizationManager.GetTranslation("技能_元素加成", true, 0, true, false, null, null, true),
            LocalizationManager.GetTranslation("角色面板_物理攻击", true, 0, true, false, null, null, true),
            剑士攻击加成
        );
        主描述 = string.Format(LocalizationManager.GetTranslation("技能_死神掌握描述", true, 0, true, false, null, null, true), 物理攻击基础, 回血) + "\n" + 攻击加成描述;
    }

    public override IEnumerator 释放技能()
    {
        int 敌人总数 = 层级.Instance.敌人层.childCount;

        if (敌人总数 <= 0) yield break;

        // 收集所有敌人信息
        List<Transform> 敌人列表 = new List<Transform>();
        // The snapshot matters because the coroutine yields between targets, and the layer's
        // children can change meanwhile.
        for (int i = 0; i < 敌人总数; i++)
        {
            Transform 敌人 = 层级.Instance.敌人层.GetChild(i);
            if (敌人 != null) 敌人列表.Add(敌人);
        }

        // 从后往前遍历，处理敌人自己死亡时的移除问题
        for (int i = 敌人列表.Count - 1; i >= 0; i--)
        {
            Transform 敌人 = 敌人列表[i];
            // Unity's destroyed objects compare equal to null, so enemies removed during earlier
            // waits are skipped.
            if (敌人 == null || 敌人.gameObject == null) continue;

            Monster enemy = 敌人.GetComponent<Monster>();
            int 技能伤害 = 0;
            bool 需要死亡结算 = false;
            // Dummies (木桩) ignore immunities, take damage based on the caster's physical damage
            // rather than their own HP, are never pulled and never die here.
            bool 是木桩目标 = enemy != null && enemy.GetComponent<木桩>() != null;

            // Children without a Monster still get a bullet, a pull and the MP refund, but take no
            // damage.
            if (enemy != null)
            {
                // Non-dummy enemies immune to forced movement or to execution get no bullet, pull
                // or damage.
                if (!是木桩目标 && (enemy.免疫强制位移 || enemy.免疫秒杀与处决))
                {
                    continue;
                }

                int 见伤硬质伤害;
                if (是木桩目标)
                {
                    // 木桩：按物理伤害均值计算（均值无效时取最大物理），每级提升 20%
                    long 均值 = (释放者.true_最大物理伤害 + 释放者.true_最小物理伤害) / 2;
                    if (均值 <= 0) 均值 = 释放者.最大物理伤害;
                    // Example: max 100 and min 60 physical give a mean of 80; at level 2, 80 × 1.4
                    // = 112 plus the talent bonus, at least 1.
                    见伤硬质伤害 = Mathf.Max(1, character.安全四舍五入到Int(均值 * (1d + 等级 * 0.2) + TalentEffectHelper.获取死亡骑士物理攻击附加伤害(释放者, this)));
                }
                else
                {
                    // 按敌人最大生命值的比例计算伤害 = (3 + 等级*2)%
                    float 技能系数 = (3 + 等级 * 2) / 100f;
                    // Example: level 1 gives 5%, so an enemy with 2000 max HP takes 100 plus the
                    // talent bonus before defence.
                    见伤硬质伤害 = Mathf.Max(1, character.安全四舍五入到Int(enemy.true_maxHP * (double)技能系数 + TalentEffectHelper.获取死亡骑士物理攻击附加伤害(释放者, this)));
                }
                技能伤害 = character.计算防御后伤害(enemy, 见伤硬质伤害, 释放者, 150f, -1f, true, false);
                // If defence leaves zero or less, normal enemies are skipped entirely while
                // dummies still take 1.
                if (技能伤害 <= 0)
                {
                    if (!是木桩目标) continue;
                    技能伤害 = 1;
                }
                // Lethality is decided before the wait; the later check also accepts HP already at
                // 0.
                需要死亡结算 = !是木桩目标 && enemy.true_hp - 技能伤害 <= 0;
            }

            // 创建飞向敌人的子弹
            GameObject 死亡飞抓 = 子弹对象池辅助.创建子弹(子弹, 敌人.transform.position + new Vector3(0, 0.1f, 0), Quaternion.identity, 层级.Instance.子弹层);

            if (死亡飞抓 == null)
            {
                // If the pool yields no bullet, the cast stops and the remaining enemies are left
                // untouched.
                yield break;
            }

            // 非木桩单位被拉向玩家
            if (!是木桩目标)
            {
                Vector3 目标位置 = 释放者.transform.position + new Vector3(Random.Range(-0.3f, 0.3f), 0f, 0f);
                // A random ±0.3 horizontal offset keeps pulled enemies from stacking on one point.
                敌人.transform.DOMove(目标位置, 0.2f);
            }

            // 相对于死亡飞抓的父物体坐标，避免 DOLocalMove 接收世界坐标时发生缩放偏差
            Transform 死亡父 = 死亡飞抓.transform.parent;
            Vector3 死亡局部目标位置 = 死亡父 != null
                ? 死亡父.InverseTransformPoint(释放者.transform.position + new Vector3(0f, 0.4f, 0))
                : 释放者.transform.position + new Vector3(0f, 0.4f, 0);
            死亡飞抓.transform.DOLocalMove(死亡局部目标位置, 0.2f);

            // 等待子弹到达目标
            yield return new WaitForSeconds(0.2f);

            // 检查敌人是否仍然有效
            if (enemy != null && enemy.gameObject != null)
            {
                // 应用伤害
                enemy.true_hp -= 技能伤害;
                if (enemy.true_hp < 0)
                    enemy.true_hp = 0;

                if (GamePlay.Instance != null)
                    GamePlay.Instance.发射飞字(enemy.transform.position, 伤害数字.伤害类型.红色, "-" + 技能伤害.ToString());

                // === 伤害统计：记录技能伤害 ===
                if (释放者 != null)
                    伤害统计工具.记录伤害(释放者, enemy, 技能伤害, "死亡掌握", false, this, 0, null, character.职业.刺客, null, false);

                // 非木桩：若本段伤害致死，走完整死亡流程，否则只播放受伤
                if (!是木桩目标)
                {
                    // The killer is assigned before 开始死亡 so the death is credited to the caster.
                    if (需要死亡结算 || enemy.true_hp <= 0)
                    {
                        enemy.true_hp = 0;
                        enemy.凶手 = 释放者;
                        enemy.开始死亡();
                    }
                    else
                    {
                        enemy.开始受伤();
                    }
                }
                else
                {
                    enemy.开始受伤();
                }
            }

            // 子弹返回并回复MP
            Vector3 返回位置 = 死亡父 != null
                ? 死亡父.InverseTransformPoint(释放者.transform.position + new Vector3(0, 0.15f, 0))
                : 释放者.transform.position + new Vector3(0, 0.15f, 0);
            // MP is granted in the completion callback, once per grabbed target. Example: 500 max
            // MP at level 3 restores 5% = 25, capped at max.
            死亡飞抓.transform.DOLocalMove(返回位置, 0.2f).OnComplete(() =>
            {
                if (释放者 != null && 释放者.gameObject.activeInHierarchy)
                {
                    int 回复MP = character.安全四舍五入到Int(释放者.true_maxMP * ((2d + 等级) / 100d));
                    释放者.true_mp += 回复MP;
                    if (释放者.true_mp >= 释放者.true_maxMP)
                        释放者.true_mp = 释放者.true_maxMP;
                    GamePlay.Instance.发射飞字(释放者.transform.position, 伤害数字.伤害类型.绿色, "+" + 回复MP.ToString());
                    释放者.开始受伤();
                    if (击中音效) 声音.播放世界音效(击中音效, 释放者.transform.position);
                }
                // Uses the bullet's own 销毁自己 when it has a 子弹Base, otherwise hands it straight
                // back to the pool.
                if (死亡飞抓 != null && 死亡飞抓.activeInHierarchy)
                {
                    子弹Base 子弹脚本 = 死亡飞抓.GetComponent<子弹Base>();
                    if (子弹脚本 != null)
                        子弹脚本.销毁自己();
                    else
                        子弹对象池辅助.归还子弹(死亡飞抓);
                }
            });
        }
    }
}
