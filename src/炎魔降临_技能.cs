/*
 * On cast, attaches a 炎魔效果 buff to the caster for 20 s plus any talent duration bonus. If such a
 * buff already exists, it is refreshed instead of stacked. The buff is scaled 3× and held 0.25 ×
 * scene scale above the caster by 子弹跟随. 开始发射火球 fires a fan of fireballs toward the caster's
 * target, limited to once per 0.08 s, and 可以尝试发射火球 exposes the same time check. Fireball count,
 * speed and damage grow with level.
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

public class 炎魔降临_技能 : SkillBase
{
	public GameObject 炎魔效果;

	private const float 基础持续秒数 = 20f;

	private const float 火球最短触发间隔 = 0.08f;

	private static readonly Vector3 炎魔缩放 = new Vector3(3f, 3f, 1f);

	private float 下次允许发射火球时间;

	/// <summary>
	/// Recomputed on every access, so a changed scene scale applies at the next refresh or bind.
	/// </summary>
	private static Vector3 炎魔本地偏移 => new Vector3(0f, 0.25f * 获取场景缩放(), 0f);

	private static float 获取场景缩放()
	{
		// Falls back to 1 when any link in the chain is missing.
		return 层级.Instance?.设置UI?.GetComponent<设置UI>()?.场景缩放 ?? 1f;
	}

	public bool 可以尝试发射火球()
	{
		return Time.time >= 下次允许发射火球时间;
	}

	public override void 生成主描述()
	{
		string str = 本地化("技能_炎魔降临描述");
		string text = 本地化("角色面板_火焰掌握");
		string str2 = 本地化格式("通用描述_持续秒数", "", 20f);
		string text2 = 本地化("通用描述_伤害值");
		主描述 = str + 召唤成长绿色行(text2 + ": " + text + " x" + (等级 * 32) + "%") + "\n" + str2;
	}

	private float 获取炎魔持续时间()
	{
		if (释放者 == null)
		{
			return 20f;
		}
		float num = TalentEffectHelper.获取技能持续加成(释放者, 技能名);
		// The talent bonus may be negative, so the result is kept at 0.1 s or more.
		return Mathf.Max(0.1f, 20f + num);
	}

	private Buff 查找现有炎魔Buff()
	{
		if (释放者 == null || 释放者.buff == null)
		{
			return null;
		}
		foreach (Transform item in 释放者.buff)
		{
			if (!(item == null))
			{
				Buff component = item.GetComponent<Buff>();
				// Matches on the buff name or on an object name containing 炎魔, and returns the
				// first hit.
				if (!(component == null) && (component.buff名 == "炎魔降临" || item.name.Contains("炎魔")))
				{
					return component;
				}
			}
		}
		return null;
	}

	private void 绑定炎魔显示(GameObject 炎魔对象)
	{
		if (!(炎魔对象 == null) && !(释放者 == null))
		{
			子弹跟随 子弹跟随 = 炎魔对象.GetComponent<子弹跟随>();
			if (子弹跟随 == null)
			{
				子弹跟随 = 炎魔对象.AddComponent<子弹跟随>();
			}
			子弹跟随.目标 = 释放者.transform;
			子弹跟随.偏移 = 炎魔本地偏移;
			炎魔对象.transform.position = 释放者.transform.position + 炎魔本地偏移;
		}
	}

	private void 刷新炎魔Buff(Buff buff, float 持续时间)
	{
		if (!(buff == null) && !(释放者 == null))
		{
			buff.触发角色 = 释放者;
			buff.释放角色 = 释放者;
			// Total and remaining time are both reset, so a recast restarts the full duration
			// rather than adding to it.
			buff.持续时间 = 持续时间;
			buff.剩余时间 = 持续时间;
			buff.transform.localPosition = 炎魔本地偏移;
			buff.池化激活();
			buff.transform.localScale = 炎魔缩放;
			绑定炎魔显示(buff.gameObject);
		}
	}

	public override IEnumerator 释放技能()
	{
		yield return 协程优化工具.等待(0.3f);
		if (释放者 == null || 释放者.buff == null || 炎魔效果 == null)
		{
			yield break;
		}
		float 持续时间 = 获取炎魔持续时间();
		Buff buff = 查找现有炎魔Buff();
		if (buff != null)
		{
			刷新炎魔Buff(buff, 持续时间);
			yield break;
		}
		GameObject gameObject = 子弹对象池辅助.创建子弹(炎魔效果, 释放者.transform.position, Quaternion.identity, 释放者.buff);
		if (!(gameObject == null))
		{
			Buff component = gameObject.GetComponent<Buff>();
			if (component == null)
			{
				子弹对象池辅助.归还子弹(gameObject);
			}
			else
			{
				刷新炎魔Buff(component, 持续时间);
			}
		}
	}

	public void 开始发射火球()
	{
		if (释放者 == null || 子弹 == null || Time.time < 下次允许发射火球时间)
		{
			return;
		}
		下次允许发射火球时间 = Time.time + 0.08f;
		Vector3 发射点 = 释放者.transform.position + new Vector3(0f, 0.2f, 0f);
		Vector2 火球方向 = 获取火球方向(发射点);
		// Fireball count: one at levels 1–3, two at 4–6, three at 7–9, four from level 10 on.
		int num = Mathf.Clamp(1 + Mathf.FloorToInt((float)Mathf.Max(0, 等级 - 1) / 3f), 1, 4);
		float num2 = 9f;
		for (int i = 0; i < num; i++)
		{
			// Angles are centred on the aim. With 3 balls the offsets are −9°, 0° and 9°; with 4
			// they are −13.5°, −4.5°, 4.5° and 13.5°.
			float z = ((num == 1) ? 0f : (((float)i - (float)(num - 1) * 0.5f) * num2));
			Vector2 normalized = (Quaternion.Euler(0f, 0f, z) * 火球方向).normalized;
			float z2 = Mathf.Atan2(normalized.y, normalized.x) * Mathf.Rad2Deg;
			GameObject gameObject = 创建自由子弹(子弹, 发射点);
			if (gameObject == null)
			{
				continue;
			}
			gameObject.transform.rotation = Quaternion.Euler(0f, 0f, z2);
			子弹Base 子弹组件 = gameObject.GetComponent<子弹Base>();
			if (子弹组件 != null)
			{
				子弹组件.形态 = 子弹Base.子弹形态.直接发射;
				// Max keeps the prefab's own speed and lifetime when they are already higher.
				子弹组件.子弹速度 = Mathf.Max(2.6f + (float)等级 * 0.14f, 子弹组件.子弹速度);
				子弹组件.生命周期 = Mathf.Max(2.8f, 子弹组件.生命周期);
				// The multiplier rises by 0.2 per level above 1, capped at +2. Level 6 gives 2.0
				// and level 11 or higher gives 3.0; the rounded result never drops below 1.
				float num3 = 1f + Mathf.Min(2f, (float)Mathf.Max(0, 等级 - 1) * 0.2f);
				子弹组件.伤害倍率 = Math.Max(1L, character.安全四舍五入到Long((double)子弹组件.伤害倍率 * (double)num3));
			}
		}
	}

	private Vector2 获取火球方向(Vector3 发射点)
	{
		if (释放者 != null && 释放者.目标 != null)
		{
			character component = 释放者.目标.GetComponent<character>();
			if (component != null && component.true_hp > 0)
			{
				Vector2 vector = component.transform.position - 发射点;
				// Avoids normalizing a near-zero vector when the target sits on the firing point.
				if (vector.sqrMagnitude > 0.0001f)
				{
					return vector.normalized;
				}
			}
		}
		// Fallback direction from facing: a positive x scale fires left, anything else fires
		// right.
		if (!(释放者.transform.localScale.x > 0f))
		{
			return Vector2.right;
		}
		return Vector2.left;
	}
}
