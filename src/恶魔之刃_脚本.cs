/*
 * A skill that drops rows of bullets from above its caster. 释放技能 waits 0.5 s, decides how many
 * volleys to fire, and starts one 发射子弹 coroutine per volley, 0.3 s apart. Each volley spawns 子弹数量
 * pooled bullets in a row 2 units (times scene scale) above the caster, ties each to the caster
 * and this skill, and after 子弹间隔 tweens each one 1.8 units (times scene scale) down.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using DG.Tweening;

    public class 恶魔之刃_脚本 : SkillBase
    {
        public override void 生成主描述()
        {
            // 获取恶魔之刃技能的翻译文本
            string 残气技能名称 = LocalizationManager.GetTranslation("技能_恶魔之刃", true, 0, true, false, null, null, true);
            // 替换技能描述中的动态变量，使用带参数的方法
            主描述 = string.Format(LocalizationManager.GetTranslation("技能_恶魔之刃描述", true, 0, true, false, null, null, true), 5, 残气技能名称);
        }

        public override IEnumerator 释放技能()
        {
            if (释放者 == null || 层级.Instance == null || 层级.Instance.子弹层 == null)
            {
                yield break;
            }

            yield return new WaitForSeconds(0.5f);

            int 释放次数 = 1;

            if (释放者.被动技能 && 释放者.被动技能.技能名字 == "连击")
            {
                // A 连击 passive gives a chance of 0.05 + 0.02 per level for extra volleys; each
                // whole 1.0 is a sure extra volley and the rest is rolled, so level 50 gives 1.05:
                // one sure extra plus a 5% roll.
                float 双次释放概率 = 0.05f + 0.02f * 释放者.被动技能.等级;
                while (双次释放概率 >= 1f)
                {
                    释放次数++;
                    双次释放概率 -= 1f;
                }
                if (Random.value < 双次释放概率)
                {
                    释放次数++;
                }
            }

            // Volleys run as separate coroutines, so a later volley can start while an earlier one
            // is still spawning.
            for (int i = 0; i < 释放次数; i++)
            {
                StartCoroutine(发射子弹());
                yield return new WaitForSeconds(0.3f);
            }
        }

        public IEnumerator 发射子弹()
        {
            if (释放者 == null || 层级.Instance == null || 层级.Instance.子弹层 == null)
            {
                yield break;
            }

            // Bullets start 0.4 toward negative x and step 0.2, so five bullets sit at -0.4, -0.2,
            // 0, 0.2 and 0.4; this spacing is not scaled.
            float 位置偏移 = -0.4f;
            // The centre is read once, so later bullets in the volley ignore caster movement.
            Vector3 中心位置 = 释放者.transform.position;

            // 获取场景缩放倍数
            float 场景缩放 = 1f;
            if (层级.Instance != null && 层级.Instance.设置UI != null)
            {
                设置UI 设置UI组件 = 层级.Instance.设置UI.GetComponent<设置UI>();
                if (设置UI组件 != null)
                {
                    场景缩放 = 设置UI组件.场景缩放;
                }
            }

            for (int i = 0; i < 子弹数量; i++)
            {
                GameObject 子弹实例 = 子弹对象池辅助.创建子弹(子弹, 释放者.transform.position, Quaternion.identity, 层级.Instance.子弹层);
                if (子弹实例 != null)
                {
                    子弹实例.transform.position = 中心位置 + new Vector3(位置偏移, 2f * 场景缩放, 0);
                    位置偏移 += 0.2f;

                    子弹Base 子弹脚本 = 子弹实例.GetComponent<子弹Base>();
                    if (子弹脚本 != null)
                    {
                        子弹脚本.释放人 = 释放者;
                        子弹脚本.父技能 = this;
                    }

                    // 近战位置调整
                    if (攻击距离 == 0)
                    {
                        // With 攻击距离 of zero each bullet shifts 0.06 (times scene scale) toward
                        // negative x when localScale.x is positive, toward positive x otherwise.
                        if (释放者.transform.localScale.x > 0)
                        {
                            子弹实例.transform.position += new Vector3(-0.06f * 场景缩放, 0f, 0f);
                        }
                        else
                        {
                            子弹实例.transform.position += new Vector3(0.06f * 场景缩放, 0f, 0f);
                        }
                    }

                    // The wait is per bullet: each hangs in place for 子弹间隔, starts falling, and
                    // only then does the next one spawn.
                    yield return new WaitForSeconds(子弹间隔);
                    
                    // Skips the fall if the bullet object was destroyed during the wait.
                    if (子弹实例 != null)
                    {
                        // 使用场景缩放调整下落距离
                        float 下落距离 = 1.8f * 场景缩放;
                        子弹实例.transform.DOLocalMove(
                            子弹实例.transform.localPosition - new Vector3(0, 下落距离, 0),
                            0.3f
                        );
                    }
                }
            }
        }
    }
