/*
 * When this buff object is destroyed, tells its caster to recompute the blood-rage awakening
 * bonus.
 */
using UnityEngine;

public class 血怒觉醒_buff : Buff
{
    public float 提升数值;

    private void OnDestroy()
    {
        // 计算失效后重置加成
        if (释放角色 != null)
        {
            释放角色.更新血怒觉醒加成();
        }
    }
}
