/*
 * Periodically spawns weakened copies of the wearer as pets while the set is worn. Update acts
 * only while the set has pieces and the wearer is alive and a direct child of the player layer;
 * otherwise it resets the spawn timer. Once a second it removes dead copies and trims live ones to
 * a cap derived from the piece count. Every 45 seconds it may start a spawn, which strips the
 * copied set components and tags the copy with the wearer's instance ID. The spawn then copies the
 * wearer's stats, halves them, rebuilds the skills without the clone skills and halves the scale.
 * Disabling or destroying the component removes the copies tagged for the current wearer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class 黑山羊套装 : 套装效果
{
    private const float 孕育间隔 = 45f;
    /// <summary>
    /// 0 means no spawn is scheduled; the first eligible frame only schedules one instead of
    /// spawning at once.
    /// </summary>
    private float _下次孕育时间 = 0f;

    private const float 子嗣能力比例 = 0.5f;
    private const float 子嗣缩放比例 = 0.5f;

    /// <summary>
    /// -1 forces maintenance on the first eligible frame.
    /// </summary>
    private float _上次维护时间 = -1f;
    private const float 维护间隔 = 1f;
    /// <summary>
    /// Reused on every maintenance pass so no new list is allocated each second.
    /// </summary>
    private readonly List<Transform> _存活子嗣缓存 = new List<Transform>();

    /// <summary>
    /// Skills with these names are never copied onto a spawn; both active 技能名 and passive 技能名字 are
    /// checked.
    /// </summary>
    private static readonly HashSet<string> 禁止复制技能名集合 = new HashSet<string>
    {
        "影分身",
        "多重影分身"
    };

    void Update()
    {
        if (套装件数 <= 0 || 释放人 == null || 释放人.状态 == 角色状态.死亡)
        {
            _下次孕育时间 = 0f;
            return;
        }

        // A character not parented directly under the player layer, such as one under the pet
        // layer, never breeds.
        if (层级.Instance == null || 层级.Instance.玩家层 == null || 释放人.transform.parent != 层级.Instance.玩家层)
        {
            _下次孕育时间 = 0f;
            return;
        }

        float 当前时间 = Time.time;
        if (_上次维护时间 < 0f || 当前时间 - _上次维护时间 >= 维护间隔)
        {
            _上次维护时间 = 当前时间;
            清理失效子嗣();
            限制子嗣数量到上限();
        }

        // Example: becoming eligible at t = 10 schedules the first spawn for t = 55 and spawns
        // nothing now.
        if (_下次孕育时间 <= 0f)
        {
            _下次孕育时间 = 当前时间 + 孕育间隔;
            return;
        }

        if (当前时间 < _下次孕育时间)
        {
            return;
        }

        // The timer advances even when the cap blocks the spawn, so the next try comes a full 45
        // seconds later.
        _下次孕育时间 = 当前时间 + 孕育间隔;
        if (统计当前子嗣数量() < 获取子嗣上限())
        {
            StartCoroutine(孕育子嗣());
        }
    }

    /// <summary>
    /// Piece counts map 1–2 to 1, 3 to 2, 4 to 3, 5 or more to 4, and 0 or less to 0.
    /// </summary>
    public int 获取子嗣上限()
    {
        if (套装件数 >= 5)
        {
            return 4;
        }

        if (套装件数 >= 4)
        {
            return 3;
        }

        if (套装件数 >= 3)
        {
            return 2;
        }

        return 套装件数 >= 1 ? 1 : 0;
    }

    public override void 主描述刷新()
    {
        this.名字 = I2.Loc.LocalizationManager.GetTranslation("套装_黑山羊套装", true, 0, true, false, null, null, true);
        this.套装类型 = EquipBase.装备套装.黑山羊;
        // Template arguments are the interval "45", the stat ratio as the percentage "50", and 1.
        this.主描述 = string.Format(
            I2.Loc.LocalizationManager.GetTranslation("套装_黑山羊_基础", true, 0, true, false, null, null, true),
            孕育间隔.ToString("0"),
            (子嗣能力比例 * 100f).ToString("0"),
            1);
        this.套装描述 = this.主描述;
    }

    public override void 三件效果()
    {
        this.三件描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("套装_黑山羊_上限", true, 0, true, false, null, null, true), 2);
    }

    public override void 四件效果()
    {
        this.四件描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("套装_黑山羊_上限", true, 0, true, false, null, null, true), 3);
    }

    public override void 五件效果()
    {
        this.五件描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("套装_黑山羊_上限", true, 0, true, false, null, null, true), 4);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Removes the spawns as soon as the set stops running, not only when it is destroyed.
        清理全部子嗣();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        清理全部子嗣();
    }

    private IEnumerator 孕育子嗣()
    {
        // The coroutine never yields a value, so it runs to completion inside the StartCoroutine
        // call.
        if (释放人 == null || 层级.Instance == null || 层级.Instance.宠物层 == null)
        {
            yield break;
        }

        // The global pet cap counts every child of the pet layer, including other pets, and can
        // block a spawn on its own.
        int 宠物上限 = TalentEffectHelper.计算当前宠物总上限();
        if (层级.Instance.宠物层.childCount >= 宠物上限)
        {
            yield break;
        }

        // Spawns at a random horizontal offset of up to 1.6 units either side of the wearer.
        Vector3 出生位置 = 释放人.transform.position + new Vector3(UnityEngine.Random.Range(-1.6f, 1.6f), 0f, 0f);
        GameObject 子嗣 = 子弹对象池辅助.创建子弹(释放人.gameObject, 出生位置, Quaternion.identity, 层级.Instance.宠物层);
        if (子嗣 == null)
        {
            yield break;
        }

        // 子嗣克隆本体资源后会连带克隆本体的装备和套装，这里必须先清掉，避免递归孕育。
        foreach (套装效果 套装脚本 in 子嗣.GetComponentsInChildren<套装效果>(true))
        {
            if (套装脚本 == null)
            {
                continue;
            }

            套装脚本.套装件数 = 0;
            套装脚本.释放人 = null;
            ((MonoBehaviour)套装脚本).enabled = false;
            UnityEngine.Object.Destroy(套装脚本);
        }

        套装层 子嗣套装层 = 子嗣.GetComponent<套装层>();
        if (子嗣套装层 != null)
        {
            ((MonoBehaviour)子嗣套装层).enabled = false;
            UnityEngine.Object.Destroy(子嗣套装层);
        }

        子嗣.name = "黑山羊子嗣_" + 释放人.Cname;

        // A marker carried over from the template is reused and overwritten; counting and cleanup
        // match spawns by this instance ID.
        黑山羊子嗣标记 标记 = 子嗣.GetComponent<黑山羊子嗣标记>();
        if (标记 == null)
        {
            标记 = 子嗣.AddComponent<黑山羊子嗣标记>();
        }
        标记.主人实例ID = 释放人.GetInstanceID();
        标记.主人名称 = 释放人.Cname;

        Rigidbody2D 刚体 = 子嗣.GetComponent<Rigidbody2D>();
        if (刚体 != null)
        {
            // Clears any velocity taken from the source object and forces a dynamic body.
            刚体.linearVelocity = Vector2.zero;
            刚体.angularVelocity = 0f;
            刚体.bodyType = RigidbodyType2D.Dynamic;
        }

        character 子嗣角色 = 子嗣.GetComponent<character>();
        // A copy without a character component can't be configured, so it is discarded.
        if (子嗣角色 == null)
        {
            UnityEngine.Object.Destroy(子嗣);
            yield break;
        }

        子嗣角色.类型 = character.角色类型.宠物;
        子嗣角色.角色队伍 = 释放人.角色队伍;
        子嗣角色.宠物主人 = 释放人;
        子嗣角色.允许行为 = true;

        // Order matters: stats are copied first, then halved, then skills rebuilt; halving before
        // the copy would be overwritten.
        复制本体最终属性(子嗣角色, 释放人);
        应用子嗣比例(子嗣角色);
        重建子嗣技能表(子嗣角色, 释放人);
        子嗣角色.缩放 = 子嗣缩放比例;
        子嗣.transform.localScale = new Vector3(子嗣角色.缩放, 子嗣角色.缩放, 子嗣角色.缩放);
    }

    private void 应用子嗣比例(character 子嗣角色)
    {
        // Example: a max HP of 1001 becomes 501 after rounding, and current HP is refilled to that
        // regardless of the wearer's current HP.
        子嗣角色.true_maxHP = character.安全四舍五入到Long(子嗣角色.true_maxHP * 子嗣能力比例);
        子嗣角色.true_hp = 子嗣角色.true_maxHP;
        子嗣角色.true_maxMP = character.安全四舍五入到Long(子嗣角色.true_maxMP * 子嗣能力比例);
        子嗣角色.true_mp = 子嗣角色.true_maxMP;
        子嗣角色.true_最大物理伤害 = character.安全四舍五入到Long(子嗣角色.true_最大物理伤害 * 子嗣能力比例);
        子嗣角色.true_最小物理伤害 = character.安全四舍五入到Long(子嗣角色.true_最小物理伤害 * 子嗣能力比例);
        子嗣角色.true_最大魔法伤害 = character.安全四舍五入到Long(子嗣角色.true_最大魔法伤害 * 子嗣能力比例);
        子嗣角色.true_最小魔法伤害 = character.安全四舍五入到Long(子嗣角色.true_最小魔法伤害 * 子嗣能力比例);
        子嗣角色.true_防御 = character.安全四舍五入到Long(子嗣角色.true_防御 * 子嗣能力比例);

        // Displayed fields are resynced from the true_ values; speed, crit, dodge and cooldown are
        // copied at full value, not halved.
        子嗣角色.maxhp = 子嗣角色.true_maxHP;
        子嗣角色.hp = 子嗣角色.true_hp;
        子嗣角色.maxmp = 子嗣角色.true_maxMP;
        子嗣角色.mp = 子嗣角色.true_mp;
        子嗣角色.最大物理伤害 = 子嗣角色.true_最大物理伤害;
        子嗣角色.最小物理伤害 = 子嗣角色.true_最小物理伤害;
        子嗣角色.最大魔法伤害 = 子嗣角色.true_最大魔法伤害;
        子嗣角色.最小魔法伤害 = 子嗣角色.true_最小魔法伤害;
        子嗣角色.防御 = 子嗣角色.true_防御;
        子嗣角色.移动速度 = 子嗣角色.true_移动速度;
        子嗣角色.暴击概率 = 子嗣角色.true_暴击概率;
        子嗣角色.暴击伤害 = 子嗣角色.true_暴击伤害;
        子嗣角色.闪避率 = 子嗣角色.true_闪避率;
        子嗣角色.冷却缩减 = 子嗣角色.true_冷却缩减;
    }

    private static void 复制本体最终属性(character 子嗣角色, character 本体角色)
    {
        子嗣角色.角色队伍 = 本体角色.角色队伍;
        子嗣角色.角色职业 = 本体角色.角色职业;
        子嗣角色.立绘职业 = 本体角色.立绘职业;
        子嗣角色.种族 = 本体角色.种族;
        子嗣角色.技能等级上限 = 本体角色.技能等级上限;
        // A new list keeps later changes to the spawn's talents from touching the wearer's list.
        子嗣角色.天赋 = 本体角色.天赋 != null ? new List<int>(本体角色.天赋) : new List<int>();

        子嗣角色.最大物理伤害 = 本体角色.最大物理伤害;
        子嗣角色.最小物理伤害 = 本体角色.最小物理伤害;
        子嗣角色.最大魔法伤害 = 本体角色.最大魔法伤害;
        子嗣角色.最小魔法伤害 = 本体角色.最小魔法伤害;
        子嗣角色.防御 = 本体角色.防御;
        子嗣角色.移动速度 = 本体角色.移动速度;
        子嗣角色.暴击概率 = 本体角色.暴击概率;
        子嗣角色.暴击伤害 = 本体角色.暴击伤害;
        子嗣角色.闪避率 = 本体角色.闪避率;
        子嗣角色.火焰掌握 = 本体角色.火焰掌握;
        子嗣角色.冰霜掌握 = 本体角色.冰霜掌握;
        子嗣角色.雷电掌握 = 本体角色.雷电掌握;
        子嗣角色.神圣掌握 = 本体角色.神圣掌握;
        子嗣角色.黑暗掌握 = 本体角色.黑暗掌握;
        子嗣角色.毒掌握 = 本体角色.毒掌握;
        子嗣角色.宠物掌握 = 本体角色.宠物掌握;
        子嗣角色.吸血 = 本体角色.吸血;
        子嗣角色.反弹伤害 = 本体角色.反弹伤害;
        子嗣角色.maxhp = 本体角色.maxhp;
        子嗣角色.maxmp = 本体角色.maxmp;
        子嗣角色.hp回复 = 本体角色.hp回复;
        子嗣角色.mp回复 = 本体角色.mp回复;
        子嗣角色.冷却缩减 = 本体角色.冷却缩减;
        子嗣角色.hp = 本体角色.hp;
        子嗣角色.mp = 本体角色.mp;

        子嗣角色.true_最大物理伤害 = 本体角色.true_最大物理伤害;
        子嗣角色.true_最小物理伤害 = 本体角色.true_最小物理伤害;
        子嗣角色.true_最大魔法伤害 = 本体角色.true_最大魔法伤害;
        子嗣角色.true_最小魔法伤害 = 本体角色.true_最小魔法伤害;
        子嗣角色.true_防御 = 本体角色.true_防御;
        子嗣角色.true_移动速度 = 本体角色.true_移动速度;
        子嗣角色.true_暴击概率 = 本体角色.true_暴击概率;
        子嗣角色.true_暴击伤害 = 本体角色.true_暴击伤害;
        子嗣角色.true_闪避率 = 本体角色.true_闪避率;
        子嗣角色.true_火焰掌握 = 本体角色.true_火焰掌握;
        子嗣角色.true_冰霜掌握 = 本体角色.true_冰霜掌握;
        子嗣角色.true_雷电掌握 = 本体角色.true_雷电掌握;
        子嗣角色.true_神圣掌握 = 本体角色.true_神圣掌握;
        子嗣角色.true_黑暗掌握 = 本体角色.true_黑暗掌握;
        子嗣角色.true_毒掌握 = 本体角色.true_毒掌握;
        子嗣角色.true_宠物掌握 = 本体角色.true_宠物掌握;
        子嗣角色.true_吸血 = 本体角色.true_吸血;
        子嗣角色.true_伤害反弹 = 本体角色.true_伤害反弹;
        子嗣角色.true_hp = 本体角色.true_hp;
        子嗣角色.true_mp = 本体角色.true_mp;
        子嗣角色.true_maxHP = 本体角色.true_maxHP;
        子嗣角色.true_maxMP = 本体角色.true_maxMP;
        子嗣角色.true_HP回复 = 本体角色.true_HP回复;
        子嗣角色.true_MP回复 = 本体角色.true_MP回复;
        子嗣角色.true_冷却缩减 = 本体角色.true_冷却缩减;
        子嗣角色.true_护盾 = 本体角色.true_护盾;
        子嗣角色.true_max护盾 = 本体角色.true_max护盾;
    }

    private static void 重建子嗣技能表(character 子嗣角色, character 本体角色)
    {
        if (子嗣角色.技能表 != null)
        {
            // The old container is dropped and the four slot references cleared so 刷新技能 fills them
            // only from the rebuilt skills.
            UnityEngine.Object.Destroy(子嗣角色.技能表.gameObject);
        }

        GameObject 技能表对象 = new GameObject("技能表");
        技能表对象.transform.SetParent(子嗣角色.transform, false);
        子嗣角色.技能表 = 技能表对象.transform;
        子嗣角色.普攻 = null;
        子嗣角色.战技 = null;
        子嗣角色.终结技 = null;
        子嗣角色.被动技能 = null;

        if (本体角色.技能表 == null)
        {
            return;
        }

        foreach (Transform 本体技能容器 in 本体角色.技能表)
        {
            if (本体技能容器 == null || 是禁止复制技能(本体技能容器))
            {
                continue;
            }

            // Each allowed skill object is cloned under the new container, and its caster is
            // pointed at the spawn.
            GameObject 技能对象 = UnityEngine.Object.Instantiate(本体技能容器.gameObject, 子嗣角色.技能表);
            SkillBase 技能脚本 = 技能对象.GetComponent<SkillBase>();
            if (技能脚本 != null)
            {
                技能脚本.释放者 = 子嗣角色;
            }
        }

        子嗣角色.刷新技能();
        // The spawn acts only if the refresh filled at least one of the normal, skill or ultimate
        // slots.
        子嗣角色.允许行为 = 子嗣角色.普攻 != null || 子嗣角色.战技 != null || 子嗣角色.终结技 != null;
    }

    /// <summary>
    /// Returns true for null. An active skill script is checked first, and a passive one only when
    /// none exists. Empty names never block.
    /// </summary>
    private static bool 是禁止复制技能(Component 技能组件)
    {
        if (技能组件 == null)
        {
            return true;
        }

        SkillBase 技能脚本 = 技能组件.GetComponent<SkillBase>();
        if (技能脚本 != null)
        {
            return !string.IsNullOrEmpty(技能脚本.技能名) && 禁止复制技能名集合.Contains(技能脚本.技能名);
        }

        被动技能 被动脚本 = 技能组件.GetComponent<被动技能>();
        return 被动脚本 != null && !string.IsNullOrEmpty(被动脚本.技能名字) && 禁止复制技能名集合.Contains(被动脚本.技能名字);
    }

    private int 统计当前子嗣数量()
    {
        if (释放人 == null || 层级.Instance == null || 层级.Instance.宠物层 == null)
        {
            return 0;
        }

        int 数量 = 0;
        foreach (Transform 宠物 in 层级.Instance.宠物层)
        {
            黑山羊子嗣标记 标记 = 宠物.GetComponent<黑山羊子嗣标记>();
            character 角色 = 宠物.GetComponent<character>();
            // Counts only living spawns whose marker matches this wearer's instance ID.
            if (标记 != null && 标记.主人实例ID == 释放人.GetInstanceID() && 角色 != null && 角色.true_hp > 0L && 角色.状态 != 角色状态.死亡)
            {
                数量++;
            }
        }

        return 数量;
    }

    private void 清理失效子嗣()
    {
        if (释放人 == null || 层级.Instance == null || 层级.Instance.宠物层 == null)
        {
            return;
        }

        for (int i = 层级.Instance.宠物层.childCount - 1; i >= 0; i--)
        {
            Transform 宠物 = 层级.Instance.宠物层.GetChild(i);
            黑山羊子嗣标记 标记 = 宠物.GetComponent<黑山羊子嗣标记>();
            if (标记 == null || 标记.主人实例ID != 释放人.GetInstanceID())
            {
                continue;
            }

            character 子嗣角色 = 宠物.GetComponent<character>();
            // A tagged spawn with no character, no HP or a dead state is removed.
            if (子嗣角色 == null || 子嗣角色.true_hp <= 0L || 子嗣角色.状态 == 角色状态.死亡)
            {
                UnityEngine.Object.Destroy(宠物.gameObject);
            }
        }
    }

    private void 限制子嗣数量到上限()
    {
        if (释放人 == null || 层级.Instance == null || 层级.Instance.宠物层 == null)
        {
            return;
        }

        int 上限 = 获取子嗣上限();
        List<Transform> 存活子嗣 = _存活子嗣缓存;
        存活子嗣.Clear();
        foreach (Transform 宠物 in 层级.Instance.宠物层)
        {
            if (宠物 == null)
            {
                continue;
            }

            黑山羊子嗣标记 标记 = 宠物.GetComponent<黑山羊子嗣标记>();
            if (标记 == null || 标记.主人实例ID != 释放人.GetInstanceID())
            {
                continue;
            }

            character 角色 = 宠物.GetComponent<character>();
            if (角色 != null && 角色.true_hp > 0L && 角色.状态 != 角色状态.死亡)
            {
                存活子嗣.Add(宠物);
            }
        }

        // Example: a cap of 2 with 4 live spawns destroys the first two in sibling order; a zero
        // or negative surplus removes nothing.
        int 多余数量 = 存活子嗣.Count - 上限;
        for (int i = 0; i < 多余数量 && i < 存活子嗣.Count; i++)
        {
            if (存活子嗣[i] != null)
            {
                UnityEngine.Object.Destroy(存活子嗣[i].gameObject);
            }
        }
    }

    private void 清理全部子嗣()
    {
        if (释放人 == null || 层级.Instance == null || 层级.Instance.宠物层 == null)
        {
            return;
        }

        for (int i = 层级.Instance.宠物层.childCount - 1; i >= 0; i--)
        {
            Transform 宠物 = 层级.Instance.宠物层.GetChild(i);
            黑山羊子嗣标记 标记 = 宠物.GetComponent<黑山羊子嗣标记>();
            if (标记 != null && 标记.主人实例ID == 释放人.GetInstanceID())
            {
                // Every spawn tagged for this wearer is removed, alive or not.
                UnityEngine.Object.Destroy(宠物.gameObject);
            }
        }
    }
}

/// <summary>
/// Added to each spawn to record its owner; only the instance ID is used for matching, and the name
/// is just stored.
/// </summary>
public class 黑山羊子嗣标记 : MonoBehaviour
{
    public int 主人实例ID;
    public string 主人名称;
}
