/*
 * Deals five timed hits to enemies near the caster while an effect plays. 释放技能 does nothing on its
 * own, so the sequence runs only when a caller starts 演出 as a coroutine. Before starting it, the
 * caller may set 来源终结技 so that damage is credited to that skill. 演出 spawns the effect, waits 首段延迟,
 * settles one hit every 段间隔, then waits out the rest of 特效时长. Each hit collects the enemies again,
 * so enemies that enter range or die between hits are counted per hit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 纯阳剑：一次释放固定额外结算五段物攻，段间按时间延迟。
/// </summary>
public class 纯阳剑_技能 : SkillBase
{
    [Header("万剑归宗")]
    public GameObject 万剑归宗特效;
    public float 特效时长 = 1.05f;
    public float 首段延迟 = 0.15f;
    public float 段间隔 = 0.2f;

    [System.NonSerialized]
    public SkillBase 来源终结技;

    private static readonly int 段数 = 5;

    public override void 生成主描述()
    {
        主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_纯阳剑描述");
    }

    public override void 使用技能时行为()
    {
    }

    public override IEnumerator 释放技能()
    {
        yield break;
    }

    public IEnumerator 演出()
    {
        // With no caster or enemy layer, no effect is spawned and no damage is dealt.
        if (释放者 == null || 层级.Instance == null || 层级.Instance.敌人层 == null)
        {
            yield break;
        }

        GameObject 特效 = 播放万剑归宗();
        if (首段延迟 > 0f)
        {
            yield return 协程优化工具.等待(首段延迟);
        }

        for (int i = 0; i < 段数; i++)
        {
            结算一段伤害(i);
            if (i < 段数 - 1)
            {
                yield return 协程优化工具.等待(段间隔);
            }
        }

        // With the defaults, 0.15 + 0.2 × 4 = 0.95 s has passed, so 1.05 − 0.95 leaves a 0.1 s
        // wait before cleanup.
        float 结算后等待 = 首段延迟 + 段间隔 * (段数 - 1);
        float 剩余时长 = 特效时长 - 结算后等待;
        if (剩余时长 > 0f)
        {
            yield return 协程优化工具.等待(剩余时长);
        }

        if (特效 != null)
        {
            // The effect also has a scheduled Destroy, so it may already be gone by this point.
            Object.Destroy(特效);
        }
    }

    private GameObject 播放万剑归宗()
    {
        if (万剑归宗特效 == null)
        {
            Debug.LogWarning("[纯阳剑] 未配置万剑归宗特效");
            return null;
        }

        // When there is no bullet layer, the effect is parented to the caster instead.
        Transform parent = 层级.Instance != null && 层级.Instance.子弹层 != null
            ? 层级.Instance.子弹层
            : 释放者.transform;
        Vector3 特效位置 = 计算特效位置();
        bool 飞剑向右 = 计算飞剑方向(特效位置);
        GameObject 特效 = Instantiate(万剑归宗特效, parent);
        特效.transform.position = 特效位置;
        特效.transform.rotation = Quaternion.identity;
        // The local scale is reset to the prefab's own scale after parenting.
        特效.transform.localScale = 万剑归宗特效.transform.localScale;
        特效屏蔽工具.标记为特效根(特效);

        SpriteRenderer sr = 特效.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            // flipX is turned on when the swords travel left.
            sr.flipX = !飞剑向右;
            sr.sortingLayerName = "Default";
            sr.sortingOrder = 层级.限制战斗特效层级(4);
        }

        Animator anim = 特效.GetComponent<Animator>();
        if (anim != null)
        {
            // The animation on layer 0 restarts from time 0.
            anim.Play(0, 0, 0f);
        }

        // The scheduled destroy still removes the effect if 演出 is interrupted before its own
        // cleanup.
        Destroy(特效, 特效时长 + 0.05f);
        return 特效;
    }

    private Vector3 计算特效位置()
    {
        Vector3 释放者位置 = 释放者.transform.position;
        List<character> 敌人列表 = 收集屏幕内敌人();
        if (敌人列表.Count == 0)
        {
            // With no enemies in range, the effect appears 0.2 units above the caster.
            return 释放者位置 + Vector3.up * 0.2f;
        }

        Vector3 敌人中心 = Vector3.zero;
        for (int i = 0; i < 敌人列表.Count; i++)
        {
            敌人中心 += 敌人列表[i].transform.position;
        }

        敌人中心 /= 敌人列表.Count;
        // The anchor sits 55% of the way from the caster to the enemy centroid. For example, a
        // caster at x=0 and a centroid at x=10 give x=5.5, which is then raised 0.15 units.
        Vector3 弯曲锚点 = Vector3.Lerp(释放者位置, 敌人中心, 0.55f);
        return 弯曲锚点 + Vector3.up * 0.15f;
    }

    private bool 计算飞剑方向(Vector3 特效位置)
    {
        List<character> 敌人列表 = 收集屏幕内敌人();
        if (敌人列表.Count > 0)
        {
            // The direction follows the first enemy in child order, not the centroid.
            return 敌人列表[0].transform.position.x >= 释放者.transform.position.x;
        }

        return 特效位置.x >= 释放者.transform.position.x;
    }

    private void 结算一段伤害(int 段索引)
    {
        List<character> 敌人列表 = 收集屏幕内敌人();
        // When no finishing skill is set, damage is credited to this skill.
        东方神话效果辅助.结算纯阳剑额外物攻伤害(来源终结技 != null ? 来源终结技 : this, 敌人列表, 段索引);
    }

    private List<character> 收集屏幕内敌人()
    {
        List<character> 结果 = new List<character>();
        Camera 主相机 = ScreenAdapter.Instance != null && ScreenAdapter.Instance.主相机 != null
            ? ScreenAdapter.Instance.主相机
            : Camera.main;
        // The radius is half the orthographic view width plus 1. For example, size 5 and aspect
        // 16/9 give about 9.89, and with no camera the radius is 8. It is compared with the full
        // 3D distance from the caster.
        float 视野半距 = 主相机 != null ? 主相机.orthographicSize * 主相机.aspect + 1f : 8f;

        for (int i = 0; i < 层级.Instance.敌人层.childCount; i++)
        {
            Transform child = 层级.Instance.敌人层.GetChild(i);
            if (child == null)
            {
                continue;
            }

            character 候选 = child.GetComponent<character>();
            if (候选 == null || 候选.状态 == 角色状态.死亡)
            {
                continue;
            }

            if (Vector3.Distance(释放者.transform.position, 候选.transform.position) > 视野半距)
            {
                continue;
            }

            结果.Add(候选);
        }

        return 结果;
    }
}
