/*
 * Builds and shows a tooltip for one piece of equipment: 刷新 generates the item's description,
 * composes a rich-text body from its description, gem, affix, set and class-restriction parts, and
 * fills the name, value and level lines. When it is opened from storage with a character selected,
 * it points a second instance of the same class at the item worn in that slot and refreshes it as
 * a comparison tooltip. Afterwards the panel either grows to fit its text, one frame later if
 * active, or goes back to its original height. While no mouse-follow component drives it, it is
 * pushed back inside the screen each late update. A lock icon sprite asset is built once, shared
 * statically by all instances, and replaces zero-width space markers in the text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;

public class 装备提示框 : MonoBehaviour
{
	private void OnDisable()
	{
	}

	/// <summary>
	/// Captures the RectTransform's design height the first time it is needed; a value above zero
	/// means it is already captured, so later calls keep the first height. If the rect reports zero
	/// or less, the Inspector base height is used instead. The captured height then replaces
	/// 基础提示框高度, so from then on it is also the lower clamp bound of the adaptive height
	/// calculation.
	/// </summary>
	private void 缓存固定提示框高度()
	{
		if (this.固定提示框高度 > 0f)
		{
			return;
		}
		RectTransform component = base.GetComponent<RectTransform>();
		if (component == null)
		{
			return;
		}
		this.固定提示框高度 = component.sizeDelta.y;
		if (this.固定提示框高度 <= 0f)
		{
			this.固定提示框高度 = this.基础提示框高度;
		}
		this.基础提示框高度 = this.固定提示框高度;
	}

	/// <summary>
	/// Invalidates the cache checked by 计算并应用高度 and 实时更新高度; a negative last height makes their
	/// early-return test fail, so the next pass recomputes even if text and line count match.
	/// </summary>
	private void 重置自适应缓存()
	{
		this.上次文本内容 = string.Empty;
		this.上次行数 = -1;
		this.上次提示框高度 = -1f;
	}

	/// <summary>
	/// Used when adaptive height is off; snaps the panel back to the captured design height,
	/// skipping the write when it already lies within 0.01 of it.
	/// </summary>
	private void 恢复固定提示框高度()
	{
		this.缓存固定提示框高度();
		RectTransform component = base.GetComponent<RectTransform>();
		if (component == null || this.固定提示框高度 <= 0f)
		{
			return;
		}
		Vector2 anchoredPosition = component.sizeDelta;
		if (Mathf.Abs(anchoredPosition.y - this.固定提示框高度) > 0.01f)
		{
			component.sizeDelta = new Vector2(anchoredPosition.x, this.固定提示框高度);
		}
	}

	/// <summary>
	/// Keeps the tooltip inside the screen with a 10 pixel margin. The four world corners are
	/// projected to screen space (camera null for overlay canvases) to get a bounding box, an
	/// offset is worked out per axis, and the pivot's screen point is shifted by it and mapped back
	/// to a world point on the canvas plane.
	/// </summary>
	private void 修正屏幕边界()
	{
		RectTransform component = base.GetComponent<RectTransform>();
		if (component == null)
		{
			return;
		}
		Canvas componentInParent = base.GetComponentInParent<Canvas>();
		if (componentInParent == null)
		{
			return;
		}
		RectTransform rootRectTransform = componentInParent.transform as RectTransform;
		Camera cam = (componentInParent.renderMode == RenderMode.ScreenSpaceOverlay) ? null : componentInParent.worldCamera;
		Vector3[] array = new Vector3[4];
		component.GetWorldCorners(array);
		float num = float.MaxValue;
		float num2 = float.MinValue;
		float num3 = float.MaxValue;
		float num4 = float.MinValue;
		for (int i = 0; i < 4; i++)
		{
			Vector2 vector = RectTransformUtility.WorldToScreenPoint(cam, array[i]);
			num = Mathf.Min(num, vector.x);
			num2 = Mathf.Max(num2, vector.x);
			num3 = Mathf.Min(num3, vector.y);
			num4 = Mathf.Max(num4, vector.y);
		}
		float num5 = num2 - num;
		float right = num4 - num3;
		float num6 = 0f;
		float num7 = 0f;
		// Wider than the screen minus both margins: centre it horizontally instead. Example on a
		// 1920 wide screen with a box from 0 to 1950: 1950 exceeds 1900, the centre is 975, so the
		// offset is 960 - 975 = -15.
		if (num5 > (float)Screen.width - 20f)
		{
			float num8 = (num + num2) * 0.5f;
			num6 = (float)Screen.width * 0.5f - num8;
		}
		else
		{
			// Otherwise push right if the left edge is under 10 and left if the right edge passes
			// width - 10; the right-edge test runs second and wins if both hold. Example: a right
			// edge at 2000 on a 1920 screen gives -(2000 - 1910) = -90.
			if (num < 10f)
			{
				num6 = 10f - num;
			}
			if (num2 > (float)Screen.width - 10f)
			{
				num6 = -(num2 - ((float)Screen.width - 10f));
			}
		}
		// Taller than the screen minus both margins: align the bottom edge to 10 pixels and let
		// the top run off screen.
		if (right > (float)Screen.height - 20f)
		{
			num7 = 10f - num3;
		}
		else
		{
			if (num3 < 10f)
			{
				num7 = 10f - num3;
			}
			if (num4 > (float)Screen.height - 10f)
			{
				num7 = -(num4 - ((float)Screen.height - 10f));
			}
		}
		// Nothing to move when both offsets are below 0.01, so the position is not rewritten every
		// frame.
		if (Mathf.Abs(num6) < 0.01f && Mathf.Abs(num7) < 0.01f)
		{
			return;
		}
		Vector2 position = RectTransformUtility.WorldToScreenPoint(cam, component.position) + new Vector2(num6, num7);
		Vector3 worldPoint;
		// If the point cannot be mapped onto the root canvas rectangle, the screen point is
		// assigned directly as the position.
		if (RectTransformUtility.ScreenPointToWorldPointInRectangle(rootRectTransform, position, cam, out worldPoint))
		{
			component.position = worldPoint;
			return;
		}
		component.position = position;
	}

	/// <summary>
	/// Adaptive height only: re-measures every third frame so text changed outside 刷新 still resizes
	/// the panel; the cache in 实时更新高度 keeps unchanged frames cheap.
	/// </summary>
	private void Update()
	{
		if (!this.启用自适应高度 || this.描述1 == null || !base.gameObject.activeInHierarchy)
		{
			return;
		}
		if (Time.frameCount % 3 == 0)
		{
			this.实时更新高度();
		}
	}

	/// <summary>
	/// Bounds correction is skipped while an enabled 跟随鼠标移动 sits on the same object, leaving
	/// placement to it. The lookup is cached; a null result is looked up again next frame.
	/// </summary>
	private void LateUpdate()
	{
		if (!base.gameObject.activeInHierarchy)
		{
			return;
		}
		if (this.跟随鼠标组件缓存 == null)
		{
			this.跟随鼠标组件缓存 = base.GetComponent<跟随鼠标移动>();
		}
		跟随鼠标移动 cached = this.跟随鼠标组件缓存;
		if (cached != null && cached.enabled)
		{
			return;
		}
		this.修正屏幕边界();
	}

	/// <summary>
	/// Plain I2 Localization lookup of a term, with the remaining options passed explicitly.
	/// </summary>
	public string 本地化(string 文本)
	{
		return LocalizationManager.GetTranslation(文本, true, 0, true, false, null, null, true);
	}

	/// <summary>
	/// Lazily builds a one-glyph TextMeshPro sprite asset named "lock" from GamePlay.Instance.随机图标.
	/// The initialised flag is set before anything else, so a missing sprite or a failure is not
	/// retried and later calls keep returning null.
	/// </summary>
	private static TMP_SpriteAsset 获取锁图标SpriteAsset()
	{
		if (装备提示框._锁SpriteAsset已初始化)
		{
			return 装备提示框._锁SpriteAsset;
		}
		装备提示框._锁SpriteAsset已初始化 = true;
		Sprite sprite = (GamePlay.Instance != null) ? GamePlay.Instance.随机图标 : null;
		if (sprite == null)
		{
			return null;
		}
		try
		{
			装备提示框._锁SpriteAsset = ScriptableObject.CreateInstance<TMP_SpriteAsset>();
			装备提示框._锁SpriteAsset.name = "固有属性锁图标";
			Texture2D texture = sprite.texture;
			装备提示框._锁SpriteAsset.spriteSheet = texture;
			Rect textureRect = sprite.textureRect;
			// Aspect ratio of the sprite, 1 for zero height; it scales the glyph width while the
			// height stays at the 18 unit icon size.
			float num = (textureRect.height > 0f) ? (textureRect.width / textureRect.height) : 1f;
			TMP_SpriteGlyph tmp_SpriteGlyph = new TMP_SpriteGlyph();
			tmp_SpriteGlyph.index = 0U;
			tmp_SpriteGlyph.glyphRect = new UnityEngine.TextCore.GlyphRect(Mathf.RoundToInt(textureRect.x), Mathf.RoundToInt(textureRect.y), Mathf.RoundToInt(textureRect.width), Mathf.RoundToInt(textureRect.height));
			// Width 18 * aspect, height 18, bearing x 0, bearing y 14.4 (80% of the height, so the
			// icon sits mostly above the baseline) and advance width + 2 for spacing. Example: a
			// 32x16 sprite gives aspect 2, width 36 and advance 38.
			tmp_SpriteGlyph.metrics = new UnityEngine.TextCore.GlyphMetrics(18f * num, 18f, 0f, 14.400001f, 18f * num + 2f);
			tmp_SpriteGlyph.scale = 1f;
			tmp_SpriteGlyph.atlasIndex = 0;
			装备提示框._锁SpriteAsset.spriteGlyphTable.Add(tmp_SpriteGlyph);
			TMP_SpriteCharacter tmp_SpriteCharacter = new TMP_SpriteCharacter(0U, tmp_SpriteGlyph);
			tmp_SpriteCharacter.name = "lock";
			tmp_SpriteCharacter.unicode = 65534U;
			tmp_SpriteCharacter.scale = 1f;
			装备提示框._锁SpriteAsset.spriteCharacterTable.Add(tmp_SpriteCharacter);
			// The lookup tables are rebuilt after the glyph and character tables are edited, so
			// that the "lock" name resolves in sprite tags.
			装备提示框._锁SpriteAsset.UpdateLookupTables();
			Material mainTexture = new Material(Shader.Find("TextMeshPro/Sprite"))
			{
				mainTexture = texture
			};
			装备提示框._锁SpriteAsset.material = mainTexture;
			return 装备提示框._锁SpriteAsset;
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogError("[装备提示框] 创建锁图标TMP_SpriteAsset失败: " + ex.Message);
			装备提示框._锁SpriteAsset = null;
			return null;
		}
	}

	/// <summary>
	/// Gives both text fields the lock sprite asset only when they have none, so an asset assigned
	/// in the editor is left alone.
	/// </summary>
	private void 确保锁图标SpriteAsset已分配()
	{
		TMP_SpriteAsset spriteAsset = 装备提示框.获取锁图标SpriteAsset();
		if (spriteAsset == null)
		{
			return;
		}
		if (this.基本属性 != null && this.基本属性.spriteAsset == null)
		{
			this.基本属性.spriteAsset = spriteAsset;
		}
		if (this.描述1 != null && this.描述1.spriteAsset == null)
		{
			this.描述1.spriteAsset = spriteAsset;
		}
	}

	/// <summary>
	/// Zero-width spaces in description text mark where the lock icon goes; each becomes a lock
	/// sprite tag when the asset exists, and is removed otherwise.
	/// </summary>
	private static string 替换固有属性标记(string 文本)
	{
		if (string.IsNullOrEmpty(文本))
		{
			return 文本;
		}
		if (!装备提示框._锁SpriteAsset已初始化)
		{
			装备提示框.获取锁图标SpriteAsset();
		}
		if (装备提示框._锁SpriteAsset != null)
		{
			return 文本.Replace('\u200B'.ToString(), "<sprite name=\"lock\">");
		}
		return 文本.Replace('\u200B'.ToString(), "");
	}

	/// <summary>
	/// Returns empty instead of the key when the term is missing, translates to empty, or
	/// translates to the key itself, so callers can simply test for emptiness.
	/// </summary>
	private string 本地化安全(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return string.Empty;
		}
		if (LocalizationManager.GetTermData(key) == null)
		{
			return string.Empty;
		}
		string translation = LocalizationManager.GetTranslation(key, true, 0, true, false, null, null, true);
		if (string.IsNullOrEmpty(translation) || translation == key)
		{
			return string.Empty;
		}
		return translation;
	}

	/// <summary>
	/// Tries the keys in order and returns the first non-empty translation; null or empty keys are
	/// skipped, and empty is returned if none resolve.
	/// </summary>
	private string 本地化多键(params string[] keys)
	{
		if (keys == null)
		{
			return string.Empty;
		}
		for (int i = 0; i < keys.Length; i++)
		{
			string key = keys[i];
			if (!string.IsNullOrEmpty(key))
			{
				string text = this.本地化安全(key);
				if (!string.IsNullOrEmpty(text))
				{
					return text;
				}
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Substring test on the current language name, covering both English and CJK-character
	/// spellings; a null language counts as non-CJK.
	/// </summary>
	private bool 是CJK语言()
	{
		string currentLanguage = LocalizationManager.CurrentLanguage ?? string.Empty;
		return currentLanguage.Contains("Chinese") || currentLanguage.Contains("中文") || currentLanguage.Contains("Japanese") || currentLanguage.Contains("日") || currentLanguage.Contains("Korean") || currentLanguage.Contains("韩");
	}

	/// <summary>
	/// Joins names without a space for CJK languages and with one space otherwise.
	/// </summary>
	private string 套装部位连接符()
	{
		if (!this.是CJK语言())
		{
			return " ";
		}
		return string.Empty;
	}

	/// <summary>
	/// Strips a trailing localised set word. Cut lengths match the suffixes: " Set" 4 characters,
	/// compared case-insensitively, "セット" 3, " 세트" 3 checked before "세트" 2 so the space goes too,
	/// "套裝" and "套装" 2. A lone "套" is removed only when something precedes it. Example: "Fire Set"
	/// becomes "Fire".
	/// </summary>
	private string 去除套装后缀(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return name;
		}
		if (name.EndsWith(" Set", StringComparison.OrdinalIgnoreCase))
		{
			return name.Substring(0, name.Length - 4).TrimEnd(Array.Empty<char>());
		}
		if (name.EndsWith("セット"))
		{
			return name.Substring(0, name.Length - 3);
		}
		if (name.EndsWith(" 세트"))
		{
			return name.Substring(0, name.Length - 3).TrimEnd(Array.Empty<char>());
		}
		if (name.EndsWith("세트"))
		{
			return name.Substring(0, name.Length - 2);
		}
		if (name.EndsWith("套裝"))
		{
			return name.Substring(0, name.Length - 2);
		}
		if (name.EndsWith("套装"))
		{
			return name.Substring(0, name.Length - 2);
		}
		if (name.Length > 1 && name.EndsWith("套"))
		{
			return name.Substring(0, name.Length - 1);
		}
		return name;
	}

	private string 本地化装备显示名()
	{
		return EquipBase.获取本地化显示名称(this.对应装备);
	}

	/// <summary>
	/// Refreshes as a normal, non-storage tooltip, and only when an item is assigned.
	/// </summary>
	public void 更新装备信息()
	{
		if (this.对应装备 != null)
		{
			this.刷新(true, false, false);
		}
	}

	/// <summary>
	/// With no item, hides this panel and its comparison panel and stops. 是否仓库 enables the
	/// comparison panel; the nested call passes false, so comparison goes only one level deep.
	/// </summary>
	public void 刷新(bool 是否仓库, bool 是对比提示框 = false, bool 是装备槽 = false)
	{
		if (this.对应装备 == null)
		{
			if (this.对比提示)
			{
				this.对比提示.gameObject.SetActive(false);
			}
			base.gameObject.SetActive(false);
			return;
		}
		// The item's description strings are generated before 构建格式化文本 reads them.
		this.对应装备.生成描述(true);
		this.确保锁图标SpriteAsset已分配();
		if (this.大角色框 != null && this.大角色框.对应角色)
		{
			this.穿戴人 = this.大角色框.对应角色;
		}
		// The same body goes to both text fields, and the adaptive cache is reset because the text
		// just changed.
		string text = this.构建格式化文本(是装备槽, 是对比提示框);
		this.基本属性.text = text;
		if (this.描述1 != null)
		{
			this.描述1.text = text;
		}
		this.重置自适应缓存();
		this.价值文本.text = (GamePlay.Instance != null) ? GamePlay.Instance.获取符号法显示文本(this.对应装备.价值) : this.对应装备.价值.ToString();
		// 获取品质 is called for its label, but it also writes the coloured item name into 装备名.
		this.等级文本.text = "Lv." + this.对应装备.等级.ToString() + "/" + this.获取装备类型() + "/" + this.获取品质();
		if (this.大角色框 != null && this.大角色框.对应角色)
		{
			if (是否仓库 && this.对比提示 != null)
			{
				// For each listed slot type, the comparison panel shows the wearer's item in that
				// slot, or is hidden if the slot is empty; other types leave the panel as it was.
				switch (this.对应装备.类型)
				{
				case EquipBase.装备类型.衣服:
					if (this.穿戴人.衣服)
					{
						this.对比提示.gameObject.SetActive(true);
						this.对比提示.对应装备 = this.穿戴人.衣服.GetComponent<EquipBase>();
						this.对比提示.穿戴人 = this.穿戴人;
						this.对比提示.刷新(false, true, false);
						break;
					}
					this.对比提示.gameObject.SetActive(false);
					break;
				case EquipBase.装备类型.裤子:
					if (this.穿戴人.裤子)
					{
						this.对比提示.gameObject.SetActive(true);
						this.对比提示.对应装备 = this.穿戴人.裤子.GetComponent<EquipBase>();
						this.对比提示.穿戴人 = this.穿戴人;
						this.对比提示.刷新(false, true, false);
						break;
					}
					this.对比提示.gameObject.SetActive(false);
					break;
				case EquipBase.装备类型.头盔:
					if (this.穿戴人.头盔)
					{
						this.对比提示.gameObject.SetActive(true);
						this.对比提示.对应装备 = this.穿戴人.头盔.GetComponent<EquipBase>();
						this.对比提示.穿戴人 = this.穿戴人;
						this.对比提示.刷新(false, true, false);
						break;
					}
					this.对比提示.gameObject.SetActive(false);
					break;
				case EquipBase.装备类型.武器:
					if (this.穿戴人.武器)
					{
						this.对比提示.gameObject.SetActive(true);
						this.对比提示.对应装备 = this.穿戴人.武器.GetComponent<EquipBase>();
						this.对比提示.穿戴人 = this.穿戴人;
						this.对比提示.刷新(false, true, false);
						break;
					}
					this.对比提示.gameObject.SetActive(false);
					break;
				case EquipBase.装备类型.鞋子:
					if (this.穿戴人.鞋子)
					{
						this.对比提示.gameObject.SetActive(true);
						this.对比提示.对应装备 = this.穿戴人.鞋子.GetComponent<EquipBase>();
						this.对比提示.穿戴人 = this.穿戴人;
						this.对比提示.刷新(false, true, false);
						break;
					}
					this.对比提示.gameObject.SetActive(false);
					break;
				case EquipBase.装备类型.手套:
					if (this.穿戴人.手套)
					{
						this.对比提示.gameObject.SetActive(true);
						this.对比提示.对应装备 = this.穿戴人.手套.GetComponent<EquipBase>();
						this.对比提示.穿戴人 = this.穿戴人;
						this.对比提示.刷新(false, true, false);
						break;
					}
					this.对比提示.gameObject.SetActive(false);
					break;
				case EquipBase.装备类型.副手:
					if (this.穿戴人.副手)
					{
						this.对比提示.gameObject.SetActive(true);
						this.对比提示.对应装备 = this.穿戴人.副手.GetComponent<EquipBase>();
						this.对比提示.穿戴人 = this.穿戴人;
						this.对比提示.刷新(false, true, false);
						break;
					}
					this.对比提示.gameObject.SetActive(false);
					break;
				case EquipBase.装备类型.饰品:
					if (this.穿戴人.饰品)
					{
						this.对比提示.gameObject.SetActive(true);
						this.对比提示.对应装备 = this.穿戴人.饰品.GetComponent<EquipBase>();
						this.对比提示.穿戴人 = this.穿戴人;
						this.对比提示.刷新(false, true, false);
						break;
					}
					this.对比提示.gameObject.SetActive(false);
					break;
				default:
					break;
				}
			}
			else if (this.对比提示)
			{
				this.对比提示.gameObject.SetActive(false);
			}
		}
		else if (this.对比提示)
		{
			this.对比提示.gameObject.SetActive(false);
		}
		// StartCoroutine only works on active objects, so an active panel waits one frame for
		// layout while an inactive one is measured immediately.
		if (this.启用自适应高度)
		{
			if (base.gameObject.activeInHierarchy)
			{
				base.StartCoroutine(this.延迟更新高度());
				return;
			}
			this.计算并应用高度();
			return;
		}
		else
		{
			this.恢复固定提示框高度();
		}
	}

	/// <summary>
	/// Joins non-empty sections in fixed order, each after a grey rule when text already precedes
	/// it: white description, light blue gems, gold weapon affixes, set description, then class
	/// restriction. Lock markers are replaced in the description and affixes only. Unless this is a
	/// comparison panel, a small green footer follows: the quick-forge hint for slot tooltips,
	/// otherwise the random-icon explanation, each only when its term translates to something other
	/// than its key.
	/// </summary>
	private string 构建格式化文本(bool 是否装备槽提示, bool 是对比提示框 = false)
	{
		string text = "";
		string text2 = (this.对应装备.完整描述 != null) ? this.对应装备.完整描述.Trim(new char[]
		{
			'\n',
			'\r'
		}) : "";
		text2 = 装备提示框.替换固有属性标记(text2);
		if (!string.IsNullOrEmpty(text2))
		{
			text = text + "<color=#FFFFFF>" + text2 + "</color>";
		}
		string text3 = (this.对应装备.宝石描述表 != null) ? this.对应装备.宝石描述表.Trim(new char[]
		{
			'\n',
			'\r'
		}) : "";
		if (!string.IsNullOrEmpty(text3))
		{
			if (!string.IsNullOrEmpty(text))
			{
				text += "\n<color=#808080>━━━━━━━━━━━━━━</color>\n";
			}
			text = text + "<color=#87CEFA>" + text3 + "</color>";
		}
		string text4 = (this.对应装备.武器词条表 != null) ? this.对应装备.武器词条表.Trim(new char[]
		{
			'\n',
			'\r'
		}) : "";
		if (!string.IsNullOrEmpty(text4))
		{
			text4 = 装备提示框.替换固有属性标记(text4);
		}
		if (!string.IsNullOrEmpty(text4))
		{
			if (!string.IsNullOrEmpty(text))
			{
				text += "\n<color=#808080>━━━━━━━━━━━━━━</color>\n";
			}
			text = text + "<color=#FFD700>" + text4 + "</color>";
		}
		if (this.对应装备.套装 != EquipBase.装备套装.无套装)
		{
			string text5 = "";
			// Set text comes from the wearer's set layer, else from the first child of the scene's
			// 层级 player layer, else from the drop display fallback.
			套装层 套装层 = null;
			if (this.穿戴人 != null)
			{
				套装层 = this.确保可用套装层(this.穿戴人);
			}
			else
			{
				层级 component = GameObject.Find("层级")?.GetComponent<层级>();
				character characterInstance = (component != null && component.玩家层 != null && component.玩家层.childCount > 0) ? component.玩家层.GetChild(0).GetComponent<character>() : null;
				套装层 = this.确保可用套装层(characterInstance);
			}
			if (套装层 == null)
			{
				套装层 = 掉落展示项信息.获取掉落提示用套装层();
			}
			if (套装层 != null)
			{
				text5 = 套装层.获取完整描述(this.对应装备.套装);
			}
			text5 = ((text5 != null) ? text5.Trim(new char[]
			{
				'\n',
				'\r'
			}) : "");
			if (!string.IsNullOrEmpty(text5))
			{
				if (!string.IsNullOrEmpty(text))
				{
					text += "\n<color=#808080>━━━━━━━━━━━━</color>\n";
				}
				text += text5;
			}
		}
		if (!string.IsNullOrEmpty(this.对应装备.职业限制))
		{
			// Unlike the other sections, this rule is added without checking whether text precedes
			// it.
			text += "\n<color=#808080>━━━━━━━━━━━━</color>\n";
			text += this.对应装备.职业限制.Trim(new char[]
			{
				'\n',
				'\r'
			});
		}
		if (是否装备槽提示 && !是对比提示框)
		{
			string text6 = this.本地化("快速锻造提示");
			if (!string.IsNullOrEmpty(text6) && text6 != "快速锻造提示")
			{
				text = text + "\n<i><size=7><color=#88CC88>" + text6 + "</color></size></i>";
			}
		}
		else if (!是对比提示框)
		{
			string text7 = this.本地化("随机图标解释");
			if (!string.IsNullOrEmpty(text7) && text7 != "随机图标解释")
			{
				string constText = (装备提示框._锁SpriteAsset != null) ? "<sprite name=\"lock\">" : "";
				text = text + "\n<i><size=7><color=#88CC88>" + constText + " " + text7 + "</color></size></i>";
			}
		}
		return text.Trim(new char[]
		{
			'\n',
			'\r'
		});
	}

	/// <summary>
	/// Returns the character's set layer, instantiating GamePlay.Instance.套装层 as its child and
	/// linking both ways when it has none; a layer without an owner is given this character. Null
	/// for a null character.
	/// </summary>
	private 套装层 确保可用套装层(character 角色)
	{
		if (角色 == null)
		{
			return null;
		}
		if (角色.套装层 == null && GamePlay.Instance != null && GamePlay.Instance.套装层 != null)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(GamePlay.Instance.套装层, 角色.transform);
			套装层 套装层 = (gameObject != null) ? gameObject.GetComponent<套装层>() : null;
			if (套装层 != null)
			{
				套装层.主人 = 角色;
				角色.套装层 = 套装层;
			}
		}
		if (角色.套装层 != null && 角色.套装层.主人 == null)
		{
			角色.套装层.主人 = 角色;
		}
		return 角色.套装层;
	}

	/// <summary>
	/// Builds the key from the enum member name: weapons use "武器_" plus their weapon kind,
	/// everything else "装备_" plus its type.
	/// </summary>
	public string 获取装备类型()
	{
		if (this.对应装备.类型 == EquipBase.装备类型.武器)
		{
			return this.本地化("武器_" + this.对应装备.武器.ToString());
		}
		return this.本地化("装备_" + this.对应装备.类型.ToString());
	}

	/// <summary>
	/// Maps quality 1 to 7 to a colour and localised label; any other value gets the white 品质_垃圾
	/// label. Also writes the coloured name into 装备名.
	/// </summary>
	public string 获取品质()
	{
		string text = this.本地化装备显示名();
		switch (this.对应装备.品质)
		{
		case 1:
			this.装备名.text = "<color=#FFFFFF>" + text + "</color>";
			return " <color=#FFFFFF>" + this.本地化("品质_普通") + "</color> ";
		case 2:
			this.装备名.text = "<color=#ADF354>" + text + "</color>";
			return " <color=#ADF354>" + this.本地化("品质_优质") + "</color> ";
		case 3:
			this.装备名.text = "<color=#A0E2FF>" + text + "</color>";
			return " <color=#A0E2FF>" + this.本地化("品质_稀有") + "</color> ";
		case 4:
			this.装备名.text = "<color=#EEC9F9>" + text + "</color>";
			return " <color=#EEC9F9>" + this.本地化("品质_超凡") + "</color> ";
		case 5:
			this.装备名.text = "<color=#F5C24D>" + text + "</color>";
			return " <color=#F5C24D>" + this.本地化("品质_史诗") + "</color> ";
		case 6:
			this.装备名.text = "<color=#FF6266>" + text + "</color>";
			return " <color=#FF6266>" + this.本地化("品质_传说") + "</color> ";
		case 7:
			this.装备名.text = "<color=#FF00CF>" + text + "</color>";
			return " <color=#FF00CF>" + this.本地化("品质_神器") + "</color> ";
		default:
			this.装备名.text = "<color=#FFFFFF>" + text + "</color>";
			return " <color=#FFFFFF>" + this.本地化("品质_垃圾") + "</color> ";
		}
	}

	/// <summary>
	/// Waits one frame so text and layout settle, then re-reads the flag in case it changed
	/// meanwhile.
	/// </summary>
	private IEnumerator 延迟更新高度()
	{
		yield return null;
		if (this.启用自适应高度)
		{
			this.计算并应用高度();
		}
		else
		{
			this.恢复固定提示框高度();
		}
		yield break;
	}

	/// <summary>
	/// Polls each frame until the object is active in the hierarchy, then waits one more frame
	/// before measuring.
	/// </summary>
	private IEnumerator 等待激活后更新高度()
	{
		while (!base.gameObject.activeInHierarchy)
		{
			yield return null;
		}
		yield return null;
		if (this.启用自适应高度)
		{
			this.计算并应用高度();
		}
		else
		{
			this.恢复固定提示框高度();
		}
		yield break;
	}

	/// <summary>
	/// Resizes only when the text or line count changed since the last pass, or the cache was
	/// reset. Height is an offset taken from the description's anchored y and half its height, plus
	/// its preferred height, plus 15 padding, clamped to the base and maximum heights. Example:
	/// anchored y -40 and height 60 give offset 10; a preferred height of 300 gives 325, inside 200
	/// to 600.
	/// </summary>
	private void 实时更新高度()
	{
		if (this.描述1 == null)
		{
			return;
		}
		// Forces a mesh rebuild so lineCount and preferredHeight reflect the current text.
		this.描述1.ForceMeshUpdate(false, false);
		string text = this.描述1.text;
		int num = (this.描述1.textInfo != null) ? this.描述1.textInfo.lineCount : 1;
		if (text == this.上次文本内容 && num == this.上次行数 && this.上次提示框高度 > 0f)
		{
			return;
		}
		float num2 = -(this.描述1.rectTransform.anchoredPosition.y + this.描述1.rectTransform.sizeDelta.y * 0.5f);
		float preferredHeight = this.描述1.preferredHeight;
		float num3 = 15f;
		float num4 = num2 + preferredHeight + num3;
		num4 = Mathf.Clamp(num4, this.基础提示框高度, this.提示框最大高度);
		this.应用高度变化(num4);
		this.上次文本内容 = text;
		this.上次行数 = num;
		this.上次提示框高度 = num4;
	}

	/// <summary>
	/// Entry point for outside text changes; an inactive object is measured now because a coroutine
	/// cannot start on it.
	/// </summary>
	public void 更新自适应高度()
	{
		if (!this.启用自适应高度 || this.描述1 == null)
		{
			return;
		}
		if (!base.gameObject.activeInHierarchy)
		{
			this.计算并应用高度();
			return;
		}
		base.StartCoroutine(this.延迟计算高度());
	}

	private IEnumerator 延迟计算高度()
	{
		yield return null;
		if (this.启用自适应高度)
		{
			this.计算并应用高度();
		}
		else
		{
			this.恢复固定提示框高度();
		}
		yield break;
	}

	/// <summary>
	/// Same measuring and caching as 实时更新高度, run once from 刷新 and from the delayed coroutines.
	/// </summary>
	private void 计算并应用高度()
	{
		if (this.描述1 == null)
		{
			return;
		}
		this.描述1.ForceMeshUpdate(false, false);
		string text = this.描述1.text;
		int num = (this.描述1.textInfo != null) ? this.描述1.textInfo.lineCount : 1;
		if (text == this.上次文本内容 && num == this.上次行数 && this.上次提示框高度 > 0f)
		{
			return;
		}
		float num2 = -(this.描述1.rectTransform.anchoredPosition.y + this.描述1.rectTransform.sizeDelta.y * 0.5f);
		float preferredHeight = this.描述1.preferredHeight;
		float num3 = 15f;
		float num4 = num2 + preferredHeight + num3;
		num4 = Mathf.Clamp(num4, this.基础提示框高度, this.提示框最大高度);
		this.应用高度变化(num4);
		this.上次文本内容 = text;
		this.上次行数 = num;
		this.上次提示框高度 = num4;
	}

	/// <summary>
	/// Linear estimate, base plus lines times increment, clamped. Example: 200 + 5 * 20 = 300.
	/// </summary>
	private float 计算提示框高度(int 行数)
	{
		return Mathf.Clamp(this.基础提示框高度 + (float)行数 * this.每行高度增量, this.基础提示框高度, this.提示框最大高度);
	}

	/// <summary>
	/// Skips changes under 0.1 and forces a canvas update so the new size is laid out at once.
	/// </summary>
	private void 应用高度变化(float 新提示框高度)
	{
		RectTransform component = base.GetComponent<RectTransform>();
		if (component == null)
		{
			return;
		}
		if (Mathf.Abs(component.sizeDelta.y - 新提示框高度) < 0.1f)
		{
			return;
		}
		Vector2 anchoredPosition = component.sizeDelta;
		component.sizeDelta = new Vector2(anchoredPosition.x, 新提示框高度);
		Canvas.ForceUpdateCanvases();
	}

	// 可调节参数 - 可在Inspector中修改
	[Header("自适应高度设置")]
	public bool 启用自适应高度 = true;
	
	/// <summary>
	/// Inspector values in canvas units; 基础提示框高度 is overwritten by the captured design height once
	/// 缓存固定提示框高度 runs.
	/// </summary>
	[Header("高度计算设置")]
	public float 基础提示框高度 = 200f;
	public float 每行高度增量 = 20f;
	public float 文本框y边距 = 10f;
	public float 提示框最大高度 = 600f;
	public float 文本框最小高度 = 60f;

	// 内部变量
	private string 上次文本内容 = "";
	/// <summary>
	/// Together with 上次文本内容 and 上次提示框高度, forms the key for skipping unchanged height passes.
	/// </summary>
	private int 上次行数;
	private float 上次提示框高度 = -1f;
	/// <summary>
	/// Stays -1 until the design height is captured.
	/// </summary>
	private float 固定提示框高度 = -1f;
	private 跟随鼠标移动 跟随鼠标组件缓存;
	public character 穿戴人;
	public EquipBase 对应装备;
	public TextMeshProUGUI 装备名;
	public TextMeshProUGUI 基本属性;
	public TextMeshProUGUI 价值文本;
	public TextMeshProUGUI 等级文本;
	public TMP_Text 描述1;
	/// <summary>
	/// Second instance used as the comparison panel; it is refreshed with 是否仓库 false, so it never
	/// opens a further comparison.
	/// </summary>
	public 装备提示框 对比提示;
	public 大角色属性框 大角色框;
	private const float 屏幕边距 = 10f;

	/// <summary>
	/// Shared by all instances; the flag records that creation was attempted, not that it
	/// succeeded.
	/// </summary>
	private static TMP_SpriteAsset _锁SpriteAsset;
	private static bool _锁SpriteAsset已初始化;
	private const float 锁图标尺寸 = 18f;
}
