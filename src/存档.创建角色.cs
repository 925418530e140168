/*
 * Rebuilds a live character GameObject from a saved 角色存档 record and looks up saved equipment
 * prefabs through a lazily built global index. 创建角色 chooses an appearance prefab: the 幻化 asset by
 * ID, then a cached Resources path, then the default appearance. It instantiates that prefab under
 * the given layer, copies the saved stats, restores talents, equipment and skills, and clamps
 * HP/MP. The three player-side layers (玩家层, 复活区, 待战区) mark the character as a player, run talent
 * restore and postpone skill-instance setup, while any other layer does that setup immediately.
 * The equipment, item and affix index is filled once from several sources, keyed by raw and
 * normalized names, and guarded by _全局读档资源索引已构建.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using DG.Tweening;
using UnityEngine;
using Debug = UnityEngine.Debug;

public partial class 存档 : MonoBehaviour
{
    /// <summary>
    /// Returns the character's GameObject, or null on any failed step. An exception anywhere in the
    /// outer try is swallowed and also yields null, so callers see a missing character rather than
    /// an error.
    /// </summary>
    public GameObject 创建角色(角色存档 c, Transform 层)
    {
        try
        {
            // A null record or parent layer, or a negative 立绘索引, aborts before anything is
            // instantiated.
            if (c == null || 层 == null) return null;
            if (c.立绘索引 < 0) return null;
            GameObject 角色外观预制体 = null;
            GameObject 附加幻化预制体 = null;
            bool 需叠加脚本分离幻化 = false;
            bool 已按ID取幻化 = false;
            // The ID lookup runs first. 已按ID取幻化 is set only when a prefab was actually found,
            // which decides whether the path fallback below runs.
            if (c.使用幻化 && !string.IsNullOrEmpty(c.当前幻化ID))
            {
                try
                {
                    幻化base 当前幻化资产 = 幻化管理器.Instance != null ? 幻化管理器.Instance.查找幻化(c.当前幻化ID) : null;
                    GameObject 幻化预制体 = 当前幻化资产 != null ? 当前幻化资产.获取幻化预制体() : null;
                    if (幻化预制体 != null)
                    {
                        // A 幻化 prefab that carries full character components replaces the body
                        // prefab. Otherwise the normal body is used and this prefab is kept as an
                        // appearance-only overlay, applied at the very end.
                        if (幻化外观适配器.具备完整角色组件(幻化预制体))
                            角色外观预制体 = 幻化预制体;
                        else
                        {
                            附加幻化预制体 = 幻化预制体;
                            需叠加脚本分离幻化 = true;
                        }
                        // Rewrites the saved path to the asset's current path, so the value later
                        // copied onto the component matches the prefab that was found by ID.
                        if (当前幻化资产 != null && !string.IsNullOrEmpty(当前幻化资产.幻化资源路径) && c.当前幻化资源路径 != 当前幻化资产.幻化资源路径)
                            c.当前幻化资源路径 = 当前幻化资产.幻化资源路径;
                        已按ID取幻化 = true;
                    }
                    else
                    {
                        Debug.LogWarning("[幻化] 读档时按ID恢复幻化失败: 角色=" + c.Cname + ", 幻化ID=" + c.当前幻化ID);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("[幻化] 读档时按ID恢复幻化异常: 角色=" + c.Cname + ", 幻化ID=" + c.当前幻化ID + ", err=" + e.Message);
                }
            }
            // The path fallback runs only when 幻化 is on and the ID route failed or had no ID.
            // Errors here are ignored silently and fall through to the default appearance.
            if (c.使用幻化 && !已按ID取幻化 && !string.IsNullOrEmpty(c.当前幻化资源路径))
            {
                try
                {
                    GameObject 快照幻化模型 = 从缓存读取角色外观资源(c.当前幻化资源路径);
                    if (快照幻化模型 != null)
                    {
                        if (幻化外观适配器.具备完整角色组件(快照幻化模型))
                            角色外观预制体 = 快照幻化模型;
                        else
                        {
                            附加幻化预制体 = 快照幻化模型;
                            需叠加脚本分离幻化 = true;
                        }
                    }
                }
                catch { }
            }
            // With no usable 幻化 body, the regular appearance for the record is used. If that is
            // also missing, the method returns null.
            if (角色外观预制体 == null) 角色外观预制体 = 获取角色外观预制体(c);
            if (角色外观预制体 == null) return null;
            GameObject 角色 = UnityEngine.Object.Instantiate(角色外观预制体, 层);
            if (角色 == null) return null;
            character 角色组件 = 角色.GetComponent<character>();
            // An instance without a character component is destroyed at once, so no half-built
            // object stays under the layer.
            if (角色组件 == null)
            {
                UnityEngine.Object.Destroy(角色);
                return null;
            }
            if (层 == 层级.Instance.玩家层 || 层 == 层级.Instance.复活区 || 层 == 层级.Instance.待战区)
                角色组件.标记为玩家角色();
            try
            {
                // A positive saved ID is kept and any other value gets a fresh ID. If generation
                // throws, the ID stays as the prefab had it.
                角色组件.角色ID = c.角色ID > 0 ? c.角色ID : 生成角色ID();
            }
            catch { }
            // Runs before the field copies below, so every saved value assigned afterwards
            // overrides whatever this initializer set for the same field.
            角色组件.读档后初始化();
            角色组件.Cname = c.Cname;
            角色组件.isboy = c.isboy;
            角色组件.level = c.level;
            角色组件.最小物理伤害 = c.最小物理伤害;
            角色组件.最小魔法伤害 = c.最小魔法伤害;
            角色组件.最大物理伤害 = c.最大物理伤害;
            角色组件.最大魔法伤害 = c.最大魔法伤害;
            角色组件.防御 = c.防御;
            角色组件.移动速度 = c.移动速度;
            角色组件.暴击概率 = c.暴击概率;
            角色组件.暴击伤害 = c.暴击伤害;
            角色组件.闪避率 = c.闪避率;
            角色组件.火焰掌握 = c.火焰掌握;
            角色组件.冰霜掌握 = c.冰霜掌握;
            角色组件.雷电掌握 = c.雷电掌握;
            角色组件.神圣掌握 = c.神圣掌握;
            角色组件.黑暗掌握 = c.黑暗掌握;
            角色组件.毒掌握 = c.毒掌握;
            角色组件.宠物掌握 = c.宠物掌握;
            角色组件.反弹伤害 = c.反弹伤害;
            角色组件.吸血 = c.吸血;
            角色组件.hp = c.hp;
            角色组件.maxhp = c.maxhp;
            角色组件.mp = c.mp;
            角色组件.maxmp = c.maxmp;
            角色组件.exp = c.exp;
            角色组件.maxexp = c.maxexp;
            // A non-positive growth falls back to 1. For example, a saved 0 or -0.5 becomes 1f.
            角色组件.成长 = c.成长 <= 0f ? 1f : c.成长;
            角色组件.hp回复 = c.hp回复;
            角色组件.mp回复 = c.mp回复;
            角色组件.已保留职业 = c.已保留职业;
            // The rebirth count is clamped to 0..2, so a saved 5 becomes 2 and -1 becomes 0.
            角色组件.转生次数 = Mathf.Clamp(c.转生次数, 0, 2);
            角色组件.立绘索引 = c.立绘索引;
            // Older saves with no portrait job use the saved job. The flag is then forced true, so
            // the next save carries an explicit value.
            角色组件.立绘职业 = c.立绘职业已设置 ? c.立绘职业 : c.角色职业;
            角色组件.立绘职业已设置 = true;
            角色组件.当前皮肤ID = c.当前皮肤ID;
            角色组件.当前皮肤资源路径 = c.当前皮肤资源路径;
            角色组件.使用独立皮肤预制体 = c.使用独立皮肤预制体;
            角色组件.使用幻化 = c.使用幻化;
            角色组件.当前幻化ID = c.当前幻化ID;
            角色组件.当前幻化资源路径 = c.当前幻化资源路径;
            角色组件.冷却缩减 = c.冷却缩减;
            角色组件.品质 = c.品质;
            角色组件.角色锁定 = c.角色锁定;
            // In any version other than 正式, a job outside demo允许职业表 is replaced by 战士. The full
            // version copies the job unchanged.
            if (GamePlay.Instance.版本 != GamePlay.游戏版本.正式)
            {
                if (GamePlay.Instance.demo允许职业表.Contains(c.角色职业))
                {
                    角色组件.角色职业 = c.角色职业;
                }
                else
                {
                    角色组件.角色职业 = character.职业.战士;
                }
            }
            else
            {
                角色组件.角色职业 = c.角色职业;
            }
            try
            {
                // Talents are restored only on player-side layers. The one-shot reset flag takes
                // precedence over the compatibility load, and both paths raise _旧版天赋需保存. A talent
                // failure is only logged, and the character is still built.
                if (层 == 层级.Instance.玩家层 || 层 == 层级.Instance.复活区 || 层 == 层级.Instance.待战区)
                {
                    if (_本次读档需要一次性重置天赋)
                    {
                        角色组件.初始化玩家天赋_重置为零();
                        _旧版天赋需保存 = true;
                    }
                    else if (角色组件.初始化天赋_读档兼容(c.天赋))
                    {
                        _旧版天赋需保存 = true;
                    }
                }
            }
            catch (Exception e)
            {
                string name = 角色组件 != null ? 角色组件.Cname : null;
                // Logs -1 as the talent count when the saved list is null.
                Debug.LogError($"[存档] 天赋初始化异常: {name} 职业={角色组件?.角色职业} 存档天赋数={c.天赋?.Count ?? -1} err={e.Message}");
            }
            // The equipment and skill holders are created only when the prefab lacks them.
            // Equipment items and skills below are parented under these holders, so they must
            // exist first.
            if (角色组件.装备层 == null) 角色组件.装备层 = Instantiate(GamePlay.Instance.装备层, 角色组件.transform).GetComponent<装备层>();
            if (角色组件.技能表 == null)
            {
                GameObject 技能表 = new GameObject("技能表");
                技能表.transform.SetParent(角色组件.transform);
                角色组件.技能表 = 技能表.transform;
            }
            // Removes anything already sitting in the slot transforms before the saved items are
            // created, so each slot ends up holding only the saved item.
            清理读档前残留装备(角色组件);
            if (c.头盔 != null)
            {
                // Each slot follows the same pattern: create the item under its slot transform,
                // keep the reference only if it has an EquipBase, then set the wearer back to this
                // character.
                GameObject 头盔 = 创建单个物品(c.头盔, 角色组件.装备层.头盔);
                if (头盔 != null)
                {
                    角色组件.头盔 = 头盔.GetComponent<EquipBase>();
                    if (角色组件.头盔 != null)
                        角色组件.头盔.穿戴者 = 角色组件;
                }
            }
            if (c.手套 != null)
            {
                GameObject 手套 = 创建单个物品(c.手套, 角色组件.装备层.手套);
                if (手套 != null)
                {
                    角色组件.手套 = 手套.GetComponent<EquipBase>();
                    if (角色组件.手套 != null)
                        角色组件.手套.穿戴者 = 角色组件;
                }
            }
            if (c.衣服 != null)
            {
                GameObject 衣服 = 创建单个物品(c.衣服, 角色组件.装备层.衣服);
                if (衣服 != null)
                {
                    角色组件.衣服 = 衣服.GetComponent<EquipBase>();
                    if (角色组件.衣服 != null)
                        角色组件.衣服.穿戴者 = 角色组件;
                }
            }
            if (c.裤子 != null)
            {
                GameObject 裤子 = 创建单个物品(c.裤子, 角色组件.装备层.裤子);
                if (裤子 != null)
                {
                    角色组件.裤子 = 裤子.GetComponent<EquipBase>();
                    if (角色组件.裤子 != null)
                        角色组件.裤子.穿戴者 = 角色组件;
                }
            }
            if (c.鞋子 != null)
            {
                GameObject 鞋子 = 创建单个物品(c.鞋子, 角色组件.装备层.鞋子);
                if (鞋子 != null)
                {
                    角色组件.鞋子 = 鞋子.GetComponent<EquipBase>();
                    if (角色组件.鞋子 != null)
                        角色组件.鞋子.穿戴者 = 角色组件;
                }
            }
            if (c.武器 != null)
            {
                GameObject 武器 = 创建单个物品(c.武器, 角色组件.装备层.武器);
                if (武器 != null)
                {
                    角色组件.武器 = 武器.GetComponent<EquipBase>();
                    if (角色组件.武器 != null)
                        角色组件.武器.穿戴者 = 角色组件;
                }
            }
            if (c.副手 != null)
            {
                GameObject 副手 = 创建单个物品(c.副手, 角色组件.装备层.副手);
                if (副手 != null)
                {
                    角色组件.副手 = 副手.GetComponent<EquipBase>();
                    if (角色组件.副手 != null)
                        角色组件.副手.穿戴者 = 角色组件;
                }
            }
            if (c.饰品 != null)
            {
                GameObject 饰品 = 创建单个物品(c.饰品, 角色组件.装备层.饰品);
                if (饰品 != null)
                {
                    角色组件.饰品 = 饰品.GetComponent<EquipBase>();
                    if (角色组件.饰品 != null)
                        角色组件.饰品.穿戴者 = 角色组件;
                }
            }
            // Set bonuses are counted once, after all eight slots have been filled.
            if (角色组件.套装层 != null)
                角色组件.套装层.统计套装();
            if (c.普攻 != null)
            {
                // The skill is created first and then given its saved level. 根据等级升级 applies that
                // level to the skill's values.
                角色组件.普攻 = 创建技能(c.普攻, 角色组件.角色职业, "普通攻击", 角色组件.技能表);
                if (角色组件.普攻 != null)
                {
                    角色组件.普攻.等级 = c.普攻.技能等级;
                    角色组件.普攻.GetComponent<技能成长>().根据等级升级();
                }
            }
            if (c.战技 != null)
            {
                角色组件.战技 = 创建技能(c.战技, 角色组件.角色职业, "战技", 角色组件.技能表);
                if (角色组件.战技 != null)
                {
                    角色组件.战技.等级 = c.战技.技能等级;
                    角色组件.战技.GetComponent<技能成长>().根据等级升级();
                }
            }
            if (c.终结技 != null)
            {
                技能存档 终结技存档 = c.终结技;
                // A saved 纯阳剑 finisher is swapped for the job's default finisher record, keeping
                // the saved level with a minimum of 1. A saved level of 0 becomes 1, and that
                // replaced record's level is what gets assigned below.
                if (终结技存档 != null && 终结技存档.技能名 == "纯阳剑")
                {
                    技能存档 神话默认 = 东方神话效果辅助.序列化职业默认终结技存档(角色组件);
                    if (神话默认 != null)
                    {
                        神话默认.技能等级 = 终结技存档.技能等级 > 0 ? 终结技存档.技能等级 : 1;
                        终结技存档 = 神话默认;
                    }
                }
                角色组件.终结技 = 创建技能(终结技存档, 角色组件.角色职业, "终结技", 角色组件.技能表);
                if (角色组件.终结技 != null)
                {
                    角色组件.终结技.等级 = 终结技存档.技能等级;
                    角色组件.终结技.GetComponent<技能成长>().根据等级升级();
                }
            }
            if (c.被动技能 != null)
            {
                角色组件.被动技能 = 创建被动(c.被动技能, 角色组件.角色职业, "被动技能", 角色组件.技能表);
                if (角色组件.被动技能 != null)
                {
                    角色组件.被动技能.等级 = c.被动技能.技能等级;
                    角色组件.被动技能.GetComponent<技能成长>().根据等级升级();
                }
            }
            // Player-side layers skip stat refresh and skill binding here. Characters on any other
            // layer get both now.
            bool 延后初始化实例 = 层 == 层级.Instance.玩家层 || 层 == 层级.Instance.待战区 || 层 == 层级.Instance.复活区;
            if (!延后初始化实例)
            {
                角色组件.刷新被动和装备属性();
                初始化读档技能实例(角色组件);
            }
            // Only 玩家层 restores HP to full. 复活区 and 待战区 keep the saved HP, clamped to the maximum.
            同步读档后生命魔法字段(角色组件, 层 == 层级.Instance.玩家层);
            // The appearance-only overlay is applied last, after the component and its equipment
            // exist.
            if (需叠加脚本分离幻化 && 附加幻化预制体 != null)
            {
                幻化外观适配器.应用仅外观(角色组件, 附加幻化预制体);
            }
            return 角色组件.gameObject;
        }
        catch (Exception) { }
        return null;
    }

    /// <summary>
    /// Empties all eight equipment slot transforms and clears the matching references, so stale
    /// items cannot stay linked to the character.
    /// </summary>
    private void 清理读档前残留装备(character 角色)
    {
        if (角色 == null || 角色.装备层 == null) return;
        清理装备槽位子物体(角色.装备层.头盔);
        清理装备槽位子物体(角色.装备层.手套);
        清理装备槽位子物体(角色.装备层.衣服);
        清理装备槽位子物体(角色.装备层.裤子);
        清理装备槽位子物体(角色.装备层.鞋子);
        清理装备槽位子物体(角色.装备层.武器);
        清理装备槽位子物体(角色.装备层.副手);
        清理装备槽位子物体(角色.装备层.饰品);
        角色.头盔 = null;
        角色.手套 = null;
        角色.衣服 = null;
        角色.裤子 = null;
        角色.鞋子 = null;
        角色.武器 = null;
        角色.副手 = null;
        角色.饰品 = null;
    }

    private void 清理装备槽位子物体(Transform 槽位)
    {
        if (槽位 == null || 槽位.childCount <= 0) return;
        // Iterates backwards because detaching a child shifts the indexes of the later ones.
        // Detaching and deactivating first removes the child from the slot immediately, since
        // Destroy only takes effect at the end of the frame.
        for (int i = 槽位.childCount - 1; i >= 0; i--)
        {
            Transform child = 槽位.GetChild(i);
            if (child == null) continue;
            child.SetParent(null, false);
            child.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// The maximum falls back from maxhp to true_maxHP and then to 1. With maxhp 0 and true_maxHP
    /// 500 the maximum is 500, and with both 0 it is 1. Current values are clamped to 0..max, so hp
    /// 900 with max 500 becomes 500. The true_* fields are then mirrored from the clamped values.
    /// </summary>
    private void 同步读档后生命魔法字段(character 角色, bool 玩家层读档回满生命 = false)
    {
        if (角色 == null) return;
        long 血上限 = 角色.maxhp > 0 ? 角色.maxhp : (角色.true_maxHP > 0 ? 角色.true_maxHP : 1);
        long 魔上限 = 角色.maxmp > 0 ? 角色.maxmp : (角色.true_maxMP > 0 ? 角色.true_maxMP : 1);
        角色.maxhp = 血上限;
        角色.maxmp = 魔上限;
        if (玩家层读档回满生命)
            角色.读档后保持满状态到 = Time.realtimeSinceStartup + 3f;
        角色.hp = 玩家层读档回满生命 ? 角色.maxhp : Math.Max(0, Math.Min(角色.hp, 角色.maxhp));
        角色.mp = Math.Max(0, Math.Min(角色.mp, 角色.maxmp));
        角色.true_maxHP = 角色.maxhp;
        角色.true_maxMP = 角色.maxmp;
        角色.true_hp = 角色.hp;
        角色.true_mp = 角色.mp;
    }

    /// <summary>
    /// Binds each active skill to its caster. A cooldown counter above its duration is reset, so
    /// CDkey 12 with CDtime 8 becomes 0.
    /// </summary>
    private void 初始化读档技能实例(character 角色)
    {
        if (角色 == null) return;
        if (角色.普攻 != null)
        {
            角色.普攻.释放者 = 角色;
            if (角色.普攻.CDkey > 角色.普攻.CDtime)
                角色.普攻.CDkey = 0f;
        }
        if (角色.战技 != null)
        {
            角色.战技.释放者 = 角色;
            if (角色.战技.CDkey > 角色.战技.CDtime)
                角色.战技.CDkey = 0f;
        }
        if (角色.终结技 != null)
        {
            角色.终结技.释放者 = 角色;
            if (角色.终结技.CDkey > 角色.终结技.CDtime)
                角色.终结技.CDkey = 0f;
        }
        // The character may act only if at least one of the three active skills exists.
        if (角色.普攻 != null || 角色.战技 != null || 角色.终结技 != null)
            角色.允许行为 = true;
    }

    /// <summary>
    /// Caches by path, including a null result, so a missing resource is not reloaded from
    /// Resources on every call.
    /// </summary>
    private GameObject 从缓存读取角色外观资源(string 资源路径)
    {
        if (string.IsNullOrEmpty(资源路径)) return null;
        if (_角色外观资源缓存.TryGetValue(资源路径, out var 缓存预制体))
            return 缓存预制体;
        var 预制体 = UnityEngine.Resources.Load<GameObject>(资源路径);
        _角色外观资源缓存[资源路径] = 预制体;
        return 预制体;
    }

    /// <summary>
    /// Finds managers even when they are inactive and loads the index asset once. It then lets each
    /// table add its runtime entries, and null managers are skipped.
    /// </summary>
    private void 确保读档依赖引用()
    {
        if (装备管理 == null)
            装备管理 = FindFirstObjectByType<装备管理>(FindObjectsInactive.Include);
        if (物品管理 == null)
            物品管理 = FindFirstObjectByType<物品管理>(FindObjectsInactive.Include);
        if (技能层级 == null)
            技能层级 = FindFirstObjectByType<技能层级表>(FindObjectsInactive.Include);
        if (_读档资源索引资产 == null)
            _读档资源索引资产 = UnityEngine.Resources.Load<读档资源索引资产>("读档资源索引");
        装备管理?.运行时补全装备表();
        物品管理?.运行时补全物品表();
        GamePlay.Instance?.掉率配置?.运行时补全原始表();
    }

    /// <summary>
    /// Yields the thirteen equipment lists in a fixed order, or nothing when there is no equipment
    /// manager. Individual lists may be null.
    /// </summary>
    private IEnumerable<List<EquipBase>> 获取全部装备表()
    {
        if (装备管理 == null) yield break;
        yield return 装备管理.剑;
        yield return 装备管理.斧;
        yield return 装备管理.长柄;
        yield return 装备管理.法杖;
        yield return 装备管理.弓;
        yield return 装备管理.盾;
        yield return 装备管理.副手;
        yield return 装备管理.头盔;
        yield return 装备管理.衣服;
        yield return 装备管理.裤子;
        yield return 装备管理.靴子;
        yield return 装备管理.护手;
        yield return 装备管理.饰品;
    }

    /// <summary>
    /// The first registration for a key wins. Each prefab is stored under both its raw name and its
    /// normalized name, so either spelling of the saved name can hit.
    /// </summary>
    private static void 注册读档键(Dictionary<string, GameObject> 索引, string 名称, GameObject 预制体)
    {
        if (索引 == null || 预制体 == null || string.IsNullOrWhiteSpace(名称)) return;
        if (!索引.ContainsKey(名称)) 索引[名称] = 预制体;
        string 规范化名称 = 规范化存档键(名称);
        if (!string.IsNullOrEmpty(规范化名称) && !索引.ContainsKey(规范化名称))
            索引[规范化名称] = 预制体;
    }

    /// <summary>
    /// The dedup set keeps a prefab from entering the candidate list twice. Only prefabs with an
    /// EquipBase are registered, under the equipment name and the prefab name.
    /// </summary>
    private void 注册全局装备读档候选(GameObject 预制体, HashSet<GameObject> 去重)
    {
        if (预制体 == null || !去重.Add(预制体)) return;
        EquipBase 装备 = 预制体.GetComponent<EquipBase>();
        if (装备 == null) return;
        _全局装备读档候选列表.Add(预制体);
        注册读档键(_全局装备读档索引, 装备.装备名字, 预制体);
        注册读档键(_全局装备读档索引, 预制体.name, 预制体);
    }

    private void 注册全局物品读档候选(GameObject 预制体)
    {
        if (预制体 == null) return;
        Goodsbase 物品 = 预制体.GetComponent<Goodsbase>();
        if (物品 == null) return;
        // The item cache is created lazily with case-insensitive keys.
        if (_物品预制体缓存 == null)
            _物品预制体缓存 = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
        注册读档键(_物品预制体缓存, 物品.物品名字, 预制体);
        注册读档键(_物品预制体缓存, 预制体.name, 预制体);
    }

    private void 注册全局词条读档候选(GameObject 预制体)
    {
        if (预制体 == null) return;
        词条base 词条 = 预制体.GetComponent<词条base>();
        if (词条 == null) return;
        注册读档键(_全局词条预制体缓存, 词条.词条名称, 预制体);
        注册读档键(_全局词条预制体缓存, 预制体.name, 预制体);
    }

    /// <summary>
    /// Builds the index once. Source order matters, because the first registration for a key wins:
    /// manager tables, the item table, the index asset, drop-config affixes, then the title-screen
    /// drop pools.
    /// </summary>
    private void 确保全局读档资源索引()
    {
        if (_全局读档资源索引已构建) return;
        Stopwatch 总计时 = Stopwatch.StartNew();
        确保读档依赖引用();
        HashSet<GameObject> 去重 = new HashSet<GameObject>();
        _全局装备读档候选列表.Clear();
        _全局装备读档索引.Clear();
        _全局词条预制体缓存.Clear();

        Stopwatch 分项计时 = Stopwatch.StartNew();

        // 装备管理仍由对象承载时，直接复用现有装备表补建索引。
        foreach (List<EquipBase> 装备表 in 获取全部装备表())
        {
            if (装备表 == null) continue;
            for (int i = 0; i < 装备表.Count; i++)
            {
                注册全局装备读档候选(装备表[i] != null ? 装备表[i].gameObject : null, 去重);
            }
        }
        分项计时.Restart();

        if (物品管理 != null && 物品管理.物品表 != null)
        {
            for (int i = 0; i < 物品管理.物品表.Count; i++)
            {
                注册全局物品读档候选(物品管理.物品表[i] != null ? 物品管理.物品表[i].gameObject : null);
            }
        }
        分项计时.Restart();

        if (_读档资源索引资产 != null)
        {
            for (int i = 0; i < _读档资源索引资产.装备预制体列表.Count; i++)
                注册全局装备读档候选(_读档资源索引资产.装备预制体列表[i], 去重);
            for (int i = 0; i < _读档资源索引资产.物品预制体列表.Count; i++)
                注册全局物品读档候选(_读档资源索引资产.物品预制体列表[i]);
            for (int i = 0; i < _读档资源索引资产.词条预制体列表.Count; i++)
                注册全局词条读档候选(_读档资源索引资产.词条预制体列表[i]);
        }
        分项计时.Restart();

        装备掉率配置 装备掉率 = GamePlay.Instance != null ? GamePlay.Instance.掉率配置 : null;
        if (装备掉率 != null)
        {
            List<GameObject> 全部词条 = 装备掉率.获取全部词条预制体();
            if (全部词条 != null)
            {
                for (int i = 0; i < 全部词条.Count; i++)
                {
                    注册全局词条读档候选(全部词条[i]);
                }
            }
        }
        分项计时.Restart();

        // 普通敌人掉落池只会掉装备/物品，索引构建时再只读并入对应池子。
        标题画面 标题控制 = 层级.Instance?.标题画面?.GetComponent<标题画面>();
        装备掉率配置 掉落管理 = 标题控制 != null ? 标题控制.掉落管理 : null;
        if (掉落管理 != null)
        {
            List<List<GameObject>> 物品掉落池 = new List<List<GameObject>>
            {
                掉落管理.优质物品掉落表,
                掉落管理.稀有物品掉落表,
                掉落管理.史诗物品掉落表,
                掉落管理.传说物品掉落表,
                掉落管理.神器物品掉落表
            };

            for (int i = 0; i < 物品掉落池.Count; i++)
            {
                List<GameObject> 掉落列表 = 物品掉落池[i];
                if (掉落列表 == null) continue;
                for (int j = 0; j < 掉落列表.Count; j++)
                {
                    GameObject 候选预制体 = 掉落列表[j];
                    注册全局物品读档候选(候选预制体);
                    注册全局装备读档候选(候选预制体, 去重);
                }
            }
        }

        // When the asset was missing or a set came out empty, a second load of the index asset is
        // tried, but only if the asset itself is still null.
        if (_读档资源索引资产 == null
            || _全局装备读档候选列表.Count == 0
            || _物品预制体缓存 == null
            || _物品预制体缓存.Count == 0
            || _全局词条预制体缓存.Count == 0)
        {
            if (_读档资源索引资产 == null)
            {
                分项计时.Restart();
                _读档资源索引资产 = UnityEngine.Resources.Load<读档资源索引资产>("读档资源索引");
                if (_读档资源索引资产 != null)
                {
                    for (int i = 0; i < _读档资源索引资产.装备预制体列表.Count; i++)
                        注册全局装备读档候选(_读档资源索引资产.装备预制体列表[i], 去重);
                    for (int i = 0; i < _读档资源索引资产.物品预制体列表.Count; i++)
                        注册全局物品读档候选(_读档资源索引资产.物品预制体列表[i]);
                    for (int i = 0; i < _读档资源索引资产.词条预制体列表.Count; i++)
                        注册全局词条读档候选(_读档资源索引资产.词条预制体列表[i]);
                }
            }
        }
        // The flag is set even if every source was empty, so later lookups do not rebuild the
        // index.
        _全局读档资源索引已构建 = true;
        总计时.Stop();
    }

    /// <summary>
    /// Names match case-insensitively, or when their normalized forms are equal. A normalized form
    /// that comes out empty never matches.
    /// </summary>
    private static bool 名称匹配存档字段(string 查询名, string 候选名)
    {
        if (string.IsNullOrWhiteSpace(查询名) || string.IsNullOrWhiteSpace(候选名)) return false;
        if (string.Equals(查询名, 候选名, StringComparison.OrdinalIgnoreCase)) return true;
        string 规范化查询名 = 规范化存档键(查询名);
        string 规范化候选名 = 规范化存档键(候选名);
        return !string.IsNullOrEmpty(规范化查询名) && 规范化查询名 == 规范化候选名;
    }
    /// <summary>
    /// A candidate is compatible only if its equipment type equals the saved type.
    /// </summary>
    private static bool 装备候选与存档兼容(物品存档 存档物品, EquipBase 装备)
    {
        if (存档物品 == null || 装备 == null) return false;

        if (存档物品.类型 == EquipBase.装备类型.武器)
            return 装备.类型 == EquipBase.装备类型.武器;

        return 装备.类型 == 存档物品.类型;
    }

    /// <summary>
    /// Lookup order is an exact key hit on the prefab name, then an exact key hit on the equipment
    /// name, each checked for type. After that comes a linear scan that returns the first
    /// type-compatible candidate whose names match. A key hit with the wrong type falls through to
    /// the scan.
    /// </summary>
    private GameObject 从全局索引匹配装备预制体(物品存档 w)
    {
        if (w == null) return null;
        // Builds the global index on the first lookup.
        确保全局读档资源索引();

        if (!string.IsNullOrEmpty(w.预制体名字)
            && _全局装备读档索引.TryGetValue(w.预制体名字, out var 按预制体名直接命中)
            && 装备候选与存档兼容(w, 按预制体名直接命中 != null ? 按预制体名直接命中.GetComponent<EquipBase>() : null))
        {
            return 按预制体名直接命中;
        }
        if (!string.IsNullOrEmpty(w.装备名字)
            && _全局装备读档索引.TryGetValue(w.装备名字, out var 按装备名直接命中)
            && 装备候选与存档兼容(w, 按装备名直接命中 != null ? 按装备名直接命中.GetComponent<EquipBase>() : null))
        {
            return 按装备名直接命中;
        }

        for (int i = 0; i < _全局装备读档候选列表.Count; i++)
        {
            GameObject 候选 = _全局装备读档候选列表[i];
            if (候选 == null) continue;

            EquipBase 候选装备 = 候选.GetComponent<EquipBase>();
            if (!装备候选与存档兼容(w, 候选装备)) continue;

            if (!名称匹配存档字段(w.预制体名字, 候选.name) && !名称匹配存档字段(w.装备名字, 候选.name) && !名称匹配存档字段(w.装备名字, 候选装备 != null ? 候选装备.装备名字 : null))
            {
                continue;
            }
            return 候选;
        }

        return null;
    }

}
