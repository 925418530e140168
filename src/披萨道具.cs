/*
 * Implements a thrown pizza pickup. On Start it chooses the living player-team member with the
 * lowest HP ratio, then flies in an arc toward that member over 0.8 seconds. It heals the member
 * when the flight ends or when that member's trigger touches it. Healing runs once, uses one of
 * the summoner's pizza stock and destroys the pickup.
 */
using UnityEngine;

public class 披萨道具 : MonoBehaviour
{
    public character 召唤者;
    /// <summary>
    /// Fraction of the target's true_maxHP restored on pickup.
    /// </summary>
    public float 回血比例 = 0.30f;

    private bool 已被拾取;
    private character 目标队友;
    private Vector3 起点;
    private float 飞行时间;
    private const float 总飞行时长 = 0.8f;
    private const float 抛物线高度 = 2f;

    void Start()
    {
        起点 = transform.position;
        目标队友 = 查找生命值最少的队友();
        if (目标队友 == null)
        {
            // With no target, Update does nothing and the pizza stays where it is until it is
            // removed 3 seconds later.
            Destroy(gameObject, 3f);
        }
    }

    void Update()
    {
        if (已被拾取 || 目标队友 == null)
        {
            return;
        }

        飞行时间 += Time.deltaTime;
        // t runs from 0 to 1 over 0.8 seconds. At 0.4 seconds t is 0.5 and the sine term reaches
        // its peak, so the pizza is 2 units above the straight path.
        float t = Mathf.Clamp01(飞行时间 / 总飞行时长);

        // 飞行目标：移动中的队友实时坐标
        Vector3 目标坐标 = 目标队友.transform.position;

        // The end point is read every frame, so the arc bends to follow a moving target.
        Vector3 水平位置 = Vector3.Lerp(起点, 目标坐标, t);
        float 竖直偏移 = 抛物线高度 * Mathf.Sin(t * Mathf.PI);
        transform.position = 水平位置 + Vector3.up * 竖直偏移;

        if (t >= 1f)
        {
            治疗目标();
        }
    }

    character 查找生命值最少的队友()
    {
        if (召唤者 == null || 层级.Instance == null)
        {
            return null;
        }

        character 候选 = null;
        // Starting at 1 with a strict less-than means members at full HP are never chosen. If
        // every member is full, the result is null.
        float 最低比例 = 1f;

        Transform 玩家层 = 层级.Instance.玩家层;
        if (玩家层 != null)
        {
            foreach (Transform 子物体 in 玩家层)
            {
                character 角色组件 = 子物体.GetComponent<character>();
                if (角色组件 == null)
                {
                    continue;
                }

                if (角色组件.角色队伍 != character.队伍.玩家)
                {
                    continue;
                }

                // Skips members with a zero or negative max HP, which also prevents division by
                // zero below.
                if (角色组件.true_maxHP <= 0)
                {
                    continue;
                }

                if (角色组件.状态 == 角色状态.死亡)
                {
                    continue;
                }

                float 血量比例 = (float)角色组件.true_hp / (float)角色组件.true_maxHP;
                if (血量比例 < 最低比例)
                {
                    最低比例 = 血量比例;
                    候选 = 角色组件;
                }
            }
        }

        return 候选;
    }

    void 治疗目标()
    {
        if (已被拾取 || 目标队友 == null)
        {
            return;
        }

        // Setting the flag first makes the trigger path and the arrival path heal only once
        // between them.
        已被拾取 = true;
        // 固定最大生命30%，不受职业加成影响
        long 回复量 = System.Math.Max(1L, character.安全四舍五入到Long(目标队友.true_maxHP * 回血比例));
        目标队友.true_hp = System.Math.Min(目标队友.true_maxHP, 目标队友.true_hp + 回复量);

        // 减少拥有者库存
        if (召唤者 != null)
        {
            // The stock never drops below 0.
            召唤者.披萨库存 = Mathf.Max(0, 召唤者.披萨库存 - 1);
        }

        // 发射飞字
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(目标队友.transform.position, 伤害数字.伤害类型.治疗, 回复量.ToString());
        }

        // 播放治疗特效
        AffixVFXHelper.播放披萨治疗特效(目标队友.transform.position);

        Destroy(gameObject);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (已被拾取)
        {
            return;
        }

        character 角色 = other.GetComponent<character>();
        if (角色 == null || 角色 != 目标队友)
        {
            return;
        }

        治疗目标();
    }
}
