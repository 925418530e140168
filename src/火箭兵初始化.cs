/*
 * In Awake, sets up its own GameObject as a monster. It gets the Monster tag, layer 6, a dynamic
 * Rigidbody2D with gravity, frozen rotation and continuous collision detection, and a
 * CapsuleCollider2D. A Monster component is found or added, then filled with the name, team, type,
 * serialized lifetime, experience, growth and quality, and the normal attack taken from a prefab.
 * Its combat skill, ultimate and passive are cleared.
 */
using UnityEngine;

public class 火箭兵初始化 : MonoBehaviour
{
    [SerializeField]
    private float 生存时间 = 20f;

    [SerializeField]
    private int 掉落经验 = 1;

    [SerializeField]
    private float 基础成长 = 1.2f;

    [SerializeField]
    private int 品质 = 1;

    [SerializeField]
    private GameObject 普攻技能预制体;

    private void Awake()
    {
        base.gameObject.tag = "Monster";
        base.gameObject.layer = 6;

        Rigidbody2D rigidbody = base.GetComponent<Rigidbody2D>();
        if (rigidbody == null)
        {
            // Existing components are reused and only missing ones are added, so settings on a
            // prefab survive except for the values overwritten below.
            rigidbody = base.gameObject.AddComponent<Rigidbody2D>();
        }

        rigidbody.bodyType = RigidbodyType2D.Dynamic;
        rigidbody.gravityScale = 1f;
        rigidbody.constraints = RigidbodyConstraints2D.FreezeRotation;
        rigidbody.collisionDetectionMode = CollisionDetectionMode2D.Continuous;

        CapsuleCollider2D collider = base.GetComponent<CapsuleCollider2D>();
        if (collider == null)
        {
            // A newly added collider keeps its default size.
            base.gameObject.AddComponent<CapsuleCollider2D>();
        }

        Monster monster = base.GetComponent<Monster>();
        if (monster == null)
        {
            monster = base.gameObject.AddComponent<Monster>();
        }

        if (普攻技能预制体 != null)
        {
            // Left unchanged when no prefab is assigned, and null when the prefab has no
            // SkillBase.
            monster.普攻 = 普攻技能预制体.GetComponent<SkillBase>();
        }

        monster.Cname = "火箭兵";
        monster.模式 = character.动画模式.原生;
        monster.角色队伍 = character.队伍.怪物;
        monster.类型 = character.角色类型.怪物;
        monster.生存时间 = 生存时间;
        monster.掉落经验 = 掉落经验;
        monster.成长 = 基础成长;
        monster.品质 = 品质;
        monster.允许行为 = true;
        monster.朝向右 = true;
        // Overwrites any skills set on the component, so this monster uses only its normal attack.
        monster.战技 = null;
        monster.终结技 = null;
        monster.被动技能 = null;
    }
}
