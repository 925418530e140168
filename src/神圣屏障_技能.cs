/*
 * After half a second, spawns one projectile just above each enemy, gives it the caster and a
 * damage rate equal to the described 40 + 35 × level (110 at level 2), and slides it in world Y to
 * just above the caster's height over 0.3 seconds. Both offsets scale with the scene-scale
 * setting.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class 神圣屏障_技能 : SkillBase
{
    public override void 生成主描述(){
        int 数值 = 40 + 等级 * 35;
        string 持续秒数 = string.Format(I2.Loc.LocalizationManager.GetTranslation("通用描述_持续秒数"), 5);
        主描述 =  string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_神圣屏障描述"), 数值) + "\n" + 持续秒数;
    }


    // 在这里编写技能的逻辑(无论技能效果是什么,都在这个函数中编写,通常是一个携程)
    public override IEnumerator 释放技能()
    {

        yield return new WaitForSeconds(0.5f);
        if (层级.Instance.敌人层.childCount > 0){
            foreach (Transform 敌人 in 层级.Instance.敌人层){
                
                GameObject 当前子弹 = 创建自由子弹(子弹,敌人.position + new Vector3(0,0.2f * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放,0));
                当前子弹.GetComponent<子弹Base>().释放人 = 释放者;
                当前子弹.GetComponent<子弹Base>().伤害倍率 = 40 + 等级 * 35;
                当前子弹.transform.DOMoveY(释放者.transform.position.y+(0.05f* 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放),0.3f);

            }
        }
    }
}
