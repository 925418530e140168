/*
 * Shows a shared attribute tooltip with a localized title and description for each character
 * attribute. Each public attribute handler activates the panel, writes a title term into its child
 * 0 and a description term into its child 1, and 离开 hides it again. The panel is looked up in
 * Start, so every handler relies on Start having run first and on the panel keeping
 * TextMeshProUGUI components on those two children. 获取当前角色 resolves the character of the enclosing
 * 大角色属性框, if there is one.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using I2.Loc;
public class 属性容器 : MonoBehaviour
{
    /// <summary>
    /// Shared tooltip panel; whatever is assigned in the Inspector is replaced in Start.
    /// </summary>
    public GameObject 提示框;
    void Start()
    {
        // GameObject.Find only returns active objects, so 通用UI must be active when Start runs.
        // Transform.Find also finds inactive children, so the tooltip itself may start hidden. If
        // either lookup fails, this line throws and 提示框 stays null.
        提示框 = GameObject.Find("通用UI").transform.Find("属性容器提示框").gameObject;
    }
    public void 离开()
    {
        // This only checks the panel's own active flag, so calling it when the panel is already
        // hidden does nothing.
        if(提示框.activeSelf)
            提示框.SetActive(false);
    }

    public string 本地化(string 文本)
    {
        // Every tooltip string goes through this single I2 Localization call with the same fixed
        // options. What comes back for a missing term depends on the library.
        return LocalizationManager.GetTranslation(文本,true,0,true,false,null,null,true);
    }

    private character 获取当前角色()
    {
        // GetComponentInParent checks this object first and then its ancestors. When no page is
        // found, or the page has no character, the method returns null.
        大角色属性框 页面 = GetComponentInParent<大角色属性框>();
        return 页面 != null && 页面.对应角色 != null ? 页面.对应角色 : null;
    }
    public void 物理伤害()
    {
        // Activating the panel first and then filling child 0 with the title and child 1 with the
        // description is the same pattern in every handler. The panel's child order must therefore
        // stay fixed.
        提示框.SetActive(true);
        提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 本地化("角色面板_物理攻击");
        提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 本地化("属性介绍_物理");
    }
    public void 魔法伤害()
    {
        提示框.SetActive(true);
        提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 本地化("角色面板_魔法攻击");
        提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 本地化("属性介绍_魔法");
    }

 
    public void 防御()
    {
        提示框.SetActive(true);
        提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 本地化("角色面板_防御");
        提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 本地化("属性介绍_防御");
    }

    public void 暴击率()
    {
        提示框.SetActive(true);
        提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 本地化("角色面板_暴击率");
        // For its description, the crit-rate tooltip uses a skill term instead of a 属性介绍_ term.
        // 闪避率 and 冷却缩减 likewise use overflow-explanation terms.
        提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 本地化("技能_高等级_溢出双倍转爆伤");
    }
    public void 暴击伤害()
    {
        提示框.SetActive(true);
        提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 本地化("角色面板_暴击伤害");
        提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 本地化("属性介绍_暴击伤害");
    }
    public void 闪避率()
    {
        提示框.SetActive(true);
        提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 本地化("角色面板_闪避率");
        提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 本地化("闪避溢出说明");
    }
    public void 移动速度()
    {
        提示框.SetActive(true);
        提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 本地化("角色面板_移动速度");
        提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 本地化("属性介绍_移动速度");
    } 
    public void 成长()
    {
        提示框.SetActive(true);
        // For its title, the 成长 tooltip uses the inventory quality term 背包_品质 rather than a 角色面板_
        // term.
        提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 本地化("背包_品质");
        提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 本地化("属性介绍_成长");
    }

    public void 火焰掌握()
    {
        提示框.SetActive(true);
        提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 本地化("角色面板_火焰掌握");
        提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 本地化("属性介绍_火焰");
    }
    public void 雷电掌握()
    {
        提示框.SetActive(true);
        提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 本地化("角色面板_雷电掌握");
        提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 本地化("属性介绍_雷电");
    }
    public void 冰冻掌握()
    {
        提示框.SetActive(true);
        // Here the term names differ from the method name: the lookup uses 角色面板_冰霜掌握 and 属性介绍_冰霜.
        提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 本地化("角色面板_冰霜掌握");
        提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 本地化("属性介绍_冰霜");
    }
    public void 毒掌握()
    {
        提示框.SetActive(true);
        提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 本地化("角色面板_毒掌握");
        提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 本地化("属性介绍_中毒");
    }
    public void 黑暗掌握()
    {
        提示框.SetActive(true);
        提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 本地化("角色面板_黑暗掌握");
        提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 本地化("属性介绍_黑暗");
    }
    public void 圣光掌握()
    {
        提示框.SetActive(true);
        // This also differs from the method name: the terms used are 角色面板_神圣掌握 and 属性介绍_光明.
        提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 本地化("角色面板_神圣掌握");
        提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 本地化("属性介绍_光明");
    }
    public void 宠物掌握()
    {
        提示框.SetActive(true);
        提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 本地化("角色面板_宠物掌握");
        提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 本地化("属性介绍_宠物");
    }

    public void 反弹伤害()
    {
        提示框.SetActive(true);
        提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 本地化("角色面板_反弹伤害");
        提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 本地化("属性介绍_反弹");
    }
    public void 吸血()
    {
        提示框.SetActive(true);
        提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 本地化("角色面板_吸血");
        提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 本地化("属性介绍_吸血");
    }
    public void 生命回复()
    {

        提示框.SetActive(true);
        // Both regeneration tooltips take their titles from 通用描述_ terms rather than 角色面板_ terms.
        提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 本地化("通用描述_生命回复");
        提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 本地化("属性介绍_生命回复");
    }
    public void 魔法回复()
    {
        提示框.SetActive(true);
        提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 本地化("通用描述_魔法回复");
        提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 本地化("属性介绍_魔法回复");
    }
    public void 冷却缩减()
    {
        提示框.SetActive(true);
        提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 本地化("角色面板_冷却缩减");
        提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 本地化("冷却溢出说明");
    }
}
