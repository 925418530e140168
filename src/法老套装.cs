/*
 * Pharaoh set effects. When 燃烧触发时 is called, every CharacterBase collider within 2 units on the
 * layer named "敌人" gets a burn controller on a VFX container attached to that enemy. A dictionary
 * keeps one controller per enemy, and a new trigger only pushes its end time back. At 5 pieces
 * each controller deals true damage once a second, equal to half the owner's 火焰掌握, through
 * 结算最终受击伤害; it writes the result to true_hp and records it. The description overrides fill
 * localized format strings, and 火焰环绕 moves an object in an orbit around its parent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// 法老套装 (太阳)
/// 基础效果：带有套装标记的角色攻击的敌人被点燃时，获得额外 10 秒燃烧时间
/// 3件 效果：燃烧时，角色火焰掌握 +30 时，点燃效果造成的伤害提高30%
/// 4件 效果：燃烧时，角色火焰掌握 +50 时，点燃效果造成的伤害再提高50%
/// 5件 效果：燃烧时，角色火焰掌握 +100 时，点燃效果造成的伤害再提高50%，敌人承受 50%火焰掌握 的真实伤害（套装拥有者的火焰掌握）
/// </summary>
public class 法老套装 : 套装效果
{
	// 效果阈值
	private const float 额外燃烧时间 = 10f; // 基础效果
	/// <summary>
	/// Example: 火焰掌握 80 gives 40 true damage a tick at 5 pieces.
	/// </summary>
	private const float 真实伤害倍率 = 0.5f; // 5件额外效果

	// 缓存
	private static Sprite 缓存圆形精灵;
	private static Texture2D 缓存圆形纹理;

	private static Sprite 缓存火焰精灵;
	private static Texture2D 缓存火焰纹理;

	// One burn controller per enemy: a later trigger on him refreshes it instead of adding another.
	private readonly Dictionary<CharacterBase, 太阳燃烧特效控制> 燃烧控制器表 = new Dictionary<CharacterBase, 太阳燃烧特效控制>();

    /// <summary>
    /// 获取额外燃烧时间（基础效果）
    /// </summary>
    public float 获取燃烧时间加成()
	{
		// Any piece count of 1 or more gives the full 10 seconds; there is no scaling by tier.
		if (套装件数 >= 1)
			return 额外燃烧时间;
		return 0f;
	}

    /// <summary>
    /// 获取燃烧伤害加成（3/4/5件效果）
    /// </summary>
    public float 获取燃烧伤害加成()
	{
		// Each tier returns its total fraction, not an amount to add to the tier below. Checks run
		// highest first, so 5 pieces gives 1.3 and never 0.3.
		if (套装件数 >= 5) return 1.3f;  // 3 + 4 + 5
		if (套装件数 >= 4) return 0.8f;  // 3 + 4
		if (套装件数 >= 3) return 0.3f;  // 3
		return 0f;
	}

	/// <summary>
	/// 是否造成真实伤害（5件）
	/// </summary>
	public bool 是否造成真实伤害()
	{
		return 套装件数 >= 5;
	}

    /// <summary>
    /// 获取真实伤害值
    /// </summary>
    public float 获取真实伤害值()
	{
		// With no wearer or fewer than 5 pieces this gives 0, and the controller then deals no
		// damage.
		if (释放人 == null || 套装件数 < 5) return 0f;
		return 释放人.火焰掌握 * 真实伤害倍率;
	}

    /// <summary>
    /// 燃烧触发时调用
    /// </summary>
    public void 燃烧触发时(Vector3 位置)
	{
		if (套装件数 < 1) return;

		// 对周围敌人添加额外燃烧效果
		float 范围 = 2f;
		// Radius in world units around the trigger point.
		Collider2D[] cols = Physics2D.OverlapCircleAll(位置, 范围);
		foreach (var col in cols)
		{
			CharacterBase 敌人 = col.GetComponent<CharacterBase>();
			// Both the component and the layer must match; if there is no layer named "敌人",
			// NameToLayer returns -1 and nothing is hit.
			if (敌人 != null && col.gameObject.layer == LayerMask.NameToLayer("敌人"))
			{
				添加燃烧效果(敌人);
			}
		}
	}

	/// <summary>
	/// 创建燃烧扩散特效
	/// </summary>
	private void 创建燃烧扩散特效(Vector3 位置)
	{
		AffixVFXHelper.播放圆环扩散特效(
			位置,
			new Color(1f, 0.55f, 0.1f, 0.5f),
			new Color(1f, 0.8f, 0.3f, 0f),
			0.12f,
			0.9f,
			0.5f,
			18
		);
		AffixVFXHelper.播放闪光核心特效(
			位置,
			new Color(1f, 0.6f, 0.15f),
			0.18f,
			0.45f
		);
	}


	/// <summary>
	/// 波纹扩散
	/// </summary>
	private IEnumerator 波纹扩散(GameObject 波纹, SpriteRenderer sr)
	{
		float 时长 = 0.8f;
		float 计时 = 0f;
		Vector3 初始大小 = Vector3.one * 0.5f;
		Vector3 最终大小 = Vector3.one * 2.5f;

		while (计时 < 时长)
		{
			float 进度 = 计时 / 时长;
			波纹.transform.localScale = Vector3.Lerp(初始大小, 最终大小, 进度);

			Color 颜色 = sr.color;
			颜色.a = 0.7f * (1f - 进度);
			sr.color = 颜色;

			计时 += Time.deltaTime;
			yield return null;
		}

		Destroy(波纹);
	}

	/// <summary>
	/// 火焰粒子飞散
	/// </summary>
	private IEnumerator 火焰粒子飞散(GameObject 粒子, SpriteRenderer sr, Vector2 方向)
	{
		float 时长 = 1f;
		float 计时 = 0f;
		float 速度 = Random.Range(1f, 2f);

		while (计时 < 时长)
		{
			// 根据方向移动并旋转
			粒子.transform.localPosition += (Vector3)方向 * 速度 * Time.deltaTime;
			粒子.transform.localPosition += Vector3.up * 0.5f * Time.deltaTime; // 向上飘
			粒子.transform.Rotate(0, 0, 180 * Time.deltaTime); // 旋转

			// 渐隐
			Color 颜色 = sr.color;
			颜色.a = 0.9f * (1f - (计时 / 时长));
			sr.color = 颜色;

			计时 += Time.deltaTime;
			yield return null;
		}

		Destroy(粒子);
	}

	/// <summary>
	/// 添加燃烧效果
	/// </summary>
	private void 添加燃烧效果(CharacterBase 目标)
	{
		// A destroyed controller compares equal to null under Unity's operator, so an expired burn
		// falls through and a new one replaces the stale entry.
		if (燃烧控制器表.TryGetValue(目标, out 太阳燃烧特效控制 已有) && 已有 != null)
		{
			// The end time is reset to now plus 10 seconds, not added to the time left.
			已有.结束时间 = Time.time + 获取燃烧时间加成();
			return;
		}

		// The container is parented to the enemy, so the controller moves with it.
		GameObject 特效容器 = AffixVFXHelper.创建统一特效容器(
			"太阳燃烧特效",
			目标.transform.position,
			目标.transform
		);

		if (特效容器 == null) return;

		太阳燃烧特效控制 控制器 = 特效容器.AddComponent<太阳燃烧特效控制>();
		控制器.初始化(目标, this);
		// The indexer overwrites any stale entry for this enemy.
		燃烧控制器表[目标] = 控制器;
	}

	/// <summary>
	/// 获取或创建纯白圆形精灵（运行时生成，带软边缘）
	/// </summary>
	private Sprite 创建圆形精灵()
	{
		if (缓存圆形精灵 != null) return 缓存圆形精灵;

		int 尺寸 = 32;
		Texture2D tex = new Texture2D(尺寸, 尺寸, TextureFormat.RGBA32, false);
		Color[] 像素 = new Color[尺寸 * 尺寸];

		Vector2 圆心 = new Vector2(尺寸 / 2f, 尺寸 / 2f);
		float 半径 = 尺寸 / 2f;

		for (int y = 0; y < 尺寸; y++)
		{
			for (int x = 0; x < 尺寸; x++)
			{
				float 距离 = Vector2.Distance(new Vector2(x, y), 圆心);
				// 软边缘：从圆心到半径做一个线性渐变，边缘自然过渡
				float alpha = Mathf.Clamp01(1f - (距离 / 半径));
				像素[y * 尺寸 + x] = new Color(1f, 1f, 1f, alpha);
			}
		}

		tex.SetPixels(像素);
		tex.Apply();
		tex.wrapMode = TextureWrapMode.Clamp;
		tex.filterMode = FilterMode.Bilinear;

		缓存圆形纹理 = tex;
		缓存圆形精灵 = Sprite.Create(
			tex,
			new Rect(0, 0, 尺寸, 尺寸),
			new Vector2(0.5f, 0.5f)
		);

		return 缓存圆形精灵;
	}

	/// <summary>
	/// 获取或创建火焰形状精灵（运行时生成，上大下小渐变）
	/// </summary>
	private Sprite 创建火焰精灵()
	{
		if (缓存火焰精灵 != null) return 缓存火焰精灵;

		int 尺寸 = 16;
		Texture2D tex = new Texture2D(尺寸, 尺寸, TextureFormat.RGBA32, false);
		Color[] 像素 = new Color[尺寸 * 尺寸];

		for (int y = 0; y < 尺寸; y++)
		{
			for (int x = 0; x < 尺寸; x++)
			{
				float noise = Mathf.PerlinNoise(x * 0.3f, y * 0.3f);
				float alpha = noise * (y / (float)尺寸);
				像素[y * 尺寸 + x] = new Color(1f, 1f, 1f, alpha);
			}
		}

		tex.SetPixels(像素);
		tex.Apply();
		tex.wrapMode = TextureWrapMode.Clamp;
		tex.filterMode = FilterMode.Bilinear;

		缓存火焰纹理 = tex;
		缓存火焰精灵 = Sprite.Create(
			tex,
			new Rect(0, 0, 尺寸, 尺寸),
			new Vector2(0.5f, 0.5f)
		);

		return 缓存火焰精灵;
	}

	// ============================================================
	// 动态描述系统
	// ============================================================

	public override void 主描述刷新()
	{
		var rawMain = I2.Loc.LocalizationManager.GetTranslation("套装_太阳_基础", true, 0, true, false, null, null, true);
		// A null translation formats as an empty string instead of throwing.
		主描述 = string.Format(rawMain ?? string.Empty, 额外燃烧时间);
	}

	public override void 三件效果()
	{
		var rawThree = I2.Loc.LocalizationManager.GetTranslation("套装_太阳_3件", true, 0, true, false, null, null, true);
		三件描述 = string.Format(rawThree ?? string.Empty, 30);
	}

	public override void 四件效果()
	{
		var rawFour = I2.Loc.LocalizationManager.GetTranslation("套装_太阳_4件", true, 0, true, false, null, null, true);
		四件描述 = string.Format(rawFour ?? string.Empty, 50);
	}

	public override void 五件效果()
	{
		var rawFive = I2.Loc.LocalizationManager.GetTranslation("套装_太阳_5件", true, 0, true, false, null, null, true);
		// Fills {0} with 100 and {1} with 0.5.
		五件描述 = string.Format(rawFive ?? string.Empty, 100, 0.5f);
	}
}

/// <summary>
/// 太阳燃烧特效控制（附加到特效对象上）
/// </summary>
public class 太阳燃烧特效控制 : MonoBehaviour
{
	private CharacterBase 目标;
	private 法老套装 套装;
	private float 下次伤害时间;
	public float 结束时间;

	// 缓存
	private static Sprite 缓存火焰精灵;
	private static Texture2D 缓存火焰纹理;

	public void 初始化(CharacterBase target, 法老套装 suit)
	{
		this.目标 = target;
		this.套装 = suit;
		// The first damage tick comes one second after the burn starts.
		this.下次伤害时间 = Time.time + 1f;

		// It lasts the set's extra burn time; a later trigger on the same enemy pushes the end back.
		this.结束时间 = Time.time + 套装.获取燃烧时间加成();
		创建火焰视觉();
	}

	private void 创建火焰视觉()
	{
		// 单次脉冲闪光
		if (目标 == null) return;
		Vector3 世界 = 目标.transform.position;
		for (int i = 0; i < 3; i++)
		{
			float rad = i * 120f * Mathf.Deg2Rad;
			// Three flashes 120° apart on an ellipse 0.35 wide and 0.2 tall, raised by 0.1.
			Vector3 pos = 世界 + new Vector3(
				Mathf.Cos(rad) * 0.35f,
				Mathf.Sin(rad) * 0.2f + 0.1f,
				0f
			);
			// The flashes are spaced 0.12 s apart, and each uses the position it captured, so they
			// stay put if the target moves.
			DG.Tweening.DOVirtual.DelayedCall(i * 0.12f, () =>
			{
				AffixVFXHelper.播放闪光核心特效(
					pos,
					new Color(1f, 0.45f + Random.value * 0.3f, 0.05f),
					0.08f, 0.6f
				);
			});
		}
	}

	void Update()
	{
		// Only character targets are processed. Any other CharacterBase, or a dead one, removes
		// the effect at once, and so does the end of the burn.
		character 角色 = 目标 as character;
		// Checked before any damage, so a target killed by another source gets no more ticks.
		if (角色 == null || 角色.true_hp <= 0 || Time.time >= 结束时间)
		{
			Destroy(gameObject);
			return;
		}

		// 5件真实伤害
		if (套装.是否造成真实伤害() && Time.time >= 下次伤害时间)
		{
			// The damage value is rounded through character.安全四舍五入到Int; a value of 0 or less skips
			// the hit but still uses up the tick.
			int 火焰掌握 = character.安全四舍五入到Int(套装.获取真实伤害值());
			if (火焰掌握 > 0)
			{
				// Player damage reduction is turned off for this hit.
				int 实际伤害 = character.结算最终受击伤害(
					角色,
					火焰掌握,
					套装 != null ? 套装.释放人 : null,
					对玩家应用减伤: false
				);
				if (实际伤害 > 0)
				{
					// Clamped so true_hp never drops below 0.
					角色.true_hp = System.Math.Max(0, 角色.true_hp - 实际伤害);

					character 伤害来源 = 套装 != null ? 套装.释放人 : null;
					if (伤害来源 != null)
					{
						// Recorded under "法老火焰" only when the set has a wearer to credit.
						伤害统计工具.记录伤害(
							伤害来源,
							角色,
							实际伤害,
							"法老火焰",
							false,
							null
						);
					}
				}
			}
			// The next tick is set one second ahead whether or not damage landed, so the rhythm
			// stays fixed.
			下次伤害时间 = Time.time + 1f;
		}
	}

	private Sprite 创建火焰精灵()
	{
		if (缓存火焰精灵 != null) return 缓存火焰精灵;

		int 尺寸 = 16;
		Texture2D tex = new Texture2D(尺寸, 尺寸, TextureFormat.RGBA32, false);
		Color[] 像素 = new Color[尺寸 * 尺寸];

		for (int y = 0; y < 尺寸; y++)
		{
			for (int x = 0; x < 尺寸; x++)
			{
				float noise = Mathf.PerlinNoise(x * 0.3f, y * 0.3f);
				float alpha = noise * (y / (float)尺寸);
				像素[y * 尺寸 + x] = new Color(1f, 1f, 1f, alpha);
			}
		}

		tex.SetPixels(像素);
		tex.Apply();
		tex.wrapMode = TextureWrapMode.Clamp;
		tex.filterMode = FilterMode.Bilinear;

		缓存火焰纹理 = tex;
		缓存火焰精灵 = Sprite.Create(
			tex,
			new Rect(0, 0, 尺寸, 尺寸),
			new Vector2(0.5f, 0.5f)
		);

		return 缓存火焰精灵;
	}
}

/// <summary>
/// 火焰环绕效果
/// </summary>
public class 火焰环绕 : MonoBehaviour
{
	private float 角度;
	private float 半径;
	private float 速度;

	public void 初始化(float 初始角度, float 环绕半径, float 旋转速度)
	{
		角度 = 初始角度;
		半径 = 环绕半径;
		速度 = 旋转速度;
	}

	void Update()
	{
		// Angle in degrees, advanced by 速度 degrees per second.
		角度 += 速度 * Time.deltaTime;

		// 圆周运动
		float rad = 角度 * Mathf.Deg2Rad;
		// All orbiters share the global clock, so they bob up and down together by ±0.05.
		float yOffset = Mathf.Sin(Time.time * 4f) * 0.05f; // 上下浮动
		// The position is local to the parent, so the orbit is centred on the parent's origin.
		transform.localPosition = new Vector3(
			Mathf.Cos(rad) * 半径,
			Mathf.Sin(rad) * 半径 + yOffset,
			0f
		);
	}
}
