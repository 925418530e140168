/*
 * Runs the three save slots of the title screen. It redraws each slot's card from stored data,
 * loads an existing slot, starts a new save and finishes its character creation, and can grant a
 * supporter bundle. Loading and creating both first take a fresh token from _切换流程令牌 through
 * 开始新的切换流程. Deferred callbacks and the title-state recheck coroutine compare their token with
 * 切换流程仍有效 and stop once a newer flow has begun. Slot indices 0, 1 and 2 map, in that order, to
 * 存档1, 存档2, 存档3 and to the children of 存档容器. A new save goes from 新建存档 to 进入新存档创建流程, which keeps
 * the title screen up with combat blocked until 完成新建存档角色创建 resets the run state, saves and enters
 * the first scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UnityEngine.UI;

public partial class 存档 : MonoBehaviour
{
    //发放支持者包的奖励物品，默认同时发放7件DLC探险者物品和4个支持者幻化。
    public bool 发放支持者包奖励(bool 包含支持者幻化 = true)
    {
        // Returns false without granting anything if the game instance, inventory or drop-rate
        // config is missing, so a false result does not always mean the bag was full.
        if (GamePlay.Instance == null || GamePlay.Instance.库存管理 == null) return false;

        var DLC管理器 = GamePlay.Instance.掉率配置;
        if (DLC管理器 == null) return false;

        // Runs before the DLC equipment fields are read, because the list below is built straight
        // from them; a null entry is skipped later rather than failing.
        DLC管理器.运行时确保DLC奖励引用();

        string[] 支持者包幻化ID = new[]
        {
            "幻化_支持者包_森之妖精",
            "幻化_支持者包_火法师",
            "幻化_支持者包_白毛修女",
            "幻化_支持者包_魅魔"
        };

        List<GameObject> 装备列表 = new List<GameObject>()
        {
            DLC管理器.DLC_探险者头盔,
            DLC管理器.DLC_探险者衣服,
            DLC管理器.DLC_探险者裤子,
            DLC管理器.DLC_探险者手套,
            DLC管理器.DLC_探险者鞋子,
            DLC管理器.DLC_旅者之剑,
            DLC管理器.DLC_命运骰子
        };

        // The expected count includes every list entry, nulls too, so with seven prefabs and four
        // appearances the check needs 11 free cells; a null prefab makes the grant fall short of
        // this and leads to the incomplete warning.
        int 预计发放物品数 = 装备列表.Count;
        if (包含支持者幻化)
        {
            预计发放物品数 += 支持者包幻化ID.Length;
        }

        //发放前先预检背包空间；至少需要预计发放物品数量的格子。
        int 需要背包空格 = 预计发放物品数;
        // The space check is all-or-nothing: with 10 free cells and 11 needed, nothing is granted
        // and false is returned. It counts one cell per item.
        int 当前空闲格 = GamePlay.Instance.库存管理.获取空闲仓库格子数量();
        if (当前空闲格 < 需要背包空格)
        {
            Debug.LogWarning($"[支持者包] 背包空间不足，至少需要 {需要背包空格} 个空位，当前仅有 {当前空闲格} 个。");
            return false;
        }

        int 实际发放数 = 0;

        //发放装备，发放时随机等级50内
        foreach (GameObject 装备预制体 in 装备列表)
        {
            GameObject 预制体 = 装备预制体;
            if (预制体 == null) continue;

            // Each piece is a fresh copy; its level is set through EquipData.限制装备等级(50) before
            // stats are rolled and the description is built, so both follow that level.
            GameObject 实例 = UnityEngine.Object.Instantiate(预制体);
            EquipBase 装备组件 = 实例 != null ? 实例.GetComponent<EquipBase>() : null;
            if (装备组件 != null)
            {
                装备组件.等级 = EquipData.限制装备等级(50);
                装备组件.生成随机装备数值(false);
                装备组件.生成描述(true);
            }

            bool 成功 = GamePlay.Instance.库存管理.尝试合并或存放物品(实例);
            if (成功)
            {
                实际发放数++;
            }
            else
            {
                // A copy the inventory would not take is destroyed so it does not linger in the
                // scene.
                UnityEngine.Object.Destroy(实例);
            }
        }

        //发放支持者幻化
        if (包含支持者幻化)
        {
            List<Goodsbase> 物品表 = GamePlay.Instance.物品管理 != null ? GamePlay.Instance.物品管理.物品表 : null;
            if (物品表 != null && 物品表.Count > 0)
            {
                foreach (var 幻化ID in 支持者包幻化ID)
                {
                    if (string.IsNullOrEmpty(幻化ID)) continue;

                    // Appearances are looked up by ID in the item table through 匹配找到物体; each copy
                    // is given a quantity of 10 before it is stored.
                    GameObject 原物品 = 匹配找到物体(幻化ID, 物品表);
                    if (原物品 == null)
                    {
                        Debug.LogWarning($"[支持者包] 未在物品表找到幻化物品: {幻化ID}");
                        continue;
                    }

                    GameObject 实例 = UnityEngine.Object.Instantiate(原物品);
                    Goodsbase 物品组件 = 实例 != null ? 实例.GetComponent<Goodsbase>() : null;
                    if (物品组件 != null)
                    {
                        物品组件.数量 = 10;
                    }

                    bool 成功 = 实例 != null ? GamePlay.Instance.库存管理.尝试合并或存放物品(实例) : false;
                    if (成功)
                    {
                        实际发放数++;
                    }
                    else
                    {
                        if (实例 != null) UnityEngine.Object.Destroy(实例);
                        Debug.LogWarning($"[支持者包] 发放幻化物品失败: {幻化ID}");
                    }
                }
            }
            else
            {
                Debug.LogWarning("[支持者包] 物品管理表为空，无法发放幻化物品");
            }
        }

        if (实际发放数 < 预计发放物品数)
        {
            Debug.LogWarning($"[支持者包] 奖励发放不完整，成功 {实际发放数}/{预计发放物品数}");
        }

        // True when at least one item landed, even if the grant was partial; false only when every
        // item failed or an early guard returned.
        return 实际发放数 > 0;
    }
    //刷新所有存档显示
    public void 刷新存档()
    {
        // Slots are refreshed in order 0, 1, 2; the stamp uses realtimeSinceStartup, which keeps
        // counting while the game is paused or time-scaled.
        刷新单个存档(0);
        刷新单个存档(1);
        刷新单个存档(2);
        _上次刷新存档时间 = Time.realtimeSinceStartup;
    }

    //刷新单个存档显示
    public void 刷新单个存档(int 序号)
    {
        // Three cases clear a slot: nothing stored, data that fails to load, and data judged empty
        // by 是空存档对象. The first and third switch the card to its empty face (child 0 on, child 1
        // off); the load-failure case leaves the card as it was.
        if (!存档槽存在(序号))
        {
            标记存档槽存在_内部(序号, false);
            switch (序号)
            {
                case 0: 存档1 = null; break;
                case 1: 存档2 = null; break;
                case 2: 存档3 = null; break;
            }
            if (存档容器 != null && 序号 >= 0 && 序号 < 存档容器.childCount)
            {
                Transform 空满卡片 = 存档容器.GetChild(序号);
                if (空满卡片 != null && 空满卡片.childCount >= 2)
                {
                    空满卡片.GetChild(0).gameObject.SetActive(true);
                    空满卡片.GetChild(1).gameObject.SetActive(false);
                }
            }
            return;
        }

        存档类 存档数据 = 读取槽位存档对象(序号);
        if (存档数据 == null)
        {
            标记存档槽存在_内部(序号, false);
            switch (序号)
            {
                case 0: 存档1 = null; break;
                case 1: 存档2 = null; break;
                case 2: 存档3 = null; break;
            }
            return;
        }

        // Missing roster lists are replaced with empty ones before the emptiness check and the
        // display lookup read them.
        if (存档数据.玩家区 == null) 存档数据.玩家区 = new List<角色存档>();
        if (存档数据.待战区 == null) 存档数据.待战区 = new List<角色存档>();

        if (是空存档对象(存档数据))
        {
            标记存档槽存在_内部(序号, false);
            switch (序号)
            {
                case 0: 存档1 = null; break;
                case 1: 存档2 = null; break;
                case 2: 存档3 = null; break;
            }
            if (存档容器 != null && 序号 >= 0 && 序号 < 存档容器.childCount)
            {
                Transform 空满卡片 = 存档容器.GetChild(序号);
                if (空满卡片 != null && 空满卡片.childCount >= 2)
                {
                    空满卡片.GetChild(0).gameObject.SetActive(true);
                    空满卡片.GetChild(1).gameObject.SetActive(false);
                }
            }
            return;
        }

        switch (序号)
        {
            case 0: 存档1 = 存档数据; break;
            case 1: 存档2 = 存档数据; break;
            case 2: 存档3 = 存档数据; break;
        }

        // Valid data marks the slot as existing even when there is no card to draw on, so the
        // existence flag does not depend on the UI.
        if (存档容器 == null || 序号 < 0 || 序号 >= 存档容器.childCount)
        {
            标记存档槽存在_内部(序号, true);
            return;
        }

        Transform 存档卡片 = 存档容器.GetChild(序号);
        if (存档卡片 == null || 存档卡片.childCount < 2)
        {
            标记存档槽存在_内部(序号, true);
            return;
        }

        标记存档槽存在_内部(序号, true);
        // Filled face: child 1 shows and child 0 hides, the reverse of the empty face.
        存档卡片.GetChild(1).gameObject.SetActive(true);
        存档卡片.GetChild(0).gameObject.SetActive(false);

        角色存档 角色存档 = 获取存档展示角色(存档数据);
        if (角色存档 == null)
        {
            Debug.LogWarning($"[存档] 槽位{序号}通过存在校验，但找不到可展示角色数据。");
            return;
        }

        character.职业 角色职业 = 角色存档.角色职业;
        int 保存的立绘索引 = 角色存档.立绘索引;
        int 等级 = 角色存档.level;
        string 角色名称 = 角色存档.Cname;
        bool 是否使用幻化 = 角色存档.使用幻化;
        string 幻化资源路径 = 角色存档.当前幻化资源路径;
        string 幻化ID = 角色存档.当前幻化ID;

        Transform 展示容器 = 存档卡片.GetChild(1);
        // The display needs at least five children: index 1 is the level text, 2 the name text and
        // 4 the portrait holder.
        if (展示容器 == null || 展示容器.childCount < 5) return;

        TextMeshProUGUI 等级文本 = 展示容器.GetChild(1)?.GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI 名称文本 = 展示容器.GetChild(2)?.GetComponent<TextMeshProUGUI>();
        Transform 立绘容器 = 展示容器.GetChild(4);

        if (等级文本 != null) 等级文本.text = "Lv." + 等级.ToString();
        if (名称文本 != null) 名称文本.text = 角色名称;
        if (立绘容器 == null) return;

        // Destroy takes effect at the end of the frame, so the old portraits stay under the holder
        // until then, alongside the new container.
        for (int i = 立绘容器.childCount - 1; i >= 0; i--)
        {
            Transform 子物体 = 立绘容器.GetChild(i);
            if (子物体 != null && 子物体.gameObject != null)
            {
                UnityEngine.Object.Destroy(子物体.gameObject);
            }
        }

        GameObject 预制体 = null;

        // Portrait source order: the saved appearance resource path, then the appearance found by
        // ID in 幻化管理器, then the class portrait chosen by 立绘索引; each later step runs only when the
        // earlier ones gave no prefab.
        if (是否使用幻化)
        {
            if (!string.IsNullOrEmpty(幻化资源路径))
            {
                预制体 = Resources.Load<GameObject>(幻化资源路径);
            }

            if (预制体 == null && !string.IsNullOrEmpty(幻化ID))
            {
                幻化base 幻化 = 幻化管理器.Instance != null ? 幻化管理器.Instance.查找幻化(幻化ID) : null;
                if (幻化 != null)
                {
                    预制体 = 幻化.获取幻化预制体();
                }
            }
        }

        if (预制体 == null)
        {
            预制体 = 获取立绘(角色职业, 保存的立绘索引);
        }

        // 获取可见立绘源 picks the part of the prefab to copy; when it gives none, the holder stays empty
        // after the clearing above.
        Transform 立绘源 = 获取可见立绘源(预制体);
        if (立绘源 == null) return;

        GameObject 新容器 = 幻化UI立绘工具.创建立绘容器(立绘容器, "");
        GameObject 新立绘 = UnityEngine.Object.Instantiate(立绘源.gameObject, 新容器.transform);

        if (新立绘 != null && 是否使用幻化)
        {
            // Appearance portraits are scaled through the container. A source with negative x
            // scale gives a sign of 1, any other gives -1. With a config scale of 1 and a source x
            // of 1, the container gets (-0.51, 0.51, 0.51) and sits 0.25 up plus the configured
            // offset, while the copy itself is reset to unit scale at the origin.
            float 原始朝向符号 = 立绘源.localScale.x < 0f ? 1f : -1f;
            float 配置缩放 = 1f;
            Vector3 位置偏移 = Vector3.zero;
            幻化UI立绘工具.尝试获取配置(角色存档, out 配置缩放, out 位置偏移);

            新容器.transform.localScale = new Vector3(0.51f * 原始朝向符号 * 配置缩放, 0.51f * 配置缩放, 0.51f * 配置缩放);
            新容器.transform.localPosition = new Vector3(0f, 0.25f, 0f) + 位置偏移;
            新立绘.transform.localScale = Vector3.one;
            新立绘.transform.localPosition = Vector3.zero;
        }
        else if (新立绘 != null)
        {
            // Class portraits keep their own transform; only the container is reset to unit scale
            // at the origin.
            新容器.transform.localScale = Vector3.one;
            新容器.transform.localPosition = Vector3.zero;
        }
    }

    //同步装备从独立仓库到原仓库 避免脱离引用
    public void 同步装备列表(List<EquipBase> 读取库存, List<EquipBase> 保存库存)
    {
        // An empty source list leaves the target untouched. Otherwise the target list object is
        // cleared and refilled in place, so anything holding that list sees the new contents.
        if (读取库存.Count > 0)
        {
            保存库存.Clear();
            保存库存.AddRange(读取库存);
        }
    }

    //选择存档删除
    public void Click_存档0_关闭()
    {
        // Each close button marks the delete popup as in use, records which slot the popup acts
        // on, then opens it; 读取存档 and 新建存档 refuse to run while that popup is active.
        标记删除弹窗正在交互();
        层级.Instance.选择的存档 = 0;
        层级.Instance.删除存档UI.SetActive(true);
    }

    public void Click_存档1_关闭()
    {
        标记删除弹窗正在交互();
        层级.Instance.选择的存档 = 1;
        层级.Instance.删除存档UI.SetActive(true);
    }

    public void Click_存档2_关闭()
    {
        标记删除弹窗正在交互();
        层级.Instance.选择的存档 = 2;
        层级.Instance.删除存档UI.SetActive(true);
    }

    //读取已存在的存档
    public void 读取存档(int index)
    {
        // The new token is taken before the guards, so even a refused click voids any earlier load
        // or creation still waiting on its token.
        int 当前流程令牌 = 开始新的切换流程(string.Format("读取存档({0})", index));
        // Clicks before _删除存档防误触截止时间, measured in unscaled time, are ignored, as are clicks while
        // the delete popup is open.
        if (Time.unscaledTime < _删除存档防误触截止时间) return;
        if (层级.Instance != null && 层级.Instance.删除存档UI != null && 层级.Instance.删除存档UI.activeInHierarchy) return;

        // If the slot is not known to exist, one refresh is tried to re-read it from storage.
        // Exceptions from that refresh are swallowed, and only the second check decides.
        if (!存档槽存在(index))
        {
            try
            {
                刷新单个存档(index);
            }
            catch
            {
            }

            if (!存档槽存在(index))
            {
                Debug.LogError($"尝试读取不存在的存档槽{index}，请改用新建存档方法");
                return;
            }
        }

        // Pending saves of the old slot are handled before 序号 moves to the new index.
        切换存档前清理旧槽待保存状态(index);

        序号 = index;

        try
        {
            一次性补偿面板.触发场景内补偿检查();
        }
        catch
        {
        }

        // The chosen slot is queued to be saved under SelectSave, and the slot is marked as
        // existing before reading begins.
        排队保存(f => f.Save<int>("SelectSave", index));
        标记存档槽存在_内部(index, true);
        // This flag is true only while the 读取游戏 call itself runs; a callback that fires later sees
        // it already set back to false.
        _读取游戏使用当前序号 = true;

        //读取游戏数据
        读取游戏(() =>
        {
            // A completion callback from an outdated flow returns without touching the UI, so a
            // late load cannot switch screens after the player has started another flow.
            if (!切换流程仍有效(当前流程令牌))
            {
                Debug.LogWarning($"[存档] 已忽略过期的读档完成回调: 槽位={index} 流程令牌={当前流程令牌} 当前令牌={_切换流程令牌}");
                return;
            }

            存档类 当前存档 = 获取当前存档();
            if (!确保存档存在可读取玩家角色(当前存档, true))
            {
                Debug.LogError($"[存档] 槽位{index}读取失败：玩家区和待战区都没有可用角色。已中止读取，不会自动进入新建流程。");
                return;
            }

            // Combat entry is unblocked only after a usable character has been confirmed.
            设置标题态禁止进入战斗(false, $"读取存档({index})完成");

            层级.Instance.战斗画面.SetActive(true);
            层级.Instance.标题画面.SetActive(false);
            层级.Instance.标题画面.GetComponent<标题画面>().关闭标题(false, true);

            // Scene, floor and wave come from 战斗画面 and 刷怪 as 读取游戏 left them, and 外域管理 is set from
            // the same scene before it is entered.
            战斗画面 战斗画面_ = 层级.Instance.战斗画面.GetComponent<战斗画面>();
            外域管理.根据场景设置当前副本(战斗画面_.当前场景);
            战斗画面_.进入场景(战斗画面_.当前场景, 战斗画面_.当前层数, GamePlay.Instance.刷怪.当前波次);

            //进入存档后先正常显示已有玩家，然后延迟把玩家层回满；不冻住UI和战斗。
            安排读档后玩家层延迟回满(当前流程令牌);

            尝试自动发放DLC皮肤();

            try
            {
                图鉴UI.请求后台预热图鉴数据();
            }
            catch
            {
            }
        });

        _读取游戏使用当前序号 = false;
    }

    public void Click_存档0() { 读取存档(0); }
    public void Click_存档1() { 读取存档(1); }
    public void Click_存档2() { 读取存档(2); }

    //新建存档
    public void 新建存档(int index)
    {
        // Same guards as 读取存档 but no existence check, so this can replace a slot that already
        // holds data.
        int 当前流程令牌 = 开始新的切换流程(string.Format("新建存档({0})", index));
        if (Time.unscaledTime < _删除存档防误触截止时间) return;
        if (层级.Instance != null && 层级.Instance.删除存档UI != null && 层级.Instance.删除存档UI.activeInHierarchy) return;

        切换存档前清理旧槽待保存状态(index);

        序号 = index;

        try
        {
            一次性补偿面板.触发场景内补偿检查();
        }
        catch
        {
        }

        排队保存(f => f.Save<int>("SelectSave", index));
        进入新存档创建流程(index, 当前流程令牌);
    }

    void 进入新存档创建流程(int index, int 流程令牌)
    {
        // Combat is blocked first and leftover async load, home and scene-entry work is cancelled,
        // so nothing from an earlier flow can push the game into battle during creation.
        设置标题态禁止进入战斗(true, $"进入新存档创建流程({index})");
        取消切换流程残留($"进入新存档创建流程({index})");

        序号 = index;

        switch (index)
        {
            // A fresh 存档类 replaces the slot data, and the slot is marked as not existing until
            // creation completes.
            case 0: 存档1 = new 存档类(); break;
            case 1: 存档2 = new 存档类(); break;
            case 2: 存档3 = new 存档类(); break;
        }

        // Per-slot permanent map unlocks are wiped so the new save does not inherit them from an
        // earlier save in the same slot.
        清理新存档槽位的副本永久解锁(index);
        标记存档槽存在_内部(index, false);

        正在创建新存档 = true;
        var 新建存档 = 获取当前存档();
        if (新建存档 != null)
        {
            // The fresh save is flagged to skip the one-time compensation and to treat the
            // legendary boss migration as already done.
            新建存档.新建存档不触发一次性补偿 = true;
            新建存档.传奇BOSS_已执行旧版迁移 = true;
        }
        try { 家园系统.家园管理器.Instance?.重置为新存档(index); }
        catch (Exception ex) { Debug.LogWarning("[存档] 家园重置新存档失败: " + ex.Message); }
        // Combat leftovers are cleared and the layers emptied before game data is reset and
        // re-initialised.
        强制清理战斗运行时残留($"进入新存档创建流程({index})");
        清理层级();

        GamePlay.Instance.重置游戏数据();
        GamePlay.Instance.初始化游戏();

        // The title screen moves to its second page, with the slot list, delete popup and start
        // button hidden.
        层级.Instance.战斗画面.SetActive(false);
        层级.Instance.标题画面.SetActive(true);
        层级.Instance.标题第一页.SetActive(false);
        层级.Instance.标题第二页.SetActive(true);

        if (层级.Instance.存档容器 != null)
        {
            层级.Instance.存档容器.SetActive(false);
        }
        if (层级.Instance.删除存档UI != null)
        {
            层级.Instance.删除存档UI.SetActive(false);
        }
        if (层级.Instance.开始游戏按钮 != null)
        {
            层级.Instance.开始游戏按钮.SetActive(false);
        }

        GamePlay.Instance.Q弹UI(层级.Instance.标题第二页.transform);

        // Starting characters, the recruit refresh count and adventure challenges are regenerated
        // for the new save.
        层级.Instance.标题画面.GetComponent<标题画面>().刷新初始角色();
        层级.Instance.招募UI.GetComponent<招募>().当前刷新次数 = 0;
        层级.Instance.招募UI.GetComponent<招募>().刷新初始角色();
        层级.Instance.冒险UI.GetComponent<冒险UI>().创建挑战();
        层级.Instance.战斗画面.SetActive(false);

        if (层级.Instance.设置UI != null)
        {
            层级.Instance.设置UI.SetActive(false);
        }
        if (层级.Instance.退出UI != null)
        {
            层级.Instance.退出UI.SetActive(false);
        }
        if (层级.Instance.背包 != null)
        {
            层级.Instance.背包.SetActive(false);
        }
        if (层级.Instance.队伍管理ui != null)
        {
            层级.Instance.队伍管理ui.SetActive(false);
        }
        if (层级.Instance.地图UI != null)
        {
            层级.Instance.地图UI.SetActive(false);
        }
        if (层级.Instance.冒险UI != null)
        {
            层级.Instance.冒险UI.SetActive(false);
        }
        if (层级.Instance.招募UI != null)
        {
            层级.Instance.招募UI.SetActive(false);
        }
        // The single-character panel also drops its character reference so it does not keep one
        // from the previous save.
        if (层级.Instance.单独角色属性框 != null)
        {
            层级.Instance.单独角色属性框.gameObject.SetActive(false);
            层级.Instance.单独角色属性框.对应角色 = null;
        }

        // Only one recheck coroutine runs at a time; any earlier one is stopped before a new one
        // starts with this flow's token.
        if (_新建存档标题态复查协程 != null) StopCoroutine(_新建存档标题态复查协程);
        _新建存档标题态复查协程 = StartCoroutine(新建存档标题态复查清理(index, 流程令牌));
    }

    public void 取消切换流程残留(string 原因)
    {
        // Stops the async load-finish, home-load and post-load refill coroutines and resets their
        // progress flags. Calls into the home manager and the battle screen are wrapped so that a
        // failure there does not stop the rest.
        if (_异步读档收尾协程 != null)
        {
            StopCoroutine(_异步读档收尾协程);
            _异步读档收尾协程 = null;
        }
        if (_异步家园加载协程 != null)
        {
            StopCoroutine(_异步家园加载协程);
            _异步家园加载协程 = null;
        }
        if (_读档后玩家层回满协程 != null)
        {
            StopCoroutine(_读档后玩家层回满协程);
            _读档后玩家层回满协程 = null;
        }
        _读档阶段中 = false;
        _家园数据加载中 = false;
        _家园加载进度 = 0f;

        try { 家园系统.家园管理器.Instance?.取消异步加载(原因); }
        catch { }

        try { 层级.Instance?.战斗画面?.GetComponent<战斗画面>()?.取消进入场景流程(原因); }
        catch { }
    }

    public void 设置标题态禁止进入战斗(bool 禁止, string 原因)
    {
        _标题态禁止进入战斗 = 禁止;
        // An empty reason becomes 未知原因 when blocking and 已解除 when unblocking, so after any call
        // 处于标题态禁止进入战斗 reports a non-empty reason.
        _标题态禁止进入战斗原因 = string.IsNullOrEmpty(原因) ? (禁止 ? "未知原因" : "已解除") : 原因;
    }

    public bool 处于标题态禁止进入战斗(out string 原因)
    {
        原因 = _标题态禁止进入战斗原因;
        return _标题态禁止进入战斗;
    }

    public int 开始新的切换流程(string 原因)
    {
        // Tokens rise by one per flow, and reaching int.MaxValue wraps to 1: after 2147483646 the
        // increment gives MaxValue, which is replaced by 1, so MaxValue is never handed out.
        _切换流程令牌++;

        if (_切换流程令牌 == int.MaxValue)
        {
            _切换流程令牌 = 1;
        }

        return _切换流程令牌;
    }

    public void 作废当前切换流程(string 原因)
    {
        // Taking a new token is enough to void the old flow, because every pending check compares
        // against the current token.
        int 新令牌 = 开始新的切换流程(原因);
        Debug.Log($"[存档] 已作废旧切换流程: 原因={原因} 当前令牌={新令牌}");
    }

    public bool 切换流程仍有效(int 流程令牌)
    {
        // Only the most recently issued token passes; every earlier one fails.
        return 流程令牌 == _切换流程令牌;
    }

    void 强制清理战斗运行时残留(string 原因)
    {
        // Each cleanup step runs even if an earlier one throws; afterwards combat mode, the boss
        // flag and the spawner switch are forced off.
        try { 层级.Instance?.战斗画面?.GetComponent<战斗画面>()?.强制清理返回标题残留(原因); }
        catch { }

        try { 清理层级(); }
        catch { }

        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.战斗模式 = false;
            GamePlay.Instance.是BOSS战 = false;
            if (GamePlay.Instance.刷怪 != null)
            {
                GamePlay.Instance.刷怪.刷怪开关 = false;
            }
        }
    }

    IEnumerator 新建存档标题态复查清理(int index, int 流程令牌)
    {
        // Checks once per frame, after rendering, while this flow's token is current. It stops
        // when the slot changes, creation ends, or the title's second page is not showing.
        // Otherwise, if the battle screen is active or a 开始冒险 object sits under the bullet layer,
        // it cancels and clears combat again and hides the battle screen.
        while (切换流程仍有效(流程令牌))
        {
            yield return null;
            yield return new WaitForEndOfFrame();

            if (!(序号 == index && 正在创建新存档))
            {
                break;
            }

            if (层级.Instance == null || 层级.Instance.标题画面 == null ||
                !层级.Instance.标题画面.activeInHierarchy ||
                层级.Instance.标题第二页 == null ||
                !层级.Instance.标题第二页.activeInHierarchy)
            {
                break;
            }

            if ((层级.Instance.战斗画面 != null && 层级.Instance.战斗画面.activeInHierarchy) || 标题态存在开始冒险残留())
            {
                Debug.LogWarning($"[存档] 新建存档标题态检测到战斗残留，已再次清理: 槽位={index} 流程令牌={流程令牌}");
                取消切换流程残留($"新建存档标题态复查({index})");
                强制清理战斗运行时残留($"新建存档标题态复查({index})");
                if (层级.Instance.战斗画面 != null)
                {
                    层级.Instance.战斗画面.SetActive(false);
                }
            }
        }

        // Clears the handle on every normal exit, including when a newer token ends the loop.
        _新建存档标题态复查协程 = null;
    }

    bool 标题态存在开始冒险残留()
    {
        // Scans only the direct children of 子弹层; with no layer, there is nothing left over.
        if (层级.Instance == null || 层级.Instance.子弹层 == null) return false;

        for (int i = 0; i < 层级.Instance.子弹层.childCount; i++)
        {
            Transform child = 层级.Instance.子弹层.GetChild(i);
            if (child != null && child.GetComponent<开始冒险>() != null) return true;
        }

        return false;
    }

    public void 完成新建存档角色创建()
    {
        // Runs only inside the new-save flow, and only when there is a character either under 玩家层
        // or in the current save's 玩家区.
        if (!正在创建新存档)
        {
            Debug.LogWarning("[存档] 已拦截异常的新建存档完成请求：当前不处于新建存档流程。");
            return;
        }

        bool 有在场角色 = 层级.Instance != null && 层级.Instance.玩家层 != null && 层级.Instance.玩家层.childCount > 0;
        bool 有存档角色 = 获取当前玩家存档类() != null && 获取当前玩家存档类().玩家区 != null && 获取当前玩家存档类().玩家区.Count > 0;

        if (!有在场角色 && !有存档角色)
        {
            Debug.LogWarning("[存档] 已拦截异常的新建存档完成请求：未检测到任何可用角色。");
            return;
        }

        取消切换流程残留("完成新建存档角色创建");

        if (新手引导管理器.Instance != null)
        {
            新手引导管理器.Instance.重置为新存档();
        }

        try
        {
            应用新存档默认显示与布局();
        }
        catch
        {
        }

        // Currency, adventure level, time of day, storage and per-class resources are set to
        // new-save starting values, including 50 树枝, 300 胡桃 and an emotion cap of 100.
        GamePlay.Instance.金币 = 0;
        GamePlay.Instance.钻石 = 0;
        GamePlay.Instance.金币十亿 = 0;
        GamePlay.Instance.钻石十亿 = 0;
        GamePlay.Instance.冒险等级 = 1;

        GamePlay.Instance.战斗模式 = false;
        GamePlay.Instance.是BOSS战 = false;
        GamePlay.Instance.自动复活 = false;
        GamePlay.Instance.自动续费赐福 = false;

        GamePlay.Instance.已解锁仓库 = 1;
        GamePlay.Instance.当前选择仓库 = 1;
        GamePlay.Instance.当前天 = 0;
        GamePlay.Instance.当前时 = 2;
        GamePlay.Instance.当前分 = 0;
        GamePlay.Instance.当前秒 = 0;
        GamePlay.掉落计数 = 0;

        if (GamePlay.Instance.资源 != null)
        {
            GamePlay.Instance.资源.主教_圣水 = 0;
            GamePlay.Instance.资源.主教_曲奇 = 0;
            GamePlay.Instance.资源.冰法师_冰晶蝴蝶 = 0;
            GamePlay.Instance.资源.冰法师_魔镜 = 0;
            GamePlay.Instance.资源.狂战士_汉堡 = 0;
            GamePlay.Instance.资源.狂战士_麻绳 = 0;
            GamePlay.Instance.资源.忍者_艾草 = 0;
            GamePlay.Instance.资源.忍者_铁甲将军 = 0;
            GamePlay.Instance.资源.猎人_宠物摇铃 = 0;
            GamePlay.Instance.资源.猎人_钓鱼竿 = 0;
            GamePlay.Instance.资源.改名卡 = 0;
            GamePlay.Instance.资源.灵魂石 = 0;
            GamePlay.Instance.资源.简历 = 0;
            GamePlay.Instance.资源.遗迹钥匙 = 0;
            GamePlay.Instance.资源.情绪价值 = 0;
            GamePlay.Instance.资源.情绪价值上限 = 100;
            GamePlay.Instance.资源.树枝 = 50;
            GamePlay.Instance.资源.松木 = 0;
            GamePlay.Instance.资源.橡木 = 0;
            GamePlay.Instance.资源.胡桃 = 300;
            GamePlay.Instance.资源.银木 = 0;
            GamePlay.Instance.资源.水 = 0;
            GamePlay.Instance.资源.废料 = 0;
            try
            {
                GamePlay.Instance.资源.刷新资源();
            }
            catch
            {
            }
        }

        // Weapon and equipment pity counters start from zero.
        if (GamePlay.Instance.掉率配置 != null)
        {
            GamePlay.Instance.掉率配置.武器保底 = 0f;
            GamePlay.Instance.掉率配置.装备保底 = 0f;
        }

        战斗画面 战斗画面 = 层级.Instance != null && 层级.Instance.战斗画面 != null ? 层级.Instance.战斗画面.GetComponent<战斗画面>() : null;
        if (战斗画面 != null)
        {
            战斗画面.当前场景难度 = 1;
            战斗画面.自动进入下一层 = true;
        }

        if (层级.Instance != null)
        {
            层级.Instance.奖励领取 = false;
            try
            {
                层级.Instance.家园UI.GetComponent<家园UI>().初始化家园();
            }
            catch
            {
            }
            // Home data is reset for the current slot 序号 after the home UI has been initialised.
            try { 家园系统.家园管理器.Instance?.重置为新存档(序号); }
            catch { }
        }

        try
        {
            层级.Instance?.标题画面?.GetComponent<标题画面>()?.关闭标题(true, true);
        }
        catch
        {
        }

        // The save runs while 正在创建新存档 is true, and combat is unblocked only after it; this method
        // never sets the flag back to false.
        正在创建新存档 = true;
        保存游戏();
        设置标题态禁止进入战斗(false, "");

        if (层级.Instance != null)
        {
            // The first scene is always 精灵之森 with arguments 1, 1, and the recruit list is
            // regenerated after entering.
            层级.Instance.战斗画面.SetActive(true);
            层级.Instance.战斗画面.GetComponent<战斗画面>().进入场景(战斗画面.场景.精灵之森, 1, 1);
            层级.Instance.招募UI.GetComponent<招募>().当前刷新次数 = 0;
            层级.Instance.招募UI.GetComponent<招募>().刷新初始角色();
        }

        // The mode choice panel is shown after the scene starts; DLC skins and the codex warm-up
        // follow.
        if (新建存档模式选择面板 != null)
        {
            新建存档模式选择面板.初始化并检查一次();
        }
        else
        {
            Debug.LogError("[存档] 新建存档完成后需要显示模式选择，但未绑定新建存档模式选择面板引用。", this);
        }
        尝试自动发放DLC皮肤();

        try
        {
            图鉴UI.请求后台预热图鉴数据();
        }
        catch
        {
        }

        // The tutorial manager object is created only when none exists, in which case the reset
        // call above was skipped.
        if (新手引导管理器.Instance == null)
        {
            GameObject 引导管理器对象 = new GameObject("新手引导管理器");
            引导管理器对象.AddComponent<新手引导管理器>();
        }
    }

    void 清理新存档槽位的副本永久解锁(int index)
    {
        // Covers map indices 0 to 12 inclusive, so 13 keys per slot; for slot 1 the first key is
        // Map.PermanentlyUnlocked.1.0. Each key is deleted from the main save, the saveback.es3
        // backup and PlayerPrefs, each in its own try so one store failing does not skip the
        // others. PlayerPrefs is saved once after the loop.
        for (int i = 0; i <= 12; i++)
        {
            string key = $"Map.PermanentlyUnlocked.{index}.{i}";

            try
            {
                安全写入存档(file => file.DeleteKey(key));
            }
            catch
            {
            }

            try
            {
                var backup = new ES3Settings("saveback.es3", null);
                ES3.DeleteKey(key, backup);
            }
            catch
            {
            }

            try
            {
                if (PlayerPrefs.HasKey(key))
                {
                    PlayerPrefs.DeleteKey(key);
                }
            }
            catch
            {
            }
        }

        try
        {
            PlayerPrefs.Save();
        }
        catch
        {
        }
    }
}
