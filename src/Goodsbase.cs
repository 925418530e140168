/*
 * Adds an icon and usage flags to item data. On Start, an item that also carries 升级材料 gets a
 * generated full description.
 */
using UnityEngine;

public class Goodsbase : GoodData
{
    public Sprite 图标;
    public bool 允许使用物品;
    public bool 允许使用全部;
    public bool 是消耗品;
    public bool 锁定装备;
    protected virtual void Start()
    {
        if (GetComponent<升级材料>())
        {
            // Fills the translated template with the translated job name, looked up as "职业_" plus
            // 升级职业.
            string C = string.Format(I2.Loc.LocalizationManager.GetTranslation("转职道具_生成描述"), I2.Loc.LocalizationManager.GetTranslation("职业_" + GetComponent<升级材料>().升级职业));
            完整描述 =  C;
        }
    }

    public virtual void 使用物品()
    {

    }
    public virtual void 使用全部()
    {

    }
}
