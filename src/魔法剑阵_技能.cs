/*
 * 释放技能 runs 执行魔法剑阵, which spawns swords that tween out from a point above the caster into a half
 * circle. The swords hover while re-aiming at the current target and pulsing in size. They are
 * then launched one by one through 剑飞向目标, with 剑发射间隔 between launches. Each flight is a DOTween
 * sequence whose completion forces a landing hit check and releases the sword. Talent points on
 * the caster add swords and hover time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class 魔法剑阵_技能 : SkillBase
{
	[Header("魔法剑阵参数")]
	public float 生成半径 = 1.5f;

	public float 悬停时间 = 1f;

	public float 剑生成间隔 = 0.1f;

	public float 剑发射间隔 = 0.15f;

	public float 剑飞行时间 = 0.5f;

	public Vector3 生成位置偏移 = new Vector3(0f, 1.2f, 0f);

	public override void 生成主描述()
	{
		主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_魔法剑阵描述", true);
	}

	public override IEnumerator 释放技能()
	{
		yield return StartCoroutine(执行魔法剑阵());
	}

	private IEnumerator 执行魔法剑阵()
	{
		List<GameObject> 剑列表 = new List<GameObject>();
		Vector3 法阵中心世界 = 释放者.transform.position + 生成位置偏移;
		Transform 子弹父节点 = 层级.Instance.子弹层;
		// Every 3 points add one sword and each point adds 0.5 s of hover. For example, 7 points
		// give 2 extra swords and 3.5 s more hover.
		int octaveLv = 天赋管理器.Instance != null ? 天赋管理器.Instance.获取天赋点数(释放者, "node_44_mage_keystone_arcane") : 0;
		int bonus = octaveLv / 3;
		float 悬停时间实际 = 悬停时间 + (float)octaveLv * 0.5f;
		int 实际子弹数量 = 获取实际子弹数量() + bonus;
		if (实际子弹数量 < 1) 实际子弹数量 = 1;

		float 起始角度 = 180f;
		// Swords spread from 180° down to 0° across the upper half circle. For example, 5 swords
		// land 45° apart, and a single sword sits at 180°.
		float 每把剑的角度间隔 = 实际子弹数量 > 1 ? 180f / (float)(实际子弹数量 - 1) : 0f;

		for (int i = 0; i < 实际子弹数量; i++)
		{
			float 角度 = 起始角度 - 每把剑的角度间隔 * (float)i;
			Vector3 目标位置 = 法阵中心世界 + Quaternion.Euler(0f, 0f, 角度) * Vector3.right * 生成半径;
			Vector3 局部目标 = 子弹父节点.InverseTransformPoint(目标位置);
			Vector3 局部起点 = 子弹父节点.InverseTransformPoint(法阵中心世界);
			GameObject 剑 = 创建自由子弹(子弹, 目标位置);
			// Each sword starts at zero scale on the centre and grows, moves and turns into place
			// over 0.4 s.
			剑.transform.localScale = Vector3.zero;
			剑.transform.localPosition = 局部起点;
			剑列表.Add(剑);

			Sequence seq = DOTween.Sequence();
			seq.Append(剑.transform.DOLocalMove(局部目标, 0.4f, false).SetEase(Ease.OutQuad));
			seq.Join(剑.transform.DOScale(Vector3.one, 0.4f).SetEase(Ease.OutBack));
			seq.Join(剑.transform.DORotate(new Vector3(0f, 0f, 角度), 0.4f, RotateMode.Fast));
			yield return new WaitForSeconds(剑生成间隔);
		}

		float 悬停计时器 = 0f;
		// The hover loop runs per frame. It re-finds the target each frame and scales swords by 1
		// ± 0.1 on a sine.
		while (悬停计时器 < 悬停时间实际)
		{
			释放者.查找目标();
			GameObject 目标 = 释放者.目标;
			if (目标 != null)
			{
				foreach (GameObject 剑 in 剑列表)
				{
					if (剑 != null)
					{
						Vector3 dir = (Vector2)(目标.transform.position - 剑.transform.position).normalized;
						float 目标角度 = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
						剑.transform.DORotate(new Vector3(0f, 0f, 目标角度), 0.2f, RotateMode.Fast);
					}
				}
			}
			float 脉冲 = 1f + Mathf.Sin(悬停计时器 * 6f) * 0.1f;
			foreach (GameObject 剑 in 剑列表)
			{
				if (剑 != null)
				{
					剑.transform.localScale = Vector3.one * 脉冲;
				}
			}
			悬停计时器 += Time.deltaTime;
			yield return null;
		}

		// The scale is reset before launch so the pulse does not carry into flight.
		foreach (GameObject 剑 in 剑列表)
		{
			if (剑 != null)
			{
				剑.transform.localScale = Vector3.one;
			}
		}

		// Destroyed swords are skipped without spending a launch interval.
		for (int i = 0; i < 剑列表.Count; i++)
		{
			GameObject 剑 = 剑列表[i];
			if (剑 != null)
			{
				StartCoroutine(剑飞向目标(剑));
				yield return new WaitForSeconds(剑发射间隔);
			}
		}
	}

	private IEnumerator 剑飞向目标(GameObject 剑)
	{
		if (剑 == null)
		{
			yield break;
		}
		释放者.查找目标();
		GameObject 目标 = 释放者.目标;
		Vector3 局部目标;
		Vector3 方向;
		// A target only counts if it has positive true_hp. Otherwise the sword flies 10 units
		// ahead, turned by a random ±15° from its own right axis.
		if (目标 != null && 目标.GetComponent<character>().true_hp > 0L)
		{
			局部目标 = ((剑.transform.parent != null) ? 剑.transform.parent.InverseTransformPoint(目标.transform.position) : 目标.transform.position);
			方向 = (目标.transform.position - 剑.transform.position).normalized;
		}
		else
		{
			float 随机角度 = UnityEngine.Random.Range(-15f, 15f);
			Quaternion 随机旋转 = Quaternion.Euler(0f, 0f, 随机角度);
			Vector3 向前方向 = 剑.transform.right.normalized;
			方向 = 随机旋转 * 向前方向;
			局部目标 = 剑.transform.localPosition + 方向 * 10f;
		}
		Sequence seq = DOTween.Sequence();
		float 目标角度 = Mathf.Atan2(方向.y, 方向.x) * Mathf.Rad2Deg;
		seq.Append(剑.transform.DORotate(new Vector3(0f, 0f, 目标角度), 0.1f, RotateMode.Fast));
		seq.Append(剑.transform.DOLocalMove(局部目标, 剑飞行时间).SetEase(Ease.InCubic));
		// The sword may already be inactive or returned to the pool when the tween ends, so it is
		// checked first.
		seq.OnComplete(delegate
		{
			if (剑 != null && 剑.activeInHierarchy)
			{
				子弹Base 子弹基础组件 = 剑.GetComponent<子弹Base>();
				if (子弹基础组件 != null)
				{
					子弹基础组件.强制落点命中检测();
					子弹基础组件.销毁自己();
				}
				else
				{
					子弹对象池辅助.归还子弹(剑);
				}
			}
		});
		yield return seq.WaitForCompletion();
	}
}
