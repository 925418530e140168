/*
 * This part of character declares its nested enums and a large set of static and per-instance
 * fields: shared caches, sentinel timestamps and cooldown stamps. It also looks up entries by name
 * across equipped items. 获取饰品词条 and 获取副手词条 call 刷新装备专属词条缓存 before reading their per-name
 * dictionaries, then scan item entry lists through 查找装备词条. Both record hits and misses. The file
 * also rolls extra gold and diamond drops on a kill, scales direct health damage, and rations
 * control time for BOSS characters inside a rolling window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Steamworks;

public partial class character : CharacterBase
{
    public enum 角色类型
    {
        玩家,
        宠物,
        怪物,
        BOSS
    }
    public enum 属性
    {
        生命,
        魔法,
        防御,
        闪避,
        暴击率,
        物理攻击,
        魔法攻击,
        暴击伤害,
        宠物掌握,
        火焰掌握,
        冰霜掌握,
        雷电掌握,
        神圣掌握,
        黑暗掌握,
        毒掌握,
    }
    /// <summary>
    /// The explicit values 0, 6, 9, 15 and 21 start each group, and the members after them count
    /// up, so 死灵法师 is 5 and 神眷者 is 23. A member added inside a group without renumbering takes the
    /// same value as the next group's first member.
    /// </summary>
    public enum 职业
    {
        刺客 = 0,
        忍者,
        暗影猎手,
        守墓人,
        死亡骑士,
        死灵法师,

        弓箭手 = 6,
        猎人,
        精灵游侠,

        战士 = 9,
        狂战士,
        骑士,
        武僧,
        剑宗,
        气宗,

        法师 = 15,
        冰法师,
        雷法师,
        炼金术士,
        发明家,
        火焰术士,

        牧师 = 21,
        主教,
        神眷者
    }
    public enum 职业类型
    {
        法师型,
        力量型,
        敏捷型,
        综合型
    }
    //敌人种族
    public enum 角色种族
    {
        人类,
        兽人,
        精灵,
        亡灵,
        野兽,
        魔法生物,
        外神,
        机械

    }

    /// <summary>
    /// These statics are shared by every character instance. Timestamps start at -1f and layer
    /// caches at int.MinValue, meaning nothing has been computed yet.
    /// </summary>
    private static readonly List<character> _随机队友缓存列表 = new List<character>(8);
    private static readonly List<character> _经验结算角色缓存 = new List<character>(8);
    private static float _强力嘲讽缓存时间戳 = -1f;
    private static character _强力嘲讽缓存角色 = null;
    private static bool _强力嘲讽缓存是否多人冲突 = false;
    private static float _魅魔幻化检测时间戳 = -1f;
    private static bool _魅魔幻化检测结果 = false;
    private static float _嘲讽职业存活检测时间戳 = -1f;
    private static bool _嘲讽职业存活检测结果 = false;
    private static int _玩家层级缓存 = int.MinValue;
    private static int _怪物层级缓存 = int.MinValue;
    /// <summary>
    /// A null or empty name returns null before the cache is touched. Otherwise the slots are
    /// searched in a fixed order: 饰品, 头盔, 衣服, 裤子, 手套, 鞋子, 武器, then 副手. The first entry whose name
    /// matches wins, even if a later slot has one with the same name.
    /// </summary>
    public 词条base 获取饰品词条(string 饰品名称)
    {
        if (string.IsNullOrEmpty(饰品名称))
        {
            return null;
        }

        刷新装备专属词条缓存();
        if (_饰品词条查询缓存.TryGetValue(饰品名称, out 词条base 命中词条))
        {
            return 命中词条;
        }

        // 饰品 needs no null check here because 查找装备词条 returns null for a null item.
        词条base 查找结果 = 查找装备词条(饰品, 饰品名称);
        if (查找结果 != null)
        {
            _饰品词条查询缓存[饰品名称] = 查找结果;
            return 查找结果;
        }

        if (头盔 != null)
        {
            查找结果 = 查找装备词条(头盔, 饰品名称);
            if (查找结果 != null)
            {
                _饰品词条查询缓存[饰品名称] = 查找结果;
                return 查找结果;
            }
        }

        if (衣服 != null)
        {
            查找结果 = 查找装备词条(衣服, 饰品名称);
            if (查找结果 != null)
            {
                _饰品词条查询缓存[饰品名称] = 查找结果;
                return 查找结果;
            }
        }

        if (裤子 != null)
        {
            查找结果 = 查找装备词条(裤子, 饰品名称);
            if (查找结果 != null)
            {
                _饰品词条查询缓存[饰品名称] = 查找结果;
                return 查找结果;
            }
        }

        if (手套 != null)
        {
            查找结果 = 查找装备词条(手套, 饰品名称);
            if (查找结果 != null)
            {
                _饰品词条查询缓存[饰品名称] = 查找结果;
                return 查找结果;
            }
        }

        if (鞋子 != null)
        {
            查找结果 = 查找装备词条(鞋子, 饰品名称);
            if (查找结果 != null)
            {
                _饰品词条查询缓存[饰品名称] = 查找结果;
                return 查找结果;
            }
        }

        if (武器 != null)
        {
            查找结果 = 查找装备词条(武器, 饰品名称);
            if (查找结果 != null)
            {
                _饰品词条查询缓存[饰品名称] = 查找结果;
                return 查找结果;
            }
        }

        if (副手 != null)
        {
            查找结果 = 查找装备词条(副手, 饰品名称);
            if (查找结果 != null)
            {
                _饰品词条查询缓存[饰品名称] = 查找结果;
                return 查找结果;
            }
        }

        // A miss is stored as null, and TryGetValue then reports it as found. Repeated lookups of
        // an absent name return null from the dictionary without scanning the slots again.
        _饰品词条查询缓存[饰品名称] = null;
        return null;
    }

    /// <summary>
    /// This is a linear scan using string equality. Null entries are skipped, and the first match
    /// in list order is returned.
    /// </summary>
    private static 词条base 查找装备词条(EquipBase 装备, string 词条名)
    {
        if (装备 == null)
        {
            return null;
        }

        var 列表 = 装备.词条列表;
        if (列表 == null)
        {
            return null;
        }

        for (int 索引 = 0; 索引 < 列表.Count; 索引++)
        {
            var 候选 = 列表[索引];
            if (候选 != null && 候选.词条名称 == 词条名)
            {
                return 候选;
            }
        }

        return null;
    }

    /// <summary>
    /// Only the 副手 slot is searched. With no 副手 it returns null before reading the cache. A null
    /// entry list also returns null, but that result is not recorded.
    /// </summary>
    public 词条base 获取副手词条(string 副手名称)
    {
        if (副手 == null)
        {
            return null;
        }

        刷新装备专属词条缓存();
        if (_副手词条查询缓存.TryGetValue(副手名称, out 词条base 命中词条))
        {
            return 命中词条;
        }

        var 词条列表 = 副手.词条列表;
        if (词条列表 == null)
        {
            return null;
        }

        foreach (var 候选 in 词条列表)
        {
            if (候选 != null && 候选.词条名称 == 副手名称)
            {
                _副手词条查询缓存[副手名称] = 候选;
                return 候选;
            }
        }

        _副手词条查询缓存[副手名称] = null;
        return null;
    }

    /// <summary>
    /// 尝试触发击杀怪物后的额外货币掉落
    /// 词条_金币磁铁 / 词条_钻石探测击杀时尝试触发
    /// </summary>
    private static void 尝试触发击杀额外货币(character 凶手, Vector3 掉落位置)
    {
        if (凶手 == null || GamePlay.Instance == null) return;

        // 金币磁铁
        词条base 金币磁铁 = 凶手.获取最高数值词条("词条_金币磁铁");
        // The chance is 属性增伤百分比 clamped to 0..1. For example, 0.25 fires on about a quarter of
        // kills, and 1 or more fires on nearly every kill. Gold and diamonds are rolled
        // independently, so one kill can drop both.
        if (金币磁铁 != null && UnityEngine.Random.value < Mathf.Clamp01(金币磁铁.属性增伤百分比))
        {
            int 数量 = 获取额外掉落数量(金币磁铁);
            货币对象池辅助.掉落金币(数量, 掉落位置, GamePlay.Instance);
        }

        // 钻石探测
        词条base 钻石探测 = 凶手.获取最高数值词条("词条_钻石探测");
        if (钻石探测 != null && UnityEngine.Random.value < Mathf.Clamp01(钻石探测.属性增伤百分比))
        {
            int 数量 = 获取额外掉落数量(钻石探测);
            货币对象池辅助.掉落钻石(数量, 掉落位置, GamePlay.Instance);
        }
    }

    /// <summary>
    /// The amount is 额外获得数量 when it is positive; otherwise it is 自定义浮点一 rounded. For example, 0
    /// with 2.6 gives 3, and 0 with -4 gives 1. A null entry or any result below 1 becomes 1.
    /// </summary>
    private static int 获取额外掉落数量(词条base 词条)
    {
        if (词条 == null)
        {
            return 1;
        }

        int 数量 = 词条.额外获得数量;
        if (数量 <= 0)
        {
            数量 = Mathf.Max(1, Mathf.RoundToInt(词条.自定义浮点一));
        }

        return Mathf.Max(1, 数量);
    }

    public static long 计算直接扣除生命实际伤害(character 目标, long 原始伤害)
    {
        if (原始伤害 <= 0L)
        {
            return 0L;
        }

        // 先统一折算 17%，再做大数伤害精度压缩。
        long 处理后伤害 = System.Math.Max(1L, 安全四舍五入到Long(原始伤害 * 0.83f));
        // Whatever 压缩大数伤害精度 returns for this target, positive input never yields less than 1.
        return System.Math.Max(1L, 压缩大数伤害精度(处理后伤害, 目标));
    }

    /// <summary>
    /// BOSS 控制技能统一分摊 5s 上限。返回实际可使用的秒数（<= 请求秒数）。
    /// 同一窗口内所有 BOSS 技能累计后超过 5s 时，新发动的 BOSS 技能会按剩余额度截断。
    /// </summary>
    public float 尝试分配控制时间(float 请求秒数)
    {
        // Non-BOSS callers and requests of zero or less get the request back unchanged, without
        // touching the window.
        if (类型 != 角色类型.BOSS || 请求秒数 <= 0) return 请求秒数;
        float now = Time.time;
        // 超过 10s 视为新窗口
        if (now > _控制窗口起始时间 + 10f)
        {
            _控制窗口起始时间 = now;
            _控制窗口已用时间 = 0f;
        }
        float 剩余 = 5f - _控制窗口已用时间;
        if (剩余 <= 0f) return 0f;
        float 实际 = Mathf.Min(请求秒数, 剩余);
        _控制窗口已用时间 += 实际;
        return 实际;
    }
    //动画模式
    public enum 动画模式
    {
        原生,
        SPUM,
    }

    public 角色状态 状态 = 角色状态.闲置;
    public 动画模式 模式 = 动画模式.SPUM;
    //状态->index
    public Dictionary<PlayerState, int> IndexPair = new Dictionary<PlayerState, int>();
    /// <summary>
    /// These dictionaries are keyed by renderer or by an int, and they hold colours and materials
    /// to put back after a tint or hit effect.
    /// </summary>
    private readonly Dictionary<SpriteRenderer, Color> _精灵原始颜色缓存 = new Dictionary<SpriteRenderer, Color>();
    private readonly Dictionary<int, Material> _受击前材质 = new Dictionary<int, Material>();
    private readonly List<SpriteRenderer> _变色精灵缓存 = new List<SpriteRenderer>(16);
    /// <summary>
    /// The values -1 and -9999 mark the 死亡之握 count as not yet looked up.
    /// </summary>
    private int _死亡之握缓存技能数量 = -1;
    private int _死亡之握缓存查找帧 = -9999;
    private float _强制位移锁定结束时间 = -1f;
    /// <summary>
    /// This maps each SPUM transform to the local pose captured by SPUM初始姿势.
    /// </summary>
    private readonly Dictionary<Transform, SPUM初始姿势> _spum初始姿势缓存 =
        new Dictionary<Transform, SPUM初始姿势>();

    public List<属性> 核心属性 = new List<属性>();
    private float 敌人Buff免疫结束时间 = -1f;
    [System.NonSerialized]
    public float 读档后保持满状态到 = -1f;
    /// <summary>闲逛方向属性：控制角色无目标时的左右仿徨方向</summary>
    private bool 闲逛朝向左 = true;
    public float findtime = 3;  //对玩家追踪目标
    public float 计时器 = 1;  //对怪物追踪目标


    public float 缩放 = 1;
    private float _存活目标缓存时间戳 = -1f;
    private float _分离缓存时间戳 = -1f;
    private int _分离缓存层子数 = -1;
    private Vector2 _分离缓存排斥力 = Vector2.zero;
    private float _魔术师下次触发时间 = -1f;

    public bool 朝向右 = true;
    public Vector3 锚点偏移 = new Vector3(0, 0, 0);

    /// <summary>
    /// These stamps start at -999f, far earlier than any Time.time reading in a session.
    /// </summary>
    [HideInInspector]
    public float 龟壳上次生效时间 = -999f;

    [HideInInspector]
    public float 末日审判上次触发时间 = -999f;

    [HideInInspector]
    public float 命运之刃刷新时间 = -999f;  // 词条_命运之刃上次刷新时间
    [HideInInspector]
    public float 灵魂收割刷新时间 = -999f;  // 词条_灵魂收割上次刷新时间
    [HideInInspector]
    public float 命运齿轮刷新时间 = -999f;  // 词条_命运齿轮上次刷新时间
    [HideInInspector]
    public int 连击大师目标ID = -1;  // 词条_连击大师上次命中的目标实例ID
    [HideInInspector]
    public float 连击大师上次命中时间 = -999f;  // 词条_连击大师上次命中时间
    [HideInInspector]
    public float 急救本能上次触发时间 = -999f;
    [HideInInspector]
    public float 不屈意志上次触发时间 = -999f;
    [HideInInspector]
    public float 净化之光上次触发时间 = -999f;
    [HideInInspector]
    public float 末日倒计时上次叠层时间 = -999f;
    [HideInInspector]
    public float 时间裂缝上次触发时间 = -999f;
    [HideInInspector]
    public float 应急护盾上次触发时间 = -999f;
    [HideInInspector]
    public float 死灵铠甲上次触发时间 = -999f;
    [HideInInspector]
    public float 灵魂虹吸上次触发时间 = -999f;
    [HideInInspector]
    public float 灵魂收集上次触发时间 = -999f;
    [HideInInspector]
    public float 披萨上次生成时间 = -999f;
    [HideInInspector]
    public float 伪人上次偷取时间 = -999f;  // 愚者词条_伪人的「偷取」CD 间戳（每只敌人独立）

    /// <summary>
    /// 愚者「降智」结束时间。
    /// </summary>
    [HideInInspector]
    public float 愚者降智结束时间 = -1f;

    /// <summary>
    /// 天赋系统：当前已装备的天赋列表
    /// </summary>
    public List<int> 天赋 = new List<int>();

    /// <summary>
    /// 技能等级上限，默认 10。
    /// </summary>
    public int 技能等级上限 = 10;

    /// <summary>
    /// 本场战斗已触发过的主角/传奇 BOSS 控制标识。
    /// </summary>
    [System.NonSerialized]
    private readonly HashSet<string> 传奇BOSS已生效控制标识 = new HashSet<string>();

    private float _小丑烟花上次触发时间 = -999f;
    /// <summary>
    /// 可复用的天赋列表缓冲区，避免每次添加天赋时 new List
    /// </summary>
    private List<int> 天赋_AddRange缓冲 = new List<int>();
    private float _跳跃开始时间 = -1f;
    /// <summary>
    /// -1 means the entry caches have not been tied to any frame yet.
    /// </summary>
    private int _装备专属词条缓存帧 = -1;
    /// <summary>
    /// Values here can be null, which records a name that matched no entry.
    /// </summary>
    private readonly Dictionary<string, 词条base> _饰品词条查询缓存 = new Dictionary<string, 词条base>();
    private readonly Dictionary<string, 词条base> _副手词条查询缓存 = new Dictionary<string, 词条base>();

    /// <summary>
    /// 治疗术特效对象池：PlayOneShot 循环中避免每次实例化+销毁
    /// 静态池，所有治疗术动画共享
    /// </summary>
    private static readonly Stack<GameObject> _治疗术特效池 = new Stack<GameObject>(12);

    /// <summary>
    /// 奉献词条：全局标志，多角色同时死亡时排队转移
    /// </summary>
    private static bool _正在处理奉献转移 = false;
    // 天赋诊断：记录已打印过的缺失 NO，避免刷屏
    private static HashSet<int> _天赋诊断已记录 = new HashSet<int>();

    /// <summary>
    /// The constructor copies localPosition, localRotation and localScale at the moment it is
    /// called. As a struct, the pose is stored by value in the dictionary, so later changes to the
    /// transform do not alter it.
    /// </summary>
    private struct SPUM初始姿势
    {
        public Vector3 位置;
        public Quaternion 旋转;
        public Vector3 缩放;

        public SPUM初始姿势(Transform 节点)
        {
            位置 = 节点.localPosition;
            旋转 = 节点.localRotation;
            缩放 = 节点.localScale;
        }
    }

    public enum 角色颜色
    {
        受击,
        中毒,
        燃烧,
        冰冻,
        普通
    }

    public enum 队伍
    {
        玩家,
        怪物,
        NPC
    }
}
