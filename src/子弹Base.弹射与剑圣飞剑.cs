/*
 * Runs a bullet's chain bounces and the flying-sword helpers. When a hit lands, 尝试弹射 gathers
 * living enemies on the opposing layer that this bullet has not yet hit. It then picks the nearest
 * one to each successive hop point and launches a pooled projectile, which flies a parabolic arc
 * in a coroutine and deals damage only on arrival. The 解析统计* methods decide which player character
 * and skill name are credited for the damage. The sword helpers choose a prefab, force sorting
 * layers, pool temporary sword objects, and build a randomized five-point flight path. The two
 * object pools and the trail material caches are static, so every bullet shares them.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public partial class 子弹Base : MonoBehaviour
{
    private void 尝试弹射(character 当前目标)
    {
        // Bouncing needs a remaining bounce count, a live caster, the layer singleton and a
        // positive damage from the hit that triggered it, because every bounce's damage is scaled
        // from 最后实际伤害.
        if (天赋弹射剩余 <= 0 || 当前目标 == null || 释放人 == null || 层级.Instance == null || 最后实际伤害 <= 0)
        {
            return;
        }

        // A player-team caster bounces among the enemy layer, and any other team bounces among the
        // player layer.
        Transform 敌人层 = 释放人.角色队伍 == character.队伍.玩家 ? 层级.Instance.敌人层 : 层级.Instance.玩家层;
        if (敌人层 == null)
        {
            return;
        }

        int 当前目标实例ID = 当前目标.GetInstanceID();
        // The struck target is recorded so the scan below skips it. 天赋弹射命中 is not cleared here, so
        // IDs gathered by earlier calls also stay excluded.
        天赋弹射命中.Add(当前目标实例ID);
        // The candidate list is a reused field and is emptied on each call before the children of
        // the layer are scanned.
        _弹射候选缓存.Clear();
        Vector3 当前位置 = 当前目标.transform.position;

        for (int i = 0; i < 敌人层.childCount; i++)
        {
            character 候选 = 敌人层.GetChild(i).GetComponent<character>();
            if (候选 == null || 候选.状态 == 角色状态.死亡 || 候选.true_hp <= 0)
            {
                continue;
            }

            int 实例ID = 候选.GetInstanceID();
            if (天赋弹射命中.Contains(实例ID))
            {
                continue;
            }

            float 距离平方 = (候选.transform.position - 当前位置).sqrMagnitude;
            _弹射候选缓存.Add((候选, 距离平方));
        }

        if (_弹射候选缓存.Count == 0)
        {
            return;
        }

        // With no talent manager the bonus counts as 1, which adds nothing to the base damping
        // below.
        int 召唤学加成 = 天赋管理器.Instance != null ? 天赋管理器.Instance.获取天赋点数(释放人, "node_34_common_bounce_research") : 1;
        bool 是弓箭手或精灵游侠 = 释放人 != null && (释放人.角色职业 == character.职业.弓箭手 || 释放人.角色职业 == character.职业.精灵游侠);

        float 初始阻尼 = 是弓箭手或精灵游侠 ? 0.5f : 0.35f;
        // Each talent point above 1 adds 0.12 to the first-bounce ratio. For example, an archer
        // with 3 points gets 0.5 + 0.24 = 0.74, and a non-archer with 0 points gets 0.35 - 0.12 =
        // 0.23. The result is kept between 0.2 (or 0.15) and 1.
        初始阻尼 = Mathf.Clamp(初始阻尼 + (召唤学加成 - 1) * 0.12f, 是弓箭手或精灵游侠 ? 0.2f : 0.15f, 1.0f);

        float 伤害阻尼 = 是弓箭手或精灵游侠 ? 0.92f : 0.85f;
        // With 最后实际伤害 100 and an archer at 1 point, the hops carry 50, then 46, then 42.32,
        // because each later hop is multiplied by 0.92. A non-archer gets 35, then 29.75.
        float 弹射伤害 = 最后实际伤害 * 初始阻尼;
        Vector3 起点 = 当前位置;
        float 延迟 = 0f;

        // Each pass removes exactly one candidate, so the loop ends after at most as many passes
        // as there are candidates, even when the bounce count is not used up.
        while (天赋弹射剩余 > 0 && _弹射候选缓存.Count > 0)
        {
            // Distances are measured from the latest hop point 起点, not from the first target. That
            // makes the chain greedy: each hop goes to whichever remaining enemy is closest to the
            // one just hit.
            int 最近索引 = 0;
            float 最短距离 = float.PositiveInfinity;
            for (int i = 0; i < _弹射候选缓存.Count; i++)
            {
                var 项 = _弹射候选缓存[i];
                if (项.Item1 == null || !(项.Item1.状态 != 角色状态.死亡 && 项.Item1.true_hp > 0))
                {
                    continue;
                }
                float 距离 = (项.Item1.transform.position - 起点).sqrMagnitude;
                if (距离 < 最短距离)
                {
                    最短距离 = 距离;
                    最近索引 = i;
                }
            }

            character 候选目标 = _弹射候选缓存[最近索引].Item1;
            int 末尾索引 = _弹射候选缓存.Count - 1;
            // This is a swap-with-last removal. List order does not matter because the nearest
            // candidate is searched again on every pass.
            _弹射候选缓存[最近索引] = _弹射候选缓存[末尾索引];
            _弹射候选缓存.RemoveAt(末尾索引);
            // If every remaining candidate died since the scan, index 0 is still picked and
            // removed here without firing. That is why the liveness check is repeated.
            if (!(候选目标 == null || 候选目标.状态 == 角色状态.死亡 || 候选目标.true_hp <= 0))
            {
                int 候选目标实例ID = 候选目标.GetInstanceID();
                天赋弹射命中.Add(候选目标实例ID);

                // 减少剩余弹射计数
                天赋弹射剩余--;

                // 计算弹射伤害
                int 弹射伤害值 = 安全四舍五入伤害(弹射伤害, 1);

                // 发射弹射投射物，落地时结算伤害
                创建弹射投射物(起点, 候选目标, 弹射伤害值, 延迟);
                
                // 为下一跳设置新的起点和延迟
                起点 = 候选目标.transform.position;
                // Hops are staggered by 0.1 s, so the projectiles leave at 0, 0.1, 0.2 s and so
                // on.
                延迟 += 0.1f;
                弹射伤害 *= 伤害阻尼;
            }
        }
    }

    /// <summary>
    /// Pops from the shared pool, first discarding entries whose objects were destroyed. When the
    /// pool is empty it builds a new object with only a SpriteRenderer and a TrailRenderer.
    /// Parenting uses worldPositionStays false, so the caller must set the world position
    /// afterwards.
    /// </summary>
    private GameObject 获取弹射投射物()
    {
        while (_弹射投射物池.Count > 0 && null == _弹射投射物池.Peek())
            _弹射投射物池.Pop();
        GameObject go = _弹射投射物池.Count > 0 ? _弹射投射物池.Pop() : null;
        if (go == null)
        {
            go = new GameObject("弹射投射物");
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<TrailRenderer>();
        }
        go.SetActive(true);
        if (层级.Instance != null && 层级.Instance.子弹层 != null)
        {
            go.transform.SetParent(层级.Instance.子弹层, false);
        }
        return go;
    }

    /// <summary>
    /// The trail is cleared before the object is parked, so a reused projectile does not draw a
    /// streak from its old position. Once the pool holds 弹射投射物池上限 objects, extra objects are
    /// destroyed instead of kept.
    /// </summary>
    private static void 回收弹射投射物(GameObject go)
    {
        if (go == null) return;
        var tr = go.GetComponent<TrailRenderer>();
        if (tr != null)
        {
            tr.Clear();
            tr.emitting = false;
        }
        go.SetActive(false);
        go.transform.SetParent(null);
        if (_弹射投射物池.Count >= 弹射投射物池上限)
        {
            Object.Destroy(go);
            return;
        }
        _弹射投射物池.Push(go);
    }

    private void 创建弹射投射物(Vector3 起点, character 目标, int 伤害值, float 延迟)
    {
        if (目标 == null || GamePlay.Instance == null)
        {
            return;
        }

        // Attribution, skill name and skill reference are resolved now and passed by value into a
        // static coroutine. Damage therefore does not read this bullet again after launch.
        character 统计攻击者 = 解析统计归属();
        同步归属玩家签名(统计攻击者);
        string 统计技能名 = 解析统计技能() + "(弹射)";
        SkillBase 统计技能引用 = 父技能;

        // 从对象池获取或创建弹射投射物
        GameObject 弹射物 = 获取弹射投射物();

        // 配置弹射物外观
        SpriteRenderer 弹射物渲染器 = 弹射物.GetComponent<SpriteRenderer>();
        SpriteRenderer 当前子弹渲染器 = GetComponentInChildren<SpriteRenderer>();

        // The scale falls back from 原始缩放 to the current local scale and then to one, so a zero
        // scale never hides the projectile. The result is then halved.
        Vector3 缩放 = 原始缩放;
        if (缩放 == Vector3.zero)
        {
            缩放 = transform.localScale;
        }
        if (缩放 == Vector3.zero)
        {
            缩放 = Vector3.one;
        }
        Vector3 目标缩放 = 缩放 * 0.5f;

        // Both branches use the same pale blue tint, but the bullet's sprite is copied only when
        // it has a renderer.
        if (当前子弹渲染器 != null)
        {
            弹射物渲染器.sprite = 当前子弹渲染器.sprite;
            弹射物渲染器.color = new Color(0.8f, 0.95f, 1f, 1f);
        }
        else
        {
            弹射物渲染器.color = new Color(0.8f, 0.95f, 1f, 1f);
        }
        弹射物渲染器.sortingLayerName = 飞剑战斗排序层;
        // The sprite sits at order -1 and its trail at -2, so the trail always draws behind the
        // projectile on the shared sort layer.
        弹射物渲染器.sortingOrder = -1;

        // 配置弹射物拖尾效果
        TrailRenderer 弹射物拖尾 = 弹射物.GetComponent<TrailRenderer>();
        弹射物拖尾.time = 0.6f;
        弹射物拖尾.startWidth = 0.04f;
        弹射物拖尾.endWidth = 0.002f;
        弹射物拖尾.minVertexDistance = 0.02f;
        弹射物拖尾.Clear();
        弹射物拖尾.emitting = true;
        // 使用缓存的弹射拖尾材质
        if (_弹射拖尾材质缓存 == null)
        {
            Material 基准材质 = 当前子弹渲染器 != null ? 当前子弹渲染器.sharedMaterial : null;
            if (基准材质 != null)
            {
                _弹射拖尾材质缓存 = new Material(基准材质);
            }
            else
            {
                Shader sprDefault = Shader.Find("Sprites/Default");
                _弹射拖尾材质缓存 = sprDefault != null ? new Material(sprDefault) : new Material(Shader.Find("UI/Default"));
            }
        }
        弹射物拖尾.sharedMaterial = _弹射拖尾材质缓存;
        // The trail fades from white at the head to deep blue at the tail, and its alpha falls
        // from 1 to 0.
        Gradient 渐变 = new Gradient();
        渐变.SetKeys(
            new GradientColorKey[] {
                new GradientColorKey(new Color(1f, 1f, 1f), 0f),
                new GradientColorKey(new Color(0.7f, 0.9f, 1f), 0.3f),
                new GradientColorKey(new Color(0.4f, 0.7f, 1f), 0.7f),
                new GradientColorKey(new Color(0.2f, 0.5f, 0.9f), 1f)
            },
            new GradientAlphaKey[] {
                new GradientAlphaKey(1f, 0f),
                new GradientAlphaKey(0.8f, 0.2f),
                new GradientAlphaKey(0.4f, 0.6f),
                new GradientAlphaKey(0f, 1f)
            }
        );
        弹射物拖尾.colorGradient = 渐变;
        弹射物拖尾.sortingLayerName = 飞剑战斗排序层;
        弹射物拖尾.sortingOrder = -2;
        弹射物拖尾.autodestruct = false;

        // 设置弹射物初始位置和缩放
        弹射物.transform.position = 起点;
        弹射物.transform.localScale = 目标缩放;

        Vector3 终点 = 目标.transform.position;
        float 距离 = Vector3.Distance(起点, 终点);
        // The flight time grows with distance but stays between 0.2 and 0.5 s. At distance 4 the
        // time is 0.32 s and the arc height is 1.2. At distance 10 the time is capped at 0.5 s and
        // the height at 1.5.
        float 速度 = Mathf.Clamp(距离 * 0.08f, 0.2f, 0.5f);
        float 弧高 = Mathf.Clamp(距离 * 0.3f, 0.4f, 1.5f);

        Vector3 方向 = (终点 - 起点).normalized;
        if (方向 != Vector3.zero)
        {
            float 方向角 = Mathf.Atan2(方向.y, 方向.x) * Mathf.Rad2Deg;
            弹射物.transform.rotation = Quaternion.Euler(0, 0, 方向角);
        }

        // The coroutine runs on the GamePlay singleton rather than on this bullet, so the flight
        // continues after the bullet object is disabled or destroyed.
        GamePlay.Instance.StartCoroutine(弹射飞行协程(弹射物, 起点, 终点, 弧高, 速度, 延迟, 统计攻击者, 目标, 伤害值, 统计技能引用, 统计技能名));
    }

    private static IEnumerator 弹射飞行协程(
        GameObject go,
        Vector3 起点,
        Vector3 终点,
        float 高度,
        float 时长,
        float 延迟,
        character 攻击者,
        character 目标,
        int 伤害值,
        SkillBase 技能引用,
        string 弹射技能名)
    {
        // The wait is skipped for the first hop, which has a delay of 0.
        if (延迟 > 0f)
        {
            yield return new WaitForSeconds(延迟);
        }

        if (go == null)
        {
            yield break;
        }

        float 已过时间 = 0f;
        Vector3 上帧位置 = go.transform.position;
        // If the projectile is destroyed during the wait or the flight, the coroutine exits before
        // reaching the damage call, and that hop deals nothing.
        while (已过时间 < 时长)
        {
            已过时间 += Time.deltaTime;
            float 进度 = Mathf.Clamp01(已过时间 / 时长);
            Vector3 当前位置 = Vector3.Lerp(起点, 终点, 进度);
            // 4·h·p·(1−p) adds an arc that is zero at both ends and peaks at h when p = 0.5. With
            // h = 1.2 and p = 0.25 the lift is 0.9.
            当前位置.y += 高度 * 4f * 进度 * (1f - 进度);

            if (go == null)
            {
                yield break;
            }

            go.transform.position = 当前位置;

            // The projectile is turned along its actual frame-to-frame movement, so it tilts up on
            // the way out and down on the way in, unlike the straight-line angle set at launch.
            Vector3 速度方向 = (当前位置 - 上帧位置).normalized;
            if (速度方向 != Vector3.zero)
            {
                float 方向角 = Mathf.Atan2(速度方向.y, 速度方向.x) * Mathf.Rad2Deg;
                go.transform.rotation = Quaternion.Euler(0, 0, 方向角);
            }

            上帧位置 = 当前位置;
            yield return null;
        }

        // Damage is applied only after the full arc has completed.
        应用弹射伤害(攻击者, 目标, 伤害值, 技能引用, 弹射技能名);

        if (go != null)
        {
            回收弹射投射物(go);
        }
    }

    /// <summary>
    /// Applies a landed bounce. Dead or missing targets and a missing attacker are ignored. The
    /// damage is at least 1 before defense, then passes through defense and rounding and is clamped
    /// at 0; a result of 0 does nothing.
    /// </summary>
    private static void 应用弹射伤害(
        character 攻击者,
        character 目标,
        int 伤害值,
        SkillBase 技能引用,
        string 弹射技能名)
    {
        if (目标 == null || 目标.状态 == 角色状态.死亡 || 目标.true_hp <= 0 || 攻击者 == null)
        {
            return;
        }

        int 安全伤害值 = Mathf.Max(1, 伤害值);

        // 应用防御计算
        安全伤害值 = character.计算防御后伤害(目标, 安全伤害值, 攻击者, 150f, -1f, true, true);
        安全伤害值 = Mathf.Max(0, 安全四舍五入伤害(安全伤害值, 0));

        if (安全伤害值 > 0)
        {
            // 鸟疙瘩免死 is true when the feather interception call returns false, and only then is HP
            // reduced. The damage record and the floating number are still produced when the hit
            // is intercepted.
            bool 鸟疙瘩免死 = !尝试拦截凤凰羽毛致命伤(目标, 安全伤害值);
            bool 已扣血 = 鸟疙瘩免死 && 安全扣减生命(目标, 安全伤害值);

            伤害统计工具.记录伤害(攻击者, 目标, 安全伤害值, 弹射技能名, false, 技能引用);

            GamePlay 游戏玩法 = GamePlay.Instance;
            if (游戏玩法 != null)
            {
                游戏玩法.发射飞字(目标.transform.position, 伤害数字.伤害类型.普通, 安全伤害值.ToString());
            }

            // Death starts when the HP call returns true or HP is already at or below zero.
            // Otherwise the hurt reaction plays.
            if (已扣血 || 目标.true_hp <= 0)
            {
                目标.开始死亡();
                return;
            }

            目标.开始受伤();
        }
    }

    /// <summary>
    /// Precedence: a player's shadow clone credits its player-team pet owner, and a player-type
    /// caster credits itself. Otherwise the attacker (归属玩家 or the caster) is lifted one step to a
    /// player-team pet owner, Monster owner, owning-skill caster or summon-skill caster, tried in
    /// that order. When none of these apply, the attacker is returned unchanged.
    /// </summary>
    private character 解析统计归属()
    {
        character 攻击者 = 归属玩家 != null ? 归属玩家 : 释放人;
        if (攻击者 == null)
        {
            return null;
        }

        if (是玩家影分身释放人() && 释放人.宠物主人 != null && 释放人.宠物主人.角色队伍 == character.队伍.玩家)
        {
            return 释放人.宠物主人;
        }

        if (释放人 != null && 释放人.角色队伍 == character.队伍.玩家 && 释放人.类型 == character.角色类型.玩家)
        {
            return 释放人;
        }

        if (攻击者.宠物主人 != null && 攻击者.宠物主人.角色队伍 == character.队伍.玩家)
        {
            攻击者 = 攻击者.宠物主人;
        }
        else if (攻击者 is Monster 召唤物 && 召唤物.主人 != null && 召唤物.主人.角色队伍 == character.队伍.玩家)
        {
            攻击者 = 召唤物.主人;
        }
        else if (归属技能引用 != null && 归属技能引用.释放者 != null && 归属技能引用.释放者.角色队伍 == character.队伍.玩家)
        {
            攻击者 = 归属技能引用.释放者;
        }
        else if (攻击者.召唤技能引用 != null && 攻击者.召唤技能引用.释放者 != null && 攻击者.召唤技能引用.释放者.角色队伍 == character.队伍.玩家)
        {
            攻击者 = 攻击者.召唤技能引用.释放者;
        }

        return 攻击者;
    }

    private character 获取剑来归属角色()
    {
        character 归属角色 = 解析统计归属();
        if (归属角色 != null && 幻化效果辅助.是否剑来归属(归属角色))
        {
            return 归属角色;
        }
        return null;
    }

    /// <summary>
    /// Returns the caster's summon skill only when the caster is a pet or a Monster whose owner is
    /// on the player team. In every other case it returns null.
    /// </summary>
    private SkillBase 获取释放人召唤来源技能()
    {
        if (释放人 == null || 释放人.召唤技能引用 == null)
        {
            return null;
        }

        if (释放人.宠物主人 != null && 释放人.宠物主人.角色队伍 == character.队伍.玩家)
        {
            return 释放人.召唤技能引用;
        }

        if (释放人 is Monster 召唤物 && 召唤物.主人 != null && 召唤物.主人.角色队伍 == character.队伍.玩家)
        {
            return 释放人.召唤技能引用;
        }

        return null;
    }

    /// <summary>
    /// If the summon skill has no name, this falls back to the name stored on a Monster caster.
    /// </summary>
    private string 获取释放人召唤来源技能名()
    {
        SkillBase 来源技能 = 获取释放人召唤来源技能();
        if (来源技能 != null && !string.IsNullOrEmpty(来源技能.技能名))
        {
            return 来源技能.技能名;
        }

        if (释放人 is Monster 召唤物 && !string.IsNullOrEmpty(召唤物.召唤技能名))
        {
            return 召唤物.召唤技能名;
        }

        return null;
    }

    /// <summary>
    /// Precedence for the credited skill object: summon source, then owning skill, then parent
    /// skill. The result can be null.
    /// </summary>
    private SkillBase 解析统计技能引用()
    {
        SkillBase 召唤来源技能 = 获取释放人召唤来源技能();
        if (召唤来源技能 != null)
        {
            return 召唤来源技能;
        }

        if (归属技能引用 != null)
        {
            return 归属技能引用;
        }

        return 父技能;
    }

    /// <summary>
    /// Uses the same precedence as the skill object, with the stored 归属技能名 inserted before the
    /// parent skill. It never returns null or empty, because "未知技能" is the last resort.
    /// </summary>
    private string 解析统计技能()
    {
        string 召唤来源技能名 = 获取释放人召唤来源技能名();
        if (!string.IsNullOrEmpty(召唤来源技能名))
        {
            return 召唤来源技能名;
        }

        if (归属技能引用 != null && !string.IsNullOrEmpty(归属技能引用.技能名))
        {
            return 归属技能引用.技能名;
        }

        if (!string.IsNullOrEmpty(归属技能名))
        {
            return 归属技能名;
        }

        if (父技能 != null && !string.IsNullOrEmpty(父技能.技能名))
        {
            return 父技能.技能名;
        }

        return "未知技能";
    }

    public character 获取统计归属角色()
    {
        return 解析统计归属();
    }

    public string 获取统计技能名()
    {
        return 解析统计技能();
    }

    public void 同步统计归属签名()
    {
        同步归属玩家签名(解析统计归属());
    }

    /// <summary>
    /// "未知技能" is the fallback from the name resolver, so it is treated as no skill. The name
    /// matches through an ordinal substring check for 飞剑 or through membership in 剑圣飞剑技能白名单.
    /// </summary>
    private bool 是否剑圣飞剑子弹()
    {
        string 技能名 = 解析统计技能();
        if (string.IsNullOrEmpty(技能名) || 技能名 == "未知技能")
        {
            return false;
        }

        // 检查是否包含"飞剑"关键字或在剑圣技能白名单中
        if (技能名.Contains("飞剑", System.StringComparison.Ordinal))
        {
            return true;
        }

        if (剑圣飞剑技能白名单.Contains(技能名))
        {
            return true;
        }

        return false;
    }

    // 获取飞剑预制体（根据词条选择不同预制体）
    private GameObject 获取飞剑预制体(词条base 词条)
    {
        if (GamePlay.Instance == null)
        {
            return null;
        }

        // 共鸣武学词条内剑魂：优先使用普通飞剑
        if (词条 != null && 词条.词条名称 == "武器词条_剑魂")
        {
            return GamePlay.Instance.飞剑 != null
                ? GamePlay.Instance.飞剑
                : (GamePlay.Instance.剑圣飞剑 != null ? GamePlay.Instance.剑圣飞剑 : GamePlay.Instance.万剑归宗飞剑);
        }

        // 优先使用万剑归宗飞剑，缺失时回退剑圣飞剑后再回退普通飞剑
        if (GamePlay.Instance.万剑归宗飞剑 != null)
        {
            return GamePlay.Instance.万剑归宗飞剑;
        }

        if (GamePlay.Instance.剑圣飞剑 != null)
        {
            return GamePlay.Instance.剑圣飞剑;
        }

        return GamePlay.Instance.飞剑;
    }

    /// <summary>
    /// If the Sprites/Default shader is not found, the cache stays null. The lookup is then retried
    /// on the next call, and callers must handle a null material.
    /// </summary>
    private static Material 获取飞剑拖尾材质()
    {
        if (飞剑拖尾材质缓存 == null)
        {
            Shader 沙盒着色器 = Shader.Find("Sprites/Default");
            if (沙盒着色器 != null)
            {
                飞剑拖尾材质缓存 = new Material(沙盒着色器);
            }
        }
        return 飞剑拖尾材质缓存;
    }

    /// <summary>
    /// Puts every renderer under the object, including inactive ones, onto the shared battle sort
    /// layer. Sprites, sorting groups and canvases get the sword order, and trails and particles
    /// get one order lower, so effects draw beneath the blade. Both orders pass through
    /// 层级.限制战斗特效层级.
    /// </summary>
    public static void 统一飞剑渲染层级(GameObject 飞剑对象, int 目标排序层级 = -1)
    {
        if (飞剑对象 == null)
        {
            return;
        }

        int 飞剑层级 = 层级.限制战斗特效层级(目标排序层级);
        int 拖尾层级 = 层级.限制战斗特效层级(飞剑层级 - 1);

        SortingGroup[] 分组列表 = 飞剑对象.GetComponentsInChildren<SortingGroup>(true);
        for (int i = 0; i < 分组列表.Length; i++)
        {
            SortingGroup group = 分组列表[i];
            if (group == null)
            {
                continue;
            }

            group.sortingLayerName = 飞剑战斗排序层;
            group.sortingOrder = 飞剑层级;
        }

        SpriteRenderer[] 精灵渲染器列表 = 飞剑对象.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < 精灵渲染器列表.Length; i++)
        {
            SpriteRenderer 渲染器 = 精灵渲染器列表[i];
            if (渲染器 == null)
            {
                continue;
            }

            渲染器.sortingLayerName = 飞剑战斗排序层;
            渲染器.sortingOrder = 飞剑层级;
        }

        TrailRenderer[] 拖尾渲染器列表 = 飞剑对象.GetComponentsInChildren<TrailRenderer>(true);
        for (int i = 0; i < 拖尾渲染器列表.Length; i++)
        {
            TrailRenderer 拖尾 = 拖尾渲染器列表[i];
            if (拖尾 == null)
            {
                continue;
            }

            拖尾.sortingLayerName = 飞剑战斗排序层;
            拖尾.sortingOrder = 拖尾层级;
        }

        ParticleSystemRenderer[] 粒子渲染器列表 = 飞剑对象.GetComponentsInChildren<ParticleSystemRenderer>(true);
        for (int i = 0; i < 粒子渲染器列表.Length; i++)
        {
            ParticleSystemRenderer 粒子渲染器 = 粒子渲染器列表[i];
            if (粒子渲染器 == null)
            {
                continue;
            }

            粒子渲染器.sortingLayerName = 飞剑战斗排序层;
            粒子渲染器.sortingOrder = 拖尾层级;
        }

        Canvas[] 画布列表 = 飞剑对象.GetComponentsInChildren<Canvas>(true);
        for (int i = 0; i < 画布列表.Length; i++)
        {
            Canvas 画布 = 画布列表[i];
            if (画布 == null)
            {
                continue;
            }

            // Without overrideSorting a nested canvas would keep its parent's ordering and ignore
            // these values.
            画布.overrideSorting = true;
            画布.sortingLayerName = 飞剑战斗排序层;
            画布.sortingOrder = 飞剑层级;
        }
    }

    /// <summary>
    /// Pulls a sword object from the static pool, or builds one with a kinematic trigger body, a
    /// 0.35 radius collider, a trail and 特殊子弹base. Every field is then reset on each reuse, because
    /// 回收临时飞剑对象 disables physics, the collider and the sprites.
    /// </summary>
    public static GameObject 创建临时飞剑对象(
        character 释放者,
        GameObject 外观来源预制体 = null,
        string 对象名 = "剑魂飞剑_临时",
        Color? 拖尾起始颜色 = null,
        Color? 拖尾结束颜色 = null)
    {
        if (释放者 == null || 层级.Instance == null)
        {
            return null;
        }

        while (_临时飞剑对象池.Count > 0 && _临时飞剑对象池.Peek() == null)
        {
            _临时飞剑对象池.Pop();
        }

        GameObject 临时飞剑 = _临时飞剑对象池.Count > 0 ? _临时飞剑对象池.Pop() : null;
        if (临时飞剑 == null)
        {
            临时飞剑 = new GameObject(对象名);
            Rigidbody2D 刚体 = 临时飞剑.AddComponent<Rigidbody2D>();
            刚体.bodyType = RigidbodyType2D.Kinematic;
            刚体.simulated = true;
            刚体.gravityScale = 0f;
            CircleCollider2D 碰撞体 = 临时飞剑.AddComponent<CircleCollider2D>();
            碰撞体.isTrigger = true;
            碰撞体.radius = 0.35f;
            TrailRenderer 拖尾渲染器 = 临时飞剑.AddComponent<TrailRenderer>();
            拖尾渲染器.alignment = LineAlignment.TransformZ;
            拖尾渲染器.shadowCastingMode = ShadowCastingMode.Off;
            拖尾渲染器.receiveShadows = false;
            临时飞剑.AddComponent<特殊子弹base>();
            特效屏蔽工具.标记为特效根(临时飞剑);
        }

        临时飞剑.name = 对象名;
        // Parenting uses worldPositionStays false, and the world position is assigned after it, so
        // the sword starts exactly at the caster.
        临时飞剑.transform.SetParent(层级.Instance.子弹层, false);
        临时飞剑.transform.position = 释放者.transform.position;
        临时飞剑.transform.rotation = Quaternion.identity;
        临时飞剑.transform.localScale = Vector3.one;
        临时飞剑.SetActive(true);

        Rigidbody2D rb = 临时飞剑.GetComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Kinematic;
        rb.simulated = true;
        rb.gravityScale = 0f;
        rb.linearVelocity = Vector2.zero;
        rb.angularVelocity = 0f;

        CircleCollider2D 碰撞体2 = 临时飞剑.GetComponent<CircleCollider2D>();
        碰撞体2.isTrigger = true;
        碰撞体2.radius = 0.35f;
        碰撞体2.enabled = true;

        TrailRenderer 拖尾 = 临时飞剑.GetComponent<TrailRenderer>();
        拖尾.time = 0.18f;
        拖尾.startWidth = 0.072f;
        拖尾.endWidth = 0.006f;
        拖尾.alignment = LineAlignment.TransformZ;
        拖尾.shadowCastingMode = ShadowCastingMode.Off;
        拖尾.receiveShadows = false;

        Material 材质 = 获取飞剑拖尾材质();
        if (材质 != null)
        {
            拖尾.sharedMaterial = 材质;
        }

        拖尾.Clear();
        拖尾.emitting = true;

        拖尾.startColor = 拖尾起始颜色 ?? new Color(1f, 0.93f, 0.55f, 0.95f);
        拖尾.endColor = 拖尾结束颜色 ?? new Color(1f, 0.4f, 0.12f, 0.05f);

        Transform 外观挂点 = 临时飞剑.transform;
        // The appearance child is found by name and reused across pool cycles. Its sort order is
        // at least 18, or the source order plus 6 when that is higher. Without a source sprite, a
        // child left from an earlier use stays disabled, because recycling turned its renderer
        // off.
        if (外观来源预制体 != null)
        {
            SpriteRenderer 来源渲染器 = 外观来源预制体.GetComponentInChildren<SpriteRenderer>(true);
            if (来源渲染器 != null && 来源渲染器.sprite != null)
            {
                Transform 外观容器 = 临时飞剑.transform.Find("剑魂飞剑外观");
                if (外观容器 == null)
                {
                    GameObject 新外观 = new GameObject("剑魂飞剑外观");
                    新外观.transform.SetParent(临时飞剑.transform, false);
                    新外观.AddComponent<SpriteRenderer>();
                    外观容器 = 新外观.transform;
                }

                外观容器.gameObject.SetActive(true);
                外观容器.localPosition = 来源渲染器.transform.localPosition;
                外观容器.localRotation = 来源渲染器.transform.localRotation;
                外观容器.localScale = 来源渲染器.transform.localScale;

                SpriteRenderer 外观渲染器 = 外观容器.GetComponent<SpriteRenderer>();
                外观渲染器.sprite = 来源渲染器.sprite;
                外观渲染器.color = 来源渲染器.color;
                外观渲染器.sortingLayerName = 飞剑战斗排序层;
                外观渲染器.sortingOrder = 层级.限制战斗特效层级(Mathf.Max(18, 来源渲染器.sortingOrder + 6));
                外观渲染器.drawMode = 来源渲染器.drawMode;
                外观渲染器.size = 来源渲染器.size;
                外观渲染器.maskInteraction = 来源渲染器.maskInteraction;
                外观渲染器.flipX = 来源渲染器.flipX;
                外观渲染器.flipY = 来源渲染器.flipY;
                外观渲染器.enabled = true;
                外观挂点 = 外观容器.transform;
            }
        }

        // 外观挂点旋转90度（仅作用于外观挂点，不影响刚体碰撞朝向）
        外观挂点.localRotation = Quaternion.Euler(0f, 0f, 90f);

        特殊子弹base 飞剑逻辑 = 临时飞剑.GetComponent<特殊子弹base>();
        飞剑逻辑.释放人 = 释放者;
        统一飞剑渲染层级(临时飞剑);
        特效屏蔽工具.标记为特效根(临时飞剑);

        return 临时飞剑;
    }

    /// <summary>
    /// DOKill(false) stops the transform's tweens without jumping them to their end values. The
    /// owner reference and damage are wiped so a pooled sword credits no one. Beyond 48 pooled
    /// objects, extras are destroyed.
    /// </summary>
    public static void 回收临时飞剑对象(GameObject go)
    {
        if (go == null)
        {
            return;
        }

        go.transform.DOKill(false);

        特殊子弹base 逻辑 = go.GetComponent<特殊子弹base>();
        if (逻辑 != null)
        {
            逻辑.释放人 = null;
            逻辑.伤害值 = 0f;
        }

        Rigidbody2D rb = go.GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            rb.angularVelocity = 0f;
            rb.simulated = false;
        }

        Collider2D col = go.GetComponent<Collider2D>();
        if (col != null)
        {
            col.enabled = false;
        }

        TrailRenderer tr = go.GetComponent<TrailRenderer>();
        if (tr != null)
        {
            tr.emitting = false;
            tr.Clear();
        }

        SpriteRenderer[] 渲染器列表 = go.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < 渲染器列表.Length; i++)
        {
            SpriteRenderer 渲染器 = 渲染器列表[i];
            if (渲染器 != null)
            {
                渲染器.enabled = false;
            }
        }

        go.SetActive(false);
        go.transform.SetParent(null);
        if (_临时飞剑对象池.Count >= 48)
        {
            Object.Destroy(go);
            return;
        }
        _临时飞剑对象池.Push(go);
    }

    /// <summary>
    /// Returns five points: origin, a lifted and swayed start, a cruise point 45% of the way along,
    /// a dive point 72% of the way from the cruise point to the target, and the target. Every
    /// random offset is multiplied by 场景缩放.
    /// </summary>
    private static Vector3[] 构建飞剑曲线路径(
        Vector3 起始位置,
        Vector3 目标位置,
        float 场景缩放,
        float 升空高度最小,
        float 升空高度最大,
        float 巡航抬升最小,
        float 巡航抬升最大,
        float 俯冲抬升最小,
        float 俯冲抬升最大,
        float 横向摆动)
    {
        Vector3 起点 = 起始位置;
        起点.y += Random.Range(升空高度最小, 升空高度最大) * 场景缩放;
        起点.x += Random.Range(-横向摆动, 横向摆动) * 场景缩放;

        Vector3 巡航点 = Vector3.Lerp(起点, 目标位置, 0.45f);
        // The cruise height is measured from the higher of the lifted start and the target. From
        // (0,0) toward (10,0) with a lift of 1 and a cruise lift of 2 and no sway, the cruise
        // point is (4.5, 3). The dive point is then (8.46, 0.84) plus its own lift.
        巡航点.y = Mathf.Max(起点.y, 目标位置.y) + Random.Range(巡航抬升最小, 巡航抬升最大) * 场景缩放;
        巡航点.x += Random.Range(-横向摆动 * 1.15f, 横向摆动 * 1.15f) * 场景缩放;

        Vector3 俯冲起点 = Vector3.Lerp(巡航点, 目标位置, 0.72f);
        俯冲起点.y += Random.Range(俯冲抬升最小, 俯冲抬升最大) * 场景缩放;
        俯冲起点.x += Random.Range(-横向摆动 * 0.35f, 横向摆动 * 0.35f) * 场景缩放;

        return new Vector3[]
        {
            起始位置,
            起点,
            巡航点,
            俯冲起点,
            目标位置
        };
    }
}
