/*
 * Spawns a pooled well bullet under the pet layer near the caster. The well's per-second MP amount
 * is set to level × 5, raised by the caster's talent healing bonus. After 10 seconds the well is
 * despawned, but only if it is still active and its pool timestamp is unchanged. If the spawned
 * object has no 月亮井 component, it goes back to the pool at once.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;

/// <summary>
/// 月亮井技能实现
/// 每秒为玩家及宠物回蓝，持续10秒
/// </summary>
public class 月亮井_技能 : SkillBase
{
    // 生成主描述
    public override void 生成主描述()
    {
        // The description shows the base level × 5 only, without the talent bonus applied below.
        float 回蓝值 = 等级 * 5;
        主描述 = string.Format(LocalizationManager.GetTranslation("技能_月亮井描述"),
            回蓝值) + string.Format(LocalizationManager.GetTranslation("通用描述_持续秒数"), 10);
    }

    // 释放技能
    public override IEnumerator 释放技能()
    {
        // 检查释放者
        if (释放者 == null || 层级.Instance == null || 层级.Instance.宠物层 == null)
        {
            yield break;
        }

        // 创建月亮井对象
        float offsetX = UnityEngine.Random.Range(-0.5f, 0.5f);
        // A random horizontal offset of up to 0.5 units either way stops repeated casts from
        // stacking on one spot.
        Vector3 spawnPos = 释放者.transform.position + new Vector3(offsetX, 0f, 0f);
        GameObject 月亮井对象 = 子弹对象池辅助.创建子弹(子弹, spawnPos, Quaternion.identity, 层级.Instance.宠物层);
        if (月亮井对象 == null) yield break;

        // 记录生成时的时间戳，防止回收到不同子弹时销毁错误的对象
        子弹池标记 池标记 = 月亮井对象.GetComponent<子弹池标记>();
        // Objects without a pool marker keep a default timestamp and are later checked only for
        // being active.
        System.DateTime 创建时间戳 = 池标记 != null ? 池标记.获取创建时间() : default(System.DateTime);

        // 回蓝量：等级*5 + 治疗加成
        int 回蓝值 = 等级 * 5;
        float 治疗加成 = TalentEffectHelper.获取技能治疗加成(释放者, "");
        if (治疗加成 > 0f)
        {
            // Example: level 3 gives 15, and a bonus of 0.2 rounds 15 × 1.2 to 18.
            回蓝值 = Mathf.RoundToInt(回蓝值 * (1f + 治疗加成));
        }

        月亮井 controller = 月亮井对象.GetComponent<月亮井>();
        if (controller == null)
        {
            // Returned to the pool right away so the object is not left active without a
            // controller.
            子弹对象池辅助.归还子弹(月亮井对象);
            yield break;
        }
        controller.回复量 = 回蓝值;

        // The well keeps ticking on its own during this wait, so 10 seconds gives about ten MP
        // ticks.
        yield return new WaitForSeconds(10f);

        if (月亮井对象 != null && 月亮井对象.activeInHierarchy
            && (池标记 == null || 池标记.获取创建时间() == 创建时间戳))
        {
            // 优先使用子弹脚本的销毁方法（会处理池标记）
            子弹Base 子弹 = 月亮井对象.GetComponent<子弹Base>();
            if (子弹 != null)
            {
                子弹.销毁自己();
            }
            else
            {
                子弹对象池辅助.归还子弹(月亮井对象);
            }
        }
    }
}
