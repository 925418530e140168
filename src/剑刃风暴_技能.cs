/*
 * Casts the blade storm: spawns a storm bullet from the pool at the caster and binds it to the
 * caster as owner and follow target. It sets the duration to 5 seconds plus any talent bonus and
 * runs a coroutine that swells and pulses the storm's scale.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public class 剑刃风暴_技能 : SkillBase
{
	public override void 生成主描述()
	{
		string text = string.Format(LocalizationManager.GetTranslation("通用描述_持续秒数", true, 0, true, false, null, null, true), 5);
		// The description always shows the base 5 seconds, not the talent-extended duration.
		this.主描述 = (base.GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("技能_剑刃风暴描述", true, 0, true, false, null, null, true) + "\n" + text);
	}

	public override IEnumerator 释放技能()
	{
		// 只有可作为召唤主人的角色才释放此技能
		if (SkillBase.可作为召唤主人(this.释放者))
		{
			GameObject 风暴对象 = 子弹对象池辅助.创建子弹(this.子弹, this.释放者.transform.position, Quaternion.identity, 层级.Instance.子弹层);
			if (风暴对象 != null)
			{
				子弹Base 风暴子弹 = 风暴对象.GetComponent<子弹Base>();
				if (风暴子弹 == null)
				{
					yield break;
				}
				风暴子弹.释放人 = this.释放者;
				风暴子弹.父技能 = this;
				设置子弹归属(风暴子弹);
				风暴子弹.允许释放技能计时 = 延迟子弹释放;
				风暴对象.GetComponent<子弹跟随>().目标 = this.释放者.transform;
				风暴对象.GetComponent<剑刃风暴>().主人 = this.释放者.transform;
				float 持续加成 = TalentEffectHelper.获取技能持续加成(this.释放者, "");
				float 最终持续 = 5f + 持续加成;
				风暴对象.GetComponent<剑刃风暴>().持续时间 = 最终持续;
				释放者.开启剑刃风暴(最终持续);
				StartCoroutine(旋风视觉增强(风暴对象, 最终持续));
			}
			yield return new WaitForSeconds(0.3f);
		}
	}

	private System.Collections.IEnumerator 旋风视觉增强(GameObject 旋风, float 持续时间)
	{
		if (旋风 == null) yield break;
		Vector3 原始缩放 = 旋风.transform.localScale;
		float 已过 = 0f;
		while (已过 < 持续时间)
		{
			if (旋风 == null || !旋风.activeInHierarchy) yield break;
			已过 += Time.deltaTime;
			// Scale grows linearly to 1.5 times by the end, with a sine wobble of up to 8%; the
			// loop stops if the storm is destroyed or deactivated.
			float 进度 = 已过 / 持续时间;
			float 膨胀 = 1f + 进度 * 0.5f;
			float 波动 = 1f + Mathf.Sin(已过 * 4f) * 0.08f;
			旋风.transform.localScale = 原始缩放 * 膨胀 * 波动;
			yield return null;
		}
	}
}
