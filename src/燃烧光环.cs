using UnityEngine;
using System.Collections.Generic;

    public class 燃烧光环 : 子弹Base
    {
        /// <summary>
        /// Starts above the 0.3 s threshold, so the first stay callback on each target deals damage
        /// at once. It is the starting value of each target's own timer in the aura.
        /// </summary>
        private float 计时器 = 1f; // 持续伤害计时器，与0.3秒间隔匹配
        private readonly Dictionary<Collider2D, float> 目标计时 = new Dictionary<Collider2D, float>();

        protected override void OnEnable()
        {
            目标计时.Clear();
            base.OnEnable();
        }

        // 接触期间持续造成伤害
        private void OnTriggerStay2D(Collider2D other)
        {
            if (释放人 != null)
            {
                // Only hits the opposing side: player colliders for a monster caster, monster
                // colliders for a player caster.
                if ((other.CompareTag("Player") && 释放人.gameObject.CompareTag("Monster")) ||
                    (other.CompareTag("Monster") && 释放人.gameObject.CompareTag("Player")))
                {
                    // 累加该目标的计时器
                    float 目标时间;
                    if (!目标计时.TryGetValue(other, out 目标时间)) 目标时间 = 计时器;
                    目标时间 += Time.deltaTime;
                    
                    // 每0.3秒对每个目标造成一次伤害
                    if (目标时间 >= 0.3f)
                    {
                        造成伤害(other.GetComponent<character>());
                        目标时间 = 0f; // 重置计时器
                    }
                    目标计时[other] = 目标时间;
                    
                    // 追踪行为：碰撞时转为直接模式
                    if (形态 == 子弹形态.追踪敌人)
                    {
                        形态 = 子弹形态.直接发射;
                    }
                }
            }
        }
    }

    //*技能成长*//
    public class 燃烧光环_成长 : 技能成长
    {
        public override void 生成主描述()
        {
            GetComponent<SkillBase>().主描述 =
                I2.Loc.LocalizationManager.GetTranslation("技能_暗影猎手_燃烧光环描述", true, 0, true, false, null, null, true);
        }
    }
