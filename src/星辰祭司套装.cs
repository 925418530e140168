/*
 * Gives a set bonus whose strength depends on 套装件数: a flat 20% healing-received bonus from one
 * piece, and a meteor damage multiplier that steps through 10/30/60/100%. A caller first asks
 * 尝试召唤流星 with an overflow amount, which enforces a 0.3-second cooldown, and then calls 释放流星. That
 * starts a coroutine which flies a star effect to the caster's current target in 0.25 s and plays
 * a 0.45 s explosion, and only then applies damage. The three-, four- and five-piece overrides
 * fill the localized growth text with the matching percentage.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// 星辰祭司套装效果
/// - 1件：受治疗效果提升20%
/// - 流星伤害倍率：1件10%，3件30%，4件60%，5件100%
/// </summary>
public class 星辰祭司套装 : 套装效果
{
    /// <summary>
    /// Not serialized, so it starts at 0 on each load, and calls made while Time.time is still
    /// under 0.3 s are refused.
    /// </summary>
    [NonSerialized]
    public float 上次流星时间;

    /// <summary>
    /// Returns a fraction rather than a percentage; applying it is left to the caller.
    /// </summary>
    public float 获取受治疗加成()
    {
        if (套装件数 >= 1) return 0.20f;
        return 0f;
    }

    /// <summary>
    /// Checks run from the highest tier down and the first match wins, so 2 pieces fall to the
    /// 1-piece 0.10 and a count of 0 or below gives 0.
    /// </summary>
    public float 获取流星伤害倍率()
    {
        if (套装件数 >= 5) return 1.00f;
        if (套装件数 >= 4) return 0.60f;
        if (套装件数 >= 3) return 0.30f;
        if (套装件数 >= 1) return 0.10f;
        return 0f;
    }

    public float 获取流星CD()
    {
        return 0.3f;
    }

    /// <summary>
    /// 尝试召唤流星（0.3秒冷却）
    /// </summary>
    public bool 尝试召唤流星(int 溢出量)
    {
        // The overflow amount only gates the call: any positive value passes, and its size never
        // reaches the damage.
        if (套装件数 < 1) return false;
        if (溢出量 <= 0) return false;

        // 冷却检查
        if (Time.time - 上次流星时间 < 获取流星CD()) return false;
        // The timestamp moves only on success, so refused calls do not extend the cooldown. If a
        // meteor succeeds at 5.0, a call at 5.2 is refused and one at 5.3 passes.
        上次流星时间 = Time.time;

        return true;
    }

    /// <summary>
    /// 计算流星伤害
    /// </summary>
    public int 计算流星伤害()
    {
        if (释放人 == null) return 0;

        // Example: with min 100 and max 200 magic damage the average is 150, and at 4 pieces
        // (0.60) the value passed for rounding is 90.
        return character.安全四舍五入到Int(character.获取安全平均值(释放人.true_最小魔法伤害, 释放人.true_最大魔法伤害) * 获取流星伤害倍率());
    }

    /// <summary>
    /// 释放流星到当前目标
    /// </summary>
    public void 释放流星()
    {
        if (释放人 == null) return;

        // The target is read when the meteor is released, so damage goes to whoever was targeted
        // then, even if the caster retargets during flight.
        GameObject target = 释放人.目标;
        if (target == null) return;

        character targetComp = target.GetComponent<character>();
        Vector3 targetPos = target.transform.position;

        // 在目标上方随机偏移位置生成流星
        Vector3 meteorStart = targetPos + new Vector3(UnityEngine.Random.Range(0.5f, 1f), UnityEngine.Random.Range(0.8f, 1.2f), 0);

        StartCoroutine(流星动画(meteorStart, targetPos, targetComp));
    }

    // ===== 流星动画特效系统 =====

    private IEnumerator 流星动画(Vector3 起点, Vector3 终点, character 目标角色)
    {
        GameObject meteor = AffixVFXHelper.创建统一特效容器("星辰流星", 起点);
        if (meteor == null) yield break;

        // A 2 s backstop destruction; if it fires first, the flight loop ends on meteor == null
        // and the explosion falls back to the planned end point.
        Destroy(meteor, 2f);

        // ---- 核心：旋转星形 ----
        var core = BOSS_VFX辅助.创建2D粒子("核心", BOSS_VFX辅助.获取星形精灵(),
            new Color(1f, 1f, 0.85f, 1f), 0.14f, meteor.transform, Vector3.zero, 16);

        // ---- 光晕层 ----
        BOSS_VFX辅助.创建2D粒子("光晕", BOSS_VFX辅助.获取圆形精灵(),
            new Color(1f, 0.8f, 0.2f, 0.7f), 0.20f, meteor.transform, Vector3.zero, 15);

        // ---- 拖尾方向 ----
        Vector2 飞行方向 = (终点 - 起点).normalized;
        // Rotating the container so its x-axis points along the flight puts the tail, at local x
        // -0.18, behind the core.
        float 飞行角度 = Mathf.Atan2(飞行方向.y, 飞行方向.x) * Mathf.Rad2Deg;
        meteor.transform.rotation = Quaternion.Euler(0, 0, 飞行角度);

        // ---- 彗星粒子 ----
        var 彗尾 = BOSS_VFX辅助.创建2D粒子("彗尾", BOSS_VFX辅助.获取圆形精灵(),
            new Color(1f, 0.75f, 0.2f, 0.55f), 0.16f, meteor.transform, new Vector3(-0.18f, 0, 0), 14);
        if (彗尾 != null)
        {
            彗尾.transform.localScale = new Vector3(0.45f, 0.12f, 1f);
        }

        // ---- 飞行动画 ----
        float 飞行时间 = 0.25f;
        bool 已到达 = false;
        // SetLink kills the tween if the meteor is destroyed, so the loop also checks for null
        // rather than relying only on OnComplete.
        meteor.transform.DOMove(终点, 飞行时间).SetEase(Ease.InQuad).SetLink(meteor).OnComplete(() => { 已到达 = true; });

        Color meteorGold = new Color(1f, 0.85f, 0.2f, 0.9f);
        float 拖尾计时 = 0f;

        while (!已到达 && meteor != null)
        {
            // 核心自旋
            if (core != null)
            {
                core.transform.Rotate(0, 0, 600f * Time.deltaTime);
            }

            // 彗尾脉动
            if (彗尾 != null)
            {
                Color c = 彗尾.GetComponent<SpriteRenderer>().color;
                c.a = Mathf.Lerp(0.4f, 0.7f, (Mathf.Sin(Time.time * 20f) + 1f) * 0.5f);
                彗尾.GetComponent<SpriteRenderer>().color = c;
            }

            // 拖尾碎片
            拖尾计时 += Time.deltaTime;
            // Spawns a fragment about every 12 ms; resetting the timer to 0 drops the remainder,
            // so a frame spawns at most one.
            if (拖尾计时 >= 0.012f)
            {
                拖尾计时 = 0f;
                生成拖尾(meteor.transform.position, 飞行方向, meteorGold);
            }

            yield return null;
        }

        // Damage is applied only after the explosion coroutine finishes, about 0.45 s after
        // impact.
        Vector3 爆炸位置 = meteor != null ? meteor.transform.position : 终点;
        if (meteor != null) Destroy(meteor);

        // ---- 撞击爆炸 ----
        yield return StartCoroutine(流星爆炸(爆炸位置));

        // ---- 造成伤害 ----
        造成流星伤害(爆炸位置, 目标角色);
    }

    /// <summary>
    /// 生成拖尾粒子
    /// </summary>
    private void 生成拖尾(Vector3 位置, Vector3 方向, Color 颜色)
    {
        // Fragments are separate objects rather than children, so they keep fading after the
        // meteor is destroyed.
        var trail = AffixVFXHelper.创建统一特效容器("拖尾", 位置);
        if (trail == null) return;

        float 长度 = UnityEngine.Random.Range(0.12f, 0.22f);
        float 宽度 = UnityEngine.Random.Range(0.03f, 0.06f);
        trail.transform.localScale = new Vector3(长度, 宽度, 1);

        float 角度 = Mathf.Atan2(方向.y, 方向.x) * Mathf.Rad2Deg;
        trail.transform.rotation = Quaternion.Euler(0, 0, 角度);
        // Pushes the fragment back along the flight direction by 0.03 to 0.08 so it sits behind
        // the meteor.
        trail.transform.position -= 方向 * UnityEngine.Random.Range(0.03f, 0.08f);

        SpriteRenderer sr = trail.AddComponent<SpriteRenderer>();
        sr.sprite = BOSS_VFX辅助.获取圆形精灵();
        sr.color = new Color(颜色.r, 颜色.g * 0.95f, 颜色.b * 0.85f, 0.8f);
        sr.sortingOrder = 13;

        sr.DOFade(0f, 0.22f).SetLink(trail);
        trail.transform.DOMove(trail.transform.position - 方向 * 0.12f, 0.22f).SetEase(Ease.OutQuad).SetLink(trail);
        // The y scale shrinks to 0 while the length grows by 1.2x, and the fragment is destroyed
        // when this 0.22 s scale tween completes.
        trail.transform.DOScale(new Vector3(长度 * 1.2f, 0, 1), 0.22f).SetEase(Ease.OutQuad).SetLink(trail).OnComplete(() => Destroy(trail));
    }

    /// <summary>
    /// 流星撞击爆炸-嘲讽金风格
    /// </summary>
    private IEnumerator 流星爆炸(Vector3 位置)
    {
        GameObject boom = AffixVFXHelper.创建统一特效容器("流星爆炸", 位置);
        if (boom == null) yield break;

        // 白金闪光
        var flash = BOSS_VFX辅助.创建2D粒子("闪光", BOSS_VFX辅助.获取星形精灵(),
            new Color(1f, 1f, 0.8f, 1f), 0.35f, boom.transform, Vector3.zero, 17);
        SpriteRenderer flashSR = flash.GetComponent<SpriteRenderer>();

        // 金色光环
        var ring = BOSS_VFX辅助.创建2D粒子("光环", BOSS_VFX辅助.获取圆形精灵(),
            new Color(1f, 0.85f, 0.2f, 0.6f), 0.10f, boom.transform, Vector3.zero, 15);
        SpriteRenderer ringSR = ring.GetComponent<SpriteRenderer>();

        flash.transform.DOScale(0.05f, 0.4f).SetEase(Ease.OutQuad).SetLink(boom);
        flash.transform.DORotate(new Vector3(0, 0, 180), 0.4f, RotateMode.FastBeyond360).SetLink(boom);
        flashSR.DOFade(0f, 0.4f).SetLink(boom);

        ring.transform.DOScale(0.6f, 0.35f).SetEase(Ease.OutQuad).SetLink(boom);
        ringSR.DOFade(0f, 0.35f).SetLink(boom);

        // 碎片星光
        for (int i = 0; i < 10; i++)
        {
            // Ten shards spaced 36° apart with ±12° jitter; for i = 3 the angle lands between 96°
            // and 120°.
            float angle = (36f * i + UnityEngine.Random.Range(-12f, 12f)) * Mathf.Deg2Rad;
            Vector3 dir = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);

            Color debrisColor = Color.Lerp(new Color(1f, 0.85f, 0.2f), new Color(1f, 0.6f, 0.1f), UnityEngine.Random.value);
            debrisColor.a = 0.9f;

            var p = BOSS_VFX辅助.创建2D粒子("碎片", BOSS_VFX辅助.获取星形精灵(),
                debrisColor, UnityEngine.Random.Range(0.03f, 0.06f), boom.transform, Vector3.zero, 16);
            SpriteRenderer sr = p.GetComponent<SpriteRenderer>();

            Vector3 targetPos = dir * UnityEngine.Random.Range(0.2f, 0.5f);

            p.transform.DOLocalMove(targetPos, 0.35f).SetEase(Ease.OutQuad).SetLink(boom);
            p.transform.DORotate(new Vector3(0, 0, UnityEngine.Random.Range(180f, 360f)), 0.35f, RotateMode.FastBeyond360).SetLink(boom);
            sr.DOFade(0f, 0.35f).SetLink(boom);
        }

        // 0.45 s outlasts the longest tween (0.4 s), so every tween linked to boom ends before
        // boom is destroyed.
        yield return new WaitForSeconds(0.45f);
        Destroy(boom);
    }

    /// <summary>
    /// 流星伤害结算
    /// </summary>
    private void 造成流星伤害(Vector3 位置, character 主目标)
    {
        int damage = 计算流星伤害();
        if (damage <= 0) return;
        if (释放人 == null) return;

        // A target that died or was lost during the flight takes no damage.
        if (主目标 == null || 主目标.true_hp <= 0) return;

        int finalDamage = character.计算防御后伤害(主目标, damage, 释放人, 150f, -1, true);
        if (finalDamage > 0)
        {
            SkillBase 统计技能 = 释放人 != null ? 释放人.当前待施法技能 : null;
            // The damage record uses the caster's pending skill name when one is set and
            // non-empty, otherwise "星辰流星".
            string 统计来源 = 统计技能 != null && !string.IsNullOrEmpty(统计技能.技能名)
                ? 统计技能.技能名
                : "星辰流星";
            伤害统计工具.记录伤害(释放人, 主目标, finalDamage, 统计来源, false, 统计技能, 0, null, character.职业.刺客);
            // The subtraction is done in long and clamped at 0 before narrowing back to int.
            long newHp = 主目标.true_hp - finalDamage;
            主目标.true_hp = (int)(newHp > 0 ? newHp : 0);

            // 发射飞字
            if (GamePlay.Instance != null)
            {
                GamePlay.Instance.发射飞字(主目标.transform.position, 伤害数字.伤害类型.普通, finalDamage.ToString());
            }

            // Killing blows set the killer before starting death; otherwise the hurt reaction
            // plays.
            if (主目标.true_hp <= 0)
            {
                主目标.凶手 = 释放人;
                主目标.开始死亡();
            }
            else
            {
                主目标.开始受伤();
            }
        }
    }

    /// <summary>
    /// Stopping coroutines cancels meteors still in flight, so those meteors never reach the damage
    /// step.
    /// </summary>
    void OnDisable()
    {
        StopAllCoroutines();
    }

    void OnDestroy()
    {
        StopAllCoroutines();
    }

    public override void 主描述刷新()
    {
        string 基础描述 = I2.Loc.LocalizationManager.GetTranslation("套装_星辰祭司_基础");
        主描述 = 基础描述 ?? string.Empty;
    }

    public override void 三件效果()
    {
        string 成长描述 = I2.Loc.LocalizationManager.GetTranslation("套装_星辰祭司_成长");
        // The growth text's first format slot receives 30, the three-piece multiplier as a
        // percentage.
        三件描述 = string.Format(成长描述 ?? string.Empty, 30);
    }

    public override void 四件效果()
    {
        string 成长描述 = I2.Loc.LocalizationManager.GetTranslation("套装_星辰祭司_成长");
        四件描述 = string.Format(成长描述 ?? string.Empty, 60);
    }

    public override void 五件效果()
    {
        string 成长描述 = I2.Loc.LocalizationManager.GetTranslation("套装_星辰祭司_成长");
        五件描述 = string.Format(成长描述 ?? string.Empty, 100);
    }
}
