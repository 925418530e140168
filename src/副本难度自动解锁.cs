/*
 * Raises the stored dungeon difficulty unlock values on a 战斗画面 so they never go down. 应用自动解锁 runs
 * three passes in order. First, ordinary dungeons cascade from enum value 12 down to 0. Next, the
 * three outer-domain dungeons are lifted to the highest value among them. Last, the four DLC
 * dungeons unlock by comparing the player's best effective mercenary level with DLC monster
 * levels. Every read goes through 获取难度解锁 and every write through 设置难度解锁, which map each scene to a
 * field or to 外域管理; a pass writes only when a value rises, and it logs each change.
 */
using UnityEngine;

/// <summary>
/// 副本难度自动解锁：
/// - 普通副本（精灵之森→远古竞技场）：从最后一本向前级联，身后副本解锁了更高难度，前面的副本同步拉到该难度。
/// - 外域三本（创世塔 / 规则神殿 / 镜世界）：三本同步到其中的最高解锁值。
/// - DLC 副本：按玩家最高有效佣兵等级与各难度怪物等级比较后解锁。
/// </summary>
public static class 副本难度自动解锁
{
    // 转生角色按此等级折算
    public const int 转生角色折算等级 = 4000;

    // 普通副本的最后一张，之后为外域本
    private const 战斗画面.场景 普通副本最后一张 = 战斗画面.场景.远古竞技场;

    /// <summary>
    /// Scenes lifted together by 外域副本难度同步. A scene added here also needs cases in both the getter
    /// and the setter; otherwise it reads as 1 and its writes are ignored.
    /// </summary>
    private static readonly 战斗画面.场景[] 外域同步组 = new 战斗画面.场景[]
    {
        战斗画面.场景.创世塔,
        战斗画面.场景.规则神殿,
        战斗画面.场景.镜世界
    };

    /// <summary>
    /// Scenes unlocked by level in DLC副本按佣兵等级解锁; their values are read and written through 外域管理
    /// rather than through fields on zb.
    /// </summary>
    private static readonly 战斗画面.场景[] DLC副本组 = new 战斗画面.场景[]
    {
        战斗画面.场景.南天门,
        战斗画面.场景.花果山,
        战斗画面.场景.彩虹桥,
        战斗画面.场景.阿斯加德
    };

    /// <summary>重新计算所有副本难度解锁值</summary>
    public static void 应用自动解锁(战斗画面 zb)
    {
        // Returns before any pass runs when either is missing, so nothing changes at all in that
        // case.
        if (zb == null || 层级.Instance == null)
        {
            return;
        }
        // The passes run in sequence on the same zb, so each one reads the values that earlier
        // passes have already raised.
        普通副本难度向前级联(zb);
        外域副本难度同步(zb);
        DLC副本按佣兵等级解锁(zb);
    }

    /// <summary>普通副本：从后往前，把前面副本拉到身后已解锁的最高难度</summary>
    private static void 普通副本难度向前级联(战斗画面 zb)
    {
        // Running maximum of the unlock values seen so far while scanning from the back.
        int 要求解锁难度 = 1;
        // Walks enum values 12 down to 0. Example: values 2, 4, 1 at 10, 11, 12 become 4, 4, 1.
        // Scene 12 keeps 1, scene 11 raises the requirement to 4, and scene 10 is raised to 4.
        for (int i = 12; i >= 0; i--)
        {
            战斗画面.场景 场景 = (战斗画面.场景)i;
            // Clamped to 1..6 only for the comparison. A stored 0 reads as 1 and is rewritten only
            // if the requirement exceeds 1. A stored value above 6 is never rewritten and lifts
            // the requirement to 6.
            int 解锁难度 = Mathf.Clamp(获取难度解锁(zb, 场景), 1, 6);
            if (解锁难度 < 要求解锁难度)
            {
                // A raised scene leaves the requirement unchanged, since it now equals it.
                设置难度解锁(zb, 场景, 要求解锁难度);
                Debug.Log($"[副本难度自动解锁] 普通副本级联: {场景} 难度解锁 {解锁难度}→{要求解锁难度}（身后副本已解锁更高难度）");
            }
            else if (解锁难度 > 要求解锁难度)
            {
                要求解锁难度 = 解锁难度;
            }
        }
    }

    /// <summary>外域三本：同步到三本中的最大解锁值</summary>
    private static void 外域副本难度同步(战斗画面 zb)
    {
        int 要求解锁难度 = 1;
        for (int i = 0; i < 外域同步组.Length; i++)
        {
            // The first loop finds the clamped maximum. For example, 2, 5, 1 gives 5, and the
            // second loop then sets the other two scenes to 5.
            要求解锁难度 = Mathf.Max(要求解锁难度,
                Mathf.Clamp(获取难度解锁(zb, 外域同步组[i]), 1, 6));
        }
        for (int i = 0; i < 外域同步组.Length; i++)
        {
            战斗画面.场景 场景 = 外域同步组[i];
            int 解锁难度 = Mathf.Clamp(获取难度解锁(zb, 场景), 1, 6);
            if (解锁难度 < 要求解锁难度)
            {
                设置难度解锁(zb, 场景, 要求解锁难度);
                Debug.Log($"[副本难度自动解锁] 外域难度同步: {场景} 难度解锁 {解锁难度}→{要求解锁难度}（与其他外域本同步）");
            }
        }
    }

    /// <summary>DLC 副本：最高有效佣兵等级达到某难度的怪物等级即解锁该难度</summary>
    private static void DLC副本按佣兵等级解锁(战斗画面 zb)
    {
        // Computed once and reused for every DLC scene.
        int 最高等级 = 获取玩家最高有效佣兵等级();
        for (int i = 0; i < DLC副本组.Length; i++)
        {
            战斗画面.场景 场景 = DLC副本组[i];
            int 可解锁难度 = 1;
            // Tries difficulties 2 through 6; difficulty 1 is the floor when none qualify.
            for (int 难度 = 2; 难度 <= 6; 难度++)
            {
                int 怪物等级;
                // A failed monster-level lookup ends the search for this scene, so higher
                // difficulties are not considered.
                if (!外域管理.尝试计算DLC怪物等级(难度, 1, out 怪物等级))
                {
                    break;
                }
                // Difficulties after one that fails the level test are still checked, so the
                // result is the highest one met. Example: monster levels 1000, 3000 and 5000 for
                // difficulties 2 to 4, with a best level of 4000, give 3.
                if (最高等级 >= 怪物等级)
                {
                    可解锁难度 = 难度;
                }
            }
            int 解锁难度 = Mathf.Clamp(获取难度解锁(zb, 场景), 1, 6);
            // Only raises; a stored value above what the level earns is kept.
            if (可解锁难度 > 解锁难度)
            {
                设置难度解锁(zb, 场景, 可解锁难度);
                Debug.Log($"[副本难度自动解锁] DLC按等级解锁: {场景} 难度解锁 {解锁难度}→{可解锁难度}（最高佣兵有效等级={最高等级}）");
            }
        }
    }

    /// <summary>取玩家阵中（场上、待战区、复活区及存档）最高的「有效佣兵等级」。</summary>
    public static int 获取玩家最高有效佣兵等级()
    {
        // Starting value 1 is also the result when nothing is found or the hierarchy is missing.
        int 最高等级 = 1;
        if (层级.Instance == null)
        {
            return 最高等级;
        }
        // Scans three child lists of the live hierarchy and then the current player's save lists,
        // carrying the running maximum through each call.
        最高等级 = 扫描层级最高有效等级(层级.Instance.玩家层, 最高等级);
        最高等级 = 扫描层级最高有效等级(层级.Instance.待战区, 最高等级);
        最高等级 = 扫描层级最高有效等级(层级.Instance.复活区, 最高等级);
        存档类 存档 = 层级.Instance.存档 != null ? 层级.Instance.存档.获取当前玩家存档类() : null;
        if (存档 != null)
        {
            最高等级 = 扫描存档最高有效等级(存档.玩家区, 最高等级);
            最高等级 = 扫描存档最高有效等级(存档.待战区, 最高等级);
        }
        return 最高等级;
    }

    private static int 扫描层级最高有效等级(Transform 层, int 当前最高)
    {
        if (层 == null)
        {
            return 当前最高;
        }
        for (int i = 0; i < 层.childCount; i++)
        {
            // Only direct children are scanned, and children without a character component are
            // skipped.
            character 角色 = 层.GetChild(i).GetComponent<character>();
            if (角色 == null)
            {
                continue;
            }
            当前最高 = Mathf.Max(当前最高, 计算有效等级(角色.level, 角色.转生次数));
        }
        return 当前最高;
    }

    private static int 扫描存档最高有效等级(System.Collections.Generic.List<角色存档> 列表, int 当前最高)
    {
        if (列表 == null)
        {
            return 当前最高;
        }
        for (int i = 0; i < 列表.Count; i++)
        {
            角色存档 存档 = 列表[i];
            if (存档 == null)
            {
                continue;
            }
            当前最高 = Mathf.Max(当前最高, 计算有效等级(存档.level, 存档.转生次数));
        }
        return 当前最高;
    }

    /// <summary>转生角色至少折算为 4000 级</summary>
    private static int 计算有效等级(int level, int 转生次数)
    {
        // Levels below 1 count as 1, and any rebirth lifts the result to at least 转生角色折算等级. So
        // level 120 with one rebirth gives 4000, while level 5000 with one rebirth stays 5000.
        int 等级 = Mathf.Max(1, level);
        if (转生次数 > 0)
        {
            等级 = Mathf.Max(等级, 转生角色折算等级);
        }
        return 等级;
    }

    private static int 获取难度解锁(战斗画面 zb, 战斗画面.场景 场景)
    {
        switch (场景)
        {
            case 战斗画面.场景.精灵之森:
                return zb.精灵之森难度解锁;
            case 战斗画面.场景.旧镇:
                return zb.旧镇难度解锁;
            case 战斗画面.场景.女妖花园:
                return zb.女妖花园难度解锁;
            case 战斗画面.场景.黄昏庭院:
                return zb.黄昏庭院难度解锁;
            case 战斗画面.场景.血族古堡:
                return zb.血族古堡难度解锁;
            case 战斗画面.场景.北涯雪山:
                return zb.北涯雪山难度解锁;
            case 战斗画面.场景.荒蛮草原:
                return zb.荒蛮草原难度解锁;
            case 战斗画面.场景.永夜暗泽:
                return zb.永夜暗泽难度解锁;
            case 战斗画面.场景.闹鬼农场:
                return zb.闹鬼农场难度解锁;
            case 战斗画面.场景.绿洲镇:
                return zb.绿洲镇难度解锁;
            case 战斗画面.场景.孢子祖地:
                return zb.孢子祖地难度解锁;
            case 战斗画面.场景.天神塔遗迹:
                return zb.天神塔遗迹难度解锁;
            case 战斗画面.场景.远古竞技场:
                return zb.远古竞技场难度解锁;
            case 战斗画面.场景.创世塔:
                return zb.创世塔难度解锁;
            case 战斗画面.场景.规则神殿:
                // 规则神殿 reads and writes the field 法则神殿难度解锁.
                return zb.法则神殿难度解锁;
            case 战斗画面.场景.镜世界:
                // 镜世界's stored value is floored at 1 here, unlike the other fields.
                return Mathf.Max(1, zb.镜世界难度解锁);
            case 战斗画面.场景.南天门:
            case 战斗画面.场景.花果山:
            case 战斗画面.场景.彩虹桥:
            case 战斗画面.场景.阿斯加德:
                return 外域管理.获取DLC难度解锁(zb, 场景);
            default:
                // Scenes with no case read as 1, and 设置难度解锁 ignores writes to them.
                return 1;
        }
    }

    /// <summary>
    /// Stores the value as given, without clamping; the passes only pass values within 1..6.
    /// </summary>
    private static void 设置难度解锁(战斗画面 zb, 战斗画面.场景 场景, int 值)
    {
        switch (场景)
        {
            case 战斗画面.场景.精灵之森:
                zb.精灵之森难度解锁 = 值;
                return;
            case 战斗画面.场景.旧镇:
                zb.旧镇难度解锁 = 值;
                return;
            case 战斗画面.场景.女妖花园:
                zb.女妖花园难度解锁 = 值;
                return;
            case 战斗画面.场景.黄昏庭院:
                zb.黄昏庭院难度解锁 = 值;
                return;
            case 战斗画面.场景.血族古堡:
                zb.血族古堡难度解锁 = 值;
                return;
            case 战斗画面.场景.北涯雪山:
                zb.北涯雪山难度解锁 = 值;
                return;
            case 战斗画面.场景.荒蛮草原:
                zb.荒蛮草原难度解锁 = 值;
                return;
            case 战斗画面.场景.永夜暗泽:
                zb.永夜暗泽难度解锁 = 值;
                return;
            case 战斗画面.场景.闹鬼农场:
                zb.闹鬼农场难度解锁 = 值;
                return;
            case 战斗画面.场景.绿洲镇:
                zb.绿洲镇难度解锁 = 值;
                return;
            case 战斗画面.场景.孢子祖地:
                zb.孢子祖地难度解锁 = 值;
                return;
            case 战斗画面.场景.天神塔遗迹:
                zb.天神塔遗迹难度解锁 = 值;
                return;
            case 战斗画面.场景.远古竞技场:
                zb.远古竞技场难度解锁 = 值;
                return;
            case 战斗画面.场景.创世塔:
                zb.创世塔难度解锁 = 值;
                return;
            case 战斗画面.场景.规则神殿:
                zb.法则神殿难度解锁 = 值;
                return;
            case 战斗画面.场景.镜世界:
                zb.镜世界难度解锁 = 值;
                return;
            case 战斗画面.场景.南天门:
            case 战斗画面.场景.花果山:
            case 战斗画面.场景.彩虹桥:
            case 战斗画面.场景.阿斯加德:
                外域管理.设置DLC难度解锁(zb, 场景, 值);
                return;
            default:
                return;
        }
    }
}
