/*
 * Consumable that, on use, opens the confirm dialog and registers itself as the scroll being
 * confirmed.
 */
using UnityEngine;

public class 遗忘卷轴 : Goodsbase
{
    public int 遗忘序号;
    public bool 遗忘卷轴返还金币 = true;  // 使用遗忘卷轴返还金币


    public int 遗忘卷轴返还数量;  // 使用遗忘卷轴返还金币
    public override void 使用物品()
    {
        GamePlay.Instance.确认使用遗忘卷轴.SetActive(true);
        GamePlay.Instance.确认使用遗忘卷轴.GetComponent<遗忘卷轴UI>().yw = this;
        GamePlay.Instance.当前选择的遗忘卷轴 = this;
    }
}
