/*
 * Moves the caster onto its current target: plays the animation, starts an afterimage effect found
 * by reflection, then tweens the caster to the target's local position over half a second.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class 冲锋 : SkillBase
{
	public override void 生成主描述()
	{
		主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_冲锋描述", true, 0, true, false, null, null, true);
	}

	public override void 使用技能时行为()
	{
		if (释放者.目标)
		{
			播放动画();
			Type 残影类型 = typeof(character).Assembly.GetType("位移残影效果");
			if (残影类型 != null)
			{
				Component 残影组件 = 释放者.GetComponent(残影类型);
				if (残影组件 == null)
				{
					残影组件 = 释放者.gameObject.AddComponent(残影类型);
				}
				残影类型.GetMethod("播放")?.Invoke(残影组件, new object[] { 0.5f, 0.04f, 0.18f, 0.42f });
			}
			Transform transform = 释放者.transform;
			// Killing existing tweens first keeps an earlier move or scale tween from fighting
			// this one.
			DOTween.Kill(transform, false);
			Vector3 localPosition = 释放者.目标.transform.localPosition;
			transform.DOLocalMove(localPosition, 0.5f, false).SetEase(Ease.OutQuad).SetLink(transform.gameObject);
		}
	}
}
