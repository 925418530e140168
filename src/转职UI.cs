/*
 * Runs a character job-change panel that has two flows, picked by the private 转生模式 flag. In the
 * regular flow, 大刷新 maps the character's current job to two target jobs. 刷新转职 then fills each tier
 * panel with localized text, two material counts from GamePlay's resource store, and the four 材料够
 * flags. Click_转职1/2 check warehouse space and those flags, and a chain of prompts ends in 开始转职流程,
 * which hands the chosen job to the 选择角色立绘 component. In rebirth mode, 打开转生界面 builds one list item
 * per entry of 可转生职业列表, and a pick goes through a confirm prompt to 执行转生, which sets up that same
 * component for rebirth. When 完成转职 is called it deducts materials (regular flow only), and closing
 * waits until end of frame, then saves and hides.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

public class 转职UI : MonoBehaviour
{
	/// <summary>
	/// Diamond cost used by both 检查转生钻石是否足够 and 尝试扣除转生钻石, and formatted with "N0" into the shortage
	/// message.
	/// </summary>
	private const long 转生消耗钻石 = 0L;

	public Transform 职业层级1;

	public Transform 职业层级2;

	public character.职业 原职业;

	public character.职业 职业1;

	public character.职业 职业2;

	public 升级材料管理 管理;

	public Sprite 按钮素材;

	public Sprite 按钮未达成素材;

	public 大角色属性框 角色;

	/// <summary>
	/// These four flags are written by 刷新转职 and read by Click_转职1/Click_转职2. The digit after 转职 is
	/// the tier (序号), and the trailing digit is the material index plus one.
	/// </summary>
	public bool 转职1材料够1;

	public bool 转职1材料够2;

	public bool 转职2材料够1;

	public bool 转职2材料够2;

	public GameObject 提示确认转职;

	public GameObject 选择立绘UI;

	public GameObject 转生立绘宿主UI;

	public 角色表 js表;

	public GameObject 提示转职;

	public GameObject 提示保留职业UI;

	public GameObject 提示保持原形象UI;

	public GameObject 提示继承原属性UI;

	public GameObject 转生界面UI;

	public Transform 转生职业容器;

	public GameObject 转生职业项预制体;

	public GameObject 提示确认转生;

	public Button 确认转生按钮;

	public Button 取消转生按钮;

	public TextMeshProUGUI 确认转生文本;

	public 层级 层;

	public TMP_FontAsset 锁定字体;

	/// <summary>
	/// Decides whether OnEnable builds the rebirth list or the regular tiers. It also makes Update
	/// close the panel on outside clicks, and makes 完成转职 skip material deduction.
	/// </summary>
	private bool 转生模式;

	/// <summary>
	/// Set by Click_选择转生职业 and passed to the portrait picker as its zy in 执行转生.
	/// </summary>
	private character.职业 待转生职业;

	/// <summary>
	/// 刷新转生职业列表 instantiates one item per entry, in this order, so the rebirth list always shows 24
	/// items.
	/// </summary>
	private static readonly character.职业[] 可转生职业列表 = new character.职业[24]
	{
		character.职业.刺客,
		character.职业.忍者,
		character.职业.暗影猎手,
		character.职业.守墓人,
		character.职业.死亡骑士,
		character.职业.死灵法师,
		character.职业.弓箭手,
		character.职业.猎人,
		character.职业.精灵游侠,
		character.职业.战士,
		character.职业.狂战士,
		character.职业.骑士,
		character.职业.武僧,
		character.职业.剑宗,
		character.职业.气宗,
		character.职业.法师,
		character.职业.冰法师,
		character.职业.雷法师,
		character.职业.炼金术士,
		character.职业.发明家,
		character.职业.火焰术士,
		character.职业.牧师,
		character.职业.主教,
		character.职业.神眷者
	};

	public 控件 控件;

	/// <summary>
	/// Keys are material names after 规范化物品名. Two spellings map to 猎人_钓鱼竿 and two to 简历. A name
	/// missing here resolves to no type, so its count reads 0 and 完成转职 deducts nothing for it.
	/// </summary>
	private static readonly Dictionary<string, 资源UI.资源类型> 名称到资源类型 = new Dictionary<string, 资源UI.资源类型>
	{
		{ "圣水", 资源UI.资源类型.主教_圣水 },
		{ "曲奇", 资源UI.资源类型.主教_曲奇 },
		{ "冰晶蝴蝶", 资源UI.资源类型.冰法师_冰晶蝴蝶 },
		{ "魔镜", 资源UI.资源类型.冰法师_魔镜 },
		{ "汉堡", 资源UI.资源类型.狂战士_汉堡 },
		{ "麻绳", 资源UI.资源类型.狂战士_麻绳 },
		{ "艾草", 资源UI.资源类型.忍者_艾草 },
		{ "铁甲将军", 资源UI.资源类型.忍者_铁甲将军 },
		{ "宠物摇铃", 资源UI.资源类型.猎人_宠物摇铃 },
		{ "钓鱼竿", 资源UI.资源类型.猎人_钓鱼竿 },
		{ "钓鱼杆", 资源UI.资源类型.猎人_钓鱼竿 },
		{ "改名卡", 资源UI.资源类型.改名卡 },
		{ "灵魂石", 资源UI.资源类型.灵魂石 },
		{ "简历", 资源UI.资源类型.简历 },
		{ "佣兵简历", 资源UI.资源类型.简历 },
		{ "遗迹钥匙", 资源UI.资源类型.遗迹钥匙 }
	};

	/// <summary>
	/// True means tier 1 was picked. Click_转职1/2 write it, and 开始转职流程 and 完成转职 read it to choose
	/// between 职业1 and 职业2.
	/// </summary>
	public bool 选择的转职1 = true;

	/// <summary>
	/// Keeps every item spawned for the rebirth list so 清理转生职业项 can destroy them before a rebuild
	/// or when rebirth mode ends.
	/// </summary>
	private readonly List<GameObject> 转生职业项实例 = new List<GameObject>();

	/// <summary>
	/// Reused across clicks; Update clears it before each raycast.
	/// </summary>
	private readonly List<RaycastResult> 转生点击射线结果 = new List<RaycastResult>();

	/// <summary>
	/// Re-fetches the 层级 singleton and rebuilds whichever view the mode flag selects. It then hides
	/// every prompt and the picker, so a reopened panel starts with no dialog showing.
	/// </summary>
	private void OnEnable()
	{
		层 = 层级.Instance;
		// 绑定确认转生按钮 removes each listener before adding it, so repeated enables leave exactly one
		// listener per button.
		绑定确认转生按钮();
		if (转生模式)
		{
			刷新转生职业列表();
		}
		else
		{
			大刷新();
		}
		if (提示确认转职 != null)
		{
			提示确认转职.SetActive(false);
		}
		if (提示确认转生 != null)
		{
			提示确认转生.SetActive(false);
		}
		if (提示保留职业UI != null)
		{
			提示保留职业UI.SetActive(false);
		}
		清理继承原属性入口();
		if (选择立绘UI != null)
		{
			选择立绘UI.SetActive(false);
		}
	}

	/// <summary>
	/// Leaving rebirth mode before hiding means the next OnEnable takes the regular path.
	/// </summary>
	public void Click_关闭()
	{
		声音.Instance.播放UI按钮();
		结束转生模式();
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Closes only the first open prompt in this fixed order and reports the key as handled. If no
	/// prompt is open, it closes the whole panel. It returns false only when the panel itself is
	/// inactive, so the caller can pass Esc on.
	/// </summary>
	public bool 尝试Esc关闭()
	{
		if (!base.gameObject.activeSelf)
		{
			return false;
		}
		if (若激活则关闭(提示确认转职) || 若激活则关闭(提示确认转生) || 若激活则关闭(提示保留职业UI) || 若激活则关闭(提示保持原形象UI) || 若激活则关闭(提示继承原属性UI) || 若激活则关闭(选择立绘UI) || 若激活则关闭(提示转职))
		{
			声音.Instance?.播放UI按钮();
			return true;
		}
		Click_关闭();
		return true;
	}

	/// <summary>
	/// Returns true only when it actually hid an active panel. Null or already hidden panels return
	/// false, which lets the || chain move on to the next candidate.
	/// </summary>
	private static bool 若激活则关闭(GameObject 面板)
	{
		if (面板 == null || !面板.activeSelf)
		{
			return false;
		}
		面板.SetActive(value: false);
		return true;
	}

	/// <summary>
	/// In rebirth mode, a left click whose front UI hit lies outside 转生界面UI (or outside this object
	/// when that is unset) ends rebirth mode and hides the panel. Clicks that hit no UI are
	/// ignored. Clicks are also ignored while 转生界面UI is hidden, for example after 执行转生 has switched
	/// to the portrait picker.
	/// </summary>
	private void Update()
	{
		if (!转生模式 || !base.gameObject.activeInHierarchy || !Input.GetMouseButtonDown(0) || EventSystem.current == null)
		{
			return;
		}
		if (转生界面UI != null && !转生界面UI.activeInHierarchy)
		{
			return;
		}
		PointerEventData pointerEventData = new PointerEventData(EventSystem.current)
		{
			position = Input.mousePosition
		};
		转生点击射线结果.Clear();
		EventSystem.current.RaycastAll(pointerEventData, 转生点击射线结果);
		if (转生点击射线结果.Count == 0)
		{
			return;
		}
		// RaycastAll sorts its results, so index 0 is the front-most UI element under the pointer.
		GameObject 命中物体 = 转生点击射线结果[0].gameObject;
		if (!(命中物体 == null))
		{
			Transform transform = 命中物体.transform;
			Transform transform2 = ((转生界面UI != null) ? 转生界面UI.transform : base.transform);
			// IsChildOf also returns true for the root itself, so a click on the container counts
			// as inside.
			if (!transform.IsChildOf(transform2))
			{
				结束转生模式();
				base.gameObject.SetActive(value: false);
			}
		}
	}

	private void 绑定确认转生按钮()
	{
		if (确认转生按钮 != null)
		{
			确认转生按钮.onClick.RemoveListener(Click_确认转生);
			确认转生按钮.onClick.AddListener(Click_确认转生);
		}
		if (取消转生按钮 != null)
		{
			取消转生按钮.onClick.RemoveListener(Click_取消转生);
			取消转生按钮.onClick.AddListener(Click_取消转生);
		}
	}

	/// <summary>
	/// Depth-first search: a child's own name is tested before its descendants, and an earlier
	/// sibling's whole subtree is searched before a later sibling. The match is a case-sensitive
	/// substring test, which is why 绑定转生职业项 tries "icon", "Icon" and "图标" in turn.
	/// </summary>
	private GameObject 查找子物体包含名称(Transform 根节点, string 名称片段)
	{
		if (根节点 == null || string.IsNullOrEmpty(名称片段))
		{
			return null;
		}
		for (int i = 0; i < 根节点.childCount; i++)
		{
			Transform child = 根节点.GetChild(i);
			if (child.name.Contains(名称片段))
			{
				return child.gameObject;
			}
			GameObject gameObject = 查找子物体包含名称(child, 名称片段);
			if (gameObject != null)
			{
				return gameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// Does nothing when 提示转职 is unassigned. The text is written only if the prompt carries a
	/// TextMeshProUGUI.
	/// </summary>
	private void 显示转职提示文本(string 文本)
	{
		if (提示转职 == null)
		{
			return;
		}
		提示转职.SetActive(value: true);
		TextMeshProUGUI component = 提示转职.GetComponent<TextMeshProUGUI>();
		if (component != null)
		{
			component.text = 文本;
		}
	}

	/// <summary>
	/// Hides the inherit-attributes prompt and forces the picker's 继承原属性 to false. It runs on every
	/// entry and exit path, so that flag is false whenever this class hands off to the picker.
	/// </summary>
	private void 清理继承原属性入口()
	{
		if (提示继承原属性UI != null)
		{
			提示继承原属性UI.SetActive(false);
		}
		if (选择立绘UI != null)
		{
			选择角色立绘 component = 选择立绘UI.GetComponent<选择角色立绘>();
			if (component != null)
			{
				component.继承原属性 = false;
			}
		}
	}

	/// <summary>
	/// Moves the picker under 转生立绘宿主UI, unless that host is unset or is 转生界面UI itself, in which
	/// case it moves under 转生界面UI's parent. 执行转生 hides 转生界面UI right afterwards, and a picker nested
	/// inside it would become inactive in the hierarchy. SetParent with false keeps the picker's
	/// local layout values.
	/// </summary>
	private void 准备转生立绘界面()
	{
		if (选择立绘UI == null)
		{
			return;
		}
		Transform value = ((转生立绘宿主UI != null) ? 转生立绘宿主UI.transform : null);
		if (value == null || (转生界面UI != null && value == 转生界面UI.transform))
		{
			if (转生界面UI != null && 转生界面UI.transform.parent != null)
			{
				value = 转生界面UI.transform.parent;
			}
		}
		if (value != null && 选择立绘UI.transform.parent != value)
		{
			选择立绘UI.transform.SetParent(value, false);
		}
		Transform parent = 选择立绘UI.transform.parent;
		if (parent != null && !parent.gameObject.activeSelf)
		{
			parent.gameObject.SetActive(value: true);
		}
	}

	/// <summary>
	/// Any failure, including a missing GamePlay instance, optionally shows the shortage text and
	/// always hides the rebirth confirm prompt.
	/// </summary>
	public bool 检查转生钻石是否足够(bool 显示提示 = true)
	{
		if (GamePlay.Instance != null && GamePlay.Instance.检查钻石余额(转生消耗钻石))
		{
			return true;
		}
		if (显示提示)
		{
			string 文本 = string.Format(LocalizationManager.GetTranslation("转职_转生钻石不足提示"), 转生消耗钻石.ToString("N0"));
			显示转职提示文本(文本);
		}
		if (提示确认转生 != null)
		{
			提示确认转生.SetActive(value: false);
		}
		return false;
	}

	/// <summary>
	/// Same failure handling as the check above, except the shortage message is shown
	/// unconditionally.
	/// </summary>
	public bool 尝试扣除转生钻石()
	{
		if (GamePlay.Instance != null && GamePlay.Instance.减少钻石(转生消耗钻石))
		{
			return true;
		}
		string 文本 = string.Format(LocalizationManager.GetTranslation("转职_转生钻石不足提示"), 转生消耗钻石.ToString("N0"));
		显示转职提示文本(文本);
		if (提示确认转生 != null)
		{
			提示确认转生.SetActive(value: false);
		}
		return false;
	}

	public void 大刷新()
	{
		转生模式 = false;
		if (提示确认转生 != null)
		{
			提示确认转生.SetActive(value: false);
		}
		清理继承原属性入口();
		设置常规转职区域可见(可见: true);
		设置转生容器可见(可见: false);
		// Jobs not listed in the switch leave 职业1 and 职业2 at their previous values, and the tiers
		// are then drawn from those.
		原职业 = 角色.对应角色.角色职业;
		switch (原职业)
		{
		case character.职业.守墓人:
			职业1 = character.职业.死亡骑士;
			职业2 = character.职业.死灵法师;
			break;
		case character.职业.战士:
			职业1 = character.职业.狂战士;
			职业2 = character.职业.骑士;
			break;
		case character.职业.法师:
			职业1 = character.职业.雷法师;
			职业2 = character.职业.冰法师;
			break;
		case character.职业.牧师:
			职业1 = character.职业.主教;
			职业2 = character.职业.神眷者;
			break;
		case character.职业.弓箭手:
			职业1 = character.职业.精灵游侠;
			职业2 = character.职业.猎人;
			break;
		case character.职业.武僧:
			职业1 = character.职业.剑宗;
			职业2 = character.职业.气宗;
			break;
		case character.职业.炼金术士:
			职业1 = character.职业.发明家;
			职业2 = character.职业.火焰术士;
			break;
		case character.职业.刺客:
			职业1 = character.职业.忍者;
			职业2 = character.职业.暗影猎手;
			break;
		}
		// The 序号 values 1 and 2 select which pair of 材料够 flags 刷新转职 writes.
		刷新转职(职业层级1, 职业1, 1);
		刷新转职(职业层级2, 职业2, 2);
	}

	public void 打开转生界面()
	{
		// The mode is set before SetActive so that an OnEnable fired by activation already builds
		// the rebirth list. The explicit rebuild below clears that first set, so no duplicates
		// remain.
		转生模式 = true;
		base.gameObject.SetActive(value: true);
		if (转生界面UI != null)
		{
			转生界面UI.SetActive(value: true);
		}
		刷新转生职业列表();
		if (提示确认转职 != null)
		{
			提示确认转职.SetActive(value: false);
		}
		if (提示确认转生 != null)
		{
			提示确认转生.SetActive(value: false);
		}
		if (提示保留职业UI != null)
		{
			提示保留职业UI.SetActive(value: false);
		}
		清理继承原属性入口();
		if (选择立绘UI != null)
		{
			选择立绘UI.SetActive(value: false);
		}
	}

	/// <summary>
	/// Clears old items first, so repeated calls leave a single set. If the container or prefab is
	/// missing, it logs a warning and leaves the container empty.
	/// </summary>
	private void 刷新转生职业列表()
	{
		层 = 层级.Instance;
		设置常规转职区域可见(可见: false);
		设置转生容器可见(可见: true);
		清理转生职业项();
		if (转生职业容器 == null || 转生职业项预制体 == null)
		{
			Debug.LogWarning("[转生] 请在转生界面控制器上强绑定转生职业容器和转生职业项预制体");
			return;
		}
		character.职业[] array = 可转生职业列表;
		foreach (character.职业 职业 in array)
		{
			GameObject obj = UnityEngine.Object.Instantiate(转生职业项预制体, 转生职业容器);
			obj.name = $"转生职业项_{职业}";
			转生职业项实例.Add(obj);
			绑定转生职业项(obj, 职业);
		}
	}

	private void 绑定转生职业项(GameObject 项, character.职业 职业)
	{
		// An icon or label that isn't found is skipped, so a prefab without one of these children
		// still works for the parts it has.
		Image component = 查找子物体包含名称(项.transform, "icon")?.GetComponent<Image>();
		if (component == null)
		{
			component = (查找子物体包含名称(项.transform, "Icon")?.GetComponent<Image>() ?? 查找子物体包含名称(项.transform, "图标")?.GetComponent<Image>());
		}
		if (component != null && 层级.Instance != null)
		{
			component.sprite = 层级.Instance.获取图标(职业);
			component.preserveAspect = true;
		}
		TextMeshProUGUI componentInChildrenByName = 查找子物体包含名称(项.transform, "职业名")?.GetComponent<TextMeshProUGUI>();
		if (componentInChildrenByName != null)
		{
			componentInChildrenByName.text = 获取职业本地化名(职业);
		}
		Button component2 = 查找子物体包含名称(项.transform, "选择")?.GetComponent<Button>();
		if (component2 != null)
		{
			// Clearing listeners first means the button triggers only this item's job.
			component2.onClick.RemoveAllListeners();
			character.职业 捕获职业 = 职业;
			component2.onClick.AddListener(delegate
			{
				Click_选择转生职业(捕获职业);
			});
		}
	}

	/// <summary>
	/// With a confirm prompt assigned, this only records the job and shows the localized
	/// confirmation. Without one, rebirth starts at once.
	/// </summary>
	private void Click_选择转生职业(character.职业 职业)
	{
		声音.Instance.播放UI按钮();
		待转生职业 = 职业;
		if (提示确认转生 != null)
		{
			提示确认转生.SetActive(value: true);
			if (确认转生文本 != null)
			{
				确认转生文本.text = string.Format(LocalizationManager.GetTranslation("转职_转生确认提示"), 获取职业本地化名(职业));
			}
		}
		else
		{
			执行转生();
		}
	}

	/// <summary>
	/// Looks up "职业_" plus the enum name, for example key "职业_忍者". It falls back to the bare enum
	/// name when the translation is null or empty.
	/// </summary>
	private string 获取职业本地化名(character.职业 职业)
	{
		string text = LocalizationManager.GetTranslation("职业_" + 职业.ToString());
		if (!string.IsNullOrEmpty(text))
		{
			return text;
		}
		return 职业.ToString();
	}

	public void Click_确认转生()
	{
		声音.Instance.播放UI按钮();
		执行转生();
	}

	public void Click_取消转生()
	{
		声音.Instance.播放UI按钮();
		if (提示确认转生 != null)
		{
			提示确认转生.SetActive(value: false);
		}
	}

	private void 执行转生()
	{
		if (角色 == null || 角色.对应角色 == null || 选择立绘UI == null)
		{
			return;
		}
		character 对应角色 = 角色.对应角色;
		// Stops quietly, only closing the confirm prompt, when the character already has 2
		// rebirths or its level is below the requirement. Example: 转生次数 0 and level 4999 against a
		// requirement of 5000 is blocked.
		if (对应角色.转生次数 >= 2 || 对应角色.level < 获取转生需求等级(对应角色))
		{
			if (提示确认转生 != null)
			{
				提示确认转生.SetActive(value: false);
			}
			return;
		}
		选择角色立绘 component = 选择立绘UI.GetComponent<选择角色立绘>();
		if (component == null)
		{
			Debug.LogWarning("[转生] 选择立绘UI缺少选择角色立绘组件。");
			return;
		}
		// Missing tables are filled from js表 or the 层级 singleton. If either table is still null, a
		// warning is logged and the picker is not opened.
		component.提示转职UI = this;
		if (component.角色表 == null)
		{
			component.角色表 = ((js表 != null) ? js表 : 层级.Instance?.角色表);
		}
		if (component.技能表 == null && 层级.Instance != null)
		{
			component.技能表 = 层级.Instance.技能管理器;
		}
		if (component.角色表 == null || component.技能表 == null)
		{
			Debug.LogWarning("[转生] 角色表或技能表未绑定，无法进入转生立绘选择。");
			return;
		}
		准备转生立绘界面();
		component.转生模式 = true;
		// Example: 转生次数 1 and 品质 9 give targets 2 and 10. A 品质 of 10 stays 10 because of the
		// clamp.
		component.转生目标次数 = Mathf.Clamp(对应角色.转生次数 + 1, 0, 2);
		component.转生目标品质 = Mathf.Clamp(对应角色.品质 + 1, 1, 10);
		component.保持原形象 = false;
		component.继承原属性 = false;
		component.zy = 待转生职业;
		component.刷新立绘();
		component.当前阶段 = 选择角色立绘.阶段.选择立绘;
		选择立绘UI.SetActive(value: true);
		if (提示确认转生 != null)
		{
			提示确认转生.SetActive(value: false);
		}
		// 转生界面UI is hidden last, after 准备转生立绘界面 has moved the picker out from under it.
		if (转生界面UI != null)
		{
			转生界面UI.SetActive(value: false);
		}
	}

	/// <summary>
	/// A null character returns int.MaxValue. A count of 0 or less needs level 5000, a count of 1
	/// needs 7000, and 2 or more returns int.MaxValue, which no level reaches.
	/// </summary>
	public static int 获取转生需求等级(character 角色)
	{
		if (角色 == null)
		{
			return int.MaxValue;
		}
		if (角色.转生次数 <= 0)
		{
			return 5000;
		}
		if (角色.转生次数 == 1)
		{
			return 7000;
		}
		return int.MaxValue;
	}

	private void 设置常规转职区域可见(bool 可见)
	{
		if (职业层级1 != null)
		{
			职业层级1.gameObject.SetActive(可见);
		}
		if (职业层级2 != null)
		{
			职业层级2.gameObject.SetActive(可见);
		}
	}

	private void 设置转生容器可见(bool 可见)
	{
		if (转生界面UI != null)
		{
			转生界面UI.SetActive(可见);
		}
		if (转生职业容器 != null)
		{
			转生职业容器.gameObject.SetActive(可见);
		}
	}

	/// <summary>
	/// Unity delays Destroy until the end of the frame, so the old items stay in the container
	/// until then, while the list is emptied at once.
	/// </summary>
	private void 清理转生职业项()
	{
		for (int i = 0; i < 转生职业项实例.Count; i++)
		{
			if (转生职业项实例[i] != null)
			{
				UnityEngine.Object.Destroy(转生职业项实例[i]);
			}
		}
		转生职业项实例.Clear();
	}

	/// <summary>
	/// Restores the regular layout but does not call 大刷新, so the tiers keep their last drawn
	/// content.
	/// </summary>
	private void 结束转生模式()
	{
		转生模式 = false;
		清理转生职业项();
		设置转生容器可见(可见: false);
		设置常规转职区域可见(可见: true);
	}

	/// <summary>
	/// Depends on a fixed child order in the tier panel. Child 1 holds the icon, description and
	/// name; children 2 and 3 are the two material slots, each with a count text and a name text;
	/// child 4 is the action button with its label. Reordering those children in the prefab breaks
	/// every lookup here.
	/// </summary>
	public void 刷新转职(Transform 层级, character.职业 zy, int 序号)
	{
		Image component = 层级.GetChild(1).GetChild(0).GetComponent<Image>();
		TextMeshProUGUI Re = 层级.GetChild(1).GetChild(1).GetComponent<TextMeshProUGUI>();
		TextMeshProUGUI Rn = 层级.GetChild(1).GetChild(2).GetComponent<TextMeshProUGUI>();
		Image component2 = 层级.GetChild(2).GetComponent<Image>();
		TextMeshProUGUI Mn = 层级.GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>();
		TextMeshProUGUI Mc = 层级.GetChild(3).GetChild(0).GetComponent<TextMeshProUGUI>();
		TextMeshProUGUI name = 层级.GetChild(2).GetChild(1).GetComponent<TextMeshProUGUI>();
		TextMeshProUGUI name2 = 层级.GetChild(3).GetChild(1).GetComponent<TextMeshProUGUI>();
		Image component3 = 层级.GetChild(3).GetComponent<Image>();
		Image image = 层级.GetChild(4).GetComponent<Image>();
		TextMeshProUGUI component4 = 层级.GetChild(4).GetChild(0).GetComponent<TextMeshProUGUI>();
		// A job is locked only when the build isn't 正式 and the job is absent from demo允许职业表.
		bool flag = GamePlay.Instance.版本 == GamePlay.游戏版本.正式;
		bool flag2 = GamePlay.Instance.demo允许职业表 != null && GamePlay.Instance.demo允许职业表.Contains(zy);
		bool flag3 = !flag && !flag2;
		TextMeshProUGUI component5 = null;
		// The lock label is created under the tier on the first refresh, at the button's position,
		// and is found by name on later refreshes.
		Transform transform = 层级.Find("版本锁定提示");
		if (transform != null)
		{
			component5 = transform.GetComponent<TextMeshProUGUI>();
		}
		else
		{
			GameObject gameObject = new GameObject("版本锁定提示");
			gameObject.transform.SetParent(层级);
			gameObject.transform.localPosition = image.transform.localPosition;
			gameObject.transform.localScale = Vector3.one;
			component5 = gameObject.AddComponent<TextMeshProUGUI>();
			component5.alignment = TextAlignmentOptions.Center;
			component5.fontSize = 18f;
			component5.enableAutoSizing = false;
			component5.textWrappingMode = TextWrappingModes.NoWrap;
			component5.raycastTarget = false;
			if (锁定字体 != null)
			{
				component5.font = 锁定字体;
			}
		}
		if (flag3)
		{
			image.gameObject.SetActive(value: false);
			component5.gameObject.SetActive(value: true);
			component5.text = LocalizationManager.GetTranslation("测试_解锁");
			if (序号 == 1)
			{
				转职1材料够1 = false;
				转职1材料够2 = false;
			}
			else
			{
				转职2材料够1 = false;
				转职2材料够2 = false;
			}
		}
		else
		{
			image.gameObject.SetActive(value: true);
			component5.gameObject.SetActive(value: false);
		}
		component.sprite = 层.获取图标(zy);
		Rn.text = LocalizationManager.GetTranslation("职业_" + zy);
		Re.text = LocalizationManager.GetTranslation("职业_" + zy + "描述");
		Goodsbase 材料 = 获取材料(zy, 0);
		Goodsbase 材料2 = 获取材料(zy, 1);
		component2.sprite = 材料.图标;
		component3.sprite = 材料2.图标;
		long 资源数量By物品名 = 获取资源数量By物品名(材料.物品名字);
		long 资源数量By物品名2 = 获取资源数量By物品名(材料2.物品名字);
		int 需求数量 = 获取需求数量(zy, 0, 材料);
		int 需求数量2 = 获取需求数量(zy, 1, 材料2);
		name.text = LocalizationManager.GetTranslation("转职道具_" + 材料.物品名字);
		name2.text = LocalizationManager.GetTranslation("转职道具_" + 材料2.物品名字);
		// Shows "have/need"; for example, 120 owned against 160 needed displays "120/160" in red.
		Mn.text = 资源数量By物品名 + "/" + 需求数量;
		Mc.text = 资源数量By物品名2 + "/" + 需求数量2;
		// The test is ≥, so owning exactly the needed amount turns the count green and sets the
		// flag.
		if (资源数量By物品名 >= 需求数量)
		{
			if (序号 == 1)
			{
				转职1材料够1 = true;
			}
			else
			{
				转职2材料够1 = true;
			}
			Mn.color = Color.green;
		}
		else
		{
			if (序号 == 1)
			{
				转职1材料够1 = false;
			}
			else
			{
				转职2材料够1 = false;
			}
			Mn.color = Color.red;
		}
		if (资源数量By物品名2 >= 需求数量2)
		{
			if (序号 == 1)
			{
				转职1材料够2 = true;
			}
			else
			{
				转职2材料够2 = true;
			}
			Mc.color = Color.green;
		}
		else
		{
			if (序号 == 1)
			{
				转职1材料够2 = false;
			}
			else
			{
				转职2材料够2 = false;
			}
			Mc.color = Color.red;
		}
		// The button sprite and label change only when both materials are sufficient.
		if (资源数量By物品名 >= 需求数量 && 资源数量By物品名2 >= 需求数量2)
		{
			image.sprite = 按钮素材;
			component4.text = LocalizationManager.GetTranslation("转职道具_转职");
		}
		else
		{
			image.sprite = 按钮未达成素材;
			component4.text = LocalizationManager.GetTranslation("转职道具_材料不够");
		}
	}

	/// <summary>
	/// Returns null for jobs outside this switch, for an index outside the list, or for an empty
	/// slot. Example: (忍者, 1) returns the Goodsbase on 管理.忍者[1].
	/// </summary>
	public Goodsbase 获取材料(character.职业 zy, int 序号)
	{
		List<GameObject> list = null;
		switch (zy)
		{
		case character.职业.暗影猎手:
			list = 管理.暗影猎手;
			break;
		case character.职业.冰法师:
			list = 管理.冰法师;
			break;
		case character.职业.发明家:
			list = 管理.发明家;
			break;
		case character.职业.火焰术士:
			list = 管理.火焰术士;
			break;
		case character.职业.剑宗:
			list = 管理.剑宗;
			break;
		case character.职业.精灵游侠:
			list = 管理.精灵游侠;
			break;
		case character.职业.狂战士:
			list = 管理.狂战士;
			break;
		case character.职业.雷法师:
			list = 管理.雷法师;
			break;
		case character.职业.猎人:
			list = 管理.猎人;
			break;
		case character.职业.骑士:
			list = 管理.骑士;
			break;
		case character.职业.气宗:
			list = 管理.气宗;
			break;
		case character.职业.忍者:
			list = 管理.忍者;
			break;
		case character.职业.神眷者:
			list = 管理.神眷者;
			break;
		case character.职业.死灵法师:
			list = 管理.死灵法师;
			break;
		case character.职业.死亡骑士:
			list = 管理.死亡骑士;
			break;
		case character.职业.主教:
			list = 管理.主教;
			break;
		}
		if (list == null || 序号 < 0 || 序号 >= list.Count)
		{
			return null;
		}
		GameObject gameObject = list[序号];
		if (gameObject == null)
		{
			return null;
		}
		return gameObject.GetComponent<Goodsbase>();
	}

	/// <summary>
	/// Amounts are fixed per advanced job. For some jobs index 0 differs from the others, for
	/// example 发明家 needs 420 for index 0 and 380 for index 1. Any other job falls back to the
	/// 升级材料.需求数量 on the material object, or to 0 when there is none.
	/// </summary>
	private int 获取需求数量(character.职业 zy, int 序号, Goodsbase 材料物体)
	{
		switch (zy)
		{
		case character.职业.暗影猎手:
			switch (序号)
			{
			default:
				return 160;
			case 1:
				return 160;
			}
		case character.职业.冰法师:
			switch (序号)
			{
			default:
				return 140;
			case 1:
				return 140;
			}
		case character.职业.发明家:
			switch (序号)
			{
			default:
				return 380;
			case 0:
				return 420;
			}
		case character.职业.火焰术士:
			switch (序号)
			{
			default:
				return 360;
			case 0:
				return 450;
			}
		case character.职业.剑宗:
			switch (序号)
			{
			default:
				return 360;
			case 0:
				return 320;
			}
		case character.职业.精灵游侠:
			switch (序号)
			{
			default:
				return 150;
			case 1:
				return 150;
			}
		case character.职业.狂战士:
			switch (序号)
			{
			default:
				return 160;
			case 1:
				return 160;
			}
		case character.职业.雷法师:
			switch (序号)
			{
			default:
				return 150;
			case 1:
				return 150;
			}
		case character.职业.猎人:
			switch (序号)
			{
			default:
				return 140;
			case 1:
				return 140;
			}
		case character.职业.骑士:
			switch (序号)
			{
			default:
				return 180;
			case 1:
				return 180;
			}
		case character.职业.气宗:
			switch (序号)
			{
			default:
				return 360;
			case 0:
				return 340;
			}
		case character.职业.忍者:
			switch (序号)
			{
			default:
				return 160;
			case 1:
				return 160;
			}
		case character.职业.神眷者:
			switch (序号)
			{
			default:
				return 180;
			case 1:
				return 180;
			}
		case character.职业.死灵法师:
			switch (序号)
			{
			default:
				return 360;
			case 0:
				return 440;
			}
		case character.职业.死亡骑士:
			switch (序号)
			{
			default:
				return 400;
			case 0:
				return 480;
			}
		case character.职业.主教:
			switch (序号)
			{
			default:
				return 140;
			case 1:
				return 140;
			}
		default:
		{
			if (材料物体 != null)
			{
				升级材料 component = 材料物体.GetComponent<升级材料>();
				if (component != null)
				{
					return component.需求数量;
				}
			}
			return 0;
		}
		}
	}

	/// <summary>
	/// Counts occupied slots in the picker's 格子合集 and subtracts the free warehouse slots. For
	/// example, 5 equipped items and 3 free slots give a shortfall of 2; 0 means everything fits.
	/// The bool cast on a Unity object treats destroyed objects as empty.
	/// </summary>
	public int 获取格子数量()
	{
		int num = 0;
		foreach (仓库格子 格子合集 in 选择立绘UI.GetComponent<选择角色立绘>().格子合集)
		{
			if ((bool)格子合集.装备物品)
			{
				num++;
			}
		}
		int num2 = 层.背包.GetComponent<背包管理>().获取空闲仓库格子数量();
		int result = 0;
		if (num > num2)
		{
			result = num - num2;
		}
		return result;
	}

	public void Click_转职1()
	{
		// A shortfall plays the error sound and reports the number of missing slots. When there is
		// room but a material is short, the click does nothing at all.
		int num = 获取格子数量();
		if (num == 0)
		{
			if (转职1材料够1 && 转职1材料够2)
			{
				声音.Instance.播放UI按钮();
				提示确认转职.SetActive(value: true);
				提示确认转职.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = string.Format(LocalizationManager.GetTranslation("转职_转职确认提示"), LocalizationManager.GetTranslation("职业_" + 职业1));
				选择的转职1 = true;
			}
		}
		else
		{
			声音.Instance.播放SE(声音.Instance.错误UI);
			提示转职.SetActive(value: true);
			提示转职.GetComponent<TextMeshProUGUI>().text = string.Format(LocalizationManager.GetTranslation("转职_仓库不够提示"), num);
		}
	}

	public void Click_转职2()
	{
		int num = 获取格子数量();
		if (num == 0)
		{
			if (转职2材料够1 && 转职2材料够2)
			{
				声音.Instance.播放UI按钮();
				提示确认转职.SetActive(value: true);
				提示确认转职.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = string.Format(LocalizationManager.GetTranslation("转职_转职确认提示"), LocalizationManager.GetTranslation("职业_" + 职业2));
				选择的转职1 = false;
			}
		}
		else
		{
			声音.Instance.播放SE(声音.Instance.错误UI);
			提示转职.SetActive(value: true);
			提示转职.GetComponent<TextMeshProUGUI>().text = string.Format(LocalizationManager.GetTranslation("转职_仓库不够提示"), num);
		}
	}

	/// <summary>
	/// Hides everything listed in 控件.需要隐藏的UI before showing portraits for the given job.
	/// </summary>
	public void 更换外观(character.职业 zy)
	{
		选择立绘UI.SetActive(value: true);
		foreach (GameObject item in this.控件.需要隐藏的UI)
		{
			item.SetActive(value: false);
		}
		选择立绘UI.GetComponent<选择角色立绘>().zy = zy;
		选择立绘UI.GetComponent<选择角色立绘>().刷新立绘();
		选择立绘UI.GetComponent<选择角色立绘>().当前阶段 = 选择角色立绘.阶段.选择立绘;
	}

	public void 两个确认(int 序号)
	{
	}

	public void Click_确认转职()
	{
		声音.Instance.播放UI按钮();
		提示确认转职.SetActive(value: false);
		// Confirming leads to the keep-appearance prompt, which ends in 开始转职流程.
		提示保持原形象UI.SetActive(value: true);
	}

	public void Click_取消转职()
	{
		提示确认转职.SetActive(value: false);
	}

	public void Click_保留职业()
	{
		声音.Instance.播放UI按钮();
		if (提示保留职业UI == null)
		{
			// With no confirm prompt assigned, keeping the job is applied immediately.
			确认保留职业();
		}
		else
		{
			提示保留职业UI.SetActive(value: true);
		}
	}

	public void Click_确认保留职业()
	{
		声音.Instance.播放UI按钮();
		确认保留职业();
	}

	public void Click_取消保留职业()
	{
		声音.Instance.播放UI按钮();
		if (提示保留职业UI != null)
		{
			提示保留职业UI.SetActive(value: false);
		}
	}

	/// <summary>
	/// Raises quality by one, clamped to 1..8 (a quality of 8 stays 8), marks the job as kept and
	/// recomputes base attributes. No materials are deducted on this path. Closing happens after
	/// end of frame through 关闭.
	/// </summary>
	private void 确认保留职业()
	{
		if (角色 == null || 角色.对应角色 == null)
		{
			if (提示保留职业UI != null)
			{
				提示保留职业UI.SetActive(value: false);
			}
			return;
		}
		character 对应角色 = 角色.对应角色;
		对应角色.品质 = Mathf.Clamp(对应角色.品质 + 1, 1, 8);
		对应角色.已保留职业 = true;
		对应角色.按当前品质重算基础属性并刷新();
		if (提示保留职业UI != null)
		{
			提示保留职业UI.SetActive(value: false);
		}
		if (提示确认转职 != null)
		{
			提示确认转职.SetActive(value: false);
		}
		清理继承原属性入口();
		if (选择立绘UI != null)
		{
			选择立绘UI.SetActive(value: false);
		}
		角色.刷新();
		StartCoroutine(关闭());
	}

	public void Click_保持原形象()
	{
		声音.Instance.播放UI按钮();
		// The picker's 保持原形象 flag set here decides which branch 开始转职流程 takes.
		选择立绘UI.GetComponent<选择角色立绘>().保持原形象 = true;
		清理继承原属性入口();
		提示保持原形象UI.SetActive(value: false);
		开始转职流程();
	}

	public void Click_不保持原形象()
	{
		声音.Instance.播放UI按钮();
		选择立绘UI.GetComponent<选择角色立绘>().保持原形象 = false;
		清理继承原属性入口();
		提示保持原形象UI.SetActive(value: false);
		开始转职流程();
	}

	/// <summary>
	/// Both inherit handlers end with 继承原属性 false, because 清理继承原属性入口 and 开始转职流程 each reset it.
	/// </summary>
	public void Click_继承原属性()
	{
		声音.Instance.播放UI按钮();
		清理继承原属性入口();
		开始转职流程();
	}

	public void Click_不继承原属性()
	{
		声音.Instance.播放UI按钮();
		清理继承原属性入口();
		开始转职流程();
	}

	public void 开始转职流程()
	{
		选择立绘UI.SetActive(value: true);
		选择角色立绘 component = 选择立绘UI.GetComponent<选择角色立绘>();
		component.zy = (选择的转职1 ? 职业1 : 职业2);
		component.继承原属性 = false;
		清理继承原属性入口();
		// Keeping the old appearance starts the change at once with 开始转职(0) and rerolls the basic
		// attack. Otherwise the portrait selection stage is shown.
		if (component.保持原形象)
		{
			component.开始转职(0);
			component.刷新随机普攻();
		}
		else
		{
			component.刷新立绘();
			component.当前阶段 = 选择角色立绘.阶段.选择立绘;
		}
	}

	public void 完成转职()
	{
		// In rebirth mode no materials are deducted. 关闭 runs as a coroutine only while this object
		// is active, because Unity cannot start a coroutine on an inactive object; otherwise the
		// closing work runs directly.
		if (转生模式)
		{
			if (提示确认转生 != null)
			{
				提示确认转生.SetActive(value: false);
			}
			if (提示确认转职 != null)
			{
				提示确认转职.SetActive(value: false);
			}
			if (选择立绘UI != null)
			{
				选择立绘UI.SetActive(value: false);
			}
			结束转生模式();
			if (base.gameObject.activeInHierarchy)
			{
				StartCoroutine(关闭());
			}
			else
			{
				执行关闭收尾();
			}
			return;
		}
		character.职业 key = (选择的转职1 ? 职业1 : 职业2);
		Goodsbase 材料 = 获取材料(key, 0);
		Goodsbase 材料2 = 获取材料(key, 1);
		int 需求数量 = 获取需求数量(key, 0, 材料);
		int 需求数量2 = 获取需求数量(key, 1, 材料2);
		// Each material is deducted only when its name maps to a resource type; an unmapped name
		// deducts nothing.
		if (TryMapToResourceType(材料.物品名字, out var resourceType))
		{
			GamePlay.Instance.资源.扣减资源(需求数量, resourceType);
		}
		if (TryMapToResourceType(材料2.物品名字, out var resourceType2))
		{
			GamePlay.Instance.资源.扣减资源(需求数量2, resourceType2);
		}
		GamePlay.Instance.资源.刷新资源();
		提示确认转职.SetActive(value: false);
		选择立绘UI.SetActive(value: false);
		StartCoroutine(关闭());
		// Any exception from the tutorial notification is caught and ignored, so it cannot
		// interrupt the rest of the completion.
		try
		{
			新手引导管理器.Instance?.转职完成();
		}
		catch
		{
		}
	}

	/// <summary>
	/// Trims the name and strips the first matching prefix only. Example: " 道具_圣水 " becomes "圣水",
	/// and "转职道具_圣水" matches only the fourth prefix.
	/// </summary>
	private string 规范化物品名(string 原名)
	{
		if (string.IsNullOrEmpty(原名))
		{
			return 原名;
		}
		原名 = 原名.Trim();
		string[] array = new string[4] { "道具_", "材料_", "物品_", "转职道具_" };
		foreach (string value in array)
		{
			if (原名.StartsWith(value))
			{
				return 原名.Substring(value.Length);
			}
		}
		return 原名;
	}

	private bool TryMapToResourceType(string 物品名字, out 资源UI.资源类型 类型)
	{
		string key = 规范化物品名(物品名字);
		if (名称到资源类型.TryGetValue(key, out 类型))
		{
			return true;
		}
		// An out parameter must be assigned; callers rely on the false return, not on this value.
		类型 = 资源UI.资源类型.主教_圣水;
		return false;
	}

	/// <summary>
	/// Returns 0 when the resource store is missing or for any type not listed.
	/// </summary>
	private long 获取资源数量(资源UI.资源类型 类型)
	{
		资源UI 资源 = GamePlay.Instance.资源;
		if (资源 == null)
		{
			return 0L;
		}
		return 类型 switch
		{
			资源UI.资源类型.主教_圣水 => 资源.主教_圣水, 
			资源UI.资源类型.主教_曲奇 => 资源.主教_曲奇, 
			资源UI.资源类型.冰法师_冰晶蝴蝶 => 资源.冰法师_冰晶蝴蝶, 
			资源UI.资源类型.冰法师_魔镜 => 资源.冰法师_魔镜, 
			资源UI.资源类型.狂战士_汉堡 => 资源.狂战士_汉堡, 
			资源UI.资源类型.狂战士_麻绳 => 资源.狂战士_麻绳, 
			资源UI.资源类型.忍者_艾草 => 资源.忍者_艾草, 
			资源UI.资源类型.忍者_铁甲将军 => 资源.忍者_铁甲将军, 
			资源UI.资源类型.猎人_宠物摇铃 => 资源.猎人_宠物摇铃, 
			资源UI.资源类型.猎人_钓鱼竿 => 资源.猎人_钓鱼竿, 
			资源UI.资源类型.改名卡 => 资源.改名卡, 
			资源UI.资源类型.灵魂石 => 资源.灵魂石, 
			资源UI.资源类型.简历 => 资源.简历, 
			资源UI.资源类型.遗迹钥匙 => 资源.遗迹钥匙, 
			_ => 0L, 
		};
	}

	private long 获取资源数量By物品名(string 物品名字)
	{
		if (TryMapToResourceType(物品名字, out var 类型))
		{
			return 获取资源数量(类型);
		}
		return 0L;
	}

	/// <summary>
	/// Defers the save-and-hide work until the end of the current frame.
	/// </summary>
	public IEnumerator 关闭()
	{
		yield return new WaitForEndOfFrame();
		执行关闭收尾();
	}

	/// <summary>
	/// Hiding comes last because deactivating this object stops its coroutines. Saving, the
	/// character's recovery start and the container refresh all run before that.
	/// </summary>
	private void 执行关闭收尾()
	{
		if (层 != null)
		{
			层.存档.保存游戏();
		}
		if (角色 != null && 角色.对应角色 != null)
		{
			角色.对应角色.开始回复();
		}
		if (层 != null && 层.角色框父级 != null)
		{
			层.角色框父级.刷新容器();
		}
		base.gameObject.SetActive(value: false);
	}
}
