/*
 * Fires one rocket: after an optional wait it spawns the rocket bullet from the pool above the
 * caster's anchor. It gives the bullet the caster, the skill and the current target, then aims it.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// 火箭筒技能：生成火箭弹子弹，落地后造成范围爆炸伤害
/// </summary>
public class 火箭筒技能 : SkillBase
{
    private const float 基础爆炸偏移Y = 0.15f;

    public override IEnumerator 释放技能()
    {
        if (释放者 == null || 子弹 == null)
        {
            yield break;
        }

        if (等待释放子弹时间 > 0)
        {
            yield return new WaitForSeconds(等待释放子弹时间);
        }

        // The offset sum is multiplied by the scene scale from the settings UI, so the spawn
        // height follows the world scale.
        Vector3 出生点 = 释放者.transform.position +
            ((Vector3)(子弹偏移 + new Vector2(0f, 基础爆炸偏移Y)) + 释放者.锚点偏移)
            * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放;

        Quaternion 子弹旋转 = Quaternion.identity;
        if (朝向目标 && 释放者.目标 != null)
        {
            Vector2 方向 = (Vector2)(释放者.目标.transform.position - 释放者.transform.position);
            float 角度 = Mathf.Atan2(方向.y, 方向.x) * Mathf.Rad2Deg;
            子弹旋转 = Quaternion.AngleAxis(角度, Vector3.forward);
        }

        GameObject 子弹对象 = 子弹对象池辅助.创建子弹(子弹, 出生点, 子弹旋转, 层级.Instance.子弹层);
        if (子弹对象 == null)
        {
            yield break;
        }

        子弹Base 子弹脚本 = 子弹对象.GetComponent<子弹Base>();
        if (子弹脚本 != null)
        {
            子弹脚本.释放人 = 释放者;
            子弹脚本.父技能 = this;
            子弹脚本.目标 = 释放者.目标 != null ? 释放者.目标.gameObject : null;
            设置子弹归属(子弹脚本);
            子弹脚本.允许释放技能计时 = 延迟子弹释放;
        }
        else
        {
            // Objects without a 子弹Base are passed to 同步子级 instead.
            同步子级(子弹对象.transform);
        }

        // This final rotation replaces the one chosen at spawn: it points at the target when there
        // is one, otherwise 180 degrees when the caster faces right (positive x scale) and 0 when
        // it faces left.
        if (释放者.目标 != null)
        {
            Vector3 方向 = 释放者.目标.transform.position - 释放者.transform.position;
            float 角度 = Mathf.Atan2(方向.y, 方向.x) * Mathf.Rad2Deg;
            子弹对象.transform.rotation = Quaternion.AngleAxis(角度, Vector3.forward);
        }
        else
        {
            bool 面向右 = 释放者.transform.localScale.x > 0;
            子弹对象.transform.rotation = Quaternion.AngleAxis(面向右 ? 180f : 0f, Vector3.forward);
        }
    }
}
