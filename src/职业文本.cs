/*
 * Fills a shared profession tooltip when the pointer enters and hides it on leave; the tooltip is
 * found by path under 通用UI and its parts by fixed child index, so reordering those children breaks
 * the lookups.
 */
using UnityEngine;
using TMPro;
using I2.Loc;
using UnityEngine.UI;

public class 职业文本 : MonoBehaviour
{
    public character.职业 职业;
    public GameObject 提示框;
    private void Start()
    {
        提示框 = GameObject.Find("通用UI").transform.Find("职业提示框").gameObject;
    }

    public void 鼠标进入()
    {
        提示框 = GameObject.Find("通用UI").transform.Find("职业提示框").gameObject;
        提示框.SetActive(true);
        // The translation key is "职业_" followed by the enum member's name.
        提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = LocalizationManager.GetTranslation("职业_" + 职业.ToString());
        提示框.transform.GetChild(1).GetChild(0).GetComponent<Image>().sprite = 层级.Instance.获取图标(职业);
        提示框.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = 层级.Instance.获取职业描述(职业);
        // Stores its results in 升级职业1 and 升级职业2 on the shared instance, so it must run before the
        // lines below read them.
        层级.Instance.获取两个升级职业(职业);
        提示框.transform.GetChild(7).GetChild(0).GetComponent<TextMeshProUGUI>().text = LocalizationManager.GetTranslation("职业_" + 层级.Instance.升级职业1.ToString());
        提示框.transform.GetChild(8).GetChild(0).GetComponent<TextMeshProUGUI>().text = LocalizationManager.GetTranslation("职业_" + 层级.Instance.升级职业2.ToString());
        提示框.transform.GetChild(4).GetComponent<Image>().sprite = 层级.Instance.获取图标(层级.Instance.升级职业1);
        提示框.transform.GetChild(5).GetComponent<Image>().sprite = 层级.Instance.获取图标(层级.Instance.升级职业2);
    }
    public void 鼠标离开()
    {
        提示框.SetActive(false);
    }
}
