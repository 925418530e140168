/*
 * On enable, sets this object's TextMeshPro text to the localized unlock hint, filled with the
 * translated difficulty name and the 等级 string.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

public class 难度提示 : MonoBehaviour
{
    public string 难度名;
    public string 等级;
    private void OnEnable() {
        string translate = LocalizationManager.GetTranslation(难度名);
        GetComponent<TextMeshProUGUI>().text = string.Format(LocalizationManager.GetTranslation("难度_解锁提示"), translate, 等级);
    }
}
