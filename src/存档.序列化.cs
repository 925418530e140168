/*
 * Turns live scene objects (characters, equipment, goods, skills, gems and home buildings) into
 * plain save records, and writes saved building state back onto the scene. It also looks after the
 * save files in the persistent data folder. 角色序列化 copies stats one field at a time and hands each
 * filled slot to 物品序列化 or 技能序列化. 物品序列化 in turn uses 镶嵌材料序列化 for sockets and 获取装备当前词条列表 for
 * affixes. 保存建筑项 and 读取建筑项 are a pair, and reading resolves residents through the 查找角色 overloads,
 * so characters must already be in their layers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ES3Internal;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class 存档 : MonoBehaviour
{
    /// <summary>
    /// Builds a new 角色存档 from a live character. It also changes the live object: a character with
    /// no ID is given one here before its ID is copied. Empty equipment or skill slots are skipped
    /// and keep whatever default the record's constructor sets.
    /// </summary>
    public 角色存档 角色序列化(character 角色)
    {
        角色存档 角色存档 = new 角色存档();

        // An ID of zero or below counts as unassigned. If 生成角色ID throws, the exception is
        // swallowed and the character is saved with its old non-positive ID.
        if (角色.角色ID <= 0)
        {
            try
            {
                角色.角色ID = 生成角色ID();
            }
            catch { }
        }

        角色存档.角色ID = 角色.角色ID;

        角色存档.Cname = 角色.Cname;
        角色存档.isboy = 角色.isboy;
        角色存档.level = 角色.level;
        角色存档.最小物理伤害 = 角色.最小物理伤害;
        角色存档.最小魔法伤害 = 角色.最小魔法伤害;
        角色存档.最大物理伤害 = 角色.最大物理伤害;
        角色存档.最大魔法伤害 = 角色.最大魔法伤害;
        角色存档.防御 = 角色.防御;
        角色存档.移动速度 = 角色.移动速度;
        角色存档.暴击概率 = 角色.暴击概率;
        角色存档.暴击伤害 = 角色.暴击伤害;
        角色存档.闪避率 = 角色.闪避率;
        角色存档.火焰掌握 = 角色.火焰掌握;
        角色存档.冰霜掌握 = 角色.冰霜掌握;
        角色存档.雷电掌握 = 角色.雷电掌握;
        角色存档.神圣掌握 = 角色.神圣掌握;
        角色存档.黑暗掌握 = 角色.黑暗掌握;
        角色存档.毒掌握 = 角色.毒掌握;
        角色存档.宠物掌握 = 角色.宠物掌握;
        角色存档.反弹伤害 = 角色.反弹伤害;
        角色存档.吸血 = 角色.吸血;
        角色存档.hp = 角色.hp;
        角色存档.maxhp = 角色.maxhp;
        角色存档.mp = 角色.mp;
        角色存档.maxmp = 角色.maxmp;
        角色存档.exp = 角色.exp;
        角色存档.maxexp = 角色.maxexp;
        角色存档.成长 = 角色.成长;
        角色存档.hp回复 = 角色.hp回复;
        角色存档.mp回复 = 角色.mp回复;

        // Each slot's GameObject goes through 物品序列化, which reads EquipBase or Goodsbase from it,
        // so the record keeps the full item and not a reference to the scene object.
        if (角色.头盔 != null)
            角色存档.头盔 = 物品序列化(角色.头盔.gameObject);
        if (角色.手套 != null)
            角色存档.手套 = 物品序列化(角色.手套.gameObject);
        if (角色.衣服 != null)
            角色存档.衣服 = 物品序列化(角色.衣服.gameObject);
        if (角色.裤子 != null)
            角色存档.裤子 = 物品序列化(角色.裤子.gameObject);
        if (角色.鞋子 != null)
            角色存档.鞋子 = 物品序列化(角色.鞋子.gameObject);
        if (角色.武器 != null)
            角色存档.武器 = 物品序列化(角色.武器.gameObject);
        if (角色.副手 != null)
            角色存档.副手 = 物品序列化(角色.副手.gameObject);
        if (角色.饰品 != null)
            角色存档.饰品 = 物品序列化(角色.饰品.gameObject);

        // The flag chooses which component 技能序列化 reads. Active slots pass false and are read
        // through SkillBase, and the passive slot passes true and is read through 被动技能. A mismatch
        // stores null.
        if (角色.普攻 != null)
            角色存档.普攻 = 技能序列化(角色.普攻.gameObject, false);
        if (角色.战技 != null)
            角色存档.战技 = 技能序列化(角色.战技.gameObject, false);
        if (角色.终结技 != null)
            角色存档.终结技 = 技能序列化(角色.终结技.gameObject, false);
        if (角色.被动技能 != null)
            角色存档.被动技能 = 技能序列化(角色.被动技能.gameObject, true);

        角色存档.角色职业 = 角色.角色职业;
        角色存档.已保留职业 = 角色.已保留职业;
        // The rebirth count is clamped into 0..2 before saving, so a live value of 5 is stored as
        // 2 and -1 is stored as 0.
        角色存档.转生次数 = Mathf.Clamp(角色.转生次数, 0, 2);
        角色存档.立绘索引 = 角色.立绘索引;
        // When the portrait class was never set, the current class is saved in its place. The
        // record is then always marked as set, so loaded characters carry an explicit portrait
        // class.
        角色存档.立绘职业 = 角色.立绘职业已设置 ? 角色.立绘职业 : 角色.角色职业;
        角色存档.立绘职业已设置 = true;
        角色存档.使用独立皮肤预制体 = 角色.使用独立皮肤预制体;
        角色存档.当前皮肤ID = 角色.当前皮肤ID;
        角色存档.当前皮肤资源路径 = 角色.当前皮肤资源路径;
        角色存档.使用幻化 = 角色.使用幻化;
        角色存档.当前幻化ID = 角色.当前幻化ID;
        角色存档.当前幻化资源路径 = 角色.当前幻化资源路径;
        角色存档.冷却缩减 = 角色.冷却缩减;
        角色存档.品质 = 角色.品质;
        角色存档.角色锁定 = 角色.角色锁定;

        // Talents are only copied for characters parented under the player layer, the revive area
        // or the standby area. Characters elsewhere leave 天赋 at the record's default. Any
        // exception here, for example from the layer singleton, is logged, and the rest of the
        // record is still returned.
        try
        {
            if (角色 != null && 角色.transform != null)
            {
                Transform p = 角色.transform.parent;
                if (p == 层级.Instance.玩家层 || p == 层级.Instance.复活区 || p == 层级.Instance.待战区)
                {
                    if (角色.天赋 != null && 角色.天赋.Count > 0)
                    {
                        // The ints are copied into a fresh list, so later changes to the live
                        // talent list do not reach the record.
                        角色存档.天赋 = new List<int>(角色.天赋.Count);
                        for (int i = 0; i < 角色.天赋.Count; i++)
                            角色存档.天赋.Add(角色.天赋[i]);
                    }
                    else
                    {
                        角色存档.天赋 = new List<int>();
                    }
                }
            }
        }
        catch (Exception exd)
        {
            Debug.LogWarning("[存档] 角色序列化天赋保存异常: " + (角色 != null ? 角色.Cname : null) + " err=" + exd.Message);
        }

        return 角色存档;
    }

    /// <summary>
    /// Hands out character IDs from a counter kept in the system save. If that save is not loaded
    /// yet, it is read from key "SaveS", or created with the current volume settings when the key
    /// is absent. For example, a stored 下一个角色ID of 0 returns 1 and stores 2, while a stored 7
    /// returns 7 and stores 8.
    /// </summary>
    public int 生成角色ID()
    {
        if (系统存档 == null)
        {
            if (ES3.KeyExists("SaveS"))
                系统存档 = ES3.Load<系统存档类>("SaveS", new 系统存档类());
            else
            {
                系统存档 = new 系统存档类();
                系统存档.BGM音量 = 设置.BGM音量;
                系统存档.音效音量 = 设置.音效音量;
            }
        }

        int id = 系统存档.下一个角色ID;
        if (id <= 0) id = 1;
        系统存档.下一个角色ID = id + 1;
        // The incremented counter is persisted through the save queue, and the ID is returned at
        // once without waiting for the write.
        排队保存(f => f.Save("SaveS", 系统存档));
        return id;
    }

    /// <summary>
    /// Returns null for a null object, or when the object lacks the component its flag expects.
    /// Otherwise it returns a record holding only the name, the level and the passive flag.
    /// </summary>
    public 技能存档 技能序列化(GameObject 技能, bool 是被动)
    {
        if (技能 == null)
        {
            return null;
        }

        技能存档 技能存档 = new 技能存档();

        if (!是被动)
        {
            var 技能组件 = 技能.GetComponent<SkillBase>();
            if (技能组件 != null)
            {
                技能存档.技能名 = 技能组件.技能名;
                技能存档.技能等级 = 技能组件.等级;
                技能存档.是被动 = false;
            }
            else
            {
                return null;
            }
        }
        else
        {
            var 被动技能组件 = 技能.GetComponent<被动技能>();
            if (被动技能组件 != null)
            {
                技能存档.技能名 = 被动技能组件.技能名字;
                技能存档.技能等级 = 被动技能组件.等级;
                技能存档.是被动 = true;
            }
            else
            {
                return null;
            }
        }

        return 技能存档;
    }

    /// <summary>
    /// Expects a non-null object. Objects with EquipBase take the equipment branch; every other
    /// object is read through Goodsbase, with gem and skin data added when those components are
    /// present.
    /// </summary>
    public 物品存档 物品序列化(GameObject 物品)
    {
        物品存档 物品存档 = new 物品存档();

        if (物品.GetComponent<EquipBase>())
        {
            物品存档.是装备 = true;
            EquipBase 装备组件 = 物品.GetComponent<EquipBase>();
            装备池标记 装备池标记组件 = 物品.GetComponent<装备池标记>();
            // For an object carrying a pool marker, the name of its source prefab is saved instead
            // of the instance name, so loading can find the prefab again. Without a marker, the
            // instance name is used.
            GameObject 原始预制体 = 装备池标记组件 != null ? 装备池标记组件.获取原始预制体() : null;

            物品存档.装备名字 = 装备组件.装备名字;
            物品存档.预制体名字 = 原始预制体 != null ? 原始预制体.name : 物品.name;
            物品存档.装备主描述 = 装备组件.装备主描述;
            // The level is passed through EquipData.限制装备等级 before it is stored, so the record
            // holds the limited value and not the raw one.
            物品存档.等级 = EquipData.限制装备等级(装备组件.等级);
            物品存档.品质 = 装备组件.品质;
            物品存档.最大物理伤害 = 装备组件.最大物理伤害;
            物品存档.最小物理伤害 = 装备组件.最小物理伤害;
            物品存档.最大魔法伤害 = 装备组件.最大魔法伤害;
            物品存档.最小魔法伤害 = 装备组件.最小魔法伤害;
            物品存档.防御 = 装备组件.防御;
            物品存档.移动速度 = 装备组件.移动速度;
            物品存档.暴击概率 = 装备组件.暴击概率;
            物品存档.暴击伤害 = 装备组件.暴击伤害;
            物品存档.闪避率 = 装备组件.闪避率;
            物品存档.成长 = 装备组件.成长;
            物品存档.火焰掌握 = 装备组件.火焰掌握;
            物品存档.冰霜掌握 = 装备组件.冰霜掌握;
            物品存档.神圣掌握 = 装备组件.神圣掌握;
            物品存档.黑暗掌握 = 装备组件.黑暗掌握;
            物品存档.雷电掌握 = 装备组件.雷电掌握;
            物品存档.毒掌握 = 装备组件.毒掌握;
            物品存档.宠物掌握 = 装备组件.宠物掌握;
            物品存档.吸血 = 装备组件.吸血;
            物品存档.反弹伤害 = 装备组件.反弹伤害;
            物品存档.hp = 装备组件.hp;
            物品存档.hp回复 = 装备组件.hp回复;
            物品存档.mp = 装备组件.mp;
            物品存档.mp回复 = 装备组件.mp回复;
            物品存档.冷却缩减 = 装备组件.冷却缩减;
            物品存档.类型 = 装备组件.类型;
            物品存档.套装 = 装备组件.套装;
            物品存档.武器 = 装备组件.武器;
            物品存档.priece = 装备组件.价值;
            物品存档.锁定装备 = 装备组件.锁定装备;

            物品存档.开孔1 = 装备组件.开孔1;
            物品存档.开孔2 = 装备组件.开孔2;
            物品存档.开孔3 = 装备组件.开孔3;
            物品存档.开孔4 = 装备组件.开孔4;
            物品存档.开孔5 = 装备组件.开孔5;
            物品存档.开孔6 = 装备组件.开孔6;
            物品存档.开孔7 = 装备组件.开孔7;

            // The Unity object test turns a missing or destroyed gem into a null socket entry. A
            // filled socket becomes a 镶嵌材料存档 through 镶嵌材料序列化.
            物品存档.镶嵌1 = 装备组件.镶嵌宝石1 ? 镶嵌材料序列化(装备组件.镶嵌宝石1) : null;
            物品存档.镶嵌2 = 装备组件.镶嵌宝石2 ? 镶嵌材料序列化(装备组件.镶嵌宝石2) : null;
            物品存档.镶嵌3 = 装备组件.镶嵌宝石3 ? 镶嵌材料序列化(装备组件.镶嵌宝石3) : null;
            物品存档.镶嵌4 = 装备组件.镶嵌宝石4 ? 镶嵌材料序列化(装备组件.镶嵌宝石4) : null;
            物品存档.镶嵌5 = 装备组件.镶嵌宝石5 ? 镶嵌材料序列化(装备组件.镶嵌宝石5) : null;
            物品存档.镶嵌6 = 装备组件.镶嵌宝石6 ? 镶嵌材料序列化(装备组件.镶嵌宝石6) : null;
            物品存档.镶嵌7 = 装备组件.镶嵌宝石7 ? 镶嵌材料序列化(装备组件.镶嵌宝石7) : null;

            // 保存词条列表
            物品存档.词条列表.Clear(); // 确保列表为空
            // The helper dedupes the affixes and also rewrites the equipment's own list. Null
            // entries are skipped, and each remaining affix is wrapped in its own 词条存档.
            var 当前词条列表 = 获取装备当前词条列表(装备组件);
            if (当前词条列表 != null && 当前词条列表.Count > 0)
            {
                foreach (词条base 词条 in 当前词条列表)
                {
                    if (词条 != null)
                    {
                        var 词条存档 = new 词条存档(词条);
                        物品存档.词条列表.Add(词条存档);
                    }
                }
            }
        }
        else
        {
            // Non-equipment objects are assumed to carry Goodsbase. Its quantity goes into numeber
            // and its value goes into priece.
            Goodsbase 物品组件 = 物品.GetComponent<Goodsbase>();
            物品存档.是装备 = false;
            物品存档.装备名字 = 物品组件.物品名字;
            物品存档.预制体名字 = 物品.name;
            物品存档.装备主描述 = 物品组件.主描述;
            物品存档.品质 = 物品组件.品质;
            物品存档.numeber = 物品组件.数量;
            物品存档.priece = 物品组件.价值;
            物品存档.锁定装备 = 物品组件.锁定装备;

            // Gem stats are mapped onto the item's stat fields. The explicit (int) casts drop any
            // fractional part, so 12.7 would be stored as 12. Only the maximum damage fields are
            // filled; the minimum ones keep their defaults.
            镶嵌材料 镶嵌材料组件 = 物品.GetComponent<镶嵌材料>();
            if (镶嵌材料组件 != null)
            {
                物品存档.核心属性 = (int)镶嵌材料组件.核心;
                物品存档.镶嵌材料数据 = new 镶嵌材料存档(镶嵌材料组件);
                物品存档.最大物理伤害 = (int)镶嵌材料组件.物理伤害;
                物品存档.最大魔法伤害 = (int)镶嵌材料组件.魔法伤害;
                物品存档.防御 = (int)镶嵌材料组件.防御;
                物品存档.移动速度 = 镶嵌材料组件.移动速度;
                物品存档.暴击概率 = 镶嵌材料组件.暴击概率;
                物品存档.暴击伤害 = 镶嵌材料组件.暴击伤害;
                物品存档.闪避率 = 镶嵌材料组件.闪避率;
                物品存档.火焰掌握 = (int)镶嵌材料组件.火焰掌握;
                物品存档.冰霜掌握 = (int)镶嵌材料组件.冰霜掌握;
                物品存档.神圣掌握 = (int)镶嵌材料组件.神圣掌握;
                物品存档.黑暗掌握 = (int)镶嵌材料组件.黑暗掌握;
                物品存档.雷电掌握 = (int)镶嵌材料组件.雷电掌握;
                物品存档.毒掌握 = (int)镶嵌材料组件.毒掌握;
                物品存档.宠物掌握 = (int)镶嵌材料组件.宠物掌握;
                物品存档.吸血 = (int)镶嵌材料组件.吸血;
                物品存档.反弹伤害 = (int)镶嵌材料组件.反弹伤害;
                物品存档.hp = (int)镶嵌材料组件.hp;
                物品存档.hp回复 = 镶嵌材料组件.hp回复;
                物品存档.mp = (int)镶嵌材料组件.mp;
                物品存档.mp回复 = 镶嵌材料组件.mp回复;
                物品存档.冷却缩减 = 镶嵌材料组件.冷却缩减;
            }

            // The skin flag is always written explicitly. Class fit and portrait index are only
            // saved for skins.
            皮肤base 皮肤组件 = 物品.GetComponent<皮肤base>();
            if (皮肤组件 != null)
            {
                物品存档.是皮肤 = true;
                物品存档.适配职业 = 皮肤组件.适配职业;
                物品存档.立绘序号 = 皮肤组件.立绘序号;
            }
            else
            {
                物品存档.是皮肤 = false;
            }
        }
        return 物品存档;
    }

    // 辅助方法：获取装备当前的词条列表（同名词条去重）
    private List<词条base> 获取装备当前词条列表(EquipBase 装备)
    {
        if (装备 == null) return null;

        List<词条base> 结果列表 = new List<词条base>();

        // The affix container is normalised before the children are read, so the lookup below sees
        // the layout that this call produces.
        装备.标准化词条容器();

        // 优先：从装备子物体获取词条
        词条base[] 子词条组件 = 装备.GetComponentsInChildren<词条base>(true);
        if (子词条组件 != null && 子词条组件.Length > 0)
        {
            HashSet<词条base> 覆盖添加 = new HashSet<词条base>();
            int 词条数量 = 子词条组件.Length;
            // The unique-name set is only built when there are more than 6 affix components. With
            // 6 or fewer, repeated unique names are all kept.
            var 唯一词条名称集合 = 词条数量 > 6
                ? new HashSet<string>(StringComparer.Ordinal)
                : null;

            // 不可自然获得的词条：同名只记录属性增伤百分比最高的一条
            var 变异词条集合 = new Dictionary<string, 词条base>(StringComparer.Ordinal);
            // The first pass records, for each name of an affix that cannot be gained naturally,
            // the instance with the highest 属性增伤百分比. Because the test uses a strict greater-than,
            // ties keep the first one seen. For values 10, 25, 25, the first 25 wins.
            for (int i = 0; i < 词条数量; i++)
            {
                词条base t = 子词条组件[i];
                if (t == null) continue;

                if (!string.IsNullOrEmpty(t.词条名称) && 是不可自然获得词条(t.词条名称))
                {
                    词条base 已记录变异;
                    if (!变异词条集合.TryGetValue(t.词条名称, out 已记录变异)
                        || t.属性增伤百分比 > 已记录变异.属性增伤百分比)
                        变异词条集合[t.词条名称] = t;
                }
            }

            // The second pass keeps children in their original order. It drops repeated
            // references, variant instances that lost the first pass, and later copies of a unique
            // name. It also points each kept affix's 父装备 at this equipment.
            for (int i = 0; i < 词条数量; i++)
            {
                词条base 词条 = 子词条组件[i];
                if (词条 == null) continue;

                // 防止同一词条组件被重复添加
                if (!覆盖添加.Add(词条)) continue;

                词条base 同名最高档;
                if (!string.IsNullOrEmpty(词条.词条名称)
                    && 变异词条集合.TryGetValue(词条.词条名称, out 同名最高档)
                    && !ReferenceEquals(同名最高档, 词条))
                    continue; // 非最高档同名词条不保存

                if (唯一词条名称集合 != null && EquipBase.是唯一词条名称(词条.词条名称) && !唯一词条名称集合.Add(词条.词条名称))
                    continue; // 绑定词条全局最多一个，优先保留首个，避免重复叠加百分比

                词条.父装备 = 装备;
                结果列表.Add(词条);
            }
        }

        // 其次：从词条列表获取
        if (结果列表.Count == 0 && 装备.词条列表 != null && 装备.词条列表.Count > 0)
        {
            for (int i = 0; i < 装备.词条列表.Count; i++)
            {
                词条base t = 装备.词条列表[i];
                if (t == null) continue;
                t.父装备 = 装备;
                结果列表.Add(t);
            }
        }

        // ✅ 同步维护装备词条列表的主列表
        if (结果列表.Count > 0)
            装备.词条列表 = 结果列表;

        return 结果列表;
    }

    // 保存前清理存档文件（只保留当前使用的存档文件）
    private void 清理存档目录()
    {
        string dir = Application.persistentDataPath;
        if (!Directory.Exists(dir)) return;

        HashSet<string> keep = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SaveFile.es3.saving",
            "saveback.es3.saving"
        };

        string[] files = Directory.GetFiles(dir);
        int cleanedCount = 0;

        foreach (string f in files)
        {
            string fileName = Path.GetFileName(f);
            string extension = Path.GetExtension(f).ToLowerInvariant();

            if (keep.Contains(fileName)) continue;

            if (fileName.StartsWith("saveback.es3.", StringComparison.OrdinalIgnoreCase))
            {
                // saveback.es3备份和临时文件都是冗余（ES3是单备份机制）
                try
                {
                    FileInfo info = new FileInfo(f);
                    // Read-only files have that flag cleared first, because File.Delete throws on
                    // them.
                    if (info.IsReadOnly) info.IsReadOnly = false;
                    File.Delete(f);
                    cleanedCount++;
                    Debug.Log("[存档清理] 已删除冗余备份: " + fileName);
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("[存档清理] 删除冗余备份失败 " + fileName + ": " + ex.Message);
                }
            }
            else if (fileName.Equals("SaveFile.es3.prev", StringComparison.OrdinalIgnoreCase))
            {
                // 已废弃的旧快照机制，清理历史残留
                try
                {
                    FileInfo info = new FileInfo(f);
                    if (info.IsReadOnly) info.IsReadOnly = false;
                    File.Delete(f);
                    cleanedCount++;
                    Debug.Log("[存档清理] 已删除废弃主档快照: " + fileName);
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("[存档清理] 删除废弃主档快照失败 " + fileName + ": " + ex.Message);
                }
            }
            else if (fileName.EndsWith(".bak", StringComparison.OrdinalIgnoreCase) || fileName.EndsWith(".tmp.bak", StringComparison.OrdinalIgnoreCase))
            {
                // 删除旧版本的备份/回退文件
                try
                {
                    FileInfo info = new FileInfo(f);
                    if (info.IsReadOnly) info.IsReadOnly = false;
                    File.Delete(f);
                    cleanedCount++;
                    Debug.Log("[存档清理] 已删除旧版残留文件: " + fileName);
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("[存档清理] 删除旧版残留文件失败 " + fileName + ": " + ex.Message);
                }
            }
            else if (extension != ".es3" && extension != ".tmp" && !fileName.Contains(".corrupted", StringComparison.OrdinalIgnoreCase))
            {
                // .es3、.tmp 和 .corrupted 文件保留，其他文件类型删除
                try
                {
                    File.Delete(f);
                    cleanedCount++;
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("[存档清理] 删除无关文件失败 " + fileName + ": " + ex.Message);
                }
            }
        }

    }

    // 恢复机制：尝试从临时文件恢复损坏的存档
    private void 尝试从临时文件恢复存档(string 存档目录路径)
    {
        string 主存档 = Path.Combine(存档目录路径, "SaveFile.es3");
        string 临时文件 = Path.Combine(存档目录路径, "SaveFile.es3.tmp");

        // 检查是否存在临时文件
        if (!File.Exists(临时文件))
        {
            return;
        }

        try
        {
            FileInfo tmpInfo = new FileInfo(临时文件);

            if (tmpInfo.Length == 0)
            {
                Debug.Log("[存档恢复] 临时文件为空，跳过恢复并删除");
                try { File.Delete(临时文件); } catch { }
                return;
            }

            // 尝试读取临时文件的第一个字符确认是有效的JSON
            bool 临时文件有效 = false;
            // FileShare.ReadWrite lets this check open the file even while another handle has it
            // open for writing.
            using (FileStream fs = new FileStream(临时文件, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                int 第一个字节 = fs.ReadByte();
                if (第一个字节 == 123) // '{' 是JSON对象开始
                {
                    临时文件有效 = true;
                }
            }

            if (!临时文件有效)
            {
                Debug.LogWarning("[存档恢复] 临时文件不是有效JSON格式，跳过恢复");
                return;
            }

            // 检查主存档是否损坏
            bool 需要恢复 = false;

            // The main save needs restoring when it is missing, has zero length, or does not start
            // with '{'.
            if (!File.Exists(主存档))
            {
                需要恢复 = true;
                Debug.LogWarning("[存档恢复] 主存档不存在，将从临时文件恢复");
            }
            else
            {
                FileInfo 主存档Info = new FileInfo(主存档);
                if (主存档Info.Length == 0)
                {
                    需要恢复 = true;
                    Debug.LogWarning("[存档恢复] 主存档大小为0，将从临时文件恢复");
                }
                else
                {
                    // 快速检查主存档格式
                    using (FileStream fs = new FileStream(主存档, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        int 第一个字节 = fs.ReadByte();
                        if (第一个字节 != 123) // '{'
                        {
                            需要恢复 = true;
                            Debug.LogWarning("[存档恢复] 主存档格式损坏，将从临时文件恢复");
                        }
                    }
                }
            }

            // ✅ 即使主存档格式是{开头的JSON，也可能只有部分数据（写入时进程被kill导致截断）
            // 检查临时文件是否比主存档大得多，如果是则可能是更完整的数据
            if (!需要恢复)
            {
                FileInfo 主Info = new FileInfo(主存档);
                FileInfo 临时Info = new FileInfo(临时文件);
                // 如果临时文件比主存档大超过10KB，优先使用临时文件（可能是更完整的写入）
                if (临时Info.Length > 主Info.Length + 10240)
                {
                    Debug.LogWarning($"[存档恢复] tmp({临时Info.Length}B)比主文件({主Info.Length}B)大超过10KB，用tmp覆盖主文件");
                    需要恢复 = true;
                }
                else
                {
                    // 主存档正常，删除临时文件（由清理阶段处理）
                    Debug.Log("[存档恢复] 主存档正常，临时文件为残留，将在清理阶段删除");
                    return;
                }
            }

            if (需要恢复)
            {
                // 先备份损坏的主存档
                if (File.Exists(主存档))
                {
                    // Copies the current main file to a timestamped ".corrupted_" backup, which
                    // 清理存档目录 keeps. A second restore within the same second overwrites that
                    // backup, and a failed copy is ignored.
                    string 损坏备份=主存档+".corrupted_"+System.DateTime.Now.ToString("yyyyMMdd_HHmmss");
                    try { File.Copy(主存档,损坏备份,true);}catch{}
                    // File.Replace moves the temp file into the main file's place, so the temp
                    // file no longer exists afterwards. When there is no main file, a plain move
                    // does the same.
                    File.Replace(临时文件,主存档,null,true);
                }
                else
                {
                    File.Move(临时文件, 主存档);
                }

                Debug.Log("[存档恢复] ✓ 成功从临时文件恢复主存档！");
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("[存档恢复] 从临时文件恢复失败: " + ex.Message);
        }
    }

    // 更新角色立绘索引（用于转职后同步存档）
    public void 更新角色立绘索引(string 角色名字, int 新立绘索引, character.职业? 新立绘职业 = null)
    {
        // 获取当前存档
        存档类 当前存档 = null;
        switch (序号)
        {
            case 0: 当前存档 = 存档1; break;
            case 1: 当前存档 = 存档2; break;
            case 2: 当前存档 = 存档3; break;
        }

        if (当前存档 == null) return;

        // 在玩家角色中找到该角色并更新立绘索引
        foreach (var 角色 in 当前存档.玩家区)
        {
            if (角色.Cname == 角色名字)
            {
                角色.立绘索引 = 新立绘索引;
                if (新立绘职业.HasValue)
                {
                    角色.立绘职业 = 新立绘职业.Value;
                    角色.立绘职业已设置 = true;
                }
                break; // 找到即停止
            }
        }
    }

    /// <summary>
    /// A thin wrapper that turns a null component into a null record and otherwise builds one
    /// through the 镶嵌材料存档 constructor.
    /// </summary>
    public 镶嵌材料存档 镶嵌材料序列化(镶嵌材料 镶嵌材料组件)
    {
        if (镶嵌材料组件 == null) return null;

        镶嵌材料存档 镶嵌存档 = new 镶嵌材料存档(镶嵌材料组件);

        return 镶嵌存档;
    }

    // 建筑项目持久化：专注于保存和加载建筑项的状态、等级等数据
    public void 保存建筑项(存档类 c)
    {
        if (c == null) return;

        // 尝试通过单例获取家园UI
        家园UI 家园 = 层级.Instance?.家园UI?.GetComponent<家园UI>();
        var 容器 = 家园?.建筑容器;
        if (容器 == null) return;

        c.建筑项库存.Clear();

        for (int i = 0; i < 容器.childCount; i++)
        {
            Transform child = 容器.GetChild(i);
            if (child == null) continue;

            建筑项 建筑 = child.GetComponent<建筑项>();
            if (建筑 == null) continue;

            var 建筑存档 = new 建筑项存档类();
            建筑存档.位置索引 = child.GetSiblingIndex();
            建筑存档.槽位ID = 建筑.槽位ID;
            建筑存档.建筑名称 = 建筑.建筑名称;  // ✅ 保存名称用于匹配修建项
            建筑存档.建筑等级 = 建筑.建筑等级;
            建筑存档.cdkey = 建筑.cdkey;
            建筑存档.状态 = 建筑.状态;

            // 保存入住角色的稳定ID（角色ID），读取时优先用ID匹配（不改名不失效）
            建筑存档.入住角色ID1 = 建筑.入住角色1 != null ? 建筑.入住角色1.角色ID : 0;
            建筑存档.入住角色ID2 = 建筑.入住角色2 != null ? 建筑.入住角色2.角色ID : 0;
            建筑存档.入住角色ID3 = 建筑.入住角色3 != null ? 建筑.入住角色3.角色ID : 0;
            建筑存档.入住角色ID4 = 建筑.入住角色4 != null ? 建筑.入住角色4.角色ID : 0;
            // 旧名字字段：保留用于老格式回退匹配
            建筑存档.入住角色1 = 建筑.入住角色1 != null ? 建筑.入住角色1.Cname : "";
            建筑存档.入住角色2 = 建筑.入住角色2 != null ? 建筑.入住角色2.Cname : "";
            建筑存档.入住角色3 = 建筑.入住角色3 != null ? 建筑.入住角色3.Cname : "";
            建筑存档.入住角色4 = 建筑.入住角色4 != null ? 建筑.入住角色4.Cname : "";

            // 保存远征场景引用
            if (建筑.远征场景 != null)
            {
                建筑存档.远征场景索引 = 建筑.远征场景.transform.GetSiblingIndex();
            }

            c.建筑项库存.Add(建筑存档);
        }
    }

    /// <summary>
    /// Needs characters and the expedition container to be loaded already, because residents and
    /// scenes are looked up in the live hierarchy. Entries are applied in order of their saved
    /// position, and resources and prices are recomputed once after the loop.
    /// </summary>
    public void 读取建筑项(存档类 c)
    {
        if (c == null || c.建筑项库存 == null || c.建筑项库存.Count == 0) return;

        // 尝试通过单例获取家园UI
        家园UI 家园 = 层级.Instance?.家园UI?.GetComponent<家园UI>();
        Transform 容器 = 家园 != null ? 家园.建筑容器 : null;
        if (容器 == null) return;

        var 按位置排序 = c.建筑项库存.OrderBy(x => x.位置索引).ToList();

        foreach (var 存档项 in 按位置排序)
        {
            建筑项 目标项 = null;
            int 实际位置 = 存档项.位置索引;

            // A positive slot ID is matched by scanning the children, and when found it overrides
            // the saved position. Without a match, the saved position is used as a child index.
            if (存档项.槽位ID > 0)
            {
                for (int j = 0; j < 容器.childCount; j++)
                {
                    var child = 容器.GetChild(j);
                    var candidate = child.GetComponent<建筑项>();
                    if (candidate != null && candidate.槽位ID == 存档项.槽位ID)
                    {
                        目标项 = candidate;
                        实际位置 = j;
                        break;
                    }
                }
            }

            if (目标项 == null)
            {
                // Entries whose position is out of range are skipped silently, for example a saved
                // index of 9 when the container has 8 children.
                if (实际位置 < 0 || 实际位置 >= 容器.childCount)
                {
                    continue;
                }
                目标项 = 容器.GetChild(实际位置).GetComponent<建筑项>();
            }

            if (目标项 == null) continue;

            目标项.状态 = 存档项.状态;
            目标项.建筑等级 = 存档项.建筑等级;
            目标项.cdkey = 存档项.cdkey;

            switch (存档项.状态)
            {
                case 建筑项.建筑状态.未开垦:
                    目标项.显示未开垦();
                    break;
                case 建筑项.建筑状态.未修建:
                    目标项.显示未修建();
                    break;
                case 建筑项.建筑状态.已修建:
                    // A built entry takes its image and name from the build option with the same
                    // 建筑名称 before it is shown. If no option matches, the entry is still shown,
                    // just without that sync.
                    var 对应修建项 = 查找修建项(存档项.建筑名称, 家园);
                    if (对应修建项 != null)
                    {
                        对应修建项.同步数据(目标项);
                    }
                    目标项.显示已修建();
                    目标项.显示材质();

                    // 恢复入住角色（优先按角色ID匹配，不受改名限制）
                    目标项.入住角色1 = 存档项.入住角色ID1 > 0 ? 查找角色(存档项.入住角色ID1) : 查找角色(存档项.入住角色1);
                    目标项.入住角色2 = 存档项.入住角色ID2 > 0 ? 查找角色(存档项.入住角色ID2) : 查找角色(存档项.入住角色2);
                    目标项.入住角色3 = 存档项.入住角色ID3 > 0 ? 查找角色(存档项.入住角色ID3) : 查找角色(存档项.入住角色3);
                    目标项.入住角色4 = 存档项.入住角色ID4 > 0 ? 查找角色(存档项.入住角色ID4) : 查找角色(存档项.入住角色4);

                    // 恢复远征场景
                    if (存档项.远征场景索引 != -1 && 远征容器 != null && 存档项.远征场景索引 < 远征容器.childCount)
                    {
                        目标项.远征场景 = 远征容器.GetChild(存档项.远征场景索引).GetComponent<远征选择项>();
                    }

                    // Each resident is re-linked to this building under its slot number, from 1 to
                    // 4. Null residents are passed through as they are.
                    同步角色入驻状态(目标项.入住角色1, 目标项, 1);
                    同步角色入驻状态(目标项.入住角色2, 目标项, 2);
                    同步角色入驻状态(目标项.入住角色3, 目标项, 3);
                    同步角色入驻状态(目标项.入住角色4, 目标项, 4);
                    break;
            }

            // The description is refreshed for every matched entry, whatever its state, using the
            // level restored above.
            目标项.获取描述(目标项.建筑等级);
        }

        家园.计算情绪价值上限();
        GamePlay.Instance.资源.刷新资源();
        GamePlay.Instance.刷新资源();
        家园.计算开垦价格();
    }

    // 辅助方法：根据名称查找修建项（用于同步图片和名称）
    private 修建项 查找修建项(string 名称, 家园UI 家园)
    {
        // Returns the first build option whose name is exactly equal to the given name, or null
        // for an empty name or a missing container.
        if (string.IsNullOrEmpty(名称) || 家园 == null || 家园.修建容器 == null) return null;

        foreach (Transform child in 家园.修建容器)
        {
            var 修建组件 = child.GetComponent<修建项>();
            if (修建组件 != null && 修建组件.建筑名称 == 名称)
            {
                return 修建组件;
            }
        }

        return null;
    }

    // 辅助方法：根据名字查找角色
    private character 查找角色(string 名称)
    {
        // Searches the player layer, then the revive area, then the standby area, and returns the
        // first exact name match. When two characters share a name, the one in the earlier layer
        // wins.
        if (string.IsNullOrEmpty(名称)) return null;

        // 遍历玩家层
        foreach (Transform child in 层级.Instance.玩家层)
        {
            var 角色 = child.GetComponent<character>();
            if (角色 != null && 角色.Cname == 名称)
            {
                return 角色;
            }
        }

        // 遍历复活区
        foreach (Transform child in 层级.Instance.复活区)
        {
            var 角色 = child.GetComponent<character>();
            if (角色 != null && 角色.Cname == 名称)
            {
                return 角色;
            }
        }

        // 遍历待战区
        foreach (Transform child in 层级.Instance.待战区)
        {
            var 角色 = child.GetComponent<character>();
            if (角色 != null && 角色.Cname == 名称)
            {
                return 角色;
            }
        }

        return null;
    }

    // 辅助方法：根据角色ID查找角色（优先使用，稳定不随改名失效）
    private character 查找角色(int 角色ID)
    {
        // Uses the same layer order as the name lookup, but matches on the ID, so a resident is
        // still found after being renamed. IDs of zero or below return null.
        if (角色ID <= 0) return null;

        foreach (Transform child in 层级.Instance.玩家层)
        {
            var 角色 = child.GetComponent<character>();
            if (角色 != null && 角色.角色ID == 角色ID) return 角色;
        }
        foreach (Transform child in 层级.Instance.复活区)
        {
            var 角色 = child.GetComponent<character>();
            if (角色 != null && 角色.角色ID == 角色ID) return 角色;
        }
        foreach (Transform child in 层级.Instance.待战区)
        {
            var 角色 = child.GetComponent<character>();
            if (角色 != null && 角色.角色ID == 角色ID) return 角色;
        }

        return null;
    }
}
