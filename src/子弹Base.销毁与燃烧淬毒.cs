/*
 * Handles a bullet's end of life, debug damage logging, and several hit side effects. 销毁自己 is the
 * single exit point: it either hands the bullet to an enclosing 组合子弹容器, returns it to the pool, or
 * destroys it, optionally after a falling-rigidbody phase. The pool and destroy coroutines both
 * spawn the death effect and a derived bullet that inherits the ownership fields before they are
 * cleared. The remaining helpers feed hit resolution: they split training-dummy damage into body
 * and 忍法雷袭 portions, play the 雷袭 lightning under a per-caster cooldown, compute fire-mage bonus
 * damage with a per-frame burn cache, stack 淬毒 poison, apply knockback and choose physical or
 * magic damage.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// 子弹基类，实现了子弹的基本行为和属性。
/// </summary>
public partial class 子弹Base : MonoBehaviour
{
    /// <summary>
    /// Records one hit for the damage statistics, shows a floating number and reports the hit to
    /// 剑宗伤害追踪器. When a 雷袭 portion exists and 父技能 names a different skill, the total is split by the
    /// share of 雷袭伤害 in 子弹伤害. For example, 子弹伤害 100, 雷袭伤害 30 and 实际伤害 250 give a ratio of 0.3, so
    /// 75 goes to 父技能 and 175 to the statistics skill.
    /// </summary>
    private void 记录木桩统计模拟伤害(
        character 伤害目标,
        long 实际伤害,
        float 基础结算伤害,
        float 统计前伤害,
        float 最终倍率加成,
        float 子弹伤害,
        float 雷袭伤害,
        bool 是暴击)
    {
        character 调试统计归属 = 解析统计归属();
        string 统计技能 = 解析统计技能();
        // Must run before the 记录伤害 calls, which read 归属玩家角色ID, 归属玩家名称 and 归属玩家职业.
        同步归属玩家签名(调试统计归属);
        long 调试统计模拟伤害 = 实际伤害;
        if (调试统计归属 != null && 实际伤害 > 0)
        {
            if (雷袭伤害 > 0f && 父技能 != null && !string.IsNullOrEmpty(父技能.技能名) && 父技能.技能名 != 统计技能)
            {
                // Dividing by at least 1 avoids division by zero when 子弹伤害 is 0 or below, and
                // Clamp01 keeps the ratio within [0,1].
                float 雷袭比例 = UnityEngine.Mathf.Clamp01(雷袭伤害 / UnityEngine.Mathf.Max(1f, 子弹伤害));
                // The 雷袭 share is at least 1 and never more than the total. With 实际伤害 1, it takes
                // the whole point, 本体统计伤害 becomes 0 and the body record is skipped.
                long 雷袭统计伤害 = System.Math.Min(
                    调试统计模拟伤害,
                    System.Math.Max(
                        1L,
                        character.安全四舍五入到Long((double)调试统计模拟伤害 * 雷袭比例)));
                long 本体统计伤害 = System.Math.Max(0L, 调试统计模拟伤害 - 雷袭统计伤害);
                if (本体统计伤害 > 0L)
                {
                    伤害统计工具.记录伤害(调试统计归属, 伤害目标, 本体统计伤害, 统计技能, 是暴击, 解析统计技能引用(), 归属玩家角色ID, 归属玩家名称, 归属玩家职业);
                }
                伤害统计工具.记录伤害(调试统计归属, 伤害目标, 雷袭统计伤害, 父技能.技能名, 是暴击, 父技能, 归属玩家角色ID, 归属玩家名称, 归属玩家职业);
            }
            else
            {
                伤害统计工具.记录伤害(调试统计归属, 伤害目标, 调试统计模拟伤害, 统计技能, 是暴击, 解析统计技能引用(), 归属玩家角色ID, 归属玩家名称, 归属玩家职业);
            }
        }
        if (伤害目标 != null && 调试统计模拟伤害 > 0 && GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(伤害目标.transform.position, 是暴击 ? 伤害数字.伤害类型.暴击 : 伤害数字.伤害类型.紫色, 调试统计模拟伤害.ToString());
        }
        // Runs even when no attribution owner was resolved; the owner then falls back to 释放人, and
        // the bullet name falls back to "未知子弹".
        剑宗伤害追踪器.记录主伤害(
            调试统计归属 != null ? 调试统计归属 : 释放人,
            伤害目标,
            统计技能,
            gameObject != null ? gameObject.name : "未知子弹",
            子弹伤害,
            基础结算伤害,
            统计前伤害,
            最终倍率加成,
            实际伤害,
            是暴击);
    }

    /// <summary>
    /// True only for a pet whose owner is on the player team and which carries a 影分身标记 component.
    /// </summary>
    private bool 是玩家影分身释放人()
    {
        return 释放人 != null &&
               释放人.类型 == character.角色类型.宠物 &&
               释放人.宠物主人 != null &&
               释放人.宠物主人.角色队伍 == character.队伍.玩家 &&
               释放人.GetComponent<影分身标记>() != null;
    }

    /// <summary>
    /// Looks for the caster's own 忍法雷袭 passive first. Only for a player shadow clone does it then
    /// fall back to the owner's passive, so other pets never borrow their owner's passive.
    /// </summary>
    private 被动技能 获取忍法雷袭被动来源()
    {
        if (释放人 == null)
        {
            return null;
        }

        if (释放人.被动技能 != null && 释放人.被动技能.技能名字 == "忍法雷袭")
        {
            return 释放人.被动技能;
        }

        if (!是玩家影分身释放人())
        {
            return null;
        }

        character 主人 = 释放人.宠物主人;
        if (主人 != null && 主人.被动技能 != null && 主人.被动技能.技能名字 == "忍法雷袭")
        {
            return 主人.被动技能;
        }

        return null;
    }

    /// <summary>
    /// Plays the 雷袭 effect at the target and spawns the passive's 雷击 prefab as visuals. It is
    /// throttled per caster by 雷袭特效下次允许时间, keyed by the caster's instance ID.
    /// </summary>
    private void 尝试播放雷袭特效(character 伤害目标)
    {
        // Prunes stale cooldown entries first, so the dictionary does not grow with casters that
        // no longer exist.
        清理过期冷却字典();

        被动技能 雷袭被动 = 获取忍法雷袭被动来源();
        if (释放人 == null || 雷袭被动 == null || 伤害目标 == null)
        {
            return;
        }

        int 释放者ID = 释放人.GetInstanceID();
        float 当前时间 = Time.time;
        if (雷袭特效下次允许时间.TryGetValue(释放者ID, out float 下次允许时间) && 当前时间 < 下次允许时间)
        {
            return;
        }

        // The cooldown is stamped before any spawn check. A missing 雷击 prefab still uses up the
        // interval, because the plain VFX has already played.
        雷袭特效下次允许时间[释放者ID] = 当前时间 + 雷袭特效间隔;

        AffixVFXHelper.播放雷袭特效(伤害目标.transform.position);

        忍法雷袭 雷袭组件 = 雷袭被动.GetComponent<忍法雷袭>();
        if (雷袭组件 == null || 雷袭组件.雷击 == null || 层级.Instance == null || 层级.Instance.子弹层 == null)
        {
            return;
        }

        Vector3 生成位置 = 伤害目标.transform.position + Vector3.up * 0.18f;
        GameObject 雷击子弹 = 子弹对象池辅助.创建子弹(雷袭组件.雷击, 生成位置, Quaternion.identity, 层级.Instance.子弹层);
        if (雷击子弹 == null)
        {
            return;
        }

        // The spawned 雷击 is a full 子弹Base. Its collider and physics are switched off so it does
        // not hit or move as a normal projectile.
        Collider2D 雷击碰撞 = 雷击子弹.GetComponent<Collider2D>();
        if (雷击碰撞 != null)
        {
            雷击碰撞.enabled = false;
        }

        Rigidbody2D 雷击刚体 = 雷击子弹.GetComponent<Rigidbody2D>();
        if (雷击刚体 != null)
        {
            雷击刚体.simulated = false;
            雷击刚体.linearVelocity = Vector2.zero;
            雷击刚体.angularVelocity = 0f;
        }

        子弹Base 雷击脚本 = 雷击子弹.GetComponent<子弹Base>();
        if (雷击脚本 != null)
        {
            // Stops its own coroutines, caps its lifetime at 0.35 seconds and sets 穿透 to 0, so the
            // pooled instance behaves as a short-lived effect.
            雷击脚本.StopAllCoroutines();
            雷击脚本.生命周期 = Mathf.Min(雷击脚本.生命周期, 0.35f);
            雷击脚本.穿透 = 0;
        }

        if (伤害目标 != null && GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(生成位置, 伤害数字.伤害类型.紫色, "⚡");
        }
    }

    /// <summary>
    /// Returns a multiplier of 1 whether or not 父技能 has a name.
    /// </summary>
    private float 获取技能平衡伤害系数()
    {
        if (父技能 == null || string.IsNullOrEmpty(父技能.技能名))
        {
            return 1f;
        }

        return 1f;
    }
    public virtual void 造成额外伤害(character 伤害目标)
    {
        // 不需要额外伤害的子弹可以不重写该方法
    }

    /// <summary>
    /// Idempotent via 已销毁: a second call returns at once, so hits or timers that arrive during the
    /// destruction delay cannot start another teardown. Any exception falls back to a plain Destroy
    /// of the GameObject.
    /// </summary>
    public void 销毁自己()
    {
        try
        {
            if (已销毁)
            {
                return;
            }
            已销毁 = true;

            // A bullet inside a combined container is recycled by that container. None of the
            // teardown below applies to it.
            if (尝试交给组合子弹容器回收())
            {
                return;
            }

            // Kills tweens on the transform without completing them, so a running move tween
            // cannot reposition the bullet during its death phase.
            DOTween.Kill(transform, false);
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
            {
                if (ps != null)
                {
                    ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
            }
      
            Collider2D collider = GetComponent<Collider2D>();
            if (collider != null)
            {
                collider.enabled = false;  // 禁用碰撞器，防止在销毁动画期间继续影响敌人
            }
            
            // 如果子弹已经有刚体，进行特殊处理
            if (物理刚体 == false || _命中后物理堆叠中 || 形态 == 子弹形态.抛物线)
            {
                Rigidbody2D rb = GetComponent<Rigidbody2D>();
                if (rb != null)
                {
                    rb.simulated = false;  // 禁用物理模拟
                }
            }
            else
            {
                CapsuleCollider2D capsule = GetComponent<CapsuleCollider2D>();
                if (capsule != null)
                {
                    capsule.isTrigger = false;  // 禁用触发器
                }
                
                Rigidbody2D rb = GetComponent<Rigidbody2D>();
                if (rb != null)
                {
                    rb.gravityScale = 1f;  // 开启重力
                    rb.constraints = RigidbodyConstraints2D.None;  // 解除所有约束
                    rb.angularDamping = 0f;  // 保持角速度
                    rb.linearDamping = 0f;   // 取消衰减
                    rb.mass = 0f;           // 设置质量为0
                }                
            }
            
            // 检查对象是否来自对象池
            子弹池标记 poolMarker = GetComponent<子弹池标记>();
            // Pooled bullets take the pool coroutine, which applies the same 转化刚体时间 wait itself.
            // Non-pooled bullets get the delay only under the same physical condition used above.
            if (poolMarker != null && poolMarker.是否来自对象池())
            {
                // 如果对象来自对象池，则归还到池中而不是禁用
                StartCoroutine(播放销毁效果并归还到对象池());
            }
            else if (物理刚体 == true && !_命中后物理堆叠中 && 形态 != 子弹形态.抛物线)
            {                
                StartCoroutine(彻底销毁(转化刚体时间));              
            }  
            else
            {
                 StartCoroutine(彻底销毁(0f));          
            }

        }
        catch (System.Exception)
        {
            // 兜底：出现异常时确保至少销毁GameObject
            if (gameObject != null) Destroy(gameObject);
        }
    }

    /// <summary>
    /// Returns true when it has reset the bullet and notified its 组合子弹容器. It returns false when
    /// there is no parent, the bullet is pooled, or the only container found is the bullet itself.
    /// </summary>
    private bool 尝试交给组合子弹容器回收()
    {
        if (transform == null || transform.parent == null)
        {
            return false;
        }

        // 组合子弹容器的子弹和复用对象池暂留对象共用同一状态集合；若已经是池对象，归还逻辑会处理，不能抢先回收成容器状态。
        if (GetComponent<子弹池标记>() != null)
        {
            return false;
        }

        // Passing true includes inactive ancestors, so a container that is currently disabled is
        // still found.
        组合子弹容器 组合容器 = GetComponentInParent<组合子弹容器>(true);
        if (组合容器 == null || 组合容器.gameObject == gameObject)
        {
            return false;
        }

        // Clears coroutines, visuals, hit list and all ownership references. The container then
        // receives a bullet with no leftover state from its previous shot.
        StopAllCoroutines();
        CleanupTween();
        重置附魔箭拖尾();
        重置火焰剑外观();
        恢复子弹外观();
        已命中目标.Clear();
        目标 = null;
        释放人 = null;
        父技能 = null;
        归属玩家 = null;
        归属技能名 = null;
        归属技能引用 = null;

        Collider2D 碰撞器 = GetComponent<Collider2D>();
        if (碰撞器 != null)
        {
            碰撞器.enabled = false;
        }

        if (rb2d == null)
        {
            rb2d = GetComponent<Rigidbody2D>();
        }
        if (rb2d != null)
        {
            rb2d.linearVelocity = Vector2.zero;
            rb2d.angularVelocity = 0f;
            rb2d.simulated = false;
        }

        // The container is notified last, after physics is off, so it never sees a half-reset
        // bullet.
        组合容器.通知子弹结束(this);
        return true;
    }
    
    /// <summary>
    /// The pool return path plays sound, optionally waits, spawns the death effect and derived
    /// bullet, clears ownership, then returns the object through 子弹对象池辅助.
    /// </summary>
    private IEnumerator 播放销毁效果并归还到对象池()
    {
        // 播放销毁音效（如果有的话）
        if (销毁音效)
        {
            声音.播放世界音效(销毁音效, transform.position);
        }
            
        // 如果是刚体子弹，等待一段时间再销毁
        if (物理刚体 == true && !_命中后物理堆叠中 && 形态 != 子弹形态.抛物线)
        {
            yield return new WaitForSeconds(转化刚体时间);
        }
                
        // 生成销毁效果
        if (销毁效果 && 层级.Instance != null && 层级.Instance.子弹层 != null)
        {            
            子弹对象池辅助.创建子弹(销毁效果, transform.position, Quaternion.identity, 层级.Instance.子弹层);
        }
            
        // ========== 衍生子弹系统 ==========
        if (衍生子弹 && 层级.Instance != null && 层级.Instance.子弹层 != null)
        {
            // The derived bullet inherits owner, skill, attribution and 伤害倍率. Its damage and
            // statistics therefore count toward the same player and skill as this bullet.
            GameObject 生成的衍生子弹 = 子弹对象池辅助.创建子弹(衍生子弹, transform.position, Quaternion.identity, 层级.Instance.子弹层);
            if (生成的衍生子弹 != null)
            {
                子弹Base 衍生脚本 = 生成的衍生子弹.GetComponent<子弹Base>();
                if (衍生脚本 != null)
                {
                    衍生脚本.释放人 = 释放人;
                    衍生脚本.父技能 = 父技能;
                    衍生脚本.归属玩家 = 归属玩家;
                    衍生脚本.归属技能名 = 归属技能名;
                    衍生脚本.归属技能引用 = 归属技能引用;
                    衍生脚本.归属玩家角色ID = 归属玩家角色ID;
                    衍生脚本.归属玩家名称 = 归属玩家名称;
                    衍生脚本.归属玩家职业 = 归属玩家职业;
                    衍生脚本.伤害倍率 = 伤害倍率;
                    衍生脚本.技能成长伤害已应用 = 技能成长伤害已应用;
                }
            }
        }
            
        // 重置各种状态（复用前必须重置主技能 / 目标 / 归属）
        父技能 = null;
        目标 = null;
        释放人 = null;
        归属玩家 = null;
        归属技能引用 = null;
        归属技能名 = null;
        // 归还到对象池
        子弹对象池辅助.归还子弹(gameObject);
    }
    
    // 销毁逻辑
    public IEnumerator 彻底销毁(float 延迟时间)
    {
        // 播放销毁音效（如果有的话）
        if (销毁音效)
        {
            声音.播放世界音效(销毁音效, transform.position);
        }
            
        // 等待一段时间
        yield return new WaitForSeconds(延迟时间);

        if (销毁效果)
        {            
            子弹对象池辅助.创建子弹(销毁效果, transform.position, Quaternion.identity, 层级.Instance.子弹层);
        }      
       
        // Copies the same attribution fields as the pool path, so derived bullets are attributed
        // identically whichever route ends the parent.
        if (衍生子弹 == true)
        {
            GameObject 生成的衍生子弹 = 子弹对象池辅助.创建子弹(衍生子弹, transform.position, Quaternion.identity, 层级.Instance.子弹层);
            if (生成的衍生子弹 != null)
            {
                子弹Base 衍生脚本 = 生成的衍生子弹.GetComponent<子弹Base>();
                if (衍生脚本 != null)
                {
                    衍生脚本.释放人 = 释放人;
                    衍生脚本.父技能 = 父技能;
                    衍生脚本.归属玩家 = 归属玩家;
                    衍生脚本.归属技能名 = 归属技能名;
                    衍生脚本.归属技能引用 = 归属技能引用;
                    衍生脚本.归属玩家角色ID = 归属玩家角色ID;
                    衍生脚本.归属玩家名称 = 归属玩家名称;
                    衍生脚本.归属玩家职业 = 归属玩家职业;
                    衍生脚本.伤害倍率 = 伤害倍率;
                    衍生脚本.技能成长伤害已应用 = 技能成长伤害已应用;
                }
            }
        }
        父技能 = null;
        目标 = null;
        释放人 = null;
        归属玩家 = null;
        归属技能引用 = null;
        归属技能名 = null;
        Destroy(gameObject);
    }

    // —— 生命周期清理（复用子弹前必须清理主引用）——
    void OnDisable()
    {
        StopAllCoroutines();
        // Clears the parabola flag together with StopAllCoroutines, since the coroutine that would
        // reset it no longer runs.
        _抛物线协程运行中 = false;
        CleanupTween();
        重置附魔箭拖尾();
        重置火焰剑外观();
        恢复子弹外观();
        归属玩家 = null;
        归属技能名 = null;
        归属技能引用 = null;
        归属玩家角色ID = 0;
        归属玩家名称 = null;
        归属玩家职业 = character.职业.刺客;
    }

    void OnDestroy()
    {
        StopAllCoroutines();
        CleanupTween();
        父技能 = null;
        释放人 = null;
        目标 = null;
        击中效果 = null;
        销毁效果 = null;
        衍生子弹 = null;
        if (rb2d != null)
        {
            rb2d = null;
        }
    }

    /// <summary>
    /// Returns the fire-mage bonus coefficient: 0.42 by default, a per-skill value picked by the
    /// first matching substring in the chain, plus 0.35 when the target is burning. For example,
    /// 炎爆术 against a burning target gives 0.75 + 0.35 = 1.10, while an empty skill name against a
    /// non-burning target gives 0.42.
    /// </summary>
    private float 计算火焰术士额外增伤(character 伤害目标)
    {
        string 技能名 = 获取火焰术士技能名();

        float 增伤系数 = 0.42f;
        if (!string.IsNullOrEmpty(技能名))
        {
            if (技能名.Contains("炎爆术"))
            {
                增伤系数 = 0.75f;
            }
            else if (技能名.Contains("龙息术"))
            {
                增伤系数 = 0.75f;
            }
            else if (技能名.Contains("火焰雨"))
            {
                增伤系数 = 1f;
            }
            else if (技能名.Contains("炎魔降临"))
            {
                增伤系数 = 1.15f;
            }
            else if (技能名.Contains("凤凰"))
            {
                增伤系数 = 0.9f;
            }
            else if (技能名.Contains("炽热护甲") || 技能名.Contains("炙热护甲"))
            {
                增伤系数 = 0.55f;
            }
        }

        if (目标存在燃烧(伤害目标))
        {
            增伤系数 += 0.35f;
        }

        return 增伤系数;
    }

    /// <summary>
    /// Name lookup in priority order: 父技能, then 归属技能引用, then 归属技能名. It returns an empty string if
    /// none is set, which selects the default coefficient.
    /// </summary>
    private string 获取火焰术士技能名()
    {
        if (父技能 != null && !string.IsNullOrEmpty(父技能.技能名))
        {
            return 父技能.技能名;
        }

        if (归属技能引用 != null && !string.IsNullOrEmpty(归属技能引用.技能名))
        {
            return 归属技能引用.技能名;
        }

        if (!string.IsNullOrEmpty(归属技能名))
        {
            return 归属技能名;
        }

        return string.Empty;
    }

    /// <summary>
    /// Resolves the player owner through SkillBase.查找玩家主人, so pets and summons of a player fire
    /// mage also qualify.
    /// </summary>
    private bool 是玩家火焰术士来源(character 来源角色)
    {
        if (来源角色 == null)
        {
            return false;
        }

        character 来源主角色 = SkillBase.查找玩家主人(来源角色);
        return 来源主角色 != null &&
               来源主角色.角色队伍 == character.队伍.玩家 &&
               来源主角色.角色职业 == character.职业.火焰术士;
    }

    /// <summary>
    /// Detects burning by buff type 燃烧, or by any of four burn keywords in either the buff name or
    /// the child object name. The result is cached per target instance ID for the current frame, so
    /// repeated hits in one frame scan the debuff children only once.
    /// </summary>
    private bool 目标存在燃烧(character 目标角色)
    {
        if (目标角色 == null || 目标角色.debuff == null)
        {
            return false;
        }

        int 目标ID = 目标角色.GetInstanceID();
        int 当前帧 = Time.frameCount;
        // A cached entry counts only when its frame number matches Time.frameCount. Entries from
        // earlier frames are simply overwritten below.
        if (_子弹燃烧帧号缓存.TryGetValue(目标ID, out int 缓存帧) && 缓存帧 == 当前帧)
        {
            return _子弹燃烧状态帧缓存.TryGetValue(目标ID, out bool 缓存状态) && 缓存状态;
        }

        for (int i = 0; i < 目标角色.debuff.childCount; i++)
        {
            Transform child = 目标角色.debuff.GetChild(i);
            if (child == null)
            {
                continue;
            }

            Buff buffComp = child.GetComponent<Buff>();
            if (buffComp == null)
            {
                continue;
            }

            if (buffComp.类型 == Buff.buff类型.燃烧)
            {
                _子弹燃烧帧号缓存[目标ID] = 当前帧;
                _子弹燃烧状态帧缓存[目标ID] = true;
                return true;
            }

                string buffName = buffComp.buff名;
                if (!string.IsNullOrEmpty(buffName))
                {
                    if (buffName.Contains("燃烧") || buffName.Contains("点燃") || buffName.Contains("灼烧") ||
                        buffName.Contains("灼热"))
                    {
                    _子弹燃烧帧号缓存[目标ID] = 当前帧;
                    _子弹燃烧状态帧缓存[目标ID] = true;
                    return true;
                    }
                }

            string buffObjName = child.name;
            if (!string.IsNullOrEmpty(buffObjName))
            {
                if (buffObjName.Contains("燃烧") || buffObjName.Contains("点燃") || buffObjName.Contains("灼烧") ||
                    buffObjName.Contains("灼热"))
                {
                    _子弹燃烧帧号缓存[目标ID] = 当前帧;
                    _子弹燃烧状态帧缓存[目标ID] = true;
                    return true;
                }
            }
        }

        // A negative result is cached too, so later hits in the same frame on a non-burning target
        // skip the scan.
        _子弹燃烧帧号缓存[目标ID] = 当前帧;
        _子弹燃烧状态帧缓存[目标ID] = false;
        return false;
    }

    /// <summary>
    /// Creates or reuses the mergeable burn buff under the target's debuff node. It returns null,
    /// with the out flag false, when the target or the 燃烧 prefab is unavailable.
    /// </summary>
    private static Buff 获取或创建可堆叠燃烧Buff(
        character 目标角色,
        out bool 已存在同类Buff)
    {
        已存在同类Buff = false;

        if (目标角色 == null || 目标角色.debuff == null)
        {
            return null;
        }

        if (层级.Instance == null ||
            层级.Instance.buff层 == null ||
            层级.Instance.buff层.燃烧 == null)
        {
            return null;
        }

        return Buff.获取或创建可合并Buff(
            层级.Instance.buff层.燃烧,
            目标角色.debuff,
            out 已存在同类Buff);
    }

    /// <summary>
    /// Stacks 淬毒 poison on the target. Each new layer adds 20% of the hit's damage (at least 1) to
    /// the buff's per-tick damage, and layers are capped at 500.
    /// </summary>
    private void 应用淬毒命中中毒(
        character 目标角色,
        GameObject 中毒预制体,
        int 叠层数,
        long 命中实际伤害)
    {
        if (目标角色 == null ||
            目标角色.debuff == null ||
            释放人 == null ||
            叠层数 <= 0 ||
            命中实际伤害 <= 0)
        {
            return;
        }

        // The prefab falls back from the argument to the buff layer's 中毒 prefab, then to
        // GamePlay.Instance.中毒buff.
        if (中毒预制体 == null)
        {
            if (层级.Instance != null && 层级.Instance.buff层 != null)
            {
                中毒预制体 = 层级.Instance.buff层.中毒;
            }

            if (中毒预制体 == null && GamePlay.Instance != null)
            {
                中毒预制体 = GamePlay.Instance.中毒buff;
            }
        }

        if (中毒预制体 == null)
        {
            return;
        }

        bool 已存在中毒;
        Buff 中毒Buff = Buff.获取或创建可合并Buff(中毒预制体, 目标角色.debuff, out 已存在中毒);
        if (中毒Buff == null)
        {
            return;
        }

        long 单层伤害 = System.Math.Max(1L, character.安全四舍五入到Long(命中实际伤害 * 0.2d));
        int 原层数 = 已存在中毒 ? Mathf.Clamp(中毒Buff.层数, 0, 500) : 0;
        // Only layers that fit under the cap add damage. For example, with 498 existing layers,
        // 叠层数 3 and a 1000-damage hit, 单层伤害 is 200, 新增层数 is 2, and 400 is added.
        int 新增层数 = Mathf.Max(0, Mathf.Min(叠层数, 500 - 原层数));
        long 本次追加伤害 = 0;
        for (int 层 = 0; 层 < 新增层数; 层++)
        {
            本次追加伤害 = 安全相加整型(本次追加伤害, 单层伤害);
        }
        SkillBase 释放者淬毒技能 = 获取释放者淬毒技能();

        中毒Buff.释放角色 = 释放人;
        中毒Buff.触发角色 = 目标角色;
        中毒Buff.归属技能引用 = 释放者淬毒技能 != null ? 释放者淬毒技能 : 解析统计技能引用();
        // The name prefers the caster's 淬毒 skill, then 归属技能名, then 父技能, and finally the literal
        // "淬毒".
        中毒Buff.归属技能名 = 释放者淬毒技能 != null ? 释放者淬毒技能.技能名 : !string.IsNullOrEmpty(归属技能名) ? 归属技能名 : 父技能 != null ? 父技能.技能名 : "淬毒";
        中毒Buff.形式 = Buff.生效形式.持续伤害;
        中毒Buff.伤害间隔 = 0.5f;

        if (已存在中毒)
        {
            // Duration grows by 3.5 seconds per requested layer, not per layer actually added, and
            // both duration fields are capped at 5000. In the example above, both grow by 10.5
            // seconds.
            float 追加持续时间 = 3.5f * 叠层数;
            中毒Buff.持续时间 = Mathf.Min(5000f, 中毒Buff.持续时间 + 追加持续时间);
            中毒Buff.剩余时间 = Mathf.Min(5000f, 中毒Buff.剩余时间 + 追加持续时间);
            中毒Buff.层数 = Mathf.Min(500, Mathf.Max(0, 中毒Buff.层数) + 叠层数);
            中毒Buff.单次伤害 = 安全相加整型(中毒Buff.单次伤害, 本次追加伤害);
            return;
        }

        // A fresh buff is positioned at the debuff node's origin and activated only after all
        // fields are set, so it never ticks with default values.
        中毒Buff.层数 = Mathf.Min(500, Mathf.Max(1, 叠层数));
        中毒Buff.持续时间 = Mathf.Min(5000f, 3.5f * 叠层数);
        中毒Buff.剩余时间 = 中毒Buff.持续时间;
        中毒Buff.单次伤害 = 本次追加伤害;
        中毒Buff.transform.localPosition = Vector3.zero;
        中毒Buff.池化激活();
        中毒Buff.gameObject.SetActive(true);
    }

    /// <summary>
    /// Finds which of the caster's three skill slots holds 淬毒, checking 普攻, then 战技, then 终结技.
    /// </summary>
    private SkillBase 获取释放者淬毒技能()
    {
        if (释放人 == null)
        {
            return null;
        }

        if (释放人.普攻 != null && 释放人.普攻.技能名 == "淬毒")
        {
            return 释放人.普攻;
        }

        if (释放人.战技 != null && 释放人.战技.技能名 == "淬毒")
        {
            return 释放人.战技;
        }

        if (释放人.终结技 != null && 释放人.终结技.技能名 == "淬毒")
        {
            return 释放人.终结技;
        }

        return null;
    }

    /// <summary>
    /// Pushes the target horizontally away from the caster over 0.1 seconds. The distance is 击退 ×
    /// 场景缩放 × 0.2, and player-team targets also get a depth factor: 1 when their pending skill is
    /// ranged, otherwise 0.3. For example, 击退 5 at scale 1 pushes an enemy 1 unit and a melee
    /// player 0.3. BOSS targets, training dummies and frozen targets are not moved.
    /// </summary>
    public void 击退敌人(GameObject 目标)
    {
        try
        {
            if (目标 == null || 释放人 == null)
            {
                return;
            }
            character targetComponent = 目标.GetComponent<character>();
            if (targetComponent == null || targetComponent.类型 == character.角色类型.BOSS || 目标.GetComponent<木桩>() != null)
            {
                return;
            }
            if (targetComponent.debuff.childCount > 0)
            {
                for (int i = 0; i < targetComponent.debuff.childCount; i++)
                {
                    if (targetComponent.debuff.GetChild(i).GetComponent<Buff>().buff名 == "冻结")
                    {
                        return;
                    }
                }
            }
            if (targetComponent.角色队伍 == character.队伍.玩家)
            {
                float depth = 1f;
                if (targetComponent.当前待施法技能 != null && targetComponent.当前待施法技能.攻击距离 == SkillBase.距离.远程)
                {
                    depth = 1f;
                }
                else
                {
                    depth = 0.3f;
                }

                Vector3 movePosition = new Vector3(0, 0, 0);
                float sceneScale = 1f;
                if (层级.Instance != null && 层级.Instance.设置UI != null)
                {
                    // The 设置UI component is looked up once and cached in _缓存设置UI for later
                    // knockbacks.
                    if (_缓存设置UI == null)
                    {
                        _缓存设置UI = 层级.Instance.设置UI.GetComponent<设置UI>();
                    }
                    if (_缓存设置UI != null)
                    {
                        sceneScale = _缓存设置UI.场景缩放;
                    }
                }
                if (释放人.transform.position.x > 目标.transform.position.x)
                {
                    movePosition = 目标.transform.position - new Vector3(击退 * sceneScale * 0.2f * depth, 0, 0);
                }
                else
                {
                    movePosition = 目标.transform.position + new Vector3(击退 * sceneScale * 0.2f * depth, 0, 0);
                }
                Rigidbody2D rb2d = 目标.GetComponent<Rigidbody2D>();
                if (rb2d != null)
                {
                    // SetLink ties the tween to the target, so the tween is killed if the target
                    // is destroyed mid-move.
                    rb2d.DOMove(movePosition, 0.1f).SetLink(目标);
                }
            }
            else
            {
                Vector3 moveTarget = new Vector3(0, 0, 0);
                float sceneScale = 1f;
                if (层级.Instance != null && 层级.Instance.设置UI != null)
                {
                    if (_缓存设置UI == null)
                    {
                        _缓存设置UI = 层级.Instance.设置UI.GetComponent<设置UI>();
                    }
                    if (_缓存设置UI != null)
                    {
                        sceneScale = _缓存设置UI.场景缩放;
                    }
                }
                if (释放人.transform.position.x > 目标.transform.position.x)
                {
                    moveTarget = 目标.transform.position - new Vector3(击退 * sceneScale * 0.2f, 0, 0);
                }
                else
                {
                    moveTarget = 目标.transform.position + new Vector3(击退 * sceneScale * 0.2f, 0, 0);
                }
                Rigidbody2D rb2d = 目标.GetComponent<Rigidbody2D>();
                if (rb2d != null)
                {
                    rb2d.DOMove(moveTarget, 0.1f).SetLink(目标);
                }
            }
        }
        catch (System.Exception)
        {
            // 静默处理异常
        }
    }

    /// <summary>
    /// True only when the bullet carries 眼球激光控制 or 魔丸初始化 and 父技能 is 神之眼, 触手 or 血月降临.
    /// </summary>
    private bool 是神眷者寄生投射物()
    {
        if (父技能 == null || string.IsNullOrEmpty(父技能.技能名))
        {
            return false;
        }

        bool 由寄生物控制 = GetComponent<眼球激光控制>() != null || GetComponent<魔丸初始化>() != null;
        if (!由寄生物控制)
        {
            return false;
        }

        return 父技能.技能名 == "神之眼" || 父技能.技能名 == "触手" || 父技能.技能名 == "血月降临";
    }

    /// <summary>
    /// Settles as magic when 父技能 is a magic skill, or when the bullet is one of the parasite
    /// projectiles above even though their skill type is not magic.
    /// </summary>
    private bool 视为魔法技能结算()
    {
        if (获取剑来归属角色() != null &&
            父技能 != null &&
            父技能.类型 == SkillBase.技能类型.魔法)
        {
            return true;
        }

        return 父技能 != null &&
               (父技能.类型 == SkillBase.技能类型.魔法 || 是神眷者寄生投射物());
    }

    // 统一的伤害类型判定辅助方法
    private 伤害类型 决定伤害类型(character 释放人, character 伤害目标, SkillBase 父技能, List<词条base> 目标词条列表 = null)
    {
        伤害类型 当前伤害类型 = 伤害类型.物理;
        
        // 根据父技能类型决定伤害类型
        if (父技能 != null && 父技能.类型 == SkillBase.技能类型.召唤)
        {
            当前伤害类型 = 伤害类型.魔法;
        }
        
        if (父技能 != null && 父技能.类型 == SkillBase.技能类型.魔法)
        {
            当前伤害类型 = 伤害类型.魔法;
        }
        
        // 检查目标是否有特殊词条影响伤害类型
        if (伤害目标 != null && 伤害目标.类型 == character.角色类型.玩家)
        {
            // A caller can pass 目标词条列表 to avoid fetching the target's equipment affixes again.
            List<词条base> 词条列表 = 目标词条列表 ?? 伤害目标.获取所有装备词条();
            if (词条列表 != null && 词条列表.Count > 0 && 父技能 != null)
            {
                foreach (var 词条 in 词条列表)
                {
                    if (词条 == null) continue;
                    if (词条.类型 == 词条base.词条类型.特殊效果)
                    {
                        if (词条.词条名称 == "词条_凝固" && 父技能.技能名 != null && 父技能.技能名.Contains("魔法剑"))
                        {
                            当前伤害类型 = 伤害类型.物理;
                            break;
                        }
                        if (词条.词条名称 == "词条_合金圣光" && 父技能.技能名 != null && 父技能.技能名.Contains("圣光弹"))
                        {
                            当前伤害类型 = 伤害类型.物理;
                            break;
                        }
                    }
                }
            }
        }
        
        return 当前伤害类型;
    }
}
