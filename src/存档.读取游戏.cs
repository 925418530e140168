/*
 * Loads one save slot into the running game. It first resets the load counters and timers and
 * clears the old scene, pools and home state. It then restores the settings shared by all slots
 * and picks the slot's in-memory save data, or a blank one if there is none. That data is copied
 * into the GamePlay singleton, the battle screen, inventory, UI and helper objects, with clamping
 * and legacy fixes along the way. Non-critical content is restored synchronously, and
 * item-creation failures are counted and logged. Old boss unlock flags are migrated from
 * PlayerPrefs. Characters and the callback are finished in the same frame, and the home data then
 * loads in a coroutine. Most side steps sit in empty catch blocks, so a failure there is ignored
 * and the load continues.
 */
using System;
using System.Linq;
using UnityEngine;
using Steamworks;
using DG.Tweening;
using Debug = UnityEngine.Debug;

public partial class 存档 : MonoBehaviour
{
    /// <summary>
    /// Runs the load in this order: reset state, tear down, restore settings, choose the slot,
    /// validate it, copy fields, restore content, migrate, then finish. Later steps read values
    /// that earlier ones set, such as 序号, 有有效存档 and the item counters.
    /// </summary>
    public void 读取游戏(Action 完成回调 = null)
    {
        // 记录读档阶段的性能快照，便于后续定位长耗时问题。
        标记性能阶段("读取游戏", "开始读档");

        // Stops any finishing coroutine left by an earlier load, so it cannot keep running against
        // the state this load is about to rebuild.
        if (_异步读档收尾协程 != null)
        {
            StopCoroutine(_异步读档收尾协程);
            _异步读档收尾协程 = null;
        }

        _读档阶段中 = true;
        // The item-creation counters start at zero here and are checked again after 恢复读档非关键内容_同步,
        // so they only count items from this load.
        _本次读档物品创建尝试数 = 0;
        _本次读档物品创建成功数 = 0;
        _本次读档物品创建失败数 = 0;
        _本次读档疑似物品丢失 = false;
        _已加载读档仓库.Clear();
        _读档中仓库.Clear();
        // Pending delayed saves, the autosave and backup timers, and the one-shot immediate-save
        // permission are all cleared, so none of them carries over from before the load.
        _延迟保存待执行 = false;
        _延迟保存计时器 = 0f;
        _自动保存计时器 = 0f;
        _自动备份计时器 = 0f;
        _允许一次立即保存 = false;

        // An exception from clearing the save directory is swallowed and the load goes on. The
        // same empty-catch pattern is used below for home UI init, pool reset and the home manager
        // notice.
        try
        {
            清理存档目录();
        }
        catch
        {
        }

        try
        {
            层级.Instance?.家园UI?.GetComponent<家园UI>()?.初始化家园();
        }
        catch
        {
        }

        标记性能阶段("读取游戏", "清理层级前");
        // 清理层级 is not wrapped in a try, so an exception here ends the whole load, unlike the
        // guarded steps around it.
        清理层级();
        标记性能阶段("读取游戏", "清理层级后");
        try
        {
            装备对象池辅助.重置所有池();
        }
        catch
        {
        }

        try
        {
            家园系统.家园管理器.Instance?.标记角色读档开始();
        }
        catch
        {
        }

        // The slot index either keeps the current value, clamped to 0..2 (5 becomes 2, -1 becomes
        // 0), or comes from the ES3 key "SelectSave", defaulting to 0. The ES3 value is used as
        // read.
        if (_读取游戏使用当前序号)
        {
            序号 = Mathf.Clamp(序号, 0, 2);
        }
        else
        {
            序号 = ES3.Load<int>("SelectSave", 0);
        }

        // 恢复全局系统设置（跨存档共用）。
        if (系统存档 == null)
        {
            // When no global settings object exists yet, one is built from the live 设置 values. A
            // volume of zero or below is replaced by 0.5 in both places; a positive volume is
            // kept.
            系统存档 = new 系统存档类();
            if (设置.BGM音量 > 0f)
            {
                系统存档.BGM音量 = 设置.BGM音量;
            }
            else
            {
                系统存档.BGM音量 = 0.5f;
                设置.BGM音量 = 0.5f;
            }
            if (设置.音效音量 > 0f)
            {
                系统存档.音效音量 = 设置.音效音量;
            }
            else
            {
                系统存档.音效音量 = 0.5f;
                设置.音效音量 = 0.5f;
            }
        }
        // From here the global settings object is the source of truth, overwriting 设置 field by
        // field. This also happens when 系统存档 already existed and differs from 设置.
        设置.BGM音量 = 系统存档.BGM音量;
        设置.音效音量 = 系统存档.音效音量;
        设置.隐藏后静音 = 系统存档.隐藏后静音;
        设置.显示设置 = 系统存档.显示设置;
        设置.老板键组合 = 系统存档.老板键组合;
        设置.允许拖拽场景 = 系统存档.允许拖拽场景;
        设置.显示伤害数字 = 系统存档.显示伤害数字;
        设置.屏蔽特效 = 系统存档.屏蔽特效;
        设置.禁用传奇BOSS震动 = 系统存档.禁用传奇BOSS震动;
        设置.当前屏幕序号 = 系统存档.当前屏幕序号;
        设置.允许老板键 = 系统存档.允许老板键;
        设置.监听1 = 系统存档.监听1;
        设置.监听2 = 系统存档.监听2;
        // Both hotkey records on 设置.监听 are kept equal to the stored listen values, and the
        // settings UI flags mirror the effect and shake toggles.
        设置.监听.记录快捷1 = 系统存档.监听1;
        设置.监听.记录快捷2 = 系统存档.监听2;
        设置UI.特效已屏蔽 = 设置.屏蔽特效;
        设置UI.传奇BOSS震动已禁用 = 设置.禁用传奇BOSS震动;
        // Part of the settings is applied later by a coroutine; the runtime switches and volume
        // are applied right away below.
        StartCoroutine(延迟应用设置());
        try
        {
            设置.应用运行时开关(true);
        }
        catch
        {
        }

        if (声音.Instance != null)
        {
            声音.Instance.应用音量设置();
        }

        存档类 当前存档数据 = null;
        bool 有有效存档 = 存档槽存在(序号);
        // A slot refresh is requested only when more than 10 seconds of real time
        // (Time.realtimeSinceStartup) have passed since _上次刷新存档时间. Otherwise the cached in-memory
        // slot is used unchanged.
        bool 需要异步刷新本槽存档 = Time.realtimeSinceStartup - _上次刷新存档时间 > 10f;

        // For each slot, the save counts as valid only if 存档槽存在 is true and the matching in-memory
        // object is non-null. Otherwise a fresh 存档类 is used and 有有效存档 becomes false, so the later
        // steps treat the load as a new game.
        switch (序号)
        {
            case 0:
                if (需要异步刷新本槽存档)
                {
                    刷新单个存档(0);
                }
                if (有有效存档 && 存档1 != null)
                {
                    当前存档数据 = 存档1;
                }
                else
                {
                    当前存档数据 = new 存档类();
                    有有效存档 = false;
                }
                break;
            case 1:
                if (需要异步刷新本槽存档)
                {
                    刷新单个存档(1);
                }
                if (有有效存档 && 存档2 != null)
                {
                    当前存档数据 = 存档2;
                }
                else
                {
                    当前存档数据 = new 存档类();
                    有有效存档 = false;
                }
                break;
            case 2:
                if (需要异步刷新本槽存档)
                {
                    刷新单个存档(2);
                }
                if (有有效存档 && 存档3 != null)
                {
                    当前存档数据 = 存档3;
                }
                else
                {
                    当前存档数据 = new 存档类();
                    有有效存档 = false;
                }
                break;
        }

        if (有有效存档 && 当前存档数据 != null)
        {
            // If no readable player character can be secured, the load is downgraded to invalid.
            // The loaded object is kept, though, so its fields are still copied below. The
            // magic-attack repair runs only when the check passes.
            if (!确保存档存在可读取玩家角色(当前存档数据, true))
            {
                有有效存档 = false;
            }
            else
            {
                角色基础魔攻存档修复.检查并修复(当前存档数据);
            }
        }

        if (!有有效存档)
        {
            // An invalid or new save always starts with scene and UI scale at 1, both in the data
            // and in 设置.
            当前存档数据.场景缩放 = 1f;
            当前存档数据.UI缩放 = 1f;
            if (设置 != null)
            {
                设置.场景缩放 = 1f;
                设置.UI缩放 = 1f;
            }
        }

        // The one-time talent reset is needed only for a valid save with at least one entry in 玩家区
        // that has not yet recorded the reset.
        _本次读档需要一次性重置天赋 = 有有效存档
            && 当前存档数据 != null
            && 当前存档数据.玩家区 != null
            && 当前存档数据.玩家区.Count > 0
            && !当前存档数据.已执行新版天赋重置;

        if (_本次读档需要一次性重置天赋)
        {
            // The flag is set on the data and written back to the slot's in-memory field. A later
            // save then carries the marker, and _待写入天赋重置标记 requests writing it.
            当前存档数据.已执行新版天赋重置 = true;
            _待写入天赋重置标记 = true;
            // 把已修正的标记写回对应槽位的内存存档，确保后续保存不会丢失标记
            switch (序号)
            {
                case 0: 存档1 = 当前存档数据; break;
                case 1: 存档2 = 当前存档数据; break;
                case 2: 存档3 = 当前存档数据; break;
            }
        }
        else
        {
            // With no reset this time, the pending-write flag mirrors whatever the data already
            // says. A save that was reset before therefore keeps the marker on the next write.
            _待写入天赋重置标记 = 当前存档数据 != null && 当前存档数据.已执行新版天赋重置;
        }

        战斗画面 方案 = 层级.Instance.战斗画面.GetComponent<战斗画面>();
        GamePlay.Instance.金币 = 当前存档数据.金币;
        GamePlay.Instance.钻石 = 当前存档数据.钻石;
        GamePlay.Instance.金币十亿 = 当前存档数据.金币十亿;
        GamePlay.Instance.钻石十亿 = 当前存档数据.钻石十亿;
        // Amounts of a billion or more move into the billions counter. For example, 金币 =
        // 2,500,000,000 adds 2 to 金币十亿 and leaves 500,000,000. Negative values skip this split and
        // are then clamped to 0, as are negative billion counters.
        if (GamePlay.Instance.金币 >= 1000000000L)
        {
            GamePlay.Instance.金币十亿 += (int)(GamePlay.Instance.金币 / 1000000000L);
            GamePlay.Instance.金币 %= 1000000000L;
        }
        if (GamePlay.Instance.钻石 >= 1000000000L)
        {
            GamePlay.Instance.钻石十亿 += (int)(GamePlay.Instance.钻石 / 1000000000L);
            GamePlay.Instance.钻石 %= 1000000000L;
        }
        if (GamePlay.Instance.金币 < 0L)
        {
            GamePlay.Instance.金币 = 0L;
        }
        if (GamePlay.Instance.钻石 < 0L)
        {
            GamePlay.Instance.钻石 = 0L;
        }
        if (GamePlay.Instance.金币十亿 < 0)
        {
            GamePlay.Instance.金币十亿 = 0;
        }
        if (GamePlay.Instance.钻石十亿 < 0)
        {
            GamePlay.Instance.钻石十亿 = 0;
        }

        GamePlay.Instance.资源.主教_圣水 = 当前存档数据.资源数据.主教_圣水;
        GamePlay.Instance.资源.主教_曲奇 = 当前存档数据.资源数据.主教_曲奇;
        GamePlay.Instance.资源.冰法师_冰晶蝴蝶 = 当前存档数据.资源数据.冰法师_冰晶蝴蝶;
        GamePlay.Instance.资源.冰法师_魔镜 = 当前存档数据.资源数据.冰法师_魔镜;
        GamePlay.Instance.资源.狂战士_汉堡 = 当前存档数据.资源数据.狂战士_汉堡;
        GamePlay.Instance.资源.狂战士_麻绳 = 当前存档数据.资源数据.狂战士_麻绳;
        GamePlay.Instance.资源.忍者_艾草 = 当前存档数据.资源数据.忍者_艾草;
        GamePlay.Instance.资源.忍者_铁甲将军 = 当前存档数据.资源数据.忍者_铁甲将军;
        GamePlay.Instance.资源.猎人_宠物摇铃 = 当前存档数据.资源数据.猎人_宠物摇铃;
        GamePlay.Instance.资源.猎人_钓鱼竿 = 当前存档数据.资源数据.猎人_钓鱼竿;
        GamePlay.Instance.资源.改名卡 = 当前存档数据.资源数据.改名卡;

        // 灵魂石可能为非法负值，保存强制回落为0，确保数字域只在非负范围
        long 当前灵魂石 = 当前存档数据.资源数据.灵魂石;
        // A negative soul stone count within int range is read back as an unsigned 32-bit value:
        // -1 becomes 4294967295 and -2147483648 becomes 2147483648. Anything below int.MinValue
        // stays negative and is turned into 0 by Math.Max.
        if (当前灵魂石 < 0L && 当前灵魂石 >= int.MinValue)
        {
            当前灵魂石 = (uint)(int)当前灵魂石;
            Debug.LogWarning($"[存档] 检测到旧版灵魂石溢出，已自动修复为 {当前灵魂石}");
        }
        GamePlay.Instance.资源.灵魂石 = Math.Max(0L, 当前灵魂石);
        GamePlay.Instance.资源.简历 = 当前存档数据.资源数据.简历;
        GamePlay.Instance.资源.遗迹钥匙 = 当前存档数据.资源数据.遗迹钥匙;
        GamePlay.Instance.资源.情绪价值上限 = 当前存档数据.资源数据.情绪价值上限;
        GamePlay.Instance.资源.情绪价值 = 当前存档数据.资源数据.情绪价值;
        GamePlay.Instance.资源.树枝 = 当前存档数据.资源数据.树枝;
        GamePlay.Instance.资源.松木 = 当前存档数据.资源数据.松木;
        GamePlay.Instance.资源.橡木 = 当前存档数据.资源数据.橡木;
        GamePlay.Instance.资源.胡桃 = 当前存档数据.资源数据.胡桃;
        GamePlay.Instance.资源.银木 = 当前存档数据.资源数据.银木;
        GamePlay.Instance.资源.水 = 当前存档数据.资源数据.水;
        GamePlay.Instance.资源.废料 = 当前存档数据.资源数据.废料;
        // 刷新资源 runs once, after every resource field has been assigned.
        GamePlay.Instance.资源.刷新资源();
        // The saved day key is compared with month plus day; on 5 March that key is 3 + 5 = 8. On
        // a match the saved hour, minute and second are restored. Otherwise the clock restarts at
        // 2:00:00. In both cases the day is 0.
        if (当前存档数据.记录天 == System.DateTime.Now.Month + System.DateTime.Now.Day)
        {
            GamePlay.Instance.当前天 = 0;
            GamePlay.Instance.当前时 = 当前存档数据.记录时;
            GamePlay.Instance.当前分 = 当前存档数据.记录分;
            GamePlay.Instance.当前秒 = 当前存档数据.记录秒;
        }
        else
        {
            GamePlay.Instance.当前天 = 0;
            GamePlay.Instance.当前时 = 2;
            GamePlay.Instance.当前分 = 0;
            GamePlay.Instance.当前秒 = 0;
        }
        GamePlay.Instance.冒险等级 = 当前存档数据.冒险等级;
        
        // The portrait frame, scene and control positions are taken as saved here, then clamped
        // and reapplied further down once scaling is known.
        角色父.角色框父级坐标 = 当前存档数据.头像父级坐标;
        this.拖拽场景.最后坐标 = 当前存档数据.场景坐标;
        GamePlay.Instance.自动复活 = 当前存档数据.自动复活;
        GamePlay.Instance.设置已解锁仓库(当前存档数据.已解锁仓库);
        方案.当前场景 = 当前存档数据.当前场景;
        方案.当前层数 = 当前存档数据.当前层数;
        GamePlay.Instance.刷怪.当前波次 = 当前存档数据.当前波次;
        // 读取上次刷新次数
        层级.Instance.招募UI.GetComponent<招募>().当前刷新次数 = 当前存档数据.刷新次数;
        冒险ui.挑战1 = 当前存档数据.挑战1;
        冒险ui.挑战2 = 当前存档数据.挑战2;
        冒险ui.挑战3 = 当前存档数据.挑战3;
        冒险ui.挑战4 = 当前存档数据.挑战4;
        冒险ui.挑战1_名称 = 当前存档数据.挑战1_名称;
        冒险ui.挑战2_名称 = 当前存档数据.挑战2_名称;
        冒险ui.挑战3_名称 = 当前存档数据.挑战3_名称;
        冒险ui.挑战4_名称 = 当前存档数据.挑战4_名称;
        冒险ui.挑战1_立绘序号 = 当前存档数据.挑战1_立绘序号;
        冒险ui.挑战2_立绘序号 = 当前存档数据.挑战2_立绘序号;
        冒险ui.挑战3_立绘序号 = 当前存档数据.挑战3_立绘序号;
        冒险ui.挑战4_立绘序号 = 当前存档数据.挑战4_立绘序号;
        冒险ui.是否关闭窗口 = 当前存档数据.是否关闭冒险窗口;
        try
        {
            // The adventure UI is refreshed only after all four challenge slots, names, portraits
            // and the window flag are set, and a refresh error is ignored.
            冒险ui.刷新UI();
        }
        catch
        {
        }
        GamePlay.Instance.库存管理.选择出售颜色 = 当前存档数据.出售颜色;
        层级.Instance.奖励领取 = 当前存档数据.奖励领取;
        bb.设置限制等级数值(当前存档数据.限制等级);
        bb.自动拾取装备 = 当前存档数据.自动拾取装备;
        bb.自动出售装备 = 当前存档数据.自动出售装备;
        bb.收藏页允许拾取 = 当前存档数据.收藏页允许拾取;
        bb.上锁物品允许Shift出售 = 当前存档数据.上锁后也允许单件出售;
        // The quality and level sell conditions are always turned on here, whatever the save
        // holds; only the or-mode and the quality-7 rule come from the data.
        bb.出售条件_品质 = true;
        bb.出售条件_等级 = true;
        bb.出售条件使用或者 = 当前存档数据.出售条件使用或者;
        bb.仅品质7受等级限制 = 当前存档数据.仅品质7受等级限制;
        方案.当前场景难度 = 当前存档数据.当前场景难度;
        GamePlay.Instance.赐福 = 当前存档数据.当前赐福;
        // Blessing time and quality are clamped to zero or above, then normalised. The icon and
        // effect are restored only for a real blessing that still has time left.
        GamePlay.Instance.赐福剩余时间 = Mathf.Max(0f, 当前存档数据.赐福剩余时间);
        GamePlay.Instance.赐福数值 = 当前存档数据.赐福数值;
        GamePlay.Instance.赐福品质 = Mathf.Max(0, 当前存档数据.赐福品质);
        GamePlay.Instance.自动续费赐福 = 当前存档数据.自动续费赐福;
        GamePlay.Instance.规范化赐福状态();
        // 兼容旧存档/秒级推进：只要赐福还没有真正耗尽，读档时就应立即把图标和持续效果补回。
        if (GamePlay.Instance.赐福 != GamePlay.全局赐福.无赐福 && GamePlay.Instance.赐福剩余时间 > 0f)
        {
            GamePlay.Instance.恢复赐福UI();
        }
        层级.Instance.设置UI.GetComponent<设置UI>().显示设置 = 当前存档数据.显示设置;
        方案.精灵之森难度解锁 = 当前存档数据.精灵之森难度解锁;
        方案.旧镇难度解锁 = 当前存档数据.旧镇难度解锁;
        方案.女妖花园难度解锁 = 当前存档数据.女妖花园难度解锁;
        方案.黄昏庭院难度解锁 = 当前存档数据.黄昏庭院难度解锁;
        方案.血族古堡难度解锁 = 当前存档数据.血族古堡难度解锁;
        方案.北涯雪山难度解锁 = 当前存档数据.北涯雪山难度解锁;
        方案.荒蛮草原难度解锁 = 当前存档数据.荒蛮草原难度解锁;
        方案.永夜暗泽难度解锁 = 当前存档数据.永夜暗泽难度解锁;
        方案.闹鬼农场难度解锁 = 当前存档数据.闹鬼农场难度解锁;
        方案.绿洲镇难度解锁 = 当前存档数据.绿洲镇难度解锁;
        方案.孢子祖地难度解锁 = 当前存档数据.孢子祖地难度解锁;
        方案.天神塔遗迹难度解锁 = 当前存档数据.天神塔遗迹难度解锁;
        方案.远古竞技场难度解锁 = 当前存档数据.远古竞技场难度解锁;
        方案.创世塔难度解锁 = 当前存档数据.创世塔难度解锁;
        方案.法则神殿难度解锁 = 当前存档数据.法则神殿难度解锁;
        方案.镜世界难度解锁 = 当前存档数据.镜世界难度解锁;
        // These four scenes always have at least difficulty 1 unlocked, so a stored 0 becomes 1.
        方案.南天门难度解锁 = Mathf.Max(1, 当前存档数据.南天门难度解锁);
        方案.花果山难度解锁 = Mathf.Max(1, 当前存档数据.花果山难度解锁);
        方案.彩虹桥难度解锁 = Mathf.Max(1, 当前存档数据.彩虹桥难度解锁);
        方案.阿斯加德难度解锁 = Mathf.Max(1, 当前存档数据.阿斯加德难度解锁);
        方案.精灵之森难度选择记录 = 当前存档数据.精灵之森难度选择记录;
        方案.旧镇难度选择记录 = 当前存档数据.旧镇难度选择记录;
        方案.女妖花园难度选择记录 = 当前存档数据.女妖花园难度选择记录;
        方案.黄昏庭院难度选择记录 = 当前存档数据.黄昏庭院难度选择记录;
        方案.血族古堡难度选择记录 = 当前存档数据.血族古堡难度选择记录;
        方案.北涯雪山难度选择记录 = 当前存档数据.北涯雪山难度选择记录;
        方案.荒蛮草原难度选择记录 = 当前存档数据.荒蛮草原难度选择记录;
        方案.永夜暗泽难度选择记录 = 当前存档数据.永夜暗泽难度选择记录;
        方案.闹鬼农场难度选择记录 = 当前存档数据.闹鬼农场难度选择记录;
        方案.绿洲镇难度选择记录 = 当前存档数据.绿洲镇难度选择记录;
        方案.孢子祖地难度选择记录 = 当前存档数据.孢子祖地难度选择记录;
        方案.天神塔遗迹难度选择记录 = 当前存档数据.天神塔遗迹难度选择记录;
        方案.远古竞技场难度选择记录 = 当前存档数据.远古竞技场难度选择记录;
        外域管理.设置当前古神Boss索引(当前存档数据.古神墓地当前Boss索引);
        // A missing ancient-god unlock list falls back to three entries of 1.
        外域管理.设置全部古神难度解锁(当前存档数据.古神难度解锁?.ToArray() ?? new[] { 1, 1, 1 });
        外域管理.设置外域难度选择记录(战斗画面.场景.创世塔, 当前存档数据.创世塔难度选择记录);
        外域管理.设置外域难度选择记录(战斗画面.场景.规则神殿, 当前存档数据.法则神殿难度选择记录);
        外域管理.设置外域难度选择记录(战斗画面.场景.古神墓地, 当前存档数据.古神墓地难度选择记录);
        // Eden's selected difficulty is always reset to 1. The next five scenes are clamped to
        // 1..6, so a stored 9 becomes 6 and a stored 0 becomes 1.
        外域管理.设置外域难度选择记录(战斗画面.场景.伊甸园, 1);
        外域管理.设置外域难度选择记录(战斗画面.场景.镜世界, Mathf.Clamp(当前存档数据.镜世界难度选择记录, 1, 6));
        外域管理.设置外域难度选择记录(战斗画面.场景.南天门, Mathf.Clamp(当前存档数据.南天门难度选择记录, 1, 6));
        外域管理.设置外域难度选择记录(战斗画面.场景.花果山, Mathf.Clamp(当前存档数据.花果山难度选择记录, 1, 6));
        外域管理.设置外域难度选择记录(战斗画面.场景.彩虹桥, Mathf.Clamp(当前存档数据.彩虹桥难度选择记录, 1, 6));
        外域管理.设置外域难度选择记录(战斗画面.场景.阿斯加德, Mathf.Clamp(当前存档数据.阿斯加德难度选择记录, 1, 6));
        Debug.Log($"[存档] 读档外域难度选择: 创世塔={当前存档数据.创世塔难度选择记录}(解锁={方案.创世塔难度解锁}) 法则神殿={当前存档数据.法则神殿难度选择记录}(解锁={方案.法则神殿难度解锁})");
        方案.自动进入下一层 = 当前存档数据.自动进入下一层;
        GamePlay.Instance.自动晋级更高难度和新副本 = 当前存档数据.自动晋级更高难度和新副本;
        GamePlay.Instance.战斗风格 = (GamePlay.战斗风格类型)当前存档数据.当前战斗风格;
        GamePlay.Instance.团灭后回退5层 = 当前存档数据.团灭后回退5层;
        // Every layer, wave and max-layer list goes through int表初始化 before 复制整数列表 assigns it to
        // 方案. The order is the same for all 22 scenes.
        int表初始化(当前存档数据.精灵之森层数记录);
        int表初始化(当前存档数据.旧镇层数记录);
        int表初始化(当前存档数据.女妖花园层数记录);
        int表初始化(当前存档数据.黄昏庭院层数记录);
        int表初始化(当前存档数据.血族古堡层数记录);
        int表初始化(当前存档数据.北涯雪山层数记录);
        int表初始化(当前存档数据.荒蛮草原层数记录);
        int表初始化(当前存档数据.永夜暗泽层数记录);
        int表初始化(当前存档数据.闹鬼农场层数记录);
        int表初始化(当前存档数据.绿洲镇层数记录);
        int表初始化(当前存档数据.孢子祖地层数记录);
        int表初始化(当前存档数据.天神塔遗迹层数记录);
        int表初始化(当前存档数据.远古竞技场层数记录);
        int表初始化(当前存档数据.创世塔层数记录);
        int表初始化(当前存档数据.规则神殿层数记录);
        int表初始化(当前存档数据.古神墓地层数记录);
        int表初始化(当前存档数据.伊甸园层数记录);
        int表初始化(当前存档数据.镜世界层数记录);
        int表初始化(当前存档数据.南天门层数记录);
        int表初始化(当前存档数据.花果山层数记录);
        int表初始化(当前存档数据.彩虹桥层数记录);
        int表初始化(当前存档数据.阿斯加德层数记录);
        int表初始化(当前存档数据.精灵之森波次记录);
        int表初始化(当前存档数据.旧镇波次记录);
        int表初始化(当前存档数据.女妖花园波次记录);
        int表初始化(当前存档数据.黄昏庭院波次记录);
        int表初始化(当前存档数据.血族古堡波次记录);
        int表初始化(当前存档数据.北涯雪山波次记录);
        int表初始化(当前存档数据.荒蛮草原波次记录);
        int表初始化(当前存档数据.永夜暗泽波次记录);
        int表初始化(当前存档数据.闹鬼农场波次记录);
        int表初始化(当前存档数据.绿洲镇波次记录);
        int表初始化(当前存档数据.孢子祖地波次记录);
        int表初始化(当前存档数据.天神塔遗迹波次记录);
        int表初始化(当前存档数据.远古竞技场波次记录);
        int表初始化(当前存档数据.创世塔波次记录);
        int表初始化(当前存档数据.规则神殿波次记录);
        int表初始化(当前存档数据.古神墓地波次记录);
        int表初始化(当前存档数据.伊甸园波次记录);
        int表初始化(当前存档数据.镜世界波次记录);
        int表初始化(当前存档数据.南天门波次记录);
        int表初始化(当前存档数据.花果山波次记录);
        int表初始化(当前存档数据.彩虹桥波次记录);
        int表初始化(当前存档数据.阿斯加德波次记录);
        方案.精灵之森层数记录 = 复制整数列表(当前存档数据.精灵之森层数记录);
        方案.旧镇层数记录 = 复制整数列表(当前存档数据.旧镇层数记录);
        方案.女妖花园层数记录 = 复制整数列表(当前存档数据.女妖花园层数记录);
        方案.黄昏庭院层数记录 = 复制整数列表(当前存档数据.黄昏庭院层数记录);
        方案.血族古堡层数记录 = 复制整数列表(当前存档数据.血族古堡层数记录);
        方案.北涯雪山层数记录 = 复制整数列表(当前存档数据.北涯雪山层数记录);
        方案.荒蛮草原层数记录 = 复制整数列表(当前存档数据.荒蛮草原层数记录);
        方案.永夜暗泽层数记录 = 复制整数列表(当前存档数据.永夜暗泽层数记录);
        方案.闹鬼农场层数记录 = 复制整数列表(当前存档数据.闹鬼农场层数记录);
        方案.绿洲镇层数记录 = 复制整数列表(当前存档数据.绿洲镇层数记录);
        方案.孢子祖地层数记录 = 复制整数列表(当前存档数据.孢子祖地层数记录);
        方案.天神塔遗迹层数记录 = 复制整数列表(当前存档数据.天神塔遗迹层数记录);
        方案.远古竞技场层数记录 = 复制整数列表(当前存档数据.远古竞技场层数记录);
        方案.创世塔层数记录 = 复制整数列表(当前存档数据.创世塔层数记录);
        方案.规则神殿层数记录 = 复制整数列表(当前存档数据.规则神殿层数记录);
        方案.古神墓地层数记录 = 复制整数列表(当前存档数据.古神墓地层数记录);
        方案.伊甸园层数记录 = 复制整数列表(当前存档数据.伊甸园层数记录);
        方案.镜世界层数记录 = 复制整数列表(当前存档数据.镜世界层数记录);
        方案.南天门层数记录 = 复制整数列表(当前存档数据.南天门层数记录);
        方案.花果山层数记录 = 复制整数列表(当前存档数据.花果山层数记录);
        方案.彩虹桥层数记录 = 复制整数列表(当前存档数据.彩虹桥层数记录);
        方案.阿斯加德层数记录 = 复制整数列表(当前存档数据.阿斯加德层数记录);
        // The ancient-god boss index is set both on 外域管理 (above) and on 方案 here.
        方案.古神墓地当前Boss索引 = 当前存档数据.古神墓地当前Boss索引;
        方案.精灵之森波次记录 = 复制整数列表(当前存档数据.精灵之森波次记录);
        方案.旧镇波次记录 = 复制整数列表(当前存档数据.旧镇波次记录);
        方案.女妖花园波次记录 = 复制整数列表(当前存档数据.女妖花园波次记录);
        方案.黄昏庭院波次记录 = 复制整数列表(当前存档数据.黄昏庭院波次记录);
        方案.血族古堡波次记录 = 复制整数列表(当前存档数据.血族古堡波次记录);
        方案.北涯雪山波次记录 = 复制整数列表(当前存档数据.北涯雪山波次记录);
        方案.荒蛮草原波次记录 = 复制整数列表(当前存档数据.荒蛮草原波次记录);
        方案.永夜暗泽波次记录 = 复制整数列表(当前存档数据.永夜暗泽波次记录);
        方案.闹鬼农场波次记录 = 复制整数列表(当前存档数据.闹鬼农场波次记录);
        方案.绿洲镇波次记录 = 复制整数列表(当前存档数据.绿洲镇波次记录);
        方案.孢子祖地波次记录 = 复制整数列表(当前存档数据.孢子祖地波次记录);
        方案.天神塔遗迹波次记录 = 复制整数列表(当前存档数据.天神塔遗迹波次记录);
        方案.远古竞技场波次记录 = 复制整数列表(当前存档数据.远古竞技场波次记录);
        方案.创世塔波次记录 = 复制整数列表(当前存档数据.创世塔波次记录);
        方案.规则神殿波次记录 = 复制整数列表(当前存档数据.规则神殿波次记录);
        方案.古神墓地波次记录 = 复制整数列表(当前存档数据.古神墓地波次记录);
        方案.伊甸园波次记录 = 复制整数列表(当前存档数据.伊甸园波次记录);
        方案.镜世界波次记录 = 复制整数列表(当前存档数据.镜世界波次记录);
        方案.南天门波次记录 = 复制整数列表(当前存档数据.南天门波次记录);
        方案.花果山波次记录 = 复制整数列表(当前存档数据.花果山波次记录);
        方案.彩虹桥波次记录 = 复制整数列表(当前存档数据.彩虹桥波次记录);
        方案.阿斯加德波次记录 = 复制整数列表(当前存档数据.阿斯加德波次记录);
        int表初始化(当前存档数据.精灵之森最高层数);
        int表初始化(当前存档数据.旧镇最高层数);
        int表初始化(当前存档数据.女妖花园最高层数);
        int表初始化(当前存档数据.黄昏庭院最高层数);
        int表初始化(当前存档数据.血族古堡最高层数);
        int表初始化(当前存档数据.北涯雪山最高层数);
        int表初始化(当前存档数据.荒蛮草原最高层数);
        int表初始化(当前存档数据.永夜暗泽最高层数);
        int表初始化(当前存档数据.闹鬼农场最高层数);
        int表初始化(当前存档数据.绿洲镇最高层数);
        int表初始化(当前存档数据.孢子祖地最高层数);
        int表初始化(当前存档数据.天神塔遗迹最高层数);
        int表初始化(当前存档数据.远古竞技场最高层数);
        int表初始化(当前存档数据.创世塔最高层数);
        int表初始化(当前存档数据.规则神殿最高层数);
        int表初始化(当前存档数据.古神墓地最高层数);
        int表初始化(当前存档数据.伊甸园最高层数);
        int表初始化(当前存档数据.镜世界最高层数);
        int表初始化(当前存档数据.南天门最高层数);
        int表初始化(当前存档数据.花果山最高层数);
        int表初始化(当前存档数据.彩虹桥最高层数);
        int表初始化(当前存档数据.阿斯加德最高层数);
        方案.精灵之森最高层数 = 复制整数列表(当前存档数据.精灵之森最高层数);
        方案.旧镇最高层数 = 复制整数列表(当前存档数据.旧镇最高层数);
        方案.女妖花园最高层数 = 复制整数列表(当前存档数据.女妖花园最高层数);
        方案.黄昏庭院最高层数 = 复制整数列表(当前存档数据.黄昏庭院最高层数);
        方案.血族古堡最高层数 = 复制整数列表(当前存档数据.血族古堡最高层数);
        方案.北涯雪山最高层数 = 复制整数列表(当前存档数据.北涯雪山最高层数);
        方案.荒蛮草原最高层数 = 复制整数列表(当前存档数据.荒蛮草原最高层数);
        方案.永夜暗泽最高层数 = 复制整数列表(当前存档数据.永夜暗泽最高层数);
        方案.闹鬼农场最高层数 = 复制整数列表(当前存档数据.闹鬼农场最高层数);
        方案.绿洲镇最高层数 = 复制整数列表(当前存档数据.绿洲镇最高层数);
        方案.孢子祖地最高层数 = 复制整数列表(当前存档数据.孢子祖地最高层数);
        方案.天神塔遗迹最高层数 = 复制整数列表(当前存档数据.天神塔遗迹最高层数);
        方案.远古竞技场最高层数 = 复制整数列表(当前存档数据.远古竞技场最高层数);
        方案.创世塔最高层数 = 复制整数列表(当前存档数据.创世塔最高层数);
        方案.规则神殿最高层数 = 复制整数列表(当前存档数据.规则神殿最高层数);
        方案.古神墓地最高层数 = 复制整数列表(当前存档数据.古神墓地最高层数);
        方案.伊甸园最高层数 = 复制整数列表(当前存档数据.伊甸园最高层数);
        方案.镜世界最高层数 = 复制整数列表(当前存档数据.镜世界最高层数);
        方案.南天门最高层数 = 复制整数列表(当前存档数据.南天门最高层数);
        方案.花果山最高层数 = 复制整数列表(当前存档数据.花果山最高层数);
        方案.彩虹桥最高层数 = 复制整数列表(当前存档数据.彩虹桥最高层数);
        方案.阿斯加德最高层数 = 复制整数列表(当前存档数据.阿斯加德最高层数);
        // The fix-up of unlocks and selections runs only after every record list is on 方案, and the
        // auto-unlock then works on the fixed values.
        修正读档后难度解锁与选择记录(方案);
        副本难度自动解锁.应用自动解锁(方案);
        GamePlay.Instance.掉率配置.武器保底 = 当前存档数据.武器保底;
        GamePlay.Instance.掉率配置.装备保底 = 当前存档数据.装备保底;
        GamePlay.Instance.掉率配置.已掉专属武器状态 = 当前存档数据.已掉落首件保底武器;
        // 恢复计数式连续掉落的时间戳。

        存档类 当前已恢复存档 = 获取当前存档();
        // The pity timestamps and the character quality-7 counter are copied onto the object that
        // 获取当前存档 returns, and only when it is non-null.
        if (当前已恢复存档 != null)
        {
            当前已恢复存档.武器品质6保底时间戳 = 当前存档数据.武器品质6保底时间戳;
            当前已恢复存档.武器品质7保底时间戳 = 当前存档数据.武器品质7保底时间戳;
            当前已恢复存档.装备品质6保底时间戳 = 当前存档数据.装备品质6保底时间戳;
            当前已恢复存档.装备品质7保底时间戳 = 当前存档数据.装备品质7保底时间戳;
            当前已恢复存档.角色品质7保底计数 = 当前存档数据.角色品质7保底计数;
        }
        GamePlay.Instance.库存管理.排序按品质 = 当前存档数据.品质优先;
        GamePlay.Instance.库存管理.排序按等级 = 当前存档数据.等级优先;
        GamePlay.Instance.库存管理.出售_装备 = 当前存档数据.出售_装备;
        GamePlay.Instance.库存管理.出售_武器 = 当前存档数据.出售_武器;
        GamePlay.Instance.库存管理.出售_饰品 = 当前存档数据.出售_饰品;
        GamePlay.Instance.库存管理.出售_消耗品 = 当前存档数据.出售_消耗品;
        GamePlay.Instance.库存管理.出售_转职材料 = 当前存档数据.出售_转职材料;
        GamePlay.Instance.库存管理.出售_皮肤 = 当前存档数据.出售_皮肤;
        GamePlay.Instance.库存管理.排序按种类 = 当前存档数据.排序按种类;
        GamePlay.Instance.库存管理.排序按品质 = 当前存档数据.排序按品质;
        GamePlay.Instance.库存管理.排序按等级 = 当前存档数据.排序按等级;
        GamePlay.Instance.库存管理.整理时影响锁定物品位置 = 当前存档数据.整理时固定锁定物品位置;
        GamePlay.Instance.库存管理.出售条件使用或者 = 当前存档数据.出售条件使用或者;
        GamePlay.Instance.库存管理.仅品质7受等级限制 = 当前存档数据.仅品质7受等级限制;
        // The control position is set raw here and clamped later if a ScreenAdapter exists.
        this.控件.GetComponent<RectTransform>().localPosition = 当前存档数据.控件坐标;
        // A stored scale is used only for a valid save with a positive value; otherwise 1 is
        // written to both 设置 and the data. The same rule applies to UI scale.
        if (有有效存档 && 当前存档数据.场景缩放 > 0f)
        {
            设置.场景缩放 = 当前存档数据.场景缩放;
        }
        else
        {
            设置.场景缩放 = 1f;
            当前存档数据.场景缩放 = 1f;
        }
        if (有有效存档 && 当前存档数据.UI缩放 > 0f)
        {
            设置.UI缩放 = 当前存档数据.UI缩放;
        }
        else
        {
            设置.UI缩放 = 1f;
            当前存档数据.UI缩放 = 1f;
        }
        if (设置 != null)
        {
            // Scene and UI scale are applied before the clamping below, which uses ScreenAdapter
            // on the current screen.
            设置.应用场景缩放();
            设置.应用UI缩放();
        }
        if (ScreenAdapter.Instance != null)
        {
            // With a ScreenAdapter present, the portrait frame, scene drag and control positions
            // are clamped and refreshed. Without one they keep their raw saved values.
            角色父.角色框父级坐标 = ScreenAdapter.Instance.钳制UI坐标(角色父.角色框父级坐标, 2f);
            角色父.刷新坐标();
            this.拖拽场景.最后坐标 = this.拖拽场景.钳制坐标(this.拖拽场景.最后坐标);
            this.拖拽场景.刷新坐标();
            RectTransform 控件矩形 = this.控件.GetComponent<RectTransform>();
            if (控件矩形 != null)
            {
                控件矩形.localPosition = ScreenAdapter.Instance.钳制UI坐标(控件矩形.localPosition, 2f);
            }
        }
        // Runs the synchronous restore of the remaining content; the item creation counters
        // checked next are read after it returns.
        恢复读档非关键内容_同步(当前存档数据);

        // Any failed item creation marks the load as a suspected item loss. The flag may also
        // already be true when this step is reached.
        if (_本次读档物品创建失败数 > 0)
        {
            _本次读档疑似物品丢失 = true;
        }

        if (_本次读档疑似物品丢失)
        {
            // The error log reports the attempt, success and failure counts.
            Debug.LogError($"[存档] 本次读档检测到物品恢复失败(尝试={_本次读档物品创建尝试数},成功={_本次读档物品创建成功数},失败={_本次读档物品创建失败数})，已启用防覆盖保护：阻止后续保存。");
        }

        try
        {
            // Guide progress is restored only when the guide manager exists, and any error from it
            // is swallowed.
            var 引导管理器 = 新手引导管理器.Instance;
            if (引导管理器 != null)
            {
                引导管理器.从存档恢复_镶嵌进度奖励(当前存档数据.引导_已发放镶嵌进度奖励);
                引导管理器.从存档恢复_已触发对话步骤(当前存档数据.引导_已触发对话步骤);
                引导管理器.从存档恢复_证书奖励(当前存档数据.引导_已发放证书奖励);
                引导管理器.从存档恢复_已发放步骤编号奖励(当前存档数据.引导_已发放步骤编号奖励);
            }
        }
        catch
        {
        }

        // Each legacy boss unlock is copied from its PlayerPrefs key only if the save does not
        // already have it and the key equals 1.
        if (需要执行旧版传奇Boss迁移(当前存档数据))
        {
            bool 迁移阶段有写入 = false;
            if (!当前存档数据.传奇BOSS_悲伤小丑已解锁 && PlayerPrefs.GetInt("LegendBoss.Unlocked.Clown", 0) == 1)
            {
                当前存档数据.传奇BOSS_悲伤小丑已解锁 = true;
                迁移阶段有写入 = true;
            }
            if (!当前存档数据.传奇BOSS_毒蛛王已解锁 && PlayerPrefs.GetInt("LegendBoss.Unlocked.LionKing", 0) == 1)
            {
                当前存档数据.传奇BOSS_毒蛛王已解锁 = true;
                迁移阶段有写入 = true;
            }
            if (!当前存档数据.传奇BOSS_医生已解锁 && PlayerPrefs.GetInt("LegendBoss.Unlocked.SandGolem", 0) == 1)
            {
                当前存档数据.传奇BOSS_医生已解锁 = true;
                迁移阶段有写入 = true;
            }
            if (!当前存档数据.传奇BOSS_深红女爵已解锁 && PlayerPrefs.GetInt("LegendBoss.Unlocked.CrimsonCount", 0) == 1)
            {
                当前存档数据.传奇BOSS_深红女爵已解锁 = true;
                迁移阶段有写入 = true;
            }
            if (!当前存档数据.传奇BOSS_虚空之主已解锁 && PlayerPrefs.GetInt("LegendBoss.Unlocked.VoidLord", 0) == 1)
            {
                当前存档数据.传奇BOSS_虚空之主已解锁 = true;
                迁移阶段有写入 = true;
            }
            if (!当前存档数据.传奇BOSS_巫女已解锁 && PlayerPrefs.GetInt("LegendBoss.Unlocked.FungusKing", 0) == 1)
            {
                当前存档数据.传奇BOSS_巫女已解锁 = true;
                迁移阶段有写入 = true;
            }
            if (!当前存档数据.传奇BOSS_恐怖小鹿已解锁 && PlayerPrefs.GetInt("LegendBoss.Unlocked.JudgeStar", 0) == 1)
            {
                当前存档数据.传奇BOSS_恐怖小鹿已解锁 = true;
                迁移阶段有写入 = true;
            }
            // The migration marker is set even if no boss flag changed. A save is attempted on
            // both branches, so the marker is written either way, and a save failure is ignored.
            当前存档数据.传奇BOSS_已执行旧版迁移 = true;
            if (迁移阶段有写入)
            {
                try
                {
                    保存游戏();
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    保存游戏();
                }
                catch
                {
                }
            }
        }

        // Characters are finished and 完成回调 is handed over in this same frame. Only after that is
        // the home data for the slot started as a coroutine, kept in _异步家园加载协程.
        完成读档角色与收尾_同帧(当前存档数据, 完成回调);
        _异步家园加载协程 = StartCoroutine(异步加载家园数据(序号));
    }
}
