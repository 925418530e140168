/*
 * Runs per-physics-step upkeep for combat units and decides when a unit is close enough to cast a
 * skill. FixedUpdate repairs rigidbody state (body type, gravity, velocity), keeps units inside
 * the lane and pulls them to a ground height of -2.7 × 场景缩放, then runs the behaviour state machine
 * on an accumulated interval. The movement helpers turn a wanted direction into a horizontal
 * velocity: a base speed is chosen, multiplied by 0.4, 场景缩放 and a set multiplier, and blended with
 * a cached push away from siblings under the same parent. The range checks compare a per-skill
 * threshold with a horizontal or straight-line distance, both reduced by BOSS body-size
 * allowances, and ranged player units use a safe-distance band to back off, hold or approach.
 */
using System;
using UnityEngine;
using TMPro;
using DG.Tweening;
using System.Linq;
using UnityEngine.UI;
using Steamworks;
using UnityEngine.Tilemaps;
using static GamePlay;
using static character;

public partial class character : CharacterBase {

    /// <summary>
    /// Corrections to position and rigidbody come before the state machine, so 执行状态机逻辑 sees a unit
    /// already on the ground and inside the lane. The velocity stop for locked units comes after
    /// it, so it overrides any velocity the state machine set in the same step.
    /// </summary>
    public virtual void FixedUpdate() {
        if (true_mp < 0) {
            true_mp = 0;
        }
        
        // ==================== 核心稳定性优化 ====================
        // 判定是否为场景内战斗单位（玩家层、敌人层或宠物层）
        bool 是场景内友方单位 = 层级.Instance != null && 
                                (transform.parent == 层级.Instance.玩家层 || 
                                 transform.parent == 层级.Instance.敌人层 || 
                                 transform.parent == 层级.Instance.宠物层);

        // 后台恢复后重置物理状态，防止快速移动
        if (后台恢复待重置状态 && 是场景内友方单位 && 状态 != 角色状态.死亡) {
            // The flag is cleared first, so the reset runs once per restore. Only horizontal
            // velocity is zeroed, so a falling unit keeps falling. The search cooldown and state
            // are reset before 查找目标 picks a fresh target.
            后台恢复待重置状态 = false;
            if (rb != null) {
                rb.linearVelocity = new Vector2(0f, rb.linearVelocity.y);
                rb.WakeUp();
            }
            findCD = 获取当前索敌间隔();
            状态 = 角色状态.闲置;
            查找目标();
        }

        // 玩家允许战斗保底计时（每FixedUpdate累加，不包装在状态机内避免被状态机过滤）
        更新玩家允许战斗保底(Time.fixedDeltaTime);
        
        // 二次防护：强制限制本地坐标在 ±8f 以内
        if (是场景内友方单位 && transform.localPosition.x > 8f) {
            // Crossing +8 snaps the unit to 6, not to 8, so it lands 2 units inside the limit. The
            // -8 case below mirrors this with -6.
            transform.localPosition = new Vector3(6f, transform.localPosition.y, transform.localPosition.z);
        }
        if (是场景内友方单位 && transform.localPosition.x < -8f) {
            transform.localPosition = new Vector3(-6f, transform.localPosition.y, transform.localPosition.z);
        }
        if (是场景内友方单位 && transform.localPosition.y < -5f) {
            // Ground height scales with the scene, for example 场景缩放 1.5 gives -4.05. Vertical
            // velocity is zeroed so the unit does not sink past it again on the next step.
            float 地面限制Y = -2.7f * (设置 != null ? 设置.场景缩放 : 1f);
            transform.localPosition = new Vector3(transform.localPosition.x, 地面限制Y, transform.localPosition.z);
            if (rb != null) {
                rb.linearVelocity = new Vector2(rb.linearVelocity.x, 0f);
            }
        }

        // 宠物地面限制：宠物不会低于玩家所在的地面高度
        if (类型 == 角色类型.宠物 && !使用自定义移动控制 && GamePlay.Instance.战斗模式 && 层级.Instance != null && transform.parent == 层级.Instance.宠物层 && rb != null) {
            // Pets in the pet layer need gravity to fall back to their ground line, so a gravity
            // scale of 0 is restored to 1.
            if (rb.gravityScale == 0f) {
                rb.gravityScale = 1f;
            }

            // The unscaled -2.7 is only a fallback. With a player present, the pet ground becomes
            // the first player child's world Y converted into the pet layer's local space, then
            // raised by the 哮天犬 standing lift.
            float 宠物地面Y = -2.7f;
            if (层级.Instance.玩家层 != null && 层级.Instance.玩家层.childCount > 0) {
                Vector3 玩家世界位置 = 层级.Instance.玩家层.GetChild(0).position;
                宠物地面Y = 层级.Instance.宠物层.InverseTransformPoint(玩家世界位置).y;
            }
            宠物地面Y += 东方神话效果辅助.获取哮天犬站立抬高(this);

            // The clamp applies only while the pet is still or moving down, so an upward jump from
            // the ground line is not cancelled.
            if (transform.localPosition.y <= 宠物地面Y && rb.linearVelocity.y <= 0f) {
                rb.linearVelocity = new Vector2(rb.linearVelocity.x, 0f);
                if (transform.localPosition.y < 宠物地面Y) {
                    Vector3 dy = transform.localPosition;
                    dy.y = 宠物地面Y;
                    transform.localPosition = dy;
                }
            }
        }

        // 跳跃状态保护机制
        if (正在跳跃) {
            // 如果跳跃超过1秒，强制结束跳跃
            if (_跳跃开始时间 <= 0f || Time.time - _跳跃开始时间 > 1f) {
                // A jump with no recorded start time (≤ 0) or older than 1 second is ended.
                // Players get gravity by layer (1 in the player layer, otherwise 0), and other
                // units get back the gravity saved before the jump.
                正在跳跃 = false;
                _跳跃开始时间 = -1f;
                // 玩家按所在层恢复重力，其他角色恢复跳跃前的重力值
                if (rb != null && 类型 == 角色类型.玩家 && 层级.Instance != null) {
                    rb.gravityScale = (transform.parent == 层级.Instance.玩家层) ? 1f : 0f;
                } else if (rb != null) {
                    rb.gravityScale = _跳跃前重力;
                }
            }
        }

        // 玩家层角色刚体修正检查
        if (层级.Instance != null && rb != null && 
            transform.parent == 层级.Instance.玩家层 && !伊甸园睡觉倒地中) {
            
            // 确保刚体处于动态状态（Dynamic），保证物理正常
            if (rb.bodyType != RigidbodyType2D.Dynamic) {
                // These three checks rerun every step for the player layer unless 伊甸园睡觉倒地中 is set.
                // Any other code that makes such a body kinematic, unsimulated or weightless is
                // overwritten on the next physics step.
                rb.bodyType = RigidbodyType2D.Dynamic;
            }

            // 确保刚体启用
            if (!rb.simulated) {
                rb.simulated = true;
            }
            
            // 重力恢复
            if (rb.gravityScale != 1f) {
                rb.gravityScale = 1f;
            }
        }

        // 防止敌人（怪物/BOSS）重力被异常设置为0
        if ((类型 == 角色类型.怪物 || 类型 == 角色类型.BOSS)) {
            // Only enemies under the enemy layer are checked. Any gravity scale below 0.5 is
            // treated as broken and reset to 1.
            if (层级.Instance != null && rb != null && 
                transform.parent == 层级.Instance.敌人层 &&
                rb.gravityScale < 0.5f) {
                rb.gravityScale = 1f;
            }
        }

        // ==================== 健壮的玩家角色地面保护机制 ====================
        // 施加持续的向下力，防止玩家角色漂浮，确保走在地板上（不是行走在空气中）
        if (是场景内友方单位 && rb != null && 状态 != 角色状态.死亡 && !正在跳跃 && !使用自定义移动控制) {
            // At scale 1 the trigger height is -2.7 + 1.1 = -1.6. Above it, downward velocity is
            // held at least at -1.5. After 0.8 s in the air, the unit is also moved 0.25 × scale
            // lower each step, but never below the ground line. Landing or any excluded case
            // resets the timer.
            float 场景缩放 = 设置 != null ? 设置.场景缩放 : 1f;
            float 地面限制Y = -2.7f * 场景缩放;
            float 地面容差 = 1.1f * 场景缩放;
            
            if (transform.localPosition.y > 地面限制Y + 地面容差) {
                玩家悬空计时器 += Time.fixedDeltaTime;
                // 施加持续的向下力让角色掉落到地面（统一使用 linearVelocity）
                if (rb.linearVelocity.y > -1.5f) {
                    rb.linearVelocity = new Vector2(rb.linearVelocity.x, -1.5f);
                }
                // 如果悬空时间超过阈值，强制修正位置，保证行走在地板上
                if (玩家悬空计时器 >= 0.8f) {
                    Vector3 fixPos = transform.localPosition;
                    fixPos.y = Mathf.Max(地面限制Y, fixPos.y - 0.25f * 场景缩放);
                    transform.localPosition = fixPos;
                }
            } else {
                玩家悬空计时器 = 0f;
            }
        } else {
            玩家悬空计时器 = 0f;
        }
        
        // 状态机执行条件：战斗模式下，处于低位置或为玩家、宠物、怪物、BOSS 的场景内单位
        bool 强制执行状态机 = GamePlay.Instance.战斗模式 && (
            transform.localPosition.y < -1f ||
            类型 == 角色类型.宠物 ||
            类型 == 角色类型.玩家 ||
            类型 == 角色类型.怪物 ||
            类型 == 角色类型.BOSS
        ) && !使用自定义行为状态机 && !处于强制位移锁定() && 允许行为 && 是场景内友方单位;

        // ==================== 状态机逻辑 ====================
        if (强制执行状态机) {
            // The timer sums fixed steps and fires once it reaches the current interval, passing
            // the summed time as dt. For example, with a 0.1 interval and 0.02 steps, the fifth
            // step fires with dt ≈ 0.1. When the gate is closed the timer is zeroed, so a later
            // reopen starts a fresh interval.
            状态机更新计时器 += Time.fixedDeltaTime;
            if (状态机更新计时器 >= 获取当前状态机更新间隔()) {
                float dt = 状态机更新计时器;
                状态机更新计时器 = 0f;
                执行状态机逻辑(dt);
            }
        } else {
            // 不执行状态机时，清零计时器
            状态机更新计时器 = 0f;
        }

        // 拥有技能且未被锁定时恢复行为
        if (普攻 != null || 战技 != null || 终结技 != null) {
            // Any unit with at least one skill is switched back to 允许行为 each step unless it is
            // dead, waiting to wake or displacement-locked. This block only sets the flag to true
            // and never clears it.
            if (状态 != 角色状态.死亡 && !等待唤醒 && !处于强制位移锁定()) {
                允许行为 = true;
            }
        }

        // 跨场景残留浮空修复：战斗模式下，如果角色垂直位置高于标准地面（非正常跳跃引起的），将其拉回标准地面（统一使用 linearVelocity）
        if (GamePlay.Instance.战斗模式 && 是场景内友方单位 && rb != null && !正在跳跃) {
            // Pets under the pet layer are skipped because they use the player-relative ground
            // above. Other in-scene units more than 0.05 above ground are snapped straight down in
            // combat mode. That makes the gradual pull above matter mainly outside combat mode.
            if (类型 != 角色类型.宠物 || 层级.Instance == null || transform.parent != 层级.Instance.宠物层) {
                float 场景缩放1 = 设置 != null ? 设置.场景缩放 : 1f;
                float 标准地面Y_跨场景 = -2.7f * 场景缩放1;
                if (transform.localPosition.y > 标准地面Y_跨场景 + 0.05f) {
                    Vector3 dy = transform.localPosition;
                    dy.y = 标准地面Y_跨场景;
                    transform.localPosition = dy;
                    if (rb.linearVelocity.y > 0f) {
                        rb.linearVelocity = new Vector2(rb.linearVelocity.x, 0f);
                    }
                }
            }
        }

        // 在状态机不执行时（比如眩晕冻结时），停止刚体的横移速度
        if ((处于强制位移锁定() || !允许行为) && GamePlay.Instance.战斗模式 && rb != null) {
            // In-scene units keep their vertical velocity so gravity still acts on them. Units
            // outside the three layers are stopped completely.
            if (是场景内友方单位) {
                rb.linearVelocity = new Vector2(0f, rb.linearVelocity.y);
            } else {
                rb.linearVelocity = Vector2.zero;
            }
        }

        同步原生存列帧移动动画();
    }

    /// <summary>
    /// Eden players always get 2. Otherwise true_移动速度 is used, falling back to max(移动速度, 速度记录) when
    /// it is 0.05 or less, then floored at 0.05. Players and player-team pets are capped at 3. For
    /// example, true 0, 移动速度 4 and 速度记录 2 give 4, and a player is then capped to 3.
    /// </summary>
    private float 获取当前有效移动速度() {
        if (类型 == 角色类型.玩家 && 当前在伊甸园()) {
            return 2f;
        }

        float 有效速度 = true_移动速度;
        if (有效速度 <= 0.05f) {
            有效速度 = Mathf.Max(移动速度, 速度记录);
        }

        有效速度 = Mathf.Max(0.05f, 有效速度);

        // 玩家目视修正：统一降低玩家角色及玩家的宠物移动速度
        if (类型 == 角色类型.玩家 || (类型 == 角色类型.宠物 && 角色队伍 == 队伍.玩家)) {
            有效速度 = Mathf.Min(有效速度, 3f);
        }

        return 有效速度;
    }

    /// <summary>
    /// The dungeon enum is checked first. Failing that, the scene held by the 战斗画面 component
    /// decides, and a missing hierarchy counts as not in Eden.
    /// </summary>
    private static bool 当前在伊甸园() {
        if (外域管理.当前副本 == 外域管理.外域副本.伊甸园) {
            return true;
        }
        if (层级.Instance == null || 层级.Instance.战斗画面 == null) {
            return false;
        }
        战斗画面 战斗画面 = 层级.Instance.战斗画面.GetComponent<战斗画面>();
        return 战斗画面 != null && 外域管理.是伊甸园场景(战斗画面.当前场景);
    }
    
    public float 获取实际横向移动速度() {
        return 计算横向移动速度值(获取当前有效移动速度());
    }

    /// <summary>
    /// Pets count here whatever team they are on, and so do units of the 怪物 team of any type.
    /// </summary>
    private bool 是敌方AI移动单位() {
        return 角色队伍 == 队伍.怪物 ||
               类型 == 角色类型.怪物 ||
               类型 == 角色类型.BOSS ||
               类型 == 角色类型.宠物;
    }

    private float 获取横向移动速度换算系数() {
        return 0.4f;
    }

    /// <summary>
    /// The base is floored at 0.05 before scaling. For example, base 3 × 0.4 × 场景缩放 1.5 ×
    /// multiplier 1 = 1.8. Eden players skip the set multiplier so their speed stays fixed.
    /// </summary>
    private float 计算横向移动速度值(float 基础移动速度值) {
        float 场景缩放 = 设置 != null ? 设置.场景缩放 : 1f;
        // 伊甸园固定玩家移速为 2，玩家移速不因冰霜巨人套装倍率变化（仅伊甸园）
        float 移速倍率 = (类型 == 角色类型.玩家 && 当前在伊甸园()) ? 1f : 冰霜巨人套装.获取移速倍率(this);
        return Mathf.Max(0.05f, 基础移动速度值) * 获取横向移动速度换算系数() * 场景缩放 * 移速倍率;
    }
    
    // Boid分离力与移动方向叠加，得到平滑的横向移动速度
    private Vector2 计算融合移动速度(Vector2 基础移动方向, float 排斥力度系数 = 0.45f) {
        // Only the horizontal heading matters. A near-zero direction becomes zero, so a unit with
        // nowhere to go can still be pushed apart by neighbours.
        基础移动方向.y = 0f;
        if (基础移动方向.sqrMagnitude > 0.0001f) {
            基础移动方向.Normalize();
        } else {
            基础移动方向 = Vector2.zero;
        }

        Transform 父级 = transform.parent;
        Vector2 排斥力 = Vector2.zero;
        if (父级 != null) {
            // 缓存优化：父级分离缓存，按缓存间隔更新一次
            if (_分离缓存层 == 父级 && _分离缓存层子数 == 父级.childCount && Time.time - _分离缓存时间戳 <= 获取当前分离缓存间隔()) {
                排斥力 = _分离缓存排斥力 * 排斥力度系数;
            } else {
                Vector2 纯排斥 = Vector2.zero;
                int 邻居数 = 0;
                int 我的顺序 = transform.GetSiblingIndex();

                for (int i = 0; i < 父级.childCount; i++) {
                    Transform 兄弟 = 父级.GetChild(i);
                    if (兄弟 == transform || 兄弟 == null) continue;
                    GameObject 兄弟对象 = 兄弟.gameObject;
                    if (!兄弟对象.activeInHierarchy) continue;

                    character 邻居 = 兄弟对象.GetComponent<character>();
                    // Inactive, dead or zero-HP siblings and non-character children exert no push.
                    if (邻居 == null || 邻居.状态 == 角色状态.死亡 || 邻居.true_hp <= 0) continue;

                    float 距离 = Mathf.Abs(transform.position.x - 兄弟.position.x);
                    if (距离 >= 分离检测半径) continue;

                    float 方向x = transform.position.x - 兄弟.position.x;
                    // For overlapping units, the one with the higher or equal sibling index is
                    // pushed right (+1) and the lower one left. Two stacked units therefore split
                    // in opposite directions instead of both moving the same way.
                    if (Mathf.Abs(方向x) < 0.005f) {
                        // 横向几乎重合时按兄弟顺序决定排斥方向
                        方向x = 我的顺序 >= 兄弟.GetSiblingIndex() ? 1f : -1f;
                    }

                    // The push falls off linearly with distance. For example, a 0.25 gap with a
                    // radius of 1 gives strength 0.75, and anything at or beyond the radius was
                    // already skipped.
                    float 强度 = 1f - Mathf.Clamp01(距离 / 分离检测半径);
                    纯排斥 += new Vector2(Mathf.Sign(方向x) * 强度, 0f);
                    邻居数++;
                }

                _分离缓存层 = 父级;
                _分离缓存层子数 = 父级.childCount;
                _分离缓存时间戳 = Time.time;
                // Averaging over neighbours keeps the push length at most 1, however crowded the
                // layer is.
                _分离缓存排斥力 = 邻居数 > 0 ? 纯排斥 / 邻居数 : Vector2.zero;
                排斥力 = _分离缓存排斥力 * 排斥力度系数;
            }
        }
        
        // 宠物站位排斥力抑制：靠近左右边界（±7）时平滑削弱排斥力
        if (类型 == 角色类型.宠物 && Mathf.Abs(排斥力.x) > 0.001f) {
            // Only a push toward the nearer edge is weakened. For example, at scale 1 a pet at x =
            // 6 is 1 from the +7 edge inside a 2-wide zone, so a rightward push is halved, and at
            // x ≥ 7 it becomes 0.
            float 场景缩放 = 设置 != null ? 设置.场景缩放 : 1f;
            float 边界平滑区 = 2f * 场景缩放;
            float 右边界距离 = 7f * 场景缩放 - transform.localPosition.x;
            float 左边界距离 = transform.localPosition.x + 7f * 场景缩放;
            if (排斥力.x > 0f && 右边界距离 < 边界平滑区) {
                排斥力.x *= Mathf.Clamp01(右边界距离 / 边界平滑区);
            } else if (排斥力.x < 0f && 左边界距离 < 边界平滑区) {
                排斥力.x *= Mathf.Clamp01(左边界距离 / 边界平滑区);
            }
        }

        Vector2 融合速度 = 基础移动方向 + 排斥力;
        融合速度.y = 0f;

        if (融合速度.sqrMagnitude < 0.0001f) {
            return Vector2.zero;
        }

        // Clamping to length 1 before applying speed means direction plus push never moves the
        // unit faster than its normal horizontal speed.
        融合速度 = Vector2.ClampMagnitude(融合速度, 1f);
        return 融合速度 * 计算横向移动速度值(获取当前有效移动速度());
    }

    private void 设置平滑横向速度(float 目标横向速度) {
        if (rb == null) {
            return;
        }

        float 最终横向速度;
        // Native-animation monsters and BOSSes get the target speed at once. Everything else eases
        // toward it over about 0.08 s, with 横向速度平滑速度 carrying the damping state between calls.
        // Results below the scaled dead zone become exactly 0.
        if (模式 == 动画模式.原生 && (类型 == 角色类型.怪物 || 类型 == 角色类型.BOSS)) {
            最终横向速度 = 目标横向速度;
        } else {
            最终横向速度 = Mathf.SmoothDamp(rb.linearVelocity.x, 目标横向速度, ref 横向速度平滑速度, 0.08f, Mathf.Infinity,Time.fixedDeltaTime);
        }
        
        float 场景缩放 = 设置 != null ? 设置.场景缩放 : 1f;
        if (Mathf.Abs(最终横向速度) < 横向速度死区 * 场景缩放) {
            最终横向速度 = 0f;
        }

        rb.linearVelocity = new Vector2(最终横向速度, rb.linearVelocity.y);
        if (Mathf.Abs(最终横向速度) > 0.001f) {
            rb.WakeUp();
        }
    }

    /// <summary>
    /// With no target, the direction is zero, so only the separation push (0.45 × multiplier) moves
    /// the unit.
    /// </summary>
    private Vector2 计算近战移动与防重叠速度(float 排斥力度倍率 = 1f) {
        Vector2 方向 = Vector2.zero;
        if (目标 != null) {
            方向 = (Vector2)(目标.transform.position - transform.position);
            方向.y = 0f;
        }

        return 计算融合移动速度(方向, 0.45f * 排斥力度倍率);
    }

    /// <summary>
    /// Only player-team units that are not pets keep a safe distance. They must also be using a
    /// mid-range or ranged skill that checks distance and not be facing a training dummy.
    /// </summary>
    private bool 应使用远程安全距离移动(SkillBase 技能) {
        if (技能 == null) {
            return false;
        }
        if (角色队伍 != 队伍.玩家 || 类型 == 角色类型.宠物) {
            return false;
        }
        if (当前目标是木桩()) {
            return false;
        }
        if (技能.无需目标距离判定()) {
            return false;
        }

        return 技能.攻击距离 == SkillBase.距离.中距离 || 技能.攻击距离 == SkillBase.距离.远程;
    }

    /// <summary>
    /// The safe distance is 62% (mid-range) or 72% (ranged) of the cast threshold, clamped to [0.35
    /// × scale, max(0.45 × scale, cast − 0.08 × scale)]. For example, a ranged cast threshold of
    /// 0.9 at scale 1 gives 0.648, inside [0.35, 0.82].
    /// </summary>
    private float 获取远程安全距离阈值(SkillBase 技能) {
        float 场景缩放 = 设置 != null ? 设置.场景缩放 : 1f;
        if (技能 == null) {
            return 0.45f * 场景缩放;
        }

        float 施法阈值 = 获取施法判定距离阈值(技能);
        float 安全阈值 = 技能.攻击距离 == SkillBase.距离.中距离 ? 施法阈值 * 0.62f :
                         (技能.攻击距离 == SkillBase.距离.远程 ? 施法阈值 * 0.72f : 施法阈值);
        return Mathf.Clamp(安全阈值, 0.35f * 场景缩放, Mathf.Max(0.45f * 场景缩放, 施法阈值 - 0.08f * 场景缩放));
    }

    /// <summary>
    /// Players may back off only when another living player exists. Non-pet units of any other type
    /// always may.
    /// </summary>
    private bool 应允许远程安全距离后撤(SkillBase 技能) {
        if (技能 == null) {
            return false;
        }
        if (类型 == 角色类型.宠物) {
            return false;
        }

        if (类型 == 角色类型.玩家) {
            // 玩家角色仅当场景中还有其他存活玩家角色时才允许后撤
            if (!场景中存在其他存活玩家角色()) {
                return false;
            }
            return true;
        }

        return true;
    }

    private bool 场景中存在其他存活玩家角色() {
        if (层级.Instance == null || 层级.Instance.玩家层 == null) {
            return false;
        }

        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++) {
            Transform 玩家节点 = 层级.Instance.玩家层.GetChild(i);
            if (玩家节点 == null || 玩家节点 == transform) {
                continue;
            }

            character 玩家角色 = 玩家节点.GetComponent<character>();
            if (玩家角色 == null || 玩家角色.类型 != 角色类型.玩家 || 玩家角色.状态 == 角色状态.死亡 || 玩家角色.true_hp <= 0) {
                continue;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// The unit steps away only when within 0.12 × scale. When the target is straight above or
    /// below, the facing direction picks the side. Speed is 18% of normal, but at least 0.03 ×
    /// scale.
    /// </summary>
    private Vector2 计算玩家远程贴身微调速度(Vector2 方向, float 横向距离) {
        float 场景缩放 = 设置 != null ? 设置.场景缩放 : 1f;
        float 微调阈值 = 0.12f * 场景缩放;
        if (横向距离 > 微调阈值) {
            return Vector2.zero;
        }

        float 反方向符号 = -Mathf.Sign(方向.x);
        if (Mathf.Abs(反方向符号) < 0.001f) {
            反方向符号 = 朝向右 ? -1f : 1f;
        }

        float 微调速度 = Mathf.Max(0.03f * 场景缩放, 计算横向移动速度值(获取当前有效移动速度()) * 0.18f);
        return new Vector2(反方向符号 * 微调速度, 0f);
    }

    /// <summary>
    /// The bands use the raw horizontal gap, while the cast check subtracts body allowances. For
    /// example, with safe 0.648 and tolerance 0.08 the unit retreats below 0.568, stops if 仅在过近时后撤
    /// is set, and otherwise approaches until 已处于技能施法距离 holds.
    /// </summary>
    private Vector2 计算远程移动与安全距离速度(SkillBase 技能, bool 仅在过近时后撤) {
        if (目标 == null) {
            return Vector2.zero;
        }

        Vector2 方向 = (Vector2)(目标.transform.position - transform.position);
        方向.y = 0f;
        if (!应使用远程安全距离移动(技能)) {
            return 计算融合移动速度(方向, 0.45f * 0.55f);
        }

        float 场景缩放 = 设置 != null ? 设置.场景缩放 : 1f;
        float 横向距离 = Mathf.Abs(方向.x);
        float 安全阈值 = 获取远程安全距离阈值(技能);
        float 容差 = 0.08f * 场景缩放;
        bool 允许后撤 = 应允许远程安全距离后撤(技能);

        if (横向距离 < 安全阈值 - 容差) {
            if (!允许后撤) {
                // 不允许后撤时，玩家角色仅在贴身时进行极轻微的反向微调
                return 计算玩家远程贴身微调速度(方向, 横向距离);
            }

            Vector2 后撤方向 = new Vector2(-Mathf.Sign(方向.x), 0f);
            if (Mathf.Abs(后撤方向.x) < 0.001f) {
                后撤方向.x = 朝向右 ? -1f : 1f;
            }
            return 计算融合移动速度(后撤方向, 0.45f * 0.55f);
        }

        if (仅在过近时后撤) {
            return Vector2.zero;
        }

        if (!已处于技能施法距离(技能)) {
            return 计算融合移动速度(方向, 0.45f * 0.55f);
        }

        return Vector2.zero;
    }

    /// <summary>
    /// Units outside the three combat layers are left alone. Pets only stand still or take the
    /// shadow-clone pull-back speed. Other units pick a direction toward the centre (x &gt; 0 walks
    /// left) and hold it for 1–2 s.
    /// </summary>
    public void 执行闲逛() {
        if (层级.Instance == null) {
            return;
        }
        if (transform.parent != 层级.Instance.玩家层 && 
            transform.parent != 层级.Instance.敌人层 && 
            transform.parent != 层级.Instance.宠物层) {
            return;
        }

        switch (模式) {
            case 动画模式.原生:
                设置原生动画移动(false);
                break;
            case 动画模式.SPUM:
                _prefabs.PlayAnimation(PlayerState.IDLE, 0);
                break;
        }

        if (类型 == 角色类型.宠物) {
            if (允许行为 && rb != null) {
                if (尝试获取影分身拉回速度(out float 拉回速度)) {
                    rb.linearVelocity = new Vector2(拉回速度, rb.linearVelocity.y);
                } else {
                    rb.linearVelocity = new Vector2(0f, rb.linearVelocity.y);
                }
            }
            return;
        }

        闲逛倒计时 -= Time.fixedDeltaTime;
        if (闲逛倒计时 <= 0) {
            if (transform.localPosition.x > 0)
                闲逛朝向左 = true;
            else
                闲逛朝向左 = false;
            闲逛倒计时 = UnityEngine.Random.Range(1f, 2f);
        }

        // Players use the capped effective speed, while other units use raw 移动速度. Both go through
        // the same horizontal conversion.
        float 移动速度值 = 类型 == 角色类型.玩家 ? 获取当前有效移动速度() : 移动速度;
        if (闲逛朝向左) {
            transform.localScale = new Vector3(缩放, 缩放, 缩放);
            if (允许行为) {
                rb.linearVelocity = new Vector2(-计算横向移动速度值(移动速度值), rb.linearVelocity.y);
            }
            播放动画(true);
        } else {
            transform.localScale = new Vector3(-缩放, 缩放, 缩放);
            if (允许行为) {
                rb.linearVelocity = new Vector2(计算横向移动速度值(移动速度值), rb.linearVelocity.y);
            }
            播放动画(true);
        }
    }

    /// <summary>
    /// SPUM units map the flag to MOVE or IDLE, and native units pass it to the native animation.
    /// </summary>
    public void 播放动画(bool 是否移动) {
        switch (模式) {
            case 动画模式.原生:
                设置原生动画移动(是否移动);
                break;
            case 动画模式.SPUM:
                if (是否移动)
                    _prefabs.PlayAnimation(PlayerState.MOVE, 0);
                else
                    _prefabs.PlayAnimation(PlayerState.IDLE, 0);
                break;
        }
    }

    /// <summary>
    /// For example, a ranged skill gives 0.9. The third unit in the player layer (index 2) adds an
    /// unscaled 0.1 for 1.0. Own 缩放 1.2 gives 1.2. A BOSS target with 缩放 2 adds clamp(0.18, 0.1,
    /// 0.35) = 0.18 for 1.38. Shadow clones use their own 0.2 × scale base, and close-range skills
    /// against a BOSS shrink, but never below 0.1 × scale.
    /// </summary>
    private float 获取施法判定距离阈值(SkillBase 技能) {
        float 场景缩放 = 设置 != null ? 设置.场景缩放 : 1f;
        if (技能 == null) {
            return 0.22f * 场景缩放;
        }
        if (当前目标是木桩()) {
            return 获取木桩近身施法距离阈值();
        }
        if (是影分身单位()) {
            float 影分身阈值 = 0.2f * 场景缩放;
            if (缩放 > 1f) {
                影分身阈值 *= 缩放;
            }

            if (目标 != null && 目标.TryGetComponent<character>(out character 影分身目标角色) && 影分身目标角色.类型 == 角色类型.BOSS) {
                float 影分身BOSS体型补偿 = Mathf.Clamp((影分身目标角色.缩放 - 1f) * 0.1f * 场景缩放, 0f, 0.15f * 场景缩放);
                影分身阈值 = Mathf.Max(0.1f * 场景缩放, 影分身阈值 - 影分身BOSS体型补偿);
            }
            return 影分身阈值;
        }

        float 阈值 = 1f * 场景缩放;
        switch (技能.攻击距离) {
            case SkillBase.距离.近战: 阈值 = 0.2f * 场景缩放; break;       // 近战贴身攻击（压至 0.2，实现站在贴边触发近战）
            case SkillBase.距离.中近: 阈值 = 0.4f * 场景缩放; break;
            case SkillBase.距离.中距离: 阈值 = 0.7f * 场景缩放; break;
            case SkillBase.距离.远程: 阈值 = 0.9f * 场景缩放; break;
            case SkillBase.距离.全屏: 阈值 = 999f; break;
        }

        // 玩家队伍：靠后的玩家判定距离稍大一点
        if (层级.Instance != null && transform.parent == 层级.Instance.玩家层) {
            阈值 += 0.05f * transform.GetSiblingIndex();
        }

        // 自身体型越大判定距离越大
        if (缩放 > 1f) {
            阈值 *= 缩放;
        }

        // 对 BOSS 施法时按 BOSS 体型补偿：近距离技能缩小阈值，其他技能增大阈值
        float 场景缩放2 = 设置 != null ? 设置.场景缩放 : 1f;
        if (目标 != null && 目标.TryGetComponent<character>(out character 施法目标角色) && 施法目标角色.类型 == 角色类型.BOSS) {
            bool 是近距离技能 = 技能.攻击距离 == SkillBase.距离.近战 || 技能.攻击距离 == SkillBase.距离.中近;
            float BOSS体型缩放 = 施法目标角色.缩放;
            if (是近距离技能) {
                float 近战体型补偿 = Mathf.Clamp((BOSS体型缩放 - 1f) * 0.1f * 场景缩放2, 0f, 0.15f * 场景缩放2);
                阈值 = Mathf.Max(0.1f * 场景缩放2, 阈值 - 近战体型补偿);
            } else {
                float 远程体型补偿 = Mathf.Clamp((BOSS体型缩放 - 1f) * 0.18f * 场景缩放2, 0.1f * 场景缩放2, 0.35f * 场景缩放2);
                阈值 += 远程体型补偿;
            }
        }

        return 阈值;
    }

    /// <summary>
    /// The branches mirror the skip rules for summons, heals and self-cast skills. Only the last
    /// branch computes the threshold.
    /// </summary>
    private string 获取施法距离判定日志(SkillBase 技能, bool 在施法距离内) {
        float 当前目标距离 = 获取目标距离();
        if (技能 == null) {
            return $"inRange={在施法距离内}, targetDistance={当前目标距离:F3}, castDistance=null, rule=no-skill";
        }
        if (技能.类型 == SkillBase.技能类型.召唤) {
            return $"inRange={在施法距离内}, targetDistance={当前目标距离:F3}, castDistance=SKIP, rule=召唤技能免距离判定";
        }
        if (技能.是治疗技能) {
            return $"inRange={在施法距离内}, targetDistance={当前目标距离:F3}, castDistance=SKIP, rule=治疗技能免距离判定";
        }
        if (技能.无需目标距离判定()) {
            return $"inRange={在施法距离内}, targetDistance={当前目标距离:F3}, castDistance=SKIP, rule=自身施法技能免距离判定";
        }
        return $"inRange={在施法距离内}, targetDistance={当前目标距离:F3}, castDistance={获取施法判定距离阈值(技能):F3}, rule=距离阈值比较";
    }

    /// <summary>
    /// A null skill and the four graded ranges use horizontal distance. Any other range, such as
    /// 全屏, uses straight-line distance.
    /// </summary>
    private bool 技能按横向距离判定(SkillBase 技能) {
        if (技能 == null) {
            return true;
        }

        return 技能.攻击距离 == SkillBase.距离.近战 ||
               技能.攻击距离 == SkillBase.距离.中近 ||
               技能.攻击距离 == SkillBase.距离.中距离 ||
               技能.攻击距离 == SkillBase.距离.远程;
    }

    private float 获取技能比较距离(SkillBase 技能) {
        if (技能按横向距离判定(技能)) {
            return 获取目标横向距离();
        }
        return 获取目标距离();
    }

    /// <summary>
    /// Skills that skip the distance check count as in range at once, except against a training
    /// dummy or for shadow clones. A dummy target uses 已走到木桩面前 instead. A tie between threshold and
    /// distance counts as in range.
    /// </summary>
    private bool 已处于技能施法距离(SkillBase 技能) {
        if (技能 == null) {
            return false;
        }
        if (技能.无需目标距离判定() && !当前目标是木桩() && !是影分身单位()) {
            return true;
        }
        if (当前目标是木桩()) {
            return 已走到木桩面前();
        }
        return 获取施法判定距离阈值(技能) >= 获取技能比较距离(技能);
    }

    /// <summary>
    /// The pending skill is fetched lazily. If none can be found, the unit is reported as out of
    /// range.
    /// </summary>
    public bool 对比施法距离() {
        if (当前待施法技能 == null) {
            获取待释放技能();
        }
        if (当前待施法技能 == null) {
            return false;
        }
        return 已处于技能施法距离(当前待施法技能);
    }

    /// <summary>
    /// With no target the result is infinity, so every range comparison fails. Body allowances are
    /// subtracted and the result is floored at 0, so overlapping large units read as distance 0.
    /// </summary>
    public float 获取目标横向距离() {
        if (目标 == null) {
            return Mathf.Infinity;
        }
        // 纯横向视觉距离：左右滚动行走时只关心前后方向的跨度，上下Y轴完全不参与计算，防止上下站位影响左右技能释放
        float 横向距离 = Mathf.Abs(目标.transform.position.x - transform.position.x);
        float 自身体型补偿 = 获取角色体型补偿(this);
        float 目标体型补偿 = 0f;
        if (目标.TryGetComponent<character>(out var 目标角色)) {
            目标体型补偿 = 获取角色体型补偿(目标角色);
        }
        return Mathf.Max(0f, 横向距离 - 自身体型补偿 - 目标体型补偿);
    }

    public float 获取目标距离() {
        if (目标 == null) {
            return Mathf.Infinity;
        }

        float 原始距离 = Vector2.Distance(目标.transform.position, transform.position);
        float 自身体型补偿 = 获取角色体型补偿(this);
        float 目标体型补偿 = 0f;
        if (目标.TryGetComponent<character>(out var 目标角色)) {
            目标体型补偿 = 获取角色体型补偿(目标角色);
        }

        float 补偿后距离 = 原始距离 - 自身体型补偿 - 目标体型补偿;
        return Mathf.Max(0f, 补偿后距离);
    }

    /// <summary>
    /// For example, a BOSS with 缩放 3 at scene scale 1 gives 0.3, and a legendary one gives 0.525. A
    /// BOSS with 缩放 below 1 yields a negative allowance, which lengthens the measured distance.
    /// </summary>
    private float 获取角色体型补偿(character 角色) {
        float 场景缩放 = 设置 != null ? 设置.场景缩放 : 1f;

        switch (角色.类型) {
            // BOSS体型补偿与缩放成正比
            case 角色类型.BOSS: {
                float 基础补偿 = (角色.缩放 - 1f) * 0.15f * 场景缩放;
                // 传奇BOSS额外固定补偿
                Monster m = 角色.GetComponent<Monster>();
                if (m != null && m.是传奇BOSS) {
                    float 传奇额外补偿 = 0.22500001f * 场景缩放;
                    return 基础补偿 + 传奇额外补偿;
                }
                return (角色.缩放 - 1f) * 0.15f * 场景缩放;
            }
            // 玩家、宠物、怪物不扣缩放补偿
            default:
                return 0f;
        }
    }

    /// <summary>
    /// Shadow clones count as melee regardless of class. Otherwise only the nine listed classes do.
    /// </summary>
    private bool 是否为近战职业() {
        if (是影分身单位()) {
            return true;
        }

        switch (角色职业) {
            // 战士系
            case 职业.战士:
            case 职业.狂战士:
            case 职业.骑士:
            
            // 刺客系
            case 职业.刺客:
            case 职业.忍者:
            case 职业.暗影猎手:
            
            // 武僧系
            case 职业.武僧:
            case 职业.剑宗:
            case 职业.气宗:
                return true;
            
            default:
                return false;
        }
    }


}
