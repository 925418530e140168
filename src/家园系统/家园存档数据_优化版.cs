/*
 * Converts the home-system save between its in-game form (家园存档数据 and its nested records) and a
 * compact serializable form. Each compact class has a static 从原始转换 that builds it from an original
 * record, and an instance 转换为原始 that builds a new original record from it. The top-level class
 * calls the nested converters for buildings, planting slots, fishing, breeding, animals and fed
 * fruits. Along the way fractional values are scaled by 100 into ints, enums become their int
 * values, and the backpack's separate arrays are packed into one ID-keyed dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace 家园系统
{
    /// <summary>
    /// 优化版家园存档数据
    /// </summary>
    [System.Serializable]
    public class 家园存档数据_优化版
    {
        /// <summary>
        /// Compact mirror of 家园存档数据: the animals' and fed fruits' GUIDs become hash IDs and float
        /// values are stored times 100 as int. 从原始转换 and 转换为原始 map between the two forms.
        /// </summary>
        public long 家园币;
        public long 累计家园币;
        /// <summary>
        /// The default 20000 becomes 200.00 once 转换为原始 divides by 100.
        /// </summary>
        public int 情绪值 = 20000; // 情绪值*100
        public int 情绪上限 = 20000; // 情绪上限*100
        public 建筑存档_优化版[] 建筑数组;
        public 种植槽存档_优化版[] 种植槽数组;
        public 捕鱼存档_优化版 捕鱼数据;
        public 养殖区存档_优化版 养殖数据;
        /// <summary>
        /// Keys fall into three ranges: 0 to 999 are fruit indices, 1000 to 1999 are animal product
        /// indices plus 1000, and 2000 is manure.
        /// </summary>
        public Dictionary<int, int> 背包物品; // 物品ID -> 数量
        public double 加速结束时间戳;
        /// <summary>
        /// Keeps this default of 1.0 when the original save has no 渔场加速.
        /// </summary>
        public float 产鱼速度倍率 = 1.0f;
        public int 额外产鱼数量;
        public double 上次离线时间戳;
        public bool 已领取旧版补偿;
        public int 旧版补偿建筑数;
        public int 旧版补偿总建筑等级;
        public int 熟练度; // 植物熟练度
        public int 解锁植物等级 = 1;
        public bool 种植等级已按收益重排;
        public bool 种植等级已将好吃树置于末档;
        
        // 新手引导标记
        public bool 已完成新手引导;
        
        // 每日兑换记录
        public Dictionary<string, int> 每日兑换次数;
        public string 兑换重置日期 = "";
        
        /// <summary>
        /// 从原始存档转换
        /// </summary>
        public static 家园存档数据_优化版 从原始转换(家园存档数据 原始)
        {
            // A null original gives a null result, so callers must check before using it.
            if (原始 == null) return null;
            
            // The (int) cast truncates toward zero. For example, 情绪值 87.456 becomes 8745, which
            // 转换为原始 turns back into 87.45.
            var 优化版 = new 家园存档数据_优化版
            {
                家园币 = 原始.家园币,
                累计家园币 = 原始.累计家园币,
                情绪值 = (int)(原始.情绪值 * 100),
                情绪上限 = (int)(原始.情绪上限 * 100),
            };
            
            // 建筑列表
            if (原始.建筑列表 != null && 原始.建筑列表.Count > 0)
            {
                // Entries are converted in order. A null list element yields a null array element,
                // which 转换为原始 later skips.
                优化版.建筑数组 = new 建筑存档_优化版[原始.建筑列表.Count];
                for (int i = 0; i < 原始.建筑列表.Count; i++)
                {
                    优化版.建筑数组[i] = 建筑存档_优化版.从原始转换(原始.建筑列表[i]);
                }
            }
            else
            {
                // A null list and an empty list both give an empty array, so this field is not
                // left null by this method.
                优化版.建筑数组 = new 建筑存档_优化版[0];
            }
            
            // 种植槽列表
            if (原始.种植槽列表 != null && 原始.种植槽列表.Count > 0)
            {
                优化版.种植槽数组 = new 种植槽存档_优化版[原始.种植槽列表.Count];
                for (int i = 0; i < 原始.种植槽列表.Count; i++)
                {
                    优化版.种植槽数组[i] = 种植槽存档_优化版.从原始转换(原始.种植槽列表[i]);
                }
            }
            else
            {
                优化版.种植槽数组 = new 种植槽存档_优化版[0];
            }
            
            // 捕鱼数据
            if (原始.捕鱼数据 != null)
            {
                // Stays null when the original has no fishing data, and 转换为原始 then leaves the
                // rebuilt field unset too.
                优化版.捕鱼数据 = 捕鱼存档_优化版.从原始转换(原始.捕鱼数据);
            }
            
            // 养殖数据
            if (原始.养殖数据 != null)
            {
                优化版.养殖数据 = 养殖区存档_优化版.从原始转换(原始.养殖数据);
            }
            
            // 背包数据
            if (原始.背包数据 != null)
            {
                // Only created when the original has a backpack. Otherwise 背包物品 stays null and
                // 转换为原始 produces a fresh 家园背包存档 with nothing written into it.
                优化版.背包物品 = new Dictionary<int, int>();
                
                // 果实
                if (原始.背包数据.果实数量 != null)
                {
                    for (int i = 0; i < 原始.背包数据.果实数量.Length; i++)
                    {
                        // Zero and negative counts are not stored, so they come back as 0 in the
                        // arrays rebuilt by 转换为原始.
                        if (原始.背包数据.果实数量[i] > 0)
                        {
                            优化版.背包物品[i] = 原始.背包数据.果实数量[i];
                        }
                    }
                }
                
                // 动物产物
                if (原始.背包数据.动物产物数量 != null)
                {
                    // Shifts animal products past the fruit range, so product index 3 is stored
                    // under key 1003.
                    int 动物产物基础ID = 1000;
                    for (int i = 0; i < 原始.背包数据.动物产物数量.Length; i++)
                    {
                        if (原始.背包数据.动物产物数量[i] > 0)
                        {
                            优化版.背包物品[动物产物基础ID + i] = 原始.背包数据.动物产物数量[i];
                        }
                    }
                }
                
                // 粪便
                if (原始.背包数据.粪便数量 > 0)
                {
                    // Manure is a single count, stored under the fixed key 2000.
                    优化版.背包物品[2000] = 原始.背包数据.粪便数量;
                }
            }
            
            // 渔场加速
            if (原始.渔场加速 != null)
            {
                // Copied only when 渔场加速 exists. Otherwise these three fields keep their declared
                // defaults.
                优化版.加速结束时间戳 = 原始.渔场加速.加速结束时间戳;
                优化版.产鱼速度倍率 = 原始.渔场加速.产鱼速度倍率;
                优化版.额外产鱼数量 = 原始.渔场加速.额外产鱼数量;
            }
            
            // 离线补偿
            优化版.上次离线时间戳 = 原始.上次离线时间戳;
            优化版.已领取旧版补偿 = 原始.已领取旧版补偿;
            优化版.旧版补偿建筑数 = 原始.旧版补偿建筑数;
            优化版.旧版补偿总建筑等级 = 原始.旧版补偿总建筑等级;
            优化版.熟练度 = 原始.熟练度;
            优化版.解锁植物等级 = 原始.解锁植物等级;
            优化版.种植等级已按收益重排 = 原始.种植等级已按收益重排;
            优化版.种植等级已将好吃树置于末档 = 原始.种植等级已将好吃树置于末档;
            
            // 新手引导标记
            优化版.已完成新手引导 = 原始.已完成新手引导;
            
            // 每日兑换记录
            优化版.每日兑换次数 = 原始.每日兑换次数;
            优化版.兑换重置日期 = 原始.兑换重置日期;
            
            return 优化版;
        }
        
        /// <summary>
        /// 转换为原始存档
        /// </summary>
        public 家园存档数据 转换为原始()
        {
            // Dividing by 100.0f gives a float back. For example, 8745 becomes 87.45, and the
            // digits lost to truncation in 从原始转换 are not recovered.
            var 原始 = new 家园存档数据
            {
                家园币 = this.家园币,
                累计家园币 = this.累计家园币,
                情绪值 = this.情绪值 / 100.0f,
                情绪上限 = this.情绪上限 / 100.0f,
            };
            
            // 建筑列表
            原始.建筑列表 = new List<建筑存档>();
            // Null array elements are skipped, so the rebuilt list can be shorter than the array.
            if (this.建筑数组 != null)
            {
                foreach (var 优化建筑 in this.建筑数组)
                {
                    if (优化建筑 != null)
                    {
                        原始.建筑列表.Add(优化建筑.转换为原始());
                    }
                }
            }
            
            // 种植槽列表
            原始.种植槽列表 = new List<种植槽存档>();
            if (this.种植槽数组 != null)
            {
                foreach (var 优化槽位 in this.种植槽数组)
                {
                    if (优化槽位 != null)
                    {
                        原始.种植槽列表.Add(优化槽位.转换为原始());
                    }
                }
            }
            
            // 捕鱼数据
            if (this.捕鱼数据 != null)
            {
                // Converted only when present. A null compact field leaves the original's field at
                // whatever its constructor sets.
                原始.捕鱼数据 = this.捕鱼数据.转换为原始();
            }
            
            // 养殖数据
            if (this.养殖数据 != null)
            {
                原始.养殖数据 = this.养殖数据.转换为原始();
            }
            
            // 背包数据
            原始.背包数据 = new 家园背包存档();
            // Works in two passes: the first sizes each array from the highest key seen in its
            // range, and the second fills the arrays.
            if (this.背包物品 != null)
            {
                int 动物产物基础ID = 1000;
                int 粪便ID = 2000;
                
                // Each value holds a needed array length, not a total of items.
                int 果实数量 = 0, 动物产物数量 = 0;
                
                foreach (var kvp in this.背包物品)
                {
                    if (kvp.Key < 动物产物基础ID)
                    {
                        // A fruit key k needs length k + 1. For example, key 3 makes the fruit
                        // array at least 4 long.
                        果实数量 = Mathf.Max(果实数量, kvp.Key + 1);
                    }
                    else if (kvp.Key < 粪便ID)
                    {
                        // Removes the 1000 offset first. For example, key 1002 needs an animal
                        // product array of length 3.
                        动物产物数量 = Mathf.Max(动物产物数量, kvp.Key - 动物产物基础ID + 1);
                    }
                }
                
                // Indices with no key stay 0. For example, keys {0:5, 3:2, 1002:7, 2000:4} give
                // 果实数量 [5,0,0,2], 动物产物数量 [0,0,7] and 粪便数量 4. Any trailing indices that were
                // skipped as zero are not recreated.
                原始.背包数据.果实数量 = new int[果实数量];
                原始.背包数据.动物产物数量 = new int[动物产物数量];
                
                foreach (var kvp in this.背包物品)
                {
                    if (kvp.Key < 动物产物基础ID)
                    {
                        原始.背包数据.果实数量[kvp.Key] = kvp.Value;
                    }
                    else if (kvp.Key < 粪便ID)
                    {
                        原始.背包数据.动物产物数量[kvp.Key - 动物产物基础ID] = kvp.Value;
                    }
                    else if (kvp.Key == 粪便ID)
                    {
                        // Keys above 2000 match no branch and are dropped.
                        原始.背包数据.粪便数量 = kvp.Value;
                    }
                }
            }
            
            // 渔场加速
            原始.渔场加速 = new 渔场加速数据
            {
                加速结束时间戳 = this.加速结束时间戳,
                产鱼速度倍率 = this.产鱼速度倍率,
                额外产鱼数量 = this.额外产鱼数量,
            };
            
            // 离线补偿
            原始.上次离线时间戳 = this.上次离线时间戳;
            原始.已领取旧版补偿 = this.已领取旧版补偿;
            原始.旧版补偿建筑数 = this.旧版补偿建筑数;
            原始.旧版补偿总建筑等级 = this.旧版补偿总建筑等级;
            原始.熟练度 = this.熟练度;
            原始.解锁植物等级 = this.解锁植物等级;
            原始.种植等级已按收益重排 = this.种植等级已按收益重排;
            原始.种植等级已将好吃树置于末档 = this.种植等级已将好吃树置于末档;
            
            // 新手引导标记
            原始.已完成新手引导 = this.已完成新手引导;
            
            // 每日兑换记录
            原始.每日兑换次数 = this.每日兑换次数;
            原始.兑换重置日期 = this.兑换重置日期;
            
            return 原始;
        }
    }
    
    // ==================== 优化版数据结构 ====================
    
    /// <summary>
    /// 优化版建筑存档
    /// </summary>
    [System.Serializable]
    public class 建筑存档_优化版
    {
        public int 槽位索引;
        public string 建筑ID; // 建筑配置的 ID
        public int 等级 = 1;
        public int 状态; // 建筑状态枚举
        /// <summary>
        /// There are always exactly four slots. Names past the fourth are dropped, and empty slots
        /// stay empty.
        /// </summary>
        public string[] 入驻角色ID = new string[4]; // 角色名
        public double 上次产出时间戳;
        public float 产出计时;
        public int 远征场景索引 = -1;
        
        /// <summary>
        /// Copies fields one to one. 状态 is stored as the enum's int value and is cast back in
        /// 转换为原始.
        /// </summary>
        public static 建筑存档_优化版 从原始转换(建筑存档 原始)
        {
            if (原始 == null) return null;
            
            return new 建筑存档_优化版
            {
                槽位索引 = 原始.槽位索引,
                建筑ID = 原始.建筑ID,
                等级 = 原始.等级,
                状态 = (int)原始.状态,
                入驻角色ID = 转换角色ID数组(原始.入驻角色),
                上次产出时间戳 = 原始.上次产出时间戳,
                产出计时 = 原始.产出计时,
                远征场景索引 = 原始.远征场景索引,
            };
        }
        
        public 建筑存档 转换为原始()
        {
            return new 建筑存档
            {
                槽位索引 = this.槽位索引,
                建筑ID = this.建筑ID,
                等级 = this.等级,
                状态 = (建筑状态枚举)this.状态,
                入驻角色 = 转换角色ID数组(this.入驻角色ID),
                上次产出时间戳 = this.上次产出时间戳,
                产出计时 = this.产出计时,
                远征场景索引 = this.远征场景索引,
            };
        }
        
        // 名称存取两向相同：取前四个，不足的槽位留空
        private static string[] 转换角色ID数组(string[] 名称数组)
        {
            var 结果 = new string[4];
            if (名称数组 != null)
            {
                // Copies up to four names. For example, a six-name input keeps the first four, and
                // a two-name input fills slots 0 and 1 and leaves 2 and 3 null.
                for (int i = 0; i < Mathf.Min(4, 名称数组.Length); i++)
                {
                    结果[i] = 名称数组[i];
                }
            }
            return 结果;
        }
    }
    
    /// <summary>
    /// 优化版种植槽存档
    /// </summary>
    [System.Serializable]
    public class 种植槽存档_优化版
    {
        public int 槽位索引;
        public int 状态; // 种植槽状态枚举
        public int 植物等级;
        public int 当前阶段;
        public double 种植时间戳;
        public double 阶段开始时间戳;
        
        public static 种植槽存档_优化版 从原始转换(种植槽存档 原始)
        {
            // Like every nested 从原始转换, returns null for a null original, and the parent array then
            // holds a null entry.
            if (原始 == null) return null;
            
            return new 种植槽存档_优化版
            {
                槽位索引 = 原始.槽位索引,
                状态 = (int)原始.状态,
                植物等级 = 原始.植物等级,
                当前阶段 = 原始.当前阶段,
                种植时间戳 = 原始.种植时间戳,
                阶段开始时间戳 = 原始.阶段开始时间戳,
            };
        }
        
        public 种植槽存档 转换为原始()
        {
            return new 种植槽存档
            {
                槽位索引 = this.槽位索引,
                状态 = (种植槽状态枚举)this.状态,
                植物等级 = this.植物等级,
                当前阶段 = this.当前阶段,
                种植时间戳 = this.种植时间戳,
                阶段开始时间戳 = this.阶段开始时间戳,
            };
        }
    }
    
    /// <summary>
    /// 优化版捕鱼存档
    /// </summary>
    [System.Serializable]
    public class 捕鱼存档_优化版
    {
        /// <summary>
        /// Applied in both directions, so a stored 最高连击 of 12345 is read and written as 10000,
        /// while values at or below the cap pass through unchanged.
        /// </summary>
        private const int 连击统计上限 = 10000;

        public long 家园币;
        public List<string> 已解锁天赋ID; // 天赋名
        public Dictionary<string, int> 天赋等级表;
        public int 总捕获数;
        public int 最高连击;
        public string 当前海域ID; // 海域名
        
        public static 捕鱼存档_优化版 从原始转换(捕鱼存档 原始)
        {
            if (原始 == null) return null;
            
            var 优化版 = new 捕鱼存档_优化版
            {
                家园币 = 原始.家园币,
                总捕获数 = 原始.总捕获数,
                // 连击统计不超过上限
                最高连击 = Mathf.Min(连击统计上限, 原始.最高连击),
                当前海域ID = 原始.当前海域
            };
            
            // Copies the items into a new list rather than sharing the original one. A null source
            // leaves the field null.
            if (原始.已解锁天赋 != null)
            {
                优化版.已解锁天赋ID = new List<string>();
                foreach (var 天赋 in 原始.已解锁天赋)
                {
                    优化版.已解锁天赋ID.Add(天赋);
                }
            }
            
            // Entries go into a new dictionary, so the two saves do not share the table. Keys are
            // copied as they are.
            if (原始.天赋等级表 != null)
            {
                优化版.天赋等级表 = new Dictionary<string, int>();
                foreach (var kvp in 原始.天赋等级表)
                {
                    优化版.天赋等级表[kvp.Key] = kvp.Value;
                }
            }
            
            return 优化版;
        }
        
        public 捕鱼存档 转换为原始()
        {
            var 原始 = new 捕鱼存档
            {
                家园币 = 家园币,
                总捕获数 = 总捕获数,
                最高连击 = Mathf.Min(连击统计上限, 最高连击),
                当前海域 = 当前海域ID
            };
            
            // Same copy rule in reverse. A null list stays null in the rebuilt record.
            if (已解锁天赋ID != null)
            {
                原始.已解锁天赋 = new List<string>();
                foreach (var id in 已解锁天赋ID)
                {
                    原始.已解锁天赋.Add(id);
                }
            }
            
            if (天赋等级表 != null)
            {
                原始.天赋等级表 = new Dictionary<string, int>();
                foreach (var kvp in 天赋等级表)
                {
                    原始.天赋等级表[kvp.Key] = kvp.Value;
                }
            }
            
            return 原始;
        }
    }
    
    /// <summary>
    /// 优化版养殖区存档
    /// </summary>
    [System.Serializable]
    public class 养殖区存档_优化版
    {
        public 动物存档_优化版[] 动物数组;
        public 投喂果实存档_优化版[] 投喂果实数组;
        /// <summary>
        /// Declared defaults apply to a compact record created without conversion. 从原始转换 always
        /// overwrites them from the original.
        /// </summary>
        public int 动物栏容量 = 5;
        public int 已扩容次数;
        public bool 显示金币 = true;
        
        public static 养殖区存档_优化版 从原始转换(养殖区存档 原始)
        {
            if (原始 == null) return null;
            
            // Follows the same pattern as the top-level conversion: null or empty lists become
            // empty arrays, and null array elements are skipped on the way back.
            var 优化版 = new 养殖区存档_优化版
            {
                动物栏容量 = 原始.动物栏容量,
                已扩容次数 = 原始.已扩容次数,
                显示金币 = 原始.显示金币
            };
            
            // 动物列表
            if (原始.动物列表 != null && 原始.动物列表.Count > 0)
            {
                优化版.动物数组 = new 动物存档_优化版[原始.动物列表.Count];
                for (int i = 0; i < 原始.动物列表.Count; i++)
                {
                    优化版.动物数组[i] = 动物存档_优化版.从原始转换(原始.动物列表[i]);
                }
            }
            else
            {
                优化版.动物数组 = new 动物存档_优化版[0];
            }
            
            // 投喂果实列表
            if (原始.投喂果实列表 != null && 原始.投喂果实列表.Count > 0)
            {
                优化版.投喂果实数组 = new 投喂果实存档_优化版[原始.投喂果实列表.Count];
                for (int i = 0; i < 原始.投喂果实列表.Count; i++)
                {
                    优化版.投喂果实数组[i] = 投喂果实存档_优化版.从原始转换(原始.投喂果实列表[i]);
                }
            }
            else
            {
                优化版.投喂果实数组 = new 投喂果实存档_优化版[0];
            }
            
            return 优化版;
        }
        
        public 养殖区存档 转换为原始()
        {
            var 原始 = new 养殖区存档
            {
                动物栏容量 = this.动物栏容量,
                已扩容次数 = this.已扩容次数,
                显示金币 = this.显示金币
            };
            
            // 动物列表
            原始.动物列表 = new List<动物存档>();
            if (this.动物数组 != null)
            {
                foreach (var 优化动物 in this.动物数组)
                {
                    if (优化动物 != null)
                    {
                        原始.动物列表.Add(优化动物.转换为原始());
                    }
                }
            }
            
            // 投喂果实列表
            原始.投喂果实列表 = new List<投喂果实存档>();
            if (this.投喂果实数组 != null)
            {
                foreach (var 优化果实 in this.投喂果实数组)
                {
                    if (优化果实 != null)
                    {
                        原始.投喂果实列表.Add(优化果实.转换为原始());
                    }
                }
            }
            
            return 原始;
        }
    }
    
    /// <summary>
    /// 优化版动物存档
    /// </summary>
    [System.Serializable]
    public class 动物存档_优化版
    {
        public int 唯一ID; // GUID -> ID(hashCode)
        public int 类型; // 动物类型枚举
        public int 品质 = 1;
        public int 阶段; // 动物阶段
        public double 出生时间戳;
        public double 上次收取时间戳;
        public double 上次产物时间戳;
        public double 上次饥饿更新时间戳;
        public double 上次水消耗时间戳;
        public int 饥饿值 = 10000; // 饥饿值*100
        public int 当前积攒金币;
        public int 位置X; // 位置X*100
        public int 位置Y; // 位置Y*100
        public string 词条ID; // 词条名
        public int 心情值 = 10000; // 心情值*100
        public double 上次心情更新时间戳;
        
        public static 动物存档_优化版 从原始转换(动物存档 原始)
        {
            if (原始 == null) return null;
            
            // Fractional fields are scaled by 100 and truncated. For example, 饥饿值 55.5 becomes
            // 5550 and 位置X 3.456 becomes 345, which read back as 55.5 and 3.45. Enums 类型 and 阶段
            // become ints.
            return new 动物存档_优化版
            {
                唯一ID = 获取ID(原始.唯一ID),
                类型 = (int)原始.类型,
                品质 = 原始.品质,
                阶段 = (int)原始.阶段,
                出生时间戳 = 原始.出生时间戳,
                上次收取时间戳 = 原始.上次收取时间戳,
                上次产物时间戳 = 原始.上次产物时间戳,
                上次饥饿更新时间戳 = 原始.上次饥饿更新时间戳,
                上次水消耗时间戳 = 原始.上次水消耗时间戳,
                饥饿值 = (int)(原始.饥饿值 * 100),
                当前积攒金币 = 原始.当前积攒金币,
                位置X = (int)(原始.位置X * 100),
                位置Y = (int)(原始.位置Y * 100),
                词条ID = 原始.词条,
                心情值 = (int)(原始.心情值 * 100),
                上次心情更新时间戳 = 原始.上次心情更新时间戳
            };
        }
        
        public 动物存档 转换为原始()
        {
            // Builds a new record whose 唯一ID is text derived from the stored int, not the GUID
            // string that was hashed.
            return new 动物存档
            {
                唯一ID = 获取GUID(this.唯一ID),
                类型 = (动物类型)this.类型,
                品质 = this.品质,
                阶段 = (动物阶段)this.阶段,
                出生时间戳 = this.出生时间戳,
                上次收取时间戳 = this.上次收取时间戳,
                上次产物时间戳 = this.上次产物时间戳,
                上次饥饿更新时间戳 = this.上次饥饿更新时间戳,
                上次水消耗时间戳 = this.上次水消耗时间戳,
                饥饿值 = this.饥饿值 / 100.0f,
                当前积攒金币 = this.当前积攒金币,
                位置X = this.位置X / 100.0f,
                位置Y = this.位置Y / 100.0f,
                词条 = this.词条ID,
                心情值 = this.心情值 / 100.0f,
                上次心情更新时间戳 = this.上次心情更新时间戳
            };
        }
        
        private static int 获取ID(string guid)
        {
            if (guid == null) return 0;
            // A null GUID maps to 0. Any other string maps to its string hash code.
            return guid.GetHashCode();
        }
        
        private static string 获取GUID(int id)
        {
            // Formats the int with an animal prefix. For example, 42 becomes "Animal_42".
            return $"Animal_{id}";
        }
    }
    
    /// <summary>
    /// 优化版投喂果实存档
    /// </summary>
    [System.Serializable]
    public class 投喂果实存档_优化版
    {
        public int 唯一ID; // GUID -> ID
        public int 果实索引;
        public int 位置X;
        public int 位置Y;
        
        public static 投喂果实存档_优化版 从原始转换(投喂果实存档 原始)
        {
            if (原始 == null) return null;
            
            // Positions use the same times-100 truncation as the animal record. For example, 1.239
            // is stored as 123.
            return new 投喂果实存档_优化版
            {
                唯一ID = 获取ID(原始.唯一ID),
                果实索引 = 原始.果实索引,
                位置X = (int)(原始.位置X * 100),
                位置Y = (int)(原始.位置Y * 100)
            };
        }
        
        public 投喂果实存档 转换为原始()
        {
            return new 投喂果实存档
            {
                唯一ID = 获取GUID(this.唯一ID),
                果实索引 = this.果实索引,
                位置X = this.位置X / 100.0f,
                位置Y = this.位置Y / 100.0f
            };
        }
        
        private static int 获取ID(string guid)
        {
            if (guid == null) return 0;
            return guid.GetHashCode();
        }
        
        private static string 获取GUID(int id)
        {
            // Formats the int with a fruit prefix. For example, 42 becomes "Fruit_42", which keeps
            // it apart from the animal form.
            return $"Fruit_{id}";
        }
    }
}
