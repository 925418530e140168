/*
 * Heals one random player-team character about once a second until its lifetime runs out, then
 * destroys its own object. Each heal starts from 回复 and is raised by a talent bonus and a possible
 * crit when the shooter can be found through the 目标 of the 子弹跟随 component. HP is capped at max,
 * and the talent helpers receive both the intended and the actually restored amounts before a
 * floating number is shown.
 */
using UnityEngine;

public class 治疗祷言 : MonoBehaviour
{   
    public int 回复=20;
    public float 持续时间=5.1f;

    public float 触发时间;


    void Update()
    {
        持续时间-=Time.deltaTime;
        触发时间+=Time.deltaTime;
        // The timer resets to 0 instead of subtracting 1, so any overshoot is dropped and ticks
        // run slightly over a second apart; the heal runs before the lifetime check, so the last
        // frame can still heal.
        if(触发时间>1){
            触发时间=0;
            治疗随机玩家角色();
        }
        if(持续时间<=0){
            Destroy(gameObject);
        }
    }

    private void 治疗随机玩家角色()
    {
        if (层级.Instance != null && 层级.Instance.玩家层 != null)
        {
            Transform 玩家层 = 层级.Instance.玩家层;
            System.Collections.Generic.List<Transform> 玩家角色列表 = new System.Collections.Generic.List<Transform>();
            
            // 遍历玩家层的所有子对象
            for (int i = 0; i < 玩家层.childCount; i++)
            {
                Transform 子对象 = 玩家层.GetChild(i);
                character 角色组件 = 子对象.GetComponent<character>();
                
                // 确保是玩家方的角色（假设玩家层下的都是玩家角色，但为了安全起见还是检查队伍）
                if (角色组件 != null && 角色组件.角色队伍 == character.队伍.玩家)
                {
                    玩家角色列表.Add(子对象);
                }
            }
            
            // 如果有存活的玩家角色，随机选择一个进行治疗
            if (玩家角色列表.Count > 0)
            {
                int 随机索引 = UnityEngine.Random.Range(0, 玩家角色列表.Count);
                Transform 目标角色 = 玩家角色列表[随机索引];
                character 角色组件 = 目标角色.GetComponent<character>();
                
                int 实际治疗量 = 回复;

                // 获取发射者
                var homing = GetComponent<子弹跟随>();
                character 发射者角色 = (homing != null && homing.目标 != null) ? homing.目标.GetComponent<character>() : null;
                bool 是暴击 = false;
                
                // 应用天赋加成
                if (发射者角色 != null && 天赋管理器.Instance != null)
                {
                    float 治疗加成 = 天赋管理器.Instance.获取天赋浮点加成(发射者角色, "node_41_priest_sanctuary");
                    if(治疗加成 > 0)
                    {
                        // For example, a 0.25 bonus on 20 gives RoundToInt(25) = 25.
                        实际治疗量 = UnityEngine.Mathf.RoundToInt(回复 * (1 + 治疗加成));
                    }
                    
                    // 暴击判定
                    if (发射者角色.true_暴击概率 > 0 && UnityEngine.Random.value < 发射者角色.true_暴击概率) 
                    {
                        是暴击 = true;
                        float baseMult = 1f + UnityEngine.Mathf.Max(0f, 发射者角色.true_暴击伤害); 
                        // Negative crit damage is clamped to 0, so a crit never lowers the heal;
                        // 25 with 0.5 crit damage gives 37.5, which rounds to 38.
                        实际治疗量 = UnityEngine.Mathf.RoundToInt(实际治疗量 * baseMult);
                    }
                }

                long 旧生命值 = 角色组件.true_hp;
                角色组件.true_hp = 角色组件.true_hp + 实际治疗量;
                
                if (角色组件.true_hp > 角色组件.true_maxHP)
                {
                    角色组件.true_hp = 角色组件.true_maxHP;
                }
                
                // For example, a character at 90 of 100 HP given a 38 heal ends at 100 HP, so 10
                // was really restored while 38 is the intended amount.
                long 实际治疗数值 = 角色组件.true_hp - 旧生命值;

                // 触发治疗相关天赋效果
                TalentEffectHelper.尝试应用圣光盾(发射者角色, 角色组件, 实际治疗量);
                TalentEffectHelper.触发圣光溅射(发射者角色, 目标角色.position, System.Math.Min(实际治疗量, int.MaxValue), null);
                TalentEffectHelper.处理治疗溢出(发射者角色, 角色组件, (int)System.Math.Min(实际治疗数值, int.MaxValue), System.Math.Min(实际治疗量, int.MaxValue));
                // 调用 AllElements 治愈连锁治疗
                TalentEffectHelper.检查治愈连锁(发射者角色, 角色组件, System.Math.Min(实际治疗量, int.MaxValue));

                if (是暴击 && 发射者角色 != null)
                {
                    TalentEffectHelper.触发仁慈(发射者角色);
                }
                GamePlay.Instance.发射飞字(目标角色.position, 是暴击 ? 伤害数字.伤害类型.暴击 : 伤害数字.伤害类型.治疗, 是暴击 ? "!+" + 实际治疗量.ToString() : 实际治疗量.ToString());
            }
        }
    }
}
