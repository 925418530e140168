/*
 * Builds a complete snapshot of the running game for the save slot chosen by 序号 and writes it to
 * disk through an Easy Save ES3File, along with the shared system settings, home data and any
 * queued extra writes. The method first drains the queued writer actions in _待保存操作, then tries to
 * take 保存锁 without waiting. Every early exit (lock busy, save already running, missing objects,
 * saving not allowed, a suspect last load) puts the drained actions back at the front of the queue
 * so a later call still runs them. Otherwise it fills a new 存档类 from live game objects, carries
 * some fields over from the slot's cached save, and settles tutorial state. It replaces the cached
 * slot save and marks the slot as existing only after the disk write succeeds. A finally block
 * records timing and releases the flag and the lock on every path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Steamworks;

public partial class 存档 : MonoBehaviour
{
    /// <summary>
    /// Takes no arguments and returns nothing; the slot comes from 序号, where 0, 1 and 2 map to 存档1,
    /// 存档2 and 存档3. Callers see the result through those cached saves, the slot-exists marker and
    /// the timing fields set in the finally block.
    /// </summary>
    private void 执行保存游戏()
    {
        // Stamped at entry, before any check below, so a call that returns early still updates
        // this time.
        _上次保存时间 = Time.unscaledTime;
        List<Action<ES3File>> list;
        // The queue is copied and cleared under its own lock, so actions that other callers add
        // while this save runs land in the emptied queue rather than in this batch. list stays
        // null when nothing was queued, which lets every requeue step below skip work.
        lock (_待保存操作)
        {
            if (_待保存操作.Count > 0)
            {
                list = new List<Action<ES3File>>(_待保存操作);
                _待保存操作.Clear();
            }
            else
            {
                list = null;
            }
        }
        // Start point for the elapsed time written in the finally block; realtimeSinceStartup is
        // not scaled by Time.timeScale.
        float realtimeSinceStartup = Time.realtimeSinceStartup;
        bool lockTaken = false;
        try
        {
            // A timeout of 0 makes TryEnter return at once instead of blocking. lockTaken records
            // whether the lock was taken, so the finally block only calls Monitor.Exit when it
            // was.
            Monitor.TryEnter(保存锁, 0, ref lockTaken);
            if (!lockTaken)
            {
                // InsertRange at index 0 puts this batch back ahead of anything queued since the
                // drain, keeping the original order. The same requeue step repeats on each early
                // return below.
                if (list != null)
                {
                    lock (_待保存操作)
                    {
                        _待保存操作.InsertRange(0, list);
                    }
                }
                return;
            }
            // Monitor locks are reentrant for the thread that holds them, so a nested call on the
            // same thread passes TryEnter; this flag is what stops such a call from starting a
            // second save.
            if (正在执行保存)
            {
                if (list != null)
                {
                    lock (_待保存操作)
                    {
                        _待保存操作.InsertRange(0, list);
                    }
                }
                return;
            }
            // Set only after both guards pass; the finally block clears it on every exit path,
            // including the early returns below.
            正在执行保存 = true;
            if (层级.Instance == null || 层级.Instance.战斗画面 == null || 层级.Instance.转职UI == null)
            {
                Debug.LogError("[存档] 执行保存游戏失败：层级/战斗画面/转职UI为null，跳过保存");
                if (list != null)
                {
                    lock (_待保存操作)
                    {
                        _待保存操作.InsertRange(0, list);
                    }
                }
                return;
            }
            // Saving is skipped without a log when 允许存档 is false, the combat screen is hidden, or
            // the class-change UI is showing.
            bool activeSelf = 层级.Instance.战斗画面.activeSelf;
            if (!允许存档 || !activeSelf || 层级.Instance.转职UI.activeSelf)
            {
                if (list != null)
                {
                    lock (_待保存操作)
                    {
                        _待保存操作.InsertRange(0, list);
                    }
                }
                return;
            }
            // Set by the last load when it detected warehouse or item restore problems; while it
            // stays true, every save attempt stops here and keeps its queued actions.
            if (_本次读档疑似物品丢失)
            {
                Debug.LogError("[存档] 已阻止本次保存：最近一次读档检测到仓库/物品恢复异常，避免将异常状态覆盖到磁盘。");
                if (list != null)
                {
                    lock (_待保存操作)
                    {
                        _待保存操作.InsertRange(0, list);
                    }
                }
                return;
            }
            if (bb == null || 冒险ui == null || 设置 == null || 角色父 == null || 控件 == null)
            {
                // Each reference is logged as true or false, so the log shows which of the five is
                // missing.
                Debug.LogError(string.Format("[存档] 关键引用缺失(bb={0},冒险ui={1},设置={2},角色父={3},控件={4})，跳过保存", bb != null, 冒险ui != null, 设置 != null, 角色父 != null, 控件 != null));
                if (list != null)
                {
                    lock (_待保存操作)
                    {
                        _待保存操作.InsertRange(0, list);
                    }
                }
                return;
            }
            // Runs before any serialization, so the warehouse snapshots taken further down see the
            // cleaned references.
            bb.保存前清理仓库引用();
            // A fresh object: any field not assigned in this method keeps the default that 存档类
            // gives it. That is why several values below are copied from the slot's current cached
            // save rather than read from live objects.
            存档类 存档 = new 存档类();
            // May be null for a slot with no cached save; the two copy helpers below receive it as
            // it is.
            存档类 当前存档 = 获取当前存档();
            复制传奇BOSS存档字段(当前存档, 存档, "战斗保存-旧存档快照");
            复制Steam成就存档字段(当前存档, 存档);
            if (当前存档 != null && 当前存档.补偿已领取ID != null && 当前存档.补偿已领取ID.Count > 0)
            {
                // Wrapped in a new list so the new snapshot does not share the list instance with
                // the old one. A null or empty source leaves the default.
                存档.补偿已领取ID = new List<string>(当前存档.补偿已领取ID);
            }
            if (当前存档 != null)
            {
                // These flags have no live game-side source here and are carried forward from the
                // previous snapshot.
                存档.已领取支持者包 = 当前存档.已领取支持者包;
                存档.新建存档不触发一次性补偿 = 当前存档.新建存档不触发一次性补偿;
                存档.招募_上次在幸运集市 = 当前存档.招募_上次在幸运集市;
                存档.招募_上次在活动面板 = 当前存档.招募_上次在活动面板;
                存档.招募_购买10倍已开启 = 当前存档.招募_购买10倍已开启;
            }
            // Not null-checked; the combat screen object was checked above, but this component is
            // assumed to be on it.
            战斗画面 component = 层级.Instance.战斗画面.GetComponent<战斗画面>();
            存档.金币 = GamePlay.Instance.金币;
            存档.钻石 = GamePlay.Instance.钻石;
            存档.金币十亿 = GamePlay.Instance.金币十亿;
            存档.钻石十亿 = GamePlay.Instance.钻石十亿;
            // When 资源 is null, every field of 资源数据 keeps the value 存档类 initializes.
            if (GamePlay.Instance.资源 != null)
            {
                存档.资源数据.主教_圣水 = GamePlay.Instance.资源.主教_圣水;
                存档.资源数据.主教_曲奇 = GamePlay.Instance.资源.主教_曲奇;
                存档.资源数据.冰法师_冰晶蝴蝶 = GamePlay.Instance.资源.冰法师_冰晶蝴蝶;
                存档.资源数据.冰法师_魔镜 = GamePlay.Instance.资源.冰法师_魔镜;
                存档.资源数据.狂战士_汉堡 = GamePlay.Instance.资源.狂战士_汉堡;
                存档.资源数据.狂战士_麻绳 = GamePlay.Instance.资源.狂战士_麻绳;
                存档.资源数据.忍者_艾草 = GamePlay.Instance.资源.忍者_艾草;
                存档.资源数据.忍者_铁甲将军 = GamePlay.Instance.资源.忍者_铁甲将军;
                存档.资源数据.猎人_宠物摇铃 = GamePlay.Instance.资源.猎人_宠物摇铃;
                存档.资源数据.猎人_钓鱼竿 = GamePlay.Instance.资源.猎人_钓鱼竿;
                存档.资源数据.改名卡 = GamePlay.Instance.资源.改名卡;
                存档.资源数据.灵魂石 = GamePlay.Instance.资源.灵魂石;
                存档.资源数据.简历 = GamePlay.Instance.资源.简历;
                存档.资源数据.遗迹钥匙 = GamePlay.Instance.资源.遗迹钥匙;
                存档.资源数据.情绪价值 = GamePlay.Instance.资源.情绪价值;
                存档.资源数据.情绪价值上限 = GamePlay.Instance.资源.情绪价值上限;
                存档.资源数据.树枝 = GamePlay.Instance.资源.树枝;
                存档.资源数据.松木 = GamePlay.Instance.资源.松木;
                存档.资源数据.橡木 = GamePlay.Instance.资源.橡木;
                存档.资源数据.胡桃 = GamePlay.Instance.资源.胡桃;
                存档.资源数据.银木 = GamePlay.Instance.资源.银木;
                存档.资源数据.水 = GamePlay.Instance.资源.水;
                存档.资源数据.废料 = GamePlay.Instance.资源.废料;
            }
            存档.记录天 = DateTime.Now.Month + DateTime.Now.Day;
            存档.记录时 = GamePlay.Instance.当前时;
            存档.记录分 = GamePlay.Instance.当前分;
            存档.记录秒 = GamePlay.Instance.当前秒;
            存档.冒险等级 = GamePlay.Instance.冒险等级;
            // 系统存档 is the single settings object written under the shared "SaveS" key. These
            // assignments change it in place, so they stay in memory even if the disk write later
            // fails.
            系统存档.隐藏后静音 = 设置.隐藏后静音;
            系统存档.显示设置 = 设置.显示设置;
            系统存档.老板键组合 = 设置.老板键组合;
            系统存档.允许拖拽场景 = 设置.允许拖拽场景;
            系统存档.显示伤害数字 = 设置.显示伤害数字;
            系统存档.屏蔽特效 = 设置.屏蔽特效;
            系统存档.禁用传奇BOSS震动 = 设置.禁用传奇BOSS震动;
            系统存档.当前屏幕序号 = 设置.当前屏幕序号;
            // Without a listener, the two hotkey records keep whatever 系统存档 already held.
            if (设置.监听 != null)
            {
                系统存档.监听1 = 设置.监听.记录快捷1;
                系统存档.监听2 = 设置.监听.记录快捷2;
            }
            系统存档.允许老板键 = 设置.允许老板键;
            系统存档.是窗口模式 = 设置.是窗口模式;
            系统存档.场景缩放 = 设置.场景缩放;
            系统存档.UI缩放 = 设置.UI缩放;
            存档.当前场景 = component.当前场景;
            存档.当前层数 = component.当前层数;
            存档.当前场景难度 = component.当前场景难度;
            存档.自动进入下一层 = component.自动进入下一层;
            存档.自动晋级更高难度和新副本 = GamePlay.Instance.自动晋级更高难度和新副本;
            存档.当前战斗风格 = (int)GamePlay.Instance.战斗风格;
            存档.团灭后回退5层 = GamePlay.Instance.团灭后回退5层;
            存档.当前波次 = GamePlay.Instance.刷怪.当前波次;
            // Difficulty is stored 1-based and the record helpers take a 0-based index; for
            // example 当前场景难度 3 gives 难度索引 2.
            int 难度索引 = 存档.当前场景难度 - 1;
            // Writes the current floor, best floor and wave into the combat screen's per-scene
            // records before those records are copied below, so the copies include them. The last
            // four scenes share one branch that passes component.当前场景, which equals 存档.当前场景
            // because it was just copied from it. A scene not listed here gets no record update.
            switch (存档.当前场景)
            {
                case 战斗画面.场景.精灵之森:
                    component.安全设置层数记录(战斗画面.场景.精灵之森, 难度索引, component.当前层数);
                    component.尝试更新最高层数(战斗画面.场景.精灵之森, 难度索引, component.当前层数);
                    component.安全设置波次记录(战斗画面.场景.精灵之森, 难度索引, GamePlay.Instance.刷怪.当前波次);
                    break;
                case 战斗画面.场景.旧镇:
                    component.安全设置层数记录(战斗画面.场景.旧镇, 难度索引, component.当前层数);
                    component.尝试更新最高层数(战斗画面.场景.旧镇, 难度索引, component.当前层数);
                    component.安全设置波次记录(战斗画面.场景.旧镇, 难度索引, GamePlay.Instance.刷怪.当前波次);
                    break;
                case 战斗画面.场景.女妖花园:
                    component.安全设置层数记录(战斗画面.场景.女妖花园, 难度索引, component.当前层数);
                    component.尝试更新最高层数(战斗画面.场景.女妖花园, 难度索引, component.当前层数);
                    component.安全设置波次记录(战斗画面.场景.女妖花园, 难度索引, GamePlay.Instance.刷怪.当前波次);
                    break;
                case 战斗画面.场景.黄昏庭院:
                    component.安全设置层数记录(战斗画面.场景.黄昏庭院, 难度索引, component.当前层数);
                    component.尝试更新最高层数(战斗画面.场景.黄昏庭院, 难度索引, component.当前层数);
                    component.安全设置波次记录(战斗画面.场景.黄昏庭院, 难度索引, GamePlay.Instance.刷怪.当前波次);
                    break;
                case 战斗画面.场景.血族古堡:
                    component.安全设置层数记录(战斗画面.场景.血族古堡, 难度索引, component.当前层数);
                    component.尝试更新最高层数(战斗画面.场景.血族古堡, 难度索引, component.当前层数);
                    component.安全设置波次记录(战斗画面.场景.血族古堡, 难度索引, GamePlay.Instance.刷怪.当前波次);
                    break;
                case 战斗画面.场景.北涯雪山:
                    component.安全设置层数记录(战斗画面.场景.北涯雪山, 难度索引, component.当前层数);
                    component.尝试更新最高层数(战斗画面.场景.北涯雪山, 难度索引, component.当前层数);
                    component.安全设置波次记录(战斗画面.场景.北涯雪山, 难度索引, GamePlay.Instance.刷怪.当前波次);
                    break;
                case 战斗画面.场景.荒蛮草原:
                    component.安全设置层数记录(战斗画面.场景.荒蛮草原, 难度索引, component.当前层数);
                    component.尝试更新最高层数(战斗画面.场景.荒蛮草原, 难度索引, component.当前层数);
                    component.安全设置波次记录(战斗画面.场景.荒蛮草原, 难度索引, GamePlay.Instance.刷怪.当前波次);
                    break;
                case 战斗画面.场景.永夜暗泽:
                    component.安全设置层数记录(战斗画面.场景.永夜暗泽, 难度索引, component.当前层数);
                    component.尝试更新最高层数(战斗画面.场景.永夜暗泽, 难度索引, component.当前层数);
                    component.安全设置波次记录(战斗画面.场景.永夜暗泽, 难度索引, GamePlay.Instance.刷怪.当前波次);
                    break;
                case 战斗画面.场景.闹鬼农场:
                    component.安全设置层数记录(战斗画面.场景.闹鬼农场, 难度索引, component.当前层数);
                    component.尝试更新最高层数(战斗画面.场景.闹鬼农场, 难度索引, component.当前层数);
                    component.安全设置波次记录(战斗画面.场景.闹鬼农场, 难度索引, GamePlay.Instance.刷怪.当前波次);
                    break;
                case 战斗画面.场景.绿洲镇:
                    component.安全设置层数记录(战斗画面.场景.绿洲镇, 难度索引, component.当前层数);
                    component.尝试更新最高层数(战斗画面.场景.绿洲镇, 难度索引, component.当前层数);
                    component.安全设置波次记录(战斗画面.场景.绿洲镇, 难度索引, GamePlay.Instance.刷怪.当前波次);
                    break;
                case 战斗画面.场景.孢子祖地:
                    component.安全设置层数记录(战斗画面.场景.孢子祖地, 难度索引, component.当前层数);
                    component.尝试更新最高层数(战斗画面.场景.孢子祖地, 难度索引, component.当前层数);
                    component.安全设置波次记录(战斗画面.场景.孢子祖地, 难度索引, GamePlay.Instance.刷怪.当前波次);
                    break;
                case 战斗画面.场景.天神塔遗迹:
                    component.安全设置层数记录(战斗画面.场景.天神塔遗迹, 难度索引, component.当前层数);
                    component.尝试更新最高层数(战斗画面.场景.天神塔遗迹, 难度索引, component.当前层数);
                    component.安全设置波次记录(战斗画面.场景.天神塔遗迹, 难度索引, GamePlay.Instance.刷怪.当前波次);
                    break;
                case 战斗画面.场景.远古竞技场:
                    component.安全设置层数记录(战斗画面.场景.远古竞技场, 难度索引, component.当前层数);
                    component.尝试更新最高层数(战斗画面.场景.远古竞技场, 难度索引, component.当前层数);
                    component.安全设置波次记录(战斗画面.场景.远古竞技场, 难度索引, GamePlay.Instance.刷怪.当前波次);
                    break;
                case 战斗画面.场景.创世塔:
                    component.安全设置层数记录(战斗画面.场景.创世塔, 难度索引, component.当前层数);
                    component.尝试更新最高层数(战斗画面.场景.创世塔, 难度索引, component.当前层数);
                    component.安全设置波次记录(战斗画面.场景.创世塔, 难度索引, GamePlay.Instance.刷怪.当前波次);
                    break;
                case 战斗画面.场景.规则神殿:
                    component.安全设置层数记录(战斗画面.场景.规则神殿, 难度索引, component.当前层数);
                    component.尝试更新最高层数(战斗画面.场景.规则神殿, 难度索引, component.当前层数);
                    component.安全设置波次记录(战斗画面.场景.规则神殿, 难度索引, GamePlay.Instance.刷怪.当前波次);
                    break;
                case 战斗画面.场景.古神墓地:
                    component.安全设置层数记录(战斗画面.场景.古神墓地, 难度索引, component.当前层数);
                    component.尝试更新最高层数(战斗画面.场景.古神墓地, 难度索引, component.当前层数);
                    component.安全设置波次记录(战斗画面.场景.古神墓地, 难度索引, GamePlay.Instance.刷怪.当前波次);
                    break;
                case 战斗画面.场景.伊甸园:
                    component.安全设置层数记录(战斗画面.场景.伊甸园, 难度索引, component.当前层数);
                    component.尝试更新最高层数(战斗画面.场景.伊甸园, 难度索引, component.当前层数);
                    component.安全设置波次记录(战斗画面.场景.伊甸园, 难度索引, GamePlay.Instance.刷怪.当前波次);
                    break;
                case 战斗画面.场景.镜世界:
                    component.安全设置层数记录(战斗画面.场景.镜世界, 难度索引, component.当前层数);
                    component.尝试更新最高层数(战斗画面.场景.镜世界, 难度索引, component.当前层数);
                    component.安全设置波次记录(战斗画面.场景.镜世界, 难度索引, GamePlay.Instance.刷怪.当前波次);
                    break;
                case 战斗画面.场景.南天门:
                case 战斗画面.场景.花果山:
                case 战斗画面.场景.彩虹桥:
                case 战斗画面.场景.阿斯加德:
                    component.安全设置层数记录(component.当前场景, 难度索引, component.当前层数);
                    component.尝试更新最高层数(component.当前场景, 难度索引, component.当前层数);
                    component.安全设置波次记录(component.当前场景, 难度索引, GamePlay.Instance.刷怪.当前波次);
                    break;
            }
            // The recruit component is read without a null check here, unlike the guarded lookup
            // of 招募组件 further down.
            存档.刷新次数 = 层级.Instance.招募UI.GetComponent<招募>().当前刷新次数;
            存档.头像父级坐标 = 角色父.角色框父级坐标;
            存档.场景坐标 = this.拖拽场景.最后坐标;
            存档.控件坐标 = this.控件.GetComponent<RectTransform>().localPosition;
            存档.场景缩放 = 设置.场景缩放;
            存档.UI缩放 = 设置.UI缩放;
            // The manual-drag flag is not read from live state; it comes from the cached save of
            // the slot being written. For a 序号 outside 0 to 2, no case matches and the 存档类 default
            // stays.
            switch (序号)
            {
                case 0:
                    if (存档1 != null)
                    {
                        存档.已手动拖拽场景 = 存档1.已手动拖拽场景;
                    }
                    break;
                case 1:
                    if (存档2 != null)
                    {
                        存档.已手动拖拽场景 = 存档2.已手动拖拽场景;
                    }
                    break;
                case 2:
                    if (存档3 != null)
                    {
                        存档.已手动拖拽场景 = 存档3.已手动拖拽场景;
                    }
                    break;
            }
            // The talent-reset flag is carried from the cached slot save in the same way and is
            // then combined with the pending flag.
            switch (序号)
            {
                case 0:
                    if (存档1 != null)
                    {
                        存档.已执行新版天赋重置 = 存档1.已执行新版天赋重置;
                    }
                    break;
                case 1:
                    if (存档2 != null)
                    {
                        存档.已执行新版天赋重置 = 存档2.已执行新版天赋重置;
                    }
                    break;
                case 2:
                    if (存档3 != null)
                    {
                        存档.已执行新版天赋重置 = 存档3.已执行新版天赋重置;
                    }
                    break;
            }
            // Either source being true makes the saved flag true.
            存档.已执行新版天赋重置 = 存档.已执行新版天赋重置 || _待写入天赋重置标记;
            存档.已解锁仓库 = GamePlay.Instance.已解锁仓库;
            存档.自动复活 = GamePlay.Instance.自动复活;
            存档.挑战1 = 冒险ui.挑战1;
            存档.挑战2 = 冒险ui.挑战2;
            存档.挑战3 = 冒险ui.挑战3;
            存档.挑战4 = 冒险ui.挑战4;
            存档.挑战1_名称 = 冒险ui.挑战1_名称;
            存档.挑战2_名称 = 冒险ui.挑战2_名称;
            存档.挑战3_名称 = 冒险ui.挑战3_名称;
            存档.挑战4_名称 = 冒险ui.挑战4_名称;
            存档.挑战1_立绘序号 = 冒险ui.挑战1_立绘序号;
            存档.挑战2_立绘序号 = 冒险ui.挑战2_立绘序号;
            存档.挑战3_立绘序号 = 冒险ui.挑战3_立绘序号;
            存档.挑战4_立绘序号 = 冒险ui.挑战4_立绘序号;
            存档.出售颜色 = GamePlay.Instance.库存管理.选择出售颜色;
            存档.头像父级坐标 = 角色父.角色框父级坐标;
            // The display mode comes from the settings UI component and is cast to 设置UI.显示模式.
            存档.显示设置 = (设置UI.显示模式)层级.Instance.设置UI.GetComponent<设置UI>().显示设置;
            存档.精灵之森难度解锁 = component.精灵之森难度解锁;
            存档.旧镇难度解锁 = component.旧镇难度解锁;
            存档.女妖花园难度解锁 = component.女妖花园难度解锁;
            存档.黄昏庭院难度解锁 = component.黄昏庭院难度解锁;
            存档.血族古堡难度解锁 = component.血族古堡难度解锁;
            存档.北涯雪山难度解锁 = component.北涯雪山难度解锁;
            存档.荒蛮草原难度解锁 = component.荒蛮草原难度解锁;
            存档.永夜暗泽难度解锁 = component.永夜暗泽难度解锁;
            存档.闹鬼农场难度解锁 = component.闹鬼农场难度解锁;
            存档.绿洲镇难度解锁 = component.绿洲镇难度解锁;
            存档.孢子祖地难度解锁 = component.孢子祖地难度解锁;
            存档.天神塔遗迹难度解锁 = component.天神塔遗迹难度解锁;
            存档.远古竞技场难度解锁 = component.远古竞技场难度解锁;
            存档.创世塔难度解锁 = component.创世塔难度解锁;
            存档.法则神殿难度解锁 = component.法则神殿难度解锁;
            存档.镜世界难度解锁 = component.镜世界难度解锁;
            存档.南天门难度解锁 = component.南天门难度解锁;
            存档.花果山难度解锁 = component.花果山难度解锁;
            存档.彩虹桥难度解锁 = component.彩虹桥难度解锁;
            存档.阿斯加德难度解锁 = component.阿斯加德难度解锁;
            存档.精灵之森难度选择记录 = component.精灵之森难度选择记录;
            存档.旧镇难度选择记录 = component.旧镇难度选择记录;
            存档.女妖花园难度选择记录 = component.女妖花园难度选择记录;
            存档.黄昏庭院难度选择记录 = component.黄昏庭院难度选择记录;
            存档.血族古堡难度选择记录 = component.血族古堡难度选择记录;
            存档.北涯雪山难度选择记录 = component.北涯雪山难度选择记录;
            存档.荒蛮草原难度选择记录 = component.荒蛮草原难度选择记录;
            存档.永夜暗泽难度选择记录 = component.永夜暗泽难度选择记录;
            存档.闹鬼农场难度选择记录 = component.闹鬼农场难度选择记录;
            存档.绿洲镇难度选择记录 = component.绿洲镇难度选择记录;
            存档.孢子祖地难度选择记录 = component.孢子祖地难度选择记录;
            存档.天神塔遗迹难度选择记录 = component.天神塔遗迹难度选择记录;
            存档.远古竞技场难度选择记录 = component.远古竞技场难度选择记录;
            // Selection records for these outer scenes come from 外域管理 rather than from the combat
            // screen component.
            存档.创世塔难度选择记录 = 外域管理.获取外域难度选择记录(战斗画面.场景.创世塔);
            存档.法则神殿难度选择记录 = 外域管理.获取外域难度选择记录(战斗画面.场景.规则神殿);
            存档.古神墓地难度选择记录 = 外域管理.获取外域难度选择记录(战斗画面.场景.古神墓地);
            存档.镜世界难度选择记录 = 外域管理.获取外域难度选择记录(战斗画面.场景.镜世界);
            存档.南天门难度选择记录 = 外域管理.获取外域难度选择记录(战斗画面.场景.南天门);
            存档.花果山难度选择记录 = 外域管理.获取外域难度选择记录(战斗画面.场景.花果山);
            存档.彩虹桥难度选择记录 = 外域管理.获取外域难度选择记录(战斗画面.场景.彩虹桥);
            存档.阿斯加德难度选择记录 = 外域管理.获取外域难度选择记录(战斗画面.场景.阿斯加德);
            Debug.Log("[存档] 保存外域难度选择: 创世塔=" + 存档.创世塔难度选择记录 + " 法则神殿=" + 存档.法则神殿难度选择记录 + " 古神=" + 存档.古神墓地难度选择记录);
            // These are read after the switch above has run, so the current scene's lists include
            // the floor and wave just recorded.
            存档.精灵之森层数记录 = 复制整数列表(component.精灵之森层数记录);
            存档.精灵之森波次记录 = 复制整数列表(component.精灵之森波次记录);
            存档.旧镇层数记录 = 复制整数列表(component.旧镇层数记录);
            存档.旧镇波次记录 = 复制整数列表(component.旧镇波次记录);
            存档.女妖花园层数记录 = 复制整数列表(component.女妖花园层数记录);
            存档.女妖花园波次记录 = 复制整数列表(component.女妖花园波次记录);
            存档.黄昏庭院层数记录 = 复制整数列表(component.黄昏庭院层数记录);
            存档.黄昏庭院波次记录 = 复制整数列表(component.黄昏庭院波次记录);
            存档.血族古堡层数记录 = 复制整数列表(component.血族古堡层数记录);
            存档.血族古堡波次记录 = 复制整数列表(component.血族古堡波次记录);
            存档.北涯雪山层数记录 = 复制整数列表(component.北涯雪山层数记录);
            存档.北涯雪山波次记录 = 复制整数列表(component.北涯雪山波次记录);
            存档.荒蛮草原层数记录 = 复制整数列表(component.荒蛮草原层数记录);
            存档.荒蛮草原波次记录 = 复制整数列表(component.荒蛮草原波次记录);
            存档.永夜暗泽层数记录 = 复制整数列表(component.永夜暗泽层数记录);
            存档.永夜暗泽波次记录 = 复制整数列表(component.永夜暗泽波次记录);
            存档.闹鬼农场层数记录 = 复制整数列表(component.闹鬼农场层数记录);
            存档.闹鬼农场波次记录 = 复制整数列表(component.闹鬼农场波次记录);
            存档.绿洲镇层数记录 = 复制整数列表(component.绿洲镇层数记录);
            存档.绿洲镇波次记录 = 复制整数列表(component.绿洲镇波次记录);
            存档.孢子祖地层数记录 = 复制整数列表(component.孢子祖地层数记录);
            存档.孢子祖地波次记录 = 复制整数列表(component.孢子祖地波次记录);
            存档.天神塔遗迹层数记录 = 复制整数列表(component.天神塔遗迹层数记录);
            存档.天神塔遗迹波次记录 = 复制整数列表(component.天神塔遗迹波次记录);
            存档.远古竞技场层数记录 = 复制整数列表(component.远古竞技场层数记录);
            存档.远古竞技场波次记录 = 复制整数列表(component.远古竞技场波次记录);
            存档.创世塔层数记录 = 复制整数列表(component.创世塔层数记录);
            存档.创世塔波次记录 = 复制整数列表(component.创世塔波次记录);
            存档.规则神殿层数记录 = 复制整数列表(component.规则神殿层数记录);
            存档.规则神殿波次记录 = 复制整数列表(component.规则神殿波次记录);
            存档.古神墓地层数记录 = 复制整数列表(component.古神墓地层数记录);
            存档.古神墓地波次记录 = 复制整数列表(component.古神墓地波次记录);
            存档.伊甸园层数记录 = 复制整数列表(component.伊甸园层数记录);
            存档.伊甸园波次记录 = 复制整数列表(component.伊甸园波次记录);
            存档.镜世界层数记录 = 复制整数列表(component.镜世界层数记录);
            存档.镜世界波次记录 = 复制整数列表(component.镜世界波次记录);
            存档.南天门层数记录 = 复制整数列表(component.南天门层数记录);
            存档.南天门波次记录 = 复制整数列表(component.南天门波次记录);
            存档.花果山层数记录 = 复制整数列表(component.花果山层数记录);
            存档.花果山波次记录 = 复制整数列表(component.花果山波次记录);
            存档.彩虹桥层数记录 = 复制整数列表(component.彩虹桥层数记录);
            存档.彩虹桥波次记录 = 复制整数列表(component.彩虹桥波次记录);
            存档.阿斯加德层数记录 = 复制整数列表(component.阿斯加德层数记录);
            存档.阿斯加德波次记录 = 复制整数列表(component.阿斯加德波次记录);
            存档.古神墓地当前Boss索引 = 外域管理.获取当前古神Boss索引();
            存档.精灵之森最高层数 = 复制整数列表(component.精灵之森最高层数);
            存档.旧镇最高层数 = 复制整数列表(component.旧镇最高层数);
            存档.女妖花园最高层数 = 复制整数列表(component.女妖花园最高层数);
            存档.黄昏庭院最高层数 = 复制整数列表(component.黄昏庭院最高层数);
            存档.血族古堡最高层数 = 复制整数列表(component.血族古堡最高层数);
            存档.北涯雪山最高层数 = 复制整数列表(component.北涯雪山最高层数);
            存档.荒蛮草原最高层数 = 复制整数列表(component.荒蛮草原最高层数);
            存档.永夜暗泽最高层数 = 复制整数列表(component.永夜暗泽最高层数);
            存档.闹鬼农场最高层数 = 复制整数列表(component.闹鬼农场最高层数);
            存档.绿洲镇最高层数 = 复制整数列表(component.绿洲镇最高层数);
            存档.孢子祖地最高层数 = 复制整数列表(component.孢子祖地最高层数);
            存档.天神塔遗迹最高层数 = 复制整数列表(component.天神塔遗迹最高层数);
            存档.远古竞技场最高层数 = 复制整数列表(component.远古竞技场最高层数);
            存档.创世塔最高层数 = 复制整数列表(component.创世塔最高层数);
            存档.规则神殿最高层数 = 复制整数列表(component.规则神殿最高层数);
            存档.古神墓地最高层数 = 复制整数列表(component.古神墓地最高层数);
            存档.伊甸园最高层数 = 复制整数列表(component.伊甸园最高层数);
            存档.镜世界最高层数 = 复制整数列表(component.镜世界最高层数);
            存档.南天门最高层数 = 复制整数列表(component.南天门最高层数);
            存档.花果山最高层数 = 复制整数列表(component.花果山最高层数);
            存档.彩虹桥最高层数 = 复制整数列表(component.彩虹桥最高层数);
            存档.阿斯加德最高层数 = 复制整数列表(component.阿斯加德最高层数);
            // new List builds a separate list from whatever 外域管理 returns.
            存档.古神难度解锁 = new List<int>(外域管理.获取全部古神难度解锁());
            存档.武器保底 = GamePlay.Instance.掉率配置.武器保底;
            存档.装备保底 = GamePlay.Instance.掉率配置.装备保底;
            存档.已掉落首件保底武器 = GamePlay.Instance.掉率配置.已掉专属武器状态;
            // The cached slot save is fetched again; these timestamps, the offline-income time,
            // the purchase-limit records and the quality-7 counter have no live source here and
            // are carried forward.
            存档类 当前存档_保底 = 获取当前存档();
            if (当前存档_保底 != null)
            {
                存档.武器品质6保底时间戳 = 当前存档_保底.武器品质6保底时间戳;
                存档.武器品质7保底时间戳 = 当前存档_保底.武器品质7保底时间戳;
                存档.装备品质6保底时间戳 = 当前存档_保底.装备品质6保底时间戳;
                存档.装备品质7保底时间戳 = 当前存档_保底.装备品质7保底时间戳;
                存档.离线收益上次时间戳 = 当前存档_保底.离线收益上次时间戳;
                // A null purchase-limit list becomes an empty list, so the new snapshot never
                // stores null here.
                存档.商店限购记录 = 当前存档_保底.商店限购记录 != null ? new List<商店限购存档项>(当前存档_保底.商店限购记录) : new List<商店限购存档项>();
                存档.角色品质7保底计数 = 当前存档_保底.角色品质7保底计数;
            }
            存档.品质优先 = bb.排序按品质;
            存档.等级优先 = bb.排序按等级;
            存档.出售_装备 = bb.出售_装备;
            存档.出售_武器 = bb.出售_武器;
            存档.出售_饰品 = bb.出售_饰品;
            存档.出售_消耗品 = bb.出售_消耗品;
            存档.出售_转职材料 = bb.出售_转职材料;
            存档.出售_皮肤 = bb.出售_皮肤;
            存档.排序按种类 = bb.排序按种类;
            存档.排序按品质 = bb.排序按品质;
            存档.排序按等级 = bb.排序按等级;
            存档.整理时固定锁定物品位置 = bb.整理时影响锁定物品位置;
            存档.限制等级 = bb == null ? 100 : bb.获取限制等级数值();
            存档.自动拾取装备 = bb.自动拾取装备;
            存档.自动出售装备 = bb.自动出售装备;
            存档.收藏页允许拾取 = bb.收藏页允许拾取;
            存档.上锁后也允许单件出售 = bb.上锁物品允许Shift出售;
            // These three are stored as true on every save, whatever the live bag state.
            存档.出售条件开关已初始化 = true;
            存档.出售条件_品质 = true;
            存档.出售条件_等级 = true;
            存档.出售条件使用或者 = bb.出售条件使用或者;
            存档.仅品质7受等级限制 = bb.仅品质7受等级限制;
            存档.场景缩放 = 设置.场景缩放;
            存档.UI缩放 = 设置.UI缩放;
            存档.奖励领取 = 层级.Instance.奖励领取;
            // The renewal currency and prices come from the cached save, while the active blessing
            // comes from GamePlay.Instance. Each value falls back to 0 when its source is missing.
            存档类 当前存档_赐福 = 获取当前存档();
            存档.自动续费赐福 = GamePlay.Instance != null && GamePlay.Instance.自动续费赐福;
            存档.当前赐福 = (GamePlay.全局赐福)((GamePlay.Instance != null) ? ((int)GamePlay.Instance.赐福) : 0);
            // Mathf.Max clamps a negative remaining time to 0; for example -1.5 is stored as 0.
            // Quality and prices are clamped the same way below.
            存档.赐福剩余时间 = ((GamePlay.Instance != null) ? Mathf.Max(0f, GamePlay.Instance.赐福剩余时间) : 0f);
            存档.赐福数值 = ((GamePlay.Instance != null) ? GamePlay.Instance.赐福数值 : 0f);
            存档.赐福品质 = ((GamePlay.Instance != null) ? Mathf.Max(0, GamePlay.Instance.赐福品质) : 0);
            存档.赐福续费货币 = (GamePlay.赐福续费货币类型)((当前存档_赐福 != null) ? ((int)当前存档_赐福.赐福续费货币) : 0);
            存档.赐福续费价格 = (当前存档_赐福 != null) ? Mathf.Max(0, 当前存档_赐福.赐福续费价格) : 0;
            存档.赐福续费家园币价格 = (当前存档_赐福 != null) ? Mathf.Max(0, 当前存档_赐福.赐福续费家园币价格) : 0;
            存档.是否关闭冒险窗口 = 层级.Instance.冒险UI.GetComponent<冒险UI>().是否关闭窗口;
            // Characters on the player layer are added first, then those in the revive area, and
            // both go into 玩家区; only the waiting area fills 待战区.
            if (层级.Instance.玩家层.childCount > 0)
            {
                foreach (Transform 角色节点 in 层级.Instance.玩家层)
                {
                    存档.玩家区.Add(角色序列化(角色节点.GetComponent<character>()));
                }
            }
            if (层级.Instance.复活区.childCount > 0)
            {
                foreach (Transform 角色节点 in 层级.Instance.复活区)
                {
                    存档.玩家区.Add(角色序列化(角色节点.GetComponent<character>()));
                }
            }
            if (层级.Instance.待战区.childCount > 0)
            {
                foreach (Transform 角色节点 in 层级.Instance.待战区)
                {
                    存档.待战区.Add(角色序列化(角色节点.GetComponent<character>()));
                }
            }
            // Warehouse lists are cleared first so the loop below rebuilds them from the current
            // warehouse layers, one per index.
            清空玩家仓库存档列表(存档);
            foreach (int 仓库索引 in 枚举玩家仓库索引())
            {
                储存仓库(获取仓库层(仓库索引), 仓库索引, 存档);
            }
            // Each of the three recruit slots is saved only when both its object and its character
            // component exist, so 招募区 can hold 0 to 3 entries.
            招募 招募组件 = null;
            if (层级.Instance != null && 层级.Instance.招募UI != null)
            {
                招募组件 = 层级.Instance.招募UI.GetComponent<招募>();
            }
            if (招募组件 != null)
            {
                if (招募组件.新角色0 != null)
                {
                    character 角色组件0 = 招募组件.新角色0.GetComponent<character>();
                    if (角色组件0 != null)
                    {
                        存档.招募区.Add(角色序列化(角色组件0));
                    }
                }
                if (招募组件.新角色1 != null)
                {
                    character 角色组件1 = 招募组件.新角色1.GetComponent<character>();
                    if (角色组件1 != null)
                    {
                        存档.招募区.Add(角色序列化(角色组件1));
                    }
                }
                if (招募组件.新角色2 != null)
                {
                    character 角色组件2 = 招募组件.新角色2.GetComponent<character>();
                    if (角色组件2 != null)
                    {
                        存档.招募区.Add(角色序列化(角色组件2));
                    }
                }
            }
            // Bag items keep their child index as their slot index. Gems and then materials are
            // appended after them, numbered from one past the highest bag slot index saved. For
            // example, bag items saved in slots 0 to 2 mean the first gem gets slot index 3.
            if (GamePlay.Instance.库存管理.锻造小包UI.GetComponent<锻造工具包>() != null)
            {
                // Scrap is also stored at the top level, as 0 when GamePlay or its resources are
                // missing.
                存档.废料 = ((GamePlay.Instance != null && GamePlay.Instance.资源 != null) ? GamePlay.Instance.资源.废料 : 0);
                // Cleared so the list is rebuilt from the three inventories below.
                存档.锻造工具小包库存.Clear();
                if (GamePlay.Instance.锻造工具小包库存 != null)
                {
                    for (int i = 0; i < GamePlay.Instance.锻造工具小包库存.childCount; i++)
                    {
                        Transform 子物体 = GamePlay.Instance.锻造工具小包库存.GetChild(i);
                        if (子物体 != null && 子物体.gameObject != null)
                        {
                            GameObject 物品对象 = 子物体.gameObject;
                            Goodsbase 物品组件 = 物品对象.GetComponent<Goodsbase>();
                            // Items with 数量 of 0 or less, or that don't serialize to 物品存档, are
                            // left out, but the child index i still advances. For example, a
                            // skipped child at 1 leaves bag indices 0 and 2.
                            if (物品组件 != null && 物品组件.数量 > 0 && 物品序列化(物品对象) is 物品存档 物品)
                            {
                                物品.格子索引 = i;
                                存档.锻造工具小包库存.Add(物品);
                            }
                        }
                    }
                }
                // When no bag item was saved, numbering for gems and materials starts at 0.
                int 下一格子索引 = 存档.锻造工具小包库存.Count > 0 ? 存档.锻造工具小包库存.Max(x => x.格子索引) + 1 : 0;
                if (GamePlay.Instance.临时宝石库存 != null)
                {
                    for (int i = 0; i < GamePlay.Instance.临时宝石库存.childCount; i++)
                    {
                        Transform 子物体 = GamePlay.Instance.临时宝石库存.GetChild(i);
                        if (子物体 != null && 子物体.gameObject != null)
                        {
                            GameObject 物品对象 = 子物体.gameObject;
                            Goodsbase 物品组件 = 物品对象.GetComponent<Goodsbase>();
                            if (物品组件 != null && 物品组件.数量 > 0 && 物品序列化(物品对象) is 物品存档 物品)
                            {
                                // Post-increment: this item gets the current value and the next
                                // item gets one more, continuing across gems and then materials.
                                物品.格子索引 = 下一格子索引++;
                                存档.锻造工具小包库存.Add(物品);
                            }
                        }
                    }
                }
                if (GamePlay.Instance.临时锻造材料库存 != null)
                {
                    for (int j = 0; j < GamePlay.Instance.临时锻造材料库存.childCount; j++)
                    {
                        Transform 子物体 = GamePlay.Instance.临时锻造材料库存.GetChild(j);
                        if (子物体 != null && 子物体.gameObject != null)
                        {
                            GameObject 物品对象 = 子物体.gameObject;
                            Goodsbase 物品组件 = 物品对象.GetComponent<Goodsbase>();
                            if (物品组件 != null && 物品组件.数量 > 0 && 物品序列化(物品对象) is 物品存档 物品)
                            {
                                物品.格子索引 = 下一格子索引++;
                                存档.锻造工具小包库存.Add(物品);
                            }
                        }
                    }
                }
            }
            // Building entries are added to the snapshot after the inventories and before tutorial
            // state is settled.
            保存建筑项(存档);
            // The outer catch swallows any exception from the tutorial block, and the save carries
            // on with whatever tutorial fields were set by then.
            try
            {
                bool 新档或覆盖 = 正在创建新存档;
                // True when 序号 is outside the _存档槽已存在 array or that slot is not marked as
                // existing.
                bool 旧槽未记录 = !(序号 >= 0 && 序号 < _存档槽已存在.Length && _存档槽已存在[序号]);
                存档类 评估存档 = 获取当前存档();
                // True when there is no cached save, it has no roster list, or the roster is
                // empty.
                bool 内存无玩家 = 评估存档 == null || 评估存档.玩家区 == null || 评估存档.玩家区.Count == 0;
                bool 视为空槽 = 旧槽未记录 && 内存无玩家;
                // 内存无玩家情况下，如果引导已非初始状态，说明数据异常，不视为新建存档
                if (!新档或覆盖 && 视为空槽 && 新手引导管理器.Instance != null &&
                    新手引导管理器.Instance.获取当前任务序号_用于持久化() > 1)
                {
                    // Keeps the tutorial from being reset to its first task, and marks the slot as
                    // existing so later saves skip this path.
                    视为空槽 = false;
                    标记存档槽存在_内部(序号, true);
                }
                // A save counts as new either when a new save is being created or when the slot
                // still looks empty after the check above.
                bool 视为新建 = 新档或覆盖 || 视为空槽;
                // A new save always gets the talent-reset flag set.
                存档.已执行新版天赋重置 = 视为新建 || (存档.已执行新版天赋重置 || _待写入天赋重置标记);
                if (视为新建)
                {
                    // A new save starts the tutorial from task 1 with no rewards or dialogue steps
                    // recorded.
                    存档.引导_当前任务序号 = 1;
                    存档.引导_已发放镶嵌进度奖励 = false;
                    存档.引导_已触发对话步骤 = new List<int>();
                    存档.引导_当前考核证级 = 资格证等级.高级佣兵证;
                    存档.引导_已发放证书奖励 = false;
                    存档.引导_已发放步骤编号奖励 = new List<int>();
                }
                else if (新手引导管理器.Instance != null)
                {
                    // Version and task number are read outside the inner try. If any getter inside
                    // it throws, the fields assigned before the failure keep their values and the
                    // rest keep defaults.
                    存档.引导_任务系统版本 = 新手引导管理器.Instance.获取任务系统版本号_用于持久化();
                    存档.引导_当前任务序号 = 新手引导管理器.Instance.获取当前任务序号_用于持久化();
                    try
                    {
                        存档.引导_已发放镶嵌进度奖励 = 新手引导管理器.Instance.获取_已发放镶嵌宝石进度奖励();
                        存档.引导_已触发对话步骤 = 新手引导管理器.Instance.获取已触发对话步骤快照();
                        存档.引导_当前考核证级 = 新手引导管理器.Instance.当前考核证级;
                        存档.引导_已发放证书奖励 = 新手引导管理器.Instance.获取_已发放证书奖励();
                        存档.引导_已发放步骤编号奖励 = 新手引导管理器.Instance.获取已发放步骤编号奖励快照();
                        存档.引导_十连抽任务进度 = 新手引导管理器.Instance.获取_十连抽任务进度();
                        存档.引导_十连抽分类进度 = 新手引导管理器.Instance.获取_十连抽任务分类进度();
                        存档.引导_高品质抽取进度 = 新手引导管理器.Instance.获取_高品质抽取进度();
                        存档.引导_家园建筑任务进度 = 新手引导管理器.Instance.获取_家园建筑任务进度();
                        存档.引导_天赋节点任务进度 = 新手引导管理器.Instance.获取_天赋节点任务进度();
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // 引导管理器未就绪等边界情况，从数据层 fallback 获取
                    存档类 当前存档_引导fallback = 获取当前存档();
                    if (当前存档_引导fallback != null)
                    {
                        // When the cached sequence is 0 or less but players exist, a sequence is
                        // derived from adventure level: 20 or more gives 15, 5 to 19 gives 10, 2
                        // to 4 gives 5, and anything lower gives 2. For example, level 7 gives 10.
                        int 有效序号 = 当前存档_引导fallback.引导_当前任务序号;
                        if (有效序号 <= 0 && 当前存档_引导fallback.玩家区 != null && 当前存档_引导fallback.玩家区.Count > 0)
                        {
                            int 冒险等级_引导 = 当前存档_引导fallback.冒险等级;
                            有效序号 = 冒险等级_引导 >= 20 ? 15 : 冒险等级_引导 >= 5 ? 10 : 冒险等级_引导 >= 2 ? 5 : 2;
                        }
                        存档.引导_当前任务序号 = 有效序号;
                        存档.引导_已发放镶嵌进度奖励 = 当前存档_引导fallback.引导_已发放镶嵌进度奖励;
                        // Null lists from the cached save are replaced with empty ones.
                        存档.引导_已触发对话步骤 = 当前存档_引导fallback.引导_已触发对话步骤 ?? new List<int>();
                        存档.引导_当前考核证级 = 当前存档_引导fallback.引导_当前考核证级;
                        存档.引导_已发放证书奖励 = 当前存档_引导fallback.引导_已发放证书奖励;
                        存档.引导_已发放步骤编号奖励 = 当前存档_引导fallback.引导_已发放步骤编号奖励 ?? new List<int>();
                        // A negative stored version is clamped to 0.
                        存档.引导_任务系统版本 = Mathf.Max(0, 当前存档_引导fallback.引导_任务系统版本);
                        存档.引导_十连抽任务进度 = 当前存档_引导fallback.引导_十连抽任务进度;
                        存档.引导_十连抽分类进度 = 当前存档_引导fallback.引导_十连抽分类进度;
                        存档.引导_高品质抽取进度 = 当前存档_引导fallback.引导_高品质抽取进度;
                        存档.引导_家园建筑任务进度 = 当前存档_引导fallback.引导_家园建筑任务进度;
                        存档.引导_天赋节点任务进度 = 当前存档_引导fallback.引导_天赋节点任务进度;
                    }
                    else
                    {
                        // With no cached save either, tutorial state is written as for a new save,
                        // and every progress counter is set to 0.
                        存档.引导_当前任务序号 = 1;
                        存档.引导_已发放镶嵌进度奖励 = false;
                        存档.引导_已触发对话步骤 = new List<int>();
                        存档.引导_当前考核证级 = 资格证等级.高级佣兵证;
                        存档.引导_已发放证书奖励 = false;
                        存档.引导_已发放步骤编号奖励 = new List<int>();
                        存档.引导_任务系统版本 = 0;
                        存档.引导_十连抽任务进度 = 0;
                        存档.引导_十连抽分类进度 = 0;
                        存档.引导_高品质抽取进度 = 0;
                        存档.引导_家园建筑任务进度 = 0;
                        存档.引导_天赋节点任务进度 = 0;
                    }
                }
            }
            catch
            {
            }
            // An empty roster only logs a warning; the save still goes ahead.
            if (存档.玩家区 == null || 存档.玩家区.Count == 0)
            {
                Debug.LogWarning($"[存档] 存档{序号}玩家区为空，仍继续保存其他数据");
            }
            // True only while the file is built and written; both the failure path and the success
            // path set it back to false.
            正在保存中 = true;
            try
            {
                try
                {
                    // Home data is synced before the file is built, and any failure here is
                    // ignored.
                    家园系统.家园管理器.Instance?.同步存档数据到内存();
                }
                catch
                {
                }
                // Keys are built from the slot number: slot 1 writes "Save1", "HaveSave1" as true
                // and "DeletedSave1" as false. "SaveS" holds the system settings shared by every
                // slot.
                ES3File es3File = new ES3File(true);
                es3File.Save("Save" + 序号, 存档);
                es3File.Save("HaveSave" + 序号, true);
                es3File.Save("DeletedSave" + 序号, false);
                es3File.Save("SaveS", 系统存档);
                try
                {
                    家园系统.家园管理器.Instance?.写入ES3File(es3File);
                }
                catch
                {
                }
                // Queued actions run after the main data, so they can add or overwrite keys in the
                // same file. A failing action is ignored without stopping the others, and it is
                // not requeued.
                if (list != null && list.Count > 0)
                {
                    foreach (Action<ES3File> action in list)
                    {
                        try
                        {
                            action(es3File);
                        }
                        catch
                        {
                        }
                    }
                }
                try
                {
                    // If the disk write throws, the whole batch is requeued and the exception is
                    // rethrown to the outer catch.
                    写入ES3File到磁盘_内部(es3File);
                }
                catch
                {
                    if (list != null)
                    {
                        lock (_待保存操作)
                        {
                            _待保存操作.InsertRange(0, list);
                        }
                    }
                    throw;
                }
            }
            catch (Exception ex)
            {
                // On failure the cached slot save stays as it was and 正在创建新存档 keeps its value. The
                // success counter drops by one but never below zero.
                Debug.LogWarning("[存档] 保存未成功(下次自动重试): " + ex.Message);
                正在保存中 = false;
                if (连续成功保存次数 > 0) 连续成功保存次数--;
                return;
            }
            正在保存中 = false;
            // Cleared only after a successful write, so a failed new-save attempt is still treated
            // as new on the next try.
            正在创建新存档 = false;
            // The snapshot becomes the cached save of its slot; a 序号 outside 0 to 2 caches
            // nothing.
            switch (序号)
            {
                case 0:
                    存档1 = 存档;
                    break;
                case 1:
                    存档2 = 存档;
                    break;
                case 2:
                    存档3 = 存档;
                    break;
            }
            标记存档槽存在_内部(序号, true);
            // Directory cleanup runs only for forced synchronous saves and never while the
            // application is exiting; its errors are ignored.
            if (_强制同步保存 && !_正在退出应用)
            {
                try
                {
                    清理存档目录();
                }
                catch
                {
                }
            }
        }
        finally
        {
            // Elapsed seconds converted to milliseconds; for example, a difference of 0.25 is
            // stored as 250.
            最近保存耗时毫秒 = (Time.realtimeSinceStartup - realtimeSinceStartup) * 1000f;
            最近保存内存增量MB = 0;
            最近保存完成时间 = Time.realtimeSinceStartup;
            // Cleared here so that every return path, early or not, lets the next call run a save.
            正在执行保存 = false;
            if (lockTaken)
            {
                Monitor.Exit(保存锁);
            }
        }
    }
}
