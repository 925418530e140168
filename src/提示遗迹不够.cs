/*
 * Shows a localized message on this object's TextMeshProUGUI by inserting the translation of key
 * into the format string stored under 通用_数量不够; Start caches the component and fills it.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class 提示遗迹不够 : MonoBehaviour
{
    public string key;  // 要获取的key
    private TextMeshProUGUI textComponent;



    void Start()
    {
        // 获取Text组件
        textComponent = GetComponent<TextMeshProUGUI>();

        // 初始化Text
        UpdateText();  // 在这里调用，确保Text组件已经准备好
    }

    // 更新Text内容
    public void UpdateText()
    {
        // Calls made before Start find no component and do nothing.
        if (textComponent == null)
            return;

        // 获取key对应的值
        string value = LocalizationManager.GetTranslation(key);

        // 更新Text组件的文本
        textComponent.text = string.Format(LocalizationManager.GetTranslation("通用_数量不够"), value);
    }
}
