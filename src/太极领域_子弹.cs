/*
 * A player-only area effect. The trigger collider adds each player character that enters to 玩家角色表
 * and sets that character's 太极领域 to point back at this object. The link is cleared when the
 * character exits or when the object is destroyed. The skill class spawns the effect from the pool
 * at the caster and sets its MP-restore and attack values from the skill level. It removes the
 * effect after the duration unless the pooled object has been reused in the meantime.
 */
using System.Collections;
using System;
using UnityEngine;

public class 太极领域_子弹 : MonoBehaviour
{
    public int 魔法回复;
    public int 攻击力;
    public System.Collections.Generic.List<character> 玩家角色表;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.GetComponent<character>() && collision.GetComponent<character>().角色队伍 == character.队伍.玩家)
        {
            // The Contains check keeps a character from being listed twice if it enters again
            // while it is still listed.
            if (!玩家角色表.Contains(collision.GetComponent<character>()))
            {
                玩家角色表.Add(collision.GetComponent<character>());
            }
            collision.GetComponent<character>().太极领域 = this;
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        // Exit also fires for colliders that are not characters. GetComponent then returns null,
        // which is never added to the list, so nothing happens.
        if (玩家角色表.Contains(collision.GetComponent<character>()))
        {
            玩家角色表.Remove(collision.GetComponent<character>());
            collision.GetComponent<character>().太极领域 = null;
        }
    }

    private void OnDestroy()
    {
        // Clears the back-reference on every character still inside, so none of them keeps
        // pointing at a destroyed effect.
        foreach (character 角色 in 玩家角色表)
        {
            角色.太极领域 = null;
        }
    }
}

public class 太极领域_技能 : SkillBase
{
    public override void 生成主描述()
    {
        // These match the values set on the spawned object below: level 3 gives 6 and 24.
        int 系数 = 等级 * 2;
        int 伤害 = 等级 * 8;
        主描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_太极领域描述"), 系数, 伤害)
            + string.Format(I2.Loc.LocalizationManager.GetTranslation("通用描述_持续秒数"), 10);
    }

    public override IEnumerator 释放技能()
    {
        GameObject 太极领域对象 = 子弹对象池辅助.创建子弹(子弹, 释放者.transform.position, Quaternion.identity, 层级.Instance.子弹层);
        if (太极领域对象 == null) 
        { 
            yield break; 
        }

        子弹池标记 池标记 = 太极领域对象.GetComponent<子弹池标记>();
        // The pool's creation time is captured so the end check can tell whether this object was
        // recycled and handed to another cast during the wait.
        DateTime 创建时间戳 = 池标记 != null ? 池标记.获取创建时间() : default(DateTime);
        子弹Base 子弹组件 = 太极领域对象.GetComponent<子弹Base>();
        if (子弹组件 != null)
        {
            子弹组件.释放人 = 释放者;
            子弹组件.父技能 = this;
            设置子弹归属(子弹组件);
        }
        太极领域对象.GetComponent<太极领域_子弹>().魔法回复 = 等级 * 2;
        太极领域对象.GetComponent<太极领域_子弹>().攻击力 = 等级 * 8;
        float 最终持续秒数 = 10f + TalentEffectHelper.获取技能持续加成(释放者, 技能名);
        yield return new WaitForSeconds(最终持续秒数);
        // Cleanup only runs if the object is still alive and active and its creation time is
        // unchanged, so a reused object belonging to a newer cast is not removed.
        if (太极领域对象 != null && 太极领域对象.activeInHierarchy && (池标记 == null || 池标记.获取创建时间() == 创建时间戳))
        {
            子弹Base 子弹组件2 = 太极领域对象.GetComponent<子弹Base>();
            if (子弹组件2 != null)
            {
                子弹组件2.销毁自己();
            }
            else
            {
                子弹对象池辅助.归还子弹(太极领域对象);
            }
        }
    }
}
