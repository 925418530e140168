/*
 * Grants a 16 s defence buff of 40 + 14 per level, for example 82 at level 3. An existing buff
 * under the caster's buff node whose name contains 雷霆 is refreshed: its old defence is removed,
 * the new amount is added and its timer is reset. Otherwise a new pooled buff is spawned, the
 * defence is added, and the buff and its follow target are bound to the caster.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;

public class 雷霆铠甲_技能 : SkillBase
{ 
    public override void 生成主描述()
    {
        string 防御 = LocalizationManager.GetTranslation("角色面板_防御");
        string 提示 = LocalizationManager.GetTranslation("技能_持续伤害");
        主描述 = string.Format("{0} +{1}\n{2}",防御, 40+等级*14,提示);
    }
    public override IEnumerator 释放技能()
    {
        yield return 协程优化工具.等待(0.3f);
        int 加成 = 40 + 等级 * 14;
        float 持续时间 = 16f;
        foreach (Transform buffTr in 释放者.buff)
        {
            失去BUFF降属性 hp = buffTr.GetComponent<失去BUFF降属性>();
            if (hp != null && hp.防御 > 0 && buffTr.name.Contains("雷霆"))
            {
                释放者.true_防御 -= hp.防御;
				释放者.true_防御 = character.安全四舍五入到Int((double)释放者.true_防御 + 加成);
				hp.防御 = 加成;
                hp.倒计数 = 持续时间;
                yield break;
            }
        }
        GameObject 实例 = null;
        实例 = 子弹对象池辅助.创建子弹(子弹, 层级.Instance.子弹层.transform.position, Quaternion.identity, 释放者.buff);
        if (实例 == null)
        {
            yield break;
        }
        实例.GetComponent<失去BUFF降属性>().目标 = 释放者;
        释放者.true_防御 = character.安全四舍五入到Int((double)释放者.true_防御 + 加成);
        实例.GetComponent<失去BUFF降属性>().防御 = 加成;
        实例.GetComponent<失去BUFF降属性>().倒计数 = 持续时间;
        实例.GetComponent<子弹跟随>().目标 = 释放者.transform; // 绑定子弹跟随目标
    }
}
