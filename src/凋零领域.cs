/*
 * A damage zone that follows its caster. It destroys itself once the caster is missing, dead or
 * inactive, sits under the revive area, or looks invisible, or once the zone's own position turns
 * NaN. Update only checks these exit conditions and binds the follow component's target to the
 * caster. Damage comes from trigger contact: each opposing collider keeps its own timer and is hit
 * every 0.3 seconds.
 */
using UnityEngine;
using I2.Loc;
using System.Collections.Generic;

public class 凋零领域 : 子弹Base
{
    /// <summary>
    /// Starting at 1 makes the first frame of contact deal damage at once. It is the starting value
    /// of each target's own timer in the zone.
    /// </summary>
    private float 计时器 = 1;
    /// <summary>
    /// Seconds accumulated for each collider touching the zone; entries stay until the next enable.
    /// </summary>
    private readonly Dictionary<Collider2D, float> 目标计时 = new Dictionary<Collider2D, float>();
    private 子弹跟随 跟随组件;
    private SpriteRenderer[] _释放者精灵缓存;

    protected override void OnEnable()
    {
        // Timers are cleared on each enable, so a reused zone treats every target as new and hits
        // it on first contact.
        目标计时.Clear();
        base.OnEnable();
    }

    // Update is called once per frame
    void Update()
    {
        if (this.已销毁)
        {
            return;
        }

        if (释放人 == null || 释放人.transform == null ||
            释放人.状态 == 角色状态.死亡 || 释放人.true_hp <= 0 ||
            !释放人.gameObject.activeInHierarchy || !释放人.gameObject.activeSelf)
        {
            销毁自己();
            return;
        }

        // 兼容玩家死亡后挂在复活区 inactive 节点的情况
        if (层级.Instance != null && 层级.Instance.复活区 != null &&
            释放人.transform.parent == 层级.Instance.复活区)
        {
            销毁自己();
            return;
        }

        // 某些场景会“只隐藏角色、对象本体还active”，做一次兜底判定。
        if (释放者已不可见())
        {
            销毁自己();
            return;
        }

        if (跟随组件 == null)
        {
            跟随组件 = GetComponent<子弹跟随>();
        }
        if (跟随组件 == null)
        {
            销毁自己();
            return;
        }

        if (跟随组件.目标 == null)
        {
            跟随组件.目标 = 释放人.transform;
        }

        if (跟随组件.目标 == null || !跟随组件.目标.gameObject.activeInHierarchy)
        {
            销毁自己();
            return;
        }

        Vector3 当前位置 = transform.position;
        if (float.IsNaN(当前位置.x) || float.IsNaN(当前位置.y) || float.IsNaN(当前位置.z))
        {
            销毁自己();
            return;
        }
    }

    private bool 释放者已不可见()
    {
        // Renderers are gathered once, inactive children included; an empty cache is gathered
        // again on each call.
        if (_释放者精灵缓存 == null || _释放者精灵缓存.Length == 0)
        {
            _释放者精灵缓存 = 释放人 != null
                ? 释放人.GetComponentsInChildren<SpriteRenderer>(true)
                : null;
        }

        if (_释放者精灵缓存 == null || _释放者精灵缓存.Length == 0)
        {
            // 兜底：无精灵信息时不主动销毁
            return false;
        }

        // The caster counts as visible if any active, enabled renderer has alpha above 0.01; if
        // none does, it is treated as hidden.
        for (int i = 0; i < _释放者精灵缓存.Length; i++)
        {
            SpriteRenderer sr = _释放者精灵缓存[i];
            if (sr == null || !sr.gameObject.activeInHierarchy || !sr.enabled)
                continue;
            if (sr.color.a > 0.01f)
                return false;
        }

        return true;
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (释放人 == null) return;
        if ((other.CompareTag("Player") && 释放人.gameObject.CompareTag("Monster"))
            || (other.CompareTag("Monster") && 释放人.gameObject.CompareTag("Player")))
        {
            float 目标时间;
            // A new target starts at 1, already past 0.3, so it is damaged on its first stay
            // frame; after that it resets to 0 and is hit again after 0.3 s.
            if (!目标计时.TryGetValue(other, out 目标时间)) 目标时间 = 计时器;
            目标时间 += Time.deltaTime;
            if (目标时间 >= 0.3f)
            {
                造成伤害(other.GetComponent<character>());
                目标时间 = 0;
            }
            目标计时[other] = 目标时间;
            // The first enemy contact switches a homing zone to straight firing.
            if (this.形态 == 子弹Base.子弹形态.追踪敌人)
            {
                this.形态 = 子弹Base.子弹形态.直接发射;
            }
        }
    }
}
