/*
 * Fires two volleys of projectiles spread evenly over a full circle around the caster. Each
 * projectile flies a curved DOTween arc outward and turns to face its motion. When the arc ends,
 * the projectile runs a landing hit check and is destroyed, or it is returned to the pool if it
 * has no 子弹Base.
 */
using System.Collections;
using DG.Tweening;
using I2.Loc;
using UnityEngine;

public class 千刀万刃_技能 : SkillBase
{
    public override void 生成主描述()
    {
        主描述=string.Format( LocalizationManager.GetTranslation("技能_千刀万刃描述"),子弹数量);

    }
    public override IEnumerator 释放技能()
    {
       
        yield return new WaitForSeconds(0.5f);
        // The volley is started, not awaited, so the second volley begins one second after the
        // first starts, whether or not the first has finished spawning.
        StartCoroutine(发射子弹());
        yield return new WaitForSeconds(1);
        StartCoroutine(发射子弹());
    }
    public IEnumerator 发射子弹()
    {


        // The step angle spreads the bullets evenly around 360 degrees. For example, 8 bullets
        // land 45 degrees apart, at 0, 45, 90 and so on.
        float 加角度 = 360 / 子弹数量;
        float 角度 = 0;
        for (int i = 0; i < 子弹数量; i++)
        {


            GameObject inst = 子弹对象池辅助.创建子弹(子弹, 释放者.transform.position, Quaternion.identity, 层级.Instance.子弹层);
            // If the pool gives back nothing, the rest of this volley is dropped.
            if (inst == null) yield break;
            inst.transform.position = 释放者.transform.position;

            子弹Base component = inst.GetComponent<子弹Base>();

            component.释放人 = 释放者;
            component.父技能 = this;
            // With zero attack range, the spawn point is nudged 0.06 scene-scaled units against
            // the sign of the caster's x scale. A positive scale shifts it left.
            if (攻击距离 == 0)
            {
                if (释放者.transform.localScale.x > 0)
                {
                    inst.transform.position += new Vector3(-0.06f * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放, 0, 0);
                }
                else
                {
                    inst.transform.position += new Vector3(0.06f * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放, 0, 0);
                }
            }

            // The bullet for angle 0 heads right, and each next bullet waits 子弹间隔 seconds before
            // launching.
            移动子弹(inst, 角度);





            yield return new WaitForSeconds(子弹间隔);
            角度 += 加角度;
        }
    }

    public void 移动子弹(GameObject 子弹, float 角度)
    {

        float distance = 5;
        float apexHeight = 1.2f;
        float speed2 =(1.5f);


        // The arc is aimed by rotating the right vector about Z. The path runs from the start,
        // through a midpoint 2.5 units out and raised 1.2, to an end point 5 units out.
        Vector3 方向 = Quaternion.Euler(0, 0, 角度) * Vector3.right;
        Vector3[] path = new Vector3[]
    {
        子弹.transform.position,
        子弹.transform.position + 方向 * distance * 0.5f + Vector3.up * apexHeight,
        子弹.transform.position + 方向 * distance
    };



        // The body is made kinematic and the collider a trigger, so physics does not push the
        // bullet off its tweened path.
        Rigidbody2D slashRb = 子弹.GetComponent<Rigidbody2D>();
        if (slashRb != null) 
        {
            slashRb.bodyType = RigidbodyType2D.Kinematic;
        }

        Collider2D slashCol = 子弹.GetComponent<Collider2D>();
        if (slashCol != null)
        {
            slashCol.isTrigger = true;
        }

        Vector3 lastPosition = 子弹.transform.position;
        // The second argument is the tween duration, so every arc takes 1.5 seconds.
        子弹.transform.DOPath(path, speed2, PathType.CatmullRom, PathMode.Full3D, resolution: 10)
            .SetEase(Ease.Linear)
            .OnUpdate(() =>
            {
                if (子弹 == null || !子弹.activeInHierarchy)
                {
                    return;
                }

                Vector3 currentPosition = 子弹.transform.position;
                // The bullet faces its frame-to-frame displacement. A frame with no movement keeps
                // the old rotation, which avoids taking the angle of a zero vector.
                Vector3 moveDirection = (currentPosition - lastPosition).normalized;

                if (moveDirection != Vector3.zero)
                {
                    float angle = Mathf.Atan2(moveDirection.y, moveDirection.x) * Mathf.Rad2Deg;
                    子弹.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
                }

                lastPosition = currentPosition;
            })
            .OnComplete(() => 
            {
                // A bullet that has already been deactivated is left alone, so it is not settled
                // twice.
                if (子弹 != null && 子弹.activeInHierarchy)
                {
                    子弹Base bullet = 子弹.GetComponent<子弹Base>();
                    if (bullet != null)
                    {
                        bullet.强制落点命中检测();
                        bullet.销毁自己();
                    }
                    else
                    {
                        子弹对象池辅助.归还子弹(子弹);
                    }
                }
            });
    }


}
