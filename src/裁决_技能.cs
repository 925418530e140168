/*
 * Judgment skill. After 0.5 s it shows a pooled animation on the caster, waits 2 s and rolls
 * guilty with a 50 + 2 × level percent chance, capped at 80. The animation is returned, then a
 * floating text shows innocent (heal color) or guilty (red). On guilty, a free bullet is spawned
 * whose components' 伤害倍率 rise by 100 + 15 × level, plus 5 per point of theoretical chance above
 * 80. The description is built from the same helpers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

//裁决_技能
public class 裁决_技能 : SkillBase
{
    private const int 基础有罪概率 = 50;
    private const int 每级有罪概率 = 2;
    private const int 有罪概率上限 = 80;
    private const int 基础有罪伤害加成 = 100;
    private const int 每级有罪伤害加成 = 15;
    private const int 概率溢出转伤害系数 = 5;

    public GameObject 裁决动画;

    public override System.Collections.IEnumerator 释放技能()
    {
        yield return new WaitForSeconds(0.5f);
        GameObject 裁决 = 子弹对象池辅助.创建子弹(裁决动画, 释放者.transform.position, Quaternion.identity, 释放者.buff);
        if (裁决 == null) yield break;

        var 池标记 = 裁决.GetComponent<子弹池标记>();
        // The creation time identifies this use of the pooled object, so a recycled one is not
        // returned twice.
        DateTime 创建时间戳 = 池标记 != null ? 池标记.获取创建时间() : default;

        裁决.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        裁决.transform.localPosition = new Vector3(0, 0.6f, 0);
        yield return new WaitForSeconds(2);
        int 实际有罪概率 = Mathf.Min(获取理论有罪概率(), 有罪概率上限);
        // Range(0, 100) yields 0–99, so a chance of p gives exactly p%.
        bool 是有罪 = UnityEngine.Random.Range(0, 100) < 实际有罪概率;
        // Returned only if still active and not reissued by the pool since creation.
        if (裁决 != null && 裁决.activeInHierarchy && (池标记 == null || 池标记.获取创建时间() == 创建时间戳))
        {
            var 裁决组件 = 裁决.GetComponent<子弹Base>();
            if (裁决组件 != null)
                裁决组件.销毁自己();
            else
                子弹对象池辅助.归还子弹(裁决);
        }
        if (!是有罪)
        {
            GamePlay.Instance.发射飞字(释放者.transform.position, 伤害数字.伤害类型.治疗, I2.Loc.LocalizationManager.GetTranslation("技能_裁决_无罪"));
        }
        else
        {
            GamePlay.Instance.发射飞字(释放者.transform.position, 伤害数字.伤害类型.红色, I2.Loc.LocalizationManager.GetTranslation("技能_裁决_有罪"));
            // 概率超额转伤害：有罪概率上限 80%，超出部分每点转为 +5% 伤害
            var 有罪子弹 = 创建自由子弹(子弹, 释放者.transform.position);
            if (有罪子弹 != null)
            {
                int 超额加成 = 获取有罪伤害加成();
                子弹Base[] 子弹组件组1 = 有罪子弹.GetComponentsInChildren<子弹Base>(true);
                foreach (var 子弹组件 in 子弹组件组1)
                {
                    if (子弹组件 == null) continue;
                    子弹组件.伤害倍率 = 子弹组件.伤害倍率 + 超额加成;
                }
            }
        }
    }

    private int 获取理论有罪概率()
    {
        return 基础有罪概率 + 等级 * 每级有罪概率;
    }

    private int 获取基础有罪伤害加成()
    {
        return 基础有罪伤害加成 + 等级 * 每级有罪伤害加成;
    }

    private int 获取溢出伤害加成()
    {
        int 理论概率 = 获取理论有罪概率();
        if (理论概率 > 有罪概率上限)
        {
            // Level 20 gives a theoretical 90, so (90 − 80) × 5 = 50; at level 15 the 80 cap is
            // reached exactly and the overflow is 0.
            return (理论概率 - 有罪概率上限) * 概率溢出转伤害系数;
        }
        return 0;
    }

    private int 获取有罪伤害加成()
    {
        // Level 20 gives 100 + 300 + 50 = 450.
        return 获取基础有罪伤害加成() + 获取溢出伤害加成();
    }

    public override void 生成主描述()
    {
        int 实际有罪概率 = Mathf.Min(获取理论有罪概率(), 有罪概率上限);
        int 基础伤害 = 获取基础有罪伤害加成();
        int 溢出伤害 = 获取溢出伤害加成();

        string 描述 = I2.Loc.LocalizationManager.GetTranslation("技能_裁决描述");
        string 有罪文本 = I2.Loc.LocalizationManager.GetTranslation("技能_裁决_有罪");
        string 伤害文本 = I2.Loc.LocalizationManager.GetTranslation("词_伤害");
        // Shows the capped chance and the base bonus; the overflow line is added only when
        // positive.
        描述 += "\n" + string.Format("{0}{1}%, {2}{3}%", 有罪文本, 实际有罪概率, 伤害文本, 基础伤害);
        if (溢出伤害 > 0)
        {
            描述 += "\n" + string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_高等级_概率转伤害"), 溢出伤害);
        }
        GetComponent<SkillBase>().主描述 = 描述;
    }
}
