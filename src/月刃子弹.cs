/*
 * After a hit, the blade moves on to another enemy. With more than one enemy it tweens to a random
 * one at 2.5 units per second and forces a landing hit when it arrives. With exactly one enemy
 * that is not the target just hit, it does the same and then flies off. If that single enemy is
 * the one just hit, or there are no enemies, it flies off at once. Flying off is a 3 to 8 unit
 * tween in a random direction at 1.5 units per second. Each tween works in the parent's local
 * space.
 */
using System;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// 月刃技能子弹实现
/// </summary>
public class 月刃子弹 : 子弹Base
{
    /// <summary>
    /// 重写点对点命中后的效果处理
    /// </summary>
    /// <param name="伤害目标">命中的敌人</param>
    public override void 造成额外伤害(character 伤害目标)
    {
        // 寻找随机角色
        if (层级.Instance != null && 层级.Instance.敌人层 != null && 层级.Instance.敌人层.childCount > 1)
        {
            // Can still return the target just hit if every reroll lands on it, and the blade then
            // tweens back onto that target.
            GameObject randomChar = 获取随机角色(伤害目标.gameObject);
            if (randomChar != null)
            {
                // 计算移动时间（使用默认速度2.5f）
                float moveDuration = Vector3.Distance(base.transform.position, randomChar.transform.position) / 2.5f;

                // 计算局部坐标放置在相同父级上
                Vector3 targetLocalPos = base.transform.parent != null ? base.transform.parent.InverseTransformPoint(randomChar.transform.position) : randomChar.transform.position;

                // 飞向新的随机角色
                base.transform.DOLocalMove(targetLocalPos, moveDuration, false).OnComplete(delegate ()
                {
                    // The blade may have been destroyed or deactivated by pooling during the
                    // tween, so the landing hit runs only on a live, active object.
                    if (!(this == null) && !(base.gameObject == null) && base.gameObject.activeInHierarchy)
                    {
                        // In this many-enemy branch the blade does not fly off after the forced
                        // hit.
                        强制落点命中检测();
                    }
                });
            }
        }

        // 如果只有一个敌人
        else if (层级.Instance != null && 层级.Instance.敌人层 != null && 层级.Instance.敌人层.childCount == 1)
        {
            // 取唯一的敌人
            GameObject randomChar = 层级.Instance.敌人层.GetChild(0).gameObject;

            // 检查是否是当前伤害目标
            if (randomChar != 伤害目标.gameObject)
            {
                // 计算移动时间（使用默认速度2.5f）
                float moveDuration = Vector3.Distance(base.transform.position, randomChar.transform.position) / 2.5f;

                // 计算局部坐标放置在相同父级上
                Vector3 targetLocalPos = base.transform.parent != null ? base.transform.parent.InverseTransformPoint(randomChar.transform.position) : randomChar.transform.position;

                // 飞向新的随机角色
                base.transform.DOLocalMove(targetLocalPos, moveDuration, false).OnComplete(delegate ()
                {
                    if (!(this == null) && !(base.gameObject == null) && base.gameObject.activeInHierarchy)
                    {
                        强制落点命中检测();
                        // The single-enemy branch does fly off after its forced hit, since there
                        // is no other enemy to go to.
                        随机飞走();
                    }
                });
                return; // 直接返回，因为我们已经设置了移动动画
            }
            else
            {
                // 如果随机角色就是当前伤害目标，直接随机飞走
                随机飞走();
                return;
            }
        }
        else
        {
            // 没有敌人时也随机飞走
            随机飞走();
        }
    }

    /// <summary>
    /// 获取随机角色
    /// </summary>
    /// <param name="重合目标">在点对点判定中已经重合的角色</param>
    /// <returns>随机角色GameObject，可能与当前伤害目标相同</returns>
    public GameObject 获取随机角色(GameObject 重合目标)
    {
        // 防止空引用错误
        if (层级.Instance == null || 层级.Instance.敌人层 == null || 层级.Instance.敌人层.childCount <= 1)
        {
            // Returns null for one enemy or none, so only the many-enemy branch can get a target.
            return null;
        }

        // 直接随机选择一个角色，即使可能与重合目标相同
        int randomIndex = UnityEngine.Random.Range(0, 层级.Instance.敌人层.childCount);
        GameObject selectedChar = 层级.Instance.敌人层.GetChild(randomIndex).gameObject;
        // 如果选中了重合目标，就重新选择
        int attempts = 0; // 防止太多次尝试导致卡顿
        // Up to 20 rerolls. With two enemies, all 21 picks land on the target just hit with a
        // chance of only 1 in 2^21.
        while (selectedChar == 重合目标 && attempts < 20)
        {
            randomIndex = UnityEngine.Random.Range(0, 层级.Instance.敌人层.childCount);
            selectedChar = 层级.Instance.敌人层.GetChild(randomIndex).gameObject;
            attempts++;
        }

        return selectedChar;
    }

    /// <summary>
    /// 随机方向飞离
    /// </summary>
    private void 随机飞走()
    {
        // 随机选择一个方向
        Vector3 randomDirection = new Vector3(
            UnityEngine.Random.Range(-1f, 1f),
            UnityEngine.Random.Range(-1f, 1f),
            0).normalized;

        // 设置一个远目标点（3到8单位的随机距离）
        float distance = UnityEngine.Random.Range(3f, 8f);
        // Offset from the local position, which matches the local-space tween below.
        Vector3 targetPos = base.transform.localPosition + randomDirection * distance;

        // 假设速度为1.5单位/秒，计算时间
        float 飞走动画长 = distance / 1.5f;

        // 平滑移动到目标点
        base.transform.DOLocalMove(targetPos, 飞走动画长, false);
    }
}
