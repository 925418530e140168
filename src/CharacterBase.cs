/*
 * Holds a character's stats, equipment slots, skills and appearance data, and answers affix
 * queries once per frame. 获取所有装备词条 collects 词条列表 from the eight slots of the character chosen by
 * 获取装备词条来源角色. 构建生效词条缓存 then keeps only the strongest copy of each unique affix and precomputes
 * per-name totals and highest entries. Every named lookup calls it first and reads those
 * dictionaries. Results are rebuilt at most once per Time.frameCount, so changes made after the
 * first call in a frame are seen from the next frame. Keyword lookups keep their own caches, which
 * 刷新包含词条查询缓存 clears on the first keyword query of each frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterBase : MonoBehaviour
{
    public string Cname;         // 名字
    public bool isboy;
    public int level;   //等级

    // === 攻击属性重构 ===
    public long 最小物理伤害;      // 最小物理伤害
    public long 最小魔法伤害;      // 最小魔法伤害
    public long 最大物理伤害;      // 最大物理伤害
    public long 最大魔法伤害;      // 最大魔法伤害
    public long 防御;      // 防御
    public float 移动速度; // 移动速度
    public float 暴击概率;     // 暴击概率
    public float 暴击伤害;     // 暴击伤害
    public float 闪避率;     // 闪避概率
    public int 品质 = 1;        // 1白 2蓝 3绿 4紫 5橙 6红（用于小队动态配色）

    // 元素掌握
    public long 火焰掌握;     // 火属性掌握
    public long 冰霜掌握;     // 冰属性掌握
    public long 雷电掌握;     // 雷属性掌握
    public long 神圣掌握;     // 神圣属性掌握
    public long 黑暗掌握;     // 黑暗属性掌握
    public long 毒掌握;       // 毒掌握
    public long 宠物掌握;     // 宠物/召唤掌握

    public long 反弹伤害;   // 反伤
    public long 吸血;  // 吸血

    // 生命与魔法
    public long hp;        // 生命值
    public long maxhp;        // 最大生命值
    public long mp;        // 魔法值
    public long maxmp;        // 最大魔法值

    // 经验
    public long exp;          // 当前经验
    public long maxexp;       // 升级所需经验

    /// <summary>成长</summary>
    public float 成长;  // 刷怪成长系数，用于计算怪物属性

    public long hp回复;     // 生命恢复
    public long mp回复;     // 魔法恢复

    //装备槽
    public EquipBase 头盔;     // 头盔
    public EquipBase 手套;     // 手套
    public EquipBase 衣服;     // 衣服
    public EquipBase 裤子;     // 裤子
    public EquipBase 鞋子;     // 鞋子
    public EquipBase 武器;     // 武器
    public EquipBase 副手;     // 副手
    public EquipBase 饰品;     // 饰品

    // 技能
    public SkillBase 普攻;
    public SkillBase 战技;
    public SkillBase 终结技;

    // 被动技能
    public 被动技能 被动技能;

    /// <summary>
    /// _词条缓存 holds the raw affixes from all slots, and _生效词条缓存 holds the deduplicated result
    /// returned to callers. Both frame fields start at -1, which Time.frameCount never equals, so
    /// the first call always rebuilds.
    /// </summary>
    private readonly List<词条base> _词条缓存 = new List<词条base>();
    private int _词条缓存帧 = -1;
    private readonly List<词条base> _生效词条缓存 = new List<词条base>();
    private int _生效词条缓存帧 = -1;
    /// <summary>
    /// Per-name tables filled by 构建生效词条缓存 from the effective list; keys are 词条名称 compared exactly.
    /// </summary>
    private readonly Dictionary<string, 词条base> _唯一词条缓存 = new Dictionary<string, 词条base>();
    private readonly Dictionary<string, float> _唯一词条数值缓存 = new Dictionary<string, float>();
    private readonly Dictionary<string, 词条base> _词条最高值缓存 = new Dictionary<string, 词条base>();
    private readonly Dictionary<string, float> _词条总比例缓存 = new Dictionary<string, float>();
    private readonly Dictionary<string, float> _词条正比例缓存 = new Dictionary<string, float>();
    /// <summary>
    /// Per-keyword answers, reset each frame by 刷新包含词条查询缓存. 已缓存关键词 records keywords already
    /// searched, so a search that found nothing is not repeated within the frame.
    /// </summary>
    private readonly Dictionary<string, bool> _包含词条存在缓存 = new Dictionary<string, bool>();
    private readonly Dictionary<string, 词条base> _包含词条最高值缓存 = new Dictionary<string, 词条base>();
    private readonly HashSet<string> _包含词条最高值已缓存关键词 = new HashSet<string>();
    private int _包含词条查询缓存帧 = -1;

    // 角色职业
    public character.职业 角色职业 = character.职业.刺客;
    
    // 已保留职业（保留该职业专属的立绘等资源，如转生后保留剑士立绘）
    public bool 已保留职业;
    public int 转生次数;
    public int 立绘索引 = 0;
    public character.职业 立绘职业 = character.职业.刺客;
    public bool 立绘职业已设置 = false;
    
    // 皮肤相关：记录当前使用的皮肤（用于复制时继承正确的皮肤）
    public string 当前皮肤ID = "";
    public string 当前皮肤资源路径 = "";
    public bool 使用独立皮肤预制体 = false;
    
    // 幻化相关：记录当前使用的幻化外观（仅视觉，不影响属性）
    public string 当前幻化ID = "";
    public string 当前幻化资源路径 = "";
    public bool 使用幻化 = false;

    // 角色ID
    public int 角色ID;
    
    // 冷却缩减
    public float 冷却缩减 = 1f;

    /// <summary>
    /// Resets level, damage, defence, resources, growth, regen and 冷却缩减 to fixed baseline values,
    /// with hp and mp full. Fields not assigned here, such as 火焰掌握 through 黑暗掌握, 品质, equipment and
    /// skills, keep their current values. Being virtual, it may be overridden by subclasses.
    /// </summary>
    public virtual void 初始化属性()
    {
        // 最基础的属性初始化，确保不会有初始属性
        level = 1; // 设置最低等级
        最小物理伤害 = 25;
        最小魔法伤害 = 20;
        最大物理伤害 = 35;
        最大魔法伤害 = 30;
        防御 = 15;
        移动速度 = 5f;
        暴击概率 = 0.05f;
        暴击伤害 = 0.5f;
        闪避率 = 0.1f;
        毒掌握 = 0;
        宠物掌握 = 0;
        反弹伤害 = 0;
        吸血 = 0;
        maxhp = 100;
        hp = maxhp;
        maxmp = 50;
        mp = maxmp;
        exp = 0;
        maxexp = 100;
        成长 = 1;
        hp回复 = 1;
        mp回复 = 1;
        冷却缩减 = 1f;
    }

    /// <summary>
    /// 获取角色同时装备的所有词条。
    /// </summary>
    public List<词条base> 获取所有装备词条()
    {
        // Only _生效词条缓存帧 decides a cache hit, so a second call in the same frame returns without
        // rereading equipment. The returned list is the internal instance, which is cleared and
        // refilled on the next rebuild.
        int frame = Time.frameCount;
        if (_生效词条缓存帧 == frame)
        {
            return _生效词条缓存;
        }

        _词条缓存帧 = frame;
        _词条缓存.Clear();

        character 词条来源角色 = 获取装备词条来源角色();
        // With no source (this is not a character), every derived cache is emptied, so all lookups
        // this frame return null, 0 or false.
        if (词条来源角色 == null)
        {
            _生效词条缓存.Clear();
            _唯一词条缓存.Clear();
            _唯一词条数值缓存.Clear();
            _词条最高值缓存.Clear();
            _词条总比例缓存.Clear();
            _词条正比例缓存.Clear();
            _包含词条存在缓存.Clear();
            _包含词条最高值缓存.Clear();
            _包含词条最高值已缓存关键词.Clear();
            _生效词条缓存帧 = frame;
            return _生效词条缓存;
        }

        // Null slots and null 词条列表 are skipped. The order 头盔 through 饰品 decides which unique affix
        // wins when values are equal.
        if (词条来源角色.头盔 != null && 词条来源角色.头盔.词条列表 != null)
            _词条缓存.AddRange(词条来源角色.头盔.词条列表);
        if (词条来源角色.手套 != null && 词条来源角色.手套.词条列表 != null)
            _词条缓存.AddRange(词条来源角色.手套.词条列表);
        if (词条来源角色.衣服 != null && 词条来源角色.衣服.词条列表 != null)
            _词条缓存.AddRange(词条来源角色.衣服.词条列表);
        if (词条来源角色.裤子 != null && 词条来源角色.裤子.词条列表 != null)
            _词条缓存.AddRange(词条来源角色.裤子.词条列表);
        if (词条来源角色.鞋子 != null && 词条来源角色.鞋子.词条列表 != null)
            _词条缓存.AddRange(词条来源角色.鞋子.词条列表);
        if (词条来源角色.武器 != null && 词条来源角色.武器.词条列表 != null)
            _词条缓存.AddRange(词条来源角色.武器.词条列表);
        if (词条来源角色.副手 != null && 词条来源角色.副手.词条列表 != null)
            _词条缓存.AddRange(词条来源角色.副手.词条列表);
        if (词条来源角色.饰品 != null && 词条来源角色.饰品.词条列表 != null)
            _词条缓存.AddRange(词条来源角色.饰品.词条列表);

        构建生效词条缓存();
        _生效词条缓存帧 = frame;
        return _生效词条缓存;
    }

    /// <summary>
    /// 唯一词条在当前角色上只保留生效条目：先记录已拥有词条，再比较当前词条数值大小；只有更大时替换。
    /// 判断依据采用词条自身的绝对数值与属性增伤百分比，不区分正负。
    /// </summary>
    private void 构建生效词条缓存()
    {
        _生效词条缓存.Clear();
        _唯一词条缓存.Clear();
        _唯一词条数值缓存.Clear();
        _词条最高值缓存.Clear();
        _词条总比例缓存.Clear();
        _词条正比例缓存.Clear();

        // Non-unique affixes go straight to the result. Unique ones with an empty name are
        // dropped. Otherwise each name keeps the entry with the largest 获取唯一比较值, replaced only on
        // a strictly greater value, so on a tie the earlier slot wins.
        for (int i = 0; i < _词条缓存.Count; i++)
        {
            词条base 词条 = _词条缓存[i];
            if (词条 == null)
            {
                continue;
            }

            if (!是唯一生效词条(词条))
            {
                _生效词条缓存.Add(词条);
                continue;
            }

            string 名称 = 词条.词条名称;
            if (string.IsNullOrEmpty(名称))
            {
                continue;
            }

            float 当前数值 = 获取唯一比较值(词条);
            if (!_唯一词条缓存.TryGetValue(名称, out _))
            {
                _唯一词条缓存.Add(名称, 词条);
                _唯一词条数值缓存.Add(名称, 当前数值);
                continue;
            }

            // Reached only if the two unique dictionaries are out of step; the new entry then
            // takes over the name.
            if (!_唯一词条数值缓存.TryGetValue(名称, out float 已有数值))
            {
                _唯一词条缓存[名称] = 词条;
                _唯一词条数值缓存[名称] = 当前数值;
                continue;
            }

            if (当前数值 > 已有数值)
            {
                _唯一词条缓存[名称] = 词条;
                _唯一词条数值缓存[名称] = 当前数值;
            }
        }

        // Surviving unique affixes are appended after all non-unique ones.
        foreach (var kv in _唯一词条缓存)
        {
            if (kv.Value != null)
            {
                _生效词条缓存.Add(kv.Value);
            }
        }

        // Example: two effective entries named X with 属性增伤百分比 0.2 and -0.05 give a total of 0.15
        // and a positive total of 0.2. The highest entry is the 0.2 one, and equal values keep the
        // first seen.
        for (int i = 0; i < _生效词条缓存.Count; i++)
        {
            词条base 词条 = _生效词条缓存[i];
            if (词条 == null || string.IsNullOrEmpty(词条.词条名称))
            {
                continue;
            }

            string 名称 = 词条.词条名称;
            float 增伤 = 词条.属性增伤百分比;

            if (_词条总比例缓存.TryGetValue(名称, out float 总比例))
            {
                _词条总比例缓存[名称] = 总比例 + 增伤;
            }
            else
            {
                _词条总比例缓存.Add(名称, 增伤);
            }

            if (增伤 > 0f)
            {
                if (_词条正比例缓存.TryGetValue(名称, out float 正比例))
                {
                    _词条正比例缓存[名称] = 正比例 + 增伤;
                }
                else
                {
                    _词条正比例缓存.Add(名称, 增伤);
                }
            }

            if (_词条最高值缓存.TryGetValue(名称, out 词条base 最高词条))
            {
                if (最高词条 == null || 增伤 > 最高词条.属性增伤百分比)
                {
                    _词条最高值缓存[名称] = 词条;
                }
            }
            else
            {
                _词条最高值缓存.Add(名称, 词条);
            }
        }
    }

    /// <summary>
    /// Keyed on Time.frameCount separately from the affix cache, so keyword answers are cleared at
    /// most once per frame.
    /// </summary>
    private void 刷新包含词条查询缓存()
    {
        int frame = Time.frameCount;
        if (_包含词条查询缓存帧 == frame)
        {
            return;
        }

        _包含词条查询缓存帧 = frame;
        _包含词条存在缓存.Clear();
        _包含词条最高值缓存.Clear();
        _包含词条最高值已缓存关键词.Clear();
    }

    private static bool 是唯一生效词条(词条base 词条)
    {
        return 词条 != null && EquipBase.是唯一词条名称(词条.词条名称);
    }

    /// <summary>
    /// Returns the largest absolute value among five fields, floored at 0. Example: 属性增伤百分比 -0.3,
    /// 吸血衰减率 0.1 and the rest 0 gives 0.3, so a large negative value outranks a small positive one.
    /// </summary>
    private static float 获取唯一比较值(词条base 词条)
    {
        if (词条 == null)
        {
            return 0f;
        }

        return Mathf.Max(
            Mathf.Max(
                Mathf.Max(
                    Mathf.Max(
                        Mathf.Max(0f, Mathf.Abs(词条.属性增伤百分比)),
                        Mathf.Abs(词条.吸血衰减率)),
                    Mathf.Abs(词条.自定义浮点一)),
                Mathf.Abs(词条.自定义浮点二)),
            Mathf.Abs(词条.额外获得数量));
    }

    /// <summary>
    /// 获取“词条装备来源角色”。
    /// 规则：
    /// - 玩家角色：自身装备
    /// - 宠物角色：优先主人玩家装备；若无主人则回退宠物自身装备（兼容离线状态）
    /// </summary>
    public character 获取装备词条来源角色()
    {
        // Returns null when this component is not a character. A pet with a Monster component
        // whose 主人 is set uses the owner's equipment; other pets and all other types use their
        // own.
        character 自身角色 = this as character;
        if (自身角色 == null)
        {
            return null;
        }

        if (自身角色.类型 == character.角色类型.宠物)
        {
            Monster 宠物 = 自身角色.GetComponent<Monster>();
            if (宠物 != null && 宠物.主人 != null)
            {
                return 宠物.主人;
            }
        }

        return 自身角色;
    }

    /// <summary>
    /// 查找指定名称的最高数值词条
    /// </summary>
    public 词条base 获取最高数值词条(string 词条名称)
    {
        if (string.IsNullOrEmpty(词条名称)) return null;

        // Called for its side effect of refreshing the per-name tables; the name must match 词条名称
        // exactly.
        获取所有装备词条();
        if (_词条最高值缓存.TryGetValue(词条名称, out 词条base 词条))
        {
            return 词条;
        }

        return null;
    }

    /// <summary>
    /// 获取指定词条的属性增伤总比例（用于动态倍数加成）
    /// </summary>
    /// <param name="词条名称">词条名称</param>
    /// <param name="仅统计正值">true仅统计正比例总和，false统计总比例(含负值)</param>
    public float 获取词条总属性增伤比例(string 词条名称, bool 仅统计正值 = true)
    {
        if (string.IsNullOrEmpty(词条名称)) return 0;

        获取所有装备词条();
        // Unknown names return 0. So does a name whose entries are all zero or negative when only
        // positives are counted, since the positive table never receives it.
        Dictionary<string, float> 字典 = 仅统计正值 ? _词条正比例缓存 : _词条总比例缓存;
        if (!字典.TryGetValue(词条名称, out float 总比例))
        {
            return 0;
        }
        return 总比例;
    }

    /// <summary>
    /// 检查是否拥有指定词条
    /// </summary>
    public bool 拥有词条(string 词条名称)
    {
        return 获取最高数值词条(词条名称) != null;
    }

    /// <summary>
    /// 获取角色当前生效词条（已做唯一词条按最高数值去重）
    /// </summary>
    public List<词条base> 获取当前生效词条()
    {
        return 获取所有装备词条();
    }

    /// <summary>
    /// 检查当前生效词条中是否存在“词条名包含指定关键词”的词条
    /// </summary>
    public bool 拥有包含词条(string 关键词)
    {
        // The keyword test is string.Contains, which is ordinal and case-sensitive. The true or
        // false answer is cached for the rest of the frame, and 获取最高数值包含词条 may also write this
        // entry.
        if (string.IsNullOrEmpty(关键词)) return false;

        刷新包含词条查询缓存();
        if (_包含词条存在缓存.TryGetValue(关键词, out bool 已缓存))
        {
            return 已缓存;
        }

        List<词条base> 词条列表 = 获取当前生效词条();
        bool 存在 = false;
        for (int i = 0; i < 词条列表.Count; i++)
        {
            词条base 词条 = 词条列表[i];
            if (词条 == null || string.IsNullOrEmpty(词条.词条名称)) continue;
            if (词条.词条名称.Contains(关键词))
            {
                存在 = true;
                break;
            }
        }
        _包含词条存在缓存[关键词] = 存在;
        return 存在;
    }

    /// <summary>
    /// 在“词条名包含关键词”的当前生效词条中，获取数值最高的一条
    /// </summary>
    public 词条base 获取最高数值包含词条(string 关键词)
    {
        if (string.IsNullOrEmpty(关键词)) return null;

        刷新包含词条查询缓存();
        if (_包含词条最高值已缓存关键词.Contains(关键词))
        {
            if (_包含词条最高值缓存.TryGetValue(关键词, out 词条base 缓存词条))
            {
                return 缓存词条;
            }
            return null;
        }

        List<词条base> 词条列表 = 获取当前生效词条();
        词条base 最高词条 = null;
        // Starting from float.MinValue lets a matching entry with a negative value still be
        // chosen. Only a strictly greater value replaces it, so ties keep the first match. Unlike
        // unique deduplication, this ranks by signed 属性增伤百分比 only.
        float 最高值 = float.MinValue;
        for (int i = 0; i < 词条列表.Count; i++)
        {
            词条base 词条 = 词条列表[i];
            if (词条 == null || string.IsNullOrEmpty(词条.词条名称)) continue;
            if (!词条.词条名称.Contains(关键词)) continue;

            if (词条.属性增伤百分比 > 最高值)
            {
                最高值 = 词条.属性增伤百分比;
                最高词条 = 词条;
            }
        }

        // The keyword is marked as searched even when nothing matched, so a null result is also
        // served from cache. The existence cache is filled as a by-product.
        _包含词条最高值已缓存关键词.Add(关键词);
        if (最高词条 != null)
        {
            _包含词条最高值缓存[关键词] = 最高词条;
        }
        else
        {
            _包含词条最高值缓存.Remove(关键词);
        }
        _包含词条存在缓存[关键词] = 最高词条 != null;
        return 最高词条;
    }

    /// <summary>
    /// 遍历当前生效词条（已去重），用于词条羁绊统计
    /// </summary>
    public void 遍历生效词条(System.Action<词条base> 回调)
    {
        // A null callback is ignored. The entries passed in are never null, because null affixes
        // are dropped while the list is built.
        if (回调 == null) return;
        var 词条列表 = 获取当前生效词条();
        for (int i = 0; i < 词条列表.Count; i++)
        {
            回调(词条列表[i]);
        }
    }

}
