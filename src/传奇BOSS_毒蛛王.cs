/*
 * Runs a spider boss that picks one of six timed skill sequences from its health ratio and a
 * random roll, and keeps per-player poison that ticks damage and heals the boss. 执行特殊攻击 chooses a
 * skill, and each skill opens with 技能前置准备 and ends with 技能结束恢复 through its sequence's OnComplete,
 * so only one skill runs at a time. Once health falls to 30%, enhanced mode turns on: skills hit
 * harder and the poison helpers start poisoning players. Update ticks the poison table every
 * frame, and OnDestroy removes the poison icons it created.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

public class 传奇BOSS_毒蛛王 : 传奇BOSS基类
{
    [Header("毒蛛王专属")]
    public GameObject 毒液特效预制体;
    public GameObject 蛛网特效预制体;
    public GameObject 孵化特效预制体;

    /// <summary>
    /// Set by 技能前置准备 and cleared only when a skill sequence completes; while true, 执行特殊攻击 does
    /// nothing.
    /// </summary>
    private bool _正在执行技能 = false;
    /// <summary>
    /// Turns on once and never turns off. Until it is on, 对所有玩家施加中毒状态 returns without poisoning
    /// anyone.
    /// </summary>
    private bool _强化模式 = false;

    /// <summary>
    /// Poison on one player: damage per second as a fraction, seconds left, a timer that counts up
    /// to each one-second tick, and the icon shown on the player.
    /// </summary>
    private class 玩家中毒状态
    {
        public character 玩家;
        public float 剩余时间;
        public float 每秒伤害百分比;
        public float 伤害计时器;
        public Buff 显示Buff;
    }
    /// <summary>
    /// Keyed by the player's GetInstanceID, so a player hit again updates its existing entry
    /// instead of adding a second one.
    /// </summary>
    private readonly Dictionary<int, 玩家中毒状态> _中毒玩家表 = new Dictionary<int, 玩家中毒状态>();
    /// <summary>
    /// Keys found expired during the refresh loop are removed after the loop, because a Dictionary
    /// cannot be changed while it is being enumerated.
    /// </summary>
    private readonly List<int> _待移除中毒键缓存 = new List<int>(8);

    public override void Start()
    {
        base.Start();
        // The venom and hatch slots are bound by the same name, so by default both play the same
        // effect.
        BOSS_VFX辅助.自动绑定(ref 毒液特效预制体, "LegendarySpiderBloom");
        BOSS_VFX辅助.自动绑定(ref 蛛网特效预制体, "EntangleVineSimple");
        BOSS_VFX辅助.自动绑定(ref 孵化特效预制体, "LegendarySpiderBloom");
    }

    protected override void 极境强化初始化()
    {
        极境狂暴频率加成 = 2.5f;
    }

    public override void Update()
    {
        base.Update();
        刷新玩家中毒状态();
    }

    protected override void 执行特殊攻击()
    {
        if (_正在执行技能) return;
        // A zero or negative max HP gives a ratio of 0, which counts as the lowest health and
        // turns on enhanced mode.
        float 血量比例 = true_maxHP > 0 ? (float)true_hp / (float)true_maxHP : 0f;
        float 随机 = Random.value;

        // The first time health is at or below 30%, enhanced mode turns on and every living player
        // is poisoned at 8% per second. The 12-second duration is cut to 10 by 施加玩家中毒.
        if (血量比例 <= 0.3f && !_强化模式)
        {
            _强化模式 = true;
            对所有玩家施加中毒状态(0.08f, 12f);
        }

        // The same roll is used for every branch. At 15% health a roll of 0.15 skips this skill
        // (0.15 is not below 0.10) and falls through to the fang strike band below.
        if (血量比例 <= 0.2f && 随机 < 0.10f)
        {
            执行蛛母之怒();
            return;
        }

        // At or below 60% health the bands are 20% fang, 18% web, 17% spray, 17% hatch and 28%
        // breath. Above 60% they are 25/20/15/20/20.
        if (血量比例 <= 0.6f)
        {
            if (随机 < 0.20f) { 执行毒牙突袭(); return; }
            else if (随机 < 0.38f) { 执行蛛丝缠绕(); return; }
            else if (随机 < 0.55f) { 执行毒液喷射(); return; }
            else if (随机 < 0.72f) { 执行孵化蛛卵(); return; }
            else { 执行剧毒吐息(); return; }
        }
        else
        {
            if (随机 < 0.25f) { 执行毒牙突袭(); return; }
            else if (随机 < 0.45f) { 执行毒液喷射(); return; }
            else if (随机 < 0.60f) { 执行蛛丝缠绕(); return; }
            else if (随机 < 0.80f) { 执行孵化蛛卵(); return; }
            else { 执行剧毒吐息(); return; }
        }
    }

    private void 技能前置准备()
    {
        // Stops any tweens still running on the transform so a leftover move or punch does not
        // fight the new skill's movement.
        transform.DOKill();
        状态 = 角色状态.攻击;
        _正在执行技能 = true;
        开始通用传奇技能演出();
    }

    private void 技能结束恢复()
    {
        _正在执行技能 = false;
        状态 = 角色状态.闲置;
        结束通用传奇技能演出();
    }

    private void 执行毒牙突袭()
    {
        技能前置准备();
        float 缩放值 = 设置?.场景缩放 ?? 1f;
        Vector3 玩家位置 = 获取玩家中心位置();
        // A player exactly on the boss makes a zero vector, and normalized stays zero, so the
        // check below falls back to Vector3.right.
        Vector3 方向 = (玩家位置 - transform.localPosition).normalized;
        if (方向.magnitude < 0.1f) 方向 = Vector3.right;

        // Aims 0.5 times the scene scale past the player so the dash ends just beyond the target.
        Vector3 冲刺终点 = 限制位置范围(玩家位置 + 方向 * 0.5f * 缩放值);
        播放特效(毒液特效预制体, transform.localPosition);

        Sequence 突袭 = DOTween.Sequence();
        突袭.Append(transform.DOLocalMove(冲刺终点, 0.25f).SetEase(Ease.InQuart));
        突袭.AppendCallback(() =>
        {
            播放攻击表现(true);
            安全摄像机震动(0.3f, 0.25f * 缩放值, 20);
            对范围内玩家造成伤害(冲刺终点, 2.8f * 缩放值, _强化模式 ? 0.22f : 0.18f);
            播放特效(毒液特效预制体, 冲刺终点);
            对所有玩家施加中毒状态(_强化模式 ? 0.08f : 0.06f, _强化模式 ? 8f : 5f);
        });
        突袭.AppendInterval(0.6f);
        突袭.OnComplete(() => 技能结束恢复());
    }

    private void 执行毒液喷射()
    {
        技能前置准备();
        float 缩放值 = 设置?.场景缩放 ?? 1f;
        float 单次伤害 = _强化模式 ? 0.16f : 0.13f;
        Sequence 喷射 = DOTween.Sequence();

        // Wind-up: the boss faces the player and squashes before the three hits.
        喷射.AppendCallback(() =>
        {
            设置朝向();
            transform.DOPunchScale(new Vector3(0.3f, -0.15f, 0f), 0.3f, 6, 0.8f);
        });
        喷射.AppendInterval(0.3f);

        喷射.AppendCallback(() =>
        {
            播放攻击表现(false);
            对范围内玩家造成伤害(transform.localPosition, 3.5f * 缩放值, 单次伤害);
            播放特效(毒液特效预制体, transform.localPosition);
        });
        喷射.AppendInterval(0.4f);

        喷射.AppendCallback(() =>
        {
            播放攻击表现(false);
            Vector3 玩家位置 = 获取玩家中心位置();
            对范围内玩家造成伤害(玩家位置, 3f * 缩放值, 单次伤害);
            // The second shot hits the player centre first, then plays a projectile from slightly
            // above the boss to that point, so the arc is for show only.
            播放抛物特效(毒液特效预制体, transform.localPosition + new Vector3(0f, 0.35f * 缩放值, 0f), 玩家位置, 0.42f, 0.9f * 缩放值, Random.Range(-0.8f, 0.8f) * 缩放值, 0.18f, 2.5f, 520f);
        });
        喷射.AppendInterval(0.4f);

        喷射.AppendCallback(() =>
        {
            播放攻击表现(true);
            安全摄像机震动(0.3f, 0.2f * 缩放值, 18);
            执行全屏伤害(_强化模式 ? 0.18f : 0.15f);
            Vector3 玩家位置 = 获取玩家中心位置();
            int 额外毒液 = _强化模式 ? 8 : 6;
            // Venom drops fall at random points around the player centre. They are visual only;
            // the damage came from 执行全屏伤害 above.
            for (int i = 0; i < 额外毒液; i++)
            {
                Vector3 落点 = 玩家位置 + new Vector3(
                    Random.Range(-3.8f, 3.8f),
                    Random.Range(-1.6f, 1.4f),
                    0f) * 缩放值;
                播放坠落特效(毒液特效预制体, 限制位置范围(落点), Random.Range(2.6f, 4.3f) * 缩放值, Random.Range(0.32f, 0.55f), Random.Range(-0.7f, 0.7f) * 缩放值, 0.17f, 2.5f);
            }
            对所有玩家施加中毒状态(_强化模式 ? 0.09f : 0.07f, _强化模式 ? 10f : 6f);
        });
        喷射.AppendInterval(0.5f);
        喷射.OnComplete(() => 技能结束恢复());
    }

    private void 执行蛛丝缠绕()
    {
        技能前置准备();
        float 缩放值 = 设置?.场景缩放 ?? 1f;
        int 蛛网数量 = _强化模式 ? 7 : 5;
        float 单次伤害 = _强化模式 ? 0.18f : 0.14f;

        Sequence 缠绕 = DOTween.Sequence();
        缠绕.AppendCallback(() => { transform.DOPunchScale(Vector3.one * 0.3f, 0.4f, 6, 0.8f); });

        // Each web appears 0.25 s after the one before and hits 1 s after it appears. Each
        // callback uses the position picked in its own loop pass.
        for (int i = 0; i < 蛛网数量; i++)
        {
            Vector3 随机位置 = 限制位置范围(new Vector3(
                Random.Range(-4f, 4f) * 缩放值,
                Random.Range(-2.5f, 1f) * 缩放值,
                0f));

            Vector3 捕获位置 = 随机位置;
            float 出现时间 = 0.3f + i * 0.25f;
            缠绕.InsertCallback(出现时间, () => { 播放特效(蛛网特效预制体, 捕获位置); });
            缠绕.InsertCallback(出现时间 + 1f, () =>
            {
                播放攻击表现(true);
                安全摄像机震动(0.2f, 0.2f * 缩放值, 15);
                对范围内玩家造成伤害(捕获位置, 2.2f * 缩放值, 单次伤害);
                播放特效(孵化特效预制体, 捕获位置);
            });
        }

        // With 5 webs: 0.3 + 1.25 + 1 + 0.5 = 3.05 s. The last hit comes at 0.3 + 4×0.25 + 1 = 2.3
        // s, the sequence already lasts that long, so 0.75 s is appended. Max stops the interval
        // from going negative.
        float 总时间 = 0.3f + 蛛网数量 * 0.25f + 1f + 0.5f;
        缠绕.AppendInterval(Mathf.Max(0f, 总时间 - 缠绕.Duration(false)));
        缠绕.OnComplete(() => 技能结束恢复());
    }

    private void 执行孵化蛛卵()
    {
        技能前置准备();
        float 缩放值 = 设置?.场景缩放 ?? 1f;
        int 爆炸数 = _强化模式 ? 16 : 12;
        float 单次伤害 = _强化模式 ? 0.12f : 0.09f;

        Sequence 孵化 = DOTween.Sequence();
        孵化.AppendCallback(() =>
        {
            // The 1.5 s punch, shake and camera shake match the 1.5 s interval that follows, so
            // the wind-up ends just as the eggs burst.
            transform.DOPunchScale(Vector3.one * 0.4f, 1.5f, 8, 1f);
            transform.DOShakeRotation(1.5f, 12f, 12, 90, true);
            安全摄像机震动(1.5f, 0.12f * 缩放值, 8);
            播放特效(蛛网特效预制体, transform.localPosition);
        });
        孵化.AppendInterval(1.5f);

        孵化.AppendCallback(() =>
        {
            // Undoes any tilt left by the shake before the bursts.
            transform.rotation = Quaternion.identity;
            播放攻击表现(true);
            安全摄像机震动(0.5f, 0.35f * 缩放值, 25);

            // Each burst picks its own random spot and checks for players there, so overlapping
            // bursts can hit the same player more than once.
            for (int i = 0; i < 爆炸数; i++)
            {
                Vector3 随机位置 = 限制位置范围(new Vector3(
                    Random.Range(-5f, 5f) * 缩放值,
                    Random.Range(-2.5f, 1.5f) * 缩放值,
                    0f));
                对范围内玩家造成伤害(随机位置, 1.5f * 缩放值, 单次伤害);
                播放特效(孵化特效预制体, 随机位置);
            }
            对所有玩家施加中毒状态(_强化模式 ? 0.10f : 0.08f, _强化模式 ? 12f : 8f);
        });
        孵化.AppendInterval(0.8f);
        孵化.OnComplete(() => 技能结束恢复());
    }

    private void 执行剧毒吐息()
    {
        技能前置准备();
        float 缩放值 = 设置?.场景缩放 ?? 1f;

        // The boss dashes to the player with the lowest current HP fraction.
        Vector3 低血量玩家位置 = 获取最低血量玩家位置();
        Vector3 攻击位置 = 限制位置范围(低血量玩家位置);

        播放特效(毒液特效预制体, transform.localPosition);

        Sequence 吐息 = DOTween.Sequence();
        吐息.Append(transform.DOLocalMove(攻击位置, 0.15f).SetEase(Ease.InQuart));
        吐息.AppendCallback(() =>
        {
            设置朝向();
            播放盘旋特效(毒液特效预制体, transform.localPosition + new Vector3(0f, 0.3f * 缩放值, 0f), 攻击位置, 0.36f, 0.85f * 缩放值, 0.19f, 2.5f, 680f);

            播放攻击表现(true);
            安全摄像机震动(0.4f, 0.35f * 缩放值, 25);
            对范围内玩家造成伤害(攻击位置, 3.2f * 缩放值, _强化模式 ? 0.36f : 0.28f);
            播放特效(毒液特效预制体, 攻击位置);
            对所有玩家施加中毒状态(_强化模式 ? 0.14f : 0.10f, _强化模式 ? 16f : 10f);
        });
        吐息.AppendInterval(0.8f);
        吐息.OnComplete(() => 技能结束恢复());
    }

    private void 执行蛛母之怒()
    {
        技能前置准备();
        float 缩放值 = 设置?.场景缩放 ?? 1f;
        Vector3 玩家位置 = 获取玩家中心位置();
        Vector3 升空位置 = 限制位置范围(new Vector3(玩家位置.x, 玩家位置.y + 4f * 缩放值, 0f));

        Sequence 蛛母之怒 = DOTween.Sequence();

        // The boss rises 4 units (times scale) above the player centre that was read at the start.
        // The final slam returns to that same saved position, not to where players are later.
        蛛母之怒.Append(transform.DOLocalMove(升空位置, 0.6f).SetEase(Ease.OutQuart));
        蛛母之怒.AppendCallback(() =>
        {
            transform.DOPunchScale(Vector3.one * 0.5f, 1.5f, 8, 1f);
            transform.DOShakeRotation(1.5f, 20f, 20, 90, true);
            安全摄像机震动(1.5f, 0.2f * 缩放值, 15);
            播放特效(蛛网特效预制体, transform.localPosition);
        });
        蛛母之怒.AppendInterval(1.5f);

        // Two screen-wide waves 1 s apart (16%, then 10%), each with falling venom around the
        // players' current centre, which is read again for each wave.
        蛛母之怒.AppendCallback(() =>
        {
            播放攻击表现(false);
            执行全屏伤害(0.16f);
            Vector3 玩家位置2 = 获取玩家中心位置();
            for (int i = 0; i < 6; i++)
            {
                Vector3 落点 = 玩家位置2 + new Vector3(Random.Range(-3.2f, 3.2f), Random.Range(-1.5f, 1.2f), 0f) * 缩放值;
                播放坠落特效(毒液特效预制体, 限制位置范围(落点), Random.Range(2.8f, 4.6f) * 缩放值, Random.Range(0.3f, 0.5f), Random.Range(-0.8f, 0.8f) * 缩放值, 0.16f, 2.5f);
            }
        });
        蛛母之怒.AppendInterval(1f);

        蛛母之怒.AppendCallback(() =>
        {
            播放攻击表现(false);
            执行全屏伤害(0.1f);
            Vector3 玩家位置3 = 获取玩家中心位置();
            for (int i = 0; i < 7; i++)
            {
                Vector3 落点 = 玩家位置3 + new Vector3(Random.Range(-3.6f, 3.6f), Random.Range(-1.8f, 1.4f), 0f) * 缩放值;
                播放坠落特效(毒液特效预制体, 限制位置范围(落点), Random.Range(2.9f, 4.8f) * 缩放值, Random.Range(0.28f, 0.48f), Random.Range(-1f, 1f) * 缩放值, 0.17f, 2.5f);
            }
        });
        蛛母之怒.AppendInterval(1f);

        蛛母之怒.AppendCallback(() =>
        {
            transform.rotation = Quaternion.identity;
            Vector3 最终位置 = 限制位置范围(玩家位置);
            // The 0.25 s move matches the 0.25 s interval after it, so the impact callback fires
            // on landing.
            transform.DOLocalMove(最终位置, 0.25f).SetEase(Ease.InQuart);
            播放特效(孵化特效预制体, transform.localPosition);
        });
        蛛母之怒.AppendInterval(0.25f);

        蛛母之怒.AppendCallback(() =>
        {
            播放攻击表现(true);
            安全摄像机震动(1f, 0.6f * 缩放值, 35);
            执行全屏伤害(_强化模式 ? 0.26f : 0.20f);
            执行击飞效果();
            播放特效(毒液特效预制体, transform.localPosition);
            对所有玩家施加中毒状态(_强化模式 ? 0.16f : 0.12f, _强化模式 ? 18f : 12f);
        });
        蛛母之怒.AppendInterval(2f);
        蛛母之怒.OnComplete(() => 技能结束恢复());
    }

    private void 对所有玩家施加中毒状态(float 每秒伤害百分比, float 持续时间)
    {
        // Poisons nobody before enhanced mode, so the non-enhanced values passed by the skills
        // have no effect.
        if (!_强化模式) return;
        Transform 玩家层 = 层级.Instance?.玩家层;
        if (玩家层 == null) return;
        foreach (Transform 玩家节点 in 玩家层)
        {
            character 玩家 = 玩家节点.GetComponent<character>();
            if (玩家 == null || 玩家.true_hp <= 0L) continue;
            施加玩家中毒(玩家, 每秒伤害百分比, 持续时间);
        }
    }

    private void 施加玩家中毒(character 玩家, float 每秒伤害百分比, float 持续时间)
    {
        if (玩家 == null || 玩家.true_hp <= 0L) return;
        int 实例ID = 玩家.GetInstanceID();
        if (!_中毒玩家表.TryGetValue(实例ID, out 玩家中毒状态 状态))
        {
            状态 = new 玩家中毒状态();
            状态.玩家 = 玩家;
            _中毒玩家表[实例ID] = 状态;
        }
        // Stacking keeps the stronger rate and the longer time, capped at 10 s. For example, 0.06
        // with 3 s left, then hit with 0.08 for 12 s, becomes 0.08 with 10 s. Resetting the timer
        // delays the next tick a full second.
        状态.每秒伤害百分比 = Mathf.Max(状态.每秒伤害百分比, 每秒伤害百分比);
        状态.剩余时间 = Mathf.Min(Mathf.Max(状态.剩余时间, 持续时间), 10f);
        状态.伤害计时器 = 0f;
        同步中毒显示Buff(状态);
    }

    private void 刷新玩家中毒状态()
    {
        if (_中毒玩家表.Count == 0) return;
        _待移除中毒键缓存.Clear();
        foreach (KeyValuePair<int, 玩家中毒状态> 键值 in _中毒玩家表)
        {
            玩家中毒状态 状态 = 键值.Value;
            // Entries for destroyed, dead or inactive players drop their icon and are queued for
            // removal.
            if (状态 == null || 状态.玩家 == null || 状态.玩家.true_hp <= 0L || !状态.玩家.gameObject.activeInHierarchy)
            {
                清理中毒状态表现(状态);
                _待移除中毒键缓存.Add(键值.Key);
                continue;
            }
            状态.剩余时间 -= Time.deltaTime;
            状态.伤害计时器 += Time.deltaTime;
            // Expiry is checked before damage, so a frame that runs out the time deals no final
            // tick.
            if (状态.剩余时间 <= 0f)
            {
                清理中毒状态表现(状态);
                _待移除中毒键缓存.Add(键值.Key);
                continue;
            }
            同步中毒显示Buff(状态);
            // At most one tick per frame. Subtracting 1 instead of setting the timer to zero keeps
            // the leftover fraction, so ticks stay about one second apart.
            if (状态.伤害计时器 >= 1f)
            {
                状态.伤害计时器 -= 1f;
                结算玩家中毒伤害(状态);
            }
        }
        for (int i = 0; i < _待移除中毒键缓存.Count; i++)
        {
            _中毒玩家表.Remove(_待移除中毒键缓存[i]);
        }
    }

    private void 结算玩家中毒伤害(玩家中毒状态 状态)
    {
        if (状态 == null || 状态.玩家 == null || 状态.玩家.true_hp <= 0L) return;
        // Poison lowers true_hp directly, clamped at 0, instead of going through 扣除生命值 like skill
        // hits. It then shows a purple number and sends the same amount as healing to the boss.
        int 伤害 = 计算机制伤害(状态.玩家, 状态.每秒伤害百分比, true, 0.03f);
        if (伤害 <= 0) return;
        long 剩余生命值 = 状态.玩家.true_hp - 伤害;
        状态.玩家.true_hp = 剩余生命值 <= 0L ? 0L : 剩余生命值;
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(状态.玩家.transform.position, 伤害数字.伤害类型.紫色, 伤害.ToString());
        }
        播放毒液吸收粒子(状态.玩家.transform, 伤害);
        if (状态.玩家.true_hp <= 0L) 状态.玩家.开始死亡();
        else 状态.玩家.开始受伤();
    }

    private void 同步中毒显示Buff(玩家中毒状态 状态)
    {
        if (状态 == null || 状态.玩家 == null) return;
        if (GamePlay.Instance == null || GamePlay.Instance.中毒buff == null) return;
        if (状态.玩家.debuff == null) return;
        // The icon is created once under the player's debuff node. Its fields are set again every
        // frame.
        if (状态.显示Buff == null)
        {
            GameObject buff物体 = Instantiate(GamePlay.Instance.中毒buff, 状态.玩家.debuff);
            if (buff物体 != null)
            {
                buff物体.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
                buff物体.transform.localPosition = new Vector3(0f, -0.3f, 0f);
            }
            状态.显示Buff = buff物体 != null ? buff物体.GetComponent<Buff>() : null;
        }
        if (状态.显示Buff == null) return;
        状态.显示Buff.buff名 = "中毒";
        状态.显示Buff.类型 = Buff.buff类型.中毒;
        状态.显示Buff.形式 = Buff.生效形式.持续伤害;
        状态.显示Buff.触发方式 = Buff.buff形式.无效果;
        状态.显示Buff.isDebuff = true;
        状态.显示Buff.触发角色 = 状态.玩家;
        状态.显示Buff.释放角色 = this;
        float 剩余 = Mathf.Min(状态.剩余时间, 10f);
        // Both times are only ever raised here and never lowered, and each is capped at 10 s.
        状态.显示Buff.持续时间 = Mathf.Max(状态.显示Buff.持续时间, 剩余);
        状态.显示Buff.剩余时间 = Mathf.Max(状态.显示Buff.剩余时间, 剩余);
    }

    private void 播放毒液吸收粒子(Transform 玩家, int 回复量)
    {
        // The amount is healed only when the particle reaches the boss, 0.45 s later.
        if (玩家 == null || 回复量 <= 0) return;
        Transform 特效父集 = 层级.Instance != null ? 层级.Instance.子弹层 : null;
        GameObject 粒子根 = new GameObject("毒蛛吸血粒子");
        粒子根.transform.SetParent(特效父集, false);
        粒子根.transform.position = 玩家.position + Vector3.up * 0.5f;
        特效屏蔽工具.标记为特效根(粒子根);

        GameObject 外圈 = BOSS_VFX辅助.创建2D粒子("外圈", BOSS_VFX辅助.获取圆形精灵(), new Color(0.25f, 1f, 0.35f, 0.35f), 0.35f, 粒子根.transform, Vector3.zero, 14);
        GameObject 内核 = BOSS_VFX辅助.创建2D粒子("内核", BOSS_VFX辅助.获取圆形精灵(), new Color(0.55f, 1f, 0.65f, 1f), 0.16f, 粒子根.transform, Vector3.zero, 15);

        Vector3 目标 = transform.position + Vector3.up * 0.8f;
        // SetLink ties each tween to the particle root, so the tweens stop if the root is
        // destroyed.
        粒子根.transform.DOMove(目标, 0.45f).SetEase(Ease.InQuad).SetLink(粒子根).OnComplete(() =>
        {
            回复传奇BOSS固定值(回复量, true);
            播放特效(孵化特效预制体 != null ? 孵化特效预制体 : 毒液特效预制体, transform.localPosition);
            if (粒子根 != null) Destroy(粒子根);
        });
        外圈.transform.DOScale(0.12f, 0.45f).SetEase(Ease.InQuad).SetLink(粒子根);
        内核.transform.DOScale(0.08f, 0.45f).SetEase(Ease.InQuad).SetLink(粒子根);
        SpriteRenderer 外圈渲染 = 外圈.GetComponent<SpriteRenderer>();
        SpriteRenderer 内核渲染 = 内核.GetComponent<SpriteRenderer>();
        if (外圈渲染 != null) 外圈渲染.DOFade(0f, 0.45f).SetEase(Ease.OutQuad).SetLink(粒子根);
        if (内核渲染 != null) 内核渲染.DOFade(0f, 0.45f).SetEase(Ease.OutQuad).SetLink(粒子根);
        // Destroys the root after 1 s even if the completion callback never runs.
        Destroy(粒子根, 1f);
    }

    private void 清理中毒状态表现(玩家中毒状态 状态)
    {
        if (状态 == null || 状态.显示Buff == null) return;
        // Destroys the icon object and clears the reference so that a later sync creates a new
        // one.
        Destroy(状态.显示Buff.gameObject);
        状态.显示Buff = null;
    }

    public override void OnDestroy()
    {
        // Removes every poison icon this boss made, since they are children of the players and
        // would otherwise stay after the boss is gone.
        foreach (KeyValuePair<int, 玩家中毒状态> 键值 in _中毒玩家表)
        {
            清理中毒状态表现(键值.Value);
        }
        _中毒玩家表.Clear();
        _待移除中毒键缓存.Clear();
        base.OnDestroy();
    }

    private Vector3 获取最低血量玩家位置()
    {
        Transform 玩家层 = 层级.Instance?.玩家层;
        if (玩家层 == null || 玩家层.childCount == 0) return 获取玩家中心位置();
        float 最低血量比例 = float.MaxValue;
        Vector3 目标位置 = 获取玩家中心位置();
        foreach (Transform 玩家 in 玩家层)
        {
            character c = 玩家.GetComponent<character>();
            // Skips players without a component, players whose 允许行为 is off, and players with no
            // max HP. If none qualify, the player centre is used.
            if (c == null || !c.允许行为 || c.true_maxHP <= 0) continue;
            float 比例 = (float)c.true_hp / (float)c.true_maxHP;
            if (比例 < 最低血量比例) { 最低血量比例 = 比例; 目标位置 = 玩家.localPosition; }
        }
        return 目标位置;
    }

    private void 对范围内玩家造成伤害(Vector3 中心, float 半径, float 伤害百分比)
    {
        List<character> 目标 = 选择AOE目标_范围(中心, 半径, 3);
        for (int i = 0; i < 目标.Count; i++)
        {
            character c = 目标[i];
            if (c == null) continue;
            // Each target takes the given fraction through 计算机制伤害 and 扣除生命值, and its number is
            // shown with the crit style.
            int 单次伤害 = 计算机制伤害(c, 伤害百分比, true, 0.03f);
            c.扣除生命值(单次伤害, this);
            GamePlay.Instance.发射飞字(c.transform.position, 伤害数字.伤害类型.暴击, 单次伤害.ToString());
        }
    }

    private void 播放特效(GameObject 特效预制体, Vector3 局部位置)
    {
        播放传奇主题特效(特效预制体, 局部位置, 0.2f, 2.5f);
    }
}
