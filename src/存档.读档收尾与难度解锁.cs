/*
 * Finishes loading a save slot and repairs derived save data afterwards. A coroutine drives the
 * homeland load for a slot and reports progress, while two routines (one for a separately chosen
 * save, one running in a single frame) create player-area and standby characters, stamp the load
 * time, do an optional one-time save and mark initialization done. A token-checked coroutine later
 * refills the HP and MP of player-layer characters. Per-scene difficulty unlocks are rebuilt from
 * the best floors reached and clamped to 1–6, with selections kept inside the unlock; warehouse
 * items are serialized from live objects and slot bindings, or backfilled from the load snapshot.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using System.Collections.Generic;
using System.Collections;

public partial class 存档 : MonoBehaviour
{
    /// <summary>
    /// The finally block clears the loading flag and the stored coroutine handle whether the wait
    /// loop completes, breaks or throws, so 家园数据加载中() cannot stay stuck at true.
    /// </summary>
    private System.Collections.IEnumerator 异步加载家园数据(int 槽位)
    {
        _家园数据加载中 = true;
        _家园加载进度 = 0f;

        try
        {
            // 先让出一帧，确保UI显示
            yield return null;

            // 异步加载家园数据
            var 家园管理器 = 家园系统.家园管理器.Instance;
            if (家园管理器 != null && 家园管理器.isActiveAndEnabled)
            {
                bool 加载完成 = false;
                float 开始时间 = Time.realtimeSinceStartup;
                // Progress is scaled into 0–0.9 so the last 10% covers the finishing steps, e.g.
                // 0.5 reported becomes 0.45; the completion callback flips the captured local that
                // ends the loop below.
                家园管理器.异步切换到存档(槽位, (float 进度) => {
                    _家园加载进度 = 进度 * 0.9f; // 最多到90%
                }, () => {
                    加载完成 = true;
                });

                // Polls once per frame and stops on completion, on the manager being destroyed or
                // disabled, or after 初始化稳定等待秒 of real time, which timeScale does not affect.
                while (!加载完成)
                {
                    if (家园管理器 == null || !家园管理器.isActiveAndEnabled)
                    {
                        break;
                    }

                    // Polling overwrites whatever the progress callback last wrote, using the same
                    // 0.9 scaling.
                    _家园加载进度 = 家园管理器.获取异步加载进度() * 0.9f;

                    if (Time.realtimeSinceStartup - 开始时间 >= 初始化稳定等待秒)
                    {
                        Debug.LogError(string.Format("[存档] 家园异步加载超时，槽位: {0}", 槽位));
                        break;
                    }

                    yield return null;
                }

                // 最后几步
                _家园加载进度 = 0.95f;
                yield return null;
            }

            // Reached even after a timeout or when no active manager exists, so callers always end
            // up seeing 1.
            _家园加载进度 = 1f;
        }
        finally
        {
            _家园数据加载中 = false;
            _异步家园加载协程 = null;
        }
    }

    public float 获取家园加载进度()
    {
        return _家园加载进度;
    }

    public bool 家园数据加载中()
    {
        return _家园数据加载中;
    }

    /// <summary>
    /// Picks the save by 序号 0–2; any other index keeps the freshly constructed 存档类, so the null
    /// checks below only guard against a null slot field.
    /// </summary>
    public void 单独创建角色()
    {
        // 获取当前选中的存档
        存档类 当前存档 = new 存档类();
        int 序号 = this.序号;
        switch (序号)
        {
            case 0:
                当前存档 = this.存档1;
                break;
            case 1:
                当前存档 = this.存档2;
                break;
            case 2:
                当前存档 = this.存档3;
                break;
        }

        // 创建玩家区和待战区的角色
        if (当前存档 != null && 当前存档.玩家区 != null && 当前存档.玩家区.Count > 0)
        {
            foreach (var 角色存档 in 当前存档.玩家区)
            {
                // Player-area characters are left active; a null result is simply skipped.
                var 创建的角色 = 创建角色(角色存档, 层级.Instance.玩家层);
                if (创建的角色 == null)
                    continue;
            }
        }

        if (当前存档 != null && 当前存档.待战区 != null && 当前存档.待战区.Count > 0)
        {
            foreach (var 角色存档 in 当前存档.待战区)
            {
                var 创建的角色 = 创建角色(角色存档, 层级.Instance.待战区);
                if (创建的角色 != null)
                {
                    // Standby characters are created but hidden.
                    创建的角色.SetActive(false);
                }
            }
        }

        // This timestamp is what 处于读档后性能保护期 measures from.
        最近读档完成时间 = Time.realtimeSinceStartup;
        // The flag is cleared before saving so the save runs at most once; any exception is
        // swallowed so 标记游戏初始化完成 still runs.
        if (_旧版天赋需保存)
        {
            _旧版天赋需保存 = false;
            try { 保存游戏(); } catch {}
        }
        标记游戏初始化完成();

    }

    /// <summary>
    /// Runs the whole post-load sequence in one frame, in this order: player characters, buildings,
    /// ending the load phase, coordinate refresh, scene alignment, resource check, hidden standby
    /// characters, timestamp, one-time save, init mark, homeland and catalog notifications, then
    /// the callback.
    /// </summary>
    private void 完成读档角色与收尾_同帧(存档类 c, Action 完成回调)
    {
        if (c != null && c.玩家区 != null && c.玩家区.Count > 0)
        {
            for (int i = 0; i < c.玩家区.Count; i++)
            {
                创建角色(c.玩家区[i], 层级.Instance.玩家层);
            }
        }

        读取建筑项(c);
        _读档阶段中 = false;

        // Placed after characters and buildings are created, so the refresh includes them.
        this.拖拽场景.刷新坐标();
        角色父.刷新坐标();

        // Alignment is skipped when the save records that the player dragged the scene by hand,
        // which keeps their position.
        if (c != null && !c.已手动拖拽场景)
        {
            设置.对齐场景到任务栏();
        }

        GamePlay.Instance.资源.判断是否转化();

        if (c != null && c.待战区 != null && c.待战区.Count > 0)
        {
            for (int i = 0; i < c.待战区.Count; i++)
            {
                var 创建的角色 = 创建角色(c.待战区[i], 层级.Instance.待战区);
                if (创建的角色 != null)
                {
                    创建的角色.SetActive(false);
                }
            }
        }

        最近读档完成时间 = Time.realtimeSinceStartup;
        if (_旧版天赋需保存)
        {
            _旧版天赋需保存 = false;
            try { 保存游戏(); } catch {}
        }
        标记游戏初始化完成();
        // The homeland notification and catalog prewarm each have an empty catch, so a failure in
        // either still lets the callback run.
        try
        {
            家园系统.家园管理器.Instance?.标记角色读档完成();
        }
        catch
        {
        }

        try
        {
            图鉴UI.请求后台预热图鉴数据();
        }
        catch
        {
        }

        // The caller's callback comes last, after initialization is marked; null is allowed.
        完成回调?.Invoke();
    }

    /// <summary>
    /// Stops any pending refill first, so only the most recent load's refill can ever fire.
    /// </summary>
    private void 安排读档后玩家层延迟回满(int 流程令牌)
    {
        if (_读档后玩家层回满协程 != null)
            StopCoroutine(_读档后玩家层回满协程);

        _读档后玩家层回满协程 = StartCoroutine(读档后玩家层延迟回满协程(流程令牌));
    }

    private System.Collections.IEnumerator 读档后玩家层延迟回满协程(int 流程令牌)
    {
        // Waits 0.3 s of unscaled time, then drops the refill if 切换流程仍有效 reports the token as
        // superseded by a newer switch.
        yield return new WaitForSecondsRealtime(0.30f);

        if (!切换流程仍有效(流程令牌))
        {
            _读档后玩家层回满协程 = null;
            yield break;
        }

        回满玩家层角色生命魔法();
        _读档后玩家层回满协程 = null;
    }

    /// <summary>
    /// Does nothing when the layer singleton or its player layer is missing; children without a
    /// character component are skipped.
    /// </summary>
    private void 回满玩家层角色生命魔法()
    {
        if (层级.Instance == null || 层级.Instance.玩家层 == null)
            return;

        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            Transform child = 层级.Instance.玩家层.GetChild(i);
            if (child == null) continue;
            character ch = child.GetComponent<character>();
            if (ch == null) continue;

            // Max is true_maxHP if positive, else maxhp if positive, else 1; e.g. true_maxHP 0 and
            // maxhp 250 make all four HP fields 250.
            long maxHp = ch.true_maxHP > 0 ? ch.true_maxHP : (ch.maxhp > 0 ? ch.maxhp : 1);
            long maxMp = ch.true_maxMP > 0 ? ch.true_maxMP : (ch.maxmp > 0 ? ch.maxmp : 1);

            ch.maxhp = maxHp;
            ch.maxmp = maxMp;
            ch.true_maxHP = maxHp;
            ch.true_maxMP = maxMp;
            // Sets a real-time deadline 3 s ahead in 读档后保持满状态到 before filling current values.
            ch.读档后保持满状态到 = Time.realtimeSinceStartup + 3f;

            ch.hp = maxHp;
            ch.mp = maxMp;
            ch.true_hp = maxHp;
            ch.true_mp = maxMp;
        }
    }

    /// <summary>
    /// False until a load has stamped a non-negative time; a negative duration is clamped to 0,
    /// which makes it always false. E.g. load at 100 s: at 120 s with the default 30 it is true, at
    /// 131 s false.
    /// </summary>
    public static bool 处于读档后性能保护期(float 持续秒数 = 30f)
    {
        if (最近读档完成时间 < 0f)
            return false;
        return Time.realtimeSinceStartup - 最近读档完成时间 < Mathf.Max(0f, 持续秒数);
    }

    /// <summary>
    /// Null gives false and an unset migration flag gives true; otherwise true only when the save
    /// holds no legend-boss unlock and at least one listed PlayerPrefs key equals 1.
    /// </summary>
    private bool 需要执行旧版传奇Boss迁移(存档类 c)
    {
        if (c == null)
            return false;

        if (!c.传奇BOSS_已执行旧版迁移)
            return true;

        bool 仍存在传奇BOSS解锁 = c.传奇BOSS_悲伤小丑已解锁 || c.传奇BOSS_毒蛛王已解锁 || c.传奇BOSS_医生已解锁 || c.传奇BOSS_深红女爵已解锁 || c.传奇BOSS_虚空之主已解锁 || c.传奇BOSS_巫女已解锁 || c.传奇BOSS_恐怖小鹿已解锁;
        if (仍存在传奇BOSS解锁)
            return false;

        return PlayerPrefs.GetInt("LegendBoss.Unlocked.Clown", 0) == 1 ||
               PlayerPrefs.GetInt("LegendBoss.Unlocked.LionKing", 0) == 1 ||
               PlayerPrefs.GetInt("LegendBoss.Unlocked.SandGolem", 0) == 1 ||
               PlayerPrefs.GetInt("LegendBoss.Unlocked.CrimsonCount", 0) == 1 ||
               PlayerPrefs.GetInt("LegendBoss.Unlocked.VoidLord", 0) == 1 ||
               PlayerPrefs.GetInt("LegendBoss.Unlocked.FungusKing", 0) == 1 ||
               PlayerPrefs.GetInt("LegendBoss.Unlocked.JudgeStar", 0) == 1;
    }

    /// <summary>
    /// Every scene except 古神墓地 gets its unlock raised to what its floor records justify, and its
    /// selection clamped into range.
    /// </summary>
    private void 修正读档后难度解锁与选择记录(战斗画面 zb)
    {
        if (zb == null)
            return;

        foreach (战斗画面.场景 场景类型 in System.Enum.GetValues(typeof(战斗画面.场景)))
        {
            if (场景类型 == 战斗画面.场景.古神墓地)
                continue;

            bool 属于外域 = 场景类型 == 战斗画面.场景.创世塔 ||
                            场景类型 == 战斗画面.场景.规则神殿;

            int 原解锁值 = 获取场景难度解锁值(zb, 场景类型);
            int 推导值 = 推导场景难度解锁值(zb, 场景类型);
            // Raises but never lowers, then clamps; e.g. stored 2 and derived 4 give 4, stored 0
            // and derived 1 give 1, stored 9 gives 6.
            int 解锁值 = Mathf.Clamp(Mathf.Max(原解锁值, 推导值), 1, 6);
            设置场景难度解锁值(zb, 场景类型, 解锁值);

            int 选择值 = 获取场景难度选择记录值(zb, 场景类型);
            // The selection is forced into 1..unlock, e.g. a stored 5 with unlock 3 becomes 3.
            if (选择值 < 1) 选择值 = 1;
            if (选择值 > 解锁值) 选择值 = 解锁值;
            设置场景难度选择记录值(zb, 场景类型, 选择值);

            // Only the 创世塔 and 规则神殿 scenes are logged.
            if (属于外域)
            {
                Debug.Log($"[存档] 外域难度修正: {场景类型} 原解锁={原解锁值} 推导解锁={推导值} 最终解锁={解锁值} 选择={选择值}");
            }
        }
    }

    /// <summary>
    /// Difficulty indices 0–4 need floors 30, 50, 70, 90 and 110 respectively. Each test is
    /// independent and the last match wins, e.g. floor 35 on index 0 and 70 on index 2 give 4 even
    /// if index 1 is below 50.
    /// </summary>
    private int 推导场景难度解锁值(战斗画面 zb, 战斗画面.场景 场景类型)
    {
        if (场景类型 == 战斗画面.场景.古神墓地) return 1;

        int 层数1 = 获取难度有效最高层(zb, 场景类型, 0);
        int 层数2 = 获取难度有效最高层(zb, 场景类型, 1);
        int 层数3 = 获取难度有效最高层(zb, 场景类型, 2);
        int 层数4 = 获取难度有效最高层(zb, 场景类型, 3);
        int 层数5 = 获取难度有效最高层(zb, 场景类型, 4);

        int 结果 = 1;
        if (层数1 >= 30) 结果 = 2;
        if (层数2 >= 50) 结果 = 3;
        if (层数3 >= 70) 结果 = 4;
        if (层数4 >= 90) 结果 = 5;
        if (层数5 >= 110) 结果 = 6;
        return 结果;
    }

    /// <summary>
    /// Takes the largest of the stored floor record, the stored highest floor and, only if this
    /// scene and difficulty are active now, the current floor. The result is at least 1, e.g.
    /// record 12, highest 40 on another scene gives 40.
    /// </summary>
    private int 获取难度有效最高层(战斗画面 zb, 战斗画面.场景 场景类型, int 难度索引)
    {
        int 记录层数 = zb.安全获取层数记录(场景类型, 难度索引);
        int 最高层数 = zb.安全获取最高层数(场景类型, 难度索引);
        int 当前层数 = 1;
        // 当前场景难度 is 1-based and is shifted to a 0-based index, floored at 0.
        int 当前难度索引 = Mathf.Max(0, zb.当前场景难度 - 1);
        if (zb.当前场景 == 场景类型 && 当前难度索引 == 难度索引)
        {
            当前层数 = Mathf.Max(1, zb.当前层数);
        }

        return Mathf.Max(new int[] { 记录层数, 最高层数, 当前层数 });
    }

    /// <summary>
    /// 规则神殿 reads 法则神殿难度解锁, the four DLC scenes go through 外域管理, and 古神墓地, 伊甸园 and unlisted scenes
    /// report 1.
    /// </summary>
    private int 获取场景难度解锁值(战斗画面 zb, 战斗画面.场景 场景类型)
    {
        switch (场景类型)
        {
            case 战斗画面.场景.精灵之森: return zb.精灵之森难度解锁;
            case 战斗画面.场景.旧镇: return zb.旧镇难度解锁;
            case 战斗画面.场景.女妖花园: return zb.女妖花园难度解锁;
            case 战斗画面.场景.黄昏庭院: return zb.黄昏庭院难度解锁;
            case 战斗画面.场景.血族古堡: return zb.血族古堡难度解锁;
            case 战斗画面.场景.北涯雪山: return zb.北涯雪山难度解锁;
            case 战斗画面.场景.荒蛮草原: return zb.荒蛮草原难度解锁;
            case 战斗画面.场景.永夜暗泽: return zb.永夜暗泽难度解锁;
            case 战斗画面.场景.闹鬼农场: return zb.闹鬼农场难度解锁;
            case 战斗画面.场景.绿洲镇: return zb.绿洲镇难度解锁;
            case 战斗画面.场景.孢子祖地: return zb.孢子祖地难度解锁;
            case 战斗画面.场景.天神塔遗迹: return zb.天神塔遗迹难度解锁;
            case 战斗画面.场景.远古竞技场: return zb.远古竞技场难度解锁;
            case 战斗画面.场景.创世塔: return zb.创世塔难度解锁;
            case 战斗画面.场景.规则神殿: return zb.法则神殿难度解锁;
            case 战斗画面.场景.镜世界: return zb != null ? zb.镜世界难度解锁 : 1;
            case 战斗画面.场景.南天门:
            case 战斗画面.场景.花果山:
            case 战斗画面.场景.彩虹桥:
            case 战斗画面.场景.阿斯加德:
                return 外域管理.获取DLC难度解锁(zb, 场景类型);
            case 战斗画面.场景.古神墓地: return 1;
            case 战斗画面.场景.伊甸园: return 1;
            default: return 1;
        }
    }

    /// <summary>
    /// Mirrors the getter; writes for 古神墓地, 伊甸园 and unlisted scenes are dropped.
    /// </summary>
    private void 设置场景难度解锁值(战斗画面 zb, 战斗画面.场景 场景类型, int 值)
    {
        switch (场景类型)
        {
            case 战斗画面.场景.精灵之森: zb.精灵之森难度解锁 = 值; break;
            case 战斗画面.场景.旧镇: zb.旧镇难度解锁 = 值; break;
            case 战斗画面.场景.女妖花园: zb.女妖花园难度解锁 = 值; break;
            case 战斗画面.场景.黄昏庭院: zb.黄昏庭院难度解锁 = 值; break;
            case 战斗画面.场景.血族古堡: zb.血族古堡难度解锁 = 值; break;
            case 战斗画面.场景.北涯雪山: zb.北涯雪山难度解锁 = 值; break;
            case 战斗画面.场景.荒蛮草原: zb.荒蛮草原难度解锁 = 值; break;
            case 战斗画面.场景.永夜暗泽: zb.永夜暗泽难度解锁 = 值; break;
            case 战斗画面.场景.闹鬼农场: zb.闹鬼农场难度解锁 = 值; break;
            case 战斗画面.场景.绿洲镇: zb.绿洲镇难度解锁 = 值; break;
            case 战斗画面.场景.孢子祖地: zb.孢子祖地难度解锁 = 值; break;
            case 战斗画面.场景.天神塔遗迹: zb.天神塔遗迹难度解锁 = 值; break;
            case 战斗画面.场景.远古竞技场: zb.远古竞技场难度解锁 = 值; break;
            case 战斗画面.场景.创世塔: zb.创世塔难度解锁 = 值; break;
            case 战斗画面.场景.规则神殿: zb.法则神殿难度解锁 = 值; break;
            case 战斗画面.场景.镜世界: zd_设置镜世界难度解锁(zb, 值); break;
            case 战斗画面.场景.南天门:
            case 战斗画面.场景.花果山:
            case 战斗画面.场景.彩虹桥:
            case 战斗画面.场景.阿斯加德:
                外域管理.设置DLC难度解锁(zb, 场景类型, 值);
                break;
            case 战斗画面.场景.古神墓地: break;
            case 战斗画面.场景.伊甸园: break;
        }
    }

    private static void zd_设置镜世界难度解锁(战斗画面 zb, int 值)
    {
        if (zb != null)
        {
            zb.镜世界难度解锁 = 值;
        }
    }

    /// <summary>
    /// The listed scenes keep their selection in 外域管理 keyed only by scene, not on zb; unlisted
    /// scenes report 1.
    /// </summary>
    private int 获取场景难度选择记录值(战斗画面 zb, 战斗画面.场景 场景类型)
    {
        switch (场景类型)
        {
            case 战斗画面.场景.精灵之森: return zb.精灵之森难度选择记录;
            case 战斗画面.场景.旧镇: return zb.旧镇难度选择记录;
            case 战斗画面.场景.女妖花园: return zb.女妖花园难度选择记录;
            case 战斗画面.场景.黄昏庭院: return zb.黄昏庭院难度选择记录;
            case 战斗画面.场景.血族古堡: return zb.血族古堡难度选择记录;
            case 战斗画面.场景.北涯雪山: return zb.北涯雪山难度选择记录;
            case 战斗画面.场景.荒蛮草原: return zb.荒蛮草原难度选择记录;
            case 战斗画面.场景.永夜暗泽: return zb.永夜暗泽难度选择记录;
            case 战斗画面.场景.闹鬼农场: return zb.闹鬼农场难度选择记录;
            case 战斗画面.场景.绿洲镇: return zb.绿洲镇难度选择记录;
            case 战斗画面.场景.孢子祖地: return zb.孢子祖地难度选择记录;
            case 战斗画面.场景.天神塔遗迹: return zb.天神塔遗迹难度选择记录;
            case 战斗画面.场景.远古竞技场: return zb.远古竞技场难度选择记录;
            case 战斗画面.场景.规则神殿:
            case 战斗画面.场景.古神墓地:
            case 战斗画面.场景.创世塔:
            case 战斗画面.场景.伊甸园:
            case 战斗画面.场景.镜世界:
            case 战斗画面.场景.南天门:
            case 战斗画面.场景.花果山:
            case 战斗画面.场景.彩虹桥:
            case 战斗画面.场景.阿斯加德:
                return 外域管理.获取外域难度选择记录(场景类型);
            default: return 1;
        }
    }

    /// <summary>
    /// Uses the same routing as the getter; unlisted scenes ignore the write.
    /// </summary>
    private void 设置场景难度选择记录值(战斗画面 zb, 战斗画面.场景 场景类型, int 值)
    {
        switch (场景类型)
        {
            case 战斗画面.场景.精灵之森: zb.精灵之森难度选择记录 = 值; break;
            case 战斗画面.场景.旧镇: zb.旧镇难度选择记录 = 值; break;
            case 战斗画面.场景.女妖花园: zb.女妖花园难度选择记录 = 值; break;
            case 战斗画面.场景.黄昏庭院: zb.黄昏庭院难度选择记录 = 值; break;
            case 战斗画面.场景.血族古堡: zb.血族古堡难度选择记录 = 值; break;
            case 战斗画面.场景.北涯雪山: zb.北涯雪山难度选择记录 = 值; break;
            case 战斗画面.场景.荒蛮草原: zb.荒蛮草原难度选择记录 = 值; break;
            case 战斗画面.场景.永夜暗泽: zb.永夜暗泽难度选择记录 = 值; break;
            case 战斗画面.场景.闹鬼农场: zb.闹鬼农场难度选择记录 = 值; break;
            case 战斗画面.场景.绿洲镇: zb.绿洲镇难度选择记录 = 值; break;
            case 战斗画面.场景.孢子祖地: zb.孢子祖地难度选择记录 = 值; break;
            case 战斗画面.场景.天神塔遗迹: zb.天神塔遗迹难度选择记录 = 值; break;
            case 战斗画面.场景.远古竞技场: zb.远古竞技场难度选择记录 = 值; break;
            case 战斗画面.场景.规则神殿:
            case 战斗画面.场景.古神墓地:
            case 战斗画面.场景.创世塔:
            case 战斗画面.场景.伊甸园:
            case 战斗画面.场景.镜世界:
            case 战斗画面.场景.南天门:
            case 战斗画面.场景.花果山:
            case 战斗画面.场景.彩虹桥:
            case 战斗画面.场景.阿斯加德:
                外域管理.设置外域难度选择记录(场景类型, 值);
                break;
        }
    }


    /// <summary>
    /// A list shorter than 5 loses its contents and becomes five 1s, e.g. [3,7] becomes
    /// [1,1,1,1,1]; lists of 5 or more are left as they are.
    /// </summary>
    public void int表初始化(List<int> 列表)
    {
        if (列表 == null)
            return;

        // 确保列表有足够的元素
        if (列表.Count < 5)
        {
            // 重新初始化列表
            列表.Clear();
            for (int i = 0; i < 5; i++)
            {
                列表.Add(1); // 初始化为1
            }
        }
    }

    /// <summary>
    /// Null input yields a new empty list, so callers never receive null.
    /// </summary>
    private static List<int> 复制整数列表(List<int> 来源)
    {
        if (来源 == null)
            return new List<int>();

        return new List<int>(来源);
    }

    /// <summary>
    /// The first pass writes each child of the layer once. The second pass only logs slot-bound
    /// items of this warehouse that the first pass did not write; it never saves them.
    /// </summary>
    public void 储存仓库(Transform 层, int 索引, 存档类 c)
    {
        if (c == null || 层 == null)
            return;

        背包管理 管理器 = bb;
        HashSet<int> 已写入物品 = new HashSet<int>();
        // Fallback slot is the last slot in the container, or 0 when there is no container or it
        // is empty.
        int 默认格子索引 = 管理器 != null && 管理器.背包容器 != null
            ? Mathf.Max(0, 管理器.背包容器.childCount - 1)
            : 0;

        foreach (Transform 物品层 in 层)
        {
            if (物品层 == null || 物品层.gameObject == null || 物品层.gameObject.Equals(null))
                continue;

            GameObject 物品 = 物品层.gameObject;
            int 实例ID = 物品.GetInstanceID();
            // HashSet.Add returns false for an instance already written, which skips duplicates.
            if (!已写入物品.Add(实例ID))
                continue;

            物品存档 物品数据 = 物品序列化(物品);
            if (物品数据 == null)
                continue;

            物品数据.格子索引 = 获取仓库物品格子索引(管理器, 索引, 物品, 默认格子索引);
            添加仓库物品到存档(c, 索引, 物品数据);
        }

        // 只收录已经成功挂到对应仓库父级的物品，避免把普通字典引用误当成有效存档。
        if (管理器 == null || 管理器.背包容器 == null)
            return;

        Transform 背包容器 = 管理器.背包容器;
        for (int i = 0; i < 背包容器.childCount; i++)
        {
            仓库格子 格子 = 背包容器.GetChild(i).GetComponent<仓库格子>();
            if (格子 == null) continue;

            GameObject 物品 = 格子.获取对应物品(索引);
            if (物品 == null || 物品.Equals(null) || 已写入物品.Contains(物品.GetInstanceID()))
                continue;

            string 父级名 = 物品.transform != null && 物品.transform.parent != null
                ? 物品.transform.parent.name
                : "null";
            Debug.LogError($"[存档] 仓库{索引}存在未挂到正确父级的格子引用，已阻止其写入存档: 格子={i} 物品={物品.name} 实际父={父级名}");
        }
    }

    /// <summary>
    /// Lookup order is the slot already bound to this exact item, then the first slot with nothing
    /// bound for this warehouse, then the fallback (never negative).
    /// </summary>
    private int 获取仓库物品格子索引(背包管理 背包管理器, int 仓库索引, GameObject 物品, int 默认格子索引)
    {
        if (背包管理器 == null || 背包管理器.背包容器 == null || 物品 == null)
            return Mathf.Max(0, 默认格子索引);

        // 优先按当前绑定关系反推格子，避免序列化时只靠顺序假设而串号。
        for (int i = 0; i < 背包管理器.背包容器.childCount; i++)
        {
            仓库格子 格子 = 背包管理器.背包容器.GetChild(i).GetComponent<仓库格子>();
            if (格子 != null && 格子.获取对应物品(仓库索引) == 物品)
                return i;
        }

        // 如果暂时没有绑定到格子，就先找一个真正空的槽位，至少不会把它塞到已占用格子上。
        for (int i = 0; i < 背包管理器.背包容器.childCount; i++)
        {
            仓库格子 格子 = 背包管理器.背包容器.GetChild(i).GetComponent<仓库格子>();
            if (格子 != null && 格子.获取对应物品(仓库索引) == null)
                return i;
        }

        return Mathf.Max(0, 默认格子索引);
    }

    private bool 仓库存在运行时物品(Transform 层, int 仓库索引)
    {
        if (层 != null && 层.childCount > 0)
            return true;

        if (bb == null || bb.背包容器 == null)
            return false;

        for (int i = 0; i < bb.背包容器.childCount; i++)
        {
            仓库格子 格子 = bb.背包容器.GetChild(i).GetComponent<仓库格子>();
            if (格子 == null)
                continue;

            GameObject 物品 = 格子.获取对应物品(仓库索引);
            if (物品 == null || 物品.Equals(null))
                continue;

            if (层 != null && 物品.transform != null && 物品.transform.parent == 层)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Appends the snapshot's items without clearing the target first, so it should only run on a
    /// warehouse list with nothing written yet.
    /// </summary>
    private void 从读档快照补全未加载仓库(int 仓库索引, 存档类 目标存档)
    {
        if (目标存档 == null)
            return;

        存档类 读档快照 = 获取当前存档();
        if (读档快照 == null)
            return;

        List<物品存档> 原始物品 = 获取仓库物品列表(读档快照, 仓库索引);
        if (原始物品 == null || 原始物品.Count == 0)
            return;

        for (int i = 0; i < 原始物品.Count; i++)
        {
            // Copies each item so the target save and the snapshot do not hold the same objects.
            物品存档 物品数据 = 深拷贝物品存档(原始物品[i]);
            if (物品数据 != null)
            {
                添加仓库物品到存档(目标存档, 仓库索引, 物品数据);
            }
        }
    }

    private static 物品存档 深拷贝物品存档(物品存档 源)
    {
        if (源 == null)
            return null;

        try
        {
            // Round-trips through JsonUtility; if that throws, the original object is returned and
            // the two saves then share it.
            string json = JsonUtility.ToJson(源);
            return JsonUtility.FromJson<物品存档>(json);
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[存档] 深拷贝仓库物品失败，回退原对象引用: {e.Message}");
            return 源;
        }
    }

    /// <summary>
    /// Indices 1–9 go to 玩家库存1–9 and 10 goes to the collection list, which is created if missing;
    /// any other index drops the item.
    /// </summary>
    private void 添加仓库物品到存档(存档类 c, int 仓库索引, 物品存档 物品数据)
    {
        if (c == null || 物品数据 == null)
            return;

        switch (仓库索引)
        {
            case 1: c.玩家库存1.Add(物品数据); break;
            case 2: c.玩家库存2.Add(物品数据); break;
            case 3: c.玩家库存3.Add(物品数据); break;
            case 4: c.玩家库存4.Add(物品数据); break;
            case 5: c.玩家库存5.Add(物品数据); break;
            case 6: c.玩家库存6.Add(物品数据); break;
            case 7: c.玩家库存7.Add(物品数据); break;
            case 8: c.玩家库存8.Add(物品数据); break;
            case 9: c.玩家库存9.Add(物品数据); break;
            case 10: 确保物品列表(ref c.玩家藏品库存).Add(物品数据); break;
        }
    }

    /// <summary>
    /// Each list is passed by ref to 确保物品列表 before being cleared, so all ten warehouse lists exist
    /// and are empty afterwards.
    /// </summary>
    private void 清空玩家仓库存档列表(存档类 c)
    {
        if (c == null)
            return;

        确保物品列表(ref c.玩家库存1).Clear();
        确保物品列表(ref c.玩家库存2).Clear();
        确保物品列表(ref c.玩家库存3).Clear();
        确保物品列表(ref c.玩家库存4).Clear();
        确保物品列表(ref c.玩家库存5).Clear();
        确保物品列表(ref c.玩家库存6).Clear();
        确保物品列表(ref c.玩家库存7).Clear();
        确保物品列表(ref c.玩家库存8).Clear();
        确保物品列表(ref c.玩家库存9).Clear();
        确保物品列表(ref c.玩家藏品库存).Clear();
    }
}
