/*
 * Runs timed, scripted skill sequences for monster-team enemies in battles set in the Eastern-myth
 * and Twilight-of-the-gods scene families. 尝试驱动技能 is called repeatedly with elapsed seconds and
 * keeps a per-instance state record (timer, performing flag, low-HP boost) keyed by instance ID.
 * When the wait threshold passes, it picks one of four selectors by scene and boss type, and each
 * selector starts a coroutine on the monster chosen by substring matches on its name. Every
 * routine brackets its work with 开始演出 and 结束演出 and checks 演出失效 between yields. The routines use
 * shared helpers that spawn cached prefabs under the bullet layer, deal max-HP-percentage damage
 * to living player children, knock players back or launch them, and shake the camera. A separate
 * static slot records the one non-boss monster allowed the shadow-blink skill.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// DLC 战斗期间按计时驱动敌人专属技能演出。
/// </summary>
public static class DLC敌人AI增强
{
    /// <summary>
    /// Per-enemy state keyed by Unity instance ID. An entry is created the first time a monster is
    /// driven and is removed here only by 清理死亡敌人.
    /// </summary>
    private static readonly Dictionary<int, 敌人AI状态> _状态表 = new Dictionary<int, 敌人AI状态>();

    /// <summary>
    /// Backing fields for the lazily loaded prefab properties near the end of the class. A null
    /// value means not yet loaded or not found, so a missing resource is looked up again, and
    /// warned about again, on every access.
    /// </summary>
    private static GameObject _预警红;
    private static GameObject _冲刺黄;
    private static GameObject _新星红;
    private static GameObject _闪电蓝;
    private static GameObject _陨石弹;
    private static GameObject _陨石命中;
    private static GameObject _神圣新星;
    private static GameObject _暗影新星;
    private static GameObject _地刺红;
    private static GameObject _旋风;
    private static GameObject _黑洞紫;
    private static GameObject _地表爆炸;
    private static GameObject _符咒启动;
    private static GameObject _符咒弹;
    private static GameObject _符咒命中;
    private static GameObject _玲珑塔;
    private static GameObject _镜光柱;
    private static GameObject _水龙卷;
    private static GameObject _浪头;
    private static GameObject _水弹;
    private static GameObject _紫雷;
    /// <summary>
    /// 视觉震屏：简易冷却与位置重置。
    /// </summary>
    private static Transform _震屏目标;
    /// <summary>
    /// Resting local position captured before a 东方震屏 shake and restored when it ends or is killed,
    /// so a shake never leaves the camera displaced.
    /// </summary>
    private static Vector3 _震屏基准;
    /// <summary>
    /// Cleared when a shake completes or the camera changes, so the next shake captures a fresh
    /// base position.
    /// </summary>
    private static bool _震屏基准已记录;
    /// <summary>
    /// Starts at -10 so the very first shake passes the cooldown check at once.
    /// </summary>
    private static float _上次震屏时间 = -10f;
    /// <summary>
    /// Minimum seconds between 东方震屏 shakes. 四海翻覆 also uses it as a wait length.
    /// </summary>
    private const float 震屏最小间隔 = 1.2f;

    /// <summary>
    /// The single non-boss monster currently allowed the shadow-blink skill. Its instance ID is
    /// stored alongside and compared in 刷新影袭闪现持有者 and 清理死亡敌人.
    /// </summary>
    private static Monster _影袭闪现持有者;
    private static int _影袭闪现持有者Id;

    /// <summary>
    /// 驱动敌人技能（DLC 专属演出）
    /// </summary>
    public static void 尝试驱动技能(Monster 怪物, float 增量秒)
    {
        // Everything below reads 当前场景 from the 战斗画面 component, so a missing battle screen or
        // component ends the call.
        if (怪物 == null || 层级.Instance == null || 层级.Instance.战斗画面 == null) return;
        if (层级.Instance.战斗画面.GetComponent<战斗画面>() == null) return;

        // Only the two scene families handled by the four selectors continue. Other scenes,
        // including other DLC scenes, get no scripted skills.
        if (!外域管理.是东方神话场景(层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景)
            && !外域管理.是诸神黄昏场景(层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景))
        {
            return;
        }

        // Player-team units never receive a state entry.
        if (怪物.角色队伍 != character.队伍.怪物) return;
        int id = 怪物.GetInstanceID();
        // The first call for a monster creates its state with a zero timer.
        if (!_状态表.TryGetValue(id, out 敌人AI状态 st))
        {
            st = new 敌人AI状态();
            _状态表[id] = st;
        }
        // While a routine runs, the timer does not advance. It was reset to zero when the routine
        // fired, so the next wait counts from the routine's end.
        if (st.正在演出) return;

        // 低血强化：血量不高于 35% 时缩短技能间隔
        if (!st.低血强化 && 怪物.true_maxHP > 0 && (float)怪物.true_hp / 怪物.true_maxHP <= 0.35f)
            st.低血强化 = true;

        bool 是BOSS = 怪物.类型 == character.角色类型.BOSS;
        // Seconds between skills: boss 6, boss at low HP 4.5, minion 10, minion at low HP 7.5.
        float 等待总和 = 是BOSS ? (st.低血强化 ? 4.5f : 6f) : (st.低血强化 ? 7.5f : 10f);
        // Example: a boss fed 0.5 per call reaches 6.0 on the twelfth call and fires.
        st.计时器 += 增量秒;
        if (st.计时器 < 等待总和) return;
        // The timer is reset to zero rather than reduced by the threshold, so any overshoot past
        // the threshold is dropped.
        st.计时器 = 0f;

        // The scene already passed the two-family filter, so a scene that is not Eastern must be
        // Twilight.
        bool 是东方 = 外域管理.是东方神话场景(层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景);
        // A null name becomes empty, so the Contains checks still run and fall through to each
        // selector's default branch.
        string 敌名 = 怪物.Cname ?? "";

        if (是东方)
        {
            if (是BOSS) 驱动东方BOSS技能(怪物, st, 敌名);
            else 驱动东方小怪技能(怪物, st, 敌名);
            return;
        }

        if (是BOSS) 驱动诸神BOSS技能(怪物, st, 敌名);
        else 驱动诸神小怪技能(怪物, st, 敌名);
    }

    // ==================== 东方神话 · BOSS 演出 ====================

    private static void 驱动东方BOSS技能(Monster 怪物, 敌人AI状态 st, string 敌名)
    {
        // Li Jing is matched by substring. Any other Eastern boss name gets the Dragon King set.
        if (敌名.Contains("李靖"))
        {
            // One uniform draw splits 35% / 35% / 30%. For example, 0.5 selects 照妖镜扫世.
            float 抽 = UnityEngine.Random.value;
            if (抽 < 0.35f) 演出_李靖_玲珑宝镇连环(怪物, st);
            else if (抽 < 0.7f) 演出_李靖_照妖镜扫世(怪物, st);
            else 演出_李靖_天王镇狱(怪物, st);
            return;
        }

        {
            // Same 35% / 35% / 30% split as the Li Jing branch.
            float 抽 = UnityEngine.Random.value;
            if (抽 < 0.35f) 演出_龙王_东海怒涛九涛(怪物, st);
            else if (抽 < 0.7f) 演出_龙王_龙卷千涛(怪物, st);
            else 演出_龙王_四海翻覆(怪物, st);
        }
    }

    /// <summary>李靖 · 玲珑宝镇连环：三连塔砸 → 玲珑终式（镜光+击飞）</summary>
    private static void 演出_李靖_玲珑宝镇连环(Monster 怪物, 敌人AI状态 st)
    {
        // Must run before the coroutine starts: it sets the performing flag that blocks re-entry,
        // kills running tweens on the monster's transform and sets the attack state.
        开始演出(怪物, st);
        // The coroutine runs on the monster's own MonoBehaviour, so disabling or destroying its
        // GameObject stops the routine, and no 结束演出 call follows.
        怪物.StartCoroutine(协程_李靖宝镇连环(怪物, st));
    }

    /// <summary>
    /// Sequence: charge with three orbiting towers, three warned tower drops around the wandering
    /// target (0.5 s warning, 0.32 s fall, 0.12 s gap each), then a larger final drop with a mirror
    /// pillar, heavy strike, damage and launch. Uninterrupted, it lasts about 0.85 + 3 × 0.94 +
    /// 0.55 + 0.4 + 0.7 ≈ 5.3 seconds.
    /// </summary>
    private static IEnumerator 协程_李靖宝镇连环(Monster 怪物, 敌人AI状态 st)
    {
        // Scale is read once, so a settings change during the routine does not affect it.
        float 缩放 = 场景缩放();
        // The ID is passed to 东方玩家中心 so that each monster's target wanders with its own phase
        // offset.
        int 怪ID = 怪物.GetInstanceID();

        东方蓄力签名(怪物, 李靖签名, 0.45f, 0.18f, 1.1f);
        if (怪物 != null && 怪物.gameObject != null)
            怪物.StartCoroutine(协程_精灵环绕(怪物, 玲珑塔, 3, 1.15f * 缩放, 220f, 0.5f * 缩放, 1.05f, 李靖签名.主色));

        yield return new WaitForSeconds(0.85f);

        // 三连玲珑投射（围绕玩家中心）
        Vector3 玩点 = 东方玩家中心(怪ID);
        // Targets are the centre plus two diagonal points (-1.6, 0.7) and (1.6, -0.7) times scale,
        // each clamped to the arena.
        Vector3[] 落点 =
        {
            玩点,
            限制范围(玩点 + new Vector3(-1.6f, 0.7f, 0f) * 缩放),
            限制范围(玩点 + new Vector3(1.6f, -0.7f, 0f) * 缩放),
        };

        for (int i = 0; i < 落点.Length; i++)
        {
            // Checked before each drop. When it returns true, 演出失效 has already cleared the
            // performing flag.
            if (演出失效(怪物, st)) yield break;
            var 预警 = 生成特效(预警红, 落点[i], 1.6f * 缩放);
            yield return new WaitForSeconds(0.5f);
            // The warning is removed explicitly when the tower starts falling. Otherwise 生成特效
            // would keep it alive for its full 2.5 s lifetime.
            if (预警 != null) UnityEngine.Object.Destroy(预警);

            // The 0.32 s fall time matches the following wait, so the explosion and damage happen
            // as the tower arrives.
            东方坠落(玲珑塔, 落点[i], 5f * 缩放, 0.32f, UnityEngine.Random.Range(-0.4f, 0.4f), 0.85f * 缩放);
            yield return new WaitForSeconds(0.32f);
            生成特效(地表爆炸, 落点[i], 1.7f * 缩放);
            AffixVFXHelper.播放圆环扩散特效(东方世界坐标(落点[i]), 李靖签名.主色, 李靖签名.辅色, 0.1f * 缩放, 0.55f * 缩放, 0.38f);
            东方震屏(0.18f, 0.15f * 缩放, 22);
            // Deals 8% of each target's max HP, before defence, to every living player within 1.9
            // × scale of the point.
            对玩家AOE(怪物, 落点[i], 1.9f * 缩放, 0.08f);
            yield return new WaitForSeconds(0.12f);
        }

        // 玲珑终式：大塔落点 + 中央镜光柱
        if (演出失效(怪物, st)) yield break;
        // Re-sampled so the final strike follows the target's current wandering position.
        Vector3 终点 = 东方玩家中心(怪ID);
        var 预警大 = 生成特效(预警红, 终点, 2.4f * 缩放);
        东方蓄力签名(怪物, 李靖签名, 0.4f, 0.22f, 1.3f);
        yield return new WaitForSeconds(0.55f);
        if (预警大 != null) UnityEngine.Object.Destroy(预警大);

        东方坠落(玲珑塔, 终点, 6.5f * 缩放, 0.4f, 0f, 1.7f * 缩放);
        yield return new WaitForSeconds(0.4f);
        生成特效(地表爆炸, 终点, 2.4f * 缩放);
        生成东方精灵(镜光柱, 终点 + Vector3.up * 1.2f * 缩放, 1.1f * 缩放, 0.9f, 李靖签名.辅色);
        东方重击签名(怪物, 李靖签名, 1.6f * 缩放, 0.45f);
        对玩家AOE(怪物, 终点, 2.6f * 缩放, 0.18f);
        // The launch radius equals the damage radius, so exactly the players who were hit get
        // thrown.
        东方击飞(怪物, 终点, 2.6f * 缩放, 2.4f * 缩放);
        yield return new WaitForSeconds(0.7f);

        结束演出(怪物, st);
    }

    /// <summary>李靖 · 照妖镜扫世：镜光横扫 → 两段圣光全屏</summary>
    private static void 演出_李靖_照妖镜扫世(Monster 怪物, 敌人AI状态 st)
    {
        开始演出(怪物, st);
        怪物.StartCoroutine(协程_照妖镜扫世(怪物, st));
    }

    /// <summary>
    /// A mirror pillar crosses from x = -6.5 to 6.5 (scaled) over 0.85 s while spinning one full
    /// turn. The pillar itself deals no damage. Damage comes from two full-screen bursts 0.4 s
    /// apart.
    /// </summary>
    private static IEnumerator 协程_照妖镜扫世(Monster 怪物, 敌人AI状态 st)
    {
        float 缩放 = 场景缩放();
        int 怪ID = 怪物.GetInstanceID();

        东方蓄力签名(怪物, 镜光签名, 0.4f, 0.16f, 1.0f);
        float 左 = -6.5f * 缩放;
        float 右 = 6.5f * 缩放;
        GameObject 镜 = 生成东方精灵(镜光柱, new Vector3(左, 0.4f * 缩放, 0f), 2.4f * 缩放, 2.5f, new Color(1f, 1f, 1f, 0.45f));
        if (镜 != null)
        {
            // SetLink ties each tween to the pillar, so the pillar's 2.5 s Destroy also ends its
            // tweens.
            镜.transform.DOLocalMoveX(右, 0.85f).SetEase(Ease.InOutSine).SetLink(镜);
            镜.transform.DORotate(new Vector3(0f, 0f, 360f), 0.85f, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLink(镜);
        }

        yield return new WaitForSeconds(0.85f);

        // Each burst hits every living player for 8% of max HP, whatever their position. Shake
        // example: the charge shake fires at t = 0, so the burst shake at t ≈ 0.85 falls inside
        // the 1.2 s cooldown and is skipped, while the one at t ≈ 1.25 plays.
        for (int 段 = 0; 段 < 2; 段++)
        {
            if (演出失效(怪物, st)) yield break;
            Vector3 玩点 = 东方玩家中心(怪ID);
            生成特效(神圣新星, 玩点, 2.8f * 缩放);
            AffixVFXHelper.播放闪光核心特效(东方世界坐标(玩点), 镜光签名.主色, 1.6f * 缩放, 0.42f);
            AffixVFXHelper.播放圆环扩散特效(东方世界坐标(玩点), 镜光签名.辅色, new Color(1f, 1f, 0.85f, 0f), 0.14f * 缩放, 1.1f * 缩放, 0.5f);
            东方震屏(0.24f, 0.18f * 缩放, 24);
            对玩家全屏(怪物, 0.08f);
            yield return new WaitForSeconds(0.4f);
        }

        yield return new WaitForSeconds(0.5f);
        结束演出(怪物, st);
    }

    /// <summary>李靖 · 天王镇狱：升空蓄势 → 妖塔雨 → 天罚（全屏+击飞）</summary>
    private static void 演出_李靖_天王镇狱(Monster 怪物, 敌人AI状态 st)
    {
        开始演出(怪物, st);
        怪物.StartCoroutine(协程_天王镇狱(怪物, st));
    }

    /// <summary>
    /// Sequence: the monster rises, four towers orbit during a long charge, ten small towers rain
    /// around one centre, then a final full-screen hit launches every player while the monster
    /// descends.
    /// </summary>
    private static IEnumerator 协程_天王镇狱(Monster 怪物, 敌人AI状态 st)
    {
        float 缩放 = 场景缩放();
        int 怪ID = 怪物.GetInstanceID();
        // Saved so the monster can fly back at the end. 开始演出 has already killed earlier movement
        // tweens, so this is where the monster currently stands.
        Vector3 原位 = 怪物.transform.localPosition;

        东方蓄力签名(怪物, 李靖签名, 0.35f, 0.2f, 1.0f);
        // Clamping caps the rise at the arena top of 2.7 × scale.
        Vector3 上冲 = 限制范围(原位 + Vector3.up * 2.6f * 缩放);
        怪物.transform.DOLocalMove(上冲, 0.7f).SetEase(Ease.OutQuart).SetLink(怪物.gameObject);
        yield return new WaitForSeconds(0.75f);

        怪物.StartCoroutine(协程_精灵环绕(怪物, 玲珑塔, 4, 1.5f * 缩放, 300f, 0.55f * 缩放, 1.7f, 李靖签名.主色));
        东方蓄力签名(怪物, 李靖签名, 1.1f, 0.24f, 1.5f);
        AffixVFXHelper.播放圆环扩散特效(怪物.transform.position, 李靖签名.主色, 李靖签名.辅色, 0.15f * 缩放, 0.95f * 缩放, 1.2f, 26);
        yield return new WaitForSeconds(1.65f);

        Vector3 中心 = 东方玩家中心(怪ID);
        // The centre is sampled once before the rain. Offsets are random within ±3.2 by ±1.5
        // (scaled), and each drop resolves in its own coroutine 0.8 s after its warning (0.5 s
        // delay plus 0.3 s fall).
        for (int i = 0; i < 10; i++)
        {
            if (演出失效(怪物, st)) yield break;
            Vector3 偏 = new Vector3(UnityEngine.Random.Range(-3.2f, 3.2f) * 缩放, UnityEngine.Random.Range(-1.5f, 1.5f) * 缩放, 0f);
            Vector3 落 = 限制范围(中心 + 偏);
            var 预警 = 生成特效(预警红, 落, 1.2f * 缩放);
            怪物.StartCoroutine(协程_小塔砸(怪物, 落, 预警, 0.5f, 缩放));
            yield return new WaitForSeconds(0.15f);
        }

        // The last drop is spawned 1.2 s before this wait ends (0.15 + 1.05), which is longer than
        // its 0.8 s resolution, so the whole rain has landed before the finale.
        yield return new WaitForSeconds(1.05f);
        if (演出失效(怪物, st)) yield break;
        Vector3 终点 = 东方玩家中心(怪ID);

        东方重击签名(怪物, 李靖签名, 1.8f * 缩放, 0.5f);
        生成东方精灵(镜光柱, 终点 + Vector3.up * 1.4f * 缩放, 3f * 缩放, 1f, 李靖签名.辅色);
        生成特效(地表爆炸, 终点, 2.4f * 缩放);
        对玩家全屏(怪物, 0.15f);
        // A radius of 999 is above the 900 cut-off in 东方击飞, which skips the distance test, so
        // every living player is launched.
        东方击飞(怪物, 终点, 999f, 2.6f * 缩放);
        // The return flight runs at the same time as the launch animation.
        怪物.transform.DOLocalMove(原位, 0.6f).SetEase(Ease.InQuad).SetLink(怪物.gameObject);
        yield return new WaitForSeconds(0.8f);

        结束演出(怪物, st);
    }

    /// <summary>
    /// Each small tower drop only checks the monster reference for null before dealing damage. It
    /// does not call 演出失效.
    /// </summary>
    private static IEnumerator 协程_小塔砸(Monster 怪物, Vector3 落, GameObject 预警, float 延迟, float 缩放)
    {
        yield return new WaitForSeconds(延迟);
        if (预警 != null) UnityEngine.Object.Destroy(预警);
        东方坠落(玲珑塔, 落, 4.5f * 缩放, 0.3f, UnityEngine.Random.Range(-0.3f, 0.3f), 0.55f * 缩放);
        yield return new WaitForSeconds(0.3f);
        if (怪物 == null) yield break;
        生成特效(地表爆炸, 落, 1.2f * 缩放);
        对玩家AOE(怪物, 落, 1.4f * 缩放, 0.05f);
    }

    /// <summary>龙王 · 东海怒涛：九涛横扫 → 终击落点（击退）</summary>
    private static void 演出_龙王_东海怒涛九涛(Monster 怪物, 敌人AI状态 st)
    {
        开始演出(怪物, st);
        怪物.StartCoroutine(协程_东海怒涛九涛(怪物, st));
    }

    /// <summary>
    /// Nine waves enter at x = 7.5 and slide to -7.5 (scaled) over 1.1 s, one every 0.16 s, each
    /// with a separate damage tick. A final hit then strikes the wandering target with knockback.
    /// </summary>
    private static IEnumerator 协程_东海怒涛九涛(Monster 怪物, 敌人AI状态 st)
    {
        float 缩放 = 场景缩放();
        int 怪ID = 怪物.GetInstanceID();

        东方蓄力签名(怪物, 龙王签名, 0.45f, 0.18f, 1.1f);
        yield return new WaitForSeconds(0.5f);

        for (int 浪 = 0; 浪 < 9; 浪++)
        {
            if (演出失效(怪物, st)) yield break;
            // Rows spread evenly from -1.7 to 1.9 (scaled), plus jitter of ±0.2 that is not
            // scaled. Example: wave 4 gives Lerp at 4/8 = 0.5, which is 0.1 × scale before jitter.
            float y = Mathf.Lerp(-1.7f, 1.9f, 浪 / 8f) * 缩放 + UnityEngine.Random.Range(-0.2f, 0.2f);
            var 花 = 生成东方精灵(浪头, new Vector3(7.5f * 缩放, y, 0f), 1.15f * 缩放, 2.0f);
            if (花 != null)
            {
                花.transform.DOLocalMoveX(-7.5f * 缩放, 1.1f).SetEase(Ease.Linear).SetLink(花);
                花.transform.DORotate(new Vector3(0f, 0f, -14f), 1.1f, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLink(花);
            }
            // Damage is dealt 0.45 s after the wave spawns, on the wave's row at the player
            // centre's x, not at the wave sprite's position at that time.
            怪物.StartCoroutine(协程_浪击(怪物, y, 0.45f, 缩放));
            yield return new WaitForSeconds(0.16f);
        }

        // The 1.15 s wait lets the last wave's 1.1 s slide finish before the final strike.
        yield return new WaitForSeconds(1.15f);
        if (演出失效(怪物, st)) yield break;
        Vector3 終 = 东方玩家中心(怪ID);

        东方重击签名(怪物, 龙王签名, 1.4f * 缩放, 0.42f);
        生成特效(地表爆炸, 終, 1.9f * 缩放);
        生成东方精灵(浪头, 終, 1.6f * 缩放, 0.8f);
        对玩家AOE(怪物, 終, 2.1f * 缩放, 0.08f);
        // Pushes living and dead players alike, provided they have a Rigidbody2D and are within
        // 2.3 × scale.
        击退玩家(終, 2.3f * 缩放, 2.0f * 缩放);
        yield return new WaitForSeconds(0.4f);

        结束演出(怪物, st);
    }

    /// <summary>
    /// The damage circle is centred at (player-centre x, row y), so only players within 1.7 × scale
    /// of that point are hit.
    /// </summary>
    private static IEnumerator 协程_浪击(Monster 怪物, float 波y, float 延迟, float 缩放)
    {
        yield return new WaitForSeconds(延迟);
        if (怪物 == null) yield break;
        Vector3 玩点 = 玩家中心();
        Vector3 局 = new Vector3(玩点.x, 波y, 0f);
        对玩家AOE(怪物, 局, 1.7f * 缩放, 0.06f);
    }

    /// <summary>龙王 · 龙卷千涛：龙身腾移 → 水龙卷追击 → 爆散击退</summary>
    private static void 演出_龙王_龙卷千涛(Monster 怪物, 敌人AI状态 st)
    {
        开始演出(怪物, st);
        怪物.StartCoroutine(协程_龙卷千涛(怪物, st));
    }

    /// <summary>
    /// Sequence: the dragon flies along a curve to 2.4 above the wandering target, a water tornado
    /// chases the target for four 0.4 s hops, each hop dealing damage, then the tornado swells,
    /// vanishes and bursts with knockback.
    /// </summary>
    private static IEnumerator 协程_龙卷千涛(Monster 怪物, 敌人AI状态 st)
    {
        float 缩放 = 场景缩放();
        int 怪ID = 怪物.GetInstanceID();
        Vector3 原位 = 怪物.transform.localPosition;

        东方蓄力签名(怪物, 龙王签名, 0.35f, 0.16f, 0.9f);
        Vector3 起 = 限制范围(东方玩家中心(怪ID) + Vector3.up * 2.4f * 缩放);
        // The control point is the midpoint raised by 1.6 × scale. The CatmullRom path passes
        // through it and ends at the hover point.
        Vector3 控 = (原位 + 起) * 0.5f + Vector3.up * 1.6f * 缩放;
        怪物.transform.DOPath(new[] { 控, 起 }, 0.8f, PathType.CatmullRom, PathMode.Full3D, 10, null)
           .SetEase(Ease.InOutQuad)
           .SetLink(怪物.gameObject);
        yield return new WaitForSeconds(0.85f);

        // Spawned at the plain player centre with a 3.2 s lifetime. This outlasts the 1.6 s chase
        // plus the burst, and the later 0.55 s Destroy removes it first.
        GameObject 卷 = 生成东方精灵(水龙卷, 玩家中心(), 1.6f * 缩放, 3.2f);
        if (卷 != null)
            卷.transform.DORotate(new Vector3(0f, 0f, 240f), 2.8f, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLink(卷);

        for (int 段 = 0; 段 < 4; 段++)
        {
            if (演出失效(怪物, st)) yield break;
            Vector3 玩点 = 东方玩家中心(怪ID);
            if (卷 != null)
                卷.transform.DOLocalMove(玩点, 0.4f).SetEase(Ease.OutQuad).SetLink(卷);
            yield return new WaitForSeconds(0.4f);
            // Damage lands where the tornado actually is. If the tornado failed to spawn, the
            // target point is used instead.
            Vector3 当点 = 卷 != null ? 卷.transform.localPosition : 玩点;
            对玩家AOE(怪物, 当点, 1.8f * 缩放, 0.07f);
            // With hops 0.4 s apart and a 1.2 s cooldown, most of these shakes are skipped.
            东方震屏(0.14f, 0.1f * 缩放, 18);
        }

        if (演出失效(怪物, st)) yield break;
        Vector3 終点 = 玩家中心();
        if (卷 != null)
        {
            // Grows by 35% over 0.25 s, then shrinks to zero after a 0.28 s delay, so the two
            // scale tweens never overlap.
            卷.transform.DOScale(卷.transform.localScale * 1.35f, 0.25f).SetEase(Ease.OutQuad).SetLink(卷);
            卷.transform.DOScale(Vector3.zero, 0.22f).SetDelay(0.28f).SetEase(Ease.InQuad).SetLink(卷);
            UnityEngine.Object.Destroy(卷, 0.55f);
        }
        yield return new WaitForSeconds(0.3f);
        生成特效(地表爆炸, 終点, 1.9f * 缩放);
        AffixVFXHelper.播放圆环扩散特效(东方世界坐标(終点), 龙王签名.主色, 龙王签名.辅色, 0.12f * 缩放, 0.7f * 缩放, 0.45f);
        对玩家AOE(怪物, 終点, 2.1f * 缩放, 0.08f);
        击退玩家(終点, 2.2f * 缩放, 2.0f * 缩放);
        怪物.transform.DOLocalMove(原位, 0.5f).SetEase(Ease.InQuad).SetLink(怪物.gameObject);
        yield return new WaitForSeconds(0.6f);

        结束演出(怪物, st);
    }

    /// <summary>龙王 · 四海翻覆：龙升天 → 三段浪柱全屏 → 落回击飞</summary>
    private static void 演出_龙王_四海翻覆(Monster 怪物, 敌人AI状态 st)
    {
        开始演出(怪物, st);
        怪物.StartCoroutine(协程_四海翻覆(怪物, st));
    }

    /// <summary>
    /// Sequence: the dragon rises, three translucent wave sheets climb from the bottom, three
    /// full-screen pillar hits land 0.55 s apart, then the dragon drops back and launches every
    /// player with three expanding rings.
    /// </summary>
    private static IEnumerator 协程_四海翻覆(Monster 怪物, 敌人AI状态 st)
    {
        float 缩放 = 场景缩放();
        int 怪ID = 怪物.GetInstanceID();
        Vector3 原位 = 怪物.transform.localPosition;

        东方蓄力签名(怪物, 龙王签名, 0.4f, 0.2f, 1.0f);
        Vector3 升 = 限制范围(原位 + Vector3.up * 2.8f * 缩放);
        怪物.transform.DOLocalMove(升, 0.8f).SetEase(Ease.OutQuart).SetLink(怪物.gameObject);
        yield return new WaitForSeconds(0.85f);

        for (int 柱 = 0; 柱 < 3; 柱++)
        {
            // The sheets start at y = -2.8, -3.2 and -3.6 (scaled) and all rise to -1.1 × scale
            // over 1.1 s.
            var 海 = 生成东方精灵(浪头, new Vector3(0f, (-2.8f - 柱 * 0.4f) * 缩放, 0f), 2.7f * 缩放, 2.6f, new Color(0.7f, 0.9f, 1f, 0.4f));
            if (海 != null)
                海.transform.DOLocalMoveY(-1.1f * 缩放, 1.1f).SetEase(Ease.OutQuad).SetLink(海);
        }

        东方蓄力签名(怪物, 龙王签名, 1.0f, 0.22f, 1.4f);
        // The charge shake starts right after the rise, and this wait equals the shake cooldown,
        // so the first pillar's shake can play. The shakes of the second and third pillars, 0.55 s
        // and 1.1 s later, fall inside the cooldown.
        yield return new WaitForSeconds(震屏最小间隔);

        for (int 柱 = 0; 柱 < 3; 柱++)
        {
            if (演出失效(怪物, st)) yield break;
            Vector3 柱点 = 玩家中心();
            生成东方精灵(浪头, 柱点, 3.0f * 缩放, 0.9f);
            AffixVFXHelper.播放圆环扩散特效(东方世界坐标(柱点), 龙王签名.主色, 龙王签名.辅色, 0.2f * 缩放, 1.2f * 缩放, 0.55f, 26);
            东方震屏(0.3f, 0.24f * 缩放, 26);
            // Three hits at 8% each add up to 24% of max HP before defence.
            对玩家全屏(怪物, 0.08f);
            yield return new WaitForSeconds(0.55f);
        }

        if (演出失效(怪物, st)) yield break;
        怪物.transform.DOLocalMove(原位, 0.55f).SetEase(Ease.InQuad).SetLink(怪物.gameObject);
        yield return new WaitForSeconds(0.55f);

        // Launch is centred on the original position with radius 999, so every living player is
        // thrown.
        东方击飞(怪物, 原位, 999f, 2.4f * 缩放);
        for (int 波 = 0; 波 < 3; 波++)
        {
            // Rings grow with the loop index. For wave 2: start 0.5 × scale, end 2.0 × scale,
            // duration 0.8 s.
            AffixVFXHelper.播放圆环扩散特效(东方世界坐标(原位), 龙王签名.辅色, new Color(0.3f, 0.7f, 1f, 0f), (0.2f + 波 * 0.15f) * 缩放, (1.0f + 波 * 0.5f) * 缩放, 0.6f + 波 * 0.1f);
            yield return new WaitForSeconds(0.15f);
        }
        yield return new WaitForSeconds(0.5f);

        结束演出(怪物, st);
    }

    // ==================== 东方神话 · 小怪演出 ====================

    private static void 驱动东方小怪技能(Monster 怪物, 敌人AI状态 st, string 敌名)
    {
        // Checks run in order, so a name containing several keywords takes the first match. An
        // unmatched name gets the generic strike with the red nova at 18%.
        if (敌名.Contains("天兵") || 敌名.Contains("天将"))
        {
            演出_天将_天雷斩(怪物, st);
            return;
        }
        if (敌名.Contains("道士"))
        {
            演出_道士_符咒雨(怪物, st);
            return;
        }
        if (敌名.Contains("虾兵"))
        {
            演出_虾兵_水弹连射(怪物, st);
            return;
        }
        if (敌名.Contains("蟹将"))
        {
            演出_蟹将_横扫钳击(怪物, st);
            return;
        }
        if (敌名.Contains("龟丞相"))
        {
            演出_龟丞相_玄龟震地(怪物, st);
            return;
        }

        演出_通用_蓄力冲击(怪物, st, 新星红, 0.18f);
    }

    /// <summary>天兵天将 · 天雷三闪</summary>
    private static void 演出_天将_天雷斩(Monster 怪物, 敌人AI状态 st)
    {
        开始演出(怪物, st);
        怪物.StartCoroutine(协程_天雷斩(怪物, st));
    }

    /// <summary>
    /// One large purple bolt on the wandering target after a 0.5 s warning, then two smaller bolts
    /// at random offsets around later target positions.
    /// </summary>
    private static IEnumerator 协程_天雷斩(Monster 怪物, 敌人AI状态 st)
    {
        float 缩放 = 场景缩放();
        int 怪ID = 怪物.GetInstanceID();

        东方蓄力签名(怪物, 天雷签名, 0.3f, 0.14f, 0.9f);
        Vector3 目标 = 东方玩家中心(怪ID);
        var 预警 = 生成特效(预警红, 目标, 1.1f * 缩放);
        yield return new WaitForSeconds(0.5f);
        if (预警 != null) UnityEngine.Object.Destroy(预警);

        东方坠落(紫雷, 目标, 4.5f * 缩放, 0.26f, 0f, 1.0f * 缩放);
        yield return new WaitForSeconds(0.26f);
        生成特效(闪电蓝, 目标, 1.5f * 缩放);
        AffixVFXHelper.播放圆环扩散特效(东方世界坐标(目标), 天雷签名.主色, 天雷签名.辅色, 0.08f * 缩放, 0.45f * 缩放, 0.35f);
        东方震屏(0.16f, 0.14f * 缩放, 22);
        对玩家AOE(怪物, 目标, 1.4f * 缩放, 0.12f);

        for (int 闪 = 0; 闪 < 2; 闪++)
        {
            if (演出失效(怪物, st)) yield break;
            // The point is chosen before the 0.28 s wait, so players who move during the wait can
            // dodge the bolt.
            Vector3 补 = 限制范围(东方玩家中心(怪ID) + new Vector3(UnityEngine.Random.Range(-1.2f, 1.2f) * 缩放, UnityEngine.Random.Range(-0.6f, 0.6f) * 缩放, 0f));
            yield return new WaitForSeconds(0.28f);
            东方坠落(紫雷, 补, 3.5f * 缩放, 0.2f, 0f, 0.65f * 缩放);
            yield return new WaitForSeconds(0.2f);
            对玩家AOE(怪物, 补, 1.1f * 缩放, 0.05f);
        }

        yield return new WaitForSeconds(0.35f);
        结束演出(怪物, st);
    }

    /// <summary>道士 · 符咒雨</summary>
    private static void 演出_道士_符咒雨(Monster 怪物, 敌人AI状态 st)
    {
        开始演出(怪物, st);
        怪物.StartCoroutine(协程_符咒雨(怪物, st));
    }

    /// <summary>
    /// Three talisman shots, each aimed at a horizontal offset of ±1.1 (scaled) from the wandering
    /// target. A separate coroutine deals each hit when the shot's 0.35 s flight ends. The routine
    /// reuses the Li Jing colours.
    /// </summary>
    private static IEnumerator 协程_符咒雨(Monster 怪物, 敌人AI状态 st)
    {
        float 缩放 = 场景缩放();
        int 怪ID = 怪物.GetInstanceID();

        东方蓄力签名(怪物, 李靖签名, 0.25f, 0.1f, 0.7f);
        生成特效(符咒启动, 怪物.transform.localPosition + Vector3.up * 0.6f, 0.9f * 缩放);
        yield return new WaitForSeconds(0.3f);

        for (int 发 = 0; 发 < 3; 发++)
        {
            if (演出失效(怪物, st)) yield break;
            Vector3 目标 = 限制范围(东方玩家中心(怪ID) + new Vector3(UnityEngine.Random.Range(-1.1f, 1.1f) * 缩放, 0f, 0f));
            播放抛物(符咒弹, 怪物.transform.localPosition, 目标, 0.35f, 1.4f * 缩放, UnityEngine.Random.Range(-0.4f, 0.4f), 0.8f * 缩放);
            // The hit delay equals the flight time passed to 播放抛物, so the damage coincides with
            // arrival.
            怪物.StartCoroutine(协程_符咒命中(怪物, 目标, 0.35f, 缩放));
            yield return new WaitForSeconds(0.32f);
        }

        yield return new WaitForSeconds(0.4f);
        结束演出(怪物, st);
    }

    private static IEnumerator 协程_符咒命中(Monster 怪物, Vector3 目标, float 延迟, float 缩放)
    {
        yield return new WaitForSeconds(延迟);
        if (怪物 == null) yield break;
        生成特效(符咒命中, 目标, 1.0f * 缩放);
        // The hit radius is 1.2 × scale.
        对玩家AOE(怪物, 目标, 1.2f * 缩放, 0.09f);
    }

    /// <summary>虾兵 · 水弹连射</summary>
    private static void 演出_虾兵_水弹连射(Monster 怪物, 敌人AI状态 st)
    {
        开始演出(怪物, st);
        怪物.StartCoroutine(协程_水弹连射(怪物, st));
    }

    /// <summary>
    /// Three water shots, 0.24 s apart, each followed 0.26 s later by a ring and a small damage
    /// circle.
    /// </summary>
    private static IEnumerator 协程_水弹连射(Monster 怪物, 敌人AI状态 st)
    {
        float 缩放 = 场景缩放();
        int 怪ID = 怪物.GetInstanceID();

        东方蓄力签名(怪物, 水灵签名, 0.22f, 0.1f, 0.6f);
        yield return new WaitForSeconds(0.25f);

        for (int 发 = 0; 发 < 3; 发++)
        {
            if (演出失效(怪物, st)) yield break;
            Vector3 目标 = 东方玩家中心(怪ID);
            // 东方玩家中心 already clamps its result, so clamping again leaves the point unchanged and
            // the hit lands where the shot ends.
            播放抛物(水弹, 怪物.transform.localPosition, 限制范围(目标), 0.26f, 1.1f * 缩放, UnityEngine.Random.Range(-0.3f, 0.3f), 0.55f * 缩放);
            怪物.StartCoroutine(协程_水弹命中(怪物, 目标, 0.26f, 缩放));
            yield return new WaitForSeconds(0.24f);
        }

        yield return new WaitForSeconds(0.4f);
        结束演出(怪物, st);
    }

    private static IEnumerator 协程_水弹命中(Monster 怪物, Vector3 目标, float 延迟, float 缩放)
    {
        yield return new WaitForSeconds(延迟);
        if (怪物 == null) yield break;
        AffixVFXHelper.播放圆环扩散特效(东方世界坐标(目标), 水灵签名.主色, 水灵签名.辅色, 0.07f * 缩放, 0.3f * 缩放, 0.28f);
        对玩家AOE(怪物, 目标, 1.15f * 缩放, 0.07f);
    }

    /// <summary>蟹将 · 横扫钳击</summary>
    private static void 演出_蟹将_横扫钳击(Monster 怪物, 敌人AI状态 st)
    {
        开始演出(怪物, st);
        怪物.StartCoroutine(协程_横扫钳击(怪物, st));
    }

    /// <summary>
    /// The crab lunges to the wandering target, strikes there, spins a full turn, then strikes
    /// again at the target's new position.
    /// </summary>
    private static IEnumerator 协程_横扫钳击(Monster 怪物, 敌人AI状态 st)
    {
        float 缩放 = 场景缩放();
        int 怪ID = 怪物.GetInstanceID();

        东方蓄力签名(怪物, 大地签名, 0.3f, 0.14f, 0.9f);
        yield return new WaitForSeconds(0.32f);
        if (演出失效(怪物, st)) yield break;

        Vector3 突点 = 限制范围(东方玩家中心(怪ID));
        生成特效(冲刺黄, 怪物.transform.localPosition, 1.1f * 缩放);
        // The monster stays where the lunge ends. No return tween follows.
        怪物.transform.DOLocalMove(突点, 0.22f).SetEase(Ease.InQuart).SetLink(怪物.gameObject);
        yield return new WaitForSeconds(0.22f);

        生成特效(新星红, 突点, 1.4f * 缩放);
        AffixVFXHelper.播放圆环扩散特效(东方世界坐标(突点), 大地签名.主色, 大地签名.辅色, 0.1f * 缩放, 0.5f * 缩放, 0.35f);
        对玩家AOE(怪物, 突点, 1.7f * 缩放, 0.09f);
        // The completion callback resets rotation. If the tween is killed before completing, for
        // example by the next 开始演出, the callback does not run.
        怪物.transform.DORotate(new Vector3(0f, 0f, 360f), 0.35f, RotateMode.FastBeyond360).SetEase(Ease.OutQuad).SetLink(怪物.gameObject)
           .OnComplete(() => { if (怪物 != null) 怪物.transform.rotation = Quaternion.identity; });
        yield return new WaitForSeconds(0.35f);
        if (演出失效(怪物, st)) yield break;
        // Re-sampled for the second strike while the monster stays at the lunge point.
        Vector3 终 = 东方玩家中心(怪ID);
        生成特效(新星红, 终, 1.5f * 缩放);
        东方震屏(0.2f, 0.14f * 缩放, 20);
        对玩家AOE(怪物, 终, 1.8f * 缩放, 0.09f);
        yield return new WaitForSeconds(0.4f);

        结束演出(怪物, st);
    }

    /// <summary>龟丞相 · 玄龟震地</summary>
    private static void 演出_龟丞相_玄龟震地(Monster 怪物, 敌人AI状态 st)
    {
        开始演出(怪物, st);
        怪物.StartCoroutine(协程_玄龟震地(怪物, st));
    }

    /// <summary>
    /// A shockwave centred on the monster itself: a 14% hit within 2.2 × scale, three growing rings
    /// 0.16 s apart, then knockback within 2.1 × scale.
    /// </summary>
    private static IEnumerator 协程_玄龟震地(Monster 怪物, 敌人AI状态 st)
    {
        float 缩放 = 场景缩放();

        东方蓄力签名(怪物, 大地签名, 0.45f, 0.2f, 1.0f);
        yield return new WaitForSeconds(0.5f);
        if (演出失效(怪物, st)) yield break;

        Vector3 中心 = 怪物.transform.localPosition;
        生成特效(地表爆炸, 中心, 2.0f * 缩放);
        东方震屏(0.25f, 0.2f * 缩放, 24);
        对玩家AOE(怪物, 中心, 2.2f * 缩放, 0.14f);
        for (int 环 = 0; 环 < 3; 环++)
        {
            AffixVFXHelper.播放圆环扩散特效(东方世界坐标(中心), 大地签名.主色, 大地签名.辅色,
                (0.25f + 环 * 0.2f) * 缩放, (1.1f + 环 * 0.6f) * 缩放, 0.55f + 环 * 0.12f);
            yield return new WaitForSeconds(0.16f);
        }
        击退玩家(中心, 2.1f * 缩放, 1.9f * 缩放);
        yield return new WaitForSeconds(0.45f);

        结束演出(怪物, st);
    }

    // ==================== 诸神黄昏 · BOSS 演出 ====================

    private static void 驱动诸神BOSS技能(Monster 怪物, 敌人AI状态 st, string 敌名)
    {
        // Fenrir splits 45% / 35% / 20%. Any other Twilight boss gets 40% / 35% / 25%, and both
        // fall back to the generic strike with the shadow nova at 26%.
        if (敌名.Contains("芬里尔") || 敌名.Contains("巨狼"))
        {
            float 抽 = UnityEngine.Random.value;
            if (抽 < 0.45f) 演出_芬里尔_月蚀扑袭(怪物, st);
            else if (抽 < 0.8f) 演出_芬里尔_狼嚎撕咬(怪物, st);
            else 演出_通用_蓄力冲击(怪物, st, 暗影新星, 0.26f);
            return;
        }

        {
            float 抽 = UnityEngine.Random.value;
            if (抽 < 0.40f) 演出_耶梦加得_毒浪潮(怪物, st);
            else if (抽 < 0.75f) 演出_耶梦加得_缠绕绞杀(怪物, st);
            else 演出_通用_蓄力冲击(怪物, st, 暗影新星, 0.26f);
        }
    }

    private static void 演出_芬里尔_月蚀扑袭(Monster 怪物, 敌人AI状态 st)
    {
        开始演出(怪物, st);
        怪物.StartCoroutine(协程_月蚀扑袭(怪物, st));
    }

    /// <summary>
    /// The wolf fades to 35% alpha, teleports 0.8 × scale to the right of the player centre, fades
    /// back in, then lands three 9% hits at the player centre 0.16 s apart.
    /// </summary>
    private static IEnumerator 协程_月蚀扑袭(Monster 怪物, 敌人AI状态 st)
    {
        float 缩放 = 场景缩放();

        // 短暂淡出潜行（避免整站 Alpha 硬切）
        生成特效(暗影新星, 怪物.transform.localPosition, 1.4f * 缩放);
        // Searches child renderers, unlike the Eastern signature helpers, which only look at the
        // root object.
        var sr = 怪物.GetComponentInChildren<SpriteRenderer>();
        if (sr != null) sr.DOFade(0.35f, 0.2f);
        yield return new WaitForSeconds(0.35f);
        Vector3 隐 = 玩家中心() + new Vector3(0.8f * 缩放, 0f, 0f);
        // The position is set directly and clamped to the arena.
        怪物.transform.localPosition = 限制范围(隐);
        if (sr != null) sr.DOFade(1f, 0.12f);
        yield return new WaitForSeconds(0.15f);

        // 连环冲击（落点随玩家中心）
        for (int 浪 = 0; 浪 < 3; 浪++)
        {
            if (演出失效(怪物, st)) yield break;
            // The player centre is recomputed for each beat, so moving players are followed.
            生成特效(暗影新星, 玩家中心(), 1.1f * 缩放);
            对玩家AOE(怪物, 玩家中心(), 1.5f * 缩放, 0.09f);
            摄像机震动(0.12f, 0.14f * 缩放);
            yield return new WaitForSeconds(0.16f);
        }

        yield return new WaitForSeconds(0.35f);
        结束演出(怪物, st);
    }

    private static void 演出_芬里尔_狼嚎撕咬(Monster 怪物, 敌人AI状态 st)
    {
        开始演出(怪物, st);
        怪物.StartCoroutine(协程_狼嚎撕咬(怪物, st));
    }

    /// <summary>
    /// Windup with a whirlwind, then a 0.18 s charge to just right of the player centre. The hit
    /// happens in the tween's completion callback, and a separate coroutine ends the routine 0.8 s
    /// later.
    /// </summary>
    private static IEnumerator 协程_狼嚎撕咬(Monster 怪物, 敌人AI状态 st)
    {
        float 缩放 = 场景缩放();

        生成特效(旋风, 怪物.transform.localPosition, 1.5f * 缩放);
        yield return new WaitForSeconds(0.6f);
        if (演出失效(怪物, st)) yield break;

        Vector3 撞 = 玩家中心();
        Vector3 终点 = 限制范围(撞 + Vector3.right * 0.4f * 缩放);
        // If this tween is killed before it completes, the callback with the damage never runs.
        怪物.transform.DOLocalMove(终点, 0.18f).SetEase(Ease.InQuart).OnComplete(() =>
        {
            生成特效(暗影新星, 终点, 1.9f * 缩放);
            摄像机震动(0.28f, 0.26f * 缩放);
            对玩家AOE(怪物, 终点, 2.3f * 缩放, 0.24f);
            击退玩家(终点, 2.8f * 缩放, 2.4f * 缩放);
        });
        // The routine therefore ends about 1.4 s after it starts: a 0.6 s windup plus 0.8 s.
        怪物.StartCoroutine(协程_演出收尾(怪物, st, 0.8f));
    }

    private static void 演出_耶梦加得_毒浪潮(Monster 怪物, 敌人AI状态 st)
    {
        开始演出(怪物, st);
        怪物.StartCoroutine(协程_毒浪潮(怪物, st));
    }

    /// <summary>
    /// Places four warnings, or six at low HP, at random points within ±2.5 by ±1.2 (scaled) of the
    /// player centre, then detonates all of them together after 0.8 s.
    /// </summary>
    private static IEnumerator 协程_毒浪潮(Monster 怪物, 敌人AI状态 st)
    {
        float 缩放 = 场景缩放();
        int 连环 = st.低血强化 ? 6 : 4;
        List<GameObject> 预警列表 = new List<GameObject>();

        for (int i = 0; i < 连环; i++)
        {
            Vector3 点 = 玩家中心() + new Vector3(UnityEngine.Random.Range(-2.5f, 2.5f) * 缩放, UnityEngine.Random.Range(-1.2f, 1.2f) * 缩放, 0f);
            预警列表.Add(生成特效(预警红, 限制范围(点), 1.4f * 缩放));
        }

        yield return new WaitForSeconds(0.8f);
        if (演出失效(怪物, st)) yield break;

        foreach (var 预警 in 预警列表)
        {
            // A missing prefab leaves null entries, and those points deal no damage.
            if (预警 == null) continue;
            // The position is read from the warning before it is destroyed.
            生成特效(新星红, 预警.transform.localPosition, 1.6f * 缩放);
            对玩家AOE(怪物, 预警.transform.localPosition, 1.6f * 缩放, 0.12f);
            UnityEngine.Object.Destroy(预警);
        }
        // 合并震屏，避免每个新星各震一次叠在一起
        摄像机震动(0.3f, 0.24f * 缩放);

        yield return new WaitForSeconds(0.5f);
        结束演出(怪物, st);
    }

    private static void 演出_耶梦加得_缠绕绞杀(Monster 怪物, 敌人AI状态 st)
    {
        开始演出(怪物, st);
        怪物.StartCoroutine(协程_缠绕绞杀(怪物, st));
    }

    /// <summary>
    /// A black hole stays at the centre sampled once. It ticks five times at 5.5% (27.5% before
    /// defence) while shrinking to 0.92^5 ≈ 0.66 of its size, then a final 12% burst follows.
    /// </summary>
    private static IEnumerator 协程_缠绕绞杀(Monster 怪物, 敌人AI状态 st)
    {
        float 缩放 = 场景缩放();

        Vector3 中心 = 玩家中心();
        GameObject 黑洞 = 生成特效(黑洞紫, 中心, 2.0f * 缩放);
        for (int 拍 = 0; 拍 < 5; 拍++)
        {
            if (演出失效(怪物, st)) yield break;
            对玩家AOE(怪物, 中心, 2.0f * 缩放, 0.055f);
            if (黑洞 != null) 黑洞.transform.localScale *= 0.92f;
            yield return new WaitForSeconds(0.35f);
        }

        if (演出失效(怪物, st)) yield break;
        生成特效(新星红, 中心, 1.8f * 缩放);
        对玩家AOE(怪物, 中心, 1.9f * 缩放, 0.12f);
        摄像机震动(0.25f, 0.2f * 缩放);
        // Removed at about 1.75 s, before its 2.5 s default lifetime ends.
        if (黑洞 != null) UnityEngine.Object.Destroy(黑洞);

        yield return new WaitForSeconds(0.4f);
        结束演出(怪物, st);
    }

    // ==================== 诸神黄昏 · 小怪演出 ====================

    private static void 驱动诸神小怪技能(Monster 怪物, 敌人AI状态 st, string 敌名)
    {
        // Unmatched minions get the generic strike with the blue lightning at 18%.
        if (敌名.Contains("火巨人"))
        {
            演出_火巨人_熔岩爆裂(怪物, st);
            return;
        }
        if (敌名.Contains("维京"))
        {
            演出_维京_战吼冲斧(怪物, st);
            return;
        }
        if (敌名.Contains("弓箭手"))
        {
            演出_弓箭手_贯穿齐射(怪物, st);
            return;
        }
        if (敌名.Contains("巫师"))
        {
            演出_巫师_雷霆链击(怪物, st);
            return;
        }

        演出_通用_蓄力冲击(怪物, st, 闪电蓝, 0.18f);
    }

    private static void 演出_火巨人_熔岩爆裂(Monster 怪物, 敌人AI状态 st)
    {
        开始演出(怪物, st);
        怪物.StartCoroutine(协程_熔岩爆裂(怪物, st));
    }

    /// <summary>
    /// After 0.55 s, explodes at the monster's own position: a 16% hit within 2.5 × scale and
    /// knockback within 2.6 × scale.
    /// </summary>
    private static IEnumerator 协程_熔岩爆裂(Monster 怪物, 敌人AI状态 st)
    {
        float 缩放 = 场景缩放();
        yield return new WaitForSeconds(0.55f);
        if (演出失效(怪物, st)) yield break;

        Vector3 足底 = 怪物.transform.localPosition;
        生成特效(地表爆炸, 足底, 2.3f * 缩放);
        生成特效(新星红, 足底, 1.8f * 缩放);
        摄像机震动(0.3f, 0.26f * 缩放);
        对玩家AOE(怪物, 足底, 2.5f * 缩放, 0.16f);
        击退玩家(足底, 2.6f * 缩放, 2.2f * 缩放);

        yield return new WaitForSeconds(0.45f);
        结束演出(怪物, st);
    }

    private static void 演出_维京_战吼冲斧(Monster 怪物, 敌人AI状态 st)
    {
        开始演出(怪物, st);
        怪物.StartCoroutine(协程_战吼冲斧(怪物, st));
    }

    private static IEnumerator 协程_战吼冲斧(Monster 怪物, 敌人AI状态 st)
    {
        float 缩放 = 场景缩放();
        yield return new WaitForSeconds(0.4f);
        if (演出失效(怪物, st)) yield break;
        // The arc height of 1.5 and side offset of 0.4 are not scaled. Only the sprite size is
        // scaled.
        播放抛物(陨石弹, 怪物.transform.localPosition, 玩家中心(), 0.35f, 1.5f, 0.4f, 1.0f * 缩放);
        yield return new WaitForSeconds(0.35f);
        // The impact point is the player centre at impact time, not the point the axe was thrown
        // at.
        生成特效(地表爆炸, 玩家中心(), 1.3f * 缩放);
        对玩家AOE(怪物, 玩家中心(), 1.5f * 缩放, 0.13f);
        yield return new WaitForSeconds(0.3f);
        结束演出(怪物, st);
    }

    private static void 演出_弓箭手_贯穿齐射(Monster 怪物, 敌人AI状态 st)
    {
        开始演出(怪物, st);
        怪物.StartCoroutine(协程_贯穿齐射(怪物, st));
    }

    /// <summary>
    /// Three quick shots with a 0.18 s flight. Each hit is checked at the clamped target after the
    /// flight, so players who leave the 1.0 × scale radius are missed.
    /// </summary>
    private static IEnumerator 协程_贯穿齐射(Monster 怪物, 敌人AI状态 st)
    {
        float 缩放 = 场景缩放();

        for (int 协 = 0; 协 < 3; 协++)
        {
            if (演出失效(怪物, st)) yield break;
            Vector3 目标 = 玩家中心() + new Vector3(0f, UnityEngine.Random.Range(-0.4f, 0.4f) * 缩放, 0f);
            播放抛物(陨石弹, 怪物.transform.localPosition, 限制范围(目标), 0.18f, 0.2f, 0f, 0.7f * 缩放);
            yield return new WaitForSeconds(0.18f);
            对玩家AOE(怪物, 限制范围(目标), 1.0f * 缩放, 0.08f);
        }

        yield return new WaitForSeconds(0.35f);
        结束演出(怪物, st);
    }

    private static void 演出_巫师_雷霆链击(Monster 怪物, 敌人AI状态 st)
    {
        开始演出(怪物, st);
        怪物.StartCoroutine(协程_雷霆链击(怪物, st));
    }

    private static IEnumerator 协程_雷霆链击(Monster 怪物, 敌人AI状态 st)
    {
        float 缩放 = 场景缩放();

        // Three bolts at random horizontal offsets of ±1.2 (scaled). The effect is drawn at the
        // clamped point, while the damage circle uses the offset point as computed.
        for (int 链 = 0; 链 < 3; 链++)
        {
            if (演出失效(怪物, st)) yield break;
            Vector3 落 = 玩家中心() + new Vector3(UnityEngine.Random.Range(-1.2f, 1.2f) * 缩放, 0f, 0f);
            生成特效(闪电蓝, 限制范围(落), 1.2f * 缩放);
            对玩家AOE(怪物, 落, 1.2f * 缩放, 0.09f);
            yield return new WaitForSeconds(0.25f);
        }
        摄像机震动(0.2f, 0.16f * 缩放);

        yield return new WaitForSeconds(0.3f);
        结束演出(怪物, st);
    }

    // ==================== 通用 ====================

    private static void 演出_通用_蓄力冲击(Monster 怪物, 敌人AI状态 st, GameObject 新特效, float 伤害比例)
    {
        开始演出(怪物, st);
        怪物.StartCoroutine(协程_通用蓄力冲击(怪物, st, 新特效, 伤害比例));
    }

    /// <summary>
    /// Shared fallback: a 0.4 s windup, one hit at the player centre within 1.6 × scale for the
    /// given share, and a 0.4 s tail.
    /// </summary>
    private static IEnumerator 协程_通用蓄力冲击(Monster 怪物, 敌人AI状态 st, GameObject 新特效, float 伤害比例)
    {
        float 缩放 = 场景缩放();
        yield return new WaitForSeconds(0.4f);
        if (演出失效(怪物, st)) yield break;
        Vector3 中心 = 玩家中心();
        生成特效(新特效, 中心, 1.5f * 缩放);
        摄像机震动(0.18f, 0.15f * 缩放);
        对玩家AOE(怪物, 中心, 1.6f * 缩放, 伤害比例);
        yield return new WaitForSeconds(0.4f);
        结束演出(怪物, st);
    }

    // ==================== 演出辅助 ====================

    private static void 开始演出(Monster 怪物, 敌人AI状态 st)
    {
        // The flag is set first, so 尝试驱动技能 returns early until 结束演出 or 演出失效 clears it.
        st.正在演出 = true;
        // Kills every tween targeting the monster's transform, including moves or spins left over
        // from a previous routine.
        DOTween.Kill(怪物.transform);
        怪物.状态 = 角色状态.攻击;
    }

    private static void 结束演出(Monster 怪物, 敌人AI状态 st)
    {
        st.正在演出 = false;
        // Reverts to idle only from the attack state, so a death or other state set meanwhile is
        // kept.
        if (怪物 != null && 怪物.状态 == 角色状态.攻击) 怪物.状态 = 角色状态.闲置;
    }

    private static bool 演出失效(Monster 怪物, 敌人AI状态 st)
    {
        // Death is detected by state or by non-positive HP. The flag is cleared so a surviving
        // state entry can drive again, while the monster's 状态 is left as it is.
        if (怪物 == null || 怪物.状态 == 角色状态.死亡 || 怪物.true_hp <= 0)
        {
            st.正在演出 = false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Used by routines whose hit lives in a tween callback and that have no yields of their own to
    /// end on.
    /// </summary>
    private static IEnumerator 协程_演出收尾(Monster 怪物, 敌人AI状态 st, float 秒)
    {
        yield return new WaitForSeconds(秒);
        结束演出(怪物, st);
    }

    // ==================== 东方神话演出包 ====================

    private struct 东方视觉签名
    {
        public Color 主色;
        public Color 辅色;
    }

    private static readonly 东方视觉签名 李靖签名 = new 东方视觉签名
    {
        主色 = new Color(1f, 0.78f, 0.28f, 1f),
        辅色 = new Color(1f, 0.96f, 0.65f, 1f),
    };
    private static readonly 东方视觉签名 镜光签名 = new 东方视觉签名
    {
        主色 = new Color(1f, 0.96f, 0.8f, 1f),
        辅色 = new Color(1f, 1f, 0.92f, 1f),
    };
    private static readonly 东方视觉签名 龙王签名 = new 东方视觉签名
    {
        主色 = new Color(0.25f, 0.62f, 1f, 1f),
        辅色 = new Color(0.62f, 0.95f, 1f, 1f),
    };
    private static readonly 东方视觉签名 天雷签名 = new 东方视觉签名
    {
        主色 = new Color(0.62f, 0.35f, 1f, 1f),
        辅色 = new Color(0.86f, 0.66f, 1f, 1f),
    };
    private static readonly 东方视觉签名 水灵签名 = new 东方视觉签名
    {
        主色 = new Color(0.35f, 0.75f, 1f, 1f),
        辅色 = new Color(0.7f, 0.95f, 1f, 1f),
    };
    private static readonly 东方视觉签名 大地签名 = new 东方视觉签名
    {
        主色 = new Color(1f, 0.62f, 0.3f, 1f),
        辅色 = new Color(1f, 0.85f, 0.55f, 1f),
    };

    /// <summary>蓄力：贴图颜色脉冲 + 震屏</summary>
    private static void 东方蓄力签名(Monster 怪物, 东方视觉签名 签名, float 时长 = 0.35f, float 脉冲 = 0.15f, float 震动倍率 = 1f)
    {
        // Only the monster's root object is searched. Without a renderer there, only the shake
        // runs.
        var sr = 怪物.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            Color 原色 = sr.color;
            // A value tweens from 0 to 1, and 强 = 1 - |2v - 1| peaks at the midpoint. At v = 0.25,
            // 强 = 0.5, so the colour sits 40% of the way to 主色; the maximum blend is 80%.
            DOTween.To(() => 0f, 当 =>
                {
                    float 强 = 1f - Mathf.Abs(当 * 2f - 1f);
                    // The original colour is restored on completion, overwriting any colour set
                    // elsewhere during the pulse.
                    if (sr != null) sr.color = Color.Lerp(原色, 签名.主色, 强 * 0.8f);
                }, 1f, Mathf.Max(0.08f, 时长))
               .SetLink(怪物.gameObject)
               .OnComplete(() => { if (sr != null) sr.color = 原色; });
        }

        // Shake length is 80% of the pulse (at least 0.08 s). Strength is 0.13 × max(0.4,
        // multiplier) × scale, so a multiplier of 1.1 at scale 1 gives 0.143.
        东方震屏(Mathf.Max(0.08f, 时长 * 0.8f), 0.13f * Mathf.Max(0.4f, 震动倍率) * 场景缩放(), 16);
    }

    private static void 东方重击签名(Monster 怪物, 东方视觉签名 签名, float 环大小 = 1.25f, float 时长 = 0.45f)
    {
        // Same triangular pulse as the charge, peaking at 90% toward 主色, with a minimum of 0.12 s.
        var sr = 怪物.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            Color 原色 = sr.color;
            DOTween.To(() => 0f, 当 =>
                {
                    float 强 = 1f - Mathf.Abs(当 * 2f - 1f);
                    if (sr != null) sr.color = Color.Lerp(原色, 签名.主色, 强 * 0.9f);
                }, 1f, Mathf.Max(0.12f, 时长))
               .SetLink(怪物.gameObject)
               .OnComplete(() => { if (sr != null) sr.color = 原色; });
        }
        // The ring is drawn at the monster's world position raised 0.35 and grows from 0.12× to
        // 0.6× 环大小, fading from alpha 0.5 to 0. Example: 环大小 1.6 gives 0.192 to 0.96.
        AffixVFXHelper.播放圆环扩散特效(
            怪物.transform.position + Vector3.up * 0.35f,
            new Color(签名.主色.r, 签名.主色.g, 签名.主色.b, 0.5f),
            new Color(签名.辅色.r, 签名.辅色.g, 签名.辅色.b, 0f),
            0.12f * 环大小, 0.6f * 环大小, Mathf.Max(0.2f, 时长), 28);
        东方震屏(Mathf.Max(0.12f, 时长 * 0.8f), 0.2f * 场景缩放(), 24);
    }

    /// <summary>东方神话演出专用的视觉震屏，震动设置关闭时跳过，近期重复震动按冷却跳过</summary>
    private static void 东方震屏(float 时长, float 强度, int 频率 = 20)
    {
        var 相机 = UnityEngine.Camera.main;
        if (相机 == null || 强度 <= 0f) return;
        // A global setting turns these shakes off entirely.
        if (设置UI.传奇BOSS震动已禁用) return;
        // Calls inside the cooldown are dropped, not queued.
        if (UnityEngine.Time.time - _上次震屏时间 < 震屏最小间隔) return;
        _上次震屏时间 = UnityEngine.Time.time;
        Transform 机 = 相机.transform;
        // Killing the running shake fires its OnKill, which returns the camera to that shake's
        // base first.
        机.DOKill();
        // A different main camera invalidates the stored base.
        if (_震屏目标 != 机) { _震屏基准已记录 = false; _震屏目标 = 机; }
        // If a base is still recorded from a shake that was killed rather than completed, the
        // camera snaps to it instead of capturing a possibly displaced position.
        if (!_震屏基准已记录) { _震屏基准 = 机.localPosition; _震屏基准已记录 = true; }
        else 机.localPosition = _震屏基准;
        Vector3 基准 = _震屏基准;
        // Strength is in local units, with vibrato 频率, randomness 90, no snapping and fade-out
        // enabled.
        机.DOShakePosition(时长, 强度, 频率, 90f, false, true)
          .OnComplete(() =>
          {
              // On normal completion the base flag is cleared, so camera moves made by other code
              // between shakes are picked up next time.
              机.localPosition = 基准;
              _震屏基准已记录 = false;
          })
          .OnKill(() => 机.localPosition = 基准);
    }

    /// <summary>目标点围绕玩家中心缓慢游移</summary>
    private static Vector3 东方走位偏移(int id)
    {
        // x = sin(t) × 1.8 and y = cos(1.4t) × 0.7 (scaled), with t = time × 0.35 + id × 0.001. At
        // t = 0 the offset is (0, 0.7 × scale). The ID term only shifts the phase slightly between
        // monsters.
        float 缩放 = 场景缩放();
        float t = UnityEngine.Time.time * 0.35f + id * 0.001f;
        return new Vector3(Mathf.Sin(t) * 1.8f * 缩放, Mathf.Cos(t * 1.4f) * 0.7f * 缩放, 0f);
    }

    /// <summary>
    /// The sum is clamped, so large offsets near an edge press against the arena bounds.
    /// </summary>
    private static Vector3 东方玩家中心(int id) => 限制范围(玩家中心() + 东方走位偏移(id));

    private static GameObject 生成东方精灵(GameObject 预制体, Vector3 局部位置, float 缩放, float 存活 = 2.5f, Color? 染色 = null)
    {
        // Returns null when the prefab or the bullet layer is missing, and callers check for null
        // before tweening.
        if (预制体 == null) return null;
        var 父 = 层级.Instance != null ? 层级.Instance.子弹层 : null;
        if (父 == null) return null;
        GameObject 实 = UnityEngine.Object.Instantiate(预制体, 父);
        实.transform.localPosition = 局部位置;
        实.transform.localScale = Vector3.one * 缩放;
        var sr = 实.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            sr.sortingOrder = 层级.限制战斗特效层级(15);
            if (染色.HasValue) sr.color = 染色.Value;
        }
        // Lifetime defaults to 2.5 s. Callers that tween the object link the tweens to it.
        UnityEngine.Object.Destroy(实, 存活);
        return 实;
    }

    /// <summary>
    /// Falls from above the target along an arc that swings out sideways and is destroyed 0.35 s
    /// after landing.
    /// </summary>
    private static void 东方坠落(GameObject 预制体, Vector3 终点, float 高度, float 时长, float 横偏, float 缩放)
    {
        if (预制体 == null) return;
        var 父 = 层级.Instance != null ? 层级.Instance.子弹层 : null;
        if (父 == null) return;
        GameObject 实 = UnityEngine.Object.Instantiate(预制体, 父);
        Vector3 起 = 终点 + new Vector3(横偏, 高度, 0f);
        实.transform.localPosition = 起;
        实.transform.localScale = Vector3.one * 缩放;
        var sr = 实.GetComponent<SpriteRenderer>();
        if (sr != null) sr.sortingOrder = 层级.限制战斗特效层级(15);
        // 弧线落体：中段外摆 + 尾部收至落点
        Vector3 弧 = Vector3.Lerp(起, 终点, 0.58f) + new Vector3(Mathf.Sign(横偏 == 0f ? 1f : 横偏) * 0.25f * 缩放, Mathf.Max(0.2f, 高度 * 0.15f), 0f);
        实.transform.DOPath(new[] { 弧, 终点 }, 时长, PathType.CatmullRom, PathMode.Full3D, 10, null)
           .SetEase(Ease.InCubic)
           .SetLink(实);
        // Spins 220° in a randomly chosen direction over the fall.
        实.transform.DORotate(new Vector3(0f, 0f, UnityEngine.Random.Range(0f, 360f) > 180f ? -220f : 220f), 时长, RotateMode.FastBeyond360)
           .SetEase(Ease.Linear)
           .SetLink(实);
        UnityEngine.Object.Destroy(实, 时长 + 0.35f);
    }

    /// <summary>精灵绕怪物旋转，时长结束后自动回收</summary>
    private static IEnumerator 协程_精灵环绕(Monster 怪物, GameObject 预制体, int 数量, float 半径, float 圈速, float 缩放, float 时长, Color 染色)
    {
        // The pivot is placed once at the monster's position and does not follow it afterwards.
        // Children sit on an ellipse whose vertical radius is 55% of the horizontal one, and the
        // whole pivot turns at 圈速 degrees per second.
        var 父 = 层级.Instance != null ? 层级.Instance.子弹层 : null;
        if (父 == null || 预制体 == null) yield break;
        GameObject 轴 = new GameObject("东方环绕轴");
        轴.transform.SetParent(父, false);
        轴.transform.localPosition = 怪物.transform.localPosition + Vector3.up * 0.7f * 缩放;
        for (int i = 0; i < 数量; i++)
        {
            // Evenly spaced angles. Three items sit at 0°, 120° and 240°.
            float 角 = i * Mathf.PI * 2f / 数量;
            GameObject 件 = UnityEngine.Object.Instantiate(预制体, 轴.transform);
            件.transform.localPosition = new Vector3(Mathf.Cos(角) * 半径, Mathf.Sin(角) * 半径 * 0.55f, 0f);
            件.transform.localScale = Vector3.one * 缩放;
            var sr = 件.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                sr.sortingOrder = 层级.限制战斗特效层级(15);
                // The tint's alpha is forced to 0.9.
                Color c = 染色; c.a = 0.9f;
                sr.color = c;
            }
        }
        float 计时 = 0f;
        // Time comes from deltaTime, and the loop also stops if the pivot has been destroyed
        // elsewhere.
        while (计时 < 时长 && 轴 != null)
        {
            轴.transform.Rotate(0f, 0f, 圈速 * UnityEngine.Time.deltaTime);
            计时 += UnityEngine.Time.deltaTime;
            yield return null;
        }
        if (轴 != null) UnityEngine.Object.Destroy(轴);
    }

    /// <summary>击飞范围内玩家角色（从中心向外弹 + 翻滚 + 落地）</summary>
    private static void 东方击飞(Monster 怪物, Vector3 中心, float 半径, float 距离)
    {
        var 玩家层 = 层级.Instance != null ? 层级.Instance.玩家层 : null;
        if (玩家层 == null) return;
        float 缩放 = 场景缩放();
        foreach (Transform p in 玩家层)
        {
            var c = p.GetComponent<character>();
            if (c == null || c.true_hp <= 0) continue;
            // A radius of 900 or more disables the distance test, so every living player is
            // affected.
            if (半径 < 900f && Vector3.Distance(p.localPosition, 中心) > 半径) continue;
            Vector3 方向 = (p.localPosition - 中心).normalized;
            // A player exactly at the centre has no direction and is thrown to the right.
            if (方向.sqrMagnitude < 0.01f) 方向 = Vector3.right;
            // Rises 2.2 × scale while moving 55% of the distance outward, then falls 2.6 × scale
            // while moving a further 35%, for a net 90% outward and 0.4 down. Example: from (0,
            // 0), thrown right with distance 2.4 at scale 1, the path goes to (1.32, 2.2) and
            // lands at (2.16, -0.4), both clamped.
            Vector3 空中 = 限制范围(p.localPosition + 方向 * 距离 * 0.55f + Vector3.up * 2.2f * 缩放);
            Vector3 终 = 限制范围(空中 + 方向 * 距离 * 0.35f + Vector3.down * 2.6f * 缩放);
            DOTween.Sequence()
                .SetLink(p.gameObject)
                .Append(p.DOLocalMove(空中, 0.35f).SetEase(Ease.OutQuart))
                .Append(p.DOLocalMove(终, 0.30f).SetEase(Ease.InQuad));
            // The 0.65 s spin matches the two move legs (0.35 + 0.30), and rotation is reset to
            // identity afterwards.
            p.DORotate(new Vector3(0f, 0f, UnityEngine.Random.Range(-150f, 150f)), 0.65f, RotateMode.FastBeyond360)
             .SetLink(p.gameObject)
             .OnComplete(() => { if (p != null) p.rotation = Quaternion.identity; });
        }
    }

    /// <summary>
    /// Converts a bullet-layer local point to world space for AffixVFXHelper. The input is returned
    /// unchanged when no bullet layer exists.
    /// </summary>
    private static Vector3 东方世界坐标(Vector3 局部)
    {
        var 父 = 层级.Instance != null ? 层级.Instance.子弹层 : null;
        if (父 == null) return 局部;
        return 父.TransformPoint(局部);
    }

    /// <summary>
    /// Falls back to scale 1 when the settings UI object is absent.
    /// </summary>
    private static float 场景缩放()
    {
        var ui = 层级.Instance != null ? 层级.Instance.设置UI : null;
        if (ui == null) return 1f;
        return ui.GetComponent<设置UI>().场景缩放;
    }

    /// <summary>
    /// Average local position of living player children, or zero when there are none. Example:
    /// players at (-2, 0) and (2, 1) give (0, 0.5).
    /// </summary>
    private static Vector3 玩家中心()
    {
        Transform 层 = 层级.Instance != null ? 层级.Instance.玩家层 : null;
        if (层 == null || 层.childCount == 0) return Vector3.zero;
        Vector3 总 = Vector3.zero;
        int 数 = 0;
        foreach (Transform c in 层)
        {
            var ch = c.GetComponent<character>();
            if (ch == null || ch.true_hp <= 0) continue;
            总 += c.localPosition;
            数++;
        }
        return 数 <= 0 ? Vector3.zero : 总 / 数;
    }

    /// <summary>
    /// x is clamped to ±7 × scale and y to [-3, 2.7 × scale], with the lower bound unscaled. At
    /// scale 0.8, y runs from -3 to 2.16.
    /// </summary>
    private static Vector3 限制范围(Vector3 位置)
    {
        float 缩放 = 场景缩放();
        位置.x = Mathf.Clamp(位置.x, -7f * 缩放, 7f * 缩放);
        位置.y = Mathf.Clamp(位置.y, -3f, 2.7f * 缩放);
        return 位置;
    }

    /// <summary>
    /// Each player within the radius, measured in local space, takes damage based on its own max
    /// HP, so a tank loses more absolute HP than a low-HP unit.
    /// </summary>
    private static void 对玩家AOE(Monster 怪物, Vector3 中心, float 半径, float 伤害百分比)
    {
        var 玩家层 = 层级.Instance != null ? 层级.Instance.玩家层 : null;
        if (玩家层 == null) return;
        foreach (Transform p in 玩家层)
        {
            // The distance test comes before the component check, so non-character children are
            // filtered either way.
            if (Vector3.Distance(p.localPosition, 中心) > 半径) continue;
            var c = p.GetComponent<character>();
            if (c == null || c.true_hp <= 0) continue;
            int 伤 = 计算百分比伤害(怪物, c, 伤害百分比);
            if (伤 > 0)
            {
                c.扣除生命值(伤, 怪物);
                if (GamePlay.Instance != null)
                    GamePlay.Instance.发射飞字(p.position, 伤害数字.伤害类型.暴击, 伤.ToString());
            }
        }
    }

    /// <summary>
    /// Like 对玩家AOE but without any distance test.
    /// </summary>
    private static void 对玩家全屏(Monster 怪物, float 伤害百分比)
    {
        var 玩家层 = 层级.Instance != null ? 层级.Instance.玩家层 : null;
        if (玩家层 == null) return;
        foreach (Transform p in 玩家层)
        {
            var c = p.GetComponent<character>();
            if (c == null || c.true_hp <= 0) continue;
            int 伤 = 计算百分比伤害(怪物, c, 伤害百分比);
            if (伤 > 0)
            {
                c.扣除生命值(伤, 怪物);
                if (GamePlay.Instance != null)
                    GamePlay.Instance.发射飞字(p.position, 伤害数字.伤害类型.暴击, 伤.ToString());
            }
        }
    }

    /// <summary>
    /// 按目标最大生命的百分比取基础伤害，再经 character 防御公式结算；
    /// 结算结果不大于 0 时不造成伤害。
    /// </summary>
    private static int 计算百分比伤害(Monster 攻击者, character 目标, float 百分比)
    {
        // Returns 1 for a null target or non-positive max HP.
        if (目标 == null || 目标.true_maxHP <= 0) return 1;
        // The base is at least 1. Example: 1000 max HP at 0.08 gives 80; 10 max HP at 0.05 gives
        // 0.5, which rounds via 安全四舍五入到Long and is floored at 1.
        long 基础 = Math.Max(1L, character.安全四舍五入到Long(目标.true_maxHP * (double)百分比));
        long 实 = character.计算防御后伤害跳过攻击者最终增伤(目标, 基础, 攻击者, 150f, 0.03f, true);
        // A result of zero or less makes callers skip both the damage and the floating text.
        if (实 <= 0) return 0;
        return (int)Math.Max(1, 实);
    }

    /// <summary>
    /// Moves only players that have a Rigidbody2D, living or dead. Their velocity is zeroed and
    /// they slide 距离 away from the centre over 0.25 s, clamped to the arena. A player exactly at
    /// the centre is pushed up.
    /// </summary>
    private static void 击退玩家(Vector3 中心, float 半径, float 距离)
    {
        var 玩家层 = 层级.Instance != null ? 层级.Instance.玩家层 : null;
        if (玩家层 == null) return;
        foreach (Transform p in 玩家层)
        {
            if (Vector3.Distance(p.localPosition, 中心) > 半径) continue;
            Vector3 方向 = (p.localPosition - 中心).normalized;
            if (方向.sqrMagnitude < 0.01f) 方向 = Vector3.up;
            var rb = p.GetComponent<Rigidbody2D>();
            if (rb != null)
            {
                rb.linearVelocity = Vector2.zero;
                p.DOLocalMove(限制范围(p.localPosition + 方向 * 距离), 0.25f).SetEase(Ease.OutQuad);
            }
        }
    }

    /// <summary>
    /// Unlike 东方震屏, it has no cooldown and no settings check, and each call replaces any shake in
    /// progress.
    /// </summary>
    private static void 摄像机震动(float 时长, float 强度)
    {
        var 相机 = UnityEngine.Camera.main;
        if (相机 == null || 强度 <= 0f) return;
        Transform t = 相机.transform;
        // Killing first makes the previous shake's OnKill restore its start position, so the
        // position captured next is the resting one.
        t.DOKill();
        Vector3 位 = t.localPosition;
        t.DOShakePosition(时长, 强度, 20)
         .OnComplete(() => t.localPosition = 位)
         .OnKill(() => t.localPosition = 位);
    }

    /// <summary>
    /// Plain effect spawn with a fixed 2.5 s lifetime and no sorting-order change.
    /// </summary>
    private static GameObject 生成特效(GameObject 预制体, Vector3 位置, float 缩放)
    {
        if (预制体 == null) return null;
        var 父 = 层级.Instance != null ? 层级.Instance.子弹层 : null;
        if (父 == null) return null;
        GameObject 实 = UnityEngine.Object.Instantiate(预制体, 父);
        实.transform.localPosition = 位置;
        实.transform.localScale = Vector3.one * 缩放;
        UnityEngine.Object.Destroy(实, 2.5f);
        return 实;
    }

    /// <summary>
    /// Straight-line version of 东方坠落: it falls from the offset start to the end with InQuad easing
    /// and is destroyed 0.3 s after landing, with no arc, spin or sorting change.
    /// </summary>
    private static void 播放坠落(GameObject 预制体, Vector3 终点, float 高度, float 时长, float 横偏, float 缩放)
    {
        if (预制体 == null) return;
        var 父 = 层级.Instance != null ? 层级.Instance.子弹层 : null;
        if (父 == null) return;
        GameObject 实 = UnityEngine.Object.Instantiate(预制体, 父);
        Vector3 起 = 终点 + new Vector3(横偏, 高度, 0f);
        实.transform.localPosition = 起;
        实.transform.localScale = Vector3.one * 缩放;
        实.transform.DOLocalMove(终点, 时长).SetEase(Ease.InQuad);
        UnityEngine.Object.Destroy(实, 时长 + 0.3f);
    }

    private static void 播放抛物(GameObject 预制体, Vector3 起点, Vector3 终点, float 时长, float 弧高, float 侧偏, float 缩放)
    {
        if (预制体 == null) return;
        var 父 = 层级.Instance != null ? 层级.Instance.子弹层 : null;
        if (父 == null) return;
        GameObject 实 = UnityEngine.Object.Instantiate(预制体, 父);
        实.transform.localPosition = 起点;
        实.transform.localScale = Vector3.one * 缩放;
        // The control point is the midpoint shifted by (侧偏, 弧高), and the CatmullRom path runs
        // through it to the end point.
        Vector3 控 = (起点 + 终点) * 0.5f + new Vector3(侧偏, 弧高, 0f);
        实.transform.DOPath(new[] { 控, 终点 }, 时长, PathType.CatmullRom, PathMode.Full3D);
        UnityEngine.Object.Destroy(实, 时长 + 0.3f);
    }

    /// <summary>
    /// Each property loads on first use and then returns the cached prefab.
    /// </summary>
    private static GameObject 预警红 => _预警红 != null ? _预警红 : (_预警红 = 载入特效("GlowZoneRed"));
    private static GameObject 冲刺黄 => _冲刺黄 != null ? _冲刺黄 : (_冲刺黄 = 载入特效("DashYellow"));
    private static GameObject 新星红 => _新星红 != null ? _新星红 : (_新星红 = 载入特效("SpikeNovaRed"));
    private static GameObject 闪电蓝 => _闪电蓝 != null ? _闪电蓝 : (_闪电蓝 = 载入特效("LightningStrikeBlue"));
    private static GameObject 陨石弹 => _陨石弹 != null ? _陨石弹 : (_陨石弹 = 载入特效("MeteorBolt"));
    private static GameObject 陨石命中 => _陨石命中 != null ? _陨石命中 : (_陨石命中 = 载入特效("MeteorHit"));
    private static GameObject 神圣新星 => _神圣新星 != null ? _神圣新星 : (_神圣新星 = 载入特效("HolyNova"));
    private static GameObject 暗影新星 => _暗影新星 != null ? _暗影新星 : (_暗影新星 = 载入特效("ShadowNova"));
    private static GameObject 地刺红 => _地刺红 != null ? _地刺红 : (_地刺红 = 载入特效("SpikeNovaRed"));
    private static GameObject 旋风 => _旋风 != null ? _旋风 : (_旋风 = 载入特效("BasicTornado"));
    private static GameObject 黑洞紫 => _黑洞紫 != null ? _黑洞紫 : (_黑洞紫 = 载入特效("BlackHolePurple"));
    private static GameObject 地表爆炸 => _地表爆炸 != null ? _地表爆炸 : (_地表爆炸 = 载入特效("SurfaceExplosionDirtStone"));
    private static GameObject 符咒启动 => _符咒启动 != null ? _符咒启动 : (_符咒启动 = 载入特效("FukaLaunch"));
    private static GameObject 符咒弹 => _符咒弹 != null ? _符咒弹 : (_符咒弹 = 载入特效("FukaOrb"));
    private static GameObject 符咒命中 => _符咒命中 != null ? _符咒命中 : (_符咒命中 = 载入特效("FukaHit"));

    private static GameObject 玲珑塔 => _玲珑塔 != null ? _玲珑塔 : (_玲珑塔 = 载入特效("东方/玲珑塔"));
    private static GameObject 镜光柱 => _镜光柱 != null ? _镜光柱 : (_镜光柱 = 载入特效("东方/照妖镜光柱"));
    private static GameObject 水龙卷 => _水龙卷 != null ? _水龙卷 : (_水龙卷 = 载入特效("东方/水龙卷"));
    private static GameObject 浪头 => _浪头 != null ? _浪头 : (_浪头 = 载入特效("东方/怒涛浪头"));
    private static GameObject 水弹 => _水弹 != null ? _水弹 : (_水弹 = 载入特效("东方/水弹"));
    private static GameObject 紫雷 => _紫雷 != null ? _紫雷 : (_紫雷 = 载入特效("东方/紫雷"));

    /// <summary>
    /// Looks under the BOSS_VFX folder in Resources. A missing asset logs a warning and returns
    /// null, and every spawn helper then does nothing.
    /// </summary>
    private static GameObject 载入特效(string 资源名)
    {
        var g = Resources.Load<GameObject>("BOSS_VFX/" + 资源名);
        if (g == null) Debug.LogWarning($"[DLC敌人AI] 缺少特效资源 BOSS_VFX/{资源名}");
        return g;
    }

    /// <summary>
    /// A broader test than the two-family filter in 尝试驱动技能: any DLC scene counts.
    /// </summary>
    public static bool 当前是DLC战斗()
    {
        if (层级.Instance == null || 层级.Instance.战斗画面 == null) return false;
        战斗画面 画 = 层级.Instance.战斗画面.GetComponent<战斗画面>();
        return 画 != null && 外域管理.是DLC场景(画.当前场景);
    }

    /// <summary>
    /// DLC 影袭闪现：全场唯一小怪获得资格；已登记者由技能池继续判定是否触发。
    /// </summary>
    public static void 尝试登记影袭闪现资格(Monster 怪物)
    {
        if (怪物 == null || !当前是DLC战斗()) return;
        if (怪物.角色队伍 != character.队伍.怪物) return;
        if (怪物.类型 == character.角色类型.BOSS) return;

        // Refreshing first lets a dead or disabled holder release the slot before the check.
        刷新影袭闪现持有者();
        // The first eligible monster keeps the slot, and later calls leave it unchanged.
        if (_影袭闪现持有者 != null) return;

        _影袭闪现持有者 = 怪物;
        _影袭闪现持有者Id = 怪物.GetInstanceID();
    }

    /// <summary>
    /// 必须在技能判定前拦截：非持有者杜绝消耗影袭闪现次数与随机数。
    /// </summary>
    public static bool 允许影袭闪现(Monster 怪物)
    {
        // Same eligibility filters as registration. Example: with minion A holding the slot,
        // minion B gets false until A dies, is disabled, or is cleared.
        if (怪物 == null || !当前是DLC战斗()) return false;
        if (怪物.角色队伍 != character.队伍.怪物) return false;
        if (怪物.类型 == character.角色类型.BOSS) return false;
        刷新影袭闪现持有者();
        if (_影袭闪现持有者 == 怪物) return true;
        // An empty slot is claimed by the caller immediately.
        if (_影袭闪现持有者 == null)
        {
            _影袭闪现持有者 = 怪物;
            _影袭闪现持有者Id = 怪物.GetInstanceID();
            return true;
        }
        return false;
    }

    private static void 刷新影袭闪现持有者()
    {
        if (_影袭闪现持有者 == null) return;
        // The holder is dropped on an ID mismatch, when inactive or disabled, when in the death
        // state, or when HP is not positive.
        if (_影袭闪现持有者.GetInstanceID() != _影袭闪现持有者Id
            || !_影袭闪现持有者.isActiveAndEnabled
            || _影袭闪现持有者.状态 == 角色状态.死亡
            || _影袭闪现持有者.true_hp <= 0)
        {
            _影袭闪现持有者 = null;
            _影袭闪现持有者Id = 0;
        }
    }

    public static void 清理死亡敌人(Monster 怪物)
    {
        if (怪物 == null) return;
        // Removing the state means a monster reusing this instance ID would start fresh.
        _状态表.Remove(怪物.GetInstanceID());
        // Releases the slot if either the reference or the stored ID matches.
        if (_影袭闪现持有者 == 怪物 || _影袭闪现持有者Id == 怪物.GetInstanceID())
        {
            _影袭闪现持有者 = null;
            _影袭闪现持有者Id = 0;
        }
    }

    private class 敌人AI状态
    {
        /// <summary>
        /// Seconds accumulated since the last skill fired; frozen while a routine runs.
        /// </summary>
        public float 计时器;
        /// <summary>
        /// Blocks 尝试驱动技能 while set.
        /// </summary>
        public bool 正在演出;
        /// <summary>
        /// Once set, it shortens the interval, and 毒浪潮 adds two extra strikes.
        /// </summary>
        public bool 低血强化;
    }
}
