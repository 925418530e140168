/*
 * Restores 5% of the caster's maximum MP and shows the amount as floating text. It then tweens
 * every enemy not marked 免疫强制位移 over 1 s to one shared point beside the caster. The tweens are
 * kept in a list, so a later cast or disabling the component kills any that are still running.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// 云手 - 拳剑技能
/// 效果：回复5%最大魔法值（施法时），并将所有敌人移动到施法者身旁。
/// </summary>
public class 云手_技能 : SkillBase
{
    // 记录当前正在进行的所有敌人移动动画，用于技能重复使用或退出时清理
    private List<Tween> 活跃动画列表 = new List<Tween>();

    public override void 生成主描述()
    {
        主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_太极云手描述");
    }

    public override void 使用技能时行为()
    {
        base.使用技能时行为();
        
        // 1. 回复魔法值 (5%)
        int 回复值 = character.安全四舍五入到Int(释放者.true_maxMP * 0.05);
        // MP is raised here but capped at the maximum only after the floating text, so the text
        // shows the full 5% even when less was actually gained.
        释放者.true_mp += 回复值;
        GamePlay.Instance.发射飞字(释放者.transform.position, 伤害数字.伤害类型.回蓝, 回复值.ToString());
        if (释放者.true_mp > 释放者.true_maxMP) 释放者.true_mp = 释放者.true_maxMP;

        // 2. 处理敌人位置
        if (层级.Instance.敌人层.childCount > 0)
        {
            // 清理上一次残留的动画，防止重复使用时产生的逻辑冲突
            清理动画();

            Vector3 推拉目标点 = 释放者.transform.position + new Vector3(0.06f * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放, 0f, 0f);
            // The point is on the side opposite a positive x scale: with 场景缩放 1 and a positive
            // localScale.x, it is 0.06 units left of the caster.
            if (释放者.transform.localScale.x > 0f)
            {
                推拉目标点 = 释放者.transform.position + new Vector3(-0.06f * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放, 0f, 0f);
            }

            foreach (Transform 敌人Transform in 层级.Instance.敌人层)
            {
                character 敌人 = 敌人Transform.GetComponent<character>();
                if (敌人 != null && 敌人.免疫强制位移) continue;

                // 计算目标点在敌人父节点下的相对坐标
                Transform parent = 敌人Transform.parent;
                // DOLocalMove takes coordinates in the parent's space, so the world point is
                // converted first.
                Vector3 localTarget = parent != null ? parent.InverseTransformPoint(推拉目标点) : 推拉目标点;

                Tween 移动动画 = 敌人Transform.DOLocalMove(localTarget, 1f);
                活跃动画列表.Add(移动动画);
            }
        }
    }

    // 统一清理动画的公共方法
    private void 清理动画()
    {
        foreach (var anim in 活跃动画列表)
        {
            if (anim != null && anim.IsActive())
            {
                anim.Kill();
            }
        }
        活跃动画列表.Clear();
    }

    // 当技能组件被禁用时（如退出关卡），强杀所有动画
    private void OnDisable()
    {
        清理动画();
    }
}
