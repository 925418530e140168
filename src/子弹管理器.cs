/*
 * Keeps one Unity ObjectPool per prefab and hands out pooled instances through 获取子弹, which may be
 * plain bullets, characters or Monster pets. 获取子弹 creates a prefab's pool and property snapshot on
 * first use, takes an instance, places it, zeroes its physics and calls 激活子弹 to restore visuals,
 * stats and buffs. 归还子弹 removes the instance from the active set, runs 重置子弹 and releases it to the
 * pool found through the prefab stored on its 子弹池标记. The pool dictionary, the active set and the
 * property cache are shared state. Update reapplies visuals when the global effect mute changes
 * and periodically drops pools that have sat unused.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Pool;

/// <summary>
/// 子弹对象池管理器
/// </summary>
public class 子弹管理器 : MonoBehaviour
{
    
    [Header("对象池配置")]
    [SerializeField] private int 默认容量 = 20;
    /// <summary>
    /// Passed to ObjectPool as maxSize, which limits how many inactive instances a pool keeps; a
    /// release beyond that count goes to actionOnDestroy instead.
    /// </summary>
    [SerializeField] private int 最大容量 = 100;
    [SerializeField] private bool 启用集合检查 = true;
    /// <summary>
    /// Clamped to at least 5 seconds wherever it is used, so a value of 2 still schedules a check
    /// every 5 seconds.
    /// </summary>
    [SerializeField] private float 闲置对象池清理间隔 = 10f;
    /// <summary>
    /// Clamped to at least 10 seconds in 清理闲置对象池, so 3 behaves like 10.
    /// </summary>
    [SerializeField] private float 对象池闲置释放秒数 = 30f;
    
    [Header("调试信息")]
    [SerializeField] private bool 显示调试日志 = false;
    
    // 对象池字典 - key是预制体，value是对应的对象池
    private Dictionary<GameObject, 子弹池条目> 子弹池字典;
    
    // 当前活跃子弹集合
    private HashSet<GameObject> 活跃子弹集合;

    // 预制体常驻属性缓存：避免每次取子弹都从预制体临时构造对象
    private Dictionary<GameObject, 子弹属性缓存> 预制体属性缓存;
    /// <summary>
    /// Hidden child transform named __子弹池缓存层 that holds released instances while they wait in a
    /// pool.
    /// </summary>
    private Transform 对象池缓存层;
    /// <summary>
    /// Measured in unscaled time, so a zero timeScale does not pause the idle cleanup schedule.
    /// </summary>
    private float 下次闲置清理时间;

    /// <summary>
    /// Moves the cache layer under 层级.Instance.子弹层 when that layer exists; otherwise the cache
    /// layer keeps its current parent. It runs at init and again on every get, so a 层级 instance
    /// that appears later is still picked up.
    /// </summary>
    private void 同步缓存层父级()
    {
        if (对象池缓存层 == null)
        {
            return;
        }

        Transform 期望父级 = 层级.Instance != null ? 层级.Instance.子弹层 : null;
        if (期望父级 != null && 对象池缓存层.parent != 期望父级)
        {
            对象池缓存层.SetParent(期望父级, false);
        }
    }

    /// <summary>
    /// Reads 0 before Awake has built the set.
    /// </summary>
    public int 活跃子弹数量 => 活跃子弹集合?.Count ?? 0;
    
    void Awake()
    {
        初始化对象池();
        // Seeds the last known mute state so that Update only resyncs visuals after a real change.
        上次特效屏蔽状态 = 设置UI.特效已屏蔽;
    }
    
    /// <summary>
    /// 初始化对象池
    /// </summary>
    private void 初始化对象池()
    {
        子弹池字典 = new Dictionary<GameObject, 子弹池条目>();
        活跃子弹集合 = new HashSet<GameObject>();
        预制体属性缓存 = new Dictionary<GameObject, 子弹属性缓存>();

        // Reuses an existing child with the cache layer name, so a second initialization does not
        // add a duplicate layer.
        if (对象池缓存层 == null)
        {
            Transform 旧缓存层 = transform.Find("__子弹池缓存层");
            if (旧缓存层 != null)
            {
                对象池缓存层 = 旧缓存层;
            }
            else
            {
                GameObject 缓存层对象 = new GameObject("__子弹池缓存层");
                缓存层对象.transform.SetParent(transform, false);
                对象池缓存层 = 缓存层对象.transform;
            }
        }
        同步缓存层父级();
        // With the default interval of 10, the first idle check runs 10 unscaled seconds after
        // Awake.
        下次闲置清理时间 = Time.unscaledTime + Mathf.Max(5f, 闲置对象池清理间隔);
    }
    
    /// <summary>
    /// 获取子弹实例
    /// </summary>
    public GameObject 获取子弹(GameObject 子弹预制体, Vector3 位置, Transform 父对象 = null)
    {
        // A null prefab returns null without touching any pool.
        if (子弹预制体 == null)
        {
            return null;
        }

        try
        {
            同步缓存层父级();

            // 如果活跃子弹过多，强制回收最老的
            if (活跃子弹集合 != null && 活跃子弹集合.Count > 60 && 父对象 != null)
            {
                // The MaxValue start never blocks the first candidate, because a null 要回收的子弹 also
                // admits it. After that only a strictly larger age wins, so ages 3, 7, 7 pick the
                // first 7.
                float 最老子弹最大存活 = float.MaxValue; // 记录拥有最大存活时间的子弹
                GameObject 要回收的子弹 = null;

                foreach (GameObject 活跃子弹 in 活跃子弹集合)
                {
                    // 跳过已被销毁的子弹
                    if (活跃子弹 == null) continue;

                    子弹池标记 标记 = 活跃子弹.GetComponent<子弹池标记>();
                    if (标记 != null)
                    {
                        float 存活时间 = 标记.获取存活时间();
                        // 如果找到存活时间更长（即更老）的子弹，记录下来
                        if (存活时间 > 最老子弹最大存活 || 要回收的子弹 == null)
                        {
                            if (要回收的子弹 == null || 存活时间 > 最老子弹最大存活)
                            {
                                最老子弹最大存活 = 存活时间;
                                要回收的子弹 = 活跃子弹;
                            }
                        }
                    }
                }

                if (要回收的子弹 != null)
                {
                    子弹Base 当前子弹脚本 = 要回收的子弹.GetComponent<子弹Base>();
                    if (当前子弹脚本 != null && !当前子弹脚本.已销毁)
                    {
                        当前子弹脚本.销毁自己();
                    }
                }
            }

            // Pools are built lazily on the first request for each prefab.
            if (!子弹池字典.ContainsKey(子弹预制体))
            {
                创建子弹池(子弹预制体);
            }

            子弹池条目 子弹池条目 = 子弹池字典[子弹预制体];
            // Refreshing the timestamp here keeps 清理闲置对象池 from dropping a pool that is being used.
            子弹池条目.上次使用时间 = Time.unscaledTime;
            
            // 从对象池获取子弹
            GameObject 子弹实例 = 子弹池条目.对象池.Get();
            
            if (子弹实例 != null)
            {
                // 设置位置
                子弹实例.transform.position = 位置;
                
                // 设置父对象
                if (父对象 != null)
                {
                    // SetParent keeps world position by default, so the position set above
                    // survives reparenting.
                    子弹实例.transform.SetParent(父对象);
                }
                
                // 确保子弹激活
                子弹实例.SetActive(true);
                
                // 确保刚体物理状态正确重置（防止复用的子弹带着之前的动量或停止状态）
                Rigidbody2D 刚体 = 子弹实例.GetComponent<Rigidbody2D>();
                if (刚体 != null)
                {
                    // Clears any velocity carried over from the instance's previous use.
                    刚体.linearVelocity = Vector2.zero;
                    刚体.angularVelocity = 0f;
                }
                
                // 添加到活跃子弹集合
                活跃子弹集合.Add(子弹实例);
                // The per-pool count lets 清理闲置对象池 skip pools whose instances are still out.
                子弹池条目.活跃数量++;
                
                // 激活子弹行为
                激活子弹(子弹实例);
            }
            
            // Null here means the pool itself returned null; no bookkeeping was done for it.
            return 子弹实例;
        }
        catch (System.Exception 异常)
        {
            // Any exception is logged and turned into a null result, so callers must handle null.
            Debug.LogError($"[子弹管理器] 获取子弹时发生异常: {异常.Message}");
            return null;
        }
    }
    
    /// <summary>
    /// 归还子弹到对象池
    /// </summary>
    public void 归还子弹(GameObject 子弹实例)
    {
        // Null input is ignored without logging.
        if (子弹实例 == null) return;

        try
        {
            // 从活跃集合移除，不存在时 Remove 直接返回 false
            活跃子弹集合?.Remove(子弹实例);
            
            // 重置子弹状态
            重置子弹(子弹实例);
            
            // 检查子弹是否有对象池标记
            子弹池标记 池标记 = 子弹实例.GetComponent<子弹池标记>();
            // Instances without a marker, or whose prefab's pool has been removed by idle cleanup,
            // fall through to Destroy instead of being pooled.
            if (池标记 != null && 池标记.获取原始预制体() != null)
            {
                GameObject 原始预制体 = 池标记.获取原始预制体();
                if (子弹池字典 != null && 子弹池字典.ContainsKey(原始预制体))
                {
                    // 归还到对象池
                    子弹池条目 对象池条目 = 子弹池字典[原始预制体];
                    对象池条目.上次使用时间 = Time.unscaledTime;
                    // Clamped at zero so an extra return cannot drive the count negative.
                    对象池条目.活跃数量 = Mathf.Max(0, 对象池条目.活跃数量 - 1);
                    // Release runs actionOnRelease. With collection checks on, releasing an
                    // instance that is already in the pool makes ObjectPool throw, and the catch
                    // below logs it.
                    对象池条目.对象池.Release(子弹实例);
                    // Returning here skips the Destroy meant for non-pooled instances.
                    return;
                }
            }
            
            // 如果不是池化子弹，直接销毁
            Object.Destroy(子弹实例);
            
        }
        catch (System.Exception 异常)
        {
            Debug.LogError($"[子弹管理器] 归还子弹时发生异常: {异常.Message}");
        }
    }
    
    /// <summary>
    /// 清空所有子弹
    /// </summary>
    public void 清空所有子弹()
    {
        // Does nothing before Awake has built the set.
        if (活跃子弹集合 == null) return;

        // 先复制一份集合，因为在遍历过程中会修改原集合
        var 待回收列表 = new System.Collections.Generic.List<GameObject>(活跃子弹集合);
        
        // Iterates over a copy because 归还子弹 removes each instance from 活跃子弹集合.
        foreach (GameObject 子弹 in 待回收列表)
        {
            if (子弹 != null)
            {
                归还子弹(子弹);
            }
        }
        
        // 确保集合被清空
        活跃子弹集合.Clear();
    }
    
    /// <summary>
    /// 清理指定技能或战斗单位释放的子弹（游戏重开时防止残留）
    /// </summary>
    public void 清理释放者子弹(character 释放者)
    {
        // A null owner returns early rather than matching every bullet with no owner.
        if (释放者 == null || 活跃子弹集合 == null) return;

        // 复制一份集合，避免回收过程中修改集合导致遍历异常
        List<GameObject> 待回收列表 = new List<GameObject>();
        
        foreach (GameObject 子弹实例 in 活跃子弹集合)
        {
            if (子弹实例 == null) continue;
            
            bool 需要回收 = false;
            
            // 检查子弹是否由该释放者产生
            子弹Base 子弹基础 = 子弹实例.GetComponent<子弹Base>();
            if (子弹基础 != null)
            {
                // A bullet matches its owner through any of three links: the direct 释放人, the
                // parent skill's 释放者, or the owning skill reference's 释放者.
                if (子弹基础.释放人 == 释放者 ||
                    (子弹基础.父技能 != null && 子弹基础.父技能.释放者 == 释放者) ||
                    (子弹基础.归属技能引用 != null && 子弹基础.归属技能引用.释放者 == 释放者))
                {
                    需要回收 = true;
                }
            }

            if (!需要回收)
            {
                // 也检查特殊子弹
                特殊子弹base 特殊子弹 = 子弹实例.GetComponent<特殊子弹base>();
                // 特殊子弹base is checked only when the 子弹Base links found no match.
                if (特殊子弹 != null && 特殊子弹.释放人 == 释放者)
                {
                    需要回收 = true;
                }
            }
            
            if (需要回收)
            {
                待回收列表.Add(子弹实例);
            }
        }
        
        // 回收收集到的子弹
        for (int i = 0; i < 待回收列表.Count; i++)
        {
            // Returns happen after the scan, since 归还子弹 mutates the set that was being enumerated.
            归还子弹(待回收列表[i]);
        }
    }
    
    /// <summary>
    /// 创建新的子弹对象池
    /// </summary>
    private void 创建子弹池(GameObject 子弹预制体)
    {
        // The property snapshot is taken before the pool exists, so 重置子弹 can restore values from
        // the first release on.
        缓存预制体属性(子弹预制体);

        子弹池条目 池条目 = new 子弹池条目();
        
        // 使用Unity ObjectPool创建对象池
        var 对象池 = new ObjectPool<GameObject>(
            createFunc: () =>
            {
                GameObject 新子弹 = Object.Instantiate(子弹预制体);
                // Copies the prefab name so instances do not carry the "(Clone)" suffix that
                // Instantiate adds.
                新子弹.name = 子弹预制体.name;
                
                // 添加池化标记组件
                子弹池标记 标记组件 = 新子弹.GetComponent<子弹池标记>();
                if (标记组件 == null)
                {
                    标记组件 = 新子弹.AddComponent<子弹池标记>();
                }
                // Binding the prefab on the marker is how 归还子弹 later finds the right pool.
                标记组件.设置原始预制体(子弹预制体);
                
                return 新子弹;
            },
            actionOnGet: (子弹) =>
            {
                // 获取时激活
                if (子弹 != null)
                {
                    子弹.SetActive(true);
                    
                    // 重置池化标记
                    子弹池标记 标记组件 = 子弹.GetComponent<子弹池标记>();
                    if (标记组件 != null)
                    {
                        // Resets the marker on every get.
                        标记组件.重置标记();
                    }
                }
            },
            actionOnRelease: (子弹) =>
            {
                // 归还时
                if (子弹 != null)
                {
                    // Order is cleanup, then deactivation, then reparenting under the cache layer
                    // without keeping world position.
                    池对象清理工具.强制清理(子弹);
                    子弹.SetActive(false);
                    if (对象池缓存层 != null)
                    {
                        子弹.transform.SetParent(对象池缓存层, false);
                    }
                    else
                    {
                        子弹.transform.SetParent(null);
                    }
                }
            },
            actionOnDestroy: (子弹) =>
            {
                // 销毁时
                if (子弹 != null)
                {
                    // Runs when a pool is cleared or when a release exceeds maxSize.
                    Object.Destroy(子弹);
                }
            },
            collectionCheck: 启用集合检查,
            defaultCapacity: 默认容量,
            maxSize: 最大容量
        );
        
        池条目.对象池 = 对象池;
        池条目.上次使用时间 = Time.unscaledTime;
        池条目.活跃数量 = 0;
        // The prefab reference is the dictionary key, so different prefabs with the same name get
        // separate pools.
        子弹池字典[子弹预制体] = 池条目;
    }

    private void 缓存预制体属性(GameObject 预制体)
    {
        // Only the first snapshot per prefab is kept. A prefab without 子弹Base gets no entry, so
        // 重置子弹 leaves those fields as they are.
        if (预制体属性缓存.ContainsKey(预制体)) return;

        子弹Base 模板子弹 = 预制体.GetComponent<子弹Base>();
        if (模板子弹 != null)
        {
            子弹属性缓存 缓存 = new 子弹属性缓存
            {
                伤害倍率 = 模板子弹.伤害倍率,
                穿透 = 模板子弹.穿透,
                子弹速度 = 模板子弹.子弹速度,
                生命周期 = 模板子弹.生命周期,
                形态 = 模板子弹.形态,
                原始缩放 = 预制体.transform.localScale
            };
            预制体属性缓存[预制体] = 缓存;
        }
    }

    private void 同步池化视觉(GameObject 子弹实例)
    {
        子弹池标记 池标记 = 子弹实例.GetComponent<子弹池标记>();
        // Visuals are on only while effects are not muted.
        bool 视觉开启 = !(设置UI.特效已屏蔽);

        // Uses the marker's cached arrays when a marker is present; otherwise it searches
        // children, including inactive ones.
        LineRenderer[] 线段缓存 = 池标记 != null ? 池标记.获取线段缓存() : 子弹实例.GetComponentsInChildren<LineRenderer>(true);
        for (int i = 0; i < 线段缓存.Length; i++)
        {
            if (线段缓存[i] == null) continue;
            线段缓存[i].enabled = 视觉开启;
        }

        TrailRenderer[] 拖尾缓存 = 池标记 != null ? 池标记.获取拖尾缓存() : 子弹实例.GetComponentsInChildren<TrailRenderer>(true);
        for (int i = 0; i < 拖尾缓存.Length; i++)
        {
            if (拖尾缓存[i] == null) continue;
            拖尾缓存[i].emitting = 视觉开启;
            if (!视觉开启)
            {
                // Clearing drops existing trail points so a muted trail leaves nothing visible.
                拖尾缓存[i].Clear();
            }
        }

        ParticleSystem[] 粒子缓存 = 池标记 != null ? 池标记.获取粒子缓存() : 子弹实例.GetComponentsInChildren<ParticleSystem>(true);
        for (int i = 0; i < 粒子缓存.Length; i++)
        {
            if (粒子缓存[i] == null) continue;
            if (视觉开启)
            {
                // Play(true) and Stop(true, ...) also act on child particle systems.
                粒子缓存[i].Play(true);
            }
            else
            {
                粒子缓存[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }
    }
    
    /// <summary>
    /// 激活从对象池获取的子弹
    /// </summary>
    private void 激活子弹(GameObject 子弹实例)
    {
        子弹池标记 池标记 = 子弹实例.GetComponent<子弹池标记>();
        GameObject 模板预制体 = 池标记 != null ? 池标记.获取原始预制体() : null;

        // 复用池对象后，根据全局特效屏蔽设置恢复视觉表现
        同步池化视觉(子弹实例);
        
        // 检查子弹类型并重置状态
        Monster 宠物 = 子弹实例.GetComponent<Monster>();
        character 单位 = 子弹实例.GetComponent<character>();
        
        // Any instance with a character component is reset to idle with behaviour disabled and no
        // target or killer.
        if (单位 != null)
        {
            重置池对象动画(子弹实例);

            // 将单位状态还原为闲置
            单位.状态 = 角色状态.闲置;
            单位.等待唤醒 = false;
            单位.允许行为 = false;
            单位.目标 = null;
            单位.凶手 = null;
            单位.findCD = 0f;
            单位.技能选择计时器 = 0f;

            // 从预制体同步序列化的技能引用与属性
            character 模板单位 = 模板预制体 != null
                ? 模板预制体.GetComponent<character>()
                : null;
            if (模板单位 != null)
            {
                // Skill references are copied from the prefab only for Monster pets; other units
                // refresh their skills below instead.
                if (宠物 != null)
                {
                    单位.普攻 = 模板单位.普攻;
                    单位.战技 = 模板单位.战技;
                    单位.终结技 = 模板单位.终结技;
                    单位.被动技能 = 模板单位.被动技能;
                }

                // Current and base stats are copied from the prefab's character component, undoing
                // changes made during the previous use.
                单位.hp = 模板单位.hp;
                单位.maxhp = 模板单位.maxhp;
                单位.mp = 模板单位.mp;
                单位.maxmp = 模板单位.maxmp;
                单位.true_hp = 模板单位.true_hp;
                单位.true_maxHP = 模板单位.true_maxHP;
                单位.true_mp = 模板单位.true_mp;
                单位.true_maxMP = 模板单位.true_maxMP;
                单位.最小物理伤害 = 模板单位.最小物理伤害;
                单位.最大物理伤害 = 模板单位.最大物理伤害;
                单位.最小魔法伤害 = 模板单位.最小魔法伤害;
                单位.最大魔法伤害 = 模板单位.最大魔法伤害;
                单位.防御 = 模板单位.防御;
                单位.true_最小物理伤害 = 模板单位.true_最小物理伤害;
                单位.true_最大物理伤害 = 模板单位.true_最大物理伤害;
                单位.true_最小魔法伤害 = 模板单位.true_最小魔法伤害;
                单位.true_最大魔法伤害 = 模板单位.true_最大魔法伤害;
                单位.true_防御 = 模板单位.true_防御;
            }

            // 非宠物单位的技能表有子对象时，刷新一次技能
            if (宠物 == null && 单位.技能表 != null && 单位.技能表.childCount > 0)
            {
                // Non-pet units whose skill table has children refresh their skills once per get.
                单位.刷新技能();
            }
        }

        if (宠物 != null)
        {
            宠物.重置宠物生存计时();
            if (模板预制体 != null)
            {
                Monster 模板宠物 = 模板预制体.GetComponent<Monster>();
                if (模板宠物 != null)
                {
                    // Pet lifetime is restored from the prefab after the survival timer is reset.
                    宠物.生存时间 = 模板宠物.生存时间;
                }
            }
        }

        // Every Buff on the instance is re-enabled through 池化激活 on each get.
        Buff[] 运行时Buff = 池标记 != null ? 池标记.获取Buff缓存() : 子弹实例.GetComponentsInChildren<Buff>(true);
        for (int i = 0; i < 运行时Buff.Length; i++)
        {
            if (运行时Buff[i] == null) continue;
            运行时Buff[i].池化激活();
        }
    }
    
    /// <summary>
    /// 重置子弹状态（用于对象池归还时）
    /// </summary>
    private void 重置子弹(GameObject 子弹实例)
    {
        // Null input is ignored.
        if (子弹实例 == null)
        {
            return;
        }

        try
        {
            池对象清理工具.强制清理(子弹实例);

            // 重置位置和旋转
            子弹实例.transform.localPosition = Vector3.zero;
            子弹实例.transform.localRotation = Quaternion.identity;
            子弹池标记 缩放标记 = 子弹实例.GetComponent<子弹池标记>();
            GameObject 模板预制体 = 缩放标记 != null ? 缩放标记.获取原始预制体() : null;
            // Scale comes from the prefab's transform, or Vector3.one when no prefab is known.
            子弹实例.transform.localScale = 模板预制体 != null
                ? 模板预制体.transform.localScale
                : Vector3.one;
            
            // 重置子弹属性
            子弹Base 子弹基础 = 子弹实例.GetComponent<子弹Base>();
            if (子弹基础 != null)
            {
                // 从预制体属性缓存回填，避免每次归还都 Instantiate+Destroy 预制体副本
                子弹池标记 池标记 = 子弹实例.GetComponent<子弹池标记>();
                if (池标记 != null && 池标记.获取原始预制体() != null)
                {
                    GameObject 预制体 = 池标记.获取原始预制体();
                    // If no snapshot exists for the prefab, the bullet keeps its current values.
                    if (预制体属性缓存.ContainsKey(预制体))
                    {
                        子弹属性缓存 缓存 = 预制体属性缓存[预制体];
                        子弹基础.伤害倍率 = 缓存.伤害倍率;
                        子弹基础.穿透 = 缓存.穿透;
                        子弹基础.子弹速度 = 缓存.子弹速度;
                        子弹基础.生命周期 = 缓存.生命周期;
                        子弹基础.形态 = 缓存.形态;
                    }
                }
                
                // 重置施放者引用
                子弹基础.释放人 = null;
                // Clearing the owner and skill links means 清理释放者子弹 cannot match pooled instances.
                子弹基础.父技能 = null;
                子弹基础.归属玩家 = null;
                子弹基础.归属技能名 = null;
                子弹基础.目标 = null;
            }

            // 重置角色状态
            character 子弹角色 = 子弹实例.GetComponent<character>();
            if (子弹角色 != null)
            {
                子弹角色.允许行为 = false;
                子弹角色.等待唤醒 = false;
                子弹角色.状态 = 角色状态.死亡; // 设置为死亡状态，防止在池中执行行为
                子弹角色.目标 = null;
                子弹角色.凶手 = null;
                // Zeroing true_hp and true_mp, together with the death state, marks pooled
                // characters as out of play.
                子弹角色.true_hp = 0;
                子弹角色.true_mp = 0;

                子弹池标记 标记 = 子弹实例.GetComponent<子弹池标记>();
                GameObject 角色模板预制体 = 标记 != null ? 标记.获取原始预制体() : null;
                if (角色模板预制体 != null)
                {
                    character 模板角色 = 角色模板预制体.GetComponent<character>();
                    if (模板角色 != null)
                    {
                        // Restores 缩放 from the prefab so a scaled character goes back into the
                        // pool at its original size.
                        子弹角色.缩放 = 模板角色.缩放;
                    }
                }
            }

            if (子弹角色 != null)
            {
                // Animator state is rebuilt on release as well as on get.
                重置池对象动画(子弹实例);
            }
                
            // 重置宠物生存时间
            Monster 宠物脚本 = 子弹实例.GetComponent<Monster>();
            if (宠物脚本 != null)
            {
                // Pets lose their owner and summoning-skill links on return.
                宠物脚本.重置宠物生存计时();
                宠物脚本.主人 = null;
                宠物脚本.召唤技能名 = string.Empty;
                宠物脚本.召唤技能引用 = null;
            }
            
            // 恢复视觉效果
            子弹池标记 池标记组件 = 子弹实例.GetComponent<子弹池标记>();
            // Line and trail renderers are turned back on regardless of the mute setting; 激活子弹
            // reapplies the mute on the next get.
            LineRenderer[] 线段缓存 = 池标记组件 != null ? 池标记组件.获取线段缓存() : 子弹实例.GetComponentsInChildren<LineRenderer>(true);
            for (int i = 0; i < 线段缓存.Length; i++)
            {
                if (线段缓存[i] == null) continue;
                线段缓存[i].enabled = true;
            }

            TrailRenderer[] 拖尾缓存 = 池标记组件 != null ? 池标记组件.获取拖尾缓存() : 子弹实例.GetComponentsInChildren<TrailRenderer>(true);
            for (int i = 0; i < 拖尾缓存.Length; i++)
            {
                if (拖尾缓存[i] == null) continue;
                拖尾缓存[i].emitting = true;
            }
        }
        catch (System.Exception 异常)
        {
            Debug.LogError($"[子弹管理器] 重置子弹状态时发生异常: {异常.Message}");
        }
    }

    /// <summary>
    /// Does nothing when there is no Animator or no controller. Otherwise it clears the two
    /// triggers, then Rebind plus Update(0) puts the animator back in its default state at once.
    /// </summary>
    private static void 重置池对象动画(GameObject 实例)
    {
        if (实例 == null)
        {
            return;
        }

        Animator 动画控制器 = 实例.GetComponent<Animator>();
        if (动画控制器 == null || 动画控制器.runtimeAnimatorController == null)
        {
            return;
        }

        动画控制器.ResetTrigger("死亡");
        动画控制器.ResetTrigger("攻击");
        动画控制器.Rebind();
        动画控制器.Update(0f);
    }

    /// <summary>
    /// Last mute value seen by Update, seeded in Awake.
    /// </summary>
    private bool 上次特效屏蔽状态;

    /// <summary>
    /// 同步特效屏蔽状态并定期清理闲置对象池
    /// </summary>
    private void Update()
    {
        bool 当前特效屏蔽状态 = 设置UI.特效已屏蔽;
        // Visuals are resynced only on the frame the mute setting flips, not every frame.
        if (当前特效屏蔽状态 != 上次特效屏蔽状态)
        {
            上次特效屏蔽状态 = 当前特效屏蔽状态;
            if (活跃子弹集合 != null)
            {
                // Iterates over a copy, and only over instances that are active in the hierarchy.
                foreach (GameObject 子弹实例 in new System.Collections.Generic.List<GameObject>(活跃子弹集合))
                {
                    if (子弹实例 != null && 子弹实例.activeInHierarchy)
                    {
                        同步池化视觉(子弹实例);
                    }
                }
            }
        }

        if (Time.unscaledTime < 下次闲置清理时间)
        {
            return;
        }

        // The next check is scheduled from now, so late frames do not trigger catch-up runs.
        下次闲置清理时间 = Time.unscaledTime + Mathf.Max(5f, 闲置对象池清理间隔);
        清理闲置对象池();
    }

    /// <summary>
    /// A pool is dropped when it has a zero active count and has been unused for the clamped idle
    /// time. Example: with 30 seconds and a last use at 100, it is cleared at the first check at or
    /// after 130. Clear destroys the pool's inactive instances; the entry and its property snapshot
    /// are then removed, so the next get rebuilds both.
    /// </summary>
    private void 清理闲置对象池()
    {
        if (子弹池字典 == null || 子弹池字典.Count == 0)
        {
            return;
        }

        List<GameObject> 待删除列表 = null;
        foreach (KeyValuePair<GameObject, 子弹池条目> 项 in 子弹池字典)
        {
            GameObject 预制体 = 项.Key;
            子弹池条目 池 = 项.Value;
            if (池 == null || 池.对象池 == null)
            {
                continue;
            }

            if (池.活跃数量 > 0)
            {
                continue;
            }

            if (Time.unscaledTime - 池.上次使用时间 < Mathf.Max(10f, 对象池闲置释放秒数))
            {
                continue;
            }

            // Keys are collected and removed after the loop, because the dictionary cannot change
            // while it is being enumerated.
            池.对象池.Clear();
            if (待删除列表 == null)
            {
                待删除列表 = new List<GameObject>();
            }
            待删除列表.Add(预制体);
        }

        if (待删除列表 == null)
        {
            return;
        }

        for (int i = 0; i < 待删除列表.Count; i++)
        {
            GameObject 预制体 = 待删除列表[i];
            子弹池字典.Remove(预制体);
            预制体属性缓存?.Remove(预制体);
        }
    }
    
    void OnDestroy()
    {
        // 清理对象池
        if (子弹池字典 != null)
        {
            foreach (var 池条目 in 子弹池字典.Values)
            {
                // Clearing each pool destroys its inactive instances; instances that are still
                // active are only dropped from the set below.
                池条目?.对象池?.Clear();
            }
            子弹池字典.Clear();
        }
        
        if (活跃子弹集合 != null)
        {
            活跃子弹集合.Clear();
        }
        预制体属性缓存?.Clear();
    }
}

/// <summary>
/// 子弹池条目
/// </summary>
[System.Serializable]
public class 子弹池条目
{
    public UnityEngine.Pool.ObjectPool<GameObject> 对象池;
    /// <summary>
    /// Unscaled time of the pool's creation or of its last get or return.
    /// </summary>
    public float 上次使用时间;
    /// <summary>
    /// Count of instances taken and not yet returned, never below zero.
    /// </summary>
    public int 活跃数量;
}

/// <summary>
/// Snapshot of a prefab's 子弹Base values, written on first pool creation and read by 重置子弹 on each
/// return.
/// </summary>
[System.Serializable]
public class 子弹属性缓存
{
    public long 伤害倍率;
    public int 穿透;
    public float 子弹速度;
    public float 生命周期;
    public 子弹Base.子弹形态 形态;
    public Vector3 原始缩放;
}
