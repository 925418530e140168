/*
 * Private helpers for 存档: one copies a 系统存档类 settings record field by field into a new instance,
 * the other maps a task index to a 资格证等级 tier.
 */
using System.Xml.Serialization;
using UnityEngine;

public partial class 存档 : MonoBehaviour
{
    private static 系统存档类 深拷贝系统存档(系统存档类 源)
    {
        // A null source yields a new default record, never null.
        if (源 == null) return new 系统存档类();
        return new 系统存档类 {
            BGM音量 = 源.BGM音量,
            音效音量 = 源.音效音量,
            隐藏后静音 = 源.隐藏后静音,
            显示设置 = 源.显示设置,
            老板键组合 = 源.老板键组合,
            始终置顶 = 源.始终置顶,
            允许拖拽场景 = 源.允许拖拽场景,
            显示伤害数字 = 源.显示伤害数字,
            屏蔽特效 = 源.屏蔽特效,
            禁用传奇BOSS震动 = 源.禁用传奇BOSS震动,
            当前屏幕序号 = 源.当前屏幕序号,
            允许老板键 = 源.允许老板键,
            监听1 = 源.监听1,
            监听2 = 源.监听2,
            下一个角色ID = 源.下一个角色ID
        };
    }

    private 资格证等级 推导证级_依据任务序号(int 序) 
    {
        // Checked highest first; e.g. 20 gives 王级佣兵证, and anything below 18 gives 高级佣兵证.
        if (序 >= 21) return 资格证等级.帝级佣兵证;
        if (序 >= 20) return 资格证等级.王级佣兵证;
        if (序 >= 19) return 资格证等级.大师级佣兵证;
        if (序 >= 18) return 资格证等级.专家级佣兵证;
        return 资格证等级.高级佣兵证;
    }
}
