using UnityEngine;
using TMPro;
using I2.Loc;

public class 遗忘卷轴UI : MonoBehaviour
{ 

    /// <summary>
    /// Must be set before this object is active, because Update dereferences it every frame.
    /// </summary>
    public 遗忘卷轴 yw;

    private void Update()
    {
        string skillTypeName = "";
        int 技能等级 = 0;
        // Reset first, so a missing character or an empty skill slot yields a refund of 0.
        yw.遗忘卷轴返还数量 = 0;  // 使用遗忘卷轴返还金币
        // 序号 0 to 3 select one of four skill slots; any other value leaves the name empty and the
        // refund 0.
        switch (yw.遗忘序号)
        {
            case 0: skillTypeName = "<color=#F6C24E>" + LocalizationManager.GetTranslation("技能_普攻") + "</color>"; break;
            case 1: skillTypeName = "<color=#F6C24E>" + LocalizationManager.GetTranslation("技能_战技") + "</color>"; break;
            case 2: skillTypeName = "<color=#F6C24E>" + LocalizationManager.GetTranslation("技能_终结技") + "</color>"; break;
            case 3: skillTypeName = "<color=#F6C24E>" + LocalizationManager.GetTranslation("技能_被动") + "</color>"; break;
        }

        if (层级.Instance.单独角色属性框.对应角色)
        {
            character 角色 = 层级.Instance.单独角色属性框.对应角色;
            技能成长 exp = null;
            switch (yw.遗忘序号)
            {
                case 0:
                    if (角色.普攻 != null)
                    {
                        技能等级 = 角色.普攻.等级;
                        exp = 角色.普攻.GetComponent<技能成长>();
                    }
                    break;
                case 1:
                    if (角色.战技 != null)
                    {
                        技能等级 = 角色.战技.等级;
                        exp = 角色.战技.GetComponent<技能成长>();
                    }
                    break; 
                case 2:
                    if (角色.终结技 != null)
                    {
                        技能等级 = 角色.终结技.等级;
                        exp = 角色.终结技.GetComponent<技能成长>();
                    }
                    break;
                case 3:
                    if (角色.被动技能 != null)
                    {
                        技能等级 = 角色.被动技能.等级;
                        exp = 角色.被动技能.GetComponent<技能成长>();
                    }
                    break;
            }
            int totalCost = 0;
            if (exp != null)
            {
                // Sums the cost of each upgrade already made: a skill at level 4 paid for levels
                // 1, 2 and 3.
                for (int level = 1; level < 技能等级; level++)
                {
                    int cost = 0;
                    switch (yw.遗忘序号)
                    {
                        case 0:
                            // Each slot passes its own base cost and growth rate to
                            // CalculateUpgradeCost.
                            cost = exp.CalculateUpgradeCost(50, level, 1.5);
                            break;
                        case 1:
                            cost = exp.CalculateUpgradeCost(100, level, 1.7);
                            break;
                        case 2:
                            cost = exp.CalculateUpgradeCost(50, level, 2.0);
                            break;
                        case 3:
                            cost = exp.CalculateUpgradeCost(100, level, 1.5);
                            break;
                    }
                    totalCost += cost;
                }
            }
            // Half the total is refunded, rounded, and a skill above level 1 refunds at least 1.
            // Example: costs 50 and 100 total 150, giving a refund of 75.
            yw.遗忘卷轴返还数量 = Mathf.RoundToInt(totalCost * 0.5f);
            if (技能等级 > 1 && yw.遗忘卷轴返还数量 < 1)
            {
                yw.遗忘卷轴返还数量 = 1;
            }
        }

        // Child 0 holds the description, with the coloured slot name substituted into the
        // localized format.
        transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = string.Format(LocalizationManager.GetTranslation("物品_遗忘卷轴描述"), skillTypeName);

        string return_type = "";
        // Child 1's two children are alternative refund icons; exactly one is shown, according to
        // 遗忘卷轴返还金币.
        if (yw.遗忘卷轴返还金币)
        {
            transform.GetChild(1).GetChild(0).gameObject.SetActive(true);
            transform.GetChild(1).GetChild(1).gameObject.SetActive(false);
        }
        else
        {
            transform.GetChild(1).GetChild(0).gameObject.SetActive(false);
            transform.GetChild(1).GetChild(1).gameObject.SetActive(true);
        }
        // return_type stays empty, so the format's second argument is always an empty string.
        transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = string.Format(LocalizationManager.GetTranslation("技能_返还"), yw.遗忘卷轴返还数量, return_type);
    }
}
