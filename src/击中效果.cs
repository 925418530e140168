/*
 * Applies an on-hit drain for the caster. With probability 触发概率, a share of the final damage is
 * added to the caster's HP or MP; life drain also adds the caster's flat drain stat. The amount is
 * shown as floating text and then capped at the maximum.
 */
using TMPro;
using UnityEngine;

public class 击中效果 : MonoBehaviour
{
    public enum 类型
    {
        吸血,
        吸蓝,
    }
    public 类型 效果;
    public float 数值;
    public float 触发概率;

    public character 释放者;
    public character 目标敌人;

    public void 触发效果()
    {
        // Passes zero damage, so the proportional share is 0; only life drain can still restore
        // something, through the caster's flat stat.
        触发效果(0f);
    }
    
    public void 触发效果(float 最终伤害)
    {
        if (释放者 == null) return;
        
        // 检查触发概率
        if (触发概率 <= UnityEngine.Random.value) return;
        
        // 计算实际效果量
        int 效果量 = 0;
        // Example: 200 damage with 数值 0.05 gives RoundToInt(10) = 10; a non-positive ratio or
        // damage leaves 0.
        if (数值 > 0f && 最终伤害 > 0f)
        {
            效果量 = Mathf.RoundToInt(最终伤害 * 数值);
        }
        
        switch (效果)
        {
            case 类型.吸血:
                // Summed as long, so the flat 吸血 stat adds on top of the proportional share even
                // when that share is 0.
                long 吸血恢复值 = (long)效果量 + 释放者.true_吸血;
                if (吸血恢复值 > 0)
                {
                    释放者.true_hp += 吸血恢复值;
                    GamePlay.Instance.发射飞字(释放者.transform.position, 伤害数字.伤害类型.治疗, 吸血恢复值.ToString());
                    // HP is raised first and clamped afterwards, so the floating number shows the
                    // full amount even when part of it is cut by the cap.
                    if (释放者.true_hp > 释放者.true_maxHP)
                    {
                        释放者.true_hp = 释放者.true_maxHP;
                    }
                }
                break;
            case 类型.吸蓝:
                int 吸蓝恢复值 = 效果量;
                if (吸蓝恢复值 > 0)
                {
                    释放者.true_mp += 吸蓝恢复值;
                    GamePlay.Instance.发射飞字(释放者.transform.position, 伤害数字.伤害类型.回蓝, 吸蓝恢复值.ToString());
                    if (释放者.true_mp > 释放者.true_maxMP)
                    {
                        释放者.true_mp = 释放者.true_maxMP;
                    }
                }
                break;
        }
    }
}
