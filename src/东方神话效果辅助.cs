/*
 * Adjusts gameplay for eight transformation effects, and the combat, summon, burn, finisher,
 * damage and death code calls into it. An entry point usually resolves the effect owner through
 * 幻化效果辅助.获取幻化效果归属角色 and tests the effect with 拥有. When that test fails, it returns a neutral value
 * (0, 1, the input unchanged, null or false), so callers can apply the result without branching.
 * Static dictionaries keyed by Unity instance IDs hold the shared state: defence-shred stacks per
 * target, devour cooldowns per player, pre-outline materials per renderer, and outline materials
 * cached per skin name. Outline apply and remove must pair on the same renderers so cached
 * originals are restored, and 清理过期数据 and 清理角色残留 keep the dictionaries from holding dead IDs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 东方神话 DLC‑武娘词条辅助库（C# 版）。
/// 把东方神话（PC 版 DLC 4539660）8 个武娘的幻化词条效果 Hook 到游戏本体的常规攻击/伤害路径上：
///   ①猴毛分身 ②哮天犬 ③三昧真火 ④法天相地 ⑤太阴 ⑥纯阳剑 ⑦吞鬼 ⑧封神榜。
/// 全部条件守卫，未持有 DLC/未装备幻化效果时不影响原版行为。
/// </summary>
public static class 东方神话效果辅助
{
    // ---------- 基础权限 ----------
    public const uint 东方神话DLC_AppID = 4539660;

    /// <summary>
    /// Callers pass the already-resolved owner here, not the caster, so the effect is read from
    /// whoever 获取幻化效果归属角色 maps the caster to.
    /// </summary>
    static bool 拥有(character 角色, 幻化效果类型 效果)
    {
        return 幻化效果辅助.检测幻化效果(角色, 效果);
    }

    // ============================================================
    // ① 猴毛分身
    //   调用者：战斗类里生成“影分身”的那段召唤代码。
    //   行为：额外分身数 = 额外3（持有【诡谲猴扳】） + 额外5（持有【天聪猴机】）；
    //         分身伤害 ×0.5。
    // ============================================================
    /// <summary>返回额外分身数量（0/3/5/8），供战斗类循环生成。</summary>
    public static int 获取猴毛分身额外数量(character 释放者)
    {
        // The effect gate uses the resolved owner, but the two bonus skills below are looked up on
        // the caster itself.
        character 角色 = 幻化效果辅助.获取幻化效果归属角色(释放者);
        if (角色 == null || !拥有(角色, 幻化效果类型.猴毛分身)) return 0;
        int 额外 = 0;
        // The two bonuses add up: only 诡谲猴扳 gives 3, only 天聪猴机 gives 5, and both give 8.
        if (持有技能(释放者, "诡谲猴扳")) 额外 += 3;
        if (持有技能(释放者, "天聪猴机")) 额外 += 5;
        return 额外;
    }

    /// <summary>
    /// Linear scan of the direct children of 技能表. It skips null children and children without
    /// SkillBase, returns on the first exact (ordinal) name match, and returns false for a null
    /// character or skill table.
    /// </summary>
    static bool 持有技能(character 角色, string 技能名)
    {
        if (角色 == null || 角色.技能表 == null) return false;
        for (int i = 0; i < 角色.技能表.childCount; i++)
        {
            Transform 节点 = 角色.技能表.GetChild(i);
            if (节点 == null) continue;
            SkillBase 技能 = 节点.GetComponent<SkillBase>();
            if (技能 != null && 技能.技能名 == 技能名) return true;
        }
        return false;
    }

    /// <summary>影分身自身伤害倍率（拥有猴毛分身 → 0.5，否则 1）。</summary>
    public static float 获取猴毛分身伤害倍率(character 释放者)
    {
        character 角色 = 幻化效果辅助.获取幻化效果归属角色(释放者);
        // Returning 1 when the effect is absent lets callers multiply clone damage
        // unconditionally.
        if (!(角色 != null && 拥有(角色, 幻化效果类型.猴毛分身))) return 1f;
        return 0.5f;
    }

    // ============================================================
    // ② 哮天犬
    //   调用者：召唤物_技能 中判断召唤物名（白狼/野猪/毒蛇）的那段代码。
    //   行为：白狼/野猪/毒蛇（排除熊猫）替换为哮天犬预制体；
    //         最小最大物攻/最小最大魔攻 ×1.25，移动速度跟随原召唤物/主人，
    //         渲染层级 sortingOrder 至少为 3。
    // ============================================================
    /// <summary>需要把召唤物替换为哮天犬时返回哮天犬预制体，否则返回 null。</summary>
    public static UnityEngine.GameObject 获取哮天犬预制体(character 释放者)
    {
        character 角色 = 幻化效果辅助.获取幻化效果归属角色(释放者);
        if (角色 == null || !拥有(角色, 幻化效果类型.哮天犬)) return null;
        // The prefab is reloaded on each call. A failed load yields null, which 应替换为哮天犬 treats the
        // same as not owning the effect.
        return Resources.Load<GameObject>("东方神话包/哮天犬");
    }

    /// <summary>扫描召唤物白名单（白狼/野猪/毒蛇，排除熊猫）。
    /// 调用者：召唤物_技能 中判断召唤物名（白狼/野猪/毒蛇）的那段代码。</summary>
    public static bool 应替换为哮天犬(character 释放者, string 召唤物名)
    {
        // A null prefab doubles as the effect gate, so a missing asset also disables replacement.
        if (获取哮天犬预制体(释放者) == null || string.IsNullOrEmpty(召唤物名)) return false;
        // The panda exclusion is checked first, so a name containing both 熊猫 and 白狼 is not
        // replaced. A name such as "白狼(Clone)" passes the whitelist below.
        if (召唤物名.IndexOf("熊猫", StringComparison.Ordinal) >= 0) return false;
        return 召唤物名.IndexOf("白狼", StringComparison.Ordinal) >= 0
            || 召唤物名.IndexOf("野猪", StringComparison.Ordinal) >= 0
            || 召唤物名.IndexOf("毒蛇", StringComparison.Ordinal) >= 0;
    }

    /// <summary>把召唤出的宠物绑成哮天犬：最小最大物攻 / 最小最大魔攻 ×1.25；
    /// 同步移动速度、刷新视觉层与锚点。
    /// 调用者：召唤物_技能 中判断召唤物名（白狼/野猪/毒蛇）的那段代码。</summary>
    public static void 套用哮天犬替换(character 宠物, UnityEngine.GameObject 原召唤预制体, character 主人)
    {
        if (宠物 == null) return;
        // ① 伤害加成（+25%）
        float 加成 = 获取哮天犬伤害加成(宠物);
        // The bonus is resolved from the pet's own owner, not from the 主人 argument. The four
        // values are multiplied in place, for example a max physical of 200 becomes 250, so a
        // second call on the same pet compounds the boost.
        if (加成 > 0f)
        {
            宠物.true_最大物理伤害 = character.安全四舍五入到Long(宠物.true_最大物理伤害 * (1d + (double)加成));
            宠物.true_最小物理伤害 = character.安全四舍五入到Long(宠物.true_最小物理伤害 * (1d + (double)加成));
            宠物.true_最大魔法伤害 = character.安全四舍五入到Long(宠物.true_最大魔法伤害 * (1d + (double)加成));
            宠物.true_最小魔法伤害 = character.安全四舍五入到Long(宠物.true_最小魔法伤害 * (1d + (double)加成));
        }
        // ② 机动属性只跟随主人/原召唤物。
        同步原召唤物机动属性(宠物, 原召唤预制体, 主人);
        // ③ 视觉层、渲染层级与锚点
        应用哮天犬体型(宠物);
    }

    /// <summary>把召唤物移动速度同步为自身、原召唤预制体与主人速度中的最大值（至少 0.05）。</summary>
    public static void 同步原召唤物机动属性(character 宠物, UnityEngine.GameObject 原召唤预制体, character 主人)
    {
        if (宠物 == null) return;

        // Takes the highest of the pet's three speed fields, then raises it to the original
        // prefab's and the owner's speeds. Example: pet 2, prefab 3, owner 4 gives 4.
        float 速度 = Mathf.Max(宠物.移动速度, 宠物.true_移动速度, 宠物.速度记录);
        if (原召唤预制体 != null)
        {
            character 原角色 = 原召唤预制体.GetComponent<character>();
            if (原角色 != null) 速度 = Mathf.Max(速度, 原角色.移动速度, 原角色.true_移动速度);
        }
        if (主人 != null) 速度 = Mathf.Max(速度, 主人.true_移动速度, 主人.移动速度);
        // The 0.05 floor keeps the pet moving even when every source speed is zero or negative.
        速度 = Mathf.Max(0.05f, 速度);

        // All three fields are written so later code reading any one of them sees the same value.
        宠物.移动速度 = 速度;
        宠物.true_移动速度 = 速度;
        宠物.速度记录 = 速度;
    }

    /// <summary>
    /// Strips the frame-animation overlay child if present, restores the body's own renderer and
    /// animator, lifts sortingOrder to at least 3, and recomputes the anchor offset from the
    /// capsule collider scaled by the transform.
    /// </summary>
    public static void 应用哮天犬体型(character 宠物)
    {
        if (宠物 == null) return;
        Transform tr = 宠物.transform;

        // ---- 移除原生序列帧视觉层，恢复本体 SpriteRenderer 与 Animator
        Transform 装饰层 = tr.Find("__原生存列帧视觉层");
        // The body renderer and animator are re-enabled before the overlay goes away, so the pet
        // is never left with no visible sprite. Unity defers Destroy to the end of the frame.
        if (装饰层 != null)
        {
            SpriteRenderer 身体渲染 = tr.GetComponent<SpriteRenderer>();
            Animator 身体动画 = tr.GetComponent<Animator>();
            if (身体渲染 != null) 身体渲染.enabled = true;
            if (身体动画 != null) 身体动画.enabled = true;
            UnityEngine.Object.Destroy(装饰层.gameObject);
            宠物.重置原生Animator缓存();
        }

        // ---- 渲染层级至少为 3
        SpriteRenderer 角色图 = tr.GetComponent<SpriteRenderer>();
        // Raises a lower order to 3 but keeps any order already above 3.
        if (角色图 != null) 角色图.sortingOrder = Mathf.Max(角色图.sortingOrder, 3);

        // ---- 锚点按碰撞体偏移与当前缩放计算
        CapsuleCollider2D 体型 = 宠物.GetComponent<CapsuleCollider2D>();
        if (体型 != null)
        {
            // Uses the absolute Y scale so a flipped sprite still gives a positive factor, and it
            // scales both axes by it. Example: offset (0.2, −0.5) at Y scale 2 gives anchor (0.4,
            // −1, 0).
            float 体型倍率 = Mathf.Abs(tr.localScale.y);
            宠物.锚点偏移 = new Vector3(体型.offset.x * 体型倍率, 体型.offset.y * 体型倍率, 0f);
        }
    }

    /// <summary>哮天犬站立时需要整体抬高的高度（碰撞体底边低于原点时的差值）。</summary>
    public static float 获取哮天犬站立抬高(character 宠物)
    {
        // Only pets whose GameObject name contains 哮天犬 and that have an enabled capsule collider
        // get a lift. Every other character gets 0.
        if (宠物 == null || 宠物.类型 != character.角色类型.宠物) return 0f;
        if (宠物.name.IndexOf("哮天犬", StringComparison.Ordinal) < 0) return 0f;
        CapsuleCollider2D body = 宠物.GetComponent<CapsuleCollider2D>();
        if (body == null || !body.enabled) return 0f;
        // The collider's bottom edge in local units. Example: offset.y −0.1 and size.y 1.0 give
        // −0.6, which at Y scale 2 returns a lift of 1.2.
        float 本体底边 = body.offset.y - body.size.y * 0.5f;
        if (本体底边 >= 0f) return 0f;
        return -本体底边 * Mathf.Abs(宠物.transform.localScale.y);
    }

    /// <summary>哮天犬伤害加成（拥有哮天犬 → 0.25，否则 0）。</summary>
    public static float 获取哮天犬伤害加成(character 召唤物)
    {
        character 角色 = 幻化效果辅助.获取幻化效果归属角色(召唤物);
        if (!(角色 != null && 拥有(角色, 幻化效果类型.哮天犬))) return 0f;
        return 0.25f;   // 1.25 倍
    }

    // ============================================================
    // ③ 三昧真火
    //   调用者：构造燃烧伤害的地方。
    // ============================================================
    /// <summary>持【三昧真火】时，燃烧造成真实伤害。</summary>
    public static bool 燃烧是否真实伤害(character 释放者)
    {
        // Returns only a flag. The burn code decides how to turn the damage into true damage.
        character 角色 = 幻化效果辅助.获取幻化效果归属角色(释放者);
        return 角色 != null && 拥有(角色, 幻化效果类型.三昧真火);
    }

    // ============================================================
    // ④ 法天相地（持【法天相地】→ 体型×1.3、属性×2、金光描边材质、战神 Buff 发光）。
    //   调用者：战斗类（体型/属性加成）；法天相地描边逻辑。
    // ============================================================
    /// <summary>持【法天相地】时，返回放大后的体型。调用者：战斗类自定义体型逻辑。</summary>
    public static float 获取法天相地缩放(character 释放者, float 原缩放)
    {
        character 角色 = 幻化效果辅助.获取幻化效果归属角色(释放者);
        // Example: a scale of 1.0 becomes 1.3. Without the effect, the caller's value comes back
        // unchanged.
        if (!(角色 != null && 拥有(角色, 幻化效果类型.法天相地))) return 原缩放;
        return 原缩放 * 1.3f;
    }

    /// <summary>持【法天相地】时，返回翻倍后的属性增益。调用者：战斗类自定义体型系数。</summary>
    public static int 获取法天相地增益(character 释放者, int 原增益)
    {
        character 角色 = 幻化效果辅助.获取幻化效果归属角色(释放者);
        if (!(角色 != null && 拥有(角色, 幻化效果类型.法天相地))) return 原增益;
        // Example: a gain of 15 becomes 30.
        return 原增益 * 2;
    }

    /// <summary>是否持有【法天相地】。</summary>
    public static bool 法天相地已激活(character 角色)
    {
        character 归属 = 幻化效果辅助.获取幻化效果归属角色(角色);
        return 归属 != null && 拥有(归属, 幻化效果类型.法天相地);
    }

    /// <summary>持【法天相地】且身上挂着战神 Buff 时返回 true。</summary>
    public static bool 法天相地战神激活(character 角色)
    {
        // The effect is checked on the resolved owner, but the buff container scanned is the
        // passed character's own.
        if (!法天相地已激活(角色) || 角色.buff == null) return false;
        for (int i = 0; i < 角色.buff.childCount; i++)
        {
            Transform 节点 = 角色.buff.GetChild(i);
            // Only direct children of the buff container are checked for a 战神_buff component.
            if (节点 != null && 节点.GetComponent<战神_buff>() != null) return true;
        }
        return false;
    }

    // ---------- 法天相地 描边 ----------
    static Material _法天相地描边材质;
    /// <summary>
    /// Maps a SpriteRenderer instance ID to the material it had before outlining. An entry exists
    /// exactly while that renderer is waiting to be restored.
    /// </summary>
    static readonly System.Collections.Generic.Dictionary<int, Material> _法天相地原材质 = new System.Collections.Generic.Dictionary<int, Material>();

    /// <summary>描边材质：优先复制 Resources 中的法天相地描边材质，否则用 AllIn1SpriteShader 现建（描边 + 发光）。
    /// 调用者：法天相地描边逻辑；全部用同一材质实例才能同步发光。</summary>
    static Material 获取法天相地描边材质()
    {
        // Lazily created singleton. Every outlined renderer shares this one instance, which is
        // what keeps their glow in step.
        if (_法天相地描边材质 != null) return _法天相地描边材质;
        Material 资源 = Resources.Load<Material>("东方神话包/法天相地描边材质");
        if (资源 != null)
        {
            // A copy is made so property changes never alter the loaded asset.
            _法天相地描边材质 = new Material(资源);
            return _法天相地描边材质;
        }
        Shader sh = Shader.Find("AllIn1SpriteShader/AllIn1SpriteShader");
        // On failure, nothing is cached, so each later call logs again and retries the asset load
        // and Shader.Find.
        if (sh == null)
        {
            Debug.LogWarning("[法天相地] 未找到描边材质与 AllIn1SpriteShader，战神降临将无描边。");
            return null;
        }
        Material m = new Material(sh);
        // These keywords enable the outline and glow features of the shader. The colour and
        // strength properties below configure them.
        m.EnableKeyword("OUTBASE_ON");
        m.EnableKeyword("GLOW_ON");
        m.SetColor("_OutlineColor", new Color(1.0f, 0.78f, 0.22f, 1f));
        m.SetFloat("_OutlineAlpha", 1f);
        m.SetFloat("_OutlineGlow", 12f);
        m.SetFloat("_OutlineWidth", 0.014f);
        m.SetFloat("_OutlinePixelWidth", 2f);
        m.SetColor("_GlowColor", new Color(1.0f, 0.55f, 0.12f, 1f));
        m.SetFloat("_Glow", 3.2f);
        m.SetFloat("_GlowGlobal", 1.08f);
        _法天相地描边材质 = m;
        return m;
    }

    /// <summary>判断某材质是否为法天相地描边材质。</summary>
    public static bool 是法天相地描边材质(Material 材质)
    {
        // Reference comparison against the single cached instance. It is false for everything
        // until the material has been created.
        return _法天相地描边材质 != null && 材质 == _法天相地描边材质;
    }

    /// <summary>给角色所有启用的子 SpriteRenderer 套上描边+发光材质（按实例缓存原材质，受击材质跳过）。
    /// 调用者：法天相地 Buff。</summary>
    public static void 应用法天相地描边(character 角色)
    {
        Material 描边 = 获取法天相地描边材质();
        if (角色 == null || 描边 == null) return;
        // Inactive children are included in the search, but disabled renderers are skipped below
        // and are not outlined.
        SpriteRenderer[] all = 角色.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < all.Length; i++)
        {
            SpriteRenderer 渲染器 = all[i];
            if (渲染器 == null || !渲染器.enabled) continue;
            int id = 渲染器.GetInstanceID();
            Material 当前 = 渲染器.sharedMaterial;
            // The original is recorded only the first time, so a repeated apply never overwrites
            // the true original with the outline itself.
            if (!_法天相地原材质.ContainsKey(id))
            {
                // A renderer currently showing the hit material (by reference or name prefix) is
                // left untouched and uncached, so the hit-flash restore logic is not disturbed. It
                // can be outlined on a later call.
                if (GamePlay.Instance != null && GamePlay.Instance.受击材质 != null && 当前 != null
                    && (当前 == GamePlay.Instance.受击材质 || 当前.name.StartsWith(GamePlay.Instance.受击材质.name))) continue;
                Material 原始 = 当前;
                // If the renderer already carries the outline without a cache entry, the normal
                // material is stored instead, so removal does not "restore" the outline.
                if (原始 == 描边 && GamePlay.Instance != null && GamePlay.Instance.普通材质 != null) 原始 = GamePlay.Instance.普通材质;
                _法天相地原材质[id] = 原始;
            }
            // sharedMaterial is assigned, so no per-renderer material copy is created.
            渲染器.sharedMaterial = 描边;
        }
    }

    /// <summary>撤掉法天相地描边：还原原材质。
    /// 调用者：法天相地 Buff、战神降临技能的收尾。</summary>
    public static void 移除法天相地描边(character 角色)
    {
        if (角色 == null) return;
        SpriteRenderer[] all = 角色.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < all.Length; i++)
        {
            SpriteRenderer 渲染器 = all[i];
            if (渲染器 == null) continue;
            int id = 渲染器.GetInstanceID();
            Material 原始;
            // A cached renderer gets its original back, and its entry is dropped so a later apply
            // records afresh.
            if (_法天相地原材质.TryGetValue(id, out 原始))
            {
                渲染器.sharedMaterial = 原始;
                _法天相地原材质.Remove(id);
            }
            else if (是法天相地描边材质(渲染器.sharedMaterial) && GamePlay.Instance != null && GamePlay.Instance.普通材质 != null)
            {
                // Renderers that show the outline but have no cache entry fall back to the game's
                // normal material.
                渲染器.sharedMaterial = GamePlay.Instance.普通材质;
            }
        }
        // 法天相地收尾后若皮肤词条仍在，还原该皮肤的描边材质
        尝试应用东方皮肤描边(角色, null);
    }

    // ============================================================
    // 东方神话8武娘皮肤描边（幻化外观层专属，满足描边只对幻化生效的需求）
    //   贴图被幻化外观层替换时，给外观层渲染器套上各皮肤专属描边材质：
    //     孙悟空=金 / 猪八戒=橙 / 哪吒=朱红 / 杨戬=天蓝 / 姜子牙=靛蓝 / 吕洞宾=翠绿 /
    //     嫦娥=月白 / 钟馗=绯红
    // ============================================================
    static Material _东方皮肤描边模板;
    /// <summary>
    /// One material per skin name, created on first use by 获取东方皮肤描边材质.
    /// </summary>
    static readonly System.Collections.Generic.Dictionary<string, Material> _东方皮肤描边缓存
        = new System.Collections.Generic.Dictionary<string, Material>();
    /// <summary>
    /// Every skin outline instance ever created, used only for the identity test in 是东方皮肤描边材质.
    /// </summary>
    static readonly System.Collections.Generic.HashSet<Material> _东方皮肤描边实例
        = new System.Collections.Generic.HashSet<Material>();
    /// <summary>
    /// The keys double as substrings that 解析东方皮肤名 searches for in appearance prefab names.
    /// </summary>
    static readonly System.Collections.Generic.Dictionary<string, Color> 东方皮肤描边色表
        = new System.Collections.Generic.Dictionary<string, Color>
    {
        { "孙悟空", new Color(1.00f, 0.78f, 0.15f) },
        { "猪八戒", new Color(0.86f, 0.48f, 0.16f) },
        { "哪吒", new Color(0.95f, 0.22f, 0.18f) },
        { "杨戬", new Color(0.32f, 0.70f, 0.95f) },
        { "姜子牙", new Color(0.30f, 0.42f, 0.78f) },
        { "吕洞宾", new Color(0.52f, 0.86f, 0.38f) },
        { "嫦娥", new Color(0.82f, 0.72f, 0.98f) },
        { "钟馗", new Color(0.78f, 0.14f, 0.16f)
        }
    };

    /// <summary>
    /// Weights for the five sword segments, summing to 6. Each segment's share of the extra damage
    /// is its weight divided by that sum.
    /// </summary>
    static readonly float[] 纯阳剑段权重 = { 1f, 1.5f, 0.8f, 1.2f, 1.5f };

    /// <summary>是否为东方皮肤描边实例材质。</summary>
    public static bool 是东方皮肤描边材质(Material 材质)
    {
        return 材质 != null && _东方皮肤描边实例.Contains(材质);
    }

    /// <summary>给幻化外观层套上东方皮肤的描边材质。
    /// 皮肤名优先取传入的外观预制体名，其次取当前幻化效果类型。</summary>
    public static bool 尝试应用东方皮肤描边(character 角色, GameObject 外观预制体 = null)
    {
        if (角色 == null) return false;
        // An explicit appearance prefab decides the skin. Passing null, as outline removal does,
        // falls back to the current effect type.
        string 皮肤名 = 解析东方皮肤名(角色, 外观预制体);
        if (string.IsNullOrEmpty(皮肤名)) return false;
        Material 描边材质 = 获取东方皮肤描边材质(皮肤名);
        if (描边材质 == null) return false;
        // Only renderers under the child named __幻化外观层 are outlined, so the base body keeps its
        // material. If the layer is missing, nothing is applied.
        Transform 外观层 = 角色.transform.Find("__幻化外观层");
        if (外观层 == null) return false;
        SpriteRenderer[] 候选 = 外观层.GetComponentsInChildren<SpriteRenderer>(true);
        bool 已应用 = false;
        for (int i = 0; i < 候选.Length; i++)
        {
            SpriteRenderer 渲染器 = 候选[i];
            // A renderer carrying the 法天相地 outline is skipped, so that outline wins while active.
            // Its removal calls back here to put the skin outline on again.
            if (渲染器 == null || 是法天相地描边材质(渲染器.sharedMaterial)) continue;
            // 受击/中毒/冻结/燃烧材质有自己的还原链，描边不能覆盖它
            if (GamePlay.Instance != null && 是受击状态材质(渲染器.sharedMaterial)) continue;
            渲染器.sharedMaterial = 描边材质;
            已应用 = true;
        }
        // True only if at least one renderer received the skin outline.
        return 已应用;
    }

    /// <summary>判断材质是否为受击/中毒/冻结/燃烧等状态材质（名称前缀匹配）。</summary>
    static bool 是受击状态材质(Material 材质)
    {
        if (材质 == null || GamePlay.Instance == null) return false;
        Material 受击 = GamePlay.Instance.受击材质;
        Material 中毒 = GamePlay.Instance.中毒材质;
        Material 冻结 = GamePlay.Instance.冻结材质;
        Material 燃烧 = GamePlay.Instance.燃烧材质;
        // Prefix matching also catches copies whose names begin with the base material name. Any
        // one match makes the material a status material.
        if (受击 != null && (材质 == 受击 || 材质.name.StartsWith(受击.name))) return true;
        if (中毒 != null && (材质 == 中毒 || 材质.name.StartsWith(中毒.name))) return true;
        if (冻结 != null && (材质 == 冻结 || 材质.name.StartsWith(冻结.name))) return true;
        if (燃烧 != null && (材质 == 燃烧 || 材质.name.StartsWith(燃烧.name))) return true;
        return false;
    }

    /// <summary>解析本体或召唤物的东方武娘皮肤名。
    /// 有外观预制体时按其名称匹配色表，否则按幻化效果类型对应。</summary>
    static string 解析东方皮肤名(character 角色, GameObject 外观预制体)
    {
        if (外观预制体 != null)
        {
            // The first colour-table key found inside the prefab name wins. A prefab with no
            // matching name returns null rather than falling back to the effect type.
            string weaponName = 外观预制体.name;
            foreach (KeyValuePair<string,Color> item in 东方皮肤描边色表)
            {
                if (!string.IsNullOrEmpty(weaponName) && weaponName.Contains(item.Key)) return item.Key;
            }
            return null;
        }
        // Each of the eight effect types maps to one skin name. Any other value yields null, and
        // no outline is applied.
        幻化效果类型 效果 = 幻化效果辅助.获取幻化效果类型(角色);
        switch (效果)
        {
            case 幻化效果类型.猴毛分身: return "孙悟空";
            case 幻化效果类型.哮天犬: return "杨戬";
            case 幻化效果类型.三昧真火: return "哪吒";
            case 幻化效果类型.法天相地: return "猪八戒";
            case 幻化效果类型.太阴: return "嫦娥";
            case 幻化效果类型.纯阳剑: return "吕洞宾";
            case 幻化效果类型.吞鬼: return "钟馗";
            case 幻化效果类型.封神榜: return "姜子牙";
            default: return null;
        }
    }

    /// <summary>取描边材质：缓存优先，次选“东方皮肤描边材质”Resources 资源，再退回“法天相地描边材质”资源。</summary>
    static Material 获取东方皮肤描边材质(string 皮肤名)
    {
        if (string.IsNullOrEmpty(皮肤名)) return null;
        Material 缓存;
        // A cached entry whose material Unity has destroyed compares equal to null and is rebuilt.
        if (_东方皮肤描边缓存.TryGetValue(皮肤名, out 缓存) && 缓存 != null) return 缓存;
        if (_东方皮肤描边模板 == null)
        {
            // The template is loaded once, trying the skin asset first and then the 法天相地 asset. If
            // both are missing, null is returned and the load is retried next call.
            _东方皮肤描边模板 = Resources.Load<Material>("东方神话包/东方皮肤描边材质");
        }
        if (_东方皮肤描边模板 == null)
        {
            _东方皮肤描边模板 = Resources.Load<Material>("东方神话包/法天相地描边材质");
        }
        if (_东方皮肤描边模板 == null) return null;
        // Each skin gets its own copy. It is renamed so it is identifiable, and glow is turned off
        // so only the coloured outline shows.
        Material 材质 = new Material(_东方皮肤描边模板);
        材质.name = "东方皮肤描边_" + 皮肤名;
        材质.EnableKeyword("OUTBASE_ON");
        材质.DisableKeyword("GLOW_ON");
        Color 色;
        // A skin name missing from the colour table keeps the template's outline colour.
        if (东方皮肤描边色表.TryGetValue(皮肤名, out 色)) 材质.SetColor("_OutlineColor", 色);
        材质.SetFloat("_OutlineAlpha", 1f);
        材质.SetFloat("_OutlineGlow", 3.5f);
        材质.SetFloat("_OutlineWidth", 0.010f);
        材质.SetFloat("_OutlinePixelWidth", 1f);
        _东方皮肤描边缓存[皮肤名] = 材质;
        _东方皮肤描边实例.Add(材质);
        return 材质;
    }

    // ============================================================
    // ⑤ 太阴（概率 10%，上限 10 层，每层 −5% 防御，最多 −50%）
    //   调用者：战斗类常规攻击 Hook——对每名命中敌人调用。
    // ============================================================
    sealed class 太阴削防记录 { public int 层数; public float 最后刷新时间; }
    /// <summary>
    /// Keyed by the target's instance ID, so stacks are per enemy and shared across all casters.
    /// </summary>
    static readonly Dictionary<int, 太阴削防记录> 太阴削防层数 = new Dictionary<int, 太阴削防记录>();
    /// <summary>
    /// Stacks older than this many seconds since their last increase count as gone, both when
    /// stacking and when read.
    /// </summary>
    const float 太阴层数过期秒 = 18f;

    /// <summary>尝试为目标叠一层太阴（持【太阴】时）。</summary>
    public static void 尝试触发太阴(character 释放者, character 目标)
    {
        character 角色 = 幻化效果辅助.获取幻化效果归属角色(释放者);
        if (!(角色 != null && 拥有(角色, 幻化效果类型.太阴)) || 目标 == null) return;
        // Roughly a 10% chance per call. On a miss, nothing changes, and the expiry timer is not
        // refreshed.
        if (UnityEngine.Random.value > 0.10f) return;
        int 键 = 目标.GetInstanceID();
        太阴削防记录 记录;
        if (!太阴削防层数.TryGetValue(键, out 记录))
        {
            记录 = new 太阴削防记录();
            太阴削防层数[键] = 记录;
        }
        // A stale record restarts from 0 before stacking. Example: 7 stacks last refreshed 20 s
        // ago become 1 stack.
        if (Time.time - 记录.最后刷新时间 > 太阴层数过期秒) 记录.层数 = 0;
        // At the 10-stack cap, further procs return early without refreshing the time, so a capped
        // record expires 18 s after its tenth stack.
        if (记录.层数 >= 10) return;
        记录.层数++;
        记录.最后刷新时间 = Time.time;
    }

    /// <summary>返回某目标当前的太阴削防比例（0 ~ 0.5）。
    /// 调用者：常规攻击的敌人防御公式修正处——敌人有效防御 × (1 − 比例)，再套标准防御公式。</summary>
    public static float 获取太阴削防比例(character 目标)
    {
        if (目标 == null) return 0f;
        int 键 = 目标.GetInstanceID();
        太阴削防记录 记录;
        if (!太阴削防层数.TryGetValue(键, out 记录)) return 0f;
        // Reading an expired record also deletes it, which keeps the dictionary small between
        // cleanups.
        if (Time.time - 记录.最后刷新时间 > 太阴层数过期秒)
        {
            太阴削防层数.Remove(键);
            return 0f;
        }
        // Each stack is worth 5%. Example: 4 stacks give 0.2, and 10 stacks reach the 0.5 cap.
        return Mathf.Min(0.5f, 记录.层数 * 0.05f);
    }

    // ============================================================
    // ⑥ 纯阳剑（五段式剑演出 + 按段权重结算的额外物攻伤害）。
    // ============================================================
    /// <summary>是否持有【纯阳剑】。</summary>
    public static bool 纯阳剑激活(character 角色)
    {
        character 归属 = 幻化效果辅助.获取幻化效果归属角色(角色);
        return 归属 != null && 拥有(归属, 幻化效果类型.纯阳剑);
    }

    /// <summary>释放终结技时是否需要追加纯阳剑演出（仅主角的武僧/剑宗/气宗终结技，排除纯阳剑自身）。
    /// 调用者：终结技_技能 构造/释放处。</summary>
    public static bool 应同时施放纯阳剑(SkillBase 技能)
    {
        // Excluding 纯阳剑_技能 itself stops the extra show from triggering another copy of itself.
        if (技能 == null || 技能 is 纯阳剑_技能) return false;
        if (技能.技能种类 != SkillBase.种类.终结技) return false;
        character 释放者 = 技能.释放者;
        if (释放者 == null || 释放者.类型 != character.角色类型.玩家) return false;
        if (释放者.角色职业 != character.职业.武僧
            && 释放者.角色职业 != character.职业.剑宗
            && 释放者.角色职业 != character.职业.气宗) return false;
        return 纯阳剑激活(释放者);
    }

    /// <summary>实例化纯阳剑终结技预制体并播放其演出，结束后销毁。</summary>
    public static System.Collections.IEnumerator 播放纯阳剑演出(SkillBase 来源)
    {
        if (来源 == null || 来源.释放者 == null) yield break;
        GameObject 预制体 = Resources.Load<GameObject>("东方神话包/纯阳剑_终结技");
        if (预制体 == null)
        {
            Debug.LogWarning("[东方神话] 加载 Resources/东方神话包/纯阳剑_终结技 失败");
            yield break;
        }
        // The spawned skill goes under the bullet layer when it exists, otherwise under the
        // caster.
        Transform 父节点 = 层级.Instance != null && 层级.Instance.子弹层 != null
            ? 层级.Instance.子弹层 : 来源.释放者.transform;
        GameObject 实例 = UnityEngine.Object.Instantiate(预制体, 父节点);
        纯阳剑_技能 技能 = 实例 != null ? 实例.GetComponent<纯阳剑_技能>() : null;
        if (技能 == null)
        {
            if (实例 != null) UnityEngine.Object.Destroy(实例);
            yield break;
        }
        技能.释放者 = 来源.释放者;
        技能.来源终结技 = 来源;
        // Waits until the show coroutine, run on the spawned skill's own component, finishes
        // before destroying the instance.
        yield return 技能.StartCoroutine(技能.演出());
        if (实例 != null) UnityEngine.Object.Destroy(实例);
    }

    /// <summary>对已收集的目标列表追加纯阳剑一段物攻伤害（总量为平均物攻×5，按段权重分配）。</summary>
    public static void 结算纯阳剑额外物攻伤害(SkillBase 来源, System.Collections.Generic.List<character> 目标列表, int 段索引)
    {
        if (来源 == null || 来源.释放者 == null || 目标列表 == null || 目标列表.Count == 0) return;
        if (段索引 < 0 || 段索引 >= 纯阳剑段权重.Length) return;
        float 总权重 = 0f;
        // The weights are summed on each call, giving 6 with the current table. A non-positive
        // total aborts.
        for (int i = 0; i < 纯阳剑段权重.Length; i++) 总权重 += 纯阳剑段权重[i];
        if (总权重 <= 0f) return;
        character 释放者 = 来源.释放者;
        // Average physical attack ×5, scaled by this segment's share. Example: min 100 and max 140
        // give 120×5 = 600. Segment 1 (weight 1.5) gets 600×1.5/6 = 150, and all five segments
        // together add up to 600.
        long 伤害 = character.安全四舍五入到Long(((double)释放者.true_最小物理伤害 + (double)释放者.true_最大物理伤害) * 0.5 * 5d * (纯阳剑段权重[段索引] / 总权重));
        if (伤害 <= 0) return;
        string 技能名 = string.IsNullOrEmpty(来源.技能名) ? "纯阳剑" : 来源.技能名;
        for (int i = 0; i < 目标列表.Count; i++)
        {
            character 目标 = 目标列表[i];
            // Dead or zero-HP targets are skipped, so a target killed by an earlier segment is not
            // hit again.
            if (目标 == null || 目标.状态 == 角色状态.死亡 || 目标.true_hp <= 0) continue;
            long 有效 = character.计算防御后伤害(目标, 伤害, 释放者, 150f, -1f, true, false);
            if (有效 <= 0) continue;
            // Damage is recorded for statistics before HP is reduced, using the defence-adjusted
            // amount.
            伤害统计工具.记录伤害(释放者, 目标, 有效, 技能名, false, 来源, 0, null, character.职业.刺客, "东方:纯阳剑", false);
            目标.true_hp = Math.Max(0L, 目标.true_hp - 有效);
            if (GamePlay.Instance != null)
            {
                GamePlay.Instance.发射飞字(目标.transform.position, 伤害数字.伤害类型.紫色, 有效.ToString());
            }
            // The killer is set before 开始死亡 so the death code sees who dealt the blow. Survivors
            // play their hurt reaction instead.
            if (目标.true_hp <= 0)
            {
                目标.凶手 = 释放者;
                目标.开始死亡();
            }
            else
            {
                目标.开始受伤();
            }
        }
    }

    /// <summary>取角色当前立绘职业对应的默认终结技，生成技能存档。</summary>
    public static 技能存档 序列化职业默认终结技存档(character 角色)
    {
        // Returns null when no save, appearance prefab or finisher can be found, or when the
        // finisher has no name.
        GameObject 预制体 = 获取职业默认终结技预制体(角色);
        SkillBase 终结技 = 预制体 != null ? 预制体.GetComponent<SkillBase>() : null;
        if (终结技 == null || string.IsNullOrEmpty(终结技.技能名)) return null;
        return new 技能存档
        {
            技能名 = 终结技.技能名,
            技能等级 = 角色.终结技 != null ? 角色.终结技.等级 : 1,
            是被动 = false
        };
    }

    /// <summary>从存档取角色当前立绘职业的外观预制体，返回其终结技对象。</summary>
    static GameObject 获取职业默认终结技预制体(character 角色)
    {
        存档 存档 = 层级.Instance != null ? 层级.Instance.存档 : null;
        if (存档 == null) return null;
        // The portrait class is used once it has been set, otherwise the actual class, so the
        // finisher follows the character's appearance.
        character.职业 职业 = 角色.立绘职业已设置 ? 角色.立绘职业 : 角色.角色职业;
        GameObject 外观 = 存档.获取角色外观预制体(职业, 角色.立绘索引, false, "");
        character 外观角色 = 外观 != null ? 外观.GetComponent<character>() : null;
        if (外观角色 == null || 外观角色.终结技 == null) return null;
        return 外观角色.终结技.gameObject;
    }

    // ============================================================
    // ⑦ 吞鬼（生命 ≤20% 时触发：吞噬一只召唤物、恢复30%生命，5秒冷却）
    //   调用者：角色受击伤害应用后，仅主角触发。
    // ============================================================
    static readonly Dictionary<int, float> 吞鬼下次触发时间 = new Dictionary<int, float>();
    const float 吞鬼冷却 = 5f;

    /// <summary>尝试为受伤角色触发吞鬼（本人持【吞鬼】且 HP≤20%）：吞噬一只召唤物，
    /// 恢复 30% 最大生命，并以恢复量对场上所有敌人造成伤害，5秒冷却。</summary>
    public static bool 尝试触发吞鬼(character 受伤角色)
    {
        // Only player-type characters can trigger this.
        if (受伤角色 == null || 受伤角色.类型 != character.角色类型.玩家) return false;
        character 角色 = 幻化效果辅助.获取幻化效果归属角色(受伤角色);
        // The resolved owner must be the injured character itself, so an effect held by someone
        // else never triggers it.
        if (角色 == null || 角色 != 受伤角色 || !拥有(角色, 幻化效果类型.吞鬼)) return false;
        if (受伤角色.true_maxHP <= 0) return false;
        // Current HP is clamped at 0 before the ratio. Example: max 1000 passes at 200 HP and
        // fails at 201.
        if ((double)Math.Max(0L, 受伤角色.true_hp) / 受伤角色.true_maxHP > 0.2) return false;
        int 键 = 受伤角色.GetInstanceID();
        float 下次;
        if (吞鬼下次触发时间.TryGetValue(键, out 下次) && Time.time < 下次) return false;
        character 原召 = 查找可吞噬召唤物(受伤角色);
        // With no summon to devour, nothing happens and the cooldown is not started.
        if (原召 == null) return false;
        // The cooldown starts before any effect is applied, so a recursive damage call in the same
        // frame cannot trigger it again.
        吞鬼下次触发时间[键] = Time.time + 吞鬼冷却;

        吞噬召唤物(原召);

        // ① 恢复 30% 最大生命（至少 1）
        long 恢复量 = character.安全四舍五入到Long(受伤角色.true_maxHP * 0.3);
        if (恢复量 < 1L) 恢复量 = 1L;
        受伤角色.true_hp = Math.Min(受伤角色.true_maxHP, Math.Max(0L, 受伤角色.true_hp) + 恢复量);
        // The character is reset to idle with actions allowed, so a hurt or stunned state does not
        // persist after the heal.
        受伤角色.状态 = 角色状态.闲置;
        受伤角色.允许行为 = true;

        // ② 以恢复量对场上所有敌人造成伤害
        if (层级.Instance != null && 层级.Instance.敌人层 != null)
        {
            for (int i = 0; i < 层级.Instance.敌人层.childCount; i++)
            {
                Transform 子 = 层级.Instance.敌人层.GetChild(i);
                if (子 == null) continue;
                character 敌 = 子.GetComponent<character>();
                if (敌 == null || 敌.状态 == 角色状态.死亡) continue;
                // Each living enemy takes the heal amount as damage, put through this defence
                // calculation.
                long 实际 = character.计算防御后伤害跳过攻击者最终增伤(敌, 恢复量, 受伤角色, 150f, -1f, false);
                if (实际 > 0L)
                {
                    敌.true_hp = Math.Max(0L, 敌.true_hp - 实际);
                    if (GamePlay.Instance != null)
                        GamePlay.Instance.发射飞字(敌.transform.position, 伤害数字.伤害类型.紫色, 实际.ToString());
                    if (敌.true_hp <= 0L)
                    {
                        敌.凶手 = 受伤角色;
                        敌.开始死亡();
                    }
                }
            }
        }

        if (GamePlay.Instance != null)
            GamePlay.Instance.发射飞字(受伤角色.transform.position, 伤害数字.伤害类型.治疗, "+" + 恢复量);
        return true;
    }

    /// <summary>查找可吞噬的召唤物（活着的宠物/召唤物，且归属主角）。</summary>
    static character 查找可吞噬召唤物(character 主人)
    {
        // The pet layer is searched first, and the pet area only if nothing was found there.
        character 结果 = 在层中查找可吞噬召唤物(主人, 层级.Instance != null ? 层级.Instance.宠物层 : null);
        if (结果 != null) return 结果;
        return 在层中查找可吞噬召唤物(主人, 层级.Instance != null ? 层级.Instance.宠物区 : null);
    }

    /// <summary>在指定层中查找可吞噬的召唤物。</summary>
    static character 在层中查找可吞噬召唤物(character 主人, Transform 层)
    {
        if (主人 == null || 层 == null) return null;
        for (int i = 0; i < 层.childCount; i++)
        {
            Transform 子 = 层.GetChild(i);
            // Inactive children and children whose names start with 影分身_ are skipped, so shadow
            // clones are never devoured.
            if (子 == null || !子.gameObject.activeInHierarchy || 子.name.StartsWith("影分身_")) continue;
            character 候选 = 子.GetComponent<character>();
            if (候选 == null || 候选 == 主人 || 候选.状态 == 角色状态.死亡) continue;
            if (候选.类型 != character.角色类型.宠物) continue;
            // The owner is read from 宠物主人, falling back to the Monster component's 主人 when that is
            // null.
            character 归属 = 候选.宠物主人;
            if (归属 == null)
            {
                Monster 怪物 = 候选 as Monster ?? 候选.GetComponent<Monster>();
                归属 = 怪物 != null ? 怪物.主人 : null;
            }
            // The first qualifying summon in child order is returned.
            if (归属 == 主人) return 候选;
        }
        return null;
    }

    /// <summary>吞噬（处死）指定召唤物。</summary>
    static void 吞噬召唤物(character 被吞噬)
    {
        if (被吞噬 == null) return;
        // HP is zeroed and actions are disabled before the death routine starts.
        被吞噬.true_hp = 0L;
        被吞噬.允许行为 = false;
        被吞噬.开始死亡();
    }

    /// <summary>【封神榜】玩家队伍主角死亡时，若另有存活队友持【封神榜】，20% 概率以半血复活。</summary>
    public static bool 尝试触发封神榜复活(character 死亡队友)
    {
        // Only player-type characters on the player team can be revived.
        if (死亡队友 == null || 死亡队友.角色队伍 != character.队伍.玩家 || 死亡队友.类型 != character.角色类型.玩家) return false;
        if (层级.Instance == null || 层级.Instance.玩家层 == null) return false;
        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            Transform 子 = 层级.Instance.玩家层.GetChild(i);
            if (子 == null) continue;
            character 队友 = 子.GetComponent<character>();
            if (队友 == null || 队友 == 死亡队友 || 队友.状态 == 角色状态.死亡) continue;
            character 归属 = 幻化效果辅助.获取幻化效果归属角色(队友);
            if (归属 == null || !拥有(归属, 幻化效果类型.封神榜)) continue;
            // Only one roll is made: the first living ally holding the effect decides. A failed
            // roll returns false without trying later holders.
            if (UnityEngine.Random.value >= 0.2f) return false;
            // Example: max 1000 revives at 500. The result is never below 1 HP.
            死亡队友.true_hp = Math.Max(1L, character.安全四舍五入到Long(死亡队友.true_maxHP * 0.5));
            死亡队友.状态 = 角色状态.闲置;
            死亡队友.允许行为 = true;
            死亡队友.开始复活敌人Buff免疫();
            DLC词条特效辅助.播放封神榜复活特效(死亡队友.transform.position);
            return true;
        }
        return false;
    }

    // ---------- 周期清理（防止字典无限膨胀、对象释放后残留实例ID） ----------

    /// <summary>定期清理过期的残留数据。</summary>
    public static void 清理过期数据()
    {
        // The shred table is cleared completely once it exceeds 64 entries, which also drops live
        // stacks.
        if (太阴削防层数.Count > 64) 太阴削防层数.Clear();
        // Once the cooldown table exceeds 64 entries, only cooldowns that have already expired are
        // removed. Active ones are kept.
        if (吞鬼下次触发时间.Count > 64)
        {
            float 当前 = Time.time;
            System.Collections.Generic.List<int> 待删 = new System.Collections.Generic.List<int>();
            foreach (var kv in 吞鬼下次触发时间) { if (kv.Value < 当前) 待删.Add(kv.Key); }
            foreach (int k in 待删) 吞鬼下次触发时间.Remove(k);
        }
    }

    /// <summary>角色销毁时清理单角色残留（太阴层数、吞鬼冷却、法天相地原材质缓存）。</summary>
    public static void 清理角色残留(character 角色)
    {
        if (角色 == null) return;
        // The character's own instance ID is the key for both its shred stacks and its devour
        // cooldown.
        int id = 角色.GetInstanceID();
        太阴削防层数.Remove(id);
        吞鬼下次触发时间.Remove(id);
        // The outline is restored first (which also reapplies the skin outline), and then any
        // cache entries left for this character's renderers are dropped so dead IDs do not linger.
        if (_法天相地原材质.Count > 0)
        {
            移除法天相地描边(角色);
            SpriteRenderer[] all = 角色.GetComponentsInChildren<SpriteRenderer>(true);
            for (int i = 0; i < all.Length; i++)
            {
                if (all[i] != null) _法天相地原材质.Remove(all[i].GetInstanceID());
            }
        }
    }
}
