/*
 * Scores equipment for one-click equipping, redraws the warehouse tab icons, keeps the auto-sell
 * settings (quality threshold 选择出售颜色 from 1 to 7, a level limit held as text in the UI,
 * per-category toggles) and sells items. Bulk selling first gathers candidates from the warehouse
 * containers and the visible grid cells, using a HashSet so no item is counted twice, and only
 * then changes anything. Each sold item follows the same order: pay gold, clear its references in
 * every warehouse, reset selection and drag state, move it out of the warehouse hierarchy, then
 * destroy it. The sale ends with 执行库存变更收尾, which also saves. Static helpers build the keys used to
 * merge identical items.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public partial class 背包管理 : MonoBehaviour
{
    /// <summary>
    /// 计算一键穿戴的通用评分（高者胜出）。
    /// 品质优先，其次是等级和词条数量；同等级时再用按职业偏好和部位加权的玩法数值比较，最后计入价值。
    /// </summary>
    private long 计算一键穿戴评分(character 角色, EquipBase 装备)
    {
        // A null item gets the lowest possible score, so any real item beats it.
        if (装备 == null)
        {
            return long.MinValue;
        }

        // Damage ranges become their midpoints, so a 10–30 weapon counts as 20.
        float 平均物理 = (装备.最小物理伤害 + 装备.最大物理伤害) * 0.5f;
        float 平均魔法 = (装备.最小魔法伤害 + 装备.最大魔法伤害) * 0.5f;
        float 元素总和 = 装备.火焰掌握 + 装备.冰霜掌握 + 装备.神圣掌握 + 装备.黑暗掌握 + 装备.雷电掌握 + 装备.毒掌握 + 装备.宠物掌握;

        // 进攻分：把职业偏好写进计算，让战士家族优先认物理，法师/炼金家族优先认魔法。
        float 物理进攻分 = 平均物理 * 2f + 装备.暴击概率 * 1000f + 装备.暴击伤害 * 450f + 装备.吸血 * 40f;
        // Elemental mastery, cooldown and mana terms count only toward the magic side.
        float 魔法进攻分 = 平均魔法 * 2f + 元素总和 * 80f + 装备.冷却缩减 * 1200f + 装备.mp * 2f + 装备.mp回复 * 80f;
        float 进攻分 = 0f;
        // The preferred side is weighted ×1.2 and the other ×0.35; a balanced class takes both at
        // ×0.8. A physical class with physical 100 and magic 50 gets 120 + 17.5 = 137.5.
        switch (获取一键穿戴攻击偏好(角色))
        {
            case 一键穿戴攻击偏好.物理:
                进攻分 = 物理进攻分 * 1.2f + 魔法进攻分 * 0.35f;
                break;
            case 一键穿戴攻击偏好.魔法:
                进攻分 = 魔法进攻分 * 1.2f + 物理进攻分 * 0.35f;
                break;
            default:
                进攻分 = 物理进攻分 * 0.8f + 魔法进攻分 * 0.8f;
                break;
        }

        float 生存分 = 装备.防御 * 2f + 装备.hp * 1.2f + 装备.hp回复 * 45f + 装备.闪避率 * 800f + 装备.反弹伤害 * 15f + 装备.移动速度 * 400f;

        // Share of the survival score for each slot: weapons lean on offense (0.28), and any slot
        // not listed, such as armor, leans on defense (0.62).
        float 部位防护比重 = 0f;
        switch (装备.类型)
        {
            case EquipBase.装备类型.武器:
                部位防护比重 = 0.28f;
                break;
            case EquipBase.装备类型.副手:
                部位防护比重 = 0.55f;
                break;
            case EquipBase.装备类型.饰品:
                部位防护比重 = 0.45f;
                break;
            default:
                部位防护比重 = 0.62f;
                break;
        }
        // Worked example: a weapon with offense 1000 and survival 200 gets 1000×0.72 + 200×0.28 =
        // 776.
        float 装备专属分 = 进攻分 * (1f - 部位防护比重) + 生存分 * 部位防护比重;

        // Quality ×1,000,000 outranks level ×10,000, which outranks affix count ×100. The score
        // and value terms are added raw with no cap, so a value above 10,000 can outweigh one
        // level. Example: quality 3, level 20, 4 affixes, score 776, value 150 gives 3,201,326.
        long 品质权重 = Mathf.Max(0, 装备.品质) * 1000000L;
        long 资料权重 = Mathf.Max(0, 装备.等级) * 10000L;
        long 词条权重 = Mathf.Max(0, 装备.词条列表 != null ? 装备.词条列表.Count : 0) * 100L;
        // Negative scores are clamped to 0, and the cast drops the fraction.
        long 专属分权重 = (long)Mathf.Max(0f, 装备专属分);
        long 价值权重 = Mathf.Max(0, 装备.价值);
        return 品质权重 + 资料权重 + 词条权重 + 专属分权重 + 价值权重;
    }

    /// <summary>
    /// Maps a class to a stat preference; a null character is treated as balanced.
    /// </summary>
    private 一键穿戴攻击偏好 获取一键穿戴攻击偏好(character 角色)
    {
        if (角色 == null)
        {
            return 一键穿戴攻击偏好.均衡;
        }

        switch (角色.角色职业)
        {
            case character.职业.战士:
            case character.职业.骑士:
            case character.职业.刺客:
            case character.职业.忍者:
            case character.职业.狂战士:
            case character.职业.暗影猎手:
            case character.职业.武僧:
            case character.职业.剑宗:
            case character.职业.弓箭手:
            case character.职业.猎人:
            case character.职业.精灵游侠:
                return 一键穿戴攻击偏好.物理;

            case character.职业.法师:
            case character.职业.冰法师:
            case character.职业.雷法师:
            case character.职业.火焰术士:
            case character.职业.炼金术士:
            case character.职业.死灵法师:
            case character.职业.牧师:
            case character.职业.主教:
            case character.职业.神眷者:
                return 一键穿戴攻击偏好.魔法;

            // Any class not listed in the two groups above scores both sides evenly.
            default:
                return 一键穿戴攻击偏好.均衡;
        }
    }

    /// <summary>
    /// Walks the children of 解锁层 with a 1-based counter. Counters up to 已解锁仓库 show their number.
    /// The next counter shows the locked look. Later children are hidden. With 3 warehouses
    /// unlocked, icons 1–3 are active, icon 4 is locked but visible, and icon 5 and later are
    /// hidden.
    /// </summary>
    public void 刷新解锁()
    {
        if (解锁层 == null)
            return;

        int 序号 = 1;

        foreach (Transform 解锁 in 解锁层)
        {
            if (序号 <= GamePlay.Instance.已解锁仓库)
            {
                解锁.gameObject.SetActive(true);
                // The unlocked sprite is set first, then replaced with 选中 only for the currently
                // selected warehouse.
                解锁.GetComponent<Image>().sprite = 已解锁;
                if (序号 == GamePlay.Instance.当前选择仓库)
                {
                    解锁.GetComponent<Image>().sprite = 选中;
                }
                解锁.GetChild(0).gameObject.SetActive(false);
                解锁.GetChild(1).gameObject.SetActive(true);      // 数字开启
                解锁.GetChild(2).gameObject.SetActive(false);
                解锁.GetChild(1).GetComponent<TextMeshProUGUI>().text = 序号.ToString();
                // Only icons with a number get 解锁 = true; the locked and hidden ones below are set
                // to false.
                解锁.GetComponent<点击容器>().解锁 = true;
            }
            else if (序号 == GamePlay.Instance.已解锁仓库 + 1)
            {
                解锁.gameObject.SetActive(true);
                解锁.GetComponent<Image>().sprite = 未解锁;
                解锁.GetChild(0).gameObject.SetActive(true);
                解锁.GetChild(1).gameObject.SetActive(false);    // 数字关闭
                解锁.GetChild(2).gameObject.SetActive(true);
                解锁.GetComponent<点击容器>().解锁 = false;
            }
            else
            {
                解锁.gameObject.SetActive(false);
                解锁.GetComponent<点击容器>().解锁 = false;
            }

            序号++;
        }

        // The collection button lies outside 解锁层, so its highlight is refreshed separately.
        刷新收藏页按钮材质();
    }

    /// <summary>
    /// Finds a child named "收藏页" under this object and highlights it only while the selected
    /// warehouse is 藏品仓库索引; it does nothing if the child or its Image is missing.
    /// </summary>
    private void 刷新收藏页按钮材质()
    {
        Transform 收藏页按钮 = transform != null ? transform.Find("收藏页") : null;
        if (收藏页按钮 == null)
            return;

        Image 按钮图片 = 收藏页按钮.GetComponent<Image>();
        if (按钮图片 == null)
            return;

        bool 当前为收藏页 = GamePlay.Instance != null && GamePlay.Instance.当前选择仓库 == GamePlay.藏品仓库索引;
        按钮图片.sprite = 当前为收藏页 ? 选中 : 已解锁;
    }

    /// <summary>
    /// 打开出售设置UI
    /// </summary>
    public void 打开出售设置UI()
    {
        if (出售颜色UI != null)
        {
            出售颜色UI.SetActive(true);
            GamePlay.Instance.Q弹UI(出售颜色UI.transform);
            刷新出售设置UI();
            刷新自动图标();
        }
    }

    /// <summary>
    /// 刷新出售设置UI显示
    /// </summary>
    public void 刷新出售设置UI(bool 保存设置 = true)
    {
        // Hides the marker child of every option, then shows one at index 选择出售颜色 − 1, clamped to
        // the range of children. A threshold of 7 with only 5 options marks index 4.
        if (出售设置容器 != null)
        {
            foreach (Transform child in 出售设置容器)
            {
                if (child.childCount > 0)
                {
                    child.GetChild(0).gameObject.SetActive(false);
                }
            }

            if (出售设置容器.childCount > 0)
            {
                int 下标 = Mathf.Clamp(选择出售颜色 - 1, 0, 出售设置容器.childCount - 1);
                if (出售设置容器.GetChild(下标).childCount > 0)
                {
                    出售设置容器.GetChild(下标).GetChild(0).gameObject.SetActive(true);
                }
            }
        }

        // Saves by default; callers pass false to redraw without writing the save.
        if (保存设置 && 层级.Instance != null && 层级.Instance.存档 != null)
        {
            层级.Instance.存档.保存游戏();
        }
    }

    /// <summary>
    /// With filtering on, only the filtered view is rebuilt. Otherwise a full refresh runs, but it
    /// is skipped if OnEnable already refreshed during this frame, which avoids a second rebuild.
    /// </summary>
    public void 刷新背包设置和筛选状态(bool 保存设置 = true)
    {
        刷新出售设置UI(保存设置);
        刷新筛选按钮显示();
        if (筛选功能开启)
        {
            刷新筛选显示(false);
        }
        else if (_OnEnable刷新完成帧 != Time.frameCount)
        {
            刷新UI显示();
        }
        同步限制等级显示();
        更新所有图标状态();
    }

    public void 刷新背包设置显示状态(bool 保存设置 = true)
    {
        刷新背包设置和筛选状态(保存设置);
    }

    /// <summary>
    /// The color buttons set thresholds 1 (white) to 7 (pink); items whose quality is at or below
    /// the threshold count for quality.
    /// </summary>
    public void Click_白()
    {
        选择出售颜色 = 1;
        刷新出售设置UI();
        通知出售品质阈值已设置();
    }

    public void Click_绿()
    {
        选择出售颜色 = 2;
        刷新出售设置UI();
        通知出售品质阈值已设置();
    }

    public void Click_蓝()
    {
        选择出售颜色 = 3;
        刷新出售设置UI();
        通知出售品质阈值已设置();
    }

    public void Click_紫()
    {
        选择出售颜色 = 4;
        刷新出售设置UI();
        通知出售品质阈值已设置();
    }

    public void Click_黄()
    {
        选择出售颜色 = 5;
        刷新出售设置UI();
        通知出售品质阈值已设置();
    }

    public void Click_红()
    {
        选择出售颜色 = 6;
        刷新出售设置UI();
        通知出售品质阈值已设置();
    }

    public void Click_粉()
    {
        选择出售颜色 = 7;
        刷新出售设置UI();
        通知出售品质阈值已设置();
    }

    /// <summary>
    /// Exceptions from the tutorial notice are swallowed, so a tutorial failure cannot block
    /// changing the setting.
    /// </summary>
    private void 通知出售品质阈值已设置()
    {
        try
        {
            新手引导管理器.Instance?.设置出售品质阈值完成();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Steps by 10 with no upper bound; the decrement stops at 0.
    /// </summary>
    public void 限制_加()
    {
        int 数值 = 获取限制等级数值();
        数值 += 10;
        设置限制等级数值(数值);
    }

    public void 限制_减()
    {
        int 数值 = 获取限制等级数值();
        数值 -= 10;
        if (数值 < 0) 数值 = 0;
        设置限制等级数值(数值);
    }

    /// <summary>
    /// Collects candidates from every unlocked warehouse before destroying anything, so the
    /// containers are not changed while they are read. Locked items are skipped.
    /// </summary>
    public void Click_一键出售()
    {
        if (GamePlay.Instance == null)
        {
            return;
        }

        List<GameObject> 待出售物品列表 = 收集所有仓库待出售物品();
        // The current warehouse index is read once and passed to the reference cleanup of every
        // item.
        int 正在出售的仓库索引 = GamePlay.Instance.当前选择仓库;
        foreach (var 物品 in 待出售物品列表)
        {
            if (物品 == null)
            {
                continue;
            }

            if (是否锁定物品(物品))
            {
                continue;
            }

            EquipBase 装备 = 物品.GetComponent<EquipBase>();
            if (装备 != null)
            {
                // Equipment pays its value once and returns its set gems before destruction;
                // stackable goods pay value × count.
                GamePlay.Instance.增加金币(装备.价值);
                装备.出售前退回全部镶嵌宝石到锻造工具小包();
            }
            else
            {
                Goodsbase goods2 = 物品.GetComponent<Goodsbase>();
                if (goods2 != null)
                {
                    GamePlay.Instance.增加金币(goods2.价值 * goods2.数量);
                }
            }

            // The order matters: grid references, selection and drag state are cleared before the
            // object is moved and destroyed, so nothing still points at it.
            清空物品在所有仓库的引用(物品, GamePlay.Instance.已解锁仓库, 正在出售的仓库索引);
            清理单件出售后的选中状态(物品);
            清理出售物品的拖拽状态(物品);
            出售前移出仓库层级(物品);
            安全销毁物品(物品);
        }

        // After the batch, each valid warehouse gets its wrong cross-warehouse references and
        // empty children cleared, then the grid cells are checked for dead references.
        foreach (int 仓库索引 in 枚举有效仓库索引(true))
        {
            清理跨仓库错误引用(仓库索引);
            清理仓库空引用(仓库索引);
        }

        清理所有格子空引用();
        // One closing refresh and save run for the whole batch, not one per item.
        执行库存变更收尾("一键出售", 保存存档: true);
    }

    private List<GameObject> 收集所有仓库待出售物品()
    {
        List<GameObject> 物品列表 = new List<GameObject>();
        if (GamePlay.Instance == null)
        {
            return 物品列表;
        }

        // At least warehouse 1 is scanned, even when the unlocked count is 0.
        int 已解锁仓库数量 = Mathf.Max(1, GamePlay.Instance.已解锁仓库);
        HashSet<GameObject> 已收集物品 = new HashSet<GameObject>();

        for (int 仓库索引 = 1; 仓库索引 <= 已解锁仓库数量; 仓库索引++)
        {
            Transform 仓库 = GamePlay.Instance.安全获取仓库(仓库索引);
            if (仓库 == null)
            {
                continue;
            }

            // First pass: direct children of each warehouse container.
            foreach (Transform 物品父物体 in 仓库)
            {
                if (物品父物体 == null)
                {
                    continue;
                }

                GameObject 物品 = 物品父物体.gameObject;
                if (物品 == null || 已收集物品.Contains(物品))
                {
                    continue;
                }

                if (满足统一出售条件(物品))
                {
                    物品列表.Add(物品);
                    已收集物品.Add(物品);
                }
            }
        }

        // Second pass: items referenced by grid cells for every warehouse index. These may not be
        // container children, and the HashSet keeps an item found by both passes from being sold
        // twice.
        List<仓库格子> 可视格列表 = new List<仓库格子>(枚举真实仓库格子());
        foreach (仓库格子 可视格 in 可视格列表)
        {
            for (int 仓库索引 = 1; 仓库索引 <= 已解锁仓库数量; 仓库索引++)
            {
                GameObject 物品 = 可视格.获取对应物品(仓库索引);
                if (物品 == null || 已收集物品.Contains(物品))
                {
                    continue;
                }

                if (满足统一出售条件(物品))
                {
                    物品列表.Add(物品);
                    已收集物品.Add(物品);
                }
            }
        }

        return 物品列表;
    }

    /// <summary>
    /// Moves the item under this manager only when its parent is a direct child of GamePlay, so it
    /// is no longer a child of that warehouse container; worldPositionStays is false.
    /// </summary>
    private void 出售前移出仓库层级(GameObject 物品)
    {
        if (物品 == null)
        {
            return;
        }

        Transform 父级 = 物品.transform.parent;
        if (父级 != null && GamePlay.Instance != null && 父级.parent == GamePlay.Instance.transform)
        {
            物品.transform.SetParent(transform, false);
        }
    }

    /// <summary>
    /// Returns false for null input, a missing GamePlay, an object with neither component, or a
    /// locked item unless 上锁物品允许Shift出售 is on. If both components exist, the equipment value is
    /// used.
    /// </summary>
    public bool 执行Shift出售物品(GameObject 物品)
    {
        if (物品 == null || GamePlay.Instance == null)
        {
            return false;
        }

        EquipBase 装备 = 物品.GetComponent<EquipBase>();
        Goodsbase 材料 = 物品.GetComponent<Goodsbase>();
        if (装备 == null && 材料 == null)
        {
            return false;
        }

        if ((装备 != null && 装备.锁定装备) || (材料 != null && 材料.锁定装备))
        {
            if (!上锁物品允许Shift出售)
            {
                return false;
            }
        }

        if (装备 != null)
        {
            GamePlay.Instance.增加金币(装备.价值);
            装备.出售前退回全部镶嵌宝石到锻造工具小包();
        }
        else
        {
            GamePlay.Instance.增加金币(材料.价值 * 材料.数量);
        }
        // Plays the coin sound only here; bulk selling plays none.
        声音.Instance?.播放SE(声音.Instance.金币音效);
        清空物品在所有仓库的引用(物品, GamePlay.Instance.已解锁仓库, GamePlay.Instance.当前选择仓库);
        清理单件出售后的选中状态(物品);
        清理出售物品的拖拽状态(物品);
        出售前移出仓库层级(物品);
        安全销毁物品(物品);
        执行库存变更收尾("Shift出售", 保存存档: true);
        return true;
    }

    /// <summary>
    /// Runs only the two cleanup passes for the currently selected warehouse.
    /// </summary>
    private void 同步当前仓库出售前引用()
    {
        if (GamePlay.Instance == null)
        {
            return;
        }

        int 仓库索引 = GamePlay.Instance.当前选择仓库;
        清理跨仓库错误引用(仓库索引);
        清理仓库空引用(仓库索引);
    }

    /// <summary>
    /// Does the same two passes as the all-warehouse collector, but only for the selected warehouse
    /// index.
    /// </summary>
    private List<GameObject> 收集当前仓库待出售物品()
    {
        List<GameObject> 物品列表 = new List<GameObject>();
        if (GamePlay.Instance == null)
        {
            return 物品列表;
        }

        int 仓库索引 = GamePlay.Instance.当前选择仓库;
        Transform 仓库 = GamePlay.Instance.安全获取仓库(仓库索引);
        HashSet<GameObject> 已收集物品 = new HashSet<GameObject>();

        if (仓库 != null)
        {
            foreach (Transform 物品父物体 in 仓库)
            {
                if (物品父物体 == null)
                {
                    continue;
                }

                GameObject 物品 = 物品父物体.gameObject;
                if (物品 == null || 已收集物品.Contains(物品))
                {
                    continue;
                }

                if (满足统一出售条件(物品))
                {
                    物品列表.Add(物品);
                    已收集物品.Add(物品);
                }
            }
        }

        List<仓库格子> 可视格列表 = new List<仓库格子>(枚举真实仓库格子());
        foreach (仓库格子 可视格 in 可视格列表)
        {
            GameObject 物品 = 可视格.获取对应物品(仓库索引);
            if (物品 == null || 已收集物品.Contains(物品))
            {
                continue;
            }

            if (满足统一出售条件(物品))
            {
                物品列表.Add(物品);
                已收集物品.Add(物品);
            }
        }

        return 物品列表;
    }

    /// <summary>
    /// Handles only Goodsbase objects and returns no gems. The closing refresh and save are skipped
    /// while _拾取静默中 is set.
    /// </summary>
    private void 出售指定物品(GameObject 物品)
    {
        if (物品 == null) return;

        Goodsbase goods = 物品.GetComponent<Goodsbase>();
        if (goods == null) return;

        if (goods.锁定装备 && !上锁物品允许Shift出售)
        {
            return;
        }

        int 总价值 = goods.价值 * goods.数量;
        GamePlay.Instance.增加金币(总价值);

        清空物品在所有仓库的引用(物品, GamePlay.Instance.已解锁仓库, GamePlay.Instance.当前选择仓库);
        清理单件出售后的选中状态(物品);
        清理出售物品的拖拽状态(物品);
        出售前移出仓库层级(物品);
        安全销毁物品(物品);
        if (!_拾取静默中)
        {
            执行库存变更收尾("出售指定物品", 保存存档: true);
        }
    }

    private void 清理单件出售后的选中状态(GameObject 已出售物品)
    {
        if (已出售物品 == null)
        {
            return;
        }

        // The use cell is cleared when its item is already gone or is the sold item. Grid
        // selection and the use menu are cleared in every case.
        if (选中物品 == 已出售物品)
        {
            选中物品 = null;
        }

        if (使用选中格子 != null)
        {
            GameObject 当前格子物品 = 使用选中格子.获取当前操作物品();
            if (当前格子物品 == null || 当前格子物品 == 已出售物品)
            {
                使用选中格子.显示空();
                使用选中格子 = null;
            }
        }

        清理格子选中();

        if (使用物品菜单 != null)
        {
            使用物品菜单.SetActive(false);
        }
    }

    private void 清理出售物品的拖拽状态(GameObject 已出售物品)
    {
        if (已出售物品 == null)
        {
            return;
        }

        if (拖拽物品 != 已出售物品)
        {
            return;
        }

        if (拖拽替身 != null)
        {
            拖拽替身.gameObject.SetActive(false);
        }

        正在拖拽 = false;
        拖拽物品 = null;
        拖拽格子 = null;
        拖拽源仓库索引 = -1;
    }

    /// <summary>
    /// Locked items never match. For equipment, the quality and level results are first combined by
    /// 满足出售条件组合, then a slot toggle must cover its type: 出售_武器 covers weapons and off-hands, 出售_饰品
    /// covers accessories, and 出售_装备 covers every other slot.
    /// </summary>
    private bool 匹配出售类型(GameObject 物品)
    {
        if (物品 == null)
        {
            return false;
        }

        EquipBase 装备 = 物品.GetComponent<EquipBase>();
        if (装备 != null)
        {
            if (装备.锁定装备)
            {
                return false;
            }

            bool 品质满足 = 装备.品质 <= 选择出售颜色;
            bool 等级满足 = 满足装备等级出售逻辑(装备);

            if (!满足出售条件组合(品质满足, 等级满足))
            {
                return false;
            }

            // 装备开关负责武器、副手、饰品以外的部位
            if (出售_装备 && 装备.类型 != EquipBase.装备类型.武器 && 装备.类型 != EquipBase.装备类型.副手 && 装备.类型 != EquipBase.装备类型.饰品)
            {
                return true;
            }

            if (出售_武器)
            {
                if (装备.类型 == EquipBase.装备类型.武器 || 装备.类型 == EquipBase.装备类型.副手)
                {
                    return true;
                }
            }
            if (出售_饰品 && 装备.类型 == EquipBase.装备类型.饰品)
            {
                return true;
            }
        }

        // Equipment that returned nothing above also reaches this point. Goods are judged only by
        // category toggle and quality, never by level.
        Goodsbase 材料 = 物品.GetComponent<Goodsbase>();
        if (材料 != null)
        {
            if (材料.锁定装备)
            {
                return false;
            }

            if (出售_消耗品 && 是消耗品(材料) && 材料.品质 <= 选择出售颜色)
            {
                return true;
            }
            if (出售_转职材料 && 是转职材料(材料) && 材料.品质 <= 选择出售颜色)
            {
                return true;
            }
            if (出售_皮肤 && 是皮肤(材料) && 材料.品质 <= 选择出售颜色)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Blank or unparsable text yields 100, and negatives become 0, so "abc" → 100 and "-5" → 0.
    /// </summary>
    public int 获取限制等级数值()
    {
        string 文本值 = 获取限制等级文本值();
        if (string.IsNullOrWhiteSpace(文本值))
        {
            return 100;
        }

        int 数值;
        if (!int.TryParse(文本值, out 数值))
        {
            return 100;
        }

        return Mathf.Max(0, 数值);
    }

    /// <summary>
    /// Writes only when the text differs. SetTextWithoutNotify keeps the input field from raising
    /// its change events.
    /// </summary>
    public void 设置限制等级数值(int 数值)
    {
        string 文本 = Mathf.Max(0, 数值).ToString();
        if (限制等级输入框 != null && 限制等级输入框.text != 文本)
        {
            限制等级输入框.SetTextWithoutNotify(文本);
        }

        if (限制等级文本 != null && 限制等级文本.text != 文本)
        {
            限制等级文本.text = 文本;
        }
    }

    public void 同步限制等级显示()
    {
        设置限制等级数值(获取限制等级数值());
    }

    /// <summary>
    /// Blank input resets to 100. Unparsable input falls back to 获取限制等级数值, which itself gives 100
    /// for unparsable text. Numbers are clamped to 0 or more by the setter.
    /// </summary>
    public void On限制等级输入结束(string 输入值)
    {
        if (string.IsNullOrWhiteSpace(输入值))
        {
            设置限制等级数值(100);
            return;
        }

        int 数值;
        if (!int.TryParse(输入值, out 数值))
        {
            设置限制等级数值(获取限制等级数值());
            return;
        }

        设置限制等级数值(数值);
    }

    /// <summary>
    /// The input field is read first; the plain label is used only when the field is absent.
    /// </summary>
    private string 获取限制等级文本值()
    {
        if (限制等级输入框 != null)
        {
            return 限制等级输入框.text;
        }

        if (限制等级文本 != null)
        {
            return 限制等级文本.text;
        }

        return string.Empty;
    }

    /// <summary>
    /// Removing before adding keeps repeated calls from registering the handler twice.
    /// </summary>
    private void 绑定限制等级输入框事件()
    {
        if (限制等级输入框 == null)
        {
            return;
        }

        限制等级输入框.onEndEdit.RemoveListener(On限制等级输入结束);
        限制等级输入框.onEndEdit.AddListener(On限制等级输入结束);
    }

    /// <summary>
    /// Passes automatically when the level condition is off, or when 仅品质7受等级限制 is on and quality is
    /// not 7. Otherwise the level must not exceed the limit, so level 110 fails against 100.
    /// </summary>
    private bool 满足装备等级出售逻辑(EquipBase 装备组件)
    {
        if (!出售条件_等级)
        {
            return true;
        }

        if (装备组件 == null)
        {
            return false;
        }

        if (仅品质7受等级限制 && 装备组件.品质 != 7)
        {
            return true;
        }

        return 装备组件.等级 <= 获取限制等级数值();
    }

    /// <summary>
    /// With both conditions on, 出售条件使用或者 picks OR or AND: quality passing and level failing gives
    /// true under OR and false under AND. With neither on, nothing matches.
    /// </summary>
    private bool 满足出售条件组合(bool 品质满足, bool 等级满足)
    {
        bool 使用品质 = 出售条件_品质;
        bool 使用等级 = 出售条件_等级;

        if (使用品质 && 使用等级)
        {
            return 出售条件使用或者 ? (品质满足 || 等级满足) : (品质满足 && 等级满足);
        }

        if (使用品质)
        {
            return 品质满足;
        }

        if (使用等级)
        {
            return 等级满足;
        }

        return false;
    }

    private bool 是消耗品(Goodsbase gb)
    {
        // Any exception while reading the flag counts as not consumable.
        try { return gb.是消耗品; } catch { return false; }
    }

    private bool 是转职材料(Goodsbase gb)
    {
        return gb.GetComponent<升级材料>() != null;
    }

    private bool 是皮肤(Goodsbase gb)
    {
        return gb.GetComponent<皮肤base>() != null || gb.GetComponent<幻化base>() != null;
    }

    private bool 是幻化皮肤物品(GameObject 物品)
    {
        return 物品 != null && 物品.GetComponent<幻化base>() != null;
    }

    /// <summary>
    /// An unknown name returns before the icon refresh and save; any known name flips its toggle,
    /// then both run.
    /// </summary>
    public void Click_切换出售类型(string 类型名)
    {
        switch (类型名)
        {
            case "装备":
                出售_装备 = !出售_装备;
                break;
            case "武器":
                出售_武器 = !出售_武器;
                break;
            case "饰品":
                出售_饰品 = !出售_饰品;
                break;
            case "消耗品":
                出售_消耗品 = !出售_消耗品;
                break;
            case "转职材料":
                出售_转职材料 = !出售_转职材料;
                break;
            case "皮肤":
                出售_皮肤 = !出售_皮肤;
                break;
            default:
                return;
        }
        更新所有图标状态();
        层级.Instance.存档.保存游戏();
    }

    // ========== 出售开关拆分点击/触摸接口 ==========
    public void Click_设置出售_装备() { Click_切换出售类型("装备"); }
    public void Click_设置出售_武器() { Click_切换出售类型("武器"); }
    public void Click_设置出售_饰品() { Click_切换出售类型("饰品"); }
    public void Click_设置出售_消耗品() { Click_切换出售类型("消耗品"); }
    public void Click_设置出售_转职材料() { Click_切换出售类型("转职材料"); }
    public void Click_设置出售_皮肤() { Click_切换出售类型("皮肤"); }

    public void Click_切换整理时影响锁定物品位置()
    {
        整理时影响锁定物品位置 = !整理时影响锁定物品位置;
        更新所有图标状态();
        层级.Instance.存档.保存游戏();
    }

    /// <summary>
    /// Children are gathered first and destroyed afterwards, because destroying during the indexed
    /// loop would shift the indices; DestroyImmediate removes them at once.
    /// </summary>
    private void 清理仓库空引用(int 仓库索引)
    {
        Transform 仓库 = GamePlay.Instance != null ? GamePlay.Instance.安全获取仓库(仓库索引) : null;
        if (仓库 == null)
        {
            return;
        }

        // 清理直接子物体中的空引用
        List<Transform> 需移除 = new List<Transform>();
        for (int i = 0; i < 仓库.childCount; i++)
        {
            Transform 子物体 = 仓库.GetChild(i);
            if (子物体 == null || 子物体.gameObject == null)
            {
                需移除.Add(子物体);
            }
        }

        foreach (Transform 项 in 需移除)
        {
            if (项 != null)
                DestroyImmediate(项.gameObject);
        }
    }

    /// <summary>
    /// 清理所有格子中的空物品引用
    /// </summary>
    private void 清理所有格子空引用()
    {
        // Clears a cell's slot for a warehouse when the cell reports an item but the stored
        // reference is null or a destroyed object.
        List<仓库格子> 可视格列表 = new List<仓库格子>(枚举真实仓库格子());
        foreach (仓库格子 格 in 可视格列表)
        {
            if (格 == null) continue;

            foreach (int 仓库索引 in 枚举有效仓库索引(true))
            {
                if (格.检测对应物品存在(仓库索引))
                {
                    GameObject 可能为空引用 = 格.获取对应物品(仓库索引);
                    if (可能为空引用 == null || 可能为空引用.Equals(null))
                    {
                        格.清空物品(仓库索引);
                    }
                }
            }
        }
    }

    /// <summary>
    /// 整理仓库物品
    /// </summary>
    private void 整理仓库(Transform 对应库存, int 仓库索引)
    {
        // Hides the use menu, redraws the tabs, then redraws every grid cell for the given
        // warehouse index, either as its item or as empty.
        使用物品菜单.SetActive(false);
        刷新解锁();

        List<仓库格子> 可视格列表 = new List<仓库格子>(枚举真实仓库格子());
        foreach (仓库格子 格 in 可视格列表)
        {
            if (格.检测对应物品存在(仓库索引))
            {
                格.刷新物品();
            }
            else
            {
                格.显示空();
            }
        }
    }

    // ========================================
    // 公共辅助方法（用于合并相同物品）
    // ========================================

    public static int? 获取物品等级(Goodsbase goods)
    {
        // Only goods implementing I有等级 report a level; all others give null.
        if (goods == null) return null;

        var iLevel = goods as I有等级;
        if (iLevel != null)
        {
            return iLevel.等级;
        }
        return null;
    }

    /// <summary>
    /// Gems key on name, quality and core type. Skins key on name, sorted class IDs ("none" when
    /// empty) and quality. Leveled goods key on name, quality and level. Anything else keys on name
    /// and quality.
    /// </summary>
    public static string 获取物品合并键(Goodsbase goods)
    {
        // 检查是否为镶嵌芯片 - 按物品名字、品质和核心类型组合
        镶嵌材料 gem = goods.GetComponent<镶嵌材料>();
        if (gem != null)
        {
            return $"{goods.物品名字}_{goods.品质}_{(int)gem.核心}";
        }

        // 皮肤类物品单独处理：先同步到物品表中的最新配置，再按名字、适配职业和品质分组。
        皮肤base skin = goods.GetComponent<皮肤base>();
        if (skin != null)
        {
            // The skin is synced before its key is built, so copies whose class lists changed in
            // the item table group with the current setup.
            同步皮肤到最新版配置(skin);
            string 适配职业文本 = "none";
            if (skin.适配职业 != null && skin.适配职业.Count > 0)
            {
                // Sorting by enum value makes the same set of classes in any order produce the
                // same key.
                适配职业文本 = string.Join("-", skin.适配职业
                    .OrderBy(p => p)
                    .Select(p => ((int)p).ToString()));
            }

            return $"{goods.物品名字}_{适配职业文本}_{goods.品质}";
        }

        int? 等级 = 获取物品等级(goods);
        if (等级.HasValue)
        {
            return $"{goods.物品名字}_{goods.品质}_{等级.Value}";
        }
        return $"{goods.物品名字}_{goods.品质}";
    }

    /// <summary>
    /// Takes the first entry in the item table with the same name (ordinal comparison) that has a
    /// 皮肤base, and copies its display and source fields onto this skin.
    /// </summary>
    private static void 同步皮肤到最新版配置(皮肤base skin)
    {
        if (skin == null || string.IsNullOrEmpty(skin.物品名字))
        {
            return;
        }

        var 物品表 = GamePlay.Instance?.物品管理?.物品表;
        if (物品表 == null || 物品表.Count == 0)
        {
            return;
        }

        皮肤base 最新版 = null;
        for (int i = 0; i < 物品表.Count; i++)
        {
            Goodsbase goods = 物品表[i];
            if (goods == null || !string.Equals(goods.物品名字, skin.物品名字, System.StringComparison.Ordinal))
            {
                continue;
            }

            皮肤base skinCandidate = goods.GetComponent<皮肤base>();
            if (skinCandidate == null)
            {
                continue;
            }

            最新版 = skinCandidate;
            break;
        }

        // Nothing is copied when no match exists or the match is this same instance.
        if (最新版 == null || ReferenceEquals(最新版, skin))
        {
            return;
        }

        skin.立绘序号 = 最新版.立绘序号;
        skin.皮肤ID = 最新版.皮肤ID;
        skin.来源类型 = 最新版.来源类型;
        skin.独立皮肤预制体 = 最新版.独立皮肤预制体;
        skin.独立皮肤资源路径 = 最新版.独立皮肤资源路径;

        if (最新版.适配职业 != null)
        {
            // Lists are copied into new instances, so the skin shares no list with the table
            // entry; null class-art mappings are dropped.
            skin.适配职业 = new List<character.职业>(最新版.适配职业);
        }
        else
        {
            skin.适配职业 = new List<character.职业>();
        }

        if (最新版.职业特定立绘序号 != null)
        {
            List<皮肤base.职业立绘映射> 复制列表 = new List<皮肤base.职业立绘映射>(最新版.职业特定立绘序号.Count);
            foreach (皮肤base.职业立绘映射 映射 in 最新版.职业特定立绘序号)
            {
                if (映射 == null)
                {
                    continue;
                }

                复制列表.Add(new 皮肤base.职业立绘映射
                {
                    职业 = 映射.职业,
                    立绘序号 = 映射.立绘序号
                });
            }

            skin.职业特定立绘序号 = 复制列表;
        }
        else
        {
            skin.职业特定立绘序号 = new List<皮肤base.职业立绘映射>();
        }
    }

    /// <summary>
    /// Reports whether sorting is currently running.
    /// </summary>
    public bool 正在整理() => _正在整理中;
}
