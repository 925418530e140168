/*
 * A pooled storm bullet that stays with its master, hits each opposing character inside it every
 * 0.3 seconds and pulls that character in. Every 0.5 seconds it replays the master's ultimate
 * animation and mirrors the master horizontally, which gives a spinning look. When its duration
 * runs out it may apply a backfire talent to the master, then destroys itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class 剑刃风暴 : 子弹Base
{
    public float 持续时间 = 5f;
    public float 计时器 = 0.5f;
    public Transform 主人;
    /// <summary>
    /// Starting value for a target's hit timer; 1 is above the 0.3 threshold, so a newly touched
    /// target is hit on its first stay frame.
    /// </summary>
    private float ti = 1f;
    private readonly Dictionary<Collider2D, float> 目标计时 = new Dictionary<Collider2D, float>();
    private bool 已检查失控 = false;

    protected override void OnEnable()
    {
        // Cleared on each enable because pooled reuse would otherwise keep old per-collider
        // timers.
        this.目标计时.Clear();
        base.OnEnable();
    }

    private void Update()
    {
        this.持续时间 -= Time.deltaTime;
        if (this.持续时间 <= 0)
        {
            // 剑刃风暴结束时检查「风暴·失控」反噬
            if (主人 != null && 天赋管理器.Instance != null)
            {
                character 主人角色 = 主人.GetComponent<character>();
                if (主人角色 != null)
                {
                    float 反噬倍率 = 天赋管理器.Instance.获取天赋浮点加成ByIdSuffix(主人角色, "brk_cyclone_backfire");
                    if (反噬倍率 > 0f)
                    {
                        // 稳定配方反噬减免（使用统一方法，避免重复计算）
                        float 药剂减免 = TalentEffectHelper.获取稳定配方反噬减免(主人角色);
                        
                        // Backfire is 3% of max HP scaled by the talent and the reduction; with
                        // 10000 max HP, multiplier 1 and reduction 0.2 it is 240, and HP never
                        // drops below 1.
                        int 反噬伤害 = Mathf.RoundToInt(主人角色.true_maxHP * 0.03f * 反噬倍率 * (1f - 药剂减免));
                        if (反噬伤害 > 0)
                        {
                            主人角色.true_hp = Math.Max(1L, 主人角色.true_hp - 反噬伤害);
                            Debug.Log($"[剑刃风暴·失控] 反噬伤害: {反噬伤害}");
                        }
                    }
                }
            }
            UnityEngine.Object.Destroy(this.gameObject);
        }
        this.计时器 -= Time.deltaTime;
        if (this.计时器 <= 0f)
        {
            this.计时器 = 0.5f;
            if (this.主人)
            {
                this.主人.GetComponent<character>().终结技.播放动画();
                float 缩放 = this.主人.GetComponent<character>().缩放;
                if (this.主人.localScale.x > 0f)
                {
                    this.主人.localScale = new Vector3(-1f* 缩放, 缩放, 缩放);
                    return;
                }
                this.主人.localScale = new Vector3(缩放, 缩放, 缩放);
            }
        }
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        // Only acts when the master and the other collider carry opposite Player and Monster tags.
        if (this.主人 != null && ((other.CompareTag("Player") && this.主人.gameObject.CompareTag("Monster")) || (other.CompareTag("Monster") && this.主人.gameObject.CompareTag("Player"))))
        {
            character component = other.GetComponent<character>();
            if (component != null)
            {
                float 目标时间;
                if (!this.目标计时.TryGetValue(other, out 目标时间)) 目标时间 = this.ti;
                目标时间 += Time.deltaTime;
                if (目标时间 >= 0.3f)
                {
                    this.造成伤害(component);
                    目标时间 = 0f;
                }
                this.目标计时[other] = 目标时间;
                
                // 应用龙卷风暴牵引效果
                if (this.主人 != null)
                {
                    character 主人角色 = this.主人.GetComponent<character>();
                    if (主人角色 != null)
                    {
                        TalentEffectHelper.应用风暴牵引(主人角色, component, 2f);
                    }
                }
            }
            // A tracking storm switches to direct firing once it touches an enemy.
            if (this.形态 == 子弹Base.子弹形态.追踪敌人)
            {
                this.形态 = 子弹Base.子弹形态.直接发射;
            }
        }
    }
}
