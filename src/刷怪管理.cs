/*
 * Runs wave-based enemy spawning for the battle screen and recycles the spawned monsters through
 * one Unity ObjectPool per prefab. 开始刷怪 builds 当前刷怪表 from the scene and floor, sets the UI and
 * calls 刷怪. 刷怪 starts portal coroutines that take instances from the pools through 获取怪物. Update
 * polls the enemy layer every 0.2 s; once the field stays empty for about a second it advances the
 * wave or calls 进入下一关. 活跃怪物集合 and the 怪物池标记 component on each instance record which objects are
 * handed out. zd must be assigned by 开始刷怪 before the wave, spawn and unlock methods run, because
 * they read it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// The component's own transform becomes the parent of every released pool instance, and
/// StopAllCoroutines on it cancels any portal spawns still pending from the last wave.
/// </summary>
public class 刷怪管理 : MonoBehaviour
{
	// 对象池管理
	private Dictionary<GameObject, ObjectPool<GameObject>> 怪物池字典 = new Dictionary<GameObject, ObjectPool<GameObject>>();
	
	// 记录当前活跃的怪物，用于清理
	private HashSet<GameObject> 活跃怪物集合 = new HashSet<GameObject>();
	/// <summary>
	/// Reusable buffer for 清理失效活跃怪物引用, because the HashSet cannot be changed while it is being
	/// enumerated.
	/// </summary>
	private readonly List<GameObject> 待移除活跃怪物引用 = new List<GameObject>();

	/// <summary>
	/// Rebuilt on each 开始刷怪. While it is empty, 刷怪 spawns nothing outside the mirror-world branch,
	/// and 获取随机敌人 falls back to 总表.
	/// </summary>
	public List<GameObject> 当前刷怪表 = new List<GameObject>();
	/// <summary>
	/// Concatenation of every normal and BOSS list, built once in Start and used as the last
	/// fallback source. A prefab listed in several source lists appears several times here, which
	/// raises its odds in random picks.
	/// </summary>
	public List<GameObject> 总表 = new List<GameObject>();
	
	/// <summary>
	/// Gates the empty-field check in Update. 开始刷怪 sets it true, Eden sets it false, and
	/// auto-adventure keeps it false.
	/// </summary>
	public bool 刷怪开关;
	/// <summary>
	/// 1-based wave index. 确定波次 resets it to 1 whenever it falls outside 1..总波次.
	/// </summary>
	public int 当前波次 = 1;
	/// <summary>
	/// Recomputed by 确定波次 as floor × 5, capped at 30, or fixed at 1 in Eden and in independent
	/// challenge scenes.
	/// </summary>
	public int 总波次 = 30;
	public int 同屏怪物数量;

	//具体怪物种类表
	public GameObject 传送门;

	/// <summary>
	/// Tiered lists are mixed by floor: floors 1–3 use only 上, floors 4–6 use 上 plus 中, and floor 7
	/// and up use all three tiers.
	/// </summary>
	public List<GameObject> 精灵之森上;
	public List<GameObject> 精灵之森中;
	public List<GameObject> 精灵之森下;
	public List<GameObject> 旧镇上;
	public List<GameObject> 旧镇中;
	public List<GameObject> 旧镇下;
	public List<GameObject> 女妖花园上;
	public List<GameObject> 女妖花园中;
	public List<GameObject> 女妖花园下;

	public List<GameObject> 黄昏庭院上;
	public List<GameObject> 黄昏庭院中;
	public List<GameObject> 黄昏庭院下;

	public List<GameObject> 血族古堡上;
	public List<GameObject> 血族古堡中;
	public List<GameObject> 血族古堡下;
	
	/// <summary>
	/// These scenes have one flat list that is used on every floor.
	/// </summary>
	public List<GameObject> 北涯雪山;
	public List<GameObject> 荒蛮草原;
	public List<GameObject> 永夜暗泽;
	public List<GameObject> 闹鬼农场;
	public List<GameObject> 绿洲镇;
	public List<GameObject> 孢子祖地;
	public List<GameObject> 天神塔遗迹;
	public List<GameObject> 远古竞技场;

	/// <summary>
	/// The BOSS lists are read by 获取当前场景BOSS表 on a final wave, and they are also folded into 总表.
	/// </summary>
	public List<GameObject> 精灵之森BOSS表;
	
	public List<GameObject> 旧镇BOSS表;
	
	public List<GameObject> 女妖花园BOSS表;
	
	public List<GameObject> 黄昏庭院BOSS表;
	
	public List<GameObject> 血族古堡BOSS表;
	
	public List<GameObject> 北涯雪山BOSS表;
	
	public List<GameObject> 荒蛮草原BOSS表;
	
	public List<GameObject> 永夜暗泽BOSS表;
	
	public List<GameObject> 闹鬼农场BOSS表;
	
	public List<GameObject> 绿洲镇BOSS表;
	
	public List<GameObject> 孢子祖地BOSS表;
	
	public List<GameObject> 天神塔遗迹BOSS表;
	
	public List<GameObject> 远古竞技场BOSS表;

	//Ui组件
	public TextMeshProUGUI 关卡文本;
	public TextMeshProUGUI 波次文本;
	public Image 关卡进度;

	/// <summary>
	/// Battle screen component cached by 开始刷怪. Most methods below dereference it without a null
	/// check.
	/// </summary>
	private 战斗画面 zd;
	/// <summary>
	/// Shown in the level text as "序号-层数". Eden uses 17 and the mirror world uses 18.
	/// </summary>
	private int 场景序号;

	public 设置UI 设置;
	
	/// <summary>
	/// Prefab summoned for players who wear 门之钥 set pieces.
	/// </summary>
	public GameObject 血肉蘑菇;

	public GameObject 恶魔犬;

	public GameObject 克总;

	/// <summary>
	/// Grows by 0.2 on each empty check in Update, and reaching 1 advances the wave. It is reset to
	/// 0 whenever enemies are seen, during a BOSS fight, or after an advance.
	/// </summary>
	public float debug间隔;

	private float 敌人检查计时器 = 0f;
	/// <summary>
	/// Advanced by the fixed 敌人检查间隔 rather than deltaTime, so the cleanup runs on every tenth enemy
	/// check.
	/// </summary>
	private float 安全清理计时器 = 0f;
	private const float 安全清理间隔 = 2f; // 每2秒做一次安全清理，降低对象遍历开销
	private const float 敌人检查间隔 = 0.2f;   // 压低敌人计数和空场检测频率，减少波次末尾瞬时卡顿
	/// <summary>
	/// Counts how long the field has been empty while the BOSS flag is set, and is reset as soon as
	/// any enemy is counted.
	/// </summary>
	private float boss空场计时器 = 0f;
	private const float boss空场触发秒数 = 2f; // boss战标记卡住时，空场持续多久自动恢复刷怪

	/// <summary>
	/// True when auto-adventure or legendary auto-challenge is running. Each singleton is
	/// null-checked, so the method simply returns false before those systems exist.
	/// </summary>
	private bool 自动冒险接管中()
	{
		var 冒险可用 = GamePlay.Instance != null
			&& GamePlay.Instance.冒险 != null
			&& GamePlay.Instance.冒险.自动冒险中;

		var 传奇可用 = 传奇BOSSUI.Instance != null
			&& 传奇BOSSUI.Instance.自动挑战中;

		return 冒险可用 || 传奇可用;
	}

	/// <summary>
	/// 当前活跃怪物集合中的数量
	/// </summary>
	public int 活跃怪物数量
	{
		// Destroyed instances still count here until 清理失效活跃怪物引用 prunes them, so this value can
		// exceed the number of visible monsters.
		get { return 活跃怪物集合.Count; }
	}

	/// <summary>
	/// Lists are appended in declaration order. Duplicates are kept, so the weighting in 获取随机敌人's
	/// fallback follows how often a prefab is listed.
	/// </summary>
	void Start()
	{
		总表.Clear();
		总表.AddRange(精灵之森上);
		总表.AddRange(精灵之森中);
		总表.AddRange(精灵之森下);
		总表.AddRange(旧镇上);
		总表.AddRange(旧镇中);
		总表.AddRange(旧镇下);
		总表.AddRange(女妖花园上);
		总表.AddRange(女妖花园中);
		总表.AddRange(女妖花园下);

		总表.AddRange(黄昏庭院上);
		总表.AddRange(黄昏庭院中);
		总表.AddRange(黄昏庭院下);

		总表.AddRange(血族古堡上);
		总表.AddRange(血族古堡中);
		总表.AddRange(血族古堡下);
		
		总表.AddRange(北涯雪山);
		总表.AddRange(荒蛮草原);
		总表.AddRange(永夜暗泽);
		总表.AddRange(闹鬼农场);
		总表.AddRange(绿洲镇);
		总表.AddRange(孢子祖地);
		总表.AddRange(天神塔遗迹);
		总表.AddRange(远古竞技场);
		
		总表.AddRange(精灵之森BOSS表);
		总表.AddRange(旧镇BOSS表);
		总表.AddRange(女妖花园BOSS表);
		总表.AddRange(黄昏庭院BOSS表);
		总表.AddRange(血族古堡BOSS表);
		总表.AddRange(北涯雪山BOSS表);
		总表.AddRange(荒蛮草原BOSS表);
		总表.AddRange(永夜暗泽BOSS表);
		总表.AddRange(闹鬼农场BOSS表);
		总表.AddRange(绿洲镇BOSS表);
		总表.AddRange(孢子祖地BOSS表);
		总表.AddRange(天神塔遗迹BOSS表);
		总表.AddRange(远古竞技场BOSS表);
	}

	/// <summary>
	/// Example: floor 3 gives 15 waves; floor 7 gives 35, capped to 30. If the saved wave is 22 and
	/// the floor drops to 4 (20 waves), the wave resets to 1. zd must be set before a non-special
	/// scene reaches the floor read.
	/// </summary>
	public void 确定波次()
	{
		// 新独立外域保持“1波 = 1层”的平滑刷新节奏
		if (zd != null && 外域管理.是外域独立挑战场景(zd.当前场景))
		{
			总波次 = 1;
			当前波次 = 1;
			return;
		}

		// 伊甸园模式已改为按钮触发，不再使用传送门+20波的旧模式
		if (zd != null && 外域管理.是伊甸园场景(zd.当前场景))
		{
			总波次 = 1;
			当前波次 = 1;
			return;
		}

		int 层数 = zd.当前层数 * 5;

		总波次 = Mathf.Min(层数, 30);

		if (当前波次 > 总波次 || 当前波次 <= 0)
		{
			当前波次 = 1;
		}
	}

	/// <summary>
	/// Order matters here. Pending coroutines are stopped first so a previous wave's portals cannot
	/// spawn into the new table. Drop rates are recalculated, zd is refreshed, waves are
	/// determined, and then the table is cleared and refilled.
	/// </summary>
	public void 开始刷怪()
	{
		StopAllCoroutines();
		GamePlay.Instance.掉率配置.计算掉率();

		zd = 层级.Instance.战斗画面.GetComponent<战斗画面>();
		确定波次();

		//具体怪物种类作为刷怪表的来源
		当前刷怪表.Clear();

		// Eden: 确定波次 has already fixed the waves at 1/1. Spawning stays off and the bar shows
		// full, because rounds are started from elsewhere.
		if (外域管理.是伊甸园场景(zd.当前场景))
		{
			场景序号 = 17;
			外域管理.根据场景设置当前副本(zd.当前场景);
			刷怪开关 = false; // 伊甸园不自动刷怪
			
			// 激活单人模式
			if (伊甸园管理.Instance != null)
			{
				伊甸园管理.Instance.激活伊甸园模式();
			}
			
			关卡文本.text = 外域管理.获取当前场景显示名(zd.当前场景);
			波次文本.text = string.Empty;
			关卡进度.fillAmount = 1f;
			return;
		}

		// The mirror world leaves 当前刷怪表 empty, because 刷怪 handles its mirror branch before it
		// checks the table.
		if (外域管理.是镜世界场景(zd.当前场景))
		{
			场景序号 = 18;
			外域管理.根据场景设置当前副本(zd.当前场景);
			刷怪开关 = true;
			关卡文本.text = 获取难度词() + 外域管理.获取当前场景显示名(zd.当前场景) + " " + 场景序号 + "-" + zd.当前层数;
			波次文本.text = I2.Loc.LocalizationManager.GetTranslation("战斗画面_波次") + 当前波次 + "/" + 总波次;
			关卡进度.fillAmount = (float)当前波次 / (float)总波次;
			刷怪();
			return;
		}

		// When the expansion helper returns true, it has filled the table and set 场景序号. Otherwise
		// the switch covers the base scenes. A scene matching no case keeps the 场景序号 written by
		// that call, and its table stays empty.
		if (!外域管理.尝试填充外域刷怪表(this, zd.当前场景, 当前刷怪表, out 场景序号))
		{
			switch(zd.当前场景)
			{
				case 战斗画面.场景.精灵之森:
					场景序号 = 1;
					// Example: floor 5 matches only the middle test and adds 上 and 中. The three
					// tests do not overlap, so no tier is added twice.
					if(zd.当前层数 <= 3)
					{
						当前刷怪表.AddRange(精灵之森上);
					}
					if (zd.当前层数 > 3 && zd.当前层数 <= 6)
					{
						当前刷怪表.AddRange(精灵之森上);
						当前刷怪表.AddRange(精灵之森中);
					}
					if (zd.当前层数 > 6)
					{
						当前刷怪表.AddRange(精灵之森上);
						当前刷怪表.AddRange(精灵之森中);
						当前刷怪表.AddRange(精灵之森下);
					}
					break;
				case 战斗画面.场景.旧镇:
					场景序号 = 2;
					if (zd.当前层数 <= 3)
					{
						当前刷怪表.AddRange(旧镇上);
					}
					if (zd.当前层数 > 3 && zd.当前层数 <= 6)
					{
						当前刷怪表.AddRange(旧镇上);
						当前刷怪表.AddRange(旧镇中);
					}
					if (zd.当前层数 > 6)
					{
						当前刷怪表.AddRange(旧镇上);
						当前刷怪表.AddRange(旧镇中);
						当前刷怪表.AddRange(旧镇下);
					}
					break;
				case 战斗画面.场景.血族古堡:
					场景序号 = 5;
					if (zd.当前层数 <= 3)
					{
						当前刷怪表.AddRange(血族古堡上);
					}
					if (zd.当前层数 > 3 && zd.当前层数 <= 6)
					{
						当前刷怪表.AddRange(血族古堡上);
						当前刷怪表.AddRange(血族古堡中);
					}
					if (zd.当前层数 > 6)
					{
						当前刷怪表.AddRange(血族古堡上);
						当前刷怪表.AddRange(血族古堡中);
						当前刷怪表.AddRange(血族古堡下);
					}
					break;
				case 战斗画面.场景.黄昏庭院:
					场景序号 = 4;
					if (zd.当前层数 <= 3)
					{
						当前刷怪表.AddRange(黄昏庭院上);
					}
					if (zd.当前层数 > 3 && zd.当前层数 <= 6)
					{
						当前刷怪表.AddRange(黄昏庭院上);
						当前刷怪表.AddRange(黄昏庭院中);
					}
					if (zd.当前层数 > 6)
					{
						当前刷怪表.AddRange(黄昏庭院上);
						当前刷怪表.AddRange(黄昏庭院中);
						当前刷怪表.AddRange(黄昏庭院下);
					}
					break;
				case 战斗画面.场景.女妖花园:
					场景序号 = 3;
					if (zd.当前层数 <= 3)
					{
						当前刷怪表.AddRange(女妖花园上);
					}
					if (zd.当前层数 > 3 && zd.当前层数 <= 6)
					{
						当前刷怪表.AddRange(女妖花园上);
						当前刷怪表.AddRange(女妖花园中);
					}
					if (zd.当前层数 > 6)
					{
						当前刷怪表.AddRange(女妖花园上);
						当前刷怪表.AddRange(女妖花园中);
						当前刷怪表.AddRange(女妖花园下);
					}
					break;
				case 战斗画面.场景.北涯雪山:
					场景序号 = 6;
					当前刷怪表.AddRange(北涯雪山);
					break;
				case 战斗画面.场景.荒蛮草原:
					场景序号 = 7;
					当前刷怪表.AddRange(荒蛮草原);
					break;
				case 战斗画面.场景.永夜暗泽:
					场景序号 = 8;
					当前刷怪表.AddRange(永夜暗泽);
					break;
				case 战斗画面.场景.闹鬼农场:
					场景序号 = 9;
					当前刷怪表.AddRange(闹鬼农场);
					break;
				case 战斗画面.场景.绿洲镇:
					场景序号 = 10;
					当前刷怪表.AddRange(绿洲镇);
					break;
				case 战斗画面.场景.孢子祖地:
					场景序号 = 11;
					当前刷怪表.AddRange(孢子祖地);
					break;
				case 战斗画面.场景.天神塔遗迹:
					场景序号 = 12;
					当前刷怪表.AddRange(天神塔遗迹);
					break;
				case 战斗画面.场景.远古竞技场:
					场景序号 = 13;
					当前刷怪表.AddRange(远古竞技场);
					break;
				// 创世塔 and 规则神殿 reuse the 远古竞技场 list and fall back to 天神塔遗迹 only when that list is
				// empty. 获取当前场景BOSS表 later returns this same table for their BOSS wave.
				case 战斗画面.场景.创世塔:
					场景序号 = 14;
					当前刷怪表.AddRange(远古竞技场);
					if (当前刷怪表.Count == 0)
					{
						当前刷怪表.AddRange(天神塔遗迹);
					}
					break;
				case 战斗画面.场景.规则神殿:
					场景序号 = 15;
					当前刷怪表.AddRange(远古竞技场);
					if (当前刷怪表.Count == 0)
					{
						当前刷怪表.AddRange(天神塔遗迹);
					}
					break;
			}
		}

		// Shared tail for every scene except Eden and the mirror world, which set their UI
		// themselves and return early.
		刷怪开关 = true;
		关卡文本.text = 获取难度词() + 外域管理.获取当前场景显示名(zd.当前场景) + " " + 场景序号 + "-" + zd.当前层数;
		波次文本.text = I2.Loc.LocalizationManager.GetTranslation("战斗画面_波次") + 当前波次 + "/" + 总波次;
		关卡进度.fillAmount = (float)当前波次 / (float)总波次;
		刷怪();
	}

	/// <summary>
	/// Reads the difficulty from the battle screen directly instead of zd, so it works before 开始刷怪
	/// has run. 6 reuses the 地狱 label with an "S" suffix, and any value outside 1–6 shows 简单.
	/// </summary>
	public string 获取难度词()
	{
		int 难度 = 层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景难度;
		
		switch (难度)
		{
			case 1: return I2.Loc.LocalizationManager.GetTranslation("难度_简单");
			case 2: return I2.Loc.LocalizationManager.GetTranslation("难度_普通");
			case 3: return I2.Loc.LocalizationManager.GetTranslation("难度_困难");
			case 4: return I2.Loc.LocalizationManager.GetTranslation("难度_噩梦");
			case 5: return I2.Loc.LocalizationManager.GetTranslation("难度_地狱");
			case 6: return I2.Loc.LocalizationManager.GetTranslation("难度_地狱")+"S";
			default: return I2.Loc.LocalizationManager.GetTranslation("难度_简单");
		}
	}

	public void 完成刷怪()
	{

	}

	public void 清空怪物()
	{
		清空所有怪物();
	}

	/// <summary>
	/// 从对象池获取怪物实例
	/// </summary>
	public GameObject 获取怪物(GameObject 怪物预制体, Vector3 位置, Transform 父对象)
	{
		if (怪物预制体 == null) return null;
		
		// 确保该预制体的对象池存在
		if (!怪物池字典.ContainsKey(怪物预制体))
		{
			创建怪物池(怪物预制体);
		}
		
		// 从对象池获取
		GameObject 怪物 = 怪物池字典[怪物预制体].Get();
		
		if (怪物 != null)
		{
			// 重置怪物状态
			怪物.SetActive(false);
			怪物.transform.SetParent(父对象);
			怪物.transform.localPosition = 位置;
			
			// 记录为活跃怪物
			活跃怪物集合.Add(怪物);
			
			// 重置怪物标记组件
			怪物池标记 标记 = 怪物.GetComponent<怪物池标记>();
			if (标记 != null)
			{
				// Clearing this flag makes the next 归还怪物 for this instance take effect instead of
				// being ignored as a repeat.
				标记.已归还 = false;
			}
			
			// 激活怪物
			激活怪物(怪物);
			怪物.SetActive(true);
			Monster 怪物脚本 = 怪物.GetComponent<Monster>();
			// StartCoroutine needs an active object. If the given parent is inactive, the
			// behaviour coroutine is not started.
			if (怪物脚本 != null && 怪物脚本.gameObject.activeInHierarchy)
			{
				怪物脚本.StopAllCoroutines();
				怪物脚本.StartCoroutine(怪物脚本.行为());
			}
		}
		
		return 怪物;
	}

	/// <summary>
	/// 将怪物返回到对象池
	/// </summary>
	public void 归还怪物(GameObject 怪物实例)
	{
		if (怪物实例 == null) return;
		
		怪物池标记 标记组件 = 怪物实例.GetComponent<怪物池标记>();
		
		// 防重复归还
		if (标记组件 != null && 标记组件.已归还)
		{
			return;
		}
		
		// 从活跃集合中移除
		活跃怪物集合.Remove(怪物实例);
		
		// 标记为已归还
		if (标记组件 != null)
		{
			标记组件.已归还 = true;
		}
		
		// 重置怪物状态
		重置怪物(怪物实例);
		
		// 查找对应的对象池并归还
		if (标记组件 != null && 标记组件.原始预制体 != null)
		{
			if (怪物池字典.TryGetValue(标记组件.原始预制体, out ObjectPool<GameObject> 池))
			{
				池.Release(怪物实例);
				return;
			}
		}
		
		// 如果找不到对应池，尝试通过名称匹配
		foreach (var 键值对 in 怪物池字典)
		{
			string 原始名称 = 怪物实例.name.Replace("(Clone)", "");
			if (键值对.Key.name == 原始名称)
			{
				键值对.Value.Release(怪物实例);
				return;
			}
		}
		
		// 找不到池，直接销毁
		Destroy(怪物实例);
	}

	/// <summary>
	/// Runs the full get, activate and return path for each prefab in the current table, one round
	/// per frame. Example: 4 prefabs at the default of 3 take 12 frames. It does nothing when the
	/// count is not positive, the table is empty, or the enemy layer is missing.
	/// </summary>
	public IEnumerator 分帧预热怪物池(int 每种预热数量 = 3)
	{
		if (每种预热数量 <= 0 || 当前刷怪表 == null || 当前刷怪表.Count == 0 || 层级.Instance == null || 层级.Instance.敌人层 == null)
		{
			yield break;
		}

		for (int i = 0; i < 当前刷怪表.Count; i++)
		{
			GameObject 预制体 = 当前刷怪表[i];
			if (预制体 == null) continue;

			for (int j = 0; j < 每种预热数量; j++)
			{
				GameObject 临时怪物 = 获取怪物(预制体, 获取安全生成位置(), 层级.Instance.敌人层);
				if (临时怪物 != null)
				{
					归还怪物(临时怪物);
				}
				yield return null;
			}
		}
	}

	/// <summary>
	/// 创建怪物对象池
	/// </summary>
	private void 创建怪物池(GameObject 怪物预制体)
	{
		ObjectPool<GameObject> 池 = new ObjectPool<GameObject>(
			createFunc: () => {
				GameObject 新怪物 = Instantiate(怪物预制体);
				新怪物.name = 怪物预制体.name; // 保持原名
				
				// 添加池标记组件
				怪物池标记 标记 = 新怪物.GetComponent<怪物池标记>();
				if (标记 == null)
					标记 = 新怪物.AddComponent<怪物池标记>();
				标记.设置原始预制体(怪物预制体);
				
				return 新怪物;
			},
			actionOnGet: (怪物) => {
				// 取出时：不需要特殊处理
			},
			actionOnRelease: (怪物) => {
				// 归还时：重置状态
				怪物.SetActive(false);
				怪物.transform.SetParent(transform);
			},
			actionOnDestroy: (怪物) => {
				if (怪物 != null) Destroy(怪物);
			},
			collectionCheck: true,
			defaultCapacity: 10,
			maxSize: 200 // 最大池容量
		);
		
		怪物池字典[怪物预制体] = 池;
	}

	/// <summary>
	/// 激活怪物（取出时调用）
	/// </summary>
	private void 激活怪物(GameObject 怪物实例)
	{
		Monster 怪物 = 怪物实例.GetComponent<Monster>();
		怪物池标记 标记组件 = 怪物实例.GetComponent<怪物池标记>();
		
		if (怪物 != null && 标记组件 != null)
		{
			Rigidbody2D 怪物刚体 = 怪物实例.GetComponent<Rigidbody2D>();
			if (怪物刚体 != null)
			{
				// Physics is forced back to a dynamic, gravity-affected body with zero velocity
				// and no sleeping. Mass is only raised to 1, never lowered.
				怪物刚体.bodyType = RigidbodyType2D.Dynamic;
				怪物刚体.gravityScale = 1f;
				怪物刚体.mass = Mathf.Max(怪物刚体.mass, 1f);
				怪物刚体.linearDamping = 0f;
				怪物刚体.angularDamping = 0.05f;
				怪物刚体.linearVelocity = Vector2.zero;
				怪物刚体.angularVelocity = 0f;
				怪物刚体.sleepMode = RigidbodySleepMode2D.NeverSleep;
			}

			// 防止部分旧预制体/父对象残留 Ignore Raycast 导致参与物理却没有稳定碰撞层
			int 怪物层级 = LayerMask.NameToLayer("Monster");
			// The layer falls back to the enemy layer object's layer when no "Monster" layer is
			// defined, and to the instance's own layer when that is unavailable too.
			if (怪物层级 == -1)
			{
				if (层级.Instance != null && 层级.Instance.敌人层 != null)
				{
					怪物层级 = 层级.Instance.敌人层.gameObject.layer;
				}
				else
				{
					怪物层级 = 怪物实例.layer;
				}
			}
			设置层级递归(怪物实例.transform, 怪物层级);

			// 重置怪物状态
			标记组件.恢复初始属性(怪物);
			
			// 重算怪物属性
			怪物.统一重算怪物属性(true, true, false);

			怪物.状态 = 角色状态.闲置;
			怪物.true_hp = 怪物.true_maxHP;
			怪物.true_mp = 怪物.true_maxMP;
			
			// 重置技能状态
			怪物.实例化技能();
			DLC敌人AI增强.尝试登记影袭闪现资格(怪物);
			
			// 重置技能冷却
			if (怪物.普攻 != null)
			{
				怪物.普攻.CDkey = 0f;
			}
			if (怪物.战技 != null)
			{
				怪物.战技.CDkey = 0f;
			}
			if (怪物.终结技 != null)
			{
				怪物.终结技.CDkey = 0f;
			}
			
			// 如果技能组件被销毁，设置错误状态但不重建组件
			if (怪物.普攻 == null && 怪物.战技 == null && 怪物.终结技 == null)
			{
				if (怪物.GetComponent<传奇BOSS基类>() == null)
				{
					怪物.允许行为 = false;
					Debug.LogError($"怪物 {怪物.name} 技能实例化失败，禁用行为");
				}
			}
			else
			{
				// The coroutines stopped here are restarted by 获取怪物 right after SetActive(true).
				怪物.StopAllCoroutines();
			}

			// 恢复缩放
			character 角色组件 = 怪物实例.GetComponent<character>();
			if (角色组件 != null)
			{
				怪物实例.transform.localScale = new Vector3(角色组件.缩放, 角色组件.缩放, 1);
			}
			
			// 重置战斗行为状态
			怪物.重置战斗行为状态(true);

			// 清理 BUFF / DEBUFF 残留
			if (怪物.buff != null)
			{
				foreach (Transform child in 怪物.buff)
				{
					// Destroy takes effect at the end of the frame, so these children are still
					// present for the rest of this frame.
					Destroy(child.gameObject);
				}
			}

			if (怪物.debuff != null)
			{
				foreach (Transform child in 怪物.debuff)
				{
					Destroy(child.gameObject);
				}
			}
			
			// 如果是SPUM模式，重新获取精灵表
			if (怪物.模式 == character.动画模式.SPUM)
			{
				怪物.获取精灵表();
			}
			
			// 重置创建时间（用于超时检测）
			标记组件.创建时间 = Time.time;
		}
	}

	/// <summary>
	/// 递归设置对象及其子物体的层级
	/// </summary>
	private void 设置层级递归(Transform root, int layer)
	{
		if (root == null) return;
		root.gameObject.layer = layer;
		for (int i = 0; i < root.childCount; i++)
		{
			设置层级递归(root.GetChild(i), layer);
		}
	}

	/// <summary>
	/// 重置怪物状态（归还时调用）
	/// </summary>
	private void 重置怪物(GameObject 怪物实例)
	{
		// 重置位置
		怪物实例.transform.localPosition = Vector3.zero;
		怪物实例.transform.localRotation = Quaternion.identity;
		
		// 恢复原始缩放（基于预制体）
		怪物池标记 标记组件 = 怪物实例.GetComponent<怪物池标记>();
		if (标记组件 != null && 标记组件.原始预制体 != null)
		{
			Vector3 原始缩放 = 标记组件.原始预制体.transform.localScale;
			怪物实例.transform.localScale = 原始缩放;
		}
		else
		{
			怪物实例.transform.localScale = Vector3.one * 1f;
		}
		
		// 重置怪物状态
		Monster 怪物 = 怪物实例.GetComponent<Monster>();
		if (怪物 != null)
		{
			// 标记为死亡状态
			怪物.状态 = 角色状态.死亡;
			怪物.允许行为 = false;
			
			// 清除目标和临时引用
			怪物.目标 = null;
			怪物.凶手 = null;
			
			// 停止所有协程，防止残留行为继续运行
			怪物.StopAllCoroutines();
			
		// 停止 Transform 级别的 DOTween 动画，防止死亡动画移动精灵位置
		DG.Tweening.DOTween.Kill(怪物实例.transform, false);
			
			// 重置精灵渲染状态
			if (怪物.精灵表 != null && 怪物.精灵表.Count > 0)
			{
				Material 默认材质 = GamePlay.Instance?.普通材质;
				if (默认材质 != null)
				{
					foreach (var 渲染器 in 怪物.精灵表)
					{
						if (渲染器 != null)
						{
							渲染器.sharedMaterial = 默认材质; // 重置为默认材质
							渲染器.enabled = true; // 确保渲染器启用
						}
					}
				}
			}
			
			// 清空精灵表缓存
			怪物.精灵表?.Clear();
			
			// 如果是BOSS，重置BOSS状态和血条
			if (怪物.类型 == character.角色类型.BOSS)
			{
				怪物.类型 = character.角色类型.怪物;
				
				// 通过池标记恢复原始缩放
				if (标记组件 != null && 标记组件.原始预制体 != null)
				{
					var 原始角色 = 标记组件.原始预制体.GetComponent<character>();
					if (原始角色 != null)
					{
						怪物.缩放 = 原始角色.缩放;
					}
				}
				else
				{
					怪物.缩放 = 1f;
				}

				// 重置质量
				Rigidbody2D 刚体 = 怪物.GetComponent<Rigidbody2D>();
				if(刚体 != null)
				{
					刚体.mass = 1f;
				}
				
				// 隐藏BOSS血条
				if (GamePlay.Instance.血条 != null)
				{
					GamePlay.Instance.血条.SetActive(false);
				}
				GamePlay.Instance.是BOSS战 = false;
			}
			
			// 重置挑战BOSS标记
			if (怪物.是挑战BOSS)
			{
				怪物.是挑战BOSS = false;
				怪物.奖励钻石 = 0;
				怪物.挑战序号 = 1;
				
				// 如果不是自动冒挑战中,恢复刷怪  如果是自动冒险,保持暂停状态等待自动冒险继续控制
				if (!自动冒险接管中())
				{
					刷怪开关 = true;
				}
			}
			
			// 重置传奇世界BOSS标记
			if (怪物.是传奇BOSS)
			{
				怪物.是传奇BOSS = false;
				怪物.传奇难度 = 0;
			}
			
		}
	}

	/// <summary>
	/// 清空所有活跃怪物（不销毁，归还池）
	/// </summary>
	public void 清空所有怪物()
	{
		StopAllCoroutines();
		清理失效活跃怪物引用();

		var 待归还列表 = new List<GameObject>(活跃怪物集合);
		foreach (var 怪物 in 待归还列表)
		{
			if (怪物 != null)
			{
				归还怪物(怪物);
			}
		}
		
		// Drops any remaining entries, such as references to destroyed objects that were skipped
		// above.
		活跃怪物集合.Clear();
	}
	
	/// <summary>
	/// 销毁所有对象池（场景切换时调用）
	/// </summary>
	public void 销毁所有对象池()
	{
		foreach (var 池 in 怪物池字典.Values)
		{
			池.Dispose();
		}
		怪物池字典.Clear();
		活跃怪物集合.Clear();
	}

	/// <summary>
	/// Counts active children of the enemy layer that have a character and are not dead. It ignores
	/// 活跃怪物集合, so objects spawned by other systems count too.
	/// </summary>
	private int 获取活跃敌人数量()
	{
		if (层级.Instance == null || 层级.Instance.敌人层 == null) return 0;

		int 数量 = 0;
		for (int i = 0; i < 层级.Instance.敌人层.childCount; i++)
		{
			Transform child = 层级.Instance.敌人层.GetChild(i);
			if (child == null || !child.gameObject.activeInHierarchy) continue;

			character 角色 = child.GetComponent<character>();
			if (角色 == null || 角色.状态 == 角色状态.死亡) continue;

			数量++;
		}

		return 数量;
	}

	/// <summary>
	/// Destroyed Unity objects compare equal to null, so this removes entries whose objects were
	/// destroyed outside 归还怪物.
	/// </summary>
	private void 清理失效活跃怪物引用()
	{
		if (活跃怪物集合.Count == 0) return;

		待移除活跃怪物引用.Clear();
		foreach (var 怪物 in 活跃怪物集合)
		{
			if (怪物 == null)
			{
				待移除活跃怪物引用.Add(怪物);
			}
		}

		for (int i = 0; i < 待移除活跃怪物引用.Count; i++)
		{
			活跃怪物集合.Remove(待移除活跃怪物引用[i]);
		}
		待移除活跃怪物引用.Clear();
	}

	/// <summary>
	/// Flags children that are inactive, have no character, have been dead for over 3 s, have HP at
	/// 0 or below while not dead, or have had behaviour disabled for over 300 s since activation.
	/// Candidates are gathered first because a return reparents the child and would shift the
	/// indices being walked.
	/// </summary>
	private void 安全清理敌人层()
	{
		if (层级.Instance == null || 层级.Instance.敌人层 == null) return;
		
		List<GameObject> 待归还 = new List<GameObject>();
		
		// 遍历敌人层中的所有对象
		for (int i = 0; i < 层级.Instance.敌人层.childCount; i++)
		{
			Transform child = 层级.Instance.敌人层.GetChild(i);
			if (child == null) continue;
			
			// 检查是否为死亡且应该归还的对象
			bool 应归还 = false;
			
			if (!child.gameObject.activeInHierarchy)
			{
				// 对象已被禁用，可能需要清理
				应归还 = true;
			}
			else
			{
				// 检查角色状态
				character 角色 = child.GetComponent<character>();
				if (角色 == null)
				{
					// 不是角色对象，可能是残留
					应归还 = true;
				}
				else if (角色.状态 == 角色状态.死亡 && (Time.time - 角色.死亡时间) > 3f)
				{
					// 死亡时间超过3秒，应该已经归还了
					应归还 = true;
				}
				else if (角色.true_hp <= 0 && 角色.状态 != 角色状态.死亡)
				{
					// 血量为0但状态不是死亡，数据不一致
					应归还 = true;
				}
				else if (!角色.允许行为 && 角色.状态 != 角色状态.死亡)
				{
					// 不允许行为但状态不是死亡，数据不一致
					怪物池标记 标记 = child.GetComponent<怪物池标记>();
					if (标记 != null && (Time.time - 标记.创建时间) > 300f) // 5分钟
					{
						应归还 = true;
					}
				}
			}
			
			if (应归还)
			{
				待归还.Add(child.gameObject);
			}
		}
		
		// 批量处理归还
		foreach (var 怪物 in 待归还)
		{
			if (怪物 != null)
			{
				// 检查是否为池化对象
				怪物池标记 池标记 = 怪物.GetComponent<怪物池标记>();
				子弹池标记 子弹标记 = 怪物.GetComponent<子弹池标记>();
				
				// The monster marker is checked before the bullet marker, and an object with
				// neither is destroyed.
				if (池标记 != null)
				{
					归还怪物(怪物);
				}
				else if (子弹标记 != null)
				{
					子弹对象池辅助.归还子弹(怪物);
				}
				else
				{
					// 非池化对象，直接销毁
					Destroy(怪物);
				}
			}
		}
	}

	/// <summary>
	/// Eden returns at once, and independent challenge scenes restart with a single wave. Below the
	/// last wave, it only respawns the current wave. At the last wave it records progress, unlocks
	/// difficulties, and then either hands off to auto-promotion or restarts at wave 1 of the
	/// floor.
	/// </summary>
	public void 进入下一关()
	{
		if (zd != null && 外域管理.是伊甸园场景(zd.当前场景))
		{
			// 伊甸园模式现在改为按钮触发进入下一轮，不再自动跳下一层
			return;
		}

		if (zd != null && 外域管理.是外域独立挑战场景(zd.当前场景))
		{
			当前波次 = 1;
			确定波次();
			开始刷怪();
			return;
		}

		if (当前波次 >= 总波次)
		{
			战斗画面 战斗脚本 = 层级.Instance.战斗画面.GetComponent<战斗画面>();

			// 开启自动进入下一层时推进层数
			if (层级.Instance.战斗画面.GetComponent<战斗画面>().自动进入下一层 && 战斗脚本.当前层数 < 10000)
			{
				// The floor only goes up when auto-advance is enabled, and it stops below 10000.
				战斗脚本.当前层数 += 1;
			}

			// Read after the increment. Example: finishing floor 12 with auto-advance records 13
			// and passes 13 to 检查难度解锁.
			int 通关层数 = 战斗脚本.当前层数;
			// Zero-based index, so difficulty 1 is passed as 0.
			int 难度序号 = 战斗脚本.当前场景难度 - 1;
			战斗脚本.尝试更新最高层数(战斗脚本.当前场景, 难度序号, 通关层数);

			// 副本进度条件：数据已落盘后再做检查，避免任务界面读到旧进度
			try { 新手引导管理器.Instance?.副本进度变化时检查任务(); } catch { }
			// 离线收益值也可能变化
			try { 新手引导管理器.Instance?.玩家条件变化时立即检查(); } catch { }
			检查难度解锁(通关层数);

			// When this returns true, the promotion call has taken over the scene change, so the
			// wave reset and restart below are skipped.
			if (地图.尝试自动晋级更高难度和新副本(战斗脚本))
			{
				return;
			}
			
			// 重置波次为1，开始下一层
			战斗脚本.显示进入场景UI();
			当前波次 = 1;

			//清理统计信息
			if (层级.Instance.玩家层.childCount > 0)
			{
				// Each child of the player and revive layers is assumed to have a character
				// component.
				for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
				{
					层级.Instance.玩家层.GetChild(i).GetComponent<character>().伤害统计 = 0;
					层级.Instance.玩家层.GetChild(i).GetComponent<character>().治疗统计 = 0;
				}
			}
			if (层级.Instance.复活区.childCount > 0)
			{
				for (int i = 0; i < 层级.Instance.复活区.childCount; i++)
				{
					层级.Instance.复活区.GetChild(i).GetComponent<character>().伤害统计 = 0;
					层级.Instance.复活区.GetChild(i).GetComponent<character>().治疗统计 = 0;
				}
			}

			确定波次();
			开始刷怪();
		}
		else
		{
			开始刷怪();
		}
	}

	/// <summary>
	/// Clears the field first, which also cancels pending portals, and then either moves to the
	/// next wave with refreshed UI or hands over to 进入下一关 at the final wave.
	/// </summary>
	public void 进入下一波()
	{
		清空所有怪物();

		if (当前波次 < 总波次)
		{
			当前波次 += 1;
			// 两波任务推进
			try { 新手引导管理器.Instance?.波次推进时检查两波任务(); } catch { }
			关卡文本.text = 获取难度词() + 外域管理.获取当前场景显示名(zd.当前场景) + " " + 场景序号 + "-" + zd.当前层数;
			波次文本.text = I2.Loc.LocalizationManager.GetTranslation("战斗画面_波次") + 当前波次 + "/" + 总波次;
			关卡进度.fillAmount = (float)当前波次 / (float)总波次;
			刷怪();
		}
		else
		{
			进入下一关();
		}
	}

	void Update()
	{
		// Runs only while the battle screen is shown and GamePlay is in battle mode.
		if (层级.Instance.战斗画面.activeSelf && GamePlay.Instance.战斗模式)
		{
			// 自动冒险 / 挑战期间优先关闭刷怪计时，避免覆盖冒险节奏
			if (自动冒险接管中() && 刷怪开关)
			{
				刷怪开关 = false;
				debug间隔 = 0f;
			}
			
		// 如果设置了BOSS战标记,暂停刷怪检测
		if (GamePlay.Instance.是BOSS战)
		{
			if (获取活跃敌人数量() > 0)
			{
				boss空场计时器 = 0f;
				debug间隔 = 0f;
				return;
			}
			else
			{
				boss空场计时器 += Time.deltaTime;
				if (boss空场计时器 < boss空场触发秒数)
				{
					debug间隔 = 0f;
					return;
				}

				boss空场计时器 = 0f;
				GamePlay.Instance.是BOSS战 = false;

				if (自动冒险接管中())
				{
					刷怪开关 = false;
				}
				else
				{
					刷怪开关 = true;
					Debug.LogWarning("[刷怪管理] BOSS战标记卡住且场上无活跃敌人，已自动恢复刷怪。");
				}
			}
		}
			
		// 只在刷怪开关打开时检测
		if (!刷怪开关)
		{
			return;
		}

			// 用间隔检查替代固定Update，降低误判和创建开销
			敌人检查计时器 += Time.deltaTime;
			if (敌人检查计时器 < 敌人检查间隔) return; // 每0.2秒检查一次
			
			敌人检查计时器 = 0f; // 重置计时器
			// Adds the fixed interval per check: ten checks make 2 s.
			安全清理计时器 += 敌人检查间隔;

			if (安全清理计时器 >= 安全清理间隔)
			{
				安全清理计时器 = 0f;
				清理失效活跃怪物引用();
				安全清理敌人层();
			}

			// 先统计活跃敌人，再判断波次推进
			int 敌人数量 = 获取活跃敌人数量();

			// Example: with wave 3 of 15 and an empty field, about one second of consecutive empty
			// checks moves to wave 4 and spawns. The first monster of a wave has no stagger and
			// appears 0.8 s after its portal, inside that window, so a fresh wave is not skipped.
			if (敌人数量 == 0)
			{
				// 使用debug间隔计时
				debug间隔 += 0.2f;
				
				// 1秒确认无怪
				if (debug间隔 >= 1f)
				{
					// 如果当前层未完成,推进波次
					if (当前波次 < 总波次)
					{
						当前波次 += 1;
						debug间隔 = 0f;
						// 两波任务推进
						try { 新手引导管理器.Instance?.波次推进时检查两波任务(); } catch { }
						关卡文本.text = 获取难度词() + 外域管理.获取当前场景显示名(zd.当前场景) + " " + 场景序号 + "-" + zd.当前层数;
						波次文本.text = I2.Loc.LocalizationManager.GetTranslation("战斗画面_波次") + 当前波次 + "/" + 总波次;
						关卡进度.fillAmount = (float)当前波次 / (float)总波次;
						刷怪();
					}
					// 如果是最后一波,进入下一关
					else if (当前波次 >= 总波次)
					{
						刷怪开关 = true;
						// 直接进入下一关
						进入下一关();
						debug间隔 = 0f;
					}
				}
			}
			else
			{
				debug间隔 = 0f;
			}
		}
	}

	/// <summary>
	/// The mirror world always opens one portal for a mirror team, or a mirror BOSS on the last
	/// wave. Other scenes need a non-empty table and spawn a BOSS, a DLC batch or two normal
	/// groups. Early returns skip the door-key summons and 触发丰收 at the end.
	/// </summary>
	public void 刷怪()
	{
		if (zd != null && 外域管理.是镜世界场景(zd.当前场景))
		{
			Vector3 镜像生成位置 = 获取安全生成位置();
			GameObject 镜像门 = Instantiate(传送门, 层级.Instance.敌人层);
			镜像门.transform.localPosition = 镜像生成位置;
			bool 镜像是BOSS波 = 当前波次 == 总波次;
			StartCoroutine(传送门刷镜像(镜像门, 镜像是BOSS波));
			return;
		}

		if(当前刷怪表.Count > 0)
		{
			// Independent challenge scenes spawn only a single BOSS each time. They return before
			// the door-key check, so set summons never appear there.
			if (zd != null && 外域管理.是外域独立挑战场景(zd.当前场景))
			{
				GameObject 当前随机敌人 = 获取当前场景BOSS敌人();
				if (当前随机敌人 == null)
				{
					Debug.LogWarning("[古神墓地] 未找到当前选择的古神BOSS，已跳过刷怪。");
					return;
				}

				Vector3 生成位置 = 获取安全生成位置();
				StartCoroutine(传送门刷怪(生成位置, 当前随机敌人, true));
				return;
			}
			else if (当前波次 == 总波次)
			{
				GameObject 当前随机敌人 = 获取当前场景BOSS敌人();
				if (当前随机敌人 == null) return;

				Vector3 生成位置 = 获取安全生成位置();
				StartCoroutine(传送门刷怪(生成位置, 当前随机敌人, true));

			}
			else if (zd != null && 外域管理.是DLC场景(zd.当前场景))
			{
				int DLC层数 = Mathf.Max(1, zd.当前层数);
				// Random.Range with ints excludes the upper bound, hence the +1. Floors up to 50
				// give 3–4 enemies and higher floors give 5–6. A null pick stops the batch early.
				int DLC随机下限 = DLC层数 > 50 ? 5 : 3;
				int DLC随机上限 = DLC层数 > 50 ? 6 : 4;
				int 当前波数量 = Random.Range(DLC随机下限, DLC随机上限 + 1);
				int 本轮实际数量 = 0;

				for (int i = 0; i < 当前波数量; i++)
				{
					GameObject 当前随机敌人 = 获取随机敌人();
					if (当前随机敌人 == null) break;
					Vector3 生成位置 = 获取安全生成位置();
					StartCoroutine(传送门刷怪(生成位置, 当前随机敌人, false, 计算刷怪错峰延迟(本轮实际数量)));
					本轮实际数量 += 1;
				}

				if (本轮实际数量 <= 0) return;
			}
			else
			{
				//获取当前随机敌人
				GameObject 当前随机敌人 = 获取随机敌人();
				GameObject 当前随机敌人2 = 获取随机敌人();

				if (当前随机敌人 == null || 当前随机敌人2 == null) return;

				int 额外数量 = 0;

				if (层级.Instance.战斗画面.GetComponent<战斗画面>().当前层数 > 50)
				{
					// Example: floor 120 gives (70 / 50) + 1 = 2 extra per group, and floor 151
					// gives 3. Floor 50 or below gives 0, and the cap holds the extra at 3.
					额外数量 = (层级.Instance.战斗画面.GetComponent<战斗画面>().当前层数 - 50) / 50 + 1;
				}

				if (额外数量 > 3)
				{
					额外数量 = 3;
				}

				// Each prefab must carry Monster; its 数量 field sets the base group size.
				int 当前波数量 = 当前随机敌人.GetComponent<Monster>().数量 + 额外数量;
				int 当前波数量2 = 当前随机敌人2.GetComponent<Monster>().数量 + 额外数量;

				// 两个敌种共用时，第二队也要继续错峰，排队索引接着第一队计数
				int 本轮实际数量 = 0;

				for (int i = 0; i < 当前波数量; i++)
				{
					Vector3 生成位置 = 获取安全生成位置();
					StartCoroutine(传送门刷怪(生成位置, 当前随机敌人, false, 计算刷怪错峰延迟(本轮实际数量)));
					本轮实际数量 += 1;
				}
				
				for (int i = 0; i < 当前波数量2; i++)
				{
					Vector3 生成位置 = 获取安全生成位置();
					StartCoroutine(传送门刷怪(生成位置, 当前随机敌人2, false, 计算刷怪错峰延迟(本轮实际数量)));
					本轮实际数量 += 1;
				}
			}
			
			//检查玩家的门之钥套装，按概率召唤召唤物
			if(层级.Instance.玩家层.childCount > 0)
			{
				foreach(Transform 玩家 in 层级.Instance.玩家层)
				{
					character 玩家角色 = 玩家.GetComponent<character>();
					if (玩家角色 == null) continue;

					if(副手词条管理器.Instance != null)
					{
						副手词条管理器.Instance.检查战争号角(玩家角色);
					}
					玩家角色.套装层.GetComponent<套装层>().统计套装();
					int 当前门之钥数量 = 玩家角色.套装层.GetComponent<套装层>().获取套装件数(EquipBase.装备套装.门之钥);
					if(当前门之钥数量 > 0)
					{
						GameObject 血肉蘑菇 = this.血肉蘑菇;
						// Example: 4 pieces give a 60% chance per player per wave. Seven or more
						// pieces reach a chance of at least 1, so the roll always succeeds.
						float 触发概率 = 当前门之钥数量 * 0.15f;
						if (UnityEngine.Random.Range(0f, 1f) < 触发概率)
						{
							string 当前召唤物名 = 获取门之钥召唤物名称(血肉蘑菇);
							// The number of living summons of this name is capped at the piece
							// count, from 1 to 6, and the shared pet limit from Monster is checked
							// as well.
							if (获取门之钥召唤物存活数量(玩家角色, 当前召唤物名) >= 获取门之钥召唤物上限(当前门之钥数量))
							{
								continue;
							}
							if (Monster.计算可新增同类宠物数量(玩家角色, 当前召唤物名, "套装_门之钥", 1) <= 0)
							{
								continue;
							}
							Vector3 生成位置 = 获取安全生成位置();
							GameObject 门 = Instantiate(传送门, 层级.Instance.宠物层);
							门.transform.localPosition = 生成位置;
							StartCoroutine(传送门刷克苏鲁(门, 血肉蘑菇, 玩家角色, 当前召唤物名));
						}
					}
				}
			}
			诸神黄昏效果辅助.触发丰收();
		}
	}

	/// <summary>
	/// The spawn point comes from the portal, or from a fresh safe position when there is no
	/// portal. After 0.8 s it makes up to 10 attempts 2 s apart, and it stops at the first success.
	/// StopAllCoroutines on this manager cancels the remaining retries.
	/// </summary>
	public IEnumerator 传送门刷镜像(GameObject 门, bool 是BOSS波)
	{
		Vector3 生成位置 = 门 != null ? 门.transform.localPosition : 获取安全生成位置();
		yield return new WaitForSeconds(0.8f);
		if (门 != null) Destroy(门);

		int 重试次数 = 0;
		while (重试次数 < 10)
		{
			if (是BOSS波)
			{
				if (镜世界镜像.生成镜像BOSS(生成位置) != null) yield break;
			}
			else
			{
				List<character> 已生成队伍 = 镜世界镜像.生成队伍镜像(生成位置);
				if (已生成队伍.Count > 0) yield break;
			}
			重试次数 += 1;
			yield return new WaitForSeconds(2f);
		}

		Debug.LogWarning("[镜世界] 多次重试后仍无法生成镜像，本波跳过。");
	}

	/// <summary>
	/// The serialized defaults sit below the minimums enforced in 计算刷怪错峰延迟, so the effective values
	/// are 0.1 s and 1.5 s unless they are raised in the inspector.
	/// </summary>
	[Header("刷怪错峰")]
	[SerializeField] private float 刷怪错峰间隔 = 0.03f;
	[SerializeField] private float 最大额外错峰时长 = 0.24f;

	/// <summary>
	/// Example: queue index 4 gives 0.4 s, and index 20 gives 2.0 s, which is capped to 1.5 s.
	/// Index 0, or a non-positive interval, gives no delay.
	/// </summary>
	private float 计算刷怪错峰延迟(int 排队索引)
	{
		if (排队索引 <= 0 || 刷怪错峰间隔 <= 0f)
		{
			return 0f;
		}

		float 安全间隔 = Mathf.Max(刷怪错峰间隔, 0.1f);
		float 安全最大时长 = Mathf.Max(最大额外错峰时长, 1.5f);
		return Mathf.Min(排队索引 * 安全间隔, 安全最大时长);
	}

	/// <summary>
	/// Waits for the stagger, shows the portal for 0.8 s when one is set, and then takes the
	/// monster from the pool under the enemy layer. BOSS spawns get a name and BOSS state, and
	/// every spawn applies the scene's runtime rules and fills HP and MP.
	/// </summary>
	public IEnumerator 传送门刷怪(Vector3 生成位置, GameObject 怪物, bool 是BOSS, float 额外延迟 = 0f)
	{
		if (怪物 == null) yield break;
		Transform parentTransform = 层级.Instance.敌人层;
		
		// 错峰延迟后再开门
		yield return new WaitForSeconds(Mathf.Max(0f, 额外延迟));
		
		GameObject 门 = null;
		if (传送门 != null)
		{
			门 = Instantiate(传送门, parentTransform);
			门.transform.localPosition = 生成位置;
		}

		yield return new WaitForSeconds(0.8f);

		if (门 != null) Destroy(门);
		GameObject 当前怪物 = 获取怪物(怪物, 生成位置, parentTransform);
		Monster 怪物脚本 = 当前怪物.GetComponent<Monster>();

		if (怪物脚本 != null)
		{
			// The pool names instances after their prefab, so this is the prefab name unless the
			// BOSS branch replaces it.
			怪物脚本.Cname = 当前怪物.name;
			if (是BOSS)
			{
				怪物脚本.是挑战BOSS = false;
				怪物脚本.奖励钻石 = 0;
				怪物脚本.挑战序号 = 1;

				怪物脚本.是传奇BOSS = false;
				怪物脚本.传奇难度 = 0;
				// Challenge and legendary flags are cleared before the conversion, so a pooled
				// instance cannot carry them into a normal BOSS wave.
				怪物脚本.变成BOSS();

				string 特例专属名 = null;
				var 特例管理 = 外域管理.Instance;
				if (特例管理 != null)
				{
					if (怪物 == 特例管理.李靖BOSS预制体) 特例专属名 = I2.Loc.LocalizationManager.GetTranslation("敌人_李靖");
					else if (怪物 == 特例管理.龙王BOSS预制体) 特例专属名 = I2.Loc.LocalizationManager.GetTranslation("敌人_龙王");
					else if (怪物 == 特例管理.芬里尔BOSS预制体) 特例专属名 = I2.Loc.LocalizationManager.GetTranslation("敌人_芬里尔");
					else if (怪物 == 特例管理.耶梦加得BOSS预制体) 特例专属名 = I2.Loc.LocalizationManager.GetTranslation("敌人_耶梦加得");
				}

				// A translation equal to its own term key is treated as missing, and the random
				// name list is used instead.
				if (!string.IsNullOrEmpty(特例专属名) && 
					特例专属名 != "敌人_李靖" && 特例专属名 != "敌人_龙王" && 特例专属名 != "敌人_芬里尔" && 特例专属名 != "敌人_耶梦加得")
				{
					怪物脚本.Cname = 特例专属名;
				}
				else
				{
					// The 敌人名表 entry is split on commas and trimmed, and blank items are dropped.
					// An empty list falls back to the 通用_神秘BOSS translation, then to a literal
					// name.
					string 随机BOSS名表原文 = I2.Loc.LocalizationManager.GetTranslation("敌人名表");
					List<string> 随机BOSS名列表 = new List<string>();
					if (!string.IsNullOrEmpty(随机BOSS名表原文))
					{
						string[] 名称数组 = 随机BOSS名表原文.Split(',');
						foreach (var 名称 in 名称数组)
						{
							string 刷名可见名称 = 名称.Trim();
							if (!string.IsNullOrEmpty(刷名可见名称))
							{
								随机BOSS名列表.Add(刷名可见名称);
							}
						}
					}

					string 随机BOSS名;
					if (随机BOSS名列表 != null && 随机BOSS名列表.Count > 0)
					{
						int 索引 = UnityEngine.Random.Range(0, 随机BOSS名列表.Count);
						随机BOSS名 = 随机BOSS名列表[索引];
					}
					else
					{
						随机BOSS名 = I2.Loc.LocalizationManager.GetTranslation("通用_神秘BOSS");
						if (string.IsNullOrEmpty(随机BOSS名)) 随机BOSS名 = "神秘BOSS";
					}

					怪物脚本.Cname = 随机BOSS名;
				}
			}

			// Ancient-god tomb BOSSes get only their own runtime rules and skip the level-based
			// recalculation that every other scene applies.
			bool 当前是古神墓地场景 = 外域管理.是古神墓地场景(zd.当前场景);
			if (当前是古神墓地场景)
			{
				外域管理.应用古神墓地BOSS运行时规则(怪物脚本);
			}

			if (!当前是古神墓地场景)
			{
				外域管理.应用外域怪物运行时规则(怪物脚本);
				怪物脚本.根据等级计算属性();
			}

			// The display HP and MP are clamped to at least 1 before the extension layers are
			// rebuilt from the current maximum.
			怪物脚本.maxhp = Math.Max(1L, 怪物脚本.true_maxHP);
			怪物脚本.hp = 怪物脚本.maxhp;
			怪物脚本.maxmp = Math.Max(1L, 怪物脚本.true_maxMP);
			怪物脚本.mp = 怪物脚本.maxmp;
			怪物脚本.以当前生命上限重置扩展层();
			怪物脚本.true_hp = 怪物脚本.true_maxHP;
			怪物脚本.true_mp = 怪物脚本.true_maxMP;
		}
	}

	private static int 获取门之钥召唤物上限(int 套装数量)
	{
		// Example: 8 pieces still allow only 6 summons, and any count below 1 allows 1.
		return Mathf.Clamp(套装数量, 1, 6);
	}

	private static string 获取门之钥召唤物名称(GameObject 召唤物)
	{
		// Prefers the prefab's Cname, then its object name, and uses a literal only for a null
		// prefab.
		if (召唤物 == null) return "门之钥召唤物";

		Monster 怪物组件 = 召唤物.GetComponent<Monster>();
		if (怪物组件 != null && !string.IsNullOrEmpty(怪物组件.Cname))
		{
			return 怪物组件.Cname;
		}

		return 召唤物.name;
	}

	private static int 获取门之钥召唤物存活数量(character 主人, string 召唤物名称)
	{
		return Monster.获取同类玩家召唤物数量(主人, 召唤物名称, "套装_门之钥");
	}

	/// <summary>
	/// Turns a pooled monster into a player summon for 45 s. It sets the owner, the Player tag and
	/// team, the pet type, and the enemy layer as target. Stats are recalculated and HP and MP
	/// refilled before the pet bonuses are applied. A missing portal or prefab ends the coroutine
	/// early.
	/// </summary>
	public IEnumerator 传送门刷克苏鲁(GameObject 门, GameObject 怪物, character 主人, string 召唤物名称 = null)
	{
		if (门 == null) yield break;
		Vector3 spawnPosition = 获取安全生成位置();
		Transform parentTransform = 层级.Instance.宠物层;
		yield return new WaitForSeconds(0.8f);
		if (门 != null) Destroy(门);
		if (怪物 == null) yield break;

		GameObject 当前怪物 = 获取怪物(怪物, spawnPosition, parentTransform);
		Monster 怪物脚本 = 当前怪物 != null ? 当前怪物.GetComponent<Monster>() : null;
		if (怪物脚本 != null)
		{
			怪物脚本.Cname = string.IsNullOrEmpty(召唤物名称) ? 当前怪物.name : 召唤物名称;
			怪物脚本.召唤技能名 = "套装_门之钥";
			// 设置主人
			怪物脚本.主人 = 主人;
			怪物脚本.gameObject.tag = "Player";
			怪物脚本.角色队伍 = character.队伍.玩家;
			怪物脚本.类型 = character.角色类型.宠物;
			怪物脚本.目标层 = 层级.Instance.敌人层;
			// 根据等级计算属性
			怪物脚本.根据等级计算属性();
			怪物脚本.maxhp = Math.Max(1L, 怪物脚本.true_maxHP);
			怪物脚本.hp = 怪物脚本.maxhp;
			怪物脚本.maxmp = Math.Max(1L, 怪物脚本.true_maxMP);
			怪物脚本.mp = 怪物脚本.maxmp;
			怪物脚本.以当前生命上限重置扩展层();
			怪物脚本.true_hp = 怪物脚本.true_maxHP;
			怪物脚本.true_mp = 怪物脚本.true_maxMP;
			怪物脚本.生存时间 = 45f; // 召唤物寿命45秒
			// 应用宠物加成
			怪物脚本.应用宠物();
			怪物脚本.状态 = 角色状态.闲置;
		}
	}

	/// <summary>
	/// 获取随机敌人
	/// </summary>
	/// <returns>随机选中的敌人GameObject</returns>
	public GameObject 获取随机敌人()
	{
		// 如果当前刷怪表为空，从总表中获取
		if (当前刷怪表.Count == 0)
		{
			if (总表.Count > 0)
			{
				return 总表[Random.Range(0, 总表.Count)];
			}
			return null;
		}
		
		// 从当前刷怪表随机获取
		return 当前刷怪表[Random.Range(0, 当前刷怪表.Count)];
	}

	/// <summary>
	/// 获取绝对随机敌人 (从总表中随机获取)
	/// </summary>
	public GameObject 获取绝对随机敌人()
	{
		if (总表.Count == 0)
		{
			return null;
		}
		return 总表[Random.Range(0, 总表.Count)];
	}

	/// <summary>
	/// Eastern-myth and Ragnarok scenes get a one-element list with a fixed BOSS, chosen by whether
	/// the scene is 南天门 or 彩虹桥. If that prefab is null they fall through to the switch. 规则神殿 and
	/// 创世塔 reuse the current spawn table, and other scenes defer to the expansion manager.
	/// </summary>
	private List<GameObject> 获取当前场景BOSS表()
	{
		if (zd != null 
			&& 外域管理.是东方神话场景(zd.当前场景) 
			&& 外域管理.Instance != null)
		{
			GameObject 固定BOSS = zd.当前场景 == 战斗画面.场景.南天门
				? 外域管理.Instance.李靖BOSS预制体
				: 外域管理.Instance.龙王BOSS预制体;
			if (固定BOSS != null)
			{
				return new List<GameObject> { 固定BOSS };
			}
		}

		if (zd != null 
			&& 外域管理.是诸神黄昏场景(zd.当前场景) 
			&& 外域管理.Instance != null)
		{
			GameObject 固定BOSS = zd.当前场景 == 战斗画面.场景.彩虹桥
				? 外域管理.Instance.芬里尔BOSS预制体
				: 外域管理.Instance.耶梦加得BOSS预制体;
			if (固定BOSS != null) 
			{
				return new List<GameObject> { 固定BOSS };
			}
		}

		switch (zd.当前场景)
		{
			case 战斗画面.场景.精灵之森: return 精灵之森BOSS表;
			case 战斗画面.场景.旧镇: return 旧镇BOSS表;
			case 战斗画面.场景.女妖花园: return 女妖花园BOSS表;
			case 战斗画面.场景.黄昏庭院: return 黄昏庭院BOSS表;
			case 战斗画面.场景.血族古堡: return 血族古堡BOSS表;
			case 战斗画面.场景.北涯雪山: return 北涯雪山BOSS表;
			case 战斗画面.场景.荒蛮草原: return 荒蛮草原BOSS表;
			case 战斗画面.场景.永夜暗泽: return 永夜暗泽BOSS表;
			case 战斗画面.场景.闹鬼农场: return 闹鬼农场BOSS表;
			case 战斗画面.场景.绿洲镇: return 绿洲镇BOSS表;
			case 战斗画面.场景.孢子祖地: return 孢子祖地BOSS表;
			case 战斗画面.场景.天神塔遗迹: return 天神塔遗迹BOSS表;
			case 战斗画面.场景.远古竞技场: return 远古竞技场BOSS表;
			case 战斗画面.场景.规则神殿: return 当前刷怪表;
			case 战斗画面.场景.创世塔: return 当前刷怪表;
			default:
				if (外域管理.Instance != null)
				{
					return 外域管理.Instance.获取当前外域BOSS表(this);
				}
				return null;
		}
	}

	/// <summary>
	/// Falls back from the BOSS list to the current spawn table and then to 总表. It returns null
	/// only when all three are empty.
	/// </summary>
	private GameObject 获取当前场景BOSS敌人()
	{
		List<GameObject> 当前BOSS表 = 获取当前场景BOSS表();
		if (当前BOSS表 != null && 当前BOSS表.Count > 0)
		{
			return 当前BOSS表[Random.Range(0, 当前BOSS表.Count)];
		}

		if (当前刷怪表.Count > 0)
		{
			return 当前刷怪表[Random.Range(0, 当前刷怪表.Count)];
		}

		return 获取绝对随机敌人();
	}

/// <summary>
/// Picks y from [-1.1, -0.9] and x from the battle style. Styles not listed keep x at 0. A
/// candidate is rejected within 0.25 of a player or 0.9 of an active enemy, using local positions.
/// After 20 tries the last candidate is returned even if it failed the checks.
/// </summary>
public Vector3 获取安全生成位置()
	{
		// 初始化变量
		Vector3 最终位置;
		int 尝试次数 = 0;
		bool 安全;

		// 循环尝试，最多20次
		do
		{
			// 随机决定Y轴 (-1.1 ~ -0.9)
			float y = Random.Range(-1.1f, -0.9f);

			// 根据战斗风格计算X
			float x = 0f;
			if (GamePlay.Instance.战斗风格 == GamePlay.战斗风格类型.默认)
			{
				x = Random.Range(-2f, 2f);
			}
			else if (GamePlay.Instance.战斗风格 == GamePlay.战斗风格类型.左右出怪)
			{
				if (Random.value > 0.5f) x = Random.Range(-7f, -5f);
				else x = Random.Range(5f, 7f);
			}
			else if (GamePlay.Instance.战斗风格 == GamePlay.战斗风格类型.左边出怪)
			{
				x = Random.Range(-7f, -5f);
			}

			最终位置 = new Vector3(x, y, 0);
			尝试次数++;

			// 安全性检查
			安全 = true;

			if (层级.Instance.玩家层.childCount > 0)
			{
				foreach (Transform 玩家 in 层级.Instance.玩家层)
				{
					// 与玩家保持 0.25 的平面距离
					if (Vector2.Distance(new Vector2(最终位置.x, 最终位置.y), new Vector2(玩家.localPosition.x, 玩家.localPosition.y)) < 0.25f)
					{
						安全 = false;
						break;
					}
				}
			}

			if (安全 && 层级.Instance.敌人层 != null)
			{
				foreach (Transform 怪物 in 层级.Instance.敌人层)
				{
					if (怪物 == null || !怪物.gameObject.activeInHierarchy) continue; // 还在池里的怪忽略
					float 碰撞距离 = 0.9f;
					// 怪物间最小距离 0.9f
					if (Vector2.Distance(new Vector2(最终位置.x, 最终位置.y), new Vector2(怪物.localPosition.x, 怪物.localPosition.y)) < 碰撞距离)
					{
						安全 = false;
						break;
					}
				}
			}

		} while (!安全 && 尝试次数 < 20);

		return 最终位置;
	}

/// <summary>
/// True only when the current scene and difficulty both match and the current floor has reached the
/// required count.
/// </summary>
private bool 检查难度完成情况(战斗画面.场景 场景, int 难度, int 需要层数)
	{
		
		if (zd.当前场景 == 场景 && zd.当前场景难度 == 难度)
		{
			// 检查是否达到要求的层数
			if (zd.当前层数 >= 需要层数)
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Difficulty d from 1 to 5 unlocks d + 1 once the floor reaches 10 + 20·d, so the thresholds
	/// are 30, 50, 70, 90 and 110. Example: difficulty 3 at floor 72 raises the unlock to 4. Values
	/// only rise, one step per call. Scenes not listed go to the DLC unlock, and 副本难度自动解锁 runs
	/// every time.
	/// </summary>
	private void 检查难度解锁(int 当前层数)
	{
		// 精灵之森
		if ((int)zd.当前场景 == (int)战斗画面.场景.精灵之森)
		{
			if (zd.当前场景难度 == 1 && 当前层数 >= 30 && 层级.Instance.战斗画面.GetComponent<战斗画面>().精灵之森难度解锁 < 2)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().精灵之森难度解锁 = 2;
				Debug.Log("精灵之森商贾难度已解锁");
			}
			else if (zd.当前场景难度 == 2 && 当前层数 >= 50 && 层级.Instance.战斗画面.GetComponent<战斗画面>().精灵之森难度解锁 < 3)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().精灵之森难度解锁 = 3;
				Debug.Log("精灵之森普通难度已解锁");
			}
			else if (zd.当前场景难度 == 3 && 当前层数 >= 70 && 层级.Instance.战斗画面.GetComponent<战斗画面>().精灵之森难度解锁 < 4)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().精灵之森难度解锁 = 4;
				Debug.Log("精灵之森困难难度已解锁");
			}
			else if (zd.当前场景难度 == 4 && 当前层数 >= 90 && 层级.Instance.战斗画面.GetComponent<战斗画面>().精灵之森难度解锁 < 5)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().精灵之森难度解锁 = 5;
				Debug.Log("精灵之森地狱难度已解锁");
			}
			else if (zd.当前场景难度 == 5 && 当前层数 >= 110 && 层级.Instance.战斗画面.GetComponent<战斗画面>().精灵之森难度解锁 < 6)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().精灵之森难度解锁 = 6;
				Debug.Log("精灵之森地狱难度已解锁");
			}
		}
		
		// 旧镇
		else if ((int)zd.当前场景 == (int)战斗画面.场景.旧镇)
		{
			if (zd.当前场景难度 == 1 && 当前层数 >= 30 && 层级.Instance.战斗画面.GetComponent<战斗画面>().旧镇难度解锁 < 2)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().旧镇难度解锁 = 2;
				Debug.Log("旧镇商贾难度已解锁");
			}
			else if (zd.当前场景难度 == 2 && 当前层数 >= 50 && 层级.Instance.战斗画面.GetComponent<战斗画面>().旧镇难度解锁 < 3)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().旧镇难度解锁 = 3;
				Debug.Log("旧镇普通难度已解锁");
			}
			else if (zd.当前场景难度 == 3 && 当前层数 >= 70 && 层级.Instance.战斗画面.GetComponent<战斗画面>().旧镇难度解锁 < 4)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().旧镇难度解锁 = 4;
				Debug.Log("旧镇困难难度已解锁");
			}
			else if (zd.当前场景难度 == 4 && 当前层数 >= 90 && 层级.Instance.战斗画面.GetComponent<战斗画面>().旧镇难度解锁 < 5)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().旧镇难度解锁 = 5;
				Debug.Log("旧镇地狱难度已解锁");
			}
			else if (zd.当前场景难度 == 5 && 当前层数 >= 110 && 层级.Instance.战斗画面.GetComponent<战斗画面>().旧镇难度解锁 < 6)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().旧镇难度解锁 = 6;
				Debug.Log("旧镇地狱难度已解锁");
			}
		}
		
		// 女妖花园
		else if ((int)zd.当前场景 == (int)战斗画面.场景.女妖花园)
		{
			if (zd.当前场景难度 == 1 && 当前层数 >= 30 && 层级.Instance.战斗画面.GetComponent<战斗画面>().女妖花园难度解锁 < 2)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().女妖花园难度解锁 = 2;
				Debug.Log("女妖花园商贾难度已解锁");
			}
			else if (zd.当前场景难度 == 2 && 当前层数 >= 50 && 层级.Instance.战斗画面.GetComponent<战斗画面>().女妖花园难度解锁 < 3)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().女妖花园难度解锁 = 3;
				Debug.Log("女妖花园普通难度已解锁");
			}
			else if (zd.当前场景难度 == 3 && 当前层数 >= 70 && 层级.Instance.战斗画面.GetComponent<战斗画面>().女妖花园难度解锁 < 4)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().女妖花园难度解锁 = 4;
				Debug.Log("女妖花园困难难度已解锁");
			}
			else if (zd.当前场景难度 == 4 && 当前层数 >= 90 && 层级.Instance.战斗画面.GetComponent<战斗画面>().女妖花园难度解锁 < 5)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().女妖花园难度解锁 = 5;
				Debug.Log("女妖花园地狱难度已解锁");
			}
			else if (zd.当前场景难度 == 5 && 当前层数 >= 110 && 层级.Instance.战斗画面.GetComponent<战斗画面>().女妖花园难度解锁 < 6)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().女妖花园难度解锁 = 6;
				Debug.Log("女妖花园地狱难度已解锁");
			}
		}
		
		// 黄昏庭院
		else if ((int)zd.当前场景 == (int)战斗画面.场景.黄昏庭院)
		{
			if (zd.当前场景难度 == 1 && 当前层数 >= 30 && 层级.Instance.战斗画面.GetComponent<战斗画面>().黄昏庭院难度解锁 < 2)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().黄昏庭院难度解锁 = 2;
				Debug.Log("黄昏庭院商贾难度已解锁");
			}
			else if (zd.当前场景难度 == 2 && 当前层数 >= 50 && 层级.Instance.战斗画面.GetComponent<战斗画面>().黄昏庭院难度解锁 < 3)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().黄昏庭院难度解锁 = 3;
				Debug.Log("黄昏庭院普通难度已解锁");
			}
			else if (zd.当前场景难度 == 3 && 当前层数 >= 70 && 层级.Instance.战斗画面.GetComponent<战斗画面>().黄昏庭院难度解锁 < 4)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().黄昏庭院难度解锁 = 4;
				Debug.Log("黄昏庭院困难难度已解锁");
			}
			else if (zd.当前场景难度 == 4 && 当前层数 >= 90 && 层级.Instance.战斗画面.GetComponent<战斗画面>().黄昏庭院难度解锁 < 5)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().黄昏庭院难度解锁 = 5;
				Debug.Log("黄昏庭院地狱难度已解锁");
			}
			else if (zd.当前场景难度 == 5 && 当前层数 >= 110 && 层级.Instance.战斗画面.GetComponent<战斗画面>().黄昏庭院难度解锁 < 6)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().黄昏庭院难度解锁 = 6;
				Debug.Log("黄昏庭院地狱难度已解锁");
			}
		}
		
		// 血族古堡
		else if ((int)zd.当前场景 == (int)战斗画面.场景.血族古堡)
		{
			if (zd.当前场景难度 == 1 && 当前层数 >= 30 && 层级.Instance.战斗画面.GetComponent<战斗画面>().血族古堡难度解锁 < 2)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().血族古堡难度解锁 = 2;
				Debug.Log("血族古堡商贾难度已解锁");
			}
			else if (zd.当前场景难度 == 2 && 当前层数 >= 50 && 层级.Instance.战斗画面.GetComponent<战斗画面>().血族古堡难度解锁 < 3)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().血族古堡难度解锁 = 3;
				Debug.Log("血族古堡普通难度已解锁");
			}
			else if (zd.当前场景难度 == 3 && 当前层数 >= 70 && 层级.Instance.战斗画面.GetComponent<战斗画面>().血族古堡难度解锁 < 4)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().血族古堡难度解锁 = 4;
				Debug.Log("血族古堡困难难度已解锁");
			}
			else if (zd.当前场景难度 == 4 && 当前层数 >= 90 && 层级.Instance.战斗画面.GetComponent<战斗画面>().血族古堡难度解锁 < 5)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().血族古堡难度解锁 = 5;
				Debug.Log("血族古堡地狱难度已解锁");
			}
			else if (zd.当前场景难度 == 5 && 当前层数 >= 110 && 层级.Instance.战斗画面.GetComponent<战斗画面>().血族古堡难度解锁 < 6)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().血族古堡难度解锁 = 6;
				Debug.Log("血族古堡地狱难度已解锁");
			}
		}
		
		// 北涯雪山
		else if ((int)zd.当前场景 == (int)战斗画面.场景.北涯雪山)
		{
			if (zd.当前场景难度 == 1 && 当前层数 >= 30 && 层级.Instance.战斗画面.GetComponent<战斗画面>().北涯雪山难度解锁 < 2)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().北涯雪山难度解锁 = 2;
				Debug.Log("北涯雪山商贾难度已解锁");
			}
			else if (zd.当前场景难度 == 2 && 当前层数 >= 50 && 层级.Instance.战斗画面.GetComponent<战斗画面>().北涯雪山难度解锁 < 3)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().北涯雪山难度解锁 = 3;
				Debug.Log("北涯雪山普通难度已解锁");
			}
			else if (zd.当前场景难度 == 3 && 当前层数 >= 70 && 层级.Instance.战斗画面.GetComponent<战斗画面>().北涯雪山难度解锁 < 4)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().北涯雪山难度解锁 = 4;
				Debug.Log("北涯雪山困难难度已解锁");
			}
			else if (zd.当前场景难度 == 4 && 当前层数 >= 90 && 层级.Instance.战斗画面.GetComponent<战斗画面>().北涯雪山难度解锁 < 5)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().北涯雪山难度解锁 = 5;
				Debug.Log("北涯雪山地狱难度已解锁");
			}
			else if (zd.当前场景难度 == 5 && 当前层数 >= 110 && 层级.Instance.战斗画面.GetComponent<战斗画面>().北涯雪山难度解锁 < 6)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().北涯雪山难度解锁 = 6;
				Debug.Log("北涯雪山地狱难度已解锁");
			}
		}
		
		// 荒蛮草原
		else if ((int)zd.当前场景 == (int)战斗画面.场景.荒蛮草原)
		{
			if (zd.当前场景难度 == 1 && 当前层数 >= 30 && 层级.Instance.战斗画面.GetComponent<战斗画面>().荒蛮草原难度解锁 < 2)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().荒蛮草原难度解锁 = 2;
				Debug.Log("荒蛮草原商贾难度已解锁");
			}
			else if (zd.当前场景难度 == 2 && 当前层数 >= 50 && 层级.Instance.战斗画面.GetComponent<战斗画面>().荒蛮草原难度解锁 < 3)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().荒蛮草原难度解锁 = 3;
				Debug.Log("荒蛮草原普通难度已解锁");
			}
			else if (zd.当前场景难度 == 3 && 当前层数 >= 70 && 层级.Instance.战斗画面.GetComponent<战斗画面>().荒蛮草原难度解锁 < 4)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().荒蛮草原难度解锁 = 4;
				Debug.Log("荒蛮草原困难难度已解锁");
			}
			else if (zd.当前场景难度 == 4 && 当前层数 >= 90 && 层级.Instance.战斗画面.GetComponent<战斗画面>().荒蛮草原难度解锁 < 5)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().荒蛮草原难度解锁 = 5;
				Debug.Log("荒蛮草原地狱难度已解锁");
			}
			else if (zd.当前场景难度 == 5 && 当前层数 >= 110 && 层级.Instance.战斗画面.GetComponent<战斗画面>().荒蛮草原难度解锁 < 6)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().荒蛮草原难度解锁 = 6;
				Debug.Log("荒蛮草原地狱难度已解锁");
			}
		}
		
		// 永夜暗泽
		else if ((int)zd.当前场景 == (int)战斗画面.场景.永夜暗泽)
		{
			if (zd.当前场景难度 == 1 && 当前层数 >= 30 && 层级.Instance.战斗画面.GetComponent<战斗画面>().永夜暗泽难度解锁 < 2)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().永夜暗泽难度解锁 = 2;
				Debug.Log("永夜暗泽商贾难度已解锁");
			}
			else if (zd.当前场景难度 == 2 && 当前层数 >= 50 && 层级.Instance.战斗画面.GetComponent<战斗画面>().永夜暗泽难度解锁 < 3)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().永夜暗泽难度解锁 = 3;
				Debug.Log("永夜暗泽普通难度已解锁");
			}
			else if (zd.当前场景难度 == 3 && 当前层数 >= 70 && 层级.Instance.战斗画面.GetComponent<战斗画面>().永夜暗泽难度解锁 < 4)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().永夜暗泽难度解锁 = 4;
				Debug.Log("永夜暗泽困难难度已解锁");
			}
			else if (zd.当前场景难度 == 4 && 当前层数 >= 90 && 层级.Instance.战斗画面.GetComponent<战斗画面>().永夜暗泽难度解锁 < 5)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().永夜暗泽难度解锁 = 5;
				Debug.Log("永夜暗泽地狱难度已解锁");
			}
			else if (zd.当前场景难度 == 5 && 当前层数 >= 110 && 层级.Instance.战斗画面.GetComponent<战斗画面>().永夜暗泽难度解锁 < 6)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().永夜暗泽难度解锁 = 6;
				Debug.Log("永夜暗泽地狱难度已解锁");
			}
		}
		
		// 闹鬼农场
		else if ((int)zd.当前场景 == (int)战斗画面.场景.闹鬼农场)
		{
			if (zd.当前场景难度 == 1 && 当前层数 >= 30 && 层级.Instance.战斗画面.GetComponent<战斗画面>().闹鬼农场难度解锁 < 2)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().闹鬼农场难度解锁 = 2;
				Debug.Log("闹鬼农场商贾难度已解锁");
			}
			else if (zd.当前场景难度 == 2 && 当前层数 >= 50 && 层级.Instance.战斗画面.GetComponent<战斗画面>().闹鬼农场难度解锁 < 3)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().闹鬼农场难度解锁 = 3;
				Debug.Log("闹鬼农场普通难度已解锁");
			}
			else if (zd.当前场景难度 == 3 && 当前层数 >= 70 && 层级.Instance.战斗画面.GetComponent<战斗画面>().闹鬼农场难度解锁 < 4)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().闹鬼农场难度解锁 = 4;
				Debug.Log("闹鬼农场困难难度已解锁");
			}
			else if (zd.当前场景难度 == 4 && 当前层数 >= 90 && 层级.Instance.战斗画面.GetComponent<战斗画面>().闹鬼农场难度解锁 < 5)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().闹鬼农场难度解锁 = 5;
				Debug.Log("闹鬼农场地狱难度已解锁");
			}
			else if (zd.当前场景难度 == 5 && 当前层数 >= 110 && 层级.Instance.战斗画面.GetComponent<战斗画面>().闹鬼农场难度解锁 < 6)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().闹鬼农场难度解锁 = 6;
				Debug.Log("闹鬼农场地狱难度已解锁");
			}
		}
		
		// 绿洲镇
		else if ((int)zd.当前场景 == (int)战斗画面.场景.绿洲镇)
		{
			if (zd.当前场景难度 == 1 && 当前层数 >= 30 && 层级.Instance.战斗画面.GetComponent<战斗画面>().绿洲镇难度解锁 < 2)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().绿洲镇难度解锁 = 2;
				Debug.Log("绿洲镇商贾难度已解锁");
			}
			else if (zd.当前场景难度 == 2 && 当前层数 >= 50 && 层级.Instance.战斗画面.GetComponent<战斗画面>().绿洲镇难度解锁 < 3)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().绿洲镇难度解锁 = 3;
				Debug.Log("绿洲镇普通难度已解锁");
			}
			else if (zd.当前场景难度 == 3 && 当前层数 >= 70 && 层级.Instance.战斗画面.GetComponent<战斗画面>().绿洲镇难度解锁 < 4)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().绿洲镇难度解锁 = 4;
				Debug.Log("绿洲镇困难难度已解锁");
			}
			else if (zd.当前场景难度 == 4 && 当前层数 >= 90 && 层级.Instance.战斗画面.GetComponent<战斗画面>().绿洲镇难度解锁 < 5)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().绿洲镇难度解锁 = 5;
				Debug.Log("绿洲镇地狱难度已解锁");
			}
			else if (zd.当前场景难度 == 5 && 当前层数 >= 110 && 层级.Instance.战斗画面.GetComponent<战斗画面>().绿洲镇难度解锁 < 6)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().绿洲镇难度解锁 = 6;
				Debug.Log("绿洲镇地狱难度已解锁");
			}
		}
		
		// 孢子祖地
		else if ((int)zd.当前场景 == (int)战斗画面.场景.孢子祖地)
		{
			if (zd.当前场景难度 == 1 && 当前层数 >= 30 && 层级.Instance.战斗画面.GetComponent<战斗画面>().孢子祖地难度解锁 < 2)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().孢子祖地难度解锁 = 2;
				Debug.Log("孢子祖地商贾难度已解锁");
			}
			else if (zd.当前场景难度 == 2 && 当前层数 >= 50 && 层级.Instance.战斗画面.GetComponent<战斗画面>().孢子祖地难度解锁 < 3)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().孢子祖地难度解锁 = 3;
				Debug.Log("孢子祖地普通难度已解锁");
			}
			else if (zd.当前场景难度 == 3 && 当前层数 >= 70 && 层级.Instance.战斗画面.GetComponent<战斗画面>().孢子祖地难度解锁 < 4)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().孢子祖地难度解锁 = 4;
				Debug.Log("孢子祖地困难难度已解锁");
			}
			else if (zd.当前场景难度 == 4 && 当前层数 >= 90 && 层级.Instance.战斗画面.GetComponent<战斗画面>().孢子祖地难度解锁 < 5)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().孢子祖地难度解锁 = 5;
				Debug.Log("孢子祖地地狱难度已解锁");
			}
			else if (zd.当前场景难度 == 5 && 当前层数 >= 110 && 层级.Instance.战斗画面.GetComponent<战斗画面>().孢子祖地难度解锁 < 6)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().孢子祖地难度解锁 = 6;
				Debug.Log("孢子祖地地狱难度已解锁");
			}
		}
		
		// 天神塔遗迹
		else if ((int)zd.当前场景 == (int)战斗画面.场景.天神塔遗迹)
		{
			if (zd.当前场景难度 == 1 && 当前层数 >= 30 && 层级.Instance.战斗画面.GetComponent<战斗画面>().天神塔遗迹难度解锁 < 2)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().天神塔遗迹难度解锁 = 2;
				Debug.Log("天神塔遗迹商贾难度已解锁");
			}
			else if (zd.当前场景难度 == 2 && 当前层数 >= 50 && 层级.Instance.战斗画面.GetComponent<战斗画面>().天神塔遗迹难度解锁 < 3)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().天神塔遗迹难度解锁 = 3;
				Debug.Log("天神塔遗迹普通难度已解锁");
			}
			else if (zd.当前场景难度 == 3 && 当前层数 >= 70 && 层级.Instance.战斗画面.GetComponent<战斗画面>().天神塔遗迹难度解锁 < 4)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().天神塔遗迹难度解锁 = 4;
				Debug.Log("天神塔遗迹困难难度已解锁");
			}
			else if (zd.当前场景难度 == 4 && 当前层数 >= 90 && 层级.Instance.战斗画面.GetComponent<战斗画面>().天神塔遗迹难度解锁 < 5)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().天神塔遗迹难度解锁 = 5;
				Debug.Log("天神塔遗迹地狱难度已解锁");
			}
			else if (zd.当前场景难度 == 5 && 当前层数 >= 110 && 层级.Instance.战斗画面.GetComponent<战斗画面>().天神塔遗迹难度解锁 < 6)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().天神塔遗迹难度解锁 = 6;
				Debug.Log("天神塔遗迹地狱难度已解锁");
			}
		}
		
		// 远古竞技场
		else if ((int)zd.当前场景 == (int)战斗画面.场景.远古竞技场)
		{
			if (zd.当前场景难度 == 1 && 当前层数 >= 30 && 层级.Instance.战斗画面.GetComponent<战斗画面>().远古竞技场难度解锁 < 2)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().远古竞技场难度解锁 = 2;
				Debug.Log("远古竞技场商贾难度已解锁");
			}
			else if (zd.当前场景难度 == 2 && 当前层数 >= 50 && 层级.Instance.战斗画面.GetComponent<战斗画面>().远古竞技场难度解锁 < 3)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().远古竞技场难度解锁 = 3;
				Debug.Log("远古竞技场普通难度已解锁");
			}
			else if (zd.当前场景难度 == 3 && 当前层数 >= 70 && 层级.Instance.战斗画面.GetComponent<战斗画面>().远古竞技场难度解锁 < 4)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().远古竞技场难度解锁 = 4;
				Debug.Log("远古竞技场困难难度已解锁");
			}
			else if (zd.当前场景难度 == 4 && 当前层数 >= 90 && 层级.Instance.战斗画面.GetComponent<战斗画面>().远古竞技场难度解锁 < 5)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().远古竞技场难度解锁 = 5;
				Debug.Log("远古竞技场地狱难度已解锁");
			}
			else if (zd.当前场景难度 == 5 && 当前层数 >= 110 && 层级.Instance.战斗画面.GetComponent<战斗画面>().远古竞技场难度解锁 < 6)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().远古竞技场难度解锁 = 6;
				Debug.Log("远古竞技场地狱难度已解锁");
			}
		}
		
		// 创世塔
		else if ((int)zd.当前场景 == (int)战斗画面.场景.创世塔)
		{
			if (zd.当前场景难度 == 1 && 当前层数 >= 30 && 层级.Instance.战斗画面.GetComponent<战斗画面>().创世塔难度解锁 < 2)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().创世塔难度解锁 = 2;
				Debug.Log("创世塔商贾难度已解锁");
			}
			else if (zd.当前场景难度 == 2 && 当前层数 >= 50 && 层级.Instance.战斗画面.GetComponent<战斗画面>().创世塔难度解锁 < 3)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().创世塔难度解锁 = 3;
				Debug.Log("创世塔普通难度已解锁");
			}
			else if (zd.当前场景难度 == 3 && 当前层数 >= 70 && 层级.Instance.战斗画面.GetComponent<战斗画面>().创世塔难度解锁 < 4)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().创世塔难度解锁 = 4;
				Debug.Log("创世塔困难难度已解锁");
			}
			else if (zd.当前场景难度 == 4 && 当前层数 >= 90 && 层级.Instance.战斗画面.GetComponent<战斗画面>().创世塔难度解锁 < 5)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().创世塔难度解锁 = 5;
				Debug.Log("创世塔地狱难度已解锁");
			}
			else if (zd.当前场景难度 == 5 && 当前层数 >= 110 && 层级.Instance.战斗画面.GetComponent<战斗画面>().创世塔难度解锁 < 6)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().创世塔难度解锁 = 6;
				Debug.Log("创世塔地狱S难度已解锁");
			}
		}
		
		// 规则神殿
		else if ((int)zd.当前场景 == (int)战斗画面.场景.规则神殿)
		{
			if (zd.当前场景难度 == 1 && 当前层数 >= 30 && 层级.Instance.战斗画面.GetComponent<战斗画面>().法则神殿难度解锁 < 2)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().法则神殿难度解锁 = 2;
				Debug.Log("法则神殿商贾难度已解锁");
			}
			else if (zd.当前场景难度 == 2 && 当前层数 >= 50 && 层级.Instance.战斗画面.GetComponent<战斗画面>().法则神殿难度解锁 < 3)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().法则神殿难度解锁 = 3;
				Debug.Log("法则神殿普通难度已解锁");
			}
			else if (zd.当前场景难度 == 3 && 当前层数 >= 70 && 层级.Instance.战斗画面.GetComponent<战斗画面>().法则神殿难度解锁 < 4)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().法则神殿难度解锁 = 4;
				Debug.Log("法则神殿困难难度已解锁");
			}
			else if (zd.当前场景难度 == 4 && 当前层数 >= 90 && 层级.Instance.战斗画面.GetComponent<战斗画面>().法则神殿难度解锁 < 5)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().法则神殿难度解锁 = 5;
				Debug.Log("法则神殿地狱难度已解锁");
			}
			else if (zd.当前场景难度 == 5 && 当前层数 >= 110 && 层级.Instance.战斗画面.GetComponent<战斗画面>().法则神殿难度解锁 < 6)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().法则神殿难度解锁 = 6;
				Debug.Log("法则神殿地狱S难度已解锁");
			}
		}
			else if ((int)zd.当前场景 == (int)战斗画面.场景.镜世界)
		{
			if (zd.当前场景难度 == 1 && 当前层数 >= 30 && 层级.Instance.战斗画面.GetComponent<战斗画面>().镜世界难度解锁 < 2)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().镜世界难度解锁 = 2;
				Debug.Log("镜世界商贾难度已解锁");
			}
			else if (zd.当前场景难度 == 2 && 当前层数 >= 50 && 层级.Instance.战斗画面.GetComponent<战斗画面>().镜世界难度解锁 < 3)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().镜世界难度解锁 = 3;
				Debug.Log("镜世界普通难度已解锁");
			}
			else if (zd.当前场景难度 == 3 && 当前层数 >= 70 && 层级.Instance.战斗画面.GetComponent<战斗画面>().镜世界难度解锁 < 4)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().镜世界难度解锁 = 4;
				Debug.Log("镜世界困难难度已解锁");
			}
			else if (zd.当前场景难度 == 4 && 当前层数 >= 90 && 层级.Instance.战斗画面.GetComponent<战斗画面>().镜世界难度解锁 < 5)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().镜世界难度解锁 = 5;
				Debug.Log("镜世界地狱难度已解锁");
			}
			else if (zd.当前场景难度 == 5 && 当前层数 >= 110 && 层级.Instance.战斗画面.GetComponent<战斗画面>().镜世界难度解锁 < 6)
			{
				层级.Instance.战斗画面.GetComponent<战斗画面>().镜世界难度解锁 = 6;
				Debug.Log("镜世界地狱S难度已解锁");
			}
		}
		else
		{
			外域管理.尝试按层数解锁DLC难度(层级.Instance.战斗画面.GetComponent<战斗画面>(), 当前层数);
		}

		副本难度自动解锁.应用自动解锁(zd);
	}

	/// <summary>
	/// Stops this manager's coroutines and destroys the instances held in the pools. It then
	/// empties both spawn tables and drops the prefab and UI references. Monsters still out in the
	/// scene are not destroyed here.
	/// </summary>
	private void OnDestroy()
	{
		StopAllCoroutines();
		销毁所有对象池();

		当前刷怪表?.Clear();
		总表?.Clear();

		传送门 = null;
		血肉蘑菇 = null;
		克总 = null;
		关卡文本 = null;
		波次文本 = null;
		关卡进度 = null;
	}
}
