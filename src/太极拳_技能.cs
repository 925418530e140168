/*
 * Pulls every enemy not marked 免疫强制位移 to one point 0.06 × 场景缩放 units beside the caster, on the
 * side opposite a positive x scale. It uses 0.5 s local-position tweens that are neither tracked
 * nor killed here.
 */
using UnityEngine;
using DG.Tweening;

public class 太极拳_技能 : SkillBase
{
    public override void 生成主描述()
    {
        主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_太极拳描述");
    }

    public override void 使用技能时行为()
    {
        base.使用技能时行为();
        if (层级.Instance.敌人层.childCount > 0)
        {
            Vector3 目标位置 = 释放者.transform.position + new Vector3(0.06f * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放, 0f, 0f);
            if (释放者.transform.localScale.x > 0f)
            {
                目标位置 = 释放者.transform.position + new Vector3(-0.06f * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放, 0f, 0f);
            }
            foreach (Transform 敌人 in 层级.Instance.敌人层)
            {
                character 目标角色 = 敌人.GetComponent<character>();
                // Enemies without a character component pass this test as well as those that lack
                // immunity.
                if (!(目标角色 != null) || !目标角色.免疫强制位移)
                {
                    Transform parent = 敌人.parent;
                    Vector3 localPos = parent != null ? parent.InverseTransformPoint(目标位置) : 目标位置;
                    敌人.DOLocalMove(localPos, 0.5f);
                }
            }
        }
    }
}
