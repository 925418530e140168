/*
 * Periodically logs a report on one assigned character of the 发明家 job and flags suspicious damage
 * values, and also logs damage events and stat changes that other code passes in. Awake keeps a
 * single 发明家伤害诊断 reachable through Instance. Callers pick the target with 设置诊断角色, and Update then
 * runs 诊断当前角色 at most once per 诊断间隔 seconds. 记录伤害事件 and 记录属性变化 run only when called, but obey the
 * same 启用诊断 switch and the same 发明家 job filter.
 */
using UnityEngine;

/// <summary>
/// 发明家伤害诊断系统
/// 用于检测发明家角色异常的血量伤害数值
/// </summary>
public class 发明家伤害诊断 : MonoBehaviour
{
    private static 发明家伤害诊断 _instance;
    public static 发明家伤害诊断 Instance => _instance;

    [Header("诊断设置")]
    public bool 启用诊断 = true;
    public float 诊断间隔 = 5f;

    private float _上次诊断时间;
    private character _当前角色;

    private void Awake()
    {
        // A second instance destroys its whole GameObject, and returns before it can replace the
        // instance that registered first.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
    }

    private void Update()
    {
        if (!启用诊断)
            return;

        // _上次诊断时间 starts at 0, so with 诊断间隔 = 5 the first report appears once Time.time reaches 5,
        // then at about 10, 15 and so on. The timer still advances when no character is set.
        if (Time.time - _上次诊断时间 < 诊断间隔)
            return;

        _上次诊断时间 = Time.time;
        诊断当前角色();
    }

    /// <summary>
    /// 设置需要诊断的角色
    /// </summary>
    public void 设置诊断角色(character 角色)
    {
        // Passing null clears the target, and later diagnosis passes do nothing until a new
        // character is set.
        _当前角色 = 角色;
        if (角色 != null)
        {
            Debug.Log($"[发明家诊断] 已设置诊断角色: {角色.Cname} (职业: {角色.角色职业})");
        }
    }

    /// <summary>
    /// 诊断当前角色的伤害属性
    /// </summary>
    private void 诊断当前角色()
    {
        if (_当前角色 == null)
            return;

        // 只诊断发明家角色
        if (_当前角色.角色职业 != character.职业.发明家)
            return;

        var 诊断报告 = new System.Text.StringBuilder();
        诊断报告.AppendLine($"========== 发明家伤害诊断 ==========");
        诊断报告.AppendLine($"角色: {_当前角色.Cname}");
        诊断报告.AppendLine($"等级: {_当前角色.level}");
        诊断报告.AppendLine($"品质: {_当前角色.品质}");
        诊断报告.AppendLine("");

        // 原始属性
        诊断报告.AppendLine("--- 基础属性 ---");
        诊断报告.AppendLine($"物理伤害: {_当前角色.最小物理伤害} ~ {_当前角色.最大物理伤害}");
        诊断报告.AppendLine($"魔法伤害: {_当前角色.最小魔法伤害} ~ {_当前角色.最大魔法伤害}");
        诊断报告.AppendLine($"防御: {_当前角色.防御}");
        诊断报告.AppendLine($"暴击概率: {_当前角色.暴击概率:F3}");
        诊断报告.AppendLine($"暴击伤害: {_当前角色.暴击伤害:F3}");
        诊断报告.AppendLine("");

        // 计算属性
        诊断报告.AppendLine("--- True属性 (装备+天赋后) ---");
        诊断报告.AppendLine($"True物理伤害: {_当前角色.true_最小物理伤害} ~ {_当前角色.true_最大物理伤害}");
        诊断报告.AppendLine($"True魔法伤害: {_当前角色.true_最小魔法伤害} ~ {_当前角色.true_最大魔法伤害}");
        诊断报告.AppendLine($"True防御: {_当前角色.true_防御}");
        诊断报告.AppendLine($"True暴击概率: {_当前角色.true_暴击概率:F3}");
        诊断报告.AppendLine($"True暴击伤害: {_当前角色.true_暴击伤害:F3}");
        诊断报告.AppendLine($"True宠物掌握: {_当前角色.true_宠物掌握}");
        诊断报告.AppendLine("");

        // 伤害统计
        诊断报告.AppendLine("--- 伤害统计 ---");
        诊断报告.AppendLine($"累计伤害: {_当前角色.伤害统计}");
        诊断报告.AppendLine($"累计治疗: {_当前角色.治疗统计}");
        诊断报告.AppendLine("");

        // 异常检测
        诊断报告.AppendLine("--- 异常检查 ---");
        // Each check below sets this flag on its own and no check stops the others, so one bad
        // value can add several lines to the report.
        bool 有异常 = false;

        // 检查负值
        if (_当前角色.true_最大物理伤害 < 0 || _当前角色.true_最小物理伤害 < 0)
        {
            诊断报告.AppendLine($"[异常] 物理伤害出现负值: {_当前角色.true_最小物理伤害} ~ {_当前角色.true_最大物理伤害}");
            有异常 = true;
        }
        if (_当前角色.true_最大魔法伤害 < 0 || _当前角色.true_最小魔法伤害 < 0)
        {
            诊断报告.AppendLine($"[异常] 魔法伤害出现负值: {_当前角色.true_最小魔法伤害} ~ {_当前角色.true_最大魔法伤害}");
            有异常 = true;
        }

        // 检查异常大值 (int溢出前兆)
        // 关键发现：当属性值过大时，SafeAddInt会钳位到int.MaxValue，导致后续百分比加成失效
        if (Mathf.Abs(_当前角色.true_最大物理伤害) > 1.7e9f || Mathf.Abs(_当前角色.true_最大魔法伤害) > 1.7e9f)
        {
            诊断报告.AppendLine($"[严重异常] 伤害值接近int溢出: 物理={_当前角色.true_最大物理伤害}, 魔法={_当前角色.true_最大魔法伤害}");
            诊断报告.AppendLine("  ⚠️ 这会导致百分比加成计算失效，穿装备后伤害反而降低！");
            有异常 = true;
        }
        // This threshold is lower than the 1.7e9 one above. A value such as 2e9 therefore adds
        // both the severe line and this warning line.
        if (Mathf.Abs(_当前角色.true_最大物理伤害) > 100000000 || Mathf.Abs(_当前角色.true_最大魔法伤害) > 100000000)
        {
            诊断报告.AppendLine($"[警告] 伤害值异常大: 物理={_当前角色.true_最大物理伤害}, 魔法={_当前角色.true_最大魔法伤害}");
            有异常 = true;
        }

        // 检查最小大于最大
        if (_当前角色.true_最小物理伤害 > _当前角色.true_最大物理伤害)
        {
            诊断报告.AppendLine($"[异常] 最小物理伤害大于最大物理伤害: {_当前角色.true_最小物理伤害} > {_当前角色.true_最大物理伤害}");
            有异常 = true;
        }
        if (_当前角色.true_最小魔法伤害 > _当前角色.true_最大魔法伤害)
        {
            诊断报告.AppendLine($"[异常] 最小魔法伤害大于最大魔法伤害: {_当前角色.true_最小魔法伤害} > {_当前角色.true_最大魔法伤害}");
            有异常 = true;
        }

        // 检查宠物掌握异常
        if (_当前角色.true_宠物掌握 < 0)
        {
            诊断报告.AppendLine($"[异常] 宠物掌握出现负值: {_当前角色.true_宠物掌握}");
            有异常 = true;
        }

        // Reached only when no check above fired. The full report is still logged in that case.
        if (!有异常)
        {
            诊断报告.AppendLine("未发现明显异常");
        }

        诊断报告.AppendLine("=====================================");
        Debug.Log(诊断报告.ToString());

        // 输出详细的异常报告
        if (有异常)
        {
            Debug.LogWarning("[发明家诊断] 检测到异常值，可能的原因：");
            Debug.LogWarning("1. int溢出导致百分比加成失效（最可能）");
            Debug.LogWarning("   - 当属性值接近int.MaxValue时，SafeAddInt会钳位到最大值");
            Debug.LogWarning("   - 后续的百分比加成计算会因为基础值过大而失效");
            Debug.LogWarning("   - 导致穿装备后伤害反而比不穿装备低30倍");
            Debug.LogWarning("2. 装备属性叠加顺序问题");
            Debug.LogWarning("3. 天赋百分比加成累乘异常");
            Debug.LogWarning("");
            Debug.LogWarning($"[当前属性值] 物理={_当前角色.true_最小物理伤害}~{_当前角色.true_最大物理伤害}, 魔法={_当前角色.true_最小魔法伤害}~{_当前角色.true_最大魔法伤害}");
            Debug.LogWarning($"[int范围] int.MaxValue={int.MaxValue}, int.MinValue={int.MinValue}");
            // Divides as double, so the integer limits do not truncate the ratio. For example,
            // 1073741823 / 2147483647 × 100 prints 50.00%.
            Debug.LogWarning($"[溢出风险] 物理伤害占比={(_当前角色.true_最大物理伤害 / (double)int.MaxValue * 100):F2}%, 魔法伤害占比={(_当前角色.true_最大魔法伤害 / (double)int.MaxValue * 100):F2}%");
        }
    }

    /// <summary>
    /// 记录伤害事件
    /// </summary>
    public void 记录伤害事件(character 攻击者, character 目标, long 伤害值, string 来源)
    {
        if (!启用诊断)
            return;

        if (攻击者 == null || 攻击者.角色职业 != character.职业.发明家)
            return;

        // A null target is logged as 未知 and does not abort the call. Only the attacker must be
        // non-null and of the 发明家 job.
        Debug.Log($"[发明家伤害事件] 攻击者={攻击者.Cname}, 目标={目标?.Cname ?? "未知"}, 伤害={伤害值}, 来源={来源}");
        Debug.Log($"  攻击者属性: 物攻={攻击者.true_最小物理伤害}~{攻击者.true_最大物理伤害}, 魔攻={攻击者.true_最小魔法伤害}~{攻击者.true_最大魔法伤害}, 宠物掌握={攻击者.true_宠物掌握}");
    }

    /// <summary>
    /// 记录属性变化
    /// </summary>
    public void 记录属性变化(character 角色, string 属性名, int 旧值, int 新值)
    {
        if (!启用诊断)
            return;

        if (角色 == null || 角色.角色职业 != character.职业.发明家)
            return;

        if (旧值 != 新值)
        {
            // Both values are widened to long before subtracting, so extreme pairs do not wrap.
            // Old int.MinValue and new int.MaxValue give 4294967295.
            long 差值 = (long)新值 - (long)旧值;
            Debug.Log($"[发明家属性变化] {角色.Cname}.{属性名}: {旧值} -> {新值} (差值: {差值})");

            // 如果差值异常大，给出警告
            if (System.Math.Abs(差值) > 1000000)
            {
                Debug.LogWarning($"[发明家属性异常] {属性名} 变化异常大: {差值}");
            }
        }
    }
}
