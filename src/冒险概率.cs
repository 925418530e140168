/*
 * Each time the object is enabled, its TextMeshProUGUI shows the translation of the key "品质_"
 * followed by 品质.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class 冒险概率 : MonoBehaviour
{
    /// <summary>
    /// 品质标识符，用于拼接本地化键
    /// </summary>
    public string 品质;

    private void OnEnable()
    {
        gameObject.GetComponent<TextMeshProUGUI>().text = LocalizationManager.GetTranslation($"品质_{品质}");
    }
}
