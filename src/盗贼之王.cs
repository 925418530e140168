/*
 * Casting gives the caster a five-second boost to crit rate and crit damage through a pooled buff
 * object carrying 失去BUFF降属性. Over the same time it pulses the caster's sprites toward purple. Each
 * cast first calls 移除当前加成, which stops the pending coroutines, restores sprite colors, settles and
 * releases the old buff object, and refreshes the caster's stats. A delayed coroutine and
 * OnDisable call the same method, so boosts never stack.
 */
using System.Collections;
using I2.Loc;
using UnityEngine;

public class 盗贼之王 : SkillBase
{
    private const float 持续秒数 = 5f;
    private Coroutine _移除协程;
    private Coroutine _光效协程;
    private Color[] _光效原色;
    private character _光效角色;
    // 记住当前Buff对象引用，重复施放时先结算移除旧对象
    private GameObject _当前Buff对象;

    public override void 生成主描述()
    {
        string 临时提升 = LocalizationManager.GetTranslation("技能_临时提升");
        string 暴击率 = LocalizationManager.GetTranslation("角色面板_暴击率");
        string 暴击伤害文本 = LocalizationManager.GetTranslation("角色面板_暴击伤害");
        string 持续秒数有效 = string.Format(LocalizationManager.GetTranslation("通用描述_持续秒数"), 持续秒数);

        主描述 = $"{临时提升}\n" +
               $"{暴击率} +{等级 * 2 + 5}%\n" +
               $"{暴击伤害文本} +{等级 * 15 + 25}\n" +
               持续秒数有效;
    }

    public override IEnumerator 释放技能()
    {
        yield return new WaitForSeconds(0.5f);

        if (释放者 == null)
            yield break;

        // 第一步：移除旧加成（取消旧协程 + 结算旧Buff使属性回归）
        // 必须在生成新Buff对象前调用。
        移除当前加成();

        float 暴击概率 = 等级 * 0.02f + 0.05f;
        float 暴击伤害 = 等级 * 0.15f + 0.25f;

        // 创建一个新的Buff对象
        GameObject buffObj = 子弹对象池辅助.创建子弹(
            子弹,
            释放者.transform.position,
            Quaternion.identity,
            释放者.buff
        );

        if (buffObj != null)
        {
            _当前Buff对象 = buffObj;
            // The buff object sits 0.4 units above the caster.
            buffObj.transform.localPosition = new Vector3(0f, 0.4f, 0f);

            失去BUFF降属性 event1 = buffObj.GetComponent<失去BUFF降属性>();
            if (event1 == null)
                event1 = buffObj.AddComponent<失去BUFF降属性>();

            event1.目标 = 释放者;
            event1.暴击概率 = 暴击概率;
            event1.暴击伤害 = 暴击伤害;
            event1.倒计数 = 持续秒数;
            // The values are set before the stat refresh below, so the caster picks up the boost
            // at once.
            event1.外部管理生命周期 = true;

            // 立即刷新属性
            释放者.刷新被动和装备属性();
        }

        // 若上一段暴击光效协程还在运行，先停止
        if (_光效协程 != null)
        {
            StopCoroutine(_光效协程);
            _光效协程 = null;
        }

        // 暴击光效
        _光效协程 = StartCoroutine(
            暴击光效(释放者, 持续秒数)
        );

        // 延迟移除加成
        _移除协程 = StartCoroutine(延迟移除加成());
    }

    private IEnumerator 延迟移除加成()
    {
        // This timer is stopped by any later cast, so only the newest boost's timer ends it.
        yield return new WaitForSeconds(持续秒数);
        移除当前加成();
    }

    /// <summary>
    /// 停止所有协程，结算并回收当前Buff对象以恢复属性。
    /// 在 释放技能() 生成新Buff前调用，或在 OnDisable 中调用。
    /// </summary>
    private void 移除当前加成()
    {
        if (_移除协程 != null)
        {
            StopCoroutine(_移除协程);
            _移除协程 = null;
        }

        if (_光效协程 != null)
        {
            StopCoroutine(_光效协程);
            _光效协程 = null;
            // Colors are restored here only when the glow was cut short. A glow that runs to the
            // end restores its own colors.
            恢复光效原色();
        }

        //销毁Buff对象（旧对象在重复施放时也会安全销毁，避免遗留泄漏）
        if (_当前Buff对象 != null)
        {
            失去BUFF降属性 buff = _当前Buff对象.GetComponent<失去BUFF降属性>();
            if (buff != null)
            {
                // The buff is settled before it is released, so the boosted stats revert.
                buff.尝试结算移除(true);
            }

            子弹Base bullet = _当前Buff对象.GetComponent<子弹Base>();
            if (bullet != null)
            {
                bullet.销毁自己();
            }
            else
            {
                子弹对象池辅助.归还子弹(_当前Buff对象);
            }

            _当前Buff对象 = null;
        }


        // Stats are refreshed only for a caster that is alive and active in the hierarchy.
        if (释放者 != null 
            && 释放者.状态 != 角色状态.死亡 
            && 释放者.gameObject != null 
            && 释放者.gameObject.activeInHierarchy)
        {
            释放者.刷新被动和装备属性();
        }

        
    }

    private IEnumerator 暴击光效(character 角色, float 持续)
    {
        if (角色 == null || 角色.精灵表 == null || 角色.精灵表.Count == 0)
            yield break;

        Color 紫色 = new Color(0.7f, 0.3f, 1f);
        // The original colors are snapshotted first. Empty sprite slots keep the default color.
        Color[] 原色 = new Color[角色.精灵表.Count];
        for (int i = 0; i < 角色.精灵表.Count; i++)
        {
            if (角色.精灵表[i] != null)
                原色[i] = 角色.精灵表[i].color;
        }
        _光效原色 = 原色;
        _光效角色 = 角色;

        float t = 0f;
        while (t < 持续)
        {
            if (角色 == null)
                yield break;

            t += Time.deltaTime;
            // The purple blend swings between 0 and 0.3. It starts at 0.15 and repeats about every
            // 1.57 seconds.
            float 透明度 = (Mathf.Sin(t * 4f) * 0.5f + 0.5f) * 0.3f;
            for (int i = 0; i < 角色.精灵表.Count; i++)
            {
                if (角色.精灵表[i] != null)
                    角色.精灵表[i].color = Color.Lerp(原色[i], 紫色, 透明度);
            }
            yield return null;
        }

        for (int i = 0; i < 角色.精灵表.Count; i++)
        {
            if (角色 != null && 角色.精灵表[i] != null)
                角色.精灵表[i].color = 原色[i];
        }

        // The snapshot is cleared, so a later 移除当前加成 does not repaint old colors.
        _光效协程 = null;
        _光效原色 = null;
    }

    private void 恢复光效原色()
    {
        if (_光效原色 != null && _光效角色 != null && _光效角色.精灵表 != null)
        {
            // The loop is bounded by both lengths, in case the sprite list changed size while the
            // glow ran.
            for (int i = 0; i < _光效原色.Length && i < _光效角色.精灵表.Count; i++)
            {
                if (_光效角色.精灵表[i] != null)
                    _光效角色.精灵表[i].color = _光效原色[i];
            }
        }
        _光效原色 = null;
    }

    /// <summary>
    /// Disabling the skill ends any active boost and glow, and returns the buff object.
    /// </summary>
    private void OnDisable()
    {
        //清理资源
        移除当前加成();



    }
}
