/*
 * Fires projectiles at randomly chosen living enemies. Each projectile rises near the caster,
 * spins, then dives at the spot its target occupied. 释放技能 takes one snapshot of living enemies and
 * spawns projectiles 0.1 s apart, starting 移动子弹 for each without waiting. 移动子弹 chains three tweens
 * and, between them, checks that the projectile still exists and is active. 生成主描述 builds only the
 * high-level extra text.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class 绝对零度_技能 : SkillBase
{
    // 注入可选词条描述
    public override void 生成主描述()
    {
        // The chance is 10 + 10 × level, so it passes 100 from level 10 onward. For example, level
        // 12 gives 130, and (130 − 100) × 2 = 60 is converted.
        float 冰霜概率 = 10 + 等级 * 10;
        string 额外描述 = "";
        if (冰霜概率 > 100)
        {
            float 转化伤害 = (冰霜概率 - 100) * 2f;
            额外描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_高等级_概率转冰伤"), 转化伤害);
        }
        // Below that level the description is an empty string.
        this.主描述 = 额外描述;
    }

    public override System.Collections.IEnumerator 释放技能()
    {
        // 获取所有存活敌人
        var 敌人列表 = new List<character>();
        // Only direct children of the enemy layer are checked.
        foreach (Transform child in 层级.Instance.敌人层)
        {
            var 敌人 = child.GetComponent<character>();
            if (敌人 != null && 敌人.状态 != 角色状态.死亡)
            {
                敌人列表.Add(敌人);
            }
        }

        // With no living enemy, no projectiles are spawned.
        if (敌人列表.Count == 0)
        {
            yield break;
        }

        int 子弹发射数量 = 获取实际子弹数量();
        for (int i = 0; i < 子弹发射数量; i++)
        {
            // 步骤1: 在释放者位置创建自由子弹
            GameObject 新子弹 = 创建自由子弹(子弹, 释放者.transform.position);
            // A failed spawn skips the 0.1 s stagger.
            if (新子弹 == null) continue;
            子弹Base 子弹组件 = 新子弹.GetComponent<子弹Base>();
            if (子弹组件 == null)
            {
                子弹对象池辅助.归还子弹(新子弹);
                continue;
            }

            // 步骤2: 设置子弹的目标敌人
            character 目标 = 敌人列表[Random.Range(0, 敌人列表.Count)];

            // 步骤4、5、6: 开始执行DOTween移动子弹的协程
            StartCoroutine(移动子弹(子弹组件, 目标));

            // Each projectile is spawned 0.1 s after the previous one, and its flight runs in
            // parallel.
            yield return 协程优化工具.等待(0.1f);
        }
    }

    // 移动子弹
    private System.Collections.IEnumerator 移动子弹(子弹Base 子弹, character 目标)
    {
        if (子弹 == null)
            yield break;

        GameObject 子弹对象 = 子弹.gameObject;

        // 步骤4: 子弹随机飘到释放技能者头顶一段距离
        float 上升高度 = 2f;
        float 上升速度 = 0.3f;
        // The rise is in local space: 2 units up and a random −2 to 2 sideways, over a fixed 0.3
        // s.
        Vector3 初始上升目标位置 = 子弹.transform.localPosition + new Vector3(Random.Range(-2f, 2f), 上升高度, 0);

        Tween 上升动画 = 子弹.transform.DOLocalMove(初始上升目标位置, 上升速度, false)
            .SetEase(Ease.OutQuad)
            .SetLink(子弹对象); // 绑定到子弹生命周期

        yield return 上升动画.WaitForCompletion();

        // 检查子弹是否仍然有效
        if (子弹 == null || 子弹对象 == null || !子弹对象.activeInHierarchy)
            yield break;

        // 步骤5: 使子弹转一个向下的圈
        Tween 旋转动画 = 子弹.transform.DORotate(new Vector3(0, 0, 180), 0.2f, RotateMode.FastBeyond360)
            .SetLink(子弹对象); // 绑定到子弹生命周期

        // The spin to 180° on Z takes 0.2 s before the dive begins.
        yield return 旋转动画.WaitForCompletion();

        // 检查子弹是否仍然有效
        if (子弹 == null || 子弹对象 == null || !子弹对象.activeInHierarchy)
            yield break;

        // 步骤6: 追寻目标并根据行进方向改变朝向
        if (目标 == null || 目标.状态 == 角色状态.死亡)
        {
            // 目标已死亡，销毁子弹
            if (子弹 != null && 子弹对象 != null && 子弹对象.activeInHierarchy)
            {
                // If the target died during the rise or spin, the projectile is removed without
                // dealing damage.
                子弹.销毁自己();
            }
            yield break;
        }

        // 飞向目标所用时长
        float 速度 = 1.5f;

        // 初始化位置记录，用于计算移动方向（在局部坐标系中计算）
        Vector3 lastPosition = 子弹.transform.localPosition;

        // 计算目标在子弹父坐标系中的局部位置
        Vector3 目标局部位置 = 子弹.transform.parent != null
            ? 子弹.transform.parent.InverseTransformPoint(目标.transform.position)
            : 目标.transform.position;

        // 使用局部坐标移动子弹到目标位置
        Tween 移动动画 = 子弹.transform.DOLocalMove(目标局部位置, 速度, false)
            .SetEase(Ease.InQuad)
            .SetLink(子弹对象) // 绑定到子弹生命周期
            .OnUpdate(() =>
            {
                // 检查子弹是否仍然有效
                if (子弹 == null || 子弹对象 == null || !子弹对象.activeInHierarchy)
                    return;

                // 计算移动方向
                Vector3 currentPosition = 子弹.transform.localPosition;
                // The heading comes from the change in local position since the last update. A
                // zero step keeps the previous rotation. The target's position was converted once,
                // so the dive does not follow a moving enemy.
                Vector3 moveDir = (currentPosition - lastPosition).normalized;
                lastPosition = currentPosition;

                if (moveDir != Vector3.zero)
                {
                    // 计算旋转角度
                    float angle = Mathf.Atan2(moveDir.y, moveDir.x) * Mathf.Rad2Deg;
                    // 设置子弹的旋转方向
                    子弹.transform.rotation = Quaternion.Euler(0, 0, angle);
                }
            });

        // 添加完成回调处理伤害
        Tween 伤害回调 = 移动动画.OnComplete(() =>
        {
            // 子弹到达目标，调用发生伤害
            if (目标 != null && 目标.true_hp > 0)
            {
                // 子弹命中目标，发生伤害
                DOTween触发伤害(子弹, 目标);
            }

            // 确保子弹被销毁 - 子弹应该在DOTween完成后收回对象池
            if (子弹 != null && 子弹对象 != null && 子弹对象.activeInHierarchy)
            {
                // The projectile is removed on arrival whether or not damage was dealt.
                子弹.销毁自己();
            }
        });

        // OnComplete returns the same tween, so this waits for the end of the dive.
        yield return 伤害回调.WaitForCompletion();
    }
}
