/*
 * After 等待释放子弹时间, fires 子弹数量 pairs of free bullets from points 0.08 × 场景缩放 units left and right of
 * the caster, 子弹间隔 apart. The whole volley can repeat when the caster's passive is 连击.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class 揽雀尾_技能 : SkillBase
{
    public override void 生成主描述()
    {
        SkillBase 组件 = GetComponent<SkillBase>();
        组件.主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_揽雀尾描述");
    }

    public override IEnumerator 释放技能()
    {
        yield return new WaitForSeconds(等待释放子弹时间);
        int 释放次数 = 1;
        if (释放者.被动技能 && 释放者.被动技能.技能名字 == "连击")
        {
            // The chance is 0.05 + 0.02 × level. Each whole 1.0 becomes a guaranteed extra volley
            // and the rest is rolled, so level 50 gives 1.05: one sure extra volley plus a 5%
            // roll.
            float 额外连击概率 = 0.05f + 0.02f * (float)释放者.被动技能.等级;
            while (额外连击概率 >= 1f)
            {
                int 次数 = 释放次数;
                释放次数 = 次数 + 1;
                额外连击概率 -= 1f;
            }
            if (Random.value < 额外连击概率)
            {
                int 次数 = 释放次数;
                释放次数 = 次数 + 1;
            }
        }
        for (int 轮次 = 0; 轮次 < 释放次数; 轮次++)
        {
            for (int i = 0; i < 子弹数量; i++)
            {
                // Positions are recomputed for each pair, so they follow the caster if it moves
                // between shots.
                Vector3 左位置 = 释放者.transform.position + new Vector3(-0.08f * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放, 0f, 0f);
                Vector3 右位置 = 释放者.transform.position + new Vector3(0.08f * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放, 0f, 0f);
                创建自由子弹(子弹, 左位置);
                创建自由子弹(子弹, 右位置);
                yield return new WaitForSeconds(子弹间隔);
            }
            yield return new WaitForSeconds(0.35f);
        }
    }
}
