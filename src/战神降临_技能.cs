/*
 * Runs the war-god transformation. After a half-second delay it spawns a 战神_buff under the
 * caster's buff container, unless one is already there, and hands it the bonus attack, bonus HP
 * and duration. It then enlarges the caster, adds the bonuses to its stats, plays a punch-scale
 * tween and a golden flash, and applies any heal talents. The buff later subtracts the same
 * amounts it was given, so the values written here and there must match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public class 战神降临_技能 : SkillBase
{
    public override void 生成主描述()
    {
        // The description shows the unadjusted values; level 3 gives 2700 HP and 450 attack.
        int num = this.等级 * 900;
        int num2 = this.等级 * 150;
        this.主描述 = string.Format(LocalizationManager.GetTranslation("技能_战神降临描述", true, 0, true, false, null, null, true), num, num2);
    }

    public override IEnumerator 释放技能()
    {
        yield return new WaitForSeconds(0.5f);
        bool 已有战神buff = false;
        // Scanning the buff children keeps a second transformation from stacking.
        foreach (object obj in this.释放者.buff)
        {
            if (((Transform)obj).GetComponent<战神_buff>() != null)
            {
                已有战神buff = true;
                break;
            }
        }
        if (!已有战神buff)
        {
            GameObject 大法 = 子弹对象池辅助.创建子弹(this.子弹, this.释放者.transform.position, Quaternion.identity, this.释放者.buff);
            if (大法 == null) yield break;
            大法.transform.localPosition = new Vector3(0f, 0f, 0f);

            // Both bonuses pass through the helper, so talents can change them from level×150 and
            // level×900.
            int num0 = ((Component)this).GetComponent<SkillBase>().等级 * 150;
            int num = 东方神话效果辅助.获取法天相地增益(释放者, num0);
            int num2 = 东方神话效果辅助.获取法天相地增益(释放者, 等级 * 900);
            大法.GetComponent<失去BUFF降属性>().目标 = this.释放者.GetComponent<character>();
            大法.GetComponent<失去BUFF降属性>().物理攻击 = num;
            大法.GetComponent<失去BUFF降属性>().生命值 = num2;

            float 持续加成 = TalentEffectHelper.获取技能持续加成(this.释放者, "");
            大法.GetComponent<失去BUFF降属性>().倒计数 = 15f + 持续加成;

            // The scale is recorded before it changes below; otherwise the buff would restore the
            // enlarged size.
            大法.GetComponent<战神_buff>().记录缩放 = this.释放者.GetComponent<character>().缩放;

            this.释放者.GetComponent<character>().缩放 = 东方神话效果辅助.获取法天相地缩放(释放者, 2f);
            释放者.设置朝向(true);
            if (东方神话效果辅助.法天相地已激活(释放者))
            {
                东方神话效果辅助.应用法天相地描边(释放者);
            }

            var 战神角色 = this.释放者.GetComponent<character>();
            // 使用安全转换防止极端数值导致溢出负数
            战神角色.true_最大物理伤害 = character.安全四舍五入到Long((double)战神角色.true_最大物理伤害 + num);
            战神角色.true_最小物理伤害 = character.安全四舍五入到Long((double)战神角色.true_最小物理伤害 + num);
            战神角色.true_hp = character.安全四舍五入到Long((double)战神角色.true_hp + num2);
            战神角色.true_maxHP = character.安全四舍五入到Long((double)战神角色.true_maxHP + num2);

            // Existing tweens are killed so the punch starts from the current scale, and
            // KillOnDisable stops it if the caster is disabled.
            DG.Tweening.DOTween.Kill(释放者.transform, false);
            DG.Tweening.TweenSettingsExtensions.SetLink<DG.Tweening.Tweener>(DG.Tweening.ShortcutExtensions.DOPunchScale(释放者.transform, Vector3.one * 0.3f, 0.4f, 6, 0.5f), 释放者.gameObject, DG.Tweening.LinkBehaviour.KillOnDisable);
            StartCoroutine(角色闪光(释放者, new Color(1f, 0.85f, 0.2f), 0.6f));

            // 读取战神专属天赋
            if (天赋管理器.Instance != null)
            {
                int 平砸回血 = 天赋管理器.Instance.获取技能特殊整数加成(释放者, "");
                float 攻击回血比例 = 天赋管理器.Instance.获取技能特殊浮点加成(释放者, "");
                int 总回血 = 平砸回血;
                if (攻击回血比例 > 0f)
                {
                    总回血 += character.安全四舍五入到Int(释放者.true_maxHP * 攻击回血比例);
                }
                if (总回血 > 0)
                {
                    // The heal is flat plus a share of max HP, capped at max HP.
                    释放者.true_hp = Math.Min(释放者.true_hp + 总回血, 释放者.true_maxHP);
                    if (GamePlay.Instance != null)
                        GamePlay.Instance.发射飞字(释放者.transform.position, 伤害数字.伤害类型.治疗, 总回血.ToString());
                }
            }
        }
    }

    private IEnumerator 角色闪光(character 角色, Color 闪光色, float 持续)
    {
        // Skips characters with no sprites; null entries are left untouched.
        if (角色 == null || 角色.精灵表 == null || 角色.精灵表.Count == 0) yield break;

        Color[] 原色列表 = new Color[角色.精灵表.Count];
        for (int i = 0; i < 角色.精灵表.Count; i++)
        {
            if (角色.精灵表[i] != null) 原色列表[i] = 角色.精灵表[i].color;
        }

        // Half the duration fades to the flash colour and half fades back; with 0.6 seconds each
        // half is 0.3.
        float 半程 = 持续 * 0.5f;
        float t = 0f;
        while (t < 半程)
        {
            t += Time.deltaTime;
            float ratio = t / 半程;
            for (int i = 0; i < 角色.精灵表.Count; i++)
            {
                if (角色.精灵表[i] != null)
                    角色.精灵表[i].color = Color.Lerp(原色列表[i], 闪光色, ratio);
            }
            yield return null;
        }

        t = 0f;
        while (t < 半程)
        {
            t += Time.deltaTime;
            float ratio = t / 半程;
            for (int i = 0; i < 角色.精灵表.Count; i++)
            {
                if (角色.精灵表[i] != null)
                    角色.精灵表[i].color = Color.Lerp(闪光色, 原色列表[i], ratio);
            }
            yield return null;
        }

        // Reassigning the saved colours clears any remainder left by the last frame's
        // interpolation.
        for (int i = 0; i < 角色.精灵表.Count; i++)
        {
            if (角色.精灵表[i] != null) 角色.精灵表[i].color = 原色列表[i];
        }
    }
}
