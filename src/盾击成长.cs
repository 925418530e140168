/*
 * Builds the shield-bash description from shown damage = the first bullet component's 伤害倍率 + this
 * component's 伤害倍率 × (level − 1). Level counts as at least 1, and the result is rounded and kept
 * non-negative.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

// 盾击成长
// 伤害 = 基础 + 伤害倍率×(等级-1)
public class 盾击成长 : 技能成长
{
    public override void 生成主描述()
    {
        var skillBase = GetComponent<SkillBase>();
        if (skillBase == null) return;

        int 等级 = Mathf.Max(1, skillBase.等级);

        long 基础值 = 0L;
        if (skillBase.子弹 != null)
        {
            子弹Base[] 子弹组件组 = skillBase.子弹.GetComponentsInChildren<子弹Base>(true);
            if (子弹组件组.Length != 0 && 子弹组件组[0] != null)
            {
                基础值 = 子弹组件组[0].伤害倍率;
            }
        }

        // For example, base 100, per-level 20 and level 5 give 100 + 20 × 4 = 180.
        long 等级伤害 = 基础值 + this.伤害倍率 * (等级 - 1);
        int 伤害显示 = Mathf.Max(0, Mathf.RoundToInt(等级伤害));

        string 描述 = I2.Loc.LocalizationManager.GetTranslation("技能_盾击描述");
        skillBase.主描述 = string.Format(描述, 伤害显示);
    }
}
