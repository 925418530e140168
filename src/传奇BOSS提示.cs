/*
 * On start, reads the localized text for one key and shows it in this object's TextMeshPro
 * component, with 50 filling its {0} placeholder.
 */
using UnityEngine;
using TMPro;
using I2.Loc;

public class 传奇BOSS提示 : MonoBehaviour
{
    private TextMeshProUGUI textComponent;

    void Start()
    {
        // 获取TextMeshProUGUI组件
        textComponent = GetComponent<TextMeshProUGUI>();
        
        // Without that component on the object, nothing is written and no error is raised.
        if (textComponent != null)
        {
            // 使用I2Localization的GetTranslation方法获取本地化文本
            string localizedText = LocalizationManager.GetTranslation("任务_冒险等级");
            
            // 使用string.Format格式化文本，将占位符{0}替换为50
            textComponent.text = string.Format(localizedText, 50);
        }
    }
}
