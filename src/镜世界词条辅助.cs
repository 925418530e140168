/*
 * Implements 镜世界 equipment affixes as static helpers that look up a named affix on the character's
 * affix-source character and then either return a damage or conversion ratio or trigger an effect
 * such as spawning an experience-book drop or healing. Per-character cooldowns live in two static
 * dictionaries keyed by Unity instance ID. Entries are removed only by 清理角色冷却, so callers should
 * call it when a character goes away. Mining cooldowns use unscaled time, while 七分熟 cooldowns use
 * scaled time and therefore stop when the time scale is zero.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

/// <summary>
/// 镜世界专属词条逻辑。
/// </summary>
public static class 镜世界词条辅助
{
    /// <summary>
    /// Maps an instance ID to the Time.unscaledTime at which mining may fire again.
    /// </summary>
    private static readonly Dictionary<int, float> 下次挖矿时间 = new Dictionary<int, float>();
    /// <summary>
    /// Maps an instance ID to a Time.time deadline, so this cooldown follows the time scale.
    /// </summary>
    private static readonly Dictionary<int, float> 七分熟下次可触发 = new Dictionary<int, float>();

    /// <summary>
    /// Affixes come from the character returned by 获取装备词条来源角色, which can differ from 角色 itself. The
    /// first affix whose name matches exactly wins, and null means none was found.
    /// </summary>
    private static 词条base 查找词条(character 角色, string 名)
    {
        character 词条来源 = 角色 != null ? 角色.获取装备词条来源角色() : null;
        if (词条来源 == null) return null;
        var 列表 = 词条来源.获取所有装备词条();
        if (列表 == null) return null;
        foreach (词条base x in 列表) if (x != null && x.词条名称 == 名) return x;
        return null;
    }

    /// <summary>破刃：本地队伍中没有在线角色的暴击伤害低于该角色时，返回增伤比例。</summary>
    public static float 获取破刃暴伤加成(character 角色)
    {
        if (角色 == null || 层级.Instance == null || 层级.Instance.玩家层 == null) return 0f;
        词条base w = 查找词条(角色, "破刃");
        if (w == null) return 0f;
        // Every child of 玩家层 is checked, including the holder itself, and dead characters are
        // skipped. Equal crit damage does not block the bonus. For example, with self at 2.0,
        // allies at 1.5 and 2.0 still give the bonus, but one ally at 2.5 gives 0.
        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            character 队友 = 层级.Instance.玩家层.GetChild(i)?.GetComponent<character>();
            if (队友 == null || 队友.状态 == 角色状态.死亡) continue;
            if (队友.true_暴击伤害 < 角色.true_暴击伤害) return 0f;
        }
        return Mathf.Clamp(w.自定义浮点一, 0f, 3f);
    }

    /// <summary>天赋之痕挖矿：每隔15-30秒在角色位置生成一本低级经验书掉落物。</summary>
    public static void 尝试触发挖矿(character 角色)
    {
        if (角色 == null || 角色.状态 == 角色状态.死亡) return;
        if (层级.Instance == null || 层级.Instance.掉落层 == null || GamePlay.Instance == null) return;
        int 角色ID = 角色.GetInstanceID();
        // Returning early while cooling down skips the affix lookup entirely.
        if (下次挖矿时间.TryGetValue(角色ID, out float 到期) && Time.unscaledTime < 到期) return;
        词条base w = 查找词条(角色, "天赋之痕");
        if (w == null) return;
        float 间隔 = w.自定义浮点一;
        // If 自定义浮点一 is outside 5–60, the interval is a random whole number of seconds from 15 to
        // 30. Otherwise it is clamped, so 3 gives a random value, 40 gives 30 and 20 stays 20.
        if (间隔 < 5f || 间隔 > 60f) 间隔 = Mathf.Round(UnityEngine.Random.Range(15f, 30f));
        else 间隔 = Mathf.Clamp(间隔, 15f, 30f);
        // The cooldown is stored before any prefab checks, so a failed spawn still waits the full
        // interval.
        下次挖矿时间[角色ID] = Time.unscaledTime + 间隔;
        装备掉率配置 掉率 = GamePlay.Instance.掉率配置;
        GameObject 预制体 = Resources.Load<GameObject>("物品_低级经验书");
        if (预制体 == null || 掉率 == null || 掉率.掉落物预制体 == null) return;
        GameObject 经验书 = UnityEngine.Object.Instantiate(预制体, 层级.Instance.掉落层);
        // The container is moved to the character's position, and the instantiated book is handed
        // to it as its 装备.
        GameObject 掉落容器 = UnityEngine.Object.Instantiate(掉率.掉落物预制体, 层级.Instance.掉落层);
        掉落容器.transform.position = 角色.transform.position;
        掉落物 落物 = 掉落容器.GetComponent<掉落物>();
        if (落物 != null)
        {
            落物.装备 = 经验书;
            落物.初始化掉落物();
            if (GamePlay.Instance.库存管理 != null &&
                (GamePlay.Instance.库存管理.自动拾取装备 || GamePlay.Instance.库存管理.自动出售装备))
            {
                GamePlay.Instance.库存管理.自动拾取装备方法(落物);
            }
            if (GamePlay.Instance != null)
            {
                DLC词条特效辅助.播放挖矿特效(角色.transform.position);
                GamePlay.Instance.发射飞字(角色.transform.position, 伤害数字.伤害类型.绿色, 飞字("飞字_挖矿", "挖矿!"));
            }
        }
        else
        {
            // Both instances are destroyed so nothing unused stays under 掉落层.
            UnityEngine.Object.Destroy(掉落容器);
            UnityEngine.Object.Destroy(经验书);
        }
    }

    /// <summary>持有天赋之痕时返回0.5，否则返回0。</summary>
    public static float 获取挖矿减伤比例(character 攻击者)
    {
        return 查找词条(攻击者, "天赋之痕") != null ? 0.5f : 0f;
    }

    /// <summary>七分熟：血量低于30%时补至70%，冷却取自定义浮点二（至少10秒）。</summary>
    public static void 尝试触发七分熟(character 角色)
    {
        if (角色 == null || 角色.状态 == 角色状态.死亡) return;
        long 上限 = 角色.获取有效最大生命();
        if (上限 <= 0) return;
        // With 上限 1000, this fires only below 300 hp and restores to 700.
        if (角色.true_hp >= 上限 * 0.3) return;
        int 角色ID = 角色.GetInstanceID();
        if (七分熟下次可触发.TryGetValue(角色ID, out float 到期) && Time.time < 到期) return;
        词条base w = 查找词条(角色, "七分熟");
        if (w == null) return;
        // The cooldown starts even if the heal below ends up not applying.
        七分熟下次可触发[角色ID] = Time.time + Mathf.Max(10f, w.自定义浮点二);
        long 补满 = character.安全四舍五入到Long(上限 * 0.7);
        // This guard means the effect only ever raises hp.
        if (补满 > 角色.true_hp)
        {
            角色.true_hp = 补满;
            DLC词条特效辅助.播放七分熟特效(角色.transform.position);
            if (GamePlay.Instance != null)
            {
                GamePlay.Instance.发射飞字(角色.transform.position, 伤害数字.伤害类型.绿色, 飞字("飞字_七分熟", "七分熟!"));
            }
        }
    }

    /// <summary>神之眼：触手、神之眼、血月降临技能的增伤比例。</summary>
    public static float 获取触手增伤(character 攻击者, SkillBase 来源技能 = null, string 技能名 = null)
    {
        if (攻击者 == null) return 0f;
        if (!是神眷触手眼球技能(来源技能, 技能名)) return 0f;
        词条base w = 查找词条(攻击者, "神之眼");
        if (w == null) return 0f;
        return Mathf.Clamp(w.自定义浮点一, 0f, 1f);
    }

    private static bool 是神眷触手眼球技能(SkillBase 技能, string 名)
    {
        // The concrete skill type is checked first, then the explicit name, then the skill's own
        // 技能名.
        if (技能 is 触手_技能 || 技能 is 神之眼_技能 || 技能 is 血月降临_技能) return true;
        if (string.IsNullOrEmpty(名) && 技能 != null) 名 = 技能.技能名;
        if (string.IsNullOrEmpty(名)) return false;
        return 名 == "触手" || 名 == "神之眼" || 名 == "血月降临";
    }

    /// <summary>毒王继承：伤害转化比例，范围0到0.5。</summary>
    public static float 获取毒法师转化比例(character 角色)
    {
        词条base w = 查找词条(角色, "毒王继承");
        return w != null ? Mathf.Clamp(w.自定义浮点一, 0f, 0.5f) : 0f;
    }

    /// <summary>魔神遗恨：释放雷电系技能（技能名含雷/电或子弹带雷电掌握增伤）时按最大生命比例回血。</summary>
    public static void 尝试触发充电(character 释放者, SkillBase 技能)
    {
        if (释放者 == null || 技能 == null || 释放者.状态 == 角色状态.死亡) return;
        词条base w = 查找词条(释放者, "魔神遗恨");
        if (w == null) return;
        bool 是雷电 = 技能.技能名 != null && (技能.技能名.Contains("雷") || 技能.技能名.Contains("电"));
        if (!是雷电 && 技能.子弹 != null)
        {
            属性增伤 增伤 = 技能.子弹.GetComponent<属性增伤>();
            是雷电 = 增伤 != null && 增伤.属性类型 == 属性增伤.类型.雷电掌握;
        }
        if (!是雷电) return;
        // With a max life of 2000 and a ratio of 0.05, this heals 100, and the result is capped at
        // max life.
        long 吸血 = character.安全四舍五入到Long(释放者.获取有效最大生命() * Mathf.Clamp(w.自定义浮点一, 0f, 1f));
        // A zero ratio, or an amount that rounds to 0, produces no heal and no floating text.
        if (吸血 <= 0) return;
        释放者.true_hp = System.Math.Min(释放者.获取有效最大生命(), 释放者.true_hp + 吸血);
        DLC词条特效辅助.播放充电特效(释放者.transform.position);
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(释放者.transform.position, 伤害数字.伤害类型.绿色, 飞字("飞字_充电", "充电") + "+" + 吸血);
        }
    }

    public static void 清理角色冷却(character 角色)
    {
        if (角色 == null) return;
        int 角色ID = 角色.GetInstanceID();
        下次挖矿时间.Remove(角色ID);
        七分熟下次可触发.Remove(角色ID);
    }

    /// <summary>
    /// The translation is used only when it is non-empty and differs from the key itself. Otherwise
    /// the given Chinese text is shown.
    /// </summary>
    private static string 飞字(string key, string 中文)
    {
        string LocText = LocalizationManager.GetTranslation(key);
        // 没有翻译时使用中文兜底
        return !string.IsNullOrEmpty(LocText) && LocText != key ? LocText : 中文;
    }
}
