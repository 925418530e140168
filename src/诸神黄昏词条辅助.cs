/*
 * Effects of word entries from the rulebook DLC. 查找词条 resolves the character that supplies
 * equipment entries and finds an equipped entry by exact name, and each effect is gated on that
 * lookup. Polymorph keeps a per-attacker cooldown dictionary, which 清理角色冷却 clears. Hammer and
 * shield counter convert damage with 计算防御后伤害跳过攻击者最终增伤, subtract it from the attacker's HP, and
 * start the attacker's death at 0 with the hit character recorded as killer. Custom float values
 * are clamped for each entry.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 诸神黄昏词条书 DLC 词条的效果与显示名统一入口。
/// </summary>
public static class 诸神黄昏词条辅助
{
    /// <summary>
    /// Keyed by the attacker's instance ID, holding the Time.time when polymorph may fire again.
    /// Entries are removed only by 清理角色冷却.
    /// </summary>
    private static readonly Dictionary<int, float> 变形术下次触发时间 = new Dictionary<int, float>();
    private const float 变形术间隔 = 23f;


    /// <summary>
    /// Returns null when the character, its source or the entry list is null, or when no entry name
    /// matches exactly.
    /// </summary>
    private static 词条base 查找词条(character 角色, string 词条名)
    {
        character 来源 = 角色 != null ? 角色.获取装备词条来源角色() : null;
        if (来源 == null) return null;
        List<词条base> 词条列表 = 来源.获取所有装备词条();
        if (词条列表 == null) return null;
        foreach (词条base 词条 in 词条列表)
        {
            if (词条 != null && 词条.词条名称 == 词条名) return 词条;
        }
        return null;
    }

    /// <summary>
    /// 【变形术】眩晕一名敌人。精英/BOSS 仅 5 秒，普通敌人尽量久（9999）。
    /// </summary>
    public static bool 尝试触发变形术(character 攻击者)
    {
        // This effect is gated on an entry named 戏法.
        if (查找词条(攻击者, "戏法") == null) return false;

        int id = 攻击者.GetInstanceID();
        if (变形术下次触发时间.TryGetValue(id, out float t) && Time.time < t) return false;

        if (层级.Instance == null || 层级.Instance.敌人层 == null) return false;

        // 选第一个活着的敌人
        character 目标 = null;
        for (int i = 0; i < 层级.Instance.敌人层.childCount; i++)
        {
            Transform ch = 层级.Instance.敌人层.GetChild(i);
            if (ch == null) continue;
            character c = ch.GetComponent<character>();
            if (c == null || c.状态 == 角色状态.死亡) continue;
            目标 = c;
            break;
        }
        if (目标 == null) return false;

        // The cooldown is set before the buff is created. If buff creation then fails, the method
        // returns false and the cooldown is still used up.
        变形术下次触发时间[id] = Time.time + 变形术间隔;

        // 精英/BOSS 仅眩晕 5 秒，普通敌人尽量眩晕久（9999 = 永久）
        float 眩晕时长 = (目标.类型 == character.角色类型.BOSS || 目标.GetComponent<传奇BOSS基类>() != null) ? 5f : 9999f;

        GameObject buff物体 = null;
        if (层级.Instance != null && 层级.Instance.buff层 != null && 层级.Instance.buff层.眩晕 != null && 目标.debuff != null)
        {
            buff物体 = Buff.创建池化Buff(层级.Instance.buff层.眩晕, 目标.debuff);
        }
        Buff 眩晕Buff = buff物体 != null ? buff物体.GetComponent<Buff>() : null;
        if (眩晕Buff == null) return false;

        眩晕Buff.类型 = Buff.buff类型.眩晕;
        眩晕Buff.形式 = Buff.生效形式.停止行为;
        眩晕Buff.触发角色 = 目标;
        眩晕Buff.释放角色 = 攻击者;
        眩晕Buff.归属技能名 = "词条_变形术";
        眩晕Buff.持续时间 = 眩晕时长;
        // Duration and remaining time both start at the same value.
        眩晕Buff.剩余时间 = 眩晕时长;

        眩晕Buff.gameObject.SetActive(true);
        眩晕Buff.池化激活();

        // Action is also disabled directly on the target, in addition to the buff.
        目标.允许行为 = false;
        目标.状态 = 角色状态.闲置;

        DLC词条特效辅助.播放变形术特效(目标, 攻击者);
        return true;
    }

    /// <summary>
    /// 【雷神之锤】持锤者被攻击时 50% 对攻击者召唤雷击。
    /// 伤害 = (自身雷电掌握 + 自身平均魔法攻击) × 10，经目标完整防御后结算。
    /// </summary>
    public static bool 尝试触发雷神之锤(character 受击者, character 攻击者)
    {
        if (受击者 == null || 攻击者 == null) return false;
        if (查找词条(受击者, "雷神之锤") == null) return false;
        // Checks run in order: null arguments, then the entry, then the 50% roll.
        if (Random.value >= 0.5f) return false;

        double 平均魔法 = ((double)受击者.true_最小魔法伤害 + (double)受击者.true_最大魔法伤害) * 0.5;
        // Example: mastery 20 with magic damage 30–50 gives an average of 40, so the raw damage is
        // (20 + 40) × 10 = 600.
        long 原始 = character.安全四舍五入到Long(受击者.true_雷电掌握 * 10.0 + 平均魔法 * 10.0);
        if (原始 <= 0) return false;

        long 实际 = character.计算防御后伤害跳过攻击者最终增伤(攻击者, 原始, 受击者);
        if (实际 > 0)
        {
            攻击者.true_hp = System.Math.Max(0, 攻击者.true_hp - 实际);
            if (GamePlay.Instance != null)
            {
                DLC词条特效辅助.播放雷神之锤特效(受击者.transform.position, 攻击者.transform.position);
                GamePlay.Instance.发射飞字(攻击者.transform.position, 伤害数字.伤害类型.红色, 实际.ToString());
            }
            if (攻击者.true_hp <= 0)
            {
                攻击者.凶手 = 受击者;
                攻击者.开始死亡();
            }
        }
        // Returns true after a successful roll, even when the converted damage is 0.
        return true;
    }
    /// <summary>【神王】词条书自定义浮点一写「持枪」每次持续秒数；无词条返回负数表示沿用默认 15 秒。</summary>
    public static float 获取神王持枪持续(character 角色)
    {
        词条base 词条 = 查找词条(角色, "神王");
        if (词条 == null) return -1f;
        // Example: 0.5 becomes 1 and 100 becomes 60.
        return Mathf.Clamp(词条.自定义浮点一, 1f, 60f);
    }

    /// <summary>【丰饶】存活队友中有人拥有该词条时，结束额外给 1 个宝箱。</summary>
    public static int 获取丰饶额外宝箱()
    {
        if (层级.Instance == null || 层级.Instance.玩家层 == null) return 0;
        // 同队只需一人有词条，不按人数叠
        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            character c = 层级.Instance.玩家层.GetChild(i)?.GetComponent<character>();
            if (c == null || c.状态 == 角色状态.死亡) continue;
            // Returns 1 on the first living holder, so more holders do not add more chests.
            if (查找词条(c, "丰饶") != null) return 1;
        }
        return 0;
    }

    /// <summary>【震慑】词条书自定义浮点一：普通攻击伤害减免比例（0~0.1）。</summary>
    public static float 获取震慑减伤(character 受击者)
    {
        词条base 词条 = 查找词条(受击者, "震慑");
        if (词条 == null) return 0f;
        // Example: a configured 0.25 is reduced to 0.1.
        return Mathf.Clamp(词条.自定义浮点一, 0f, 0.1f);
    }

    /// <summary>
    /// 【盾反】反掉攻击伤害。词条书自定义浮点一写触发概率（0~1）。
    /// </summary>
    public static bool 尝试触发盾反(character 受击者, character 攻击者, long 伤害值)
    {
        if (受击者 == null || 攻击者 == null || 伤害值 <= 0) return false;
        词条base 词条 = 查找词条(受击者, "盾反");
        if (词条 == null) return false;

        // A chance of 0 never triggers, because Random.value is never below 0.
        float 概率 = Mathf.Clamp(词条.自定义浮点一, 0f, 1f);
        if (Random.value >= 概率) return false;

        // The full incoming damage is reflected before conversion.
        long 反伤 = character.计算防御后伤害跳过攻击者最终增伤(攻击者, 伤害值, 受击者);
        if (反伤 > 0)
        {
            攻击者.true_hp = System.Math.Max(0, 攻击者.true_hp - 反伤);
            if (GamePlay.Instance != null)
            {
                DLC词条特效辅助.播放盾反特效(受击者.transform.position);
                GamePlay.Instance.发射飞字(受击者.transform.position, 伤害数字.伤害类型.闪避, 飞字("飞字_盾反", "盾反!"));
                GamePlay.Instance.发射飞字(攻击者.transform.position, 伤害数字.伤害类型.红色, 反伤.ToString());
            }
            if (攻击者.true_hp <= 0)
            {
                攻击者.凶手 = 受击者;
                攻击者.开始死亡();
            }
        }
        return true;
    }


    /// <summary>场景重载时清理变形术角色级冷却，避免新角色继承上一局冷却。</summary>
    public static void 清理角色冷却(character 角色)
    {
        if (角色 == null) return;
        变形术下次触发时间.Remove(角色.GetInstanceID());
    }

    /// <summary>
    /// Falls back to the Chinese text when the translation is empty or equals the key itself.
    /// </summary>
    private static string 飞字(string key, string 中文)
    {
        string 结果 = I2.Loc.LocalizationManager.GetTranslation(key);
        return string.IsNullOrEmpty(结果) || 结果 == key ? 中文 : 结果;
    }
}
