/*
 * A rocket bullet forced onto a parabolic path. On damage it uses only a tenth of its multiplier,
 * and it caps a player-side target's HP loss per hit at a tenth of max HP.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// 火箭弹子弹：抛物线弹道，落地后以目标位置为中心产生范围爆炸伤害
/// </summary>
public class 火箭弹子弹 : 子弹Base
{
    private const float 最小抛物线速度 = 3.5f;
    private const float 最小生命周期 = 1.2f;
    private const float 兜底销毁秒数 = 5f;

    /// <summary>
    /// 确保火箭弹始终使用抛物线
    /// </summary>
    protected override void OnEnable()
    {
        // These overrides are set before base.OnEnable so the base enable runs with them already
        // in place.
        形态 = 子弹形态.抛物线;
        子弹速度 = Mathf.Max(子弹速度, 最小抛物线速度);
        生命周期 = Mathf.Max(生命周期, 最小生命周期);
        waveFrequency = 0f;
        waveAmplitude = 0f;
        EnsureSelfDestructGuard();
        base.OnEnable();
    }

    /// <summary>
    /// 火箭弹落地后爆炸时，击中原目标降低伤害，避免单体被额外范围爆炸伤害击穿
    /// </summary>
    public override void 造成伤害(character 伤害目标)
    {
        long 原始倍率 = 伤害倍率;
        // The cast truncates, so a multiplier of 15 becomes 1; the original is restored after the
        // hit.
        伤害倍率 = (long)(伤害倍率 * 0.1f);
        long 原目标当前生命 = 伤害目标 != null ? 伤害目标.true_hp : 0;

        base.造成伤害(伤害目标);

        if (伤害目标 != null && 原目标当前生命 > 0 && (伤害目标.角色队伍 == character.队伍.玩家 || 伤害目标.类型 == character.角色类型.玩家))
        {
            long 场景内生命上限 = (long)(伤害目标.true_maxHP * 0.1f);
            long 本次掉血 = 原目标当前生命 - 伤害目标.true_hp;
            // With 1000 max HP, 800 HP and a 300 loss, 200 is given back, leaving 700.
            if (本次掉血 > 场景内生命上限)
            {
                伤害目标.true_hp += (本次掉血 - 场景内生命上限);
                if (伤害目标.true_hp <= 0) 伤害目标.true_hp = 1;
            }
        }

        伤害倍率 = 原始倍率;
    }

    /// <summary>
    /// 火箭弹子弹不依赖 lifeTimer；叠镜子/连弹/特殊命中导致提前停用后，
    /// 这里兜底保证它一定会销毁，避免对象永不消失。
    /// </summary>
    private void EnsureSelfDestructGuard()
    {
        var 自动销毁 = GetComponent<限时销毁>();
        if (自动销毁 == null)
        {
            自动销毁 = gameObject.AddComponent<限时销毁>();
        }

        自动销毁.启用自动销毁 = true;
        自动销毁.销毁时间 = 兜底销毁秒数;
        自动销毁.优先回收对象池 = true;
    }
}
