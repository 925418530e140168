/*
 * Applies combat effects from equipped affixes: extra crowd-control time on monsters with a
 * per-target cooldown, bonus damage against low-health targets, a chance-based reaction to heavy
 * hits from legendary bosses, and an experience bonus. Each effect first finds its affix through
 * 查找词条. The static cooldown dictionary is shared by all callers, and 清理角色冷却 clears a character's
 * entry. A separate component destroys its own GameObject once a clamped delay has passed in
 * unscaled time.
 */
using System.Collections.Generic;
using UnityEngine;

public static class 东方神话词条辅助
{
    private const float 镇压目标冷却秒 = 15f;
    /// <summary>
    /// Maps a target's instance ID to the Time.time before which suppression cannot fire on it
    /// again. Entries stay until 清理角色冷却 removes them.
    /// </summary>
    private static readonly Dictionary<int, float> 镇压目标冷却 = new Dictionary<int, float>();

    public static bool 尝试触发镇压(character 攻击者, character 目标, Buff 控制Buff)
    {
        if (攻击者 == null || 目标 == null || 控制Buff == null)
        {
            return false;
        }
        if (攻击者.角色队伍 != character.队伍.玩家 || 目标.角色队伍 != character.队伍.怪物)
        {
            return false;
        }
        词条base 词条 = 查找词条(攻击者, "");
        if (词条 == null)
        {
            return false;
        }

        int 目标编号 = 目标.GetInstanceID();
        float 禁用截止;
        // The cooldown is only written after a successful trigger, so rejected attempts never
        // start it.
        if (镇压目标冷却.TryGetValue(目标编号, out 禁用截止) && Time.time < 禁用截止)
        {
            return false;
        }

        bool 是控制类 = 控制Buff.类型 == Buff.buff类型.眩晕
            || 控制Buff.类型 == Buff.buff类型.冻结
            || 控制Buff.形式 == Buff.生效形式.停止行为;
        if (!是控制类)
        {
            return false;
        }

        // The affix's custom float is clamped into 2–5 seconds, so 7 becomes 5 and 1 becomes 2.
        float 追加时长 = Mathf.Clamp(词条.自定义浮点一, 2f, 5f);
        Monster 怪物 = 目标.GetComponent<Monster>();
        if ((怪物 != null && (怪物.是传奇BOSS || 怪物.传奇难度 >= 1)) || 目标.GetComponent<传奇BOSS基类>() != null)
        {
            // Legendary bosses must accept the control registration and may shrink the granted
            // time. A result of 0 or less aborts without starting the cooldown.
            if (!目标.尝试登记传奇BOSS控制生效("词条_镇压|绝对控制"))
            {
                return false;
            }
            追加时长 = 目标.尝试分配控制时间(追加时长);
            if (追加时长 <= 0f)
            {
                return false;
            }
        }

        镇压目标冷却[目标编号] = Time.time + 镇压目标冷却秒;
        // Max only ever lengthens the buff: 3 s remaining plus a 5 s extra gives 5 s, while 6 s
        // remaining stays 6 s.
        控制Buff.剩余时间 = Mathf.Max(控制Buff.剩余时间, 追加时长);
        目标.允许行为 = false;
        DLC词条特效辅助.播放镇压特效(目标.transform.position);
        return true;
    }

    private static 词条base 查找词条(character 角色, string 词条名)
    {
        // Affixes are read from the source character this returns, which need not be the character
        // passed in. The first matching entry wins.
        character 来源 = 角色 != null ? 角色.获取装备词条来源角色() : null;
        if (来源 == null)
        {
            return null;
        }
        List<词条base> 词条集合 = 来源.获取所有装备词条();
        if (词条集合 == null)
        {
            return null;
        }
        foreach (词条base 词条 in 词条集合)
        {
            if (词条 != null && 词条.词条名称 == 词条名)
            {
                return 词条;
            }
        }
        return null;
    }

    public static bool 携带镇压(character 攻击者)
    {
        return 查找词条(攻击者, "") != null;
    }

    public static float 获取超度增伤(character 攻击者, character 目标)
    {
        if (攻击者 == null || 目标 == null)
        {
            return 0f;
        }
        if (目标.获取有效最大生命() <= 0)
        {
            return 0f;
        }
        // The bonus applies below 30% health: 250/1000 = 0.25 qualifies, 300/1000 = 0.3 does not.
        // The zero check above prevents division by zero.
        if ((double)目标.true_hp / (double)目标.获取有效最大生命() >= 0.3)
        {
            return 0f;
        }
        词条base 词条 = 查找词条(攻击者, "");
        if (词条 == null)
        {
            return 0f;
        }
        return 词条.属性增伤百分比;
    }

    public static bool 尝试触发八九玄功(character 目标, character 攻击者, long 伤害值)
    {
        if (目标 == null || 攻击者 == null || 伤害值 <= 0)
        {
            return false;
        }
        Monster 怪物 = 攻击者.GetComponent<Monster>();
        if (!((怪物 != null && (怪物.是传奇BOSS || 怪物.传奇难度 >= 1)) || 攻击者.GetComponent<传奇BOSS基类>() != null))
        {
            return false;
        }
        // The hit must be at least 10% of true_maxHP, rounded; for example, max 5000 needs 500
        // damage.
        if (伤害值 < character.安全四舍五入到Long(目标.true_maxHP * 0.1))
        {
            return false;
        }
        词条base 词条 = 查找词条(目标, "");
        if (词条 == null)
        {
            return false;
        }
        // 自定义浮点一 acts as the trigger probability; a value of 0.2 fires about 20% of the time.
        if (Random.value >= 词条.自定义浮点一)
        {
            return false;
        }
        // Without a GamePlay instance no visuals are shown, but the trigger still succeeds.
        if (GamePlay.Instance != null)
        {
            DLC词条特效辅助.播放八九玄功特效(目标.transform.position);
            GamePlay.Instance.发射飞字(目标.transform.position, 伤害数字.伤害类型.绿色, 飞字("飞字_八九玄功", "八九玄功"));
        }
        return true;
    }

    public static float 获取吐纳经验加成(character 角色)
    {
        词条base 词条 = 查找词条(角色, "");
        if (!(词条 != null))
        {
            return 0f;
        }
        return 词条.属性增伤百分比;
    }

    public static void 清理角色冷却(character 角色)
    {
        if (角色 == null)
        {
            return;
        }
        镇压目标冷却.Remove(角色.GetInstanceID());
    }

    private static string 飞字(string key, string 中文)
    {
        string v = I2.Loc.LocalizationManager.GetTranslation(key, true, 0, true, false, null, null, true);
        // The given Chinese text is used when the translation is empty or comes back as the key
        // itself.
        if (!string.IsNullOrEmpty(v) && v != key)
        {
            return v;
        }
        return 中文;
    }
}

/// <summary>短时存活的技能临时载体，到期后自动销毁自身。</summary>
public class 临时技能自动销毁 : MonoBehaviour
{
    private float 销毁截止时间;
    private bool 已初始化;
    private float 更新计时器;
    private const float 更新间隔 = 0.1f;

    public void 初始化(float 延迟秒数)
    {
        // Unscaled time keeps the deadline independent of time scale; the delay is clamped to
        // 0.5–12 seconds.
        销毁截止时间 = Time.unscaledTime + Mathf.Clamp(延迟秒数, 0.5f, 12f);
        已初始化 = true;
        enabled = true;
    }

    void Update()
    {
        if (!已初始化)
        {
            return;
        }
        更新计时器 += Time.deltaTime;
        // The deadline is only checked once about 0.1 s of scaled frame time has built up.
        if (更新计时器 < 更新间隔)
        {
            return;
        }
        更新计时器 = 0f;
        if (Time.unscaledTime < 销毁截止时间)
        {
            return;
        }
        // Clearing the flag first stops later frames from calling Destroy again before the object
        // is removed.
        已初始化 = false;
        if (gameObject != null)
        {
            Destroy(gameObject);
        }
    }
}
