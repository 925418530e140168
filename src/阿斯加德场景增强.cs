/*
 * Holds three independent components. 镶嵌材料存档 is a serializable snapshot that copies every stat of
 * a 镶嵌材料 component out and writes it back. 阿斯加德场景增强 runs once at Start and works on child layers
 * named "0", "1" and "2": it gives the "23_" trees a glow material, removes the ground magic
 * layer, and can add sway animation to reeds and trees. 限定宠物数量 checks the player's pet layer on a
 * timer and kills the surplus summons in small batches.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
[System.Serializable]
public class 镶嵌材料存档
{
    public string 物品名字 = "";
    public string 主描述 = "";
    public int 品质 = 1;
    public int 数量 = 1;
    public int 价值 = 0;
    public bool 锁定装备 = false;
    public int 核心属性 = 0;
    public float 物理伤害;
    public float 魔法伤害;
    public float 防御;
    public float 移动速度;
    public float 暴击概率;
    public float 暴击伤害;
    public float 闪避率;
    public float 火焰掌握;
    public float 冰霜掌握;
    public float 神圣掌握;
    public float 黑暗掌握;
    public float 雷电掌握;
    public float 毒掌握;
    public float 宠物掌握;
    public float 吸血;
    public float 反弹伤害;
    public float hp;
    public int hp回复;
    public float mp;
    public int mp回复;
    public float 冷却缩减;

    public 镶嵌材料存档() { }

    /// <summary>
    /// Copies each field from the component; a null component leaves the defaults, which are empty
    /// strings and 1 for 品质 and 数量.
    /// </summary>
    public 镶嵌材料存档(镶嵌材料 镶嵌材料组件)
    {
        if (镶嵌材料组件 == null) return;
        物品名字 = 镶嵌材料组件.物品名字;
        主描述 = 镶嵌材料组件.主描述;
        品质 = 镶嵌材料组件.品质;
        数量 = 镶嵌材料组件.数量;
        价值 = 镶嵌材料组件.价值;
        锁定装备 = 镶嵌材料组件.锁定装备;
        // The enum is stored as its int value so it serializes as a plain number; 应用到组件 casts it
        // back, so reordering the 核心属性 enum changes what stored snapshots load as.
        核心属性 = (int)镶嵌材料组件.核心;
        物理伤害 = 镶嵌材料组件.物理伤害;
        魔法伤害 = 镶嵌材料组件.魔法伤害;
        防御 = 镶嵌材料组件.防御;
        移动速度 = 镶嵌材料组件.移动速度;
        暴击概率 = 镶嵌材料组件.暴击概率;
        暴击伤害 = 镶嵌材料组件.暴击伤害;
        闪避率 = 镶嵌材料组件.闪避率;
        火焰掌握 = 镶嵌材料组件.火焰掌握;
        冰霜掌握 = 镶嵌材料组件.冰霜掌握;
        神圣掌握 = 镶嵌材料组件.神圣掌握;
        黑暗掌握 = 镶嵌材料组件.黑暗掌握;
        雷电掌握 = 镶嵌材料组件.雷电掌握;
        毒掌握 = 镶嵌材料组件.毒掌握;
        宠物掌握 = 镶嵌材料组件.宠物掌握;
        吸血 = 镶嵌材料组件.吸血;
        反弹伤害 = 镶嵌材料组件.反弹伤害;
        hp = 镶嵌材料组件.hp;
        hp回复 = 镶嵌材料组件.hp回复;
        mp = 镶嵌材料组件.mp;
        mp回复 = 镶嵌材料组件.mp回复;
        冷却缩减 = 镶嵌材料组件.冷却缩减;
    }

    /// <summary>
    /// Reverses the copying constructor by writing every saved field back onto an existing
    /// component; it does nothing for null.
    /// </summary>
    public void 应用到组件(镶嵌材料 镶嵌材料组件)
    {
        if (镶嵌材料组件 == null) return;
        镶嵌材料组件.物品名字 = 物品名字;
        镶嵌材料组件.主描述 = 主描述;
        镶嵌材料组件.品质 = 品质;
        镶嵌材料组件.数量 = 数量;
        镶嵌材料组件.价值 = 价值;
        镶嵌材料组件.锁定装备 = 锁定装备;
        镶嵌材料组件.核心 = (镶嵌材料.核心属性)核心属性;
        镶嵌材料组件.物理伤害 = 物理伤害;
        镶嵌材料组件.魔法伤害 = 魔法伤害;
        镶嵌材料组件.防御 = 防御;
        镶嵌材料组件.移动速度 = 移动速度;
        镶嵌材料组件.暴击概率 = 暴击概率;
        镶嵌材料组件.暴击伤害 = 暴击伤害;
        镶嵌材料组件.闪避率 = 闪避率;
        镶嵌材料组件.火焰掌握 = 火焰掌握;
        镶嵌材料组件.冰霜掌握 = 冰霜掌握;
        镶嵌材料组件.神圣掌握 = 神圣掌握;
        镶嵌材料组件.黑暗掌握 = 黑暗掌握;
        镶嵌材料组件.雷电掌握 = 雷电掌握;
        镶嵌材料组件.毒掌握 = 毒掌握;
        镶嵌材料组件.宠物掌握 = 宠物掌握;
        镶嵌材料组件.吸血 = 吸血;
        镶嵌材料组件.反弹伤害 = 反弹伤害;
        镶嵌材料组件.hp = hp;
        镶嵌材料组件.hp回复 = hp回复;
        镶嵌材料组件.mp = mp;
        镶嵌材料组件.mp回复 = mp回复;
        镶嵌材料组件.冷却缩减 = 冷却缩减;
    }
}
/// <summary>
/// 阿斯加德场景增强：为 0 层的 23_ 枯树叠加诅咒紫光，
/// 移除 1 层下的地面魔法层，并可为 2 层的 01_ 芦苇和 0 层的枯树加上自然摆动。
/// </summary>
public class 阿斯加德场景增强 : MonoBehaviour
{
    [Header("枯树紫色微光")]
    [ColorUsage(false, false)]
    public Color 枯树紫光色 = new Color(0.62f, 0.28f, 0.95f);
    [Range(0f, 1f)]
    public float 枯树紫光强度 = 0.3f;
    [Range(0f, 3f)]
    public float 枯树呼吸速度 = 0.7f;
    [Range(0f, 1f)]
    public float 枯树魔光强度 = 0.3f;

    [Header("地面暗红魔法")]
    [ColorUsage(false, false)]
    public Color 地面红光色 = new Color(0.65f, 0.12f, 0.15f);
    [Range(0f, 1f)]
    public float 地面红光强度 = 0.35f;
    [Range(0f, 2f)]
    public float 魔法流动速度 = 0.25f;
    [Range(0.5f, 4f)]
    public float 魔法流动条带 = 1.6f;

    [Header("植物摇曳")]
    [Tooltip("芦苇和枯树自然摆动（复用伊甸园方案）")]
    public bool 启用植物摇曳 = true;
    [Range(1f, 6f)]
    public float 芦苇摆动幅度 = 3.5f;
    [Range(0.5f, 2f)]
    public float 芦苇摆动速度 = 1f;
    [Range(0.5f, 4f)]
    public float 枯树摆动幅度 = 1.5f;
    [Range(0.3f, 1.5f)]
    public float 枯树摆动速度 = 0.7f;

    /// <summary>
    /// This static cache is shared by all instances; if the lookup fails it stays null, so each
    /// later call searches again and logs the warning again.
    /// </summary>
    private static Shader _诅咒shader缓存;

    private static Shader 获取诅咒shader()
    {
        if (_诅咒shader缓存 == null)
        {
            _诅咒shader缓存 = Shader.Find("Custom/AsgardCurse");
            if (_诅咒shader缓存 == null)
                Debug.LogWarning("[阿斯加德] 未找到 Custom/AsgardCurse，保持默认材质");
        }
        return _诅咒shader缓存;
    }

    /// <summary>
    /// Each step looks up its own numbered child layer directly under this object and silently does
    /// nothing if that layer is missing.
    /// </summary>
    private void Start()
    {
        装饰枯树();
        移除地面魔法层();
        if (启用植物摇曳)
            装饰植物摇曳();
    }

    private void 移除地面魔法层()
    {
        Transform 地面 = transform.Find("1");
        if (地面 == null)
            return;
        Transform 魔法层 = 地面.Find("地面魔法层");
        if (魔法层 != null)
            Destroy(魔法层.gameObject);
    }

    private void 装饰枯树()
    {
        Transform 树层 = transform.Find("0");
        if (树层 == null)
            return;
        Shader 诅咒 = 获取诅咒shader();
        foreach (Transform 树 in 树层)
        {
            // Only direct children of layer "0" whose names start with "23_" are treated as trees;
            // 装饰植物摇曳 uses the same prefix test.
            if (!树.name.StartsWith("23_"))
                continue;
            foreach (SpriteRenderer sr in 树.GetComponentsInChildren<SpriteRenderer>(true))
            {
                // The sprite's own name is checked too, so renderers under a tree that show other
                // sprites keep their material; when the shader is missing, every renderer is
                // skipped.
                if (sr == null || sr.sprite == null || !sr.sprite.name.StartsWith("23_") || 诅咒 == null)
                    continue;
                // Each renderer gets its own new material, and the glow colour, strength, speed
                // and sparkle values are copied in once here, so inspector edits made after Start
                // do not reach these materials.
                Material 材质 = new Material(诅咒);
                材质.SetFloat("_Mode", 0f);
                材质.SetColor("_TreeGlowColor", 枯树紫光色);
                材质.SetFloat("_TreeGlowStrength", 枯树紫光强度);
                材质.SetFloat("_TreeGlowSpeed", 枯树呼吸速度);
                材质.SetFloat("_TreeSparkleStrength", 枯树魔光强度);
                sr.sharedMaterial = 材质;
            }
        }
    }

    private void 装饰植物摇曳()
    {
        // An existing manager is reused, otherwise one is added, so the object keeps a single
        // manager.
        场景装饰动画管理器 管理器 = GetComponent<场景装饰动画管理器>();
        if (管理器 == null)
            管理器 = gameObject.AddComponent<场景装饰动画管理器>();

        Transform 植物层 = transform.Find("2");
        if (植物层 != null)
        {
            foreach (Transform 子 in 植物层)
            {
                SpriteRenderer sr = 子.GetComponent<SpriteRenderer>();
                // In layer "2", only a child whose own sprite name starts with "01_" gets sway;
                // its descendants are not inspected.
                if (sr == null || sr.sprite == null || !sr.sprite.name.StartsWith("01_"))
                    continue;
                场景装饰动画 动画 = 子.GetComponent<场景装饰动画>();
                if (动画 == null)
                    动画 = 子.gameObject.AddComponent<场景装饰动画>();
                动画.类型 = 场景装饰动画.动画类型.自然摆动;
                动画.摆动幅度 = 芦苇摆动幅度;
                动画.摆动速度 = 芦苇摆动速度;
                动画.轴心在底部 = true;
                动画.轴心底部偏移 = 0f;
            }
        }

        Transform 树层 = transform.Find("0");
        if (树层 != null)
        {
            foreach (Transform 树 in 树层)
            {
                if (!树.name.StartsWith("23_"))
                    continue;
                // An existing 场景装饰动画 is reconfigured rather than duplicated, so trees and reeds
                // end up with one animation component each.
                场景装饰动画 动画 = 树.GetComponent<场景装饰动画>();
                if (动画 == null)
                    动画 = 树.gameObject.AddComponent<场景装饰动画>();
                动画.类型 = 场景装饰动画.动画类型.自然摆动;
                动画.摆动幅度 = 枯树摆动幅度;
                动画.摆动速度 = 枯树摆动速度;
                动画.轴心在底部 = true;
                动画.轴心底部偏移 = 0f;
            }
        }

        // This is called last, after every animation component has been added and configured.
        管理器.重建装饰表();
    }
}
/// <summary>
/// 限定召唤物数量（挂在玩家宠物层上）
/// - 上限 = 出战宠物总上限，与资源面板的宠物计数取大者
/// - 超量时每次扫描回收若干只：有 Monster 的缩短生存时间并死亡，其余直接销毁
/// </summary>
public class 限定宠物数量 : MonoBehaviour
{
    /// <summary>
    /// Off by default; Update still advances the timer, but 执行检测 returns at once until this is set.
    /// </summary>
    public bool 启用限制 = false;

    public float 检测间隔秒 = 10f;

    public int 单次最多回收 = 2;

    public int 超量安全缓冲 = 8;

    private float _计时;

    private void OnEnable()
    {
        // Resetting here means the first check comes a full 检测间隔秒 after the component is enabled,
        // not immediately.
        _计时 = 0f;
    }

    private void Update()
    {
        _计时 += Time.deltaTime;
        if (_计时 < 检测间隔秒)
            return;
        _计时 = 0f;
        执行检测();
    }

    private void 执行检测()
    {
        if (!启用限制)
            return;
        if (GamePlay.Instance == null || 层级.Instance == null || 层级.Instance.宠物层 == null)
            return;
        if (transform != 层级.Instance.宠物层)
            return; // 只管玩家常规宠物层

        int 基础上限 = TalentEffectHelper.计算出战角色宠物基础上限();
        int 总上限 = Mathf.Max(0, TalentEffectHelper.计算宠物总上限(基础上限));

        // 用资源面板的宠物计数作下限兜底
        int 计数兜底 = 0;
        资源UI 资源 = GamePlay.Instance.资源;
        if (资源 != null)
        {
            计数兜底 = Mathf.Max(0, 资源.宠物数量);
        }
        // The talent cap is clamped to at least 0 and then raised to the panel's pet count if that
        // is higher. For example, a cap of 3 with a panel count of 5 gives a limit of 5. If both
        // are 0, nothing is culled.
        int 有效上限 = Mathf.Max(总上限, 计数兜底);
        if (有效上限 <= 0)
            return;

        List<character> 玩家宠物列表 = new List<character>();
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform 子 = transform.GetChild(i);
            if (子 == null)
                continue;
            character ch = 子.GetComponent<character>();
            if (ch == null)
                continue;
            if (!是玩家召唤物(ch))
                continue;
            // Dying or zero-HP summons are left out of the count, so those already being removed
            // do not trigger further culls.
            if (ch.状态 == 角色状态.死亡 || ch.true_hp <= 0)
                continue; // 死亡中/已死的不算
            玩家宠物列表.Add(ch);
        }

        int 当前数量 = 玩家宠物列表.Count;
        if (当前数量 <= 有效上限)
            return;

        // For example, 7 live summons against a limit of 4 with 单次最多回收 2 removes min(3, 2) = 2
        // this pass, and the rest wait for later checks. A 单次最多回收 of 0 or less still removes 1.
        int 需回收 = Mathf.Min(当前数量 - 有效上限, Mathf.Max(1, 单次最多回收));
        for (int i = 0; i < 需回收 && i < 玩家宠物列表.Count; i++)
        {
            // Culling takes summons from the front of the list, which follows the order of
            // children in the hierarchy.
            character ch = 玩家宠物列表[i];
            if (ch == null)
                continue;
            Monster m = ch.GetComponent<Monster>();
            if (m != null)
            {
                // 缩短剩余生存时间并立即死亡
                m.生存时间 = Mathf.Min(m.生存时间, 0.1f);
                if (m.状态 != 角色状态.死亡 && m.true_hp > 0)
                {
                    m.true_hp = 0;
                    m.开始死亡();
                }
            }
            else
            {
                // 无 Monster 组件：硬销毁
                if (ch.状态 != 角色状态.死亡)
                {
                    ch.true_hp = 0;
                    ch.开始死亡();
                }
                // Without Monster, the object is destroyed 0.2 seconds later even if it was
                // already dying.
                Destroy(ch.gameObject, 0.2f);
            }
        }
    }

    /// <summary>是玩家方召唤物</summary>
    private static bool 是玩家召唤物(character 角色)
    {
        // Only characters of type 宠物 can qualify.
        if (角色 == null || 角色.类型 != character.角色类型.宠物)
            return false;

        Monster 怪物 = 角色.GetComponent<Monster>();
        // 传奇BOSS 和 挑战BOSS 不计入这里
        if (怪物 != null)
        {
            if (怪物.是传奇BOSS || 怪物.是挑战BOSS)
                return false;
            // A summon counts as the player's if its own team, its 主人 or its 宠物主人 is the player
            // team; the Monster fields are checked first, then the character's own fields as a
            // fallback.
            if (怪物.角色队伍 == character.队伍.玩家)
                return true;
            if (怪物.主人 != null && 怪物.主人.角色队伍 == character.队伍.玩家)
                return true;
            if (怪物.宠物主人 != null && 怪物.宠物主人.角色队伍 == character.队伍.玩家)
                return true;
        }

        if (角色.角色队伍 == character.队伍.玩家)
            return true;
        if (角色.宠物主人 != null && 角色.宠物主人.角色队伍 == character.队伍.玩家)
            return true;
        return false;
    }
}
