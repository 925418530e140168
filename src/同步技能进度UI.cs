/*
 * Each frame fills 技能进度条 with 对应技能's cooldown progress, 1 − CDkey/CDtime. It rewrites the bar only
 * when the value moves by more than 0.001.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;



public class 同步技能进度UI : MonoBehaviour
{
    public SkillBase 对应技能;  //技能
    public Image 技能进度条;  //进度条

    public Image 图标;
    public TextMeshProUGUI 技能名;

    //上次显示的技能进度
    private float _上次进度 = -1f;

    private void Update()
    {
        if (对应技能 != null)
        {
            // Example: CDkey 3 and CDtime 10 give 0.7. Since _上次进度 starts at -1, the first frame
            // always writes.
            float 进度 = 1f - (对应技能.CDkey / 对应技能.CDtime);

            // 只在进度变化超过0.001时才更新UI
            if (Mathf.Abs(进度 - _上次进度) > 0.001f)
            {
                _上次进度 = 进度;
                技能进度条.fillAmount = 进度;
            }
        }
    }
}
