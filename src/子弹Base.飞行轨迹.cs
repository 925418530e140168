/*
 * Moves and steers the bullet and applies its hits. FixedUpdate counts down the lifetime, clears
 * per-skill hit records on timers, and dispatches on 形态 to straight, wave, homing or orbit
 * movement. 进行抛物线 is a coroutine that flies a two-leg arc to the target and then destroys the
 * bullet. Homing picks a path by skill name or component: quadratic Bezier curves for 御雷苦无 and 魔丸,
 * a spiral for 球状闪电, and a straight chase for everything else. Several movement paths share
 * startPoint, endPoint, controlPoint and timeElapsed, and any movement exception drops the bullet
 * back to 子弹形态.直接发射.
 */
using System;
using System.Collections;
using UnityEngine;

public partial class 子弹Base : MonoBehaviour
{
    /// <summary>
    /// Returns the value unchanged when there is no source, the value is not positive, or the
    /// multiplier is 1 or less. Otherwise it multiplies, rounds through character.安全四舍五入到Long and
    /// never returns less than 1. Example: 100 at a multiplier of 1.25 gives 125.
    /// </summary>
    private static long 应用白毛修女治疗加成(character 治疗来源, long 治疗值)
    {
        if (治疗来源 == null || 治疗值 <= 0) return 治疗值;
        float 倍率 = 幻化效果辅助.获取治疗倍率(治疗来源);
        if (倍率 <= 1f) return 治疗值;
        return Math.Max(1L, character.安全四舍五入到Long(治疗值 * 倍率));
    }

    /// <summary>
    /// Widens to long so the boost cannot wrap around, then clamps to the int range. Example:
    /// 2,000,000,000 × 1.5 = 3,000,000,000, which saturates at int.MaxValue.
    /// </summary>
    private static int 应用白毛修女治疗加成(character 治疗来源, int 治疗值)
    {
        long 加成后 = 应用白毛修女治疗加成(治疗来源, (long)治疗值);
        if (加成后 > int.MaxValue) return int.MaxValue;
        if (加成后 < int.MinValue) return int.MinValue;
        return (int)加成后;
    }

    /// <summary>
    /// Reuses the one cached hit-effect component by overwriting its target and caster before each
    /// trigger. Any exception is swallowed, so a failing effect never interrupts the hit that
    /// called it.
    /// </summary>
    private void 安全触发击中效果(character 目标角色C,float 本次伤害)
    {
        try
        {
            if (缓存击中效果 == null || 目标角色C == null || 释放人 == null) return;
            缓存击中效果.目标敌人 = 目标角色C;
            缓存击中效果.释放者 = 释放人;
            缓存击中效果.触发效果(本次伤害);
        }
        catch (Exception) { }
    }

    private void 命中角色(character 命中目标)
    {
        if(命中目标 == null)
        {
            return;
        }
        // A 传奇BOSS基类 on the target gets the first say, and a true return cancels the damage
        // entirely.
        var 无敌拦截者 = 命中目标.GetComponent<传奇BOSS基类>();
        if (无敌拦截者 != null && 无敌拦截者.尝试拦截受击子弹(this, 获取命中判定施法者()))
        {
            return;
        }
        造成伤害(命中目标);
        // After a hit, a homing bullet switches to straight flight. The 终焉之怒 check in FixedUpdate
        // can switch it back to homing on a later step.
        if(形态== 子弹形态.追踪敌人)
        {
            形态 = 子弹形态.直接发射;
        }
    }

    /// <summary>
    /// Applies a hit to the singleton 木桩 without any collision, but only while it is counting and
    /// alive. The bullet must be active with an enabled collider and a player-team caster. Bullets
    /// from 雷电领域, or any bullet under a 雷电领域伤害控制, are left out.
    /// </summary>
    public void 强制木桩统计命中()
    {
        if (!isActiveAndEnabled || 已销毁 || _命中后物理堆叠中)
            return;
        if (父技能 != null && 父技能.技能名 == "雷电领域")
            return;
        if (GetComponentInParent<雷电领域伤害控制>() != null)
            return;
        Collider2D 子弹碰撞 = GetComponent<Collider2D>();
        if (子弹碰撞 == null || !子弹碰撞.enabled)
            return;
        木桩 桩 = 木桩.Instance;
        if (桩 == null || !桩.正在统计 || 桩.状态 == 角色状态.死亡 || 桩.true_hp <= 0)
            return;
        character 施法者 = 获取命中判定施法者();
        if (施法者 == null || 施法者.角色队伍 != character.队伍.玩家 || 穿透 <= 0)
            return;
        // The dummy's instance id goes into 已命中目标, so it is counted once until that set is
        // cleared; FixedUpdate clears it on a timer for some skills.
        int 桩ID = 桩.GetInstanceID();
        if (已命中目标.Contains(桩ID))
            return;
        已命中目标.Add(桩ID); // 防止重复计伤
        if (释放人 == null)
            释放人 = 施法者;
        // Saves the three values this call changes. For the duration of the simulated hit, 穿透 is
        // raised to at least 101, and the finally block restores all three even if 命中角色 throws.
        int 原始穿透 = 穿透;
        bool 原销毁 = 已销毁;
        bool 原木桩模拟中 = _木桩统计模拟中;
        if (穿透 <= 100)
            穿透 = 101;
        try
        {
            _木桩统计模拟中 = true;
            命中角色(桩);
        }
        finally
        {
            _木桩统计模拟中 = 原木桩模拟中;
            穿透 = 原始穿透;
            已销毁 = 原销毁;
        }
    }

    /// <summary>
    /// Direction is the opposite of the caster's x scale sign: a positive localScale.x gives left.
    /// Example: speed 5, lifetime 2, start (0,0), positive scale gives endPoint (-10,0). On an
    /// exception it falls back to moving right from time zero.
    /// </summary>
    void InitializeCurve()
    {
        try
        {
            if (transform == null) return;
            startPoint = transform.localPosition;
            timeElapsed = 0f;
            if (释放人 != null && 释放人.transform != null)
                direction = 释放人.transform.localScale.x > 0 ? Vector3.left : Vector3.right;
            else
                direction = Vector3.right;
            endPoint = startPoint + direction * 子弹速度 * originalLifetime;
        }
        catch (System.Exception e)
        {
            direction = Vector3.right;
            timeElapsed = 0f;
        }
    }

    /// <summary>
    /// If the caster is missing, it waits 0.5 s once before giving up and falling back to straight
    /// flight. A missing target after the fallback to the caster's target destroys the bullet
    /// instead.
    /// </summary>
    public IEnumerator 进行抛物线()
    {
        if (释放人 == null)
        {
            yield return 协程优化工具.等待(0.5f);
            if (释放人 == null)
            {
                形态 = 子弹形态.直接发射;
                yield break;
            }
        }
        if (目标 == null)
            目标 = 释放人.目标;
        if (目标 == null)
        {
            销毁自己();
            yield break;
        }

        if (目标.transform == null || transform == null)
        {
            形态 = 子弹形态.直接发射;
            yield break;
        }
        
        Vector3 起点位置 = transform.localPosition;
        // The target is converted into the parent's local space so it can be compared with
        // transform.localPosition, the start point.
        Vector3 目标位置 = transform.parent != null ?
            transform.parent.InverseTransformPoint(目标.transform.position) :
            目标.transform.position;
        // Scene scale from 设置UI.场景缩放; it stays 1 when the UI or its component is absent.
        float 引擎缩放 = 1f;
        if (层级.Instance != null && 层级.Instance.设置UI != null)
        {
            var 设置UI = 层级.Instance.设置UI.GetComponent<设置UI>();
            引擎缩放 = 设置UI != null ? 设置UI.场景缩放 : 1f;
        }
        float 释放人Y = 起点位置.y;
        if (释放人 != null && transform.parent != null)
        {
            释放人Y = transform.parent.InverseTransformPoint(释放人.transform.position).y;
        }
        else if (释放人 != null)
        {
            释放人Y = 释放人.transform.position.y;
        }
        // Neither the arc's target nor the later descent point may sit more than 0.15 × scale
        // below the caster.
        float 最低允许Y = 释放人Y - 0.15f * 引擎缩放;
        目标位置.y = Mathf.Max(目标位置.y, 最低允许Y);
        目标位置.z = 起点位置.z;
        // Apex height sits above the higher endpoint by the larger of 0.5 × scale and a quarter of
        // the vertical gap. Example: scale 1, start y 0, target y 4 gives max(0.5, 1) = 1, so the
        // apex is at y 5.
        float 起始Y = Mathf.Max(起点位置.y, 目标位置.y);
        float 特效高度 = Mathf.Max(0.5f * 引擎缩放,Mathf.Abs(起点位置.y - 目标位置.y) * 0.25f);

        const float 魔丸上升比例 = 0.4f;
        const float 魔丸第二段最大时长 = 3.2f;
        const float 魔丸第二段最短时长 = 1.6f;

        // Non-魔丸 bullets use 0.6 s in total. A 魔丸 uses distance/speed clamped to [1.6, 3.2], with
        // speed floored at 0.1. Example: distance 8, speed 4 gives 2 s, split by the 0.4 ratio
        // into 0.8 s rising and 1.2 s falling.
        bool 身为魔丸 = GetComponent<魔丸初始化>() != null;
        float 第二段总时长 = 0.6f;
        if (身为魔丸)
        {
            float 距离差 = Vector3.Distance(起点位置, 目标位置);
            第二段总时长 = Mathf.Clamp(
                距离差 / Mathf.Max(子弹速度, 0.1f),
                魔丸第二段最短时长,
                魔丸第二段最大时长);
            // A 魔丸 flattens the apex to 85% and keeps it within [0.35, 0.9] × scale.
            特效高度 = Mathf.Clamp(特效高度*0.85f, 0.35f * 引擎缩放, 0.9f * 引擎缩放);
        }

        float 上升时间 = 第二段总时长 * 魔丸上升比例;
        float 第二段时长 = 第二段总时长 - 上升时间;

        // The rise aims at the horizontal midpoint between the current position and the target.
        float 上升段X坐标 = (transform.localPosition.x + 目标位置.x) / 2;
        try
        {
            // Without 设置UI the apex uses a fixed 0.5 instead of the computed height.
            if (层级.Instance != null && 层级.Instance.设置UI != null)
            {
                var 设置UI = 层级.Instance.设置UI.GetComponent<设置UI>();
                　Vector3 风火雷_中间段目标 = new Vector3(上升段X坐标, 　起始Y + 特效高度, 0f);
                风火雷_中间段目标.z = 起点位置.z;
                OptimizedDOLocalMove(风火雷_中间段目标, 上升时间);
            }
            else
            {
                Vector3 风火雷_中间段目标 = new Vector3(上升段X坐标, 起始Y + 0.5f, 0f);
                风火雷_中间段目标.z = 起点位置.z;
                OptimizedDOLocalMove(风火雷_中间段目标, 上升时间);
            }
        }
        catch (Exception e)
        {
            形态 = 子弹形态.直接发射;
            yield break;
        }

        yield return 协程优化工具.等待(上升时间);

        // The `!目标` test uses Unity's overloaded bool, which also catches a target object
        // destroyed during the rise.
        if (目标 == null || !目标 || 目标.transform == null)
        {
            销毁自己();
            yield break;
        }
        
        // 生命周期 keeps decreasing in FixedUpdate during the rise, so a lifetime that ran out mid-arc
        // ends the bullet here.
        if (生命周期 < 0)
        {
            销毁自己();
            yield break;
        }

        try
        {
            // The descent re-reads the target position, so it follows a target that moved during
            // the rise.
            Vector3 下降目标 = transform.parent != null ? 
                transform.parent.InverseTransformPoint(目标.transform.position) : 
                目标.transform.position;
            下降目标.y = Mathf.Max(下降目标.y, 最低允许Y);
            下降目标.z = 起点位置.z;
            OptimizedDOLocalMove(下降目标, 第二段时长);
        }
        catch (Exception e)
        {
            形态 = 子弹形态.直接发射;
            yield break;
        }

        yield return 协程优化工具.等待(第二段时长);

        // The forced landing check runs only if piercing remains. The coroutine then destroys any
        // bullet still active, so arc bullets do not continue past landing.
        if (!已销毁 && 穿透 > 0 && gameObject.activeInHierarchy)
        {
            强制落点命中检测();
        }

        if (!已销毁 && gameObject.activeInHierarchy)
        {
            销毁自己();
        }
    }

 private void FixedUpdate()
    {
        if (已销毁) return;
        // Bullets from a mirror-world caster die with that caster.
        if (释放人 != null && 释放人.是镜世界镜像)
        {
            if (释放人.状态 == 角色状态.死亡 || 释放人.true_hp <= 0)
            {
                销毁自己();
                return;
            }
        }
        if(!已应用附魔箭拖尾)
        {
            尝试应用附魔箭拖尾();
        }
        try
        {
            生命周期 -= Time.fixedDeltaTime;
            允许释放技能计时 -= Time.fixedDeltaTime;
            // 雷霆铠甲 clears its hit records every 0.1 s and 火焰雨 every 1 s, so the same target can be
            // hit again. 火焰雨 also runs its batch hit at each reset.
            if(父技能 != null && 父技能.技能名 == "雷霆铠甲")
            {
                if(Time.time >= 雷霆铠甲下次允许重复命中时间)
                {
                    已命中目标.Clear();
                    雷电领域命中次数.Clear();
                    雷霆铠甲下次允许重复命中时间 = Time.time + .1f;
                }
            }
            else if(父技能 != null && 父技能.技能名 == "火焰雨")
            {
                if(Time.time >= 火焰雨下次允许重复命中时间)
                {
                    已命中目标.Clear();
                    雷电领域命中次数.Clear();
                    火焰雨下次允许重复命中时间 = Time.time + 1f;
                    火焰雨批量命中();
                }
            }
            // Once its lifetime runs out, a 雷电领域 bullet is neither destroyed nor moved here.
            if (生命周期 <= 0)
            {
                if (父技能 == null || 父技能.技能名 != "雷电领域")
                {
                    销毁自己();
                    return;
                }
            }
            else
            {
                if (gameObject == null || !gameObject.activeInHierarchy)
                {
                    return;
                }
                // A straight 终焉之怒 bullet that has flown at least 1 s (originalLifetime minus
                // remaining life) retargets to the nearest enemy and starts homing.
                if (形态 == 子弹形态.直接发射 && 父技能 != null && 父技能.技能名 == "终焉之怒" && (originalLifetime - 生命周期) >= 1f)
                {
                    GameObject 新目标 = 查找最近敌人(释放人);
                    if (新目标 != null)
                    {
                        目标 = 新目标;
                        形态 = 子弹形态.追踪敌人;
                    }
                }
                switch (形态)
                {
                    case 子弹形态.直接发射:
                        MoveDirectly();
                        break;
                    case 子弹形态.曲线投射:
                        MoveAlongCurve();
                        break;
                    case 子弹形态.追踪敌人:
                        TrackEnemy();
                        break;
                    case 子弹形态.环绕:
                        OrbitAround();
                        break;
                    default:
                        break;
                }
            }
        }
        catch (System.Exception e)
        {
            // Any exception in the step forces straight flight, whose movement needs only rb2d and
            // the transform.
            if (形态 != 子弹形态.直接发射)
            {
                形态 = 子弹形态.直接发射;
            }
        }

    }

    /// <summary>
    /// The linear part keeps growing with timeElapsed, while the wave phase t stops at 1. The
    /// offset is a sine across the travel direction. Example: waveFrequency 2 gives sin(t·2π), one
    /// full wave over the lifetime.
    /// </summary>
    void MoveAlongCurve()
    {
        try
        {
            if (originalLifetime <= 0) return;
            if (transform == null) return;
            timeElapsed += Time.fixedDeltaTime;
            float t = timeElapsed / originalLifetime;
            if (t > 1f) t = 1f;
            Vector3 elapsed = startPoint + direction * 子弹速度 * timeElapsed;
            float wave = waveAmplitude * Mathf.Sin(t * waveFrequency * Mathf.PI);
            Vector3 normal = new Vector3(-direction.y, direction.x, 0) * wave;
            Vector3 oldPosition = transform.localPosition;
            Vector3 newPosition = elapsed + normal;
            transform.localPosition = newPosition;
            // The sprite faces along the actual step only when the step is longer than 0.01 units,
            // so tiny steps do not jitter the rotation.
            if (t > 0)
            {
                Vector3 moveDirection = newPosition - oldPosition;
                if (moveDirection.sqrMagnitude > 1e-4f)
                {
                    transform.right = moveDirection.normalized;
                }
            }
        }
        catch (System.Exception e)
        {
            形态 = 子弹形态.直接发射;
        }
    }

    void MoveDirectly()
    {
        try
        {
            // Velocity is rebuilt from the z rotation each step, so rotating the transform steers
            // a straight bullet.
            if (rb2d == null || cachedTransform == null) return;
            float zRotation = cachedTransform.eulerAngles.z;
            float radianAngle = zRotation * Mathf.Deg2Rad;
            cachedDirection.x = Mathf.Cos(radianAngle);
            cachedDirection.y = Mathf.Sin(radianAngle);
            rb2d.linearVelocity = cachedDirection * 子弹速度;
            
            // When the heading is within 90° of 180° (moving left), y scale goes negative so the
            // sprite is not drawn upside down. Example: z = 170 gives a difference of 10, so y is
            // flipped.
            float angleDiff = Mathf.Abs(Mathf.DeltaAngle(zRotation, 180f));
            if(angleDiff < 90f)
            {
                cachedScale = cachedTransform.localScale;
                cachedScale.y = -Mathf.Abs(cachedScale.y);
                cachedTransform.localScale = cachedScale;
            }
            else
            {
                cachedScale = cachedTransform.localScale;
                cachedScale.y = Mathf.Abs(cachedScale.y);
                cachedTransform.localScale = cachedScale;
            }
        }
        catch (System.Exception e)
        {
        }
    }

    /// <summary>
    /// Quadratic Bezier: (1−t)²·start + 2(1−t)t·control + t²·end. t = 0 gives the start and t = 1
    /// the end.
    /// </summary>
    private static Vector3 计算二次贝塞尔点(Vector3 起点, Vector3 控制点, Vector3 终点, float t)
    {
        float oneMinusT = 1f - t;
        return oneMinusT * oneMinusT * 起点 + 2f * oneMinusT * t * 控制点 + t * t * 终点;
    }

    /// <summary>
    /// Works in world position. The control point is the midpoint, pushed to a random side by
    /// 12–24% of the distance and forward by 12–22%. Duration is distance/speed clamped to [0.55,
    /// 1.35] s, and the distance floor of 0.01 keeps the division finite.
    /// </summary>
    void 初始化魔丸曲线(Vector3 目标位置)
    {
        if (cachedTransform == null) return;
        startPoint = cachedTransform.position;
        endPoint = 目标位置;
        timeElapsed = 0f;
        魔丸曲线已初始化 = true;

        Vector3 方向 = endPoint - startPoint;
        float 距离 = Mathf.Max(方向.magnitude, 0.01f);
        Vector3 前向 = 方向 / 距离;
        Vector3 侧向 = new Vector3(-前向.y, 前向.x, 0f);
        float 方向符号 = UnityEngine.Random.value < 0.5f ? -1f : 1f;
        float 最小曲线偏移 = UnityEngine.Random.Range(0.12f, 0.24f) * 距离;
        float 前向曲线偏移 = UnityEngine.Random.Range(0.12f, 0.22f) * 距离;
        controlPoint = Vector3.Lerp(startPoint, endPoint, 0.5f) + 侧向 * 最小曲线偏移 * 方向符号 + 前向 * 前向曲线偏移;
        float 速度 = Mathf.Max(子弹速度, 0.1f);
        魔丸曲线总时长 = Mathf.Clamp(距离 / 速度, 0.55f, 1.35f);
    }

    void 更新魔丸贝塞尔飞行(Vector3 目标位置)
    {
        if (cachedTransform == null || rb2d == null) return;
        // endPoint is overwritten with the target each step. This test therefore restarts the
        // curve from the current position only when the target jumped more than 0.3 units (squared
        // 0.09) since the last step.
        if (!魔丸曲线已初始化 || (endPoint - 目标位置).sqrMagnitude > 0.09f)
        {
            初始化魔丸曲线(目标位置);
        }
        if (魔丸曲线总时长 <= 0f)
        {
            初始化魔丸曲线(目标位置);
        }

        timeElapsed += Time.fixedDeltaTime;
        float t = 魔丸曲线总时长 > 0f ? Mathf.Clamp01(timeElapsed / 魔丸曲线总时长) : 1f;
        endPoint = 目标位置;

        Vector3 当前位置 = 计算二次贝塞尔点(startPoint, controlPoint, endPoint, t);
        // Velocity comes from the position one step ahead, so the physics velocity and rotation
        // match the drawn curve.
        float 预判时间 = 魔丸曲线总时长 > 0f ? Mathf.Clamp01((timeElapsed + Time.fixedDeltaTime) / 魔丸曲线总时长) : 1f;
        Vector3 预判位置 = 计算二次贝塞尔点(startPoint, controlPoint, endPoint, 预判时间);
        Vector2 速度 = (Vector2)((预判位置 - 当前位置) / Mathf.Max(Time.fixedDeltaTime, 0.0001f));

        rb2d.MovePosition(当前位置);
        rb2d.linearVelocity = 速度;
        if (速度.sqrMagnitude > 0.0001f)
        {
            float 角度 = Mathf.Atan2(速度.y, 速度.x) * Mathf.Rad2Deg;
            cachedTransform.rotation = Quaternion.Euler(0f, 0f, 角度);
        }

        // On arrival, a new curve starts from the current position, so a 魔丸 keeps looping onto a
        // live target.
        if (t >= 1f)
        {
            初始化魔丸曲线(目标位置);
        }
    }

    /// <summary>
    /// The control point sits 42% of the way along, lifted by 32% of the distance clamped to [0.55,
    /// 1.35] × scale. It is also shifted sideways by 14% clamped to [0.18, 0.65] × scale and
    /// forward by 0.22 × scale. Example: distance 5, speed 10, scale 1 gives lift 1.35, side 0.65
    /// and duration 0.82 × 0.5 = 0.41 s (range 0.28–0.75).
    /// </summary>
    void 初始化御雷苦无曲线(Vector3 目标位置)
    {
        if (cachedTransform == null) return;
        startPoint = cachedTransform.position;
        endPoint = 目标位置;
        御雷苦无上一目标位置 = 目标位置;
        timeElapsed = 0f;
        御雷苦无曲线已初始化 = true;

        Vector3 方向 = endPoint - startPoint;
        float 距离 = Mathf.Max(方向.magnitude, 0.01f);
        Vector3 前向 = 方向 / 距离;
        Vector3 侧向 = new Vector3(-前向.y, 前向.x, 0f);
        float 缩放 = 获取缓存场景缩放();
        float 方向符号 = UnityEngine.Random.value < 0.5f ? -1f : 1f;
        float 反重力抛物高度 = Mathf.Clamp(距离 * 0.32f, 0.55f * 缩放, 1.35f * 缩放);
        float 横向偏移 = Mathf.Clamp(距离 * 0.14f, 0.18f * 缩放, 0.65f * 缩放);
        controlPoint = Vector3.Lerp(startPoint, endPoint, 0.42f) + Vector3.up * 反重力抛物高度 + 侧向 * 横向偏移 * 方向符号 + 前向 * (0.22f * 缩放);

        float 速度 = Mathf.Max(子弹速度, 0.1f);
        御雷苦无曲线总时长 = Mathf.Clamp(距离 / 速度 * 0.82f, 0.28f, 0.75f);
    }

    void 更新御雷苦无反重力飞行(Vector3 目标位置)
    {
        if (cachedTransform == null || rb2d == null) return;

        // Restarts only when the target moved more than about 1.1 units (squared 1.2) in one step.
        // Unlike 魔丸, nothing restarts at t = 1, so the kunai then stays pinned on the moving end
        // point.
        if (!御雷苦无曲线已初始化 || (御雷苦无上一目标位置 - 目标位置).sqrMagnitude > 1.2f)
        {
            初始化御雷苦无曲线(目标位置);
        }
        if (御雷苦无曲线总时长 <= 0f)
        {
            初始化御雷苦无曲线(目标位置);
        }

        timeElapsed += Time.fixedDeltaTime;
        float t = 御雷苦无曲线总时长 > 0f ? Mathf.Clamp01(timeElapsed / 御雷苦无曲线总时长) : 1f;
        endPoint = 目标位置;
        御雷苦无上一目标位置 = 目标位置;

        Vector3 当前位置 = 计算二次贝塞尔点(startPoint, controlPoint, endPoint, t);
        float 预判时间 = 御雷苦无曲线总时长 > 0f ? Mathf.Clamp01((timeElapsed + Time.fixedDeltaTime) / 御雷苦无曲线总时长) : 1f;
        Vector3 预判位置 = 计算二次贝塞尔点(startPoint, controlPoint, endPoint, 预判时间);
        Vector2 速度 = (Vector2)((预判位置 - 当前位置) / Mathf.Max(Time.fixedDeltaTime, 0.0001f));

        rb2d.MovePosition(当前位置);
        rb2d.linearVelocity = 速度;
        if (速度.sqrMagnitude > 0.0001f)
        {
            float 角度 = Mathf.Atan2(速度.y, 速度.x) * Mathf.Rad2Deg;
            cachedTransform.rotation = Quaternion.Euler(0f, 0f, 角度);
            Vector3 缩放 = cachedTransform.localScale;
            缩放.y = Mathf.Abs(缩放.y);
            cachedTransform.localScale = 缩放;
        }
    }

    /// <summary>
    /// Idle orbit around the caster: kinematic and gravity-free. Radius is 0.34 × scale, and the
    /// angle grows by max(speed, 1) × 1.35 radians per second, wrapping at 2π. The centre is the
    /// caster position plus 锚点偏移 × scale, raised by 0.04 × scale.
    /// </summary>
    void 御雷苦无待命环绕()
    {
        if (释放人 == null || 释放人.transform == null || cachedTransform == null)
        {
            销毁自己();
            return;
        }

        if (rb2d != null)
        {
            if (rb2d.bodyType != RigidbodyType2D.Kinematic)
            {
                rb2d.bodyType = RigidbodyType2D.Kinematic;
            }
            rb2d.gravityScale = 0f;
            rb2d.angularVelocity = 0f;
        }

        float 缩放 = 获取缓存场景缩放();
        float 环绕半径 = 0.34f * 缩放;
        float 角速度 = Mathf.Max(子弹速度, 1f) * 1.35f;
        御雷苦无环绕角度 += Time.fixedDeltaTime * 角速度;
        if (御雷苦无环绕角度 > Mathf.PI * 2f)
        {
            御雷苦无环绕角度 -= Mathf.PI * 2f;
        }

        Vector2 偏移 = new Vector2(Mathf.Cos(御雷苦无环绕角度), Mathf.Sin(御雷苦无环绕角度));
        Vector3 目标中心 = 释放人.transform.position + 释放人.锚点偏移 * 缩放;
        Vector3 环绕位置 = 目标中心 + new Vector3(偏移.x * 环绕半径, 偏移.y * 环绕半径 + 0.04f * 缩放, 0f);
        Vector3 当前位置 = cachedTransform.position;
        if (rb2d != null)
        {
            rb2d.MovePosition(环绕位置);
            // Velocity is the displacement of this step, so contacts see the orbit motion even
            // though MovePosition places the body.
            rb2d.linearVelocity = (Vector2)(环绕位置 - 当前位置) / Mathf.Max(Time.fixedDeltaTime, 0.0001f);
        }
        else
        {
            cachedTransform.position = 环绕位置;
        }

        // The tangent of a counter-clockwise orbit, so the blade points along its motion.
        Vector2 切线 = new Vector2(-偏移.y, 偏移.x);
        if (切线.sqrMagnitude > 0.0001f)
        {
            float 角度 = Mathf.Atan2(切线.y, 切线.x) * Mathf.Rad2Deg;
            cachedTransform.rotation = Quaternion.Euler(0f, 0f, 角度);
            Vector3 缩放轴 = cachedTransform.localScale;
            缩放轴.y = Mathf.Abs(缩放轴.y);
            cachedTransform.localScale = 缩放轴;
        }
    }

    /// <summary>
    /// A BuffSkill already on the object is reused only when it is neither 缓存BuffSkill nor
    /// 运行时主BuffSkill; otherwise one is added. Every call returns the same instance with target,
    /// caster and source reset. A second call therefore overwrites what an earlier caller set.
    /// </summary>
    private BuffSkill 获取临时BuffSkill(GameObject buff对象,float 触发概率)
    {
        if (临时BuffSkill缓存 == null)
        {
            临时BuffSkill缓存 = GetComponent<BuffSkill>();
            if (临时BuffSkill缓存 == null || 临时BuffSkill缓存 == 缓存BuffSkill || 临时BuffSkill缓存 == 运行时主BuffSkill)
            {
                临时BuffSkill缓存 = gameObject.AddComponent<BuffSkill>();
            }
        }
        临时BuffSkill缓存.buff = buff对象;
        临时BuffSkill缓存.触发概率 = 触发概率;
        临时BuffSkill缓存.目标角色 = null;
        临时BuffSkill缓存.释放角色 = null;
        临时BuffSkill缓存.来源技能引用 = null;
        临时BuffSkill缓存.来源技能名 = null;
        return 临时BuffSkill缓存;
    }

    /// <summary>
    /// Created once per bullet, but every call clears all its fields, so callers must fill them in
    /// after each call.
    /// </summary>
    public BuffSkill 获取或创建主Buff触发器()
    {
        if (运行时主BuffSkill == null)
        {
            运行时主BuffSkill = gameObject.AddComponent<BuffSkill>();
        }
        运行时主BuffSkill.目标角色 = null;
        运行时主BuffSkill.释放角色 = null;
        运行时主BuffSkill.buff = null;
        运行时主BuffSkill.触发概率 = 0f;
        运行时主BuffSkill.来源技能引用 = null;
        运行时主BuffSkill.来源技能名 = null;
        return 运行时主BuffSkill;
    }

    void TrackEnemy()
    {
        try
        {
            if (释放人 == null)
            {
                形态 = 子弹形态.直接发射;
                return;
            }
            // When a new target is picked, the cached target data is dropped and the bullet does
            // not chase on this step. A 御雷苦无 orbits the caster instead.
            if (目标 == null)
            {
                目标 = 释放人.目标;
                if (目标 == null)
                    目标 = 查找最近敌人(释放人);
                _缓存目标对象 = null;
                _缓存目标角色 = null;
                _缓存目标碰撞体 = null;
                if (目标 == null)
                {
                    形态 = 子弹形态.直接发射;
                    return;
                }

                if (父技能 != null && 父技能.技能名 == "御雷苦无")
                {
                    御雷苦无曲线已初始化 = false;
                    御雷苦无待命环绕();
                }
                return;
            }
            刷新目标缓存();
            character 目标角色C = _缓存目标角色;
            // A missing or dead target sends a 御雷苦无 back to the caster's current target and its
            // orbit; other bullets fall back to straight flight.
            if (目标角色C == null || 目标角色C.true_hp <= 0)
            {
                if (父技能 != null && 父技能.技能名 == "御雷苦无")
                {
                    目标 = 释放人.目标;
                    _缓存目标对象 = null;
                    _缓存目标角色 = null;
                    _缓存目标碰撞体 = null;
                    御雷苦无曲线已初始化 = false;
                    御雷苦无待命环绕();
                    return;
                }
                形态 = 子弹形态.直接发射;
                return;
            }
        Transform 目标xform = 目标.transform;
        if(rb2d == null || cachedTransform == null || 目标xform == null) return;

        if (父技能 != null && 父技能.技能名 == "御雷苦无")
        {
            // Aim points sit above the collider centre by a share of its half height: 35% for
            // 御雷苦无, 25% for 魔丸, 20% for 球状闪电. Without a collider, the 御雷苦无 aims 0.35 above the
            // pivot.
            Vector3 锁定位置 = 目标xform.position;
            Collider2D 目标碰撞 = _缓存目标碰撞体;
            if (目标碰撞 != null)
            {
                Bounds bounds = 目标碰撞.bounds;
                锁定位置 = new Vector3(bounds.center.x, bounds.center.y + bounds.extents.y * 0.35f, 锁定位置.z);
            }
            else
            {
                锁定位置 += new Vector3(0, +0.35f, 0);
            }

            if (rb2d.bodyType != RigidbodyType2D.Kinematic)
            {
                rb2d.bodyType = RigidbodyType2D.Kinematic;
            }
            rb2d.gravityScale = 0f;
            rb2d.angularVelocity = 0f;
            更新御雷苦无反重力飞行(锁定位置);
        }
        else if(GetComponent<魔丸初始化>()!=null)
        {
            Vector3 锁定位置 = 目标xform.position;
            Collider2D 目标碰撞 = _缓存目标碰撞体;
            if (目标碰撞 != null)
            {
                Bounds bounds = 目标碰撞.bounds;
                锁定位置 = new Vector3(bounds.center.x, bounds.center.y + bounds.extents.y * 0.25f, 锁定位置.z);
            }
            更新魔丸贝塞尔飞行(锁定位置);
        }
        else if (父技能 != null && 父技能.技能名 == "球状闪电")
        {
            Vector3 目标坐标 = 目标xform.position;
            Collider2D 目标碰撞 = _缓存目标碰撞体;
            if (目标碰撞 != null)
            {
                Bounds bounds = 目标碰撞.bounds;
                目标坐标 = new Vector3(bounds.center.x, bounds.center.y + bounds.extents.y * 0.2f, 目标坐标.z);
            }

            Vector2 与目标偏移 = (Vector2)(目标坐标 - cachedTransform.position);
            float 目标距离 = 与目标偏移.magnitude;
            if (目标距离 <= 0.001f)
            {
                rb2d.linearVelocity = Vector2.zero;
            }
            else
            {
                // Spin is 760°/s. The wrap at 3600 is a multiple of 360, so the wrap causes no
                // jump in direction.
                螺旋追踪角度 += Time.fixedDeltaTime * 760f;
                if (螺旋追踪角度 > 3600f)
                {
                    螺旋追踪角度 -= 3600f;
                }

                // Spiral radius is 42% of the distance, capped at 1.5, and shrinks further inside
                // 1.25. Example: distance 1 gives 0.42 × 0.8 = 0.336. Inside 0.45 it aims straight
                // at the target and inside 0.8 it speeds up by 25%.
                float 螺旋半径 = Mathf.Clamp(目标距离 * 0.42f, 0f, 1.5f);
                if (目标距离 < 1.25f)
                {
                    螺旋半径 *= 目标距离 / 1.25f;
                }

                float 螺旋弧度 = 螺旋追踪角度 * Mathf.Deg2Rad;
                Vector2 螺旋偏移 = new Vector2(Mathf.Cos(螺旋弧度), Mathf.Sin(螺旋弧度)) * 螺旋半径;
                Vector2 追踪点 = (Vector2)目标坐标 + 螺旋偏移;
                if (目标距离 < 0.45f)
                {
                    追踪点 = (Vector2)目标坐标;
                }

                Vector2 方向 = 追踪点 - (Vector2)cachedTransform.position;
                if (方向.sqrMagnitude < 0.0001f)
                {
                    方向 = 与目标偏移.normalized;
                }
                else
                {
                    方向.Normalize();
                }

                float 速度倍率 = 目标距离 < 0.8f ? 1.25f : 1f;
                rb2d.linearVelocity = 方向 * 子弹速度 * 速度倍率;
                float 角度 = Mathf.Atan2(rb2d.linearVelocity.y, rb2d.linearVelocity.x) * Mathf.Rad2Deg;
                cachedTransform.rotation = Quaternion.Euler(0f, 0f, 角度);
            }
        }
        else
        {
            // Default homing flies straight at the target's pivot. Within 0.01 units it keeps
            // moving right at full speed with zero rotation.
            Vector2 方向 = ((Vector2)目标xform.position - (Vector2)cachedTransform.position);
            float 距离 = 方向.magnitude;
            if (距离 > 0.01f)
            {
                方向 /= 距离;
                rb2d.linearVelocity = 方向 * 子弹速度;
                float 角度 = Mathf.Atan2(方向.y, 方向.x) * Mathf.Rad2Deg;
                cachedTransform.rotation = Quaternion.Euler(0f, 0f, 角度);
            }
            else
            {
                rb2d.linearVelocity = new Vector2(1f, 0f) * 子弹速度;
                cachedTransform.rotation = Quaternion.Euler(0f, 0f, 0f);
            }
        }
        }
        catch (System.Exception e)
        {
            形态 = 子弹形态.直接发射;
        }
    }


}
