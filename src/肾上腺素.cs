/*
 * On cast, once the cooldown has finished, it sets the caster's 肾上腺素 flag for 持续时间 seconds and
 * fires several talent effects. The timer runs in one tracked coroutine, so a recast restarts it.
 * Disabling the component stops the coroutine and clears the flag.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.Video;

public class 肾上腺素 : SkillBase
{
	public float 持续时间;

	private Coroutine _肾上腺素协程;

	public override void 生成主描述()
	{
		float num = 持续时间;
		float num2 = 1.35f + (float)等级 * 0.05f;
		string text = LocalizationManager.GetTranslation("技能_肾上腺素描述", true, 0, true, false, null, null, true) + "\n" + string.Format(LocalizationManager.GetTranslation("通用描述_持续秒数", true, 0, true, false, null, null, true), num);
		// Level 3 gives 1.5, which is shown as 50.
		string str = "\n" + string.Format(LocalizationManager.GetTranslation("技能_肾上腺素_等级成长描述", true, 0, true, false, null, null, true), Mathf.RoundToInt((num2 - 1f) * 100f));
		主描述 = text + str;
	}

	public override void 开始释放技能()
	{
		if (!(CDkey < CDtime))
		{
			低MP尝试喝水回满();
			CDkey = 0f;
			TalentEffectHelper.尝试触发精灵结界(释放者);
			TalentEffectHelper.尝试应用气宗护盾(释放者);
			TalentEffectHelper.叠加剑意(释放者);
			TalentEffectHelper.触发真气回路(释放者);
			// Stopping the old coroutine first keeps an earlier timer from clearing the flag
			// partway through the new duration.
			if (_肾上腺素协程 != null)
			{
				StopCoroutine(_肾上腺素协程);
			}
			_肾上腺素协程 = StartCoroutine(取消肾上());
			使用技能时行为();
			播放动画();
		}
	}

	public IEnumerator 取消肾上()
	{
		释放者.肾上腺素 = true;
		yield return new WaitForSeconds(持续时间);
		释放者.肾上腺素 = false;
		_肾上腺素协程 = null;
	}

	private void OnDisable()
	{
		if (_肾上腺素协程 != null)
		{
			StopCoroutine(_肾上腺素协程);
			_肾上腺素协程 = null;
		}
		if (释放者 != null)
		{
			释放者.肾上腺素 = false;
		}
	}
}
