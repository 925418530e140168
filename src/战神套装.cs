/*
 * Static helpers that other code calls to apply this set's effects against legendary bosses. Each
 * helper finds the set through a character's 套装层. One piece gives 15% bonus damage to bosses, and
 * five pieces add 25% more when the boss is below 30% HP. Four pieces give 20% reduction against
 * boss attackers, and three pieces fully restore HP and MP after a boss kill. Update empties the
 * shared static set once it holds more than 32 entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class 战神套装 : 套装效果
{
    private const float 一件增伤 = 0.15f;
    private const float 四件减伤 = 0.20f;
    private const float 五件斩杀增伤 = 0.25f;

    /// <summary>
    /// This set is static, so every instance shares it and any instance's Update can clear it.
    /// </summary>
    private static readonly HashSet<int> 已标记传奇目标 = new HashSet<int>();

    void Update()
    {
        if (已标记传奇目标 != null && 已标记传奇目标.Count > 32)
        {
            已标记传奇目标.Clear();
        }
    }

    public override void 主描述刷新()
    {
        名字 = I2.Loc.LocalizationManager.GetTranslation("套装_战神");
        套装描述 = I2.Loc.LocalizationManager.GetTranslation("套装_战神描述");
        主描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("套装_战神主描述"), Mathf.RoundToInt(15f));
        三件描述 = I2.Loc.LocalizationManager.GetTranslation("套装_战神三件");
        四件描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("套装_战神四件"), Mathf.RoundToInt(20f));
        五件描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("套装_战神五件"), Mathf.RoundToInt(25f));
    }

    /// <summary>
    /// A target counts as a legendary boss if its Monster has the flag or it carries a 传奇BOSS基类
    /// component.
    /// </summary>
    private static bool 是传奇BOSS(character 目标)
    {
        if (目标 == null)
        {
            return false;
        }

        Monster 怪物 = 目标.GetComponent<Monster>();
        if (怪物 != null && 怪物.是传奇BOSS)
        {
            return true;
        }

        return 目标.GetComponent<传奇BOSS基类>() != null;
    }

    public static float 获取战神对BOSS增伤(character 攻击者, character 目标)
    {
        var 战神 = 获取套装(攻击者);
        if (战神 == null || 战神.套装件数 < 1 || !是传奇BOSS(目标))
        {
            return 0f;
        }

        // Example with five pieces: a boss at 25% of max HP gives 0.40, and a boss at 50% gives
        // 0.15.
        float 增伤 = 一件增伤;
        if (战神.套装件数 >= 5)
        {
            if (目标.获取有效当前生命() < 目标.获取有效最大生命() * 0.3)
            {
                增伤 += 五件斩杀增伤;
            }
        }
        return 增伤;
    }

    public static float 获取战神BOSS减伤(character 目标, character 攻击者)
    {
        var 战神 = 获取套装(目标);
        // The parameter order is reversed from 获取战神对BOSS增伤: the set is looked up on the target,
        // and the attacker must be the boss.
        if (战神 == null || 战神.套装件数 < 4 || !是传奇BOSS(攻击者))
        {
            return 0f;
        }

        return 四件减伤;
    }

    public static void 触发击杀BOSS回满(character 凶手)
    {
        var 战神 = 获取套装(凶手);
        if (战神 == null || 战神.套装件数 < 3)
        {
            return;
        }

        var 目标角色 = 战神.释放人;
        if (目标角色 == null)
        {
            return;
        }

        // HP and MP are set straight to their maximums, with no flying number for the amount.
        目标角色.true_hp = 目标角色.true_maxHP;

        目标角色.true_mp = 目标角色.true_maxMP;

        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(目标角色.transform.position, 伤害数字.伤害类型.治疗, I2.Loc.LocalizationManager.GetTranslation("套装_战神") + "!");
        }
    }

    private static 战神套装 获取套装(character 角色)
    {
        // A null result is treated by every caller as "no effect".
        if (角色 == null || 角色.套装层 == null)
        {
            return null;
        }

        return 角色.套装层.战神;
    }
}
