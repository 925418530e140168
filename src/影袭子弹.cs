/*
 * Each late frame, keeps the bullet at its caster's position plus a serialized offset, taking the
 * caster from the parent skill when none is set.
 */
using UnityEngine;

public class 影袭子弹 : 子弹Base
{
    [SerializeField]
    private Vector3 跟随偏移 = new Vector3(0f, 0.1f, 0f);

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
