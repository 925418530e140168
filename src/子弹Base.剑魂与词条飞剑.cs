/*
 * Launches flying swords for weapon entries and moves each one along a curved DOTween path. Every
 * frame of the flight it rotates the sword toward its heading and runs 特殊子弹base hit detection.
 * Cleanup runs once, either when the path completes or when the tween is killed. 尝试触发剑魂飞剑 decides
 * when a 剑魂 sword fires, using a per-caster cooldown and a chance that builds up after each miss,
 * then hands off to 触发飞剑. 延迟计算 applies level, passive and talent adjustments to a bullet shortly
 * after it spawns. The talent helpers compute freeze checks, bonus damage, and the heals or MP
 * gains tied to buffs and skills.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using System;

/// <summary>
/// 子弹基础脚本 - 处理各种投射物
/// </summary>
public partial class 子弹Base : MonoBehaviour
{
    #region 剑魂受控飞剑辅助

    /// <summary>
    /// 为剑魂受控飞剑准备运动链路与可视链路。
    /// </summary>
    private void 配置为剑魂受控飞剑(GameObject 飞剑对象)
    {
        // Makes the sword a kinematic trigger with no velocity or gravity so that only the path
        // tween moves it. It also forces every sprite fully opaque in case a reused object was
        // left faded.
        if (飞剑对象 == null) return;

        Rigidbody2D rb = 飞剑对象.GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            rb.angularVelocity = 0f;
            rb.gravityScale = 0f;
            rb.bodyType = RigidbodyType2D.Kinematic;
            rb.simulated = true;
        }

        Collider2D[] 碰撞体列表 = 飞剑对象.GetComponentsInChildren<Collider2D>(true);
        for (int i = 0; i < 碰撞体列表.Length; i++)
        {
            if (碰撞体列表[i] == null) continue;
            碰撞体列表[i].enabled = true;
            碰撞体列表[i].isTrigger = true;
        }

        SpriteRenderer[] 精灵列表 = 飞剑对象.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < 精灵列表.Length; i++)
        {
            SpriteRenderer 精灵 = 精灵列表[i];
            if (精灵 == null) continue;
            精灵.enabled = true;
            Color 颜色 = 精灵.color;
            if (颜色.a < 1f)
            {
                颜色.a = 1f;
                精灵.color = 颜色;
            }
        }

        统一飞剑渲染层级(飞剑对象, -1);
    }
    #endregion
    #region 词条飞剑辅助

    private void 触发飞剑(character 释放者, character 目标, SkillBase 技能, 词条base 词条)
    {
        // Returns with no swords if the caster, the entry or either singleton is missing.
        if (释放者 == null || 词条 == null || GamePlay.Instance == null || 层级.Instance == null) return;

        // 伤害归属始终是释放者；被剑来掠夺时只替换飞剑的生成来源。
        character 属性来源角色 = 释放者;
        character 剑来归属角色 = 获取剑来归属角色();
        if (剑来归属角色 != null && 幻化效果辅助.是否可被剑来掠夺飞剑(释放者, 剑来归属角色))
        {
            属性来源角色 = 剑来归属角色;
        }

        bool 是剑魂飞剑 = 词条.词条名称 == "武器词条_剑魂";
        bool 是万剑归宗飞剑 = 词条.词条名称 == "词条_万剑归宗";
        int 投射数 = 1;
        if (是剑魂飞剑)
        {
            词条base 最高剑神词条 = 释放者.获取最高数值词条("词条_剑神");
            if (最高剑神词条 != null)
            {
                // The highest 剑神 value adds swords after rounding: a value of 2.4 gives 2 extra,
                // so 3 in total.
                int 剑神额外飞剑数 = Mathf.Max(0, Mathf.RoundToInt(最高剑神词条.属性增伤百分比));
                投射数 += 剑神额外飞剑数;
            }
        }
        int 飞剑上限 = 0;
        if (是剑魂飞剑)
        {
            飞剑上限 = 10;
        }
        else if (是万剑归宗飞剑)
        {
            飞剑上限 = 10;
        }
        // Both named sword types are capped at 10. For example, with 8 already counted and 3
        // requested, only 2 are launched, and none are launched once the remaining allowance
        // reaches 0.
        if (飞剑上限 > 0)
        {
            int 当前数量 = 是剑魂飞剑
                ? 获取场上剑魂飞剑数量(释放者)
                : 获取场上万剑归宗飞剑数量(释放者);
            int 剩余额度 = 飞剑上限 - 当前数量;
            if (剩余额度 <= 0) return;
            投射数 = Mathf.Min(投射数, 剩余额度);
        }
        GameObject 模板预制体 = 获取飞剑预制体(词条);
        for (int i = 0; i < 投射数; i++)
        {
            // 为每把飞剑创建独立的局部变量，避免闭包捕获循环变量
            bool local_是剑魂飞剑 = 是剑魂飞剑;
            bool local_是万剑归宗飞剑 = 是万剑归宗飞剑;
            GameObject local_飞剑对象 = null;
            bool local_使用对象池回收 = false;
            bool local_是临时飞剑 = false;
            特殊子弹base local_特殊子弹 = null;

            // 剑魂 and 万剑归宗 swords are always freshly built, tinted temporary objects and are never
            // taken from the pool.
            if (local_是剑魂飞剑 || local_是万剑归宗飞剑)
            {
                Color 本体颜色 = local_是剑魂飞剑
                    ? new Color(1f, 0.93f, 0.55f, 0.95f)
                    : new Color(0.56f, 0.94f, 1f, 0.92f);
                Color 拖尾颜色 = local_是剑魂飞剑
                    ? new Color(1f, 0.4f, 0.12f, 0.05f)
                    : new Color(0.2f, 0.55f, 1f, 0.04f);
                string 对象名称 = local_是剑魂飞剑 ? "剑魂飞剑_临时" : "万剑归宗飞剑_临时";
                local_飞剑对象 = 创建临时飞剑对象(
                    属性来源角色,
                    模板预制体,
                    对象名称,
                    本体颜色,
                    拖尾颜色);

                // A failed creation breaks out of the loop, so the remaining swords in this
                // trigger are skipped as well.
                if (local_飞剑对象 == null) break;

                local_特殊子弹 = local_飞剑对象.GetComponent<特殊子弹base>();
                local_使用对象池回收 = false;
                local_是临时飞剑 = true;
            }
            else if (模板预制体 != null)
            {
                local_飞剑对象 = 子弹对象池辅助.创建子弹(
                    模板预制体,
                    属性来源角色.transform.position,
                    Quaternion.identity,
                    层级.Instance.子弹层);

                // 剑魂飞剑代表角色本体，这里额外断开原子弹组件，防止视觉特效与真实伤害判定重复叠加。
                if (local_飞剑对象 != null)
                {
                    local_使用对象池回收 = true;
                    local_特殊子弹 = local_飞剑对象.GetComponent<特殊子弹base>();
                    // A pooled object without 特殊子弹base is returned to the pool and replaced by a
                    // fresh instance. Its own 子弹Base is marked destroyed, disabled and removed so
                    // that only the sword logic acts on it.
                    if (local_特殊子弹 == null)
                    {
                        子弹对象池辅助.归还子弹(local_飞剑对象);
                        local_飞剑对象 = Instantiate(模板预制体, 属性来源角色.transform.position, Quaternion.identity, 层级.Instance.子弹层);
                        if (local_飞剑对象 == null) break;
                        local_使用对象池回收 = false;
                        local_特殊子弹 = local_飞剑对象.GetComponent<特殊子弹base>();
                        if (local_特殊子弹 == null)
                        {
                            local_特殊子弹 = local_飞剑对象.AddComponent<特殊子弹base>();
                        }
                        子弹Base 兼容子弹 = local_飞剑对象.GetComponent<子弹Base>();
                        if (兼容子弹 != null)
                        {
                            兼容子弹.已销毁 = true;
                            兼容子弹.enabled = false;
                            Destroy(兼容子弹);
                        }
                    }
                }
            }

            // Every path that produced nothing falls back to a temporary object.
            if (local_飞剑对象 == null)
            {
                local_飞剑对象 = 创建临时飞剑对象(
                    属性来源角色,
                    模板预制体,
                    "剑魂飞剑_临时",
                    null,
                    null);
                if (local_飞剑对象 == null) break;
                local_特殊子弹 = local_飞剑对象.GetComponent<特殊子弹base>();
                local_使用对象池回收 = false;
                local_是临时飞剑 = true;
            }

            配置为剑魂受控飞剑(local_飞剑对象);
            特效屏蔽工具.标记为特效根(local_飞剑对象);

            // This return leaves the method, so any swords not yet launched in this trigger are
            // also dropped.
            if (local_特殊子弹 == null)
            {
                if (local_使用对象池回收)
                {
                    子弹对象池辅助.归还子弹(local_飞剑对象);
                }
                else
                {
                    Destroy(local_飞剑对象);
                }
                return;
            }

            // 对象池复用的飞剑上若仍带有子弹Base，先停用，回收前再恢复。
            子弹Base local_兼容子弹组件 = local_飞剑对象.GetComponent<子弹Base>();
            bool local_回收前恢复子弹组件 = false;
            // A pooled object keeps 子弹Base disabled during flight, and cleanup re-enables it
            // before returning the object, so the next user of the pool gets a working bullet.
            if (local_兼容子弹组件 != null && local_使用对象池回收)
            {
                local_回收前恢复子弹组件 = true;
                local_兼容子弹组件.已销毁 = true;
                local_兼容子弹组件.enabled = false;
            }

            local_特殊子弹.释放人 = 释放者;
            local_特殊子弹.技能名 = 词条.词条名称 == "武器词条_剑魂"
                ? "剑魂飞剑"
                : (是万剑归宗飞剑 ? "万剑归宗飞剑" : (技能 != null && !string.IsNullOrEmpty(技能.技能名) ? 技能.技能名 : "飞剑"));

            // Damage starts from the caster's average physical damage and switches to average
            // magic damage for magic skills or for 剑魂 entries with 自定义布尔 set. That base is then
            // scaled by 自定义浮点一.
            float 词条伤害基数 = (float)character.获取安全平均值(释放者.true_最大物理伤害, 释放者.true_最小物理伤害);
            if ((技能 != null && 技能.类型 == SkillBase.技能类型.魔法) ||
                (词条.词条名称 == "武器词条_剑魂" && 词条.自定义布尔))
            {
                词条伤害基数 = (float)character.获取安全平均值(释放者.true_最大魔法伤害, 释放者.true_最小魔法伤害);
            }
            local_特殊子弹.伤害值 = 安全四舍五入伤害((double)词条伤害基数 * 词条.自定义浮点一, 1);

            Vector3 起点 = local_飞剑对象.transform.position;
            Vector3 终点;
            // The end point is chosen in order: the given target, the caster's current target, the
            // nearest enemy, and finally a point 10 scaled units to the right.
            if (目标 != null)
            {
                终点 = 目标.transform.position;
            }
            else if (释放者.目标 != null)
            {
                终点 = 释放者.目标.transform.position;
            }
            else
            {
                GameObject 敌人 = 查找最近敌人(释放者);
                终点 = 敌人 != null
                    ? 敌人.transform.position
                    : 起点 + Vector3.right * 10f * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放;
            }

            float 场景缩放 = 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放;

            Vector3[] waypoints;
            float 飞行时间;
            Ease 缓动;

            if (local_是剑魂飞剑)
            {
                waypoints = 构建飞剑曲线路径(
                    起点, 终点, 场景缩放,
                    0.84f, 1.26f, 0.27f, 0.57f,
                    0.108f, 0.27f,
                    0.9f);
                飞行时间 = UnityEngine.Random.Range(0.68f, 0.9f); // 比普通运动快
                缓动 = Ease.InOutSine;
            }
            else if (local_是万剑归宗飞剑)
            {
                waypoints = 构建飞剑曲线路径(
                    起点, 终点, 场景缩放,
                    0.72f, 1.08f, 0.22f, 0.48f,
                    0.08f, 0.22f,
                    1.1f);
                飞行时间 = UnityEngine.Random.Range(0.6f, 0.78f);
                缓动 = Ease.InOutSine;
            }
            else
            {
                // The default path bends through two jittered control points. For example, from
                // (0,0) to (10,0) at scale 1, the first lands near x 2.5–3.5, y 0.5–1.5 and the
                // second near x 6.2–7.8, y -0.5–1.
                waypoints = new Vector3[4]
                {
                    起点,
                    Vector3.zero,
                    Vector3.zero,
                    终点
                };
                waypoints[1] = Vector3.Lerp(起点, 终点, 0.30f);
                waypoints[1].y += UnityEngine.Random.Range(0.5f, 1.5f) * 场景缩放;
                waypoints[1].x += UnityEngine.Random.Range(-0.5f, 0.5f) * 场景缩放;
                waypoints[2] = Vector3.Lerp(起点, 终点, 0.70f);
                waypoints[2].y += UnityEngine.Random.Range(-0.5f, 1.0f) * 场景缩放;
                waypoints[2].x += UnityEngine.Random.Range(-0.8f, 0.8f) * 场景缩放;
                waypoints[3] = 终点;
                飞行时间 = 1.5f;
                缓动 = Ease.InOutQuad;
            }

            bool local_已清理飞剑 = false;
            // SetLink kills the tween when the object is destroyed. OnComplete settles with a
            // final landing hit check, while OnKill only cleans up.
            var 路径动画 = local_飞剑对象.transform.DOPath(
                waypoints,
                飞行时间,
                PathType.CatmullRom,
                PathMode.Full3D,
                10,
                null
            ).SetEase(缓动).SetLink(local_飞剑对象).OnComplete(local_回调OnComplete).OnKill(local_回调OnKill);

            // Captured before OnUpdate is attached so that the first update has a previous
            // position to measure the heading against.
            Vector3 local_上一帧位置 = local_飞剑对象.transform.position;
            路径动画.OnUpdate(local_回调OnUpdate);

            // Target scale is 0.5 for temporary objects and 0.8 otherwise. A temporary 剑魂 sword
            // becomes 0.59, starts at 72% of that (about 0.425), pops to 1.16 times that target in
            // 0.18 s, and then eases back.
            Vector3 local_目标缩放 = local_是临时飞剑 ? Vector3.one * 0.5f : Vector3.one * 0.8f;
            if (local_是剑魂飞剑)
            {
                // 词条飞剑需要更大的视觉压迫感，但伤害并未改变。
                local_目标缩放 *= 1.18f;
            }
            else if (local_是万剑归宗飞剑)
            {
                local_目标缩放 *= 1.08f;
            }

            Vector3 一开始的缩放 = local_是剑魂飞剑 ? local_目标缩放 * 0.72f : local_目标缩放 * 0.85f;
            local_飞剑对象.transform.localScale = 一开始的缩放;
            local_飞剑对象.transform.DOScale(local_目标缩放 * (local_是剑魂飞剑 ? 1.16f : 1.08f), local_是剑魂飞剑 ? 0.18f : 0.12f).SetEase(local_是剑魂飞剑 ? Ease.OutSine : Ease.OutQuad).SetLink(local_飞剑对象).OnComplete(local_回调OnUpdateScale);

            // OnComplete 与 OnKill 共用清理：只执行一次，只有正常飞完才做落点命中判定。
            void local_结算命中并清理(bool 结算落点命中)
            {
                // DOTween also fires OnKill after a completed tween is auto-killed; this flag
                // keeps that second call from running the cleanup again.
                if (local_已清理飞剑) return;
                local_已清理飞剑 = true;
                if (local_飞剑对象 == null) return;

                if (结算落点命中 && local_特殊子弹 != null)
                {
                    local_特殊子弹.强制落点命中检测();
                }

                if (local_使用对象池回收)
                {
                    if (local_回收前恢复子弹组件 && local_兼容子弹组件 != null)
                    {
                        local_兼容子弹组件.已销毁 = false;
                        local_兼容子弹组件.enabled = true;
                    }
                    子弹对象池辅助.归还子弹(local_飞剑对象);
                }
                else if (local_是临时飞剑)
                {
                    回收临时飞剑对象(local_飞剑对象);
                }
                else
                {
                    Destroy(local_飞剑对象);
                }
            }

            void local_回调OnComplete() { local_结算命中并清理(true); }

            void local_回调OnKill() { local_结算命中并清理(false); }

            // 飞行中朝向速度方向，并沿途检测命中。
            void local_回调OnUpdate()
            {
                if (local_飞剑对象 == null) return;
                Vector3 飞剑位置 = local_飞剑对象.transform.position;
                // The heading comes from the position change since the last frame. If the sword
                // did not move, the rotation is left as it was.
                Vector3 速度方向 = (飞剑位置 - local_上一帧位置).normalized;
                if (速度方向 != Vector3.zero)
                {
                    float angle = Mathf.Atan2(速度方向.y, 速度方向.x) * Mathf.Rad2Deg;
                    local_飞剑对象.transform.rotation = Quaternion.Euler(0f, 0f, angle);
                }
                if (local_特殊子弹 != null)
                {
                    local_特殊子弹.强制落点命中检测();
                }
                local_上一帧位置 = 飞剑位置;
            }

            // 弹出放大结束后，在剩余飞行时间内回落到目标缩放。
            void local_回调OnUpdateScale()
            {
                if (local_飞剑对象 == null) return;
                // The ease-back lasts the flight time minus 0.12 s but never less than 0.12 s. A
                // 0.8 s flight gives 0.68 s.
                local_飞剑对象.transform
                    .DOScale(local_目标缩放, Mathf.Max(0.12f, 飞行时间 - 0.12f))
                    .SetEase(Ease.InOutSine)
                    .SetLink(local_飞剑对象);
            }
        }
    }

    #endregion
    #region 剑魂飞剑辅助
    private void 尝试触发剑魂飞剑(character 释放者, character 目标)
    {
        清理过期冷却字典();

        // Only player casters with a target can trigger swords.
        if (释放者 == null || 目标 == null || 释放者.类型 != character.角色类型.玩家) return;

        string 当前统计技能名 = 解析统计技能();
        // Hits that already come from a sword skill do not trigger more swords, which prevents
        // chains.
        if (!string.IsNullOrEmpty(当前统计技能名) &&
            (当前统计技能名.Contains("剑魂飞剑", StringComparison.Ordinal) ||
             当前统计技能名.Contains("剑圣飞剑", StringComparison.Ordinal) ||
             当前统计技能名.Contains("万剑归宗", StringComparison.Ordinal)))
        {
            return;
        }

        词条base 最高剑魂词条 = 释放者.获取最高数值词条("武器词条_剑魂");
        if (最高剑魂词条 == null) return;

        // 先做数量检查，达到上限时直接跳过
        if (获取场上剑魂飞剑数量(释放者) >= 10) return;

        int 词条唯一ID = 释放者.GetInstanceID();
        float 当前累积概率;
        // A 0.22 s cooldown is kept per caster, keyed by instance ID.
        if (剑魂下次允许触发时间.TryGetValue(词条唯一ID, out float 下次允许触发时间) && Time.time < 下次允许触发时间)
        {
            return;
        }

        float 触发概率 = Mathf.Clamp01(最高剑魂词条.属性增伤百分比);
        if (触发概率 <= 0f) return;
        float 基础有效概率 = 触发概率;
        // The missed chance builds up. With p = 0.2, a miss stores 0.2, the next attempt rolls at
        // 0.4, a miss stores 0.4, and so on. The stored value is capped at 0.95, a total of 1 or
        // more always fires, and a hit resets it to 0.
        if (剑魂触发累积概率.TryGetValue(词条唯一ID, out 当前累积概率))
        {
            基础有效概率 += Mathf.Max(0f, 当前累积概率);
        }
        if (!(基础有效概率 >= 1f) && !(UnityEngine.Random.value <= 基础有效概率))
        {
            剑魂触发累积概率[词条唯一ID] = Mathf.Clamp(基础有效概率, 0f, 0.95f);
            return;
        }

        剑魂下次允许触发时间[词条唯一ID] = Time.time + 0.22f;
        剑魂触发累积概率[词条唯一ID] = 0f;

        SkillBase 统计技能引用 = 解析统计技能引用();
        触发飞剑(释放者, 目标, 统计技能引用, 最高剑魂词条);
    }

    private int 获取场上剑魂飞剑数量(character 释放者)
    {
        return 获取场上词条飞剑数量(释放者, "", 10);
    }

    private int 获取场上万剑归宗飞剑数量(character 释放者)
    {
        return 获取场上词条飞剑数量(释放者, "", 10);
    }

    /// <summary>
    /// Counts active direct children of the bullet layer whose 特殊子弹base has the given 技能名 and
    /// either this owner or no owner. It skips the pool cache child and stops at the cap. An empty
    /// name or a non-positive cap returns 0.
    /// </summary>
    private int 获取场上词条飞剑数量(character 释放者, string 飞剑技能名, int 计数上限)
    {
        if (释放者 == null || 层级.Instance == null || 层级.Instance.子弹层 == null) return 0;
        if (string.IsNullOrEmpty(飞剑技能名)) return 0;
        if (计数上限 <= 0) return 0;

        int 计数 = 0;
        Transform 子弹层容器 = 层级.Instance.子弹层;
        int 子弹层容器数量 = 子弹层容器.childCount;
        for (int i = 0; i < 子弹层容器数量; i++)
        {
            Transform 子弹层级 = 子弹层容器.GetChild(i);
            if (子弹层级 == null) continue;
            if (string.Equals(子弹层级.name, "__子弹池缓存层", StringComparison.Ordinal)) continue;
            if (!子弹层级.gameObject.activeInHierarchy) continue;

            特殊子弹base 飞剑 = 子弹层级.GetComponent<特殊子弹base>();
            if (飞剑 == null) continue;
            if (!string.Equals(飞剑.技能名, 飞剑技能名, StringComparison.Ordinal)) continue;
            if (飞剑.释放人 != null && 飞剑.释放人 != 释放者) continue;

            计数++;
            if (计数 >= 计数上限) break;
        }

        return 计数;
    }
    #endregion


    private void 同步归属玩家签名(character 统计归属)
    {
        // With no source and no earlier ID or name, the occupation falls back to 刺客. Otherwise a
        // positive ID and a non-empty name overwrite the stored ones, and the occupation is always
        // copied.
        if (统计归属 == null)
        {
            if (归属玩家角色ID <= 0 && string.IsNullOrEmpty(归属玩家名称))
            {
                归属玩家职业 = character.职业.刺客;
            }
            return;
        }

        if (统计归属.角色ID > 0)
        {
            归属玩家角色ID = 统计归属.角色ID;
        }

        if (!string.IsNullOrEmpty(统计归属.Cname))
        {
            归属玩家名称 = 统计归属.Cname;
        }

        归属玩家职业 = 统计归属.角色职业;
    }

    public IEnumerator 延迟计算()
    {
        
        // The work runs after this wait, so it reads 父技能 and the other fields as they stand at
        // that point, not at spawn.
        yield return 协程优化工具.等待(0.02f);
        if (父技能 != null)
        {
            释放人 = 父技能.释放者;
        }
        // 木桩假人场景中：延长子弹生命周期 + 强制启用连续碰撞检测，防止快速子弹穿透
        if (木桩.Instance != null && 释放人 != null && 释放人.角色队伍 == character.队伍.玩家)
        {
            // Against training dummies, player bullets that fly straight or in an arc live at
            // least 3 s and use continuous collision.
            if (形态 == 子弹形态.直接发射 || 形态 == 子弹形态.抛物线)
            {
                if (生命周期 < 3f) 生命周期 = 3f;
                if (rb2d != null && rb2d.collisionDetectionMode != UnityEngine.CollisionDetectionMode2D.Continuous) 
                    rb2d.collisionDetectionMode = UnityEngine.CollisionDetectionMode2D.Continuous;
            }
        }
        if (释放人 != null && 父技能 != null && 释放人.被动技能 != null && 父技能.技能名.Contains("魔法剑") && 释放人.被动技能.技能名字 == "魔剑士")
        {
            // The 魔剑士 passive multiplies by 1 + 0.05 × level: at level 4, 100 becomes 120, with
            // the fraction truncated by the cast to long.
            伤害倍率 = (long)(伤害倍率 * (1 + 0.05f * 释放人.被动技能.等级));
        }
        尝试应用火焰剑外观();
        if (父技能 != null)
        {
            技能成长 技能成长 = 父技能.GetComponent<技能成长>();
            if (技能成长 != null && 技能成长.伤害倍率 > 0 && !技能成长伤害已应用)
            {
                // Adds growth × (level - 1), so level 1 adds nothing. The flag stops a second run
                // on the same bullet from adding it again.
                伤害倍率 += 技能成长.伤害倍率 * (父技能.等级 - 1);
                技能成长伤害已应用 = true;
               
            }

            // 旋风斧生命周期加成 - 简单直接的技能差异化
            if (父技能.技能名 == "旋风斧" && 释放人 != null)
            {
                生命周期 += TalentEffectHelper.获取旋风斧额外时间(释放人);
            }

            if (父技能.技能名 == "投掷")
            {
                float 投掷范围加成 = TalentEffectHelper.获取投掷范围加成(释放人);
                // Each size bonus below scales both the transform and any circle or capsule
                // collider, and each is capped at ×2.
                float 随机倍率 = UnityEngine.Mathf.Min(1f + 投掷范围加成, 2f);
                transform.localScale *= 随机倍率;

                CircleCollider2D 圆形碰撞体 = GetComponent<CircleCollider2D>();
                if (圆形碰撞体 != null)
                {
                    圆形碰撞体.radius *= 随机倍率;
                }
                CapsuleCollider2D 胶囊碰撞体 = GetComponent<CapsuleCollider2D>();
                if (胶囊碰撞体 != null)
                {
                    胶囊碰撞体.size *= 随机倍率;
                }
            }

            // 火焰雨生命周期加成 - 简单直接的技能差异化
            if (父技能.技能名 == "火焰雨" && 释放人 != null)
            {
                生命周期 += TalentEffectHelper.获取火焰雨持续加成(释放人);
            }

            // 火球范围加成 - 奥术飞弹天赋
            if (父技能.技能名.Contains("火球") && 释放人 != null && 天赋管理器.Instance != null)
            {
                int 奥术飞弹等级 = 天赋管理器.Instance.获取天赋点数(释放人, "node_35_mage_arcane_missile");
                if (奥术飞弹等级 > 0)
                {
                    // Each arcane missile point adds 6%: 5 points gives ×1.3.
                    float 范围加成 = UnityEngine.Mathf.Min(1f + 0.06f * 奥术飞弹等级, 2f);
                    transform.localScale *= 范围加成;

                    CircleCollider2D 圆形碰撞体 = GetComponent<CircleCollider2D>();
                    if (圆形碰撞体 != null)
                    {
                        圆形碰撞体.radius *= 范围加成;
                    }
                    CapsuleCollider2D 胶囊碰撞体 = GetComponent<CapsuleCollider2D>();
                    if (胶囊碰撞体 != null)
                    {
                        胶囊碰撞体.size *= 范围加成;
                    }
                }
            }

            // 火焰技能爆炸范围加成 - 熔岩领域天赋
            if (父技能.技能名.Contains("火") && 释放人 != null)
            {
                float 范围加成 = TalentEffectHelper.获取热浪范围加成(释放人);
                if (范围加成 > 0f)
                {
                    float 爆炸范围倍率 = UnityEngine.Mathf.Min(1f + 范围加成, 2f);
                    transform.localScale *= 爆炸范围倍率;

                    CircleCollider2D 圆形碰撞体 = GetComponent<CircleCollider2D>();
                    if (圆形碰撞体 != null)
                    {
                        圆形碰撞体.radius *= 爆炸范围倍率;
                    }
                    CapsuleCollider2D 胶囊碰撞体 = GetComponent<CapsuleCollider2D>();
                    if (胶囊碰撞体 != null)
                    {
                        胶囊碰撞体.size *= 爆炸范围倍率;
                    }
                }
            }

            // 自动炮穿透加成 - 穿透弹幕天赋
            if (父技能.技能名 == "自动炮" && 释放人 != null)
            {
                // The talent's pierce bonus is rounded to a whole number before it is added.
                穿透 += UnityEngine.Mathf.RoundToInt(TalentEffectHelper.获取自动炮穿透加成(释放人));
            }
        }

        // 初始化通用投射物天赋状态
        初始化通用投射物天赋();
    }
    #region 天赋辅助

    /// <summary>判断角色是否被冻结（扫描 debuff 子物体）</summary>
    private static bool 角色是否冻结(character 角)
    {
        // A character counts as frozen if any debuff child has a Buff named 冻结.
        if (角 == null || 角.debuff == null) return false;
        int n = 角.debuff.childCount;
        for (int i = 0; i < n; i++)
        {
            Buff bs = 角.debuff.GetChild(i).GetComponent<Buff>();
            if (bs != null && bs.buff名 == "冻结") return true;
        }
        return false;
    }

    /// <summary>
    /// 按技能等级线性成长：等级N时收益 = 基础 × (1 + 0.05 × (N-1))
    /// 技能等级1不享受收益（乘子=1.0）。
    /// </summary>
    private static float 计算按技能等级成长增伤(float 基础增伤, SkillBase 技能)
    {
        // A base of 10 on a level 3 skill gives 10 × 1.1 = 11. A base of zero or less, or a
        // missing skill, is returned unchanged.
        if (基础增伤 <= 0f || 技能 == null) return 基础增伤;
        int lvl = Mathf.Max(1, 技能.等级);
        float multiplier = 1f + 0.05f * (lvl - 1);
        return 基础增伤 * multiplier;
    }

    /// <summary>
    /// 魂魄天赋：按释放者属性计算附加伤害。
    /// </summary>
    private static int 获取魂魄附加伤害(character 释放人, 词条base 词条)
    {
        if (释放人 == null || 词条 == null) return 0;

        float 附加倍率 = Mathf.Max(0f, 词条.属性增伤百分比);
        if (附加倍率 <= 0f) return 0;

        // The entry's attribute picks which stat is multiplied. Physical and magic use the average
        // of max and min damage.
        switch (词条.属性增伤)
        {
            case 词条base.属性增伤_属性.火焰:
                return 安全四舍五入伤害((double)释放人.true_火焰掌握 * 附加倍率, 0);
            case 词条base.属性增伤_属性.冰霜:
                return 安全四舍五入伤害((double)释放人.true_冰霜掌握 * 附加倍率, 0);
            case 词条base.属性增伤_属性.雷电:
                return 安全四舍五入伤害((double)释放人.true_雷电掌握 * 附加倍率, 0);
            case 词条base.属性增伤_属性.神圣:
                return 安全四舍五入伤害((double)释放人.true_神圣掌握 * 附加倍率, 0);
            case 词条base.属性增伤_属性.黑暗:
                return 安全四舍五入伤害((double)释放人.true_黑暗掌握 * 附加倍率, 0);
            case 词条base.属性增伤_属性.物理:
                return 安全四舍五入伤害(character.获取安全平均值(释放人.true_最大物理伤害, 释放人.true_最小物理伤害) * 附加倍率, 0);
            case 词条base.属性增伤_属性.魔法:
                return 安全四舍五入伤害(character.获取安全平均值(释放人.true_最大魔法伤害, 释放人.true_最小魔法伤害) * 附加倍率, 0);
            case 词条base.属性增伤_属性.移速:
                if (层级.Instance != null)
                {
                    // The move-speed case also multiplies by the number of characters in the
                    // player, revive and standby containers. For example, speed 2 × 0.5 × 50 × 3
                    // gives 150.
                    int 玩家总数 =
                        (层级.Instance.玩家层 != null ? 层级.Instance.玩家层.childCount : 0) +
                        (层级.Instance.复活区 != null ? 层级.Instance.复活区.childCount : 0) +
                        (层级.Instance.待战区 != null ? 层级.Instance.待战区.childCount : 0);
                    return 安全四舍五入伤害((double)释放人.true_移动速度 * 附加倍率 * 50d * 玩家总数, 0);
                }
                return 安全四舍五入伤害((double)释放人.true_移动速度 * 附加倍率 * 50d, 0);
            default:
                return 0;
        }
    }
    /// <summary>在子弹命中目标时安全触发 BuffSkill 效果（冰冻等 Buff）</summary>
    private void 安全触发Buff(BuffSkill buffSkill, character 目标角色C, character 释放角色C)
    {
        try
        {
            if (buffSkill == null || 目标角色C == null || 释放角色C == null) return;
            // BuffSkill 的 目标角色 必须是 GameObject（级联 GetComponent<character>）
            buffSkill.目标角色 = 目标角色C.gameObject;
            buffSkill.释放角色 = 释放角色C.gameObject;
            buffSkill.来源技能引用 = 解析统计技能引用();
            buffSkill.来源技能名 = !string.IsNullOrEmpty(归属技能名) ? 归属技能名 : (父技能 != null ? 父技能.技能名 : null);
            bool 是冰冻检测 = false;
            Buff 检测Buff组件 = buffSkill.buff != null ? buffSkill.buff.GetComponent<Buff>() : null;
            bool 施加前已冻 = false;
            // The frozen state is recorded before the buff is applied so that a freeze that was
            // already there does not count as new.
            if (检测Buff组件 != null && 检测Buff组件.类型 == Buff.buff类型.冻结)
            {
                是冰冻检测 = true;
                施加前已冻 = 角色是否冻结(目标角色C);
            }
            float 原始触发概率 = buffSkill.触发概率;
            if (释放角色C != null
                && 检测Buff组件 != null
                && 检测Buff组件.类型 == Buff.buff类型.冻结
                && 父技能 != null
                && 父技能.技能名 == "冰刃")
            {
                float 冰刃额外冰冻几率 = TalentEffectHelper.获取冰刃额外冰冻几率(释放角色C);
                if (冰刃额外冰冻几率 > 0f)
                {
                    // For 冰刃, the talent raises the freeze chance for this single roll only,
                    // clamped to 1. The original chance is restored right after the roll.
                    buffSkill.触发概率 = UnityEngine.Mathf.Clamp01(buffSkill.触发概率 + 冰刃额外冰冻几率);
                }
            }
            buffSkill.判断触发BUff();
            buffSkill.触发概率 = 原始触发概率;
            // 天赋词条「冰魄」：Buff 真正施加成功后治疗释放者。
            // 要求：1. 是冻结 2. 施加前未冻 3. 施加后已冻
            if (是冰冻检测 && !施加前已冻 && 角色是否冻结(目标角色C) &&
                天赋管理器.Instance != null)
            {
                int 冰魄值 = 天赋管理器.Instance.获取天赋整数加成(释放角色C, "node_35_frs_ice_blade");
                if (冰魄值 > 0)
                {
                    long 恢复前 = 释放角色C.true_hp;
                    bool 冰魄是暴击 = false;
                    // The heal can crit using the caster's own crit chance and crit damage.
                    float 冰魄暴击 = character.计算实际暴击概率(释放角色C.true_暴击概率, 0f);
                    if (冰魄暴击 > 0f && UnityEngine.Random.value < UnityEngine.Mathf.Clamp01(冰魄暴击))
                    {
                        冰魄是暴击 = true;
                        float 冰魄倍率 = character.计算暴击倍率(释放角色C.true_暴击伤害, 0f, character.计算暴击率溢出加成(冰魄暴击, 4f));
                        冰魄值 = UnityEngine.Mathf.RoundToInt(冰魄值 * 冰魄倍率);
                    }
                    冰魄值 = 应用白毛修女治疗加成(释放角色C, 冰魄值);
                    冰魄值 = 释放角色C.应用受治疗降低修正(冰魄值);
                    // The heal is capped at max HP.
                    释放角色C.true_hp = System.Math.Min(释放角色C.true_hp + 冰魄值, 释放角色C.true_maxHP);
                    TalentEffectHelper.尝试应用生命链接(释放角色C, 释放角色C, 恢复前, 冰魄值);
                    if (冰魄是暴击) TalentEffectHelper.触发仁慈(释放角色C);
                    if (GamePlay.Instance != null)
                    {
                        GamePlay.Instance.发射飞字(释放角色C.transform.position,
                            冰魄是暴击 ? 伤害数字.伤害类型.治疗暴击 : 伤害数字.伤害类型.治疗,
                            冰魄是暴击 ? "!+" + 冰魄值.ToString() : 冰魄值.ToString());
                    }
                }
            }
        }
        catch (Exception) { }
    }

    /// <summary>
    /// 天赋：「群体治愈」治疗时按恢复生命值回复 MP（不超过 MP 上限）。
    /// </summary>
    private void 天赋_群体治愈回蓝(character 施法者, SkillBase 来源技能, long 恢复生命值)
    {
        try
        {
            if (施法者 == null || 来源技能 == null || 恢复生命值 <= 0L || 天赋管理器.Instance == null) return;
            if (!string.Equals(来源技能.技能名, "群体治愈", StringComparison.Ordinal)) return;

            TalentEffectHelper.触发神迹(施法者);
            if (天赋管理器.Instance.存在技能特殊天赋(施法者, ""))
            {
                long 回蓝前 = 施法者.true_mp;
                // MP rises by the HP healed, capped at max MP, and only the actual gain is shown.
                // With 90/100 MP and 30 healed, the display shows 10.
                施法者.true_mp = System.Math.Min(施法者.true_mp + 恢复生命值, 施法者.true_maxMP);
                long 实际回蓝 = 施法者.true_mp - 回蓝前;
                if (实际回蓝 > 0L && GamePlay.Instance != null)
                {
                    GamePlay.Instance.发射飞字(施法者.transform.position, 伤害数字.伤害类型.回蓝, 实际回蓝.ToString());
                }
            }
        }
        catch
        {
            // 兜底：回蓝不能因为天赋或飞字链路异常影响技能结算。
        }
    }

    #endregion
}
