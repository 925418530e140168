/*
 * Grants a set bonus: on a chance roll with a short cooldown, it fires waves of spiral bullets
 * that orbit the caster outward while growing, then home on the nearest live opponent. 尝试触发弹幕
 * gates the trigger, and 释放螺旋弹幕 starts a coroutine that plays a burst effect, waits 0.1 s, then
 * spawns the waves. Each bullet gets decorative child sprites, an optional trail, a scale tween
 * and its own coroutine, which first widens the orbit and then steers toward targets. All tier
 * values derive from 套装件数. The bullet count is capped by smoothed frame rate, and damage is raised
 * to compensate.
 */
using System;
using System.Collections;
using DG.Tweening;
using I2.Loc;
using UnityEngine;

public class 符卡套装 : 套装效果
{
	[Header("符卡弹幕预制体（需挂子弹Base）")]
	public GameObject 符卡子弹预制体;

	/// <summary>
	/// Starts at 0 and is written only on a successful trigger, so the cooldown measures from the
	/// last volley rather than the last roll.
	/// </summary>
	[NonSerialized]
	public float 上次弹幕时间;

	private const float 粒子尺寸系数 = 0.62f;

	private const float 环绕圈数 = 2f;

	private const float 环绕角速度 = 6f;

	private const float 环绕时长加成倍率 = 2.6f;

	private const float 环绕起始半径 = 0.12f;

	private const float 环绕结束半径 = 0.52f;

	private const float 环绕放大起始倍率 = 0.68f;

	private const float 环绕放大结束倍率 = 2.8f;

	private const float 追踪起始速度 = 0.68f;

	private const float 追踪结束速度 = 1.02f;

	private const float 最大追踪时长 = 4.2f;

	private const float 追踪命中销毁距离 = 0.18f;

	private const float 无目标驻留上限秒 = 1.5f;

	private const float 追踪绝对安全上限秒 = 12f;

	private const float 回归销毁距离 = 0.16f;

	private const float 最大外扩距离 = 6.2f;

	private const int 弹幕总量上限_标准 = 12;

	private const int 弹幕总量上限_低帧率 = 8;

	private const float 低帧率阈值 = 58f;

	private const float 最大伤害补偿倍率 = 1.8f;

	private const int 每N发添加拖尾 = 6;

	private const float 追踪寻敌刷新间隔秒_无目标 = 0.08f;

	private const float 追踪寻敌刷新间隔秒_有目标 = 0.18f;

	private const float 追踪循环最小步长秒 = 0.02f;

	private const string 符卡视觉层名称 = "__符卡视觉层";

	private const int 符卡特效基础层级 = 6;

	private const int 符卡特效最高层级 = 4;

	[NonSerialized]
	private bool 已提示缺失符卡子弹;

	[NonSerialized]
	private bool 已提示弹幕性能限制;

	/// <summary>
	/// Eight colours; every lookup wraps with a modulo, so any non-negative index is valid.
	/// </summary>
	private static readonly Color[] 弹幕色板 = new Color[8]
	{
		new Color(1f, 0.2f, 0.3f, 0.95f),
		new Color(1f, 0.6f, 0.1f, 0.95f),
		new Color(1f, 0.9f, 0.2f, 0.95f),
		new Color(0.3f, 1f, 0.4f, 0.95f),
		new Color(0.2f, 0.8f, 1f, 0.95f),
		new Color(0.4f, 0.3f, 1f, 0.95f),
		new Color(0.8f, 0.2f, 1f, 0.95f),
		new Color(1f, 0.4f, 0.8f, 0.95f)
	};

	/// <summary>
	/// Static, so one trail material is created lazily and shared by every instance of this effect.
	/// </summary>
	private static Material 拖尾材质缓存;

	/// <summary>
	/// Tiers step at 1, 3, 4 and 5 pieces, so two pieces still give 0.1 and zero pieces disable
	/// triggering.
	/// </summary>
	public float 获取触发概率()
	{
		if (套装件数 >= 5)
		{
			return 0.25f;
		}
		if (套装件数 >= 4)
		{
			return 0.2f;
		}
		if (套装件数 >= 3)
		{
			return 0.15f;
		}
		if (套装件数 >= 1)
		{
			return 0.1f;
		}
		return 0f;
	}

	public float 获取伤害倍率()
	{
		if (套装件数 >= 5)
		{
			return 0.9f;
		}
		if (套装件数 >= 4)
		{
			return 0.6f;
		}
		if (套装件数 >= 3)
		{
			return 0.4f;
		}
		if (套装件数 >= 1)
		{
			return 0.25f;
		}
		return 0f;
	}

	/// <summary>
	/// Returns 3 for anything below four pieces, including zero, because the earlier piece check
	/// already blocks firing in that case.
	/// </summary>
	public int 获取螺旋臂数()
	{
		if (套装件数 >= 5)
		{
			return 5;
		}
		if (套装件数 >= 4)
		{
			return 4;
		}
		return 3;
	}

	public int 获取每臂子弹数()
	{
		if (套装件数 < 5)
		{
			return 1;
		}
		return 2;
	}

	public int 获取波数()
	{
		if (套装件数 < 5)
		{
			return 3;
		}
		return 5;
	}

	public float 获取内置CD()
	{
		return 0.5f;
	}

	/// <summary>
	/// Checks run in order: piece count, cooldown, then random roll. The timestamp is stamped only
	/// after all three pass, so failed rolls never restart the 0.5 s cooldown. Random.value lies in
	/// [0,1], so at 0.25 roughly one call in four succeeds.
	/// </summary>
	public bool 尝试触发弹幕()
	{
		if (套装件数 < 1)
		{
			return false;
		}
		if (Time.time - 上次弹幕时间 < 获取内置CD())
		{
			return false;
		}
		if (UnityEngine.Random.value > 获取触发概率())
		{
			return false;
		}
		上次弹幕时间 = Time.time;
		return true;
	}

	/// <summary>
	/// Converts the fractional multiplier to whole percent, e.g. 0.9 becomes 90.
	/// </summary>
	public int 计算弹幕伤害倍率百分比()
	{
		return Mathf.RoundToInt(获取伤害倍率() * 100f);
	}

	private int 获取当前弹幕总量上限()
	{
		// smoothDeltaTime is floored to avoid dividing by zero. At about 60 fps (delta near
		// 0.0167) the cap is 12, below 58 fps it is 8.
		if (1f / Mathf.Max(Time.smoothDeltaTime, 0.0001f) >= 58f)
		{
			return 12;
		}
		return 8;
	}

	private static int 计算弹幕总量(int 臂数, int 每臂子弹数, int 波数)
	{
		// Each factor is floored at 1, so the product is never zero or negative.
		return Mathf.Max(1, 臂数) * Mathf.Max(1, 每臂子弹数) * Mathf.Max(1, 波数);
	}

	/// <summary>
	/// Trims waves first, then bullets per arm, then arms, but stops at 2 arms, so the result can
	/// still exceed the cap. It returns the original-to-trimmed count ratio, clamped to [1, 1.8],
	/// as a damage multiplier. Example at five pieces: 5×2×5=50; with cap 12 the waves drop to 1,
	/// giving 10, and 50/10=5 clamps to 1.8. At four pieces with cap 8: 4×1×3=12, waves drop to 2,
	/// giving 8, ratio 1.5.
	/// </summary>
	private float 应用弹幕数量性能限制(ref int 臂数, ref int 每臂子弹数, ref int 波数)
	{
		int num = 计算弹幕总量(臂数, 每臂子弹数, 波数);
		int 当前弹幕总量上限 = 获取当前弹幕总量上限();
		if (num <= 当前弹幕总量上限)
		{
			return 1f;
		}
		while (计算弹幕总量(臂数, 每臂子弹数, 波数) > 当前弹幕总量上限)
		{
			if (波数 > 1)
			{
				波数--;
			}
			else if (每臂子弹数 > 1)
			{
				每臂子弹数--;
			}
			else
			{
				if (臂数 <= 2)
				{
					break;
				}
				臂数--;
			}
		}
		// Floored at 1 so the division below cannot divide by zero.
		int num2 = Mathf.Max(1, 计算弹幕总量(臂数, 每臂子弹数, 波数));
		float num3 = Mathf.Clamp((float)num / (float)num2, 1f, 1.8f);
		if (!已提示弹幕性能限制)
		{
			已提示弹幕性能限制 = true;
		}
		return num3;
	}

	/// <summary>
	/// Returns silently without a caster or layer root. A missing prefab logs one warning per
	/// instance, tracked by the flag.
	/// </summary>
	public void 释放螺旋弹幕(SkillBase 技能)
	{
		if (释放人 == null || 层级.Instance == null)
		{
			return;
		}
		if (符卡子弹预制体 == null)
		{
			if (!已提示缺失符卡子弹)
			{
				已提示缺失符卡子弹 = true;
				Debug.LogWarning("[符卡套装] 符卡子弹预制体未配置，无法释放螺旋弹幕。");
			}
		}
		else
		{
			启动符卡协程(符卡宣言然后弹幕(技能));
		}
	}

	/// <summary>
	/// Runs on this component when it is active, otherwise on GamePlay.Instance. If neither is
	/// active the coroutine is dropped. Coroutines handed to GamePlay are not stopped by this
	/// component's OnDisable or OnDestroy.
	/// </summary>
	private void 启动符卡协程(IEnumerator 协程)
	{
		if (协程 == null)
		{
			return;
		}
		if (base.isActiveAndEnabled)
		{
			StartCoroutine(协程);
		}
		else if (GamePlay.Instance != null && GamePlay.Instance.isActiveAndEnabled)
		{
			GamePlay.Instance.StartCoroutine(协程);
		}
	}

	private IEnumerator 符卡宣言然后弹幕(SkillBase 技能)
	{
		// The declaration uses the caster position at trigger time. The spiral re-reads the
		// position after the 0.1 s wait, so bullets spawn where the caster is by then.
		Vector3 符卡中心 = 释放人.transform.position;
		播放符卡宣言(符卡中心);
		yield return new WaitForSeconds(0.1f);
		yield return 螺旋弹幕协程(技能);
	}

	private IEnumerator 螺旋弹幕协程(SkillBase 技能)
	{
		// This uses a separate 64 fps threshold from the count cap's 58, so between those rates
		// the full count fires with simplified visuals.
		float 当前帧率 = (Time.smoothDeltaTime > 0.0001f) ? (1f / Time.smoothDeltaTime) : 60f;
		bool 简化特效 = 当前帧率 < 64f;
		int 臂数 = 获取螺旋臂数();
		int 每臂数 = 获取每臂子弹数();
		int 波数 = 获取波数();
		float num = 应用弹幕数量性能限制(ref 臂数, ref 每臂数, ref 波数);
		// Base percent times the compensation, at least 1. For example, five pieces give 90 × 1.8
		// = 162.
		int 伤害倍率百分比 = Mathf.Max(1, Mathf.RoundToInt((float)计算弹幕伤害倍率百分比() * num));
		float 臂间角 = 360f / (float)臂数;
		float 波间旋转 = 25f;
		float 子弹间距角 = 8f;
		float 波间延迟 = 0.12f;
		// A single duration drives the scale tween, the bullet lifetime and the orbit phase of
		// each bullet's coroutine.
		float 环绕持续时间 = 5.4454274f;
		Vector3 中心 = 释放人.transform.position;
		// A random palette offset per volley, so successive volleys start on different colours.
		int 色彩偏移 = UnityEngine.Random.Range(0, 弹幕色板.Length);
		int 发射序号 = 0;
		for (int 波 = 0; 波 < 波数; 波++)
		{
			float 波旋转 = (float)波 * 波间旋转;
			for (int 臂 = 0; 臂 < 臂数; 臂++)
			{
				// Angle = wave×25 + arm×(360/arms) + row×8. With 3 arms, wave 1, arm 2, row 0 this
				// gives 25+240 = 265°.
				float num2 = 波旋转 + (float)臂 * 臂间角;
				Color 基础颜色 = 弹幕色板[(臂 + 色彩偏移 + 波) % 弹幕色板.Length];
				for (int 内排 = 0; 内排 < 每臂数; 内排++)
				{
					float 角度 = num2 + (float)内排 * 子弹间距角;
					float num3 = 角度 * (MathF.PI / 180f);
					Vector3 direction = new Vector3(Mathf.Cos(num3), Mathf.Sin(num3), 0f);
					Vector3 发射位置 = 中心 + direction * 0.12f;
					float 朝向角 = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
					Quaternion rotation = Quaternion.Euler(0f, 0f, 朝向角);
					GameObject gameObject = 子弹对象池辅助.创建子弹(符卡子弹预制体, 发射位置, rotation, 层级.Instance.子弹层);
					// A null from the pool helper skips the bullet without advancing 发射序号, so the
					// parity and trail pattern follows only spawned bullets.
					if (!(gameObject == null))
					{
						限制符卡子弹渲染层(gameObject);
						// Odd sequence numbers always get minimal visuals. Trails go only to
						// full-visual bullets at sequence 0, 6, 12 and so on, which are always
						// even.
						bool 子弹极简视觉 = 简化特效 || 发射序号 % 2 != 0;
						附着彩色子弹精灵(gameObject, 基础颜色, 子弹极简视觉);
						bool 添加拖尾 = !子弹极简视觉 && 发射序号 % 6 == 0;
						配置弹幕拖尾(gameObject, 基础颜色, 添加拖尾);
						启动环绕放大演出(gameObject, 环绕持续时间);
						特效屏蔽工具.标记为特效根(gameObject);
						子弹Base component = gameObject.GetComponent<子弹Base>();
						if (component != null)
						{
							component.释放人 = 释放人;
							component.父技能 = 技能;
							component.伤害倍率 = 伤害倍率百分比;
							component.穿透 = 1;
							component.子弹速度 = 6f;
							// The lifetime is set well past the orbit phase plus the coroutine's
							// own 12 s homing cap.
							component.生命周期 = 环绕持续时间 + 60f;
							component.形态 = 子弹Base.子弹形态.环绕;
							component.环绕半径 = 0.12f;
							component.环绕初始角度 = 角度 * (MathF.PI / 180f);
							component.曲线强度 = 0f;
							component.击中效果偏移 = Vector3.zero;
							component.归属玩家 = 释放人;
							component.归属技能名 = "符卡弹幕";
							component.归属玩家角色ID = 释放人.角色ID;
							component.归属玩家名称 = 释放人.Cname;
							component.归属玩家职业 = 释放人.角色职业;
							// A homing coroutine is started only for bullets that carry 子弹Base.
							启动符卡协程(环绕后追敌或归位(component, 环绕持续时间));
						}
						发射序号++;
					}
				}
			}
			// No wait follows the last wave.
			if (波 < 波数 - 1)
			{
				yield return new WaitForSeconds(波间延迟);
			}
		}
	}

	/// <summary>
	/// Phase one widens the orbit radius from 0.12 to 0.52 over 环绕时长; halfway through (about 2.72
	/// s) it is 0.32. Phase two switches the bullet to straight flight and retargets. It ends on
	/// arrival, after 12 s of homing, or after 1.5 s without a target. The bullet disappearing ends
	/// either phase early.
	/// </summary>
	private IEnumerator 环绕后追敌或归位(子弹Base 子弹, float 环绕时长)
	{
		float 已等待 = 0f;
		while (已等待 < 环绕时长)
		{
			if (子弹 == null || 子弹.已销毁 || !子弹.gameObject.activeInHierarchy)
			{
				yield break;
			}
			// Uses scaled deltaTime, so a zero time scale freezes the orbit phase.
			已等待 += Time.deltaTime;
			float num = Mathf.Clamp01(已等待 / Mathf.Max(0.01f, 环绕时长));
			子弹.环绕半径 = Mathf.Lerp(0.12f, 0.52f, num);
			yield return null;
		}
		if (子弹 == null || 子弹.已销毁 || !子弹.gameObject.activeInHierarchy)
		{
			yield break;
		}
		子弹.形态 = 子弹Base.子弹形态.直接发射;
		子弹.子弹速度 = 0.68f;
		Transform 弹体变换 = 子弹.transform;
		Vector3 原始缩放 = 弹体变换.localScale;
		弹体变换.DOPunchScale(Vector3.one * 0.16f, 0.22f, 4, 0.55f).SetLink(子弹.gameObject);
		弹体变换.DOScale(原始缩放 * 1.08f, 0.2f).SetEase(Ease.OutBack).SetLink(子弹.gameObject);
		float 已追踪时间 = 0f;
		float 无目标累计时间 = 0f;
		float 寻敌刷新倒计时 = 0f;
		character 当前目标 = null;
		while (true)
		{
			if (子弹 == null || 子弹.已销毁 || !子弹.gameObject.activeInHierarchy)
			{
				yield break;
			}
			// Losing the caster destroys the bullet instead of leaving it orphaned.
			if (释放人 == null)
			{
				子弹.销毁自己();
				yield break;
			}
			float deltaTime = Time.deltaTime;
			// A zero delta is replaced by 0.02, so the homing timers keep advancing even while
			// time is paused.
			if (deltaTime < 0.0001f)
			{
				deltaTime = 0.02f;
			}
			已追踪时间 += deltaTime;
			if (已追踪时间 >= 12f)
			{
				子弹.销毁自己();
				yield break;
			}
			寻敌刷新倒计时 -= deltaTime;
			// Retargets when the countdown expires or the current target is missing, dead, at zero
			// hp or inactive. Searches repeat every 0.08 s without a target and every 0.18 s with
			// one.
			bool 目标失效 = 当前目标 == null || 当前目标.true_hp <= 0 || 当前目标.状态 == 角色状态.死亡 || !当前目标.gameObject.activeInHierarchy;
			if (寻敌刷新倒计时 <= 0f || 目标失效)
			{
				当前目标 = 获取最近有效敌人(子弹.transform.position);
				寻敌刷新倒计时 = ((当前目标 == null) ? 0.08f : 0.18f);
			}
			if (当前目标 == null)
			{
				// Without a target the bullet stops and hovers. Accumulated idle time reaches 1.5
				// s before it self-destructs, and it resets whenever a target is found.
				子弹.子弹速度 = 0f;
				无目标累计时间 += deltaTime;
				if (无目标累计时间 >= 1.5f)
				{
					子弹.销毁自己();
					yield break;
				}
				yield return null;
				continue;
			}
			无目标累计时间 = 0f;
			// Aims at the target's anchor offset rather than its pivot. The cast to Vector2 drops
			// the depth difference.
			Vector2 vector = 当前目标.transform.position + 当前目标.锚点偏移 - 子弹.transform.position;
			float sqrMagnitude = vector.sqrMagnitude;
			// Skips re-aiming when almost on the target, so the bullet keeps its last heading
			// instead of snapping to the angle Atan2 gives for a zero vector.
			if (sqrMagnitude > 0.0001f)
			{
				float z = Mathf.Atan2(vector.y, vector.x) * Mathf.Rad2Deg;
				子弹.transform.rotation = Quaternion.Euler(0f, 0f, z);
			}
			// Speed ramps linearly from 0.68 to 1.02 over 4.2 s of homing; at 2.1 s it is 0.85.
			float num2 = Mathf.Clamp01(已追踪时间 / Mathf.Max(0.25f, 4.2f));
			子弹.子弹速度 = Mathf.Lerp(0.68f, 1.02f, num2);
			// 0.0324 is 0.18 squared, so the bullet destroys itself once within 0.18 units of the
			// anchor.
			if (sqrMagnitude <= 0.0324f)
			{
				break;
			}
			yield return null;
		}
		子弹.销毁自己();
	}

	/// <summary>
	/// Looks among direct children of the player layer when the caster is not on the player team,
	/// otherwise the enemy layer. It picks the smallest squared distance to each child's pivot; on
	/// ties the first child found wins.
	/// </summary>
	private character 获取最近有效敌人(Vector3 参考点)
	{
		if (释放人 == null || 层级.Instance == null)
		{
			return null;
		}
		Transform parent = ((释放人.角色队伍 != character.队伍.玩家) ? 层级.Instance.玩家层 : 层级.Instance.敌人层);
		if (parent == null || parent.childCount <= 0)
		{
			return null;
		}
		character result = null;
		float num = float.MaxValue;
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			if (child == null || !child.gameObject.activeInHierarchy)
			{
				continue;
			}
			character component = child.GetComponent<character>();
			if (!(component == null) && component.true_hp > 0 && component.状态 != 角色状态.死亡)
			{
				float sqrMagnitude = (child.position - 参考点).sqrMagnitude;
				if (sqrMagnitude < num)
				{
					num = sqrMagnitude;
					result = component;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Shrinks to 0.68× the current scale, then eases out to 2.8× over the orbit. For example, 1
	/// becomes 0.68 and grows to 2.8. SetLink kills the tween with the bullet.
	/// </summary>
	private void 启动环绕放大演出(GameObject 子弹, float 环绕时长)
	{
		if (!(子弹 == null))
		{
			Transform transform = 子弹.transform;
			Vector3 localScale = transform.localScale;
			transform.localScale = localScale * 0.68f;
			transform.DOScale(localScale * 2.8f, Mathf.Max(0.05f, 环绕时长)).SetEase(Ease.OutCubic).SetLink(子弹);
		}
	}

	/// <summary>
	/// The visual layer is reset first, so a reused pooled bullet never stacks decorations. The
	/// core sprite is always added; the inner diamond, star glow and orbiting dots are skipped when
	/// 简化 is set.
	/// </summary>
	private void 附着彩色子弹精灵(GameObject 子弹, Color 颜色, bool 简化)
	{
		if (子弹 == null)
		{
			return;
		}
		Transform transform = 获取并重置符卡视觉层(子弹);
		if (transform == null)
		{
			return;
		}
		GameObject gameObject = BOSS_VFX辅助.创建2D粒子("符卡核心", BOSS_VFX辅助.获取菱形精灵(), 颜色, 0.0558f, transform, Vector3.zero, 获取符卡安全层级(8));
		if (gameObject != null)
		{
			gameObject.transform.DORotate(new Vector3(0f, 0f, 360f), 1.1f, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Restart)
				.SetEase(Ease.Linear)
				.SetLink(子弹);
		}
		if (简化)
		{
			return;
		}
		GameObject gameObject2 = BOSS_VFX辅助.创建2D粒子("符卡内菱", BOSS_VFX辅助.获取菱形精灵(), new Color(1f, 1f, 1f, 0.85f), 0.028f, transform, Vector3.zero, 获取符卡安全层级(9));
		if (gameObject2 != null)
		{
			gameObject2.transform.DORotate(new Vector3(0f, 0f, -360f), 0.7f, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Restart)
				.SetEase(Ease.Linear)
				.SetLink(子弹);
		}
		GameObject gameObject3 = BOSS_VFX辅助.创建2D粒子("符卡星辉", BOSS_VFX辅助.获取星形精灵(), new Color(1f, 0.95f, 0.75f, 0.6f), 0.09f, transform, Vector3.zero, 获取符卡安全层级(7));
		if (gameObject3 != null)
		{
			gameObject3.transform.DORotate(new Vector3(0f, 0f, 360f), 2.2f, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Restart)
				.SetEase(Ease.Linear)
				.SetLink(子弹);
		}
		// Three dots sit 120° apart at radius 0.07 on an axis that spins every 1.4 s, while each
		// dot also spins on its own.
		GameObject gameObject4 = new GameObject("符点轴");
		gameObject4.transform.SetParent(transform, worldPositionStays: false);
		for (int i = 0; i < 3; i++)
		{
			float num = (float)i * 120f * (MathF.PI / 180f);
			Vector3 localPosition = new Vector3(Mathf.Cos(num) * 0.07f, Mathf.Sin(num) * 0.07f, 0f);
			GameObject gameObject5 = BOSS_VFX辅助.创建2D粒子($"符点{i}", BOSS_VFX辅助.获取菱形精灵(), new Color(颜色.r, 颜色.g, 颜色.b, 0.7f), 0.016f, gameObject4.transform, localPosition, 获取符卡安全层级(6));
			if (gameObject5 != null)
			{
				gameObject5.transform.DORotate(new Vector3(0f, 0f, 360f), 0.5f, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Restart)
					.SetEase(Ease.Linear)
					.SetLink(子弹);
			}
		}
		gameObject4.transform.DOLocalRotate(new Vector3(0f, 0f, 360f), 1.4f, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Restart)
			.SetEase(Ease.Linear)
			.SetLink(子弹);
	}

	/// <summary>
	/// Finds the layer by name or creates it, and destroys old children in reverse index order.
	/// Object.Destroy is deferred to the end of the frame, so old children still exist briefly
	/// alongside new ones.
	/// </summary>
	private static Transform 获取并重置符卡视觉层(GameObject 子弹)
	{
		if (子弹 == null)
		{
			return null;
		}
		Transform transform = 子弹.transform.Find("__符卡视觉层");
		if (transform == null)
		{
			GameObject gameObject = new GameObject("__符卡视觉层");
			gameObject.transform.SetParent(子弹.transform, worldPositionStays: false);
			transform = gameObject.transform;
		}
		else
		{
			for (int num = transform.childCount - 1; num >= 0; num--)
			{
				Transform child = transform.GetChild(num);
				if (child != null)
				{
					UnityEngine.Object.Destroy(child.gameObject);
				}
			}
		}
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
		return transform;
	}

	private void 配置弹幕拖尾(GameObject 子弹, Color 颜色, bool 启用)
	{
		if (子弹 == null)
		{
			return;
		}
		TrailRenderer trailRenderer = 子弹.GetComponent<TrailRenderer>();
		// A disabled trail is cleared too, so a reused bullet does not draw a stale path. An added
		// TrailRenderer stays on the object across reuse.
		if (!启用)
		{
			if (trailRenderer != null)
			{
				trailRenderer.Clear();
				trailRenderer.emitting = false;
				trailRenderer.enabled = false;
			}
			return;
		}
		if (trailRenderer == null)
		{
			trailRenderer = 子弹.AddComponent<TrailRenderer>();
		}
		trailRenderer.enabled = true;
		trailRenderer.emitting = true;
		trailRenderer.Clear();
		trailRenderer.time = 0.12f;
		trailRenderer.startWidth = 0.0186f;
		trailRenderer.endWidth = 0f;
		trailRenderer.minVertexDistance = 0.06f;
		trailRenderer.autodestruct = false;
		Gradient gradient = new Gradient();
		Color color = new Color(颜色.r, 颜色.g, 颜色.b, 0.45f);
		Color color2 = new Color(颜色.r * 0.6f, 颜色.g * 0.6f, 颜色.b * 0.6f, 0f);
		gradient.SetKeys(new GradientColorKey[2]
		{
			new GradientColorKey(color, 0f),
			new GradientColorKey(color2, 1f)
		}, new GradientAlphaKey[2]
		{
			new GradientAlphaKey(0.45f, 0f),
			new GradientAlphaKey(0f, 1f)
		});
		trailRenderer.colorGradient = gradient;
		// Created once via Shader.Find. If the shader is not found, trails keep whatever material
		// they already had.
		if (拖尾材质缓存 == null)
		{
			Shader shader = Shader.Find("Sprites/Default");
			if (shader != null)
			{
				拖尾材质缓存 = new Material(shader);
				拖尾材质缓存.renderQueue = 1000;
			}
		}
		if (拖尾材质缓存 != null)
		{
			trailRenderer.sharedMaterial = 拖尾材质缓存;
		}
		trailRenderer.sortingLayerName = "Default";
		trailRenderer.sortingOrder = 获取符卡安全层级(6);
	}

	/// <summary>
	/// Every renderer, inactive ones included, is moved to the Default layer with the same order.
	/// </summary>
	private void 限制符卡子弹渲染层(GameObject 子弹)
	{
		if (子弹 == null)
		{
			return;
		}
		int 目标层级 = 获取符卡安全层级(15);
		Renderer[] componentsInChildren = 子弹.GetComponentsInChildren<Renderer>(includeInactive: true);
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			if (!(componentsInChildren[i] == null))
			{
				componentsInChildren[i].sortingLayerName = "Default";
				componentsInChildren[i].sortingOrder = 目标层级;
			}
		}
	}

	/// <summary>
	/// Caps the requested order at 4 before the layer helper, so all requests here (6 to 15) arrive
	/// as 4.
	/// </summary>
	private int 获取符卡安全层级(int 原层级)
	{
		return 层级.限制战斗特效层级(Mathf.Min(原层级, 4));
	}

	/// <summary>
	/// One-shot burst: a star flash grows then shrinks and fades, two rings expand 0.06 s apart,
	/// and 12 shards at 30° steps fly 0.4 units out. All tweens link to the container, which is
	/// destroyed after 0.5 s.
	/// </summary>
	private void 播放符卡宣言(Vector3 位置)
	{
		GameObject 容器 = AffixVFXHelper.创建统一特效容器("符卡宣言", 位置, null);
		if (容器 == null)
		{
			return;
		}
		GameObject 闪光 = BOSS_VFX辅助.创建2D粒子("宣言闪光", BOSS_VFX辅助.获取星形精灵(), new Color(1f, 0.9f, 1f, 1f), 0.0124f, 容器.transform, Vector3.zero, 获取符卡安全层级(11));
		SpriteRenderer 闪光SR = 闪光.GetComponent<SpriteRenderer>();
		闪光.transform.DOScale(0.2f, 0.12f).SetEase(Ease.OutQuad).SetLink(容器)
			.OnComplete(delegate
			{
				if (闪光 != null)
				{
					闪光.transform.DOScale(0f, 0.25f).SetEase(Ease.InQuad).SetLink(容器);
				}
				if (闪光SR != null)
				{
					闪光SR.DOFade(0f, 0.25f).SetLink(容器);
				}
			});
		闪光.transform.DORotate(new Vector3(0f, 0f, 90f), 0.4f, RotateMode.FastBeyond360).SetLink(容器);
		for (int i = 0; i < 2; i++)
		{
			Color 圈颜色 = ((i == 0) ? new Color(0.8f, 0.3f, 1f, 0.5f) : new Color(0.3f, 0.8f, 1f, 0.4f));
			float delay = (float)i * 0.06f;
			GameObject gameObject = BOSS_VFX辅助.创建2D粒子("宣言光环", BOSS_VFX辅助.获取圆形精灵(), 圈颜色, 0.0124f, 容器.transform, Vector3.zero, 获取符卡安全层级(9 + i));
			SpriteRenderer component = gameObject.GetComponent<SpriteRenderer>();
			gameObject.transform.DOScale(0.25f, 0.3f).SetDelay(delay).SetEase(Ease.OutQuad)
				.SetLink(容器);
			component.DOFade(0f, 0.3f).SetDelay(delay).SetLink(容器);
		}
		for (int j = 0; j < 12; j++)
		{
			float num = (float)j * 30f * (MathF.PI / 180f);
			Vector3 vector = new Vector3(Mathf.Cos(num), Mathf.Sin(num), 0f);
			Color color = 弹幕色板[j % 弹幕色板.Length];
			GameObject gameObject2 = BOSS_VFX辅助.创建2D粒子("宣言碎片", BOSS_VFX辅助.获取菱形精灵(), color, 0.0248f, 容器.transform, Vector3.zero, 获取符卡安全层级(10));
			SpriteRenderer component2 = gameObject2.GetComponent<SpriteRenderer>();
			gameObject2.transform.DOLocalMove(vector * 0.4f, 0.3f).SetEase(Ease.OutQuad).SetLink(容器);
			gameObject2.transform.DORotate(new Vector3(0f, 0f, 360f), 0.3f, RotateMode.FastBeyond360).SetLink(容器);
			component2.DOFade(0f, 0.3f).SetDelay(0.1f).SetLink(容器);
			gameObject2.transform.DOScale(0f, 0.15f).SetDelay(0.2f).SetLink(容器);
		}
		UnityEngine.Object.Destroy(容器, 0.5f);
	}

	/// <summary>
	/// Stops only coroutines started on this component, not those running on GamePlay.Instance.
	/// </summary>
	private void OnDisable()
	{
		StopAllCoroutines();
	}

	private void OnDestroy()
	{
		StopAllCoroutines();
	}

	public override void 主描述刷新()
	{
		string translation = LocalizationManager.GetTranslation("套装_符卡_基础");
		// A null translation becomes an empty string.
		主描述 = translation ?? string.Empty;
	}

	public override void 三件效果()
	{
		string translation = LocalizationManager.GetTranslation("套装_符卡_成长");
		// Passes 0.4 as the format argument, the same multiplier 获取伤害倍率 returns for three pieces;
		// four and five pieces pass 0.6 and 0.9 likewise.
		三件描述 = string.Format(translation ?? string.Empty, 0.4f);
	}

	public override void 四件效果()
	{
		string translation = LocalizationManager.GetTranslation("套装_符卡_成长");
		四件描述 = string.Format(translation ?? string.Empty, 0.6f);
	}

	public override void 五件效果()
	{
		string translation = LocalizationManager.GetTranslation("套装_符卡_成长");
		五件描述 = string.Format(translation ?? string.Empty, 0.9f);
	}
}
