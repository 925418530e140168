/*
 * Static helpers for the home system. They read the UTC clock, work out plant harvest ranges by
 * halving the configured counts, read and spend wood by name, route gold, diamonds and other
 * rewards into the GamePlay singleton's resources, and format large numbers for display. The
 * harvest methods share one scaling rule, so the random roll and the range text for a plant come
 * from the same minimum and maximum. Every resource method goes through GamePlay.Instance; when it
 * is missing the method does nothing, or returns 0 or false.
 */
using System;
using UnityEngine;
using I2.Loc;
namespace 家园系统
{
    /// <summary>
    /// 提供通用工具方法，例如时间戳获取
    /// </summary>
    public static class 家园工具
    {
        /// <summary>
        /// 获取当前 UTC 时间戳（秒，双精度浮点数）
        /// </summary>
        public static double 当前时间戳()
        {
            // 计算自 Unix 纪元以来经过的秒数
            return (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        /// <summary>植物默认收获数量区间（缩放前）。</summary>
        public const int 植物收获最小数量 = 3;
        public const int 植物收获最大数量 = 5;
        /// <summary>植物收获数量的缩减除数。</summary>
        public const int 植物收益缩减倍数 = 2;

        /// <summary>
        /// Integer-divides a count by the reduction factor, which is at least 1, so there is no
        /// division by zero. Zero or negative input gives 0. When 最少保留1点 is set, a result that
        /// rounds down to 0 is raised to 1. With the factor 2: 3 → 1, 5 → 2, and 1 → 0 → 1.
        /// </summary>
        private static int 按植物收益倍率缩放(int 原始值, bool 最少保留1点)
        {
            if (原始值 <= 0) return 0;

            int 倍率 = Mathf.Max(1, 植物收益缩减倍数);
            int 缩放后 = 原始值 / 倍率;
            if (最少保留1点 && 缩放后 <= 0) 缩放后 = 1;
            return Mathf.Max(0, 缩放后);
        }

        //随机产出数量（默认区间按缩减倍数缩放后）
        public static int 随机植物收获数量()
        {
            int 最小值 = 按植物收益倍率缩放(植物收获最小数量, true);
            int 最大值 = 按植物收益倍率缩放(植物收获最大数量, true);
            // Random.Range with int arguments excludes its upper bound, hence the +1; with the
            // defaults this rolls 1 or 2. The Mathf.Max keeps the upper bound from falling below
            // the lower one.
            return UnityEngine.Random.Range(最小值, Mathf.Max(最小值, 最大值) + 1);
        }

        //返回默认随机范围文本
        public static string 植物收获范围文本()
        {
            int 最小值 = 按植物收益倍率缩放(植物收获最小数量, true);
            int 最大值 = 按植物收益倍率缩放(植物收获最大数量, true);
            // Shows a single number when both ends match, otherwise "min-max"; the defaults give
            // "1-2".
            return 最小值 != 最大值 ? $"{最小值}-{最大值}" : 最小值.ToString();
        }

        /// <summary>获取植物最小收获数量。</summary>
        public static int 获取植物最小收获数量(植物配置 cfg)
        {
            // With no config this falls back to the scaled default minimum, which is 1.
            if (cfg == null) return 按植物收益倍率缩放(植物收获最小数量, true);
            // A positive fixed 产出数量 takes priority over the range and is returned unscaled, at
            // least 1.
            if (cfg.产出数量 > 0) return Mathf.Max(1, cfg.产出数量);

            // Non-positive range fields fall back to the defaults 3 and 5. An inverted range is
            // swapped before scaling, so min 8 / max 4 becomes 4..8 and this returns 4 / 2 = 2.
            int 配置最小 = cfg.最小产出数量 > 0 ? cfg.最小产出数量 : 植物收获最小数量;
            int 配置最大 = cfg.最大产出数量 > 0 ? cfg.最大产出数量 : 植物收获最大数量;
            if (配置最大 < 配置最小) (配置最小, 配置最大) = (配置最大, 配置最小);
            return 按植物收益倍率缩放(配置最小, true);
        }

        /// <summary>获取植物最大收获数量。</summary>
        public static int 获取植物最大收获数量(植物配置 cfg)
        {
            if (cfg == null) return 按植物收益倍率缩放(植物收获最大数量, true);
            if (cfg.产出数量 > 0) return Mathf.Max(1, cfg.产出数量);

            int 配置最小 = cfg.最小产出数量 > 0 ? cfg.最小产出数量 : 植物收获最小数量;
            int 配置最大 = cfg.最大产出数量 > 0 ? cfg.最大产出数量 : 植物收获最大数量;
            if (配置最大 < 配置最小) (配置最小, 配置最大) = (配置最大, 配置最小);
            int 配置数量 = 按植物收益倍率缩放(配置最大, true);
            // Taking the larger of this value and the minimum keeps the maximum from ever dropping
            // below it. For the 4..8 example the result is 8 / 2 = 4, giving a 2..4 range.
            return Mathf.Max(获取植物最小收获数量(cfg), 配置数量);
        }

        /// <summary>按植物配置随机收获数量。</summary>
        public static int 随机植物收获数量(植物配置 cfg)
        {
            // The fixed count is returned directly. Otherwise the roll covers both scaled bounds
            // inclusively, because the +1 offsets Random.Range's exclusive upper bound.
            if (cfg != null && cfg.产出数量 > 0) return Mathf.Max(1, cfg.产出数量);
            int 最小值 = 获取植物最小收获数量(cfg);
            int 最大值 = 获取植物最大收获数量(cfg);
            return UnityEngine.Random.Range(最小值, 最大值 + 1);
        }

        /// <summary>返回与实际随机范围一致的文本。</summary>
        public static string 植物收获范围文本(植物配置 cfg)
        {
            // Uses the same two getters as the roll above, so the text matches the possible
            // results.
            int 最小值 = 获取植物最小收获数量(cfg);
            int 最大值 = 获取植物最大收获数量(cfg);
            return 最小值 != 最大值 ? $"{最小值}-{最大值}" : 最小值.ToString();
        }

        public static int 获取植物家园币收益(植物配置 cfg)
        {
            if (cfg == null) return 0;
            // Negative configured values are clamped to 0. Unlike harvest counts, this value is
            // not divided by the reduction factor.
            int 原本收益 = Mathf.Max(0, cfg.家园币);
            return 原本收益;
        }

        public static int 获取植物情绪收益(植物配置 cfg)
        {
            if (cfg == null) return 0;
            int 原本收益 = Mathf.Max(0, cfg.情绪产出);
            return 原本收益;
        }
        #region 木材操作

        /// <summary>
        /// 获取指定木材类型的当前持有数量
        /// </summary>
        public static int 获取木材数量(string 类型)
        {
            // Returns 0 when the GamePlay singleton or its resource holder is missing. It also
            // returns 0 when the name is not one of the five wood names that 建筑配置.修建木材类型 uses.
            if (GamePlay.Instance == null) return 0;
            var 资源 = GamePlay.Instance.资源;
            if (资源 == null) return 0;
            switch (类型)
            {
                case "树枝": return 资源.树枝;
                case "松木": return 资源.松木;
                case "橡木": return 资源.橡木;
                case "胡桃": return 资源.胡桃;
                case "银木": return 资源.银木;
                default: return 0;
            }
        }

        /// <summary>
        /// 消耗指定木材，足够时扣除并返回 true
        /// </summary>
        public static bool 消耗木材(string 类型, int 数量)
        {
            if (GamePlay.Instance == null) return false;
            var 资源 = GamePlay.Instance.资源;
            if (资源 == null) return false;
            // Each branch checks the stock first and leaves it untouched when there is not enough,
            // so false means nothing was spent; an unknown name also returns false.
            switch (类型)
            {
                case "树枝":
                    if (资源.树枝 < 数量) return false;
                    资源.树枝 -= 数量;
                    return true;
                case "松木":
                    if (资源.松木 < 数量) return false;
                    资源.松木 -= 数量;
                    return true;
                case "橡木":
                    if (资源.橡木 < 数量) return false;
                    资源.橡木 -= 数量;
                    return true;
                case "胡桃":
                    if (资源.胡桃 < 数量) return false;
                    资源.胡桃 -= 数量;
                    return true;
                case "银木":
                    if (资源.银木 < 数量) return false;
                    资源.银木 -= 数量;
                    return true;
                default: return false;
            }
        }

        #endregion

        #region 金币操作
        /// <summary>
        /// Adds gold to the GamePlay singleton; zero or negative amounts are ignored, as is a
        /// missing singleton.
        /// </summary>
        public static void 增加金币(long 数量)
        {
            long 限制数量 = 数量;
            if (GamePlay.Instance != null && 限制数量 > 0)
            {
                // GamePlay.增加金币 is called with an int, so amounts over int.MaxValue are fed in
                // batches. For example, 5,000,000,000 becomes two calls of 2,147,483,647 and one
                // of 705,032,706.
                if (限制数量 > int.MaxValue)
                {
                    long 剩余数量 = 限制数量;
                    while (剩余数量 > 0L)
                    {
                        int 批次数量 = (int)Math.Min(剩余数量, int.MaxValue);
                        GamePlay.Instance.增加金币(批次数量);
                        剩余数量 -= 批次数量;
                    }
                    return;
                }
                GamePlay.Instance.增加金币((int)限制数量);
            }
        }

        /// <summary>
        /// 从 GamePlay 货币系统中扣除金币。
        /// </summary>
        /// <param name="数量">扣除数量，必须不超过当前持有量</param>
        /// <returns>扣除成功返回 true；货币不足返回 false</returns>
        public static bool 消耗金币(long 数量)
        {
            if (GamePlay.Instance != null)
            {
                // The result comes entirely from GamePlay.减少金币; this method does not check the
                // balance itself.
                return GamePlay.Instance.减少金币(数量);
            }
            return false;
        }
        #endregion

        #region 钻石操作
        /// <summary>
        /// 从 GamePlay 货币系统中扣除钻石。
        /// </summary>
        public static bool 消耗钻石(long 数量)
        {
            if (GamePlay.Instance != null)
                return GamePlay.Instance.减少钻石(数量);
            return false;
        }
        public static void 增加钻石(long 数量)
        {
            long 限制数量 = 数量;
            if (GamePlay.Instance != null && 限制数量 > 0)
            {
                // Uses the same batching as 增加金币 for amounts above int.MaxValue.
                if (限制数量 > int.MaxValue)
                {
                    long 剩余数量 = 限制数量;
                    while (剩余数量 > 0L)
                    {
                        int 批次数量 = (int)Math.Min(剩余数量, int.MaxValue);
                        GamePlay.Instance.增加钻石(批次数量);
                        剩余数量 -= 批次数量;
                    }
                    return;
                }
                GamePlay.Instance.增加钻石((int)限制数量);
            }
        }
        #endregion

        #region 其他货币增量
        public static void 增加灵魂石(long 数量)
        {
            // Adds the long amount straight to the resource field; unlike gold and diamonds it is
            // not split into int batches.
            if (GamePlay.Instance != null)
                GamePlay.Instance.资源.灵魂石 += 数量;
        }

        public static void 增加情绪价值(int 数量)
        {
            if (GamePlay.Instance != null)
                GamePlay.Instance.资源.情绪价值 += 数量;
        }
        #endregion

        #region 数字格式化

        /// <summary>
        /// 将大数字格式化为友好的显示。
        /// &lt;1000000: 千位分隔 123456 → "123,456"
        /// ≥1000000: 中文使用 万/亿，其他语言使用 M/B
        /// </summary>
        public static string 格式化数字(long 数值)
        {
            // Below one million the number is printed in full with group separators (N0), whatever
            // the language.
            if (数值 < 1000000)
                return 数值.ToString("N0");

            string language = LocalizationManager.CurrentLanguage ?? string.Empty;
            // The current I2 Localization language counts as Chinese when its name contains any of
            // these markers, compared ignoring case.
            bool is中文 = language.IndexOf("Chinese", StringComparison.OrdinalIgnoreCase) >= 0
                        || language.IndexOf("中文", StringComparison.OrdinalIgnoreCase) >= 0
                        || language.IndexOf("简体", StringComparison.OrdinalIgnoreCase) >= 0
                        || language.IndexOf("繁体", StringComparison.OrdinalIgnoreCase) >= 0;

            if (is中文)
            {
                if (数值 >= 100000000) return $"{数值 / 100000000f:F1}亿";
                // A value here lies between 1,000,000 and 100,000,000, so it takes the 万 form:
                // 12,345,678 → "1234.6万". By contrast, 250,000,000 gets "2.5亿" on the line above.
                if (数值 >= 10000) return $"{数值 / 10000f:F1}万";
                return 数值.ToString("N0");
            }

            if (数值 >= 1000000000) return $"{数值 / 1000000000f:F1}B";
            // Other languages use one-decimal B or M suffixes: 2,500,000 → "2.5M" and
            // 3,000,000,000 → "3.0B".
            if (数值 >= 1000000) return $"{数值 / 1000000f:F1}M";
            if (数值 >= 1000) return $"{数值 / 1000f:F1}K";

            return 数值.ToString("N0");
        }

        /// <summary>
        /// The int overload widens the value and reuses the long formatter.
        /// </summary>
        public static string 格式化数字(int 数值) => 格式化数字((long)数值);

        #endregion

        #region 记入

        /// <summary>
        /// 按类型发放产出到对应的系统资源。
        /// </summary>
        public static void 发放产出(家园产出类型 类型, long 数量)
        {
            // Routes a reward by home output type. Gold and diamonds go through the batching
            // helpers. The other counts are cast to int before being added to the GamePlay
            // resources, which are only touched when the singleton and its resource holder exist.
            // 木材 and 无 grant nothing here.
            switch (类型)
            {
                case 家园产出类型.金币: 增加金币(数量); break;
                case 家园产出类型.钻石: 增加钻石(数量); break;
                case 家园产出类型.灵魂石: 增加灵魂石(数量); break;
                case 家园产出类型.情绪: 增加情绪价值((int)数量); break;
                case 家园产出类型.简历: if (GamePlay.Instance?.资源)
                        GamePlay.Instance.资源.简历 += (int)数量; break;
                case 家园产出类型.水: if (GamePlay.Instance?.资源)
                        GamePlay.Instance.资源.水 += (int)数量; break;
                case 家园产出类型.废料: if (GamePlay.Instance?.资源)
                        GamePlay.Instance.资源.废料 += (int)数量; break;
                case 家园产出类型.遗迹钥匙: if (GamePlay.Instance?.资源)
                        GamePlay.Instance.资源.遗迹钥匙 += (int)数量; break;
                case 家园产出类型.木材: /* 木材不在此处发放 */ break;
            }
        }

        /// <summary>
        /// 按建筑配置中的产出类型发放产出。
        /// </summary>
        public static void 发放建筑产出(建筑产出类型 类型, long 数量)
        {
            // Counterpart for building outputs. Unlike 家园产出类型, these name each wood kind and add
            // it to its own resource field; 无 grants nothing.
            switch (类型)
            {
                case 建筑产出类型.金币: 增加金币(数量); break;
                case 建筑产出类型.钻石: 增加钻石(数量); break;
                case 建筑产出类型.灵魂石: 增加灵魂石(数量); break;
                case 建筑产出类型.情绪价值: 增加情绪价值((int)数量); break;
                case 建筑产出类型.简历: if (GamePlay.Instance?.资源)
                        GamePlay.Instance.资源.简历 += (int)数量; break;
                case 建筑产出类型.水: if (GamePlay.Instance?.资源)
                        GamePlay.Instance.资源.水 += (int)数量; break;
                case 建筑产出类型.废料: if (GamePlay.Instance?.资源)
                        GamePlay.Instance.资源.废料 += (int)数量; break;
                case 建筑产出类型.树枝: if (GamePlay.Instance?.资源)
                        GamePlay.Instance.资源.树枝 += (int)数量; break;
                case 建筑产出类型.松木: if (GamePlay.Instance?.资源)
                        GamePlay.Instance.资源.松木 += (int)数量; break;
                case 建筑产出类型.橡木: if (GamePlay.Instance?.资源)
                        GamePlay.Instance.资源.橡木 += (int)数量; break;
                case 建筑产出类型.胡桃: if (GamePlay.Instance?.资源)
                        GamePlay.Instance.资源.胡桃 += (int)数量; break;
                case 建筑产出类型.银木: if (GamePlay.Instance?.资源)
                        GamePlay.Instance.资源.银木 += (int)数量; break;
                case 建筑产出类型.遗迹钥匙: if (GamePlay.Instance?.资源)
                        GamePlay.Instance.资源.遗迹钥匙 += (int)数量; break;
            }
        }
        #endregion
    }
}
