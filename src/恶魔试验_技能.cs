/*
 * After 0.3 s it picks the first living enemy in the enemy layer that is not the caster, a BOSS, a
 * pet or a 木桩, and removes it. It then summons 子弹数量 pet monsters named 恶魔犬 at that enemy's spot,
 * or at the caster when no enemy qualifies. Each summon's HP and damage come from skill level and
 * the caster's stats, and summons appear 0.3 s apart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.Video;

public class 恶魔试验_技能 : SkillBase
{
	public override void 生成主描述()
	{
		string str = 本地化("通用_生命值");
		string str2 = 本地化("角色面板_物理攻击");
		string text = 本地化格式("技能_恶魔实验描述", "", 子弹数量);
		// Level 2 gives 1250 HP and 240 attack in the text. These numbers leave out the 宠物掌握 bonus
		// that is added when the summon is created.
		int num = 750 + 等级 * 250;
		int num2 = 100 + 等级 * 70;
		主描述 = text + "\n" + str + ": " + num + ", " + str2 + ": " + num2;
	}

	public override IEnumerator 释放技能()
	{
		yield return 协程优化工具.等待(0.3f);
		Vector3 召唤坐标 = 释放者.transform.position;
		character 献祭目标 = 查找可献祭敌人();
		if (献祭目标 != null)
		{
			召唤坐标 = 献祭目标.transform.position;
			安全回收献祭目标(献祭目标);
		}
		// This check comes after the removal above, so the chosen enemy is removed whether or not
		// any summons follow.
		if (!可作为召唤主人(释放者))
		{
			yield break;
		}
		for (int i = 0; i < 子弹数量; i++)
		{
			float num = UnityEngine.Random.Range(-0.5f, 0.5f);
			GameObject gameObject = 子弹对象池辅助.创建子弹(子弹, 召唤坐标, Quaternion.identity, 获取召唤物父层());
			if (gameObject == null)
			{
				// A failed pool creation, or a prefab without Monster, stops the whole loop rather
				// than skipping one summon.
				break;
			}
			Monster monster = gameObject.GetComponent<Monster>();
			if (monster == null)
			{
				子弹对象池辅助.归还子弹(gameObject);
				break;
			}
			monster.Cname = "恶魔犬";
			monster.召唤技能名 = 技能名;
			monster.召唤技能引用 = this;
			monster.主人 = 释放者;
			monster.宠物主人 = 释放者;
			monster.类型 = character.角色类型.宠物;
			monster.初始化属性();
			monster.实例化技能();
			// The explicit HP and damage assignments below come after 根据等级计算属性, so they replace
			// its values for those fields.
			monster.level = 释放者.level;
			monster.根据等级计算属性();
			// With level 2 and 宠物掌握 20: 1250 + 200 = 1450 max HP, and the summon starts at full
			// HP.
			monster.true_maxHP = 750 + 等级 * 250 + 释放者.true_宠物掌握 * 10L;
			monster.true_hp = monster.true_maxHP;
			monster.true_最小魔法伤害 = 释放者.true_最小魔法伤害 + 等级 * 70 + 释放者.true_宠物掌握;
			// Max damage is the caster's max magic damage + 100 + 等级 × 70 + 宠物掌握. Min damage uses
			// the caster's min magic damage without the 100. Physical damage copies both values.
			monster.true_最大魔法伤害 = 释放者.true_最大魔法伤害 + 100L + 等级 * 70 + 释放者.true_宠物掌握;
			monster.true_最小物理伤害 = monster.true_最小魔法伤害;
			monster.true_最大物理伤害 = monster.true_最大魔法伤害;
			monster.应用宠物();
			monster.允许行为 = true;
			yield return 协程优化工具.等待(0.3f);
		}
	}

	private character 查找可献祭敌人()
	{
		if (层级.Instance == null || 层级.Instance.敌人层 == null)
		{
			return null;
		}
		foreach (Transform item in 层级.Instance.敌人层)
		{
			if (!(item == null))
			{
				character component = item.GetComponent<character>();
				if (!(component == null) && !(component == 释放者) && component.状态 != 角色状态.死亡 && component.类型 != character.角色类型.BOSS && component.类型 != character.角色类型.宠物 && item.GetComponent<木桩>() == null)
				{
					return component;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Pooled objects return to their pool, pooled monsters go back to the spawner, and anything
	/// else is destroyed. Mirror copies first have their skill leftovers cleared.
	/// </summary>
	private static void 安全回收献祭目标(character 目标)
	{
		if (目标 == null)
		{
			return;
		}
		if (目标.是镜世界镜像)
		{
			镜世界镜像.清理镜像技能残留(目标);
		}
		GameObject gameObject = 目标.gameObject;
		if (gameObject.GetComponent<子弹池标记>() != null)
		{
			子弹对象池辅助.归还子弹(gameObject);
		}
		else if (gameObject.GetComponent<怪物池标记>() != null && GamePlay.Instance != null && GamePlay.Instance.刷怪 != null)
		{
			GamePlay.Instance.刷怪.归还怪物(gameObject);
		}
		else
		{
			UnityEngine.Object.Destroy(gameObject);
		}
	}
}
