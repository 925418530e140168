/*
 * Resolves combat-time talent effects that need a live hit, a roll, a cooldown or a timed buff,
 * rather than a flat bonus. Most entry points read a talent's point count for a character from
 * 天赋管理器.Instance and return 0 or exit early when the manager, the character or the relevant scene
 * layer is missing. The timed effects (元素脉冲, 战旗, 天启, 兽王嘶吼) keep per-character expiry and point
 * records in static dictionaries keyed by character. A trigger method writes these records and the
 * matching 获取…加成 method reads them later against Time.time. The pet-cap methods chain together:
 * the deployed-character base feeds 计算宠物总上限, which is capped by 宠物硬上限.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// 功能模块(P0+P1)天赋效果集中入口。
/// 战斗判定型效果走此类；静态加成(加法类)继续由 天赋管理器.计算技能天赋加成 输出。
/// </summary>
public static partial class TalentEffectHelper
{
    #region P0-1 命中元素脉冲

    /// <summary>
    /// 任意伤害命中敌人后调用，转 4节点A「元素脉冲」范围伤害。
    /// 带内部冷却，避免相邻子弹刷屏。
    /// </summary>
    public static void 尝试触发元素脉冲(character 释放者, character 命中目标, int 造成伤害, SkillBase 触发技能 = null)
    {
        // Works for any damage source; the hit amount 造成伤害 is not used, because the pulse's damage
        // comes from the caster's best attack stat.
        if (天赋管理器.Instance == null || 释放者 == null || 命中目标 == null)
        {
            return;
        }

        int 点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_30_common_elemental_pulse");
        if (点数 <= 0)
        {
            return;
        }

        // 触发概率: 15% + 1%/节点
        float 触发概率 = 0.15f + 0.01f * 点数;

        // 范围半径: 2.0 + 0.2/节点
        float 半径 = 2.0f + 0.2f * 点数;

        // CD: 3.5s - 0.1s/节点
        float 冷却 = 3.5f - 0.1f * 点数;

        // 检查 CD
        if (_元素脉冲冷却.TryGetValue(释放者, out float 到期) && 到期 > Time.time)
        {
            return;
        }

        // 概率判定失败则不触发
        if (UnityEngine.Random.value > 触发概率)
        {
            return;
        }

        // Stamped before the visuals and the enemy-layer check, so a successful roll uses up the
        // cooldown even when no enemies can be reached.
        _元素脉冲冷却[释放者] = Time.time + 冷却;

        // A configured float bonus takes priority; when it is zero or negative the multiplier
        // falls back to 4% per point, e.g. 5 points gives 0.2, so a caster with max physical 1000
        // and max magic 800 deals a base of 200.
        float 脉冲倍率 = 天赋管理器.Instance.获取天赋浮点加成(释放者, "node_30_common_elemental_pulse");
        if (脉冲倍率 <= 0f)
        {
            脉冲倍率 = 点数 * 0.04f;
        }

        // 范围伤害 = max(最大物理伤害, 最大魔法伤害) * 脉冲倍率
        int 范围伤害 = 安全四舍五入到正整型((double)System.Math.Max(释放者.true_最大物理伤害, 释放者.true_最大魔法伤害) * 脉冲倍率, 1);

        创建元素脉冲特效(命中目标.transform.position, 半径);

        if (层级.Instance == null || 层级.Instance.敌人层 == null)
        {
            return;
        }

        Vector3 中心 = 命中目标.transform.position;
        float 半径平方 = 半径 * 半径;

        // Every living enemy in the radius is hit, including the original target, because the
        // centre is the target's own position.
        foreach (Transform 怪物 in 层级.Instance.敌人层)
        {
            character 怪 = 怪物.GetComponent<character>();
            if (怪 == null || 怪.状态 == 角色状态.死亡 || 怪.true_hp <= 0)
            {
                continue;
            }

            // Compares squared distances to avoid a square root; the offset includes z, so this is
            // a 3D sphere test.
            if ((怪物.position - 中心).sqrMagnitude > 半径平方)
            {
                continue;
            }

            // 走 calculateDamage 让护甲/暴击兼容
            int 实际伤害 = character.计算防御后伤害(
            怪, 范围伤害, 释放者,
            150f,
            -1f,
            true,
            false);

            if (实际伤害 <= 0)
            {
                continue;
            }

            // When no triggering skill is passed, the damage is credited to the caster's basic
            // attack.
            结算天赋直接伤害(
            释放者, 怪, 实际伤害,
            "元素脉冲",
            触发技能 ?? 释放者.普攻);
        }
    }

    /// <summary>
    /// 创建临时视觉对象，统一挂到子弹层/玩家层，避免渲染到UI层导致黑块。
    /// </summary>
    private static GameObject 创建临时视觉对象(string 名称, Vector3 位置, float 自动销毁秒数)
    {
        // Returns an empty GameObject with a timed-destroy component; callers add their own
        // renderers to it.
        GameObject 对象 = new GameObject(名称);
        对象.transform.position = 位置;
        对象.transform.localScale = Vector3.one;

        // Parent preference is the bullet layer, then the GamePlay object; with neither, the
        // object stays at the scene root.
        Transform 挂载父节点 = null;
        if (层级.Instance != null && 层级.Instance.子弹层 != null)
        {
            挂载父节点 = 层级.Instance.子弹层;
        }
        else if (GamePlay.Instance != null)
        {
            挂载父节点 = GamePlay.Instance.transform;
        }

        if (挂载父节点 != null)
        {
            // SetParent with worldPositionStays keeps the world position but rescales the local
            // scale to preserve world size, so the scale is reset to one afterwards so the object
            // inherits the parent's scale.
            对象.transform.SetParent(挂载父节点, true);
            对象.transform.localScale = Vector3.one;
        }

        限时销毁 销毁器 = 对象.AddComponent<限时销毁>();
        销毁器.启用自动销毁 = true;
        销毁器.优先回收对象池 = false;
        // The lifetime is clamped to 0.2–6 s, e.g. the ring's 0.8 stays 0.8 and a request of 10
        // becomes 6.
        销毁器.销毁时间 = Mathf.Clamp(自动销毁秒数, 0.2f, 6f);
        return 对象;
    }

    /// <summary>简易 LineRenderer 视觉：圆环缩放 + 淡出（运行期一次性 GameObject）。</summary>
    private static void 创建元素脉冲特效(Vector3 位置, float 最终半径)
    {
        // The coroutine is hosted on GamePlay.Instance, so without it no ring is drawn at all.
        if (GamePlay.Instance == null)
        {
            return;
        }

        // One material is created lazily and shared by every ring through sharedMaterial; if the
        // sprite shader cannot be found, the UI default shader is used instead.
        if (_元素脉冲缓存材质 == null)
        {
            Shader shader = Shader.Find("Sprites/Default");
            _元素脉冲缓存材质 = shader != null ? new Material(shader) : new Material(Shader.Find("UI/Default"));
        }

        GamePlay.Instance.StartCoroutine(元素脉冲圆环协程(位置, 最终半径));
    }

    /// <summary>
    /// Animates a 16-point closed LineRenderer circle for 0.3 s, then destroys it; the
    /// timed-destroy component set to 0.8 s acts as a backstop if the loop is cut short.
    /// </summary>
    private static IEnumerator 元素脉冲圆环协程(Vector3 位置, float 最终半径)
    {
        GameObject 圆环对象 = 创建临时视觉对象("元素脉冲_圆环", 位置, 0.8f);
        if (圆环对象 == null)
        {
            yield break;
        }

        LineRenderer LR = 圆环对象.AddComponent<LineRenderer>();
        if (LR == null)
        {
            yield break;
        }

        LR.useWorldSpace = true;
        LR.loop = true;
        LR.sortingLayerName = "Default";
        LR.sortingOrder = -1;
        LR.sharedMaterial = _元素脉冲缓存材质;
        LR.positionCount = 16;

        Vector3[] 顶点 = new Vector3[16];
        float 持续时间 = 0.3f;
        float 已过时间 = 0f;

        while (已过时间 < 持续时间)
        {
            // The object can already be gone if the timed destroyer or a scene change removed it,
            // so each frame re-checks before touching the renderer.
            if (圆环对象 == null || LR == null)
            {
                yield break;
            }

            已过时间 += Time.deltaTime;
            float 进度 = Mathf.Clamp01(已过时间 / 持续时间);
            float 当前半径 = Mathf.Lerp(0.05f, 0.15f, 进度);
            // Alpha fades with the square of progress, so the fade is slow at first: at half time
            // alpha is still 0.75.
            float 透明度 = Mathf.Lerp(1f, 0f, 进度 * 进度);
            float 宽度 = Mathf.Lerp(0.05f, 0.01f, 进度);

            LR.startColor = new Color(0.4f, 0.85f, 1f, 透明度);
            LR.endColor = new Color(0.6f, 0.9f, 1f, 透明度);
            LR.startWidth = 宽度;
            LR.endWidth = 宽度;

            // Each vertex sits at angle i·2π/16 on the XY plane around the fixed centre, with z
            // left at the centre's value.
            for (int i = 0; i < 16; i++)
            {
                float 角度 = i * 2f * Mathf.PI / 16f;
                顶点[i] = 位置 + new Vector3(Mathf.Cos(角度) * 当前半径, Mathf.Sin(角度) * 当前半径, 0f);
            }

            LR.SetPositions(顶点);
            yield return null;
        }

        if (圆环对象 != null)
        {
            GameObject.Destroy(圆环对象);
        }
    }

    #endregion

    #region P0-2 守护姿态（骑士）

    /// <summary>
    /// 受击减伤查询入口：仅对友方被攻击者生效，返回同队骑士守护姿态提供的减伤。
    /// </summary>
    public static float 获取守护姿态减伤(character 攻击者, character 被攻击者)
    {
        // Only the defender's team matters; the attacker is checked for null but its team and
        // class are not used.
        if (天赋管理器.Instance == null || 攻击者 == null || 被攻击者 == null)
        {
            return 0f;
        }

        // 仅作用于友方角色
        if (被攻击者.角色队伍 != character.队伍.玩家)
        {
            return 0f;
        }

        // 队友骑士 守卫者/铁壁 减伤
        float 队友减伤 = 获取队友骑士守护姿态减伤(被攻击者);
        if (队友减伤 > 0f)
        {
            return 队友减伤;
        }

        return 0f;
    }

    /// <summary>「跳斩」释放后给存活队友（不含自身）加护盾（骑士 天赋38「圣辉」）。</summary>
    public static void 尝试触发跳斩圣辉(character 释放者)
    {
        // Uses the caster's point count, but every shield amount is computed from each teammate's
        // own max HP.
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return;
        }

        if (层级.Instance == null || 层级.Instance.玩家层 == null)
        {
            return;
        }

        int 点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_38_knt_holy_guard");
        if (点数 <= 0)
        {
            return;
        }

        float 护盾比 = 点数 * 0.02f; // 2%/节点
        foreach (Transform 角色对象 in 层级.Instance.玩家层)
        {
            character 队友 = 角色对象.GetComponent<character>();
            // The caster is skipped, so only other living players gain the shield.
            if (队友 == null || 队友 == 释放者 || 队友.状态 == 角色状态.死亡)
            {
                continue;
            }

            // Example: a teammate with 1000 max HP and 5 points gains 100 shield, with the total
            // held to 1500; if the existing shield is already above the cap, the Min lowers it to
            // the cap.
            long 护盾 = System.Math.Max(0L, (long)System.Math.Round(队友.true_maxHP * 护盾比));
            long 护盾上限 = System.Math.Max(0L, (long)System.Math.Round(队友.true_maxHP * 1.5f));
            队友.true_护盾 = character.Clamp护盾(System.Math.Min(护盾上限, 队友.true_护盾 + 护盾));
        }
    }

    #endregion

    #region P0-3 战旗/穿透训练/弹射研究

    /// <summary>
    /// 骑士「战旗(天赋42)」：给全体存活队友 +3%/节点 伤害、+2%/节点 移速，持续3秒。
    /// </summary>
    public static void 尝试触发战旗(character 释放者)
    {
        // Stores a 3 s expiry and the caster's point count on every living player, caster
        // included; the matching getters read these records.
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return;
        }

        if (层级.Instance == null || 层级.Instance.玩家层 == null)
        {
            return;
        }

        int 点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_42_knt_banner");
        if (点数 <= 0)
        {
            return;
        }

        foreach (Transform 角色对象 in 层级.Instance.玩家层)
        {
            character 队友 = 角色对象.GetComponent<character>();
            if (队友 == null || 队友.状态 == 角色状态.死亡)
            {
                continue;
            }

            // A repeat cast refreshes the expiry and overwrites the stored points with the latest
            // caster's, even if an earlier caster had more; expired entries are never removed,
            // only ignored by the getters.
            _战旗到期[队友] = Time.time + 3f;
            _战旗点数缓存[队友] = 点数;
        }
    }

    /// <summary>战旗 buff 对队友伤害加成（公开）。</summary>
    public static float 获取战旗伤害加成(character 角色)
    {
        if (角色 == null)
        {
            return 0f;
        }

        // An expiry exactly equal to Time.time still counts as active, because only strictly
        // earlier times are rejected.
        if (!_战旗到期.TryGetValue(角色, out float 到期) || 到期 < Time.time)
        {
            return 0f;
        }

        if (!_战旗点数缓存.TryGetValue(角色, out int 点数))
        {
            return 0f;
        }

        // Example: 4 points gives 0.12 extra damage while active.
        return 点数 * 0.03f; // 3%/节点
    }

    /// <summary>战旗 buff 对队友移速加成。</summary>
    public static float 获取战旗移速加成(character 角色)
    {
        if (角色 == null)
        {
            return 0f;
        }

        if (!_战旗到期.TryGetValue(角色, out float 到期) || 到期 < Time.time)
        {
            return 0f;
        }

        if (!_战旗点数缓存.TryGetValue(角色, out int 点数))
        {
            return 0f;
        }

        // Example: 4 points gives 0.08 extra move speed.
        return 点数 * 0.02f; // 2%/节点
    }

    /// <summary>攻击节点加成：「穿透训练」+1 穿透 / 每 3 节点（点数/3 取整）。</summary>
    public static int 获取穿透训练加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return 0;
        }

        int 点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_33_common_pierce_train");
        // Integer division: 2 points gives 0, 3–5 give 1, 6 give 2.
        return 点数 / 3;
    }

    /// <summary>「弹射研究」弹射伤害比例 = 0.2 + 0.15/每额外节点，钳位 0.05~1.0。</summary>
    public static float 获取弹射研究伤害比例(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return 0f;
        }

        int 点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_34_common_bounce_research");
        if (点数 <= 0)
        {
            return 0f;
        }

        // 1 point gives 0.20, 2 give 0.35, 6 give 0.95, and 7 or more are clamped to 1.0; the 0.05
        // floor is never reached because this line needs at least 1 point.
        return Mathf.Clamp(0.20f + (点数 - 1) * 0.15f, 0.05f, 1.00f);
    }

    #endregion

    #region 弓箭手通用关键节点

    /// <summary>爆破箭(天赋39)额外范围比例 = 0.06/节点。</summary>
    public static float 获取爆破箭范围加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return 0f;
        }

        return 天赋管理器.Instance.获取天赋点数(释放者, "node_39_arch_explosive_arrow") * 0.06f;
    }

    /// <summary>穿透箭(天赋36)+1 穿透 / 每 2 节点。</summary>
    public static int 获取穿透箭穿透加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return 0;
        }

        // Example: 5 points give 2 extra pierce.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_36_arch_death_barrage") / 2;
    }

    #endregion

    #region 牧师通用

    /// <summary>群体治愈额外治疗比例（当前恒为 0）。</summary>
    public static float 获取群体治愈治疗加成(character 释放者)
    {
        return 0f;
    }

    /// <summary>群体治愈回蓝比（当前恒为 0）。</summary>
    public static float 获取群体治愈回蓝比(character 释放者)
    {
        return 0f;
    }

    /// <summary>神恩(天赋43)每次治疗回蓝 = 自身最大魔法 * 5% * 节点。</summary>
    public static void 应用神恩返蓝(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return;
        }

        int 点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_43_bsp_holy_fire");
        if (点数 <= 0)
        {
            return;
        }

        // Example: max MP 200 and 2 points restore 20 mana, never raising current MP above max MP.
        int 回蓝 = Mathf.RoundToInt(释放者.true_maxMP * 0.05f * 点数);
        释放者.true_mp = System.Math.Min(释放者.true_maxMP, 释放者.true_mp + 回蓝);
    }

    /// <summary>信仰壁垒(天赋43): 持续 = 2.0 + 0.5/节点。</summary>
    public static float 获取信仰壁垒持续(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return 0f;
        }

        int 点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_43_bsp_holy_fire");
        if (点数 <= 0)
        {
            return 0f;
        }

        // Example: 3 points give 3.5 s.
        return 2.0f + 0.5f * 点数;
    }

    #endregion

    #region 战士通用 / 死亡骑士

    /// <summary>终焉之怒(天赋40)范围加成 = 0.1/节点。</summary>
    public static float 获取终焉之怒范围加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return 0f;
        }

        return 天赋管理器.Instance.获取天赋点数(释放者, "node_40_dk_death_grip") * 0.1f;
    }

    /// <summary>重剑劈砍明细(天赋36): 持续 +0.5s/节点, 吸血 +4%/节点。</summary>
    public static float 获取重剑劈砍时长加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return 0f;
        }

        return 天赋管理器.Instance.获取天赋点数(释放者, "node_36_dk_plague_strike") * 0.5f;
    }

    public static float 获取重剑劈砍吸收加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return 0f;
        }

        return 天赋管理器.Instance.获取天赋点数(释放者, "node_36_dk_plague_strike") * 0.04f;
    }

    #endregion

    #region 精灵 / 游侠（藤蔓束缚 / 月神祝福）

    /// <summary>
    /// 藤蔓束缚(天赋41 精灵)：技能命中时给目标施加冻结 buff，强度 = 0.4 * 节点。
    /// </summary>
    public static void 尝试应用藤蔓束缚(character 释放者, character 目标, SkillBase 来源技能 = null, string 来源技能名 = null)
    {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null)
        {
            return;
        }

        // The strength grows 0.4 per point, e.g. 3 points give 1.2.
        int 点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_41_elf_agility");
        if (点数 <= 0)
        {
            return;
        }

        // 「锁定强度」随节点提升: 每点 0.4
        float 锁定强度 = 0.4f * 点数;

        // The strength is passed in the same argument slot that 应用文档Debuff uses for duration; an
        // explicit source name wins, otherwise the source skill's 技能名 is used, otherwise null.
        if (层级.Instance != null && 层级.Instance.buff层 != null && 层级.Instance.buff层.冻结 != null)
        {
            创建并激活Buff(
            层级.Instance.buff层.冻结,
            释放者, 目标,
            锁定强度,
            来源技能, string.IsNullOrEmpty(来源技能名) ? (来源技能 != null ? 来源技能.技能名 : null) : 来源技能名);
        }
    }

    /// <summary>
    /// 复苏之叶：空实现。
    /// </summary>
    public static void 尝试应用复苏之叶(character 释放者)
    {
    }

    /// <summary>
    /// 精灵「月神祝福」: 额外伤害 = 当前魔法值 * 天赋浮点加成，至少为 1。
    /// </summary>
    public static long 获取月神祝福额外伤害(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return 0L;
        }

        float 比例 = 天赋管理器.Instance.获取天赋浮点加成(释放者, "node_44_elf_keystone_moonlight");
        if (比例 <= 0f)
        {
            return 0L;
        }

        // Negative mana is treated as zero, and zero mana gives no bonus.
        long 当前法力 = System.Math.Max(0L, 释放者.true_mp);
        if (当前法力 <= 0L)
        {
            return 0L;
        }

        double 额外 = 当前法力 * 比例;
        // Example: 300 mana at ratio 0.05 gives 15; any positive product that rounds below 1 still
        // yields 1.
        return System.Math.Max(1L, character.安全四舍五入到Long(额外));
    }

    #endregion

    #region 天启

    /// <summary>「天启」状态机：CD 20s，触发后 10s 内全队 +20%/节点 伤害。</summary>
    public static void 尝试触发天启(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return;
        }

        // Each caster has its own 20 s cooldown in _天启CD; the buff itself goes on every living
        // player, caster included.
        int 点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_44_god_apocalypse");
        if (点数 <= 0)
        {
            return;
        }

        if (_天启CD.TryGetValue(释放者, out float cd) && cd > Time.time)
        {
            return;
        }

        // The cooldown is stamped before the player-layer check, so a cast with no reachable
        // players still starts the 20 s wait.
        _天启CD[释放者] = Time.time + 20f;

        if (层级.Instance == null || 层级.Instance.玩家层 == null)
        {
            return;
        }

        foreach (Transform 角色对象 in 层级.Instance.玩家层)
        {
            character 队友 = 角色对象.GetComponent<character>();
            if (队友 == null || 队友.状态 == 角色状态.死亡)
            {
                continue;
            }

            _天启buff到期[队友] = Time.time + 10f;
            // A later cast from any caster replaces the stored points, and there is no cap, e.g. 4
            // points give +0.8 damage.
            _天启buff点数[队友] = 点数;
        }
    }

    /// <summary>天启 buff 增伤。</summary>
    public static float 获取天启伤害加成(character 角色)
    {
        if (角色 == null)
        {
            return 0f;
        }

        if (!_天启buff到期.TryGetValue(角色, out float 到期) || 到期 < Time.time)
        {
            return 0f;
        }

        if (!_天启buff点数.TryGetValue(角色, out int 点数))
        {
            return 0f;
        }

        return 点数 * 0.20f; // 20%/节点
    }

    #endregion

    #region 死亡骑士 · 坠亡天灾（Gravekeeper）

    /// <summary>坠亡头骨穿透加成 = +1 / 每 3 节点。</summary>
    public static int 获取头骨穿透加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return 0;
        }

        // Integer division, e.g. 7 points give 2 extra pierce.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_41_gk_plague_land") / 3;
    }

    /// <summary>坠亡头骨伤害 Bonus = 4%/节点。</summary>
    public static float 获取头骨伤害加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return 0f;
        }

        // Example: 5 points give 0.20.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_41_gk_plague_land") * 0.04f;
    }

    /// <summary>
    /// 骷髅傀儡数量加成（文档整数加成）。
    /// </summary>
    public static int 获取骷髅傀儡数量加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return 0;
        }

        return 获取文档整数加成(释放者, "node_36_gk_skeleton", 5);
    }

    /// <summary>骷髅傀儡持续加成 = 0.3s/节点。</summary>
    public static float 获取骷髅傀儡持续加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return 0f;
        }

        return 天赋管理器.Instance.获取天赋点数(释放者, "node_36_gk_skeleton") * 0.3f;
    }

    /// <summary>灵魂护盾：空实现。</summary>
    public static void 尝试应用灵魂护盾(character 释放者)
    {
    }

    /// <summary>亡者庇护：空实现。</summary>
    public static void 尝试触发亡者庇护(character 释放者)
    {
    }

    #endregion

    #region 死亡骑士 · 掠夺生机（召唤物加成 / 召唤物生命削减）

    /// <summary>
    /// 掠夺生机：已学时每个存活召唤物提供 +10% 伤害。
    /// </summary>
    public static float 获取掠夺生机伤害加成(character 角色)
    {
        // Resolves a summon to its master, so a summon asking for its own bonus gets its master's
        // talent and summon count.
        character 角色实例 = 获取天赋来源角色(角色);
        if (角色实例 == null || 天赋管理器.Instance == null)
        {
            return 0f;
        }

        bool 已学 = 天赋管理器.Instance.获取天赋点数(角色实例, "node_44_necro_keystone_lamp") > 0;
        if (!已学)
        {
            return 0f;
        }

        // Example: the talent learned with 3 living summons gives 0.3; the point count beyond 1
        // does not scale this.
        return 获取角色当前召唤物数量(角色实例) * 0.1f;
    }

    /// <summary>
    /// 当前场上召唤物计数（主人或宠物主人为 角色）。
    /// </summary>
    public static int 获取角色当前召唤物数量(character 角色)
    {
        // Only children of the pet layer that have a Monster component and are not dead are
        // counted; a match on either 主人 or 宠物主人 is enough.
        if (角色 == null || 层级.Instance == null || 层级.Instance.宠物层 == null)
        {
            return 0;
        }

        int 计数 = 0;
        Transform 容器 = 层级.Instance.宠物层;
        for (int i = 0; i < 容器.childCount; i++)
        {
            Transform 子 = 容器.GetChild(i);
            if (子 == null)
            {
                continue;
            }

            Monster 召唤物 = 子.GetComponent<Monster>();
            if (召唤物 == null || 召唤物.状态 == 角色状态.死亡)
            {
                continue;
            }

            if (召唤物.主人 == 角色 || 召唤物.宠物主人 == 角色)
            {
                计数++;
            }
        }

        return 计数;
    }

    /// <summary>
    /// 掠夺生机：已学时把召唤物的最大生命与当前生命设为原最大生命的 70%。
    /// </summary>
    public static void 应用掠夺生机召唤物生命削减(Monster 宠物, character 主人)
    {
        if (宠物 == null || 主人 == null || 天赋管理器.Instance == null)
        {
            return;
        }

        // Any point in the talent turns this on; the number of points does not change the 70%.
        bool 已学 = 天赋管理器.Instance.获取天赋点数(主人, "node_44_necro_keystone_lamp") > 0;
        if (!已学)
        {
            return;
        }

        // Based on the current max HP, so each call shrinks it again: 1000 becomes 700, then a
        // second call makes it 490. The result is at least 1, and both current values are reset to
        // full.
        long 削减后的 = System.Math.Max(1L, character.安全四舍五入到Long(宠物.true_maxHP * 0.70));
        宠物.true_maxHP = 削减后的;
        宠物.maxhp = 削减后的;
        宠物.true_hp = 削减后的;
        宠物.hp = 削减后的;
    }

    #endregion

    #region 精灵 · 月刃之灵(爆护盾)

    /// <summary>精灵「月刃之灵」6% 护盾 / 节点，上限为最大生命的 150%。</summary>
    public static void 尝试应用月刃护盾(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return;
        }

        int 点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_36_elf_barrier");
        if (点数 <= 0)
        {
            return;
        }

        // Example: 1000 max HP and 3 points add 180 shield, with the total held to 1500; a shield
        // already above that is lowered to it.
        long 护盾 = System.Math.Max(0L, (long)System.Math.Round(释放者.true_maxHP * 0.06f * 点数));
        long 护盾上限 = System.Math.Max(0L, (long)System.Math.Round(释放者.true_maxHP * 1.5f));
        释放者.true_护盾 = character.Clamp护盾(System.Math.Min(护盾上限, 释放者.true_护盾 + 护盾));
    }

    #endregion

    #region 猎人通用 · 欺凌(标记增伤)/猎捕本能(陷阱减速)/召回(宠物回复)

    /// <summary>猎人「欺凌」(天赋36) 物理增伤 = 8%/节点。</summary>
    public static float 获取恶霸加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return 0f;
        }

        return 天赋管理器.Instance.获取天赋点数(释放者, "node_36_hnt_bully") * 0.08f;
    }

    /// <summary>猎人「野性重生」(天赋42) 宠物回复加成 = 4%/节点。</summary>
    public static float 获取召回加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return 0f;
        }

        return 天赋管理器.Instance.获取天赋点数(释放者, "node_42_hnt_beast_blood") * 0.04f;
    }

    /// <summary>「猎捕本能」(天赋37) 陷阱减速（文档百分比加成，默认 0.3）。</summary>
    public static float 获取猎捕本能减速(character 释放者)
    {
        return 获取文档百分比加成(释放者, "node_37_hnt_trap_mastery", 0.30f);
    }

    /// <summary>「兽牙」(天赋42) 物理增伤 = 8%/节点。</summary>
    public static float 获取兽牙加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return 0f;
        }

        return 天赋管理器.Instance.获取天赋点数(释放者, "node_42_hnt_fangs") * 0.08f;
    }

    /// <summary>
    /// 「兽王嘶吼」大招(猎人): 全体存活队友 10 秒增伤(点数*10%，最多 100%)，CD 10s。
    /// </summary>
    public static void 触发兽王嘶吼(character 主人)
    {
        if (天赋管理器.Instance == null || 主人 == null)
        {
            return;
        }

        // The cooldown is per master, in _兽王冷却到期, and is stamped before the player-layer check, so
        // a cast with no layer still spends it.
        int 点数 = 天赋管理器.Instance.获取天赋点数(主人, "node_44_hnt_beastmaster");
        if (点数 <= 0)
        {
            return;
        }

        // CD 检查
        if (_兽王冷却到期.TryGetValue(主人, out float 到期) && 到期 > Time.time)
        {
            return;
        }

        _兽王冷却到期[主人] = Time.time + 10f;

        // 点数加成 = 点数 * 10%，最大 100%
        float 加成 = Mathf.Clamp01(点数 * 0.10f);
        float 持续 = 10f;

        Transform 队伍容器 = 层级.Instance != null ? 层级.Instance.玩家层 : null;
        if (队伍容器 == null)
        {
            return;
        }

        float 到期时间 = Time.time + 持续;
        foreach (Transform 角色对象 in 队伍容器.transform)
        {
            character 队友 = 角色对象.GetComponent<character>();
            // Targets are filtered by being active in the hierarchy and having positive HP, not by
            // the 状态 field used elsewhere.
            if (队友 == null || !队友.gameObject.activeInHierarchy || 队友.true_hp <= 0)
            {
                continue;
            }

            // While an older buff is active, the expiry and the strength are merged separately: a
            // weak cast at 0.2 on top of a live 0.5 keeps 0.5 but takes the later expiry.
            if (_兽王嘶吼到期.TryGetValue(队友, out float 历史到期) && 历史到期 > Time.time)
            {
                // 如果已有未到期的嘶吼加成，比较更强的
                _兽王嘶吼到期[队友] = Mathf.Max(历史到期, 到期时间);
                if (_兽王嘶吼加成.TryGetValue(队友, out float 历史加成))
                {
                    _兽王嘶吼加成[队友] = Mathf.Max(历史加成, 加成);
                }
                else
                {
                    _兽王嘶吼加成[队友] = 加成;
                }
            }
            else
            {
                _兽王嘶吼到期[队友] = 到期时间;
                _兽王嘶吼加成[队友] = 加成;
            }
        }
    }

    /// <summary>兽王嘶吼 buff 对角色的伤害增伤；过期时清除记录。</summary>
    public static float 获取兽王嘶吼伤害加成(character 角色)
    {
        if (角色 == null)
        {
            return 0f;
        }

        // Expired or missing records are removed here on read, which is the only place these two
        // dictionaries shrink.
        if (!_兽王嘶吼到期.TryGetValue(角色, out float 到期) || 到期 < Time.time)
        {
            _兽王嘶吼到期.Remove(角色);
            _兽王嘶吼加成.Remove(角色);
            return 0f;
        }

        if (!_兽王嘶吼加成.TryGetValue(角色, out float 加成))
        {
            return 0f;
        }

        return Mathf.Max(0f, 加成);
    }

    /// <summary>
    /// 「兽群」天赋: 召唤物增伤，等同 获取兽群暴击伤害加成。
    /// </summary>
    public static float 获取兽群加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return 0f;
        }

        return 获取兽群暴击伤害加成(释放者);
    }

    /// <summary>「兽群」召唤物伤害 Bonus = 10%/节点。</summary>
    public static float 获取兽群暴击伤害加成(character 主人)
    {
        if (天赋管理器.Instance == null || 主人 == null)
        {
            return 0f;
        }

        // Example: 3 points give 0.30.
        return 天赋管理器.Instance.获取天赋点数(主人, "node_43_hnt_pack") * 0.10f;
    }

    /// <summary>兽群个人宠物上限加成（恒为 0）。</summary>
    public static int 获取兽群宠物上限加成(character 猎人)
    {
        return 0;
    }

    /// <summary>
    /// 统一的出战角色宠物底盘计算：
    /// 取 出战角色数 * 4 与家园基础上限中的较大值。
    /// </summary>
    public static int 计算出战角色宠物基础上限()
    {
        // Returns the larger of four slots per active deployed character and the home base, e.g. 3
        // active characters give 12 against a home base of 14, so the result is 14.
        int 家园基础上限 = 计算家园宠物基础上限();

        if (层级.Instance == null || 层级.Instance.玩家层 == null)
        {
            return 家园基础上限;
        }

        int 出战角色数 = 0;
        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            character 角色 = 层级.Instance.玩家层.GetChild(i).GetComponent<character>();
            if (角色 != null && 角色.gameObject.activeInHierarchy)
            {
                出战角色数++;
            }
        }

        return Mathf.Max(Mathf.Max(0, 出战角色数 * 4), 家园基础上限);
    }

    /// <summary>
    /// 家园建筑宠物上限：
    /// 基础 10，加上所有已修建的类型2 + 增益属性=宠物数量建筑的当前值；
    /// 家园管理器不可用时与 GamePlay.资源.宠物数量 做 Max 回退。
    /// </summary>
    private static int 计算家园宠物基础上限()
    {
        // Starts at 10 and adds each built 增益 building whose 增益属性 is 宠物数量, with each building
        // adding at least 0, e.g. buildings worth 2 and 3 give 15.
        int 基础值 = 10;

        家园系统.家园管理器 家园=家园系统.家园管理器.Instance;
        if (家园 != null)
        {
            System.Collections.Generic.List<家园系统.建筑槽> 全部建筑 = 家园.获取所有建筑槽();
            if (全部建筑 != null)
            {
                for (int i = 0; i < 全部建筑.Count; i++)
                {
                    家园系统.建筑槽 槽 = 全部建筑[i];
                    if (槽 == null || 槽.当前状态 != 家园系统.建筑状态枚举.已修建)
                    {
                        continue;
                    }

                    家园系统.建筑配置 配置=槽.获取配置();
                    if (配置 == null)
                    {
                        continue;
                    }

                    if (配置.类型 != 家园系统.建筑类型枚举.增益)
                    {
                        continue;
                    }

                    if (配置.增益属性 != 家园系统.增益属性枚举.宠物数量)
                    {
                        continue;
                    }

                    基础值 += Mathf.Max(0, 槽.获取增益整数());
                }
                // When the manager and its slot list exist, the result is returned here and the
                // resource value below is never consulted.
                return 基础值;
            }
        }

        // Reached only when the home manager or its slot list is missing; the stored resource
        // count can then raise the value above 10 but not lower it.
        if (GamePlay.Instance != null && GamePlay.Instance.资源 != null)
        {
            基础值 = Mathf.Max(基础值, GamePlay.Instance.资源.宠物数量);
        }

        return Mathf.Max(0, 基础值);
    }

    /// <summary>
    /// 宠物上限统一计算：以出战角色宠物基础上限为底，交给 计算宠物总上限，硬钳位 36。
    /// </summary>
    public static int 计算当前宠物总上限()
    {
        int 建筑基础 = 计算出战角色宠物基础上限();
        return Mathf.Max(0, 计算宠物总上限(建筑基础));
    }

    /// <summary>宠物总上限计算 (基础 + 猎人数*4 + 兽群上限加成 + 冒险等级加成)，硬钳位 36。</summary>
    public static int 计算宠物总上限(int 建筑基础)
    {
        // Without the player layer, hunter and adventure-level bonuses are skipped and only the
        // base is capped.
        if (层级.Instance == null || 层级.Instance.玩家层 == null)
        {
            return Mathf.Min(宠物硬上限, 建筑基础);
        }

        // 兽群：猎人数 * 4 + 兽群宠物上限加成
        int 队伍猎人数 = 0;
        int 猎群天赋加成 = 0;
        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            character 角色 = 层级.Instance.玩家层.GetChild(i).GetComponent<character>();
            // Hunters count here whether active or not, unlike the active-only count in
            // 计算出战角色宠物基础上限.
            if (角色 == null || 角色.角色职业 != character.职业.猎人)
            {
                continue;
            }

            队伍猎人数++;
            猎群天赋加成 += 获取兽群宠物上限加成(角色);
        }

        // 复活区内等待复活的猎人也计入兽群
        if (层级.Instance.复活区 != null)
        {
            for (int i = 0; i < 层级.Instance.复活区.childCount; i++)
            {
                character 角色 = 层级.Instance.复活区.GetChild(i).GetComponent<character>();
                if (角色 == null || 角色.角色职业 != character.职业.猎人)
                {
                    continue;
                }

                队伍猎人数++;
                猎群天赋加成 += 获取兽群宠物上限加成(角色);
            }
        }

        // 冒险等级加成: 冒险等级/100
        int 丰灹加成 = 0;
        if (GamePlay.Instance != null)
        {
            丰灹加成 = Mathf.Max(0, GamePlay.Instance.冒险等级 / 100);
        }

        // Example: base 12, 2 hunters (+8) and 冒险等级 250 (+2) give 22 before the Min with 宠物硬上限.
        int 总上限 = 建筑基础 + 队伍猎人数 * 4 + 猎群天赋加成 + 丰灹加成;
        return Mathf.Min(宠物硬上限, 总上限);
    }

    /// <summary>机械狗额外召唤数量 = 技能天赋加成中的 增加子弹数量。</summary>
    public static int 获取机械狗额外召唤数量(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return 0;
        }

        // Passes string.Empty as the skill name to the shared bonus calculation and uses only its
        // 增加子弹数量 field.
        var 加成 = 天赋管理器.Instance.计算技能天赋加成(释放者, string.Empty);
        return 加成.增加子弹数量;
    }

    /// <summary>「超频协同」持续加成恒为 0；「备用弹匣」持续 = 1.0s/节点.</summary>
    public static float 获取超频持续加成(character 释放者)
    {
        return 0f;
    }

    public static float 获取备用弹匣持续加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
        {
            return 0f;
        }

        // Example: 3 points add 3 s.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_42_inv_spare_mag") * 1.0f;
    }

    #endregion

    #region 游侠

    /// <summary>游侠「系统升级」减伤（当前恒为 0）。</summary>
    public static float 获取系统升级减伤(character 释放者)
    {
        return 0f;
    }

    #endregion
}
