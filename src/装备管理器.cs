/*
 * Keeps one Unity ObjectPool of equipment GameObjects per prefab, keyed by the prefab reference.
 * 获取装备 creates a pool on first use, which first snapshots the prefab's EquipBase and Goodsbase
 * values. It then takes an instance, parents it through 对象池父层路由, copies the snapshot back onto it
 * and records it as active. 归还装备 reverses this: it keeps inventory items and destroys anything it
 * did not hand out or whose prefab has no pool, and instances find their prefab through the 装备池标记
 * added when they are created. The warm-up methods build pools ahead of time, and the singleton
 * keeps one manager alive across scene loads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

public class 装备管理器 : MonoBehaviour
{
    [Header("对象池配置")]
    [Tooltip("每个装备类型的初始池大小")]
    public int 默认容量 = 50;
    [Tooltip("每个装备类型的最大池大小")]
    public int 最大容量 = 200;
    [Tooltip("开发时用于调试，发布时可关闭提升性能")]
    public bool 启用集合检查 = true;

    [Header("调试选项")]
    public bool 显示调试日志 = false;
    
    // 装备对象池管理
    private Dictionary<GameObject, ObjectPool<GameObject>> 装备池字典;
    /// <summary>
    /// Instances handed out by 获取装备 and not yet returned; 归还装备 destroys any instance missing from
    /// this set instead of pooling it.
    /// </summary>
    private HashSet<GameObject> 活跃装备集合;
    /// <summary>
    /// Initialised inline rather than in 初始化, so the warm-up methods can read it even before Awake;
    /// it lets each prefab be warmed once.
    /// </summary>
    private readonly HashSet<GameObject> 已预热预制体 = new HashSet<GameObject>();

    // 装备数据缓存（避免重复计算）
    [System.Serializable]
    private class 装备属性缓存
    {
        public int 品质;
        public int 等级;
        public int 价值;
        public EquipBase.装备类型 装备类型;
        public EquipBase.装备套装 装备套装;
        
        // Goodsbase属性
        public string 物品名字;
        public int 数量;
        /// <summary>
        /// Holds Goodsbase.品质, kept apart from the EquipBase 品质 above because the two components
        /// each have their own field.
        /// </summary>
        public int 物品品质;
        
        // EquipBase属性
        public long 最大物理伤害;
        public long 最小物理伤害;
        public long 最大魔法伤害;
        public long 最小魔法伤害;
        public long 防御;
        public float 移动速度;
        public float 暴击概率;
        public float 暴击伤害;
        public float 闪避率;
        public float 成长;
        public long 火焰掌握;
        public long 冰霜掌握;
        public long 神圣掌握;
        public long 黑暗掌握;
        public long 雷电掌握;
        public long 毒掌握;
        public long 宠物掌握;
        public long 吸血;
        public long 反弹伤害;
        public long hp;
        public long hp回复;
        public long mp;
        public long mp回复;
        public float 冷却缩减;
    }

    private Dictionary<GameObject, 装备属性缓存> 属性缓存字典;

    // 单例
    private static 装备管理器 实例;
    /// <summary>
    /// Returns the scene's manager or creates one; AddComponent runs Awake at once, so the new
    /// manager claims 实例 and builds its collections before this assignment.
    /// </summary>
    public static 装备管理器 获取实例()
    {
        if (实例 == null)
        {
            实例 = FindFirstObjectByType<装备管理器>();
            if (实例 == null)
            {
                GameObject 管理器对象 = new GameObject("装备管理器");
                实例 = 管理器对象.AddComponent<装备管理器>();
                DontDestroyOnLoad(管理器对象);
            }
        }
        return 实例;
    }

    private void Awake()
    {
        // The first manager to wake becomes the singleton and survives scene loads; any later one
        // destroys its own GameObject.
        if (实例 == null)
        {
            实例 = this;
            DontDestroyOnLoad(gameObject);
            初始化();
        }
        else if (实例 != this)
        {
            Destroy(gameObject);
        }
    }

    private void 初始化()
    {
        装备池字典 = new Dictionary<GameObject, ObjectPool<GameObject>>();
        活跃装备集合 = new HashSet<GameObject>();
        属性缓存字典 = new Dictionary<GameObject, 装备属性缓存>();
    }

    // 从装备管理器获取装备
    public GameObject 获取装备(GameObject 装备预制体, Vector3 位置, Quaternion 旋转, Transform 父对象 = null)
    {
        // Takes an instance from the prefab's pool, creating the pool and snapshot first if
        // needed, then parents, positions and resets it.
        try
        {
            if (装备预制体 == null)
            {
                return null;
            }

            // 确保装备池存在
            if (!装备池字典.ContainsKey(装备预制体))
            {
                创建装备池(装备预制体);
            }

            GameObject 装备实例 = null;
            ObjectPool<GameObject> 装备池 = 装备池字典[装备预制体];

            // 尝试多次获取，确保返回有效实例
            for (int 尝试 = 0; 尝试 < 3; 尝试++)
            {
                // A pooled instance destroyed elsewhere is still a non-null C# reference but is
                // false under Unity's object check, so both tests are needed. Such an instance is
                // dropped and Get is retried, and after three failures null is returned.
                装备实例 = 装备池.Get();
                if (装备实例 != null && 装备实例)
                {
                    break;
                }
                装备实例 = null;
            }

            if (装备实例 != null)
            {
                // If the router returns null, the instance stays under the pool parent it got when
                // created or released. Position and rotation are then set locally, relative to
                // whichever parent applies.
                Transform 掉落父层 = 对象池父层路由.获取掉落父层(父对象);
                if (掉落父层 != null)
                {
                    装备实例.transform.SetParent(掉落父层);
                }
                装备实例.transform.localPosition = 位置;
                装备实例.transform.localRotation = 旋转;

                // 重置装备属性
                重置装备属性(装备实例, 装备预制体);

                // Membership here is what later lets 归还装备 pool this instance instead of destroying
                // it.
                活跃装备集合.Add(装备实例);
            }

            return 装备实例;

        }
        catch (System.Exception e)
        {
            // Any exception becomes a log entry and a null result, so callers must handle null.
            Debug.LogError($"[装备管理器] 获取装备时发生异常: {e.Message}");
            return null;
        }
    }

    // 归还装备到管理器
    public void 归还装备(GameObject 装备实例)
    {
        // The checks run in a fixed order: inventory items first, then unmanaged instances, then
        // instances with no parent, and only then the pool return.
        try
        {
            if (装备实例 == null) return;


            // 库存/装备栏里的物品不能跟战场掉落物一样被隐藏，否则UI读不到数据但右侧已清空。
            if (是库存物品(装备实例))
            {
                Debug.LogError($"[装备管理器] 拒绝归还库存物品到对象池: {装备实例.name}，parent={装备实例.transform.parent?.name}。调用堆栈:\n{System.Environment.StackTrace}");
                return;
            }

            // 不是由本管理器管理的实例（如刷怪掉落创建的动态实例），直接销毁，避免污染池
            if (活跃装备集合 != null && !活跃装备集合.Contains(装备实例))
            {
                Destroy(装备实例);
                return;
            }

            // 已脱离父对象的实例不归还对象池
            if (装备实例.transform.parent == null)
            {
                // Such an instance stays active and stays in 活跃装备集合; it is neither released nor
                // destroyed.
                return;
            }

            // 从活跃装备集合中移除
            活跃装备集合.Remove(装备实例);

            // 获取原始预制体
            装备池标记 标记 = 装备实例.GetComponent<装备池标记>();
            // The marker is attached in createFunc, so only instances built by one of these pools
            // can find their prefab here.
            if (标记 != null && 标记.获取原始预制体() != null)
            {
                GameObject 原始预制体 = 标记.获取原始预制体();
                
                // 归还到对象池
                if (装备池字典.ContainsKey(原始预制体))
                {
                    // 归还前重置一次属性
                    重置装备属性(装备实例, 原始预制体);

                    装备实例.transform.SetParent(对象池父层路由.获取掉落父层(null), false);

                    // Release runs actionOnRelease, which deactivates the instance; if the pool
                    // already holds 最大容量 instances, it is destroyed instead.
                    装备池字典[原始预制体].Release(装备实例);
                }
                else
                {
                    // 池子不存在，直接销毁
                    Destroy(装备实例);
                }
            }
            else
            {
                // 不是预制体生成的，直接销毁
                Destroy(装备实例);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[装备管理器] 归还装备时发生异常: {e.Message}");
        }
    }

    // 清空所有装备
    public void 清空所有装备()
    {
        // Works on a copy because 归还装备 removes entries from the set. The final Clear also drops
        // entries that 归还装备 kept, such as inventory or unparented items, so a later return of
        // those destroys them.
        if (活跃装备集合 == null) return;

        // 创建副本避免在遍历时修改集合
        List<GameObject> 装备副本 = new List<GameObject>(活跃装备集合);
        
        foreach (GameObject 装备 in 装备副本)
        {
            if (装备 != null)
            {
                归还装备(装备);
            }
        }
        
        活跃装备集合.Clear();
    }

    // 创建装备池
    private void 创建装备池(GameObject 装备预制体)
    {
        // 预缓存所有属性
        缓存预制体属性(装备预制体);

        ObjectPool<GameObject> 新池 = new ObjectPool<GameObject>(
            createFunc: () =>
            {
                // Instantiate appends "(Clone)" to the name; renaming restores the prefab name.
                GameObject 新装备 = Instantiate(装备预制体, 对象池父层路由.获取掉落父层(null));
                新装备.name = 装备预制体.name;
                EquipBase 装备基础脚本 = 新装备.GetComponent<EquipBase>();
                if (装备基础脚本 != null)
                {
                    装备基础脚本.标准化词条容器();
                }
                
                // 添加池标记
                装备池标记 标记 = 新装备.GetComponent<装备池标记>();
                // Reuses a marker already on the prefab rather than adding a second one.
                if (标记 == null) 标记 = 新装备.AddComponent<装备池标记>();
                标记.设置原始预制体(装备预制体);
                
                return 新装备;
            },
            actionOnGet: (装备) =>
            {
                if (装备 != null) 
                {
                    // 先激活，再重置池标记
                    装备.SetActive(true);
                    
                    装备池标记 标记 = 装备.GetComponent<装备池标记>();
                    if (标记 != null)
                    {
                        标记.重置标记();
                    }
                }
            },
            actionOnRelease: (装备) =>
            {
                if (装备 != null) 
                {
                    装备.SetActive(false);
                    // Passing false keeps local values instead of world position, matching how
                    // 获取装备 sets local position later.
                    装备.transform.SetParent(对象池父层路由.获取掉落父层(null), false);
                }
            },
            actionOnDestroy: (装备) =>
            {
                // Runs when a release exceeds maxSize or when Clear is called on the pool.
                if (装备 != null) Destroy(装备);
            },
            collectionCheck: 启用集合检查,
            defaultCapacity: 默认容量,
            maxSize: 最大容量
        );

        装备池字典[装备预制体] = 新池;
    }

    // 预热对象池
    public void 同步预热对象池(IEnumerable<GameObject> 预制体列表, int 每个预热数量 = 10)
    {
        // Each Get on an empty pool runs createFunc, and Release puts the instance back
        // deactivated; the prefab is then marked as warmed so every warm-up method skips it.
        if (预制体列表 == null) return;

        foreach (GameObject 预制体 in 预制体列表)
        {
            if (预制体 == null || 已预热预制体.Contains(预制体))
                continue;

            if (!装备池字典.ContainsKey(预制体))
            {
                创建装备池(预制体);
            }

            ObjectPool<GameObject> 装备池 = 装备池字典[预制体];
            
            // 预创建实例
            for (int i = 0; i < 每个预热数量; i++)
            {
                GameObject 装备 = 装备池.Get();
                if (装备 != null)
                {
                    装备池.Release(装备);
                }
            }
            
            已预热预制体.Add(预制体);
        }
    }

    // 分帧预热对象池，避免一次性实例化导致主线程卡顿
    public IEnumerator 分帧预热对象池(IEnumerable<GameObject> 预制体列表, int 每个预热数量 = 1, int 每帧处理数量 = 2)
    {
        if (预制体列表 == null) yield break;

        // Clamped so at least one instance is made. All instances are taken through 获取装备 and held
        // in the list before any is returned, so the count asked for, for example 3, gives 3
        // distinct instances.
        int 预热数量 = Mathf.Max(1, 每个预热数量);
        float 起始时间 = Time.realtimeSinceStartup;

        foreach (GameObject 预制体 in 预制体列表)
        {
            if (预制体 == null || 已预热预制体.Contains(预制体))
                continue;

            if (!装备池字典.ContainsKey(预制体))
            {
                创建装备池(预制体);
            }

            List<GameObject> 临时列表 = new List<GameObject>(预热数量);
            for (int i = 0; i < 预热数量; i++)
            {
                // The parent passed is this manager's transform, routed through 对象池父层路由; returning
                // later needs a parent, or 归还装备 keeps the instance out of the pool.
                GameObject 装备 = 获取装备(预制体, Vector3.zero, Quaternion.identity, transform);
                if (装备 != null)
                {
                    临时列表.Add(装备);
                }
            }

            for (int i = 0; i < 临时列表.Count; i++)
            {
                归还装备(临时列表[i]);
            }

            已预热预制体.Add(预制体);

            // 按帧时间预算分片，避免阻塞主线程形成卡顿
            if ((Time.realtimeSinceStartup - 起始时间) * 1000f >= 8f)
            {
                yield return null;
                起始时间 = Time.realtimeSinceStartup;
            }
        }
    }

    // 快速预热单个预制体（用于运行时）
    public void 轻量预热池(GameObject 装备预制体)
    {
        // Creates only the pool and the snapshot, with no instances, yet marks the prefab as
        // warmed, so later warm-up calls skip it.
        if (装备预制体 == null || 已预热预制体.Contains(装备预制体))
            return;

        if (!装备池字典.ContainsKey(装备预制体))
        {
            创建装备池(装备预制体);
        }

        已预热预制体.Add(装备预制体);
    }

    // 缓存预制体属性
    private void 缓存预制体属性(GameObject 装备预制体)
    {
        // The first snapshot of a prefab is kept; later edits to the prefab are not picked up
        // until 重置所有池 clears this cache.
        if (属性缓存字典.ContainsKey(装备预制体)) return;

        装备属性缓存 缓存 = new 装备属性缓存();

        // 缓存EquipBase属性
        EquipBase 装备组件 = 装备预制体.GetComponent<EquipBase>();
        if (装备组件 != null)
        {
            // 只做基本类型属性拷贝
            缓存.品质 = 装备组件.品质;
            // The level goes through EquipData.限制装备等级 both here and on restore.
            缓存.等级 = EquipData.限制装备等级(装备组件.等级);
            缓存.价值 = 装备组件.价值;
            缓存.装备类型 = 装备组件.类型;
            缓存.装备套装 = 装备组件.套装;
            缓存.最大物理伤害 = 装备组件.最大物理伤害;
            缓存.最小物理伤害 = 装备组件.最小物理伤害;
            缓存.最大魔法伤害 = 装备组件.最大魔法伤害;
            缓存.最小魔法伤害 = 装备组件.最小魔法伤害;
            缓存.防御 = 装备组件.防御;
            缓存.移动速度 = 装备组件.移动速度;
            缓存.暴击概率 = 装备组件.暴击概率;
            缓存.暴击伤害 = 装备组件.暴击伤害;
            缓存.闪避率 = 装备组件.闪避率;
            缓存.成长 = 装备组件.成长;
            缓存.火焰掌握 = 装备组件.火焰掌握;
            缓存.冰霜掌握 = 装备组件.冰霜掌握;
            缓存.神圣掌握 = 装备组件.神圣掌握;
            缓存.黑暗掌握 = 装备组件.黑暗掌握;
            缓存.雷电掌握 = 装备组件.雷电掌握;
            缓存.毒掌握 = 装备组件.毒掌握;
            缓存.宠物掌握 = 装备组件.宠物掌握;
            缓存.吸血 = 装备组件.吸血;
            缓存.反弹伤害 = 装备组件.反弹伤害;
            缓存.hp = 装备组件.hp;
            缓存.hp回复 = 装备组件.hp回复;
            缓存.mp = 装备组件.mp;
            缓存.mp回复 = 装备组件.mp回复;
            缓存.冷却缩减 = 装备组件.冷却缩减;
        }

        // 缓存Goodsbase属性
        Goodsbase 物品组件 = 装备预制体.GetComponent<Goodsbase>();
        if (物品组件 != null)
        {
            缓存.物品名字 = 物品组件.物品名字;
            缓存.数量 = 物品组件.数量;
            缓存.物品品质 = 物品组件.品质;
        }

        属性缓存字典[装备预制体] = 缓存;
    }

    // 重置装备属性
    private void 重置装备属性(GameObject 装备实例, GameObject 装备预制体)
    {
        // Prefabs without a snapshot leave the instance untouched.
        if (!属性缓存字典.ContainsKey(装备预制体)) return;

        装备属性缓存 缓存 = 属性缓存字典[装备预制体];

        // 重置EquipBase属性
        EquipBase 装备组件 = 装备实例.GetComponent<EquipBase>();
        if (装备组件 != null)
        {
            // 只做基本类型属性拷贝
            装备组件.品质 = 缓存.品质;
            装备组件.等级 = EquipData.限制装备等级(缓存.等级);
            装备组件.价值 = 缓存.价值;
            装备组件.类型 = 缓存.装备类型;
            装备组件.套装 = 缓存.装备套装;
            装备组件.最大物理伤害 = 缓存.最大物理伤害;
            装备组件.最小物理伤害 = 缓存.最小物理伤害;
            装备组件.最大魔法伤害 = 缓存.最大魔法伤害;
            装备组件.最小魔法伤害 = 缓存.最小魔法伤害;
            装备组件.防御 = 缓存.防御;
            装备组件.移动速度 = 缓存.移动速度;
            装备组件.暴击概率 = 缓存.暴击概率;
            装备组件.暴击伤害 = 缓存.暴击伤害;
            装备组件.闪避率 = 缓存.闪避率;
            装备组件.成长 = 缓存.成长;
            装备组件.火焰掌握 = 缓存.火焰掌握;
            装备组件.冰霜掌握 = 缓存.冰霜掌握;
            装备组件.神圣掌握 = 缓存.神圣掌握;
            装备组件.黑暗掌握 = 缓存.黑暗掌握;
            装备组件.雷电掌握 = 缓存.雷电掌握;
            装备组件.毒掌握 = 缓存.毒掌握;
            装备组件.宠物掌握 = 缓存.宠物掌握;
            装备组件.吸血 = 缓存.吸血;
            装备组件.反弹伤害 = 缓存.反弹伤害;
            装备组件.hp = 缓存.hp;
            装备组件.hp回复 = 缓存.hp回复;
            装备组件.mp = 缓存.mp;
            装备组件.mp回复 = 缓存.mp回复;
            装备组件.冷却缩减 = 缓存.冷却缩减;

            // 清空上一次的词条运行态
            装备组件.清空对象池运行态();
        }

        // 重置Goodsbase属性
        Goodsbase 物品组件 = 装备实例.GetComponent<Goodsbase>();
        if (物品组件 != null)
        {
            物品组件.物品名字 = 缓存.物品名字;
            物品组件.数量 = 缓存.数量;
            物品组件.品质 = 缓存.物品品质;
        }
    }

    // 获取对象池统计信息
    public int 获取活跃装备数量()
    {
        return 活跃装备集合?.Count ?? 0;
    }

    public string 获取对象池状态()
    {
        if (装备池字典 == null) return "装备管理器未初始化";

        string 状态信息 = $"装备对象池状态:\n";
        状态信息 += $"活跃装备数量: {获取活跃装备数量()}\n";
        状态信息 += $"对象池数量: {装备池字典.Count}\n";

        foreach (var 池 in 装备池字典)
        {
            状态信息 += $"- {池.Key.name}: 已创建\n";
        }

        return 状态信息;
    }

    // 重置所有池
    public void 重置所有池()
    {
        // Pool Clear destroys only inactive pooled instances. Active instances are just forgotten,
        // so returning one later destroys it because it is no longer in 活跃装备集合.
        活跃装备集合?.Clear();
        
        if (装备池字典 != null)
        {
            foreach (var 池 in 装备池字典.Values)
            {
                池?.Clear();
            }
            装备池字典.Clear();
        }
        
        属性缓存字典?.Clear();
        已预热预制体.Clear();
    }

    private static bool 是库存物品(GameObject 装备实例)
    {
        // Treats an item as inventory when its parent's parent is GamePlay.Instance, for example
        // an item under a slot that sits directly under the GamePlay object.
        if (装备实例 == null) return false;
        Transform 当前父级 = 装备实例.transform.parent;
        if (当前父级 == null || GamePlay.Instance == null) return false;

        // 父级直接挂在 GamePlay.Instance 下的视为装备栏/背包槽位中的物品
        return 当前父级.parent == GamePlay.Instance.transform;
    }

    private void OnDestroy()
    {
        // 安全地清理所有池
        if (装备池字典 != null)
        {
            foreach (var 池 in 装备池字典.Values)
            {
                池?.Clear();
            }
            装备池字典.Clear();
        }
        
        活跃装备集合?.Clear();
        属性缓存字典?.Clear();
        
        // A duplicate destroyed in Awake reaches here too; the check keeps it from clearing the
        // real singleton.
        if (实例 == this)
        {
            实例 = null;
        }
    }
}
