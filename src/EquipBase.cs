/*
 * EquipBase adds the runtime side of a piece of equipment to EquipData. It records the base stats
 * once, on Awake or first use, so pooled instances can be put back to that baseline. It keeps 词条列表
 * in step with a single child container of affix components. It adds the stats of up to seven
 * socketed materials into the 镶嵌_ fields, and builds localized names and affix text by trying
 * chains of I2 Localization keys until one resolves. The socket totals are recomputed only when
 * flagged dirty and at most once per 最小更新间隔 seconds. 清空对象池运行态 uses all of these when an instance
 * is reset for reuse.
 */
using System;
using UnityEngine;
using I2.Loc;

public partial class EquipBase : EquipData
{
    /// <summary>
    /// Set once the snapshot below has been taken; whatever the stat fields hold at that moment
    /// becomes the baseline that restore and the inherent-stat check read.
    /// </summary>
    private bool _已缓存基础属性快照;
    private 基础属性快照 _基础属性快照;

    /// <summary>
    /// A zero-width space, so it does not show when the text is rendered.
    /// </summary>
    public const char 固有属性标记 = '\u200B';
    private static readonly System.Collections.Generic.HashSet<string> 淘汰词条名称集合 = new System.Collections.Generic.HashSet<string>();

    public Sprite 图标;
    public int 价值;
    public string 完整描述;
    public string 宝石描述表;
    public string 武器词条表;
    public System.Collections.Generic.List<词条base> 词条列表 = new System.Collections.Generic.List<词条base>();
    public System.Collections.Generic.List<character.职业> 限制职业 = new System.Collections.Generic.List<character.职业>();
    public character 穿戴者;
    public int 限制等级;
    public Transform 词条容器;
    public GameObject 初始词条;
    public string 职业限制;
    public bool 锁定装备;

    /// <summary>
    /// Socket totals, each the sum of that stat over 镶嵌宝石1 to 镶嵌宝石7 as computed by 刷新镶嵌属性; the two
    /// regeneration totals are long, the rest float.
    /// </summary>
    public float 镶嵌_物理伤害;
    public float 镶嵌_魔法伤害;
    public float 镶嵌_防御;
    public float 镶嵌_移动速度;
    public float 镶嵌_暴击概率;
    public float 镶嵌_暴击伤害;
    public float 镶嵌_闪避率;
    public float 镶嵌_火焰掌握;
    public float 镶嵌_冰霜掌握;
    public float 镶嵌_神圣掌握;
    public float 镶嵌_黑暗掌握;
    public float 镶嵌_雷电掌握;
    public float 镶嵌_毒掌握;
    public float 镶嵌_宠物掌握;
    public float 镶嵌_吸血;
    public float 镶嵌_反弹伤害;
    public float 镶嵌_hp;
    public long 镶嵌_hp回复;
    public float 镶嵌_mp;
    public long 镶嵌_mp回复;
    public float 镶嵌_冷却缩减;

    /// <summary>
    /// Starts dirty so the first refresh computes the totals.
    /// </summary>
    private bool 镶嵌属性需要更新 = true;
    /// <summary>
    /// Defaults to 0, so a refresh asked for in the first 0.1 s of play returns early unless
    /// 标记镶嵌属性需要更新 has first set this to negative infinity.
    /// </summary>
    private float 上次镶嵌更新时间;
    private const float 最小更新间隔 = 0.1f;

    /// <summary>
    /// Maps an affix name to one or more class keys separated by '/', read by 获取职业专属标记.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, string> 职业专属词条映射 = new System.Collections.Generic.Dictionary<string, string>();
    // The affixes whose text code formats their template in an order of its own (a count and a
    // resource, a label and a count, an effect name), which the unified description cannot fill.
    private static readonly System.Collections.Generic.HashSet<string> 需保留手写描述词条 = new System.Collections.Generic.HashSet<string>
    {
        "词条_溢出", "词条_抗生素", "词条_骨折", "词条_惊吓", "词条_金币磁铁", "词条_金牌"
    };
    /// <summary>
    /// Affix names listed here get no unified template, so 生成统一词条描述 returns empty for them.
    /// </summary>
    private static readonly System.Collections.Generic.HashSet<string> 禁用统一描述源词条 = new System.Collections.Generic.HashSet<string>();
    private const string 词条描述CSV资源名前缀 = "桌面副本物语：放置好时光1.1-Game text-Text";
    private static readonly System.Collections.Generic.HashSet<string> 需使用CSV描述键;
    private static bool csv描述已尝试加载;
    
    /// <summary>
    /// 检查指定属性是否为预制体固有属性（有初始基础值）
    /// </summary>
    public bool 属性是否为预制体固有(属性类型 类型)
    {
        // Takes the snapshot on demand if Awake has not run yet, which makes the current values
        // the baseline.
        if (!_已缓存基础属性快照)
            缓存基础属性快照();

        switch (类型)
        {
            // Damage counts as inherent if either the minimum or the maximum is positive; every
            // other stat must be strictly above zero, so a zero or negative base reads as not
            // inherent.
            case 属性类型.物理伤害: return _基础属性快照.最大物理伤害 > 0 || _基础属性快照.最小物理伤害 > 0;
            case 属性类型.魔法伤害: return _基础属性快照.最大魔法伤害 > 0 || _基础属性快照.最小魔法伤害 > 0;
            case 属性类型.防御: return _基础属性快照.防御 > 0;
            case 属性类型.移动速度: return _基础属性快照.移动速度 > 0f;
            case 属性类型.暴击概率: return _基础属性快照.暴击概率 > 0f;
            case 属性类型.暴击伤害: return _基础属性快照.暴击伤害 > 0f;
            case 属性类型.闪避率: return _基础属性快照.闪避率 > 0f;
            case 属性类型.火焰掌握: return _基础属性快照.火焰掌握 > 0;
            case 属性类型.冰霜掌握: return _基础属性快照.冰霜掌握 > 0;
            case 属性类型.神圣掌握: return _基础属性快照.神圣掌握 > 0;
            case 属性类型.黑暗掌握: return _基础属性快照.黑暗掌握 > 0;
            case 属性类型.雷电掌握: return _基础属性快照.雷电掌握 > 0;
            case 属性类型.毒掌握: return _基础属性快照.毒掌握 > 0;
            case 属性类型.宠物掌握: return _基础属性快照.宠物掌握 > 0;
            case 属性类型.吸血: return _基础属性快照.吸血 > 0;
            case 属性类型.反弹伤害: return _基础属性快照.反弹伤害 > 0;
            case 属性类型.hp: return _基础属性快照.hp > 0;
            case 属性类型.hp回复: return _基础属性快照.hp回复 > 0;
            case 属性类型.mp: return _基础属性快照.mp > 0;
            case 属性类型.mp回复: return _基础属性快照.mp回复 > 0;
            case 属性类型.冷却缩减: return _基础属性快照.冷却缩减 > 0f;
            // Stat types not listed here are never reported as inherent.
            default: return false;
        }
    }

    /// <summary>
    /// Turns a double into a long without throwing: NaN and infinities give 0, values past the long
    /// range clamp to its ends, and the rest round half away from zero, e.g. 2.5 gives 3 and -2.5
    /// gives -3.
    /// </summary>
    private static long 安全四舍五入到Int(double value)
    {
        if (double.IsNaN(value) || double.IsInfinity(value))
            return 0;

        if (value > long.MaxValue)
            return long.MaxValue;
        if (value < long.MinValue)
            return long.MinValue;

        return (long)Math.Round(value, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Adds with saturation: the checked sum throws on overflow, and the sign of delta picks the
    /// bound, e.g. long.MaxValue - 1 plus 5 gives long.MaxValue and long.MinValue plus -1 gives
    /// long.MinValue.
    /// </summary>
    private static long 安全相加到Int(long current, long delta)
    {
        unchecked
        {
            try
            {
                return checked(current + delta);
            }
            catch (OverflowException)
            {
                return delta >= 0 ? long.MaxValue : long.MinValue;
            }
        }
    }
    
    /// <summary>
    /// Records the baseline as soon as the instance wakes, before other code can change the stat
    /// fields.
    /// </summary>
    private void Awake()
    {
        缓存基础属性快照();
    }

    private void 缓存基础属性快照()
    {
        // One-shot guard; without it a later call would overwrite the baseline with values already
        // changed at runtime.
        if (_已缓存基础属性快照)
            return;

        _基础属性快照 = new 基础属性快照
        {
            最大物理伤害 = 最大物理伤害,
            最小物理伤害 = 最小物理伤害,
            最大魔法伤害 = 最大魔法伤害,
            最小魔法伤害 = 最小魔法伤害,
            防御 = 防御,
            移动速度 = 移动速度,
            暴击概率 = 暴击概率,
            暴击伤害 = 暴击伤害,
            闪避率 = 闪避率,
            火焰掌握 = 火焰掌握,
            冰霜掌握 = 冰霜掌握,
            神圣掌握 = 神圣掌握,
            黑暗掌握 = 黑暗掌握,
            雷电掌握 = 雷电掌握,
            毒掌握 = 毒掌握,
            宠物掌握 = 宠物掌握,
            吸血 = 吸血,
            反弹伤害 = 反弹伤害,
            hp = hp,
            hp回复 = hp回复,
            mp = mp,
            mp回复 = mp回复,
            冷却缩减 = 冷却缩减
        };
        _已缓存基础属性快照 = true;
    }

    /// <summary>
    /// Writes the same 23 stats back from the snapshot; if no snapshot existed yet, the current
    /// values are captured first and the copy changes nothing.
    /// </summary>
    private void 恢复到基础属性快照()
    {
        if (!_已缓存基础属性快照)
            缓存基础属性快照();

        最大物理伤害 = _基础属性快照.最大物理伤害;
        最小物理伤害 = _基础属性快照.最小物理伤害;
        最大魔法伤害 = _基础属性快照.最大魔法伤害;
        最小魔法伤害 = _基础属性快照.最小魔法伤害;
        防御 = _基础属性快照.防御;
        移动速度 = _基础属性快照.移动速度;
        暴击概率 = _基础属性快照.暴击概率;
        暴击伤害 = _基础属性快照.暴击伤害;
        闪避率 = _基础属性快照.闪避率;
        火焰掌握 = _基础属性快照.火焰掌握;
        冰霜掌握 = _基础属性快照.冰霜掌握;
        神圣掌握 = _基础属性快照.神圣掌握;
        黑暗掌握 = _基础属性快照.黑暗掌握;
        雷电掌握 = _基础属性快照.雷电掌握;
        毒掌握 = _基础属性快照.毒掌握;
        宠物掌握 = _基础属性快照.宠物掌握;
        吸血 = _基础属性快照.吸血;
        反弹伤害 = _基础属性快照.反弹伤害;
        hp = _基础属性快照.hp;
        hp回复 = _基础属性快照.hp回复;
        mp = _基础属性快照.mp;
        mp回复 = _基础属性快照.mp回复;
        冷却缩减 = _基础属性快照.冷却缩减;
    }

    public static bool 是唯一词条名称(string 词条名称)
    {
        return 词条数值范围配置.是否唯一词条(词条名称);
    }

    private bool 是唯一词条(词条base 词条)
    {
        // A null affix counts as not unique.
        return 词条 != null && 是唯一词条名称(词条.词条名称);
    }

    private string 获取唯一词条标签()
    {
        // The ?? covers a null translation; a blank one yields no label at all, otherwise the word
        // is wrapped in 【】.
        string 唯一 = LocalizationManager.GetTranslation("唯一") ?? string.Empty;

        if (string.IsNullOrWhiteSpace(唯一))
            return string.Empty;

        return $"【{唯一}】";
    }

    private static string 本地化安全(string key)
    {
        // Returns empty for an empty key, an undefined term, or a translation that is empty or
        // just echoes the key, so a caller can move on to its next candidate key.
        if (string.IsNullOrEmpty(key))
            return string.Empty;

        // 未定义键这里直接返回 string.Empty，交给上层回退逻辑处理。
        if (LocalizationManager.GetTermData(key) == null)
            return string.Empty;

        string result = LocalizationManager.GetTranslation(key);
        return string.IsNullOrEmpty(result) || result == key ? string.Empty : result;
    }

    /// <summary>
    /// Returns the first key, in argument order, whose 本地化安全 result is non-empty; a null array or a
    /// miss on every key gives empty.
    /// </summary>
    private static string 本地化多键(params string[] keys)
    {
        if (keys == null)
            return string.Empty;

        for (int i = 0; i < keys.Length; i++)
        {
            string text = 本地化安全(keys[i]);
            if (!string.IsNullOrEmpty(text))
                return text;
        }

        return string.Empty;
    }

    private static bool 是CJK语言()
    {
        // Matches by substring of the current language name, in English or by a native character,
        // so any language name containing one of these counts as CJK.
        string lang = LocalizationManager.CurrentLanguage ?? string.Empty;
        return lang.Contains("Chinese") || lang.Contains("中文")
            || lang.Contains("Japanese") || lang.Contains("日")
            || lang.Contains("Korean") || lang.Contains("韩");
    }

    private static string 套装部位连接符()
    {
        // Set name and slot name are joined directly for CJK languages and with one space
        // otherwise.
        return 是CJK语言() ? string.Empty : " ";
    }

    /// <summary>
    /// Drops a trailing set word so the set name can be joined to a slot name, e.g. "Clown Set"
    /// loses its last four characters and becomes "Clown".
    /// </summary>
    private static string 去除套装后缀(string name)
    {
        if (string.IsNullOrEmpty(name))
            return name;

        if (name.EndsWith(" Set", System.StringComparison.OrdinalIgnoreCase))
            return name.Substring(0, name.Length - 4).TrimEnd();
        if (name.EndsWith("セット"))
            return name.Substring(0, name.Length - 3);
        // The spaced Korean form is checked before the bare one so the space goes too; the
        // single-character 套 is checked last and only when something remains after it.
        if (name.EndsWith(" 세트"))
            return name.Substring(0, name.Length - 3).TrimEnd();
        if (name.EndsWith("세트"))
            return name.Substring(0, name.Length - 2);
        if (name.EndsWith("套裝"))
            return name.Substring(0, name.Length - 2);
        if (name.EndsWith("套装"))
            return name.Substring(0, name.Length - 2);
        if (name.Length > 1 && name.EndsWith("套"))
            return name.Substring(0, name.Length - 1);
        return name;
    }

    /// <summary>
    /// 获取装备在当前语言下应显示的名称。
    /// 普通装备先查带部位前缀的键，再查通用 装备_ 键；
    /// 套装装备再用“套装_小丑套装 / 套装_小丑套 / 套装_小丑”等键与部位名拼接。
    /// </summary>
    public static string 获取本地化显示名称(EquipBase 装备引用)
    {
        if (装备引用 == null)
            return string.Empty;

        string rawName = 装备引用.装备名字;
        if (string.IsNullOrEmpty(rawName))
            return string.Empty;

        // Whatever the enum member's name is, it is used below as a key fragment for the slot
        // name.
        string englishType = 装备引用.类型.ToString();
        // Two spelling variants of the raw name, e.g. "Iron Sword" gives "IronSword" and
        // "Iron_Sword", so a key matches whichever form the table uses.
        string removedSpaces = rawName.Replace(" ", string.Empty);
        string underscored = rawName.Replace(" ", "_");

        System.Collections.Generic.List<string> plainKeys =
            new System.Collections.Generic.List<string>(12);

        // Slot-specific prefixes are tried first; 副手 and 饰品 also fall back to 武器_ keys, and other
        // types go straight to the generic keys.
        switch (装备引用.类型)
        {
            case 装备类型.武器:
                plainKeys.Add("武器_" + rawName);
                plainKeys.Add("武器_" + removedSpaces);
                plainKeys.Add("武器_" + underscored);
                break;
            case 装备类型.副手:
                plainKeys.Add("副手_" + rawName);
                plainKeys.Add("副手_" + removedSpaces);
                plainKeys.Add("副手_" + underscored);
                plainKeys.Add("武器_" + rawName);
                plainKeys.Add("武器_" + removedSpaces);
                plainKeys.Add("武器_" + underscored);
                break;
            case 装备类型.饰品:
                plainKeys.Add("饰品_" + rawName);
                plainKeys.Add("饰品_" + removedSpaces);
                plainKeys.Add("饰品_" + underscored);
                plainKeys.Add("武器_" + rawName);
                plainKeys.Add("武器_" + removedSpaces);
                plainKeys.Add("武器_" + underscored);
                break;
        }

        // Next come the 装备_ prefixed forms and then the bare name forms, so 副手 and 饰品 try 12 keys
        // and 武器 tries 9.
        plainKeys.Add("装备_" + rawName);
        plainKeys.Add("装备_" + removedSpaces);
        plainKeys.Add("装备_" + underscored);
        plainKeys.Add(rawName);
        plainKeys.Add(removedSpaces);
        plainKeys.Add(underscored);

        string resolvedPlain = 本地化多键(plainKeys.ToArray());
        if (!string.IsNullOrEmpty(resolvedPlain))
            return resolvedPlain;

        // With no direct translation and no set, the result is empty and callers must cope with
        // that.
        if (装备引用.套装 == 装备套装.无套装)
            return string.Empty;

        string setName = 装备引用.套装.ToString();
        string setPrefix;
        // Three sets use key names that differ from their enum names; every other set builds its
        // key from the enum name.
        if (装备引用.套装 == 装备套装.小丑) setPrefix = "套装_小丑套";
        else if (装备引用.套装 == 装备套装.猎魔人) setPrefix = "套装_囚徒套装";
        else if (装备引用.套装 == 装备套装.法老) setPrefix = "套装_太阳套装";
        else setPrefix = "套装_" + setName + "套装";
        // Tries the full set key, then the shorter forms, and strips any set word from whichever
        // resolves.
        string setSuffix = 去除套装后缀(本地化多键(
            new string[] { setPrefix, "套装_" + setName + "套", "套装_" + setName }));

        string resolvedEquipSlot = 本地化多键(new string[]
        {
            "装备_" + englishType,
            englishType,
            "装备_" + 装备引用.类型.ToString()
        });

        // Both halves must resolve, otherwise empty is returned rather than half a name.
        if (string.IsNullOrEmpty(setSuffix) || string.IsNullOrEmpty(resolvedEquipSlot))
            return string.Empty;

        // E.g. in a CJK language a set suffix and a slot name are joined with no separator.
        return setSuffix + 套装部位连接符() + resolvedEquipSlot;
    }

    /// <summary>
    /// 从 词条容器 重建 词条列表（核心方法）
    /// </summary>
    public void 同步词条列表()
    {
        重建词条列表_从容器();
    }

    private void 重建词条列表_从容器()
    {
        // The container is normalized first, so affixes left in duplicate containers are merged in
        // before collecting.
        词条容器 = 标准化词条容器();
        if (词条容器 == null)
            return;

        // Includes inactive children, so disabled affixes still appear in the list.
        词条base[] 所有词条 = 词条容器.GetComponentsInChildren<词条base>(true);
        if (所有词条 == null || 所有词条.Length == 0)
        {
            // With no affixes the list is only cleared, and stays null if it was null.
            词条列表?.Clear();
            return;
        }

        if (词条列表 == null)
            词条列表 = new System.Collections.Generic.List<词条base>();

        词条列表.Clear();

        foreach (词条base 词条 in 所有词条)
        {
            if (词条 == null)
                continue;

            // Gives each affix a back-reference to the equipment that owns it.
            词条.父装备 = this;
            词条列表.Add(词条);
        }
    }

    /// <summary>
    /// Keeps exactly one container: the assigned one, or else the first direct child named 词条容器. It
    /// moves the children of any other same-named direct child into it and destroys those
    /// duplicates, and creates a container if none exists.
    /// </summary>
    public Transform 标准化词条容器()
    {
        Transform 目标容器 = 词条容器;
        System.Collections.Generic.List<Transform> 冗余容器 = null;

        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child == null || child.name != "词条容器")
                continue;

            if (目标容器 == null)
            {
                目标容器 = child;
                continue;
            }

            if (child == 目标容器)
                continue;

            冗余容器 ??= new System.Collections.Generic.List<Transform>();
            冗余容器.Add(child);
        }

        if (目标容器 == null)
        {
            // A new container gets an identity local pose so it sits exactly on the equipment.
            目标容器 = new GameObject("词条容器").transform;
            目标容器.SetParent(transform);
            目标容器.localPosition = Vector3.zero;
            目标容器.localRotation = Quaternion.identity;
            目标容器.localScale = Vector3.one;
        }

        if (冗余容器 != null)
        {
            for (int i = 0; i < 冗余容器.Count; i++)
            {
                Transform 旧容器 = 冗余容器[i];
                if (旧容器 == null)
                    continue;

                // Always takes child 0, because reparenting removes it from the old container and
                // shifts the rest down.
                while (旧容器.childCount > 0)
                {
                    Transform movedChild = 旧容器.GetChild(0);
                    // false keeps each moved child's local position, rotation and scale.
                    movedChild.SetParent(目标容器, false);
                }

                // Destroyed at once rather than at end of frame, so a GetComponentsInChildren call
                // later in the same frame no longer sees the duplicate.
                UnityEngine.Object.DestroyImmediate(旧容器.gameObject);
            }
        }

        词条容器 = 目标容器;
        return 目标容器;
    }

    /// <summary>
    /// 刷新镶嵌属性 - 计算所有镶嵌材料的属性总和
    /// </summary>
    public void 刷新镶嵌属性()
    {
        // 如果镶嵌属性不需要更新，直接返回
        if (!镶嵌属性需要更新)
            return;

        // 检查更新频率限制
        float 当前时间 = Time.time;
        // E.g. a refresh at 10.00 s followed by one at 10.05 s returns early, and the dirty flag
        // stays set so a later call still recomputes.
        if (当前时间 - 上次镶嵌更新时间 < 最小更新间隔)
            return;

        // 重置镶嵌属性
        镶嵌_物理伤害 = 0;
        镶嵌_魔法伤害 = 0;
        镶嵌_防御 = 0;
        镶嵌_移动速度 = 0;
        镶嵌_暴击概率 = 0;
        镶嵌_暴击伤害 = 0;
        镶嵌_闪避率 = 0;
        镶嵌_火焰掌握 = 0;
        镶嵌_冰霜掌握 = 0;
        镶嵌_神圣掌握 = 0;
        镶嵌_黑暗掌握 = 0;
        镶嵌_雷电掌握 = 0;
        镶嵌_毒掌握 = 0;
        镶嵌_宠物掌握 = 0;
        镶嵌_吸血 = 0;
        镶嵌_反弹伤害 = 0;
        镶嵌_hp = 0;
        镶嵌_hp回复 = 0;
        镶嵌_mp = 0;
        镶嵌_mp回复 = 0;
        镶嵌_冷却缩减 = 0;

        // 遍历所有开孔，计算镶嵌材料总和
        镶嵌材料[] 所有材料 = new 镶嵌材料[]
        {
            镶嵌宝石1, 镶嵌宝石2, 镶嵌宝石3, 镶嵌宝石4,
            镶嵌宝石5, 镶嵌宝石6, 镶嵌宝石7
        };

        // Empty slots are skipped; the order does not matter since every value is summed.
        for (int i = 0; i < 所有材料.Length; i++)
        {
            if (所有材料[i] != null)
            {
                增加镶嵌属性(所有材料[i]);
            }
        }

        // 标记为已更新
        镶嵌属性需要更新 = false;
        // The flag is cleared and the time stamped only after a full recompute.
        上次镶嵌更新时间 = 当前时间;
    }

    public void 标记镶嵌属性需要更新()
    {
        镶嵌属性需要更新 = true;
        // Negative infinity makes the next refresh bypass the interval check.
        上次镶嵌更新时间 = float.NegativeInfinity;
    }

    private 锻造工具包 获取锻造工具包()
    {
        // Without the GamePlay instance no search is made, even if a kit exists in the scene.
        if (GamePlay.Instance == null)
            return null;

        if (GamePlay.Instance.库存管理 != null && GamePlay.Instance.库存管理.锻造小包UI != null)
        {
            锻造工具包 包 = GamePlay.Instance.库存管理.锻造小包UI.GetComponent<锻造工具包>();
            if (包 != null)
                return 包;
        }

        // Falls back to a scene-wide search that includes inactive objects.
        return FindFirstObjectByType<锻造工具包>(FindObjectsInactive.Include);
    }

    public void 出售前退回全部镶嵌宝石到锻造工具小包()
    {
        镶嵌材料[] 所有材料 = new 镶嵌材料[]
        {
            镶嵌宝石1, 镶嵌宝石2, 镶嵌宝石3, 镶嵌宝石4,
            镶嵌宝石5, 镶嵌宝石6, 镶嵌宝石7
        };

        bool 有镶嵌材料 = false;
        for (int i = 0; i < 所有材料.Length; i++)
        {
            // The Equals(null) call goes through UnityEngine.Object's override, which also reports
            // destroyed objects as null.
            if (所有材料[i] != null && 所有材料[i].gameObject != null && !((object)所有材料[i].gameObject).Equals(null))
            {
                有镶嵌材料 = true;
                break;
            }
        }

        // With nothing socketed, no kit lookup is done and the slots stay as they are.
        if (!有镶嵌材料)
            return;

        锻造工具包 锻造工具包 = 获取锻造工具包();
        // If no kit is found the method returns before clearing the slots, so the gems stay
        // socketed.
        if (锻造工具包 == null)
            return;

        foreach (镶嵌材料 材料 in 所有材料)
        {
            if (材料 != null && 材料.gameObject != null && !((object)材料.gameObject).Equals(null))
            {
                锻造工具包.存放锻造材料(材料.gameObject);
            }
        }

        // Slots are cleared only after every live gem has been handed to the kit.
        镶嵌宝石1 = null;
        镶嵌宝石2 = null;
        镶嵌宝石3 = null;
        镶嵌宝石4 = null;
        镶嵌宝石5 = null;
        镶嵌宝石6 = null;
        镶嵌宝石7 = null;

        // Forces an immediate recompute so the totals drop to zero.
        标记镶嵌属性需要更新();
        刷新镶嵌属性();
    }

    /// <summary>
    /// Resets an instance for reuse. It clears the runtime fields, restores base stats from the
    /// snapshot and destroys every affix object. It then empties the list, drops the socketed
    /// materials without handing them anywhere, closes all seven holes and recomputes the totals to
    /// zero.
    /// </summary>
    public void 清空对象池运行态()
    {
        限制等级 = 0;
        穿戴者 = null;
        完整描述 = string.Empty;
        武器词条表 = string.Empty;
        宝石描述表 = string.Empty;
        锁定装备 = false;

        恢复到基础属性快照();

        词条容器 = 标准化词条容器();
        if (词条容器 != null && 词条容器.childCount > 0)
        {
            // Iterates backwards so removing a child does not shift the indices still to be
            // visited.
            for (int i = 词条容器.childCount - 1; i >= 0; i--)
            {
                Transform child = 词条容器.GetChild(i);
                if (child == null)
                    continue;

                UnityEngine.Object.DestroyImmediate(child.gameObject);
            }
        }

        if (词条列表 == null)
            词条列表 = new System.Collections.Generic.List<词条base>();
        else
            词条列表.Clear();

        镶嵌宝石1 = null;
        镶嵌宝石2 = null;
        镶嵌宝石3 = null;
        镶嵌宝石4 = null;
        镶嵌宝石5 = null;
        镶嵌宝石6 = null;
        镶嵌宝石7 = null;
        开孔1 = false;
        开孔2 = false;
        开孔3 = false;
        开孔4 = false;
        开孔5 = false;
        开孔6 = false;
        开孔7 = false;

        // Dirty flag plus cleared throttle means the totals are rebuilt now rather than within the
        // next 0.1 s.
        标记镶嵌属性需要更新();
        刷新镶嵌属性();
    }

    /// <summary>
    /// 增加镶嵌属性
    /// </summary>
    /// <param name="材料">镶嵌材料</param>
    public void 增加镶嵌属性(镶嵌材料 材料)
    {
        // Only adds onto the running totals, so the caller must zero them first as 刷新镶嵌属性 does; a
        // null material throws here.
        镶嵌_物理伤害 += 材料.物理伤害;
        镶嵌_魔法伤害 += 材料.魔法伤害;
        镶嵌_防御 += 材料.防御;
        镶嵌_移动速度 += 材料.移动速度;
        镶嵌_暴击概率 += 材料.暴击概率;
        镶嵌_暴击伤害 += 材料.暴击伤害;
        镶嵌_闪避率 += 材料.闪避率;
        镶嵌_火焰掌握 += 材料.火焰掌握;
        镶嵌_冰霜掌握 += 材料.冰霜掌握;
        镶嵌_神圣掌握 += 材料.神圣掌握;
        镶嵌_黑暗掌握 += 材料.黑暗掌握;
        镶嵌_雷电掌握 += 材料.雷电掌握;
        镶嵌_毒掌握 += 材料.毒掌握;
        镶嵌_宠物掌握 += 材料.宠物掌握;
        镶嵌_吸血 += 材料.吸血;
        镶嵌_反弹伤害 += 材料.反弹伤害;
        镶嵌_hp += 材料.hp;
        镶嵌_hp回复 += 材料.hp回复;
        镶嵌_mp += 材料.mp;
        镶嵌_mp回复 += 材料.mp回复;
        镶嵌_冷却缩减 += 材料.冷却缩减;
    }



    // 本地化方法
    public string 本地化(string key)
    {
        return LocalizationManager.GetTranslation(key);
    }

    /// <summary>
    /// 获取职业专属词条的标记
    /// </summary>
    private string 获取职业专属标记(string 词条名称)
    {
        // Affixes not in the map get no class mark.
        if (!职业专属词条映射.TryGetValue(词条名称, out string 职业键))
            return string.Empty;

        // 获取标记模板
        string 标记模板 = LocalizationManager.GetTranslation("词条_职业专属标记");
        // A missing template, or one that echoes its key, gives no mark.
        if (string.IsNullOrWhiteSpace(标记模板) || 标记模板 == "词条_职业专属标记")
            return string.Empty;

        // 处理多职业情况（用"/"分隔）
        string[] 职业键数组 = 职业键.Split('/');
        string 职业名称;

        // 获取各职业名称并拼接
        string[] 职业名称数组 = new string[职业键数组.Length];
        for (int i = 0; i < 职业键数组.Length; i++)
        {
            // Each class key is trimmed and translated separately, then rejoined with '/', e.g. "A
            // / B" becomes the translation of A, a slash, and the translation of B.
            职业名称数组[i] = LocalizationManager.GetTranslation(职业键数组[i].Trim());
        }
        职业名称 = string.Join("/", 职业名称数组);

        // 格式化结果
        return string.Format(标记模板, 职业名称);
    }

    /// <summary>
    /// 获取幸运星词条描述（使用概率计算）
    /// </summary>
    private string 获取幸运星实际描述(string 概率百分比)
    {
        string 格式化模板 = LocalizationManager.GetTranslation("词条_幸运星描述");
        if (string.IsNullOrEmpty(格式化模板) || 格式化模板 == "词条_幸运星描述")
            return string.Empty;

        // The template's {0} receives the probability text unchanged.
        return string.Format(格式化模板, 概率百分比);
    }

    /// <summary>
    /// 格式化数值显示，保留两位小数
    /// </summary>
    private string 格式化数值(float 数值)
    {
        // Two decimals in the current culture, e.g. 1.5 gives "1.50".
        return 数值.ToString("F2");
    }

    private string 获取描述文本(string key)
    {
        if (string.IsNullOrWhiteSpace(key))
            return string.Empty;

        return LocalizationManager.GetTranslation(key);
    }

    private static bool 尝试获取CSV描述(string key, out string 描述)
    {
        描述 = string.Empty;
        return false;
    }

    private static bool 尝试通过CSV中文反查描述(string 中文描述, out string 描述)
    {
        描述 = string.Empty;
        return false;
    }

    private static void 确保CSV描述缓存()
    {
        csv描述已尝试加载 = true;
    }

    private static bool 是可用描述文本(string 文本)
    {
        // Blank text and text beginning with the not-found prefix, checked after trimming, both
        // count as unusable.
        return !string.IsNullOrWhiteSpace(文本)
            && !文本.Trim().StartsWith("未找到描述：", StringComparison.Ordinal);
    }

    private bool 尝试解析本地化描述(string 可能是键, out string 描述文本)
    {
        描述文本 = string.Empty;
        if (string.IsNullOrWhiteSpace(可能是键))
            return false;

        string 本地化描述 = 获取描述文本(可能是键);
        // The translation must also differ from the key, since an echo means the term did not
        // resolve.
        if (!是可用描述文本(本地化描述) || 本地化描述 == 可能是键)
            return false;

        描述文本 = 本地化描述;
        return true;
    }

    private string 获取统一词条模板描述(词条base 词条)
    {
        if (词条 == null)
            return string.Empty;

        if (禁用统一描述源词条.Contains(词条.词条名称))
            return string.Empty;

        // Lookup order: the key formed by the affix name plus 描述, then the 词条描述 field used as a
        // key, then the range config's 游戏描述; the first usable one is the template.
        string 名称描述键 = 词条.词条名称 + "描述";
        if (尝试解析本地化描述(名称描述键, out string 名称描述))
            return 名称描述;

        if (尝试解析本地化描述(词条.词条描述, out string 禁用键描述))
            return 禁用键描述;

        词条数值范围配置 配置 = 词条数值范围配置.获取配置();
        词条数值范围配置.词条范围项 范围项 = 配置 != null
            ? 配置.获取词条范围项(词条.词条名称)
            : null;

        if (范围项 != null && 尝试解析本地化描述(范围项.游戏描述, out string 范围描述))
            return 范围描述;

        return string.Empty;
    }

    private string 生成统一词条描述(词条base 词条)
    {
        string 模板 = 获取统一词条模板描述(词条);
        if (string.IsNullOrWhiteSpace(模板))
            return string.Empty;

        // Slots {0} to {4} are, in order: 属性增伤百分比, 自定义浮点一, 自定义浮点二, 额外获得数量 and the context text.
        // The first four each come in a percent form and a raw form, and the context text is the
        // same in both.
        string[] 百分比参数 =
        {
            格式化描述参数百分值(词条.属性增伤百分比),
            格式化描述参数百分值(词条.自定义浮点一),
            格式化描述参数百分值(词条.自定义浮点二),
            格式化描述参数百分值(词条.额外获得数量, true),
            获取统一词条上下文文本(词条)
        };

        string[] 通用参数 =
        {
            格式化描述参数原值(词条.属性增伤百分比),
            格式化描述参数原值(词条.自定义浮点一),
            格式化描述参数原值(词条.自定义浮点二),
            格式化描述参数原值(词条.额外获得数量, true),
            获取统一词条上下文文本(词条)
        };

        string 结果 = 模板;
        for (int i = 0; i < 百分比参数.Length; i++)
        {
            // A placeholder followed by a half- or full-width percent sign is replaced with the
            // percent form first; only then are bare placeholders given the raw form, so "{0}%"
            // never picks up the raw value.
            结果 = 结果.Replace("{" + i + "}%", 百分比参数[i] + "%");
            结果 = 结果.Replace("{" + i + "}％", 百分比参数[i] + "％");
            结果 = 结果.Replace("{" + i + "}", 通用参数[i]);
        }

        // If 包含未解析描述占位符 finds placeholders left over, empty is returned so the caller falls back
        // to other text.
        return 包含未解析描述占位符(结果) ? string.Empty : 结果;
    }

    private string 获取统一词条上下文文本(词条base 词条)
    {
        if (词条 == null)
            return string.Empty;

        if (词条.类型 == 词条base.词条类型.额外获得)
            return 本地化((int)词条.额外获得 == 0 ? "通用_钻石" : "通用_金币");

        switch (词条.词条名称)
        {
            case "词条_溢出":
            case "词条_抗生素":
            case "词条_骨折":
            case "词条_赔偿":
            case "词条_惊吓":
            case "词条_保护费":
                // These affixes name HP when 目标生命 is set, and MP otherwise.
                return 本地化(词条.目标生命 ? "通用_生命值" : "通用_魔法值");

            case "词条_勒索":
            case "词条_绩效奖金":
                return 本地化((int)词条.额外获得 == 0 ? "通用_钻石" : "通用_金币");

            default:
                // Otherwise the affix's own 属性关键词 is used as a key, then a BUFF name for BUFF增伤
                // affixes, and empty for everything else.
                if (!string.IsNullOrWhiteSpace(词条.属性关键词))
                    return 本地化(词条.属性关键词);

                if (词条.类型 == 词条base.词条类型.BUFF增伤)
                {
                    switch (词条.目标BUFF)
                    {
                        case 词条base.BUFF增伤_BUFF.燃烧: return 本地化("BUFF_燃烧");
                        case 词条base.BUFF增伤_BUFF.冻结: return 本地化("BUFF_冻结");
                        case 词条base.BUFF增伤_BUFF.流血: return 本地化("BUFF_流血");
                        case 词条base.BUFF增伤_BUFF.眩晕: return 本地化("BUFF_眩晕");
                        case 词条base.BUFF增伤_BUFF.中毒: return 本地化("BUFF_中毒");
                    }
                }

                return string.Empty;
        }
    }

    private string 格式化资源获得描述(bool 需要暴击, int 数量, string 资源名)
    {
        if (string.IsNullOrEmpty(资源名))
            资源名 = string.Empty;

        // Negative counts are clamped to 0 before formatting.
        数量 = UnityEngine.Mathf.Max(0, 数量);

        // The crit or dodge template gets the count as {0} and the resource name as {1}.
        return string.Format(
            LocalizationManager.GetTranslation(需要暴击 ? "词条_资源获得_暴击描述" : "词条_资源获得_闪避描述") ?? string.Empty,
            数量,
            资源名);
    }

    private string 格式化资源损失描述(bool 需要暴击, int 数量, string 资源名)
    {
        if (string.IsNullOrEmpty(资源名))
            资源名 = string.Empty;

        数量 = UnityEngine.Mathf.Max(0, 数量);

        // Same as the gain text, but with the loss templates.
        return string.Format(
            LocalizationManager.GetTranslation(需要暴击 ? "词条_资源损失_暴击描述" : "词条_资源损失_闪避描述") ?? string.Empty,
            数量,
            资源名);
    }

    private string 获取通用附加伤害属性名(词条base 词条)
    {
        if (词条 == null)
            return string.Empty;

        const string PHYSICAL = "角色面板_物理攻击";
        const string MAGIC = "角色面板_魔法攻击";
        const string FIRE = "角色面板_火焰掌握";
        const string COLD = "角色面板_冰霜掌握";
        const string LIGHTNING = "角色面板_雷电掌握";
        const string HOLY = "角色面板_神圣掌握";
        const string DARK = "角色面板_黑暗掌握";
        const string MOVE = "角色面板_移动速度";

        string 名称键;

        // The named weapon affixes have fixed attributes; any other affix uses its 属性关键词.
        switch (词条.词条名称)
        {
            case "武器词条_奎托斯之魂":
                名称键 = PHYSICAL;
                break;
            case "武器词条_梅林之魂":
                名称键 = MAGIC;
                break;
            case "武器词条_太阳之魂":
                名称键 = FIRE;
                break;
            case "武器词条_雪女之魂":
                名称键 = COLD;
                break;
            case "武器词条_索尔之魂":
                名称键 = LIGHTNING;
                break;
            case "武器词条_天使之魂":
                名称键 = HOLY;
                break;
            case "武器词条_堕天使之魂":
                名称键 = DARK;
                break;
            case "武器词条_神罚":
                名称键 = HOLY;
                break;
            case "武器词条_萨满祭司":
                名称键 = HOLY;
                break;
            case "武器词条_化学燃料":
                名称键 = FIRE;
                break;
            case "武器词条_长跑冠军":
                名称键 = MOVE;
                break;
            default:
                名称键 = 词条.属性关键词;
                break;
        }

        if (!string.IsNullOrWhiteSpace(名称键))
            return 本地化(名称键);

        // With no key, the element of 属性增伤 decides the name, and any value not listed falls back
        // to physical attack.
        switch (词条.属性增伤)
        {
            case 词条base.属性增伤_属性.火焰:
                return 本地化(FIRE);
            case 词条base.属性增伤_属性.冰霜:
                return 本地化(COLD);
            case 词条base.属性增伤_属性.雷电:
                return 本地化(LIGHTNING);
            case 词条base.属性增伤_属性.神圣:
                return 本地化(HOLY);
            case 词条base.属性增伤_属性.黑暗:
                return 本地化(DARK);
            case 词条base.属性增伤_属性.魔法:
                return 本地化(MAGIC);
            case 词条base.属性增伤_属性.移速:
                return 本地化(MOVE);
            default:
                return 本地化(PHYSICAL);
        }
    }

    private string 生成通用附加伤害描述(词条base 词条, string 倍率文本 = null)
    {
        string 模板 = I2.Loc.LocalizationManager.GetTranslation("武器词条_通用附加伤害");
        string 属性名 = 获取通用附加伤害属性名(词条);
        // Without an explicit multiplier the affix's 属性增伤百分比 is used with two decimals, e.g. 0.5
        // gives "0.50".
        string 倍率 = string.IsNullOrWhiteSpace(倍率文本)
            ? 词条.属性增伤百分比.ToString("F2")
            : 倍率文本;

        // The template receives the attribute name as {0} and the multiplier as {1}.
        return string.Format(模板, 属性名, 倍率);
    }
}
