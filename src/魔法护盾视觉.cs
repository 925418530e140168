/*
 * Draws a procedural two-layer shield, a translucent body and a brighter outer ring, as child
 * sprites sized each frame to the visible bounds of a bound character. 绑定 sets the character, and
 * until then LateUpdate keeps both layers hidden. Layers are also hidden when the character is
 * inactive or 设置UI.特效已屏蔽 is set. Both sprites are generated once and shared by every instance
 * through static fields. A child named "WindShield_0" is switched off on bind and on enable.
 */
using UnityEngine;

public class 魔法护盾视觉 : MonoBehaviour
{
	/// <summary>
	/// The shield is sized 18% larger than the character's sprite bounds.
	/// </summary>
	private const float 护罩外扩 = 1.18f;

	private const float 呼吸幅度 = 0.04f;

	private static readonly Color 罩体颜色 = new Color(0.35f, 0.78f, 1f, 0.45f);

	private static readonly Color 外环颜色 = new Color(0.62f, 0.9f, 1f, 0.72f);

	/// <summary>
	/// Created lazily by 确保节点 and shared by every instance, never rebuilt unless destroyed.
	/// </summary>
	private static Sprite _护罩精灵;

	private static Sprite _外环精灵;

	private character _角色;

	private Transform _罩体;

	private Transform _外环;

	private SpriteRenderer _罩体渲染;

	private SpriteRenderer _外环渲染;

	public void 绑定(character 角色)
	{
		_角色 = 角色;
		关掉黑底旧特效();
		确保节点();
		// Visibility is set here once. Later, LateUpdate switches layers on each frame while
		// conditions hold.
		bool 显示 = 角色 != null && !设置UI.特效已屏蔽;
		if (_罩体 != null)
		{
			_罩体.gameObject.SetActive(显示);
		}
		if (_外环 != null)
		{
			_外环.gameObject.SetActive(显示);
		}
	}

	private void OnEnable()
	{
		关掉黑底旧特效();
	}

	private void OnDisable()
	{
		if (_罩体 != null)
		{
			_罩体.gameObject.SetActive(false);
		}
		if (_外环 != null)
		{
			_外环.gameObject.SetActive(false);
		}
	}

	private void LateUpdate()
	{
		if (_角色 == null || !_角色.gameObject.activeInHierarchy || 设置UI.特效已屏蔽)
		{
			if (_罩体 != null && _罩体.gameObject.activeSelf)
			{
				_罩体.gameObject.SetActive(false);
			}
			if (_外环 != null && _外环.gameObject.activeSelf)
			{
				_外环.gameObject.SetActive(false);
			}
			return;
		}
		确保节点();
		对齐角色身形();
	}

	private void 关掉黑底旧特效()
	{
		Transform 旧特效 = transform.Find("WindShield_0");
		if (旧特效 != null && 旧特效.gameObject.activeSelf)
		{
			旧特效.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Safe to call every frame, because sprites are built only when missing and 创建层 reuses a child
	/// of the same name.
	/// </summary>
	private void 确保节点()
	{
		if (_护罩精灵 == null)
		{
			_护罩精灵 = 生成护罩精灵(false);
		}
		if (_外环精灵 == null)
		{
			_外环精灵 = 生成护罩精灵(true);
		}
		if (_罩体 == null)
		{
			_罩体渲染 = 创建层("魔法护盾_罩体", _护罩精灵, 罩体颜色, 14);
			_罩体 = (_罩体渲染 != null) ? _罩体渲染.transform : null;
		}
		if (_外环 == null)
		{
			_外环渲染 = 创建层("魔法护盾_外环", _外环精灵, 外环颜色, 15);
			_外环 = (_外环渲染 != null) ? _外环渲染.transform : null;
		}
	}

	private SpriteRenderer 创建层(string 名称, Sprite 精灵, Color 颜色, int 排序)
	{
		Transform 已有节点 = transform.Find(名称);
		GameObject 节点对象 = (已有节点 != null) ? 已有节点.gameObject : new GameObject(名称);
		if (已有节点 == null)
		{
			节点对象.transform.SetParent(transform, false);
		}
		SpriteRenderer 渲染器 = 节点对象.GetComponent<SpriteRenderer>();
		if (渲染器 == null)
		{
			渲染器 = 节点对象.AddComponent<SpriteRenderer>();
		}
		渲染器.sprite = 精灵;
		渲染器.color = 颜色;
		渲染器.sortingLayerName = "Default";
		// The ring's order (15) sits one above the body (14) before 层级.限制战斗特效层级 adjusts them.
		渲染器.sortingOrder = 层级.限制战斗特效层级(排序);
		渲染器.enabled = true;
		return 渲染器;
	}

	private void 对齐角色身形()
	{
		SpriteRenderer 身形 = 取可见身形(_角色);
		// Without a visible sprite, a default 0.55 by 0.72 box at the character's position is
		// used.
		Bounds 范围 = (身形 != null) ? 身形.bounds : new Bounds(_角色.transform.position, new Vector3(0.55f, 0.72f, 0f));
		Vector3 中心 = 范围.center;
		float 呼吸 = 1f + Mathf.Sin(Time.time * 3.2f) * 呼吸幅度;
		// Minimum sizes keep tiny sprites shielded. For example, 1 by 1 bounds give about 1.18,
		// varying between 1.13 and 1.23 as the breath cycles.
		float 宽 = Mathf.Max(0.35f, 范围.size.x) * 护罩外扩 * 呼吸;
		float 高 = Mathf.Max(0.48f, 范围.size.y) * 护罩外扩 * 呼吸;
		if (_罩体 != null)
		{
			_罩体.position = 中心;
			设置世界尺寸(_罩体, 宽, 高);
			_罩体.gameObject.SetActive(true);
		}
		if (_外环 != null)
		{
			_外环.position = 中心;
			// The ring is drawn 6% larger than the body.
			设置世界尺寸(_外环, 宽 * 1.06f, 高 * 1.06f);
			_外环.gameObject.SetActive(true);
		}
		if (_罩体渲染 != null)
		{
			// Body alpha flickers between 0.41 and 0.49 on a separate, faster sine.
			_罩体渲染.color = new Color(罩体颜色.r, 罩体颜色.g, 罩体颜色.b, 罩体颜色.a + Mathf.Sin(Time.time * 4.1f) * 呼吸幅度);
		}
	}

	/// <summary>
	/// Priority: a sprite under "__幻化外观层" (inactive included), then the first enabled active
	/// renderer with a sprite, then the character's own renderer.
	/// </summary>
	private static SpriteRenderer 取可见身形(character 角色)
	{
		if (角色 == null)
		{
			return null;
		}
		Transform 幻化层 = 角色.transform.Find("__幻化外观层");
		if (幻化层 != null)
		{
			SpriteRenderer 幻化渲染 = 幻化层.GetComponentInChildren<SpriteRenderer>(true);
			if (幻化渲染 != null && 幻化渲染.sprite != null)
			{
				return 幻化渲染;
			}
		}
		SpriteRenderer[] 渲染列表 = 角色.GetComponentsInChildren<SpriteRenderer>(false);
		for (int i = 0; i < 渲染列表.Length; i++)
		{
			SpriteRenderer 渲染 = 渲染列表[i];
			if (渲染 != null && 渲染.enabled && 渲染.sprite != null && 渲染.gameObject.activeInHierarchy)
			{
				return 渲染;
			}
		}
		return 角色.GetComponent<SpriteRenderer>();
	}

	private static void 设置世界尺寸(Transform 节点, float 宽, float 高)
	{
		// Dividing by the parent's lossyScale makes the result a world size. A near-zero parent
		// scale leaves the value unscaled.
		Vector3 父缩放 = (节点.parent != null) ? 节点.parent.lossyScale : Vector3.one;
		float 横向 = Mathf.Abs(父缩放.x) < 0.0001f ? 宽 : 宽 / Mathf.Abs(父缩放.x);
		float 纵向 = Mathf.Abs(父缩放.y) < 0.0001f ? 高 : 高 / Mathf.Abs(父缩放.y);
		节点.localScale = new Vector3(横向, 纵向, 1f);
	}

	/// <summary>
	/// A 64 px texture at 64 pixels per unit gives a 1-unit sprite, so the local scale set by
	/// 设置世界尺寸 equals the world size.
	/// </summary>
	private static Sprite 生成护罩精灵(bool 只要外环)
	{
		int 尺寸 = 64;
		Texture2D 纹理 = new Texture2D(尺寸, 尺寸, TextureFormat.RGBA32, false);
		纹理.filterMode = FilterMode.Bilinear;
		纹理.wrapMode = TextureWrapMode.Clamp;
		Color[] 像素 = new Color[尺寸 * 尺寸];
		Vector2 中心 = new Vector2((尺寸 - 1) * 0.5f, (尺寸 - 1) * 0.5f);
		float 半径 = 尺寸 * 0.5f - 1f;
		for (int y = 0; y < 尺寸; y++)
		{
			for (int x = 0; x < 尺寸; x++)
			{
				float dx = (x - 中心.x) / 半径;
				float dy = (y - 中心.y) / 半径;
				float 距离 = Mathf.Sqrt(dx * dx + dy * dy);
				float 透明度;
				if (只要外环)
				{
					// Ring alpha peaks at normalized radius 0.86 and falls to zero 0.14 away on
					// either side.
					float 偏离 = Mathf.Abs(距离 - 0.86f) / 0.14f;
					透明度 = 距离 > 1f ? 0f : Mathf.Clamp01(1f - 偏离 * 偏离);
				}
				else if (距离 > 1f)
				{
					透明度 = 0f;
				}
				else
				{
					// Body alpha is a soft fill up to 0.55 at the centre plus a rim peaking at 0.7
					// around radius 0.84.
					float 内部 = Mathf.Clamp01(1f - 距离 * 距离) * 0.55f;
					float 边缘 = Mathf.Clamp01(1f - Mathf.Abs(距离 - 0.84f) / 0.16f);
					透明度 = Mathf.Clamp01(内部 + 边缘 * 边缘 * 0.7f);
				}
				像素[y * 尺寸 + x] = new Color(1f, 1f, 1f, 透明度);
			}
		}
		纹理.SetPixels(像素);
		纹理.Apply(false, false);
		return Sprite.Create(纹理, new Rect(0f, 0f, 尺寸, 尺寸), new Vector2(0.5f, 0.5f), 64f);
	}
}
