/*
 * Fuse for a pooled bomb. 武装 records a deadline in unscaled time, and Update calls 引爆 once that
 * deadline passes. 引爆 disarms first so it runs only once, then triggers the parent skill's
 * explosion and releases the object.
 */
using System;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.Video;

public class 定时炸弹临时物体回收器 : MonoBehaviour
{
	private 子弹池标记 _池标记;

	private DateTime _创建时间戳;

	private bool _已武装;

	private float _到期时间;

	private 定时炸弹 _父技能;

	private character _释放者;

	public void 武装(子弹池标记 池标记, DateTime 创建时间戳, float 存活秒数, 定时炸弹 父技能, character 释放者)
	{
		_池标记 = 池标记;
		_创建时间戳 = 创建时间戳;
		// Waits at least 0.1 s, even for a zero or negative lifetime.
		_到期时间 = Time.unscaledTime + Mathf.Max(0.1f, 存活秒数);
		_父技能 = 父技能;
		_释放者 = 释放者;
		_已武装 = true;
		base.enabled = true;
	}

	private void OnEnable()
	{
		if (_已武装)
		{
			base.enabled = true;
		}
	}

	private void Update()
	{
		if (_已武装 && !(Time.unscaledTime < _到期时间))
		{
			引爆();
		}
	}

	private void OnDisable()
	{
	}

	private void 引爆()
	{
		if (!_已武装)
		{
			return;
		}
		_已武装 = false;
		base.enabled = false;
		if (!(base.gameObject == null))
		{
			// A changed creation time means the object was reused for another shot, so this stale
			// fuse does nothing.
			if (_池标记 != null && _池标记.获取创建时间() != _创建时间戳)
			{
				return;
			}
			if (_父技能 != null)
			{
				_父技能.触发爆炸(base.transform.position, _释放者);
			}
			子弹Base 子弹组件 = GetComponent<子弹Base>();
			if (子弹组件 != null)
			{
				子弹组件.销毁自己();
			}
			else
			{
				子弹对象池辅助.归还子弹(base.gameObject);
			}
		}
	}
}
