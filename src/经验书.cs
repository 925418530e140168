/*
 * Adds experience to the character shown in the single-character attribute panel. Using one opens
 * the quantity popup, or uses one book without it; use-all takes the inventory count, and both are
 * capped at 10000. After the books are deducted, the gain is the base times the count. It is
 * capped by the experience needed to climb 最大提升等级数 levels per book, then raised to the floor value
 * inside the floor band. The gain is added, the character settles level-ups, low leftover
 * experience is topped up, and feedback plays.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

/// <summary>
/// 经验书：使用后为当前角色增加经验。
/// 使用任意数量有单次上限，点开弹数量选择，支持批量自动升级。
/// 部分经验书在保底等级区间内按当前升级所需经验的比例提供保底经验。
/// </summary>
public class 经验书 : Goodsbase
{
    [Tooltip("单本基础经验值（区间修正前）")]
    public long 基础经验 = 100000;

    [Tooltip("单本最多带来的升级数：按当前等级+N级所需累计经验封顶（低级书5、高级书30）")]
    public int 最大提升等级数 = 5;

    [Tooltip("保底区间起始等级（含），低于该等级无保底")]
    public int 保底起始等级 = 3000;

    [Tooltip("保底区间结束等级（不含），达到后取消保底只按基础经验")]
    public int 保底结束等级 = 4000;

    [Tooltip("保底起始比例：处于保底起始等级时给 当前升级所需经验×此比例，随等级线性衰减到0；低级/中级书设0=禁用保底")]
    public float 保底起始比例 = 0f;

    /// <summary>
    /// 单次使用上限
    /// </summary>
    private const int 单次使用上限 = 10000;

    public override void 使用物品()
    {
        
        // The menu closes first, even when no character is selected.
        GamePlay.Instance.库存管理.使用物品菜单.SetActive(false);

        character 目标角色 = 获取当前角色();
        if (目标角色 == null)
        {
            提示(取翻译("提示_请先选择角色", "请先选择要使用经验书的角色"));
            return;
        }


        // 弹出数量选择UI，1..单次上限调整
        确认使用物品数量UI 弹窗 = 确认使用物品数量UI.获取弹窗();
        if (弹窗 == null)
        {
            // 无弹窗UI时向后兼容：直接使用一本
            消耗并加经验(目标角色, 1);
            return;
        }

        string 显示名 = I2.Loc.LocalizationManager.GetTranslation(物品名字, true, 0, true, false, null, null, true);
        if (string.IsNullOrEmpty(显示名) || 显示名 == 物品名字)
        {
            显示名 = name.Replace("(Clone)", string.Empty);
        }

        弹窗.打开(this, (数量) =>
        {
            // The popup's value is capped at 10000 again here.
            消耗并加经验(目标角色, Mathf.Min(数量, 单次使用上限));
        }, 显示名, 单次使用上限);
    }

    public override void 使用全部()
    {
        
        GamePlay.Instance.库存管理.使用物品菜单.SetActive(false);

        character 目标角色 = 获取当前角色();
        if (目标角色 == null)
        {
            提示(取翻译("提示_请先选择角色", "请先选择要使用经验书的角色"));
            return;
        }

        int 总数量 = GamePlay.Instance.库存管理.获取物品数量(物品名字);
        if (总数量 <= 0)
        {
            return;
        }

        // 全部使用仍受单次上限约束
        消耗并加经验(目标角色, Mathf.Min(总数量, 单次使用上限));
    }

    private void 消耗并加经验(character 目标角色, int 使用数量)
    {
        // 验证并确保有正确的仓库选择
        GamePlay.Instance.验证当前选择仓库();

        // Books are deducted before the gain is computed; a failed deduction changes nothing.
        bool 扣除成功 = GamePlay.Instance.库存管理.消耗物品(物品名字, 使用数量);

        if (!扣除成功)
        {
            return;
        }

        int 升级前等级 = 目标角色.level;
        long 总增量 = 计算总经验(目标角色, 使用数量);

        // 经验整段累加，由角色统一结算升级
        目标角色.exp += 总增量;
        // Resets a negative total to 0 before level-ups are settled.
        if (目标角色.exp < 0)
        {
            目标角色.exp = 0;
        }

        目标角色.结算累积经验();

        int 升级数 = 目标角色.level - 升级前等级;
        if (升级数 > 0)
        {
            // 升级后剩余经验过少时，补到当前升级所需经验的8%~15%
            long 溢出上限 = (long)(目标角色.maxexp * 0.08f);
            if (目标角色.exp < 溢出上限)
            {
                目标角色.exp = (long)(目标角色.maxexp * Random.Range(0.08f, 0.15f));
            }

            // The "+NLv" text appears only when at least one level was gained.
            GamePlay.Instance.发射飞字(目标角色.transform.position, 伤害数字.伤害类型.绿色, $"+{升级数}Lv");
        }

        播放使用反馈(目标角色, 升级数 > 0);

        Debug.Log($"[经验书] {物品名字} 使用{使用数量}本：获得经验{总增量}，{升级前等级}级 → {目标角色.level}级，当前exp={目标角色.exp}/{目标角色.maxexp}");
    }

    private static void 播放使用反馈(character 目标角色, bool 升级了)
    {
        // 在角色身上播放经验书特效
        if (目标角色 != null
            && 目标角色.transform != null)
        {
            目标角色.播放经验书特效();
        }

        // Failures while playing the sound are swallowed so they cannot interrupt the feedback.
        try
        {
            if (声音.Instance != null)
            {
                // 升级用 SSR 音效（与普通经验不同），否则复用拾取“哔”
                声音.Instance.播放SE(升级了 ? 声音.Instance.SSR : 声音.Instance.拾取音效);
            }
        }
        catch { }

        // 属性框正显示当前角色时立即刷新一次，避免经验条要等下一个操作回合才更新
        try
        {
            // Refreshes only when the panel is showing this same character.
            if (层级.Instance != null && 层级.Instance.单独角色属性框 != null
                && 层级.Instance.单独角色属性框.对应角色 == 目标角色)
            {
                层级.Instance.单独角色属性框.刷新();
            }
        }
        catch { }
    }

    /// <summary>
    /// 计算当前角色使用指定数量经验书后的最终增量。
    /// 规则：按最大提升等级数所需累计经验封顶，保底区间内再取保底经验与封顶结果的较大值。
    /// </summary>
    private long 计算总经验(character 目标角色, int 使用数量)
    {
        long 原始总经验 = 基础经验 * 使用数量;
        long 最终总经验 = 原始总经验;

        if (最大提升等级数 > 0)
        {
            // Example: 3 books of a 5-level book allow up to 15 levels of requirements.
            int 最大目标等级 = 最大提升等级数 * 使用数量;
            long 封顶经验 = 0;
            // Adds the requirement of each level from the current one and stops once the sum
            // reaches the raw total, so the cap never exceeds the raw total.
            for (int i = 0; i < 最大目标等级; i++)
            {
                封顶经验 += 计算升级需求经验(目标角色.level + i);
                if (封顶经验 >= 原始总经验)
                {
                    封顶经验 = 原始总经验;
                    break;
                }
            }

            if (封顶经验 < 最终总经验)
            {
                最终总经验 = 封顶经验;
            }
        }

        if (保底起始比例 > 0 && 保底结束等级 > 保底起始等级 && 目标角色.level >= 保底起始等级 && 目标角色.level < 保底结束等级)
        {
            // Example: start 3000, end 4000, ratio 0.5 and level 3500 give 0.5 × 500 / 1000 = 0.25
            // of the current requirement.
            float 比例 = 保底起始比例 * (保底结束等级 - 目标角色.level) / (float)(保底结束等级 - 保底起始等级);
            // The floor is computed per book, then multiplied by the count, and may exceed the
            // level cap.
            long 保底 = (long)(计算升级需求经验(目标角色.level) * 比例) * 使用数量;
            if (保底 > 最终总经验)
            {
                最终总经验 = 保底;
            }
        }

        return 最终总经验;
    }

    private static long 计算升级需求经验(int 等级)
    {
        // Levels below 1 are priced as level 1.
        if (等级 < 1)
        {
            等级 = 1;
        }

        // 只对高等级做难度修正，普通区间仍是基础公式。
        float 难度修正 = 1f;
        if (等级 >= 8000)
        {
            难度修正 = 2.5f;
        }
        else if (等级 >= 7000)
        {
            难度修正 = 2.25f;
        }
        else if (等级 >= 6000)
        {
            难度修正 = 2f;
        }
        else if (等级 >= 5000)
        {
            难度修正 = 1.75f;
        }
        else if (等级 >= 4000)
        {
            难度修正 = 1.5f;
        }
        else if (等级 >= 3000)
        {
            难度修正 = 1.25f;
        }

        // Example: level 1 costs 200 × 1 × 1 = 200, and levels 3000..3999 cost 1.25 times the base
        // formula.
        double 原始需求经验 = 200.0 * System.Math.Pow(等级, 1.6) * 难度修正;
        if (double.IsNaN(原始需求经验) || double.IsInfinity(原始需求经验) || 原始需求经验 > 9e18)
        {
            // Requirements that are NaN, infinite or above 9e18 return long.MaxValue instead of
            // overflowing the cast.
            return long.MaxValue;
        }

        // Each level costs at least 1.
        return System.Math.Max(1, (long)原始需求经验);
    }

    /// <summary>
    /// 取当前查看的角色：属性框对应的角色，没有属性框时返回null
    /// </summary>
    private static character 获取当前角色()
    {
        // Returns whichever character the panel holds, which may itself be null.
        if (层级.Instance != null && 层级.Instance.单独角色属性框 != null)
        {
            return 层级.Instance.单独角色属性框.对应角色;
        }

        return null;
    }

    private static void 提示(string 文本)
    {
        if (GamePlay.Instance != null && GamePlay.Instance.警告文字 != null)
        {
            GamePlay.Instance.警告文字.SetActive(true);
            TextMeshProUGUI 组件 = GamePlay.Instance.警告文字.GetComponent<TextMeshProUGUI>();
            if (组件 != null)
            {
                组件.text = 文本;
            }
        }

        Debug.LogWarning("[经验书] " + 文本);
    }

    private static string 取翻译(string 键, string 默认文本)
    {
        string 翻译 = LocalizationManager.GetTranslation(键, true, 0, true, false, null, null, true);
        // An empty translation, or one equal to the key, falls back to the given default text.
        return !string.IsNullOrEmpty(翻译) && 翻译 != 键 ? 翻译 : 默认文本;
    }
}
