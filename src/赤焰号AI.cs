/*
 * Drives a monster in combat: each frame it runs a throttled physics search for the nearest enemy
 * on another team, then either moves to hold a set distance or, once the cooldown has passed and
 * the target is in range, starts one of three attack coroutines picked by weighted random. The
 * _正在执行技能 flag blocks movement and new attacks while a coroutine runs, and each attack clears it
 * and sets the next cooldown at its end. Falling to 30% health switches on overload, which speeds
 * movement, shortens cooldowns and reweights the attacks. Effects are pooled per prefab and
 * returned on a timer or when the object is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// 「赤焰号」巨兽AI控制器。
/// 职责：管理寻敌与走位、过载机制、按权重释放三技能（火箭推进/旋转机枪/导弹齐射），并执行对象池特效归还。
/// </summary>
public class 赤焰号AI : MonoBehaviour
{
    /// <summary>
    /// AI重置入口：清理AI特有运行时状态，为跨关卡复用前的统一清场提供可预测的初始配置。
    /// </summary>
    public void 重置状态()
    {
        // 重新绑定核心组件引用，避免沿用旧对象的缓存
        _怪物 = GetComponent<Monster>();
        // The owner is read once here; Update reads it again while it is still null.
        _主人 = _怪物 != null ? _怪物.主人 : null;
        _动画器 = GetComponent<Animator>();
        _精灵渲染器 = GetComponent<SpriteRenderer>();
        if (_精灵渲染器 != null)
        {
            // Restores the colour that overload fades toward red.
            _精灵渲染器.color = Color.white;
        }

        // 记录怪物碰撞层，避免每次扫描区域都重复计算Player/Monster层Mask
        _碰撞层Mask = 计算碰撞层Mask();

        // 避免部分预制体初始缩放为0导致AI翻转计算失效
        _原始缩放 = transform.localScale == Vector3.zero ? Vector3.one : transform.localScale;

        // 初始冷却时间：初始化目标时间，避免跨关卡复用后沿用残留冷却
        _下次技能时间 = Time.time + 1f;

        // 寻敌节流时间：初始化目标时间，避免跨关卡复用后残留节流导致无法立刻寻敌
        _下次寻敌时间 = Time.time;

        // 执行状态：重置技能执行标记，避免跨关卡复用后残留执行状态导致无法释放技能
        _正在执行技能 = false;

        // 过载模式：重置过载标记与速度倍率，避免跨关卡复用后沿用过载状态
        _过载模式 = false;
        // Overload sets this to 1.5, so it goes back to 1 here.
        _速度倍率 = 1f;
        _技能计数 = 0;

        // 目标引用：清空目标缓存
        _目标 = null;
    }

    /// <summary>
    /// 关卡切换前的统一准备入口：先清理运行时状态，再执行重置，确保跨关卡复用不会残留协程或挂起状态
    /// </summary>
    public void 准备复用()
    {
        // Order matters: coroutines are stopped and effects returned first, so the reset starts
        // with no running attack and no active effect.
        停止并清理运行状态();
        重置状态();
    }

    /// <summary>
    /// Runs on every enable, so a pooled object shown again gets fresh references and timers.
    /// </summary>
    private void OnEnable()
    {
        // 复用显示时重新绑定组件并初始化状态，避免跨关卡后沿用旧引用
        重置状态();
    }

    private void OnDisable()
    {
        // 对象失活时统一终止协程与特效活动态，避免跨关卡复用时残留残影或旧引用
        停止并清理运行状态();
    }

    /// <summary>
    /// 计算怪物仅关心的碰撞层掩码。
    /// </summary>
    private static int 计算碰撞层Mask()
    {
        // Only the Player and Monster layers are included; a missing layer name gives -1 and is
        // skipped, and if both are missing the mask is 0 and the overlap queries find nothing.
        int nMask = 0;
        int nPlayerLayer = LayerMask.NameToLayer("Player");
        int nMonsterLayer = LayerMask.NameToLayer("Monster");

        if (nPlayerLayer >= 0) { nMask |= 1 << nPlayerLayer; }
        if (nMonsterLayer >= 0) { nMask |= 1 << nMonsterLayer; }
        return nMask;
    }

    #region 配置参数
    [Header("AI行为参数")]
    [SerializeField] private float 技能冷却时间 = 3.0f;
    [SerializeField] private float 移动速度 = 4.0f;
    /// <summary>
    /// An attack starts only when the target is within this distance, compared as squared distance
    /// in Update.
    /// </summary>
    [SerializeField] private float 攻击范围 = 6.0f;
    /// <summary>
    /// Movement keeps a band of plus or minus 1 around this distance: beyond it the monster closes
    /// in, inside it backs off, within it circles.
    /// </summary>
    [SerializeField] private float 保持距离 = 3.0f;
    #endregion

    #region 特效配置
    [Header("特效")]
    [SerializeField] private GameObject 火箭推进特效;
    [SerializeField] private GameObject 机枪火花特效;
    [SerializeField] private GameObject 导弹特效;
    [SerializeField] private GameObject 过载光环特效;
    #endregion

    #region 私有变量
    private Monster _怪物;
    private character _主人;
    private character _目标;
    
    // 技能状态
    private float _下次技能时间;
    /// <summary>
    /// While true, Update neither moves nor starts another attack; each attack clears it at its
    /// end, and 停止并清理运行状态 clears it when coroutines are stopped.
    /// </summary>
    private bool _正在执行技能 = false;
    
    // 过载机制
    private bool _过载模式 = false;
    
    // 移动相关
    private float _速度倍率;
    private int _技能计数 = 0;
    /// <summary>
    /// Kept so that facing flips change only the sign of x scale, not its size.
    /// </summary>
    private Vector3 _原始缩放;
    /// <summary>
    /// The overload aura is held apart from the timed effects and is only returned by 清理全部特效.
    /// </summary>
    private GameObject _过载光环实例;

    // 动画组件
    private Animator _动画器;
    private SpriteRenderer _精灵渲染器;
    
    // 寻敌节流
    private float _下次寻敌时间;
    /// <summary>
    /// Static buffers shared by all instances; the non-alloc queries fill at most 48 or 64
    /// colliders and ignore any beyond that.
    /// </summary>
    private static readonly Collider2D[] 范围伤害缓存 = new Collider2D[48];
    private static readonly Collider2D[] 寻敌缓存 = new Collider2D[64];
    /// <summary>
    /// Waits built once and reused by the coroutines.
    /// </summary>
    private static readonly WaitForSeconds 等待0_1秒 = 协程优化工具.等待(0.1f);
    private static readonly WaitForSeconds 等待0_3秒 = 协程优化工具.等待(0.3f);
    private static readonly WaitForSeconds 等待0_4秒 = 协程优化工具.等待(0.4f);
    private const int 范围伤害缓存容量 = 48;
    private const int 寻敌缓存容量 = 64;
    private const float 寻敌半径 = 18f;
    private const float 寻敌间隔秒数 = 0.5f;
    private int _碰撞层Mask;

    // 特效对象池
    private readonly Dictionary<GameObject, Queue<GameObject>> _特效对象池 = new Dictionary<GameObject, Queue<GameObject>>();
    /// <summary>
    /// Maps each active instance back to its prefab so a return finds the right queue.
    /// </summary>
    private readonly Dictionary<GameObject, GameObject> _活跃特效映射 = new Dictionary<GameObject, GameObject>();
    /// <summary>
    /// Active instances, walked by 清理全部特效 to return them all.
    /// </summary>
    private readonly List<GameObject> _活跃特效列表 = new List<GameObject>();
    #endregion

    private void Update()
    {
        // 核心依赖为空时主动重绑，防止对象复用窗口期（禁用后快速启用）导致组件引用短暂失效。
        if (_怪物 == null)
        {
            _怪物 = GetComponent<Monster>();
            if (_怪物 == null) { return; }
        }

        if (_主人 == null && _怪物 != null)
        {
            _主人 = _怪物.主人;
        }

        // Nothing is done while behaviour is disallowed or the monster is dead.
        if (!_怪物.允许行为 || _怪物.状态 == 角色状态.死亡)
        {
            return;
        }

        // 过载机制：血量低于30%时进入过载
        if (!_过载模式 && _怪物.true_maxHP > 0 && (float)_怪物.true_hp / (float)_怪物.true_maxHP <= 0.3f)
        {
            // The ratio is taken as floats: 300 of 1000 HP gives 0.3 and enters overload; the
            // maxHP guard avoids dividing by zero, and the flag keeps this to once until the next
            // reset.
            进入过载模式();
        }

        // 寻找目标（优先走节流逻辑，避免全物体遍历）
        if (_目标 == null || _目标.true_hp <= 0)
        {
            // Searching happens at most every 0.5 seconds and only without a living target, so a
            // current target is kept even when a closer enemy appears.
            if (Time.time >= _下次寻敌时间)
            {
                _下次寻敌时间 = Time.time + 寻敌间隔秒数;
                寻找最近敌人();
            }
        }

        // With no enemy found the monster stays still until a later search succeeds.
        if (_目标 == null) { return; }

        // 计算距离
        float 与目标距离平方 = (transform.localPosition - _目标.transform.localPosition).sqrMagnitude;
        // Squared values avoid a square root: an attack range of 6 is compared against 36.
        float 攻击范围平方 = 攻击范围 * 攻击范围;

        // 智能移动和射击逻辑
        if (!_正在执行技能)
        {
            // Still cooling down or out of range, the monster moves instead.
            if (Time.time >= _下次技能时间 && 与目标距离平方 <= 攻击范围平方)
            {
                执行随机技能();
            }
            else
            {
                智能移动();
            }
        }
    }

    /// <summary>
    /// 寻找最近的敌人
    /// </summary>
    private void 寻找最近敌人()
    {
        // Characters on this team are skipped: the owner's team, or the player team when there is
        // no owner.
        character.队伍 阵营 = _主人 != null ? _主人.角色队伍 : character.队伍.玩家;
        float 最小距离平方 = float.MaxValue;
        character 最近敌人 = null;

        int 命中数 = Physics2D.OverlapCircleNonAlloc(transform.position, 寻敌半径, 寻敌缓存, _碰撞层Mask);
        for (int i = 0; i < 命中数; i++)
        {
            Collider2D collider = 寻敌缓存[i];
            if (collider == null) { continue; }

            character c = collider.GetComponent<character>();
            if (c == null || c.true_hp <= 0 || c.角色队伍 == 阵营) { continue; }

            // World positions decide the nearest; on a tie the first collider found is kept.
            float 距离平方 = (transform.position - c.transform.position).sqrMagnitude;
            if (距离平方 < 最小距离平方)
            {
                最小距离平方 = 距离平方;
                最近敌人 = c;
            }
        }
        // Null when nothing qualifies.
        _目标 = 最近敌人;
    }

    /// <summary>
    /// 智能移动逻辑
    /// </summary>
    private void 智能移动()
    {
        if (_目标 == null) { return; }

        Vector3 区域偏移 = _目标.transform.localPosition - transform.localPosition;
        float 距离 = Mathf.Sqrt(区域偏移.sqrMagnitude);
        // When on top of the target the direction falls back to the right, avoiding division by
        // zero.
        Vector3 移动方向 = 距离 > 0.001f ? 区域偏移 / 距离 : Vector3.right;

        // 根据距离调整移动策略
        float 实际速度 = 移动速度 * _速度倍率;
        
        // With 保持距离 3 the band is 2 to 4: at distance 5 it moves closer, at 1.5 it backs away, at
        // 3 it circles.
        if (距离 > 保持距离 + 1.0f)
        {
            // 太远了，靠近目标
            Vector3 目标位置 = transform.localPosition + (移动方向 * 实际速度 * Time.deltaTime);
            // 限制在竞技场范围内
            transform.localPosition = 限制位置(目标位置);
        }
        else if (距离 < 保持距离 - 1.0f)
        {
            // 太近了，后退
            Vector3 目标位置 = transform.localPosition - (移动方向 * 实际速度 * Time.deltaTime);
            // 限制在竞技场范围内
            transform.localPosition = 限制位置(目标位置);
        }
        else
        {
            // 保持距离，循环运动
            Vector3 循环方向 = new Vector3(-移动方向.y, 移动方向.x, 0);
            // The perpendicular (-y, x) steps sideways at half speed, so the monster circles the
            // target.
            Vector3 目标位置 = transform.localPosition + (循环方向 * 实际速度 * 0.5f * Time.deltaTime);
            // 限制在竞技场范围内
            transform.localPosition = 限制位置(目标位置);
        }

        // 面向目标
        if (移动方向.x != 0)
        {
            // Only the sign of x changes to face the target; a purely vertical direction leaves
            // facing as it was.
            transform.localScale = new Vector3(Mathf.Abs(_原始缩放.x) * Mathf.Sign(移动方向.x), _原始缩放.y, _原始缩放.z);
        }
    }

    /// <summary>
    /// 执行随机技能
    /// </summary>
    private void 执行随机技能()
    {
        _技能计数++;
        
        // 权重随机技能选择
        float 随机值 = Random.value;
        
        // Overload weights are dash 40%, gun 30%, missiles 30%; otherwise 35%, 30%, 35%, taken
        // from one random value in the 0 to 1 range.
        if (_过载模式)
        {
            if (随机值 < 0.4f) // 过载模式下火箭推进概率提升
            {
                StartCoroutine(火箭推进冲刺());
            }
            else if (随机值 < 0.7f) // 旋转机枪概率
            {
                StartCoroutine(旋转机枪扫射());
            }
            else // 导弹概率
            {
                StartCoroutine(导弹齐射());
            }
        }
        else
        {
            if (随机值 < 0.35f) // 火箭推进概率35%
            {
                StartCoroutine(火箭推进冲刺());
            }
            else if (随机值 < 0.65f) // 旋转机枪概率30%
            {
                StartCoroutine(旋转机枪扫射());
            }
            else // 导弹齐射概率35%
            {
                StartCoroutine(导弹齐射());
            }
        }
    }

    /// <summary>
    /// 火箭推进冲刺 - 冲向目标位置
    /// </summary>
    private IEnumerator 火箭推进冲刺()
    {
        // The flag is set before the null check, so every early exit has to clear it again.
        _正在执行技能 = true;
        if (_目标 == null) { _正在执行技能 = false; yield break; }

        // A 0.3 second punch as wind-up, matching the wait that follows.
        transform.DOPunchScale(Vector3.one * 0.2f, 0.3f, 5, 0.8f);
        yield return 等待0_3秒;

        // The target may have been cleared during the wind-up.
        if (_目标 == null) { _正在执行技能 = false; yield break; }

        // 计算目标：目标当前位置（也被限制在竞技场内）
        Vector3 目标位置 = 限制位置(_目标.transform.localPosition);
        // The dash is faster in overload: 0.15 instead of 0.25 seconds.
        float 冲刺时长 = _过载模式 ? 0.15f : 0.25f;
        
        // 生成火箭特效
        if (火箭推进特效 != null)
        {
            // The flame is not parented, so it stays at the start point while the monster dashes
            // away.
            GameObject 火焰 = 获取特效对象(火箭推进特效, transform.position, Quaternion.identity, null);
            安排归还特效(火焰, 1f); // 1秒后消失
        }
        
        // 冲刺动画
        transform
            .DOLocalMove(目标位置, 冲刺时长)
            .SetEase(Ease.OutQuart);
            
        // The coroutine waits the length of the tween before dealing area damage at the new
        // position; the floor keeps the wait above zero.
        yield return 协程优化工具.等待(Mathf.Max(0.01f, 冲刺时长));
        
        // 到达目标，造成范围伤害
        对范围内敌人造成伤害(2f, 0.8f);
        
        // 更新冷却时间
        _下次技能时间 = Time.time + (_过载模式 ? 技能冷却时间 * 0.5f : 技能冷却时间);
        // Dash cooldown in overload is half the base: 1.5 seconds with the default 3.
        _正在执行技能 = false;
    }

    /// <summary>
    /// 旋转机枪扫射
    /// </summary>
    private IEnumerator 旋转机枪扫射()
    {
        _正在执行技能 = true;
        
        // Overload fires 8 bursts over 1.0 second instead of 6 over 1.5, giving intervals of 0.125
        // instead of 0.25 seconds.
        float 持续时间 = _过载模式 ? 1.0f : 1.5f;
        int 攻击次数 = _过载模式 ? 8 : 6;
        
        // 开始旋转
        transform
            .DORotate(new Vector3(0, 0, 360), 持续时间, RotateMode.FastBeyond360);
        // Built per cast because the interval depends on the mode.
        WaitForSeconds 攻击间隔 = 协程优化工具.等待(Mathf.Max(0.01f, 持续时间 / 攻击次数));
        
        // 在旋转过程中定期发射火花并造成伤害
        for (int i = 0; i < 攻击次数; i++)
        {
            if (机枪火花特效 != null)
            {
                GameObject 火花 = 获取特效对象(机枪火花特效, transform.position, Quaternion.identity, null);
                安排归还特效(火花, 0.5f); // 0.5秒后消失
            }
            
            // 对周围敌人造成伤害
            对扇形范围敌人造成伤害(5f, 60f, 0.3f);
                
            // Each burst hits a 60 degree cone 5 units deep with multiplier 0.3 before this wait.
            yield return 攻击间隔;
        }
        
        // 停止旋转
        transform.rotation = Quaternion.identity;
        
        // After the spin the rotation snaps back to none and cooldown in overload is 60% of base.
        _下次技能时间 = Time.time + (_过载模式 ? 技能冷却时间 * 0.6f : 技能冷却时间);
        _正在执行技能 = false;
    }

    /// <summary>
    /// 导弹齐射
    /// </summary>
    private IEnumerator 导弹齐射()
    {
        _正在执行技能 = true;
        
        // 短暂蓄力
        transform.DOPunchScale(Vector3.one * 0.3f, 0.4f, 5, 0.8f);
        yield return 等待0_4秒;
        
        // 发射多枚导弹（通过战技系统实现）
        int 导弹数 = _过载模式 ? 6 : 4;
        // Four missiles, or six in overload, fired 0.1 seconds apart.
        for (int i = 0; i < 导弹数; i++)
        {
            发射导弹();
            yield return 等待0_1秒;
        }
        
        // Missiles cost 1.2 times the cooldown normally and 0.7 times in overload: with base 3,
        // that is 3.6 against 2.1 seconds.
        _下次技能时间 = Time.time + (_过载模式 ? 技能冷却时间 * 0.7f : 技能冷却时间 * 1.2f);
        _正在执行技能 = false;
    }

    /// <summary>
    /// 发射单枚导弹
    /// </summary>
    private void 发射导弹()
    {
        // Missiles come from the monster's own 战技 skill; without one the barrage plays only its
        // wind-up.
        if (_怪物 == null || _怪物.战技 == null) { return; }
        // The caster is set to this monster before each release.
        _怪物.战技.释放者 = _怪物;
        _怪物.战技.开始释放技能();
    }

    /// <summary>
    /// 进入过载模式
    /// </summary>
    private void 进入过载模式()
    {
        // Set first so Update does not enter overload again on the next frame.
        _过载模式 = true;
        
        transform.DOPunchScale(Vector3.one * 0.5f, 0.5f, 10, 1f);
        
        // 生成过载光环
        if (过载光环特效 != null)
        {
            // An existing aura instance is kept instead of spawning another.
            if (_过载光环实例 == null)
            {
                // Parented to this transform so it follows the monster, then centred at local
                // zero.
                _过载光环实例 = 获取特效对象(过载光环特效, transform.position, Quaternion.identity, transform);
            }
            
            if (_过载光环实例 != null)
            {
                _过载光环实例.transform.localPosition = Vector3.zero;
            }
        }
        
        // Moves half again as fast: a speed of 4 becomes 6.
        _速度倍率 = 1.5f;
        
        if (_精灵渲染器 != null)
        {
            _精灵渲染器.DOColor(new Color(1f, 0.3f, 0.2f), 0.5f);
        }
    }

    /// <summary>
    /// 对范围内敌人造成伤害
    /// </summary>
    private void 对范围内敌人造成伤害(float 范围, float 伤害倍率)
    {
        if (_怪物 == null) { return; }

        character.队伍 阵营 = _主人 != null ? _主人.角色队伍 : character.队伍.玩家;
        // The center is the local position turned into world space through the parent, which
        // matches transform.position; with no parent the local position is used directly.
        int 命中数 = Physics2D.OverlapCircleNonAlloc(
            transform.parent != null ? transform.parent.TransformPoint(transform.localPosition) : transform.localPosition,
            范围,
            范围伤害缓存,
            _碰撞层Mask
        );
        for (int i = 0; i < 命中数; i++)
        {
            Collider2D collider = 范围伤害缓存[i];
            if (collider == null) { continue; }

            character 目标 = collider.GetComponent<character>();
            if (目标 == null || 目标.true_hp <= 0 || 目标.角色队伍 == 阵营) { continue; }

            处理命中伤害(目标, 伤害倍率);
        }
    }

    /// <summary>
    /// 对扇形范围敌人造成伤害
    /// </summary>
    private void 对扇形范围敌人造成伤害(float 范围, float 角度, float 伤害倍率)
    {
        if (_怪物 == null) { return; }

        character.队伍 阵营 = _主人 != null ? _主人.角色队伍 : character.队伍.玩家;
        Vector3 中心 = transform.parent != null
            ? transform.parent.TransformPoint(transform.localPosition)
            : transform.localPosition;
        // Facing is read from the sign of x scale set while moving, so it is only left or right.
        Vector3 朝向 = transform.localScale.x > 0 ? Vector3.right : Vector3.left;
        // A 60 degree cone hits targets within 30 degrees of the facing direction.
        float 半角 = 角度 * 0.5f;
        int 命中数 = Physics2D.OverlapCircleNonAlloc(中心, 范围, 范围伤害缓存, _碰撞层Mask);
        for (int i = 0; i < 命中数; i++)
        {
            Collider2D collider = 范围伤害缓存[i];
            if (collider == null) { continue; }

            character 目标 = collider.GetComponent<character>();
            if (目标 == null || 目标.true_hp <= 0 || 目标.角色队伍 == 阵营) { continue; }

            // The target's world position is compared against the world-space center.
            Vector3 方向 = (目标.transform.position - 中心).normalized;
            if (Vector3.Angle(朝向, 方向) > 半角) { continue; }
            处理命中伤害(目标, 伤害倍率);
        }
    }

    /// <summary>
    /// 将单次命中转为伤害并联动死亡/受伤逻辑。
    /// </summary>
    private void 处理命中伤害(character 目标, float 伤害倍率)
    {
        if (_怪物 == null || 目标 == null) { return; }

        // Damage scales with the attack's multiplier: 0.8 for the dash and 0.3 per gun burst.
        int 原始伤害 = character.安全四舍五入到Int(
            character.获取安全平均值(_怪物.true_最小物理伤害, _怪物.true_最大物理伤害) * 伤害倍率
        );
        // A value of zero or less stops here, so no number, hurt or death is triggered.
        if (原始伤害 <= 0) { return; }

        int 实际伤害 = character.计算防御后伤害(目标, 原始伤害, _怪物);
        if (实际伤害 <= 0) { return; }

        long 伤害后血量 = 目标.true_hp - 实际伤害;
        // Health is clamped at zero.
        目标.true_hp = 伤害后血量 <= 0 ? 0 : 伤害后血量;
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(目标.transform.position, 伤害数字.伤害类型.普通, 实际伤害.ToString());
        }

        if (目标.true_hp <= 0)
        {
            // The killer is recorded before death starts.
            目标.凶手 = _怪物;
            目标.开始死亡();
        }
        else
        {
            目标.开始受伤();
        }

        // 统计召唤怪物伤害（归属主人与召唤技能）
        character 统计来源 = _怪物.主人 != null ? _怪物.主人 : _怪物;
        SkillBase 来源技能 = _怪物.召唤技能引用;
        // The skill name comes from the referenced skill, then the stored summon skill name, then
        // the monster's Cname.
        string 来源技能名 = 来源技能 != null && !string.IsNullOrEmpty(来源技能.技能名) ? 来源技能.技能名 :
            (!string.IsNullOrEmpty(_怪物.召唤技能名) ? _怪物.召唤技能名 : _怪物.Cname);
        伤害统计工具.记录伤害(
            统计来源,
            目标,
            实际伤害,
            来源技能名,
            false,
            来源技能,
            0,
            null,
            character.职业.刺客
        );
    }

    /// <summary>
    /// 限制位置在竞技场范围内
    /// </summary>
    private Vector3 限制位置(Vector3 位置)
    {
        // 竞技场范围限制（局部坐标 X: -7 到 7, Y: -4 到 2）
        float x = Mathf.Clamp(位置.x, -7f, 7f);
        // Clamps to x from -7 to 7 and y from -4 to 2 and drops z: (9, 3, 5) becomes (7, 2, 0).
        float y = Mathf.Clamp(位置.y, -4f, 2f);
        return new Vector3(x, y, 0);
    }

    /// <summary>
    /// AI清理：统一释放协程与特效运行态，避免跨局后残留挂起任务与活跃标记。
    /// </summary>
    private void 停止并清理运行状态()
    {
        // Stopping coroutines also cancels pending delayed returns, which is why every active
        // effect is returned directly afterwards.
        StopAllCoroutines();
        _正在执行技能 = false;
        _目标 = null;
        清理全部特效();
        // This completes and kills tweens targeting the transform: punch, move and rotate.
        DOTween.Kill(transform, true);
    }

    private void OnDestroy()
    {
        清理全部特效();
        // Tweens are killed without being completed here, unlike on disable.
        DOTween.Kill(transform);
    }

    /// <summary>
    /// 从对象池取出特效，若无可复用则实例化。
    /// </summary>
    private GameObject 获取特效对象(GameObject 预制体, Vector3 位置, Quaternion 旋转, Transform 父级)
    {
        if (预制体 == null) { return null; }

        if (!_特效对象池.TryGetValue(预制体, out Queue<GameObject> 队列))
        {
            队列 = new Queue<GameObject>();
            _特效对象池[预制体] = 队列;
        }

        GameObject 实例 = null;
        // Queued entries that were destroyed are skipped, since Unity compares destroyed objects
        // equal to null.
        while (队列.Count > 0 && 实例 == null)
        {
            实例 = 队列.Dequeue();
        }
        if (实例 == null)
        {
            实例 = Instantiate(预制体);
        }

        // Parented without keeping world position, then position and rotation are set in world
        // space and scale is reset to 1.
        实例.transform.SetParent(父级, false);
        实例.transform.position = 位置;
        实例.transform.rotation = 旋转;
        实例.transform.localScale = Vector3.one;

        if (!实例.activeSelf)
        {
            实例.SetActive(true);
        }

        // Records the prefab for the return path; the Contains check keeps the list free of
        // duplicates.
        _活跃特效映射[实例] = 预制体;
        if (!_活跃特效列表.Contains(实例))
        {
            _活跃特效列表.Add(实例);
        }
        return 实例;
    }

    /// <summary>
    /// 延迟归还特效对象。
    /// </summary>
    private void 安排归还特效(GameObject 对象, float 延迟)
    {
        if (对象 == null) { return; }
        // The timer runs on this component, so disabling it stops the timer and cleanup returns
        // the effect instead.
        StartCoroutine(延迟归还特效(对象, 延迟));
    }

    private IEnumerator 延迟归还特效(GameObject 对象, float 延迟)
    {
        yield return 协程优化工具.等待(Mathf.Max(0.01f, 延迟));
        归还特效对象(对象);
    }

    /// <summary>
    /// 归还单个特效到对象池。
    /// </summary>
    private void 归还特效对象(GameObject 对象)
    {
        if (对象 == null) { return; }

        // The object is deactivated and dropped from the list either way, but only a tracked
        // object is queued, so returning it twice queues it once.
        对象.SetActive(false);
        _活跃特效列表.Remove(对象);
        if (_活跃特效映射.TryGetValue(对象, out GameObject 预制体))
        {
            _活跃特效映射.Remove(对象);
            if (!_特效对象池.TryGetValue(预制体, out Queue<GameObject> 队列))
            {
                队列 = new Queue<GameObject>();
                _特效对象池[预制体] = 队列;
            }
            队列.Enqueue(对象);
        }
    }

    /// <summary>
    /// 清理本对象生成的全部特效。
    /// </summary>
    private void 清理全部特效()
    {
        // The aura is returned first and its reference cleared so overload can spawn a fresh one
        // later.
        if (_过载光环实例 != null)
        {
            归还特效对象(_过载光环实例);
            _过载光环实例 = null;
        }

        // The loop runs backwards because each return removes the item from the list; null entries
        // are skipped and remain.
        for (int i = _活跃特效列表.Count - 1; i >= 0; i--)
        {
            if (_活跃特效列表[i] == null) { continue; }
            归还特效对象(_活跃特效列表[i]);
        }
    }
}
