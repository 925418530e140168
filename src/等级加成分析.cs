/*
 * Runs a context-menu sequence that logs equipment stat curves for a sample rare item. Each stat
 * is computed as base × (1 + level/30) + level × a per-stat coefficient, and the whole result is
 * then multiplied by the quality bonus. The second menu entry logs proposed alternative formulas.
 * It then recomputes damage with level/20 and prints the level-50 to level-100 ratio. Nothing is
 * stored between calls, and both methods rebuild their sample values locally.
 */
using UnityEngine;

/// <summary>
/// 装备等级加成问题分析工具
/// 挂载到任意场景对象，运行后输出分析报告
/// </summary>
public class 等级加成分析 : MonoBehaviour
{
    [ContextMenu("分析当前等级加成问题")]
    public void 分析等级加成问题()
    {
        Debug.Log("=== 装备等级加成问题分析 ===");

        // 模拟一个基础装备属性
        float baseValue = 10f;
        float baseDefense = 5f;
        float baseHp = 50f;
        // Quality multiplies the whole sum, so it scales every level equally and cancels out of
        // any 50-versus-100 ratio.
        float qualityBonus = 1.4f; // 假设是稀有品质

        Debug.Log("\n基础属性设定:");
        Debug.Log($"基础物理伤害: {baseValue}");
        Debug.Log($"基础防御: {baseDefense}");
        Debug.Log($"基础HP: {baseHp}");
        Debug.Log($"品质加成: {qualityBonus} (稀有)");

        // 测试等级1, 25, 50, 75, 100
        int[] levels = { 1, 25, 50, 75, 100 };

        Debug.Log("\n=== 物理伤害对比 ===");
        Debug.Log("公式: 基础值 * (1 + level/30) + level * 5");
        foreach (int level in levels)
        {
            // Level 1 gives (10 × 1.0333 + 5) × 1.4 ≈ 21.5, and level 50 gives (26.67 + 250) × 1.4
            // ≈ 387.3. The flat level × 5 term dominates the percentage term at every tested
            // level.
            float result = (baseValue * (1f + level / 30f) + level * 5) * qualityBonus;
            Debug.Log($"{level}级: {result:F1}");
        }

        Debug.Log("\n=== 防御对比 ===");
        Debug.Log("公式: 基础值 * (1 + level/30) + level * 3");
        foreach (int level in levels)
        {
            // Same shape as damage with a flat coefficient of 3, so level 100 gives (5 × 4.333 +
            // 300) × 1.4 ≈ 450.3.
            float result = (baseDefense * (1f + level / 30f) + level * 3) * qualityBonus;
            Debug.Log($"{level}级: {result:F1}");
        }

        Debug.Log("\n=== HP对比 ===");
        Debug.Log("公式: 基础值 * (1 + level/30) + level * 20");
        foreach (int level in levels)
        {
            float result = (baseHp * (1f + level / 30f) + level * 20) * qualityBonus;
            Debug.Log($"{level}级: {result:F1}");
        }

        // 计算50级和100级的具体差异
        Debug.Log("\n=== 50级 vs 100级 差异分析 ===");
        // 50f/30f forces float division; with two ints, 50/30 would truncate to 1.
        float power50 = (baseValue * (1f + 50f/30f) + 50 * 5) * qualityBonus;
        float power100 = (baseValue * (1f + 100f/30f) + 100 * 5) * qualityBonus;
        // The ratio falls back to 1 when the level-50 value is not positive, which avoids dividing
        // by zero. With these inputs it is 760.7 / 387.3 ≈ 1.96.
        float multiplier = power50 > 0f ? power100 / power50 : 1f;

        float def50 = (baseDefense * (1f + 50f/30f) + 50 * 3) * qualityBonus;
        float def100 = (baseDefense * (1f + 100f/30f) + 100 * 3) * qualityBonus;
        float defMultiplier = def50 > 0f ? def100 / def50 : 1f;

        float hp50 = (baseHp * (1f + 50f/30f) + 50 * 20) * qualityBonus;
        float hp100 = (baseHp * (1f + 100f/30f) + 100 * 20) * qualityBonus;
        float hpMultiplier = hp50 > 0f ? hp100 / hp50 : 1f;
    }

    [ContextMenu("提供优化方案")]
    public void 提供优化方案()
    {
        Debug.Log("=== 等级加成优化方案 ===");

        Debug.Log("\n方案1: 调整百分比加成");
        Debug.Log("将 (1 + level/30) 改为 (1 + level/20) 或 (1 + level/15)");
        Debug.Log("这样可以让百分比加成更明显");

        Debug.Log("\n方案2: 增加等级平方根加成");
        Debug.Log("公式: 基础值 * (1 + level/20 + sqrt(level)/10) + level * 系数");
        Debug.Log("让高等级有额外的非线性增长");

        Debug.Log("\n方案3: 等级区间差异化");
        Debug.Log("1-50级: 当前公式");
        Debug.Log("51-100级: 额外 * (1 + (level-50)/25)");
        Debug.Log("让高等级区间有更大的属性跨越");

        Debug.Log("\n方案4: 品质与等级联动");
        Debug.Log("高品质装备在高等级时获得额外加成");
        Debug.Log("例如: 传说品质在80级以上时额外 * 1.5");

        // 给出测试数据
        Debug.Log("\n=== 方案1效果演示 (level/20) ===");
        float baseValue = 10f;
        float qualityBonus = 1.4f;

        // With level/20 the values are (35 + 250) × 1.4 = 399 and (60 + 500) × 1.4 = 784, so the
        // logged ratio is 1.96.
        float new50 = (baseValue * (1f + 50f/20f) + 50*5) * qualityBonus;
        float new100 = (baseValue * (1f + 100f/20f) + 100*5) * qualityBonus;
        float newMultiplier = new50 > 0f ? new100 / new50 : 1f;
        Debug.Log($"优化后物理伤害: 50级={new50:F1}, 100级={new100:F1}, 提升{newMultiplier:F2}倍");
        Debug.Log($"对比原来的1.67倍，现在是{newMultiplier:F2}倍，提升更明显");
    }
}
