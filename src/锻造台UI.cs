/*
 * Runs a Unity panel that holds one placed EquipBase and several material slots under 锻造材料容器. 开始锻造
 * walks the slots and switches on each material's 锻造类型 to add, remove, replace, lock or reroll 词条
 * on that equipment, collecting localized lines in 报告 for a timed report. Candidate pools come
 * from 获取实际锻造材料词条池, which chooses between a global 锻造词条池配置 asset, per-material lists and the
 * drop-rate config, then removes banned names and 词条 the equipment cannot take. An external
 * 自动锻造执行器 works through 开始自动锻造上下文, the 自动锻造应用/提交 methods and 结束自动锻造上下文, while 自动锻造静默模式 suppresses
 * the report and lets Update re-place the locked equipment. Update and OnEnable also recolor two
 * level-gated entry buttons and reset the panel once each time the placed equipment disappears.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class 锻造台UI : MonoBehaviour
{
	/// <summary>
	/// Plays the button sound and hides the designation list without touching any material's
	/// designation state.
	/// </summary>
	public void click_关闭选词条()
	{
		声音.Instance.播放UI按钮();
		this.指定词条UI.SetActive(false);
	}

	/// <summary>
	/// Gated by 自动锻造已解锁; when locked, only a tooltip formatted with the literal argument is shown.
	/// Otherwise 获取自动锻造器 finds or adds the executor component on first use and opens its panel.
	/// </summary>
	public void click_打开自动锻造()
	{
		if (!this.自动锻造已解锁())
		{
			this.显示小提示(this.本地化格式("献祭装备_解锁等级不足", new object[] { 100 }));
			return;
		}
		this.获取自动锻造器().打开自动锻造面板();
	}

	/// <summary>
	/// The unlock check runs before the button sound, so a locked click is silent apart from the
	/// tooltip. The panel receives its 锻造台 back-reference before 打开面板 so that it can read 置入装备
	/// while opening.
	/// </summary>
	public void click_打开献祭装备()
	{
		if (!this.献祭装备已解锁())
		{
			this.显示小提示(this.本地化格式("献祭装备_解锁等级不足", new object[] { 献祭装备解锁冒险等级 }));
			return;
		}
		声音.Instance.播放UI按钮();
		献祭装备面板UI 面板 = this.获取献祭装备面板();
		if (面板 == null)
		{
			this.显示小提示(this.本地化("献祭装备_面板缺失"));
			return;
		}
		面板.锻造台 = this;
		面板.打开面板();
	}

	/// <summary>
	/// Caches the first 献祭装备面板UI found under this object, including inactive children. When none
	/// exists the field stays null and the search repeats on every call.
	/// </summary>
	public 献祭装备面板UI 获取献祭装备面板()
	{
		if (this.献祭装备面板 != null)
		{
			return this.献祭装备面板;
		}
		this.献祭装备面板 = base.GetComponentInChildren<献祭装备面板UI>(true);
		return this.献祭装备面板;
	}

	/// <summary>
	/// Returns the I2 lookup result unchanged, with no fallback to the key; compare 本地化格式, which
	/// substitutes the key when the lookup is empty.
	/// </summary>
	public string 本地化(string key)
	{
		return LocalizationManager.GetTranslation(key, true, 0, true, false, null, null, true);
	}

	/// <summary>
	/// A null or empty translation falls back to the key itself, so string.Format still runs on
	/// something. For example, a template "Needs level {0}" with args {500} gives "Needs level
	/// 500". A template naming an index beyond args makes string.Format throw.
	/// </summary>
	private string 本地化格式(string key, params object[] args)
	{
		string format = LocalizationManager.GetTranslation(key, true, 0, true, false, null, null, true);
		if (string.IsNullOrEmpty(format))
		{
			format = key;
		}
		return string.Format(format, args);
	}

	/// <summary>
	/// Full reset of the bench. It stops auto forging first (which also ends the auto context and
	/// restores the equipment lock flag), then clears placement, materials, sockets, report, locked
	/// 词条 and the mirror template. Unlike OnDisable it leaves 由属性面板装备槽进入 untouched. Update calls
	/// this once whenever the placed equipment becomes null or destroyed.
	/// </summary>
	public void 刷新锻造台()
	{
		this.停止自动锻造();
		this.关闭升级宝石面板();
		this.置入装备图标.SetActive(false);
		this.删掉置入图标.SetActive(false);
		this.置入装备背景.SetActive(false);
		this.置入装备 = null;
		this.清空材料();
		this.刷新开孔();
		this.清除报告();
		this.锻造锁定词条.Clear();
		this.镜像模板词条名称.Clear();
	}

	/// <summary>
	/// A null argument is ignored. 置入装备 is assigned before 放入新装备 so that the socket refresh and the
	/// sacrifice panel sync both see the new equipment. The background tint comes from the
	/// equipment's 品质 via 锻造提示工具.
	/// </summary>
	public void 置入指定装备(EquipBase 装备)
	{
		if (装备 == null)
		{
			return;
		}
		this.置入装备图标.SetActive(true);
		this.置入装备 = 装备;
		Image component = this.置入装备图标.GetComponent<Image>();
		if (component != null)
		{
			component.sprite = 装备.图标;
		}
		this.置入装备背景.SetActive(true);
		Image component2 = this.置入装备背景.GetComponent<Image>();
		if (component2 != null)
		{
			component2.color = 锻造提示工具.获取品质背景颜色(装备.品质);
		}
		this.删掉置入图标.SetActive(true);
		this.放入新装备();
	}

	/// <summary>
	/// Clearing 已刷新空状态 lets the next Update without equipment run 刷新锻造台 again. Both button
	/// refreshes are forced because the cached level may be stale from before the panel was
	/// disabled. A sacrifice panel left open is closed.
	/// </summary>
	private void OnEnable()
	{
		this.已刷新空状态 = false;
		this.刷新自动锻造按钮状态(true);
		this.刷新献祭装备按钮状态(true);
		献祭装备面板UI 献祭装备 = this.获取献祭装备面板();
		if (献祭装备 != null && 献祭装备.gameObject.activeSelf)
		{
			献祭装备.关闭面板();
		}
	}

	/// <summary>
	/// Runs each frame. Placed equipment counts as present only while its GameObject is alive
	/// (Unity's == null is true after Destroy). With none present, silent auto mode first tries to
	/// re-place the locked equipment; otherwise the reset runs once, and 已刷新空状态 stops it repeating
	/// every frame until equipment appears again.
	/// </summary>
	private void Update()
	{
		this.刷新自动锻造按钮状态(false);
		this.刷新献祭装备按钮状态(false);
		if (this.置入装备 != null && !(this.置入装备.gameObject == null))
		{
			this.已刷新空状态 = false;
			return;
		}
		if (this.自动锻造静默模式 && this.尝试恢复自动锻造置入装备())
		{
			return;
		}
		if (this.已刷新空状态)
		{
			return;
		}
		this.刷新锻造台();
		this.已刷新空状态 = true;
	}

	/// <summary>
	/// Unity's Destroy is deferred to the end of the frame, so destroying children while
	/// enumerating the container does not disturb the iteration.
	/// </summary>
	public void 清除报告()
	{
		if (this.报告容器.childCount == 0)
		{
			return;
		}
		foreach (object obj in this.报告容器)
		{
			Transform transform = (Transform)obj;
			UnityEngine.Object.Destroy(transform.gameObject);
		}
	}

	/// <summary>
	/// Each 镶嵌项 is marked dirty before 刷新镶嵌 so it redraws even if it caches its state. The gem
	/// upgrade panel is refreshed only while it is active.
	/// </summary>
	public void 刷新开孔()
	{
		foreach (object obj in this.挖孔容器)
		{
			Transform transform = (Transform)obj;
			镶嵌项 镶嵌项 = transform.GetComponent<镶嵌项>();
			if (镶嵌项 != null)
			{
				镶嵌项.标记需要刷新();
				镶嵌项.刷新镶嵌();
			}
		}
		升级宝石面板UI 升级宝石面板 = this.获取升级宝石面板();
		if (升级宝石面板 != null && 升级宝石面板.gameObject.activeSelf)
		{
			升级宝石面板.刷新当前显示();
		}
	}

	/// <summary>
	/// Called after 置入装备 changes. Clearing material designation state drops 词条 picks made against
	/// the previous equipment, and resetting 已刷新空状态 re-arms the once-per-empty reset in Update. The
	/// sacrifice panel syncs only if it is active in the hierarchy.
	/// </summary>
	public void 放入新装备()
	{
		this.关闭升级宝石面板();
		this.刷新开孔();
		this.清除报告();
		this.清理材料指定状态();
		this.已刷新空状态 = false;
		献祭装备面板UI 献祭装备 = this.获取献祭装备面板();
		if (献祭装备 != null && 献祭装备.gameObject.activeInHierarchy)
		{
			献祭装备.同步目标装备();
		}
	}

	/// <summary>
	/// Enters silent mode for the auto forger: any running report coroutine is stopped, the warning
	/// overlay hidden and old report rows destroyed. The equipment's own 锁定装备 flag is saved and
	/// forced true, and 自动锻造记录过锁定状态 marks that 结束自动锻造上下文 has something to restore. A null equipment
	/// records nothing.
	/// </summary>
	public void 开始自动锻造上下文(EquipBase 锁定装备)
	{
		this.自动锻造静默模式 = true;
		this.自动锻造锁定装备 = 锁定装备;
		this.自动锻造报告模式 = false;
		if (this.报告协程 != null)
		{
			base.StopCoroutine(this.报告协程);
			this.报告协程 = null;
		}
		if (this.锻造警告 != null)
		{
			this.锻造警告.SetActive(false);
		}
		this.清除报告();
		this.自动锻造记录过锁定状态 = false;
		if (this.自动锻造锁定装备 != null)
		{
			this.自动锻造前装备锁定状态 = this.自动锻造锁定装备.锁定装备;
			this.自动锻造锁定装备.锁定装备 = true;
			this.自动锻造记录过锁定状态 = true;
		}
	}

	/// <summary>
	/// Restores the saved 锁定装备 flag only if it was recorded and the equipment still exists, then
	/// clears every context field. 停止自动锻造, 关闭UI and OnDisable all call this; a repeated call finds
	/// the record flag false and restores nothing.
	/// </summary>
	public void 结束自动锻造上下文()
	{
		if (this.自动锻造记录过锁定状态 && this.自动锻造锁定装备 != null && this.自动锻造锁定装备.gameObject != null)
		{
			this.自动锻造锁定装备.锁定装备 = this.自动锻造前装备锁定状态;
		}
		this.自动锻造静默模式 = false;
		this.自动锻造记录过锁定状态 = false;
		this.自动锻造锁定装备 = null;
		this.自动锻造报告模式 = false;
	}

	/// <summary>
	/// Re-places the locked equipment's icon, tint and delete button as 置入指定装备 does, but skips
	/// 放入新装备, so materials, designations and the report survive. Returns false outside silent mode
	/// or when the locked equipment is gone, letting Update fall through to its empty-state reset.
	/// </summary>
	private bool 尝试恢复自动锻造置入装备()
	{
		if (!this.自动锻造静默模式)
		{
			return false;
		}
		if (this.自动锻造锁定装备 == null || this.自动锻造锁定装备.gameObject == null)
		{
			return false;
		}
		this.置入装备 = this.自动锻造锁定装备;
		if (this.置入装备图标 != null)
		{
			this.置入装备图标.SetActive(true);
			Image component = this.置入装备图标.GetComponent<Image>();
			if (component != null)
			{
				component.sprite = this.置入装备.图标;
			}
		}
		if (this.置入装备背景 != null)
		{
			this.置入装备背景.SetActive(true);
			Image component2 = this.置入装备背景.GetComponent<Image>();
			if (component2 != null)
			{
				component2.color = 锻造提示工具.获取品质背景颜色(this.置入装备.品质);
			}
		}
		if (this.删掉置入图标 != null)
		{
			this.删掉置入图标.SetActive(true);
		}
		this.已刷新空状态 = false;
		return true;
	}

	/// <summary>
	/// True only when GamePlay exists and 冒险等级 is at least 101; with no GamePlay the feature counts
	/// as locked.
	/// </summary>
	private bool 自动锻造已解锁()
	{
		return GamePlay.Instance != null && GamePlay.Instance.冒险等级 >= 101;
	}

	/// <summary>
	/// Same pattern with a threshold of 500; also used by the hover handler and by click_打开献祭装备.
	/// </summary>
	public bool 献祭装备已解锁()
	{
		return GamePlay.Instance != null && GamePlay.Instance.冒险等级 >= 500;
	}

	/// <summary>
	/// Shows the unlock tooltip only while the feature is still locked; an unlocked button shows
	/// nothing on hover.
	/// </summary>
	public void 鼠标进入献祭装备按钮()
	{
		if (!this.献祭装备已解锁())
		{
			this.显示小提示(this.本地化格式("献祭装备_解锁等级不足", new object[] { 献祭装备解锁冒险等级 }));
		}
	}

	/// <summary>
	/// Hides the shared tooltip unconditionally, whether or not the hover handler showed it.
	/// </summary>
	public void 鼠标离开献祭装备按钮()
	{
		if (层级.Instance != null && 层级.Instance.小提示框 != null)
		{
			层级.Instance.小提示框.SetActive(false);
		}
	}

	/// <summary>
	/// Recolors the auto-forge button only when the level differs from 上次自动锻造解锁状态等级, which starts
	/// at int.MinValue so the first call always proceeds. The level is cached before the button
	/// lookup, so if no button is found the search is not repeated until the level changes or
	/// OnEnable forces it. For example, at level 100 the button is grey; reaching 101 turns it
	/// white on the next frame.
	/// </summary>
	private void 刷新自动锻造按钮状态(bool 强制刷新 = false)
	{
		int 当前冒险等级 = (GamePlay.Instance != null) ? GamePlay.Instance.冒险等级 : 0;
		if (!强制刷新 && 当前冒险等级 == this.上次自动锻造解锁状态等级)
		{
			return;
		}
		this.上次自动锻造解锁状态等级 = 当前冒险等级;
		this.确保自动锻造入口按钮引用();
		if (this.自动锻造入口按钮 == null)
		{
			return;
		}
		bool 已解锁 = 当前冒险等级 >= 自动锻造解锁冒险等级;
		if (this.自动锻造入口按钮背景 != null)
		{
			this.自动锻造入口按钮背景.color = (已解锁 ? 自动锻造按钮启用颜色 : 自动锻造按钮禁用颜色);
		}
		if (this.自动锻造入口按钮文本 != null)
		{
			this.自动锻造入口按钮文本.color = (已解锁 ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1f));
		}
	}

	/// <summary>
	/// Same caching scheme as the auto-forge button, but the button comes from the inspector and no
	/// search is done. It reuses the auto-forge enabled and disabled colors.
	/// </summary>
	private void 刷新献祭装备按钮状态(bool 强制刷新 = false)
	{
		int 当前冒险等级 = (GamePlay.Instance != null) ? GamePlay.Instance.冒险等级 : 0;
		if (!强制刷新 && 当前冒险等级 == this.上次献祭装备解锁状态等级)
		{
			return;
		}
		this.上次献祭装备解锁状态等级 = 当前冒险等级;
		if (this.献祭装备入口按钮 == null)
		{
			return;
		}
		bool 已解锁 = 当前冒险等级 >= 献祭装备解锁冒险等级;
		if (this.献祭装备入口按钮背景 != null)
		{
			this.献祭装备入口按钮背景.color = (已解锁 ? 自动锻造按钮启用颜色 : 自动锻造按钮禁用颜色);
		}
		if (this.献祭装备入口按钮文本 != null)
		{
			this.献祭装备入口按钮文本.color = (已解锁 ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1f));
		}
	}

	/// <summary>
	/// Finds the entry button lazily among all child Buttons, inactive ones included. A button
	/// matches if its name contains the literal, or its first TMP text contains the literal or the
	/// localized label; the first match wins. Both comparisons are ordinal and case-insensitive.
	/// </summary>
	private void 确保自动锻造入口按钮引用()
	{
		if (this.自动锻造入口按钮 != null)
		{
			return;
		}
		string 目标文本 = this.本地化("锻造_自动锻造");
		foreach (Button 按钮 in base.GetComponentsInChildren<Button>(true))
		{
			if (!(按钮 == null))
			{
				string 按钮名 = 按钮.name ?? string.Empty;
				if (按钮名.IndexOf("自动锻造", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					this.记录自动锻造入口按钮(按钮);
					return;
				}
				TextMeshProUGUI 文本 = 按钮.GetComponentInChildren<TextMeshProUGUI>(true);
				if (文本 != null)
				{
					string 按钮文本 = 文本.text ?? string.Empty;
					if (按钮文本.IndexOf("自动锻造", StringComparison.OrdinalIgnoreCase) >= 0 || (!string.IsNullOrEmpty(目标文本) && 按钮文本.IndexOf(目标文本, StringComparison.OrdinalIgnoreCase) >= 0))
					{
						this.记录自动锻造入口按钮(按钮);
						return;
					}
				}
			}
		}
	}

	/// <summary>
	/// The background is the button's targetGraphic cast to Image, so it becomes null when that
	/// graphic is not an Image; the refresh method then skips background tinting.
	/// </summary>
	private void 记录自动锻造入口按钮(Button 按钮)
	{
		this.自动锻造入口按钮 = 按钮;
		this.自动锻造入口按钮背景 = (按钮.targetGraphic as Image);
		this.自动锻造入口按钮文本 = 按钮.GetComponentInChildren<TextMeshProUGUI>(true);
	}

	/// <summary>
	/// Tears the bench down before hiding it. 由属性面板装备槽进入 is read before SetActive(false) because
	/// OnDisable runs inside that call and clears the flag. 已刷新空状态 is reset afterwards so the next
	/// enable starts clean.
	/// </summary>
	public void 关闭UI()
	{
		声音.Instance.播放UI按钮();
		this.停止自动锻造();
		this.结束自动锻造上下文();
		this.关闭升级宝石面板();
		this.置入装备 = null;
		this.清空材料();
		this.刷新开孔();
		this.清除报告();
		bool 需要重开属性面板 = this.由属性面板装备槽进入;
		base.gameObject.SetActive(false);
		this.已刷新空状态 = false;
		if (需要重开属性面板)
		{
			this.关闭后重开角色属性面板();
		}
	}

	/// <summary>
	/// Reopens the character attribute frame only when 层级, the frame and its 对应角色 all exist; the
	/// frame is refreshed before Q弹UI animates it.
	/// </summary>
	private void 关闭后重开角色属性面板()
	{
		if (层级.Instance == null || 层级.Instance.单独角色属性框 == null)
		{
			return;
		}
		大角色属性框 属性框 = 层级.Instance.单独角色属性框;
		if (属性框.对应角色 == null)
		{
			return;
		}
		属性框.gameObject.SetActive(true);
		属性框.刷新();
		if (GamePlay.Instance != null)
		{
			GamePlay.Instance.Q弹UI(属性框.transform);
		}
	}

	/// <summary>
	/// Accepts 指定词条容器 only if it carries a vertical, horizontal or grid layout group. Otherwise it
	/// searches 指定词条UI's RectTransforms (inactive included, root excluded) for the first one with
	/// such a group and caches it. If nothing matches, it returns the existing field, which may be
	/// null.
	/// </summary>
	private Transform 获取指定词条列表容器()
	{
		if (this.指定词条容器 != null && (this.指定词条容器.GetComponent<VerticalLayoutGroup>() != null || this.指定词条容器.GetComponent<HorizontalLayoutGroup>() != null || this.指定词条容器.GetComponent<GridLayoutGroup>() != null))
		{
			return this.指定词条容器;
		}
		if (this.指定词条UI == null)
		{
			return this.指定词条容器;
		}
		Transform transform = this.指定词条UI.GetComponentsInChildren<RectTransform>(true).FirstOrDefault((RectTransform t) => t != null && t != this.指定词条UI.transform && (t.GetComponent<VerticalLayoutGroup>() != null || t.GetComponent<HorizontalLayoutGroup>() != null || t.GetComponent<GridLayoutGroup>() != null));
		if (transform != null)
		{
			this.指定词条容器 = transform;
		}
		return this.指定词条容器;
	}

	/// <summary>
	/// Rebuilds the designation list for one material. Old rows are destroyed first. Base-stat
	/// materials get one row per nonzero stat showing its current value and its reroll range; other
	/// materials get one row per 词条 line. Each row's 父材料 is 当前指定来源材料项, which must be set before
	/// this call.
	/// </summary>
	public void 打开指定词条UI(锻造材料base 材料)
	{
		Transform 容器 = this.获取指定词条列表容器();
		if (容器 == null)
		{
			Debug.LogError("[锻造台UI] 指定词条容器为空，无法打开指定词条列表");
			return;
		}
		this.指定词条UI.SetActive(true);
		foreach (object obj in 容器)
		{
			Transform transform = (Transform)obj;
			UnityEngine.Object.Destroy(transform.gameObject);
		}
		this.指定词条容器 = 容器;
		// Integer stats store their range rounded with Mathf.RoundToInt in 随机数值最小值/最大值; float
		// stats keep the raw range in 随机最小浮点/最大浮点. The 随机数值 branch of 开始锻造 later rolls within
		// exactly these fields.
		if (材料.指定基础词条)
		{
			// The row appears if either bound is positive. For example, min 12 and max 20 shows
			// the localized label, then ":12~20", then a second line with the reroll range.
			if (this.置入装备.最大物理伤害 > 0L || this.置入装备.最小物理伤害 > 0L)
			{
				Transform transform2 = UnityEngine.Object.Instantiate<GameObject>(this.指定词条项, this.指定词条容器).transform;
				transform2.GetChild(0).GetComponent<TextMeshProUGUI>().text = this.本地化("角色面板_物理攻击") + ":" + this.置入装备.最小物理伤害.ToString() + "~" + this.置入装备.最大物理伤害.ToString();
				transform2.GetComponent<选择词条项>().词条类型 = 选择词条项.基础词条类型.物理伤害;
				var 范围 = this.置入装备.获取属性科学范围(EquipBase.属性类型.物理伤害);
				transform2.GetComponent<选择词条项>().随机数值最小值 = Mathf.RoundToInt(范围.最小值);
				transform2.GetComponent<选择词条项>().随机数值最大值 = Mathf.RoundToInt(范围.最大值);
				transform2.GetComponent<选择词条项>().父材料 = this.当前指定来源材料项;
				transform2.GetComponent<选择词条项>().是特殊词条 = false;
				TextMeshProUGUI component = transform2.GetChild(0).GetComponent<TextMeshProUGUI>();
				// The second line is indented after "\n " and formats the range string into the
				// 锻造_重roll范围 template as {0}.
				component.text = component.text + "\n " + this.本地化格式("锻造_重roll范围", new object[]
				{
					transform2.GetComponent<选择词条项>().随机数值最小值.ToString() + "~" + transform2.GetComponent<选择词条项>().随机数值最大值.ToString()
				});
			}
			if (this.置入装备.最大魔法伤害 > 0L || this.置入装备.最小魔法伤害 > 0L)
			{
				Transform transform3 = UnityEngine.Object.Instantiate<GameObject>(this.指定词条项, this.指定词条容器).transform;
				transform3.GetChild(0).GetComponent<TextMeshProUGUI>().text = this.本地化("角色面板_魔法攻击") + ":" + this.置入装备.最小魔法伤害.ToString() + "~" + this.置入装备.最大魔法伤害.ToString();
				transform3.GetComponent<选择词条项>().词条类型 = 选择词条项.基础词条类型.魔法伤害;
				var 范围2 = this.置入装备.获取属性科学范围(EquipBase.属性类型.魔法伤害);
				transform3.GetComponent<选择词条项>().随机数值最小值 = Mathf.RoundToInt(范围2.最小值);
				transform3.GetComponent<选择词条项>().随机数值最大值 = Mathf.RoundToInt(范围2.最大值);
				transform3.GetComponent<选择词条项>().父材料 = this.当前指定来源材料项;
				transform3.GetComponent<选择词条项>().是特殊词条 = false;
				TextMeshProUGUI component2 = transform3.GetChild(0).GetComponent<TextMeshProUGUI>();
				component2.text = component2.text + "\n " + this.本地化格式("锻造_重roll范围", new object[]
				{
					transform3.GetComponent<选择词条项>().随机数值最小值.ToString() + "~" + transform3.GetComponent<选择词条项>().随机数值最大值.ToString()
				});
			}
			if (this.置入装备.防御 > 0L)
			{
				Transform transform4 = UnityEngine.Object.Instantiate<GameObject>(this.指定词条项, this.指定词条容器).transform;
				transform4.GetChild(0).GetComponent<TextMeshProUGUI>().text = this.本地化("角色面板_防御") + ":" + this.置入装备.防御.ToString();
				transform4.GetComponent<选择词条项>().词条类型 = 选择词条项.基础词条类型.防御;
				var 范围3 = this.置入装备.获取属性科学范围(EquipBase.属性类型.防御);
				transform4.GetComponent<选择词条项>().随机数值最小值 = Mathf.RoundToInt(范围3.最小值);
				transform4.GetComponent<选择词条项>().随机数值最大值 = Mathf.RoundToInt(范围3.最大值);
				transform4.GetComponent<选择词条项>().父材料 = this.当前指定来源材料项;
				transform4.GetComponent<选择词条项>().是特殊词条 = false;
				TextMeshProUGUI component3 = transform4.GetChild(0).GetComponent<TextMeshProUGUI>();
				component3.text = component3.text + "\n " + this.本地化格式("锻造_重roll范围", new object[]
				{
					transform4.GetComponent<选择词条项>().随机数值最小值.ToString() + "~" + transform4.GetComponent<选择词条项>().随机数值最大值.ToString()
				});
			}
			// Move speed and its range are printed with two decimals, while the range itself stays
			// a float for the roll.
			if (this.置入装备.移动速度 > 0f)
			{
				Transform transform5 = UnityEngine.Object.Instantiate<GameObject>(this.指定词条项, this.指定词条容器).transform;
				transform5.GetChild(0).GetComponent<TextMeshProUGUI>().text = this.本地化("角色面板_移动速度") + ":" + this.置入装备.移动速度.ToString("F2");
				transform5.GetComponent<选择词条项>().词条类型 = 选择词条项.基础词条类型.移动速度;
				var 范围5 = this.置入装备.获取属性科学范围(EquipBase.属性类型.移动速度);
				transform5.GetComponent<选择词条项>().随机最小浮点 = 范围5.最小值;
				transform5.GetComponent<选择词条项>().随机最大浮点 = 范围5.最大值;
				transform5.GetComponent<选择词条项>().父材料 = this.当前指定来源材料项;
				transform5.GetComponent<选择词条项>().是特殊词条 = false;
				TextMeshProUGUI component35 = transform5.GetChild(0).GetComponent<TextMeshProUGUI>();
				component35.text = component35.text + "\n " + this.本地化格式("锻造_重roll范围", new object[]
				{
					transform5.GetComponent<选择词条项>().随机最小浮点.ToString("F2") + "~" + transform5.GetComponent<选择词条项>().随机最大浮点.ToString("F2")
				});
			}
			// Rate stats are fractions shown as rounded percentages; for example 0.256 becomes
			// Mathf.Round(25.6) = 26, shown as "26%". The range bounds are converted the same way.
			if (this.置入装备.暴击概率 > 0f)
			{
				Transform transform6 = UnityEngine.Object.Instantiate<GameObject>(this.指定词条项, this.指定词条容器).transform;
				transform6.GetChild(0).GetComponent<TextMeshProUGUI>().text = this.本地化("角色面板_暴击率") + ":" + Mathf.Round(this.置入装备.暴击概率 * 100f).ToString() + "%";
				transform6.GetComponent<选择词条项>().词条类型 = 选择词条项.基础词条类型.暴击概率;
				var 范围6 = this.置入装备.获取属性科学范围(EquipBase.属性类型.暴击概率);
				transform6.GetComponent<选择词条项>().随机最小浮点 = 范围6.最小值;
				transform6.GetComponent<选择词条项>().随机最大浮点 = 范围6.最大值;
				transform6.GetComponent<选择词条项>().父材料 = this.当前指定来源材料项;
				transform6.GetComponent<选择词条项>().是特殊词条 = false;
				TextMeshProUGUI component36 = transform6.GetChild(0).GetComponent<TextMeshProUGUI>();
				component36.text = component36.text + "\n " + this.本地化格式("锻造_重roll范围", new object[]
				{
					Mathf.Round(transform6.GetComponent<选择词条项>().随机最小浮点 * 100f).ToString() + "%~" + Mathf.Round(transform6.GetComponent<选择词条项>().随机最大浮点 * 100f).ToString() + "%"
				});
			}
			if (this.置入装备.暴击伤害 > 0f)
			{
				Transform transform7 = UnityEngine.Object.Instantiate<GameObject>(this.指定词条项, this.指定词条容器).transform;
				transform7.GetChild(0).GetComponent<TextMeshProUGUI>().text = this.本地化("角色面板_暴击伤害") + ":" + Mathf.Round(this.置入装备.暴击伤害 * 100f).ToString() + "%";
				transform7.GetComponent<选择词条项>().词条类型 = 选择词条项.基础词条类型.暴击伤害;
				var 范围7 = this.置入装备.获取属性科学范围(EquipBase.属性类型.暴击伤害);
				transform7.GetComponent<选择词条项>().随机最小浮点 = 范围7.最小值;
				transform7.GetComponent<选择词条项>().随机最大浮点 = 范围7.最大值;
				transform7.GetComponent<选择词条项>().父材料 = this.当前指定来源材料项;
				transform7.GetComponent<选择词条项>().是特殊词条 = false;
				TextMeshProUGUI component37 = transform7.GetChild(0).GetComponent<TextMeshProUGUI>();
				component37.text = component37.text + "\n " + this.本地化格式("锻造_重roll范围", new object[]
				{
					Mathf.Round(transform7.GetComponent<选择词条项>().随机最小浮点 * 100f).ToString() + "%~" + Mathf.Round(transform7.GetComponent<选择词条项>().随机最大浮点 * 100f).ToString() + "%"
				});
			}
			if (this.置入装备.神圣掌握 > 0L)
			{
				Transform transform8 = UnityEngine.Object.Instantiate<GameObject>(this.指定词条项, this.指定词条容器).transform;
				// Mastery rows wrap their text in a TMP rich-text color tag; the range line
				// appended below sits outside that tag.
				transform8.GetChild(0).GetComponent<TextMeshProUGUI>().text = "<color=#F6C24E>" + this.本地化("角色面板_神圣掌握") + ":" + this.置入装备.神圣掌握.ToString() + "</color>";
				transform8.GetComponent<选择词条项>().词条类型 = 选择词条项.基础词条类型.神圣掌握;
				var 范围4 = this.置入装备.获取属性科学范围(EquipBase.属性类型.神圣掌握);
				transform8.GetComponent<选择词条项>().随机数值最小值 = Mathf.RoundToInt(范围4.最小值);
				transform8.GetComponent<选择词条项>().随机数值最大值 = Mathf.RoundToInt(范围4.最大值);
				transform8.GetComponent<选择词条项>().父材料 = this.当前指定来源材料项;
				transform8.GetComponent<选择词条项>().是特殊词条 = false;
				TextMeshProUGUI component38 = transform8.GetChild(0).GetComponent<TextMeshProUGUI>();
				component38.text = component38.text + "\n " + this.本地化格式("锻造_重roll范围", new object[]
				{
					transform8.GetComponent<选择词条项>().随机数值最小值.ToString() + "~" + transform8.GetComponent<选择词条项>().随机数值最大值.ToString()
				});
			}
			if (this.置入装备.黑暗掌握 > 0L)
			{
				Transform transform9 = UnityEngine.Object.Instantiate<GameObject>(this.指定词条项, this.指定词条容器).transform;
				transform9.GetChild(0).GetComponent<TextMeshProUGUI>().text = " <color=#EFC9FA>" + this.本地化("角色面板_黑暗掌握") + ":" + this.置入装备.黑暗掌握.ToString() + "</color>";
				transform9.GetComponent<选择词条项>().词条类型 = 选择词条项.基础词条类型.黑暗掌握;
				var 范围9 = this.置入装备.获取属性科学范围(EquipBase.属性类型.黑暗掌握);
				transform9.GetComponent<选择词条项>().随机数值最小值 = Mathf.RoundToInt(范围9.最小值);
				transform9.GetComponent<选择词条项>().随机数值最大值 = Mathf.RoundToInt(范围9.最大值);
				transform9.GetComponent<选择词条项>().父材料 = this.当前指定来源材料项;
				transform9.GetComponent<选择词条项>().是特殊词条 = false;
				TextMeshProUGUI component39 = transform9.GetChild(0).GetComponent<TextMeshProUGUI>();
				component39.text = component39.text + "\n " + this.本地化格式("锻造_重roll范围", new object[]
				{
					transform9.GetComponent<选择词条项>().随机数值最小值.ToString() + "~" + transform9.GetComponent<选择词条项>().随机数值最大值.ToString()
				});
			}
			if (this.置入装备.火焰掌握 > 0L)
			{
				Transform transform10 = UnityEngine.Object.Instantiate<GameObject>(this.指定词条项, this.指定词条容器).transform;
				transform10.GetChild(0).GetComponent<TextMeshProUGUI>().text = " <color=#FF6266>" + this.本地化("角色面板_火焰掌握") + ":" + this.置入装备.火焰掌握.ToString() + "</color>";
				transform10.GetComponent<选择词条项>().词条类型 = 选择词条项.基础词条类型.火焰掌握;
				var 范围10 = this.置入装备.获取属性科学范围(EquipBase.属性类型.火焰掌握);
				transform10.GetComponent<选择词条项>().随机数值最小值 = Mathf.RoundToInt(范围10.最小值);
				transform10.GetComponent<选择词条项>().随机数值最大值 = Mathf.RoundToInt(范围10.最大值);
				transform10.GetComponent<选择词条项>().父材料 = this.当前指定来源材料项;
				transform10.GetComponent<选择词条项>().是特殊词条 = false;
				TextMeshProUGUI component40 = transform10.GetChild(0).GetComponent<TextMeshProUGUI>();
				component40.text = component40.text + "\n " + this.本地化格式("锻造_重roll范围", new object[]
				{
					transform10.GetComponent<选择词条项>().随机数值最小值.ToString() + "~" + transform10.GetComponent<选择词条项>().随机数值最大值.ToString()
				});
			}
			if (this.置入装备.冰霜掌握 > 0L)
			{
				Transform transform11 = UnityEngine.Object.Instantiate<GameObject>(this.指定词条项, this.指定词条容器).transform;
				transform11.GetChild(0).GetComponent<TextMeshProUGUI>().text = " <color=#A0E2FF>" + this.本地化("角色面板_冰霜掌握") + ":" + this.置入装备.冰霜掌握.ToString() + "</color>";
				transform11.GetComponent<选择词条项>().词条类型 = 选择词条项.基础词条类型.冰霜掌握;
				var 范围11 = this.置入装备.获取属性科学范围(EquipBase.属性类型.冰霜掌握);
				transform11.GetComponent<选择词条项>().随机数值最小值 = Mathf.RoundToInt(范围11.最小值);
				transform11.GetComponent<选择词条项>().随机数值最大值 = Mathf.RoundToInt(范围11.最大值);
				transform11.GetComponent<选择词条项>().父材料 = this.当前指定来源材料项;
				transform11.GetComponent<选择词条项>().是特殊词条 = false;
				TextMeshProUGUI component41 = transform11.GetChild(0).GetComponent<TextMeshProUGUI>();
				component41.text = component41.text + "\n " + this.本地化格式("锻造_重roll范围", new object[]
				{
					transform11.GetComponent<选择词条项>().随机数值最小值.ToString() + "~" + transform11.GetComponent<选择词条项>().随机数值最大值.ToString()
				});
			}
			if (this.置入装备.雷电掌握 > 0L)
			{
				Transform transform12 = UnityEngine.Object.Instantiate<GameObject>(this.指定词条项, this.指定词条容器).transform;
				transform12.GetChild(0).GetComponent<TextMeshProUGUI>().text = " <color=#F6C24E>" + this.本地化("角色面板_雷电掌握") + ":" + this.置入装备.雷电掌握.ToString() + "</color>";
				transform12.GetComponent<选择词条项>().词条类型 = 选择词条项.基础词条类型.雷电掌握;
				var 范围12 = this.置入装备.获取属性科学范围(EquipBase.属性类型.雷电掌握);
				transform12.GetComponent<选择词条项>().随机数值最小值 = Mathf.RoundToInt(范围12.最小值);
				transform12.GetComponent<选择词条项>().随机数值最大值 = Mathf.RoundToInt(范围12.最大值);
				transform12.GetComponent<选择词条项>().父材料 = this.当前指定来源材料项;
				transform12.GetComponent<选择词条项>().是特殊词条 = false;
				TextMeshProUGUI component42 = transform12.GetChild(0).GetComponent<TextMeshProUGUI>();
				component42.text = component42.text + "\n " + this.本地化格式("锻造_重roll范围", new object[]
				{
					transform12.GetComponent<选择词条项>().随机数值最小值.ToString() + "~" + transform12.GetComponent<选择词条项>().随机数值最大值.ToString()
				});
			}
			if (this.置入装备.宠物掌握 > 0L)
			{
				Transform transform13 = UnityEngine.Object.Instantiate<GameObject>(this.指定词条项, this.指定词条容器).transform;
				transform13.GetChild(0).GetComponent<TextMeshProUGUI>().text = " <color=#FF00CF>" + this.本地化("角色面板_宠物掌握") + ":" + this.置入装备.宠物掌握.ToString() + "</color>";
				transform13.GetComponent<选择词条项>().词条类型 = 选择词条项.基础词条类型.宠物掌握;
				var 范围13 = this.置入装备.获取属性科学范围(EquipBase.属性类型.宠物掌握);
				transform13.GetComponent<选择词条项>().随机数值最小值 = Mathf.RoundToInt(范围13.最小值);
				transform13.GetComponent<选择词条项>().随机数值最大值 = Mathf.RoundToInt(范围13.最大值);
				transform13.GetComponent<选择词条项>().父材料 = this.当前指定来源材料项;
				transform13.GetComponent<选择词条项>().是特殊词条 = false;
				TextMeshProUGUI component43 = transform13.GetChild(0).GetComponent<TextMeshProUGUI>();
				component43.text = component43.text + "\n " + this.本地化格式("锻造_重roll范围", new object[]
				{
					transform13.GetComponent<选择词条项>().随机数值最小值.ToString() + "~" + transform13.GetComponent<选择词条项>().随机数值最大值.ToString()
				});
			}
			if (this.置入装备.毒掌握 > 0L)
			{
				Transform transform14 = UnityEngine.Object.Instantiate<GameObject>(this.指定词条项, this.指定词条容器).transform;
				transform14.GetChild(0).GetComponent<TextMeshProUGUI>().text = " <color=#ADF354>" + this.本地化("角色面板_毒掌握") + ":" + this.置入装备.毒掌握.ToString() + "</color>";
				transform14.GetComponent<选择词条项>().词条类型 = 选择词条项.基础词条类型.毒掌握;
				var 范围14 = this.置入装备.获取属性科学范围(EquipBase.属性类型.毒掌握);
				transform14.GetComponent<选择词条项>().随机数值最小值 = Mathf.RoundToInt(范围14.最小值);
				transform14.GetComponent<选择词条项>().随机数值最大值 = Mathf.RoundToInt(范围14.最大值);
				transform14.GetComponent<选择词条项>().父材料 = this.当前指定来源材料项;
				transform14.GetComponent<选择词条项>().是特殊词条 = false;
				TextMeshProUGUI component44 = transform14.GetChild(0).GetComponent<TextMeshProUGUI>();
				component44.text = component44.text + "\n " + this.本地化格式("锻造_重roll范围", new object[]
				{
					transform14.GetComponent<选择词条项>().随机数值最小值.ToString() + "~" + transform14.GetComponent<选择词条项>().随机数值最大值.ToString()
				});
			}
			if (this.置入装备.闪避率 > 0f)
			{
				Transform transform15 = UnityEngine.Object.Instantiate<GameObject>(this.指定词条项, this.指定词条容器).transform;
				transform15.GetChild(0).GetComponent<TextMeshProUGUI>().text = this.本地化("角色面板_闪避率") + ":" + Mathf.Round(this.置入装备.闪避率 * 100f).ToString() + "%";
				transform15.GetComponent<选择词条项>().词条类型 = 选择词条项.基础词条类型.闪避率;
				var 范围15 = this.置入装备.获取属性科学范围(EquipBase.属性类型.闪避率);
				transform15.GetComponent<选择词条项>().随机最小浮点 = 范围15.最小值;
				transform15.GetComponent<选择词条项>().随机最大浮点 = 范围15.最大值;
				transform15.GetComponent<选择词条项>().父材料 = this.当前指定来源材料项;
				transform15.GetComponent<选择词条项>().是特殊词条 = false;
				TextMeshProUGUI component45 = transform15.GetChild(0).GetComponent<TextMeshProUGUI>();
				component45.text = component45.text + "\n " + this.本地化格式("锻造_重roll范围", new object[]
				{
					Mathf.Round(transform15.GetComponent<选择词条项>().随机最小浮点 * 100f).ToString() + "%~" + Mathf.Round(transform15.GetComponent<选择词条项>().随机最大浮点 * 100f).ToString() + "%"
				});
			}
			if (this.置入装备.吸血 > 0L)
			{
				Transform transform16 = UnityEngine.Object.Instantiate<GameObject>(this.指定词条项, this.指定词条容器).transform;
				transform16.GetChild(0).GetComponent<TextMeshProUGUI>().text = " <color=#FF6266>" + this.本地化("角色面板_吸血") + ":" + this.置入装备.吸血.ToString() + "</color>";
				transform16.GetComponent<选择词条项>().词条类型 = 选择词条项.基础词条类型.吸血;
				var 范围16 = this.置入装备.获取属性科学范围(EquipBase.属性类型.吸血);
				transform16.GetComponent<选择词条项>().随机数值最小值 = Mathf.RoundToInt(范围16.最小值);
				transform16.GetComponent<选择词条项>().随机数值最大值 = Mathf.RoundToInt(范围16.最大值);
				transform16.GetComponent<选择词条项>().父材料 = this.当前指定来源材料项;
				transform16.GetComponent<选择词条项>().是特殊词条 = false;
				TextMeshProUGUI component46 = transform16.GetChild(0).GetComponent<TextMeshProUGUI>();
				component46.text = component46.text + "\n " + this.本地化格式("锻造_重roll范围", new object[]
				{
					transform16.GetComponent<选择词条项>().随机数值最小值.ToString() + "~" + transform16.GetComponent<选择词条项>().随机数值最大值.ToString()
				});
			}
			if (this.置入装备.反弹伤害 > 0L)
			{
				Transform transform17 = UnityEngine.Object.Instantiate<GameObject>(this.指定词条项, this.指定词条容器).transform;
				transform17.GetChild(0).GetComponent<TextMeshProUGUI>().text = "<color=#FF6266>" + this.本地化("角色面板_反弹伤害") + ":" + this.置入装备.反弹伤害.ToString() + "</color>";
				transform17.GetComponent<选择词条项>().词条类型 = 选择词条项.基础词条类型.反弹伤害;
				var 范围17 = this.置入装备.获取属性科学范围(EquipBase.属性类型.反弹伤害);
				transform17.GetComponent<选择词条项>().随机数值最小值 = Mathf.RoundToInt(范围17.最小值);
				transform17.GetComponent<选择词条项>().随机数值最大值 = Mathf.RoundToInt(范围17.最大值);
				transform17.GetComponent<选择词条项>().父材料 = this.当前指定来源材料项;
				transform17.GetComponent<选择词条项>().是特殊词条 = false;
				TextMeshProUGUI component47 = transform17.GetChild(0).GetComponent<TextMeshProUGUI>();
				component47.text = component47.text + "\n " + this.本地化格式("锻造_重roll范围", new object[]
				{
					transform17.GetComponent<选择词条项>().随机数值最小值.ToString() + "~" + transform17.GetComponent<选择词条项>().随机数值最大值.ToString()
				});
			}
			if (this.置入装备.hp > 0L)
			{
				Transform transform18 = UnityEngine.Object.Instantiate<GameObject>(this.指定词条项, this.指定词条容器).transform;
				transform18.GetChild(0).GetComponent<TextMeshProUGUI>().text = " " + this.本地化("通用_生命值") + ":" + this.置入装备.hp.ToString();
				transform18.GetComponent<选择词条项>().词条类型 = 选择词条项.基础词条类型.hp;
				var 范围18 = this.置入装备.获取属性科学范围(EquipBase.属性类型.hp);
				transform18.GetComponent<选择词条项>().随机数值最小值 = Mathf.RoundToInt(范围18.最小值);
				transform18.GetComponent<选择词条项>().随机数值最大值 = Mathf.RoundToInt(范围18.最大值);
				transform18.GetComponent<选择词条项>().父材料 = this.当前指定来源材料项;
				transform18.GetComponent<选择词条项>().是特殊词条 = false;
				TextMeshProUGUI component48 = transform18.GetChild(0).GetComponent<TextMeshProUGUI>();
				component48.text = component48.text + "\n " + this.本地化格式("锻造_重roll范围", new object[]
				{
					transform18.GetComponent<选择词条项>().随机数值最小值.ToString() + "~" + transform18.GetComponent<选择词条项>().随机数值最大值.ToString()
				});
			}
			if (this.置入装备.mp > 0L)
			{
				Transform transform19 = UnityEngine.Object.Instantiate<GameObject>(this.指定词条项, this.指定词条容器).transform;
				transform19.GetChild(0).GetComponent<TextMeshProUGUI>().text = " " + this.本地化("通用_魔法值") + ":" + this.置入装备.mp.ToString();
				transform19.GetComponent<选择词条项>().词条类型 = 选择词条项.基础词条类型.mp;
				var 范围19 = this.置入装备.获取属性科学范围(EquipBase.属性类型.mp);
				transform19.GetComponent<选择词条项>().随机数值最小值 = Mathf.RoundToInt(范围19.最小值);
				transform19.GetComponent<选择词条项>().随机数值最大值 = Mathf.RoundToInt(范围19.最大值);
				transform19.GetComponent<选择词条项>().父材料 = this.当前指定来源材料项;
				transform19.GetComponent<选择词条项>().是特殊词条 = false;
				TextMeshProUGUI component49 = transform19.GetChild(0).GetComponent<TextMeshProUGUI>();
				component49.text = component49.text + "\n " + this.本地化格式("锻造_重roll范围", new object[]
				{
					transform19.GetComponent<选择词条项>().随机数值最小值.ToString() + "~" + transform19.GetComponent<选择词条项>().随机数值最大值.ToString()
				});
			}
			if (this.置入装备.hp回复 > 0L)
			{
				Transform transform20 = UnityEngine.Object.Instantiate<GameObject>(this.指定词条项, this.指定词条容器).transform;
				transform20.GetChild(0).GetComponent<TextMeshProUGUI>().text = this.本地化("通用描述_生命回复") + ":" + this.置入装备.hp回复.ToString();
				transform20.GetComponent<选择词条项>().词条类型 = 选择词条项.基础词条类型.hp回复;
				var 范围20 = this.置入装备.获取属性科学范围(EquipBase.属性类型.hp回复);
				transform20.GetComponent<选择词条项>().随机数值最小值 = Mathf.RoundToInt(范围20.最小值);
				transform20.GetComponent<选择词条项>().随机数值最大值 = Mathf.RoundToInt(范围20.最大值);
				transform20.GetComponent<选择词条项>().父材料 = this.当前指定来源材料项;
				transform20.GetComponent<选择词条项>().是特殊词条 = false;
				TextMeshProUGUI component50 = transform20.GetChild(0).GetComponent<TextMeshProUGUI>();
				component50.text = component50.text + "\n " + this.本地化格式("锻造_重roll范围", new object[]
				{
					transform20.GetComponent<选择词条项>().随机数值最小值.ToString() + "~" + transform20.GetComponent<选择词条项>().随机数值最大值.ToString()
				});
			}
			if (this.置入装备.mp回复 > 0L)
			{
				Transform transform21 = UnityEngine.Object.Instantiate<GameObject>(this.指定词条项, this.指定词条容器).transform;
				transform21.GetChild(0).GetComponent<TextMeshProUGUI>().text = this.本地化("通用描述_魔法回复") + ":" + this.置入装备.mp回复.ToString();
				transform21.GetComponent<选择词条项>().词条类型 = 选择词条项.基础词条类型.mp回复;
				var 范围21 = this.置入装备.获取属性科学范围(EquipBase.属性类型.mp回复);
				transform21.GetComponent<选择词条项>().随机数值最小值 = Mathf.RoundToInt(范围21.最小值);
				transform21.GetComponent<选择词条项>().随机数值最大值 = Mathf.RoundToInt(范围21.最大值);
				transform21.GetComponent<选择词条项>().父材料 = this.当前指定来源材料项;
				transform21.GetComponent<选择词条项>().是特殊词条 = false;
				TextMeshProUGUI component51 = transform21.GetChild(0).GetComponent<TextMeshProUGUI>();
				component51.text = component51.text + "\n " + this.本地化格式("锻造_重roll范围", new object[]
				{
					transform21.GetComponent<选择词条项>().随机数值最小值.ToString() + "~" + transform21.GetComponent<选择词条项>().随机数值最大值.ToString()
				});
			}
			if (this.置入装备.冷却缩减 > 0f)
			{
				Transform transform22 = UnityEngine.Object.Instantiate<GameObject>(this.指定词条项, this.指定词条容器).transform;
				transform22.GetChild(0).GetComponent<TextMeshProUGUI>().text = this.本地化("角色面板_冷却缩减") + ":" + Mathf.Round(this.置入装备.冷却缩减 * 100f).ToString() + "%";
				transform22.GetComponent<选择词条项>().词条类型 = 选择词条项.基础词条类型.冷却缩减;
				var 范围22 = this.置入装备.获取属性科学范围(EquipBase.属性类型.冷却缩减);
				transform22.GetComponent<选择词条项>().随机最小浮点 = 范围22.最小值;
				transform22.GetComponent<选择词条项>().随机最大浮点 = 范围22.最大值;
				transform22.GetComponent<选择词条项>().父材料 = this.当前指定来源材料项;
				transform22.GetComponent<选择词条项>().是特殊词条 = false;
				TextMeshProUGUI component52 = transform22.GetChild(0).GetComponent<TextMeshProUGUI>();
				component52.text = component52.text + "\n " + this.本地化格式("锻造_重roll范围", new object[]
				{
					Mathf.Round(transform22.GetComponent<选择词条项>().随机最小浮点 * 100f).ToString() + "%~" + Mathf.Round(transform22.GetComponent<选择词条项>().随机最大浮点 * 100f).ToString() + "%"
				});
			}
		}
		else
		{
			// Specific-词条 mode. 生成描述(true) rebuilds 武器词条表, whose non-empty lines are paired with
			// 词条列表 by index. For 随机词条 materials only positive 词条 are offered; other types list
			// every 词条. A row is made only when line i exists, and 特殊词条的序号 stores i so the pick
			// can be mapped back to its 词条.
			this.置入装备.生成描述(true);
			List<string> 词条行列表 = this.置入装备.武器词条表.Split('\n', StringSplitOptions.RemoveEmptyEntries).ToList<string>();
			for (int i = 0; i < this.置入装备.词条列表.Count; i++)
			{
				词条base 词条 = this.置入装备.词条列表[i];
				if (材料.锻造类型 != 锻造材料base.锻造材料类型.随机词条 || 词条.正面词条)
				{
					if (i < 词条行列表.Count)
					{
						Transform transform23 = UnityEngine.Object.Instantiate<GameObject>(this.指定词条项, this.指定词条容器).transform;
						transform23.GetChild(0).GetComponent<TextMeshProUGUI>().text = 词条行列表[i];
						transform23.GetComponent<选择词条项>().特殊词条的序号 = i;
						transform23.GetComponent<选择词条项>().父材料 = this.当前指定来源材料项;
						transform23.GetComponent<选择词条项>().是特殊词条 = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Uniform pick; Unity's integer Random.Range excludes its upper bound, so index runs from 0 to
	/// Count-1. Callers in this class check the list is non-empty first, since an empty list would
	/// make index 0 out of range.
	/// </summary>
	public 词条base 获取随机词条(List<词条base> 词条表)
	{
		int index = UnityEngine.Random.Range(0, 词条表.Count);
		return 词条表[index];
	}

	/// <summary>
	/// When the global asset has material entries, each one is copied into a new 材料词条池配置 with its
	/// own list copy; otherwise the inspector list entries are stored by reference. Blank names are
	/// skipped and a duplicate name overwrites the earlier entry.
	/// </summary>
	private void 重建材料词条池映射()
	{
		this.材料名字词条池映射.Clear();
		锻造词条池配置 全局配置 = this.获取锻造词条池配置资源();
		if (全局配置 != null && 全局配置.材料配置列表 != null && 全局配置.材料配置列表.Count > 0)
		{
			foreach (锻造词条池配置.材料词条池项 item in 全局配置.材料配置列表)
			{
				if (item != null && !string.IsNullOrWhiteSpace(item.材料名字))
				{
					this.材料名字词条池映射[item.材料名字] = new 锻造台UI.材料词条池配置
					{
						材料名字 = item.材料名字,
						锻造类型 = item.锻造类型,
						词条池 = ((item.词条池 != null) ? new List<词条base>(item.词条池) : new List<词条base>())
					};
				}
			}
			return;
		}
		foreach (锻造台UI.材料词条池配置 item2 in this.材料词条池配置表)
		{
			if (item2 != null && !string.IsNullOrWhiteSpace(item2.材料名字))
			{
				this.材料名字词条池映射[item2.材料名字] = item2;
			}
		}
	}

	/// <summary>
	/// Lazily loads the global pool asset; a null result is not cached, so loading is retried on
	/// every call.
	/// </summary>
	private 锻造词条池配置 获取锻造词条池配置资源()
	{
		if (this.锻造词条池配置资源 == null)
		{
			this.锻造词条池配置资源 = 锻造词条池配置.获取配置();
		}
		return this.锻造词条池配置资源;
	}

	/// <summary>
	/// Builds a fresh union of banned names from the drop config, the global asset and the
	/// inspector list on each call. Blank names are skipped and duplicates collapse in the HashSet.
	/// 开始锻造 builds it once and passes it down to every pool lookup.
	/// </summary>
	private HashSet<string> 获取禁锻造词条集合()
	{
		HashSet<string> 禁锻造集合 = new HashSet<string>();
		if (GamePlay.Instance != null && GamePlay.Instance.掉率配置 != null && GamePlay.Instance.掉率配置.专属禁锻造词条名列表 != null)
		{
			foreach (string name in GamePlay.Instance.掉率配置.专属禁锻造词条名列表)
			{
				if (!string.IsNullOrWhiteSpace(name))
				{
					禁锻造集合.Add(name);
				}
			}
		}
		锻造词条池配置 全局配置 = this.获取锻造词条池配置资源();
		if (全局配置 != null && 全局配置.本地禁锻造词条名列表 != null)
		{
			foreach (string name2 in 全局配置.本地禁锻造词条名列表)
			{
				if (!string.IsNullOrWhiteSpace(name2))
				{
					禁锻造集合.Add(name2);
				}
			}
		}
		foreach (string name3 in this.本地禁锻造词条名列表)
		{
			if (!string.IsNullOrWhiteSpace(name3))
			{
				禁锻造集合.Add(name3);
			}
		}
		return 禁锻造集合;
	}

	/// <summary>
	/// A null or unnamed 词条 counts as banned, and names in 非法锻造词条键 are banned regardless of any
	/// configured list.
	/// </summary>
	private bool 是否禁锻造词条(词条base 词条, HashSet<string> 禁锻造集合)
	{
		if (词条 == null || string.IsNullOrWhiteSpace(词条.词条名称))
		{
			return true;
		}
		if (非法锻造词条键.Contains(词条.词条名称))
		{
			return true;
		}
		return 禁锻造集合.Contains(词条.词条名称);
	}

	/// <summary>
	/// Keeps non-null, not-banned 词条 (and only positive ones when 仅正面词条 is set) in their original
	/// order. A null pool gives an empty list, never null.
	/// </summary>
	private List<词条base> 过滤词条池(List<词条base> 原始池, HashSet<string> 禁锻造集合, bool 仅正面词条)
	{
		List<词条base> 结果 = new List<词条base>();
		if (原始池 == null)
		{
			return 结果;
		}
		foreach (词条base 词条 in 原始池)
		{
			if (!(词条 == null))
			{
				if (!仅正面词条 || 词条.正面词条)
				{
					if (!this.是否禁锻造词条(词条, 禁锻造集合))
					{
						结果.Add(词条);
					}
				}
			}
		}
		return 结果;
	}

	/// <summary>
	/// Returns the filtered positive subset of the material's own pool, or an empty list; callers
	/// treat Count 0 as "fall back to the next source".
	/// </summary>
	private List<词条base> 获取材料自身专属词条池(List<词条base> 材料专属词条池, HashSet<string> 禁锻造集合)
	{
		if (材料专属词条池 != null && 材料专属词条池.Count > 0)
		{
			List<词条base> 专属结果 = this.过滤词条池(材料专属词条池, 禁锻造集合, true);
			if (专属结果.Count > 0)
			{
				return 专属结果;
			}
		}
		return new List<词条base>();
	}

	/// <summary>
	/// The name map is rebuilt when its count differs from the source count; for example 8
	/// configured materials against an empty map on first use triggers a rebuild. If some source
	/// entries have blank or duplicate names the counts never match, and the rebuild then runs on
	/// every call. Only the entry's 词条池 is read here.
	/// </summary>
	private List<词条base> 获取场景配置材料词条池(string 材料名, HashSet<string> 禁锻造集合)
	{
		int 场景配置数量 = 0;
		锻造词条池配置 全局配置 = this.获取锻造词条池配置资源();
		if (全局配置 != null && 全局配置.材料配置列表 != null && 全局配置.材料配置列表.Count > 0)
		{
			场景配置数量 = 全局配置.材料配置列表.Count;
		}
		else
		{
			场景配置数量 = this.材料词条池配置表.Count;
		}
		if (this.材料名字词条池映射.Count != 场景配置数量)
		{
			this.重建材料词条池映射();
		}
		锻造台UI.材料词条池配置 配置;
		if (!string.IsNullOrWhiteSpace(材料名) && this.材料名字词条池映射.TryGetValue(材料名, out 配置) && 配置 != null)
		{
			List<词条base> 确定池 = this.过滤词条池(配置.词条池, 禁锻造集合, true);
			if (确定池.Count > 0)
			{
				return 确定池;
			}
		}
		return new List<词条base>();
	}

	/// <summary>
	/// These six material types fall back to the global positive pool when no material-specific
	/// pool exists.
	/// </summary>
	private bool 材料类型使用通用正面池(锻造材料base.锻造材料类型 类型)
	{
		return 类型 == 锻造材料base.锻造材料类型.增加物理词条 || 类型 == 锻造材料base.锻造材料类型.增加魔法词条 || 类型 == 锻造材料base.锻造材料类型.增加辅助词条 || 类型 == 锻造材料base.锻造材料类型.额外附加 || 类型 == 锻造材料base.锻造材料类型.品质提升 || 类型 == 锻造材料base.锻造材料类型.词条转移;
	}

	/// <summary>
	/// Chooses one source in priority order. With a global asset entry for the material's name:
	/// element-limited pool if 使用元素限定池, else the entry's own pool, else the global positive pool if
	/// 使用全局正面池, else an element pool by the entry's 锻造类型, else nothing. Without an entry: element
	/// type, then the instance's 专属词条池, then the scene map, then the global positive pool for the
	/// six general types. An empty result means the material can roll nothing.
	/// </summary>
	private List<词条base> 获取实际锻造材料词条池(锻造材料base 材料, HashSet<string> 禁锻造集合)
	{
		if (材料 == null)
		{
			return new List<词条base>();
		}
		锻造词条池配置 全局词条池配置 = this.获取锻造词条池配置资源();
		锻造词条池配置.材料词条池项 全局材料配置 = (全局词条池配置 != null) ? 全局词条池配置.获取材料配置(材料.物品名字) : null;
		if (全局材料配置 != null && 全局材料配置.使用元素限定池)
		{
			return this.获取元素限定池(材料.锻造类型, 禁锻造集合);
		}
		if (全局材料配置 != null)
		{
			List<词条base> 全局专属结果 = this.获取材料自身专属词条池(全局材料配置.词条池, 禁锻造集合);
			if (全局专属结果.Count > 0)
			{
				return 全局专属结果;
			}
			if (全局材料配置.使用全局正面池)
			{
				return this.获取全正面词条(禁锻造集合);
			}
			if (this.是元素限定材料类型(全局材料配置.锻造类型))
			{
				return this.获取元素限定池(全局材料配置.锻造类型, 禁锻造集合);
			}
			return new List<词条base>();
		}
		else
		{
			if (this.是元素限定材料类型(材料.锻造类型))
			{
				return this.获取元素限定池(材料.锻造类型, 禁锻造集合);
			}
			List<词条base> 实例专属结果 = this.获取材料自身专属词条池(材料.专属词条池, 禁锻造集合);
			if (实例专属结果.Count > 0)
			{
				return 实例专属结果;
			}
			List<词条base> 场景配置结果 = this.获取场景配置材料词条池(材料.物品名字, 禁锻造集合);
			if (场景配置结果.Count > 0)
			{
				return 场景配置结果;
			}
			if (this.材料类型使用通用正面池(材料.锻造类型))
			{
				return this.获取全正面词条(禁锻造集合);
			}
			return new List<词条base>();
		}
	}

	/// <summary>
	/// Adds the equipment filter on top of the material pool; an empty or null slot gives an empty
	/// list.
	/// </summary>
	private List<词条base> 获取当前锻造材料词条池(材料项 材料项, HashSet<string> 禁锻造集合)
	{
		if (材料项 == null || 材料项.材料 == null)
		{
			return new List<词条base>();
		}
		List<词条base> 原始池 = this.获取实际锻造材料词条池(材料项.材料, 禁锻造集合);
		return this.按目标装备过滤词条池(原始池, this.置入装备);
	}

	/// <summary>
	/// Drops null 词条 and those whose 是否可用于锻造装备 rejects the target; with no target equipment only
	/// nulls are removed.
	/// </summary>
	private List<词条base> 按目标装备过滤词条池(List<词条base> 原始池, EquipBase 目标装备)
	{
		List<词条base> 结果 = new List<词条base>();
		if (原始池 == null)
		{
			return 结果;
		}
		for (int i = 0; i < 原始池.Count; i++)
		{
			词条base 词条 = 原始池[i];
			if (!(词条 == null))
			{
				if (!(目标装备 != null) || 词条.是否可用于锻造装备(目标装备))
				{
					结果.Add(词条);
				}
			}
		}
		return 结果;
	}

	/// <summary>
	/// Tooltip preview built by the same chain as real forging, so what is shown matches what can
	/// be rolled. An item without a 锻造材料base component yields an empty list.
	/// </summary>
	public List<词条base> 获取提示框同源词条池预览(Goodsbase 材料物品)
	{
		if (材料物品 == null)
		{
			return new List<词条base>();
		}
		HashSet<string> 禁锻造集合 = this.获取禁锻造词条集合();
		锻造材料base 材料 = 材料物品.GetComponent<锻造材料base>();
		List<词条base> 原始池 = this.获取实际锻造材料词条池(材料, 禁锻造集合);
		return this.按目标装备过滤词条池(原始池, this.置入装备);
	}

	/// <summary>
	/// Converts prefabs to their 词条base components, skipping null prefabs and those without the
	/// component.
	/// </summary>
	private List<词条base> 预制体转词条列表(List<GameObject> 预制体列表)
	{
		List<词条base> 结果 = new List<词条base>();
		if (预制体列表 == null)
		{
			return 结果;
		}
		for (int i = 0; i < 预制体列表.Count; i++)
		{
			GameObject 预制体 = 预制体列表[i];
			if (!(预制体 == null))
			{
				词条base 词条 = 预制体.GetComponent<词条base>();
				if (词条 != null)
				{
					结果.Add(词条);
				}
			}
		}
		return 结果;
	}

	/// <summary>
	/// Name-prefix checks with ordinal comparison; the three of them are used only to strip
	/// part-specific 词条 from the global positive pool in the default branches below.
	/// </summary>
	private bool 是武器词条(词条base 词条)
	{
		return 词条 != null && !string.IsNullOrWhiteSpace(词条.词条名称) && 词条.词条名称.StartsWith("武器词条_", StringComparison.Ordinal);
	}

	private bool 是饰品词条(词条base 词条)
	{
		return 词条 != null && !string.IsNullOrWhiteSpace(词条.词条名称) && 词条.词条名称.StartsWith("饰品_", StringComparison.Ordinal);
	}

	private bool 是副手词条(词条base 词条)
	{
		return 词条 != null && !string.IsNullOrWhiteSpace(词条.词条名称) && 词条.词条名称.StartsWith("副手_", StringComparison.Ordinal);
	}

	/// <summary>
	/// Pools by equipment kind from the drop config: weapons use 装备.武器 to pick the pool,
	/// accessories and off-hands have their own. A missing drop config yields an empty pool. Other
	/// kinds and null equipment fall back to the global positive pool, minus the prefixed
	/// part-specific 词条 for other kinds.
	/// </summary>
	private List<词条base> 获取装备基础正面词条池(EquipBase 装备, HashSet<string> 禁锻造集合)
	{
		if (装备 == null)
		{
			return this.获取全正面词条(禁锻造集合);
		}
		装备掉率配置 掉率配置 = ((GamePlay.Instance != null) ? GamePlay.Instance.掉率配置 : null);
		switch (装备.类型)
		{
		case EquipBase.装备类型.武器:
		{
			List<词条base> 预制体列表 = 预制体转词条列表(((掉率配置 != null) ? 掉率配置.获取词条池_武器(装备.武器) : null));
			return this.过滤词条池(预制体列表, 禁锻造集合, true);
		}
		case EquipBase.装备类型.饰品:
		{
			List<词条base> 预制体列表2 = 预制体转词条列表(((掉率配置 != null) ? 掉率配置.获取词条池_饰品() : null));
			return this.过滤词条池(预制体列表2, 禁锻造集合, true);
		}
		case EquipBase.装备类型.副手:
		{
			List<词条base> 预制体列表3 = 预制体转词条列表(((掉率配置 != null) ? 掉率配置.获取词条池_副手() : null));
			return this.过滤词条池(预制体列表3, 禁锻造集合, true);
		}
		default:
			return this.获取全正面词条(禁锻造集合).Where((词条base t) => t != null && !this.是武器词条(t) && !this.是饰品词条(t) && !this.是副手词条(t)).ToList<词条base>();
		}
	}

	/// <summary>
	/// Same selection as 获取装备基础正面词条池 but keyed by type values instead of an equipment instance,
	/// which lets 获取武器全类型基础池 query each weapon kind.
	/// </summary>
	private List<词条base> 获取装备类型基础正面词条池(EquipBase.装备类型 装备类型, EquipBase.武器类型 武器类型, HashSet<string> 禁锻造集合)
	{
		装备掉率配置 掉率配置 = ((GamePlay.Instance != null) ? GamePlay.Instance.掉率配置 : null);
		switch (装备类型)
		{
		case EquipBase.装备类型.武器:
		{
			List<词条base> 预制体列表 = 预制体转词条列表(((掉率配置 != null) ? 掉率配置.获取词条池_武器(武器类型) : null));
			return this.过滤词条池(预制体列表, 禁锻造集合, true);
		}
		case EquipBase.装备类型.饰品:
		{
			List<词条base> 预制体列表2 = 预制体转词条列表(((掉率配置 != null) ? 掉率配置.获取词条池_饰品() : null));
			return this.过滤词条池(预制体列表2, 禁锻造集合, true);
		}
		case EquipBase.装备类型.副手:
		{
			List<词条base> 预制体列表3 = 预制体转词条列表(((掉率配置 != null) ? 掉率配置.获取词条池_副手() : null));
			return this.过滤词条池(预制体列表3, 禁锻造集合, true);
		}
		default:
			return this.获取全正面词条(禁锻造集合).Where((词条base t) => t != null && !this.是武器词条(t) && !this.是饰品词条(t) && !this.是副手词条(t)).ToList<词条base>();
		}
	}

	/// <summary>
	/// Union over every 武器类型 enum value, de-duplicated by reference with List.Contains and kept in
	/// first-seen order.
	/// </summary>
	private List<词条base> 获取武器全类型基础池(HashSet<string> 禁锻造集合)
	{
		List<词条base> 结果 = new List<词条base>();
		foreach (object obj in Enum.GetValues(typeof(EquipBase.武器类型)))
		{
			EquipBase.武器类型 武器类型 = (EquipBase.武器类型)obj;
			List<词条base> 临时池 = this.获取装备类型基础正面词条池(EquipBase.装备类型.武器, 武器类型, 禁锻造集合);
			foreach (词条base 词条 in 临时池)
			{
				if (词条 != null && !结果.Contains(词条))
				{
					结果.Add(词条);
				}
			}
		}
		return 结果;
	}

	/// <summary>
	/// The whitelist comes from the global asset's mapping when non-empty, otherwise from the first
	/// matching inspector 元素词条映射. With no whitelist the whole base pool is returned after
	/// filtering. For example, whitelist {A, B} over a base pool {A, C} yields {A}, which is then
	/// ban-filtered.
	/// </summary>
	private List<词条base> 获取元素限定池(锻造材料base.锻造材料类型 元素类型, HashSet<string> 禁锻造集合, List<词条base> 基础池)
	{
		if (基础池 == null)
		{
			return new List<词条base>();
		}
		锻造词条池配置.元素词条映射 配置映射 = null;
		锻造词条池配置 全局配置 = this.获取锻造词条池配置资源();
		if (全局配置 != null)
		{
			配置映射 = 全局配置.获取元素映射(元素类型);
		}
		List<string> 白名单列表 = (配置映射 != null && 配置映射.词条名称白名单 != null && 配置映射.词条名称白名单.Count > 0) ? 配置映射.词条名称白名单 : this.元素词条映射表.FirstOrDefault((锻造台UI.元素词条映射 i) => i != null && i.元素类型 == 元素类型)?.词条名称白名单;
		if (白名单列表 == null || 白名单列表.Count == 0)
		{
			return this.过滤词条池(基础池, 禁锻造集合, true);
		}
		HashSet<string> 白名单 = new HashSet<string>(from n in 白名单列表
		where !string.IsNullOrWhiteSpace(n)
		select n);
		List<词条base> 结果 = (from t in 基础池
		where t != null && !string.IsNullOrWhiteSpace(t.词条名称) && 白名单.Contains(t.词条名称)
		select t).ToList<词条base>();
		return this.过滤词条池(结果, 禁锻造集合, true);
	}

	/// <summary>
	/// The three preview overloads ignore their extra arguments and all return the same tooltip
	/// pool.
	/// </summary>
	public List<词条base> 获取可锻造词条池预览(Goodsbase 材料物品, 锻造材料base.锻造材料类型 锻造类型, EquipBase 装备)
	{
		return this.获取提示框同源词条池预览(材料物品);
	}

	public List<词条base> 获取严格材料词条池预览(Goodsbase 材料物品, 锻造材料base.锻造材料类型 锻造类型)
	{
		return this.获取提示框同源词条池预览(材料物品);
	}

	public List<词条base> 获取可锻造词条池预览_按装备类型(Goodsbase 材料物品, 锻造材料base.锻造材料类型 锻造类型, EquipBase.装备类型 装备类型)
	{
		return this.获取提示框同源词条池预览(材料物品);
	}

	/// <summary>
	/// The five element-limited types that route to 获取元素限定池.
	/// </summary>
	private bool 是元素限定材料类型(锻造材料base.锻造材料类型 类型)
	{
		return 类型 == 锻造材料base.锻造材料类型.元素限定_火 || 类型 == 锻造材料base.锻造材料类型.元素限定_冰 || 类型 == 锻造材料base.锻造材料类型.元素限定_雷 || 类型 == 锻造材料base.锻造材料类型.元素限定_暗 || 类型 == 锻造材料base.锻造材料类型.元素限定_圣;
	}

	/// <summary>
	/// Adds one random 词条 while the equipment holds fewer than 5. A full equipment or empty pool is
	/// reported and returns false without consuming the material. After the add, a roll below 负面概率
	/// adds a random negative if room remains; for example, at 4 词条 the add makes 5 and the
	/// negative is skipped. The material is consumed only on success.
	/// </summary>
	private bool 尝试增加随机词条(材料项 mi, List<词条base> 词条池, string 成功提示, string 负面提示)
	{
		if (this.置入装备.词条列表.Count >= 5)
		{
			this.报告.Add(this.本地化格式("锻造_警告", new object[]
			{
				this.本地化格式("锻造_材料已返还附加", new object[] { this.本地化("锻造_词条已满") })
			}));
			return false;
		}
		if (词条池 == null || 词条池.Count == 0)
		{
			this.报告.Add(this.本地化格式("锻造_提示", new object[] { this.本地化("锻造_词条池为空材料已返还") }));
			return false;
		}
		词条base original = this.获取随机词条(词条池);
		// The copy is parented under 词条容器 before 父装备 is set and 初次生产属性 runs, so its generated
		// values are tied to the placed equipment.
		词条base 预制体 = UnityEngine.Object.Instantiate<GameObject>(original.gameObject, this.置入装备.词条容器).GetComponent<词条base>();
		this.置入装备.词条列表.Add(预制体);
		this.记录添加词条相关进度(预制体);
		预制体.父装备 = this.置入装备;
		预制体.初次生产属性();
		this.记录自动锻造最新词条(预制体);
		this.报告.Add(this.本地化格式("锻造_成功增加词条", new object[] { this.本地化(预制体.词条名称) }));
		List<词条base> 负面池 = this.获取全负面词条();
		if ((double)UnityEngine.Random.value < (double)mi.材料.负面概率 && 负面池 != null && 负面池.Count > 0 && this.置入装备.词条列表.Count < 5)
		{
			词条base original2 = this.获取随机词条(负面池);
			词条base 负面预制体 = UnityEngine.Object.Instantiate<GameObject>(original2.gameObject, this.置入装备.词条容器).GetComponent<词条base>();
			this.置入装备.词条列表.Add(负面预制体);
			this.记录添加词条相关进度(负面预制体);
			负面预制体.父装备 = this.置入装备;
			负面预制体.初次生产属性();
			this.报告.Add(this.本地化格式(负面提示, new object[] { this.本地化(负面预制体.词条名称) }));
		}
		this.消耗本材料(mi);
		return true;
	}

	/// <summary>
	/// All positive 词条 prefabs from the drop config, ban-filtered but not yet filtered by equipment
	/// part.
	/// </summary>
	private List<词条base> 获取全正面词条(HashSet<string> 禁锻造集合)
	{
		List<词条base> 结果 = new List<词条base>();
		if (GamePlay.Instance != null && GamePlay.Instance.掉率配置 != null)
		{
			List<GameObject> 预制体列表 = GamePlay.Instance.掉率配置.获取全部词条预制体();
			if (预制体列表 != null)
			{
				foreach (GameObject 预制体 in 预制体列表)
				{
					if (!(预制体 == null))
					{
						词条base 词条 = 预制体.GetComponent<词条base>();
						if (词条 != null && 词条.正面词条)
						{
							结果.Add(词条);
						}
					}
				}
			}
		}
		return this.过滤词条池(结果, 禁锻造集合, true);
	}

	/// <summary>
	/// Negatives are filtered by compatibility with the placed equipment but not by the ban set.
	/// </summary>
	private List<词条base> 获取全负面词条()
	{
		List<词条base> 结果 = new List<词条base>();
		if (GamePlay.Instance != null && GamePlay.Instance.掉率配置 != null)
		{
			List<GameObject> 预制体列表 = GamePlay.Instance.掉率配置.获取全部词条预制体();
			if (预制体列表 != null)
			{
				foreach (GameObject 预制体 in 预制体列表)
				{
					if (!(预制体 == null))
					{
						词条base 词条 = 预制体.GetComponent<词条base>();
						if (词条 != null && !词条.正面词条 && (this.置入装备 == null || 词条.是否可用于锻造装备(this.置入装备)))
						{
							结果.Add(词条);
						}
					}
				}
			}
		}
		return 结果;
	}

	/// <summary>
	/// Element pool over the global positive pool.
	/// </summary>
	private List<词条base> 获取元素限定池(锻造材料base.锻造材料类型 元素类型, HashSet<string> 禁锻造集合)
	{
		return this.获取元素限定池(元素类型, 禁锻造集合, this.获取全正面词条(禁锻造集合));
	}

	/// <summary>
	/// Finds a prefab by exact ordinal name in any loaded slot's current pool, checking slots in
	/// order. 词条转移 and 镜像记录 use it, so they can only recreate 词条 that some loaded material could
	/// roll. It returns the prefab itself, not an instance.
	/// </summary>
	private 词条base 按名称查找词条预制体(string 词条名称, HashSet<string> 禁锻造集合)
	{
		if (string.IsNullOrWhiteSpace(词条名称))
		{
			return null;
		}
		foreach (object obj in this.锻造材料容器)
		{
			Transform transform = (Transform)obj;
			材料项 材料项 = transform.GetComponent<材料项>();
			if (!(材料项 == null) && !(材料项.材料 == null))
			{
				List<词条base> 池 = this.获取当前锻造材料词条池(材料项, 禁锻造集合);
				for (int i = 0; i < 池.Count; i++)
				{
					词条base 匹配 = 池[i];
					if (匹配 != null && string.Equals(匹配.词条名称, 词条名称, StringComparison.Ordinal))
					{
						return 匹配;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Instantiates under the given parent, or at the scene root when it is null (the auto-forge
	/// preview path). An instance without 词条base is destroyed and null returned. Otherwise 父装备 is
	/// set, properties generated and the latest result recorded. The instance is not added to 词条列表;
	/// callers do that.
	/// </summary>
	private 词条base 创建词条实例(词条base 词条预制体, Transform 父节点)
	{
		if (词条预制体 == null)
		{
			return null;
		}
		GameObject 实例对象 = (父节点 != null) ? UnityEngine.Object.Instantiate<GameObject>(词条预制体.gameObject, 父节点) : UnityEngine.Object.Instantiate<GameObject>(词条预制体.gameObject);
		词条base 词条 = 实例对象.GetComponent<词条base>();
		if (词条 == null)
		{
			UnityEngine.Object.Destroy(实例对象);
			return null;
		}
		词条.父装备 = this.置入装备;
		词条.初次生产属性();
		this.记录自动锻造最新词条(词条);
		return 词条;
	}

	/// <summary>
	/// Returns null without side effects if the prefab, equipment or 词条容器 is missing; otherwise
	/// creates, appends and records progress.
	/// </summary>
	private 词条base 添加词条到装备(词条base 词条预制体)
	{
		if (词条预制体 == null || this.置入装备 == null || this.置入装备.词条容器 == null)
		{
			return null;
		}
		词条base 词条 = this.创建词条实例(词条预制体, this.置入装备.词条容器);
		if (词条 == null)
		{
			return null;
		}
		this.置入装备.词条列表.Add(词条);
		this.记录添加词条相关进度(词条);
		return 词条;
	}

	/// <summary>
	/// Progress hooks for each added 词条: codex unlock, the Steam achievement counter incremented by
	/// 1, and the tutorial step. Exceptions from the tutorial call are swallowed so forging
	/// continues.
	/// </summary>
	private void 记录添加词条相关进度(词条base 词条)
	{
		图鉴解锁触发器.触发词条解锁(词条);
		Steam成就管理器.记录添加词条(1);
		try
		{
			if (新手引导管理器.Instance != null)
			{
				新手引导管理器.Instance.添加词条完成();
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// The lock is dropped before removal so 锻造锁定词条 never holds a removed 词条.
	/// </summary>
	private void 移除词条并清理锁定(词条base 词条)
	{
		if (词条 == null || this.置入装备 == null)
		{
			return;
		}
		this.锻造锁定词条.Remove(词条);
		this.RemoveEntry(this.置入装备, 词条);
	}

	/// <summary>
	/// An empty pool is reported and still consumes the material. Otherwise unlocked 词条 are removed
	/// and 2 to 4 new ones are rolled (Range max exclusive), clamped to [1, 5 - remaining]. For
	/// example, with 2 locked the cap is 3, so a roll of 4 becomes 3. With 5 locked, Mathf.Clamp(2,
	/// 1, 0) returns 0 and nothing is added. A negative may follow as in 尝试增加随机词条.
	/// </summary>
	private void 执行全部重铸(材料项 mi, HashSet<string> 禁锻造集合)
	{
		List<词条base> 正面池 = this.获取当前锻造材料词条池(mi, 禁锻造集合);
		if (正面池.Count == 0)
		{
			this.报告.Add(this.本地化格式("锻造_提示", new object[] { this.本地化("锻造_无可用词条池无法重铸") }));
			this.消耗本材料(mi);
			return;
		}
		foreach (词条base 现有词条 in this.置入装备.词条列表.Where((词条base t) => t != null && !this.锻造锁定词条.Contains(t)).ToList<词条base>())
		{
			this.RemoveEntry(this.置入装备, 现有词条);
		}
		int 生成数量 = Mathf.Clamp(UnityEngine.Random.Range(2, 5), 1, 5 - this.置入装备.词条列表.Count);
		for (int i = 0; i < 生成数量; i++)
		{
			if (this.置入装备.词条列表.Count < 5)
			{
				词条base 词条 = this.添加词条到装备(this.获取随机词条(正面池));
				if (词条 != null)
				{
					this.报告.Add(this.本地化格式("锻造_成功增加词条", new object[] { this.本地化(词条.词条名称) }));
				}
			}
		}
		List<词条base> 负面池 = this.获取全负面词条();
		if ((double)UnityEngine.Random.value < (double)mi.材料.负面概率 && 负面池 != null && 负面池.Count > 0 && this.置入装备.词条列表.Count < 5)
		{
			词条base 负面词条 = this.添加词条到装备(this.获取随机词条(负面池));
			if (负面词条 != null)
			{
				this.报告.Add(this.本地化格式("锻造_工匠嫉妒您的美貌", new object[] { this.本地化(负面词条.词条名称) }));
			}
		}
		this.消耗本材料(mi);
	}

	/// <summary>
	/// Regenerates values of every unlocked 词条 but restores its previous 品质, so only the rolled
	/// numbers change.
	/// </summary>
	private void 执行安全随机数值(材料项 mi)
	{
		foreach (词条base 词条 in from x in this.置入装备.词条列表
		where x != null
		select x)
		{
			if (this.锻造锁定词条.Contains(词条))
			{
				continue;
			}
			int 原品质 = 词条.品质;
			词条.初次生产属性();
			词条.品质 = 原品质;
		}
		this.报告.Add(this.本地化格式("锻造_提示", new object[] { this.本地化("锻造_已执行安全随机数值") }));
		this.消耗本材料(mi);
	}

	/// <summary>
	/// One forge pass over every slot. A missing equipment only reports a warning. Materials that
	/// require a designated 词条 but have none are reported as returned and left unconsumed; every
	/// other loaded material runs its 锻造类型 branch, and most branches consume it even on failure.
	/// Afterwards the description is rebuilt once, slots are refreshed and, outside silent mode,
	/// the report coroutine starts.
	/// </summary>
	public void 开始锻造()
	{
		this.重置自动锻造最新结果();
		this.报告.Clear();
		if (this.置入装备 == null)
		{
			this.报告.Add(this.本地化格式("锻造_警告", new object[] { this.本地化("锻造_请先放入装备") }));
			if (!this.自动锻造静默模式)
			{
				this.开始制作报告();
			}
			return;
		}
		HashSet<string> 禁锻造集合 = this.获取禁锻造词条集合();
		// First pass only adds warnings before anything changes. Every child of 锻造材料容器 must carry
		// a 材料项, since the GetComponent result is dereferenced directly.
		foreach (object obj in this.锻造材料容器)
		{
			Transform transform = (Transform)obj;
			if (transform.GetComponent<材料项>().材料 != null && transform.GetComponent<材料项>().材料.是否指定词条 && !transform.GetComponent<材料项>().是否已经指定词条)
			{
				this.报告.Add(this.本地化格式("锻造_警告", new object[] { this.本地化("锻造_请指定词条") }));
			}
		}
		// The warning overlay is shown here, before the pass, and the report coroutine later fills
		// it and hides it again.
		if (!this.自动锻造静默模式)
		{
			this.锻造警告.SetActive(true);
		}
		foreach (object obj2 in this.锻造材料容器)
		{
			Transform transform2 = (Transform)obj2;
			if (transform2.GetComponent<材料项>().材料 != null)
			{
				材料项 材料 = transform2.GetComponent<材料项>();
				if (材料.材料 != null && 材料.材料.是否指定词条 && !材料.是否已经指定词条)
				{
					this.报告.Add(this.本地化格式("锻造_警告", new object[]
					{
						this.本地化格式("锻造_材料已返还附加", new object[] { this.本地化("锻造_请指定词条") })
					}));
				}
				else
				{
					锻造材料base.锻造材料类型 材料类型 = transform2.GetComponent<材料项>().材料.锻造类型;
					// Each branch below handles one material and, where noted, consumes it with
					// 消耗本材料.
					switch (材料类型)
					{
					case 锻造材料base.锻造材料类型.增加物理词条:
						this.尝试增加随机词条(材料, this.获取当前锻造材料词条池(材料, 禁锻造集合), "锻造_成功增加词条", "锻造_工匠手滑了");
						break;
					case 锻造材料base.锻造材料类型.增加魔法词条:
						this.尝试增加随机词条(材料, this.获取当前锻造材料词条池(材料, 禁锻造集合), "锻造_成功增加词条", "锻造_工匠睡着了");
						break;
					case 锻造材料base.锻造材料类型.增加辅助词条:
						this.尝试增加随机词条(材料, this.获取当前锻造材料词条池(材料, 禁锻造集合), "锻造_成功增加词条", "锻造_工匠嫉妒您的美貌");
						break;
					case 锻造材料base.锻造材料类型.元素限定_火:
					case 锻造材料base.锻造材料类型.元素限定_冰:
					case 锻造材料base.锻造材料类型.元素限定_雷:
					case 锻造材料base.锻造材料类型.元素限定_暗:
					case 锻造材料base.锻造材料类型.元素限定_圣:
						this.尝试增加随机词条(材料, this.获取当前锻造材料词条池(材料, 禁锻造集合), "锻造_成功增加词条", "锻造_工匠嫉妒您的美貌");
						break;
					// With a designated 词条, removes it if still present. Otherwise removes one
					// random negative, and with chance 负面概率 also destroys one random positive. If
					// neither happens, a "no negatives" warning is added. The material is consumed
					// on every path.
					case 锻造材料base.锻造材料类型.清除负面词条:
						if (transform2.GetComponent<材料项>().是否已经指定词条)
						{
							词条base 指定词条 = transform2.GetComponent<材料项>().特殊词条引用;
							if (指定词条 != null && this.置入装备.词条列表.Contains(指定词条))
							{
								this.RemoveEntry(this.置入装备, 指定词条);
								this.报告.Add(this.本地化格式("锻造_成功清除", new object[] { this.本地化(指定词条.词条名称) }));
							}
							else
							{
								this.报告.Add(this.本地化格式("锻造_警告", new object[] { this.本地化("锻造_指定词条不存在或已被移除") }));
							}
							this.消耗本材料(材料);
						}
						else
						{
							if (this.置入装备.词条列表.Count > 0)
							{
								List<词条base> 负面列表 = new List<词条base>();
								List<词条base> 正面列表 = new List<词条base>();
								foreach (词条base 现有词条 in this.置入装备.词条列表)
								{
									if (现有词条.正面词条)
									{
										正面列表.Add(现有词条);
									}
									else
									{
										负面列表.Add(现有词条);
									}
								}
								bool flag = false;
								if (负面列表.Count > 0)
								{
									词条base 随机负面 = this.获取随机词条(负面列表);
									this.报告.Add(this.本地化格式("锻造_成功清除词条", new object[] { this.本地化(随机负面.词条名称) }));
									this.RemoveEntry(this.置入装备, 随机负面);
									flag = true;
								}
								if (UnityEngine.Random.value < transform2.GetComponent<材料项>().材料.负面概率 && 正面列表.Count > 0)
								{
									词条base 随机正面 = this.获取随机词条(正面列表);
									this.报告.Add(this.本地化格式("锻造_清洁剂意外损坏", new object[] { this.本地化(随机正面.词条名称) }));
									this.RemoveEntry(this.置入装备, 随机正面);
									flag = true;
								}
								if (!flag)
								{
									this.报告.Add(this.本地化格式("锻造_警告", new object[] { this.本地化("锻造_装备上没有负面") }));
								}
							}
							else
							{
								this.报告.Add(this.本地化格式("锻造_警告", new object[] { this.本地化("锻造_装备上没有词条") }));
							}
							this.消耗本材料(材料);
						}
						break;
					// Rerolls one base stat chosen earlier in the designation list, within the
					// range stored on the slot. Integer rolls add 1 to the max because Unity's
					// integer Random.Range excludes it; for example, range 10..15 calls Range(10,
					// 16). Float Range includes both ends. A 基础词条 value with no case changes
					// nothing, but the material is still consumed.
					case 锻造材料base.锻造材料类型.随机数值:
					{
						材料项 mi = transform2.GetComponent<材料项>();
						选择词条项.基础词条类型 基础词条 = mi.基础词条;
						switch (基础词条)
						{
						case 选择词条项.基础词条类型.物理伤害:
						{
							// Two independent draws are swapped if needed so the minimum never
							// exceeds the maximum; for example, draws 18 and 12 give 12~18.
							int newMin = UnityEngine.Random.Range(mi.随机数值最小值, mi.随机数值最大值 + 1);
							int newMax = UnityEngine.Random.Range(mi.随机数值最小值, mi.随机数值最大值 + 1);
							if (newMin > newMax)
							{
								int swap = newMin;
								newMin = newMax;
								newMax = swap;
							}
							this.置入装备.最大物理伤害 = newMax;
							this.置入装备.最小物理伤害 = newMin;
							this.报告.Add(this.本地化("角色面板_物理攻击") + this.本地化("锻造_已刷新") + ":" + newMin.ToString() + "~" + newMax.ToString());
							break;
						}
						case 选择词条项.基础词条类型.魔法伤害:
						{
							int newMin2 = UnityEngine.Random.Range(mi.随机数值最小值, mi.随机数值最大值 + 1);
							int newMax2 = UnityEngine.Random.Range(mi.随机数值最小值, mi.随机数值最大值 + 1);
							if (newMin2 > newMax2)
							{
								int swap2 = newMin2;
								newMin2 = newMax2;
								newMax2 = swap2;
							}
							this.置入装备.最大魔法伤害 = newMax2;
							this.置入装备.最小魔法伤害 = newMin2;
							this.报告.Add(this.本地化("角色面板_魔法攻击") + this.本地化("锻造_已重roll") + ":" + newMin2.ToString() + "~" + newMax2.ToString());
							break;
						}
						case 选择词条项.基础词条类型.防御:
						{
							int newDef = UnityEngine.Random.Range(mi.随机数值最小值, mi.随机数值最大值 + 1);
							this.置入装备.防御 = newDef;
							this.报告.Add(this.本地化("角色面板_防御") + this.本地化("锻造_已重roll") + ":" + newDef.ToString());
							break;
						}
						case 选择词条项.基础词条类型.移动速度:
						{
							float newMove = UnityEngine.Random.Range(mi.随机最小浮点, mi.随机最大浮点);
							this.置入装备.移动速度 = newMove;
							this.报告.Add(this.本地化("角色面板_移动速度") + this.本地化("锻造_已重roll") + ":" + newMove.ToString("F2"));
							break;
						}
						case 选择词条项.基础词条类型.暴击概率:
						{
							float newCrit = UnityEngine.Random.Range(mi.随机最小浮点, mi.随机最大浮点);
							this.置入装备.暴击概率 = newCrit;
							this.报告.Add(this.本地化("角色面板_暴击率") + this.本地化("锻造_已重roll") + ":" + Mathf.Round(newCrit * 100f).ToString() + "%");
							break;
						}
						case 选择词条项.基础词条类型.暴击伤害:
						{
							// The rolled critical damage is capped at 1.8 regardless of the stored
							// range; 冷却缩减 below is capped at 0.15 the same way.
							float newCritDam = Mathf.Min(UnityEngine.Random.Range(mi.随机最小浮点, mi.随机最大浮点), 1.8f);
							this.置入装备.暴击伤害 = newCritDam;
							this.报告.Add(this.本地化("角色面板_暴击伤害") + this.本地化("锻造_已重roll") + ":" + Mathf.Round(newCritDam * 100f).ToString() + "%");
							break;
						}
						case 选择词条项.基础词条类型.闪避率:
						{
							float newDodge = UnityEngine.Random.Range(mi.随机最小浮点, mi.随机最大浮点);
							this.置入装备.闪避率 = newDodge;
							this.报告.Add(this.本地化("角色面板_闪避率") + this.本地化("锻造_已重roll") + ":" + Mathf.Round(newDodge * 100f).ToString() + "%");
							break;
						}
						case 选择词条项.基础词条类型.火焰掌握:
						{
							int newFireMastery = UnityEngine.Random.Range(mi.随机数值最小值, mi.随机数值最大值 + 1);
							this.置入装备.火焰掌握 = newFireMastery;
							this.报告.Add(this.本地化("角色面板_火焰掌握") + this.本地化("锻造_已重roll") + ":" + newFireMastery.ToString());
							break;
						}
						case 选择词条项.基础词条类型.冰霜掌握:
						{
							int newFrostMastery = UnityEngine.Random.Range(mi.随机数值最小值, mi.随机数值最大值 + 1);
							this.置入装备.冰霜掌握 = newFrostMastery;
							this.报告.Add(this.本地化("角色面板_冰霜掌握") + this.本地化("锻造_已重roll") + ":" + newFrostMastery.ToString());
							break;
						}
						case 选择词条项.基础词条类型.神圣掌握:
						{
							int newHolyMastery = UnityEngine.Random.Range(mi.随机数值最小值, mi.随机数值最大值 + 1);
							this.置入装备.神圣掌握 = newHolyMastery;
							this.报告.Add(this.本地化("角色面板_神圣掌握") + this.本地化("锻造_已重roll") + ":" + newHolyMastery.ToString());
							break;
						}
						case 选择词条项.基础词条类型.黑暗掌握:
						{
							int newDarkMastery = UnityEngine.Random.Range(mi.随机数值最小值, mi.随机数值最大值 + 1);
							this.置入装备.黑暗掌握 = newDarkMastery;
							this.报告.Add(this.本地化("角色面板_黑暗掌握") + this.本地化("锻造_已重roll") + ":" + newDarkMastery.ToString());
							break;
						}
						case 选择词条项.基础词条类型.雷电掌握:
						{
							int newElectricMastery = UnityEngine.Random.Range(mi.随机数值最小值, mi.随机数值最大值 + 1);
							this.置入装备.雷电掌握 = newElectricMastery;
							this.报告.Add(this.本地化("角色面板_雷电掌握") + this.本地化("锻造_已重roll") + ":" + newElectricMastery.ToString());
							break;
						}
						case 选择词条项.基础词条类型.毒掌握:
						{
							int newPoisonMastery = UnityEngine.Random.Range(mi.随机数值最小值, mi.随机数值最大值 + 1);
							this.置入装备.毒掌握 = newPoisonMastery;
							this.报告.Add(this.本地化("角色面板_毒掌握") + this.本地化("锻造_已重roll") + ":" + newPoisonMastery.ToString());
							break;
						}
						case 选择词条项.基础词条类型.宠物掌握:
						{
							int newPetMastery = UnityEngine.Random.Range(mi.随机数值最小值, mi.随机数值最大值 + 1);
							this.置入装备.宠物掌握 = newPetMastery;
							this.报告.Add(this.本地化("角色面板_宠物掌握") + this.本地化("锻造_已重roll") + ":" + newPetMastery.ToString());
							break;
						}
						case 选择词条项.基础词条类型.吸血:
						{
							int newLifeSteal = UnityEngine.Random.Range(mi.随机数值最小值, mi.随机数值最大值 + 1);
							this.置入装备.吸血 = newLifeSteal;
							this.报告.Add(this.本地化("角色面板_吸血") + this.本地化("锻造_已重roll") + ":" + newLifeSteal.ToString());
							break;
						}
						case 选择词条项.基础词条类型.反弹伤害:
						{
							int newBounce = UnityEngine.Random.Range(mi.随机数值最小值, mi.随机数值最大值 + 1);
							this.置入装备.反弹伤害 = newBounce;
							this.报告.Add(this.本地化("角色面板_反弹伤害") + this.本地化("锻造_已重roll") + ":" + newBounce.ToString());
							break;
						}
						case 选择词条项.基础词条类型.hp:
						{
							int newHp = UnityEngine.Random.Range(mi.随机数值最小值, mi.随机数值最大值 + 1);
							this.置入装备.hp = newHp;
							this.报告.Add(this.本地化("通用_生命值") + this.本地化("锻造_已重roll") + ":" + newHp.ToString());
							break;
						}
						case 选择词条项.基础词条类型.mp:
						{
							int newMp = UnityEngine.Random.Range(mi.随机数值最小值, mi.随机数值最大值 + 1);
							this.置入装备.mp = newMp;
							this.报告.Add(this.本地化("通用_魔法值") + this.本地化("锻造_已重roll") + ":" + newMp.ToString());
							break;
						}
						case 选择词条项.基础词条类型.hp回复:
						{
							int newHp2 = UnityEngine.Random.Range(mi.随机数值最小值, mi.随机数值最大值 + 1);
							this.置入装备.hp回复 = newHp2;
							this.报告.Add(this.本地化("通用描述_生命回复") + this.本地化("锻造_已重roll") + ":" + newHp2.ToString());
							break;
						}
						case 选择词条项.基础词条类型.mp回复:
						{
							int newMp2 = UnityEngine.Random.Range(mi.随机数值最小值, mi.随机数值最大值 + 1);
							this.置入装备.mp回复 = newMp2;
							this.报告.Add(this.本地化("通用描述_魔法回复") + this.本地化("锻造_已重roll") + ":" + newMp2.ToString());
							break;
						}
						case 选择词条项.基础词条类型.冷却缩减:
						{
							float newCd = Mathf.Min(UnityEngine.Random.Range(mi.随机最小浮点, mi.随机最大浮点), 0.15f);
							this.置入装备.冷却缩减 = newCd;
							this.报告.Add(this.本地化("角色面板_冷却缩减") + this.本地化("锻造_已重roll") + ":" + Mathf.Round(newCd * 100f).ToString() + "%");
							break;
						}
						}
						this.消耗本材料(材料);
						break;
					}
					// Replaces the designated 词条 with a random one of a different name from the
					// material pool. A missing target still consumes the material, but an empty
					// replacement pool leaves it unconsumed. The removed 词条 also loses any lock.
					case 锻造材料base.锻造材料类型.随机词条:
					{
						词条base 目标词条 = transform2.GetComponent<材料项>().特殊词条引用;
						if (目标词条 == null || !this.置入装备.词条列表.Contains(目标词条))
						{
							this.报告.Add(this.本地化格式("锻造_警告", new object[] { this.本地化("锻造_指定词条不存在或已被移除") }));
							this.消耗本材料(材料);
						}
						else
						{
							string 目标词条名 = 目标词条.词条名称;
							List<词条base> 小池 = this.获取当前锻造材料词条池(材料, 禁锻造集合).Where((词条base t) => t != null && !string.Equals(t.词条名称, 目标词条名, StringComparison.Ordinal)).ToList<词条base>();
							if (小池.Count == 0)
							{
								this.报告.Add(this.本地化格式("锻造_警告", new object[]
								{
									this.本地化("锻造_小池无可替换词条材料已返还")
								}));
							}
							else
							{
								词条base 新预制体 = this.获取随机词条(小池);
								this.移除词条并清理锁定(目标词条);
								词条base newT = UnityEngine.Object.Instantiate<GameObject>(新预制体.gameObject, this.置入装备.词条容器).GetComponent<词条base>();
								this.置入装备.词条列表.Add(newT);
								this.记录添加词条相关进度(newT);
								newT.父装备 = this.置入装备;
								newT.初次生产属性();
								this.记录自动锻造最新词条(newT);
								this.报告.Add(this.本地化格式("锻造_成功替换", new object[] { this.本地化(newT.词条名称) }));
								this.消耗本材料(材料);
							}
						}
						break;
					}
					case 锻造材料base.锻造材料类型.全部重铸:
						this.执行全部重铸(材料, 禁锻造集合);
						break;
					case 锻造材料base.锻造材料类型.额外附加:
						this.尝试增加随机词条(材料, this.获取当前锻造材料词条池(材料, 禁锻造集合), "锻造_成功增加词条", "锻造_工匠手滑了");
						break;
					case 锻造材料base.锻造材料类型.安全随机数值:
						this.执行安全随机数值(材料);
						break;
					// A lock protects the 词条 from 全部重铸, 安全随机数值, 负面转化 and the mirror apply step.
					// Locks are cleared by 刷新锻造台 and OnDisable or when the 词条 is removed.
					case 锻造材料base.锻造材料类型.锁定词条:
						if (材料.特殊词条引用 != null && this.置入装备.词条列表.Contains(材料.特殊词条引用))
						{
							this.锻造锁定词条.Add(材料.特殊词条引用);
							this.报告.Add(this.本地化格式("锻造_提示", new object[]
							{
								this.本地化格式("锻造_已锁定词条", new object[] { this.本地化(材料.特殊词条引用.词条名称) })
							}));
						}
						else
						{
							this.报告.Add(this.本地化格式("锻造_警告", new object[] { this.本地化("锻造_请指定词条") }));
						}
						this.消耗本材料(材料);
						break;
					// Raises 品质 by one and clamps it to 1..6; for example 6 stays 6 and 0 becomes
					// 1.
					case 锻造材料base.锻造材料类型.品质提升:
						if (材料.特殊词条引用 != null && this.置入装备.词条列表.Contains(材料.特殊词条引用))
						{
							材料.特殊词条引用.品质 = Mathf.Clamp(材料.特殊词条引用.品质 + 1, 1, 6);
							this.报告.Add(this.本地化格式("锻造_提示", new object[] { this.本地化("锻造_词条品质提升成功") }));
						}
						else
						{
							this.报告.Add(this.本地化格式("锻造_警告", new object[] { this.本地化("锻造_请指定词条") }));
						}
						this.消耗本材料(材料);
						break;
					// Targets the first unlocked negative in list order, not a random one, and
					// replaces it with a random pool entry.
					case 锻造材料base.锻造材料类型.负面转化:
					{
						词条base 负面目标 = this.置入装备.词条列表.FirstOrDefault((词条base t) => t != null && !t.正面词条 && !this.锻造锁定词条.Contains(t));
						List<词条base> 小池2 = this.获取当前锻造材料词条池(材料, 禁锻造集合);
						if (负面目标 != null && 小池2.Count > 0)
						{
							this.移除词条并清理锁定(负面目标);
							词条base 替换 = this.添加词条到装备(this.获取随机词条(小池2));
							if (替换 != null)
							{
								this.报告.Add(this.本地化格式("锻造_成功替换", new object[] { this.本地化(替换.词条名称) }));
							}
						}
						else
						{
							this.报告.Add(this.本地化格式("锻造_警告", new object[] { this.本地化("锻造_装备上没有负面") }));
						}
						this.消耗本材料(材料);
						break;
					}
					// Unlike 随机词条, the replacement may share the target's name, and the material
					// is consumed even when no replacement happens.
					case 锻造材料base.锻造材料类型.单条替换:
					{
						List<词条base> 小池3 = this.获取当前锻造材料词条池(材料, 禁锻造集合);
						if (材料.特殊词条引用 != null && this.置入装备.词条列表.Contains(材料.特殊词条引用) && 小池3.Count > 0)
						{
							this.移除词条并清理锁定(材料.特殊词条引用);
							词条base 替换2 = this.添加词条到装备(this.获取随机词条(小池3));
							if (替换2 != null)
							{
								this.报告.Add(this.本地化格式("锻造_成功替换", new object[] { this.本地化(替换2.词条名称) }));
							}
						}
						else
						{
							this.报告.Add(this.本地化格式("锻造_警告", new object[] { this.本地化("锻造_请指定词条") }));
						}
						this.消耗本材料(材料);
						break;
					}
					// Adds a fresh copy of the designated 词条 by name and keeps the original. If no
					// loaded material's pool contains that name, nothing is added or reported, yet
					// the material is still consumed.
					case 锻造材料base.锻造材料类型.词条转移:
						if (材料.特殊词条引用 != null && this.置入装备.词条列表.Contains(材料.特殊词条引用) && this.置入装备.词条列表.Count < 5)
						{
							词条base 预制体模板 = this.按名称查找词条预制体(材料.特殊词条引用.词条名称, 禁锻造集合);
							词条base 新实例 = this.添加词条到装备(预制体模板);
							if (新实例 != null)
							{
								this.报告.Add(this.本地化格式("锻造_成功增加词条", new object[] { this.本地化(新实例.词条名称) }));
							}
						}
						else
						{
							this.报告.Add(this.本地化格式("锻造_警告", new object[] { this.本地化("锻造_词条转移失败") }));
						}
						this.消耗本材料(材料);
						break;
					// Works in two uses. The first records the current 词条 names. The second
					// removes unlocked 词条, re-adds prefabs by recorded name until 5 are present
					// (names not found in any slot pool are skipped), then clears the template.
					// 刷新锻造台 and OnDisable also clear it.
					case 锻造材料base.锻造材料类型.镜像记录:
						if (this.镜像模板词条名称.Count == 0)
						{
							this.镜像模板词条名称 = (from t in this.置入装备.词条列表
							where t != null
							select t.词条名称).ToList<string>();
							this.报告.Add(this.本地化格式("锻造_提示", new object[] { this.本地化("锻造_已记录词条模板") }));
						}
						else
						{
							List<词条base> 待移除 = this.置入装备.词条列表.Where((词条base t) => t != null && !this.锻造锁定词条.Contains(t)).ToList<词条base>();
							foreach (词条base 词条 in 待移除)
							{
								this.移除词条并清理锁定(词条);
							}
							foreach (string 目标名称 in this.镜像模板词条名称)
							{
								if (this.置入装备.词条列表.Count >= 5)
								{
									break;
								}
								词条base 预制体模板 = this.按名称查找词条预制体(目标名称, 禁锻造集合);
								if (预制体模板 != null)
								{
									this.添加词条到装备(预制体模板);
								}
							}
							this.报告.Add(this.本地化格式("锻造_提示", new object[] { this.本地化("锻造_已应用词条模板") }));
							this.镜像模板词条名称.Clear();
						}
						this.消耗本材料(材料);
						break;
					// Only reports the material's localized name; no 词条 change happens, and the
					// material is consumed.
					case 锻造材料base.锻造材料类型.自定义:
						this.报告.Add(this.本地化格式("锻造_提示", new object[]
						{
							this.本地化格式("锻造_自定义效果未实现", new object[]
							{
								(材料.材料 != null) ? LocalizationManager.GetTranslation(材料.材料.物品名字, true, 0, true, false, null, null, true) : this.本地化("锻造_未指定")
							})
						}));
						this.消耗本材料(材料);
						break;
					}
				}
			}
		}
		// The description is regenerated once after all slots rather than after each material.
		this.置入装备.生成描述(true);
		this.刷新所有材料项();
		try
		{
			if (新手引导管理器.Instance != null)
			{
				新手引导管理器.Instance.添加词条完成();
			}
		}
		catch
		{
		}
		if (!this.自动锻造静默模式)
		{
			this.开始制作报告();
		}
	}

	/// <summary>
	/// Destroys the whole material object regardless of stack size, unlike 自动锻造消耗一个材料, then empties
	/// the slot and resets its designation.
	/// </summary>
	private void 消耗本材料(材料项 mi)
	{
		UnityEngine.Object.Destroy(mi.材料.gameObject);
		mi.材料 = null;
		mi.重置指定词条状态();
		mi.刷新();
	}

	private void 刷新所有材料项()
	{
		foreach (object obj in this.锻造材料容器)
		{
			Transform transform = (Transform)obj;
			材料项 component = transform.GetComponent<材料项>();
			if (component != null)
			{
				component.刷新();
			}
		}
	}

	/// <summary>
	/// Always removes the 词条 from the list; the child object is destroyed only when 词条容器 and the
	/// 词条's GameObject still exist. The backward search stops at the first child whose component is
	/// that 词条.
	/// </summary>
	private void RemoveEntry(EquipBase 装备, 词条base 词条)
	{
		装备.词条列表.Remove(词条);
		if (!(装备.词条容器 != null) || !(词条.gameObject != null))
		{
			return;
		}
		for (int i = 装备.词条容器.childCount - 1; i >= 0; i--)
		{
			Transform transform = 装备.词条容器.GetChild(i);
			if (transform.GetComponent<词条base>() == 词条)
			{
				UnityEngine.Object.Destroy(transform.gameObject);
				return;
			}
		}
	}

	/// <summary>
	/// In silent mode any report coroutine is stopped and the overlay hidden instead of showing
	/// anything; otherwise a running report is restarted from scratch.
	/// </summary>
	private void 开始制作报告()
	{
		if (this.自动锻造静默模式)
		{
			if (this.报告协程 != null)
			{
				base.StopCoroutine(this.报告协程);
				this.报告协程 = null;
			}
			if (this.锻造警告 != null)
			{
				this.锻造警告.SetActive(false);
				return;
			}
		}
		else
		{
			if (this.报告协程 != null)
			{
				base.StopCoroutine(this.报告协程);
			}
			this.报告协程 = base.StartCoroutine(this.制作报告());
		}
	}

	/// <summary>
	/// Clears old rows and shows the overlay. Auto report mode shows all lines at once and holds
	/// for max(0.5, 自动锻造报告停留秒). Normal mode adds one line every 0.5 s and then holds 1.5 s; for
	/// example, 3 lines take 0.5 × 3 + 1.5 = 3.0 s. Afterwards it hides the overlay and clears the
	/// mode and the coroutine handle.
	/// </summary>
	public IEnumerator 制作报告()
	{
		if (this.报告容器.childCount > 0)
		{
			foreach (object obj in this.报告容器)
			{
				Transform transform = (Transform)obj;
				UnityEngine.Object.Destroy(transform.gameObject);
			}
		}
		this.锻造警告.SetActive(true);
		if (this.自动锻造报告模式)
		{
			for (int k = 0; k < this.报告.Count; k++)
			{
				UnityEngine.Object.Instantiate<GameObject>(this.报告项, this.报告容器).GetComponent<TextMeshProUGUI>().text = this.报告[k];
			}
			yield return new WaitForSeconds(Mathf.Max(0.5f, this.自动锻造报告停留秒));
		}
		else
		{
			for (int i = 0; i < this.报告.Count; i++)
			{
				yield return new WaitForSeconds(0.5f);
				UnityEngine.Object.Instantiate<GameObject>(this.报告项, this.报告容器).GetComponent<TextMeshProUGUI>().text = this.报告[i];
			}
			yield return new WaitForSeconds(1.5f);
		}
		this.锻造警告.SetActive(false);
		this.自动锻造报告模式 = false;
		this.报告协程 = null;
	}

	/// <summary>
	/// Replaces the report with one line in auto report mode, with a hold of at least 0.5 s. In
	/// silent mode 开始制作报告 only hides the overlay, so the line is not shown.
	/// </summary>
	public void 显示自动锻造提示(string 文本, float 停留秒 = 2f)
	{
		this.报告.Clear();
		this.报告.Add(文本);
		this.自动锻造报告模式 = true;
		this.自动锻造报告停留秒 = Mathf.Max(0.5f, 停留秒);
		this.开始制作报告();
	}

	/// <summary>
	/// Writes into the first child's TMP text of the shared tooltip; a missing 层级 or tooltip makes
	/// this a no-op.
	/// </summary>
	private void 显示小提示(string 文本)
	{
		if (层级.Instance == null || 层级.Instance.小提示框 == null)
		{
			return;
		}
		层级.Instance.小提示框.SetActive(true);
		TextMeshProUGUI text = 层级.Instance.小提示框.transform.GetChild(0)?.GetComponent<TextMeshProUGUI>();
		if (text != null)
		{
			text.text = 文本;
		}
		if (GamePlay.Instance != null)
		{
			GamePlay.Instance.Q弹UI(层级.Instance.小提示框.transform);
		}
	}

	public void 重置自动锻造最新结果()
	{
		this.自动锻造最新词条 = null;
		this.自动锻造最新结果文本 = string.Empty;
	}

	/// <summary>
	/// The text is empty for a null 词条, otherwise a localized sentence naming it; the auto forger
	/// reads both fields after each step.
	/// </summary>
	public void 记录自动锻造最新词条(词条base 词条)
	{
		this.自动锻造最新词条 = 词条;
		this.自动锻造最新结果文本 = ((词条 != null) ? this.本地化格式("自动锻造_UI_本轮抽到词条", new object[] { this.本地化(词条.词条名称) }) : string.Empty);
	}

	/// <summary>
	/// A null 词条 is never usable; with no placed equipment any non-null 词条 passes.
	/// </summary>
	private bool 自动锻造词条部位可用于当前装备(词条base 词条)
	{
		if (词条 == null)
		{
			return false;
		}
		return this.置入装备 == null || 词条.是否可用于锻造装备(this.置入装备);
	}

	/// <summary>
	/// First half of an auto step. It builds the 词条 instance with no parent and hidden, so the
	/// equipment is unchanged, then takes one material. If taking the material fails, the instance
	/// is destroyed and false returned. The caller must then commit the instance with 自动锻造提交词条结果 or
	/// discard it with 自动锻造丢弃词条结果.
	/// </summary>
	public bool 自动锻造应用词条结果(锻造材料base.锻造材料类型 锻造类型, 材料项 材料槽, string 材料名, 词条base 词条预制体, 词条base 指定替换词条, out 词条base 新词条, out string 错误)
	{
		新词条 = null;
		错误 = string.Empty;
		this.重置自动锻造最新结果();
		if (this.置入装备 == null || this.置入装备.词条容器 == null)
		{
			错误 = this.本地化("自动锻造_UI_当前没有可操作装备");
			return false;
		}
		if (词条预制体 == null)
		{
			错误 = this.本地化("自动锻造_UI_当前词条池为空");
			return false;
		}
		if (!this.自动锻造词条部位可用于当前装备(词条预制体))
		{
			错误 = this.本地化("锻造_词条部位不匹配");
			return false;
		}
		新词条 = this.创建词条实例(词条预制体, null);
		if (新词条 == null)
		{
			错误 = this.本地化("自动锻造_UI_生成本轮词条失败");
			return false;
		}
		新词条.gameObject.SetActive(false);
		if (!this.自动锻造消耗一个材料(材料槽, 材料名))
		{
			if (新词条 != null && 新词条.gameObject != null)
			{
				UnityEngine.Object.Destroy(新词条.gameObject);
			}
			错误 = this.本地化("自动锻造_UI_材料扣减失败");
			return false;
		}
		return true;
	}

	/// <summary>
	/// Same as 自动锻造应用词条结果 but without taking any material.
	/// </summary>
	public bool 自动锻造应用词条结果_跳过材料(词条base 词条预制体, out 词条base 新词条, out string 错误)
	{
		新词条 = null;
		错误 = string.Empty;
		this.重置自动锻造最新结果();
		if (this.置入装备 == null || this.置入装备.词条容器 == null)
		{
			错误 = this.本地化("自动锻造_UI_当前没有可操作装备");
			return false;
		}
		if (词条预制体 == null)
		{
			错误 = this.本地化("自动锻造_UI_当前词条池为空");
			return false;
		}
		if (!this.自动锻造词条部位可用于当前装备(词条预制体))
		{
			错误 = this.本地化("锻造_词条部位不匹配");
			return false;
		}
		新词条 = this.创建词条实例(词条预制体, null);
		if (新词条 == null)
		{
			错误 = this.本地化("自动锻造_UI_生成本轮词条失败");
			return false;
		}
		新词条.gameObject.SetActive(false);
		return true;
	}

	/// <summary>
	/// Second half of an auto step. A replacement happens when the designated 词条 is still on the
	/// equipment; 随机词条 and 单条替换 fail without one, and other types fail at 5 词条. Every rejection
	/// destroys the instance, so the caller must not reuse it. On success it is reparented without
	/// keeping world position, activated, added once, recorded, and the description is rebuilt.
	/// </summary>
	public bool 自动锻造提交词条结果(锻造材料base.锻造材料类型 锻造类型, 词条base 指定替换词条, 词条base 新词条, out string 错误)
	{
		错误 = string.Empty;
		if (this.置入装备 == null || this.置入装备.词条容器 == null)
		{
			错误 = this.本地化("自动锻造_UI_当前没有可操作装备");
			return false;
		}
		if (新词条 == null || 新词条.gameObject == null)
		{
			错误 = this.本地化("自动锻造_UI_没有可提交词条");
			return false;
		}
		if (!this.自动锻造词条部位可用于当前装备(新词条))
		{
			UnityEngine.Object.Destroy(新词条.gameObject);
			错误 = this.本地化("锻造_词条部位不匹配");
			return false;
		}
		bool 需要替换 = 指定替换词条 != null && this.置入装备.词条列表.Contains(指定替换词条);
		if (需要替换 || 锻造类型 == 锻造材料base.锻造材料类型.随机词条 || 锻造类型 == 锻造材料base.锻造材料类型.单条替换)
		{
			if (!需要替换)
			{
				UnityEngine.Object.Destroy(新词条.gameObject);
				错误 = this.本地化("自动锻造_UI_指定替换词条已丢失");
				return false;
			}
			this.移除词条并清理锁定(指定替换词条);
		}
		else if (this.置入装备.词条列表.Count >= 5)
		{
			UnityEngine.Object.Destroy(新词条.gameObject);
			错误 = this.本地化("自动锻造_UI_装备词条已满");
			return false;
		}
		if (新词条.transform.parent != this.置入装备.词条容器)
		{
			新词条.transform.SetParent(this.置入装备.词条容器, false);
		}
		新词条.父装备 = this.置入装备;
		if (!新词条.gameObject.activeSelf)
		{
			新词条.gameObject.SetActive(true);
		}
		if (!this.置入装备.词条列表.Contains(新词条))
		{
			this.置入装备.词条列表.Add(新词条);
		}
		this.记录自动锻造最新词条(新词条);
		this.记录添加词条相关进度(新词条);
		this.置入装备.生成描述(true);
		return true;
	}

	public void 自动锻造丢弃词条结果(词条base 词条)
	{
		if (词条 != null && 词条.gameObject != null)
		{
			UnityEngine.Object.Destroy(词条.gameObject);
		}
	}

	/// <summary>
	/// A slot with a stack above 1 loses one unit; a last unit destroys the material and empties
	/// the slot. Without a slot, the first child of the toolkit inventory with an ordinal name
	/// match and 数量 &gt; 0 is decremented or destroyed, and the toolkit UI is refreshed. For
	/// example, a stack of 3 becomes 2.
	/// </summary>
	private bool 自动锻造消耗一个材料(材料项 材料槽, string 材料名)
	{
		if (材料槽 != null && 材料槽.材料 != null)
		{
			if (材料槽.材料.数量 > 1)
			{
				材料槽.材料.数量--;
				材料槽.刷新();
				return true;
			}
			UnityEngine.Object.Destroy(材料槽.材料.gameObject);
			材料槽.材料 = null;
			材料槽.重置指定词条状态();
			材料槽.刷新();
			return true;
		}
		Transform 工具小包 = (GamePlay.Instance != null) ? GamePlay.Instance.锻造工具小包库存 : null;
		if (工具小包 == null || string.IsNullOrWhiteSpace(材料名))
		{
			return false;
		}
		for (int i = 0; i < 工具小包.childCount; i++)
		{
			锻造材料base 材料 = 工具小包.GetChild(i).GetComponent<锻造材料base>();
			if (!(材料 == null) && 材料.数量 > 0 && string.Equals(材料.物品名字, 材料名, StringComparison.Ordinal))
			{
				if (材料.数量 > 1)
				{
					材料.数量--;
				}
				else
				{
					UnityEngine.Object.Destroy(材料.gameObject);
				}
				锻造工具包 工具包 = (GamePlay.Instance != null) ? GamePlay.Instance.GetComponentInChildren<锻造工具包>(true) : null;
				if (工具包 != null)
				{
					工具包.刷新工具包();
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// While an inventory drag is active it only flags 进入置入 and hides the tooltip; otherwise it
	/// shows the tooltip for the placed equipment, or hides it when none is placed.
	/// </summary>
	public void 鼠标进入置入()
	{
		if (GamePlay.Instance.库存管理.拖拽替身.gameObject.activeSelf)
		{
			this.进入置入 = true;
			if (层级.Instance != null && 层级.Instance.装备提示框 != null)
			{
				层级.Instance.装备提示框.SetActive(false);
				return;
			}
		}
		else
		{
			if (this.置入装备 != null)
			{
				Transform transform = 层级.Instance.装备提示框.transform;
				transform.gameObject.SetActive(true);
				装备提示框 component = transform.GetComponent<装备提示框>();
				component.穿戴人 = this.置入装备.穿戴者;
				component.对应装备 = this.置入装备;
				component.刷新(false, false, false);
				return;
			}
			if (层级.Instance != null && 层级.Instance.装备提示框 != null)
			{
				层级.Instance.装备提示框.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Clears the drop flag and hides the equipment tooltip.
	/// </summary>
	public void 鼠标离开置入()
	{
		this.进入置入 = false;
		Transform transform = 层级.Instance.装备提示框.transform;
		if (transform != null)
		{
			transform.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Auto forging is stopped before the sacrifice check, so a click during an active sacrifice
	/// still ends auto forging but keeps the equipment. Materials are not cleared here; the next
	/// Update sees no equipment and runs 刷新锻造台.
	/// </summary>
	public void click_移除置入()
	{
		声音.Instance.播放UI按钮();
		this.停止自动锻造();
		献祭装备面板UI 献祭装备 = this.获取献祭装备面板();
		if (献祭装备 != null && 献祭装备.gameObject.activeInHierarchy && 献祭装备.是否献祭进行中())
		{
			return;
		}
		this.置入装备 = null;
		this.置入装备图标.SetActive(false);
		this.删掉置入图标.SetActive(false);
		this.置入装备背景.SetActive(false);
		this.刷新开孔();
		献祭装备面板UI 献祭装备2 = this.获取献祭装备面板();
		if (献祭装备2 != null && 献祭装备2.gameObject.activeInHierarchy)
		{
			献祭装备2.同步目标装备();
		}
	}

	/// <summary>
	/// Runs on every disable, including the SetActive(false) inside 关闭UI, so all runtime state,
	/// including the attribute-panel flag, is cleared.
	/// </summary>
	private void OnDisable()
	{
		this.停止自动锻造();
		this.结束自动锻造上下文();
		this.关闭升级宝石面板();
		this.置入装备 = null;
		this.清空材料();
		this.刷新开孔();
		this.清除报告();
		this.锻造锁定词条.Clear();
		this.镜像模板词条名称.Clear();
		this.由属性面板装备槽进入 = false;
	}

	/// <summary>
	/// Each child of 锻造材料容器 must carry a 材料项, since 删掉材料 is called on the GetComponent result
	/// directly.
	/// </summary>
	public void 清空材料()
	{
		foreach (object obj in this.锻造材料容器)
		{
			Transform transform = (Transform)obj;
			transform.GetComponent<材料项>().删掉材料();
		}
		this.有材料 = false;
	}

	/// <summary>
	/// Clears the designation source and each slot's designation; a null container is skipped.
	/// </summary>
	private void 清理材料指定状态()
	{
		if (this.锻造材料容器 == null)
		{
			return;
		}
		this.当前指定来源材料项 = null;
		foreach (object obj in this.锻造材料容器)
		{
			Transform transform = (Transform)obj;
			材料项 材料 = transform.GetComponent<材料项>();
			if (材料 != null)
			{
				材料.重置指定词条状态();
			}
		}
	}

	/// <summary>
	/// Finds or adds the executor on this GameObject; the back-reference is set only when the field
	/// was empty.
	/// </summary>
	public 自动锻造执行器 获取自动锻造器()
	{
		if (this.自动锻造器 == null)
		{
			this.自动锻造器 = base.GetComponent<自动锻造执行器>();
			if (this.自动锻造器 == null)
			{
				this.自动锻造器 = base.gameObject.AddComponent<自动锻造执行器>();
			}
			this.自动锻造器.锻造台 = this;
		}
		return this.自动锻造器;
	}

	/// <summary>
	/// Stops an existing executor without creating one, ends the auto context, cancels any report
	/// and hides the overlay.
	/// </summary>
	public void 停止自动锻造()
	{
		if (this.自动锻造器 != null)
		{
			this.自动锻造器.停止自动锻造();
		}
		this.结束自动锻造上下文();
		this.自动锻造报告模式 = false;
		if (this.报告协程 != null)
		{
			base.StopCoroutine(this.报告协程);
			this.报告协程 = null;
		}
		this.锻造警告.SetActive(false);
	}

	public void 打开升级宝石面板(镶嵌项 镶嵌项)
	{
		升级宝石面板UI 面板 = this.获取升级宝石面板();
		if (面板 == null)
		{
			Debug.LogWarning("[锻造台UI] 未找到升级宝石面板UI脚本，无法打开宝石强化面板。");
			return;
		}
		面板.打开(this, 镶嵌项);
	}

	public void 关闭升级宝石面板()
	{
		升级宝石面板UI 面板 = this.获取升级宝石面板();
		if (面板 != null)
		{
			面板.关闭面板();
		}
	}

	/// <summary>
	/// Tries a direct child named "升级宝石面板" first, then any instance in the scene including inactive
	/// ones; a null result is retried on the next call.
	/// </summary>
	public 升级宝石面板UI 获取升级宝石面板()
	{
		if (this.升级宝石面板脚本 != null)
		{
			return this.升级宝石面板脚本;
		}
		Transform transform = base.transform.Find("升级宝石面板");
		if (transform != null)
		{
			this.升级宝石面板脚本 = transform.GetComponent<升级宝石面板UI>();
		}
		if (this.升级宝石面板脚本 == null)
		{
			this.升级宝石面板脚本 = UnityEngine.Object.FindFirstObjectByType<升级宝石面板UI>(FindObjectsInactive.Include);
		}
		return this.升级宝石面板脚本;
	}

	/// <summary>
	/// Inspector fallback pools, read only when the global asset has no material entries.
	/// </summary>
	public List<锻造台UI.材料词条池配置> 材料词条池配置表 = new List<锻造台UI.材料词条池配置>();

	public List<锻造台UI.元素词条映射> 元素词条映射表 = new List<锻造台UI.元素词条映射>();

	public List<string> 本地禁锻造词条名列表 = new List<string>();

	/// <summary>
	/// Material name to pool configuration, rebuilt lazily by 获取场景配置材料词条池.
	/// </summary>
	private Dictionary<string, 锻造台UI.材料词条池配置> 材料名字词条池映射 = new Dictionary<string, 锻造台UI.材料词条池配置>();

	/// <summary>
	/// Locked 词条 by reference; a lock ends when the 词条 is removed through 移除词条并清理锁定 or the set is
	/// cleared.
	/// </summary>
	private HashSet<词条base> 锻造锁定词条 = new HashSet<词条base>();

	/// <summary>
	/// Names recorded by the first 镜像记录 use; empty means the next use records.
	/// </summary>
	private List<string> 镜像模板词条名称 = new List<string>();

	/// <summary>
	/// Names that 是否禁锻造词条 rejects regardless of configuration, compared ordinally.
	/// </summary>
	private static readonly HashSet<string> 非法锻造词条键 = new HashSet<string>(StringComparer.Ordinal)
	{
		"武器词条_通用附加伤害",
		"武器词条_通用附加伤害附加伤害",
		"武器词条_通用吸血",
		"武器词条_雪女之魂",
		"词条_物理精通",
		"词条_溢出",
		"词条_勒索",
		"词条_绩效奖金",
		"词条_赔偿",
		"词条_保护费",
		"技能_返还"
	};

	/// <summary>
	/// The equipment being forged; null or destroyed means the bench is empty.
	/// </summary>
	public EquipBase 置入装备;

	public Transform 锻造材料容器;

	public Transform 挖孔容器;

	public Transform 报告容器;

	public GameObject 报告项;

	public GameObject 锻造警告;

	public bool 有材料;

	/// <summary>
	/// Lines collected during one forge pass and shown by 制作报告.
	/// </summary>
	public List<string> 报告 = new List<string>();

	public GameObject 指定词条UI;

	public Transform 指定词条容器;

	public GameObject 指定词条项;

	public GameObject 置入装备图标;

	public GameObject 置入装备背景;

	public bool 进入置入;

	public Transform 临时材料容器;

	/// <summary>
	/// The slot whose designation list is open; copied into each list row as 父材料.
	/// </summary>
	public 材料项 当前指定来源材料项;

	private 锻造词条池配置 锻造词条池配置资源;

	private Coroutine 报告协程;

	private 自动锻造执行器 自动锻造器;

	private 升级宝石面板UI 升级宝石面板脚本;

	private Button 自动锻造入口按钮;

	private Image 自动锻造入口按钮背景;

	private TextMeshProUGUI 自动锻造入口按钮文本;

	private const int 自动锻造解锁冒险等级 = 101;

	private const int 献祭装备解锁冒险等级 = 500;

	private const string 献祭装备解锁等级不足Key = "献祭装备_解锁等级不足";

	private const string 献祭装备面板缺失Key = "献祭装备_面板缺失";

	private static readonly Color 自动锻造按钮启用颜色 = new Color(1f, 1f, 1f, 1f);

	private static readonly Color 自动锻造按钮禁用颜色 = new Color(0.5f, 0.5f, 0.5f, 1f);

	/// <summary>
	/// int.MinValue never equals a real level, so the first refresh always runs.
	/// </summary>
	private int 上次自动锻造解锁状态等级 = int.MinValue;

	public Button 献祭装备入口按钮;

	public Image 献祭装备入口按钮背景;

	public TextMeshProUGUI 献祭装备入口按钮文本;

	private int 上次献祭装备解锁状态等级 = int.MinValue;

	/// <summary>
	/// Set after the empty-state reset so Update runs it only once per empty period.
	/// </summary>
	private bool 已刷新空状态;

	[NonSerialized]
	public bool 由属性面板装备槽进入;

	[NonSerialized]
	public float 自动锻造报告停留秒 = 3f;

	[NonSerialized]
	public bool 自动锻造报告模式;

	[NonSerialized]
	public bool 自动锻造静默模式;

	[NonSerialized]
	public EquipBase 自动锻造锁定装备;

	[NonSerialized]
	public 词条base 自动锻造最新词条;

	[NonSerialized]
	public string 自动锻造最新结果文本 = string.Empty;

	/// <summary>
	/// Paired with 自动锻造记录过锁定状态: the equipment's lock flag saved by 开始自动锻造上下文 and restored by
	/// 结束自动锻造上下文.
	/// </summary>
	private bool 自动锻造前装备锁定状态;

	private bool 自动锻造记录过锁定状态;

	public GameObject 删掉置入图标;

	public 献祭装备面板UI 献祭装备面板;

	/// <summary>
	/// One material's inspector pool; 锻造类型 is copied when built from the global asset, but pool
	/// lookup reads only 材料名字 and 词条池.
	/// </summary>
	[Serializable]
	public class 材料词条池配置
	{
		public 材料词条池配置()
		{
		}

		public string 材料名字;

		public 锻造材料base.锻造材料类型 锻造类型;

		public List<词条base> 词条池 = new List<词条base>();
	}

	/// <summary>
	/// Inspector whitelist of 词条 names for one element type, used when the global asset has no
	/// non-empty mapping.
	/// </summary>
	[Serializable]
	public class 元素词条映射
	{
		public 元素词条映射()
		{
		}

		public 锻造材料base.锻造材料类型 元素类型;

		public List<string> 词条名称白名单 = new List<string>();
	}
}
