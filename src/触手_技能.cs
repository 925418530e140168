/*
 * Describes and casts a skill that attaches up to two autonomous 寄生物 tentacles to the caster. The
 * description derives the current damage value from the bullet prefab's 伤害倍率 plus a per-level
 * increase. The cast spawns tentacles from the pool as children of the caster and configures each
 * 寄生物. It stops early whenever the allowed count runs out or pooled creation fails.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 触手技能：生成两个触手
/// </summary>
public class 触手_技能 : SkillBase
{
    [Header("触手配置")]
    public GameObject 触手; // 触手预制体
    public GameObject 触手子弹预制体; // 触手的子弹预制体
    
    public override void 生成主描述()
    {
        long 伤害倍率 = 0;
        技能成长 成长 = GetComponent<技能成长>();
        
        // 从触手子弹预制体获取伤害倍率
        if (触手子弹预制体 != null)
        {
            子弹Base 子弹组件 = 触手子弹预制体.GetComponent<子弹Base>();
            if (子弹组件 != null)
            {
                伤害倍率 = 子弹组件.伤害倍率;
            }
        }

        // 计算当前等级的伤害值
        long 当前等级伤害 = 伤害倍率;
        // Per-level growth comes from 技能成长 when it is present, otherwise 7. For example, a base of
        // 20 at 等级 3 without the component gives 20 + 7 * 2 = 34. Level 1 always shows the base.
        if (成长 != null && 成长.伤害倍率 > 0 && 等级 > 1)
        {
            long 增加伤害 = 成长.伤害倍率;
            当前等级伤害 = 伤害倍率 + 增加伤害 * (等级 - 1);
        }
        else if (等级 > 1)
        {
            // 如果没有成长组件，使用默认增加值
            long 默认增加 = 7;
            当前等级伤害 = 伤害倍率 + 默认增加 * (等级 - 1);
        }

        主描述 = 严格本地化格式("技能_触手描述_神眷修正", "大幅增加触手数量动态伤害系数基础值为{0}", 2, 当前等级伤害);
    }
    
    public override IEnumerator 释放技能()
    {
        yield return 协程优化工具.等待(0.5f);
        // Asks for up to 2 tentacles. The returned count decides whether one, two or none are
        // made.
        int 生成数量 = 寄生物.获取可生成数量(释放者 != null ? 释放者.gameObject : null, 释放者, this, 2);
        if (生成数量 <= 0)
        {
            yield break;
        }

        var 创建第一个 = 子弹对象池辅助.创建子弹(触手, 释放者.transform.position, Quaternion.identity, 释放者.transform);
        if (创建第一个 == null)
        {
            yield break;
        }
        GameObject 第一个触手 = 创建第一个;

        float 入射角度 = UnityEngine.Random.Range(0f, 180f);
        第一个触手.transform.rotation = Quaternion.Euler(0f, 0f, 入射角度);

        // The local offset sits 0.5 above the caster, shifted sideways by 0.2 * cos(angle). At 60°
        // x is 0.1.
        float rad = 入射角度 * Mathf.Deg2Rad;
        float x = Mathf.Cos(rad) * 0.2f;
        float y = 0.5f;
        第一个触手.transform.localPosition = new Vector3(x, y, 0f);

        第一个触手.GetComponent<寄生物>().父技能 = this;
        第一个触手.GetComponent<寄生物>().主人 = 释放者;
        第一个触手.GetComponent<寄生物>().自动型 = true;
        第一个触手.GetComponent<寄生物>().专属子弹 = 触手子弹预制体;
        第一个触手.GetComponent<寄生物>().技能等级 = 等级;
        第一个触手.GetComponent<寄生物>().每级伤害成长 = 7L;

        if (第一个触手.GetComponent<寄生物>().子弹锚点 == null)
        {
            第一个触手.GetComponent<寄生物>().子弹锚点 = 第一个触手.transform;
        }

        // Called only after all fields, including the anchor, are assigned.
        第一个触手.GetComponent<寄生物>().应用错开发射计时();

        if (生成数量 < 2)
        {
            yield break;
        }

        var 创建第二个 = 子弹对象池辅助.创建子弹(触手, 释放者.transform.position, Quaternion.identity, 释放者.transform);
        if (创建第二个 == null)
        {
            yield break;
        }
        GameObject 第二个触手 = 创建第二个;

        // Places the second tentacle opposite the first. The cosine flips sign, so for a first
        // angle of 60° the second points at 240° with x = -0.1.
        入射角度 += 180f;
        第二个触手.transform.rotation = Quaternion.Euler(0f, 0f, 入射角度);

        float rad1 = 入射角度 * Mathf.Deg2Rad;
        float x1 = Mathf.Cos(rad1) * 0.2f;
        float y1 = 0.5f;
        第二个触手.transform.localPosition = new Vector3(x1, y1, 0f);

        第二个触手.GetComponent<寄生物>().父技能 = this;
        第二个触手.GetComponent<寄生物>().主人 = 释放者;
        第二个触手.GetComponent<寄生物>().自动型 = true;
        第二个触手.GetComponent<寄生物>().专属子弹 = 触手子弹预制体;
        第二个触手.GetComponent<寄生物>().技能等级 = 等级;
        第二个触手.GetComponent<寄生物>().每级伤害成长 = 7L;

        if (第二个触手.GetComponent<寄生物>().子弹锚点 == null)
        {
            第二个触手.GetComponent<寄生物>().子弹锚点 = 第二个触手.transform;
        }

        第二个触手.GetComponent<寄生物>().应用错开发射计时();
    }
}
