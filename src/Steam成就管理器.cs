/*
 * Accumulates achievement counters on the current player's save and then requests an evaluation.
 * Every 记录 method resolves the save through 获取当前存档, returns early when there is no save or the
 * count is not positive, adds to one 成就_ field, and calls 请求立即评估成就. That evaluation runs only
 * while Steam is initialized and here only makes sure 成就_已解锁编号 exists.
 */
using Steamworks;
using UnityEngine;

/// <summary>
/// Steam成就管理器：把各玩法的成就进度记入当前存档（存档类 的 成就_* 字段，存档时由
/// 复制Steam成就存档字段 带入新存档），并在进度变化后请求评估成就。
/// 成就表（编号、门槛、Steam 成就名）不在代码里；没有 Steam 客户端时不向 Steam 解锁任何成就。
/// </summary>
public static class Steam成就管理器
{
    public static void 记录十连抽(int 次数)
    {
        存档类 存档 = 获取当前存档();
        // Zero or negative counts are ignored, so these calls never lower a counter on purpose.
        if (存档 == null || 次数 <= 0) return;
        存档.成就_累计十连抽次数 += 次数;
        请求立即评估成就();
    }

    public static void 记录简历招募(int 次数)
    {
        存档类 存档 = 获取当前存档();
        if (存档 == null || 次数 <= 0) return;
        存档.成就_累计简历招募次数 += 次数;
        请求立即评估成就();
    }

    public static void 记录镶嵌宝石(int 数量)
    {
        存档类 存档 = 获取当前存档();
        if (存档 == null || 数量 <= 0) return;
        存档.成就_累计镶嵌宝石数 += 数量;
        请求立即评估成就();
    }

    public static void 记录添加词条(int 数量)
    {
        存档类 存档 = 获取当前存档();
        if (存档 == null || 数量 <= 0) return;
        存档.成就_累计添加词条数 += 数量;
        请求立即评估成就();
    }

    public static void 记录远征完成(int 次数)
    {
        存档类 存档 = 获取当前存档();
        if (存档 == null || 次数 <= 0) return;
        存档.成就_远征完成次数 += 次数;
        请求立即评估成就();
    }

    public static void 记录作物收获(int 数量)
    {
        存档类 存档 = 获取当前存档();
        if (存档 == null || 数量 <= 0) return;
        存档.成就_作物收获次数 += 数量;
        请求立即评估成就();
    }

    /// <summary>
    /// 每次击败 Boss 计入累计击杀；传奇BOSS 另计一次传奇击杀。
    /// </summary>
    public static void 记录击败Boss(bool 是传奇BOSS)
    {
        存档类 存档 = 获取当前存档();
        // No count parameter: each call adds one kill, and a legendary boss is counted in both
        // totals.
        if (存档 == null) return;
        存档.成就_累计Boss击杀数++;
        if (是传奇BOSS)
        {
            存档.成就_传奇Boss击杀数++;
        }
        请求立即评估成就();
    }

    /// <summary>
    /// 只有转成另一职业、且新职业为二阶及以上（职业序号 % 3 >= 1，与 新手引导管理器 的判定一致）时才计数。
    /// </summary>
    public static void 记录二阶转职(character.职业 原职业, character.职业 新职业, int 次数)
    {
        存档类 存档 = 获取当前存档();
        if (存档 == null || 次数 <= 0) return;
        // With 新职业 at ordinal 4, 4 % 3 = 1 counts; ordinal 3 gives 0 and is skipped, as is any
        // call where the class is unchanged.
        if (原职业 == 新职业 || ((int)新职业 % 3) < 1) return;
        存档.成就_累计二阶转职次数 += 次数;
        请求立即评估成就();
    }

    public static void 记录佣兵等级变化(character 角色)
    {
        // No counter is stored; a non-null character only triggers the evaluation.
        if (角色 == null) return;
        请求立即评估成就();
    }

    public static void 请求装备相关评估()
    {
        请求立即评估成就();
    }

    /// <summary>
    /// 评估只在 Steam 已初始化时进行；成就表不在代码里，已解锁编号（成就_已解锁编号）保持不变。
    /// </summary>
    public static void 请求立即评估成就()
    {
        // Returns before touching the save when Steam is not initialized, so 成就_已解锁编号 can stay
        // null until a call made with Steam running.
        if (!SteamManager.Initialized) return;
        存档类 存档 = 获取当前存档();
        if (存档 == null) return;
        if (存档.成就_已解锁编号 == null)
        {
            存档.成就_已解锁编号 = new System.Collections.Generic.List<int>();
        }
    }

    private static 存档类 获取当前存档()
    {
        // Null when either the 层级 singleton or its 存档 is missing, which makes every 记录 method a
        // no-op.
        if (层级.Instance == null || 层级.Instance.存档 == null) return null;
        return 层级.Instance.存档.获取当前玩家存档类();
    }
}
