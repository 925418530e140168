/*
 * Three passive-skill growth classes each build their main description by scaling 被动.等级 and
 * formatting a localized template; at level 3 the values are 15 and 45, then 150, then 300.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class 忠诚特训_成长 : 技能成长
{
    public override void 生成主描述()
    {
        int 额外恢复每秒 = 被动.等级 * 5;  // 额外生命恢复/秒
        int 最大生命加成 = 被动.等级 * 15;  // 最大生命加成%

        string 描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_忠诚特训描述"), 额外恢复每秒, 最大生命加成);

        GetComponent<被动技能>().主描述 = 描述;
    }
}

public class 战斗特训_成长 : 技能成长
{
    public override void 生成主描述()
    {
        int 物理攻击加成 = 被动.等级 * 50;  // 物理攻击加成%
        
        string 描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_战斗特训描述"), 物理攻击加成);
        
        GetComponent<被动技能>().主描述 = 描述;
    }
}

public class 生存特训_成长 : 技能成长
{
    public override void 生成主描述()
    {
        int 最大生命加成 = 被动.等级 * 100; // 最大生命提升
        GetComponent<被动技能>().主描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_生存特训描述"), 最大生命加成);
    }
}
