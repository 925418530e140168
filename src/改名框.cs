/*
 * Rename dialog. On confirm it looks for a rename card in the resource store, or in the inventory
 * by item name only when that store is absent. It then spends one card from the same source and
 * writes the input text as the character's name. Finally it saves and refreshes the character
 * views. Without a card, or on cancel, it just closes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class 改名框 : MonoBehaviour
{
    public TMP_InputField 输入框;
    public 大角色属性框 角色框;
    
    public void 确定()
    {
        声音.Instance.播放UI按钮();

        // 检查是否有改名卡
        bool 有改名卡 = false;
        if (GamePlay.Instance != null && GamePlay.Instance.资源 != null)
        {
            有改名卡 = GamePlay.Instance.资源.判断是否有足够(1, 资源UI.资源类型.改名卡);
        }
        else if (GamePlay.Instance != null && GamePlay.Instance.库存管理 != null)
        {
            有改名卡 = GamePlay.Instance.库存管理.获取物品数量("道具_改名卡", null, null) > 0;
        }

        if (有改名卡 == false)
        {
            Debug.Log("没有改名卡，无法改名");
            this.gameObject.SetActive(false);
            return;
        }

        // 扣除改名卡
        if (GamePlay.Instance != null && GamePlay.Instance.资源 != null)
        {
            GamePlay.Instance.资源.扣减资源(1, 资源UI.资源类型.改名卡);
            GamePlay.Instance.资源.刷新资源();
        }
        else
        {
            扣除物品("道具_改名卡", 1);
        }
        
        // The name is written without any check, so empty text is accepted; the card has already
        // been spent at this point.
        角色框.对应角色.Cname = 输入框.text;

        层级.Instance.存档.保存游戏();
        角色框.刷新();
        层级.Instance.角色框父级.刷新容器();

        this.gameObject.SetActive(false);
    }
    
    // 扣除背包中的物品
    private void 扣除物品(string 物品名称, int 扣除数量)
    {
        if (GamePlay.Instance.库存管理 == null)
        {
            Debug.LogWarning("[改名框] 库存管理为空，无法扣除物品");
            return;
        }

        // A failed deduction is only logged; the caller ignores it and the rename still goes
        // ahead.
        bool 扣除成功 = GamePlay.Instance.库存管理.消耗物品(物品名称, 扣除数量);
        if (!扣除成功)
        {
            Debug.LogWarning($"[改名框] 扣除物品失败：{物品名称} x{扣除数量}");
        }
    }
    
    public void 取消()
    {
        声音.Instance.播放UI按钮();
        this.gameObject.SetActive(false);

    }
}
