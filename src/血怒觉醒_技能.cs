/*
 * Blood-rage awakening. A cast clears any active bonus and writes attack and crit-damage bonuses
 * onto the caster's 血怒 fields. It then refreshes stats and starts a countdown that removes them,
 * plus a red pulsing glow. Separately, a polling coroutine started from Start or OnEnable runs
 * every 0.05 s. While the caster's finisher is absent or is this skill, and its battle skill is
 * absent or named 战吼, it forces the basic attack's cooldown to 0.5 s, ignoring cooldown reduction.
 * Otherwise it puts the saved original back. OnDisable undoes all of this.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

//血怒觉醒_技能
public class 血怒觉醒_技能 : SkillBase
{
    // 追踪当前血怒 Buff 绑定的角色和数值
    private character _当前加成角色;
    private int _当前攻击加成 = 0;
    private float _当前暴伤加成 = 0f;
    private Coroutine _移除协程;
    private Coroutine _普攻冷却协程;
    private Coroutine _光效协程;
    private Color[] _光效原色;
    private character _光效角色;
    private SkillBase _被动普攻技能;

    public override void 生成主描述()
    {
        // Level 10 gives +170% attack, +90% crit damage and 5.5 s; the 10 s cap is reached at
        // level 100.
        int 额外攻击趴 = 20 + 等级 * 15;
        int 额外爆伤趴 = 30 + 等级 * 6;
        float 持续时间 = Mathf.Min(5f + 等级 * 0.05f, 10f);

        string 技能描述 = I2.Loc.LocalizationManager.GetTranslation("技能_血怒觉醒描述3");
        string 物攻标签 = I2.Loc.LocalizationManager.GetTranslation("角色面板_物理攻击");
        string 暴伤标签 = I2.Loc.LocalizationManager.GetTranslation("角色面板_暴击伤害");

        主描述 = 物攻标签 + " +" + 额外攻击趴.ToString() + "%\n"
                      + 暴伤标签 + " +" + 额外爆伤趴.ToString() + "%\n"
                      + 技能描述 + "\n"
                      + string.Format(I2.Loc.LocalizationManager.GetTranslation("通用描述_持续秒数"), 持续时间.ToString("F1"));
    }

    private void Start()
    {
        // OnEnable runs before Start, so this call usually finds the coroutine already running.
        确保普攻冷却同步运行();
    }

    private void OnEnable()
    {
        确保普攻冷却同步运行();
    }

    private void 确保普攻冷却同步运行()
    {
        // The null check keeps only one polling coroutine alive.
        if (_普攻冷却协程 == null)
        {
            _普攻冷却协程 = StartCoroutine(同步普攻冷却());
        }
    }

    public override IEnumerator 释放技能()
    {
        yield return new WaitForSeconds(0.5f);

        if (释放者 != null)
        {
            // 如果先前有未执行完的解除加成或者是已被覆写的旧 Buff，先提前清算
            移除当前加成();

            // 计算持续时间：基础5秒 + 每级0.05秒，最高10秒
            float 持续时间 = Mathf.Min(5f + 等级 * 0.05f, 10f);
            // 计算攻击力加成：(20 + 等级*15)%
            int 额外攻击趴 = 20 + 等级 * 15;
            // The shout attack bonus is taken out, with a floor of 1, so the percent is not
            // applied on top of it.
            long 防觉醒攻击 = System.Math.Max(1L, 释放者.true_最大物理伤害 - 释放者.战吼攻击加成);
            // The larger of the percent and level × 100. For example, attack 2000 at level 10
            // gives 3400 against 1000, so 3400.
            int 血怒基础增量 = Mathf.Max(
                character.安全四舍五入到Int((double)防觉醒攻击 * 额外攻击趴 / 100.0),
                等级 * 100);
            int 额外攻击 = 血怒基础增量;
            // 计算暴击线性加成：(30 + 等级*6)%
            float 额外暴伤 = (30 + 等级 * 6) / 100f;

            // 登记并挂载属性到角色身上
            _当前加成角色 = 释放者;
            // Remembers which character received the bonus, so removal resets that one even if 释放者
            // changes.
            _当前攻击加成 = 额外攻击;
            _当前暴伤加成 = 额外暴伤;

            释放者.血怒攻击加成 = 额外攻击;
            释放者.血怒暴伤加成 = 额外暴伤;

            // 立刻刷新一次属性
            释放者.刷新被动和装备属性();

            // 启动定时器倒计时解除
            _移除协程 = StartCoroutine(延迟移除血怒加成(持续时间));

            // 启动血怒红光呼吸效果（独立协程，持续时间结束后恢复原色）
            _光效协程 = StartCoroutine(血怒呼吸光效(释放者, 持续时间));
        }
    }

    /// <summary>
    /// 停止倒计时并抹除当下激活的百分比加成
    /// </summary>
    private void 移除当前加成()
    {
        // Stopping the old timer keeps a stale countdown from clearing a newer bonus.
        if (_移除协程 != null)
        {
            StopCoroutine(_移除协程);
            _移除协程 = null;
        }

        // Colors are restored only while a glow is running.
        if (_光效协程 != null)
        {
            StopCoroutine(_光效协程);
            _光效协程 = null;
            恢复光效原色();
        }

        if (_当前加成角色 != null)
        {
            // 去除加成
            _当前加成角色.血怒攻击加成 = 0L;
            _当前加成角色.血怒暴伤加成 = 0f;
            
            // 如果目标还活着（没有死亡或禁用），立刻刷新属性便于 UI 更新
            if (_当前加成角色.状态 != 角色状态.死亡 && _当前加成角色.gameObject != null && _当前加成角色.gameObject.activeInHierarchy)
            {
                _当前加成角色.刷新被动和装备属性();
            }

            _当前加成角色 = null;
        }

        // The counters are reset even when no character was tracked.
        _当前攻击加成 = 0;
        _当前暴伤加成 = 0f;
    }

    private IEnumerator 延迟移除血怒加成(float duration)
    {
        yield return new WaitForSeconds(duration);
        移除当前加成();
    }

    /// <summary>
    /// 血怒呼吸红光效果协程
    /// </summary>
    private IEnumerator 血怒呼吸光效(character 角色, float 持续时间)
    {
        // No sprites means no glow.
        if (角色 == null || 角色.精灵表 == null || 角色.精灵表.Count == 0)
            yield break;

        Color 血色 = new Color(1f, 0.25f, 0.15f);
        // Snapshot of each sprite's color; null entries keep the default.
        Color[] 原色 = new Color[角色.精灵表.Count];
        for (int i = 0; i < 角色.精灵表.Count; i++)
        {
            if (角色.精灵表[i] != null)
                原色[i] = 角色.精灵表[i].color;
        }
        _光效原色 = 原色;
        _光效角色 = 角色;

        float t = 0f;
        while (t < 持续时间)
        {
            // Stops if the character is destroyed during the glow.
            if (角色 == null) yield break;

            t += Time.deltaTime;
            // The blend weight swings between 0 and 0.35 with a period of about 1.26 s; at t = 0
            // it is 0.175.
            float 过渡 = (Mathf.Sin(t * 5f) * 0.5f + 0.5f) * 0.35f;

            for (int i = 0; i < 角色.精灵表.Count; i++)
            {
                if (角色.精灵表[i] != null)
                {
                    角色.精灵表[i].color = Color.Lerp(原色[i], 血色, 过渡);
                }
            }
            yield return null;
        }

        // 恢复原色
        for (int i = 0; i < 角色.精灵表.Count; i++)
        {
            if (角色 != null && 角色.精灵表[i] != null)
            {
                角色.精灵表[i].color = 原色[i];
            }
        }
        // Clearing these after a natural end means a later removal skips the color restore.
        _光效协程 = null;
        _光效原色 = null;
    }

    private void 恢复光效原色()
    {
        if (_光效原色 != null && _光效角色 != null && _光效角色.精灵表 != null)
        {
            // Bounded by both lengths in case the sprite list changed size.
            for (int i = 0; i < _光效原色.Length && i < _光效角色.精灵表.Count; i++)
            {
                if (_光效角色.精灵表[i] != null)
                    _光效角色.精灵表[i].color = _光效原色[i];
            }
        }
        _光效原色 = null;
    }

    /// <summary>
    /// The poll handle is nulled so OnEnable can start it again.
    /// </summary>
    private void OnDisable()
    {
        移除当前加成();
        if (_普攻冷却协程 != null)
        {
            StopCoroutine(_普攻冷却协程);
            _普攻冷却协程 = null;
        }
        恢复普攻冷却();
    }

    private bool 满足仅普攻输出条件()
    {
        if (释放者 == null || 释放者.普攻 == null) return false;

        bool 终结技缺失或为本技能 = 释放者.终结技 == null || 释放者.终结技 == this;
        // The battle skill is matched by its name string.
        bool 战技缺失或为战吼 = 释放者.战技 == null || 释放者.战技.技能名 == "战吼";

        return 终结技缺失或为本技能 && 战技缺失或为战吼;
    }

    private IEnumerator 同步普攻冷却()
    {
        // One wait object is reused for every tick.
        WaitForSeconds 间隔 = new WaitForSeconds(0.05f);
        while (true)
        {
            刷新普攻冷却被动();
            yield return 间隔;
        }
    }

    private void 刷新普攻冷却被动()
    {
        SkillBase 当前普攻 = 释放者 != null ? 释放者.普攻 : null;
        // When the basic attack changes, the previous one is restored before the new original
        // cooldown is captured; -1 means none.
        if (_被动普攻技能 != 当前普攻)
        {
            恢复普攻冷却();
            _被动普攻技能 = 当前普攻;
            _原始普攻冷却时间 = 当前普攻 != null ? 当前普攻.CDtime : -1f;
        }

        // Non-positive originals are never overridden.
        if (_被动普攻技能 == null || _原始普攻冷却时间 <= 0f) return;

        if (满足仅普攻输出条件())
        {
            _被动普攻技能.CDtime = 0.5f;
            _被动普攻技能.忽略冷却缩减 = true;
            // Lowers a CDkey above the new 0.5 s down to it, so the shorter cooldown applies at
            // once.
            if (_被动普攻技能.CDkey > _被动普攻技能.CDtime)
            {
                _被动普攻技能.CDkey = _被动普攻技能.CDtime;
            }
        }
        else
        {
            // Every tick where the condition fails writes the original values back.
            _被动普攻技能.CDtime = _原始普攻冷却时间;
            _被动普攻技能.忽略冷却缩减 = false;
        }
    }

    /// <summary>
    /// Resets the tracking so the next poll captures the original cooldown again.
    /// </summary>
    private void 恢复普攻冷却()
    {
        if (_被动普攻技能 != null && _原始普攻冷却时间 > 0f)
        {
            _被动普攻技能.CDtime = _原始普攻冷却时间;
            _被动普攻技能.忽略冷却缩减 = false;
        }
        _被动普攻技能 = null;
        _原始普攻冷却时间 = -1f;
    }

    /// <summary>
    /// -1 marks that no original cooldown has been captured.
    /// </summary>
    private float _原始普攻冷却时间 = -1f;
}
