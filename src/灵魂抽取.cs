/*
 * Drains the enemies under the enemy layer, counted when the cast starts. For each one it spawns a
 * projectile at the enemy and tweens it to the caster over 1 s, launching one every 0.2 s. When a
 * projectile arrives, its callback damages that enemy, heals the caster's HP and MP by 12 + 5 ×
 * level, and releases the projectile. The damage and healing happen inside the tween callbacks, so
 * they land after the coroutine that launched them has moved on or ended.
 */
using I2.Loc;
using UnityEngine;
using System.Collections;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

/// <summary>
/// 灵魂抽取主动技能 - 吸取所有敌人生命
/// </summary>
public class 灵魂抽取 : SkillBase
{
    /// <summary>
    /// 击中音效
    /// </summary>
    public UnityEngine.AudioClip 击中音效;
    public override void 生成主描述()
    {
        // At level 2 the heal shown is 12 + 10 = 22, the same formula the callback uses.
        int num = 12 + 等级 * 5;
        主描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_灵魂抽取描述"), num);
    }

    public override IEnumerator 释放技能()
    {
        // 没有敌人时直接结束
        if (层级.Instance.敌人层.childCount <= 0)
            yield break;

        var 发射间隔等待 = 协程优化工具.等待(0.2f);
        // 缓存敌人层数量，减少重复访问
        int 敌人数量 = 层级.Instance.敌人层.childCount;

        for (int i = 0; i < 敌人数量; i++)
        {
            // 安全检查：避免访问已销毁的敌人
            if (i >= 层级.Instance.敌人层.childCount) break;

            Transform 敌人Tra = 层级.Instance.敌人层.GetChild(i);
            character 目标敌人 = 敌人Tra.GetComponent<character>();

            Vector3 出生点 = 敌人Tra.transform.position + new Vector3(0, 0.2f, 0);
            GameObject zd = 子弹对象池辅助.创建子弹(子弹, 出生点, Quaternion.identity, 层级.Instance.子弹层);
            if (zd == null) continue;
            // The tween moves in the projectile's parent space, so the caster's world position is
            // converted into it; the destination is fixed at launch and does not follow the caster
            // afterwards.
            Vector3 targetLocalPos = zd.transform.parent != null
                ? zd.transform.parent.InverseTransformPoint(释放者.transform.position)
                : 释放者.transform.position;
            // SetLink ties the tween to the projectile, so DOTween kills it if the projectile is
            // destroyed first, and the callback then never runs.
            zd.transform.DOLocalMove(targetLocalPos, 1f).SetLink(zd).OnComplete(() => {
            
            int num = 12 + 等级 * 5;

            // 直接在回调中执行伤害逻辑
            if (目标敌人 != null && 目标敌人.gameObject.activeInHierarchy)
            {
                // 随机魔法基础伤害 * 1.25
                long 随机基础魔法伤害 = character.安全随机整数包含上限(释放者.true_最小魔法伤害, 释放者.true_最大魔法伤害);
                // A roll of 100 between the caster's min and max magic damage becomes 125 before
                // 计算防御后伤害 applies the target's defence.
                long 基础魔法伤害 = character.安全四舍五入到Int(随机基础魔法伤害 * 1.25);
                long 计算后伤害 = character.计算防御后伤害(目标敌人, 基础魔法伤害, 释放者,
                    150f, -1f, true, false);

                if (计算后伤害 > 0)
                {
                    long 新血量 = 目标敌人.true_hp - 计算后伤害;
                    // HP is floored at 0 so an overkill hit never leaves a negative value.
                    目标敌人.true_hp = 新血量 <= 0 ? 0 : 新血量;

                    if (GamePlay.Instance != null)
                    {
                        GamePlay.Instance.发射飞字(目标敌人.transform.position, 伤害数字.伤害类型.紫色, 计算后伤害.ToString());
                    }

                    // A lethal hit records the caster as the killer before starting death; any
                    // other damaging hit plays the hurt state.
                    if (目标敌人.true_hp <= 0)
                    {
                        目标敌人.true_hp = 0;
                        目标敌人.凶手 = 释放者;
                        目标敌人.开始死亡();
                    }
                    else
                    {
                        目标敌人.开始受伤();
                    }
                }
            }

                // The caster is healed on every arrival, even when the target was already gone or
                // took no damage; HP and MP are each capped at their maximum.
                if (释放者 != null && 释放者.gameObject.activeInHierarchy)
                {
                    释放者.true_mp += num;
                    释放者.true_hp += num;

                    if (释放者.true_hp >= 释放者.true_maxHP)
                    {
                        释放者.true_hp = 释放者.true_maxHP;
                    }

                    if (释放者.true_mp >= 释放者.true_maxMP)
                    {
                        释放者.true_mp = 释放者.true_maxMP;
                    }
                    GamePlay.Instance.发射飞字(释放者.transform.position, 伤害数字.伤害类型.绿色, "+" + num);
                    if (击中音效)
                    {
                        声音.播放世界音效(击中音效, 释放者.transform.position, 1, 1);
                    }

                }

                // The projectile is released through its own 子弹Base when it has one, otherwise it
                // goes straight back to the pool.
                if (zd != null && zd.activeInHierarchy)
                {
                    var behaviour = zd.GetComponent<子弹Base>();
                    if (behaviour != null)
                    {
                        behaviour.销毁自己();
                    }
                    else
                    {
                        // 回退到标准归还
                        子弹对象池辅助.归还子弹(zd);
                    }
                }
            });
            yield return 发射间隔等待;
        }

    }
}
