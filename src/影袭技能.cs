/*
 * A dash skill: the animation starts, then a coroutine waits 0.3 s, picks a landing point and
 * tweens the caster's rigidbody there while an afterimage plays for the same dash time. With a
 * target the point lies 穿透偏移 beyond the target along the line from the caster; without one it is
 * 冲刺距离 along the facing. Monsters in a DLC battle instead take a short hop from 计算DLC短距闪现落点, and a
 * refused hop cancels the dash.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class 影袭技能 : SkillBase
{
    [Header("影袭设置")]
    public float 冲刺距离 = 1.2f;
    public float 穿透偏移 = 0.5f;
    public float 冲刺时间 = 0.2f;

    public override void 生成主描述()
    {
        主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_影袭描述", true, 0, true, false, null, null, true);
    }

    public override void 使用技能时行为()
    {
        播放动画();
        StartCoroutine(执行());
    }

    public IEnumerator 执行()
    {
        yield return new WaitForSeconds(0.3f);
        if (释放者 == null || 释放者.rb == null)
        {
            yield break;
        }

        // A DLC monster hop needs approval from DLC敌人AI增强; a refusal ends the coroutine with no
        // movement or afterimage.
        bool 是DLC怪物短距闪现 = 释放者.角色队伍 == character.队伍.怪物 && DLC敌人AI增强.当前是DLC战斗();
        if (是DLC怪物短距闪现 && !DLC敌人AI增强.允许影袭闪现(释放者 as Monster))
        {
            yield break;
        }

        Vector3 起点 = 释放者.transform.position;
        Vector3 终点;

        if (是DLC怪物短距闪现)
        {
            终点 = 计算DLC短距闪现落点(起点);
        }
        else if (释放者.目标 != null)
        {
            Vector3 方向 = (释放者.目标.transform.position - 释放者.transform.position).normalized;
            终点 = 释放者.目标.transform.position + 方向 * 穿透偏移;
        }
        else
        {
            // The sign of localScale.x gives the facing; a scale of -1 with 冲刺距离 1.2 lands 1.2
            // units toward negative x.
            float 当前朝向 = Mathf.Sign(释放者.transform.localScale.x);
            终点 = 起点 + new Vector3(当前朝向 * 冲刺距离, 0f, 0f);
        }

        位移残影效果 残影 = 释放者.GetComponent<位移残影效果>();
        if (残影 == null)
        {
            残影 = 释放者.gameObject.AddComponent<位移残影效果>();
        }

        残影.播放(冲刺时间, 0.035f, 0.16f, 0.4f);
        释放者.rb.DOMove(终点, 冲刺时间);
    }

    private Vector3 计算DLC短距闪现落点(Vector3 起点)
    {
        float 缩放 = 释放者.设置 != null ? 释放者.设置.场景缩放 : 1f;
        float 最大短闪距离 = 0.45f * 缩放;
        float 方向符号 = 1f;

        if (释放者.目标 != null)
        {
            float 目标方向差值 = 释放者.目标.transform.position.x - 起点.x;
            // A target within 0.01 on x leaves the hop direction at +1.
            if (Mathf.Abs(目标方向差值) > 0.01f)
            {
                方向符号 = Mathf.Sign(目标方向差值);
            }
        }
        else
        {
            方向符号 = Mathf.Sign(释放者.transform.localScale.x);
            if (Mathf.Abs(方向符号) < 0.01f)
            {
                方向符号 = 1f;
            }
        }

        float 实际位移 = 最大短闪距离;
        if (释放者.目标 != null)
        {
            float 到目标距离 = Mathf.Abs(释放者.目标.transform.position.x - 起点.x);
            // The hop is 35% of the horizontal gap to the target, kept between 0.18 and 0.45 times
            // the scene scale; at scale 1 a gap of 2 gives 0.7, capped to 0.45, and a gap of 0.3
            // gives 0.105, raised to 0.18.
            实际位移 = Mathf.Min(最大短闪距离, Mathf.Max(0.18f * 缩放, 到目标距离 * 0.35f));
        }

        Vector3 终点 = 起点;
        终点.x += 方向符号 * 实际位移;
        return 终点;
    }
}
