/*
 * Fills and shows a shared skill tooltip while the pointer is over a skill icon. 开始显示 places the
 * panel beside the mouse and plays a short scale pulse. It then fills fixed child indices from
 * either a SkillBase or a 被动技能 found on 对应技能, and rebuilds the profession icons through 显示职业.
 * Finally it stretches the description's line spacing, and 鼠标离开 hides the panel. The tooltip is
 * found in Start under 通用UI, and every write assumes its child layout.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro; // 确保已导入 TextMeshPro 命名空间
using System.Collections.Generic;

public class 技能图标UI : MonoBehaviour
{
    // 对应技能
    public GameObject 对应技能;

    // 对应提示框
    public GameObject 提示框;

    // 在Inspector面板上将文本组件拖拽至此
    public TMP_Text textComponent; // 或者 TextMeshProUGUI
    /// <summary>
    /// This prefab is instantiated once per profession; its child 0 holds the Image and its child 2
    /// holds the name text.
    /// </summary>
    public GameObject 职业图标;

    // 动态调整间距的函数
    void UpdateSpacing()
    {

            // The mesh is rebuilt before textInfo is read, so that lineCount reflects the text
            // that was just assigned.
            textComponent.ForceMeshUpdate(); // 强制更新网格信息

            int lineCount = textComponent.textInfo.lineCount; // 获取当前行数

            // The spacing is 200 divided by the line count. For example, 4 lines give a spacing of
            // 50 and 1 line gives 200.
            float totalWidth = 200;

            // 计算每行间距
            float spacing = totalWidth / lineCount;

            textComponent.lineSpacing = spacing; // 设置新的行间距

            // A second rebuild applies the new line spacing to the mesh.
            textComponent.ForceMeshUpdate(); // 应用更改，再次强制更新
        
    }
    private void Start()
    {
        提示框 = GameObject.Find("通用UI").transform.Find("技能提示").gameObject;
      
    }
    public void 鼠标进入()
    {
        开始显示();
    }
    public void 开始显示()
    {
        Vector2 鼠标屏幕坐标 = Input.mousePosition;
        RectTransform 框架矩形 = 提示框.GetComponent<RectTransform>();
        float 偏移x = 0f;
        if (框架矩形 != null)
        {
            // Despite its name, this flag is true when the mouse is in the right half of the
            // screen. In that case the panel shifts left by 40% of its width, otherwise it shifts
            // right. For example, a 500-wide panel is offset by ±200 horizontally and always by
            // 250 downward.
            bool 鼠标在左侧 = 鼠标屏幕坐标.x > Screen.width * 0.5f;
            float 方向 = 鼠标在左侧 ? -1f : 1f;
            偏移x = 框架矩形.rect.width * 0.4f * 方向;
        }
        提示框.transform.position = 鼠标屏幕坐标 + new Vector2(偏移x, -250f);
        提示框.SetActive(true);
        // The scale resets to 1.2, then the sequence tweens to 1.3 over 0.2 s and back to 1.2 over
        // 0.2 s. Each hover creates a new sequence.
        提示框.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
        Sequence scaleSequence = DOTween.Sequence();
        scaleSequence.Append(提示框.transform.DOScale(1.3f, 0.2f)); // 缩放到1.3倍
        scaleSequence.Append(提示框.transform.DOScale(1.2f, 0.2f)); // 回到原始大小

        if (对应技能.GetComponent<SkillBase>())
        {
            SkillBase 技能组 = 对应技能.GetComponent<SkillBase>();
            // CDkey is saved before 生成描述 and restored after it, so any change the description
            // generation makes to the cooldown value is undone.
            float 临时冷却 = 技能组.CDkey;
            技能组.生成描述();
            技能组.CDkey = 临时冷却;
            提示框.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = "Lv." + 技能组.等级.ToString();
            // Active skills show child 3 and hide child 4, while passives hide both.
            提示框.transform.GetChild(3).gameObject.SetActive(true);
            提示框.transform.GetChild(4).gameObject.SetActive(false);
            提示框.transform.GetChild(1).GetChild(0).GetComponent<Image>().sprite = 技能组.icon;
            // Name, type and kind are all localized as 技能_ followed by the field value or enum
            // name, and child 10 is always cleared.
            提示框.transform.GetChild(7).GetComponent<TextMeshProUGUI>().text = I2.Loc.LocalizationManager.GetTranslation("技能_"+技能组.技能名,true,0,true,false,null,null,true);
            提示框.transform.GetChild(8).GetComponent<TextMeshProUGUI>().text =  I2.Loc.LocalizationManager.GetTranslation("技能_" + 技能组.类型.ToString(), true, 0, true, false, null, null, true);
            提示框.transform.GetChild(9).GetComponent<TextMeshProUGUI>().text =  I2.Loc.LocalizationManager.GetTranslation("技能_" + 技能组.技能种类.ToString(), true, 0, true, false, null, null, true);
            提示框.transform.GetChild(10).GetComponent<TextMeshProUGUI>().text = "";
            提示框.transform.GetChild(11).GetComponent<TextMeshProUGUI>().text = 技能组.完整描述;

            
        }
        else if (对应技能.GetComponent<被动技能>())
        {
            被动技能 被动组 = 对应技能.GetComponent<被动技能>();

            被动组.生成描述();
            提示框.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = "Lv." + 被动组.等级.ToString();
            提示框.transform.GetChild(3).gameObject.SetActive(false);
            提示框.transform.GetChild(4).gameObject.SetActive(false);
            提示框.transform.GetChild(1).GetChild(0).GetComponent<Image>().sprite = 被动组.icon;
            提示框.transform.GetChild(7).GetComponent<TextMeshProUGUI>().text = I2.Loc.LocalizationManager.GetTranslation("技能_" + 被动组.技能名字,true,0,true,false,null,null,true);
            // Passive skills have no type, so child 8 is emptied and child 9 gets the fixed 技能_被动
            // term.
            提示框.transform.GetChild(8).GetComponent<TextMeshProUGUI>().text = "";
            提示框.transform.GetChild(9).GetComponent<TextMeshProUGUI>().text = I2.Loc.LocalizationManager.GetTranslation("技能_被动",true,0,true,false,null,null,true);
            提示框.transform.GetChild(10).GetComponent<TextMeshProUGUI>().text = "";
            提示框.transform.GetChild(11).GetComponent<TextMeshProUGUI>().text = 被动组.完整描述;
        }
        显示职业();
        // textComponent is reassigned after the texts are filled, so UpdateSpacing measures the
        // description that was just written.
        textComponent = 提示框.transform.GetChild(11).GetComponent<TextMeshProUGUI>();
        UpdateSpacing(); // 初始调整间距
    }

    public void 显示职业()
    {
        // Icons spawned on an earlier hover are removed before rebuilding. Destroy takes effect at
        // the end of the frame, so iterating the children while destroying them is fine.
        Transform 职业容器 = 提示框.transform.GetChild(13).GetChild(2);
        if (职业容器.childCount > 0)
        {
            foreach (Transform child in 职业容器)
            {
                Destroy(child.gameObject);
            }
        }

        // The list starts empty, so an object with neither skill component shows no profession
        // icons.
        List<character.职业> 可用职业 = new List<character.职业>();
        if (对应技能.GetComponent<SkillBase>())
        {
            可用职业 = 对应技能.GetComponent<SkillBase>().可用职业;
        }
        else if (对应技能.GetComponent<被动技能>())
        {
            可用职业 = 对应技能.GetComponent<被动技能>().可用职业;
        }

        foreach (character.职业 bs in 可用职业)
        {
            // Each profession gets its icon from 层级.获取图标 and its localized 职业_ name.
            GameObject 职业框 = Instantiate(职业图标, 职业容器);
            职业框.transform.GetChild(0).GetComponent<Image>().sprite = 层级.Instance.获取图标(bs);
            职业框.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = I2.Loc.LocalizationManager.GetTranslation("职业_" + bs.ToString(), true, 0, true, false, null, null, true);
        }  
    }

    public void 鼠标离开()
    {
        提示框.SetActive(false);
    }
}
