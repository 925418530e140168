/*
 * Drives the inventory right-click menu for whichever object the inventory manager 背包管理 has
 * selected. 刷新 shows or hides the use and split buttons depending on whether the selection carries
 * a Goodsbase. 点击锁定 and 点击取消锁定 set or clear the lock flag, redraw the slot and save the game. 点击拆分
 * halves a stack into a new GameObject that copies the original's components and puts it into an
 * empty slot of the same warehouse. Every click handler hides the menu when it finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using DG.Tweening;

public class 使用菜单 : MonoBehaviour
{
    public 背包管理 背包管理;

    public GameObject 锁定;
    public GameObject 取消锁定;
    public GameObject 使用物品;
    public GameObject 拆分;


    /// <summary>
    /// Anything selected without a Goodsbase is handled as equipment; nothing is refreshed when the
    /// selection is null.
    /// </summary>
    public void 刷新()
    {
        if (背包管理.选中物品)
        {
            if(背包管理.选中物品.GetComponent<Goodsbase>())
            刷新选中物品();
            else
            刷新选中装备();
        }
    }

    public void 刷新选中装备()
    {
        // Equipment can be neither used nor split from this menu.
        使用物品.SetActive(false);
        拆分.SetActive(false);
    }
    public void 刷新选中物品()
    {
        // Stackable items can always be offered a split; the use button follows the item's 允许使用物品
        // flag.
        拆分.SetActive(true);
        if (背包管理.选中物品.GetComponent<Goodsbase>().允许使用物品)
        {
            使用物品.SetActive(true);
        }
        else
        {
            使用物品.SetActive(false);
        }

    }

    // 右键菜单：锁定当前选中的装备/物品
    public void 点击锁定()
    {
        声音.Instance.播放UI按钮();
        
        // Without a manager, a selection or a slot there is nothing to lock, so the menu just
        // closes.
        if (背包管理 == null || 背包管理.选中物品 == null || 背包管理.使用选中格子 == null)
        {
            gameObject.SetActive(false);
            return;
        }
        
        // 保存当前选中的物品和格子引用
        GameObject 目标物品 = 背包管理.选中物品;
        仓库格子 目标格子 = 背包管理.使用选中格子;
        // The slot's sibling index appears only in the log line.
        int 目标格子序号 = (目标格子 != null) ? 目标格子.transform.GetSiblingIndex() : -1;
        // 【日志】获取当前仓库序号（如果有的话）
        int 仓库序号 = GamePlay.Instance != null ? GamePlay.Instance.当前选择仓库 : 0;
        string 物品名字 = 目标物品.name;
        int 实例ID = 目标物品.GetInstanceID();
        
        // 检查并设置锁定标志
        if (目标物品.GetComponent<EquipBase>())
        {
            // EquipBase is checked before Goodsbase, so an object carrying both is logged and
            // locked as equipment.
            目标物品.GetComponent<EquipBase>().锁定装备 = true;
            Debug.Log(string.Format("[锁定] 右键菜单锁定: 格子={0} 仓库={1} 物品={2} 实例ID={3} 装备名={4}", 
                目标格子序号, 仓库序号, 物品名字, 实例ID, 目标物品.GetComponent<EquipBase>().装备名字));
        }
        else if (目标物品.GetComponent<Goodsbase>())
        {
            目标物品.GetComponent<Goodsbase>().锁定装备 = true;
            Debug.Log(string.Format("[锁定] 右键菜单锁定: 格子={0} 仓库={1} 物品={2} 实例ID={3} 物品名={4}", 
                目标格子序号, 仓库序号, 物品名字, 实例ID, 目标物品.GetComponent<Goodsbase>().物品名字));
        }

        // 直接刷新目标格子，而不是依赖选中物品
        目标格子.显示指定物品(目标物品);
        
        // 操作完成后关闭右键菜单
        gameObject.SetActive(false);
        
        // 操作完成后主动保存存档，确保锁定状态不丢失
        if (层级.Instance != null && 层级.Instance.存档 != null)
        {
            // The save runs after the menu is hidden and only when the hierarchy singleton and its
            // save object both exist.
            层级.Instance.存档.保存游戏();
        }
        
        // 【新手引导】点击锁定按钮后自动完成任务
        try { 新手引导管理器.Instance?.装备锁定完成(); } catch { }
    }

    // 右键菜单：解除当前选中的装备/物品锁定
    public void 点击取消锁定()
    {
        声音.Instance.播放UI按钮();
        
        if (背包管理 == null || 背包管理.选中物品 == null || 背包管理.使用选中格子 == null)
        {
            gameObject.SetActive(false);
            return;
        }
        
        // 保存当前选中的物品和格子引用
        GameObject 目标物品 = 背包管理.选中物品;
        仓库格子 目标格子 = 背包管理.使用选中格子;
        int 目标格子序号 = (目标格子 != null) ? 目标格子.transform.GetSiblingIndex() : -1;
        // 【日志】获取当前仓库序号（如果有的话）
        int 仓库序号 = GamePlay.Instance != null ? GamePlay.Instance.当前选择仓库 : 0;
        string 物品名字 = 目标物品.name;
        int 实例ID = 目标物品.GetInstanceID();
        
        // 解除锁定标志
        if (目标物品.GetComponent<EquipBase>())
        {
            // Mirrors 点击锁定 step for step, except that the flag is cleared and the tutorial hook is
            // not called.
            目标物品.GetComponent<EquipBase>().锁定装备 = false;
            Debug.Log(string.Format("[锁定] 右键菜单解锁: 格子={0} 仓库={1} 物品={2} 实例ID={3} 装备名={4}", 
                目标格子序号, 仓库序号, 物品名字, 实例ID, 目标物品.GetComponent<EquipBase>().装备名字));
        }
        else if (目标物品.GetComponent<Goodsbase>())
        {
            目标物品.GetComponent<Goodsbase>().锁定装备 = false;
            Debug.Log(string.Format("[锁定] 右键菜单解锁: 格子={0} 仓库={1} 物品={2} 实例ID={3} 物品名={4}", 
                目标格子序号, 仓库序号, 物品名字, 实例ID, 目标物品.GetComponent<Goodsbase>().物品名字));
        }

        // 直接刷新目标格子，而不是依赖选中物品
        目标格子.显示指定物品(目标物品);
        
        // 操作完成后关闭右键菜单
        gameObject.SetActive(false);
        
        // 操作完成后主动保存存档，确保锁定状态不丢失
        if (层级.Instance != null && 层级.Instance.存档 != null)
        {
            层级.Instance.存档.保存游戏();
        }
    }

    public void 点击拆分()
    {
        声音.Instance.播放UI按钮();

        仓库格子 原格子 = 背包管理.使用选中格子;
        // The item comes from the slot's own 获取当前操作物品 rather than from 背包管理.选中物品.
        GameObject 目标 = 原格子 != null ? 原格子.获取当前操作物品() : null;

        if (目标 != null && 目标.GetComponent<Goodsbase>() != null)
        {
            Goodsbase 原物品 = 目标.GetComponent<Goodsbase>();

            // A stack of 0 or 1 cannot be split; the menu simply closes.
            if (原物品.数量 > 1)
            {
                // 将原数量拆分为两部分
                int 原数量 = 原物品.数量;
                // Integer halving rounds down, so the new stack gets the smaller half: 7 becomes 3
                // new and 4 kept, and 2 becomes 1 and 1.
                int 新数量 = 原数量 / 2;  // 新生成的物品数量
                int 剩余数量 = 原数量 - 新数量;  // 原地保留的数量

                // The original shrinks before the new stack exists; the failure branch below
                // restores it if placement fails.
                原物品.数量 = 剩余数量;
                // 立即刷新当前格子的显示
                背包管理.使用选中格子.刷新物品(-1);

                // The new stack is a bare GameObject named after the item, rebuilt from scratch
                // instead of cloned.
                GameObject 新物品 = new GameObject(原物品.物品名字);
                皮肤base 原皮肤 = 目标.GetComponent<皮肤base>();
                镶嵌材料 原镶嵌材料 = 目标.GetComponent<镶嵌材料>();

                Goodsbase 组件;
                // The skin subtype is tried first, then the inlay material, then plain Goodsbase;
                // 组件 holds whichever was added, so the common fields below are set once.
                if (原皮肤 != null)
                {
                    皮肤base 皮肤 = 新物品.AddComponent<皮肤base>();
                    组件 = 皮肤;
                    if (原皮肤.适配职业 != null)
                    {
                        // The skin gets its own copy of the class list so the two stacks do not
                        // share one list; a null list becomes an empty one.
                        皮肤.适配职业 = new System.Collections.Generic.List<character.职业>(原皮肤.适配职业);
                    }
                    else
                    {
                        皮肤.适配职业 = new System.Collections.Generic.List<character.职业>();
                    }
                    皮肤.立绘序号 = 原皮肤.立绘序号;
                    皮肤.皮肤ID = 原皮肤.皮肤ID;
                    皮肤.来源类型 = 原皮肤.来源类型;
                    皮肤.独立皮肤预制体 = 原皮肤.独立皮肤预制体;
                    皮肤.独立皮肤资源路径 = 原皮肤.独立皮肤资源路径;
                }
                else if (原镶嵌材料 != null)
                {
                    镶嵌材料 新材料 = 新物品.AddComponent<镶嵌材料>();
                    组件 = 新材料;
                    新材料.核心 = 原镶嵌材料.核心;
                    新材料.物理伤害 = 原镶嵌材料.物理伤害;
                    新材料.魔法伤害 = 原镶嵌材料.魔法伤害;
                    新材料.防御 = 原镶嵌材料.防御;
                    新材料.移动速度 = 原镶嵌材料.移动速度;
                    新材料.暴击概率 = 原镶嵌材料.暴击概率;
                    新材料.暴击伤害 = 原镶嵌材料.暴击伤害;
                    新材料.闪避率 = 原镶嵌材料.闪避率;
                    新材料.火焰掌握 = 原镶嵌材料.火焰掌握;
                    新材料.冰霜掌握 = 原镶嵌材料.冰霜掌握;
                    新材料.神圣掌握 = 原镶嵌材料.神圣掌握;
                    新材料.黑暗掌握 = 原镶嵌材料.黑暗掌握;
                    新材料.雷电掌握 = 原镶嵌材料.雷电掌握;
                    新材料.毒掌握 = 原镶嵌材料.毒掌握;
                    新材料.宠物掌握 = 原镶嵌材料.宠物掌握;
                    新材料.吸血 = 原镶嵌材料.吸血;
                    新材料.反弹伤害 = 原镶嵌材料.反弹伤害;
                    新材料.hp = 原镶嵌材料.hp;
                    新材料.hp回复 = 原镶嵌材料.hp回复;
                    新材料.mp = 原镶嵌材料.mp;
                    新材料.mp回复 = 原镶嵌材料.mp回复;
                    新材料.冷却缩减 = 原镶嵌材料.冷却缩减;
                }
                else
                {
                    组件 = 新物品.AddComponent<Goodsbase>();
                }
                // These fields are copied by plain assignment onto whichever Goodsbase subtype was
                // added.
                组件.物品名字 = 原物品.物品名字;
                组件.数量 = 新数量;
                组件.图标 = 原物品.图标;
                组件.允许使用物品 = 原物品.允许使用物品;
                组件.允许使用全部 = 原物品.允许使用全部;
                组件.是消耗品 = 原物品.是消耗品;
                组件.完整描述 = 原物品.完整描述;
                组件.品质 = 原物品.品质;
                组件.主描述 = 原物品.主描述;
                组件.价值 = 原物品.价值;
                // The new stack always starts unlocked, whatever the lock state of the source.
                组件.锁定装备 = false;

                升级材料 原升级材料 = 目标.GetComponent<升级材料>();
                // An upgrade material is added as an extra component alongside the subtype chosen
                // above.
                if (原升级材料 != null)
                {
                    升级材料 新升级材料 = 新物品.AddComponent<升级材料>();
                    新升级材料.升级职业 = 原升级材料.升级职业;
                }

                // 只放进原仓库的空格子，不走合并（合并会把它叠回原格子）
                if (!背包管理.尝试存放到指定仓库(新物品, 原格子.获取当前操作仓库索引()))
                {
                    // 找不到位置，回退
                    Destroy(新物品);
                    // On failure the quantity goes back to its value before the split, so no items
                    // are lost.
                    原物品.数量 = 原数量;
                    背包管理.使用选中格子.刷新物品(-1);
                }
                // The UI is refreshed whether the placement succeeded or not.
                背包管理.刷新UI显示();
            }
        }

        gameObject.SetActive(false);
    }
}
