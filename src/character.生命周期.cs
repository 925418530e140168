/*
 * Resets and tears down a character's per-life state across Unity's lifecycle callbacks, so that a
 * reused instance starts clean. OnEnable clears timers, counters and settlement flags and rebinds
 * its visual helpers. Start builds the child layers, sets up physics and then runs 行为, which turns
 * behaviour on after a delay. Challenge-BOSS progress is settled early in 尝试前置结算挑战BOSS, and
 * OnDestroy acts as a fallback that notifies 冒险UI once. 处理动画 chooses native or SPUM movement
 * animation from the current state and the rigidbody's real horizontal velocity.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public partial class character : CharacterBase
{
    /// <summary>
    /// Resets every per-life timer, counter and flag, so a reused instance does not inherit
    /// cooldowns, debuff stacks or already-settled reward flags from its previous life.
    /// </summary>
    public virtual void OnEnable()
    {
        _亡灵之主宠物消失已结算 = false;
        _强制位移锁定结束时间 = -1f;
        transform.localScale = new Vector3(缩放, 缩放, 缩放);
        横向速度平滑速度 = 0f;
        确保原生存列帧视觉层();
        玩家下次可受击时间 = 0f;
        传奇BOSS下次可受击时间 = 0f;
        创世塔怪物下次可受击时间 = 0f;
        魔法免疫结束时间 = 0f;
        魔法免疫冷却结束时间 = 0f;
        生命涌泉效果结束时间 = 0f;
        生命涌泉冷却结束时间 = 0f;
        魔力泉源效果结束时间 = 0f;
        魔力泉源冷却结束时间 = 0f;
        挑战BOSS出生保护到期时间 = 0f;
        凤凰羽毛冷却结束时间 = 0f;
        不屈意志冷却结束时间 = 0f;
        变形者面具上次触发时间 = 0f;
        守护者护符冷却结束时间 = 0f;
        寒冰护盾上次触发时间 = 0f;
        精灵箭袋攻击计数 = 0;
        金刚拳套上次目标 = null;
        金刚拳套叠加层数 = 0;
        气功卷轴免疫结束时间 = 0f;
        战争号角冷却结束时间 = 0f;
        祝福香炉上次触发时间 = 0f;
        传奇BOSS已生效控制标识.Clear();
        战争号角增伤结束时间 = 0f;
        战争号角增伤倍率 = 0f;
        致盲命中惩罚结束时间 = 0f;
        致盲命中惩罚概率 = 0f;
        暗影苦无减防结束时间 = 0f;
        暗影苦无减防层数 = 0;
        暗影苦无减防每层比例 = 0f;
        炼金奖励已触发 = false;
        传奇掉落已结算 = false;
        挑战BOSS结算已完成 = false;
        挑战BOSS奖励已发放 = false;
        愚者降智结束时间 = -1f;
        愚者降智冷却延长倍率 = 0f;
        愚者降智伤害降低比例 = 0f;
        愚者降智允许互殴 = false;
        if (_愚者降智特效根 != null)
        {
            _愚者降智特效根.SetActive(false);
        }
        // Keeps the first ShieldVisualController and destroys any extras, so repeated enables
        // never stack controllers; if there is none, one is added, and Init runs on every enable
        // either way.
        ShieldVisualController[] 盾牌页结构候选 = GetComponents<ShieldVisualController>();
        if (盾牌页结构候选 != null && 盾牌页结构候选.Length > 0)
        {
            _shieldVisual = 盾牌页结构候选[0];
            for (int index = 1; index < 盾牌页结构候选.Length; index++)
            {
                if (盾牌页结构候选[index] != null)
                {
                    Destroy(盾牌页结构候选[index]);
                }
            }
        }
        else
        {
            _shieldVisual = gameObject.AddComponent<ShieldVisualController>();
        }
        _shieldVisual.Init(this);
        //重置角色可变状态（由于骨灰宠物复用机制）
        if (rb == null)
        {
            rb = GetComponent<Rigidbody2D>();
        }
        // Marks the rigidbody lookup as done even when rb is still null.
        _rb已查找 = true;
        // The random phase in [0, interval) staggers the layer self-heal timer, so characters
        // enabled together do not share the same schedule.
        阵营层级自愈计时器 = Random.Range(0f, 阵营层级自愈间隔秒);
        if (_prefabs != null && _prefabs._anim != null)
        {
            // CullCompletely stops the animator from updating while its renderers are not visible.
            _prefabs._anim.cullingMode = AnimatorCullingMode.CullCompletely;
        }
        else
        {
            Animator 子动画器 = GetComponentInChildren<Animator>();
            if (子动画器 != null)
            {
                子动画器.cullingMode = AnimatorCullingMode.CullCompletely;
            }
        }
        if (GamePlay.Instance != null && 精灵表 != null)
        {
            改变颜色(角色颜色.普通);
        }
    }

    public bool 是传奇BOSS目标()
    {
        Monster 当前怪物 = this as Monster;
        return 当前怪物 != null && 当前怪物.是传奇BOSS;
    }

    /// <summary>
    /// Always returns true, so the legend-BOSS check in 尝试应用嘲讽 never rejects a taunt, and the
    /// identifier is not used.
    /// </summary>
    public bool 尝试登记传奇BOSS控制生效(string 控制标识)
    {
        // 传奇BOSS真正放开所有控制技能，不再把控制技能限制为“每次命中只作用一次”。
        // 这里恢复为普通通过：后续由各技能自身冷却、霸体/控制互斥等规则正常决定是否可用。
        return true;
    }

    /// <summary>
    /// Rejects the taunt if the source is null, this character is dead or at zero hp, the source is
    /// on the same team, or another unit holds the unique strong taunt. For example, while A holds
    /// it, B's taunt returns false. On success, both 嘲讽来源 and 目标 point at the source.
    /// </summary>
    public bool 尝试应用嘲讽(character 来源, string 控制标识 = null, bool 需要传奇控制校验 = true)
    {
        if (来源 == null || 来源.gameObject == null)
        {
            return false;
        }
        if (状态 == 角色状态.死亡 || true_hp <= 0)
        {
            return false;
        }
        if (角色队伍 == 来源.角色队伍)
        {
            return false;
        }
        character 当前霸体来源 = 获取唯一强力嘲讽角色();
        if (当前霸体来源 != null && 来源 != 当前霸体来源)
        {
            return false;
        }

        if (需要传奇控制校验)
        {
            if (string.IsNullOrWhiteSpace(控制标识))
            {
                // A blank identifier falls back to "通用嘲讽" before registration.
                控制标识 = "通用嘲讽";
            }
            if (!尝试登记传奇BOSS控制生效(控制标识))
            {
                return false;
            }
        }

        嘲讽来源 = 来源.gameObject;
        目标 = 来源.gameObject;
        findCD = 0f;
        return true;
    }

    private bool 当前目标是木桩()
    {
        if (目标 == null)
        {
            return false;
        }
        // The target counts as a 木桩 if the component is on the object itself or on any of its
        // parents.
        return 目标.GetComponent<木桩>() != null || 目标.GetComponentInParent<木桩>() != null;
    }
    private bool 是影分身单位()
    {
        // A shadow clone is recognised by pet type plus the name prefix "影分身_".
        return 类型 == 角色类型.宠物 && !string.IsNullOrEmpty(name) && name.StartsWith("影分身_");
    }
    /// <summary>
    /// Picks a pull-back anchor. A living target is used first, with stop distance 0.85×max(0.5,
    /// scale); otherwise the living owner is used, with 3.2×. At scale 1 this gives 0.85 and 3.2.
    /// At scale 0.3 the clamp gives 0.425 and 1.6. Inside the stop distance it returns false and
    /// the speed stays 0.
    /// </summary>
    private bool 尝试获取影分身拉回速度(out float 横向速度)
    {
        横向速度 = 0f;
        if (!是影分身单位())
        {
            return false;
        }

        float 场景倍率 = 设置 != null ? 设置.场景缩放 : 1f;
        Transform 拉回基准 = null;
        float 停止阈值 = 0f;
        character 当前目标角色 = 目标 != null ? 目标.GetComponent<character>() : null;
        if (当前目标角色 != null && 当前目标角色.true_hp > 0 && 当前目标角色.状态 != 角色状态.死亡)
        {
            拉回基准 = 目标.transform;
            停止阈值 = 0.85f * Mathf.Max(0.5f, 场景倍率);
        }
        else if (宠物主人 != null && 宠物主人.状态 != 角色状态.死亡)
        {
            拉回基准 = 宠物主人.transform;
            停止阈值 = 3.2f * Mathf.Max(0.5f, 场景倍率);
        }

        if (拉回基准 == null)
        {
            return false;
        }

        float 横向差值 = transform.position.x - 拉回基准.position.x;
        if (Mathf.Abs(横向差值) <= 停止阈值)
        {
            return false;
        }

        // The direction points from this unit toward the anchor along x only.
        float 拉回方向 = Mathf.Sign(拉回基准.position.x - transform.position.x);
        if (Mathf.Abs(拉回方向) < 0.001f)
        {
            拉回方向 = (transform.localPosition.x > 0f) ? -1f : 1f;
        }
        // Speed magnitude comes from the current effective move speed, so the pull-back follows
        // speed buffs and debuffs.
        横向速度 = 拉回方向 * 计算横向移动速度值(获取当前有效移动速度());
        return true;
    }
    /// <summary>
    /// The threshold is 0.28×scale, plus 0.04×sibling index×scale when parented to the player
    /// layer, then multiplied by 缩放 when it is above 1. Example: scale 1, sibling index 3, 缩放 1.5
    /// gives (0.28+0.12)×1.5 = 0.6.
    /// </summary>
    private float 获取木桩近身施法距离阈值()
    {
        float 场景倍率 = 设置 != null ? 设置.场景缩放 : 1f;
        float 距离阈值 = 0.28f * 场景倍率;
        if (层级.Instance != null && transform.parent == 层级.Instance.玩家层)
        {
            距离阈值 += 0.04f * transform.GetSiblingIndex() * 场景倍率;
        }
        if (缩放 > 1f)
        {
            距离阈值 *= 缩放;
        }
        return 距离阈值;
    }
    private bool 已走到木桩面前()
    {
        if (!当前目标是木桩())
        {
            return false;
        }
        // Only the horizontal gap is compared, so a height difference never blocks reaching the
        // 木桩.
        return Mathf.Abs(目标.transform.position.x - transform.position.x) <= 获取木桩近身施法距离阈值();
    }
    /// <summary>
    /// Clears the state that helper classes keep for this character, so a disabled or reused
    /// instance leaves none of it behind.
    /// </summary>
    public virtual void OnDisable()
    {
        TalentEffectHelper.清理角色状态(this);
        清理当前角色天赋诊断标记();
        东方神话效果辅助.清理角色残留(this);
        东方神话词条辅助.清理角色冷却(this);
        镜世界词条辅助.清理角色冷却(this);
        诸神黄昏词条辅助.清理角色冷却(this);
        DLC词条特效辅助.移除绵羊外观(this);
        清理受击表现();
    }
    /// <summary>
    /// Only resuming sets the flag; pausing does nothing here.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            后台恢复待重置状态 = true;
        }
    }
    /// <summary>
    /// Only regaining focus sets the flag; losing focus does nothing here.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            后台恢复待重置状态 = true;
        }
    }
    /// <summary>
    /// Dead characters reset the SPUM movement cache and stop. An idle character without permission
    /// to act keeps its current animation.
    /// </summary>
    void 处理动画()
    {
        if (状态 == 角色状态.死亡)
        {
            重置SPUM机动动画缓存();
            return;
        }
        if (!允许行为 && 状态 == 角色状态.闲置)
        {//角色没行为时猛冲闲置就不搞了，我懒得改
            return;
        }
        bool 默认站位视角 = 层级.Instance != null && (transform.parent == 层级.Instance.玩家层 || transform.parent == 层级.Instance.敌人层 || transform.parent == 层级.Instance.宠物层);
        float 场景倍率 = 设置 != null ? 设置.场景缩放 : 1f;
        // Real movement means |rb x velocity| > 0.015×scale. At scale 1, 0.02 counts as moving and
        // 0.01 does not.
        float 实际移动速度阈值 = 0.015f * 场景倍率;
        if (rb != null)
        {
            实际在移动 = (Mathf.Abs(rb.linearVelocity.x) > 实际移动速度阈值);
        }
        bool 移动 = false;
        switch (状态)
        {
            // When idle with no target in a default stance layer, pets never play the move
            // animation, while other units animate only while they actually drift.
            case 角色状态.闲置:
                //避开召唤第一阶段会出现宠物期待主人下令
                if (目标 == null && 默认站位视角)
                {
                    if (类型 == 角色类型.宠物)
                    {
                        移动 = false;
                    }
                    else
                    {
                        移动 = 实际在移动;//闲逛仍会慢速趋近，需保留闲逛时的动画，因此刨除position.x
                    }
                }
                break;
            case 角色状态.移动:
                移动 = 实际在移动;
                break;
            // Attack clears the movement state and returns early, so the movement switch below
            // never runs during an attack.
            case 角色状态.攻击:
                重置SPUM机动动画缓存();
                移动 = false;
                if (模式 == 动画模式.原生)
                {
                    设置原生动画移动(false);
                    return;
                }
                if (模式 == 动画模式.SPUM && _prefabs != null && _prefabs._anim != null)
                {
                    Animator 攻击动画器 = _prefabs._anim;
                    // SetBool is issued only when the animator is active in the hierarchy and
                    // "1_Move" is currently set.
                    if (攻击动画器.isActiveAndEnabled && 攻击动画器.gameObject.activeInHierarchy && 攻击动画器.GetBool("1_Move"))
                    {
                        攻击动画器.SetBool("1_Move", false);
                    }
                }
                return;
            case 角色状态.死亡:
                重置SPUM机动动画缓存();
                移动 = false;
                return;
        }
        switch (模式)
        {
            case 动画模式.原生:
                // Monsters and BOSSes sync a frame-list animation; other native units just toggle
                // a move flag.
                if (类型 == 角色类型.怪物 || 类型 == 角色类型.BOSS)
                {
                    同步原生存列帧移动动画();
                }
                else
                {
                    设置原生动画移动(移动);
                }
                break;
            // 注意：
            // 某些敌人/BOSS 会以原生模型作为真实存在，
            // 同时又借助 SPUM_Prefabs 这个控制器组件来驱动攻击视觉特效。
            // 因此这里继续保留 SPUM 动画链路，
            // 但不能再像旧设计那样要求角色必须真的依附了 SPUM 立绘。
            case 动画模式.SPUM:
                if (_prefabs != null)
                {
                    播放SPUM机动动画(移动);
                }
                else
                {
                    // A missing SPUM_Prefabs is looked up on this call, and the animation starts
                    // on a later call.
                    _prefabs = GetComponent<SPUM_Prefabs>();
                }
                break;
        }
    }

    /// <summary>
    /// Clears all three settlement flags so this instance can go through loot and challenge
    /// settlement again.
    /// </summary>
    public void 重置传奇掉落结算标记()
    {
        传奇掉落已结算 = false;
        挑战BOSS结算已完成 = false;
        挑战BOSS奖励已发放 = false;
    }

    /// <summary>
    /// 由外部显式确认挑战BOSS已经完成进度推进。
    /// 当前主要用于“已完成进度保存成功，但角色实例已经意外销毁”时，
    /// 避免 OnDestroy 再次把进度从第 n 回退到 n-1。
    /// </summary>
    public void 标记挑战BOSS结算完成()
    {
        挑战BOSS结算已完成 = true;
    }

    /// <summary>
    /// 挑战 BOSS 的顺序推进必须尽量前移到“击败确认后”，
    /// 否则一旦玩家立刻撤离、把场景切换完成/撤离回调触发，
    /// 原本依赖死亡协程继续执行的保存与解锁检查就可能被切断，
    /// 表现为“第一个 BOSS 打了两次才会解锁第二个”。
    /// </summary>
    private void 尝试前置结算挑战BOSS()
    {
        // The completion flag makes this run at most once per settled life; legend BOSSes and
        // non-challenge monsters are skipped.
        if (挑战BOSS结算已完成 || 类型 != 角色类型.BOSS)
        {
            return;
        }

        Monster 当前怪物 = GetComponent<Monster>();
        if (当前怪物 == null || !当前怪物.是挑战BOSS || 当前怪物.是传奇BOSS)
        {
            return;
        }

        bool 本次完成结果 = false;
        try
        {
            // The diamond reward has its own flag, so a retry after a failed completion mark does
            // not pay twice.
            if (GamePlay.Instance != null && !挑战BOSS奖励已发放)
            {
                GamePlay.Instance.增加钻石(当前怪物.奖励钻石);
                挑战BOSS奖励已发放 = true;
            }

            // Prefers GamePlay's 冒险 reference and falls back to the component on 层级's 冒险UI object.
            冒险UI 冒险 = GamePlay.Instance != null ? GamePlay.Instance.冒险 : null;
            if (冒险 == null)
            {
                GameObject 冒险UI实例 = 层级.Instance != null ? 层级.Instance.冒险UI : null;
                if (冒险UI实例 != null)
                {
                    冒险 = 冒险UI实例.GetComponent<冒险UI>();
                }
            }
            if (冒险 != null)
            {
                本次完成结果 = 冒险.标记挑战完成(当前怪物.挑战序号);
            }
            // Completion is recorded only when 冒险UI reports success for this challenge index.
            if (本次完成结果)
            {
                挑战BOSS结算已完成 = true;
            }

            // 普通 BOSS 顺序结果要立刻落盘，避免后续撤离回调/场景切换时机导致
            // 推进进度需要再打一次才真正解锁下一个挑战。
            try { 层级.Instance?.存档?.保存游戏(); }
            catch { }
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning($"[挑战BOSS前置结算] 结算异常: {ex.Message}");
        }

        // When marking fails, the flag stays false so the death stage or OnDestroy can retry the
        // settlement.
        if (!挑战BOSS结算已完成)
        {
            Debug.LogWarning($"[挑战BOSS前置结算] 标记挑战完成失败，等待死亡结算阶段重试。序号={当前怪物.挑战序号}");
        }
    }
    /// <summary>
    /// From difficulty 6 up, the order is 污秽, then 王者, then 勇者; below 6 it is 王者, then 污秽, then 勇者.
    /// The result can still be null if 勇者宝箱 is unset.
    /// </summary>
    private GameObject 获取传奇额外宝箱预制体(int 选择难度)
    {
        if (GamePlay.Instance == null)
        {
            return null;
        }

        if (选择难度 >= 6)
        {
            if (GamePlay.Instance.污秽宝箱 != null)
            {
                return GamePlay.Instance.污秽宝箱;
            }
            if (GamePlay.Instance.王者宝箱 != null)
            {
                return GamePlay.Instance.王者宝箱;
            }
            return GamePlay.Instance.勇者宝箱;
        }

        if (GamePlay.Instance.王者宝箱 != null)
        {
            return GamePlay.Instance.王者宝箱;
        }
        if (GamePlay.Instance.污秽宝箱 != null)
        {
            return GamePlay.Instance.污秽宝箱;
        }
        return GamePlay.Instance.勇者宝箱;
    }





    public virtual void Start()
    {
        switch (模式)
        {
            case 动画模式.原生:
                确保原生存列帧视觉层();
                break;
            case 动画模式.SPUM:
                if (_prefabs == null)
                {
                    _prefabs = GetComponent<SPUM_Prefabs>();
                }
                if (_prefabs != null)
                {
                    // Animation lists are filled only when some list is empty; the override
                    // controller is initialised and the initial pose is cached every time.
                    if (!_prefabs.allListsHaveItemsExist())
                    {//假如未找到动画列表，则加载动画
                        _prefabs.PopulateAnimationLists();
                    }
                    _prefabs.OverrideControllerInit();
                    缓存SPUM初始姿势(true);
                }
                foreach (PlayerState state in System.Enum.GetValues(typeof(PlayerState)))
                {//判断条件只用<=0的话，挨个使用技能可能会出问题，如果此技能动画未完成，便使用下一个技能，将覆盖前者，引起表现异常
                    // Every PlayerState starts with index 0 before any skill animation runs.
                    IndexPair[state] = 0;
                }
                if (transform.childCount > 0 && transform.GetChild(0).childCount > 1)
                {
                    transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
                }
                //关闭投射物的层级
                if (transform.childCount > 0)
                {
                    var 施法位 = transform.GetChild(0);
                    SortingGroup sortingGroup = 施法位.GetComponent<SortingGroup>();
                    if (sortingGroup != null)
                    {
                        // Only a sorting order of 0 is raised to 12; any order set explicitly is
                        // kept.
                        if (sortingGroup.sortingOrder == 0)
                        {
                            sortingGroup.sortingOrder = 12;
                        }
                    }
                }

                获取精灵表();
                break;
        }
        //初始化目标层
        if (层级.Instance != null)
        {
            // Players target the enemy layer and every other team targets the player layer.
            目标层 = 层级.Instance.玩家层;
            if (角色队伍 == 队伍.玩家)
            {
                目标层 = 层级.Instance.敌人层;
            }
        }
        rb = GetComponent<Rigidbody2D>();
        
        // 确保角色使用连续碰撞检测
        _rb已查找 = true;
        // Re-randomises the self-heal phase, as OnEnable does, because Start runs after it.
        阵营层级自愈计时器 = Random.Range(0f, 阵营层级自愈间隔秒);
        if (rb != null)
        {
            // 使用连续碰撞检测来防止快速移动角色穿过碰撞器
            rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        }
        //初始化装备层
        if (装备层 == null)
        {
            // The equipment and set layers are instantiated once as children; later Start calls
            // reuse the existing ones.
            装备层 = Instantiate(GamePlay.Instance.装备层, transform).GetComponent<装备层>();
        }
        if (debuff == null)
        {
            debuff = new GameObject("debuff").transform;
            debuff.SetParent(transform);
            debuff.localPosition = Vector3.zero;
        }
        if (buff == null)
        {
            buff = new GameObject("buff").transform;
            buff.SetParent(transform);
            buff.localPosition = Vector3.zero;
        }
        buff.localScale = Vector3.one;
        debuff.localScale = Vector3.one;
        //初始化套装层
        if (套装层 == null)
        {
            套装层 = Instantiate(GamePlay.Instance.套装层, transform).GetComponent<套装层>();
            套装层.主人 = this;
        }
        // These offsets replace the zero positions set at creation, placing both icon roots 0.25
        // above the origin.
        debuff.localPosition = new Vector3(0, 0.25f, 0);
        buff.localPosition = new Vector3(0, 0.25f, 0);
        // 速度记录 keeps the base speed that 恢复速度 restores later.
        速度记录 = 移动速度;
        闲逛倒计时 = Random.Range(0.5f, 1.0f);
        if (层级.Instance != null && 层级.Instance.设置UI != null)
            设置 = 层级.Instance.设置UI.GetComponent<设置UI>();
        ca2d = GetComponent<CapsuleCollider2D>();
        //防止召唤角色死亡时期相互之间产生碰撞
        int playerL = LayerMask.NameToLayer("Player");
        int monsterL = LayerMask.NameToLayer("Monster");
        // IgnoreLayerCollision is a global Physics2D setting, so it affects every object on these
        // layers, not only this character.
        Physics2D.IgnoreLayerCollision(playerL, playerL, true);
        Physics2D.IgnoreLayerCollision(monsterL, monsterL, true);
        Physics2D.IgnoreLayerCollision(playerL, monsterL, true);
        //初始化角色状态
        StopAllCoroutines();
        // Stopping all coroutines first means a repeated Start never runs two 行为 coroutines side
        // by side.
        StartCoroutine(行为());
    }
    /// <summary>
    /// After 0.8 s, counts magician set pieces for units settled by their own player panel. It then
    /// enables behaviour unless 等待唤醒 is set, in which case 允许行为 stays false here.
    /// </summary>
    public IEnumerator 行为()
    {
        yield return 协程优化工具.等待(0.8f);
        // 魔术师套装应按角色自己的玩家面板结算，不应再把所有宠物也算进套装范围。
        // 这里若漏掉宠物/怪物/BOSS，就会出现“玩家戴魔术师，宠物却不吃宝石”的错觉。
        if (按玩家面板结算 && 套装层 && 套装层.GetComponent<套装层>())
        {
            魔术师套装数量 = 套装层.GetComponent<套装层>().获取套装件数(EquipBase.装备套装.魔术师);
            重置魔术师触发时间(true);
        }
        if (!等待唤醒)
        {
            允许行为 = true;//角色被放到有效层级内，则允许行为（目标赋值、攻击和平滑闲逛），由角色自己负责唤醒
        }
    }
    /// <summary>
    /// Releases the static and manager caches keyed by this instance ID before the fallback for
    /// challenge settlement.
    /// </summary>
    public virtual void OnDestroy()
    {
        清理当前角色天赋诊断标记();
        子弹Base.清理角色相关静态缓存(GetInstanceID());
        饰品词条管理器.Instance?.清理角色相关冷却缓存(GetInstanceID());
        TalentEffectHelper.清理角色状态(this);
        清理愚者降智头顶特效(true);
        StopAllCoroutines();
        // 挑战 BOSS 兜底：如果销毁前的死亡/进度标记没有正常落下，
        // 这里清除 BOSS 战标记，并通知冒险UI补做一次推进。
        try
        {
            Monster 当前怪物 = GetComponent<Monster>();
            // 只有当前这一个挑战实例还保留“正在挑战 BOSS”标记时，才允许在销毁时补结算。
            // 否则解锁下一个挑战的旧实例还挂着 是BOSS战=true，
            // 会连续多个 Destroy 回调而把同一次战斗错误地连续结算多次，
            // 表现为“打一个 BOSS 会连升多个序号”。
            if (当前怪物 != null && 当前怪物.是挑战BOSS && !当前怪物.是传奇BOSS && GamePlay.Instance != null && GamePlay.Instance.是BOSS战)
            {
                GamePlay.Instance.是BOSS战 = false;
                // 冒险UI is notified only if the BOSS is not in the dead state and settlement has
                // not completed.
                if (状态 != 角色状态.死亡 && !挑战BOSS结算已完成)
                {
                    // 当前仍处于“击败确认后完成”与“死亡协程后完成”之间的时序缝隙时，
                    // 不再把这里当成常规异常回滚路径：
                    // 只记录一次待确认事件，由冒险UI继续完整执行一次兜底推进，
                    // 避免玩家明明已经击败 BOSS，却又出现挑战进度没有推进的结果。
                    冒险UI 通知用冒险 = GamePlay.Instance.冒险;
                    if (通知用冒险 != null)
                    {
                        通知用冒险.通知挑战BOSS意外销毁(当前怪物.挑战序号);
                    }
                }
            }
        }
        catch { }
        //防止游戏关闭时产生报错
        DOTween.Kill(transform, false);
        // Re-enables each sprite and restores its original colour before the references are
        // released.
        if (精灵表 != null && 精灵表.Count > 0)
        {
            foreach (var sr in 精灵表)
            {
                if (sr != null)
                {
                    sr.enabled = true;
                    恢复单个精灵原始颜色(sr);
                }
            }
        }
        if (debuff != null)
        {
            Destroy(debuff.gameObject);
            debuff = null;
        }
        if (buff != null)
        {
            Destroy(buff.gameObject);
            buff = null;
        }
        // Drops references to targets, layers and components so the destroyed instance holds no
        // links to other objects.
        目标 = null;
        技能表 = null;
        _spum初始姿势缓存.Clear();
        _spum初始姿势根 = null;
        清除死亡之握缓存();
        凶手 = null;
        套装层 = null;
        装备层 = null;
        设置 = null;
        太极领域 = null;
        精灵表?.Clear();
        ca2d = null;
        rb = null;
        _prefabs = null;
    }
    /// <summary>
    /// Restores both speed fields from the value recorded in Start.
    /// </summary>
    public void 恢复速度()
    {
        移动速度 = 速度记录;
        true_移动速度 = 速度记录;
    }
    /// <summary>
    /// The refill coroutine starts first; a character still in the revive zone is then moved to the
    /// player layer and its camp tag and layer are resynced.
    /// </summary>
    public void 开始回复()
    {
        StartCoroutine(状态回满());
        // 在召唤第一阶段角色在复活区，角色此时应当在玩家层
        if (transform.parent == 层级.Instance.复活区)
        {
            // 召唤结束：立刻脱离复活区，修正层级与阵营标签
            transform.SetParent(层级.Instance.玩家层);
            同步阵营标签和层级();
            // The character is snapped to the layer's local origin only when behaviour is already
            // allowed.
            if (允许行为)
            {
                // 回传玩家层：直接 local=0
                transform.localPosition = new Vector3(0, 0, 0);
            }
            if (rb == null)
            {
                rb = GetComponent<Rigidbody2D>();
            }
            if (rb != null)
            {
                // Gravity is set back to 1 after leaving the revive zone.
                rb.gravityScale = 1f;
            }
        }
    }
    /// <summary>
    /// After 0.1 s, clears debuffs, refills extended hp and mana, refreshes passive and equipment
    /// stats, and sets the state to idle.
    /// </summary>
    public IEnumerator 状态回满()
    {
        yield return 协程优化工具.等待(0.1f);
        清除所有负面BUFF();
        回满扩展生命();
        true_mp = true_maxMP;
        刷新被动和装备属性();
        状态 = 角色状态.闲置;//避免玩家复活并结束召唤后角色在poi处歪脖子攻击，只在玩家范围内有效
    }
}
