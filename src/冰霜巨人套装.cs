/*
 * While at least one piece is equipped, enlarges the owner's transform to 1.3 times its recorded
 * scale every frame, and restores that scale when pieces drop to zero. Static lookups read the set
 * through the character's 套装层 for combat code: slow and damage reduction from one piece, a frost
 * mastery bonus at three, freeze chance at four, and bonus damage against frozen targets at five.
 * Descriptions are formatted from the same constants.
 */
using UnityEngine;

public class 冰霜巨人套装 : 套装效果
{
    private const float 体型倍率 = 1.3f;
    private const float 移速倍率 = 0.5f;
    private const float 基础减伤 = 0.25f;
    private const float 三件冰霜掌握加成 = 0.30f;
    private const float 四件冻结概率 = 0.15f;
    private const float 五件冻结增伤 = 0.25f;

    private void Update()
    {
        应用体型();
    }

    public override void 主描述刷新()
    {
        名字 = I2.Loc.LocalizationManager.GetTranslation("套装_冰霜巨人");
        套装描述 = I2.Loc.LocalizationManager.GetTranslation("套装_冰霜巨人描述");
        // With these constants the main description shows 30, 50 and 25.
        主描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("套装_冰霜巨人主描述"), Mathf.RoundToInt(体型倍率 * 100f - 100f), Mathf.RoundToInt(100f - 移速倍率 * 100f), Mathf.RoundToInt(基础减伤 * 100f));
        三件描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("套装_冰霜巨人三件"), Mathf.RoundToInt(三件冰霜掌握加成 * 100f));
        四件描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("套装_冰霜巨人四件"), Mathf.RoundToInt(四件冻结概率 * 100f));
        五件描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("套装_冰霜巨人五件"), Mathf.RoundToInt(五件冻结增伤 * 100f));
    }

    /// <summary>
    /// -1 marks that no scale has been recorded yet; once set, the record is kept for the
    /// component's lifetime.
    /// </summary>
    private float _原始缩放记录 = -1f;

    private void 应用体型()
    {
        if (释放人 == null)
        {
            return;
        }

        bool 启用体型 = 套装件数 >= 1;
        Transform 拥有者变换 = 释放人.transform;
        if (启用体型)
        {
            if (_原始缩放记录 < 0f)
            {
                // Uses the absolute X scale so a negative, flipped facing does not enter the
                // record.
                _原始缩放记录 = Mathf.Abs(拥有者变换.localScale.x);
            }
            float 目标缩放 = _原始缩放记录 * 体型倍率;
            // Writes only when the size differs, keeping X's sign for facing and scaling Y and Z
            // uniformly.
            if (!Mathf.Approximately(Mathf.Abs(拥有者变换.localScale.x), 目标缩放))
            {
                拥有者变换.localScale = new Vector3(
                    拥有者变换.localScale.x < 0f ? -目标缩放 : 目标缩放,
                    目标缩放,
                    目标缩放);
            }
        }
        else if (_原始缩放记录 > 0f)
        {
            float 恢复值 = _原始缩放记录;
            if (!Mathf.Approximately(Mathf.Abs(拥有者变换.localScale.x), 恢复值))
            {
                拥有者变换.localScale = new Vector3(
                    拥有者变换.localScale.x < 0f ? -恢复值 : 恢复值,
                    恢复值,
                    恢复值);
            }
        }
    }

    // 外部引用

    public static float 获取移速倍率(character 角色)
    {
        冰霜巨人套装 套装 = 获取套装(角色);
        if (套装 == null || 套装.套装件数 < 1)
        {
            // Returns a neutral multiplier when the set is missing or has no pieces.
            return 1f;
        }
        return 移速倍率;
    }

    public static float 获取减伤比例(character 角色)
    {
        冰霜巨人套装 套装 = 获取套装(角色);
        if (套装 == null || 套装.套装件数 < 1)
        {
            return 0f;
        }
        return 基础减伤;
    }

    public static float 获取冰霜掌握加成(character 角色)
    {
        冰霜巨人套装 套装 = 获取套装(角色);
        if (套装 == null || 套装.套装件数 < 3)
        {
            return 0f;
        }
        return 三件冰霜掌握加成;
    }

    public static float 获取冻结概率(character 攻击者)
    {
        冰霜巨人套装 套装 = 获取套装(攻击者);
        if (套装 == null || 套装.套装件数 < 4)
        {
            return 0f;
        }
        return 四件冻结概率;
    }

    public static float 获取对冻结增伤(character 攻击者, character 目标)
    {
        冰霜巨人套装 套装 = 获取套装(攻击者);
        if (套装 == null || 套装.套装件数 < 5 || 目标 == null)
        {
            return 0f;
        }

        if (目标.debuff == null)
        {
            return 0f;
        }

        // Returns the five-piece bonus on the first freeze debuff child with time remaining;
        // otherwise returns 0.
        for (int i = 0; i < 目标.debuff.childCount; i++)
        {
            var 子节点 = 目标.debuff.GetChild(i);
            Buff buff = 子节点?.GetComponent<Buff>();
            if (buff != null && buff.类型 == Buff.buff类型.冻结 && buff.剩余时间 > 0f)
            {
                return 五件冻结增伤;
            }
        }

        return 0f;
    }

    private static 冰霜巨人套装 获取套装(character 角色)
    {
        if (角色 == null || 角色.套装层 == null)
        {
            return null;
        }

        return 角色.套装层.冰霜巨人;
    }
}
