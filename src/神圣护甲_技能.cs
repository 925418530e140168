/*
 * Holy armor skill. After 0.5 s it gives the caster a pooled buff with 95% damage reduction. If
 * any buff under the caster's buff container already has reduction of at least 0.95, the cast does
 * nothing, so the existing buff's duration is not renewed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

//神圣护甲_技能
public class 神圣护甲_技能 : SkillBase
{
    // 减伤固定 95%，持续时间为 4 + 等级，词条由 I2 提供。
    public override void 生成主描述()
    {
        int 持续时间 = 4 + 等级;
        string 减伤描述 = string.Format(
            I2.Loc.LocalizationManager.GetTranslation("饰品_大地之心特效"), 95);
        string 持续描述 = string.Format(
            I2.Loc.LocalizationManager.GetTranslation("通用描述_持续秒数"), 持续时间);
        主描述 = 减伤描述 + "\n" + 持续描述;
    }

    public override IEnumerator 释放技能()
    {
        yield return new WaitForSeconds(0.5f);
        bool 已处于完全免疫状态 = false;
        // Scans every buff on the caster; one near-total reduction buff is enough to skip the
        // cast.
        foreach (Transform 已有Buff in 释放者.buff)
        {
            var 已有属性Buff = 已有Buff.GetComponent<失去BUFF降属性>();
            if (已有属性Buff != null && 已有属性Buff.伤害减免 >= 0.95f)
            {
                已处于完全免疫状态 = true;
                break;
            }
        }

        if (已处于完全免疫状态) yield break;

        Vector3 强制刷新位置 = 释放者.transform.position + new Vector3(0f, 0.6f, 0f);
        // The pool helper parents the buff to the caster's buff container, and the local offset is
        // reset after spawning.
        GameObject go = 子弹对象池辅助.创建子弹(子弹, 强制刷新位置, Quaternion.identity, 释放者.buff);
        if (go != null)
        {
            go.transform.localPosition = new Vector3(0f, 0.6f, 0f);
            int 持续时间 = 4 + 等级;
            // The caster field and the buff's settings are written only when spawning succeeded.
            释放者.神圣护甲减伤 = 0.95f;
            go.GetComponent<失去BUFF降属性>().倒计数 = 持续时间;
            go.GetComponent<失去BUFF降属性>().目标 = 释放者;
            go.GetComponent<失去BUFF降属性>().伤害减免 = 0.95f;
        }
    }
}
