/*
 * Builds a character's starting stats, levels it up and restores sprite colours. Creation runs in
 * a fixed order. 初始化属性 rolls the base values from the quality coefficient and class group, picks a
 * name, sets the per-level attribute list and computes the exp cap. Every levelling path repeats
 * the same pair for each level: 单次升级成长数值 writes the per-level increments into the 单_ fields, then
 * 单次加成同步属性 adds them to the live stats. After that, each path settles accessory bonuses, refreshes
 * passives and equipment, and notifies the achievement, tutorial, talent UI and save systems.
 * 按当前品质重算基础属性并刷新 rerolls the base stats and replays the current level onto them.
 */
using DG.Tweening;//导入DOTween库
using I2.Loc;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public partial class character : CharacterBase
{
	/// <summary>
	/// SPUM 模式下把精灵表中每个 SpriteRenderer 恢复为缓存的原始颜色，
	/// 其它模式下把原生 SpriteRenderer 恢复为白色。
	/// </summary>
	public void 恢复精灵原始颜色()
	{
		// SPUM characters are drawn by several renderers listed in 精灵表, and each renderer has its
		// own cached colour. Other modes have one native renderer, which is reset to white.
		if (模式 == 动画模式.SPUM)
		{
			// 首次调用时记录每个 SpriteRenderer 的原始 color
			缓存精灵原始颜色();

			foreach (var one in 精灵表)
			{
				if (one == null) continue; // 兜底：精灵表可能含已销毁的引用
				恢复单个精灵原始颜色(one);
			}
		}
		else
		{
			var sr = 获取原生SpriteRenderer();
			if (sr != null)
			{
				sr.color = Color.white;
			}
		}
	}






	/// <summary>
	/// Rolls every base stat and leaves the character ready at its current level. Monsters keep the
	/// level they were given, while all other teams restart at level 1.
	/// </summary>
	public override void 初始化属性()
	{

		获取层级();
		if (角色队伍 != 队伍.怪物)
		{
			level = 1;
		}

		// 根据品质和角色类型动态设定属性

		// 定义品质加成系数
		float 品质加成系数 = 获取品质加成系数(品质);

		// 获取职业类型
		职业类型 当前职业类型 = 获取职业类型(角色职业);

		// 基础属性生成
		初始化新属性系统(品质加成系数, 当前职业类型);
		反弹伤害 = 0;
		吸血 = 0;

		// Growth is rolled once between 1.10 and 1.35 and rounded to two decimals. Every later
		// level-up increment is multiplied by this value.
		成长 = Mathf.Round(UnityEngine.Random.Range(1.1f, 1.35f) * 100) / 100;
		bool 传奇BOSS = false;
		// Legendary bosses keep their existing Cname. Every other character draws a random name
		// from the localized comma-separated male or female list.
		if (gameObject.GetComponent<Monster>() && gameObject.GetComponent<Monster>().是传奇BOSS)
		{
			传奇BOSS = true;
		}
		if (!传奇BOSS)
		{
			//角色随机名字
			GamePlay.Instance.女名字符表 = I2.Loc.LocalizationManager.GetTranslation("女名表");
			GamePlay.Instance.男名字符表 = I2.Loc.LocalizationManager.GetTranslation("男名表");

			string[] Randomnames;
			if (isboy)
			{
				Randomnames = GamePlay.Instance.男名字符表.Split(",");
			}
			else
			{
				Randomnames = GamePlay.Instance.女名字符表.Split(",");
			}

			Cname = Randomnames[UnityEngine.Random.Range(0, Randomnames.Length)];
		}



		// The max values mirror the freshly rolled current values, so a new character starts at
		// full HP and MP.
		maxhp = hp;
		maxmp = mp;

		if (角色队伍 == 队伍.玩家)
		{
			hp回复 = 1;
			mp回复 = 1;
		}



		同步阵营标签和层级();

		//最开始的时候，设定性格和各项属性的关系
		职业匹配核心属性();

		// 速度记录 keeps the rolled base movement speed so it can be read back later, whatever changes
		// 移动速度 afterwards.
		速度记录 = 移动速度;

		// 计算技能等级上限
		技能等级上限 = 计算基础技能等级上限();

		// 刷新被动和装备属性
		刷新被动和装备属性();

		// 根据等级计算升级所需经验值
		根据等级计算最大经验值();



	}
	/// <summary>
	/// 获取品质加成系数
	/// </summary>
	private float 获取品质加成系数(int 品质)
	{
		// 品质加成 = 1 + (品质 - 1) * 0.3
		return 1f + (品质 - 1) * 0.3f;
	}

	/// <summary>
	/// 获取职业类型（简化战斗风格映射）
	/// </summary>
	private 职业类型 获取职业类型(职业 角色职业)
	{
		// Classes that are not listed fall into the 综合型 group. That group keeps balanced damage,
		// gets no HP or MP scaling, and gets the larger element-mastery pool.
		switch (角色职业)
		{
			// 法师型
			case 职业.法师:
			case 职业.冰法师:
			case 职业.雷法师:
			case 职业.炼金术士:
			case 职业.发明家:
			case 职业.火焰术士:
			case 职业.牧师:
			case 职业.主教:
			case 职业.神眷者:
				return 职业类型.法师型;

			// 力量型
			case 职业.战士:
			case 职业.狂战士:
			case 职业.骑士:
				return 职业类型.力量型;

			// 敏捷型
			case 职业.刺客:
			case 职业.忍者:
			case 职业.暗影猎手:
			case 职业.弓箭手:
			case 职业.猎人:
			case 职业.精灵游侠:
				return 职业类型.敏捷型;

			// 综合型
			case 职业.守墓人:
			case 职业.死亡骑士:
			case 职业.死灵法师:
			case 职业.武僧:
			case 职业.剑宗:
			case 职业.气宗:
				return 职业类型.综合型;

			default:
				return 职业类型.综合型; // 默认为综合型
		}
	}





	/// <summary>
	/// 初始化新属性系统。
	/// </summary>
	private void 初始化新属性系统(float 品质加成系数, 职业类型 当前职业类型)
	{
		// 基础数值计算 - 根据职业类型调整属性分配
		初始化基础伤害和生命值(品质加成系数, 当前职业类型);

		// 战斗属性计算 - 根据职业类型调整
		初始化战斗属性(品质加成系数, 当前职业类型);

		// 元素掌握属性计算
		初始化元素掌握属性(品质加成系数, 当前职业类型);
	}

	/// <summary>
	/// 初始化基础伤害、移动速度、生命值、魔法值和防御。
	/// </summary>
	private void 初始化基础伤害和生命值(float 品质加成系数, 职业类型 当前职业类型)
	{
		// 根据品质确定基础伤害范围
		float 最小物理伤害基础, 最大物理伤害基础, 最小魔法伤害基础, 最大魔法伤害基础;

		// The bands are checked against the coefficient, not against the quality number. Quality 1
		// gives 1.0 and lands in the first band. Quality 2 gives 1.3 and lands in the second.
		if (品质加成系数 <= 1.0f) // 凡品
		{ 最小物理伤害基础 = 9; 最大物理伤害基础 = 18; 最小魔法伤害基础 = 9; 最大魔法伤害基础 = 18; }
		else if (品质加成系数 <= 1.3f) // 灵品
		{ 最小物理伤害基础 = 28; 最大物理伤害基础 = 37; 最小魔法伤害基础 = 28; 最大魔法伤害基础 = 37; }
		else if (品质加成系数 <= 1.6f) // 真品
		{ 最小物理伤害基础 = 46; 最大物理伤害基础 = 55; 最小魔法伤害基础 = 46; 最大魔法伤害基础 = 55; }
		else if (品质加成系数 <= 1.9f) // 天品
		{ 最小物理伤害基础 = 65; 最大物理伤害基础 = 74; 最小魔法伤害基础 = 65; 最大魔法伤害基础 = 74; }
		else if (品质加成系数 <= 2.2f) // 圣品
		{ 最小物理伤害基础 = 83; 最大物理伤害基础 = 92; 最小魔法伤害基础 = 83; 最大魔法伤害基础 = 92; }
		else if (品质加成系数 <= 2.5f) // 神品
		{ 最小物理伤害基础 = 102; 最大物理伤害基础 = 111; 最小魔法伤害基础 = 102; 最大魔法伤害基础 = 111; }
		else // 仙品
		{ 最小物理伤害基础 = 121; 最大物理伤害基础 = 130; 最小魔法伤害基础 = 121; 最大魔法伤害基础 = 130; }

		// 统一随机幅度 (±2)
		float 伤害随机幅度 = 2f;
		// Each bound is jittered on its own, so the final min/max spread can differ slightly from
		// the band's nominal gap of 9.
		最小物理伤害基础 += UnityEngine.Random.Range(-伤害随机幅度, 伤害随机幅度);
		最大物理伤害基础 += UnityEngine.Random.Range(-伤害随机幅度, 伤害随机幅度);
		最小魔法伤害基础 += UnityEngine.Random.Range(-伤害随机幅度, 伤害随机幅度);
		最大魔法伤害基础 += UnityEngine.Random.Range(-伤害随机幅度, 伤害随机幅度);

		// 根据职业类型分配伤害
		switch (当前职业类型)
		{
			// Example for a quality-1 strength class with no jitter. Physical 9–18 becomes 16–32
			// after rounding, and magic becomes 2–4.
			case 职业类型.力量型: // 物理伤害高，魔法伤害极低
				最小物理伤害基础 *= 1.8f; 最大物理伤害基础 *= 1.8f;
				最小魔法伤害基础 *= 0.2f; 最大魔法伤害基础 *= 0.2f;
				break;
			case 职业类型.敏捷型: // 物理伤害高，魔法伤害极低
				最小物理伤害基础 *= 1.8f; 最大物理伤害基础 *= 1.8f;
				最小魔法伤害基础 *= 0.2f; 最大魔法伤害基础 *= 0.2f;
				break;
			case 职业类型.法师型: // 魔法伤害高，物理伤害极低
				最小物理伤害基础 *= 0.2f; 最大物理伤害基础 *= 0.2f;
				最小魔法伤害基础 *= 1.8f; 最大魔法伤害基础 *= 1.8f;
				break;
			case 职业类型.综合型:
			default:
				// 综合型保持原有比例
				break;
		}

		最小物理伤害 = Mathf.RoundToInt(最小物理伤害基础);
		最大物理伤害 = Mathf.RoundToInt(最大物理伤害基础);
		最小魔法伤害 = Mathf.RoundToInt(最小魔法伤害基础);
		最大魔法伤害 = Mathf.RoundToInt(最大魔法伤害基础);
		// This guard keeps the rolled maximum at or above the minimum after rounding.
		if (最大物理伤害 < 最小物理伤害) 最大物理伤害 = 最小物理伤害;
		if (最大魔法伤害 < 最小魔法伤害) 最大魔法伤害 = 最小魔法伤害;

		// 移动速度计算（基础速度 = 2 * 品质加成系数，再叠加微弱随机扰动±0.2）。
		const float 基础随机扰动幅度 = 0.2f;
		float 基础速度 = 2f + UnityEngine.Random.Range(-基础随机扰动幅度, 基础随机扰动幅度);
		// Example: a speed roll of 2.1 at coefficient 1.3 gives 2.73, rounded to two decimals.
		移动速度 = Mathf.Round(基础速度 * 品质加成系数 * 100) / 100;

		// 生命值 / 魔法值计算：按品质档位取基础值，生命和魔法各自随机浮动
		float 生命随机幅度, 魔法随机幅度;
		float 生命档位, 魔法档位;
		// The HP and MP tiers use their own thresholds, which are separate from the damage bands
		// above. The jitter widens from ±10 to ±20 as the coefficient rises.
		if (品质加成系数 >= 3.0f)
		{ 生命档位 = 370; 魔法档位 = 370;
			生命随机幅度 = UnityEngine.Random.Range(-20f, 20f);
			魔法随机幅度 = UnityEngine.Random.Range(-20f, 20f); }
		else if (品质加成系数 >= 2.5f)  // 神品
		{ 生命档位 = 320; 魔法档位 = 320;
			生命随机幅度 = UnityEngine.Random.Range(-15f, 15f);
			魔法随机幅度 = UnityEngine.Random.Range(-15f, 15f); }
		else if (品质加成系数 >= 2.0f) // 圣品
		{ 生命档位 = 280; 魔法档位 = 280;
			生命随机幅度 = UnityEngine.Random.Range(-15f, 15f);
			魔法随机幅度 = UnityEngine.Random.Range(-15f, 15f); }
		else if (品质加成系数 >= 1.5f) // 天品
		{ 生命档位 = 240; 魔法档位 = 240;
			生命随机幅度 = UnityEngine.Random.Range(-10f, 10f);
			魔法随机幅度 = UnityEngine.Random.Range(-10f, 10f); }
		else if (品质加成系数 >= 1.2f)   // 真品
		{ 生命档位 = 210; 魔法档位 = 210;
			生命随机幅度 = UnityEngine.Random.Range(-10f, 10f);
			魔法随机幅度 = UnityEngine.Random.Range(-10f, 10f); }
		else if (品质加成系数 >= 1.1f)    // 灵品
		{ 生命档位 = 190; 魔法档位 = 190;
			生命随机幅度 = UnityEngine.Random.Range(-10f, 10f);
			魔法随机幅度 = UnityEngine.Random.Range(-10f, 10f); }
		else   // 凡品
		{ 生命档位 = 300; 魔法档位 = 300;
			生命随机幅度 = UnityEngine.Random.Range(-10f, 10f);
			魔法随机幅度 = UnityEngine.Random.Range(-10f, 10f); }

		生命档位 += 生命随机幅度;
		魔法档位 += 魔法随机幅度;

		switch (当前职业类型)
		{
			case 职业类型.力量型: // 力量型，HP更高
			case 职业类型.敏捷型:
				// Example: a quality-1 strength or agility class rolling exactly 300 gets HP 420
				// and MP 270.
				生命档位 *= 1.4f;
				魔法档位 *= 0.9f;
				break;
			case 职业类型.法师型: // 法师型，MP更高
				生命档位 *= 0.9f;
				魔法档位 *= 1.4f;
				break;
			case 职业类型.综合型:
			default:
				break;
		}

		// hp and maxhp are set together here, so the character is at full health after this
		// method.
		hp = Mathf.RoundToInt(生命档位 * 品质加成系数);
		maxhp = hp;

		mp = Mathf.RoundToInt(魔法档位 * 品质加成系数);
		maxmp = mp;

		// 防御计算
		int 基础防御 = 10;
		// The integer Random.Range excludes its upper bound, so the offset is -2 to 1. Quality 1
		// therefore gives defense 8 to 11.
		int 防御随机 = UnityEngine.Random.Range(-2, 2); // 较小的随机范围
		防御 = Mathf.RoundToInt((基础防御 + 防御随机) * 品质加成系数);
	}

	/// <summary>
	/// 初始化战斗属性（暴击率、闪避率、暴击伤害、冷却缩减），随品质线性增长。
	/// </summary>
	private void 初始化战斗属性(float 品质加成系数, 职业类型 当前职业类型)
	{
		// 基础范围
		float 暴击率基础 = UnityEngine.Random.Range(25f, 30f);   // 25-30 (×0.01)
		float 闪避率基础 = UnityEngine.Random.Range(25f, 30f);   // 25-30
		float 暴伤倍率基础 = UnityEngine.Random.Range(250f, 300f);   // 250-300
		float 攻速倍率基础 = 0f;                                   // 法师型以外默认 0

		// 根据品质控制基础范围
		float 暴击率 = 暴击率基础 * (品质加成系数 / 2.8f);
		float 闪避率数值 = 闪避率基础 * (品质加成系数 / 2.8f);
		float 暴伤倍率 = 暴伤倍率基础 * (品质加成系数 / 2.8f);

		// 根据职业类型调整战斗属性
		switch (当前职业类型)
		{
			case 职业类型.力量型: // 暴击率稍高
				// A strength class rerolls crit from the higher 35–40 range. This overrides the
				// base 25–30 roll rather than adding to it.
				暴击率 = UnityEngine.Random.Range(35f, 40f) * (品质加成系数 / 2.8f);
				break;
			case 职业类型.敏捷型: // 闪避率稍高
				闪避率数值 = UnityEngine.Random.Range(35f, 40f) * (品质加成系数 / 2.8f);
				break;
			case 职业类型.法师型: // 冷却缩减加成
				攻速倍率基础 = UnityEngine.Random.Range(35f, 40f);
				break;
			case 职业类型.综合型:
			default:
				// 综合型属性相对平衡
				break;
		}

		// 计算最终属性
		暴击概率 = Mathf.Round(暴击率 * 100) / 10000;
		this.闪避率 = Mathf.Round(闪避率数值 * 100) / 10000;
		暴击伤害 = Mathf.Round(暴伤倍率 * 100) / 10000;

		// 冷却缩减
		冷却缩减 = Mathf.Round(攻速倍率基础 * (品质加成系数 / 2.8f) * 100) / 10000;
	}

	/// <summary>
	/// 初始化元素掌握属性。
	/// </summary>
	private void 初始化元素掌握属性(float 品质加成系数, 职业类型 当前职业类型)
	{
		// 总掌握基础值 - 统一平衡
		float 基础总掌握 = 700f;

		// 综合型总掌握更高
		if (当前职业类型 == 职业类型.综合型)
		{
			基础总掌握 = 1200f;
		}

		// Example at quality 1: the pool is 700 / 2.8 = 250, or 1200 / 2.8 ≈ 429 for the 综合型
		// group.
		float 品质调整总掌握 = 基础总掌握 * (品质加成系数 / 2.8f);

		// 计算掌握分配
		float 剩余掌握 = 品质调整总掌握;
		// 火焰掌握
		float 火焰比例 = UnityEngine.Random.Range(0.15f, 0.25f);
		火焰掌握 = Mathf.RoundToInt(品质调整总掌握 * 火焰比例);
		剩余掌握 -= 火焰掌握;

		// 冰霜掌握
		float 冰霜比例 = UnityEngine.Random.Range(0.15f, 0.25f);
		冰霜掌握 = Mathf.RoundToInt(品质调整总掌握 * 冰霜比例);
		剩余掌握 -= 冰霜掌握;

		// 雷电掌握
		float 雷电比例 = UnityEngine.Random.Range(0.15f, 0.25f);
		雷电掌握 = Mathf.RoundToInt(品质调整总掌握 * 雷电比例);
		剩余掌握 -= 雷电掌握;

		// 神圣掌握
		float 神圣比例 = UnityEngine.Random.Range(0.1f, 0.2f);
		神圣掌握 = Mathf.RoundToInt(品质调整总掌握 * 神圣比例);
		剩余掌握 -= 神圣掌握;

		// 黑暗掌握 - 剩余点数
		黑暗掌握 = Mathf.RoundToInt(剩余掌握);
		if (黑暗掌握 < 0) 黑暗掌握 = 0;
	}

	/// <summary>
	/// Only player-type characters are capped, and only while a GamePlay instance exists. Every
	/// other character can always level.
	/// </summary>
	public bool 可以升级()
	{
		// 玩家角色：受角色等级上限约束
		if (类型 == 角色类型.玩家)
		{
			if (GamePlay.Instance == null) return true;
			return level < GamePlay.Instance.获取角色等级上限();
		}
		return true;
	}

	/// <summary>
	/// A single level-up discards any surplus exp by resetting it to 0. The cap is recomputed
	/// before the growth step, so the new level's requirement is in place.
	/// </summary>
	public void 升级()
	{
		if (!可以升级()) return;

		level++;
		exp = 0;
		根据等级计算最大经验值();
		单次升级成长数值();
		// The increments must be computed before they are applied. Calling the sync step alone
		// would re-add the previous level's increments.
		单次加成同步属性();

		// 结算饰品升级词条奖励（贤者之石/永恒之戒）
		结算升级饰品词条效果(1);
		幻化效果辅助.尝试触发天才学徒(this, 1);

		刷新被动和装备属性();

		// Achievement errors are swallowed so they cannot stop the tutorial check, UI refresh or
		// save that follow.
		try
		{
			Steam成就管理器.记录佣兵等级变化(this);
		}
		catch { }

		// 新手引导：角色升级后立即检查（仅玩家生效）
		if (类型 == 角色类型.玩家)
		{
			新手引导管理器.Instance?.玩家条件变化时立即检查();
		}

		// 天赋界面打开时立即刷新
		if (层级.Instance != null && 层级.Instance.天赋UI != null &&
			层级.Instance.天赋UI.activeSelf)
		{
			var talentUI = 层级.Instance.天赋UI.GetComponent<天赋UI>();
			if (talentUI != null)
			{
				talentUI.刷新(false);
			}
		}
		// 升级后保存存档
		if (层级.Instance?.存档 != null)
		{
			层级.Instance.存档.保存游戏();
		}
	}

	/// <summary>
	/// 结算累积经验：经验足够时连续升级，可一次跨越多个等级。
	/// </summary>
	public void 结算累积经验()
	{
		if (类型 != 角色类型.玩家) return;

		bool 发生升级 = false;

		int 升级次数 = 0;
		// Surplus exp carries over. Example: at level 1 with exp 250 and a cap of 200, the
		// character reaches level 2 with exp 50. The new cap is about 606, so the loop stops
		// there.
		while (exp >= maxexp && 可以升级())
		{
			level++;
			exp -= maxexp;
			根据等级计算最大经验值();
			单次升级成长数值();
			单次加成同步属性();
			发生升级 = true;
			升级次数++;
		}

		if (发生升级)
		{
			// Accessory effects are settled once per level gained, through the count passed in,
			// after the loop ends.
			结算升级饰品词条效果(升级次数);
			if (升级次数 > 0)
			{
				幻化效果辅助.尝试触发天才学徒(this, 升级次数);
			}
			刷新被动和装备属性();

			try
			{
				Steam成就管理器.记录佣兵等级变化(this);
			}
			catch { }

			// 新手引导：角色升级后立即检查（仅玩家生效）
			if (类型 == 角色类型.玩家)
			{
				新手引导管理器.Instance?.玩家条件变化时立即检查();
			}

			// 天赋界面打开时立即刷新
			if (层级.Instance != null && 层级.Instance.天赋UI != null &&
				层级.Instance.天赋UI.activeSelf)
			{
				var talentUI = 层级.Instance.天赋UI.GetComponent<天赋UI>();
				if (talentUI != null)
				{
					talentUI.刷新(false);
				}
			}
			// 存档
			if (层级.Instance?.存档 != null)
			{
				层级.Instance.存档.保存游戏();
			}
		}
	}

	/// <summary>
	/// 批量升级指定次数（针对当前等级），用于经验转等级道具。
	/// </summary>
	/// <param name="次数">要升级的次数</param>
	public void 批量升级(int 次数)
	{
		if (次数 <= 0) return;

		// The levels are granted directly, so exp is cleared rather than spent. The cap is
		// recomputed once after the loop, for the final level.
		exp = 0;

		int 实际升级 = 0;
		for (int i = 0; i < 次数; i++)
		{
			// The loop stops early at the level cap, and 实际升级 counts only the levels actually
			// gained.
			if (!可以升级()) break;
			level++;
			单次升级成长数值();
			单次加成同步属性();
			实际升级++;
		}

		if (实际升级 > 0)
		{
			根据等级计算最大经验值();
			结算升级饰品词条效果(实际升级);
			if (实际升级 > 0)
			{
				幻化效果辅助.尝试触发天才学徒(this, 实际升级);
			}
			刷新被动和装备属性();

			try
			{
				Steam成就管理器.记录佣兵等级变化(this);
			}
			catch { }

			// 新手引导：角色升级后立即检查（仅玩家生效）
			if (类型 == 角色类型.玩家)
			{
				新手引导管理器.Instance?.玩家条件变化时立即检查();
			}

			// 天赋界面打开时立即刷新
			if (层级.Instance != null && 层级.Instance.天赋UI != null &&
				层级.Instance.天赋UI.activeSelf)
			{
				var talentUI = 层级.Instance.天赋UI.GetComponent<天赋UI>();
				if (talentUI != null)
				{
					talentUI.刷新(false);
				}
			}
			// 存档
			if (层级.Instance?.存档 != null)
			{
				层级.Instance.存档.保存游戏();
			}
		}
	}

	/// <summary>
	/// GM 批量升级：直接抬等级到目标值（绕过满级检查、不消耗经验）。
	/// </summary>
	/// <param name="次数">要升的等级数</param>
	/// <param name="保存存档">是否写档（GM 工具连续操作时统一由调用方在最后保存）</param>
	public void GM批量升级(int 次数, bool 保存存档 = true)
	{
		// This path skips the cap check and the 天才学徒 trigger. Saving can be deferred so a caller
		// running several operations can save once at the end.
		if (次数 <= 0) return;

		exp = 0;
		for (int i = 0; i < 次数; i++)
		{
			level++;
			单次升级成长数值();
			单次加成同步属性();
		}
		根据等级计算最大经验值();
		结算升级饰品词条效果(次数);
		刷新被动和装备属性();

		try
		{
			Steam成就管理器.记录佣兵等级变化(this);
		}
		catch { }

		// 新手引导：角色升级后立即检查（仅玩家生效）
		if (类型 == 角色类型.玩家)
		{
			新手引导管理器.Instance?.玩家条件变化时立即检查();
		}

		if (保存存档)
		{
			if (层级.Instance?.存档 != null)
			{
				层级.Instance.存档.保存游戏();
			}
		}
	}

	/// <summary>
	/// 结算饰品 升级时 词条奖励（贤者之石/永恒之戒）。
	/// 调用方：升级/结算累积经验/批量升级 当角色为玩家时。
	/// </summary>
	private void 结算升级饰品词条效果(int 升级次数)
	{
		if (升级次数 <= 0) return;
		if (类型 != 角色类型.玩家) return;

		// Each level gained runs the Philosopher's Stone and Eternal Ring checks plus the mastery
		// settlement once. This path does nothing for non-player characters.
		for (int i = 0; i < 升级次数; i++)
		{
			var manager = 饰品词条管理器.Instance;
			if (manager != null)
			{
				manager.检查贤者之石(this);
				manager.检查永恒之戒(this);
			}
			幻化效果辅助.结算领悟升级掌握(this);
		}
	}

	// 根据当前等级计算升级所需经验值
	public virtual void 根据等级计算最大经验值()
	{
		// 基础公式: exp_needed = 200 × level^1.6
		float 经验值计算 = 200 * Mathf.Pow((float)level, 1.6f);

		// 根据新的等级区间设置调整倍数
		float 倍数 = 1.0f; // 默认倍数

		if (level >= 8000) // 8000-10000级
			倍数 = 2.5f;
		else if (level >= 7000) // 7000-8000级
			倍数 = 2.25f;
		else if (level >= 6000) // 6000-7000级
			倍数 = 2.0f;
		else if (level >= 5000) // 5000-6000级
			倍数 = 1.75f;
		else if (level >= 4000) // 4000-5000级
			倍数 = 1.5f;
		else if (level >= 3000) // 3000-4000级
			倍数 = 1.25f;
		else if (level >= 2000) // 2000-3000级
			倍数 = 1.0f;

		// 应用倍数
		float 调整后的经验值 = 经验值计算 * 倍数;

		// 将结果转换为long前，先检查是否会溢出
		if (float.IsNaN(调整后的经验值) || float.IsInfinity(调整后的经验值) || 调整后的经验值 > 9e18f)
		{
			maxexp = long.MaxValue;
		}
		else if (调整后的经验值 < 0)
		{
			maxexp = 1;
		}
		else
		{
			maxexp = (long)调整后的经验值;
		}

		// 确保经验值不为负数
		if (exp < 0)
			exp = 0;

		// 确保最大经验值不为0（避免下一次计算出现问题）
		if (maxexp <= 0)
			maxexp = 1;
	}


	/// <summary>
	/// Replays level − 1 increments on top of the current stats. It assumes the base stats were
	/// just rolled, because calling it on an already-levelled character would stack the growth
	/// twice.
	/// </summary>
	public virtual void 根据等级计算属性()
	{
		for (int p = 0; p < level - 1; p++)
		{
			单次升级成长数值();
			单次加成同步属性();

		}

		根据等级计算最大经验值();

		// 复盘等级后刷新被动和装备属性
		刷新被动和装备属性();
	}

	public void 按当前品质重算基础属性并刷新()
	{
		// The old values are captured before the reroll overwrites hp, mp and the max values, so
		// the fill ratios can be restored afterwards.
		int 当前等级 = Mathf.Max(1, level);
		long 当前经验 = Math.Max(0L, exp);
		long 当前最大生命 = Math.Max(0L, maxhp);
		long 当前最大魔法 = Math.Max(0L, maxmp);
		long 当前生命 = hp;
		long 当前魔法 = mp;
		long 当前真实生命上限 = true_maxHP;
		long 当前真实魔法上限 = true_maxMP;
		long 当前真实生命 = true_hp;
		long 当前真实魔法 = true_mp;

		float 品质加成系数 = 获取品质加成系数(品质);
		职业类型 当前职业类型 = 获取职业类型(角色职业);

		初始化新属性系统(品质加成系数, 当前职业类型);
		反弹伤害 = 0;
		吸血 = 0;
		maxhp = hp;
		maxmp = mp;

		if (角色队伍 == 队伍.玩家)
		{
			hp回复 = 1;
			mp回复 = 1;
		}

		同步阵营标签和层级();
		职业匹配核心属性();
		速度记录 = 移动速度;
		技能等级上限 = 计算基础技能等级上限();
		// Level and exp are put back before the replay, so 根据等级计算属性 rebuilds the same level on the
		// new base.
		level = 当前等级;
		exp = 当前经验;
		根据等级计算属性();

		if (当前最大生命 > 0)
		{
			// The old fill ratio carries over to the new max. Example: 50 of 200 HP gives 0.25, so
			// a new max of 400 gives hp 100. A previous max of 0 means full.
			double 当前生命比例 = Math.Clamp((double)当前生命 / Math.Max(1L, 当前最大生命), 0d, 1d);
			hp = Math.Min(Math.Max((long)Math.Round(maxhp * 当前生命比例), 0L), maxhp);
		}
		else
		{
			hp = maxhp;
		}

		if (当前最大魔法 > 0)
		{
			double 当前魔法比例 = Math.Clamp((double)当前魔法 / Math.Max(1L, 当前最大魔法), 0d, 1d);
			mp = Math.Min(Math.Max((long)Math.Round(maxmp * 当前魔法比例), 0L), maxmp);
		}
		else
		{
			mp = maxmp;
		}

		if (当前真实生命上限 > 0)
		{
			double 当前生命比例 = Math.Clamp((double)当前真实生命 / Math.Max(1L, 当前真实生命上限), 0d, 1d);
			true_hp = Math.Min(Math.Max((long)Math.Round(true_maxHP * 当前生命比例), 0L), true_maxHP);
		}
		else
		{
			true_hp = true_maxHP;
		}

		if (当前真实魔法上限 > 0)
		{
			double 当前魔法比例 = Math.Clamp((double)当前真实魔法 / Math.Max(1L, 当前真实魔法上限), 0d, 1d);
			true_mp = Math.Min(Math.Max((long)Math.Round(true_maxMP * 当前魔法比例), 0L), true_maxMP);
		}
		else
		{
			true_mp = true_maxMP;
		}

		刷新技能();
	}


	/// <summary>
	/// 单次升级数值
	/// </summary>
	public void 单次升级成长数值()
	{
		//单次升级属性
		if (成长 < 1)
		{
			// Growth is floored at 1, so the increments never shrink below their base values.
			成长 = 1;
		}

		单_最大物理伤害 = 5;
		单_最大魔法伤害 = 5;
		单_最小物理伤害 = 4;
		单_最小魔法伤害 = 4;
		单_hp = 20;
		// Monsters on early adventure levels (冒险等级 below 5) get a reduced HP base of 5 per level.
		if (角色队伍 == 队伍.怪物 && GamePlay.Instance.冒险等级 < 5)
		{
			单_hp = 5;
		}
		单_mp = 10;

		单_防御 = 0;
		单_移动速度 = 0;
		单_暴击概率 = 0;

		单_暴击伤害 = 0;
		单_闪避率 = 0;

		单_火焰掌握 = 0;
		单_冰霜掌握 = 0;
		单_雷电掌握 = 0;
		单_神圣掌握 = 0;
		单_黑暗掌握 = 0;
		单_毒掌握 = 0;
		单_宠物掌握 = 0;

		//最开始的时候，设定性格和各项属性的关系
		职业匹配核心属性();

		//核心属性
		foreach (var a in 核心属性)
		{

			switch (a)
			{
				case 属性.生命:
					单_hp += 10 * 3;
					break;
				case 属性.魔法:
					单_mp += 10 * 3;
					break;
				case 属性.防御:
					单_防御 += 3;
					break;
				case 属性.闪避:
					单_闪避率 += 0.01f;
					break;
				case 属性.暴击率:
					单_暴击概率 += 0.01f;
					break;
				case 属性.物理攻击:
					单_最大物理伤害 += 5;
					单_最小物理伤害 += 4;
					break;
				case 属性.魔法攻击:
					单_最大魔法伤害 += 5;
					单_最小魔法伤害 += 4;
					break;
				case 属性.暴击伤害:
					单_暴击伤害 += 0.02f;
					break;
				case 属性.宠物掌握:
					单_宠物掌握 += 5;
					break;
				case 属性.火焰掌握:
					单_火焰掌握 += 5;
					break;
				case 属性.冰霜掌握:
					单_冰霜掌握 += 5;
					break;
				case 属性.雷电掌握:
					单_雷电掌握 += 5;
					break;
				case 属性.神圣掌握:
					单_神圣掌握 += 5;
					break;
				case 属性.黑暗掌握:
					单_黑暗掌握 += 5;
					break;
				case 属性.毒掌握:
					单_毒掌握 += 5;
					break;
				default:
					;
					break;

			}
		}


		//特殊属性
		if (this.角色职业 == 职业.战士 || this.角色职业 == 职业.狂战士 || this.角色职业 == 职业.弓箭手 || this.角色职业 == 职业.精灵游侠)
		{
			单_暴击伤害 += 0.02f;
		}

		//单次属性 乘以成长
		单_最大物理伤害 = SafeMulInt(单_最大物理伤害, 成长);
		单_最大魔法伤害 = SafeMulInt(单_最大魔法伤害, 成长);
		单_最小物理伤害 = SafeMulInt(单_最小物理伤害, 成长);
		单_最小魔法伤害 = SafeMulInt(单_最小魔法伤害, 成长);
		单_hp = SafeMulInt(单_hp, 成长);
		单_mp = SafeMulInt(单_mp, 成长);
		单_防御 = SafeMulInt(单_防御, 成长);
		单_移动速度 *= 成长;
		单_暴击概率 *= 成长;
		单_暴击伤害 *= 成长;
		单_闪避率 *= 成长;
		单_火焰掌握 = SafeMulInt(单_火焰掌握, 成长);
		单_冰霜掌握 = SafeMulInt(单_冰霜掌握, 成长);
		单_雷电掌握 = SafeMulInt(单_雷电掌握, 成长);
		单_神圣掌握 = SafeMulInt(单_神圣掌握, 成长);
		单_黑暗掌握 = SafeMulInt(单_黑暗掌握, 成长);
		单_毒掌握 = SafeMulInt(单_毒掌握, 成长);
		单_宠物掌握 = SafeMulInt(单_宠物掌握, 成长);
	}
	/// <summary>
	/// 单次加成同步属性
	/// </summary>
	public void 单次加成同步属性()
	{
		//单次计算&升级修改属性
		最大物理伤害 += 单_最大物理伤害;
		最大魔法伤害 += 单_最大魔法伤害;
		最小物理伤害 += 单_最小物理伤害;
		最小魔法伤害 += 单_最小魔法伤害;
		hp += 单_hp;
		mp += 单_mp;
		防御 += 单_防御;

		//移动速度
		移动速度 += 单_移动速度;
		暴击概率 += 单_暴击概率;
		暴击伤害 += 单_暴击伤害;
		// Dodge only grows while it is below 0.3. The last step can still push it slightly past
		// that value.
		if (闪避率 < 0.3f)
			闪避率 += 单_闪避率;


		//对抗
		火焰掌握 += 单_火焰掌握;
		冰霜掌握 += 单_冰霜掌握;
		雷电掌握 += 单_雷电掌握;
		神圣掌握 += 单_神圣掌握;
		黑暗掌握 += 单_黑暗掌握;
		毒掌握 += 单_毒掌握;
		宠物掌握 += 单_宠物掌握;

		// The max values grow by the same amounts as hp and mp, so the current-to-max gap stays
		// the same after a level-up.
		maxhp += 单_hp;
		maxmp += 单_mp;
	}

	/// <summary>
	/// 职业匹配核心属性
	/// </summary>
	public void 职业匹配核心属性()
	{
		// The list is cleared first so that repeated calls never duplicate entries. Classes with
		// no case here end with an empty list and only the base increments.
		核心属性.Clear();
		switch (角色职业)
		{
			case 职业.战士:
				核心属性.Add(属性.生命);
				break;
			case 职业.狂战士:
				核心属性.Add(属性.生命);
				核心属性.Add(属性.物理攻击);
				break;
			case 职业.骑士:
				核心属性.Add(属性.防御);
				核心属性.Add(属性.物理攻击);
				break;
			//混合
			case 职业.刺客:
				核心属性.Add(属性.闪避);
				break;
			case 职业.暗影猎手:
				核心属性.Add(属性.闪避);
				核心属性.Add(属性.物理攻击);
				核心属性.Add(属性.暴击伤害);
				break;
			case 职业.忍者:
				核心属性.Add(属性.闪避);
				核心属性.Add(属性.物理攻击);
				break;
			case 职业.守墓人:
				核心属性.Add(属性.黑暗掌握);
				break;
			case 职业.死亡骑士:
				核心属性.Add(属性.黑暗掌握);
				核心属性.Add(属性.生命);
				break;
			case 职业.死灵法师:
				核心属性.Add(属性.黑暗掌握);
				核心属性.Add(属性.魔法);
				break;

			//魔法攻击
			case 职业.法师:
				核心属性.Add(属性.魔法攻击);
				break;
			case 职业.冰法师:
				核心属性.Add(属性.魔法攻击);
				核心属性.Add(属性.冰霜掌握);
				break;
			case 职业.雷法师:
				核心属性.Add(属性.魔法攻击);
				核心属性.Add(属性.雷电掌握);
				break;
			//物理攻击			
			case 职业.弓箭手:
				核心属性.Add(属性.物理攻击);
				break;
			case 职业.猎人:
				核心属性.Add(属性.物理攻击);
				核心属性.Add(属性.宠物掌握);
				break;
			case 职业.精灵游侠:
				核心属性.Add(属性.物理攻击);
				核心属性.Add(属性.闪避);
				break;

			//其他
			case 职业.炼金术士:
				核心属性.Add(属性.火焰掌握);
				break;

			case 职业.火焰术士:
				核心属性.Add(属性.火焰掌握);
				核心属性.Add(属性.魔法);
				break;
			case 职业.发明家:
				核心属性.Add(属性.魔法攻击);
				核心属性.Add(属性.宠物掌握);
				break;

			case 职业.牧师:
				核心属性.Add(属性.神圣掌握);
				break;
			case 职业.神眷者:
				核心属性.Add(属性.暴击伤害);
				核心属性.Add(属性.黑暗掌握);
				break;
			case 职业.主教:
				核心属性.Add(属性.神圣掌握);
				核心属性.Add(属性.魔法);
				break;

			//天行者
			case 职业.武僧:
				核心属性.Add(属性.暴击伤害);
				break;
			case 职业.剑宗:
				核心属性.Add(属性.暴击伤害);
				核心属性.Add(属性.物理攻击);
				break;
			case 职业.气宗:
				核心属性.Add(属性.暴击伤害);
				核心属性.Add(属性.魔法攻击);
				break;

		}
	}

	/// <summary>
	/// 计算基础技能等级上限：10 * 品质 + Clamp(转生次数, 0, 2) * 100。
	/// </summary>
	public int 计算基础技能等级上限()
	{
		// Example: quality 3 with 5 rebirths gives 30 + 2 × 100 = 230, because rebirths count at
		// most twice.
		return 10 * 品质 + Mathf.Clamp(转生次数, 0, 2) * 100;
	}
}
