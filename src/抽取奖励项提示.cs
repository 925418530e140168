/*
 * Shows a hover tooltip for one reward entry, using one shared tooltip panel held by the 层级
 * singleton. 初始化 stores the item object, icon, title, description and quality that the hover code
 * reads later. On pointer enter, an item with a 镶嵌材料 or 锻造材料base component is passed to
 * 锻造提示工具.显示材料提示, and any other item fills the shared panel directly. Pointer exit and 关闭提示 hide
 * that panel, and they return quietly if the singleton or the panel is missing.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using I2.Loc;

/// <summary>
/// 抽取奖励项的提示脚本
/// 为奖励物品提供悬停提示功能
/// </summary>
public class 抽取奖励项提示 : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private GameObject 物品对象; // 对应的物品GameObject对象
    [SerializeField] private Sprite 图标; // 奖励物品的图标
    [SerializeField] private string 标题; // 奖励物品的标题
    [SerializeField] private string 描述; // 奖励物品的描述
    /// <summary>
    /// A value of 0 or less counts as unset, and 显示基础提示 then tries the item's Goodsbase quality
    /// instead.
    /// </summary>
    [SerializeField] private int 品质; // 奖励物品的品质（已去掉0起始，1/2/3/4...）

    /// <summary>
    /// 初始化提示信息
    /// </summary>
    /// <param name="物品对象">对应的物品GameObject对象</param>
    /// <param name="图标">物品图标</param>
    /// <param name="标题">物品标题</param>
    /// <param name="描述">物品描述</param>
    public void 初始化(GameObject 物品对象, Sprite 图标, string 标题, string 描述, int 品质)
    {
        this.物品对象 = 物品对象;
        this.图标 = 图标;
        // Null title and description are stored as empty strings.
        this.标题 = 标题 ?? string.Empty;
        this.描述 = 描述 ?? string.Empty;
        this.品质 = 品质;
    }

    public void 关闭提示()
    {
        if (层级.Instance == null || 层级.Instance.物品提示 == null)
        {
            return;
        }
        层级.Instance.物品提示.gameObject.SetActive(false);
    }

    // 鼠标悬停显示提示
    public void OnPointerEnter(PointerEventData eventData)
    {
        Transform 提示 = 层级.Instance != null ? 层级.Instance.物品提示 : null;
        if (提示 == null)
        {
            return;
        }

        // 判断是否为可镶嵌或可锻造的材料对象
        if (物品对象 != null)
        {
            var 镶嵌 = 物品对象.GetComponent<镶嵌材料>();
            var 锻造 = 物品对象.GetComponent<锻造材料base>();
            if (镶嵌 != null || 锻造 != null)
            {
                // 使用镶嵌/锻造材料的详细提示，并返回（不进行外部再次配置）
                锻造提示工具.显示材料提示(提示, 物品对象);
                // Returning here keeps the basic fields from being written over the material
                // tooltip.
                return;
            }
        }

        // 普通奖励显示基础提示
        显示基础提示(提示);
    }

    /// <summary>
    /// Children are read by fixed index: 0 is the icon, 1 the title, 2 the description and 4 the
    /// quality, while 3 is left untouched.
    /// </summary>
    private void 显示基础提示(Transform 提示)
    {
        if (提示 == null) return;

        // 激活提示框
        提示.gameObject.SetActive(true);

        // 设置图标
        var img = 提示.GetChild(0).GetComponent<Image>();
        if (img != null) img.sprite = 图标;

        // 设置标题
        var title = 提示.GetChild(1).GetComponent<TextMeshProUGUI>();
        if (title != null) title.text = 标题;

        // 设置描述
        var desc = 提示.GetChild(2).GetComponent<TextMeshProUGUI>();
        if (desc != null) desc.text = 描述;

        // 设置品质
        var quality = 提示.GetChild(4).GetComponent<TextMeshProUGUI>();
        if (quality != null)
        {
            // 使用当前索引直接作为品质值（已去掉0起始，1/2/3/4...）
            int q = 品质;

            // 若本脚本未写入品质（例如物品由其他系统生成），尝试从物品自身获取
            if (q <= 0 && 物品对象 != null)
            {
                var goods = 物品对象.GetComponent<Goodsbase>();
                if (goods != null)
                {
                    q = goods.品质;
                }
            }

            // For example, quality 3 gives the localized 背包_品质 label followed by ":3", colored by
            // that quality's background color.
            var qualityColor = 锻造提示工具.获取品质背景颜色(q);
            string colorHex = ColorUtility.ToHtmlStringRGB(qualityColor);
            quality.text = "<color=#" + colorHex + ">" + I2.Loc.LocalizationManager.GetTranslation("背包_品质") + ":" + q.ToString() + "</color>";
        }
    }

    // 鼠标离开隐藏提示
    public void OnPointerExit(PointerEventData eventData)
    {
        if (层级.Instance == null || 层级.Instance.物品提示 == null)
        {
            return;
        }
        // The panel is shared, so leaving any entry hides it.
        层级.Instance.物品提示.gameObject.SetActive(false);
    }
}
