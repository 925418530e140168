/*
 * Builds enemy copies of the player's living mercenaries for the mirror world, and sets and cleans
 * up the combat stats of those copies and their summons. 生成队伍镜像 makes one normal copy per living
 * mercenary, and 生成镜像BOSS makes one enlarged copy of a randomly chosen one. Both go through 生成镜像,
 * which clones the mercenary into the enemy layer and clears its inherited links and effects. It
 * then syncs training, skills and, for bosses only, equipment, recomputes attributes and attaches
 * a 镜像BOSS标记 holding the layer, difficulty and gain. The 法则神殿 stat formula, the boss floor and the
 * summon override then write scaled stats onto units, and 清理镜像技能残留 removes a copy's bullets,
 * summons and coroutines.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 镜世界 —— 镜像实现
///
/// 生成规则：
///  1. 普通镜像：玩家层每位存活佣兵各生成一个镜像，镜像不保留装备。
///  2. BOSS镜像：随机选一位存活佣兵生成，保留装备，体型 × 1.6。
///
/// 数值：
///  - BOSS镜像：数值增益 = (1 + 0.05 × (层数 - 1)) × (1 + 0.25 × (难度 - 1)) × 2。
///  - 镜像召唤物：按法则神殿普通怪物算式覆盖数值（精英 × 0.8、普通 × 0.5，再乘整体强度 × 0.5）。
/// </summary>
public static class 镜世界镜像
{
    /// <summary>
    /// 每层增益比例, 每档难度增益比例 and BOSS镜像强度倍率 are used only for the boss copy's gain. For example, layer
    /// 11 at difficulty 3 gives (1 + 0.05×10) × (1 + 0.25×2) × 2 = 4.5.
    /// </summary>
    public const float 每层增益比例 = 0.05f;
    public const float 每档难度增益比例 = 0.25f;
    public const float BOSS镜像强度倍率 = 2f;
    /// <summary>
    /// Each of these factors is multiplied by 镜世界整体强度倍率 through 含整体强度 before use. A normal copy
    /// ends at 0.8 × 0.5 = 0.4 of the 法则神殿 value, an elite summon at 0.4 and a plain summon at
    /// 0.25.
    /// </summary>
    public const float 普通镜像数值倍率 = 0.8f;
    public const float 镜像召唤物普通倍率 = 0.5f;
    public const float 镜像召唤物精英倍率 = 0.8f;
    public const float 镜世界整体强度倍率 = 0.5f;
    /// <summary>
    /// In 托底BOSS按外域BOSS曲线, layers up to and including 50 use the single ×2 factor for every stat.
    /// Above layer 50, life and MP use ×10, damage uses ×5 and defence uses ×1.5.
    /// </summary>
    public const int BOSS外域分层层数 = 50;
    public const float BOSS低层相对小怪倍率 = 2f;
    public const float BOSS高层生命倍率 = 10f;
    public const float BOSS高层伤害倍率 = 5f;
    public const float BOSS高层防御倍率 = 1.5f;
    public const float BOSS镜像体型倍率 = 1.6f;
    public const float 变色色相偏移 = 180f;

    /// <summary>
    /// 是镜像精英召唤 looks for each of these words as a substring of the summon's name or its skill name,
    /// and a single hit makes it elite.
    /// </summary>
    private static readonly string[] 镜像精英召唤关键字 = new string[]
    {
        "凤凰", "熊猫", "大天使", "克苏鲁", "克总", "天灾军团", "亡灵奴仆", "影分身", "赤炎号", "骑士侍从"
    };

    /// <summary>
    /// Carries one full set of 法则神殿 stats between the calculate, scale and write steps. Being a
    /// struct, 缩放战斗数值 changes and returns its own copy, so the value passed in stays as it was.
    /// </summary>
    private struct 法则神殿战斗数值
    {
        public int 等级;
        public long 生命;
        public long 魔法;
        public long 最大物理伤害;
        public long 最小物理伤害;
        public long 最大魔法伤害;
        public long 最小魔法伤害;
        public long 防御;
    }

    /// <summary>
    /// One material instance is shared by every copy. It stays null and the lookup is retried on
    /// the next call when neither the resource nor the shader can be found.
    /// </summary>
    private static Material _变色材质缓存;

    private static Material 获取变色材质()
    {
        if (_变色材质缓存 != null)
        {
            return _变色材质缓存;
        }
        // A material found under Resources is copied rather than edited, so the loaded asset is
        // not changed. On this path only the hue shift is set.
        Material 模板 = Resources.Load<Material>("镜像变色材质");
        if (模板 != null)
        {
            _变色材质缓存 = new Material(模板);
            _变色材质缓存.SetFloat("_HsvShift", 变色色相偏移);
            return _变色材质缓存;
        }

        // Fallback when no template exists: builds the material from the shader and turns on its
        // HSV keyword itself. A null return lets 应用变色 receive no material, and the warning says
        // the copies keep their original colours.
        Shader shader = Shader.Find("AllIn1SpriteShader/AllIn1SpriteShader");
        if (shader == null)
        {
            Debug.LogWarning("[镜世界] 未找到变色材质与 AllIn1SpriteShader，镜像将保持原色。");
            return null;
        }
        _变色材质缓存 = new Material(shader);
        // 开启 HSV 开关并设置色相偏移
        _变色材质缓存.EnableKeyword("HSV_ON");
        _变色材质缓存.SetFloat("_HsvShift", 变色色相偏移);
        _变色材质缓存.SetFloat("_HsvSaturation", 1f);
        _变色材质缓存.SetFloat("_HsvBright", 1f);
        return _变色材质缓存;
    }

    /// <summary>
    /// Looks only at direct children of 玩家层. A unit counts when it is of type 玩家, is not in the 死亡
    /// state and has true_hp above 0. An empty list is returned when the layer or the 层级 instance
    /// is missing.
    /// </summary>
    private static List<character> 收集上场佣兵()
    {
        List<character> 结果 = new List<character>();
        if (层级.Instance == null || 层级.Instance.玩家层 == null) return 结果;

        foreach (Transform 子 in 层级.Instance.玩家层)
        {
            character 角色 = 子 != null ? 子.GetComponent<character>() : null;
            if (角色 == null) continue;
            if (角色.类型 == character.角色类型.玩家 && 角色.状态 != 角色状态.死亡 && 角色.true_hp > 0)
            {
                结果.Add(角色);
            }
        }
        return 结果;
    }

    private static character 随机上场佣兵()
    {
        List<character> 队友列表 = 收集上场佣兵();
        if (队友列表.Count == 0) return null;
        // The int overload of Random.Range excludes its upper bound, so the index stays within 0
        // to Count − 1.
        return 队友列表[UnityEngine.Random.Range(0, 队友列表.Count)];
    }

    /// <summary>
    /// 玩家层中每一个存活的佣兵都生成一个镜像（普通镜像）。
    /// </summary>
    public static List<character> 生成队伍镜像(Vector3 生成位置基准)
    {
        List<character> 结果 = new List<character>();
        List<character> 队友列表 = 收集上场佣兵();
        if (队友列表.Count == 0)
        {
            Debug.LogWarning("[镜世界] 玩家层无存活佣兵，本波跳过镜像生成。");
            return 结果;
        }

        const float 横向间距 = 0.9f;
        // Centres the row on the base position. With three mercenaries at x = 0, the start is −0.9
        // and the copies stand at −0.9, 0 and 0.9. The 0.45 is half of the 0.9 spacing.
        float 起始X = 生成位置基准.x - (队友列表.Count - 1) * 0.45f;
        for (int i = 0; i < 队友列表.Count; i++)
        {
            Vector3 位置 = new Vector3(起始X + i * 横向间距, 生成位置基准.y, 生成位置基准.z);
            character 镜像 = 生成镜像(队友列表[i], 位置, 是BOSS镜像: false);
            // Copies that fail to spawn are left out, so the returned list can be shorter than the
            // team.
            if (镜像 != null) 结果.Add(镜像);
        }
        return 结果;
    }

    public static character 生成镜像BOSS(Vector3 生成位置)
    {
        character 本体 = 随机上场佣兵();
        if (本体 == null)
        {
            Debug.LogWarning("[镜世界] 玩家层无存活佣兵，本波跳过镜像生成。");
            return null;
        }
        return 生成镜像(本体, 生成位置, 是BOSS镜像: true);
    }

    /// <summary>
    /// Every later step edits the clone, so the original mercenary's own fields are never written
    /// here, except the equipment that can be parented back to it. The order matters: links and
    /// effects are cleared first, then the marker is attached, then training is copied and skills
    /// are rebound. Attributes are recomputed after that, and HP and MP are filled last so they
    /// match the final maximums.
    /// </summary>
    private static character 生成镜像(character 本体, Vector3 生成位置, bool 是BOSS镜像)
    {
        战斗画面 zb = 层级.Instance != null && 层级.Instance.战斗画面 != null
            ? 层级.Instance.战斗画面.GetComponent<战斗画面>() : null;
        // Returns null before anything is instantiated, so a missing battle screen or enemy layer
        // leaves nothing behind.
        if (zb == null || 层级.Instance.敌人层 == null) return null;

        GameObject 克隆 = UnityEngine.Object.Instantiate(本体.gameObject, 层级.Instance.敌人层);
        克隆.name = (是BOSS镜像 ? "镜像BOSS_" : "镜像_") + 本体.Cname;
        克隆.transform.localPosition = 生成位置;
        克隆.transform.localRotation = Quaternion.identity;
        character 镜像 = 克隆.GetComponent<character>();
        // If the clone has no character component, it is destroyed at once so no stray object
        // stays in the enemy layer.
        if (镜像 == null) { UnityEngine.Object.Destroy(克隆); return null; }

        // 队伍 / 类型
        镜像.角色队伍 = character.队伍.怪物;
        镜像.类型 = (是BOSS镜像 ? character.角色类型.BOSS : character.角色类型.怪物);

        string 名前缀 = I2.Loc.LocalizationManager.GetTranslation(
            是BOSS镜像 ? "镜世界_BOSS镜像名" : "镜世界_镜像名", true);
        // Treats an empty translation, or one equal to the lookup key, as missing and falls back
        // to the built-in format. Either format takes the original's name as {0}.
        string 显示前缀 = !string.IsNullOrEmpty(名前缀)
            && 名前缀 != (是BOSS镜像 ? "镜世界_BOSS镜像名" : "镜世界_镜像名")
            ? 名前缀 : (是BOSS镜像 ? "镜像BOSS·{0}" : "镜像·{0}");
        镜像.Cname = string.Format(显示前缀, 本体.Cname);

        // 追踪目标与归属不能沿用复制来的本体数据。
        镜像.凶手      = null;
        镜像.目标      = null;
        镜像.宠物主人  = null;
        镜像.召唤技能引用 = null;
        // Points the copy's targeting at the player layer and moves it to the Monster tag and
        // layer. The layer is set on every child too, since physics layers apply per GameObject.
        镜像.目标层    = 层级.Instance.玩家层;
        镜像.gameObject.tag = "Monster";
        设置层级递归(克隆.transform, LayerMask.NameToLayer("Monster"));

        // 清掉复制来的 buff / debuff 子对象
        if (镜像.buff != null)
        {
            // Destroy is deferred to the end of the frame, so these loops over the buff and debuff
            // children do not change the collections they are iterating.
            foreach (Transform 子 in 镜像.buff)
            {
                if (子 != null) UnityEngine.Object.Destroy(子.gameObject);
            }
        }
        if (镜像.debuff != null)
        {
            foreach (Transform 子 in 镜像.debuff)
            {
                if (子 != null) UnityEngine.Object.Destroy(子.gameObject);
            }
        }

        // 杀掉复制来的 Tween，避免带着本体的回调执行。
        DG.Tweening.DOTween.Kill(克隆.transform);
        Rigidbody2D rb = 克隆.GetComponent<Rigidbody2D>();
        // Resets the copied physics body to a dynamic, simulated body with gravity 1 and no
        // velocity, whatever state the original's body was in.
        if (rb != null) { rb.bodyType = RigidbodyType2D.Dynamic; rb.simulated = true; rb.gravityScale = 1f; rb.linearVelocity = Vector2.zero; rb.angularVelocity = 0f; }

        // 套装层继续指向镜像自身
        if (镜像.套装层 != null) 镜像.套装层.主人 = 镜像;

        // 读取当前层数与难度
        int 场景层数 = zb != null ? Mathf.Max(1, zd_当前层数(zb)) : 1;
        int 场景难度 = zb != null ? Mathf.Clamp(zd_当前场景难度(zb), 1, 6) : 1;

        // 数值增益（BOSS镜像使用）
        // 增益 = (1 + 每层×(层-1)) × (1 + 每档×(难-1)) × BOSS镜像强度
        float 数值增益倍率 = 1f;
        if (是BOSS镜像)
        {
            数值增益倍率 = (1f + 每层增益比例 * (场景层数 - 1))
                         * (1f + 每档难度增益比例 * (场景难度 - 1))
                         * BOSS镜像强度倍率;
        }
        // Reuses a marker that came with the clone, or adds one, and overwrites all of its fields.
        // Normal copies keep a gain of 1 and have 用法则神殿数值 set, while boss copies have it cleared.
        // The stored difficulty and layer are read later by 尝试覆盖镜像召唤物数值.
        镜像BOSS标记 标记 = 克隆.GetComponent<镜像BOSS标记>();
        if (标记 == null) 标记 = 克隆.AddComponent<镜像BOSS标记>();
        标记.数值增益倍率 = 数值增益倍率;
        标记.是BOSS镜像   = 是BOSS镜像;
        标记.用法则神殿数值 = !是BOSS镜像;
        标记.参考难度     = 场景难度;
        标记.参考层数     = 场景层数;
        标记.本体名称     = 本体.Cname;
        镜像.镜世界镜像标记 = 标记;

        // 镜像保留本体养成、天赋与技能等级；只有 BOSS 镜像保留装备。
        镜像.强制同步装备槽位引用();
        复制本体养成(本体, 镜像, 是BOSS镜像);
        重绑技能释放者(镜像);

        // 以最终养成重算被动和装备属性。
        镜像.刷新被动和装备属性();

        // 强制回满 HP/MP
        镜像.true_hp = 镜像.true_maxHP;
        镜像.true_mp = 镜像.true_maxMP;
        镜像.状态 = 角色状态.闲置;
        镜像.允许行为   = true;
        镜像.等待唤醒   = false;

        if (是BOSS镜像)
        {
            // BOSS 镜像体型放大
            镜像.缩放 = Mathf.Max(0.0001f, Mathf.Abs(镜像.缩放)) * BOSS镜像体型倍率;
            Vector3 s = 克隆.transform.localScale;
            // Keeps the sign of x so the copy faces the same way. An x of −1 gives a local scale
            // of (−1.6, 1.6, 1.6), and an x of 0 counts as positive.
            float sign = Mathf.Sign(s.x == 0 ? 1f : s.x);
            克隆.transform.localScale = new Vector3(sign * 镜像.缩放, 镜像.缩放, 镜像.缩放);
            // Raises MP regeneration to at least 50 and leaves higher values as they are.
            镜像.mp回复   = Math.Max(镜像.mp回复, 50);

            // 把 BOSS 镜像绑定到血条并打开 GamePlay.Instance.是BOSS战，使血条正常更新 / 显示
            if (GamePlay.Instance != null && GamePlay.Instance.血条 != null)
            {
                血条 血ui = GamePlay.Instance.血条.GetComponent<血条>();
                if (血ui != null) { 血ui.角色 = 镜像; GamePlay.Instance.血条.SetActive(true); }
            }
            if (GamePlay.Instance != null) GamePlay.Instance.是BOSS战 = true;
        }


        // 变色材质：镜像整体换色
        标记.变色材质 = 获取变色材质();
        标记.应用变色();

        Debug.Log(string.Format(
            "[镜世界] 生成{0}：{1}（本体={2} 层数={3} 难度={4} {5} HP={6} 物攻={7} 等级={8}）",
            是BOSS镜像 ? "BOSS镜像" : "普通镜像",
            镜像.Cname, 本体.Cname,
            场景层数, 场景难度,
            是BOSS镜像 ? $"增益倍率={数值增益倍率:F2} 外域BOSS托底" : $"法则神殿×{普通镜像数值倍率:0.##}",
            镜像.true_maxHP,
            镜像.true_最大物理伤害,
            镜像.level));
        return 镜像;
    }

    /// <summary>
    /// Computes the 法则神殿 stats for the given difficulty and layer, scales them by 0.8 × 0.5 = 0.4
    /// and writes them onto the unit. This replaces all of its current stats and fills HP and MP.
    /// </summary>
    public static void 应用法则神殿普通怪物战斗数值(character 目标, int 难度, int 层数)
    {
        if (目标 == null) return;
        写入法则神殿战斗数值(目标, 缩放战斗数值(计算法则神殿普通怪物战斗数值(难度, 层数), 含整体强度(普通镜像数值倍率)));
    }

    /// <summary>
    /// A unit counts as a mirror-world enemy in three cases: it is a copy itself, its pet owner is
    /// a copy, or it is a Monster whose 主人 is a copy. Null gives false.
    /// </summary>
    public static bool 是镜世界敌人(character 角色)
    {
        if (角色 == null) return false;
        if (角色.是镜世界镜像) return true;
        if (角色.宠物主人 != null && 角色.宠物主人.是镜世界镜像) return true;

        Monster 怪物 = 角色 as Monster ?? 角色.GetComponent<Monster>();
        return 怪物 != null && 怪物.主人 != null && 怪物.主人.是镜世界镜像;
    }

    /// <summary>
    /// 覆盖镜像由对象池、被动或技能召唤出来的小怪/精英数值。
    /// </summary>
    public static bool 尝试覆盖镜像召唤物数值(character 召唤物, character 主人 = null)
    {
        // Finds the owner in this order: the argument, then 宠物主人, then Monster.主人. It returns
        // false and changes nothing unless that owner is a mirror copy.
        if (召唤物 == null) return false;
        if (主人 == null) 主人 = 召唤物.宠物主人;
        if (主人 == null)
        {
            Monster 怪物 = 召唤物 as Monster ?? 召唤物.GetComponent<Monster>();
            if (怪物 != null) 主人 = 怪物.主人;
        }
        if (主人 == null || !主人.是镜世界镜像) return false;

        int 难度 = 1;
        int 层数 = 1;
        镜像BOSS标记 标记 = 主人.镜世界镜像标记;
        // Prefers the difficulty and layer stored on the owner's marker at spawn time. It falls
        // back to the current battle screen, or to 1 when that is missing, and clamps to the same
        // ranges as the spawn code.
        if (标记 != null)
        {
            难度 = Mathf.Clamp(标记.参考难度, 1, 6);
            层数 = Mathf.Max(1, 标记.参考层数);
        }
        else
        {
            战斗画面 zb = 层级.Instance != null && 层级.Instance.战斗画面 != null
                ? 层级.Instance.战斗画面.GetComponent<战斗画面>() : null;
            难度 = Mathf.Clamp(zd_当前场景难度(zb), 1, 6);
            层数 = Mathf.Max(1, zd_当前层数(zb));
        }

        string 召唤名称 = 召唤物.Cname;
        string 技能名 = 召唤物.召唤技能引用 != null ? 召唤物.召唤技能引用.技能名 : null;
        Monster 怪 = 召唤物 as Monster ?? 召唤物.GetComponent<Monster>();
        // The summoning skill's name comes from 召唤技能引用 first, then from the Monster's 召唤技能名 when
        // the first is missing or empty.
        if (string.IsNullOrEmpty(技能名) && 怪 != null) 技能名 = 怪.召唤技能名;
        float 召唤倍率 = 是镜像精英召唤(召唤名称, 技能名) ? 镜像召唤物精英倍率 : 镜像召唤物普通倍率;
        写入法则神殿战斗数值(召唤物, 缩放战斗数值(计算法则神殿普通怪物战斗数值(难度, 层数), 含整体强度(召唤倍率)));
        // Sets true_hp and true_mp to the new maximums; the shared writer only fills hp and mp.
        召唤物.true_hp = 召唤物.true_maxHP;
        召唤物.true_mp = 召唤物.true_maxMP;
        return true;
    }

    /// <summary>
    /// Either string may be null or empty. Only the non-empty one is tested.
    /// </summary>
    private static bool 是镜像精英召唤(string 名称, string 技能名)
    {
        for (int i = 0; i < 镜像精英召唤关键字.Length; i++)
        {
            string 关键字 = 镜像精英召唤关键字[i];
            if (!string.IsNullOrEmpty(名称) && 名称.Contains(关键字)) return true;
            if (!string.IsNullOrEmpty(技能名) && 技能名.Contains(关键字)) return true;
        }
        return false;
    }

    /// <summary>
    /// Sets a floor only: each stat becomes at least the 法则神殿 minion value times the factor for its
    /// layer band, and values already above stay. For example, at layer 60 a minion life of
    /// 1,000,000 makes the boss's maximum life at least 10,000,000. MP uses the life factor.
    /// </summary>
    public static void 托底BOSS按外域BOSS曲线(character 目标, int 难度, int 层数)
    {
        if (目标 == null) return;
        法则神殿战斗数值 小怪值 = 计算法则神殿普通怪物战斗数值(难度, 层数);
        float 生命倍率 = 层数 <= BOSS外域分层层数
            ? BOSS低层相对小怪倍率 : BOSS高层生命倍率;
        float 伤害倍率 = 层数 <= BOSS外域分层层数
            ? BOSS低层相对小怪倍率 : BOSS高层伤害倍率;
        float 防御倍率 = 层数 <= BOSS外域分层层数
            ? BOSS低层相对小怪倍率 : BOSS高层防御倍率;

        目标.level = Mathf.Max(目标.level, 小怪值.等级);
        目标.true_maxHP = 取更高(目标.true_maxHP, 小怪值.生命, 生命倍率);
        目标.true_maxMP = 取更高(目标.true_maxMP, 小怪值.魔法, 生命倍率);
        目标.true_最大物理伤害 = 取更高(目标.true_最大物理伤害, 小怪值.最大物理伤害, 伤害倍率);
        目标.true_最小物理伤害 = 取更高(目标.true_最小物理伤害, 小怪值.最小物理伤害, 伤害倍率);
        目标.true_最大魔法伤害 = 取更高(目标.true_最大魔法伤害, 小怪值.最大魔法伤害, 伤害倍率);
        目标.true_最小魔法伤害 = 取更高(目标.true_最小魔法伤害, 小怪值.最小魔法伤害, 伤害倍率);
        目标.true_防御 = 取更高(目标.true_防御, 小怪值.防御, 防御倍率);
        目标.maxhp = 目标.true_maxHP;
        目标.hp = 目标.maxhp;
        目标.maxmp = 目标.true_maxMP;
        目标.mp = 目标.maxmp;
        // Runs after hp has been refilled, so the reset uses the raised maximum life.
        目标.以当前生命上限重置扩展层();
    }

    private static long 取更高(long 当前, long 小怪值, float 倍数)
    {
        // A minion value of 0 or below is treated as 1, and the result is at least 1. With a
        // current value of 300, a minion value of 200 and a factor of 2, the floor is 400, so 400
        // is returned.
        long 托底 = character.安全四舍五入到Long((double)Math.Max(1, 小怪值) * 倍数);
        if (托底 < 1) 托底 = 1;
        return 当前 > 托底 ? 当前 : 托底;
    }

    /// <summary>
    /// 按法则神殿普通怪物算式计算战斗数值；伤害项最后统一 × 0.8。
    /// 等级超过 300 时按分段幂函数放大，难度 6 时再额外放大生命、伤害与防御。
    /// </summary>
    private static 法则神殿战斗数值 计算法则神殿普通怪物战斗数值(int 难度, int 层数)
    {
        // Clamps the difficulty to 1–6 and the layer to at least 1 before either is used. Any base
        // level written by 尝试计算外域怪物基础等级 is used as given, and its return value is not checked.
        难度 = Mathf.Clamp(难度, 1, 6);
        层数 = Mathf.Max(1, 层数);

        int 基础等级 = 1;
        外域管理.尝试计算外域怪物基础等级(战斗画面.场景.规则神殿, 难度, 层数, out 基础等级);
        int 层数加成 = 872 + 层数 * 5;
        // The level grows by 7.5 per layer on top of the base. With a base of 1 at layer 1, this
        // gives round(878 × 1.5) = 1317.
        int 等级 = Mathf.RoundToInt((基础等级 + 层数加成) * 1.5f);
        int 档系数 = 13;

        // Only life gets the final ×4. At level 1317, difficulty 1 and layer 1, life is (50 +
        // 65850 + 0 + 100) × 4 = 264,000.
        long 生命 = (long)(50d + 等级 * 50d + 档系数 * 1000d * (难度 - 1) + 层数 * 100d) * 4L;
        long 魔法 = (long)(30d + 等级 * 50d + 档系数 * 500d * (难度 - 1) + 层数 * 50d);
        long 最大物伤 = (long)(10d + (double)等级 * (难度 * 档系数 + 层数 * 3) / 4d);
        // The minimum damages are half the maximums, truncated toward zero.
        long 最小物伤 = (long)(最大物伤 * 0.5f);
        long 最大法伤 = (long)((10d + (double)等级 * 难度 * 档系数 + 层数 * 3d) / 4d);
        long 最小法伤 = (long)(最大法伤 * 0.5f);
        long 防御 = 等级 * 5L;

        // 等级超过 300 后分段放大
        if (等级 > 300)
        {
            // Measures the excess over level 300 in hundreds: level 1317 gives 10.17. Life and MP
            // grow fastest with exponent 1.3, defence next with 1.2, and damage slowest with 1.15.
            float 超出 = (等级 - 300) / 100f;
            float 生命放大 = 1f + 1.5f * Mathf.Pow(超出, 1.3f);
            float 伤害放大 = 1f + 1f * Mathf.Pow(超出, 1.15f);
            float 防御放大 = 1f + 1.2f * Mathf.Pow(超出, 1.2f);
            生命 = (long)(生命 * 生命放大);
            魔法 = (long)(魔法 * 生命放大);
            最大物伤 = Math.Max(1L, (long)(最大物伤 * 伤害放大));
            最小物伤 = Math.Max(1L, (long)(最小物伤 * 伤害放大));
            最大法伤 = Math.Max(1L, (long)(最大法伤 * 伤害放大));
            最小法伤 = Math.Max(1L, (long)(最小法伤 * 伤害放大));
            防御 = (long)(防御 * 防御放大);
        }

        // 最高难度额外放大
        if (难度 >= 6)
        {
            // With 档系数 at 13 there are 8 extra steps, and 1.1^8 ≈ 2.14. Life is then multiplied by
            // about 8.57, damage by about 0.945, and defence by 1.5.
            int 额外档数 = Mathf.Max(0, 档系数 - 5);
            float 档倍率 = Mathf.Pow(1.1f, 额外档数);
            生命 = (long)(生命 * (4f * 档倍率));
            float 伤害倍率 = 0.441f * 档倍率;
            最大物伤 = Math.Max(1L, (long)(最大物伤 * 伤害倍率));
            最小物伤 = Math.Max(1L, (long)(最小物伤 * 伤害倍率));
            最大法伤 = Math.Max(1L, (long)(最大法伤 * 伤害倍率));
            最小法伤 = Math.Max(1L, (long)(最小法伤 * 伤害倍率));
            防御 = Math.Max(1L, (long)(防御 * 1.5f));
        }

        // Applies the final ×0.8 to all four damage values, rounds them with 安全四舍五入到Long and keeps
        // each at least 1.
        最大物伤 = Math.Max(1L, character.安全四舍五入到Long(最大物伤 * (double)0.8f));
        最小物伤 = Math.Max(1L, character.安全四舍五入到Long(最小物伤 * (double)0.8f));
        最大法伤 = Math.Max(1L, character.安全四舍五入到Long(最大法伤 * (double)0.8f));
        最小法伤 = Math.Max(1L, character.安全四舍五入到Long(最小法伤 * (double)0.8f));

        return new 法则神殿战斗数值
        {
            等级 = 等级,
            生命 = Math.Max(1L, 生命),
            魔法 = Math.Max(1L, 魔法),
            最大物理伤害 = 最大物伤,
            最小物理伤害 = 最小物伤,
            最大魔法伤害 = 最大法伤,
            最小魔法伤害 = 最小法伤,
            防御 = 防御,
        };
    }

    private static 法则神殿战斗数值 缩放战斗数值(法则神殿战斗数值 数值, float 倍率)
    {
        // A factor of zero or below is replaced by 1, so the stats stay as they were instead of
        // collapsing. Every scaled value is kept at least 1.
        if (倍率 <= 0f) 倍率 = 1f;
        数值.生命 = Math.Max(1L, character.安全四舍五入到Long((double)数值.生命 * 倍率));
        数值.魔法 = Math.Max(1L, character.安全四舍五入到Long((double)数值.魔法 * 倍率));
        数值.最大物理伤害 = Math.Max(1L, character.安全四舍五入到Long((double)数值.最大物理伤害 * 倍率));
        数值.最小物理伤害 = Math.Max(1L, character.安全四舍五入到Long((double)数值.最小物理伤害 * 倍率));
        数值.最大魔法伤害 = Math.Max(1L, character.安全四舍五入到Long((double)数值.最大魔法伤害 * 倍率));
        数值.最小魔法伤害 = Math.Max(1L, character.安全四舍五入到Long((double)数值.最小魔法伤害 * 倍率));
        数值.防御 = Math.Max(1L, character.安全四舍五入到Long((double)数值.防御 * 倍率));
        return 数值;
    }

    /// <summary>
    /// Writes the true_ stats and copies them into the matching current fields, which fills HP and
    /// MP. The layers are reset against the new maximum life at the end.
    /// </summary>
    private static void 写入法则神殿战斗数值(character 目标, 法则神殿战斗数值 数值)
    {
        目标.level = 数值.等级;
        目标.true_maxHP = 数值.生命;
        目标.true_maxMP = 数值.魔法;
        目标.true_最大物理伤害 = 数值.最大物理伤害;
        目标.true_最小物理伤害 = 数值.最小物理伤害;
        目标.true_最大魔法伤害 = 数值.最大魔法伤害;
        目标.true_最小魔法伤害 = 数值.最小魔法伤害;
        目标.true_防御 = 数值.防御;
        目标.maxhp = 目标.true_maxHP;
        目标.hp = 目标.maxhp;
        目标.maxmp = 目标.true_maxMP;
        目标.mp = 目标.maxmp;
        目标.最小物理伤害 = 目标.true_最小物理伤害;
        目标.最大物理伤害 = 目标.true_最大物理伤害;
        目标.最小魔法伤害 = 目标.true_最小魔法伤害;
        目标.最大魔法伤害 = 目标.true_最大魔法伤害;
        目标.防御 = 目标.true_防御;
        目标.以当前生命上限重置扩展层();
    }

    /// <summary>
    /// 把目标当前的战斗数值整体乘以镜世界整体强度倍率。
    /// </summary>
    public static void 应用整体强度(character 目标)
    {
        if (目标 == null) return;
        法则神殿战斗数值 copy = new 法则神殿战斗数值
        {
            等级   = 目标.level,
            生命   = 目标.true_maxHP,
            魔法   = 目标.true_maxMP,
            最大物理伤害 = 目标.true_最大物理伤害,
            最小物理伤害 = 目标.true_最小物理伤害,
            最大魔法伤害 = 目标.true_最大魔法伤害,
            最小魔法伤害 = 目标.true_最小魔法伤害,
            防御 = 目标.true_防御,
        };
        写入法则神殿战斗数值(目标, 缩放战斗数值(copy, 镜世界整体强度倍率));
    }

    private static float 含整体强度(float 倍率)
    {
        return 倍率 * 镜世界整体强度倍率;
    }

    public static void 清理镜像技能残留(character 镜像)
    {
        if (镜像 == null) return;

        // 先清理对象池中属于镜像的子弹，再清理各层残留的子弹与召唤物。
        子弹对象池辅助.清理释放者子弹(镜像);
        清理层级中释放者对象(层级.Instance != null ? 层级.Instance.子弹层 : null, 镜像);
        清理镜像召唤物(层级.Instance != null ? 层级.Instance.宠物层 : null, 镜像);
        清理镜像召唤物(层级.Instance != null ? 层级.Instance.敌人层 : null, 镜像);
        清理镜像召唤物(层级.Instance != null ? 层级.Instance.子弹层 : null, 镜像);

        // 停止镜像各技能的协程
        if (镜像.技能表 != null)
        {
            // Stops coroutines on the direct children of 技能表 and on the three main skill slots.
            // Skills nested deeper are not reached by this loop.
            foreach (Transform 子 in 镜像.技能表)
            {
                if (子 == null) continue;
                SkillBase 技能 = 子.GetComponent<SkillBase>();
                if (技能 != null) 技能.StopAllCoroutines();
            }
        }
        if (镜像.普攻 != null)   镜像.普攻.StopAllCoroutines();
        if (镜像.战技 != null)   镜像.战技.StopAllCoroutines();
        if (镜像.终结技 != null) 镜像.终结技.StopAllCoroutines();
    }

    private static void 清理层级中释放者对象(Transform 层, character 镜像)
    {
        if (层 == null || 镜像 == null) return;
        // Walks backwards so that children which leave the layer when returned or destroyed do not
        // shift the indices still to be visited.
        for (int i = 层.childCount - 1; i >= 0; i--)
        {
            Transform 对象 = 层.GetChild(i);
            if (对象 == null) continue;
            // Skips the child with this exact name so it is never returned to a pool or destroyed
            // along with the bullets.
            if (string.Equals(对象.name, "__子弹池缓存层", StringComparison.Ordinal)) continue;

            子弹Base 子弹 = 对象.GetComponent<子弹Base>();
            if (子弹 != null && 子弹属于释放者(子弹, 镜像))
            {
                子弹.销毁自己();
                continue;
            }

            特殊子弹base 特殊子弹 = 对象.GetComponent<特殊子弹base>();
            if (特殊子弹 != null && 特殊子弹.释放人 == 镜像)
            {
                归还或销毁(对象.gameObject);
                continue;
            }

            Monster 怪物 = 对象.GetComponent<Monster>();
            if (怪物 != null && 是镜像召唤物(怪物, 镜像))
            {
                // 先清归属再归还，否则后续攻击仍会通过宠物主人/主人回退结算镜像主人。
                怪物.宠物主人 = null;
                怪物.主人 = null;
                归还或销毁(对象.gameObject);
            }
        }
    }

    /// <summary>
    /// A bullet belongs to the copy if its caster, its parent skill's caster or its owning skill's
    /// caster is the copy.
    /// </summary>
    private static bool 子弹属于释放者(子弹Base 子弹, character 镜像)
    {
        if (子弹 == null || 镜像 == null) return false;
        if (子弹.释放人 == 镜像) return true;
        if (子弹.父技能 != null && 子弹.父技能.释放者 == 镜像) return true;
        if (子弹.归属技能引用 != null && 子弹.归属技能引用.释放者 == 镜像) return true;
        return false;
    }

    private static void 清理镜像召唤物(Transform 层, character 镜像)
    {
        if (层 == null || 镜像 == null) return;
        for (int i = 层.childCount - 1; i >= 0; i--)
        {
            Transform 子 = 层.GetChild(i);
            if (子 == null) continue;
            character 单位 = 子.GetComponent<character>();
            if (单位 == null || 单位 == 镜像) continue;

            Monster 怪物 = 单位.GetComponent<Monster>();
            bool 属于镜像 = 是镜像召唤物(单位, 镜像);
            if (!属于镜像) continue;

            // Owner links are cleared before the unit is handed back, for the same reason given in
            // 清理层级中释放者对象.
            单位.宠物主人 = null;
            if (怪物 != null) 怪物.主人 = null;
            归还或销毁(子.gameObject);
        }
    }

    /// <summary>
    /// A unit is a summon of the copy if its pet owner is the copy, its summoning skill was cast by
    /// the copy, or it is a Monster whose 主人 is the copy. The copy itself never counts.
    /// </summary>
    private static bool 是镜像召唤物(character 单位, character 镜像)
    {
        if (单位 == null || 镜像 == null || 单位 == 镜像) return false;
        if (单位.宠物主人 == 镜像) return true;
        if (单位.召唤技能引用 != null && 单位.召唤技能引用.释放者 == 镜像) return true;

        Monster 怪物 = 单位 as Monster ?? 单位.GetComponent<Monster>();
        return 怪物 != null && 怪物.主人 == 镜像;
    }

    /// <summary>
    /// Pool-marked bullets go back to the bullet pool. Pool-marked monsters go back to the spawner
    /// only when GamePlay and its 刷怪 exist. Everything else, including a marked monster with no
    /// spawner, is destroyed.
    /// </summary>
    private static void 归还或销毁(GameObject 对象)
    {
        if (对象 == null) return;

        if (对象.GetComponent<子弹池标记>() != null)
        {
            子弹对象池辅助.归还子弹(对象);
            return;
        }

        if (对象.GetComponent<怪物池标记>() != null && GamePlay.Instance != null && GamePlay.Instance.刷怪 != null)
        {
            GamePlay.Instance.刷怪.归还怪物(对象);
            return;
        }

        UnityEngine.Object.Destroy(对象);
    }

    private static int zd_当前层数(战斗画面 zb)
    {
        return zb != null ? zb.当前层数 : 1;
    }

    private static int zd_当前场景难度(战斗画面 zb)
    {
        return zb != null ? zb.当前场景难度 : 1;
    }

    /// <summary>
    /// 复制本体的品质、转生、天赋与技能等级；复制装备为 false 时清空镜像装备。
    /// </summary>
    private static void 复制本体养成(character 本体, character 镜像, bool 复制装备)
    {
        if (本体 == null || 镜像 == null) return;

        镜像.品质 = 本体.品质;
        镜像.转生次数 = 本体.转生次数;
        镜像.技能等级上限 = 本体.技能等级上限;
        // Copies the talent list into a new list, so changing the copy's talents leaves the
        // original's list unchanged.
        if (本体.天赋 != null) 镜像.天赋 = new List<int>(本体.天赋);

        复制技能养成(本体, 镜像);
        if (复制装备)
        {
            复制装备养成(本体, 镜像);
            return;
        }
        // Normal copies go through this path: skills are still synced, but every equipment slot is
        // emptied.
        清空镜像装备(镜像);
    }

    private static void 复制技能养成(character 本体, character 镜像)
    {
        镜像.普攻 = 确保技能独立(本体.普攻, 镜像.普攻, 镜像, 镜像.技能表);
        镜像.战技 = 确保技能独立(本体.战技, 镜像.战技, 镜像, 镜像.技能表);
        镜像.终结技 = 确保技能独立(本体.终结技, 镜像.终结技, 镜像, 镜像.技能表);
        镜像.被动技能 = 确保被动独立(本体.被动技能, 镜像.被动技能, 镜像, 镜像.技能表);
        if (本体.技能表 == null || 镜像.技能表 == null) return;

        // 按技能种类与技能名对应，同步技能表内每个主动技能的等级
        SkillBase[] 本体技能列表 = 本体.技能表.GetComponentsInChildren<SkillBase>(true);
        SkillBase[] 镜像技能列表 = 镜像.技能表.GetComponentsInChildren<SkillBase>(true);
        // Each source skill is matched to the first skill in the copy's tree with the same kind
        // and name that is a different object. Skills with no match are left as they are.
        foreach (SkillBase 源技能 in 本体技能列表)
        {
            if (源技能 == null) continue;
            foreach (SkillBase 目标技能 in 镜像技能列表)
            {
                if (目标技能 == null || 目标技能 == 源技能) continue;
                if (目标技能.技能种类 != 源技能.技能种类 || 目标技能.技能名 != 源技能.技能名) continue;
                复制技能等级(源技能, 目标技能);
                break;
            }
        }

        // 按技能名字对应，同步被动技能等级
        被动技能[] 本体被动列表 = 本体.技能表.GetComponentsInChildren<被动技能>(true);
        被动技能[] 镜像被动列表 = 镜像.技能表.GetComponentsInChildren<被动技能>(true);
        foreach (被动技能 源被动 in 本体被动列表)
        {
            if (源被动 == null) continue;
            foreach (被动技能 目标被动 in 镜像被动列表)
            {
                if (目标被动 == null || 目标被动 == 源被动) continue;
                if (目标被动.技能名字 != 源被动.技能名字) continue;
                目标被动.等级 = 源被动.等级;
                break;
            }
        }
    }

    /// <summary>
    /// Returns a skill owned by the copy. An existing skill distinct from the original is synced
    /// and rebound. Otherwise a matching skill is searched for in the copy's 技能表, and as a last
    /// resort the original's skill is instantiated under 技能表. It returns null when the original has
    /// no skill in that slot.
    /// </summary>
    private static SkillBase 确保技能独立(SkillBase 本体技能, SkillBase 镜像技能, character 镜像, Transform 技能表)
    {
        if (本体技能 == null) return null;

        if (镜像技能 != null && 镜像技能 != 本体技能)
        {
            复制技能等级(本体技能, 镜像技能);
            镜像技能.释放者 = 镜像;
            return 镜像技能;
        }

        // When there is no skill table, the copy's current reference is returned even if it is the
        // original's own skill.
        if (技能表 == null) return 镜像技能;

        foreach (SkillBase 候选 in 技能表.GetComponentsInChildren<SkillBase>(true))
        {
            if (候选 == null || 候选 == 本体技能) continue;
            if (候选.技能种类 != 本体技能.技能种类 || 候选.技能名 != 本体技能.技能名) continue;
            复制技能等级(本体技能, 候选);
            候选.释放者 = 镜像;
            return 候选;
        }

        // 技能表中没有对应技能时，复制一份本体技能
        GameObject 副本 = UnityEngine.Object.Instantiate(本体技能.gameObject, 技能表);
        SkillBase 新技能 = 副本 != null ? 副本.GetComponent<SkillBase>() : null;
        if (新技能 != null)
        {
            复制技能等级(本体技能, 新技能);
            新技能.释放者 = 镜像;
        }
        return 新技能;
    }

    /// <summary>
    /// Follows the same order as 确保技能独立 but matches passives by name alone and syncs only the
    /// level. No caster is assigned here.
    /// </summary>
    private static 被动技能 确保被动独立(被动技能 本体被动, 被动技能 镜像被动, character 镜像, Transform 技能表)
    {
        if (本体被动 == null) return null;

        if (镜像被动 != null && 镜像被动 != 本体被动)
        {
            镜像被动.等级 = 本体被动.等级;
            return 镜像被动;
        }

        if (技能表 == null) return 镜像被动;

        foreach (被动技能 候选 in 技能表.GetComponentsInChildren<被动技能>(true))
        {
            if (候选 == null || 候选 == 本体被动) continue;
            if (候选.技能名字 != 本体被动.技能名字) continue;
            候选.等级 = 本体被动.等级;
            return 候选;
        }

        GameObject 副本 = UnityEngine.Object.Instantiate(本体被动.gameObject, 技能表);
        被动技能 新被动 = 副本 != null ? 副本.GetComponent<被动技能>() : null;
        if (新被动 != null) 新被动.等级 = 本体被动.等级;
        return 新被动;
    }

    private static void 复制技能等级(SkillBase 源, SkillBase 目标)
    {
        if (源 == null || 目标 == null) return;
        目标.等级 = 源.等级;
        目标.CDtime = 源.CDtime;
        // CDkey takes the source's CDtime, not the source's CDkey.
        目标.CDkey = 源.CDtime;
    }

    private static void 复制装备养成(character 本体, character 镜像)
    {
        // Does nothing without a slot layer, so the copy keeps whatever equipment references it
        // already had.
        if (镜像.装备层 == null) return;

        var 本体装备层 = 本体.装备层;
        bool 有本体装备层 = 本体装备层 != null;
        镜像.头盔 = 确保装备独立(本体.头盔, 镜像.头盔, 有本体装备层 ? 本体装备层.头盔 : null, 镜像.装备层.头盔, 镜像);
        镜像.手套 = 确保装备独立(本体.手套, 镜像.手套, 有本体装备层 ? 本体装备层.手套 : null, 镜像.装备层.手套, 镜像);
        镜像.衣服 = 确保装备独立(本体.衣服, 镜像.衣服, 有本体装备层 ? 本体装备层.衣服 : null, 镜像.装备层.衣服, 镜像);
        镜像.裤子 = 确保装备独立(本体.裤子, 镜像.裤子, 有本体装备层 ? 本体装备层.裤子 : null, 镜像.装备层.裤子, 镜像);
        镜像.鞋子 = 确保装备独立(本体.鞋子, 镜像.鞋子, 有本体装备层 ? 本体装备层.鞋子 : null, 镜像.装备层.鞋子, 镜像);
        镜像.武器 = 确保装备独立(本体.武器, 镜像.武器, 有本体装备层 ? 本体装备层.武器 : null, 镜像.装备层.武器, 镜像);
        镜像.副手 = 确保装备独立(本体.副手, 镜像.副手, 有本体装备层 ? 本体装备层.副手 : null, 镜像.装备层.副手, 镜像);
        镜像.饰品 = 确保装备独立(本体.饰品, 镜像.饰品, 有本体装备层 ? 本体装备层.饰品 : null, 镜像.装备层.饰品, 镜像);
    }

    private static void 清空镜像装备(character 镜像)
    {
        镜像.头盔 = null;
        镜像.手套 = null;
        镜像.衣服 = null;
        镜像.裤子 = null;
        镜像.鞋子 = null;
        镜像.武器 = null;
        镜像.副手 = null;
        镜像.饰品 = null;
        if (镜像.装备层 == null) return;

        清空装备槽(镜像.装备层.头盔);
        清空装备槽(镜像.装备层.手套);
        清空装备槽(镜像.装备层.衣服);
        清空装备槽(镜像.装备层.裤子);
        清空装备槽(镜像.装备层.鞋子);
        清空装备槽(镜像.装备层.武器);
        清空装备槽(镜像.装备层.副手);
        清空装备槽(镜像.装备层.饰品);
    }

    private static void 清空装备槽(Transform 槽位)
    {
        if (槽位 == null) return;
        for (int i = 槽位.childCount - 1; i >= 0; i--)
        {
            Transform 子 = 槽位.GetChild(i);
            if (子 == null) continue;
            // Detaching first removes the child from the slot at once, because Destroy only takes
            // effect at the end of the frame. Later code in the same frame that reads childCount
            // or the slot's items no longer sees it.
            子.SetParent(null, false);
            UnityEngine.Object.Destroy(子.gameObject);
        }
    }

    /// <summary>
    /// Makes sure the copy wears its own item in this slot, or returns null when the original has
    /// nothing there. It first uses an item already in the copy's slot, then the copy's own
    /// reference, and otherwise clones the original's item into the slot.
    /// </summary>
    private static EquipBase 确保装备独立(EquipBase 本体装, EquipBase 镜像装, Transform 本体槽, Transform 镜像槽, character 镜像)
    {
        if (本体装 == null) return null;

        if (镜像槽 != null && 镜像槽.childCount > 0)
        {
            EquipBase 槽内装备 = 镜像槽.GetChild(0).GetComponent<EquipBase>();
            // If the copy's slot holds the original's actual item, the item is moved back under
            // the original's slot and a fresh copy is looked for instead.
            if (槽内装备 == 本体装)
            {
                // 镜像槽里挂着的是本体的装备：送回本体槽位
                if (本体槽 != null) 本体装.transform.SetParent(本体槽, false);
                槽内装备 = null;
            }
            if (槽内装备 != null && 槽内装备 != 本体装)
            {
                槽内装备.穿戴者 = 镜像;
                槽内装备.同步词条列表();
                return 槽内装备;
            }
        }

        if (镜像装 != null && 镜像装 != 本体装)
        {
            if (镜像槽 != null && 镜像装.transform.parent != 镜像槽)
            {
                镜像装.transform.SetParent(镜像槽, false);
            }
            镜像装.穿戴者 = 镜像;
            镜像装.同步词条列表();
            return 镜像装;
        }

        if (镜像槽 == null) return null;

        // 复制一份本体装备挂到镜像槽位
        GameObject 副本 = UnityEngine.Object.Instantiate(本体装.gameObject, 镜像槽);
        // Resets the cloned item's local transform so it sits exactly on the slot.
        副本.transform.localPosition = Vector3.zero;
        副本.transform.localRotation = Quaternion.identity;
        副本.transform.localScale = Vector3.one;
        EquipBase 新装备 = 副本.GetComponent<EquipBase>();
        if (新装备 != null)
        {
            新装备.穿戴者 = 镜像;
            新装备.同步词条列表();
        }
        return 新装备;
    }

    /// <summary>
    /// 把复制体的 技能表 下各技能、普攻/战技/终结技的释放者都指向复制体自身，并刷新技能。
    /// </summary>
    private static void 重绑技能释放者(character 镜像)
    {
        if (镜像.技能表 != null)
        {
            foreach (Transform 子 in 镜像.技能表)
            {
                if (子 == null) continue;
                SkillBase 技能 = 子.GetComponent<SkillBase>();
                if (技能 != null) 技能.释放者 = 镜像;
            }
        }
        if (镜像.普攻 != null)   镜像.普攻.释放者   = 镜像;
        if (镜像.战技 != null)   镜像.战技.释放者   = 镜像;
        if (镜像.终结技 != null) 镜像.终结技.释放者 = 镜像;

        镜像.刷新技能();
    }

    /// <summary>
    /// A negative index, which NameToLayer returns for an unknown layer name, leaves every layer
    /// unchanged.
    /// </summary>
    private static void 设置层级递归(Transform 根节点, int 层级索引)
    {
        if (根节点 == null || 层级索引 < 0) return;
        根节点.gameObject.layer = 层级索引;
        for (int i = 0; i < 根节点.childCount; i++)
        {
            设置层级递归(根节点.GetChild(i), 层级索引);
        }
    }
}
