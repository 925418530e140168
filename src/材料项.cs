/*
 * Shows one forging material in a slot on the forging station and keeps the slot's chosen word
 * (词条) settings. 刷新 first checks the material against 锻造台.置入装备. If the material does not fit, it
 * is handed back through 删掉材料 and a localized warning is added to 锻造台.报告. Otherwise the slot shows
 * the material's icon, a quality-coloured background, the close button and, for materials with
 * 是否指定词条, the 指定 label. click_指定 records this slot on 锻造台 before opening the word picker, and
 * mouse enter and leave either mark the slot as a drag target or show and hide tooltips.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class 材料项:MonoBehaviour
{
    public 锻造材料base 材料;
    public Image 背景颜色;
    public Image 图标;
    public GameObject 关闭;
    /// <summary>
    /// Defaults to 1, but every reset path in this class writes 0.
    /// </summary>
    public int 特殊词条序号 = 1;
    public 词条base 特殊词条引用;
    public 选择词条项.基础词条类型 基础词条;
    public int 随机数值最小值;
    public int 随机数值最大值;
    public float 随机最小浮点;
    public float 随机最大浮点;
    public GameObject 指定;
    public bool 是否是指定词条;
    public bool 是否已经指定词条;
    public 锻造台UI 锻造台;
    public 锻造工具包 锻造包;
    public bool 当前进入;
    private string 本地化(string key)
    {
        return I2.Loc.LocalizationManager.GetTranslation(key);
    }
    public void 刷新()
    {
        if (材料 != null && 材料.gameObject!=null)
        {
            // The fit check runs only when a station and a placed equipment exist; without them
            // the material is shown unchecked.
            if (锻造台 != null && 锻造台.置入装备 != null && !材料.是否适配装备(锻造台.置入装备))
            {
                // Kept locally because 删掉材料 sets 材料 to null, and the name is still needed for the
                // warning.
                锻造材料base 不适配材料 = 材料;
                删掉材料();
                if (锻造台.报告 != null)
                {
                    string equipType = 本地化("装备类型_" + 锻造台.置入装备.类型.ToString());
                    string materialName = 本地化(不适配材料.物品名字);
                    锻造台.报告.Add(string.Format(本地化("锻造_警告"),
                        string.Format(本地化("锻造_材料不适配装备"), materialName, equipType)));
                }
                return;
            }
            // A material with no Goodsbase falls through to the empty-slot reset below, just like
            // a null material.
            Goodsbase goods = 材料.GetComponent<Goodsbase>();
            if (goods != null)
            {
                if (图标 != null)
                {
                    图标.sprite = goods.图标;
                    图标.gameObject.SetActive(true);
                }
                if (关闭 != null)
                {
                    关闭.SetActive(true);
                }
                if (背景颜色 != null)
                {
                    背景颜色.gameObject.SetActive(true);
                    背景颜色.color = 锻造提示工具.获取品质背景颜色(goods.品质);
                }
                是否是指定词条 = 材料.是否指定词条;
                if (是否是指定词条 && 指定 != null)
                {
                    // Counts as set only while the referenced word's GameObject still exists;
                    // otherwise the label reads the "锻造_未指定" translation.
                    bool isSet = 是否已经指定词条 = (特殊词条引用 != null && 特殊词条引用.gameObject != null);
                    指定.SetActive(true);
                    // Requires the first child of 指定 to carry a TextMeshProUGUI.
                    指定.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = isSet ? 本地化(特殊词条引用.词条名称) : 本地化("锻造_未指定");
                }
                else
                {
                    if (指定 != null)
                    {
                        指定.SetActive(false);
                    }
                    是否已经指定词条 = false;
                    特殊词条引用 = null;
                    特殊词条序号 = 0;
                    基础词条 = 选择词条项.基础词条类型.物理伤害;
                    随机数值最小值 = 0;
                    随机数值最大值 = 0;
                    随机最小浮点 = 0f;
                    随机最大浮点 = 0f;
                }
                return;
            }
        }
        // Reached for a null or destroyed material or one without Goodsbase: the chosen word, base
        // type and random ranges are cleared and every slot visual is hidden.
        是否已经指定词条 = false;
        特殊词条引用 = null;
        特殊词条序号 = 0;
        基础词条 = 选择词条项.基础词条类型.物理伤害;
        随机数值最小值 = 0;
        随机数值最大值 = 0;
        随机最小浮点 = 0f;
        随机最大浮点 = 0f;
        if (图标 != null)
        {
            图标.gameObject.SetActive(false);
        }
        if (背景颜色 != null)
        {
            背景颜色.gameObject.SetActive(false);
        }
        if (关闭 != null)
        {
            关闭.SetActive(false);
        }
        if (指定 != null)
        {
            指定.SetActive(false);
        }
    }
    /// <summary>
    /// Returns the material object to 锻造包 through 存放锻造材料, then empties the slot. 图标, 背景颜色, 关闭 and
    /// 指定 must be assigned, because they are used here without checks.
    /// </summary>
    public void 删掉材料()
    {
        if (材料 != null)
        {
            锻造包.存放锻造材料(材料.gameObject);
        }
        材料 = null;
        图标.gameObject.SetActive(false);
        背景颜色.gameObject.SetActive(false);
        关闭.SetActive(false);
        指定.SetActive(false);
        是否已经指定词条 = false;
        是否是指定词条 = false;
        特殊词条引用 = null;
    }

    /// <summary>
    /// Drops only the chosen word and keeps the material; a material that allows a word shows its
    /// label again as unassigned.
    /// </summary>
    public void 重置指定词条状态()
    {
        是否已经指定词条 = false;
        特殊词条引用 = null;
        特殊词条序号 = 0;
        基础词条 = 选择词条项.基础词条类型.物理伤害;
        随机数值最小值 = 0;
        随机数值最大值 = 0;
        随机最小浮点 = 0f;
        随机最大浮点 = 0f;
        if (是否是指定词条 && 指定 != null)
        {
            指定.SetActive(true);
            指定.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 本地化("锻造_未指定");
        }
    }
    public void click_删掉()
    {
        声音.Instance.播放UI按钮();
        删掉材料();
    }
    public void click_指定()
    {
        声音.Instance.播放UI按钮();
        if (材料 != null && 材料.是否指定词条)
        {
            // Set before 打开指定词条UI so the station holds this slot as the source while the picker is
            // open.
            锻造台.当前指定来源材料项 = this;
            锻造台.打开指定词条UI(材料);
        }
    }

    public void 鼠标进入()
    {
        当前进入 = true;
        // While the drag image is visible, hovering marks this slot as 锻造包.鼠标落点项 instead of
        // showing a tooltip.
        if (锻造包 != null && 锻造包.拖拽图片 != null && 锻造包.拖拽图片.activeSelf)
        {
            锻造包.鼠标落点项 = this.gameObject;
        }
        else if (锻造包 != null)
        {
            // An empty slot passes null to the tooltip helper.
            锻造提示工具.显示锻造格子提示(材料 != null ? 材料.GetComponent<Goodsbase>() : null);
        }
    }

    public void 鼠标离开()
    {
        当前进入 = false;
        if (锻造包 != null)
        {
            锻造包.鼠标落点项 = null;
        }
        if (锻造包 != null)
        {
            // The item tooltip is hidden only when 锻造包 is assigned.
            层级.Instance.物品提示.gameObject.SetActive(false);
        }
        if (锻造材料提示框.instance != null)
        {
            锻造材料提示框.instance.gameObject.SetActive(false);
        }
    }
}
