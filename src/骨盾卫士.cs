/*
 * Summons a ring of guards around the caster for a fixed time, with an aura on the caster. The
 * cast coroutine spawns one guard every 0.1 s, then starts two loops. One moves the guards every
 * frame; the other, every 0.1 s, explodes and removes guards whose health has reached zero through
 * the absorb method. Guards and effects are pooled and parented back under this object. Slows are
 * counted per monster, so the original speed and colour return only when the last slow ends.
 * Disabling stops all coroutines, returns pooled objects and undoes every active slow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using I2.Loc;

/// <summary>
/// 骨盾卫士技能
/// 
/// 技能效果：
/// - 召唤骨盾护卫（基础3个，每3级+1个）
/// - 护卫环绕玩家旋转
/// - 护卫自带生命值，吸收伤害时会损失生命值
/// - 护卫死亡时造成范围伤害并减速周围敌人
/// - 技能持续15秒
/// </summary>
public class 骨盾卫士 : SkillBase
{
    // ==================== 护卫参数 ====================
    [Header("护卫参数")]
    public int 基础护卫数量 = 3;           // Lv1基础护卫数量
    public float 环绕半径 = 1.5f;          // 环绕半径
    public float 旋转速度 = 60f;           // 旋转速度（度/秒）
    public float 护卫持续时间 = 15f;       // 持续时间

    // ==================== 护盾参数 ====================
    [Header("护盾参数")]
    public float 护盾生命倍率 = 0.3f;      // 护盾生命 = 玩家最大生命 * 倍率
    public float 爆炸伤害倍率 = 0.15f;     // 爆炸伤害倍率
    public float 减速效果 = 0.5f;          // 减速效果
    public float 减速持续时间 = 3f;        // 减速持续时间

    // ==================== 视觉效果 ====================
    [Header("视觉效果")]
    public GameObject 护卫预制体;           // 护卫预制体
    public GameObject 爆炸特效预制体;       // 爆炸特效预制体
    public GameObject 护盾光环预制体;       // 护盾光环预制体
    public Color 护盾颜色 = new Color(0.3f, 0.8f, 0.3f);  // 护盾颜色

    // ==================== 内部变量 ====================
    private List<护卫数据> 护卫列表 = new List<护卫数据>();
    private GameObject 护盾光环;
    /// <summary>
    /// Stays set for the whole cast: it blocks a second cast and keeps both loops running.
    /// </summary>
    private bool 技能激活中 = false;
    /// <summary>
    /// Inactive guards waiting for reuse; the queue can hold destroyed objects, which summoning
    /// discards.
    /// </summary>
    private readonly Queue<GameObject> _护卫对象池 = new Queue<GameObject>();
    /// <summary>
    /// Idle effect instances, keyed by the prefab they came from.
    /// </summary>
    private readonly Dictionary<GameObject, Queue<GameObject>> _特效对象池 = new Dictionary<GameObject, Queue<GameObject>>();
    /// <summary>
    /// Maps each active pooled effect to the prefab whose queue it returns to.
    /// </summary>
    private readonly Dictionary<GameObject, GameObject> _活跃特效映射 = new Dictionary<GameObject, GameObject>();
    private readonly List<GameObject> _活跃特效列表 = new List<GameObject>();
    /// <summary>
    /// Slow state per monster: the speed and colour before its first slow, and how many slows are
    /// still running.
    /// </summary>
    private readonly Dictionary<Monster, float> _减速原始速度 = new Dictionary<Monster, float>();
    private readonly Dictionary<Monster, Color> _减速原始颜色 = new Dictionary<Monster, Color>();
    private readonly Dictionary<Monster, int> _减速层数 = new Dictionary<Monster, int>();

    /// <summary>
    /// 护卫数据
    /// </summary>
    private class 护卫数据
    {
        public GameObject 游戏对象;
        public float 当前生命;
        public float 最大生命;
        public float 角度;
    }

    // ==================== 描述生成 ====================

    public override void 生成主描述()
    {
        // Integer division adds one guard per full 3 levels: with base 3, level 5 gives 4 and
        // level 6 gives 5.
        int 护卫数量 = 基础护卫数量 + 等级 / 3;
        // The shown percentages are the multipliers times 100, truncated, so 0.3 shows as 30.
        int 护盾生命 = (int)(护盾生命倍率 * 100);
        int 爆炸伤害 = (int)(爆炸伤害倍率 * 100);
        主描述 = 严格本地化格式("技能_亡灵奴仆描述", string.Empty, new object[] {
            护卫数量,
            护盾生命,
            爆炸伤害,
            (int)(减速效果 * 100)
        });
    }

    // ==================== 技能核心逻辑 ====================

    /// <summary>
    /// 释放技能 - 召唤骨盾护卫
    /// </summary>
    public override IEnumerator 释放技能()
    {
        // Without a caster, or while a cast is running, this ends at once and changes nothing.
        if (释放者 == null || 技能激活中)
            yield break;

        技能激活中 = true;

        // 清理旧护卫
        清理所有护卫();

        // 生成护盾光环
        生成护盾光环();

        int 护卫数量 = 基础护卫数量 + 等级 / 3;

        // 依次召唤护卫
        for (int i = 0; i < 护卫数量; i++)
        {
            // Guards are spaced evenly: 4 guards start at 0, 90, 180 and 270 degrees.
            float 初始角度 = (360f / 护卫数量) * i;
            召唤护卫(初始角度);
            // Summoning takes 0.1 s per guard, and the duration timer starts only after the last
            // one.
            yield return new WaitForSeconds(0.1f);
        }

        // 开始护卫环绕协程
        StartCoroutine(护卫环绕循环());
        // Both loops stop when the flag drops or the list empties, so losing every guard ends them
        // early.
        StartCoroutine(护卫生命周期管理());

        // Guard deaths do not shorten this wait; new casts stay blocked until it elapses.
        yield return new WaitForSeconds(护卫持续时间);

        // 清理护卫和护盾光环
        技能激活中 = false;
        // Returns the remaining guards and the aura; guards that exploded are already gone from
        // the list.
        清理所有护卫();
    }

    /// <summary>
    /// 召唤护卫
    /// </summary>
    private void 召唤护卫(float 初始角度)
    {
        // 计算生成位置（以玩家为中心，半径环绕半径）
        Vector3 生成位置 = 释放者.transform.position +
            Quaternion.Euler(0, 0, 初始角度) * Vector3.right * 环绕半径;

        GameObject 护卫对象 = null;
        // Null entries are dequeued and dropped until a live guard turns up or the queue is empty.
        while (_护卫对象池.Count > 0)
        {
            GameObject 缓存对象 = _护卫对象池.Dequeue();
            护卫对象 = 缓存对象;
            if (护卫对象 != null)
                break;
        }

        if (护卫对象 == null)
        {
            // Without a prefab, a plain sprite object is built from the Skull resource.
            if (护卫预制体 != null)
            {
                护卫对象 = UnityEngine.Object.Instantiate(护卫预制体, 生成位置, Quaternion.identity);
            }
            else
            {
                // 创建简单的护卫对象（头骨样式）
                护卫对象 = new GameObject("骨盾护卫");
                护卫对象.transform.position = 生成位置;

                // 添加精灵渲染器
                SpriteRenderer sr = 护卫对象.AddComponent<SpriteRenderer>();
                sr.sprite = Resources.Load<Sprite>("Skull");
                sr.color = 护盾颜色;
                sr.sortingOrder = 10;
            }
        }

        // A pooled guard may sit under this object, so it is detached and its transform reset
        // before reuse.
        护卫对象.name = "骨盾护卫";
        护卫对象.transform.SetParent(null);
        护卫对象.transform.position = 生成位置;
        护卫对象.transform.rotation = Quaternion.identity;
        护卫对象.SetActive(true);

        // 护卫生成动画
        护卫对象.transform.localScale = Vector3.zero;
        // Grows from zero to 0.8 scale with overshoot.
        护卫对象.transform.DOScale(Vector3.one * 0.8f, 0.3f).SetEase(Ease.OutBack);

        // 护卫闪烁效果表示防护盾激活
        SpriteRenderer 精灵 = 护卫对象.GetComponent<SpriteRenderer>();
        if (精灵 != null)
        {
            // Infinite colour loop; it is killed when the guard goes back to the pool.
            精灵.DOColor(Color.white, 0.5f).SetLoops(-1, LoopType.Yoyo);
        }

        // 记录护卫数据
        护卫数据 数据 = new 护卫数据
        {
            游戏对象 = 护卫对象,
            最大生命 = 释放者.true_maxHP * 护盾生命倍率,
            当前生命 = 释放者.true_maxHP * 护盾生命倍率,
            角度 = 初始角度
        };

        护卫列表.Add(数据);
    }

    /// <summary>
    /// 护卫环绕循环
    /// </summary>
    private IEnumerator 护卫环绕循环()
    {
        while (技能激活中 && 护卫列表.Count > 0)
        {
            foreach (var 护卫 in 护卫列表)
            {
                if (护卫.游戏对象 != null)
                {
                    // 更新角度
                    护卫.角度 += 旋转速度 * Time.deltaTime;
                    // At 60 degrees/s and 60 fps, each frame adds 1 degree; wrapping keeps the
                    // angle below 360.
                    if (护卫.角度 >= 360f)
                        护卫.角度 -= 360f;

                    // 计算新位置
                    Vector3 目标位置 = 释放者.transform.position +
                        Quaternion.Euler(0, 0, 护卫.角度) * Vector3.right * 环绕半径;

                    // 平滑过渡到目标位置
                    护卫.游戏对象.transform.position = Vector3.Lerp(
                        护卫.游戏对象.transform.position,
                        目标位置,
                        Time.deltaTime * 10f
                    );

                    // 更新护卫朝向
                    护卫.游戏对象.transform.rotation = Quaternion.Euler(0, 0, 护卫.角度 + 90f);
                }
            }

            // Targets are recomputed every frame from the caster's current position, so the ring
            // follows the caster.
            yield return null;
        }
    }

    /// <summary>
    /// 护卫生命值管理
    /// </summary>
    private IEnumerator 护卫生命周期管理()
    {
        while (技能激活中 && 护卫列表.Count > 0)
        {
            // Iterates backwards so RemoveAt does not skip the next guard.
            for (int i = 护卫列表.Count - 1; i >= 0; i--)
            {
                var 护卫 = 护卫列表[i];

                // Health only drops through the absorb method, so a guard explodes up to 0.1 s
                // after its health hits zero.
                if (护卫.当前生命 <= 0)
                {
                    // 护卫死亡，造成爆炸伤害
                    护卫爆炸(护卫);
                    护卫列表.RemoveAt(i);
                }
            }

            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// 护卫爆炸
    /// </summary>
    private void 护卫爆炸(护卫数据 护卫)
    {
        // A guard whose object is gone is removed without an explosion.
        if (护卫.游戏对象 == null)
            return;

        Vector3 爆炸位置 = 护卫.游戏对象.transform.position;

        // 生成爆炸特效（独立管理）
        if (爆炸特效预制体 != null)
        {
            GameObject 爆炸效果 = 获取特效对象(爆炸特效预制体, 爆炸位置, Quaternion.identity, null);
            // The explosion effect returns to its pool after 1 second.
            安排归还特效(爆炸效果, 1f);
        }

        // 对范围内敌人造成伤害和减速
        对周围敌人造成伤害和减速(爆炸位置);

        // 销毁护卫
        // 播放销毁动画
        护卫.游戏对象.transform.DOScale(Vector3.zero, 0.2f).OnComplete(() =>
        {
            // The guard goes back to the pool only after the 0.2 s shrink has finished.
            if (护卫.游戏对象 != null)
                归还护卫对象(护卫.游戏对象);
        });
    }

    /// <summary>
    /// 对周围敌人造成伤害和减速
    /// </summary>
    private void 对周围敌人造成伤害和减速(Vector3 中心位置)
    {
        // Fixed 2-unit radius, measured to each child of the enemy layer.
        float 爆炸范围 = 2f;  // 爆炸范围
        // Base damage is the caster's average physical damage times the multiplier: an average of
        // 100 with 0.15 gives 15 before defence.
        int 爆炸伤害 = character.安全四舍五入到Int(character.获取安全平均值(释放者.true_最小物理伤害, 释放者.true_最大物理伤害) * 爆炸伤害倍率);

        // 获取敌人层
        Transform 敌人层 = 层级.Instance.敌人层;
        if (敌人层 == null)
            return;

        // Only direct children of the enemy layer that carry a Monster component are hit.
        foreach (Transform 敌人 in 敌人层)
        {
            if (敌人 == null)
                continue;

            float 距离 = Vector3.Distance(中心位置, 敌人.position);
            if (距离 <= 爆炸范围)
            {
                Monster monster = 敌人.GetComponent<Monster>();
                if (monster != null)
                {
                    int 实际伤害 = character.计算防御后伤害(
                        monster,
                        爆炸伤害,
                        释放者,
                        150f,
                        -1f,
                        true,
                        false
                    );

                    // 造成爆炸伤害
                    if (实际伤害 > 0)
                    {
                        // Health is clamped at zero rather than going negative.
                        long 剩余生命 = monster.true_hp - 实际伤害;
                        monster.true_hp = 剩余生命 <= 0 ? 0 : 剩余生命;

                        // 生成伤害飞字
                        if (GamePlay.Instance != null)
                        {
                            // Explosion numbers always use the critical style.
                            GamePlay.Instance.发射飞字(
                                monster.transform.position,
                                伤害数字.伤害类型.暴击,
                                实际伤害.ToString()
                            );
                        }

                        // 记录伤害统计
                        if (释放者 != null)
                        {
                            // Damage is recorded under this skill's name.
                            伤害统计工具.记录伤害(
                                释放者,
                                monster,
                                实际伤害,
                                "骨盾卫士",
                                false,
                                this,
                                0,
                                null,
                                character.职业.刺客,
                                null,
                                false
                            );
                        }

                        // 检查是否死亡
                        if (monster.true_hp <= 0)
                        {
                            // Killed monsters get no slow; survivors play the hurt animation and
                            // are slowed.
                            monster.true_hp = 0;
                            monster.开始死亡();
                        }
                        else
                        {
                            // 触发受伤动画
                            monster.开始受伤();

                            // 添加减速效果
                            添加减速Buff(monster);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 添加减速Buff
    /// </summary>
    private void 添加减速Buff(Monster 敌人)
    {
        // Every hit starts its own slow coroutine; stacking is handled inside it.
        StartCoroutine(减速协程(敌人));
    }

    private IEnumerator 减速协程(Monster 敌人)
    {
        if (敌人 == null)
            yield break;

        // Speed and colour are captured before the first slow and restored after the last one ends.
        SpriteRenderer sr = 敌人.GetComponent<SpriteRenderer>();
        // Only the first slow scales speed: with 0.5, speed 4 becomes 2. Later hits add to the
        // stack count, which keeps the slow going until the last one ends.
        if (!_减速层数.ContainsKey(敌人))
        {
            _减速原始速度[敌人] = 敌人.移动速度;
            _减速原始颜色[敌人] = sr != null ? sr.color : Color.white;
            _减速层数[敌人] = 0;
            敌人.移动速度 *= (1f - 减速效果);
        }
        _减速层数[敌人]++;

        // 显示冰冻效果
        if (sr != null)
        {
            sr.color = new Color(0.5f, 0.5f, 1f);  // 冰蓝色
        }

        yield return new WaitForSeconds(减速持续时间);

        // If the stack entry is already gone, nothing is restored here.
        if (!_减速层数.TryGetValue(敌人, out int 层数))
            yield break;
        层数--;
        if (层数 > 0)
        {
            _减速层数[敌人] = 层数;
            yield break;
        }
        // The last slow to end restores the speed and colour saved before the first, so two
        // overlapping slows restore only when the later one ends.
        float 原始速度 = _减速原始速度[敌人];
        Color 原始颜色 = _减速原始颜色[敌人];
        _减速层数.Remove(敌人);
        _减速原始速度.Remove(敌人);
        _减速原始颜色.Remove(敌人);

        if (敌人 != null)
        {
            敌人.移动速度 = 原始速度;

            // 恢复颜色
            if (sr != null)
            {
                sr.color = 原始颜色;
            }
        }
    }

    /// <summary>
    /// 生成护盾光环
    /// </summary>
    private void 生成护盾光环()
    {
        if (护盾光环预制体 != null)
        {
            Transform 释放者Transform = 释放者.transform;
            // The aura is parented to the caster so it moves with them.
            护盾光环 = 获取特效对象(护盾光环预制体, 释放者Transform.position, Quaternion.identity, 释放者Transform);
            护盾光环.transform.SetParent(释放者Transform);
            护盾光环.transform.localPosition = Vector3.zero;
        }
        else
        {
            // 创建简单的护盾光环
            护盾光环 = new GameObject("护盾光环");
            护盾光环.transform.SetParent(释放者.transform);
            护盾光环.transform.localPosition = Vector3.zero;

            SpriteRenderer sr = 护盾光环.AddComponent<SpriteRenderer>();
            sr.sprite = Resources.Load<Sprite>("Circle");
            sr.color = new Color(护盾颜色.r, 护盾颜色.g, 护盾颜色.b, 0.3f);
            sr.sortingOrder = 5;

            // 护盾光环动画
            护盾光环.transform.localScale = Vector3.one * 2f;
            // The fallback aura pulses between 2 and 2.5 scale without end.
            护盾光环.transform.DOScale(Vector3.one * 2.5f, 1f)
                .SetLoops(-1, LoopType.Yoyo);
        }
    }

    private void 尝试归位到对象池根节点(Transform 目标Transform)
    {
        // Objects are moved back under this object only while it is active in the hierarchy;
        // otherwise they stay where they are.
        if (目标Transform == null || !gameObject.activeInHierarchy || 目标Transform.parent == transform)
            return;
        目标Transform.SetParent(transform, false);
    }

    private void 归还护卫对象(GameObject 护卫对象)
    {
        if (护卫对象 == null)
            return;

        // Kills the scale and colour tweens, including the infinite flash, so a pooled guard comes
        // back still and green.
        护卫对象.transform.DOKill();
        SpriteRenderer 护卫精灵 = 护卫对象.GetComponent<SpriteRenderer>();
        if (护卫精灵 != null)
        {
            护卫精灵.DOKill();
            护卫精灵.enabled = true;
            护卫精灵.color = 护盾颜色;
        }

        护卫对象.SetActive(false);
        尝试归位到对象池根节点(护卫对象.transform);
        _护卫对象池.Enqueue(护卫对象);
    }

    private GameObject 获取特效对象(GameObject 预制体, Vector3 位置, Quaternion 旋转, Transform 父级)
    {
        if (预制体 == null)
            return null;

        if (!_特效对象池.TryGetValue(预制体, out Queue<GameObject> 队列))
        {
            队列 = new Queue<GameObject>();
            _特效对象池[预制体] = 队列;
        }

        GameObject 特效 = null;
        // Null cached entries are dropped; a new instance is made only when the queue runs out.
        while (队列.Count > 0 && 特效 == null)
        {
            GameObject 缓存 = 队列.Dequeue();
            特效 = 缓存;
        }

        if (特效 == null)
        {
            特效 = UnityEngine.Object.Instantiate(预制体);
        }

        // The parent is set without keeping the world position, then position, rotation and scale
        // are set explicitly.
        特效.transform.SetParent(父级, false);
        特效.transform.position = 位置;
        特效.transform.rotation = 旋转;
        特效.transform.localScale = Vector3.one;
        特效.SetActive(true);
        // Registers the effect so cleanup and return can find it and its prefab.
        _活跃特效映射[特效] = 预制体;
        if (!_活跃特效列表.Contains(特效))
            _活跃特效列表.Add(特效);

        return 特效;
    }

    private void 安排归还特效(GameObject 对象, float 延迟)
    {
        if (对象 == null)
            return;
        StartCoroutine(延迟归还特效(对象, 延迟));
    }

    private IEnumerator 延迟归还特效(GameObject 对象, float 延迟)
    {
        // The delay has a floor of 0.01 s.
        yield return 协程优化工具.等待(Mathf.Max(0.01f, 延迟));
        归还特效对象(对象);
    }

    private void 归还特效对象(GameObject 对象)
    {
        if (对象 == null)
            return;

        对象.transform.DOKill();

        ParticleSystem[] 粒子 = 对象.GetComponentsInChildren<ParticleSystem>(true);
        for (int i = 0; i < 粒子.Length; i++)
        {
            // Particles and trails are stopped and cleared so a reused effect shows nothing left
            // over from its last use.
            粒子[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            粒子[i].Clear(true);
        }

        TrailRenderer[] 拖尾 = 对象.GetComponentsInChildren<TrailRenderer>(true);
        for (int i = 0; i < 拖尾.Length; i++)
        {
            拖尾[i].emitting = false;
            拖尾[i].Clear();
        }

        对象.SetActive(false);
        尝试归位到对象池根节点(对象.transform);
        _活跃特效列表.Remove(对象);

        // Only effects taken from the pool have a mapping; others, such as the fallback aura, are
        // deactivated but never queued.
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
    /// 清理所有护卫
    /// </summary>
    private void 清理所有护卫()
    {
        foreach (var 护卫 in 护卫列表)
        {
            if (护卫.游戏对象 != null)
                归还护卫对象(护卫.游戏对象);
        }
        护卫列表.Clear();

        if (护盾光环 != null)
        {
            归还特效对象(护盾光环);
            护盾光环 = null;
        }
    }

    /// <summary>
    /// 护卫拦截伤害（供外部调用检测）
    /// </summary>
    public bool 尝试吸收伤害(int 伤害值)
    {
        // Returns false when no guard can take the hit. Otherwise a random guard takes the full
        // amount, and its health can drop below zero.
        if (!技能激活中 || 护卫列表.Count == 0)
            return false;

        // 随机选择一个护卫吸收伤害
        int 索引 = UnityEngine.Random.Range(0, 护卫列表.Count);
        var 护卫 = 护卫列表[索引];

        护卫.当前生命 -= 伤害值;

        // 显示护卫受伤效果
        if (护卫.游戏对象 != null)
        {
            SpriteRenderer sr = 护卫.游戏对象.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                // Flashes red and back once.
                sr.DOColor(Color.red, 0.1f).SetLoops(2, LoopType.Yoyo);
            }
        }

        return true;
    }

    private void OnDisable()
    {
        技能激活中 = false;
        清理所有护卫();
        StopAllCoroutines();

        // Stopping the coroutines skipped their restore step, so every slowed monster gets its
        // saved speed and colour back here.
        foreach (var 项 in _减速原始速度)
        {
            if (项.Key == null)
                continue;
            项.Key.移动速度 = 项.Value;
            SpriteRenderer 敌人精灵 = 项.Key.GetComponent<SpriteRenderer>();
            if (敌人精灵 != null && _减速原始颜色.TryGetValue(项.Key, out Color 颜色))
                敌人精灵.color = 颜色;
        }
        _减速原始速度.Clear();
        _减速原始颜色.Clear();
        _减速层数.Clear();

        // Iterates backwards because returning an effect removes it from this list.
        for (int i = _活跃特效列表.Count - 1; i >= 0; i--)
        {
            if (_活跃特效列表[i] != null)
                归还特效对象(_活跃特效列表[i]);
        }
    }
}
