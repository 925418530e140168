/*
 * Sends a pooled bomb model from the caster toward the current target over 0.5 s. It arms a
 * 定时炸弹临时物体回收器 on the bomb with a 3.5 s fuse (2.5 + 1). When the fuse runs out, that component
 * calls 触发爆炸. 触发爆炸 spawns 子弹 at the bomb's position in the bullet layer, owned by this skill and
 * the caster.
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

public class 定时炸弹 : SkillBase
{
	public GameObject 炸弹模型;

	private const float 炸弹引爆等待秒 = 2.5f;

	private const float 炸弹强制回收缓冲秒 = 1f;

	public override void 生成主描述()
	{
		主描述 = LocalizationManager.GetTranslation("技能_定时炸弹描述", true, 0, true, false, null, null, true);
	}

	public void 触发爆炸(Vector3 爆炸位置, character 释放者)
	{
		if (子弹 == null || 层级.Instance == null)
		{
			return;
		}
		GameObject gameObject = 子弹对象池辅助.创建子弹(子弹, 爆炸位置, Quaternion.identity, 层级.Instance.子弹层);
		if (gameObject == null)
		{
			return;
		}
		子弹Base 子弹组件 = gameObject.GetComponent<子弹Base>();
		if (子弹组件 != null)
		{
			子弹组件.父技能 = this;
			子弹组件.目标 = ((释放者 != null) ? 释放者.目标 : null);
			子弹组件.释放人 = 释放者;
			设置子弹归属(子弹组件);
		}
	}

	public override IEnumerator 释放技能()
	{
		GameObject 炸弹 = 子弹对象池辅助.创建子弹(炸弹模型, 释放者.transform.position, Quaternion.identity, 层级.Instance.子弹层);
		if (炸弹 == null)
		{
			yield break;
		}
		子弹池标记 池标记 = 炸弹.GetComponent<子弹池标记>();
		// The pool creation time lets the fuse tell whether the object was recycled and reused
		// before it fires. default is used when there is no marker.
		DateTime dateTime = ((池标记 != null) ? 池标记.获取创建时间() : default(DateTime));
		定时炸弹临时物体回收器 定时炸弹临时物体回收器 = 炸弹.GetComponent<定时炸弹临时物体回收器>();
		if (定时炸弹临时物体回收器 == null)
		{
			定时炸弹临时物体回收器 = 炸弹.AddComponent<定时炸弹临时物体回收器>();
		}
		if (池标记 != null)
		{
			池标记.刷新组件缓存();
		}
		定时炸弹临时物体回收器.武装(池标记, dateTime, 2.5f + 1f, this, 释放者);
		Vector3 position = ((释放者 != null && 释放者.目标 != null) ? 释放者.目标.transform.position : 炸弹.transform.position);
		// DOLocalMove works in parent space, so the target's world position is converted first.
		Vector3 vector = ((炸弹.transform.parent != null) ? 炸弹.transform.parent.InverseTransformPoint(position) : position);
		炸弹.transform.DOKill();
		// SetLink ties the tween to the bomb object.
		TweenSettingsExtensions.SetLink(炸弹.transform.DOLocalMove(vector, 0.5f), 炸弹);
	}
}
