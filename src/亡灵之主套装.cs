/*
 * Summons temporary skeleton pets when a pet dies, with their damage scaled by the set's piece
 * count and the owner's pet mastery, and builds the set's localized tier descriptions. 宠物死亡时召唤骷髅
 * first resolves an owner, then prunes and caps the shared skeleton list. It then instantiates and
 * configures the skeleton, sets its damage through 计算骷髅伤害 and 获取骷髅伤害倍率, and schedules its
 * destruction.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class 亡灵之主套装 : 套装效果
{
    [Header("小骷髅预制体")]
    public GameObject 小骷髅预制体;

    [System.NonSerialized]
    public static List<GameObject> 骷髅列表 = new List<GameObject>();

    private const float 骷髅持续时间 = 20f;
    private const int 最大骷髅数量 = 10;

    /// <summary>
    /// Tiers by piece count: 5+ gives 3, 4 gives 1.8, 3 gives 1, 1–2 gives 0.5, and 0 gives 0.
    /// </summary>
    public float 获取骷髅伤害倍率()
    {
        if (套装件数 >= 5) return 3f;
        if (套装件数 >= 4) return 1.8f;
        if (套装件数 >= 3) return 1f;
        if (套装件数 >= 1) return 0.5f;
        return 0f;
    }

    public float 获取骷髅持续时间()
    {
        return 骷髅持续时间;
    }

    public int 计算骷髅伤害()
    {
        if (释放人 == null)
        {
            return 0;
        }

        // Pet mastery times the tier multiplier, rounded; for example, mastery 200 at four pieces
        // gives 360.
        return character.安全四舍五入到Int((double)释放人.true_宠物掌握 * 获取骷髅伤害倍率());
    }

    private void 应用亡灵之主骷髅伤害(character 骷髅)
    {
        if (骷髅 == null)
        {
            return;
        }

        int 骷髅伤害值 = 计算骷髅伤害();
        骷髅.最小物理伤害 = 骷髅伤害值;
        // The maximum is 1.2 times the minimum but never below it, so 360 gives a range of
        // 360–432.
        骷髅.最大物理伤害 = Mathf.Max(骷髅伤害值, character.安全四舍五入到Int(骷髅伤害值 * 1.2));
        骷髅.true_最小物理伤害 = 骷髅.最小物理伤害;
        骷髅.true_最大物理伤害 = 骷髅.最大物理伤害;
        // Magic damage copies the physical range, so the skeleton hits equally hard with either
        // damage type.
        骷髅.最小魔法伤害 = 骷髅.最小物理伤害;
        骷髅.最大魔法伤害 = 骷髅.最大物理伤害;
        骷髅.true_最小魔法伤害 = 骷髅.最小魔法伤害;
        骷髅.true_最大魔法伤害 = 骷髅.最大魔法伤害;
    }

    public void 宠物死亡时召唤骷髅(Vector3 死亡位置, character 归属主人 = null)
    {
        // An explicit owner replaces whatever 释放人 held; otherwise the parent 套装层's owner is the
        // fallback.
        if (归属主人 != null)
        {
            释放人 = 归属主人;
        }

        if (释放人 == null)
        {
            套装层 套装层 = GetComponentInParent<套装层>();
            if (套装层 != null && 套装层.主人 != null)
            {
                释放人 = 套装层.主人;
            }
        }

        if (套装件数 < 1 || 小骷髅预制体 == null || 释放人 == null)
        {
            return;
        }

        // Iterates backwards so RemoveAt does not shift entries still to be visited; this drops
        // skeletons that were already destroyed.
        for (int i = 骷髅列表.Count - 1; i >= 0; i--)
        {
            if (骷髅列表[i] == null)
            {
                骷髅列表.RemoveAt(i);
            }
        }

        // Evicts from index 0, the oldest by insertion, until there is room for one more; with ten
        // alive, exactly one is removed.
        while (骷髅列表.Count >= 最大骷髅数量 && 骷髅列表.Count > 0)
        {
            GameObject 旧骷髅 = 骷髅列表[0];
            if (旧骷髅 != null)
            {
                Destroy(旧骷髅);
            }

            骷髅列表.RemoveAt(0);
        }

        if (骷髅列表.Count >= 最大骷髅数量)
        {
            return;
        }

        AffixVFXHelper.播放召唤骷髅特效(死亡位置);

        // Parents the skeleton under the pet layer when it exists, otherwise at the scene root.
        Transform 宠物父节点 = 层级.Instance != null && 层级.Instance.宠物层 != null ? 层级.Instance.宠物层 : null;
        GameObject 骷髅 = Instantiate(小骷髅预制体, 死亡位置, Quaternion.identity, 宠物父节点);
        if (骷髅 == null)
        {
            return;
        }

        // Registered right after creation so it counts toward the cap on the next summon.
        骷髅列表.Add(骷髅);

        character 骷髅角色 = 骷髅.GetComponent<character>();
        if (骷髅角色 != null)
        {
            骷髅角色.角色队伍 = character.队伍.玩家;
            骷髅角色.类型 = character.角色类型.宠物;
            骷髅角色.gameObject.tag = "Player";
            骷髅角色.宠物主人 = 释放人;
            骷髅角色.目标层 = 层级.Instance != null ? 层级.Instance.敌人层 : 骷髅角色.目标层;
        }

        Monster 骷髅怪物 = 骷髅.GetComponent<Monster>();
        if (骷髅怪物 != null)
        {
            骷髅怪物.Cname = "骷髅";
            骷髅怪物.召唤技能名 = "亡灵之主_临时骷髅";
            骷髅怪物.召唤技能引用 = null;
            骷髅怪物.宠物主人 = 释放人;
            骷髅怪物.主人 = 释放人;
            骷髅怪物.跳过宠物基础兜底修正 = true;
            骷髅怪物.初始化属性();
            骷髅怪物.Cname = "骷髅";
            骷髅怪物.实例化技能();
            // The owner's level is copied before 根据等级计算属性, so stats are computed for that level.
            骷髅怪物.level = 释放人.level;
            骷髅怪物.根据等级计算属性();
            骷髅怪物.生存时间 = 骷髅持续时间;
            骷髅怪物.重置宠物生存计时();
            骷髅怪物.角色队伍 = character.队伍.玩家;
            骷髅怪物.类型 = character.角色类型.宠物;
            骷髅怪物.gameObject.tag = "Player";
            骷髅怪物.目标层 = 层级.Instance != null ? 层级.Instance.敌人层 : 骷髅怪物.目标层;
            骷髅怪物.等待唤醒 = false;
            骷髅怪物.状态 = 角色状态.闲置;
            骷髅怪物.目标 = null;
            骷髅怪物.应用宠物();
            // Damage is written after 应用宠物, so these values are the last ones set in this method.
            应用亡灵之主骷髅伤害(骷髅怪物);
            骷髅怪物.允许行为 = true;
            骷髅怪物.查找目标();
            骷髅怪物.获取待释放技能();
        }
        else
        {
            // Without a Monster component, only the damage fields are set; a missing character
            // makes this a no-op.
            应用亡灵之主骷髅伤害(骷髅角色);
        }

        // Unity destroys the skeleton after 20 seconds; its list entry becomes null and is pruned
        // on a later summon.
        Destroy(骷髅, 骷髅持续时间);
    }

    public override void 主描述刷新()
    {
        string 基础模板 = I2.Loc.LocalizationManager.GetTranslation("套装_亡灵之主_基础");
        // A null translation becomes an empty description.
        主描述 = 基础模板 ?? string.Empty;
    }

    public override void 三件效果()
    {
        string 成长模板 = I2.Loc.LocalizationManager.GetTranslation("套装_亡灵之主_成长");
        // 100, 180 and 300 are the three-, four- and five-piece multipliers expressed as
        // percentages.
        三件描述 = string.Format(成长模板 ?? string.Empty, 100);
    }

    public override void 四件效果()
    {
        string 成长模板 = I2.Loc.LocalizationManager.GetTranslation("套装_亡灵之主_成长");
        四件描述 = string.Format(成长模板 ?? string.Empty, 180);
    }

    public override void 五件效果()
    {
        string 成长模板 = I2.Loc.LocalizationManager.GetTranslation("套装_亡灵之主_成长");
        五件描述 = string.Format(成长模板 ?? string.Empty, 300);
    }
}
