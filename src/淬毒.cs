/*
 * Casting gives the caster one poison-coating buff under its buff container. An existing buff is
 * reused; otherwise a new one comes from the pool. Each cast resets the buff's trigger chance,
 * extra poison stacks and remaining time from the skill level. It also ensures a BuffSkill on the
 * buff points at a poison effect.
 */
using System.Collections;
using UnityEngine;

public class 淬毒 : SkillBase
{
    public override IEnumerator 释放技能()
    {
        // 查找已存在的淬毒Buff（若玩家已有，直接复用/重置倒计时）
        淬毒BUFF exist = 查找现有淬毒Buff();
        if (exist == null)
        {
            GameObject buffObj = 子弹对象池辅助.创建子弹(
                子弹,
                释放者.transform.position,
                Quaternion.identity,
                释放者.buff
            );
            if (buffObj == null) yield break;

            exist = buffObj.GetComponent<淬毒BUFF>();
            if (exist == null)
            {
                // A pooled object without 淬毒BUFF is handed back, and the cast ends.
                子弹对象池辅助.归还子弹(buffObj);
                yield break;
            }
        }

        // A reused buff gets the prefab's full duration back, falling back to its own 持续时间 when
        // the prefab has no 淬毒BUFF.
        淬毒BUFF 预制Buff = 子弹 != null ? 子弹.GetComponent<淬毒BUFF>() : null;
        float duration = 预制Buff != null ? 预制Buff.持续时间 : exist.持续时间;

        // 触发概率：每增加1级 +5%，上限100%；超出部分转为额外层数
        float prob = (float)((等级 - 1) * 0.05 + 0.2);

        // At level 21, prob is 1.2, so the chance is capped at 1 and the extra stacks are (1.2 -
        // 1) * 2 = 0.4. Below level 17 the extra stacks stay 0.
        exist.触发概率 = Mathf.Min(prob, 1f);
        exist.额外中毒层数 = Mathf.Max(0f, (prob - 1f) * 2f);  // (prob-1)*2
        exist.触发角色 = 释放者;

        exist.释放角色 = 释放者;
        exist.持续时间 = duration;
        exist.剩余时间 = duration;
        确保中毒触发器(exist);

        exist.池化激活();
        exist.transform.localPosition = Vector3.zero;
        // Waits one frame-step before the coroutine ends.
        yield return new WaitForSeconds(0f);
    }

    private void 确保中毒触发器(淬毒BUFF buff)
    {
        if (buff == null) return;

        BuffSkill trigger = buff.GetComponent<BuffSkill>();
        if (trigger == null)
        {
            trigger = buff.gameObject.AddComponent<BuffSkill>();
        }

        GameObject 中毒效果 = buff.中毒BUFF;
        // The poison effect is looked up in order: first the buff's own 中毒BUFF, then the scene
        // buff layer, then GamePlay.
        if (中毒效果 == null && 层级.Instance != null && 层级.Instance.buff层 != null)
        {
            中毒效果 = 层级.Instance.buff层.中毒;
        }
        if (中毒效果 == null && GamePlay.Instance != null)
        {
            中毒效果 = GamePlay.Instance.中毒buff;
        }

        trigger.buff = 中毒效果;
        // The BuffSkill always fires. The level-based chance is kept on the buff as 触发概率.
        trigger.触发概率 = 1f;
        trigger.释放角色 = 释放者 != null ? 释放者.gameObject : null;
        trigger.来源技能引用 = this;
        trigger.来源技能名 = 技能名;
    }

    private 淬毒BUFF 查找现有淬毒Buff()
    {
        if (释放者 == null || 释放者.buff == null) return null;

        // Returns the first child that carries 淬毒BUFF, so only one buff is ever reused.
        foreach (Transform child in 释放者.buff)
        {
            if (child == null) continue;
            淬毒BUFF b = child.GetComponent<淬毒BUFF>();
            if (b != null) return b;
        }
        return null;
    }
}
