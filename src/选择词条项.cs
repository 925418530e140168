/*
 * Handles a click on one option in the affix-picking list. It copies either a special affix, by
 * index into the placed equipment's affix list, or a basic affix type with its random int and
 * float ranges onto the owning 材料项. It then marks that material as chosen, relabels its button and
 * hides the picker.
 */
using TMPro;
using UnityEngine;

public class 选择词条项 : MonoBehaviour
{
    private string 本地化(string key)
    {
        return I2.Loc.LocalizationManager.GetTranslation(key, true, 0, true, false, null, null, true);
    }
    public 选择词条项.基础词条类型 词条类型;
    public int 随机数值最小值;
    public int 随机数值最大值;
    public float 随机最小浮点;
    public float 随机最大浮点;
    public int 特殊词条的序号;
    public 材料项 父材料;
    public bool 是特殊词条;
    public void click_点击()
    {
        声音.Instance.播放UI按钮();
        if (是特殊词条)
        {
            
            // An out-of-range index logs an error and returns before the material is marked as
            // chosen, so the picker stays open.
            if (特殊词条的序号 >= 0 && 特殊词条的序号 < 父材料.锻造台.置入装备.词条列表.Count)
            {
                父材料.特殊词条引用 = 父材料.锻造台.置入装备.词条列表[特殊词条的序号];
                父材料.特殊词条序号 = 特殊词条的序号;
            }
            else
            {
                Debug.LogError($"[选择词条项] 特殊词条序号 {特殊词条的序号} 超出范围，词条列表长度: {父材料.锻造台.置入装备.词条列表.Count}");
                return;
            }
        }
        else
        {
            父材料.基础词条 = this.词条类型;
            父材料.随机数值最小值 = this.随机数值最小值;
            父材料.随机数值最大值 = this.随机数值最大值;
            父材料.随机最小浮点 = this.随机最小浮点;
            父材料.随机最大浮点 = this.随机最大浮点;
        }
        父材料.是否已经指定词条 = true;
        // The label is assumed to be a TextMeshProUGUI on the first child of 指定.
        父材料.指定.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 本地化("锻造_已指定");
        父材料.锻造台.指定词条UI.SetActive(false);
    }

    public enum 基础词条类型
    {
        物理伤害,
        魔法伤害,
        防御,
        移动速度,
        暴击概率,
        暴击伤害,
        闪避率,
        火焰掌握,
        冰霜掌握,
        神圣掌握,
        黑暗掌握,
        雷电掌握,
        毒掌握,
        宠物掌握,
        吸血,
        反弹伤害,
        hp,
        hp回复,
        mp,
        mp回复,
        冷却缩减,
    }
}
