/*
 * Implements a dash skill. When the cooldown is ready and MP covers the cost, casting pays the
 * cost, resets the cooldown, fires the talent hooks and starts a coroutine. The coroutine raises
 * the caster's dodge, capped at 0.8, and turns any excess over the cap into extra move speed. It
 * shifts the caster along its facing after 0.5 s and removes the bonuses 2.5 s later. The applied
 * amounts are stored in fields so that recasting, finishing or disabling subtracts exactly what
 * was added.
 */
using System.Collections;
using UnityEngine;

public class 闪现 : SkillBase
{
    // 公开属性，用于控制闪避加成
    public float 闪避加成;
    private Coroutine _闪现协程;
    private float _当前闪避加成;
    private float _当前移速加成;

    public override void 生成主描述()
    {
        // Example: at level 12, 0.25 + 0.6 = 0.85, so the text shows 80, and the overflow (0.85 -
        // 0.8) * 2 = 0.1 shows as 10.
        float baseBonus = 0.25f + 等级 * 0.05f;
        int shownBonus = Mathf.RoundToInt(Mathf.Min(baseBonus * 100f, 80f));
        string text = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_闪现描述"), shownBonus);
        if (baseBonus > 0.8f)
        {
            float backFlowRatio = (baseBonus - 0.8f) * 2f;
            text += "\n" + string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_高等级_闪避转移速"), Mathf.RoundToInt(backFlowRatio * 100f));
        }
        主描述 = text;
    }

    // 重写释放技能方法
    public override void 开始释放技能()
    {
        if (CDkey >= CDtime)
        {
            低MP尝试喝水回满();
            int cost = 消耗;
            if (释放者.true_mp >= cost)
            {
                释放者.true_mp -= cost;
                CDkey = 0;
                TalentEffectHelper.触发灵巧(释放者);
                TalentEffectHelper.触发雷遁(释放者, this);
                TalentEffectHelper.尝试触发精灵结界(释放者);
                TalentEffectHelper.尝试应用气宗护盾(释放者);
                TalentEffectHelper.叠加剑意(释放者);
                TalentEffectHelper.触发真气回路(释放者);
                // On a recast the previous coroutine is stopped and its bonuses are removed first,
                // so dodge and speed never stack across casts.
                if (_闪现协程 != null)
                {
                    StopCoroutine(_闪现协程);
                    _闪现协程 = null;
                }
                移除当前闪现加成();
                _闪现协程 = StartCoroutine(释放技能());
                使用技能时行为();
                播放动画();
            }
        }
    }

    // 技能逻辑的协程版本
    public override IEnumerator 释放技能()
    {
        // 生成闪现特效
        子弹对象池辅助.创建子弹(子弹, 释放者.transform.position + new Vector3(0, 0.2f * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放, 0), Quaternion.identity, 层级.Instance.子弹层);
        
        // 新的闪现公式：闪避增加值 = 0.25 + 等级 * 0.05
        float flashDodgeBonus = 0.25f + 等级 * 0.05f; // 原始闪避增加值
        
        // 上限对闪避的影响（<80%）
        闪避加成 = Mathf.Min(flashDodgeBonus, 0.8f); // 闪避率增加值，上限为0.8 (80%)
        
        // 计算逆流转化的移速加成
        float backFlowDodgeRatio = 0f; // 逆流转化影响的闪避比例
        
        if (flashDodgeBonus > 0.8f) // 只有当闪避增加值超过80%上限时才触发逆流转化
        {
            backFlowDodgeRatio = (flashDodgeBonus - 0.8f) * 2f; // 计算需要转化的闪避比例
        }
        
        _当前闪避加成 = 闪避加成;
        释放者.true_闪避率 += _当前闪避加成; // 增加闪避率
        
        // 处理逆流转化的移速加成
        if (backFlowDodgeRatio > 0f) // 如果有逆流转化的需求
        {
            // The speed bonus scales with the caster's current speed, so other active speed buffs
            // enlarge it.
            _当前移速加成 = 释放者.true_移动速度 * backFlowDodgeRatio; // 移动速度增加量
            释放者.true_移动速度 += _当前移速加成; // 增加移动速度
        }
        
        // 等待0.5秒
        yield return new WaitForSeconds(0.5f);
        
        // 坐标移动，根据当前朝向决定向左侧还是右侧移动
        if (transform.localScale.x > 0)
        {
            // 向右移动
            释放者.rb.position = 释放者.rb.position + new Vector2(0.5f, 0.15f) * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放;
        }
        else
        {
            // 向左移动
            释放者.rb.position = 释放者.rb.position - new Vector2(0.5f, 0.15f) * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放;
        }
        
        // 等待持续时间（2.5秒）
        yield return new WaitForSeconds(2.5f);

        // 移除闪避率增加
        移除当前闪现加成();
        _闪现协程 = null;
    }

    /// <summary>
    /// Each bonus is subtracted only while positive and is then zeroed, so repeated calls change
    /// nothing.
    /// </summary>
    private void 移除当前闪现加成()
    {
        if (释放者 == null)
        {
            return;
        }
        if (_当前闪避加成 > 0f)
        {
            释放者.true_闪避率 = Mathf.Max(0f, 释放者.true_闪避率 - _当前闪避加成);
            _当前闪避加成 = 0f;
        }
        if (_当前移速加成 > 0f)
        {
            // Speed is floored at 0.05 after the subtraction.
            释放者.true_移动速度 = Mathf.Max(0.05f, 释放者.true_移动速度 - _当前移速加成);
            _当前移速加成 = 0f;
        }
    }

    /// <summary>
    /// A stopped coroutine never reaches its own cleanup, so the bonuses are removed here.
    /// </summary>
    private void OnDisable()
    {
        if (_闪现协程 != null)
        {
            StopCoroutine(_闪现协程);
            _闪现协程 = null;
        }
        移除当前闪现加成();
    }
}
