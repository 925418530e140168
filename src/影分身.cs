/*
 * Summons clones of the caster after a half-second wait, aiming for 子弹数量 plus an extra count from
 * 东方神话效果辅助. Living clones under the summon parent are re-tagged, re-scaled, pulled back if too
 * far, and given the charm stun and look again; only the shortfall is spawned from the caster's
 * GameObject. Each clone copies the caster's final stats, then has HP and damage scaled by level
 * growth, talent and, with the 分身精通 passive, mastery factors. New clones also get a copy of the
 * caster's skill table without the clone skills.
 */
using System.Collections.Generic;
using UnityEngine;

public class 影分身:SkillBase
{
	/// <summary>
	/// Skills with these names are never copied into a clone's skill table.
	/// </summary>
	private static readonly HashSet<string> 禁止复制技能名集合 = new HashSet<string>
	{
		"影分身",
		"多重影分身"
	};

    public GameObject 普通攻击;
    
    [Header("词条_色诱之术 - 美女预制体")]
    [Tooltip("色诱之术词条：拖拽一个女性角色预制体，分身召唤时将替换为该外观")]
    public GameObject 色诱美女预制体;

	/// <summary>
	/// Level 20 gives 2.1 and level 100 gives 6.5; above that the result is 6.5 + 3.5·log3(1 +
	/// (level − 100)/100), so level 300 gives 10.
	/// </summary>
	private static float 计算分身基础成长倍率(int 技能等级)
	{
		int 实际等级 = Mathf.Max(0, 技能等级);
		if (实际等级 <= 100)
		{
			return 1f + 0.055f * 实际等级;
		}

		float 对数比例 = Mathf.Log(1f + (实际等级 - 100f) / 100f) / Mathf.Log(3f);
		return 6.5f + 对数比例 * 3.5f;
	}

	/// <summary>
	/// Ten points give 2.1; from 42 points on, the cap of 4 applies.
	/// </summary>
	private static float 计算天赋伤害倍率(int 天赋点数)
	{
		// Each talent point adds 0.06. The result never falls below 1.5 and never exceeds 4.
		return Mathf.Clamp(1.5f + 0.06f * Mathf.Max(0, 天赋点数), 1.5f, 4f);
	}

	/// <summary>
	/// Level 5 gives 1.4; from level 63 on, the cap of 6 applies.
	/// </summary>
	private static float 计算分身精通倍率(int 被动等级)
	{
		return Mathf.Clamp(1f + 0.08f * Mathf.Max(0, 被动等级), 1f, 6f);
	}

	public override void 生成主描述()
    {
		// Shown as a percentage with at most one decimal: level 10 shows 155.
		float 动态成长倍率 = 计算分身基础成长倍率(等级);
		string 描述1 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_影分身描述1"), 子弹数量);
		string 描述2 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_影分身描述2"), (动态成长倍率 * 100f).ToString("0.#"));
		主描述 = 描述1 + "\n" + 描述2;
    }
	/// <summary>
	/// Null counts as forbidden. A SkillBase decides alone; otherwise the 被动技能 name is checked, and
	/// a component with neither is copyable.
	/// </summary>
	private static bool 是禁止复制技能(Component 技能组件)
	{
		if (技能组件 == null)
		{
			return true;
		}

		SkillBase 系统技能 = 技能组件.GetComponent<SkillBase>();
		if (系统技能 != null)
		{
			return !string.IsNullOrEmpty(系统技能.技能名) && 禁止复制技能名集合.Contains(系统技能.技能名);
		}

		被动技能 被动 = 技能组件.GetComponent<被动技能>();
		return 被动 != null && !string.IsNullOrEmpty(被动.技能名字) && 禁止复制技能名集合.Contains(被动.技能名字);
	}

    /// <summary>
    /// The clone's existing table is destroyed and replaced by a new empty child, the slots are
    /// cleared, and each allowed skill of the caster is instantiated into the new table.
    /// </summary>
    private static void 重建分身技能表(character 分身角色, character 本体角色)
    {
        if (分身角色 == null || 本体角色 == null)
        {
            return;
        }

        Transform 旧技能表 = 分身角色.技能表;
        if (旧技能表 != null)
        {
            // Destroy is deferred to the end of the frame, so the reference is swapped right
            // below.
            Destroy(旧技能表.gameObject);
        }

        GameObject 新技能表对象 = new GameObject("技能表");
        新技能表对象.transform.SetParent(分身角色.transform, false);
        分身角色.技能表 = 新技能表对象.transform;

        分身角色.普攻 = null;
        分身角色.战技 = null;
        分身角色.终结技 = null;
        分身角色.被动技能 = null;

        // Without a caster table, 刷新技能 is skipped and 允许行为 keeps its earlier value.
        if (本体角色.技能表 == null)
        {
            return;
        }

        foreach (Transform 旧技能存储 in 本体角色.技能表)
        {
            if (旧技能存储 == null)
            {
                continue;
            }

            if (是禁止复制技能(旧技能存储))
            {
                continue;
            }

            GameObject 新技能对象 = Instantiate(旧技能存储.gameObject, 分身角色.技能表);
            if (新技能对象 == null)
            {
                continue;
            }

            // 仅重绑主系统技能释放者为当前分身。
            SkillBase 新系统技能 = 新技能对象.GetComponent<SkillBase>();
            if (新系统技能 != null)
            {
                新系统技能.释放者 = 分身角色;
            }
        }

        // 动态赋值后同步按键与天赋分配逻辑。
        分身角色.刷新技能();
		// Only a filled 普攻, 战技 or 终结技 lets the clone act.
		分身角色.允许行为 = 分身角色.普攻 != null || 分身角色.战技 != null || 分身角色.终结技 != null;
    }

	private static void 复制本体最终属性(character 分身角色, character 本体角色)
	{
		if (分身角色 == null || 本体角色 == null)
		{
			return;
		}

		分身角色.角色队伍 = 本体角色.角色队伍;
		分身角色.角色职业 = 本体角色.角色职业;
		分身角色.立绘职业 = 本体角色.立绘职业;
		分身角色.种族 = 本体角色.种族;
		分身角色.技能等级上限 = 本体角色.技能等级上限;
		// A new list keeps the clone's talents independent of the caster's.
		分身角色.天赋 = 本体角色.天赋 != null ? new List<int>(本体角色.天赋) : new List<int>();

		分身角色.最大物理伤害 = 本体角色.最大物理伤害;
		分身角色.最小物理伤害 = 本体角色.最小物理伤害;
		分身角色.最大魔法伤害 = 本体角色.最大魔法伤害;
		分身角色.最小魔法伤害 = 本体角色.最小魔法伤害;
		分身角色.防御 = 本体角色.防御;
		分身角色.移动速度 = 本体角色.移动速度;
		分身角色.暴击概率 = 本体角色.暴击概率;
		分身角色.暴击伤害 = 本体角色.暴击伤害;
		分身角色.闪避率 = 本体角色.闪避率;
		分身角色.火焰掌握 = 本体角色.火焰掌握;
		分身角色.冰霜掌握 = 本体角色.冰霜掌握;
		分身角色.雷电掌握 = 本体角色.雷电掌握;
		分身角色.神圣掌握 = 本体角色.神圣掌握;
		分身角色.黑暗掌握 = 本体角色.黑暗掌握;
		分身角色.毒掌握 = 本体角色.毒掌握;
		分身角色.宠物掌握 = 本体角色.宠物掌握;
		分身角色.吸血 = 本体角色.吸血;
		分身角色.反弹伤害 = 本体角色.反弹伤害;
		分身角色.maxhp = 本体角色.maxhp;
		分身角色.maxmp = 本体角色.maxmp;
		分身角色.hp回复 = 本体角色.hp回复;
		分身角色.mp回复 = 本体角色.mp回复;
		分身角色.冷却缩减 = 本体角色.冷却缩减;
		分身角色.hp = 本体角色.hp;
		分身角色.mp = 本体角色.mp;

		分身角色.true_最大物理伤害 = 本体角色.true_最大物理伤害;
		分身角色.true_最小物理伤害 = 本体角色.true_最小物理伤害;
		分身角色.true_最大魔法伤害 = 本体角色.true_最大魔法伤害;
		分身角色.true_最小魔法伤害 = 本体角色.true_最小魔法伤害;
		分身角色.true_防御 = 本体角色.true_防御;
		分身角色.true_移动速度 = 本体角色.true_移动速度;
		分身角色.true_暴击概率 = 本体角色.true_暴击概率;
		分身角色.true_暴击伤害 = 本体角色.true_暴击伤害;
		分身角色.true_闪避率 = 本体角色.true_闪避率;
		分身角色.true_火焰掌握 = 本体角色.true_火焰掌握;
		分身角色.true_冰霜掌握 = 本体角色.true_冰霜掌握;
		分身角色.true_雷电掌握 = 本体角色.true_雷电掌握;
		分身角色.true_神圣掌握 = 本体角色.true_神圣掌握;
		分身角色.true_黑暗掌握 = 本体角色.true_黑暗掌握;
		分身角色.true_毒掌握 = 本体角色.true_毒掌握;
		分身角色.true_宠物掌握 = 本体角色.true_宠物掌握;
		分身角色.true_吸血 = 本体角色.true_吸血;
		分身角色.true_伤害反弹 = 本体角色.true_伤害反弹;
		分身角色.true_hp = 本体角色.true_hp;
		分身角色.true_mp = 本体角色.true_mp;
		分身角色.true_maxHP = 本体角色.true_maxHP;
		分身角色.true_maxMP = 本体角色.true_maxMP;
		分身角色.true_HP回复 = 本体角色.true_HP回复;
		分身角色.true_MP回复 = 本体角色.true_MP回复;
		分身角色.true_冷却缩减 = 本体角色.true_冷却缩减;
		分身角色.true_护盾 = 本体角色.true_护盾;
		分身角色.true_max护盾 = 本体角色.true_max护盾;

		分身角色.魔法盾 = 本体角色.魔法盾;
		分身角色.肾上腺素 = 本体角色.肾上腺素;
		分身角色.剑刃风暴状态 = 本体角色.剑刃风暴状态;
		分身角色.神圣护甲减伤 = 本体角色.神圣护甲减伤;
	}

	/// <summary>
	/// Requires an active child named with the "影分身_" prefix and a living character. It must belong
	/// to the caster by marker ID, by pet owner or by the exact caster-named form. If the marker
	/// sets a source skill, that skill must be this one.
	/// </summary>
	private bool 是本技能的存活分身(Transform child)
	{
		if (child == null || 释放者 == null)
		{
			return false;
		}

		if (!child.gameObject.activeInHierarchy)
		{
			return false;
		}

		bool 命名匹配 = child.name.StartsWith("影分身_");
		bool 兼容旧命名 = child.name == "影分身_" + 释放者.Cname;
		if (!命名匹配 && !兼容旧命名)
		{
			return false;
		}

		character 角色 = child.GetComponent<character>();
		if (角色 == null || 角色.状态 == 角色状态.死亡)
		{
			return false;
		}

		影分身标记 标记 = child.GetComponent<影分身标记>();
		bool 标记匹配 = 标记 != null && 标记.主人实例ID == 释放者.GetInstanceID();
		bool 宠物归属匹配 = 角色.宠物主人 == 释放者;
		if (!标记匹配 && !宠物归属匹配 && !兼容旧命名)
		{
			return false;
		}

		if (标记 != null && !string.IsNullOrEmpty(标记.来源技能名) && 标记.来源技能名 != 技能名)
		{
			return false;
		}

		return true;
	}

	private List<character> 收集场上存活分身(Transform 分身父层)
	{
		List<character> 分身列表 = new List<character>();
		if (分身父层 == null)
		{
			return 分身列表;
		}

		for (int 索引 = 0; 索引 < 分身父层.childCount; 索引++)
		{
			Transform child = 分身父层.GetChild(索引);
			if (!是本技能的存活分身(child))
			{
				continue;
			}

			character 角色 = child.GetComponent<character>();
			分身列表.Add(角色);
		}

		return 分身列表;
	}

	/// <summary>
	/// Only x distance counts. The 3.2 limit scales with scene scale, which is floored at 0.5, so a
	/// scale of 2 gives 6.4.
	/// </summary>
	private void 尝试拉回过远分身(character 分身角色, float 散布范围)
	{
		if (分身角色 == null || 释放者 == null)
		{
			return;
		}

		float 最大分身距离 = 3.2f;
		if (层级.Instance != null && 层级.Instance.设置UI != null)
		{
			设置UI 设置 = 层级.Instance.设置UI.GetComponent<设置UI>();
			if (设置 != null)
			{
				最大分身距离 *= Mathf.Max(0.5f, 设置.场景缩放);
			}
		}

		if (Mathf.Abs(分身角色.transform.position.x - 释放者.transform.position.x) <= 最大分身距离)
		{
			return;
		}

		// Re-placed within ±spread of the caster on x, keeping y and z; velocity is zeroed so the
		// clone stays put.
		float 随机偏移 = Random.Range(-散布范围, 散布范围);
		Vector3 旧位置 = 分身角色.transform.position;
		分身角色.transform.position = new Vector3(
			释放者.transform.position.x + 随机偏移,
			旧位置.y,
			旧位置.z
		);

		Rigidbody2D rb = 分身角色.GetComponent<Rigidbody2D>();
		if (rb != null)
		{
			rb.linearVelocity = Vector2.zero;
			rb.angularVelocity = 0f;
		}
	}

	/// <summary>
	/// Reuses or adds the marker and overwrites every field, so the latest caster and skill win.
	/// </summary>
	private void 写入分身标记(GameObject 分身)
	{
		if (分身 == null || 释放者 == null)
		{
			return;
		}

		影分身标记 标记 = 分身.GetComponent<影分身标记>();
		if (标记 == null)
		{
			标记 = 分身.AddComponent<影分身标记>();
		}

		标记.主人实例ID = 释放者.GetInstanceID();
		标记.主人名称 = 释放者.Cname;
		标记.来源技能名 = 技能名;
	}

	/// <summary>
	/// Order matters: transient states are saved before the caster copy overwrites them, scaling
	/// follows the copy, and display fields are set from the true_ values last.
	/// </summary>
	private void 同步分身战斗属性(character 分身角色, float 基础成长倍率, float 伤害倍率, bool 保留自身瞬时状态)
	{
		if (分身角色 == null || 释放者 == null)
		{
			return;
		}

		bool 原魔法盾 = 分身角色.魔法盾;
		bool 原肾上腺素 = 分身角色.肾上腺素;
		bool 原剑刃风暴 = 分身角色.剑刃风暴状态;
		float 原神圣护甲减伤 = 分身角色.神圣护甲减伤;

		分身角色.类型 = character.角色类型.宠物;
		分身角色.角色队伍 = 释放者.角色队伍;
		if (层级.Instance != null)
		{
			分身角色.目标层 = (释放者.角色队伍 == character.队伍.玩家)
				? 层级.Instance.敌人层
				: 层级.Instance.玩家层;
		}
		分身角色.允许行为 = true;

		复制本体最终属性(分身角色, 释放者);

		// Existing clones keep their own 魔法盾, 肾上腺素, 剑刃风暴状态 and 神圣护甲减伤; new clones take the
		// caster's.
		if (保留自身瞬时状态)
		{
			分身角色.魔法盾 = 原魔法盾;
			分身角色.肾上腺素 = 原肾上腺素;
			分身角色.剑刃风暴状态 = 原剑刃风暴;
			分身角色.神圣护甲减伤 = 原神圣护甲减伤;
		}

		// HP uses growth only, while damage uses growth × damage factor: 1000 HP and 100 damage at
		// level 20 with 10 talent points become 2100 and 441. HP refills on every sync.
		分身角色.true_maxHP = character.安全四舍五入到Int((double)分身角色.true_maxHP * 基础成长倍率);
		分身角色.true_hp = 分身角色.true_maxHP;
		分身角色.true_最大物理伤害 = character.安全四舍五入到Int((double)分身角色.true_最大物理伤害 * 基础成长倍率 * 伤害倍率);
		分身角色.true_最小物理伤害 = character.安全四舍五入到Int((double)分身角色.true_最小物理伤害 * 基础成长倍率 * 伤害倍率);
		分身角色.true_最大魔法伤害 = character.安全四舍五入到Int((double)分身角色.true_最大魔法伤害 * 基础成长倍率 * 伤害倍率);
		分身角色.true_最小魔法伤害 = character.安全四舍五入到Int((double)分身角色.true_最小魔法伤害 * 基础成长倍率 * 伤害倍率);
		分身角色.宠物主人 = 释放者;
		分身角色.召唤技能引用 = this;
		// Runs before mastery, so mastery multiplies whatever this override leaves.
		镜世界镜像.尝试覆盖镜像召唤物数值(分身角色, 释放者);

		if (释放者.被动技能 != null)
		{
			被动技能 被动数值 = 释放者.被动技能.GetComponent<被动技能>();
			// Mastery level 5 would take 2100 HP to 2940.
			if (被动数值 != null && 被动数值.技能名字 == "分身精通")
			{
				float 精通倍率 = 计算分身精通倍率(被动数值.等级);
				分身角色.true_maxHP = character.安全四舍五入到Int((double)分身角色.true_maxHP * 精通倍率);
				分身角色.true_hp = 分身角色.true_maxHP;
				分身角色.true_最大物理伤害 = character.安全四舍五入到Int((double)分身角色.true_最大物理伤害 * 精通倍率);
				分身角色.true_最小物理伤害 = character.安全四舍五入到Int((double)分身角色.true_最小物理伤害 * 精通倍率);
				分身角色.true_最大魔法伤害 = character.安全四舍五入到Int((double)分身角色.true_最大魔法伤害 * 精通倍率);
				分身角色.true_最小魔法伤害 = character.安全四舍五入到Int((double)分身角色.true_最小魔法伤害 * 精通倍率);
			}
		}

		分身角色.maxhp = 分身角色.true_maxHP;
		分身角色.hp = 分身角色.true_hp;
		分身角色.maxmp = 分身角色.true_maxMP;
		分身角色.mp = 分身角色.true_mp;
		分身角色.最大物理伤害 = 分身角色.true_最大物理伤害;
		分身角色.最小物理伤害 = 分身角色.true_最小物理伤害;
		分身角色.最大魔法伤害 = 分身角色.true_最大魔法伤害;
		分身角色.最小魔法伤害 = 分身角色.true_最小魔法伤害;
		分身角色.防御 = 分身角色.true_防御;
		分身角色.移动速度 = 分身角色.true_移动速度;
		分身角色.暴击概率 = 分身角色.true_暴击概率;
		分身角色.暴击伤害 = 分身角色.true_暴击伤害;
		分身角色.闪避率 = 分身角色.true_闪避率;
		分身角色.火焰掌握 = 分身角色.true_火焰掌握;
		分身角色.冰霜掌握 = 分身角色.true_冰霜掌握;
		分身角色.雷电掌握 = 分身角色.true_雷电掌握;
		分身角色.神圣掌握 = 分身角色.true_神圣掌握;
		分身角色.黑暗掌握 = 分身角色.true_黑暗掌握;
		分身角色.毒掌握 = 分身角色.true_毒掌握;
		分身角色.宠物掌握 = 分身角色.true_宠物掌握;
		分身角色.冷却缩减 = 分身角色.true_冷却缩减;
		分身角色.hp回复 = 分身角色.true_HP回复;
		分身角色.mp回复 = 分身角色.true_MP回复;
	}

	/// <summary>
	/// Only new clones reach this; it needs a 大圣 on the caster's 套装层 whose 分身同击激活 is true.
	/// </summary>
	private void 尝试触发分身立棍(character 分身角色)
	{
		if (分身角色 == null || 释放者 == null)
		{
			return;
		}

		大圣套装 大圣实例 = 释放者.套装层 != null ? 释放者.套装层.大圣 : null;
		if (大圣实例 != null && 大圣实例.分身同击激活())
		{
			分身角色.触发原生动画("立棍");
		}
	}

	/// <summary>
	/// Stuns enemies within 3 units of the center for 3s, while bosses get 1.5 seconds. A
	/// mergeable stun adds its time instead of resetting it, so several clones stack the duration.
	/// </summary>
	private void 尝试施加色诱控制(Vector3 中心)
	{
		if (释放者 == null || 层级.Instance == null)
		{
			return;
		}

		// Needs the 色诱之术 affix plus the enemy layer and the stun template; the enemy layer is the
		// one opposite the caster's team.
		词条base 色诱词条 = 释放者.获取最高数值词条("词条_色诱之术");
		Transform 敌方层 = 释放者.角色队伍 == character.队伍.玩家 ? 层级.Instance.敌人层 : 层级.Instance.玩家层;
		if (色诱词条 == null || 敌方层 == null || 层级.Instance.buff层 == null || 层级.Instance.buff层.眩晕 == null)
		{
			return;
		}

		float 控制范围 = 3f;
		foreach (Transform 敌人对象 in 敌方层)
		{
			if (敌人对象 == null)
			{
				continue;
			}

			if (Vector3.Distance(中心, 敌人对象.position) > 控制范围)
			{
				continue;
			}

			character 敌人 = 敌人对象.GetComponent<character>();
			if (敌人 == null || 敌人.状态 == 角色状态.死亡 || 敌人.debuff == null)
			{
				continue;
			}

			float 眩晕时长 = (敌人.类型 == character.角色类型.BOSS) ? 1.5f : 3f;
			bool 可合并 = false;
			// When 可合并 is false the buff is new and is timed, activated and shown here. A merge
			// onto a 3-second stun on an ordinary enemy makes it 6.
			Buff 眩晕效果 = Buff.获取或创建可合并Buff(层级.Instance.buff层.眩晕, 敌人.debuff, out 可合并);
			if (眩晕效果 == null)
			{
				continue;
			}

			眩晕效果.触发角色 = 敌人;
			眩晕效果.释放角色 = 释放者;
			if (可合并)
			{
				眩晕效果.持续时间 += 眩晕时长;
				眩晕效果.剩余时间 += 眩晕时长;
			}
			else
			{
				眩晕效果.持续时间 = 眩晕时长;
				眩晕效果.剩余时间 = 眩晕时长;
				眩晕效果.池化激活();
				眩晕效果.gameObject.SetActive(true);
			}
		}
	}

	private void 尝试应用色诱外观(character 分身角色)
	{
		if (分身角色 == null || 释放者 == null || 色诱美女预制体 == null)
		{
			return;
		}

		if (释放者.获取最高数值词条("词条_色诱之术") == null)
		{
			return;
		}

		// The "__幻化外观层" child marks a clone that already has the look, so repeated casts add no
		// second one.
		if (分身角色.transform.Find("__幻化外观层") != null)
		{
			return;
		}

		if (幻化外观适配器.是仅外观预制体(色诱美女预制体))
		{
			幻化外观适配器.应用仅外观(分身角色, 色诱美女预制体);
			return;
		}

		// The originals are hidden before the prefab is added, so the new look's renderers stay
		// visible.
		SpriteRenderer[] 原分身渲染器 = 分身角色.GetComponentsInChildren<SpriteRenderer>(true);
		foreach (SpriteRenderer 渲染器 in 原分身渲染器)
		{
			渲染器.enabled = false;
		}

		GameObject 外观对象 = Instantiate(色诱美女预制体, 分身角色.transform.position, 分身角色.transform.rotation, 分身角色.transform);
		外观对象.name = "__幻化外观层";

		// Removing character, Rigidbody2D and Collider2D leaves the instance a visual-only child
		// that cannot act, fall or collide on its own.
		character 美女角色 = 外观对象.GetComponent<character>();
		if (美女角色 != null)
		{
			Destroy(美女角色);
		}

		Rigidbody2D 美女刚体 = 外观对象.GetComponent<Rigidbody2D>();
		if (美女刚体 != null)
		{
			Destroy(美女刚体);
		}

		Collider2D 美女碰撞体 = 外观对象.GetComponent<Collider2D>();
		if (美女碰撞体 != null)
		{
			Destroy(美女碰撞体);
		}
	}

	/// <summary>
	/// Growth and damage factors are computed once and shared by the refresh loop and the spawn
	/// loop.
	/// </summary>
	public override System.Collections.IEnumerator 释放技能()
	{
		yield return 协程优化工具.等待(0.5f);

		int 天赋点数 = 天赋管理器.Instance != null ? 天赋管理器.Instance.获取天赋点数(释放者, "node_38_nin_shadow_clone") : 0;
		float 基础成长倍率 = 计算分身基础成长倍率(等级);
		float 伤害倍率 = 计算天赋伤害倍率(天赋点数);
		int 东方神话分身额外因子 = 东方神话效果辅助.获取猴毛分身额外数量(释放者);
		float 东方神话分身伤害倍率 = 东方神话效果辅助.获取猴毛分身伤害倍率(释放者);
		伤害倍率 *= 东方神话分身伤害倍率;
		// 子弹数量 3 with 2 extra targets 5 clones; with 2 alive, 3 spawn and the spread is 3.5.
		int 目标分身总数 = 子弹数量 + 东方神话分身额外因子;

		Transform 分身父层 = 获取召唤物父层();
		if (分身父层 == null)
		{
			// Without a summon parent nothing happens, not even the refresh.
			yield break;
		}

		List<character> 已存在分身 = 收集场上存活分身(分身父层);
		// Spread is 1.5 + 0.5 per clone beyond the first; three clones add 1.
		float 散布范围 = 1.5f + (目标分身总数 - 1) * 0.5f;

		foreach (character 分身角色 in 已存在分身)
		{
			if (分身角色 == null)
			{
				continue;
			}

			写入分身标记(分身角色.gameObject);
			同步分身战斗属性(分身角色, 基础成长倍率, 伤害倍率, true);
			尝试拉回过远分身(分身角色, 散布范围);
			尝试施加色诱控制(分身角色.transform.position);
			尝试应用色诱外观(分身角色);
		}

		// Clones beyond the target are kept; the count only limits spawning.
		int 需要补充数量 = Mathf.Max(0, 目标分身总数 - 已存在分身.Count);
		for (int 创建索引 = 0; 创建索引 < 需要补充数量; 创建索引++)
		{
			float 当前散布范围 = 1.5f + (目标分身总数 - 1) * 0.5f;
			float 随机偏移 = Random.Range(-当前散布范围, 当前散布范围);
			GameObject 分身 = 子弹对象池辅助.创建子弹(
				释放者.gameObject,
				释放者.transform.position + new Vector3(随机偏移, 0, 0),
				Quaternion.identity,
				分身父层
			);

			if (分身 == null)
			{
				// A failed creation ends the cast, so the remaining clones are not made.
				yield break;
			}

			Rigidbody2D rb = 分身.GetComponent<Rigidbody2D>();
			if (rb != null)
			{
				rb.linearVelocity = Vector2.zero;
				rb.angularVelocity = 0f;
				rb.bodyType = RigidbodyType2D.Dynamic;
			}

			// This name matches the prefix checked on the next cast.
			分身.name = "影分身_" + 释放者.Cname;
			写入分身标记(分身);
			character 分身角色 = 分身.GetComponent<character>();
			同步分身战斗属性(分身角色, 基础成长倍率, 伤害倍率, false);

			// The sync set 允许行为 to true; this rebuild turns it off again when no active slot is
			// filled.
			重建分身技能表(分身角色, 释放者);
			尝试触发分身立棍(分身角色);
			尝试施加色诱控制(分身.transform.position);
			尝试应用色诱外观(分身角色);
		}
	}
}
/// <summary>
/// 是本技能的存活分身 matches 主人实例ID against the caster and rejects clones whose 来源技能名 names another skill.
/// </summary>
public class 影分身标记 : MonoBehaviour
{
	public int 主人实例ID;
	public string 主人名称;
	public string 来源技能名;
}
