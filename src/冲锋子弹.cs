/*
 * Keeps the bullet on its caster plus an offset every frame, taking the caster from the parent
 * skill when unset.
 */
using UnityEngine;

/// <summary>
/// 冲锋子弹：子弹跟随释放者移动
/// </summary>
public class 冲锋子弹 : 子弹Base
{
    [SerializeField] private Vector3 跟随偏移 = new Vector3(0, 0.1f, 0);

    private void LateUpdate()
    {
        if (释放人 == null && 父技能 != null)
        {
            释放人 = 父技能.释放者;
        }
        if (释放人 != null)
        {
            transform.position = 释放人.transform.position + 跟随偏移;
        }
    }
}
