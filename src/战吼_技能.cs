/*
 * Implements a battle shout. After 0.2 s it clears any earlier shout buff on the caster. It then
 * spawns a buff object that raises physical attack and defense by level-scaled amounts. The same
 * bonuses are written onto the caster's shout fields before stats are recalculated. When talents
 * give armor break or taunt, living enemies within twice the attack range lose defense for 5 s and
 * each rolls for a taunt. _当前战吼Buff remembers the newest buff, so a recast or OnDisable can settle
 * it even if a name search misses it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

//战吼_技能
public class 战吼_技能 : SkillBase
{
    public UnityEngine.GameObject 战吼效果;
    private const float 碎甲持续时间 = 5f;
    /// <summary>
    /// Newest buff spawned by this skill, or null; the removal code settles it as a fallback and
    /// always clears it.
    /// </summary>
    private 失去BUFF降属性 _当前战吼Buff;

    public override void 生成主描述()
    {
        string 技能描述 = I2.Loc.LocalizationManager.GetTranslation("技能_战吼描述");

        // Percent attack bonus shown in the text; level 10 gives 15 + 130 = 145%.
        int 额外攻击趴 = 15 + 等级 * 13;
        // Percent defense bonus; level 10 gives (5 + 20) × 5 = 125%.
        int 额外防御趴 = (5 + 等级 * 2) * 5;
        // Grows 0.05 s per level from 3 s and reaches the 8 s cap at level 100; level 10 gives 3.5
        // s.
        float 持续时间 = Mathf.Min(3f + 等级 * 0.05f, 8f);

        string 物攻标签 = I2.Loc.LocalizationManager.GetTranslation("角色面板_物理攻击");
        string 防御标签 = I2.Loc.LocalizationManager.GetTranslation("角色面板_防御");

        主描述 = 技能描述 + "\n"
                  + 物攻标签 + " +" + 额外攻击趴.ToString() + "%\n"
                  + 防御标签 + " +" + 额外防御趴.ToString() + "%\n"
                  + string.Format(I2.Loc.LocalizationManager.GetTranslation("通用描述_持续秒数"), 持续时间.ToString("F1"));
    }

    public override IEnumerator 释放技能()
    {
        yield return new WaitForSeconds(0.2f);

        // Settling the old buff first keeps two shout bonuses from stacking on a recast.
        立即移除战吼Buff(true);

        // The current blood-rage attack bonus (negatives counted as zero) is taken off max
        // physical damage, so the shout percent is not applied on top of that bonus.
        long 基础物理攻击 = character.SafeAddStat(释放者.true_最大物理伤害, -Math.Max(0L, 释放者.血怒攻击加成), 1L);
        int 额外攻击趴 = 15 + 等级 * 13;
        // The bonus is the larger of the percent and a flat level × 80 floor. For example, base
        // 1000 at level 10 gives 1450 against 800, so 1450.
        long 额外攻击 = character.ClampCombatStat(Math.Max(
            character.安全四舍五入到Long((double)基础物理攻击 * 额外攻击趴 / 100.0),
            等级 * 80L), 0L);
        long 基础防御 = 释放者.true_防御;
        int 额外防御趴 = (5 + 等级 * 2) * 5;
        // The flat floor here is level × 100. For example, defense 200 at level 10 gives 250
        // against 1000, so 1000.
        long 额外防御 = character.ClampCombatStat(Math.Max(
            character.安全四舍五入到Long((double)基础防御 * 额外防御趴 / 100.0),
            等级 * 20L * 5L), 0L);

        float Buff持续时间 = Mathf.Min(3f + 等级 * 0.05f, 8f);
        // The talent bonus is added after the 8 s cap, so the final duration can go above 8 s.
        Buff持续时间 += TalentEffectHelper.获取技能持续加成(释放者, "");

        GameObject 战吼Buff = UnityEngine.Object.Instantiate(子弹, 释放者.buff);
        战吼Buff.transform.localPosition = new Vector3(0, 0, 0);

        var 属性Buff组件 = 战吼Buff.GetComponent<失去BUFF降属性>();
        if (属性Buff组件 != null)
        {
            属性Buff组件.目标 = 释放者;
            属性Buff组件.物理攻击 = 额外攻击;
            属性Buff组件.防御 = 额外防御;
            属性Buff组件.倒计数 = Buff持续时间;
            属性Buff组件.使用属性重算移除 = true;
            _当前战吼Buff = 属性Buff组件;
        }
        else
        {
            // Without the component nothing could later remove the bonus, so the object is
            // destroyed and the caster's fields are left untouched.
            Debug.LogError("[战吼] Buff 预制体缺少失去BUFF降属性组件，已取消本次属性加成。");
            UnityEngine.Object.Destroy(战吼Buff);
            yield break;
        }

        character 角色属性 = 释放者.GetComponent<character>();
        // Stored on the character so the stat refresh below includes the shout bonus.
        角色属性.战吼攻击加成 = 额外攻击;
        角色属性.战吼防御加成 = 额外防御;
        角色属性.刷新被动和装备属性();

        if (天赋管理器.Instance != null)
        {
            // The flat defense cut starts at zero; only the talent fraction below adds to it.
            int 战吼眩伤破防值 = 0;
            float 战吼眩伤加成 = 天赋管理器.Instance.获取天赋浮点加成ByIdSuffix(释放者, "war_shout_armorbreak");
            float 战吼嘲讽概率 = 天赋管理器.Instance.获取天赋浮点加成ByIdSuffix(释放者, "war_shout_taunt");

            // Enemies are scanned only when some talent value is positive.
            bool 已初始化碾压嘲讽 = 战吼眩伤破防值 > 0 || 战吼眩伤加成 > 0f || 战吼嘲讽概率 > 0f;
            if (已初始化碾压嘲讽)
            {
                Transform 敌人容器 = 层级.Instance != null ? 层级.Instance.敌人层 : null;
                if (敌人容器 != null)
                {
                    float 攻击距离 = 释放者.获取攻击距离();
                    // Squared distances avoid a square root; attack range 3 gives reach 6 and a
                    // limit of 36.
                    float 作用距离 = 攻击距离 * 2f;
                    float 作用距离平方 = 作用距离 * 作用距离;
                    Vector3 施法者位置 = 释放者.transform.position;
                    int 敌人总数 = 敌人容器.childCount;

                    for (int i = 0; i < 敌人总数; i++)
                    {
                        Transform 敌人节点 = 敌人容器.GetChild(i);
                        character 敌人 = 敌人节点.GetComponent<character>();
                        if (敌人 == null || 敌人.状态 == 角色状态.死亡 || 敌人.true_hp <= 0) continue;

                        float 距离平方 = (敌人.transform.position - 施法者位置).sqrMagnitude;
                        if (距离平方 > 作用距离平方) continue;

                        int 眩伤扣防 = 战吼眩伤破防值;
                        if (战吼眩伤加成 > 0f)
                        {
                            // For example, enemy defense 400 with fraction 0.25 removes 100.
                            眩伤扣防 += UnityEngine.Mathf.RoundToInt(敌人.true_防御 * 战吼眩伤加成);
                        }
                        if (眩伤扣防 > 0)
                        {
                            // Capped at current defense so it never goes negative, and only the
                            // amount actually removed is restored later.
                            long 实际扣防 = Math.Min(眩伤扣防, 敌人.true_防御);
                            敌人.true_防御 -= 实际扣防;

                            if (实际扣防 > 0)
                            {
                                StartCoroutine(延迟恢复防御(敌人, 实际扣防, 碎甲持续时间));
                            }
                        }

                        // Each enemy in range rolls on its own; Random.value lies in [0, 1].
                        if (战吼嘲讽概率 > 0f && UnityEngine.Random.value < 战吼嘲讽概率)
                        {
                            if (敌人.尝试应用嘲讽(释放者, "", true))
                            {
                                UnityEngine.Debug.Log($"[战吼·嘲讽] {敌人.Cname} 被嘲讽");
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks the caster's buff children in reverse and settles every shout buff without refreshing.
    /// If the tracked buff was not among them, it is settled as well. Stats refresh once at the
    /// end, only if something was settled and the caster is active and alive. Returns whether any
    /// settlement happened.
    /// </summary>
    private bool 立即移除战吼Buff(bool 刷新属性 = true)
    {
        bool 已结算 = false;
        bool 已修改 = false;

        if (释放者 != null && 释放者.buff != null)
        {
            for (int i = 释放者.buff.childCount - 1; i >= 0; i--)
            {
                Transform buffTransform = 释放者.buff.GetChild(i);
                if (buffTransform == null) continue;

                失去BUFF降属性 buff组件 = buffTransform.GetComponent<失去BUFF降属性>();
                if (!是战吼Buff(buff组件, buffTransform)) continue;

                // Passes false so stats refresh just once, after the loop.
                已修改 |= 移除单个战吼Buff(buff组件, false);
                if (buff组件 == _当前战吼Buff)
                {
                    已结算 = true;
                }
            }
        }

        // Covers a tracked buff that no longer sits under the buff container or has a different
        // name.
        if (!已结算 && _当前战吼Buff != null)
        {
            已修改 |= 移除单个战吼Buff(_当前战吼Buff, false);
        }

        _当前战吼Buff = null;

        if (刷新属性 && 已修改 && 释放者 != null && 释放者.isActiveAndEnabled && 释放者.状态 != 角色状态.死亡)
        {
            释放者.刷新被动和装备属性();
        }

        return 已修改;
    }

    /// <summary>
    /// A shout buff must target this caster, and either carry 战吼 in its object name or be the
    /// tracked buff.
    /// </summary>
    private bool 是战吼Buff(失去BUFF降属性 buff组件, Transform buffTransform)
    {
        if (buff组件 == null || buffTransform == null) return false;
        if (buff组件.目标 != 释放者) return false;

        if (buffTransform.name.Contains("战吼buff") || buffTransform.name.Contains("战吼"))
        {
            return true;
        }

        return buff组件 == _当前战吼Buff;
    }

    private bool 移除单个战吼Buff(失去BUFF降属性 buff组件, bool 刷新属性)
    {
        if (buff组件 == null) return false;

        // The buff object is destroyed whatever the settlement result; only that result is
        // reported.
        bool 已结算 = buff组件.尝试结算移除(刷新属性);

        if (buff组件.gameObject != null)
        {
            UnityEngine.Object.Destroy(buff组件.gameObject);
        }

        return 已结算;
    }

    // 碎甲撕裂的延迟恢复协程
    private IEnumerator 延迟恢复防御(character 目标, long 恢复量, float duration)
    {
        // Nothing is scheduled for a missing target or a non-positive amount.
        if (目标 == null || 恢复量 <= 0) yield break;

        yield return new WaitForSeconds(duration);

        // A target that died during the wait does not get its defense back.
        if (目标 != null && 目标.状态 != 角色状态.死亡)
        {
            目标.true_防御 = character.安全四舍五入到Int((double)目标.true_防御 + 恢复量);
        }
    }

    /// <summary>
    /// Passes false and refreshes here instead, under the same alive-and-active checks.
    /// </summary>
    private void OnDisable()
    {
        if (立即移除战吼Buff(false)
            && 释放者 != null
            && 释放者.isActiveAndEnabled
            && 释放者.状态 != 角色状态.死亡)
        {
            释放者.刷新被动和装备属性();
        }
    }
}
