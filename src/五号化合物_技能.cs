/*
 * Builds the skill text from 50 + 等级 × 30 plus a green count. On release it waits 0.3 s, then
 * writes that same count to the caster.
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

public class 五号化合物_技能 : SkillBase
{
	public override void 生成主描述()
	{
		int num = 50 + 等级 * 30;
		// Integer division with a cap: level 4 gives 3, level 10 gives 5, and level 15 and above
		// stay at 6.
		int num2 = Mathf.Min(3 + 等级 / 5, 6);
		主描述 = string.Format(LocalizationManager.GetTranslation("技能_五号化合物描述", true, 0, true, false, null, null, true), num) + "\n<color=#00FF00>x" + num2 + "</color>";
	}

	public override IEnumerator 释放技能()
	{
		yield return new WaitForSeconds(0.3f);
		释放者.五号化合物 = Mathf.Min(3 + 等级 / 5, 6);
	}
}
