/*
 * Merges each class's own skill table with the common table of its class group, one list per skill
 * type, and caches the merged lists by class and type. It also caches name lookups of SkillBase
 * and 被动技能 prefabs found in those lists. 按名称获取技能预制体 and 按名称获取被动预制体 build on 获得技能表, so a type's
 * list is merged at most once. 预热缓存_分帧 fills both caches ahead of time, one class-and-type pair
 * per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class 技能层级表 : MonoBehaviour
{
    /// <summary>
    /// Keyed by 获取列表缓存键; each value is the merged list that 获得技能表 returned for that class and type.
    /// </summary>
    private readonly Dictionary<string, List<GameObject>> _技能列表缓存 = new Dictionary<string, List<GameObject>>();
    /// <summary>
    /// Keyed by 获取技能缓存键 (class, type and name). It is filled by name lookups and by the warm-up
    /// coroutine.
    /// </summary>
    private readonly Dictionary<string, SkillBase> _技能预制体缓存 = new Dictionary<string, SkillBase>();
    private readonly Dictionary<string, 被动技能> _被动预制体缓存 = new Dictionary<string, 被动技能>();
    /// <summary>
    /// Set only after the warm-up coroutine reaches its end. If the coroutine is stopped partway,
    /// the flag stays false and the next run starts again from the first class.
    /// </summary>
    private bool _已预热缓存;

    public 技能表 刺客通用;
    public 技能表 刺客;
    public 技能表 忍者;
    public 技能表 暗影猎手;

    public 技能表 守墓人通用;
    public 技能表 守墓人;
    public 技能表 死亡骑士;
    public 技能表 死灵法师;

    public 技能表 弓箭手通用;
    public 技能表 弓箭手;
    public 技能表 猎人;
    public 技能表 精灵游侠;

    public 技能表 战士通用;
    public 技能表 战士;
    public 技能表 狂战士;
    public 技能表 骑士;

    public 技能表 武僧通用;
    public 技能表 武僧;
    public 技能表 剑宗;
    public 技能表 气宗;

    public 技能表 法师通用;
    public 技能表 法师;
    public 技能表 冰法师;
    public 技能表 雷法师;

    public 技能表 炼金术士通用;
    public 技能表 炼金术士;
    public 技能表 发明家;
    public 技能表 火焰术士;

    public 技能表 牧师通用;
    public 技能表 牧师;
    public 技能表 主教;
    public 技能表 神眷者;

    /// <summary>
    /// Returns the class's own entries first and its group's common entries after them. The result
    /// is the cached list instance itself, so a caller that adds or removes items changes what
    /// later calls return.
    /// </summary>
    public List<GameObject> 获得技能表(character.职业 职业, string 类型)
    {
        string 缓存键 = 获取列表缓存键(职业, 类型);
        // The null check means a cached null entry is rebuilt rather than returned.
        if (_技能列表缓存.TryGetValue(缓存键, out List<GameObject> 已缓存列表) && 已缓存列表 != null)
        {
            return 已缓存列表;
        }

        // A class with no case below keeps a null own table, so only its common table, if it has
        // one, contributes.
        技能表 专属表 = null;

        switch (职业)
        {
            case character.职业.刺客:
                专属表 = 刺客;
                break;
            case character.职业.忍者:
                专属表 = 忍者;
                break;
            case character.职业.暗影猎手:
                专属表 = 暗影猎手;
                break;
            case character.职业.守墓人:
                专属表 = 守墓人;
                break;
            case character.职业.死亡骑士:
                专属表 = 死亡骑士;
                break;
            case character.职业.死灵法师:
                专属表 = 死灵法师;
                break;
            case character.职业.弓箭手:
                专属表 = 弓箭手;
                break;
            case character.职业.猎人:
                专属表 = 猎人;
                break;
            case character.职业.精灵游侠:
                专属表 = 精灵游侠;
                break;
            case character.职业.战士:
                专属表 = 战士;
                break;
            case character.职业.狂战士:
                专属表 = 狂战士;
                break;
            case character.职业.骑士:
                专属表 = 骑士;
                break;
            case character.职业.武僧:
                专属表 = 武僧;
                break;
            case character.职业.剑宗:
                专属表 = 剑宗;
                break;
            case character.职业.气宗:
                专属表 = 气宗;
                break;
            case character.职业.法师:
                专属表 = 法师;
                break;
            case character.职业.冰法师:
                专属表 = 冰法师;
                break;
            case character.职业.雷法师:
                专属表 = 雷法师;
                break;
            case character.职业.炼金术士:
                专属表 = 炼金术士;
                break;
            case character.职业.发明家:
                专属表 = 发明家;
                break;
            case character.职业.火焰术士:
                专属表 = 火焰术士;
                break;
            case character.职业.牧师:
                专属表 = 牧师;
                break;
            case character.职业.主教:
                专属表 = 主教;
                break;
            case character.职业.神眷者:
                专属表 = 神眷者;
                break;
        }

        技能表 通用表 = 获取通用表(职业);
        List<GameObject> 结果 = new List<GameObject>();

        // Types other than the four names listed here produce an empty list, and that empty list
        // is still cached under its key.
        switch (类型)
        {
            case "普通攻击":
                if (专属表 != null && 专属表.普攻 != null)
                {
                    结果.AddRange(专属表.普攻);
                }

                if (通用表 != null && 通用表.普攻 != null)
                {
                    结果.AddRange(通用表.普攻);
                }
                break;

            case "战技":
                if (专属表 != null && 专属表.战技 != null)
                {
                    结果.AddRange(专属表.战技);
                }

                if (通用表 != null && 通用表.战技 != null)
                {
                    结果.AddRange(通用表.战技);
                }
                break;

            case "终结技":
                if (专属表 != null && 专属表.终结技 != null)
                {
                    结果.AddRange(专属表.终结技);
                }

                if (通用表 != null && 通用表.终结技 != null)
                {
                    结果.AddRange(通用表.终结技);
                }
                break;

            case "被动技能":
                if (专属表 != null && 专属表.被动技能 != null)
                {
                    结果.AddRange(专属表.被动技能);
                }

                if (通用表 != null && 通用表.被动技能 != null)
                {
                    结果.AddRange(通用表.被动技能);
                }
                break;
        }

        _技能列表缓存[缓存键] = 结果;
        return 结果;
    }

    /// <summary>
    /// Looks up the merged list for the class and type, then returns the first SkillBase whose 技能名
    /// matches exactly. A miss returns null and is not cached, so the next call with the same name
    /// searches again.
    /// </summary>
    public SkillBase 按名称获取技能预制体(character.职业 职业, string 类型, string 技能名)
    {
        if (string.IsNullOrEmpty(技能名))
        {
            return null;
        }

        string 缓存键 = 获取技能缓存键(职业, 类型, 技能名);
        // A cached component that Unity has since destroyed compares equal to null, so it falls
        // through to a fresh search.
        if (_技能预制体缓存.TryGetValue(缓存键, out SkillBase 已缓存) && 已缓存 != null)
        {
            return 已缓存;
        }

        List<GameObject> 技能列表 = 获得技能表(职业, 类型);
        if (技能列表 == null)
        {
            return null;
        }

        for (int i = 0; i < 技能列表.Count; i++)
        {
            GameObject 技能预制体 = 技能列表[i];
            if (技能预制体 == null)
            {
                continue;
            }

            SkillBase 技能 = 技能预制体.GetComponent<SkillBase>();
            // Prefabs without a SkillBase component are skipped. Passive prefabs are found through
            // 按名称获取被动预制体 instead.
            if (技能 == null || 技能.技能名 != 技能名)
            {
                continue;
            }

            _技能预制体缓存[缓存键] = 技能;
            return 技能;
        }

        return null;
    }

    /// <summary>
    /// Works the same way as 按名称获取技能预制体, but it matches the 被动技能 component on its 技能名字 field and
    /// uses its own cache.
    /// </summary>
    public 被动技能 按名称获取被动预制体(character.职业 职业, string 类型, string 技能名)
    {
        if (string.IsNullOrEmpty(技能名))
        {
            return null;
        }

        string 缓存键 = 获取技能缓存键(职业, 类型, 技能名);
        if (_被动预制体缓存.TryGetValue(缓存键, out 被动技能 已缓存) && 已缓存 != null)
        {
            return 已缓存;
        }

        List<GameObject> 技能列表 = 获得技能表(职业, 类型);
        if (技能列表 == null)
        {
            return null;
        }

        for (int i = 0; i < 技能列表.Count; i++)
        {
            GameObject 技能预制体 = 技能列表[i];
            if (技能预制体 == null)
            {
                continue;
            }

            被动技能 技能 = 技能预制体.GetComponent<被动技能>();
            if (技能 == null || 技能.技能名字 != 技能名)
            {
                continue;
            }

            _被动预制体缓存[缓存键] = 技能;
            return 技能;
        }

        return null;
    }

    /// <summary>
    /// 在游戏启动阶段按帧分批预热技能表和名称索引，减少战斗中首次引用资源包预制体的峰值。
    /// </summary>
    public IEnumerator 预热缓存_分帧()
    {
        // A second run after a completed warm-up ends at once. A run started while another is
        // still in progress is not blocked.
        if (_已预热缓存)
        {
            yield break;
        }

        // Every value of the class enum is visited, including any that have no table. Those values
        // produce empty lists, which are still cached.
        character.职业[] 职业列表 = (character.职业[])Enum.GetValues(typeof(character.职业));
        string[] 类型列表 = { "普通攻击", "战技", "终结技", "被动技能" };

        for (int 职业索引 = 0; 职业索引 < 职业列表.Length; 职业索引++)
        {
            character.职业 当前职业 = 职业列表[职业索引];
            for (int 类型索引 = 0; 类型索引 < 类型列表.Length; 类型索引++)
            {
                string 当前类型 = 类型列表[类型索引];
                List<GameObject> 技能列表 = 获得技能表(当前职业, 当前类型);
                for (int 技能索引 = 0; 技能索引 < 技能列表.Count; 技能索引++)
                {
                    GameObject 技能预制体 = 技能列表[技能索引];
                    if (技能预制体 == null)
                    {
                        continue;
                    }

                    // A prefab that carries both components is indexed in both caches under the
                    // same key.
                    SkillBase 技能 = 技能预制体.GetComponent<SkillBase>();
                    if (技能 != null && !string.IsNullOrEmpty(技能.技能名))
                    {
                        // If two prefabs in one list share a name, the later one overwrites the
                        // earlier one here. A search-based lookup would return the earlier one.
                        _技能预制体缓存[获取技能缓存键(当前职业, 当前类型, 技能.技能名)] = 技能;
                    }

                    被动技能 被动 = 技能预制体.GetComponent<被动技能>();
                    if (被动 != null && !string.IsNullOrEmpty(被动.技能名字))
                    {
                        _被动预制体缓存[获取技能缓存键(当前职业, 当前类型, 被动.技能名字)] = 被动;
                    }
                }

                // Yields once per class-and-type pair, which spreads the work over (number of
                // classes × 4) frames.
                yield return null;
            }
        }

        _已预热缓存 = true;
    }

    /// <summary>
    /// Maps each class to its group's common table. The conditions do not overlap, so at most one
    /// assignment happens. A class outside all eight groups gets null.
    /// </summary>
    public 技能表 获取通用表(character.职业 职业)
    {
        技能表 通用表 = null;

        if (职业 == character.职业.刺客 || 职业 == character.职业.暗影猎手 || 职业 == character.职业.忍者)
        {
            通用表 = 刺客通用;
        }

        if (职业 == character.职业.守墓人 ||
            职业 == character.职业.死亡骑士 ||
            职业 == character.职业.死灵法师)
        {
            通用表 = 守墓人通用;
        }

        if (职业 == character.职业.弓箭手 ||
            职业 == character.职业.猎人 ||
            职业 == character.职业.精灵游侠)
        {
            通用表 = 弓箭手通用;
        }

        if (职业 == character.职业.战士 || 职业 == character.职业.狂战士 || 职业 == character.职业.骑士)
        {
            通用表 = 战士通用;
        }

        if (职业 == character.职业.武僧 || 职业 == character.职业.剑宗 || 职业 == character.职业.气宗)
        {
            通用表 = 武僧通用;
        }

        if (职业 == character.职业.法师 || 职业 == character.职业.冰法师 || 职业 == character.职业.雷法师)
        {
            通用表 = 法师通用;
        }

        if (职业 == character.职业.炼金术士 ||
            职业 == character.职业.发明家 ||
            职业 == character.职业.火焰术士)
        {
            通用表 = 炼金术士通用;
        }

        if (职业 == character.职业.牧师 || 职业 == character.职业.主教 || 职业 == character.职业.神眷者)
        {
            通用表 = 牧师通用;
        }

        return 通用表;
    }

    /// <summary>
    /// All four lists come from 获得技能表, so this returns the same cached list instances rather than
    /// copies.
    /// </summary>
    public Dictionary<string, List<GameObject>> 获得职业完整技能表(character.职业 职业)
    {
        var 结果 = new Dictionary<string, List<GameObject>>();
        结果["普通攻击"] = 获得技能表(职业, "普通攻击");
        结果["战技"] = 获得技能表(职业, "战技");
        结果["终结技"] = 获得技能表(职业, "终结技");
        结果["被动技能"] = 获得技能表(职业, "被动技能");
        return 结果;
    }

    private string 获取列表缓存键(character.职业 职业, string 类型)
    {
        // For example, class value 3 with type "战技" gives the key "3|战技". Using the integer keeps
        // the key independent of the enum's name.
        return ((int)职业) + "|" + 类型;
    }

    private string 获取技能缓存键(character.职业 职业, string 类型, string 技能名)
    {
        // Adds the skill name to the list key, for example "3|战技|name". The name cache therefore
        // stays separate for each class and type.
        return ((int)职业) + "|" + 类型 + "|" + 技能名;
    }

    private void OnDestroy()
    {
        // Stops an unfinished warm-up, which leaves _已预热缓存 false.
        StopAllCoroutines();
    }
}
