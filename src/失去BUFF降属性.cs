/*
 * Holds the stat amounts that a temporary buff added to 目标 and takes them back off when the buff
 * ends. By default, Update counts 倒计数 down; at zero it calls 尝试结算移除 and then recycles the object.
 * When 外部管理生命周期 is set, other code must call 尝试结算移除 and dispose of the object itself. A flag
 * limits removal to once per enable, and 清空结算数据 zeroes every amount afterwards.
 */
using System;
using UnityEngine;

public class 失去BUFF降属性 : MonoBehaviour
{
    public character 目标;                
    public long 物理攻击; // 按固定当前属性计算的临时增伤
    public long 魔法攻击; // 按固定当前属性计算的临时增伤
    public float 暴击概率;
    public long 生命值;
    public long 防御;
    public float 倒计数 = 5f;
    public long 火焰掌握;
    public float 伤害减免;
    public float 暴击伤害;
    public float 闪避率;
    public float 移动速度;
    public float 冷却缩减;
    public bool 外部管理生命周期;
    public bool 使用属性重算移除;
    private bool _已结算移除;
    private void OnEnable()
    {
        // Reset on enable so that a pooled object reused for a new buff can settle again.
        _已结算移除 = false;
    }
    // Update is called once per frame
    void Update()
    {
        if (外部管理生命周期)
        {
            return;
        }
        if (目标)
        {
            倒计数 -= Time.deltaTime;
            if (倒计数 <= 0)
            {
                尝试结算移除();
                回收自己();
            }
        }
        else
        {
            // A destroyed target gets no subtraction: the data is dropped and the object is
            // recycled.
            清空结算数据();
            回收自己();
        }
    }

    public bool 尝试结算移除(bool 刷新属性 = true)
    {
        // A second call returns false and changes nothing, so Update and external callers cannot
        // subtract twice.
        if (_已结算移除)
        {
            return false;
        }
        _已结算移除 = true;

        character 角色 = 目标;
        if (角色 != null)
        {
            // These buffs are undone by zeroing both 战吼 bonuses and recomputing stats, instead of
            // subtracting the stored amounts. Passing 刷新属性 false skips the recompute.
            if (使用属性重算移除 || name.Contains("战吼"))
            {
                角色.战吼攻击加成 = 0;
                角色.战吼防御加成 = 0;
                清空结算数据();
                if (刷新属性 && 角色.isActiveAndEnabled && 角色.状态 != 角色状态.死亡)
                {
                    角色.刷新被动和装备属性();
                }
                return true;
            }

            角色.true_maxHP -= 生命值;
            角色.true_hp -= 生命值;
            角色.true_最大物理伤害 -= 物理攻击;
            角色.true_最小物理伤害 -= 物理攻击;
            角色.true_最大魔法伤害 -= 魔法攻击;
            角色.true_最小魔法伤害 -= 魔法攻击;
            角色.true_暴击概率 -= 暴击概率;
            角色.true_暴击伤害 -= 暴击伤害;
            角色.true_闪避率 -= 闪避率;
            角色.true_移动速度 -= 移动速度;
            角色.true_冷却缩减 -= 冷却缩减;
            角色.true_火焰掌握 -= 火焰掌握;

            // Floors keep stats usable after subtraction: a maxHP of 50 minus a stored 80 gives
            // -30, which becomes 1.
            if (角色.true_maxHP < 1) {角色.true_maxHP = 1;}
            if (角色.true_hp < 1) {角色.true_hp = 1;}
            if (角色.true_最大物理伤害 < 1) {角色.true_最大物理伤害 = 1;}
            if (角色.true_最小物理伤害 < 1) {角色.true_最小物理伤害 = 1;}
            if (角色.true_最大魔法伤害 < 1) {角色.true_最大魔法伤害 = 1;}
            if (角色.true_最小魔法伤害 < 1) {角色.true_最小魔法伤害 = 1;}
            if (角色.true_暴击概率 < 0) {角色.true_暴击概率 = 0;}
            if (角色.true_暴击伤害 < 0.5f) {角色.true_暴击伤害 = 0.5f;}
            if (角色.true_闪避率 < 0) {角色.true_闪避率 = 0;}
            if (角色.true_移动速度 < 0.05f) {角色.true_移动速度 = 0.05f;}
            if (角色.true_冷却缩减 < 0) {角色.true_冷却缩减 = 0;}
            if (角色.true_火焰掌握 < 0) {角色.true_火焰掌握 = 0;}

            // Defense is left untouched only when the stored amount is 999 and the target's
            // defense is above 999.
            if (防御 != 999 || 角色.true_防御 <= 999)
            {
                角色.true_防御 -= 防御;
                if (角色.true_防御 < 0)
                {
                    角色.true_防御 = 0;
                }
            }
            // Damage reduction is removed only if the current 神圣护甲减伤 still covers the whole stored
            // amount; otherwise it stays as it is.
            if (伤害减免 > 0f && 角色.神圣护甲减伤 >= 伤害减免)
            {
                角色.神圣护甲减伤 -= 伤害减免;
                if (角色.神圣护甲减伤 < 0f)
                {
                    角色.神圣护甲减伤 = 0f;
                }
            }
        }
        清空结算数据();
        return true;
    }

    private void 清空结算数据()
    {
        目标 = null;
        物理攻击 = 0L;
        魔法攻击 = 0L;
        暴击概率 = 0f;
        生命值 = 0L;
        防御 = 0L;
        倒计数 = 0f;
        火焰掌握 = 0L;
        伤害减免 = 0f;
        暴击伤害 = 0f;
        闪避率 = 0f;
        移动速度 = 0f;
        冷却缩减 = 0f;
        使用属性重算移除 = false;
    }

    private void 回收自己()
    {
        // Pooled objects go back to the pool; anything else is destroyed.
        if (GetComponent<子弹池标记>() != null)
        {
            子弹对象池辅助.归还子弹(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
