/*
 * Plays a pooled heal visual, reinitializes a character after loading, runs timed buff flags and
 * computes armor-reduced damage. Heal visuals come from a static stack pool, or are made from a
 * prefab or a plain green sprite. Gameplay components are stripped from them, their state is
 * reset, and a DOTween sequence animates them. When the sequence finishes or is killed they go
 * back to the pool, or are destroyed if the pool is full. Damage is snapped to a coarse grid,
 * divided by a defense term, floored by a minimum ratio and snapped again; the defense path then
 * passes it to 结算最终受击伤害.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public partial class character : CharacterBase
{
    /// <summary>
    /// Instantiates the lazily loaded prefab under the effect parent layer. If there is no prefab,
    /// it builds a translucent green SpriteRenderer object instead. The object is returned
    /// inactive, so the caller positions it before showing it.
    /// </summary>
    private static GameObject 创建治疗术特效对象()
    {
        懒加载治疗术特效预制体();
        var 父层 = 获取治疗术特效父层();
        GameObject obj;
        if (_治疗祷言预制体 != null)
        {
            obj = UnityEngine.Object.Instantiate(_治疗祷言预制体, 父层);
        }
        else
        {
            obj = new GameObject("治疗术特效");
            if (父层 != null) obj.transform.SetParent(父层, false);
            var sr = obj.AddComponent<SpriteRenderer>();
            sr.color = new Color(0.3f, 1f, 0.5f, 0.8f);
            sr.sortingOrder = 层级.限制战斗特效层级(18);
        }

        预处理治疗术特效对象(obj);
        obj.SetActive(false);
        return obj;
    }

    /// <summary>
    /// Makes a pooled copy purely visual by removing 治疗祷言, Collider2D, Rigidbody2D and 子弹跟随. Each
    /// is disabled first because Destroy only takes effect at the end of the frame. It then ensures
    /// a pool node exists and calls its 初始化; take and return read that node's arrays.
    /// </summary>
    static void 预处理治疗术特效对象(GameObject 特效obj)
    {
        if (特效obj == null) return;
        特效屏蔽工具.标记为特效根(特效obj);
        var 祷言 = 特效obj.GetComponent<治疗祷言>();
        if (祷言 != null)
        {
            祷言.enabled = false;
            UnityEngine.Object.Destroy(祷言);
        }
        var col = 特效obj.GetComponent<Collider2D>();
        if (col != null)
        {
            col.enabled = false;
            UnityEngine.Object.Destroy(col);
        }
        var rb = 特效obj.GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.simulated = false;
            rb.linearVelocity = Vector2.zero;
            rb.angularVelocity = 0f;
            UnityEngine.Object.Destroy(rb);
        }
        var follow = 特效obj.GetComponent<子弹跟随>();
        if (follow != null)
        {
            follow.enabled = false;
            UnityEngine.Object.Destroy(follow);
        }

        var 节点 = 特效obj.GetComponent<治疗术特效池节点>();
        if (节点 == null) 节点 = 特效obj.AddComponent<治疗术特效池节点>();
        节点.初始化();
    }

    private static GameObject 获取治疗术特效对象(Vector3 起始位置)
    {
        GameObject 特效obj = null;
        // Keeps popping until it gets a live entry, because pooled objects destroyed elsewhere
        // compare equal to null in Unity and are dropped here.
        while (_治疗术特效池.Count > 0 && 特效obj == null)
            特效obj = _治疗术特效池.Pop();

        if (特效obj == null) 特效obj = 创建治疗术特效对象();
        if (特效obj == null) return null;

        var 父层 = 获取治疗术特效父层();
        特效obj.transform.SetParent(父层, false);
        特效obj.transform.position = 起始位置;
        特效obj.transform.rotation = Quaternion.identity;
        // Scale starts at zero so the first DOScale in each sequence grows the effect from
        // nothing.
        特效obj.transform.localScale = Vector3.zero;
        特效obj.SetActive(true);
        // Kills tweens left over from an earlier use, so they cannot move or fade the reused
        // object.
        DOTween.Kill(特效obj);
        DOTween.Kill(特效obj.transform);

        var 节点 = 特效obj.GetComponent<治疗术特效池节点>();
        if (节点 != null)
        {
            for (int i = 0; i < 节点.精灵渲染器.Length; i++)
            {
                var sr = 节点.精灵渲染器[i];
                if (sr == null) continue;
                DOTween.Kill(sr);
                sr.enabled = true;
                // Restores each renderer's stored colour after the previous fade-out; a renderer
                // with no stored entry gets white.
                sr.color = i < 节点.初始颜色.Length ? 节点.初始颜色[i] : Color.white;
            }
            for (int i = 0; i < 节点.粒子系统列表.Length; i++)
            {
                var sys = 节点.粒子系统列表[i];
                if (sys == null) continue;
                // Stop with clear and then Play restarts the particles from an empty state instead
                // of resuming old ones.
                sys.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                sys.Play(true);
            }
        }

        return 特效obj;
    }

    /// <summary>
    /// Kills tweens, restores colours and clears particles. It does not re-enable renderers; taking
    /// the object from the pool does that.
    /// </summary>
    private static void 回收治疗术特效对象(GameObject 特效obj)
    {
        if (特效obj == null) return;
        DOTween.Kill(特效obj);
        DOTween.Kill(特效obj.transform);

        var 节点 = 特效obj.GetComponent<治疗术特效池节点>();
        if (节点 != null)
        {
            for (int i = 0; i < 节点.精灵渲染器.Length; i++)
            {
                var sr = 节点.精灵渲染器[i];
                if (sr == null) continue;
                DOTween.Kill(sr);
                sr.color = i < 节点.初始颜色.Length ? 节点.初始颜色[i] : Color.white;
            }
            for (int i = 0; i < 节点.粒子系统列表.Length; i++)
            {
                var sys = 节点.粒子系统列表[i];
                if (sys == null) continue;
                sys.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }

        // Deactivating triggers the KillOnDisable link on any running sequence, which calls
        // OnKill; the 已回收 flag in the callers stops a second return.
        特效obj.SetActive(false);
        特效obj.transform.SetParent(获取治疗术特效父层(), false);
        // The pool holds at most 治疗术特效池上限 objects; extra ones are destroyed.
        if (_治疗术特效池.Count < 治疗术特效池上限)
            _治疗术特效池.Push(特效obj);
        else
            UnityEngine.Object.Destroy(特效obj);
    }

    public void 播放经验书特效()
    {
        Vector3 胸部位置;
        // The effect is anchored at the centre of the first child sprite's bounds, or 0.55 units
        // above the pivot if there is no sprite.
        SpriteRenderer sr = GetComponentInChildren<SpriteRenderer>();
        if (sr != null)
        {
            Bounds bounds = sr.bounds;
            胸部位置 = bounds.center;
        }
        else
        {
            胸部位置 = transform.position + new Vector3(0f, 0.55f, 0f);
        }

        GameObject 特效obj = 获取治疗术特效对象(胸部位置);
        if (特效obj == null) return;
        var 节点 = 特效obj.GetComponent<治疗术特效池节点>();
        // OnComplete and OnKill can both fire for one sequence; this shared flag makes sure the
        // object is returned only once.
        bool 已回收 = false;

        Vector3 初始位置 = 特效obj.transform.position;

        // Timeline: grow to 0.9 over 0.25s, rise 0.25 units over 0.7s, then shrink to 0 over
        // 0.15s, for 1.1s in all. Join attaches each fade to the rise, so the fades run alongside
        // it.
        Sequence seq = DOTween.Sequence().SetLink(特效obj, LinkBehaviour.KillOnDisable);
        seq.Append(
            特效obj.transform.DOScale(0.9f, 0.25f)
                .SetEase(Ease.OutBack)
        );
        seq.Append(
            特效obj.transform.DOMoveY(初始位置.y + 0.25f, 0.7f)
                .SetEase(Ease.OutQuad)
        );

        if (节点 != null)
        {
            for (int i = 0; i < 节点.精灵渲染器.Length; i++)
            {
                var 渲染器 = 节点.精灵渲染器[i];
                if (渲染器 == null) continue;
                seq.Join(
                    渲染器.DOFade(0f, 0.7f)
                        .SetEase(Ease.InQuad)
                );
            }
        }

        seq.Append(
            特效obj.transform.DOScale(0f, 0.15f)
                .SetEase(Ease.InBack)
        );
        seq.OnComplete(() =>
        {
            if (已回收) return;
            已回收 = true;
            回收治疗术特效对象(特效obj);
        });
        seq.OnKill(() =>
        {
            if (已回收) return;
            已回收 = true;
            回收治疗术特效对象(特效obj);
        });
    }

    /// <summary>
    /// The effect starts 0.3 below the target's pivot. Timeline: grow to 0.6 over 0.3s, rise 0.8
    /// over 0.8s while the sprites fade, then shrink over 0.2s, for 1.3s in all.
    /// </summary>
    private void 播放治疗术特效(character 目标)
    {
        if (目标 == null) return;

        Vector3 起始位置 = 目标.transform.position + new Vector3(0f, -0.3f, 0f);
        GameObject 特效obj = 获取治疗术特效对象(起始位置);
        if (特效obj == null) return;
        var 节点 = 特效obj.GetComponent<治疗术特效池节点>();
        bool 已回收 = false;

        Sequence seq = DOTween.Sequence().SetLink(特效obj, LinkBehaviour.KillOnDisable);
        seq.Append(
            特效obj.transform.DOScale(0.6f, 0.3f)
                .SetEase(Ease.OutBack)
        );
        // The rise target is read when the sequence is built, while the object is still at the
        // start position.
        seq.Append(
            特效obj.transform.DOMoveY(特效obj.transform.position.y + 0.8f, 0.8f)
                .SetEase(Ease.OutQuad)
        );

        if (节点 != null)
        {
            for (int i = 0; i < 节点.精灵渲染器.Length; i++)
            {
                var sr = 节点.精灵渲染器[i];
                if (sr == null) continue;
                seq.Join(
                    sr.DOFade(0f, 0.8f)
                        .SetEase(Ease.InQuad)
                );
            }
        }

        seq.Append(
            特效obj.transform.DOScale(0f, 0.2f)
                .SetEase(Ease.InBack)
        );

        seq.OnComplete(() =>
        {
            if (已回收) return;
            已回收 = true;
            回收治疗术特效对象(特效obj);
        });

        seq.OnKill(() =>
        {
            if (已回收) return;
            已回收 = true;
            回收治疗术特效对象(特效obj);
        });
    }

    /// <summary>
    /// Waits the given time, then hands the object to the bullet pool; it is skipped if the object
    /// was destroyed in the meantime.
    /// </summary>
    IEnumerator 延迟归还特效(GameObject 特效, float 延迟时间)
    {
        yield return new WaitForSeconds(延迟时间);

        if (特效 != null)
        {
            子弹对象池辅助.归还子弹(特效);
        }
    }

    /// <summary>
    /// Rebuilds runtime links after a load. A head trigger is added only to player characters under
    /// the player layer or the revive or standby ancestors, and only if no child with that name
    /// exists yet.
    /// </summary>
    public virtual void 读档后初始化()
    {
        bool 有触发器 = false;
        foreach (Transform child in transform)
        {
            if (child.gameObject.name == "头顶触发器")
            {
                有触发器 = true;
            }
        }

        if (角色队伍 == 队伍.玩家)
        {
            if (transform.parent == 层级.Instance.玩家层 || transform.parent == 层级.Instance.复活区.parent || transform.parent == 层级.Instance.待战区.parent.parent)
            {
                if (!有触发器)
                {
                    var 触发器 = Instantiate(GamePlay.Instance.头顶触发器, transform);
                    触发器.transform.localPosition = new Vector3(0f, 0f, 0f);
                }
            }
        }


        switch (模式)
        {
            case 动画模式.原生:
                break;
            case 动画模式.SPUM:
                if (_prefabs == null) _prefabs = GetComponent<SPUM_Prefabs>();
                if (_prefabs != null)
                {
                    // Animation lists are filled only when some are empty, before the override
                    // controller and pose cache are set up.
                    if (!_prefabs.allListsHaveItemsExist()) _prefabs.PopulateAnimationLists();
                    _prefabs.OverrideControllerInit();
                    缓存SPUM初始姿势();
                }
                // Resets the animation index of every PlayerState to 0.
                foreach (PlayerState state in Enum.GetValues(typeof(PlayerState)))
                {
                    IndexPair[state] = 0;
                }
                transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
                获取精灵表();
                break;
        }
        // Each side targets the other side's layer.
        目标层 = 层级.Instance.玩家层;
        if (角色队伍 == 队伍.玩家) 目标层 = 层级.Instance.敌人层;

        rb = GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        }

        // New buff and debuff containers are created on every call.
        debuff = new GameObject("debuff").transform;
        buff = new GameObject("buff").transform;

        // 初始化装备层
        if (装备层 == null)
        {
            var 装备层对象 = Instantiate(GamePlay.Instance.装备层, transform);
            装备层 = 装备层对象.GetComponent<装备层>();
        }
        else
        {
            同步装备槽位引用();
        }

        debuff.SetParent(transform);
        buff.SetParent(transform);
        debuff.localPosition = new Vector3(0f, 0.25f, 0f);
        buff.localPosition = new Vector3(0f, 0.25f, 0f);
        buff.localScale = Vector3.one;
        debuff.localScale = Vector3.one;



        if (套装层 == null)
        {
            if (GamePlay.Instance?.套装层 != null)
            {
                var 套装层对象 = Instantiate(GamePlay.Instance.套装层, transform);
                套装层 = 套装层对象.GetComponent<套装层>();
                if (套装层 != null)
                    套装层.主人 = this;
            }
        }
        // These later assignments leave both containers at a local height of 0.2.
        debuff.localPosition = new Vector3(0f, 0.2f, 0f);
        buff.localPosition = new Vector3(0f, 0.2f, 0f);
        速度记录 = 移动速度;
        闲逛倒计时 = UnityEngine.Random.Range(0.5f, 1f);



        
        设置 = 层级.Instance.设置UI.GetComponent<设置UI>();

        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
        }
        刷新被动和装备属性();
        // Health and mana are refilled to the refreshed maximums, but only when those maximums are
        // positive.
        if (true_maxHP > 0) true_hp = true_maxHP;
        if (true_maxMP > 0) true_mp = true_maxMP;
        // Behaviour is turned on only when the character is parented directly to the player, enemy
        // or pet layer; otherwise 允许行为 keeps its value.
        if (transform.parent == 层级.Instance.玩家层 || transform.parent == 层级.Instance.敌人层 || transform.parent == 层级.Instance.宠物层)
        {
            允许行为 = true;
        }
    }
    /// <summary>
    /// Keeps only the head-trigger step of load initialization, with null checks on the singletons
    /// and the prefab.
    /// </summary>
    [Obsolete("GamePlay现在使用单例模式，请直接使用GamePlay.Instance")]
    public virtual void 获取层级()
    {
        if (GamePlay.Instance == null) return;

        bool 有触发器 = false;
        foreach (Transform child in transform)
        {
            if (child.gameObject.name == "头顶触发器")
            {
                有触发器 = true;
            }
        }

        if (角色队伍 == 队伍.玩家)
        {
            if (层级.Instance != null &&
                (transform.parent == 层级.Instance.玩家层 || transform.parent == 层级.Instance.复活区.parent || transform.parent == 层级.Instance.待战区.parent.parent))
            {
                if (!有触发器 && GamePlay.Instance.头顶触发器 != null)
                {
                    var 触发器 = Instantiate(GamePlay.Instance.头顶触发器, transform);
                    触发器.transform.localPosition = new Vector3(0f, 0f, 0f);
                }
            }
        }
    }

    /// <summary>
    /// Stops behaviour and marks the character as waiting to wake. The state is set to 死亡; native
    /// mode shows idle and SPUM plays the death animation.
    /// </summary>
    public void 进入睡眠状态()
    {
        允许行为 = false;
        等待唤醒 = true;
        状态 = 角色状态.死亡;
        switch (模式)
        {
            case 动画模式.原生:
                触发原生动画("闲置");
                break;
            case 动画模式.SPUM:
                if (_prefabs != null) _prefabs.PlayAnimation(PlayerState.DEATH, 0);
                break;
        }
    }

    /// <summary>
    /// Stops any running shield timer before starting a new one, so a repeat call restarts the
    /// duration from now instead of stacking. Inactive objects are skipped because they cannot
    /// start coroutines.
    /// </summary>
    public void 开启魔法盾(float time)
    {
        if (gameObject.activeInHierarchy == false) return;

        if (_魔法盾协程 != null)
        {
            StopCoroutine(_魔法盾协程);
            _魔法盾协程 = null;
        }

        _魔法盾协程 = StartCoroutine(关闭魔法盾(time));
    }
    public IEnumerator 关闭魔法盾(float time)
    {
        魔法盾 = true;
        yield return new WaitForSeconds(time);
        魔法盾 = false;

        _魔法盾协程 = null;
    }
    /// <summary>
    /// Earlier timers are not stopped, so when calls overlap, the first timer to finish clears the
    /// flag.
    /// </summary>
    public void 开启肾上腺素(float time)
    {
        if (gameObject.activeInHierarchy == false) return;
        StartCoroutine(关闭肾上腺素(time));
    }
    public IEnumerator 关闭肾上腺素(float time)
    {
        肾上腺素 = true;
        yield return new WaitForSeconds(time);
        肾上腺素 = false;
    }
    public void 开启剑刃风暴(float time)
    {
        if (gameObject.activeInHierarchy == false) return;
        StartCoroutine(关闭剑刃风暴(time));
    }
    public IEnumerator 关闭剑刃风暴(float time)
    {
        剑刃风暴状态 = true;
        yield return new WaitForSeconds(time);
        剑刃风暴状态 = false;
    }
    /// <summary>
    /// Values below 100000 pass unchanged. Larger ones are rounded half-up to a step that grows
    /// with size, and a target with very large effective max HP can force a coarser step. Example:
    /// 1,234,567 uses step 50,000: (1,234,567+25,000)/50,000 = 25 in integer division, giving
    /// 1,250,000.
    /// </summary>
    static long 压缩大数伤害精度(long 伤害值, character 目标 = null)
    {
        long value = Math.Max(0L, 伤害值);
        if (value < 100000L)
        {
            return value;
        }

        long step = 1000L;
        if (value >= 1000000L) step = 50000L;
        if (value >= 10000000L) step = 200000L;
        if (value >= 100000000L) step = 1000000L;
        if (value >= 500000000L) step = 5000000L;
        if (value >= 1000000000L) step = 10000000L;

        if (目标 != null)
        {
            long 目标参照血量 = Math.Max(1L, 目标.获取有效最大生命());
            if (目标参照血量 >= 500000000000L)
            {
                step = Math.Max(step, 10000000L);
            }
            else if (目标参照血量 >= 100000000000L)
            {
                step = Math.Max(step, 5000000L);
            }
            else if (目标参照血量 >= 10000000000L)
            {
                step = Math.Max(step, 1000000L);
            }
        }

        long compressed = (value + step / 2L) / step * step;
        return Math.Max(0L, compressed);
    }

    /// <summary>
    /// Output is input/(1+defense/k), floored at a minimum ratio of the input. Example: 1000
    /// damage, defense 150, k 150 gives 500. With defense 4350 it gives 33.3, but the default 5%
    /// floor for non-player targets raises it to 50. A null target, non-positive damage or k ≤ 0
    /// returns the snapped input.
    /// </summary>
    public static long 计算护甲减伤后伤害(character 目标, long 原始伤害, float 防御k = 150f, float 最低伤害比例 = -1f, character 攻击者 = null)
    {
        long 输入伤害 = 压缩大数伤害精度(Math.Max(0L, 原始伤害), 目标);
        if (目标 == null || 输入伤害 <= 0L)
        {
            return 输入伤害;
        }

        float 防御系数 = 防御k;
        if (防御系数 <= 0f)
        {
            return 输入伤害;
        }

        float 防御 = Mathf.Max(0f, (float)Math.Min(目标.true_防御, long.MaxValue));

        // 被动效果：暗影苦无 —— 降低目标防御
        if (Time.time < 目标.暗影苦无减防结束时间 && 目标.暗影苦无减防层数 > 0 && 目标.暗影苦无减防每层比例 > 0f)
        {
            // Stacks multiply the per-stack ratio, clamped to 1. Example: 0.1 × 4 stacks cuts
            // defense by 40%; ten or more such stacks remove it.
            float 削减比例 = Mathf.Clamp01(目标.暗影苦无减防每层比例 * 目标.暗影苦无减防层数);
            防御 *= (1f - 削减比例);
        }
        float 太阴削防 = 东方神话效果辅助.获取太阴削防比例(目标);
        if (太阴削防 > 0f)
        {
            防御 *= (1f - Mathf.Clamp01(太阴削防));
        }
        if (攻击者 != null)
        {
            float 看破弱点削防 = 诸神黄昏效果辅助.获取看破弱点削防(攻击者);
            if (看破弱点削防 > 0f)
            {
                防御 *= (1f - Mathf.Clamp01(看破弱点削防));
            }
        }

        // A negative ratio means use the default: a constant for player targets and 0.05 for
        // everyone else.
        float 实际最低伤害比例 = 最低伤害比例;
        if (实际最低伤害比例 < 0f)
        {
            实际最低伤害比例 = (目标.角色队伍 == 队伍.玩家) ? 防御公式默认最低伤害比例_玩家受击 : 0.05f;
        }
        实际最低伤害比例 = Mathf.Clamp01(实际最低伤害比例);

        double 输出伤害 = 输入伤害 / (1d + 防御 / 防御系数);

        if (实际最低伤害比例 > 0f)
        {
            double 最低伤害保护 = 输入伤害 * 实际最低伤害比例;
            输出伤害 = Math.Max(输出伤害, 最低伤害保护);
        }

        // The rounded result is snapped again, so the output lands on the same grid as the input.
        long 结果 = Math.Max(0L, 安全四舍五入到Long(输出伤害));
        return 压缩大数伤害精度(结果, 目标);
    }

    /// <summary>
    /// This int overload passes no attacker, so the attacker-side defense cut does not apply; the
    /// result is clamped back to int.
    /// </summary>
    public static int 计算护甲减伤后伤害(character 目标, int 原始伤害, float 防御k = 150f, float 最低伤害比例 = -1f)
    {
        return ClampToIntSafe(计算护甲减伤后伤害(目标, (long)原始伤害, 防御k, 最低伤害比例));
    }

    /// <summary>
    /// Applies armor reduction first, then hands the reduced value to final hit settlement.
    /// </summary>
    public static long 计算防御后伤害(character 目标, long 原始伤害, character 攻击者 = null, float 防御k = 150f, float 最低伤害比例 = -1f, bool 应用攻击者最终增伤 = true, bool 伤害来源为远程攻击 = false)
    {
        long 护甲减伤后输出 = 计算护甲减伤后伤害(目标, 原始伤害, 防御k, 最低伤害比例, 攻击者);
        return 结算最终受击伤害(目标, 护甲减伤后输出, 攻击者, true, 应用攻击者最终增伤, 伤害来源为远程攻击);
    }

    public static long 计算防御后伤害跳过攻击者最终增伤(character 目标, long 原始伤害, character 攻击者 = null, float 防御k = 150f, float 最低伤害比例 = -1f, bool 伤害来源为远程攻击 = false)
    {
        return 计算防御后伤害(目标, 原始伤害, 攻击者, 防御k, 最低伤害比例, false, 伤害来源为远程攻击);
    }

    /// <summary>
    /// Only player-team attackers and mirror-world BOSS mirrors get the bonus. The raw cooldown
    /// reduction is used when positive, otherwise the current one. A total bonus of zero or less
    /// returns the base unchanged. Example: 1000 with a total bonus of 0.25 gives 1250.
    /// </summary>
    public static long 应用玩家侧伤害加成(character 攻击者, long 原始伤害)
    {
        long 基础伤害 = Math.Max(0L, 原始伤害);
        if (攻击者 == null || 基础伤害 <= 0L)
        {
            return 基础伤害;
        }

        bool 属于玩家侧输出 = 攻击者.角色队伍 == 队伍.玩家
            || (攻击者.是镜世界镜像 && 攻击者.镜世界镜像标记 != null && 攻击者.镜世界镜像标记.是BOSS镜像);
        if (!属于玩家侧输出)
        {
            return 基础伤害;
        }

        float 伤害加成比例 = 计算冷却溢出伤害加成(
            攻击者.true_原始冷却缩减 > 0f ? 攻击者.true_原始冷却缩减 : 攻击者.true_冷却缩减,
            0.01f,
            0.7f
        );
        伤害加成比例 += TalentEffectHelper.获取掠夺生机伤害加成(攻击者);
        if (攻击者.套装层 != null && 攻击者.套装层.大圣 != null)
        {
            伤害加成比例 += 攻击者.套装层.大圣.获取立棍额外伤害倍率();
        }
        伤害加成比例 += 诸神黄昏效果辅助.获取持枪额外伤害(攻击者);
        if (伤害加成比例 <= 0f)
        {
            return 基础伤害;
        }

        return Math.Max(0L, 安全四舍五入到Long(基础伤害 * (1f + 伤害加成比例)));
    }

    /// <summary>
    /// The int overload widens to long and clamps the result back to int.
    /// </summary>
    public static int 应用玩家侧伤害加成(character 攻击者, int 原始伤害)
    {
        return ClampToIntSafe(应用玩家侧伤害加成(攻击者, (long)原始伤害));
    }

    /// <summary>
    /// The int overload widens to long, runs the full path and clamps the result to int.
    /// </summary>
    public static int 计算防御后伤害(character 目标, int 原始伤害, character 攻击者 = null, float 防御k = 150f, float 最低伤害比例 = -1f, bool 应用攻击者最终增伤 = true, bool 伤害来源为远程攻击 = false)
    {
        return ClampToIntSafe(计算防御后伤害(目标, (long)原始伤害, 攻击者, 防御k, 最低伤害比例, 应用攻击者最终增伤, 伤害来源为远程攻击));
    }
}
