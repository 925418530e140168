/*
 * Fires one projectile per enemy after half a second, each flying a two-leg path: a hop to a
 * random point near the caster, then a dive at its enemy. Each projectile runs its own 移动子弹
 * coroutine, so all of them fly at once rather than in turn. Positions are converted into the
 * parent's local space because the tweens move local position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using I2.Loc;

public class 呓语_技能 : SkillBase
{
    public override void 生成主描述()
    {
        主描述 = LocalizationManager.GetTranslation("技能_呓语描述");
    }

    public override IEnumerator 释放技能()
    {
        
        yield return new WaitForSeconds(0.5f);
        if (层级.Instance.敌人层.childCount > 0){
            foreach (Transform 敌人 in 层级.Instance.敌人层){
                
                GameObject 当前子弹 = 创建自由子弹(子弹,释放者.transform.position);
                StartCoroutine(移动子弹(当前子弹,敌人));

            }
        }
        
    }
    public IEnumerator 移动子弹(GameObject zd,Transform 目标)
    {
        if (zd == null || 目标 == null || 释放者 == null)
        {
            yield break;
        }

        Transform 子弹父 = zd.transform.parent;
        Vector3 释放者落点 = (子弹父 != null)
            ? 子弹父.InverseTransformPoint(释放者.transform.position)
            : 释放者.transform.position;
        // The first leg lands up to 1.4 units left or right of the caster and 0.5 to 1 unit above
        // it, with z flattened to 0.
        float x坐标 = 释放者落点.x + Random.Range(-1.4f,1.4f);
        float y坐标 = 释放者落点.y + Random.Range(0.5f,1f);
        Vector3 第一段目标 = new Vector3(x坐标, y坐标, 0);

        Vector2 第一方向 = (Vector2)第一段目标 - (Vector2)zd.transform.localPosition;
        // Atan2 turns the travel vector into a z-axis angle, so a vector of (1, 1) turns the
        // projectile to 45 degrees.
        float 第一角度 = Mathf.Atan2(第一方向.y, 第一方向.x) * Mathf.Rad2Deg;
        zd.transform.rotation = Quaternion.AngleAxis(第一角度, Vector3.forward);

        zd.transform.DOLocalMove(第一段目标, 0.5f).SetEase(Ease.OutQuad);

        yield return new WaitForSeconds(0.5f);

        if (zd == null || 目标 == null)
        {
            yield break;
        }

        if (子弹父 == null)
        {
            子弹父 = zd.transform.parent;
        }

        if (子弹父 == null)
        {
            子弹对象池辅助.归还子弹(zd);
            yield break;
        }

        // The enemy's position is read only here, so the dive aims at where it stands after the
        // first leg.
        Vector3 目标落点 = 子弹父.InverseTransformPoint(目标.position);
        Vector2 第二方向 = (Vector2)目标落点 - (Vector2)zd.transform.localPosition;
        float 第二角度 = Mathf.Atan2(第二方向.y, 第二方向.x) * Mathf.Rad2Deg;
        zd.transform.rotation = Quaternion.AngleAxis(第二角度, Vector3.forward);

        zd.transform.DOLocalMove(目标落点, 0.5f)
            .SetEase(Ease.InQuad)
            .OnComplete(() =>
            {
                if (zd != null && zd.activeInHierarchy)
                {
                    var 子弹 = zd.GetComponent<子弹Base>();
                    if (子弹 != null)
                    {
                        子弹.强制落点命中检测();
                        子弹.销毁自己();
                    }
                    else
                    {
                        子弹对象池辅助.归还子弹(zd);
                    }
                }
            });
    }
}
