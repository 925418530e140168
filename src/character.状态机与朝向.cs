/*
 * Drives one character's per-frame combat behaviour: picking a target, choosing a skill, deciding
 * between casting and moving, flipping facing, keeping SPUM animations free of leftover bone
 * poses, and loading talent arrays. 执行状态机逻辑 is the hub: it refreshes 目标 on the findCD cooldown,
 * re-picks 当前待施法技能 through 获取待释放技能 (which first re-enables skill components through 修复子弹不攻击BUG),
 * turns toward the target, then either starts the skill or writes a smoothed horizontal velocity.
 * Facing methods share the 朝向切换冷却 and 反向朝向切换冷却 timers. The animation methods share _已缓存SPUM机动动画
 * and the rest-pose dictionary _spum初始姿势缓存.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class character : CharacterBase
{
    /// <summary>
    /// Runs one state-machine tick. Target and skill selection happen before facing and range
    /// checks, so the range test always sees the freshest target and skill.
    /// </summary>
    private void 执行状态机逻辑(float deltaTime)
    {
        // Dead or hurt characters and characters without a rigidbody skip the whole tick, so no
        // velocity or state is written for them.
        if (状态 == 角色状态.死亡 || 状态 == 角色状态.受伤 || rb == null) return;

        // findCD counts down every tick and is shared by every retarget branch. Each search below
        // resets it to 获取当前索敌间隔.
        findCD -= deltaTime;
        if (类型 == 角色类型.宠物 && Time.time >= 下次宠物强制索敌时间)
        {
            // Pets get a retarget window every 0.1 s, but the search still only runs once findCD
            // has also expired.
            下次宠物强制索敌时间 = Time.time + 0.1f; // 宠物每 0.1 秒强制索敌
            if (findCD <= 0)
            {
                查找目标();
                findCD = 获取当前索敌间隔();
            }
        }
        // A required taunt refresh searches immediately and ignores findCD. A missing or inactive
        // target waits for the cooldown.
        if (是否需要强制刷新嘲讽目标())
        {
            查找目标();
            findCD = 获取当前索敌间隔();
        }
        else if (目标 == null || !目标.activeInHierarchy)
        {
            if (findCD <= 0)
            {
                查找目标();
                findCD = 获取当前索敌间隔();
            }
        }

        // With no target the character idles and only wanders when movement is not
        // custom-controlled.
        if (目标 == null)
        {
            状态 = 角色状态.闲置;
            if (!使用自定义移动控制) 应用闲逛横向位移();
            return;
        }

        // 目标已死亡时重新索敌
        var 目标角色 = 目标.GetComponent<character>();
        if (目标角色 != null)
        {
            // A dead or zero-HP target triggers an immediate search that ignores findCD. If
            // nothing is found, the character falls back to idle.
            if (目标角色.状态 == 角色状态.死亡 || 目标角色.true_hp <= 0)
            {
                查找目标();
                findCD = 获取当前索敌间隔();
                if (目标 == null)
                {
                    状态 = 角色状态.闲置;
                    if (!使用自定义移动控制) 应用闲逛横向位移();
                    return;
                }
            }
        }

        技能选择计时器 -= deltaTime;
        // The skill is re-picked when none is pending, when the pending one is still cooling down
        // (CDkey below CDtime), or every 0.12 s, so a ready higher-priority skill can replace the
        // pending one.
        if (当前待施法技能 == null || 
            当前待施法技能.CDkey < 当前待施法技能.CDtime || 
            技能选择计时器 <= 0)
        {
            获取待释放技能();
            技能选择计时器 = 0.12f;
        }

        设置朝向();

        // Casting starts only when a skill is pending and 对比施法距离 reports the target in range.
        // Otherwise the else branch moves toward the target.
        bool 准备施放 = 当前待施法技能 != null && 对比施法距离();
        if (准备施放)
        {
            状态 = 角色状态.攻击;
            if (类型 == 角色类型.玩家 && 套装层 != null && 套装层.大圣 != null)
            {
                套装层.大圣.尝试进入立棍();
            }

            // 冰霜巨人：按概率对怪物目标施加诸神冻结
            if (类型 == 角色类型.玩家 && 套装层 != null)
            {
                // The freeze roll and the poison roll below each draw their own Random.value, so
                // both can trigger on the same tick. Each needs a living monster-team target.
                float 冻结概率 = 冰霜巨人套装.获取冻结概率(this);
                character 冻结目标 = 目标 != null ? 目标.GetComponent<character>() : null;
                if (冻结概率 > 0f && 冻结目标 != null && 冻结目标.角色队伍 == 队伍.怪物 && 冻结目标.状态 != 角色状态.死亡
                    && UnityEngine.Random.value < 冻结概率)
                {
                    尝试施加诸神冻结(冻结目标);
                }
                // 毒师：按概率对怪物目标施加中毒
                float 叠毒概率 = 毒师套装.获取叠毒概率(this);
                character 中毒目标 = 目标 != null ? 目标.GetComponent<character>() : null;
                if (叠毒概率 > 0f && 中毒目标 != null && 中毒目标.角色队伍 == 队伍.怪物 && 中毒目标.状态 != 角色状态.死亡
                    && UnityEngine.Random.value < 叠毒概率)
                {
                    尝试施加毒师中毒(中毒目标);
                }
            }

            // 诸神黄昏词条：尝试触发变形术
            if (类型 == 角色类型.玩家)
            {
                诸神黄昏词条辅助.尝试触发变形术(this);
            }

            // Velocity priority while casting: shadow-clone pull-back first, then zero against a
            // training dummy, then player blended movement, then ranged safe-distance movement.
            // Any other case keeps zero.
            Vector2 当前移动速度 = Vector2.zero;

            bool 目标是木桩 = 当前目标是木桩();

            // 影分身专属：优先使用拉回速度
            float 强制横向速度;
            if (尝试获取影分身拉回速度(out 强制横向速度))
            {
                当前移动速度 = new Vector2(强制横向速度, 0f);
            }
            else if (目标是木桩)
            {
                当前移动速度 = Vector2.zero;
            }
            else if (类型 == 角色类型.玩家)
            {
                if (当前待施法技能 != null && 应使用远程安全距离移动(当前待施法技能))
                {
                    当前移动速度 = 计算远程移动与安全距离速度(当前待施法技能, true);
                }
                else
                {
                    // 技能施放状态：融合移动速度作为"继续靠近/侧移"的预设速度
                    当前移动速度 = 计算融合移动速度(Vector2.zero, 0.1575f);
                    // 挡位间的死区：速度过小则归零，避免抖
                    float 抖动死区 = 0.015f * (设置 != null ? 设置.场景缩放 : 1f);
                    // The dead zone scales with the scene. With 场景缩放 2 it is 0.03, so a blended x
                    // of 0.02 becomes zero.
                    if (Mathf.Abs(当前移动速度.x) < 抖动死区) 当前移动速度 = Vector2.zero;
                }
            }
            else if (当前待施法技能 != null && 应使用远程安全距离移动(当前待施法技能))
            {
                当前移动速度 = 计算远程移动与安全距离速度(当前待施法技能, true);
            }
            if (使用自定义移动控制)
            {
                // Under custom movement control the rigidbody is held still and the external
                // controller owns position.
                rb.linearVelocity = Vector2.zero;
            }
            else
            {
                设置平滑横向速度(当前移动速度.x);
            }
            // The caster is assigned before 开始释放技能 so the skill acts on behalf of this character.
            当前待施法技能.释放者 = this;
            设置原生动画移动(false);
            当前待施法技能.开始释放技能();
        }
        else
        {
            状态 = 角色状态.移动;
            if (使用自定义移动控制)
            {
                rb.linearVelocity = Vector2.zero;
                return;
            }
            bool 木桩靠近目标 = 当前目标是木桩();
            // Melee-style approach is used for a dummy target, for a shadow clone, or for a skill
            // that ignores target distance or has melee or mid-melee range. Ranged skills use
            // safe-distance movement.
            bool 影分身近战靠近目标 = 木桩靠近目标 || 是影分身单位()
                || (当前待施法技能 != null && (当前待施法技能.无需目标距离判定()
                    || 当前待施法技能.攻击距离 == SkillBase.距离.近战
                    || 当前待施法技能.攻击距离 == SkillBase.距离.中近));
            Vector2 移动速度;
            // 近战（无需目标距离判定 / 无距离 / 中近）或木桩目标：按近战方式靠近，木桩目标减速靠近
            if (影分身近战靠近目标)
            {
                // Against a dummy the approach runs at 0.1× speed.
                float 靠近速度倍率 = 木桩靠近目标 ? 0.1f : 1f;
                移动速度 = 计算近战移动与防重叠速度(靠近速度倍率);
            }
            else
            {
                移动速度 = 计算远程移动与安全距离速度(当前待施法技能, false);
            }

            // 怪物近战瞬移：距离目标超过接触距离时，直接瞬移到目标身侧
            if ((角色队伍 == 队伍.怪物 && 目标 != null) && 影分身近战靠近目标
                && 外域管理.近战敌人瞬移(this))
            {
                float 瞬移附加场景缩放 = 设置 != null ? 设置.场景缩放 : 1f;
                float 与目标横向距离 = Mathf.Abs(目标.transform.position.x - transform.position.x);
                float 接触阈值 = 获取施法判定距离阈值(当前待施法技能);
                // Example: threshold 1 and scene scale 1 mean a teleport happens once the
                // horizontal gap exceeds 1.5. The character lands 0.3 scene units beside the
                // target.
                if (与目标横向距离 > 接触阈值 + 0.5f * 瞬移附加场景缩放)
                {
                    // The side offset is −0.3 when 朝向右 is set and +0.3 otherwise, scaled by scene
                    // scale.
                    float 对位目标X = 目标.transform.position.x + (朝向右 ? -0.3f : 0.3f) * 瞬移附加场景缩放;
                    Vector3 瞬移位置 = new Vector3(对位目标X, transform.position.y, transform.position.z);
                    transform.position = 瞬移位置;
                    // 瞬移后重置速度
                    if (rb != null) rb.linearVelocity = Vector2.zero;
                    设置平滑横向速度(0f);
                    设置朝向();
                    // After a teleport the tick ends with zero velocity and refreshed facing, so
                    // normal movement does not run this tick.
                    return;  // 完成瞬移，跳过本帧常规移动
                }
            }

            // 未进入技能距离且速度被锁死时，给予朝目标的最小横向速度
            if (角色队伍 == 队伍.怪物 || 类型 == 角色类型.玩家)
            {
                if (目标 != null && 当前待施法技能 != null)
                {
                    float 场景缩放 = 设置 != null ? 设置.场景缩放 : 1f;
                    bool 已在技能距离内 = 已处于技能施法距离(当前待施法技能);
                    // A near-zero x while still out of skill range means the movement calculation
                    // stalled, for example when pulled both ways.
                    bool 速度被双向锁死 = Mathf.Abs(移动速度.x) < 0.015f * 场景缩放;
                    if (!已在技能距离内 && 速度被双向锁死)
                    {
                        float 朝向符号 = Mathf.Sign(目标.transform.position.x - transform.position.x);
                        if (Mathf.Abs(朝向符号) < 0.001f) 朝向符号 = 朝向右 ? 1f : -1f;
                        float 当前有效速度 = 获取当前有效移动速度();
                        // Example: scene scale 1 and a lateral speed of 0.4 give max(0.08, 0.14) =
                        // 0.14 toward the target.
                        float 最小侧移速度 = Mathf.Max(0.08f * 场景缩放, 计算横向移动速度值(当前有效速度) * 0.35f);
                        移动速度.x = 朝向符号 * 最小侧移速度;
                    }
                }
            }

            // 影分身专属：优先使用拉回速度
            float 强制横向速度;
            // The shadow-clone pull-back is applied last, so it overrides every computed approach
            // speed.
            if (尝试获取影分身拉回速度(out 强制横向速度))
            {
                移动速度.x = 强制横向速度;
            }

            设置平滑横向速度(移动速度.x);
            // Facing follows the final velocity, including the pull-back, rather than the target
            // position.
            设置朝向基于移动方向(移动速度);
        }
    }

    /// <summary>清除机动动画缓存，让下一次播放重新评估SPUM机动状态。</summary>
    private void 重置SPUM机动动画缓存()
    {
        // The next 播放SPUM机动动画 call will then always replay instead of trusting the cached state.
        _已缓存SPUM机动动画 = false;
    }

    /// <summary>检查Animator是否已经稳定处于目标SPUM机动状态（不在过渡中）。</summary>
    private bool SPUM机动动画状态有效(bool 是否移动)
    {
        if (_prefabs == null || _prefabs._anim == null) return false;
        var anim = _prefabs._anim;
        // The Animator's 1_Move flag must match the requested mode, and no transition may be
        // running on layer 0, before the named state is checked.
        if (anim.GetBool("1_Move") != 是否移动) return false;
        if (anim.IsInTransition(0)) return false;
        var info = anim.GetCurrentAnimatorStateInfo(0);
        return 是否移动 ? info.IsName(PlayerState.MOVE.ToString()) : info.IsName(PlayerState.IDLE.ToString());
    }

    /// <summary>Animator 当前是否处于机动状态(IDLE/MOVE)且不在过渡中。</summary>
    private bool SPUM当前为机动状态()
    {
        if (_prefabs == null || _prefabs._anim == null) return false;
        var anim = _prefabs._anim;
        if (anim.IsInTransition(0)) return false;
        var info = anim.GetCurrentAnimatorStateInfo(0);
        return info.IsName(PlayerState.IDLE.ToString()) || info.IsName(PlayerState.MOVE.ToString());
    }

    /// <summary>对角色骨骼进行硬刷新，清除残留姿态</summary>
    private void 重置SPUM骨骼残留姿态()
    {
        if (_prefabs == null || _prefabs._anim == null) return;
        var anim = _prefabs._anim;
        if (!anim.isActiveAndEnabled || !anim.gameObject.activeInHierarchy) return;
        
        // Rebind resets Animator bindings, Update(0f) evaluates them at once, and the cached rest
        // pose then overwrites any bone values left behind.
        anim.Rebind(); // 解绑所有曲线驱动
        anim.Update(0f);
        恢复SPUM初始姿势(); // 归零SPUM骨骼偏移
    }
    /// <summary>缓存角色骨骼的初始姿势，解决机动时残留偏移的问题。</summary>
    private void 缓存SPUM初始姿势(bool 强制重建 = false)
    {
        // 判空
        if (_prefabs == null || _prefabs._anim == null) return;
        Transform rootTransform = _prefabs._anim.transform;
        if (rootTransform == null) return;

        // 若骨骼根未变且已有缓存，则跳过重建
        if (!强制重建 && _spum初始姿势根 == rootTransform && _spum初始姿势缓存.Count > 0) return;


        _spum初始姿势缓存.Clear();
        _spum初始姿势根 = rootTransform;

        // The true argument includes inactive children, so bones that are currently hidden also
        // get a rest pose.
        Transform[] allTransforms = rootTransform.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < allTransforms.Length; i++)
        {
            Transform current = allTransforms[i];
            if (current == null) continue;
            _spum初始姿势缓存[current] = new SPUM初始姿势(current);
        }
    }
    /// <summary>恢复角色骨骼姿势，解决机动时残留偏移的问题。</summary>
    private void 恢复SPUM初始姿势()
    {
        // 如果缓存为空，则重建缓存
        if (_spum初始姿势缓存.Count <= 0) 缓存SPUM初始姿势(false);
        // If rebuilding still leaves the cache empty (no prefab or Animator), there is nothing to
        // restore.
        if (_spum初始姿势缓存.Count <= 0) return;

        foreach (var 姿势 in _spum初始姿势缓存)
        {
            Transform 骨骼 = 姿势.Key;
            // Bones destroyed since caching compare equal to null in Unity and are skipped.
            if (骨骼 == null) continue;

            var 数据 = 姿势.Value;
            骨骼.localPosition = 数据.位置;
            骨骼.localRotation = 数据.旋转;
            骨骼.localScale = 数据.缩放;
        }
    }

    
    private void 播放SPUM机动动画(bool 是否移动)
    {
        // Early exit: the same mode was already played and the Animator is confirmed settled in
        // the matching IDLE or MOVE state.
        if (_prefabs == null) return;

        // 已缓存相同机动动画且状态有效时不重播
        if (_已缓存SPUM机动动画 && _上次SPUM机动动画为移动 == 是否移动 && SPUM机动动画状态有效(是否移动)) return;

        // 当前不处于机动状态时，先清理骨骼残留姿态
        if (!SPUM当前为机动状态()) 重置SPUM骨骼残留姿态();

        // 缓存当前机动动画，避免重复播放
        _上次SPUM机动动画为移动 = 是否移动;
        // The cache flag is set before playing, so later calls rely on SPUM机动动画状态有效 to detect
        // drift.
        _已缓存SPUM机动动画 = true;
        // 切换至正确机动状态
        if (是否移动) { _prefabs.PlayAnimation(PlayerState.MOVE, 0); 强制刷新SPUM机动状态("MOVE"); }
        else { _prefabs.PlayAnimation(PlayerState.IDLE, 0); 强制刷新SPUM机动状态("IDLE"); }
    }

    /// <summary>跳转目标机动状态，并用初始姿势覆盖所有骨骼，避免新动画继承上一个状态残留的偏移。</summary>
    private void 强制刷新SPUM机动状态(string 状态名)
    {
        if (_prefabs == null || _prefabs._anim == null || string.IsNullOrEmpty(状态名)) return;
        var anim = _prefabs._anim;
        if (!anim.isActiveAndEnabled || !anim.gameObject.activeInHierarchy) return;
        // Jumps straight to the start of the state on layer 0 and evaluates it at once, so the
        // pose restore that follows is not overwritten by the old state's curves.
        anim.Play(状态名, 0, 0f);
        anim.Update(0f);
        恢复SPUM初始姿势();
    }


    /// <summary>重新启用技能表中被禁用的技能组件，并重新绑定普攻、战技、终结技与被动技能。</summary>
    public void 修复子弹不攻击BUG()
    {
        // With no skill table there is nothing to rebind, and the current slots are kept.
        if (技能表 == null || 技能表.childCount == 0)
        {
            return;
        }

        // A repair is needed when any active slot is empty or any SkillBase child is disabled.
        bool 需要修复 = 普攻 == null || 战技 == null || 终结技 == null;
        if (!需要修复)
        {
            foreach (Transform 子节点 in 技能表)
            {
                SkillBase 技能 = 子节点.GetComponent<SkillBase>();
                if (技能 != null && !技能.enabled)
                {
                    需要修复 = true;
                    break;
                }
            }
        }

        if (!需要修复)
        {
            return;
        }

        foreach (Transform 子节点 in 技能表)
        {
            // All children are re-enabled. When several children share a kind, the last one in
            // hierarchy order ends up in the slot.
            SkillBase 后普攻 = 子节点.GetComponent<SkillBase>();
            if (后普攻 != null)
            {
                后普攻.enabled = true;
                if (后普攻.技能种类 == SkillBase.种类.普攻) 普攻 = 后普攻;
                if (后普攻.技能种类 == SkillBase.种类.战技) 战技 = 后普攻;
                if (后普攻.技能种类 == SkillBase.种类.终结技) 终结技 = 后普攻;
            }
            else
            {
                // A child is checked for a passive only when it has no SkillBase.
                被动技能 技能组件 = 子节点.GetComponent<被动技能>();
                if (技能组件 != null)
                {
                    技能组件.enabled = true;
                    被动技能 = 技能组件;
                }
            }

            // Growth components are re-enabled regardless of the skill type on the same child.
            var 成长组件 = 子节点.GetComponent<技能成长>();
            if (成长组件 != null)
            {
                成长组件.enabled = true;
            }
        }
    }

    /// <summary>按当前职业天赋树节点数，将玩家天赋重置为全零。</summary>
    public void 初始化玩家天赋_重置为零()
    {
        try
        {
            // Only player-team characters are reset.
            if (角色队伍 != 队伍.玩家) return;
            var 天赋管理 = 天赋管理器.获取或查找实例();
            if (天赋管理 == null) return;

            var 当前天赋 = 天赋管理.获取职业最终天赋(角色职业);
            int 当前天赋数 = 当前天赋 != null ? 当前天赋.Count : 0;
            // A class with no talent nodes leaves existing values untouched and only guarantees a
            // non-null list.
            if (当前天赋数 <= 0)
            {
                if (天赋 == null) 天赋 = new List<int>();
                return;
            }

            if (天赋 == null) 天赋 = new List<int>(当前天赋数);
            天赋.Clear();
            // The result is one zero per node. For example, 12 nodes give twelve zeros.
            for (int i = 0; i < 当前天赋数; i++) 天赋.Add(0);
        }
        catch (Exception e)
        {
            // Exceptions are logged as warnings and not rethrown, so loading continues.
            UnityEngine.Debug.LogWarning($"[天赋] 初始化玩家天赋_重置为零异常: {Cname} 职业={角色职业} err={e.Message}");
        }
    }

    /// <summary>
    /// Fits saved talent points to the current class's talent tree. It returns true when it reset
    /// the list to zeros or clamped a value. Padding or trimming the length alone does not set the
    /// flag.
    /// </summary>
    public bool 初始化天赋_读档兼容(List<int> 存档天赋)
    {
        bool 是否修改 = false;
        try
        {
            // 非玩家队伍且不在玩家层/复活区/待战区时跳过天赋映射
            if (角色队伍 != 队伍.玩家)
            {
                Transform 父节点 = transform.parent;
                // Non-player-team characters are processed only when parented under the player
                // layer, revive area or standby area.
                if (父节点 != 层级.Instance.玩家层 && 父节点 != 层级.Instance.复活区 && 父节点 != 层级.Instance.待战区)
                {
                    return false;
                }
            }

            var 天赋管理 = 天赋管理器.获取或查找实例();
            int 当前天赋数 = 天赋管理 != null ? 天赋管理.获取职业天赋节点数(角色职业) : 0;
            var 当前天赋 = 天赋管理 != null ? 天赋管理.获取职业最终天赋(角色职业) : null;

            if (天赋 == null) 天赋 = new List<int>();
            int 存档数 = 存档天赋 != null ? 存档天赋.Count : 0;
            // 有天赋树数量时按与其差距判断异常；否则使用旧版阈值判断
            bool 旧版异常兼容 = 当前天赋数 > 0
                ? (存档数 > 0 && System.Math.Abs(存档数 - 当前天赋数) > 15)
                : (存档数 > 0 && (存档数 < 旧版天赋阈值下限 || 存档数 > 旧版天赋阈值上限));

            // Example: a tree of 30 nodes with a 50-entry save differs by 20 (more than 15), so
            // the points reset to zeros and the method returns true. Without a tree size, the old
            // range limits decide instead.
            if (存档数 == 0 || 旧版异常兼容)
            {
                if (当前天赋数 > 0)
                {
                    初始化玩家天赋_重置为零();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // 用固定缓冲逐项复制后再 AddRange
                var 存档副本 = 天赋_AddRange存档安全复制(存档天赋);
                天赋.Clear();
                天赋.AddRange(存档副本);
            }

            // The length is matched to the tree. With 10 nodes, an 8-entry save gains two zeros
            // and a 12-entry save loses its last two entries.
            if (当前天赋数 > 0)
            {
                if (天赋.Count < 当前天赋数)
                {
                    int 补齐数 = 当前天赋数 - 天赋.Count;
                    for (int i = 0; i < 补齐数; i++) 天赋.Add(0);
                }
                else if (天赋.Count > 当前天赋数)
                {
                    天赋.RemoveRange(当前天赋数, 天赋.Count - 当前天赋数);
                }
            }

            // Per-node clamping runs only when the config list has exactly one entry per node, so
            // indices line up.
            if (当前天赋数 > 0 && 当前天赋 != null && 当前天赋.Count == 当前天赋数)
            {
                for (int i = 0; i < 当前天赋数 && i < 天赋.Count; i++)
                {
                    int 值 = 天赋[i];
                    // Negative points become 0 and skip the upper-bound check.
                    if (值 < 0)
                    {
                        天赋[i] = 0;
                        是否修改 = true;
                        continue;
                    }

                    try
                    {
                        var 天赋配置 = 当前天赋[i];
                        // Points above the node's 最大点数 are lowered to that maximum.
                        if (天赋配置 != null && 值 > 天赋配置.最大点数)
                        {
                            // 超出上限时限制为最大点数
                            天赋[i] = 天赋配置.最大点数;
                            是否修改 = true;
                        }
                    }
                    catch (MissingReferenceException)
                    {
                        // 天赋配置已失效时跳过
                    }
                }
            }
        }
        catch (Exception e)
        {
            // The log shows −1 as the save length when the save list is null.
            UnityEngine.Debug.LogWarning($"[天赋] 初始化天赋_读档兼容异常: {Cname} 职业={角色职业} 存档长度={存档天赋?.Count ?? -1} err={e.Message}");
        }
        return 是否修改;
    }

    private List<int> 天赋_AddRange存档安全复制(List<int> 来源)
    {
        // The shared buffer is cleared and refilled each call. The caller receives a fresh list,
        // never the buffer itself.
        天赋_AddRange缓冲.Clear();
        for (int i = 0; i < 来源.Count; i++) 天赋_AddRange缓冲.Add(来源[i]);
        return new List<int>(天赋_AddRange缓冲);
    }

    // ===== 技能系统 =====
    public void 获取待释放技能()
    {
        // Skill components are repaired only when behaviour is enabled and a skill table exists.
        if (允许行为 && 技能表)
        {
            修复子弹不攻击BUG();
        }
        bool 存在敌人 = false;

        if (目标 != null && 目标.activeInHierarchy)
        {
            var 目标角色 = 目标.GetComponent<character>();
            if (目标角色 != null && 目标角色.true_hp > 0 && 目标角色.状态 != 角色状态.死亡)
            {
                存在敌人 = true;
            }
        }

        if (!存在敌人 && 目标层 != null)
        {
            // The alive-enemy scan result is reused for the same layer within the cache interval,
            // which avoids walking every child each tick.
            if (_存活目标缓存层 == 目标层 && Time.time - _存活目标缓存时间戳 <= 获取当前存活目标检测缓存间隔())
            {
                存在敌人 = _存活目标缓存结果;
            }
            else
            {
                // The scan stops at the first child with HP above zero that is not dead.
                for (int i = 0; i < 目标层.childCount; i++)
                {
                    Transform 子物体 = 目标层.GetChild(i);
                    if (子物体 == null) continue;

                    character 角色脚本 = 子物体.GetComponent<character>();
                    if (角色脚本 != null && 角色脚本.true_hp > 0 && 角色脚本.状态 != 角色状态.死亡)
                    {
                        存在敌人 = true;
                        break;
                    }
                }
                _存活目标缓存层 = 目标层;
                _存活目标缓存时间戳 = Time.time;
                _存活目标缓存结果 = 存在敌人;
            }
        }

        // Priority is ultimate, then battle skill, then basic attack. Higher ones need at least
        // one living enemy and CDkey to have reached CDtime.
        if (终结技 != null)
        {
            var 炎魔技能组件 = 终结技.GetComponent<炎魔降临_技能>();
            bool 已有炎魔 = false;
            if (炎魔技能组件 != null && buff != null)
            {
                foreach (Transform buff子物体 in buff)
                {
                    if (buff子物体 == null) continue;

                    Buff buff组件 = buff子物体.GetComponent<Buff>();
                    if (buff组件 != null)
                    {
                        // An active 炎魔 buff, matched by buff name or by child name, blocks the
                        // ultimate so it is not recast while its effect lasts.
                        if (buff组件.buff名 == "炎魔降临" || buff子物体.name.Contains("炎魔"))
                        {
                            已有炎魔 = true;
                            break;
                        }
                    }
                }
            }

            if (!已有炎魔 && 存在敌人 && 终结技.CDkey >= 终结技.CDtime)
            {
                当前待施法技能 = 终结技;
                return;
            }
        }

        if (战技 != null)
        {
            if (存在敌人 && 战技.CDkey >= 战技.CDtime)
            {
                当前待施法技能 = 战技;
                return;
            }
        }

        // Without an enemy no skill is pending and the character goes idle.
        当前待施法技能 = 存在敌人 ? 普攻 : null;
        if (当前待施法技能 == null)
        {
            状态 = 角色状态.闲置;
        }
    }

    /// <summary>
    /// Turns toward the target on a deltaTime cooldown, only for characters under the player, enemy
    /// or pet layer. In SPUM mode or for art not facing right, it picks a positive x scale when the
    /// target is to the right.
    /// </summary>
    public void 设置反向朝向()
    {
        if (层级.Instance == null) return;
        if (transform.parent != 层级.Instance.玩家层 &&
            transform.parent != 层级.Instance.敌人层 &&
            transform.parent != 层级.Instance.宠物层)
        {
            return;
        }

        if (目标)
        {
            反向朝向切换冷却 -= Time.deltaTime;
            if (反向朝向切换冷却 > 0) return;

            float 水平距离 = 目标.transform.position.x - transform.position.x;
            // Targets closer than 0.1 × scene scale horizontally do not cause a flip, which avoids
            // flickering when overlapping.
            float 最小距离 = 0.1f * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放;

            if (Mathf.Abs(水平距离) <= 最小距离) return;

            Vector3 新缩放;
            if (模式 == 动画模式.SPUM || !朝向右)
            {
                新缩放 = 水平距离 > 0
                    ? new Vector3(Mathf.Abs(缩放), 缩放, 缩放)
                    : new Vector3(-Mathf.Abs(缩放), 缩放, 缩放);
            }
            else
            {
                新缩放 = 水平距离 > 0
                    ? new Vector3(-Mathf.Abs(缩放), 缩放, 缩放)
                    : new Vector3(Mathf.Abs(缩放), 缩放, 缩放);
            }

            // The cooldown restarts only when the scale sign actually changes.
            if (Mathf.Sign(transform.localScale.x) != Mathf.Sign(新缩放.x))
            {
                transform.localScale = 新缩放;
                反向朝向切换冷却 = 反向朝向切换间隔;
            }
        }
        // Behaviour is enabled whenever any skill slot is filled, even with no target.
        if (普攻 != null || 战技 != null || 终结技 != null)
        {
            允许行为 = true;
        }
    }

    public void 设置朝向()
    {
        设置朝向(false);
    }

    /// <summary>
    /// Flips facing toward the target. A forced call ignores both the cooldown and the minimum
    /// distance and does not restart the cooldown. A normal flip restarts it at 0.5 s.
    /// </summary>
    public void 设置朝向(bool 强制设置 = false)
    {
        if (层级.Instance == null) return;
        if (transform.parent != 层级.Instance.玩家层 &&
            transform.parent != 层级.Instance.敌人层 &&
            transform.parent != 层级.Instance.宠物层)
        {
            return;
        }

        if (目标)
        {
            // The cooldown drops by fixedDeltaTime on every call with a target, whether or not a
            // flip happens.
            朝向切换冷却 -= Time.fixedDeltaTime;
            float 水平距离 = 目标.transform.position.x - transform.position.x;
            float 最小距离 = 0.1f * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放;

            // 冷却时间结束或强制设置时，允许翻转朝向
            if (强制设置 || (朝向切换冷却 <= 0 && Mathf.Abs(水平距离) > 最小距离))
            {
                // 只有当确实需要翻转时才执行
                bool 需要移动 = false;
                Vector3 新缩放 = transform.localScale;

                // Here SPUM or non-right-facing art faces right when x scale is negative, so a
                // target on the right with positive x needs a flip.
                if (模式 == 动画模式.SPUM || !朝向右)
                {
                    if (水平距离 > 0 && transform.localScale.x > 0)
                    {
                        新缩放 = new Vector3(-Mathf.Abs(缩放), 缩放, 缩放);
                        需要移动 = true;
                    }
                    else if (水平距离 < 0 && transform.localScale.x < 0)
                    {
                        新缩放 = new Vector3(Mathf.Abs(缩放), 缩放, 缩放);
                        需要移动 = true;
                    }
                }
                else
                {
                    if (水平距离 > 0 && transform.localScale.x < 0)
                    {
                        新缩放 = new Vector3(Mathf.Abs(缩放), 缩放, 缩放);
                        需要移动 = true;
                    }
                    else if (水平距离 < 0 && transform.localScale.x > 0)
                    {
                        新缩放 = new Vector3(-Mathf.Abs(缩放), 缩放, 缩放);
                        需要移动 = true;
                    }
                }

                if (需要移动)
                {
                    transform.localScale = 新缩放;
                    // 非强制设置时重置冷却时间
                    if (!强制设置)
                    {
                        朝向切换冷却 = 0.5f;
                    }
                }
            }
        }
    }

    /// <summary>根据移动方向翻转朝向：SPUM 模式或默认不朝右的立绘反向处理，其余按常规逻辑翻转。</summary>
    /// <param name="移动方向">角色移动的速度向量，仅使用水平分量判断朝向</param>
    public void 设置朝向基于移动方向(Vector2 移动方向)
    {
        if (层级.Instance == null) return;
        if (transform.parent != 层级.Instance.玩家层 &&
            transform.parent != 层级.Instance.敌人层 &&
            transform.parent != 层级.Instance.宠物层)
        {
            return;
        }

        // Horizontal speeds below 0.01 keep the current facing, which avoids flips from jitter.
        if (Mathf.Abs(移动方向.x) < 0.01f) return;

        bool 需要移动 = false;
        Vector3 新缩放 = transform.localScale;

        // Same sign convention as 设置朝向: SPUM or non-right-facing art gets a negative x scale when
        // moving right.
        if (模式 == 动画模式.SPUM || !朝向右)
        {
            if (移动方向.x > 0)
            {
                if (transform.localScale.x > 0)
                {
                    新缩放 = new Vector3(-Mathf.Abs(缩放), 缩放, 缩放);
                    需要移动 = true;
                }
            }
            else if (移动方向.x < 0)
            {
                if (transform.localScale.x < 0)
                {
                    新缩放 = new Vector3(Mathf.Abs(缩放), 缩放, 缩放);
                    需要移动 = true;
                }
            }
        }
        else
        {
            if (移动方向.x > 0)
            {
                if (transform.localScale.x < 0)
                {
                    新缩放 = new Vector3(Mathf.Abs(缩放), 缩放, 缩放);
                    需要移动 = true;
                }
            }
            else if (移动方向.x < 0)
            {
                if (transform.localScale.x > 0)
                {
                    新缩放 = new Vector3(-Mathf.Abs(缩放), 缩放, 缩放);
                    需要移动 = true;
                }
            }
        }

        if (需要移动)
        {
            transform.localScale = 新缩放;
        }
    }

 

    // ===== 碰撞检测 =====
    private void OnCollisionExit2D(Collision2D other)
    {
        // 触碰敌人 is cleared only when both this object and the other have a Monster component.
        if (other.gameObject.GetComponent<Monster>() && GetComponent<Monster>())
        {
            触碰敌人 = false;
        }
    }
}
