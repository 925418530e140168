/*
 * 释放技能 is a coroutine that fires 子弹数量 projectiles, possibly several times. It first waits
 * 等待释放子弹时间, except when the caster is a monster with Cname "凤凰". It then decides the repeat count
 * from a 连击 passive and picks 冰球子弹 when the caster has a matching entry. Each projectile comes
 * from 子弹对象池辅助 and gets its owner and parent skill, then a facing offset and rotation. In the 凤凰
 * case, every spawned projectile is first weakened by 应用凤凰火球轻量化.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class 火球术技能 : SkillBase
{
	public GameObject 冰球子弹;

	public override IEnumerator 释放技能()
	{
		float earlyCastDelay = 是凤凰轻量火球模式() ? 0f : 等待释放子弹时间;
		if (earlyCastDelay > 0f)
		{
			yield return new WaitForSeconds(earlyCastDelay);
		}

		int rot = 0;
		int repeatCount = 1;
		if (释放者.被动技能 && 释放者.类型 == character.角色类型.玩家 && 释放者.被动技能.技能名字 == "连击")
		{
			// Whole chance units become guaranteed extra casts and the remainder is rolled once.
			// For example, level 50 gives 1.05, which means one sure repeat plus a 5% chance of a
			// third cast.
			float 连击概率 = 0.05f + 0.02f * 释放者.被动技能.等级;
			while (连击概率 >= 1f)
			{
				repeatCount++;
				连击概率 -= 1f;
			}
			if (UnityEngine.Random.value < 连击概率)
			{
				repeatCount++;
			}
		}
		GameObject 实际子弹 = 子弹;
		if (释放者 != null && 释放者.拥有包含词条("冰球"))
		{
			实际子弹 = 冰球子弹;
		}
		bool 凤凰轻量火球模式 = 是凤凰轻量火球模式();
		if (实际子弹)
		{
			for (int castIndex = 0; castIndex < repeatCount; castIndex++)
			{
				for (int i = 0; i < 子弹数量; i++)
				{
					// The anchor is recomputed for each bullet, so it follows the caster while the
					// 子弹间隔 waits run, and the offset is scaled by 场景缩放.
					Vector3 anchorPosition = 释放者.transform.position + (new Vector3(子弹偏移.x, 子弹偏移.y + 0.1f, 0f) + 释放者.锚点偏移) * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放;
					Quaternion anchorRotation = Quaternion.identity;
					// Only the first bullet of each cast is aimed at the target. Later bullets
					// spawn unrotated here.
					if (朝向目标 && 释放者.目标 != null && i == 0)
					{
						Vector2 vector = 释放者.目标.transform.position - 释放者.transform.position;
						float angle = Mathf.Atan2(vector.y, vector.x) * 57.29578f;
						anchorRotation = Quaternion.AngleAxis(angle, Vector3.forward);
					}
					GameObject 即时子弹 = 子弹对象池辅助.创建子弹(实际子弹, anchorPosition, anchorRotation, 层级.Instance.子弹层);
					if (即时子弹 != null)
					{
						if (凤凰轻量火球模式)
						{
							应用凤凰火球轻量化(即时子弹);
						}
						子弹Base 子弹脚本 = 即时子弹.GetComponent<子弹Base>();
						if ((bool)子弹脚本)
						{
							子弹脚本.释放人 = 释放者;
							子弹脚本.父技能 = this;
							设置子弹归属(子弹脚本);
							子弹脚本.允许释放技能计时 = 延迟子弹释放;
						}
						else
						{
							同步子级(即时子弹.transform);
						}
					}
					else
					{
						Debug.LogError("[技能系统] 创建子弹失败: " + ((实际子弹 != null) ? 实际子弹.name : "未知子弹"));
						// Skips the offset, the rotation and the 子弹间隔 wait, so a failed spawn
						// costs no time.
						continue;
					}
					// Ranged bullets are nudged 0.06 scene units along the caster's facing, which
					// depends on both 朝向右 and the sign of localScale.x.
					if (攻击距离 == 距离.远程)
					{
						if (!释放者.朝向右)
						{
							if (释放者.transform.localScale.x > 0f)
							{
								即时子弹.transform.position += new Vector3(-0.06f * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放, 0f, 0f);
							}
							else
							{
								即时子弹.transform.position += new Vector3(0.06f * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放, 0f, 0f);
							}
						}
						else if (释放者.transform.localScale.x > 0f)
						{
							即时子弹.transform.position += new Vector3(0.06f * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放, 0f, 0f);
						}
						else
						{
							即时子弹.transform.localPosition += new Vector3(-0.06f * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放, 0f, 0f);
						}
					}
					if (朝向目标 && 释放者.目标 != null && i == 0)
					{
						Vector3 vector2 = 释放者.目标.transform.position - 释放者.transform.position;
						// rot is only applied to non-ranged bullets. Ranged ones below just face
						// left or right from the caster's scale.
						rot = (int)(Mathf.Atan2(vector2.y, vector2.x) * 57.29578f + 朝向角度 + (float)i * 加角度);
					}
					else if (释放者.transform.localScale.x > 0f)
					{
						rot = 180 + 朝向角度 + i * 加角度;
					}
					else
					{
						rot = 朝向角度 + i * 加角度;
					}
					if (攻击距离 == 距离.远程)
					{
						if (释放者.transform.localScale.x > 0f)
						{
							即时子弹.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
						}
						else
						{
							即时子弹.transform.rotation = Quaternion.identity;
						}
					}
					else
					{
						即时子弹.transform.rotation = Quaternion.AngleAxis(rot, Vector3.forward);
					}
					if (子弹间隔 > 0f)
					{
						yield return new WaitForSeconds(子弹间隔);
					}
				}
				// A 0.35 second pause separates repeats, with no pause after the last one.
				if (castIndex < repeatCount - 1)
				{
					yield return new WaitForSeconds(0.35f);
				}
			}
		}
	}

	private bool 是凤凰轻量火球模式()
	{
		// The caster may be the Monster itself or merely carry one as a component.
		Monster native = 释放者 as Monster;
		if (native == null && 释放者 != null)
		{
			native = 释放者.GetComponent<Monster>();
		}
		return native != null && native.Cname == "凤凰";
	}

	private void 应用凤凰火球轻量化(GameObject 子弹对象)
	{
		if (子弹对象 == null)
		{
			return;
		}
		// Inactive children are included. Projectiles get penetration 1, lifetime at most 1.2,
		// speed at least 5.5, no wave motion and no knockback.
		子弹Base[] projectiles = 子弹对象.GetComponentsInChildren<子弹Base>(true);
		for (int i = 0; i < projectiles.Length; i++)
		{
			子弹Base projectile = projectiles[i];
			if (projectile == null)
			{
				continue;
			}
			projectile.穿透 = 1;
			projectile.生命周期 = Mathf.Min(projectile.生命周期, 1.2f);
			projectile.子弹速度 = Mathf.Max(projectile.子弹速度, 5.5f);
			projectile.waveFrequency = 0f;
			projectile.waveAmplitude = 0f;
			projectile.击退 = 0f;
		}
		// Every BuffSkill carried by the projectile has its trigger chance set to zero.
		BuffSkill[] buffs = 子弹对象.GetComponentsInChildren<BuffSkill>(true);
		for (int i = 0; i < buffs.Length; i++)
		{
			if (buffs[i] != null)
			{
				buffs[i].触发概率 = 0f;
			}
		}
	}
}
