/*
 * Set bonus that keeps one follower summon beside the owner, switching between 小红帽 and 狼人 forms.
 * 初始召唤 creates the first summon and 召唤物死亡 flips the form and respawns it. 更新召唤物行为 pins it above
 * the owner and 驱动召唤物动画 sets its animation. The spawn method fills the summon and its cached
 * components; OnDisable and OnDestroy clear them.
 */
using UnityEngine;
using DG.Tweening;
using I2.Loc;

/// <summary>
/// 黑童话套装专属效果：生成「小红帽/狼人」跟随召唤物，周期行动并驱动移动/待机/攻击三动画。
/// </summary>
public class 黑童话套装 : 套装效果
{
    private const float 小红帽跟随偏移X = 0f;
    private const float 狼人待机偏移X = 0f;
    /// <summary>
    /// Both X offsets are 0, so the summon sits on the owner's x and 0.25 above it; the facing sign
    /// only matters once an X offset is nonzero.
    /// </summary>
    private const float 跟随高度偏移Y = 0.25f;

    [Header("小红帽预制体（仅需SpriteRenderer+Animator）")]
    public GameObject 小红帽预制体;
    [Header("狼人预制体（仅需SpriteRenderer+Animator）")]
    public GameObject 狼人预制体;

    [System.NonSerialized] public GameObject 当前召唤物;
    [System.NonSerialized] public bool 是狼人形态 = false;
    [System.NonSerialized] public float 上次行动时间;
    [System.NonSerialized] public bool 已初始化召唤 = false;
    [System.NonSerialized] private bool 已告警缺失召唤预制体 = false;
    [System.NonSerialized] private Monster 当前召唤物Monster;
    [System.NonSerialized] private Rigidbody2D 当前召唤物RB;
    [System.NonSerialized] private Animator 当前召唤物Animator;

    /// <summary>
    /// Tiers by piece count: 5+ gives 3.0, 4 gives 1.8, 3 gives 1.0, 1–2 give 0.5, 0 gives 0.
    /// </summary>
    public float 获取效果倍率()
    {
        if (套装件数 >= 5) return 3.0f;
        if (套装件数 >= 4) return 1.8f;
        if (套装件数 >= 3) return 1.0f;
        if (套装件数 >= 1) return 0.5f;
        return 0f;
    }

    private const float 行动间隔 = 10f;

    public float 获取行动间隔()
    {
        return 行动间隔;
    }

    public int 计算治疗量()
    {
        if (释放人 == null) return 0;
        // Example: 神圣掌握 200 at 4 pieces gives round(200 × 1.8) = 360.
        return Mathf.RoundToInt(释放人.true_神圣掌握 * 获取效果倍率());
    }

    public int 计算狼人伤害()
    {
        if (释放人 == null) return 0;
        return character.安全四舍五入到Int(
            character.获取安全平均值(释放人.true_最小物理伤害, 释放人.true_最大物理伤害) * 获取效果倍率()
        );
    }

    public void 初始召唤()
    {
        if (套装件数 < 1 || 已初始化召唤 || 释放人 == null)
            return;

        if (当前召唤物 != null)
        {
            已初始化召唤 = true;
            return;
        }

        if (!校验召唤预制体("初始召唤"))
            return;

        // Marked before spawning, so if 生成召唤物 returns early (no 层级 or 宠物层), later calls do not try
        // again until OnDisable clears the flag.
        已初始化召唤 = true;
        是狼人形态 = false;
        生成召唤物(小红帽预制体);
    }

    public void 召唤物死亡()
    {
        if (套装件数 < 1 || !校验召唤预制体("召唤物死亡"))
            return;

        // Each death swaps the form, so summons alternate 小红帽 → 狼人 → 小红帽.
        是狼人形态 = !是狼人形态;
        GameObject 下一预制体 = 是狼人形态 ? 狼人预制体 : 小红帽预制体;
        if (下一预制体 == null)
            return;

        // The old position only places the transform effect; the new summon is created at the
        // follow position.
        Vector3 重建位置 = 当前召唤物 != null ? 当前召唤物.transform.position : 释放人.transform.position;
        if (当前召唤物 != null)
        {
            // Hidden at once and destroyed 0.1 seconds later, while a fresh instance replaces it.
            当前召唤物.SetActive(false);
            Destroy(当前召唤物, 0.1f);
        }

        生成召唤物(下一预制体, 重建位置);
    }

    private bool 校验召唤预制体(string 来源)
    {
        // Both prefabs are required even when only one is about to be used; the error below is
        // logged once per instance.
        bool 已配置 = 小红帽预制体 != null && 狼人预制体 != null;
        if (已配置)
            return true;

        if (!已告警缺失召唤预制体)
        {
            已告警缺失召唤预制体 = true;
            string 拥有者 = 释放人 != null ? 释放人.Cname : "null";
            Debug.LogError($"[黑童话套装] {来源}失败：召唤预制体缺失。拥有者={拥有者}, 小红帽={(小红帽预制体!=null ? "OK" : "NULL")}, 狼人={(狼人预制体!=null ? "OK" : "NULL")}");
        }
        return false;
    }

    private void 生成召唤物(GameObject 预制体, Vector3? 位置 = null)
    {
        if (释放人 == null || 层级.Instance == null || 层级.Instance.宠物层 == null)
            return;

        Vector3 跟随位置 = 计算召唤物跟随位置();
        AffixVFXHelper.播放形态变换特效(位置 ?? 跟随位置, 是狼人形态);
        GameObject 召唤物 = Object.Instantiate(预制体, 跟随位置, Quaternion.identity, 层级.Instance.宠物层);
        // Kept inactive while physics, Monster fields and stats are set, and activated right
        // before 应用宠物.
        召唤物.SetActive(false);

        // Magnitude comes from the prefab and the sign from the owner's facing: facing left with
        // prefab scale 2 gives x = −2.
        float 角色缩放 = Mathf.Abs(预制体.transform.localScale.x);
        bool 朝向右 = 释放人.朝向右;

        Rigidbody2D rb = 召唤物.GetComponent<Rigidbody2D>();
        if (rb == null)
            rb = 召唤物.AddComponent<Rigidbody2D>();
        // Kinematic, gravity-free and trigger-only, since its position is written directly on each
        // update rather than moved by physics.
        rb.bodyType = RigidbodyType2D.Kinematic;
        rb.gravityScale = 0;
        rb.constraints = RigidbodyConstraints2D.FreezeRotation;

        CapsuleCollider2D 碰撞体 = 召唤物.GetComponent<CapsuleCollider2D>();
        if (碰撞体 == null)
            碰撞体 = 召唤物.AddComponent<CapsuleCollider2D>();
        碰撞体.isTrigger = true;

        Monster 怪物组件 = 召唤物.GetComponent<Monster>();
        if (怪物组件 == null)
            怪物组件 = 召唤物.AddComponent<Monster>();

        怪物组件.主人 = 释放人;
        怪物组件.宠物主人 = 释放人;
        怪物组件.类型 = character.角色类型.宠物;
        怪物组件.角色队伍 = character.队伍.玩家;
        怪物组件.模式 = character.动画模式.原生;
        怪物组件.使用自定义行为状态机 = false;
        怪物组件.生存时间 = 9999f;
        怪物组件.level = 释放人.level;
        怪物组件.rb = rb;
        怪物组件.Cname = 是狼人形态 ? "狼人" : "小红帽";
        怪物组件.召唤技能名 = "黑童话套装";
        怪物组件.缩放 = 角色缩放;
        怪物组件.朝向右 = 朝向右;

        召唤物.transform.localScale = new Vector3(朝向右 ? 角色缩放 : -角色缩放, 角色缩放, 角色缩放);

        召唤物.tag = "Player";
        召唤物.layer = 层级.Instance.宠物层.gameObject.layer;

        // Max HP and move speed are copied from the owner at spawn time; HP starts full.
        怪物组件.true_maxHP = 释放人.true_maxHP;
        怪物组件.true_hp = 怪物组件.true_maxHP;
        怪物组件.true_移动速度 = 释放人.true_移动速度;
        怪物组件.移动速度 = 怪物组件.true_移动速度;
        怪物组件.hp = 怪物组件.true_hp;
        怪物组件.maxhp = 怪物组件.true_maxHP;
        怪物组件.生存时间 = 9999f;
        怪物组件.允许行为 = false;
        怪物组件.状态 = 角色状态.闲置;
        怪物组件.目标层 = 层级.Instance.敌人层;

        召唤物.SetActive(true);
        怪物组件.应用宠物();

        当前召唤物 = 召唤物;
        当前召唤物Monster = 怪物组件;
        当前召唤物RB = rb;
        当前召唤物Animator = 召唤物.GetComponent<Animator>();
    }

    public void 更新召唤物行为(float deltaTime)
    {
        if (当前召唤物 == null || 释放人 == null || 当前召唤物Monster == null || 当前召唤物RB == null)
            return;

        Monster 怪物 = 当前召唤物Monster;
        角色状态 当前状态 = 怪物.状态;
        if (当前状态 == 角色状态.死亡)
            return;

        // 套装特效召唤物不参与角色大脑/技能系统
        怪物.使用自定义行为状态机 = false;
        怪物.允许行为 = false;

        // Snapped to the follow position with zero velocity and forced idle on each call, so it
        // never roams on its own.
        当前召唤物.transform.position = 计算召唤物跟随位置();
        当前召唤物RB.linearVelocity = Vector2.zero;
        怪物.状态 = 角色状态.闲置;
    }

    private Vector3 计算召唤物跟随位置()
    {
        if (释放人 == null)
            return Vector3.zero;

        float X偏移 = 是狼人形态 ? 狼人待机偏移X : 小红帽跟随偏移X;
        float 朝向系数 = 释放人.朝向右 ? 1f : -1f;

        return new Vector3(
            释放人.transform.position.x + X偏移 * 朝向系数,
            释放人.transform.position.y + 跟随高度偏移Y,
            释放人.transform.position.z
        );
    }

    public void 驱动召唤物动画(bool 正在行动)
    {
        if (当前召唤物 == null || 当前召唤物Animator == null)
            return;

        Animator anim = 当前召唤物Animator;

        // Acting: the wolf stops walking and fires attack, the hood walks. Not acting: walking
        // stops for both forms.
        if (正在行动)
        {
            if (是狼人形态)
            {
                anim.SetBool("walk", false);
                anim.SetTrigger("attack");
            }
            else
            {
                anim.SetBool("walk", true);
            }
        }
        else
        {
            anim.SetBool("walk", false);
        }
    }

    /// <summary>
    /// Clearing 已初始化召唤 lets the next 初始召唤 after re-enabling spawn a new 小红帽.
    /// </summary>
    void OnDisable()
    {
        if (当前召唤物 != null)
        {
            Destroy(当前召唤物);
            当前召唤物 = null;
        }
        当前召唤物Monster = null;
        当前召唤物RB = null;
        当前召唤物Animator = null;
        已初始化召唤 = false;

        StopAllCoroutines();
    }

    void OnDestroy()
    {
        if (当前召唤物 != null)
        {
            Destroy(当前召唤物);
            当前召唤物 = null;
        }
        当前召唤物Monster = null;
        当前召唤物RB = null;
        当前召唤物Animator = null;

        StopAllCoroutines();
    }

    public override void 主描述刷新()
    {
        string 模板 = LocalizationManager.GetTranslation("套装_黑童话_基础");
        主描述 = 模板 ?? string.Empty;
    }

    public override void 三件效果()
    {
        string 模板 = LocalizationManager.GetTranslation("套装_黑童话_成长");
        // The numbers 100, 180 and 300 are the 3-, 4- and 5-piece multipliers (1.0, 1.8, 3.0) as
        // percentages.
        三件描述 = string.Format(模板 ?? string.Empty, 100);
    }

    public override void 四件效果()
    {
        string 模板 = LocalizationManager.GetTranslation("套装_黑童话_成长");
        四件描述 = string.Format(模板 ?? string.Empty, 180);
    }

    public override void 五件效果()
    {
        string 模板 = LocalizationManager.GetTranslation("套装_黑童话_成长");
        五件描述 = string.Format(模板 ?? string.Empty, 300);
    }
}
