/*
 * A homing crescent projectile that damages each enemy at most once and removes itself after 3
 * seconds. Each frame Update checks its lifetime and retargets on a 0.12 s throttle when the
 * current target is gone. It then turns toward the target, or circles when there is none, adds a
 * sideways wobble, and lets a leash bend it back toward the caster. Collision runs every 0.05 s as
 * a squared-distance scan of 层级.Instance.敌人层. A hit computes damage after defence, records it,
 * shows a number and effect, and then kills or hurts the enemy. 初始化 must run first to set the
 * angle, caster, multiplier and timers.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class 月牙弹幕控制 : MonoBehaviour
{
    private float _角度;
    private float _伤害倍率;
    private character _施法者;
    private 月亮套装 _套装;
    private Transform _目标;
    private float _创建时间;
    private float _下次寻敌时间;
    private float _下次碰撞检测时间;
    private float _速度 = 2.2f;
    private float _追踪强度 = 1.2f;
    private float _生存时间 = 3f;
    /// <summary>
    /// Instance IDs of enemies already hit. Both the target search and the collision check skip
    /// them, so one projectile hits each enemy only once.
    /// </summary>
    private HashSet<int> _已命中敌人 = new HashSet<int>();

    private const float 寻敌间隔 = 0.12f;
    private const float 碰撞检测间隔 = 0.05f;
    private const float 碰撞半径 = 0.05f;
    /// <summary>
    /// Squared thresholds let distance checks use sqrMagnitude without a square root.
    /// </summary>
    private const float 碰撞半径平方 = 碰撞半径 * 碰撞半径;
    private const float 最大活动距离 = 1.1f;
    private const float 最大活动距离平方 = 最大活动距离 * 最大活动距离;

    public void 初始化(float 初始角度, float 伤害倍率, character 施法者, 月亮套装 套装)
    {
        _角度 = 初始角度;
        _伤害倍率 = 伤害倍率;
        _施法者 = 施法者;
        _套装 = 套装;
        _创建时间 = Time.time;
        _下次寻敌时间 = Time.time;
        // Both timers start at the current time, so the first frame searches and checks at once.
        _下次碰撞检测时间 = Time.time;
    }

    void Update()
    {
        if (Time.time - _创建时间 > _生存时间)
        {
            消失();
            return;
        }

        // Retargets only when the target is missing or inactive. The throttle limits full scans of
        // the enemy layer to about eight per second.
        if (_目标 == null || !_目标.gameObject.activeInHierarchy)
        {
            if (Time.time >= _下次寻敌时间)
            {
                _目标 = 寻找最近敌人();
                _下次寻敌时间 = Time.time + 寻敌间隔;
            }
        }

        if (_目标 != null)
        {
            Vector3 方向 = (_目标.position - transform.position).normalized;
            float 目标角度 = Mathf.Atan2(方向.y, 方向.x) * Mathf.Rad2Deg;
            // A turn rate of 1.2 × deltaTime closes about 2% of the angle gap per frame at 60 fps,
            // which gives wide curving arcs.
            _角度 = Mathf.LerpAngle(_角度, 目标角度, _追踪强度 * Time.deltaTime);
        }
        else
        {
            // With no target it turns 180°/s, one loop every 2 s. At speed 2.2 that is a circle of
            // about 0.7 units radius.
            _角度 += 180f * Time.deltaTime;
        }

        Vector3 移动方向 = new Vector3(
            Mathf.Cos(_角度 * Mathf.Deg2Rad),
            Mathf.Sin(_角度 * Mathf.Deg2Rad),
            0f
        );
        transform.position += 移动方向 * _速度 * Time.deltaTime;
        transform.rotation = Quaternion.Euler(0, 0, _角度);

        // 轻微扭腰摆动
        float 摆动 = Mathf.Sin(Time.time * 8f) * 0.1f;
        // This vector is perpendicular to travel. The sine adds a sideways drift of at most ±0.1
        // units/s.
        Vector3 侧向 = new Vector3(-移动方向.y, 移动方向.x, 0f);
        transform.position += 侧向 * 摆动 * Time.deltaTime;

        // The leash runs after movement, so it corrects this frame's position.
        限制在释放者身边();

        if (Time.time >= _下次碰撞检测时间)
        {
            _下次碰撞检测时间 = Time.time + 碰撞检测间隔;
            检测敌人碰撞();
        }
    }

    private void 限制在释放者身边()
    {
        if (_施法者 == null) return;
        Vector3 偏离 = _施法者.transform.position - transform.position;
        float 偏离平方 = 偏离.sqrMagnitude;

        // Beyond 1.1 units it steers hard (8 × deltaTime) and also moves straight back at 1.8 ×
        // speed, which is 3.96 units/s.
        if (偏离平方 > 最大活动距离平方)
        {
            Vector3 拉回方向 = 偏离.normalized;
            float 拉回角度 = Mathf.Atan2(拉回方向.y, 拉回方向.x) * Mathf.Rad2Deg;
            _角度 = Mathf.LerpAngle(_角度, 拉回角度, 8f * Time.deltaTime);
            transform.position += 拉回方向 * (_速度 * 1.8f) * Time.deltaTime;
        }
        else if (偏离平方 > 最大活动距离平方 * 0.64f)
        {
            // Between 0.88 units (0.8 × 1.1) and 1.1 units it only steers gently, with no extra
            // movement.
            Vector3 拉回方向 = 偏离.normalized;
            float 拉回角度 = Mathf.Atan2(拉回方向.y, 拉回方向.x) * Mathf.Rad2Deg;
            _角度 = Mathf.LerpAngle(_角度, 拉回角度, 2.5f * Time.deltaTime);
        }
    }

    private Transform 寻找最近敌人()
    {
        Transform 敌人层 = 层级.Instance?.敌人层;
        if (敌人层 == null) return null;

        Transform 最近 = null;
        float 最近距离 = float.MaxValue;
        Vector3 当前位置 = transform.position;

        for (int i = 0; i < 敌人层.childCount; i++)
        {
            Transform child = 敌人层.GetChild(i);
            if (child == null || !child.gameObject.activeInHierarchy) continue;

            character 敌人 = child.GetComponent<character>();
            // Skips dead enemies and those this projectile has already hit.
            if (敌人 == null || 敌人.true_hp <= 0) continue;
            if (_已命中敌人.Contains(敌人.GetInstanceID())) continue;

            float 距离 = (child.position - 当前位置).sqrMagnitude;
            if (距离 < 最近距离)
            {
                最近距离 = 距离;
                最近 = child;
            }
        }

        return 最近;
    }

    private void 检测敌人碰撞()
    {
        Transform 敌人层 = 层级.Instance?.敌人层;
        if (敌人层 == null) return;

        Vector3 当前位置 = transform.position;

        for (int i = 0; i < 敌人层.childCount; i++)
        {
            Transform child = 敌人层.GetChild(i);
            if (child == null || !child.gameObject.activeInHierarchy) continue;

            character 敌人 = child.GetComponent<character>();
            if (敌人 == null || 敌人.true_hp <= 0) continue;

            int 敌人ID = 敌人.GetInstanceID();
            if (_已命中敌人.Contains(敌人ID)) continue;

            float 距离 = (child.position - 当前位置).sqrMagnitude;
            // A hit needs the enemy's centre within 0.05 units.
            if (距离 < 碰撞半径平方)
            {
                命中敌人(敌人);
                _已命中敌人.Add(敌人ID);
                // Clearing the target and resetting the search time makes the next frame pick a
                // new enemy. The break limits each check to one hit.
                _目标 = null;
                _下次寻敌时间 = Time.time;
                break;
            }
        }
    }

    private void 命中敌人(character 敌人)
    {
        if (_施法者 == null || 敌人 == null) return;

        // Raw damage is (max physical + max magic) × multiplier. For example, (100 + 50) × 0.8
        // gives 120.
        int 原始伤害 = character.安全四舍五入到Int((double)(_施法者.最大物理伤害 + _施法者.最大魔法伤害) * (double)_伤害倍率);
        int 最终伤害 = character.计算防御后伤害(敌人, 原始伤害, _施法者, 150f);
        // Nothing is recorded or shown when defence leaves no damage.
        if (最终伤害 <= 0) return;

        SkillBase 技能 = _施法者?.当前待施法技能;
        // Credits the damage to the caster's pending skill name, or to "月牙弹幕" when there is none.
        string 技能名 = (技能 != null && !string.IsNullOrEmpty(技能.技能名))
            ? 技能.技能名
            : "月牙弹幕";

        伤害统计工具.记录伤害(_施法者, 敌人, 最终伤害, 技能名, false, 技能, 0, null, character.职业.刺客, null);

        long 新血量 = 敌人.true_hp - 最终伤害;
        // Clamps health at zero.
        敌人.true_hp = 新血量 < 0 ? 0 : 新血量;

        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(敌人.transform.position, 伤害数字.伤害类型.紫色, 最终伤害.ToString());
        }
        播放命中特效(敌人.transform.position);

        // The death path sets the killer and returns, so only survivors play the hurt reaction.
        if (敌人.true_hp <= 0)
        {
            敌人.凶手 = _施法者;
            敌人.开始死亡();
            return;
        }
        敌人.开始受伤();
    }

    private void 播放命中特效(Vector3 位置)
    {
        // The flash is parented to the bullet layer while keeping its world position. It grows
        // from 0.023 to 0.10 while fading over 0.42 s, then destroys itself.
        GameObject 特效 = new GameObject("月牙命中特效");
        Transform 子弹层 = 层级.Instance != null ? 层级.Instance.子弹层 : null;
        if (子弹层 != null)
        {
            特效.transform.SetParent(子弹层, true);
            特效.layer = 子弹层.gameObject.layer;
        }
        特效.transform.position = 位置;

        SpriteRenderer sr = 特效.AddComponent<SpriteRenderer>();
        sr.sprite = BOSS_VFX辅助.获取圆形精灵();
        sr.color = new Color(0.88f, 0.96f, 1f, 0.42f);
        sr.sortingOrder = 16;

        特效.transform.localScale = Vector3.one * 0.023f;
        特效.transform.DOScale(0.10f, 0.42f).SetEase(Ease.OutSine).SetLink(特效);
        sr.DOFade(0f, 0.42f).SetLink(特效).OnComplete(() => Destroy(特效));

        // 少量月光粒子
        int 粒子数 = 2;
        for (int i = 0; i < 粒子数; i++)
        {
            GameObject 粒子 = new GameObject("月光粒子");
            if (子弹层 != null)
            {
                粒子.transform.SetParent(子弹层, true);
                粒子.layer = 子弹层.gameObject.layer;
            }
            粒子.transform.position = 位置;

            SpriteRenderer psr = 粒子.AddComponent<SpriteRenderer>();
            psr.sprite = BOSS_VFX辅助.获取圆形精灵();
            psr.color = new Color(0.85f, 0.95f, 1f, 0.32f);
            psr.sortingOrder = 15;

            粒子.transform.localScale = Vector3.one * 0.005f;
            // Each particle moves 0.09 units in a random direction over 0.5 s while fading.
            Vector2 随机方向 = UnityEngine.Random.insideUnitCircle.normalized;
            粒子.transform.DOMove(位置 + (Vector3)随机方向 * 0.09f, 0.5f)
                .SetEase(Ease.OutSine).SetLink(粒子);
            psr.DOFade(0f, 0.5f).SetLink(粒子).OnComplete(() => Destroy(粒子));
        }
    }

    private void 消失()
    {
        // Without a SpriteRenderer the object is destroyed at once. Otherwise it fades for 0.2 s
        // first, and SetLink drops the fade if the object dies sooner.
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            sr.DOFade(0f, 0.2f).SetLink(gameObject).OnComplete(() =>
                Destroy(gameObject));
            return;
        }
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        DOTween.Kill(transform);

        // 清理动态创建的拖尾材质
        TrailRenderer trail = GetComponent<TrailRenderer>();
        // Uses sharedMaterial so that reading the property does not create another material
        // instance.
        if (trail != null && trail.sharedMaterial != null)
        {
            Destroy(trail.sharedMaterial);
            trail.sharedMaterial = null;
        }
    }
}
