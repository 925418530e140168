/*
 * Holds all home-system tuning data: per-item lists for plants, animals, fruits, animal products,
 * fish, seas, fishing talents, buildings and exchange goods, plus global numbers for each
 * subsystem. The lookup methods search a list linearly and return the first match or null. 获取扩容费用
 * clamps its index into the cost table. 随机动物品质 draws a 1-based quality from the weight array. 验证配置
 * only logs warnings, and only for plants, animals and fruits; it never throws or changes data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace 家园系统
{
    /// <summary>
    /// 家园配置资产 - ScriptableObject
    /// 通过菜单「家园系统 > 家园配置资产」生成资产文件
    /// </summary>
    [CreateAssetMenu(fileName = "家园配置", menuName = "家园系统/家园配置资产", order = 1)]
    public class 家园配置资产 : ScriptableObject
    {
        // =============== 种植系统配置 ===============
        [Header("=== 种植系统配置 ===")]
        [Tooltip("所有植物的配置列表")]
        public List<植物配置> 植物配置列表 = new List<植物配置>();

        [Header("种植系统全局参数")]
        [Tooltip("开垦种植槽的钻石费用（每个槽位）")]
        public int 开垦种植槽费用 = 10;
        [Tooltip("种植槽总数量")]
        public int 种植槽总数 = 12;

        // =============== 养殖系统配置 ===============
        [Header("=== 养殖系统配置 ===")]
        [Tooltip("所有动物的配置列表")]
        public List<动物配置> 动物配置列表 = new List<动物配置>();
        [Tooltip("所有果实的配置列表")]
        public List<果实配置> 果实配置列表 = new List<果实配置>();
        [Tooltip("所有动物产物的配置列表")]
        public List<动物产物配置> 动物产物配置列表 = new List<动物产物配置>();

        [Header("养殖系统全局参数")]
        [Tooltip("初始动物栏容量")]
        public int 初始动物栏容量 = 5;
        [Tooltip("每次扩容增加的容量")]
        public int 每次扩容增加容量 = 2;
        [Tooltip("扩容费用（钻石）")]
        public List<int> 扩容费用列表 = new List<int> { 50, 100, 200, 400, 800 };
        [Tooltip("三连抽简历消耗")]
        public int 三连抽简历消耗 = 18;
        [Tooltip("场上果实上限")]
        public int 场上果实上限 = 50;
        [Tooltip("长按放置果实间隔（秒）")]
        public float 长按放置间隔 = 0.3f;
        [Tooltip("粪便售卖价格（家园币）")]
        public int 粪便售卖价格 = 1;

        [Header("动物品质抽取权重")]
        [Tooltip("品质1-7的抽取权重，数值越大概率越高")]
        public float[] 动物品质权重 = { 100f, 50f, 25f, 12f, 6f, 3f, 1f };

        // =============== 捕鱼系统配置 ===============
        [Header("=== 捕鱼系统配置 ===")]
        [Tooltip("所有鱼类的配置列表")]
        public List<鱼类配置> 鱼类配置列表 = new List<鱼类配置>();
        [Tooltip("所有海域的配置列表")]
        public List<海域配置> 海域配置列表 = new List<海域配置>();
        [Tooltip("所有捕鱼天赋的配置列表")]
        public List<捕鱼天赋配置> 捕鱼天赋配置列表 = new List<捕鱼天赋配置>();

        [Header("捕鱼系统全局参数")]
        [Tooltip("初始鱼竿耐久")]
        public int 初始鱼竿耐久 = 100;
        [Tooltip("每次捕鱼消耗耐久")]
        public int 每次捕鱼消耗耐久 = 1;
        [Tooltip("修复鱼竿费用（家园币）")]
        public int 修复鱼竿费用 = 10;

        // =============== 建筑系统配置 ===============
        [Header("=== 建筑系统配置 ===")]
        [Tooltip("所有建筑的配置列表")]
        public List<建筑配置> 建筑配置列表 = new List<建筑配置>();

        [Header("建筑系统全局参数")]
        [Tooltip("开垦建筑槽的钻石费用（每个槽位）")]
        public int 开垦建筑槽费用 = 20;
        [Tooltip("建筑槽总数量")]
        public int 建筑槽总数 = 16;

        // =============== 兑换商店配置 ===============
        [Header("=== 兑换商店配置 ===")]
        [Tooltip("所有兑换商品的配置列表")]
        public List<兑换商品配置> 兑换商品配置列表 = new List<兑换商品配置>();

        // =============== 情绪系统配置 ===============
        [Header("=== 情绪系统配置 ===")]
        [Tooltip("初始情绪上限")]
        public float 初始情绪上限 = 200f;
        [Tooltip("情绪自然恢复速度（每秒）")]
        public float 情绪恢复速度 = 0.1f;
        [Tooltip("情绪消耗速度（每秒）")]
        public float 情绪消耗速度 = 0.05f;

        // =============== 离线收益配置 ===============
        [Header("=== 离线收益配置 ===")]
        [Tooltip("离线收益时间上限（小时）")]
        public float 离线收益时间上限 = 24f;
        [Tooltip("离线收益效率（相对在线）")]
        [Range(0f, 1f)]
        public float 离线收益效率 = 0.5f;

        // =============== 熟练度配置 ===============
        [Header("=== 熟练度配置 ===")]
        [Tooltip("每级植物解锁所需熟练度")]
        public List<int> 植物解锁熟练度 = new List<int> { 0, 10, 30, 60, 100, 150, 210, 280, 360, 450, 550, 660, 780, 910, 1050, 1200 };

        // 根据等级获取植物配置
        public 植物配置 获取植物配置(int 等级)
        {
            // List.Find returns the first entry whose 等级 matches, so a later duplicate level is
            // never reached. Returns null if none matches.
            return 植物配置列表.Find(p => p.等级 == 等级);
        }

        // 根据类型获取动物配置
        public 动物配置 获取动物配置(动物类型 类型)
        {
            return 动物配置列表.Find(a => a.类型 == 类型);
        }

        // 根据类型获取果实配置
        public 果实配置 获取果实配置(果实类型 类型)
        {
            return 果实配置列表.Find(f => f.类型 == 类型);
        }

        // 按转盘配置顺序（ID 1..）取果实，避免 类型字段枚举值为 0 时无法区分「枚举未设」与纯果
        public 果实配置 获取果实配置_按索引(int 索引)
        {
            // Plain 0-based position in 果实配置列表. Out-of-range input gives null instead of throwing.
            if (索引 < 0 || 索引 >= 果实配置列表.Count) return null;
            return 果实配置列表[索引];
        }

        // 根据类型获取动物产物配置
        public 动物产物配置 获取动物产物配置(动物产物类型 类型)
        {
            return 动物产物配置列表.Find(p => p.类型 == 类型);
        }

        // 根据ID获取鱼类配置
        public 鱼类配置 获取鱼类配置(string ID)
        {
            // String == is an exact, case-sensitive comparison; a null ID matches an entry whose
            // ID is also null.
            return 鱼类配置列表.Find(f => f.ID == ID);
        }

        // 根据ID获取海域配置
        public 海域配置 获取海域配置(string ID)
        {
            return 海域配置列表.Find(s => s.ID == ID);
        }

        // 根据ID获取建筑配置
        public 建筑配置 获取建筑配置(string ID)
        {
            return 建筑配置列表.Find(b => b.ID == ID);
        }

        // 根据ID获取兑换商品配置
        public 兑换商品配置 获取兑换商品配置(string ID)
        {
            return 兑换商品配置列表.Find(e => e.ID == ID);
        }

        // 获取扩容费用
        public int 获取扩容费用(int 已扩容次数)
        {
            // With no cost table, expansion costs 0.
            if (扩容费用列表 == null || 扩容费用列表.Count == 0) return 0;
            if (已扩容次数 < 0) return 扩容费用列表[0];
            // Defaults [50,100,200,400,800]: 2 expansions done gives 200, 7 gives 800 (last entry
            // repeated), and -1 gives 50.
            if (已扩容次数 >= 扩容费用列表.Count) return 扩容费用列表[扩容费用列表.Count - 1];
            return 扩容费用列表[已扩容次数];
        }

        // 根据权重随机获取品质
        public int 随机动物品质()
        {
            // If every weight is 0, the total is 0 and Range(0,0) returns 0. The first 0 <= 0
            // check then returns quality 1.
            float 总权重 = 0f;
            foreach (float 权重 in 动物品质权重) 总权重 += 权重;

            // The float Random.Range can return the total itself, and the <= test below still
            // places that roll in the last bucket. Example: a roll of 120 passes 100, then falls
            // within 150, giving quality 2.
            float 随机值 = UnityEngine.Random.Range(0f, 总权重);
            float 累计 = 0f;

            for (int i = 0; i < 动物品质权重.Length; i++)
            {
                累计 += 动物品质权重[i];
                if (随机值 <= 累计) return i + 1; // 品质从1开始
            }
            // Reached for an empty weight array, or when float rounding leaves the roll just above
            // the final sum.
            return 1;
        }

        // 验证配置数据完整性
        public void 验证配置()
        {
            for (int i = 0; i < 植物配置列表.Count; i++)
            {
                var 植物 = 植物配置列表[i];
                if (植物 == null)
                {
                    UnityEngine.Debug.LogWarning(string.Format("植物配置列表索引 {0} 为空", i));
                    continue;
                }
                if (string.IsNullOrEmpty(植物.名称))
                    UnityEngine.Debug.LogWarning(string.Format("植物配置 {0} 缺少名称", i));
                if (植物.图标 == null)
                    UnityEngine.Debug.LogWarning("植物配置 " + 植物.名称 + " 缺少图标");
                // The else-if chain gives each plant at most one timing warning: non-positive,
                // below 120 s, or above 2880 s per stage.
                if (植物.每阶段秒数 <= 0f)
                    UnityEngine.Debug.LogWarning("植物配置 " + 植物.名称 + " 的每阶段秒数必须大于0");
                else if (植物.每阶段秒数 < 120f)
                    UnityEngine.Debug.LogWarning(string.Format("植物配置 {0} 的每阶段秒数为 {1:F0}s，低于下限 {2:F0}s（总生长不应低于约10分钟）", 植物.名称, 植物.每阶段秒数, 120f));
                else if (植物.每阶段秒数 > 2880f)
                    UnityEngine.Debug.LogWarning(string.Format("植物配置 {0} 的每阶段秒数为 {1:F0}s，超过上限 {2:F0}s（总生长不应超过约4小时）", 植物.名称, 植物.每阶段秒数, 2880f));
            }
            for (int i = 0; i < 动物配置列表.Count; i++)
            {
                var 动物 = 动物配置列表[i];
                if (动物 == null)
                {
                    UnityEngine.Debug.LogWarning(string.Format("动物配置列表索引 {0} 为空", i));
                    continue;
                }
                if (string.IsNullOrEmpty(动物.名称))
                    UnityEngine.Debug.LogWarning(string.Format("动物配置 {0} 缺少名称", i));
                // Each animal needs both a juvenile and an adult prefab; each missing one is
                // warned separately.
                if (动物.幼体预制体 == null)
                    UnityEngine.Debug.LogWarning("动物配置 " + 动物.名称 + " 缺少幼体预制体");
                if (动物.成年预制体 == null)
                    UnityEngine.Debug.LogWarning("动物配置 " + 动物.名称 + " 缺少成年预制体");
            }
            for (int i = 0; i < 果实配置列表.Count; i++)
            {
                var 果实 = 果实配置列表[i];
                if (果实 == null)
                {
                    UnityEngine.Debug.LogWarning(string.Format("果实配置列表索引 {0} 为空", i));
                    continue;
                }
                if (string.IsNullOrEmpty(果实.名称))
                    UnityEngine.Debug.LogWarning(string.Format("果实配置 {0} 缺少名称", i));
                // Fruit nutrition must be positive. Null entries in every list are reported by
                // index and skipped.
                if (果实.营养值 <= 0)
                    UnityEngine.Debug.LogWarning("果实配置 " + 果实.名称 + " 的营养值必须大于0");
            }
        }
    }
}
