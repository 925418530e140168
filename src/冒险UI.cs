/*
 * Runs the adventure-level upgrade panel, its four challenge bosses and an automatic challenge
 * loop. 刷新UI compares the current drop rates with the next level's, sets the diamond cost and
 * shows whether an upgrade is possible. An upgrade needs all four challenges done and enough
 * diamonds. A challenge click, or the auto loop, goes through 刷BOSS: it clears the enemy layer,
 * places a portal and starts 传送门刷怪, which spawns the boss after 0.2 seconds and scales it with
 * 挑战BOSS. A session counter makes pending spawns cancellable. 自动挑战更新驱动 advances its timers by
 * Time.deltaTime, so it expects one call per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class 冒险UI : MonoBehaviour
{
	/// <summary>
	/// Real-time stamp taken when a boss spawn starts. It is -1 when no spawn is pending, and the
	/// auto driver measures its 3-second spawn timeout from it.
	/// </summary>
	private float _挑战BOSS生成开始时间 = -1f;
	/// <summary>
	/// Countdown in seconds before auto mode spawns the next boss. Any negative value means nothing
	/// is scheduled.
	/// </summary>
	private float _重刷BOSS延迟计时器 = -1f;
	/// <summary>
	/// Effective HP last seen on the watched challenge boss, or -1 when unset. Any change in it
	/// resets the no-progress timer.
	/// </summary>
	private long _监测挑战BOSS有效生命 = -1L;

	public 装备掉率配置 掉率配置;
	public TextMeshProUGUI 等级文本;
	/// <summary>
	/// 冒险等级 through 神器 hold the values for the next level, written by 计算掉率. 掉率配置 supplies the
	/// current ones shown beside them.
	/// </summary>
	public int 冒险等级;
	public int 等级上限;
	public float 普通;
	public float 优质;
	public float 稀有;
	public float 超凡;
	public float 史诗;
	public float 传说;
	public float 神器;
	public Transform 属性容器;
	public int 消耗钻石;
	public TextMeshProUGUI 消耗文本;
	public Material 普通材质;
	public Material 满足材质;
	public Sprite 未满足图片;
	public Sprite 满足图片;
	public Image 升级图片;
	public List<GameObject> 敌人立绘表;
	public Transform 挑战容器;
	public Material 挑战灰度材质;
	/// <summary>
	/// Indices into 敌人立绘表, picked at random in 创建挑战. They are used both for the card portrait and
	/// for the boss prefab.
	/// </summary>
	public int 挑战1_立绘序号;
	public int 挑战2_立绘序号;
	public int 挑战3_立绘序号;
	public int 挑战4_立绘序号;
	/// <summary>
	/// Completion flags for challenges 1–4. All four, plus enough diamonds, unlock the upgrade.
	/// </summary>
	public bool 挑战1;
	public bool 挑战2;
	public bool 挑战3;
	public bool 挑战4;
	public string 挑战1_名称;
	public string 挑战2_名称;
	public string 挑战3_名称;
	public string 挑战4_名称;
	public GameObject 单独提示升级;
	/// <summary>
	/// When false, the panel hides itself after a boss spawns and after a manual upgrade. 关闭_勾
	/// mirrors its value.
	/// </summary>
	public bool 是否关闭窗口;
	public GameObject 关闭_勾;

	[Header("自动挑战UI")]
	public GameObject 自动挑战文本;
	private TextMeshProUGUI 自动挑战中文本组件;
	/// <summary>
	/// Captured once, on first display, so that stopping the animation can put the text back where
	/// it started.
	/// </summary>
	private Vector2 自动挑战文本初始位置;
	private bool 自动挑战文本位置已记录;
	/// <summary>
	/// Per-instance copy of the font material, so colour animation does not tint other texts that
	/// share the original. OnDestroy destroys it.
	/// </summary>
	private Material 自动挑战文本动态材质;
	private Sequence 自动挑战文本位移动画;
	private Sequence 自动挑战文本颜色动画;
	private Tween 自动挑战文本缩放动画;
	/// <summary>
	/// Accumulates frame time, so that Update calls 刷新UI every 2 seconds.
	/// </summary>
	private float 刷新计时器;
	private Button _自动挑战按钮缓存;
	public 存档 存档;
	public 刷怪管理 刷怪;
	public GameObject 传送门;
	private Coroutine _刷BOSS协程;
	private MonoBehaviour _刷BOSS协程宿主;
	private GameObject _刷BOSS传送门;
	/// <summary>
	/// Incremented by 停止挂起的刷BOSS协程. A spawn coroutine keeps the value it started with and quits if
	/// the two differ after its wait.
	/// </summary>
	private int _刷BOSS生成会话;
	private const float 挑战BOSS生成超时秒数 = 3f;
	public string 敌人名表;

	[Header("自动挑战")]
	public bool 自动冒险中;
	/// <summary>
	/// Starts at the check interval in 开始自动冒险, so the first idle tick runs a check at once instead
	/// of waiting 0.12 s.
	/// </summary>
	private float 自动冒险检查计时器;
	private const float 自动冒险检查间隔 = 0.12f;
	private const float 自动冒险战斗结束等待秒数 = 3f;
	private float _是BOSS战超时计时器;
	private const float _挑战BOSS无进展超时秒数 = 120f;
	private const float 挑战BOSS出生保护秒数 = 0.8f;
	/// <summary>
	/// Challenge number (1–4) to spawn when the respawn countdown ends. A value of 0 means the
	/// first unfinished challenge is chosen then.
	/// </summary>
	private int _待重刷BOSS序号;
	/// <summary>
	/// True from 刷BOSS until the coroutine finishes or is cancelled. While it is set, the auto
	/// driver only watches for the spawn timeout.
	/// </summary>
	private bool _挑战BOSS生成中;
	/// <summary>
	/// Instance ID and timer used by the stuck-boss watchdog in 自动挑战更新驱动.
	/// </summary>
	private int _监测挑战BOSS实例ID;
	private float _挑战BOSS无进展计时器;

	private void OnEnable()
	{
		// Brings the panel up to date as soon as it is shown, without waiting for the 2-second
		// refresh in Update.
		this.刷新UI();
		this.设置自动挑战文本显示(this.自动冒险中);
		this.刷新伊甸园挑战禁用(null, null, null);
	}

	public void click_挑战关闭窗口()
	{
		this.是否关闭窗口 = !this.是否关闭窗口;
		if (this.是否关闭窗口)
		{
			this.关闭_勾.SetActive(true);
			return;
		}
		this.关闭_勾.SetActive(false);
	}

	/// <summary>
	/// Runs only while this component is enabled and its object is active, so a hidden panel does
	/// not refresh.
	/// </summary>
	private void Update()
	{
		this.刷新计时器 += Time.deltaTime;
		if (this.刷新计时器 >= 2f)
		{
			this.刷新UI();
			this.刷新计时器 = 0f;
		}
	}

	public void 刷新UI()
	{
		// Keeps the checkmark in step with 是否关闭窗口, even if something else changed the flag.
		if (this.是否关闭窗口)
		{
			this.关闭_勾.SetActive(true);
		}
		else
		{
			this.关闭_勾.SetActive(false);
		}
		// Order matters here. 计算消耗 reads the 冒险等级 that 计算掉率 has just set to the next level, so
		// running it first would price the wrong level.
		this.掉率配置.计算掉率();
		this.计算掉率();
		this.计算消耗();
		this.等级文本.text = GamePlay.Instance.冒险等级.ToString();
		// Attribute rows 0–8 in 属性容器 each show the current value against the next level's value.
		this.刷新单个UI(GamePlay.Instance.冒险等级.ToString(), this.冒险等级.ToString(), this.属性容器.GetChild(0));
		this.刷新单个UI(this.掉率配置.等级上限.ToString(), this.等级上限.ToString(), this.属性容器.GetChild(1));
		this.刷新单个UI(this.掉率配置.普通.ToString() + "%", this.普通.ToString() + "%", this.属性容器.GetChild(2));
		this.刷新单个UI(this.掉率配置.优质.ToString() + "%", this.优质.ToString() + "%", this.属性容器.GetChild(3));
		this.刷新单个UI(this.掉率配置.稀有.ToString() + "%", this.稀有.ToString() + "%", this.属性容器.GetChild(4));
		this.刷新单个UI(this.掉率配置.超凡.ToString() + "%", this.超凡.ToString() + "%", this.属性容器.GetChild(5));
		this.刷新单个UI(this.掉率配置.史诗.ToString() + "%", this.史诗.ToString() + "%", this.属性容器.GetChild(6));
		this.刷新单个UI(this.掉率配置.传说.ToString() + "%", this.传说.ToString() + "%", this.属性容器.GetChild(7));
		this.刷新单个UI(this.掉率配置.神器.ToString() + "%", this.神器.ToString() + "%", this.属性容器.GetChild(8));
		// Upgrade readiness needs enough diamonds for 消耗钻石 and all four challenges done. The
		// balance text turns green when both hold and red otherwise.
		if (GamePlay.Instance.检查钻石余额(this.消耗钻石) && this.挑战1 && this.挑战2 && this.挑战3 && this.挑战4)
		{
			this.升级图片.sprite = this.满足图片;
			this.升级图片.material = this.满足材质;
			this.消耗文本.text = "<color=#ADF354>" + GamePlay.Instance.获取钻石显示文本() + "</color>/" + GamePlay.Instance.获取符号法显示文本(this.消耗钻石);
		}
		else
		{
			this.升级图片.sprite = this.未满足图片;
			this.升级图片.material = this.普通材质;
			this.消耗文本.text = "<color=#FF6266>" + GamePlay.Instance.获取钻石显示文本() + "</color>/" + GamePlay.Instance.获取符号法显示文本(this.消耗钻石);
		}
		this.刷新挑战();
		// This call runs every 2 s, and 设置自动挑战文本显示 only restarts the text animation when it has
		// stopped.
		this.设置自动挑战文本显示(this.自动冒险中);
	}

	public void 刷新单个UI(string 原属性, string 升级属性, Transform 容器)
	{
		// Child 1 of the row receives the current value and child 2 the upgraded one.
		容器.GetChild(1).GetComponent<TextMeshProUGUI>().text = 原属性;
		容器.GetChild(2).GetComponent<TextMeshProUGUI>().text = 升级属性;
	}

	/// <summary>
	/// Computes the drop rates for the level after the current one, each with its own growth rate
	/// and cap. Example: at current level 3, 冒险等级 is 4 and 等级上限 is 20. 普通 is 35+2·3=41, capped to
	/// 40, and 优质 is 25+3·2=31, capped to 30. 稀有 is 18, 超凡 is 2.5, 史诗 is (0.05+0.06)·1.4=0.154, 传说
	/// is 0.063 and 神器 is 0.0112.
	/// </summary>
	public void 计算掉率()
	{
		this.冒险等级 = GamePlay.Instance.冒险等级 + 1;
		this.等级上限 = this.冒险等级 * 5;
		int 等级 = this.冒险等级;
		float 普通掉率 = 35f + (float)Mathf.Min(等级 - 1, 2) * 3f;
		float 优质掉率 = 25f + (float)Mathf.Min(等级 - 1, 3) * 2f;
		float 稀有掉率 = 15f + (float)Mathf.Min(等级 - 1, 5) * 1f;
		float 超凡掉率 = 1f + (float)(等级 - 1) * 0.5f;
		float 史诗掉率 = (0.05f + (float)(等级 - 1) * 0.02f) * 1.4f;
		float 传说掉率 = (0.03f + (float)(等级 - 1) * 0.005f) * 1.4f;
		float 神器掉率 = (0.005f + (float)(等级 - 1) * 0.001f) * 1.4f;
		this.普通 = Mathf.Min(普通掉率, 40f);
		this.优质 = Mathf.Min(优质掉率, 30f);
		this.稀有 = Mathf.Min(稀有掉率, 20f);
		this.超凡 = Mathf.Min(超凡掉率, 10f);
		this.史诗 = Mathf.Min(史诗掉率, 7f);
		this.传说 = Mathf.Min(传说掉率, 4.2f);
		this.神器 = Mathf.Min(神器掉率, 1.4f);
	}

	/// <summary>
	/// Diamond cost for reaching 冒险等级, in bands. The blocks run in order and do not use else, so
	/// for 10–14 the second block wins and gives 冒险等级·950+950. Examples: 冒险等级 1 costs 200, and 4
	/// costs 4·200+400=1200.
	/// </summary>
	public void 计算消耗()
	{
		if (this.冒险等级 < 3)
		{
			this.消耗钻石 = this.冒险等级 * 100 + 100;
		}
		if (this.冒险等级 >= 3 && this.冒险等级 < 6)
		{
			this.消耗钻石 = this.冒险等级 * 200 + 400;
		}
		if (this.冒险等级 >= 6 && this.冒险等级 < 10)
		{
			this.消耗钻石 = this.冒险等级 * 400 + 500;
		}
		if (this.冒险等级 >= 10 && this.冒险等级 < 15)
		{
			this.消耗钻石 = this.冒险等级 * 700 + 750;
		}
		if (this.冒险等级 >= 10 && this.冒险等级 < 15)
		{
			this.消耗钻石 = this.冒险等级 * 950 + 950;
		}
		if (this.冒险等级 >= 15 && this.冒险等级 < 20)
		{
			this.消耗钻石 = this.冒险等级 * 1200 + 1150;
		}
		if (this.冒险等级 >= 20)
		{
			this.消耗钻石 = this.冒险等级 * 1500 + 1450;
		}
	}

	public void Click_点击升级()
	{
		if (声音.Instance != null)
		{
			声音.Instance.播放UI按钮();
		}
		this.尝试执行冒险升级(false);
	}

	/// <summary>
	/// Calls 结算累积经验 on each character under the player layer. The upgrade path runs this just
	/// before saving.
	/// </summary>
	private void 结算所有玩家累积经验()
	{
		if (层级.Instance == null || 层级.Instance.玩家层 == null)
		{
			return;
		}
		for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
		{
			character component = 层级.Instance.玩家层.GetChild(i).GetComponent<character>();
			if (component != null)
			{
				component.结算累积经验();
			}
		}
	}

	public void 刷新挑战()
	{
		// The cards are not touched while the panel is inactive. OnEnable refreshes them when it
		// is shown again.
		if (this.挑战容器 == null || !base.gameObject.activeInHierarchy)
		{
			return;
		}
		this.刷新单个项目(0, this.挑战1_名称, this.挑战1_立绘序号, this.挑战1);
		this.刷新单个项目(1, this.挑战2_名称, this.挑战2_立绘序号, this.挑战2);
		this.刷新单个项目(2, this.挑战3_名称, this.挑战3_立绘序号, this.挑战3);
		this.刷新单个项目(3, this.挑战4_名称, this.挑战4_立绘序号, this.挑战4);
		this.刷新伊甸园挑战禁用(null, null, null);
	}

	/// <summary>
	/// Greys out and disables the challenge cards and the auto button while the current dungeon is
	/// Eden. A null 强制禁用 means the Eden check is made here. A missing material or tip box is taken
	/// from the map UI.
	/// </summary>
	public void 刷新伊甸园挑战禁用(bool? 强制禁用 = null, Material 黑白材质 = null, GameObject 提示框 = null)
	{
		bool 禁用 = 强制禁用 ?? 伊甸园按钮禁用提示.当前副本为伊甸园();
		if (黑白材质 == null && 层级.Instance != null && 层级.Instance.地图UI != null)
		{
			地图 component = 层级.Instance.地图UI.GetComponent<地图>();
			if (component != null)
			{
				黑白材质 = component.获取公开伊甸园黑白材质();
				if (提示框 == null)
				{
					提示框 = component.不能战斗提示框;
				}
			}
		}
		if (this.挑战容器 != null)
		{
			for (int i = 0; i < this.挑战容器.childCount; i++)
			{
				Transform child = this.挑战容器.GetChild(i);
				if (!(child == null))
				{
					Button button = child.GetComponent<Button>();
					if (button == null)
					{
						button = child.GetComponentInChildren<Button>(true);
					}
					伊甸园按钮禁用提示.设置按钮禁用(button, 禁用, 黑白材质, 提示框);
					// Only children with a 挑战BOSS component get full state. Child index 0–3 maps
					// to challenges 1–4, and any later child counts as unfinished.
					挑战BOSS component2 = child.GetComponent<挑战BOSS>();
					if (component2 != null)
					{
						伊甸园按钮禁用提示.设置图形禁用(component2.按钮, 禁用, 黑白材质);
						bool 已完成;
						if (i != 0)
						{
							if (i != 1)
							{
								if (i != 2)
								{
									if (i != 3)
									{
										已完成 = false;
									}
									else
									{
										已完成 = this.挑战4;
									}
								}
								else
								{
									已完成 = this.挑战3;
								}
							}
							else
							{
								已完成 = this.挑战2;
							}
						}
						else
						{
							已完成 = this.挑战1;
						}
						this.刷新挑战按钮状态(component2, button, 已完成, 禁用);
					}
				}
			}
		}
		伊甸园按钮禁用提示.设置按钮禁用(this.查找自动挑战按钮(), 禁用, 黑白材质, 提示框);
	}

	/// <summary>
	/// Finds the auto button by the method names wired in its persistent onClick list, searching
	/// inactive children too. The first match is cached. If none is found, null is returned and the
	/// search runs again on the next call.
	/// </summary>
	private Button 查找自动挑战按钮()
	{
		if (this._自动挑战按钮缓存 != null)
		{
			return this._自动挑战按钮缓存;
		}
		foreach (Button button in base.GetComponentsInChildren<Button>(true))
		{
			if (!(button == null))
			{
				int persistentEventCount = button.onClick.GetPersistentEventCount();
				for (int j = 0; j < persistentEventCount; j++)
				{
					string persistentMethodName = button.onClick.GetPersistentMethodName(j);
					if (persistentMethodName == "Click_开始自动冒险" || persistentMethodName == "开始自动冒险")
					{
						this._自动挑战按钮缓存 = button;
						return button;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Ignored while in Eden or once the challenge is done. The second argument of 刷BOSS is the
	/// challenge number, not the portrait index.
	/// </summary>
	public void Click_挑战1()
	{
		if (伊甸园按钮禁用提示.当前副本为伊甸园())
		{
			return;
		}
		if (!this.挑战1)
		{
			this.刷BOSS(this.挑战1_立绘序号, 1);
		}
	}

	public void Click_挑战2()
	{
		if (伊甸园按钮禁用提示.当前副本为伊甸园())
		{
			return;
		}
		if (!this.挑战2)
		{
			this.刷BOSS(this.挑战2_立绘序号, 2);
		}
	}

	public void Click_挑战3()
	{
		if (伊甸园按钮禁用提示.当前副本为伊甸园())
		{
			return;
		}
		if (!this.挑战3)
		{
			this.刷BOSS(this.挑战3_立绘序号, 3);
		}
	}

	public void Click_挑战4()
	{
		if (伊甸园按钮禁用提示.当前副本为伊甸园())
		{
			return;
		}
		if (!this.挑战4)
		{
			this.刷BOSS(this.挑战4_立绘序号, 4);
		}
	}

	/// <summary>
	/// The session is bumped first, so a coroutine whose host could not be stopped still exits when
	/// it wakes. This also destroys any portal left waiting and clears the spawning state.
	/// </summary>
	private void 停止挂起的刷BOSS协程()
	{
		this._刷BOSS生成会话++;
		if (this._刷BOSS协程 != null && this._刷BOSS协程宿主 != null)
		{
			this._刷BOSS协程宿主.StopCoroutine(this._刷BOSS协程);
		}
		if (this._刷BOSS传送门 != null)
		{
			UnityEngine.Object.Destroy(this._刷BOSS传送门);
		}
		this._刷BOSS协程 = null;
		this._刷BOSS协程宿主 = null;
		this._刷BOSS传送门 = null;
		this._挑战BOSS生成中 = false;
		this._挑战BOSS生成开始时间 = -1f;
	}

	/// <summary>
	/// Gets the party ready for a boss fight. It turns on combat mode and reactivates hidden player
	/// objects. It creates skills when a character has none and refreshes them otherwise, then
	/// resets passives, equipment stats and combat behaviour.
	/// </summary>
	private void 唤醒玩家队伍进入战斗()
	{
		if (层级.Instance == null || 层级.Instance.玩家层 == null)
		{
			return;
		}
		GamePlay.Instance.战斗模式 = true;
		for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
		{
			Transform child = 层级.Instance.玩家层.GetChild(i);
			if (!(child == null))
			{
				character component = child.GetComponent<character>();
				if (!(component == null))
				{
					if (!child.gameObject.activeSelf)
					{
						child.gameObject.SetActive(true);
					}
					if (component.技能表 == null || component.技能表.childCount == 0)
					{
						component.实例化技能();
					}
					else
					{
						component.刷新技能();
					}
					component.刷新被动和装备属性();
					component.重置战斗行为状态(true);
				}
			}
		}
	}

	/// <summary>
	/// 序号 is an index into 敌人立绘表 and index is the challenge number 1–4. Every guard returns
	/// silently without changing any state.
	/// </summary>
	public void 刷BOSS(int 序号, int index)
	{
		if (伊甸园按钮禁用提示.当前副本为伊甸园())
		{
			return;
		}
		if (GamePlay.Instance == null || 层级.Instance == null || this.刷怪 == null || this.传送门 == null)
		{
			return;
		}
		if (层级.Instance.敌人层 == null || this.敌人立绘表 == null || this.敌人立绘表.Count == 0)
		{
			return;
		}
		if (序号 < 0 || 序号 >= this.敌人立绘表.Count)
		{
			return;
		}
		// Any earlier pending spawn is cancelled before this one claims a new session, which is
		// captured below.
		this.停止挂起的刷BOSS协程();
		this.唤醒玩家队伍进入战斗();
		this._挑战BOSS生成中 = true;
		this._挑战BOSS生成开始时间 = Time.realtimeSinceStartup;
		int 生成会话 = this._刷BOSS生成会话;
		bool 自动挑战 = this.自动冒险中;
		if (GamePlay.Instance != null)
		{
			GamePlay.Instance.是BOSS战 = true;
		}
		// Normal spawning is turned off and every unit on the enemy layer is removed, so the boss
		// fights alone. Destroy is deferred to the end of the frame, which keeps this foreach over
		// the transform valid.
		this.刷怪.刷怪开关 = false;
		if (层级.Instance.敌人层.childCount > 0)
		{
			foreach (object obj in 层级.Instance.敌人层)
			{
				Component component = (Transform)obj;
				character component2 = component.GetComponent<character>();
				if (component2 != null)
				{
					component2.标记挑战BOSS结算完成();
				}
				UnityEngine.Object.Destroy(component.gameObject);
			}
		}
		// The portal lands at a random local spot, with x in [-2, 2] and y in [-0.9, 1.3] of the
		// enemy layer.
		float x = UnityEngine.Random.Range(-2f, 2f);
		float y = UnityEngine.Random.Range(-0.9f, 1.3f);
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.传送门, 层级.Instance.敌人层);
		gameObject.transform.localPosition = new Vector3(x, y, 0f);
		this._刷BOSS传送门 = gameObject;
		MonoBehaviour monoBehaviour;
		// Unity cannot start a coroutine on an inactive object, so a hidden panel hands the
		// coroutine to GamePlay.Instance. If neither object is active, the spawn is cancelled.
		if (!base.gameObject.activeInHierarchy)
		{
			monoBehaviour = GamePlay.Instance;
		}
		else
		{
			monoBehaviour = this;
		}
		MonoBehaviour monoBehaviour2 = monoBehaviour;
		if (monoBehaviour2 == null || !monoBehaviour2.gameObject.activeInHierarchy)
		{
			this.停止挂起的刷BOSS协程();
			return;
		}
		this._刷BOSS协程宿主 = monoBehaviour2;
		this._刷BOSS协程 = monoBehaviour2.StartCoroutine(this.传送门刷怪(gameObject, this.获取BOSS(序号), true, index, 生成会话, 自动挑战));
	}

	/// <summary>
	/// No bounds check is made here. 刷BOSS validates 序号 before it calls this.
	/// </summary>
	public GameObject 获取BOSS(int 序号)
	{
		return this.敌人立绘表[序号];
	}

	/// <summary>
	/// Starts a fresh set of four challenges. It clears the flags, picks random portraits (repeats
	/// allowed) and takes names from the localized comma list after trimming it and dropping
	/// blanks. With fewer than four names, the later slots reuse names in turn with a number added:
	/// shuffled [A,B] gives A, B, "A 3", "B 4". With no names at all, every slot gets the
	/// mystery-boss text.
	/// </summary>
	public void 创建挑战()
	{
		this.敌人名表 = LocalizationManager.GetTranslation("敌人名表", true, 0, true, false, null, null, true);
		this.挑战1 = false;
		this.挑战2 = false;
		this.挑战3 = false;
		this.挑战4 = false;
		if (this.敌人立绘表 != null && this.敌人立绘表.Count > 0)
		{
			this.挑战1_立绘序号 = UnityEngine.Random.Range(0, this.敌人立绘表.Count);
			this.挑战2_立绘序号 = UnityEngine.Random.Range(0, this.敌人立绘表.Count);
			this.挑战3_立绘序号 = UnityEngine.Random.Range(0, this.敌人立绘表.Count);
			this.挑战4_立绘序号 = UnityEngine.Random.Range(0, this.敌人立绘表.Count);
		}
		else
		{
			this.挑战1_立绘序号 = 0;
			this.挑战2_立绘序号 = 0;
			this.挑战3_立绘序号 = 0;
			this.挑战4_立绘序号 = 0;
		}
		List<string> list = new List<string>();
		if (!string.IsNullOrEmpty(this.敌人名表))
		{
			char[] separator = new char[]
			{
				','
			};
			foreach (string 片段 in this.敌人名表.Split(separator, StringSplitOptions.None))
			{
				string 名字 = 片段.Trim();
				if (!string.IsNullOrEmpty(名字))
				{
					list.Add(名字);
				}
			}
		}
		string 神秘BOSS名 = LocalizationManager.GetTranslation("通用_神秘BOSS", true, 0, true, false, null, null, true);
		if (string.IsNullOrEmpty(神秘BOSS名))
		{
			神秘BOSS名 = "神秘BOSS";
		}
		string[] array = new string[4];
		if (list.Count > 0)
		{
			this.Shuffle<string>(list);
			for (int j = 0; j < 4; j++)
			{
				int index = j % list.Count;
				string 名字 = list[index];
				if (list.Count < 4 && j >= list.Count)
				{
					array[j] = 名字 + " " + (j + 1).ToString();
				}
				else
				{
					array[j] = 名字;
				}
			}
		}
		else
		{
			for (int k = 0; k < 4; k++)
			{
				array[k] = 神秘BOSS名;
			}
		}
		this.挑战1_名称 = array[0];
		this.挑战2_名称 = array[1];
		this.挑战3_名称 = array[2];
		this.挑战4_名称 = array[3];
		this.刷新挑战();
	}

	/// <summary>
	/// Spawns the boss through the portal after a short delay. Every failure exit clears the
	/// spawning flag and the handles, so the auto driver is not left waiting for a spawn that will
	/// never happen.
	/// </summary>
	public IEnumerator 传送门刷怪(GameObject 门, GameObject 怪物, bool 是BOSS, int 序号, int 生成会话, bool 来自自动挑战)
	{
		if (门 == null)
		{
			this._挑战BOSS生成中 = false;
			this._挑战BOSS生成开始时间 = -1f;
			this._刷BOSS协程 = null;
			this._刷BOSS协程宿主 = null;
			this._刷BOSS传送门 = null;
			yield break;
		}
		// The position is read before the portal is destroyed, because the monster appears where
		// the portal was.
		Vector3 门位置 = 门.transform.position;
		yield return new WaitForSeconds(0.2f);
		// The spawn is stale if a newer session started or if auto mode ended for an auto-started
		// spawn. Whoever cancelled it has already reset the shared state.
		if (生成会话 != this._刷BOSS生成会话 || (来自自动挑战 && !this.自动冒险中))
		{
			if (门 != null)
			{
				UnityEngine.Object.Destroy(门);
			}
			yield break;
		}
		if (门 != null)
		{
			UnityEngine.Object.Destroy(门);
		}
		if (this._刷BOSS传送门 == 门)
		{
			this._刷BOSS传送门 = null;
		}
		GameObject gameObject = this.刷怪.获取怪物(怪物, 门位置, 层级.Instance.敌人层);
		if (gameObject == null)
		{
			this._挑战BOSS生成中 = false;
			this._挑战BOSS生成开始时间 = -1f;
			this._刷BOSS协程 = null;
			this._刷BOSS协程宿主 = null;
			this._刷BOSS传送门 = null;
			yield break;
		}
		Monster component = gameObject.GetComponent<Monster>();
		character component2 = gameObject.GetComponent<character>();
		if (component == null || component2 == null)
		{
			this._挑战BOSS生成中 = false;
			this._挑战BOSS生成开始时间 = -1f;
			this._刷BOSS协程 = null;
			this._刷BOSS协程宿主 = null;
			this._刷BOSS传送门 = null;
			yield break;
		}
		// Time.time is used, so the 0.8 s protection follows scaled time. The value is written
		// both before and after setup, so the boss ends up with this deadline whatever those calls
		// do to the field.
		float 保护到期时间 = Time.time + 0.8f;
		component2.挑战BOSS出生保护到期时间 = 保护到期时间;
		component.Cname = gameObject.name;
		component.允许行为 = false;
		component.实例化技能();
		component.是挑战BOSS = true;
		component.统一重算怪物属性(true, true, true);
		component.变成BOSS();
		// Runs after 统一重算怪物属性 and 变成BOSS, so the challenge bonuses are added to the stats those
		// calls leave.
		this.挑战BOSS(component, 序号);
		component.重置战斗行为状态(true);
		component2.挑战BOSS出生保护到期时间 = 保护到期时间;
		// Replaces the prefab name with the challenge's display name for challenges 1–4. Any other
		// number keeps the object name set above.
		if (序号 != 1)
		{
			if (序号 != 2)
			{
				if (序号 != 3)
				{
					if (序号 == 4)
					{
						component.Cname = this.挑战4_名称;
					}
				}
				else
				{
					component.Cname = this.挑战3_名称;
				}
			}
			else
			{
				component.Cname = this.挑战2_名称;
			}
		}
		else
		{
			component.Cname = this.挑战1_名称;
		}
		if (!this.是否关闭窗口)
		{
			base.gameObject.SetActive(false);
		}
		this._挑战BOSS生成中 = false;
		this._挑战BOSS生成开始时间 = -1f;
		this._刷BOSS协程 = null;
		this._刷BOSS协程宿主 = null;
		yield break;
	}

	/// <summary>
	/// Scales a spawned boss for its challenge number. The reward is level·50·序号, so level 3,
	/// challenge 2 gives 300. At effective level 1 the HP is fixed at 300 for challenge 1 and 500
	/// otherwise. Damage bonuses are 60 and 20 × effective level × 序号: at level 4, challenge 3 adds
	/// 720 to max and 240 to min. Each result is summed as a long, kept at least 1 and clamped to
	/// int.MaxValue.
	/// </summary>
	public void 挑战BOSS(Monster boss, int 序号)
	{
		boss.是挑战BOSS = true;
		boss.奖励钻石 = GamePlay.Instance.冒险等级 * 50 * 序号;
		boss.挑战序号 = 序号;
		int 有效等级 = Monster.获取冒险挑战有效等级(GamePlay.Instance.冒险等级);
		long 有效血量;
		if (有效等级 == 1)
		{
			有效血量 = ((序号 == 1) ? 300L : 500L);
		}
		else
		{
			有效血量 = Monster.计算冒险挑战最终有效血量(有效等级);
		}
		boss.设置扩展有效最大生命(Math.Max(1L, 有效血量), true);
		long 最大伤害加成 = 60L * (long)有效等级 * (long)Mathf.Max(1, 序号);
		long 最小伤害加成 = 20L * (long)有效等级 * (long)Mathf.Max(1, 序号);
		long 最大物理伤害 = Math.Max(1L, boss.true_最大物理伤害 + 最大伤害加成);
		long 最小物理伤害 = Math.Max(1L, boss.true_最小物理伤害 + 最小伤害加成);
		long 最大魔法伤害 = Math.Max(1L, boss.true_最大魔法伤害 + 最大伤害加成);
		long 最小魔法伤害 = Math.Max(1L, boss.true_最小魔法伤害 + 最小伤害加成);
		boss.true_最大物理伤害 = ((最大物理伤害 > int.MaxValue) ? int.MaxValue : ((int)最大物理伤害));
		boss.true_最小物理伤害 = ((最小物理伤害 > int.MaxValue) ? int.MaxValue : ((int)最小物理伤害));
		boss.true_最大魔法伤害 = ((最大魔法伤害 > int.MaxValue) ? int.MaxValue : ((int)最大魔法伤害));
		boss.true_最小魔法伤害 = ((最小魔法伤害 > int.MaxValue) ? int.MaxValue : ((int)最小魔法伤害));
		// hp and maxhp are copied from the true_ values that 设置扩展有效最大生命 may have changed.
		boss.hp = boss.true_hp;
		boss.maxhp = boss.true_maxHP;
	}

	public void 刷新单个项目(int 序号, string 名称, int 立绘序号, bool 挑战完成)
	{
		// Does nothing when the container is inactive or has no card at this 0-based slot.
		if (this.挑战容器 == null || !this.挑战容器.gameObject.activeInHierarchy || this.挑战容器.childCount <= 序号)
		{
			return;
		}
		挑战BOSS component = this.挑战容器.GetChild(序号).GetComponent<挑战BOSS>();
		if (component == null)
		{
			return;
		}
		component.名称.text = 名称;
		// The portrait is replaced only when the holder already has children, so an empty holder
		// stays empty. Only the prefab's first child is copied, and it must carry a SortingGroup.
		if (component.立绘容器.childCount > 0)
		{
			foreach (object obj in component.立绘容器)
			{
				UnityEngine.Object.Destroy(((Transform)obj).gameObject);
			}
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.敌人立绘表[立绘序号].transform.GetChild(0).gameObject, component.立绘容器);
			gameObject.transform.localPosition = new Vector3(0f, 0f, 0f);
			gameObject.GetComponent<SortingGroup>().sortingOrder = 15;
		}
		// Uses the 0-based slot + 1, so the card reward matches what 挑战BOSS gives the spawned
		// boss.
		component.奖励钻石 = GamePlay.Instance.冒险等级 * (序号 + 1) * 50;
		component.奖励文本.text = GamePlay.Instance.获取符号法显示文本(component.奖励钻石);
		this.刷新挑战按钮状态(component, component.GetComponentInChildren<Button>(true), 挑战完成, 伊甸园按钮禁用提示.当前副本为伊甸园());
	}

	/// <summary>
	/// Shows a card as done or open, and disabled in Eden. A finished or Eden-blocked card gets the
	/// grey material and cannot be clicked. The Eden tip component is enabled only while Eden
	/// blocks the card.
	/// </summary>
	private void 刷新挑战按钮状态(挑战BOSS 项, Button 按钮, bool 已完成, bool 伊甸园禁用)
	{
		if (项.按钮 != null)
		{
			项.按钮.sprite = (已完成 ? 项.已挑战 : 项.未挑战);
			Material material = (已完成 || 伊甸园禁用) ? this.挑战灰度材质 : null;
			项.按钮.material = material;
			if (按钮 != null && 按钮.targetGraphic != null)
			{
				按钮.targetGraphic.material = material;
			}
		}
		if (项.挑战文本 != null)
		{
			项.挑战文本.text = LocalizationManager.GetTranslation((已完成 ? "冒险_已完成" : "冒险_挑战"), true, 0, true, false, null, null, true);
		}
		if (按钮 != null)
		{
			ColorBlock colors = 按钮.colors;
			// The disabled tint is set to white, so the greying comes from the material rather
			// than being tinted a second time.
			colors.disabledColor = Color.white;
			按钮.colors = colors;
			按钮.interactable = (!已完成 && !伊甸园禁用);
			伊甸园按钮禁用提示 component = 按钮.GetComponent<伊甸园按钮禁用提示>();
			if (component != null)
			{
				component.enabled = 伊甸园禁用;
			}
		}
	}

	/// <summary>
	/// Fisher–Yates shuffle done in place. A new System.Random is created each call, seeded from
	/// the clock.
	/// </summary>
	private void Shuffle<T>(List<T> list)
	{
		System.Random random = new System.Random();
		int num = list.Count;
		while (num > 1)
		{
			num--;
			int index = random.Next(num + 1);
			T value = list[index];
			list[index] = list[num];
			list[num] = value;
		}
	}

	private void Awake()
	{
		this.设置自动挑战文本显示(this.自动冒险中);
	}

	public void Click_开始自动冒险()
	{
		if (伊甸园按钮禁用提示.当前副本为伊甸园())
		{
			return;
		}
		if (声音.Instance != null)
		{
			声音.Instance.播放UI按钮();
		}
		this.开始自动冒险();
	}

	/// <summary>
	/// Refuses to start, with an error log, when any spawn reference is missing. Otherwise it stops
	/// the legendary-boss auto mode, resets all timers, turns off normal spawning and clears every
	/// monster-team enemy. It then upgrades at once if all four challenges are done, or spawns the
	/// first unfinished one.
	/// </summary>
	public void 开始自动冒险()
	{
		if (伊甸园按钮禁用提示.当前副本为伊甸园())
		{
			return;
		}
		if (GamePlay.Instance == null || 层级.Instance == null || 层级.Instance.敌人层 == null || this.刷怪 == null || this.传送门 == null || this.敌人立绘表 == null || this.敌人立绘表.Count == 0)
		{
			Debug.LogError("[自动冒险] 生成配置不完整，已拒绝接管刷怪。请检查刷怪管理、传送门、敌人层和敌人立绘表引用。");
			return;
		}
		if (传奇BOSSUI.Instance != null)
		{
			传奇BOSSUI.Instance.停止自动挑战();
		}
		this.停止挂起的刷BOSS协程();
		this.自动冒险中 = true;
		this.自动冒险检查计时器 = 自动冒险检查间隔;
		this._是BOSS战超时计时器 = 0f;
		this.重置挑战BOSS进展监测();
		this._待重刷BOSS序号 = 0;
		this._重刷BOSS延迟计时器 = -1f;
		this._挑战BOSS生成中 = false;
		if (GamePlay.Instance != null)
		{
			GamePlay.Instance.战斗模式 = true;
			GamePlay.Instance.是BOSS战 = false;
		}
		if (this.刷怪 != null)
		{
			this.刷怪.刷怪开关 = false;
			this.刷怪.debug间隔 = 0f;
		}
		this.设置自动挑战文本显示(true);
		this.清理场上敌人用于自动挑战启动();
		if (this.挑战1 && this.挑战2 && this.挑战3 && this.挑战4)
		{
			// If the upgrade cannot be paid for, auto mode is cancelled instead of looping on a
			// finished set.
			if (!this.自动提升冒险等级())
			{
				this.场景刷新取消自动挑战();
			}
			return;
		}
		int num = this.获取当前可挑战序号();
		if (num >= 1 && num <= 4)
		{
			this.刷BOSS(this.获取挑战立绘序号(num), num);
		}
	}

	/// <summary>
	/// Ends auto mode and gives the field back to normal spawning. Challenge bosses are removed and
	/// legendary bosses are kept.
	/// </summary>
	public void 停止自动冒险并恢复普通战斗()
	{
		this.停止挂起的刷BOSS协程();
		this.自动冒险中 = false;
		this.自动冒险检查计时器 = 0f;
		this._是BOSS战超时计时器 = 0f;
		this.重置挑战BOSS进展监测();
		this._待重刷BOSS序号 = 0;
		this._重刷BOSS延迟计时器 = -1f;
		this._挑战BOSS生成中 = false;
		if (GamePlay.Instance != null)
		{
			GamePlay.Instance.是BOSS战 = false;
			GamePlay.Instance.战斗模式 = true;
		}
		this.清理场上挑战BOSS();
		if (this.刷怪 != null)
		{
			this.刷怪.刷怪开关 = true;
			this.刷怪.debug间隔 = 0f;
		}
		this.设置自动挑战文本显示(false);
	}

	/// <summary>
	/// Shows or hides the auto-challenge label. On show, the font material is cloned once, and the
	/// animation restarts only if the label was hidden or its colour loop has died. On hide, all
	/// tweens are killed and position, scale and colours go back to their first values.
	/// </summary>
	public void 设置自动挑战文本显示(bool 显示)
	{
		if (this.自动挑战文本 != null)
		{
			if (this.自动挑战中文本组件 == null)
			{
				this.自动挑战中文本组件 = this.自动挑战文本.GetComponent<TextMeshProUGUI>();
			}
			if (this.自动挑战中文本组件 != null && !this.自动挑战文本位置已记录)
			{
				this.自动挑战文本初始位置 = this.自动挑战中文本组件.rectTransform.anchoredPosition;
				this.自动挑战文本位置已记录 = true;
			}
			bool activeSelf = this.自动挑战文本.activeSelf;
			if (activeSelf != 显示)
			{
				this.自动挑战文本.SetActive(显示);
			}
			if (显示)
			{
				if (this.自动挑战中文本组件 != null)
				{
					if (this.自动挑战文本动态材质 == null && this.自动挑战中文本组件.fontSharedMaterial != null)
					{
						this.自动挑战文本动态材质 = new Material(this.自动挑战中文本组件.fontSharedMaterial);
						this.自动挑战中文本组件.fontSharedMaterial = this.自动挑战文本动态材质;
					}
					if (!activeSelf || this.自动挑战文本颜色动画 == null || !this.自动挑战文本颜色动画.IsActive())
					{
						this.播放自动挑战文本动效();
						return;
					}
				}
			}
			else if (this.自动挑战中文本组件 != null)
			{
				this.停止自动挑战文本动效();
				this.自动挑战中文本组件.rectTransform.anchoredPosition = this.自动挑战文本初始位置;
				this.自动挑战中文本组件.rectTransform.localScale = Vector3.one;
				this.自动挑战中文本组件.color = Color.white;
				if (this.自动挑战文本动态材质 != null)
				{
					if (this.自动挑战文本动态材质.HasProperty("_FaceColor"))
					{
						this.自动挑战文本动态材质.SetColor("_FaceColor", Color.white);
					}
					if (this.自动挑战文本动态材质.HasProperty("_OutlineColor"))
					{
						this.自动挑战文本动态材质.SetColor("_OutlineColor", Color.black);
						return;
					}
				}
			}
		}
	}

	/// <summary>
	/// Pulses the scale between 1 and 1.018 every 1.2 s with yoyo, and cycles the colour through
	/// four 1.4 s steps ending at white, 5.6 s per loop. SetUpdate(true) runs both on unscaled
	/// time. SetLink ends them when the text object is destroyed.
	/// </summary>
	private void 播放自动挑战文本动效()
	{
		if (this.自动挑战中文本组件 == null)
		{
			return;
		}
		this.停止自动挑战文本动效();
		RectTransform rectTransform = this.自动挑战中文本组件.rectTransform;
		rectTransform.anchoredPosition = this.自动挑战文本初始位置;
		rectTransform.localScale = Vector3.one;
		this.自动挑战文本位移动画 = null;
		this.自动挑战文本缩放动画 = rectTransform.DOScale(1.018f, 1.2f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo).SetUpdate(true).SetLink(this.自动挑战中文本组件.gameObject);
		this.自动挑战文本颜色动画 = DOTween.Sequence().SetUpdate(true).SetLink(this.自动挑战中文本组件.gameObject);
		this.自动挑战文本颜色动画.Append(DOTween.To(() => this.自动挑战中文本组件.color, delegate(Color x)
		{
			this.设置自动挑战文本颜色(x);
		}, new Color(1f, 0.83f, 0.42f), 1.4f).SetEase(Ease.InOutSine));
		this.自动挑战文本颜色动画.Append(DOTween.To(() => this.自动挑战中文本组件.color, delegate(Color x)
		{
			this.设置自动挑战文本颜色(x);
		}, new Color(0.7f, 1f, 0.76f), 1.4f).SetEase(Ease.InOutSine));
		this.自动挑战文本颜色动画.Append(DOTween.To(() => this.自动挑战中文本组件.color, delegate(Color x)
		{
			this.设置自动挑战文本颜色(x);
		}, new Color(0.76f, 0.9f, 1f), 1.4f).SetEase(Ease.InOutSine));
		this.自动挑战文本颜色动画.Append(DOTween.To(() => this.自动挑战中文本组件.color, delegate(Color x)
		{
			this.设置自动挑战文本颜色(x);
		}, Color.white, 1.4f).SetEase(Ease.InOutSine));
		this.自动挑战文本颜色动画.SetLoops(-1);
	}

	private void 停止自动挑战文本动效()
	{
		// Each tween is killed without being completed, so the text keeps its current look until
		// the caller resets it.
		Sequence sequence = this.自动挑战文本位移动画;
		if (sequence != null)
		{
			TweenExtensions.Kill(sequence, false);
		}
		this.自动挑战文本位移动画 = null;
		Sequence sequence2 = this.自动挑战文本颜色动画;
		if (sequence2 != null)
		{
			TweenExtensions.Kill(sequence2, false);
		}
		this.自动挑战文本颜色动画 = null;
		Tween tween = this.自动挑战文本缩放动画;
		if (tween != null)
		{
			TweenExtensions.Kill(tween, false);
		}
		this.自动挑战文本缩放动画 = null;
	}

	private void OnDestroy()
	{
		this.停止自动挑战文本动效();
		if (this.自动挑战文本动态材质 != null)
		{
			UnityEngine.Object.Destroy(this.自动挑战文本动态材质);
			this.自动挑战文本动态材质 = null;
		}
	}

	/// <summary>
	/// Sets the vertex colour and, where the shader has them, the face colour and an outline 35% of
	/// the way from black to the colour. White gives an outline of (0.35, 0.35, 0.35).
	/// </summary>
	private void 设置自动挑战文本颜色(Color 动态颜色)
	{
		if (this.自动挑战中文本组件 == null)
		{
			return;
		}
		this.自动挑战中文本组件.color = 动态颜色;
		if (this.自动挑战文本动态材质 != null)
		{
			if (this.自动挑战文本动态材质.HasProperty("_FaceColor"))
			{
				this.自动挑战文本动态材质.SetColor("_FaceColor", 动态颜色);
			}
			if (this.自动挑战文本动态材质.HasProperty("_OutlineColor"))
			{
				Color value = Color.Lerp(Color.black, 动态颜色, 0.35f);
				this.自动挑战文本动态材质.SetColor("_OutlineColor", value);
			}
		}
	}

	/// <summary>
	/// Returns false when 序号 is outside 1–4 or that challenge is already done, so a repeat report
	/// changes nothing. In auto mode with challenges still open, the next spawn is scheduled 3 s
	/// later for the first unfinished one. When all four are done, the driver's idle check handles
	/// the upgrade.
	/// </summary>
	public bool 标记挑战完成(int 序号)
	{
		if (序号 < 1 || 序号 > 4)
		{
			return false;
		}
		if (序号 == 1 && this.挑战1)
		{
			return false;
		}
		if (序号 == 2 && this.挑战2)
		{
			return false;
		}
		if (序号 == 3 && this.挑战3)
		{
			return false;
		}
		if (序号 == 4 && this.挑战4)
		{
			return false;
		}
		switch (序号)
		{
		case 1:
			this.挑战1 = true;
			break;
		case 2:
			this.挑战2 = true;
			break;
		case 3:
			this.挑战3 = true;
			break;
		case 4:
			this.挑战4 = true;
			break;
		}
		if (this.自动冒险中 && (!this.挑战1 || !this.挑战2 || !this.挑战3 || !this.挑战4))
		{
			this._重刷BOSS延迟计时器 = 3f;
			this._待重刷BOSS序号 = 0;
		}
		this.刷新挑战();
		return true;
	}

	/// <summary>
	/// A boss lost without being defeated gets the same challenge respawned 3 s later in auto mode.
	/// An out-of-range number falls back to the first unfinished challenge.
	/// </summary>
	public void 通知挑战BOSS意外销毁(int 序号)
	{
		this._是BOSS战超时计时器 = 0f;
		this.重置挑战BOSS进展监测();
		if (this.自动冒险中)
		{
			this._待重刷BOSS序号 = ((序号 >= 1 && 序号 <= 4) ? 序号 : 0);
			this._重刷BOSS延迟计时器 = 3f;
		}
	}

	public void 场景刷新取消自动挑战()
	{
		if (!this.自动冒险中)
		{
			return;
		}
		this.停止自动冒险并恢复普通战斗();
	}

	/// <summary>
	/// Same reset as 停止自动冒险并恢复普通战斗, except that the current challenge boss can be left on the
	/// field.
	/// </summary>
	public void 中断自动冒险挑战状态(bool 清理当前挑战BOSS = true)
	{
		this.停止挂起的刷BOSS协程();
		this.自动冒险中 = false;
		this.自动冒险检查计时器 = 0f;
		this._是BOSS战超时计时器 = 0f;
		this.重置挑战BOSS进展监测();
		this._待重刷BOSS序号 = 0;
		this._重刷BOSS延迟计时器 = -1f;
		this._挑战BOSS生成中 = false;
		if (GamePlay.Instance != null)
		{
			GamePlay.Instance.是BOSS战 = false;
			GamePlay.Instance.战斗模式 = true;
		}
		if (清理当前挑战BOSS)
		{
			this.清理场上挑战BOSS();
		}
		if (this.刷怪 != null)
		{
			this.刷怪.刷怪开关 = true;
			this.刷怪.debug间隔 = 0f;
		}
		this.设置自动挑战文本显示(false);
	}

	private void 清理场上挑战BOSS()
	{
		if (层级.Instance == null || 层级.Instance.敌人层 == null)
		{
			return;
		}
		// Targets are collected first and removed afterwards, because returning a unit to the pool
		// can change the enemy layer's children while it is being walked.
		List<GameObject> list = new List<GameObject>();
		for (int i = 0; i < 层级.Instance.敌人层.childCount; i++)
		{
			Transform child = 层级.Instance.敌人层.GetChild(i);
			if (!(child == null))
			{
				Monster component = child.GetComponent<Monster>();
				if (component != null && component.是挑战BOSS && !component.是传奇BOSS)
				{
					list.Add(child.gameObject);
				}
			}
		}
		for (int j = 0; j < list.Count; j++)
		{
			if (list[j] != null)
			{
				this.安全移除敌方单位(list[j]);
			}
		}
	}

	/// <summary>
	/// Unlike 清理场上挑战BOSS, this removes every monster-team unit, legendary bosses included.
	/// </summary>
	private void 清理场上敌人用于自动挑战启动()
	{
		if (层级.Instance == null || 层级.Instance.敌人层 == null)
		{
			return;
		}
		List<GameObject> list = new List<GameObject>();
		for (int i = 0; i < 层级.Instance.敌人层.childCount; i++)
		{
			Transform child = 层级.Instance.敌人层.GetChild(i);
			if (!(child == null))
			{
				Monster component = child.GetComponent<Monster>();
				if (!(component == null) && component.角色队伍 == character.队伍.怪物)
				{
					list.Add(child.gameObject);
				}
			}
		}
		for (int j = 0; j < list.Count; j++)
		{
			if (list[j] != null)
			{
				this.安全移除敌方单位(list[j]);
			}
		}
	}

	/// <summary>
	/// Marks the unit's challenge settlement as finished before it leaves. Pooled units go back to
	/// the spawn manager, falling back to GamePlay's, and anything else is destroyed.
	/// </summary>
	private void 安全移除敌方单位(GameObject 单位)
	{
		if (单位 == null)
		{
			return;
		}
		character component = 单位.GetComponent<character>();
		if (component != null)
		{
			component.标记挑战BOSS结算完成();
		}
		刷怪管理 刷怪管理 = this.刷怪;
		if (刷怪管理 == null && GamePlay.Instance != null)
		{
			刷怪管理 = GamePlay.Instance.刷怪;
		}
		if (单位.GetComponent<怪物池标记>() != null && 刷怪管理 != null)
		{
			刷怪管理.归还怪物(单位);
			return;
		}
		UnityEngine.Object.Destroy(单位);
	}

	/// <summary>
	/// Called by the watchdog when a boss's HP has not moved for 120 s. It ends the fight, removes
	/// the boss and retries the same first unfinished challenge after 0.3 s. With nothing
	/// unfinished, only the fight flag is cleared.
	/// </summary>
	private void 处理挑战BOSS超时卡死()
	{
		GamePlay.Instance.是BOSS战 = false;
		this._挑战BOSS生成中 = false;
		this._是BOSS战超时计时器 = 0f;
		this.重置挑战BOSS进展监测();
		int num = this.获取当前可挑战序号();
		if (num >= 1 && num <= 4)
		{
			this.清理场上挑战BOSS();
			this._待重刷BOSS序号 = num;
			this._重刷BOSS延迟计时器 = 0.3f;
		}
	}

	private void 自动挑战刷BOSS失败时恢复普通战斗()
	{
		if (!this.自动冒险中)
		{
			return;
		}
		this._挑战BOSS生成中 = false;
		this._刷BOSS协程 = null;
		this._刷BOSS协程宿主 = null;
		this._待重刷BOSS序号 = 0;
		this._重刷BOSS延迟计时器 = -1f;
		this._是BOSS战超时计时器 = 0f;
		this.重置挑战BOSS进展监测();
		Debug.LogWarning("[自动冒险] 挑战BOSS生成失败，已停止自动挑战并恢复普通刷怪。");
		this.停止自动冒险并恢复普通战斗();
	}

	/// <summary>
	/// One frame of auto mode, with exits in priority order. Auto mode stops when a singleton or
	/// the whole party is gone, or when all four challenges are done but diamonds are short. Then
	/// come a pending respawn countdown, a spawn in progress, and a running boss fight. Only after
	/// those does the idle branch, checked every 0.12 s, upgrade or spawn the next challenge.
	/// </summary>
	public void 自动挑战更新驱动()
	{
		if (!this.自动冒险中)
		{
			return;
		}
		if (GamePlay.Instance == null || 层级.Instance == null)
		{
			this.停止自动冒险并恢复普通战斗();
			return;
		}
		if (层级.Instance.玩家层 != null && 层级.Instance.玩家层.childCount == 0)
		{
			this.停止自动冒险并恢复普通战斗();
			return;
		}
		if (this.挑战1 && this.挑战2 && this.挑战3 && this.挑战4 && !GamePlay.Instance.检查钻石余额(this.消耗钻石))
		{
			this.停止自动冒险并恢复普通战斗();
			return;
		}
		if (this._重刷BOSS延迟计时器 >= 0f)
		{
			this._重刷BOSS延迟计时器 -= Time.deltaTime;
			// Fires on the frame the countdown crosses below zero. A missing or invalid number
			// picks the first unfinished challenge at that moment.
			if (this._重刷BOSS延迟计时器 < 0f)
			{
				this._重刷BOSS延迟计时器 = -1f;
				if (this.自动冒险中 && (this._待重刷BOSS序号 < 1 || this._待重刷BOSS序号 > 4))
				{
					this._待重刷BOSS序号 = this.获取当前可挑战序号();
				}
				if (this.自动冒险中 && this._待重刷BOSS序号 >= 1 && this._待重刷BOSS序号 <= 4)
				{
					this.刷BOSS(this.获取挑战立绘序号(this._待重刷BOSS序号), this._待重刷BOSS序号);
					this._待重刷BOSS序号 = 0;
					this.重置挑战BOSS进展监测();
				}
			}
			return;
		}
		if (this._挑战BOSS生成中)
		{
			// A spawn with no start time gets stamped now. After 3 s of real time without
			// finishing, it is cancelled and retried 0.1 s later.
			if (this._挑战BOSS生成开始时间 < 0f)
			{
				this._挑战BOSS生成开始时间 = Time.realtimeSinceStartup;
				return;
			}
			if (Time.realtimeSinceStartup - this._挑战BOSS生成开始时间 >= 3f)
			{
				int num = this.获取当前可挑战序号();
				Debug.LogWarning(string.Format("[自动冒险] 挑战BOSS生成超时，保持自动挑战并重试。序号={0}", num));
				this.停止挂起的刷BOSS协程();
				GamePlay.Instance.是BOSS战 = false;
				this.清理场上挑战BOSS();
				this._待重刷BOSS序号 = num;
				this._重刷BOSS延迟计时器 = 0.1f;
			}
			return;
		}
		if (GamePlay.Instance.是BOSS战 || this._挑战BOSS生成中)
		{
			Monster bossMonster = this.获取存活挑战BOSS();
			// A fight flag with no living challenge boss means the fight ended elsewhere, so the
			// flag and the monitors are cleared.
			if (bossMonster == null && !this._挑战BOSS生成中)
			{
				GamePlay.Instance.是BOSS战 = false;
				this._是BOSS战超时计时器 = 0f;
				this.重置挑战BOSS进展监测();
			}
			else
			{
				this._是BOSS战超时计时器 += Time.deltaTime;
				if (bossMonster != null)
				{
					long num2 = bossMonster.获取有效当前生命();
					int instanceID = bossMonster.GetInstanceID();
					// Watchdog. A new boss or any HP change restarts the timer, and 120 s of
					// unchanged HP counts as stuck. Example: HP sits at 5000 for 120 s of frame
					// time, so 处理挑战BOSS超时卡死 runs.
					if (this._监测挑战BOSS实例ID != instanceID)
					{
						this._监测挑战BOSS实例ID = instanceID;
						this._监测挑战BOSS有效生命 = num2;
						this._挑战BOSS无进展计时器 = 0f;
						return;
					}
					if (this._监测挑战BOSS有效生命 != num2)
					{
						this._监测挑战BOSS有效生命 = num2;
						this._挑战BOSS无进展计时器 = 0f;
						return;
					}
					this._挑战BOSS无进展计时器 += Time.deltaTime;
					if (this._挑战BOSS无进展计时器 >= 120f)
					{
						this.处理挑战BOSS超时卡死();
						return;
					}
				}
				else
				{
					this.重置挑战BOSS进展监测();
				}
				return;
			}
		}
		this._是BOSS战超时计时器 = 0f;
		this.重置挑战BOSS进展监测();
		// Keeps normal spawning off while auto mode is idle between bosses.
		if (this.刷怪 != null && this.刷怪.刷怪开关)
		{
			this.刷怪.刷怪开关 = false;
		}
		this.自动冒险检查计时器 += Time.deltaTime;
		if (this.自动冒险检查计时器 < 自动冒险检查间隔)
		{
			return;
		}
		this.自动冒险检查计时器 = 0f;
		if (this.获取存活挑战BOSS() != null)
		{
			return;
		}
		if (this.挑战1 && this.挑战2 && this.挑战3 && this.挑战4)
		{
			if (!this.自动提升冒险等级())
			{
				this.场景刷新取消自动挑战();
			}
			return;
		}
		int num3 = this.获取当前可挑战序号();
		if (num3 < 1 || num3 > 4)
		{
			return;
		}
		this.刷BOSS(this.获取挑战立绘序号(num3), num3);
	}

	/// <summary>
	/// Challenges are taken strictly in order. The result is 0 once all four are done.
	/// </summary>
	private int 获取当前可挑战序号()
	{
		if (!this.挑战1)
		{
			return 1;
		}
		if (!this.挑战2)
		{
			return 2;
		}
		if (!this.挑战3)
		{
			return 3;
		}
		if (!this.挑战4)
		{
			return 4;
		}
		return 0;
	}

	private int 获取挑战立绘序号(int 序号)
	{
		switch (序号)
		{
		case 1:
			return this.挑战1_立绘序号;
		case 2:
			return this.挑战2_立绘序号;
		case 3:
			return this.挑战3_立绘序号;
		case 4:
			return this.挑战4_立绘序号;
		// Any number outside 1–4 falls back to challenge 1's portrait.
		default:
			return this.挑战1_立绘序号;
		}
	}

	/// <summary>
	/// Returns the first active challenge boss that is neither legendary nor dead and still has HP,
	/// or null.
	/// </summary>
	private Monster 获取存活挑战BOSS()
	{
		if (层级.Instance == null || 层级.Instance.敌人层 == null)
		{
			return null;
		}
		for (int i = 0; i < 层级.Instance.敌人层.childCount; i++)
		{
			Transform child = 层级.Instance.敌人层.GetChild(i);
			if (!(child == null) && child.gameObject.activeInHierarchy)
			{
				character component = child.GetComponent<character>();
				if (!(component == null))
				{
					Monster component2 = child.GetComponent<Monster>();
					if (!(component2 == null) && component2.是挑战BOSS && !component2.是传奇BOSS && component.状态 != 角色状态.死亡 && component.true_hp > 0L)
					{
						return component2;
					}
				}
			}
		}
		return null;
	}

	private void 重置挑战BOSS进展监测()
	{
		this._监测挑战BOSS实例ID = 0;
		this._监测挑战BOSS有效生命 = -1L;
		this._挑战BOSS无进展计时器 = 0f;
	}

	/// <summary>
	/// True when any active, non-dead enemy with HP is on the enemy layer.
	/// </summary>
	private bool 有存活敌人()
	{
		if (层级.Instance == null || 层级.Instance.敌人层 == null)
		{
			return false;
		}
		for (int i = 0; i < 层级.Instance.敌人层.childCount; i++)
		{
			Transform child = 层级.Instance.敌人层.GetChild(i);
			if (!(child == null) && child.gameObject.activeInHierarchy)
			{
				character component = child.GetComponent<character>();
				if (!(component == null) && component.状态 != 角色状态.死亡 && component.true_hp > 0L)
				{
					return true;
				}
			}
		}
		return false;
	}

	private bool 自动提升冒险等级()
	{
		return this.尝试执行冒险升级(true);
	}

	/// <summary>
	/// Pays 消耗钻石 for the next level, which 刷新UI keeps up to date through 计算消耗. It returns false,
	/// changing nothing, unless all four challenges are done and the balance covers the cost.
	/// </summary>
	private bool 尝试执行冒险升级(bool 自动模式)
	{
		bool 挑战全部完成 = this.挑战1 && this.挑战2 && this.挑战3 && this.挑战4;
		if (GamePlay.Instance == null || !挑战全部完成 || !GamePlay.Instance.检查钻石余额(this.消耗钻石))
		{
			return false;
		}
		GamePlay.Instance.冒险等级++;
		GamePlay.Instance.减少钻石(this.消耗钻石);
		// Each notification is wrapped so that a failing listener cannot stop the upgrade after
		// the level and diamonds have already changed.
		try
		{
			Steam成就管理器.请求立即评估成就();
		}
		catch
		{
		}
		try
		{
			新手引导管理器.Instance?.冒险等级变化时检查任务();
		}
		catch
		{
		}
		try
		{
			新手引导管理器.Instance?.玩家条件变化时立即检查();
		}
		catch
		{
		}
		if (!自动模式 && 层级.Instance != null && 层级.Instance.进入场景提示UI != null && 层级.Instance.子弹层 != null)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(层级.Instance.进入场景提示UI, 层级.Instance.子弹层);
			gameObject.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = LocalizationManager.GetTranslation("通用_冒险等级", true, 0, true, false, null, null, true) + "： Lv." + GamePlay.Instance.冒险等级.ToString();
			gameObject.transform.localPosition = Vector3.zero;
		}
		// Experience is settled and the game saved before 创建挑战 resets the flags, so the save holds
		// the new level.
		this.结算所有玩家累积经验();
		层级.Instance.存档.保存游戏();
		this.创建挑战();
		if (!自动模式)
		{
			// 刷新UI runs first so that 掉率配置 holds the new level's rates before they are copied into
			// the popup.
			this.刷新UI();
			单独升级提示 component = this.单独提示升级.GetComponent<单独升级提示>();
			component.冒险等级.text = GamePlay.Instance.冒险等级.ToString();
			component.等级上限.text = (GamePlay.Instance.冒险等级 * 5).ToString();
			component.普通.text = this.掉率配置.普通.ToString() + "%";
			component.优质.text = this.掉率配置.优质.ToString() + "%";
			component.稀有.text = this.掉率配置.稀有.ToString() + "%";
			component.超凡.text = this.掉率配置.超凡.ToString() + "%";
			component.史诗.text = this.掉率配置.史诗.ToString() + "%";
			component.传说.text = this.掉率配置.传说.ToString() + "%";
			component.神器.text = this.掉率配置.神器.ToString() + "%";
			GamePlay.Instance.显示提示框();
			if (!this.是否关闭窗口)
			{
				base.gameObject.SetActive(false);
			}
		}
		else
		{
			// Auto mode schedules the first challenge of the new set 3 s later.
			this._重刷BOSS延迟计时器 = 3f;
			this._待重刷BOSS序号 = this.获取当前可挑战序号();
		}
		this.刷新UI();
		return true;
	}
}
