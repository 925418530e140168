/*
 * Shows one EquipBase in the sacrifice panel, either as the target equipment or as a sacrifice.
 * Missing child references are looked up by name on Awake, on OnEnable and on every 刷新. The slot
 * then shows an icon, a quality colour, a level text and a lock, or shows the 空白 placeholder when
 * it is empty. Pointer handlers track the static 当前鼠标格子 and the equipment tooltip, and they pass
 * right clicks and drag ends to 面板. Dragging reuses the inventory drag state in
 * GamePlay.Instance.库存管理.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class 献祭装备格子 : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Shared by all slots; exit clears it only while it still points at the slot being left.
    /// </summary>
    public static 献祭装备格子 当前鼠标格子;

    public enum 格子用途
    {
        目标装备,
        祭品
    }

    public 献祭装备面板UI 面板;
    public Image icon;
    public Image 背景;
    public GameObject 空白;
    public TextMeshProUGUI 等级文本;
    public GameObject 锁;
    public 格子用途 用途 = 格子用途.祭品;
    public EquipBase 装备;

    private void Awake()
    {
        自动绑定引用();
    }

    private void OnEnable()
    {
        自动绑定引用();
        刷新();
    }

    private void 自动绑定引用()
    {
        if (面板 == null)
        {
            面板 = GetComponentInParent<献祭装备面板UI>(true);
        }

        if (icon == null)
        {
            Transform iconTran = transform.Find("icon");
            if (iconTran != null)
            {
                icon = iconTran.GetComponent<Image>();
            }
        }

        if (背景 == null)
        {
            Transform bgTran = transform.Find("背景");
            if (bgTran == null)
            {
                // If no child named 背景 exists, a child named 等级颜色 is used instead.
                bgTran = transform.Find("等级颜色");
            }
            if (bgTran != null)
            {
                背景 = bgTran.GetComponent<Image>();
            }
        }

        if (等级文本 == null)
        {
            Transform levelTran = transform.Find("等级文本");
            if (levelTran != null)
            {
                等级文本 = levelTran.GetComponent<TextMeshProUGUI>();
            }
        }

        if (空白 == null)
        {
            Transform emptyTran = transform.Find("空白");
            if (emptyTran != null)
            {
                空白 = emptyTran.gameObject;
            }
        }

        if (锁 == null)
        {
            Transform lockTran = transform.Find("锁");
            if (lockTran != null)
            {
                锁 = lockTran.gameObject;
            }
        }
    }

    public void 设置装备(EquipBase 新装备)
    {
        装备 = 新装备;
        刷新();
    }

    public void 清空()
    {
        装备 = null;
        刷新();
    }

    public void 刷新()
    {
        // Binding again here covers 设置装备 or 清空 being called before Awake or OnEnable have run.
        自动绑定引用();

        // False for both a null equipment and one whose GameObject has been destroyed.
        bool hasEquip = 装备 != null && 装备.gameObject != null;

        if (icon != null)
        {
            icon.gameObject.SetActive(hasEquip);
            if (hasEquip)
            {
                icon.sprite = 装备.图标;
            }
        }

        if (背景 != null)
        {
            背景.gameObject.SetActive(hasEquip);
            if (hasEquip)
            {
                背景.color = 锻造提示工具.获取品质背景颜色(装备.品质);
            }
        }

        if (空白 != null)
        {
            空白.SetActive(!hasEquip);
        }

        if (等级文本 != null)
        {
            等级文本.gameObject.SetActive(hasEquip);
            // For example, level 5 shows "Lv.5"; an empty slot shows no text.
            等级文本.text = hasEquip ? ("Lv." + 装备.等级) : string.Empty;
        }

        if (锁 != null)
        {
            锁.SetActive(hasEquip&& 装备.锁定装备);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        当前鼠标格子 = this;
        if (GamePlay.Instance != null && GamePlay.Instance.库存管理 != null)
        {
            // Clears the inventory's hovered cell while the pointer is over this slot.
            GamePlay.Instance.库存管理.鼠标当前格子 = null;
        }
        显示装备提示();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (当前鼠标格子 == this)
        {
            当前鼠标格子 = null;
        }
        隐藏提示();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            面板?.右键点击献祭格子(this);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Empty slots and target-equipment slots never start a drag, and neither does any slot
        // while a sacrifice is running.
        if (装备 == null || 用途 == 格子用途.目标装备 || GamePlay.Instance == null || GamePlay.Instance.库存管理 == null)
        {
            return;
        }

        if (面板 != null && 面板.是否献祭进行中())
        {
            return;
        }

        GamePlay.Instance.库存管理.正在拖拽 = true;
        GamePlay.Instance.库存管理.拖拽物品 = 装备.gameObject;
        // 拖拽格子 stays null because the drag starts from this slot rather than from an inventory
        // cell.
        GamePlay.Instance.库存管理.拖拽格子 = null;
        GamePlay.Instance.库存管理.拖拽替身.gameObject.SetActive(true);
        GamePlay.Instance.库存管理.拖拽替身.sprite = 装备.图标;
        隐藏提示();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (GamePlay.Instance == null || GamePlay.Instance.库存管理 == null || GamePlay.Instance.库存管理.拖拽替身 == null)
        {
            return;
        }

        Vector3 worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        GamePlay.Instance.库存管理.拖拽替身.GetComponent<RectTransform>().position = new Vector3(worldPoint.x, worldPoint.y, 0);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        try
        {
            // The finally block resets the shared drag state even if the panel's handler throws.
            面板?.结束从献祭格子拖拽(this);
        }
        finally
        {
            if (GamePlay.Instance != null && GamePlay.Instance.库存管理 != null)
            {
                GamePlay.Instance.库存管理.拖拽替身.gameObject.SetActive(false);
                GamePlay.Instance.库存管理.正在拖拽 = false;
                GamePlay.Instance.库存管理.拖拽物品 = null;
                GamePlay.Instance.库存管理.拖拽格子 = null;
            }
        }
    }

    private void 显示装备提示()
    {
        // Shows nothing when the slot is empty or the tooltip object is missing.
        if (装备 == null || 层级.Instance == null || 层级.Instance.装备提示框 == null)
        {
            return;
        }

        if (层级.Instance.物品提示 != null)
        {
            层级.Instance.物品提示.gameObject.SetActive(false);
        }

        var tips = 层级.Instance.装备提示框.GetComponent<装备提示框>();
        // The equipment is assigned before the tooltip is activated and refreshed.
        tips.对应装备 = 装备;
        层级.Instance.装备提示框.SetActive(true); 
        tips.刷新(false, false,false);
    }

    /// <summary>
    /// Hides both the equipment tooltip and the item tooltip.
    /// </summary>
    private void 隐藏提示()
    {
        if (层级.Instance == null)
        {
            return;
        }

        if (层级.Instance.装备提示框 != null)
        {
            层级.Instance.装备提示框.SetActive(false);
        }

        if (层级.Instance.物品提示 != null)
        {
            层级.Instance.物品提示.gameObject.SetActive(false);
        }
    }
}
