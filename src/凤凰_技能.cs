/*
 * Summons pet monsters named 凤凰 for the caster, or refreshes ones that already exist. 生成主描述 shows
 * the inheritance multiplier as a percent, along with pet and fire mastery bonuses. 释放技能 asks how
 * many summons are allowed and reuses existing same-kind summons first. It creates pooled objects
 * only for the remaining slots and sets each one up from a single shared 宠物生成配置 and a 凤凰AI, 0.12 s
 * apart. It then ends any surplus summons and calls the global summon limiter.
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

public class 凤凰_技能 : SkillBase
{
	private const float 基础召唤倍率 = 1.75f;

	private const float 每级召唤倍率 = 0.18f;

	private const int 宠物掌握生命系数 = 45;

	private const int 宠物掌握攻击系数 = 6;

	private const float 凤凰刷新间隔 = 0.12f;

	private const float 凤凰火球术实际间隔 = 0.5f;

	private const float 宠物技能冷却倍率 = 3f;

	public override void 生成主描述()
	{
		string str = 本地化("技能_凤凰描述");
		// At level 5 this is (1.75 + 0.9) × 100, about 265. The int cast truncates rather than
		// rounds.
		int num = (int)((1.75f + (float)等级 * 0.18f) * 100f);
		string str2 = 召唤继承属性描述("通用_生命值", "宠物描述_主人生命值", num, 召唤加成("角色面板_宠物掌握", 45f), 召唤加成("角色面板_火焰掌握", 45f));
		str2 += 召唤继承属性描述("角色面板_魔法攻击", "宠物描述_主人魔法攻击", num, 召唤加成("角色面板_宠物掌握", 6f), 召唤加成("角色面板_火焰掌握", 6f));
		主描述 = str + str2;
	}

	public override IEnumerator 释放技能()
	{
		if (释放者 == null || 子弹 == null || !可作为召唤主人(释放者))
		{
			yield break;
		}
		Transform 宠物层 = 获取召唤物父层();
		if (宠物层 == null)
		{
			yield break;
		}
		// The request is 1 summon through level 5 and 2 from level 6 on. (等级 − 1) / 5 is clamped
		// to 0..1, and C# division turns level 0 into 0.
		int num = Mathf.Clamp((等级 - 1) / 5, 0, 1);
		int num2 = 1 + num;
		// The shared helper can return fewer than requested. Mathf.Max keeps the request itself at
		// least 1.
		int num3 = Monster.计算同类宠物允许目标数量(释放者, "凤凰", 技能名, Mathf.Max(1, num2));
		宠物生成配置 生成配置 = new 宠物生成配置
		{
			名称 = "凤凰",
			继承类型 = 宠物继承类型.魔法继承,
			使用倍率档 = true,
			倍率档 = 宠物倍率档.精英终结技,
			生命使用主人最大生命 = true,
			生命继承倍率 = 1.75f + (float)等级 * 0.18f,
			攻击继承倍率 = 1.75f + (float)等级 * 0.18f,
			宠物掌握生命系数 = 45f,
			宠物掌握攻击系数 = 6f,
			附加掌握类型 = 宠物附加掌握类型.火焰掌握,
			附加掌握生命系数 = 45f,
			附加掌握攻击系数 = 6f,
			生存时间 = 20f,
			技能等级同步召唤技能等级 = true,
			技能等级同步倍率 = 0.4f
		};
		List<Monster> list = 获取现有凤凰(宠物层);
		// With nothing to spawn and nothing to end, the limiter call at the end is skipped too.
		if (num3 <= 0 && list.Count <= 0)
		{
			yield break;
		}
		for (int k = 0; k < num3; k++)
		{
			float num4 = UnityEngine.Random.Range(-0.5f, 0.5f);
			Vector3 position = 释放者.transform.position + new Vector3(num4, 0f, 0f);
			// Existing summons fill the first slots, so a recast refreshes them instead of adding
			// more. Only slots past the existing list draw from the pool.
			Monster monster = ((k < list.Count) ? list[k] : null);
			GameObject gameObject = ((monster != null) ? monster.gameObject : 子弹对象池辅助.创建子弹(子弹, position, Quaternion.identity, 宠物层));
			if (gameObject == null)
			{
				continue;
			}
			if (!gameObject.activeSelf)
			{
				gameObject.SetActive(value: true);
			}
			// The object is reparented without keeping its world position, then placed explicitly.
			// This puts reused and new objects alike beside the caster, with up to 0.5 units of
			// random x offset.
			gameObject.transform.SetParent(宠物层, worldPositionStays: false);
			gameObject.transform.position = position;
			monster = gameObject.GetComponent<Monster>();
			if (monster == null)
			{
				子弹对象池辅助.归还子弹(gameObject);
				continue;
			}
			// If setup fails, the object goes back through 归还子弹 instead of staying half
			// configured.
			if (!配置宠物实例(monster, 生成配置))
			{
				子弹对象池辅助.归还子弹(gameObject);
				continue;
			}
			monster.transform.localRotation = Quaternion.identity;
			凤凰AI 凤凰AI = gameObject.GetComponent<凤凰AI>();
			if (凤凰AI == null)
			{
				凤凰AI = gameObject.AddComponent<凤凰AI>();
			}
			凤凰AI.接管飞行移动 = true;
			凤凰AI.使用自定义技能 = false;
			凤凰AI.enabled = true;
			凤凰AI.准备复用();
			if (monster.普攻 != null)
			{
				monster.普攻.CDtime = 1.5f;
				monster.普攻.等待释放子弹时间 = 0f;
				monster.普攻.子弹间隔 = 0f;
				monster.普攻.子弹数量 = 1;
				// Keeps CDkey no higher than the new 1.5 s CDtime.
				if (monster.普攻.CDkey > monster.普攻.CDtime)
				{
					monster.普攻.CDkey = monster.普攻.CDtime;
				}
			}
			monster.允许行为 = true;
			yield return 协程优化工具.等待(0.12f);
		}
		// Existing summons beyond the allowed count are ended with a 0.1 s lifetime, zero HP and
		// 开始死亡. Null or already dead ones are skipped.
		for (int l = num3; l < list.Count; l++)
		{
			Monster monster2 = list[l];
			if (!(monster2 == null) && monster2.状态 != 角色状态.死亡)
			{
				monster2.生存时间 = 0.1f;
				monster2.true_hp = 0L;
				monster2.开始死亡();
			}
		}
		Monster.强制限制玩家召唤物数量();
	}

	private List<Monster> 获取现有凤凰(Transform 宠物层)
	{
		return Monster.获取同类玩家召唤物列表(释放者, "", 技能名, this);
	}
}
