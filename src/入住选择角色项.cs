/*
 * A Unity list entry for a "choose a resident" dialog: it shows one character's name, level,
 * localized class, a copied portrait and its current residence, and assigns that character to a
 * building when clicked. Two residence models exist side by side. The older one uses 建筑项 objects
 * with four 入住角色 fields, tracked through character.正在入驻 and 入驻序号. The newer one uses 建筑槽 entries
 * from 家园管理器 that hold a string array of character IDs. 显示角色 sets 角色 and 家园, so it must run before
 * 点击入驻; 建筑信息UI is never assigned in this class.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using 家园系统;

public class 入住选择角色项 : MonoBehaviour
{
	/// <summary>
	/// Returns the translation, or the key itself when the lookup gives null or empty text.
	/// </summary>
	private static string L(string key)
	{
		string translation = LocalizationManager.GetTranslation(key, true, 0, true, false, null, null, true);
		if (!string.IsNullOrEmpty(translation))
		{
			return translation;
		}
		return key;
	}

	/// <summary>
	/// Unlike L, a result equal to the key also counts as missing, so the caller's fallback text is
	/// used instead.
	/// </summary>
	private static string LOr(string key, string fallback)
	{
		string translation = LocalizationManager.GetTranslation(key, true, 0, true, false, null, null, true);
		if (!string.IsNullOrEmpty(translation) && translation != key)
		{
			return translation;
		}
		return fallback;
	}

	public void 显示角色(character 对应角色, 家园UI 家园UI)
	{
		this.家园 = 家园UI;
		this.角色 = 对应角色;
		this.角色名字.text = 对应角色.Cname;
		this.等级.text = string.Format("Lv.{0}", 对应角色.level);
		this.职业.text = LOr("职业_" + 对应角色.角色职业.ToString(), 对应角色.角色职业.ToString());
		// Only the first child is destroyed, and Destroy takes effect at frame end, so the
		// container is expected to hold at most one portrait frame.
		if (this.立绘容器.childCount > 0)
		{
			UnityEngine.Object.Destroy(this.立绘容器.GetChild(0).gameObject);
		}
		// The colour is reset to normal first, so the clone copies the untinted look.
		对应角色.改变颜色(character.角色颜色.普通);
		bool 使用幻化特效 = false;
		Vector3 立绘源缩放 = Vector3.one;
		GameObject 新立绘 = null;
		GameObject 立绘框 = 幻化UI立绘工具.创建立绘容器(this.立绘容器, "");
		// A skin prefab is preferred; if the path fails to load, the live character's visible
		// child is cloned instead.
		if (对应角色.使用幻化 && !string.IsNullOrEmpty(对应角色.当前幻化资源路径))
		{
			GameObject 幻化预制体 = Resources.Load<GameObject>(对应角色.当前幻化资源路径);
			if (幻化预制体 != null)
			{
				新立绘 = UnityEngine.Object.Instantiate<GameObject>(幻化预制体, 立绘框.transform);
				立绘源缩放 = 幻化预制体.transform.localScale;
				使用幻化特效 = true;
			}
		}
		if (新立绘 == null)
		{
			Transform 可见立绘源 = this.获取可见立绘源();
			// A clone taken from the skin layer still counts as a skin, so it gets the skin
			// animation, sizing and mirroring.
			if (对应角色.使用幻化 && 可见立绘源 == 对应角色.transform.Find("__幻化外观层"))
			{
				使用幻化特效 = true;
			}
			新立绘 = UnityEngine.Object.Instantiate<GameObject>(可见立绘源.gameObject, 立绘框.transform);
			立绘源缩放 = 可见立绘源.localScale;
		}
		// The source may be hidden or have disabled parts, so after cleanup the clone is forced
		// active, its rotation is reset and every sprite renderer is re-enabled.
		UI立绘特效清理工具.处理为UI立绘(新立绘, false);
		新立绘.SetActive(true);
		新立绘.transform.localRotation = Quaternion.identity;
		SpriteRenderer[] 子立绘数组 = 新立绘.GetComponentsInChildren<SpriteRenderer>(true);
		for (int i = 0; i < 子立绘数组.Length; i++)
		{
			if (子立绘数组[i] != null)
			{
				子立绘数组[i].enabled = true;
			}
		}
		Animator 动画组件 = 新立绘.GetComponent<Animator>();
		if (动画组件 != null)
		{
			动画组件.enabled = true;
			// Skins and normal characters name their idle state differently.
			动画组件.Play(使用幻化特效 ? "闲置" : "IDLE", 0, 0f);
		}
		// Worked numbers: a skin gets base 30 and Y offset 30 × 0.2 = 6; a normal character gets
		// base 75 and Y offset 75 × −0.35 = −26.25.
		float 基准倍率 = (使用幻化特效 ? 30f : 75f);
		float 位置修正系数 = (使用幻化特效 ? 0.2f : -0.35f);
		float Y轴偏移 = 基准倍率 * 位置修正系数;
		Vector3 立绘框位置 = new Vector3(0f, Y轴偏移, 0f);
		Vector3 缩放 = 入住选择角色项.计算UI立绘缩放(立绘源缩放, 基准倍率);
		if (使用幻化特效)
		{
			float 额外缩放 = 1f;
			Vector3 偏移 = Vector3.zero;
			幻化皮肤偏移 皮肤偏移 = 新立绘.GetComponent<幻化皮肤偏移>();
			if (皮肤偏移 != null)
			{
				// Clamped to at least 0.01 so a zero or negative config cannot collapse or flip
				// the portrait.
				额外缩放 = Mathf.Max(0.01f, 皮肤偏移.UI立绘缩放);
				偏移 = 皮肤偏移.UI立绘偏移;
			}
			else
			{
				幻化UI立绘工具.尝试获取配置(对应角色, out 额外缩放, out 偏移);
			}
			// Skins are mirrored horizontally. The per-skin offset is multiplied by the base for x
			// and y only, e.g. offset (0.1, −0.2, 0) adds (3, −6, 0).
			缩放.x = -缩放.x;
			缩放 *= 额外缩放;
			立绘框位置 += new Vector3(偏移.x * 基准倍率, 偏移.y * 基准倍率, 偏移.z);
		}
		// Scale and position go on the frame, and the clone is reset to identity, so the source's
		// own transform is not applied twice.
		立绘框.transform.localScale = 缩放;
		立绘框.transform.localPosition = 立绘框位置;
		新立绘.transform.localScale = Vector3.one;
		新立绘.transform.localPosition = Vector3.zero;
		this.配置UI立绘排序(新立绘);
		// When a new-style slot is open, an old-style residence is shown first, then a new-slot
		// lookup, then "not resident".
		if (this.建筑信息UI != null && this.建筑信息UI.当前建筑槽 != null)
		{
			if (对应角色.正在入驻 != null)
			{
				this.入驻信息.text = LOr("家园_" + 对应角色.正在入驻.建筑名称, 对应角色.正在入驻.建筑名称);
				return;
			}
			string 新版建筑名 = this.获取新版入驻建筑名(对应角色);
			if (新版建筑名 != null)
			{
				this.入驻信息.text = 新版建筑名;
				return;
			}
			this.入驻信息.text = LOr("家园_未入驻", "未入驻");
			return;
		}
		else
		{
			if (对应角色.正在入驻 == null)
			{
				this.入驻信息.text = LOr("家园_未入驻", "未入驻");
				return;
			}
			this.入驻信息.text = LOr("家园_" + 对应角色.正在入驻.建筑名称, 对应角色.正在入驻.建筑名称);
			return;
		}
	}

	/// <summary>
	/// Scans every slot for the character's ID and returns the first building's localized label, or
	/// null if none is found. As a side effect, an entry holding the character's name is rewritten
	/// to its ID string.
	/// </summary>
	private string 获取新版入驻建筑名(character 角色)
	{
		if (角色 == null || 家园管理器.Instance == null)
		{
			return null;
		}
		List<建筑槽> list = 家园管理器.Instance.获取所有建筑槽();
		if (list == null)
		{
			return null;
		}
		string b = 角色.角色ID.ToString();
		foreach (建筑槽 建筑槽 in list)
		{
			if (建筑槽.入驻角色 != null)
			{
				for (int i = 0; i < 建筑槽.入驻角色.Length; i++)
				{
					if (!string.IsNullOrEmpty(建筑槽.入驻角色[i]))
					{
						if (建筑槽.入驻角色[i] == 角色.name && 建筑槽.入驻角色[i] != b)
						{
							建筑槽.入驻角色[i] = b;
						}
						if (建筑槽.入驻角色[i] == b)
						{
							建筑配置 建筑配置 = 建筑槽.获取配置();
							if (建筑配置 != null)
							{
								return string.Format(入住选择角色项.LOr("家园_已入驻_格式", "已入驻：{0}"), 家园本地化.建筑名称(建筑配置));
							}
							return 入住选择角色项.LOr("家园_已入驻", "已入驻");
						}
					}
				}
			}
		}
		return null;
	}

	private bool 是否在新版建筑槽入驻(character 角色)
	{
		return this.获取新版入驻建筑名(角色) != null;
	}

	/// <summary>
	/// Only the sign of each axis is kept, e.g. (−2, 0.5, 1) with base 75 gives (−75, 75, 75). NaN,
	/// infinite or all-near-zero input gives a uniform base.
	/// </summary>
	private static Vector3 计算UI立绘缩放(Vector3 源缩放, float 基准倍率)
	{
		if (float.IsNaN(源缩放.x) || float.IsNaN(源缩放.y) || float.IsNaN(源缩放.z) || float.IsInfinity(源缩放.x) || float.IsInfinity(源缩放.y) || float.IsInfinity(源缩放.z) || (Mathf.Abs(源缩放.x) < 0.0001f && Mathf.Abs(源缩放.y) < 0.0001f && Mathf.Abs(源缩放.z) < 0.0001f))
		{
			return Vector3.one * 基准倍率;
		}
		return new Vector3((源缩放.x < 0f) ? (-基准倍率) : 基准倍率, (源缩放.y < 0f) ? (-基准倍率) : 基准倍率, (源缩放.z < 0f) ? (-基准倍率) : 基准倍率);
	}

	/// <summary>
	/// Search order: the skin layer when a skin is used, then the first active child with any
	/// sprite renderer (inactive ones included), then the first child, then the root itself.
	/// </summary>
	private Transform 获取可见立绘源()
	{
		if (this.角色 == null || this.角色.transform == null)
		{
			return null;
		}
		if (this.角色.使用幻化)
		{
			Transform transform = this.角色.transform.Find("__幻化外观层");
			if (transform != null)
			{
				return transform;
			}
		}
		Transform transform2 = null;
		for (int i = 0; i < this.角色.transform.childCount; i++)
		{
			Transform child = this.角色.transform.GetChild(i);
			if (!(child == null))
			{
				if (transform2 == null)
				{
					transform2 = child;
				}
				if (child.gameObject.activeSelf && child.GetComponentsInChildren<SpriteRenderer>(true).Length != 0)
				{
					return child;
				}
			}
		}
		if (!(transform2 != null))
		{
			return this.角色.transform;
		}
		return transform2;
	}

	/// <summary>
	/// The portrait draws on the parent canvas's sorting layer, one order above it; with no canvas
	/// a fixed order of 1000 is used.
	/// </summary>
	private void 配置UI立绘排序(GameObject 立绘对象)
	{
		if (立绘对象 == null)
		{
			return;
		}
		SortingGroup sortingGroup = 立绘对象.GetComponent<SortingGroup>();
		if (sortingGroup == null)
		{
			sortingGroup = 立绘对象.AddComponent<SortingGroup>();
		}
		Canvas componentInParent = this.GetComponentInParent<Canvas>();
		if (componentInParent != null)
		{
			sortingGroup.sortingLayerID = componentInParent.sortingLayerID;
			sortingGroup.sortingOrder = componentInParent.sortingOrder + 1;
			return;
		}
		sortingGroup.sortingOrder = 1000;
	}

	/// <summary>
	/// Old-style path. Every branch first frees whatever it would overwrite: the slot's current
	/// occupant, the character's previous building, or both. It then stores the selected index plus
	/// one as 入驻序号, the 1–4 numbering that 清除入驻信息 expects.
	/// </summary>
	public void 点击入驻()
	{
		if (this.建筑信息UI == null || this.角色 == null)
		{
			Debug.LogWarning("[入住选择角色项] 点击入驻失败：建筑信息UI或角色为空", this);
			return;
		}
		// The new path is taken whenever a slot is set, and also when no old building is selected
		// at all.
		if (this.建筑信息UI.当前建筑槽 != null || this.建筑信息UI.当前选择建筑 == null)
		{
			this.点击入驻_新版();
			return;
		}
		建筑项 当前选择建筑 = this.建筑信息UI.当前选择建筑;
		if (this.角色.正在入驻 == null)
		{
			if (this.建筑信息UI.当前入驻角色项_角色 == null)
			{
				this.角色.正在入驻 = 当前选择建筑;
				this.入驻角色(当前选择建筑);
				this.角色.入驻序号 = this.建筑信息UI.当前选择角色索引 + 1;
			}
			else
			{
				this.清除入驻信息(this.建筑信息UI.当前入驻角色项_角色);
				this.角色.正在入驻 = 当前选择建筑;
				this.入驻角色(当前选择建筑);
				this.角色.入驻序号 = this.建筑信息UI.当前选择角色索引 + 1;
			}
		}
		else if (this.建筑信息UI.当前入驻角色项_角色 == null)
		{
			this.清除入驻信息(this.角色);
			this.角色.正在入驻 = 当前选择建筑;
			this.入驻角色(当前选择建筑);
			this.角色.入驻序号 = this.建筑信息UI.当前选择角色索引 + 1;
		}
		else
		{
			this.清除入驻信息(this.建筑信息UI.当前入驻角色项_角色);
			this.清除入驻信息(this.角色);
			this.角色.正在入驻 = 当前选择建筑;
			this.入驻角色(当前选择建筑);
			this.角色.入驻序号 = this.建筑信息UI.当前选择角色索引 + 1;
		}
		this.建筑信息UI.刷新建筑信息();
		if (this.家园 != null && this.家园.建筑容器 != null)
		{
			this.家园.计算情绪价值上限();
		}
		if (GamePlay.Instance != null && GamePlay.Instance.资源 != null)
		{
			GamePlay.Instance.资源.刷新资源();
		}
		if (新手引导管理器.Instance != null && 当前选择建筑 != null)
		{
			新手引导管理器.Instance.入驻完成(当前选择建筑.建筑名称, this.角色);
		}
		this.建筑信息UI.关闭选择角色UI();
	}

	/// <summary>
	/// New-style path. It removes the displaced occupant and this character from every slot, so
	/// each ID appears at most once. It then writes the ID into the chosen index, saves, applies
	/// building buffs and refreshes stats.
	/// </summary>
	private void 点击入驻_新版()
	{
		建筑槽 当前建筑槽 = this.建筑信息UI.当前建筑槽;
		if (当前建筑槽 == null)
		{
			return;
		}
		int num = this.建筑信息UI.当前选择角色索引;
		// The bound 4 matches the size of the array created below when none exists.
		if (num < 0 || num >= 4)
		{
			Debug.LogWarning(string.Format("[入住选择角色项] 当前选择角色索引越界: {0}", num), this);
			return;
		}
		if (this.建筑信息UI.当前入驻角色项_角色 != null)
		{
			this.清除新版入驻(this.建筑信息UI.当前入驻角色项_角色);
		}
		if (this.角色.正在入驻 != null)
		{
			this.清除入驻信息(this.角色);
		}
		this.清除新版入驻(this.角色);
		if (当前建筑槽.入驻角色 == null)
		{
			当前建筑槽.入驻角色 = new string[4];
		}
		当前建筑槽.入驻角色[num] = this.角色.角色ID.ToString();
		this.角色.入驻序号 = num + 1;
		if (家园管理器.Instance != null)
		{
			家园管理器.Instance.保存存档();
		}
		家园管理器 instance = 家园管理器.Instance;
		if (instance != null)
		{
			instance.应用建筑增益到资源();
		}
		if (this.角色 != null)
		{
			this.角色.刷新被动和装备属性();
			// Stats may change after buffs, so HP and MP are clamped into [0, max], e.g. HP 1200
			// with max 1000 becomes 1000.
			this.角色.true_hp = Math.Max(0L, Math.Min(this.角色.true_hp, this.角色.true_maxHP));
			this.角色.true_mp = Math.Max(0L, Math.Min(this.角色.true_mp, this.角色.true_maxMP));
		}
		this.建筑信息UI.刷新建筑信息_新版(当前建筑槽);
		if (GamePlay.Instance != null && GamePlay.Instance.资源 != null)
		{
			GamePlay.Instance.资源.刷新资源();
		}
		if (新手引导管理器.Instance != null)
		{
			建筑配置 建筑配置 = 当前建筑槽.获取配置();
			// The guide gets an empty building name when the slot has no config.
			string 建筑名 = ((建筑配置 != null) ? 家园本地化.建筑名称(建筑配置) : "");
			新手引导管理器.Instance.入驻完成(建筑名, this.角色);
		}
		this.建筑信息UI.关闭选择角色UI();
	}

	/// <summary>
	/// Matches by ID or by the older name form across all slots. It resets 入驻序号 to −1 but leaves
	/// 正在入驻 alone.
	/// </summary>
	private void 清除新版入驻(character 目标角色)
	{
		if (目标角色 == null || 家园管理器.Instance == null)
		{
			return;
		}
		List<建筑槽> list = 家园管理器.Instance.获取所有建筑槽();
		if (list == null)
		{
			return;
		}
		string b = 目标角色.角色ID.ToString();
		foreach (建筑槽 建筑槽 in list)
		{
			if (建筑槽.入驻角色 != null)
			{
				for (int i = 0; i < 建筑槽.入驻角色.Length; i++)
				{
					if (!string.IsNullOrEmpty(建筑槽.入驻角色[i]))
					{
						if (建筑槽.入驻角色[i] == b || 建筑槽.入驻角色[i] == 目标角色.name)
						{
							建筑槽.入驻角色[i] = null;
						}
					}
				}
			}
		}
		目标角色.入驻序号 = -1;
	}

	/// <summary>
	/// 角色 must be non-null. 入驻序号 values other than 1–4 only detach the character without clearing
	/// any building field.
	/// </summary>
	public void 清除入驻信息(character 角色)
	{
		if (角色.正在入驻 == null)
		{
			return;
		}
		switch (角色.入驻序号)
		{
		case 1:
			角色.正在入驻.入住角色1 = null;
			break;
		case 2:
			角色.正在入驻.入住角色2 = null;
			break;
		case 3:
			角色.正在入驻.入住角色3 = null;
			break;
		case 4:
			角色.正在入驻.入住角色4 = null;
			break;
		}
		角色.正在入驻 = null;
		角色.入驻序号 = -1;
	}

	/// <summary>
	/// Maps index 0–3 to the four occupant fields; it does not touch the character's 正在入驻 or 入驻序号,
	/// which callers set.
	/// </summary>
	public void 入驻角色(建筑项 当前建筑)
	{
		if (当前建筑 == null || this.建筑信息UI == null)
		{
			Debug.LogWarning("[入住选择角色项] 入驻角色失败：当前建筑或建筑信息UI为空", this);
			return;
		}
		switch (this.建筑信息UI.当前选择角色索引)
		{
		case 0:
			当前建筑.入住角色1 = this.角色;
			return;
		case 1:
			当前建筑.入住角色2 = this.角色;
			return;
		case 2:
			当前建筑.入住角色3 = this.角色;
			return;
		case 3:
			当前建筑.入住角色4 = this.角色;
			return;
		default:
			Debug.LogWarning(string.Format("[入住选择角色项] 无效的角色槽位索引: {0}", this.建筑信息UI.当前选择角色索引), this);
			return;
		}
	}

	public Transform 立绘容器;

	public TextMeshProUGUI 角色名字;

	public TextMeshProUGUI 等级;

	public TextMeshProUGUI 职业;

	public TextMeshProUGUI 入驻信息;

	public character 角色;

	public 家园UI 家园;

	public 建筑信息 建筑信息UI;
}
