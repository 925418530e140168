/*
 * Holds per-character talent state in static dictionaries keyed by character (or by int for the
 * two temporary-effect tables), together with helpers that stack poison, restore life or mana, add
 * shields and turn talent points into bonus fractions. Time-based entries store an absolute
 * Time.time value, and readers treat an entry as active only while that value is still greater
 * than Time.time. Bonus helpers read points from 天赋管理器.Instance and scale them by fixed per-point
 * factors. The same file also defines TalentNodeGlowEffect, a UI component that swaps an Image
 * onto a per-instance copy of a glow material and pushes colour, intensity and speed into it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class TalentEffectHelper
{
    private sealed class 临时减速状态
    {
        public character 目标;
        public float 原始速度;
        public float 当前最慢速度;
        public float 到期时间;
    }

    private sealed class 临时削甲状态
    {
        public character 目标;
        public int 原始防御;
        public float 当前削甲比例;
        public float 到期时间;
    }

    private static readonly Dictionary<character, float> _诡步到期 = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _终极射手冷却到期 = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _战吼怒涛到期 = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _猛击破甲到期 = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _忍道冷却 = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _快刀冷却减免到期 = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _烟雾Debuff到期 = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _处决印到期 = new Dictionary<character, float>();
    private static readonly Dictionary<character, int> _奥术涌动计数 = new Dictionary<character, int>();
    private static readonly Dictionary<character, bool> _奥术涌动准备 = new Dictionary<character, bool>();
    private static readonly Dictionary<character, float> _奥术涌动冷却到期 = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _冰川核心冷却到期 = new Dictionary<character, float>();
    /// <summary>
    /// Keyed by int rather than character; each value keeps its own target reference and an
    /// absolute expiry time.
    /// </summary>
    private static readonly Dictionary<int, TalentEffectHelper.临时减速状态> _临时减速状态表 = new Dictionary<int, TalentEffectHelper.临时减速状态>();
    private static readonly Dictionary<int, TalentEffectHelper.临时削甲状态> _临时削甲状态表 = new Dictionary<int, TalentEffectHelper.临时削甲状态>();
    private static Dictionary<character, float> _守护之心CD = new Dictionary<character, float>();
    private static Dictionary<character, int> _狂热层数 = new Dictionary<character, int>();
    private static Dictionary<character, float> _狂热计时 = new Dictionary<character, float>();
    private static Dictionary<character, float> _圣光守护时间 = new Dictionary<character, float>();
    private static Dictionary<character, bool> _格挡反击标记 = new Dictionary<character, bool>();
    private static Dictionary<character, bool> _灵巧标记 = new Dictionary<character, bool>();
    private static readonly Dictionary<character, int> _查克拉命中计数 = new Dictionary<character, int>();
    private static readonly Dictionary<character, float> _死亡君主冷却到期 = new Dictionary<character, float>();
    private static readonly Dictionary<character, int> _剑心施法计数 = new Dictionary<character, int>();
    private static readonly Dictionary<character, bool> _剑心待强化 = new Dictionary<character, bool>();
    private static readonly Dictionary<character, SkillBase> _剑心强化技能 = new Dictionary<character, SkillBase>();
    private static readonly Dictionary<int, float> _命中特效目标冷却 = new Dictionary<int, float>();
    private static float _下次命中特效冷却清理时间 = 0f;
    private static readonly List<int> _命中特效待清理目标 = new List<int>();
    private static readonly Dictionary<character, float> _火舌到期 = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _永燃冷却到期 = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _神佑到期 = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _禅心冷却到期 = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _灵魂链接到期 = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _亡灵军团冷却到期 = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _暗杀艺术冷却到期 = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _雷遁下次可触发时间 = new Dictionary<character, float>();
    private static readonly Dictionary<character, int> _附魔箭叠层 = new Dictionary<character, int>();
    private static readonly HashSet<string> _附魔箭本次施法触发键 = new HashSet<string>();
    private static readonly Collider2D[] _雷纹碰撞缓存 = new Collider2D[64];
    private static readonly Collider2D[] _烈火步碰撞缓存 = new Collider2D[64];
    private static readonly Dictionary<character, float> _亡者步到期 = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _神迹到期 = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _神迹减伤加成 = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _神迹冷却到期 = new Dictionary<character, float>();
    private static float _下次空键清理时间 = 0f;
    private static readonly List<character> _空键清理缓存 = new List<character>(64);
    private static readonly Dictionary<character, float> _元素脉冲冷却 = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _战旗到期 = new Dictionary<character, float>();
    private static readonly Dictionary<character, int> _战旗点数缓存 = new Dictionary<character, int>();
    private static Dictionary<character, float> _天启CD = new Dictionary<character, float>();
    private static Dictionary<character, float> _天启buff到期 = new Dictionary<character, float>();
    private static Dictionary<character, int> _天启buff点数 = new Dictionary<character, int>();
    private static Dictionary<character, float> _雷纹CD = new Dictionary<character, float>();
    private static Dictionary<character, float> _烈火步CD = new Dictionary<character, float>();
    private static Dictionary<character, float> _终极协议CD = new Dictionary<character, float>();
    private static Dictionary<character, float> _终极协议到期 = new Dictionary<character, float>();
    private static Dictionary<character, float> _千雷CD = new Dictionary<character, float>();
    private static Dictionary<character, int> _千雷计数 = new Dictionary<character, int>();
    private static Dictionary<character, float> _终结射击CD = new Dictionary<character, float>();
    private static Dictionary<character, float> _仁慈CD = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _兽王冷却到期 = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _兽王嘶吼到期 = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _兽王嘶吼加成 = new Dictionary<character, float>();
    private static readonly Dictionary<character, string> _连续施法上次技能 = new Dictionary<character, string>();
    private static readonly Dictionary<character, int> _连续施法层数 = new Dictionary<character, int>();
    private static readonly Dictionary<character, int> _剑意层数 = new Dictionary<character, int>();
    private static readonly Dictionary<character, float> _月神祝福CD = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _杀伐到期 = new Dictionary<character, float>();
    private static readonly Dictionary<character, float> _影链易伤到期 = new Dictionary<character, float>();

    /// <summary>
    /// Merges poison into a single buff on the target: the first application creates it with one
    /// layer, and each later call adds a layer, extends both durations and raises per-tick damage.
    /// Owner and source fields are overwritten on every call, so the latest caster and skill are
    /// recorded. Example: an existing buff with 3 layers, 单次伤害 30 and 4s remaining, hit again with
    /// 固定伤害 10 and 持续时间 3, ends with 4 layers, 单次伤害 40 and 7s remaining.
    /// </summary>
    private static void 应用中毒叠加(character 释放者, character 目标, float 持续时间, long 固定伤害, SkillBase 来源技能, string 来源技能名)
    {
        // Returns silently if the caster, the target, the target's debuff container or any link of
        // the buff-layer chain is missing.
        if (释放者 == null || 目标 == null || 目标.debuff == null || 层级.Instance == null || 层级.Instance.buff层 == null || 层级.Instance.buff层.中毒 == null)
        {
            return;
        }
        bool 已存在;
        Buff buff = Buff.获取或创建可合并Buff(层级.Instance.buff层.中毒, 目标.debuff, out 已存在);
        if (buff == null)
        {
            return;
        }
        // A non-positive fixed damage still adds 1 per layer.
        long 每层伤害 = 固定伤害 > 0L ? 固定伤害 : 1L;
        buff.释放角色 = 释放者;
        buff.触发角色 = 目标;
        buff.归属技能引用 = 来源技能;
        // Uses the explicit name first, then the skill's own 技能名, otherwise null.
        buff.归属技能名 = !string.IsNullOrEmpty(来源技能名) ? 来源技能名 : (来源技能 != null ? 来源技能.技能名 : null);
        buff.伤害间隔 = 1f;
        buff.形式 = Buff.生效形式.持续伤害;
        if (已存在)
        {
            // Both durations are capped at 5000 so repeated stacking cannot grow them without
            // limit.
            buff.持续时间 = Mathf.Min(5000f, buff.持续时间 + 持续时间);
            buff.剩余时间 = Mathf.Min(5000f, buff.剩余时间 + 持续时间);
            // Clamps the stored layer count first, so an out-of-range value cannot push the next
            // step past 0..500.
            int 当前层数 = Mathf.Clamp(buff.层数, 0, 500);
            // At 500 layers damage stops growing, but the durations are still extended.
            if (当前层数 < 500)
            {
                buff.单次伤害 = 安全相加到Long(buff.单次伤害, 每层伤害);
            }
            buff.层数 = Mathf.Min(500, 当前层数 + 1);
            return;
        }
        // Only the newly created buff is reset to the local origin, activated and handed to 池化激活;
        // a merged buff is already live.
        buff.层数 = 1;
        buff.持续时间 = 持续时间;
        buff.剩余时间 = 持续时间;
        buff.单次伤害 = 每层伤害;
        buff.transform.localPosition = Vector3.zero;
        buff.gameObject.SetActive(true);
        buff.池化激活();
    }
    /// <summary>
    /// Heals max(1, round(true_maxHP × 比例)), capped at true_maxHP. With maxHP 1000 and 比例 0.05 that
    /// is 50. The floating text shows the computed amount even when the cap absorbs part of it. The
    /// pre-heal HP and the amount are passed to 尝试应用生命链接.
    /// </summary>
    private static void 文档回复生命(character 角色, float 比例)
    {
        if (角色 == null || 比例 <= 0f)
        {
            return;
        }
        long 回复 = Math.Max(1L, character.安全四舍五入到Long(角色.true_maxHP * 比例));
        long 回复前生命值 = 角色.true_hp;
        角色.true_hp = Math.Min(角色.true_maxHP, 角色.true_hp + 回复);
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(角色.transform.position, 伤害数字.伤害类型.治疗, 回复.ToString());
        }
        尝试应用生命链接(角色, 角色, 回复前生命值, 回复);
    }
    /// <summary>
    /// Same rounding and cap as 文档回复生命 but for mana, with no life-link step.
    /// </summary>
    private static void 文档回复魔法(character 角色, float 比例)
    {
        if (角色 == null || 比例 <= 0f)
        {
            return;
        }
        long 回复 = Math.Max(1L, character.安全四舍五入到Long(角色.true_maxMP * 比例));
        角色.true_mp = Math.Min(角色.true_maxMP, 角色.true_mp + 回复);
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(角色.transform.position, 伤害数字.伤害类型.回蓝, 回复.ToString());
        }
    }
    /// <summary>
    /// Adds at least 1 shield point and runs the new total through Clamp护盾.
    /// </summary>
    private static void 添加文档护盾(character 角色, double 护盾值)
    {
        if (角色 == null || 护盾值 <= 0d)
        {
            return;
        }
        角色.true_护盾 = character.Clamp护盾(角色.true_护盾 + Math.Max(1L, character.安全四舍五入到Long(护盾值)));
    }
    /// <summary>
    /// Maps a skill name to a talent node and base percentage, then resolves them through
    /// 获取文档百分比加成. 群体治愈 and every unlisted name yield 0.
    /// </summary>
    public static float 获取技能治疗加成(character 角色, string 技能名)
    {
        if (角色 == null || string.IsNullOrEmpty(技能名) || 天赋管理器.Instance == null)
        {
            return 0f;
        }
        switch (技能名)
        {
            case "圣杯":
                return 获取文档百分比加成(角色, "node_36_bsp_grail", 0.4f);
            case "月亮井":
                return 获取文档百分比加成(角色, "node_39_elf_moon", 0.5f);
            case "治疗祷言":
                return 获取文档百分比加成(角色, "node_38_priest_angel", 0.4f);
            case "群体治愈":
                return 0f;
            default:
                return 0f;
        }
    }

    /// <summary>
    /// Adds one layer per call, capped at 5, and only while the caster has at least one point in
    /// node_41_swd_intent.
    /// </summary>
    public static void 叠加剑意(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        int 点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_41_swd_intent");
        if (点数 > 0)
        {
            if (!_剑意层数.ContainsKey(释放者)) _剑意层数[释放者] = 0;
            _剑意层数[释放者] = Mathf.Min(5, _剑意层数[释放者] + 1);
        }
    }

    /// <summary>
    /// Bonus = layers × points × 0.05, so 3 layers with 2 points gives 0.3. A caster with no entry
    /// gets 0.
    /// </summary>
    public static float 获取剑意加成(character 释放者)
    {
        if (释放者 == null) return 0f;
        if (_剑意层数.ContainsKey(释放者))
        {
            int 点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_41_swd_intent");
            return _剑意层数[释放者] * 点数 * 0.05f;
        }
        return 0f;
    }

    /// <summary>
    /// Gives 0.04 per point, but only when both 武器 and 副手 are set.
    /// </summary>
    public static float 获取双持专精加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        if (释放者.武器 == null || 释放者.副手 == null) return 0f;
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_44_assn_keystone_assassination") * 0.04f;
    }

    /// <summary>
    /// Restores half of max mana on a 15 second cooldown held as an absolute expiry time. The
    /// cooldown starts before the mana is applied, so a cast at full mana still uses it up.
    /// Example: maxMP 200 and mp 180 give 返蓝 100, mp becomes 200 and the text shows 20.
    /// </summary>
    public static void 尝试触发月神祝福返蓝(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        int 点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_44_elf_keystone_moonlight");
        if (点数 <= 0) return;

        float 上次 = 0f;
        // The stored value is the expiry time, not the last trigger time; a future value means the
        // cooldown is still running.
        if (_月神祝福CD.TryGetValue(释放者, out 上次) && 上次 > Time.time) return;

        int 返蓝 = Mathf.RoundToInt(释放者.true_maxMP * 0.5f);
        // A zero rounded amount returns before the cooldown is written, so the next call can try
        // again.
        if (返蓝 <= 0) return;

        _月神祝福CD[释放者] = Time.time + 15f;
        long 回复前魔法值 = 释放者.true_mp;
        释放者.true_mp = Math.Min(释放者.true_maxMP, 释放者.true_mp + 返蓝);
        long 实际回蓝 = 释放者.true_mp - 回复前魔法值;

        // The text appears only for mana actually gained after the cap.
        if (实际回蓝 > 0 && GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(释放者.transform.position, 伤害数字.伤害类型.回蓝, 实际回蓝.ToString());
        }
    }

    public static void 检查杀伐(character 释放者)
    {
    }

    /// <summary>
    /// False when there is no entry; true only while the stored expiry is still later than
    /// Time.time.
    /// </summary>
    public static bool 是否杀伐激活(character 释放者)
    {
        if (释放者 == null) return false;
        float 到期 = 0f;
        return _杀伐到期.TryGetValue(释放者, out 到期) && 到期 > Time.time;
    }
}
/// <summary>
/// Glow effect for a talent-tree node image. It must sit on a GameObject with an Image, and 激活发光
/// toggles the glow on and off.
/// </summary>
[RequireComponent(typeof(UnityEngine.UI.Image))]
public class TalentNodeGlowEffect : MonoBehaviour
{
    [Header("发光配置")]
    public bool 启用发光 = true;
    public Color 发光颜色 = new Color(1f, 0.9f, 0.3f, 1f);
    [Range(0f, 3f)]
    public float 发光强度 = 1.5f;
    [Range(0f, 10f)]
    public float 发光速度 = 2f;
    public Material 发光材质;

    private UnityEngine.UI.Image _image;
    /// <summary>
    /// Lazily created copy of 发光材质, so setting properties on it leaves the shared asset untouched.
    /// It is kept across deactivation and destroyed in OnDestroy.
    /// </summary>
    private Material _instanceMaterial;
    private bool _isActive = false;

    void Awake()
    {
        _image = GetComponent<UnityEngine.UI.Image>();
    }

    /// <summary>
    /// Does nothing when 启用发光 is off or before Awake has cached the Image, and in that case
    /// _isActive is not updated. With no 发光材质, activation only sets _isActive. Each property write
    /// is guarded by HasProperty, so shaders without a given property are simply skipped.
    /// </summary>
    public void 激活发光(bool 激活)
    {
        if (!启用发光 || _image == null) return;

        _isActive = 激活;
        if (激活)
        {
            if (发光材质 != null)
            {
                if (_instanceMaterial == null)
                {
                    _instanceMaterial = new Material(发光材质);
                }
                _image.material = _instanceMaterial;
                if (_instanceMaterial.HasProperty("_GlowColor"))
                    _instanceMaterial.SetColor("_GlowColor", 发光颜色);
                if (_instanceMaterial.HasProperty("_GlowIntensity"))
                    _instanceMaterial.SetFloat("_GlowIntensity", 发光强度);
                if (_instanceMaterial.HasProperty("_GlowSpeed"))
                    _instanceMaterial.SetFloat("_GlowSpeed", 发光速度);
            }
        }
        else
        {
            // Clearing the material returns the Image to its default rendering; the instance copy
            // stays for the next activation.
            _image.material = null;
        }
    }

    /// <summary>
    /// Always stores the new colour so a later activation uses it, and pushes it live only while
    /// the glow is active on the instance copy.
    /// </summary>
    public void 设置发光颜色(Color 颜色)
    {
        发光颜色 = 颜色;
        if (_isActive && _instanceMaterial != null && _instanceMaterial.HasProperty("_GlowColor"))
        {
            _instanceMaterial.SetColor("_GlowColor", 颜色);
        }
    }

    /// <summary>
    /// Same pattern as 设置发光颜色, applied to the intensity property.
    /// </summary>
    public void 设置发光强度(float 强度)
    {
        发光强度 = 强度;
        if (_isActive && _instanceMaterial != null && _instanceMaterial.HasProperty("_GlowIntensity"))
        {
            _instanceMaterial.SetFloat("_GlowIntensity", 强度);
        }
    }

    /// <summary>
    /// The copy came from new Material, so it must be destroyed explicitly or it would outlive the
    /// component.
    /// </summary>
    void OnDestroy()
    {
        if (_instanceMaterial != null)
        {
            Destroy(_instanceMaterial);
        }
    }
}
