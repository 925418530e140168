/*
 * Decides which characters a bullet damages and sends each accepted hit to 命中角色. Trigger enter,
 * trigger stay, collision enter and manual overlap scans all go through 尝试处理命中. That method
 * resolves the caster, drops dead targets and targets outside the hittable layers, checks
 * hostility, and records the target. Most skills record a target in 已命中目标 once, while 雷电领域 counts
 * up to three hits per target in 雷电领域命中次数. Flame rain scans the opposing character layer or a
 * circle overlap and then switches its own collider off. Every scan loop stops as soon as 已销毁 is
 * set or 穿透 reaches zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class 子弹Base : MonoBehaviour
{
    /// <summary>
    /// Moves an orbiting bullet around 释放人 each frame, and destroys the bullet if there is no
    /// caster. The angle grows by 子弹速度 radians per second, so speed 3 over a 0.016 s frame adds
    /// 0.048.
    /// </summary>
    private void OrbitAround()
    {
        try
        {
            if (释放人 == null || 释放人.transform == null)
            {
                销毁自己();
                return;
            }
            if (transform == null) return;
            // 更新环绕角度（立即生效）
            环绕初始角度 += Time.deltaTime * 子弹速度;
            // 计算偏移（使用cos/sin自动保持固定半径）
            Vector2 direction = new Vector2(
                Mathf.Cos(环绕初始角度),
                Mathf.Sin(环绕初始角度)
            );
            // The anchor offset and a 0.2 upward lift are added before the whole offset is scaled
            // by the scene scale.
            Vector2 offset = (direction * 环绕半径) + (Vector2)释放人.锚点偏移;
            offset.y += 0.2f;

            // 应用场景缩放
            float sceneScale = 获取缓存场景缩放();

            cachedTransform.position = (Vector2)释放人.transform.position + offset * sceneScale;
            // 旋转朝向
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            // The bullet faces along the radius, pointing away from the caster.
            cachedTransform.rotation = Quaternion.Euler(0, 0, angle);
        }
        catch (Exception)
        {
            // Any exception switches the bullet to straight firing, so it stops orbiting instead
            // of failing again every frame.
            形态 = 子弹形态.直接发射; // 防止环绕崩溃
        }
    }



    // 剑圣穿梭刀：命中后把穿透回满并重置命中计数，使子弹再次飞往场上唯一目标。
    public bool 尝试剑圣穿梭()
    {
        // Returns false once the shuttle count is used up or the bullet is destroyed, and each
        // success uses one.
        if (剑圣穿梭剩余 <= 0 || 已销毁) return false;
        剑圣穿梭剩余--;
        // If 原始穿透 is zero or less it becomes 1, so the bullet can always land at least one more
        // hit.
        穿透 = 原始穿透 <= 0 ? 1 : 原始穿透;
        已命中目标.Clear();
        雷电领域命中次数.Clear();
        return true;
    }

    /// <summary>火焰雨：优先按目标角色层批量判定命中，没有目标层时按落点重叠检测。</summary>
    private void 火焰雨批量命中()
    {
        if (释放人 == null || 已销毁) return;
        // The collider is looked up once and then cached.
        Collider2D col = _缓存自身碰撞体 = _缓存自身碰撞体 != null ? _缓存自身碰撞体 : GetComponent<Collider2D>();
        float 检测半径 = 获取火焰雨检测半径(col);
        接管火焰雨物理触发器(col);

        // The layer-based check is used first, and the overlap scan is only a fallback when there
        // is no target layer.
        Transform 目标层 = 获取火焰雨目标层(释放人);
        if (目标层 != null)
        {
            火焰雨按角色层批量命中(目标层, 检测半径);
            return;
        }

        // The non-alloc overlap fills the shared buffer, and colliders beyond the buffer length
        // are not returned.
        int n = Physics2D.OverlapCircleNonAlloc(transform.position, 检测半径, _落点命中缓存);
        for (int i = 0; i < n; i++)
        {
            Collider2D other = _落点命中缓存[i];
            if (已销毁 || 穿透 <= 0) break;
            if (other == null || other.gameObject == gameObject) continue;
            // Overlapping bullets are never treated as targets.
            if (other.GetComponent<子弹Base>() != null) continue;
            尝试处理命中(other);
        }
    }

    private float 获取火焰雨检测半径(Collider2D col)
    {
        // The radius is computed once as the larger collider extent with a floor of 0.5, so
        // extents (0.3, 0.8) give 0.8.
        if (火焰雨缓存检测半径 > 0f) return 火焰雨缓存检测半径;
        火焰雨缓存检测半径 = col == null
            ? 0.5f
            : Mathf.Max(col.bounds.extents.x, col.bounds.extents.y, 0.5f);
        return 火焰雨缓存检测半径;
    }

    private void 接管火焰雨物理触发器(Collider2D col)
    {
        // This flag makes the takeover run only once per bullet.
        if (火焰雨已接管物理触发器) return;
        火焰雨已接管物理触发器 = true;
        if (col != null && gameObject.activeInHierarchy)
            StartCoroutine(延迟关闭火焰雨物理触发器(col));
    }

    private IEnumerator 延迟关闭火焰雨物理触发器(Collider2D col)
    {
        // Waits one frame, then turns the collider off only if the bullet is still alive and still
        // belongs to 火焰雨.
        yield return null;
        if (!已销毁 && col != null && 父技能 != null && 父技能.技能名 == "火焰雨")
            col.enabled = false;
    }

    private Transform 获取火焰雨目标层(character 施法者)
    {
        if (施法者 == null || 层级.Instance == null) return null;
        // A player caster targets the enemy layer, and every other team targets the player layer.
        return 施法者.角色队伍 == character.队伍.玩家
            ? 层级.Instance.敌人层
            : 层级.Instance.玩家层;
    }

    /// <summary>按子弹与目标层中各角色的距离判定命中。</summary>
    private void 火焰雨按角色层批量命中(Transform 目标层, float 检测半径)
    {
        Vector3 落点 = transform.position;
        for (int i = 0; i < 目标层.childCount; i++)
        {
            if (已销毁 || 穿透 <= 0) break;
            Transform child = 目标层.GetChild(i);
            if (child == null) continue;
            character vic = child.GetComponent<character>();
            if (vic == null) continue;
            if (vic.状态 == 角色状态.死亡 || vic.true_hp <= 0) continue;
            if (!是敌对关系(释放人, vic)) continue;

            // A hit needs the centres to be within the bullet radius plus the character radius, so
            // 0.5 + 0.35 = 0.85. The comparison uses squared lengths.
            float 角色半径 = 0.35f;
            Collider2D 角色碰撞体 = vic.GetComponent<Collider2D>();
            if (角色碰撞体 != null)
                角色半径 = Mathf.Max(角色半径, 角色碰撞体.bounds.extents.x, 角色碰撞体.bounds.extents.y);

            float 允许距离 = 检测半径 + 角色半径;
            if ((vic.transform.position - 落点).sqrMagnitude > 允许距离 * 允许距离) continue;

            // Each character can be hit only once until the hit record is cleared.
            int id = vic.GetInstanceID();
            if (已命中目标.Contains(id)) continue;
            已命中目标.Add(id);
            命中角色(vic);
        }
    }

    /// <summary>
    /// Public entry for a landing check. It uses the same scan as the flame-rain fallback, but
    /// recomputes the radius on each call.
    /// </summary>
    public void 强制落点命中检测()
    {
        Collider2D col = GetComponent<Collider2D>();
        float 检测半径 = col != null
            ? Mathf.Max(col.bounds.extents.x, col.bounds.extents.y, 0.5f)
            : 0.5f;
        int n = Physics2D.OverlapCircleNonAlloc(transform.position, 检测半径, _落点命中缓存);
        for (int i = 0; i < n; i++)
        {
            Collider2D other = _落点命中缓存[i];
            if (已销毁 || 穿透 <= 0) break;
            if (other == null || other.gameObject == gameObject) continue;
            if (other.GetComponent<子弹Base>() != null) continue;
            尝试处理命中(other);
        }
    }

    /// <summary>
    /// The caster is resolved from 释放人 first, then the parent skill's caster, then 归属玩家.
    /// </summary>
    private character 获取命中判定施法者()
    {
        if (释放人 != null) return 释放人;
        if (父技能 != null && 父技能.释放者 != null) return 父技能.释放者;
        // 子弹脚本上挂载的归属
        if (归属玩家 != null) return 归属玩家;
        return null;
    }

    private static bool 是敌对关系(character 攻击方, character 受击方)
    {
        if (攻击方 == null || 受击方 == null) return false;
        // An NPC is never hostile in either direction.
        if (攻击方.角色队伍 == character.队伍.NPC || 受击方.角色队伍 == character.队伍.NPC) return false;
        // 降智的怪物之间可以互殴
        if (攻击方.角色队伍 == character.队伍.怪物 && 受击方.角色队伍 == character.队伍.怪物 && 攻击方 != 受击方
            && 攻击方.愚者降智可互殴())
            return true;
        // Apart from a dazed monster hitting another monster, only different teams are hostile.
        return 攻击方.角色队伍 != 受击方.角色队伍;
    }

    private static character 获取重叠命中的有效角色(Collider2D col)
    {
        if (col == null) return null;
        character vic = col.GetComponent<character>();
        if (vic == null) vic = col.GetComponentInParent<character>();
        if (vic == null || vic.状态 == 角色状态.死亡 || vic.true_hp <= 0) return null;
        return vic;
    }

    /// <summary>
    /// 判断场上是否仅剩一个存活的敌对目标。
    /// </summary>
    private bool 场上仅剩一个敌对目标(character 施法者)
    {
        // Returns true only for exactly one living hostile target, and stops counting at the
        // second.
        if (施法者 == null || 层级.Instance == null) return false;
        Transform 目标层 = 施法者.角色队伍 == character.队伍.玩家
            ? 层级.Instance.敌人层
            : 层级.Instance.玩家层;
        if (目标层 == null) return false;

        int count = 0;
        for (int i = 0; i < 目标层.childCount; i++)
        {
            character vic = 目标层.GetChild(i).GetComponent<character>();
            if (vic == null || vic.状态 == 角色状态.死亡 || vic.true_hp <= 0) continue;
            if (!是敌对关系(施法者, vic)) continue;
            count++;
            if (count > 1) return false;
        }
        return count == 1;
    }

    /// <summary>
    /// Puts the bullet just outside the target, on the line from the bullet to the target, then
    /// aims its velocity and rotation at the target.
    /// </summary>
    private void 剑圣单目标校准回打(character 当前目标)
    {
        if (当前目标 == null) return;

        Vector2 方向 = (Vector2)(当前目标.transform.position - transform.position);
        // If the bullet sits on the target's centre, it uses the current velocity direction, or
        // right if it is not moving.
        if (方向.sqrMagnitude < 0.0001f)
            方向 = rb2d != null && rb2d.linearVelocity.sqrMagnitude > 0.0001f
                ? rb2d.linearVelocity.normalized
                : Vector2.right;
        else
            方向.Normalize();

        // 把子弹放到目标体表外侧，并朝目标方向重设速度与朝向。
        float 间距 = 0.25f;
        // The gap is 0.25 plus both largest extents, so 0.25 + 0.2 + 0.5 = 0.95.
        Collider2D 自身碰撞体 = GetComponent<Collider2D>();
        if (自身碰撞体 != null)
            间距 += Mathf.Max(自身碰撞体.bounds.extents.x, 自身碰撞体.bounds.extents.y);
        Collider2D 目标碰撞体 = 当前目标.GetComponent<Collider2D>();
        if (目标碰撞体 == null)
            目标碰撞体 = 当前目标.GetComponentInChildren<Collider2D>();
        if (目标碰撞体 != null)
            间距 += Mathf.Max(目标碰撞体.bounds.extents.x, 目标碰撞体.bounds.extents.y);

        transform.position = 当前目标.transform.position - (Vector3)(方向 * 间距);

        // Keeps the rigidbody's current speed if it is moving, otherwise uses 子弹速度 or 2, and never
        // goes below 0.2.
        float 速度 = 子弹速度 > 0 ? 子弹速度 : 2f;
        if (rb2d != null)
        {
            if (rb2d.linearVelocity.sqrMagnitude > 0.0001f)
                速度 = rb2d.linearVelocity.magnitude;
            rb2d.linearVelocity = 方向 * Mathf.Max(0.2f, 速度);
        }

        float angle = Mathf.Atan2(方向.y, 方向.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(0, 0, angle);
    }

    // 统一命中入口：直接命中子弹碰撞器 / 重叠检测 / OnCollision 兜底共用。
    private void 尝试处理命中(Collider2D other)
    {
        // No hits are handled while 命中后物理堆叠中 is set.
        if (已销毁 || _命中后物理堆叠中 || other == null) return;

        character 施法者 = 获取命中判定施法者();
        if (施法者 == null) return;

        character vic = other.GetComponent<character>();
        if (vic == null) vic = other.GetComponentInParent<character>();
        if (vic == null) return;
        if (vic.状态 == 角色状态.死亡 || vic.true_hp <= 0) return;
        // Only characters whose direct parent is the player, enemy or pet layer can be hit.
        if (!位于可受击层级(vic.transform)) return;

        int id = vic.GetInstanceID();
        // 雷电领域 allows three hits per target, and every other skill allows one.
        bool 雷电领域模式 = 父技能 != null && 父技能.技能名 == "雷电领域";
        if (雷电领域模式)
        {
            if (雷电领域命中次数.TryGetValue(id, out int 已命中次数) && 已命中次数 >= 3)
                return;
        }
        else if (已命中目标.Contains(id))
            return;

        bool 敌对 = 是敌对关系(施法者, vic);
        // A Player/Monster tag pair is also accepted, even when the team check says the two sides
        // are not hostile.
        bool 兼容旧玩家敌方规则 = other.CompareTag("Player") && 施法者.gameObject.CompareTag("Monster")
                               || other.CompareTag("Monster") && 施法者.gameObject.CompareTag("Player");

        if (!(敌对 || 兼容旧玩家敌方规则)) return;
        // While 允许释放技能计时 is positive, the hit is rejected before anything is recorded.
        if (允许释放技能计时 > 0f) return;

        // The hit is recorded before 命中角色 runs, so the same target cannot be counted twice in a
        // row.
        if (雷电领域模式)
        {
            int 命中次数 = 1;
            if (雷电领域命中次数.TryGetValue(id, out int 已有次数))
                命中次数 = 已有次数 + 1;
            雷电领域命中次数[id] = 命中次数;
        }
        else
            已命中目标.Add(id);
        // A missing 释放人 is filled in from the fallback caster.
        if (释放人 == null) 释放人 = 施法者;
        命中角色(vic);
    }

    private static bool 位于可受击层级(Transform 目标)
    {
        层级 层 = 层级.Instance;
        if (层 == null) return false;
        Transform parent = 目标 != null ? 目标.parent : null;
        return parent == 层.玩家层 || parent == 层.敌人层 || parent == 层.宠物层;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        try
        {
            // Exceptions from hit handling are swallowed so the physics callback never throws.
            尝试处理命中(other);
        }
        catch (Exception) { }
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        try
        {
            if (父技能 == null) return;
            string n = 父技能.技能名;
            // 雷电领域不走持续判定；只有木桩与火焰雨需要持续触发命中。
            if (n == "雷电领域") return;
            // Checks for a wooden-stake component on the collider or on any of its parents.
            bool 目标含木桩组件 = other != null
                && (other.GetComponent<木桩>() != null || other.GetComponentInParent<木桩>() != null);
            if (!目标含木桩组件 && n != "火焰雨") return;
            尝试处理命中(other);
        }
        catch (Exception) { }
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        try
        {
            if (已销毁 || other == null || other.gameObject == null) return;
            // Collisions are ignored when no caster can be resolved.
            if (获取命中判定施法者() == null) return;
            尝试处理命中(other.collider);
        }
        catch (Exception) { }
    }
}
