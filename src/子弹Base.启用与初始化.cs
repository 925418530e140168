/*
 * Prepares a pooled flying bullet each time it is enabled and again when a skill hands it a
 * caster. OnEnable restores prefab values, clears hit records, counters and ownership left from
 * the previous use, and inherits attribution from the nearest ancestor bullet or skill. It then
 * starts the parabola coroutine one frame later. 初始化 sets the skill and caster, walks pet and
 * summon links up to the player who gets the damage credit, and applies the flame-sword look.
 * 初始化通用投射物天赋 runs at most once per enable and adds talent-driven size, collider, penetration and
 * bounce changes. Flame-sword tints are cached per renderer so that 重置火焰剑外观 can undo them when the
 * bullet is reused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 统一的飞行子弹基类。
/// </summary>
public partial class 子弹Base : MonoBehaviour
{
    /// <summary>
    /// Tints the bullet's own sprites toward a flame colour and adds a trail. It does nothing when
    /// the look is already applied or no flame-sword multiplier can be read. The multiplier sets
    /// the strength, and the strength drives both the colour and the trail size.
    /// </summary>
    private void 尝试应用火焰剑外观()
    {
        if (已应用火焰剑外观 || !尝试获取火焰剑词条倍率(out float 词条倍率))
        {
            return;
        }

        // InverseLerp clamps the multiplier to the range 0.6 to 2. For example, 1.3 gives (1.3 -
        // 0.6) / 1.4 = 0.5. Any value at or below 0.6 gives 0, and any value at or above 2 gives
        // 1.
        float 强度 = Mathf.InverseLerp(0.6f, 2f, 词条倍率);
        Color 火焰主色 = Color.Lerp(new Color(1f, 0.6f, 0.34f, 1f), new Color(1f, 0.32f, 0.12f, 1f), 强度);
        bool 已修改本体渲染 = false;

        SpriteRenderer[] 本体渲染器列表 = 获取当前子弹直属渲染器<SpriteRenderer>();
        for (int i = 0; i < 本体渲染器列表.Length; i++)
        {
            SpriteRenderer 渲染器 = 本体渲染器列表[i];
            if (渲染器 == null)
            {
                continue;
            }

            // Only the first colour seen is stored. A second pass before a reset therefore cannot
            // overwrite the true original with a colour that is already tinted.
            if (!火焰剑原始颜色缓存.ContainsKey(渲染器))
            {
                火焰剑原始颜色缓存.Add(渲染器, 渲染器.color);
            }

            Color 原色 = 渲染器.color;
            // Each sprite moves 78% of the way toward the flame colour, and its own alpha is kept
            // so fades still work. For example, a white sprite at strength 0 gets green 1 + (0.6 -
            // 1) * 0.78 = 0.688.
            Color 染色 = Color.Lerp(原色, 火焰主色, 0.78f);
            染色.a = 原色.a;
            渲染器.color = 染色;
            已修改本体渲染 = true;
        }

        bool 已应用拖尾 = 尝试应用火焰剑拖尾(强度, 火焰主色);
        // The trail helper returns true on every path, so this flag becomes true whenever the
        // multiplier lookup succeeded.
        已应用火焰剑外观 = 已修改本体渲染 || 已应用拖尾;
    }

    /// <summary>
    /// Creates the trail child object lazily and keeps it across pool reuses. A reset only disables
    /// the trail, so a later call reconfigures the same component instead of adding another one.
    /// </summary>
    private bool 尝试应用火焰剑拖尾(float 强度, Color 火焰色)
    {
        if (已应用火焰剑拖尾 && 火焰剑拖尾组件 != null)
        {
            return true;
        }

        if (火焰剑拖尾组件 == null)
        {
            GameObject trailObj = new GameObject("火焰剑拖尾");
            trailObj.transform.SetParent(transform, false);
            trailObj.transform.localPosition = Vector3.zero;
            火焰剑拖尾组件 = trailObj.AddComponent<TrailRenderer>();
            火焰剑拖尾组件.minVertexDistance = 0.02f;
            火焰剑拖尾组件.numCornerVertices = 4;
            火焰剑拖尾组件.numCapVertices = 4;
            火焰剑拖尾组件.autodestruct = false;
            火焰剑拖尾组件.alignment = LineAlignment.View;
        }

        // At strength 0.5, the base width is 0.0425, the lifetime is 0.32 s, and the end width is
        // 0.0034. The trail tapers to 8% of its starting width.
        float 基础宽度 = Mathf.Lerp(0.03f, 0.055f, 强度);
        火焰剑拖尾组件.time = Mathf.Lerp(0.22f, 0.42f, 强度);
        火焰剑拖尾组件.startWidth = 基础宽度;
        火焰剑拖尾组件.endWidth = 基础宽度 * 0.08f;

        SpriteRenderer[] 本体渲染器列表 = 获取当前子弹直属渲染器<SpriteRenderer>();
        if (本体渲染器列表.Length > 0 && 本体渲染器列表[0] != null)
        {
            火焰剑拖尾组件.sortingLayerID = 本体渲染器列表[0].sortingLayerID;
            // Draws the trail one order below the first body sprite so it appears behind the
            // bullet. The order is clamped at 0.
            火焰剑拖尾组件.sortingOrder = Mathf.Max(0, 本体渲染器列表[0].sortingOrder - 1);
        }
        else
        {
            // With no body sprite, the sorting layer is left as it is and only the order falls
            // back to 5.
            火焰剑拖尾组件.sortingOrder = 5;
        }

        Color 起始色 = Color.Lerp(new Color(1f, 0.95f, 0.75f, 1f), new Color(1f, 0.85f, 0.55f, 1f), 强度);
        Color 中段色 = Color.Lerp(火焰色, new Color(1f, 0.42f, 0.14f, 1f), 0.35f);
        Color 末段色 = Color.Lerp(new Color(0.72f, 0.16f, 0.06f, 1f), new Color(0.52f, 0.08f, 0.03f, 1f), 强度);
        Gradient 渐变 = new Gradient();
        // The colours run from a pale hot head through the flame colour and a deeper orange to a
        // dark red tail. Alpha fades from 0.95 to 0 along the length.
        渐变.SetKeys(
            new GradientColorKey[]
            {
                new GradientColorKey(起始色, 0f),
                new GradientColorKey(火焰色, 0.28f),
                new GradientColorKey(中段色, 0.62f),
                new GradientColorKey(末段色, 1f)
            },
            new GradientAlphaKey[]
            {
                new GradientAlphaKey(0.95f, 0f),
                new GradientAlphaKey(0.8f, 0.22f),
                new GradientAlphaKey(0.24f, 0.7f),
                new GradientAlphaKey(0f, 1f)
            });
        火焰剑拖尾组件.colorGradient = 渐变;

        Material 拖尾材质 = 获取默认拖尾材质();
        if (拖尾材质 != null)
        {
            火焰剑拖尾组件.sharedMaterial = 拖尾材质;
        }

        火焰剑拖尾组件.enabled = true;
        火焰剑拖尾组件.emitting = true;
        // Clearing drops any points recorded earlier, so a reused bullet does not draw a streak
        // from its previous position.
        火焰剑拖尾组件.Clear();
        已应用火焰剑拖尾 = true;
        return true;
    }

    /// <summary>
    /// Puts back every cached sprite colour and empties the cache. Renderers that Unity reports as
    /// null are skipped. The trail is disabled rather than destroyed, and both flags are cleared so
    /// the next flame-sword call runs fully again.
    /// </summary>
    private void 重置火焰剑外观()
    {
        foreach (KeyValuePair<SpriteRenderer, Color> 条目 in 火焰剑原始颜色缓存)
        {
            if (条目.Key != null)
            {
                条目.Key.color = 条目.Value;
            }
        }
        火焰剑原始颜色缓存.Clear();

        if (火焰剑拖尾组件 != null)
        {
            火焰剑拖尾组件.emitting = false;
            火焰剑拖尾组件.Clear();
            火焰剑拖尾组件.enabled = false;
        }

        已应用火焰剑拖尾 = false;
        已应用火焰剑外观 = false;
    }

    /// <summary>
    /// Waits one frame so that position and 形态 set by the spawner after OnEnable take effect. It
    /// then checks again that the bullet is still active, not destroyed and still parabolic before
    /// running the arc.
    /// </summary>
    private IEnumerator 延迟启动抛物线()
    {
        // The running flag keeps a second arc from starting on the same bullet. The 手里剑 talent
        // branch also reads this flag before switching the bullet to tracking.
        if (_抛物线协程运行中)
        {
            yield break;
        }

        yield return null;
        if (!isActiveAndEnabled || 已销毁 || 形态 != 子弹形态.抛物线)
        {
            yield break;
        }

        _抛物线协程运行中 = true;
        // The flag stays set while 进行抛物线 is in progress and is cleared only after it finishes.
        yield return 进行抛物线();
        _抛物线协程运行中 = false;
    }

    /// <summary>
    /// Applies a life or mana loss from a negative affix to the bearer itself. Null bearers and
    /// non-positive amounts are ignored.
    /// </summary>
    private void 应用负面词条生命魔法损失(character 承受者, int 数值, bool 损失生命)
    {
        if (承受者 == null || 数值 <= 0)
        {
            return;
        }

        if (损失生命)
        {
            // The bearer is passed as both attacker and defender, so its own defence reduces the
            // loss.
            long 实际损失 = character.计算防御后伤害(承受者, 数值, 承受者);
            if (实际损失 > 0)
            {
                // Short-circuit order matters here. When the phoenix-feather check intercepts the
                // fatal hit, 安全扣减生命 is never called and the bearer does not die. The damage is
                // still recorded and shown.
                bool 已死亡 = !尝试拦截凤凰羽毛致命伤(承受者, 实际损失) && 安全扣减生命(承受者, 实际损失);
                伤害统计工具.记录伤害(承受者, 承受者, 实际损失, "未知技能", false);
                if (已死亡)
                {
                    承受者.开始死亡();
                }

                if (GamePlay.Instance != null)
                {
                    GamePlay.Instance.发射飞字(承受者.transform.position, 伤害数字.伤害类型.普通, 实际损失.ToString());
                }
            }
            return;
        }

        // The subtraction is done in long and clamped at zero. For example, 30 mana with a loss of
        // 50 leaves 0, while the popup still reads -50.
        long 损失后蓝量 = 承受者.true_mp - (long)数值;
        承受者.true_mp = 损失后蓝量 <= 0L ? 0L : 损失后蓝量;
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(承受者.transform.position, 伤害数字.伤害类型.回蓝, $"-{数值}");
        }
    }

    /// <summary>
    /// Runs on every activation, including pool reuse. Mutable parameters are restored first so
    /// that every later step reads prefab values. An exception inside the try ends the remaining
    /// steps without any report.
    /// </summary>
    protected virtual void OnEnable()
    {
        if (cachedTransform == null)
        {
            cachedTransform = transform;
        }
        重置可变参数到原始值();

        // 确保子弹始终位于世界层级下的子弹层
        if (transform.parent == null && 层级.Instance != null && 层级.Instance.子弹层 != null)
        {
            // Passing true keeps the world position while the bullet is moved under the bullet
            // layer.
            transform.SetParent(层级.Instance.子弹层, true);
        }

        // Started before the try block, so this coroutine runs even if a later step throws.
        StartCoroutine(延迟计算());
        try
        {
            if (rb2d == null)
            {
                rb2d = GetComponent<Rigidbody2D>();
            }

            // 重置碰撞体参数
            Collider2D col = _缓存自身碰撞体 = GetComponent<Collider2D>();
            if (col != null)
            {
                col.enabled = true;
                // Clears any collider layer exclusions left over from the previous use.
                col.excludeLayers = 0;
                // Non-physics bullets and parabolic bullets are forced to be triggers. Physics
                // bullets on other paths keep the prefab setting.
                if (!物理刚体 || 形态 == 子弹形态.抛物线)
                {
                    col.isTrigger = true;
                }
            }

            if (rb2d != null)
            {
                rb2d.simulated = true;
                rb2d.excludeLayers = 0;
                // Bullets carrying 魔丸初始化 start each use with rotation frozen and all motion
                // stopped.
                if (GetComponent<魔丸初始化>() != null)
                {
                    rb2d.constraints = RigidbodyConstraints2D.FreezeRotation;
                    rb2d.linearVelocity = Vector2.zero;
                    rb2d.angularVelocity = 0f;
                }
            }

            // Goes back to the prefab's buff skill. The runtime copy has its caster, target, buff
            // and chance wiped so the previous shooter's data cannot carry over.
            缓存BuffSkill = 预制体主BuffSkill;
            if (运行时主BuffSkill != null)
            {
                运行时主BuffSkill.目标角色 = null;
                运行时主BuffSkill.释放角色 = null;
                运行时主BuffSkill.buff = null;
                运行时主BuffSkill.触发概率 = 0f;
                运行时主BuffSkill.来源技能引用 = null;
                运行时主BuffSkill.来源技能名 = null;
            }

            缓存击中效果 = GetComponent<击中效果>();

            缓存属性增伤 = GetComponent<属性增伤>();

            // Every per-use counter, hit set and ownership field below must be cleared here. A
            // pooled bullet otherwise keeps its previous hits, bounces and damage owner.
            已销毁 = false; // 确保回收池复用时状态被清空
            _命中后物理堆叠中 = false;

            天赋弹射剩余 = 0;
            剑圣穿梭剩余 = 0;
            剑圣穿梭初始次数 = 0;
            剑圣穿梭衰减 = 1f;
            剑圣穿梭伤害加成 = 0f;
            剑圣飞剑可穿梭 = false;
            天赋弹射命中.Clear();
            最后实际伤害 = 0L;
            通用投射物天赋已初始化 = false;

            已命中目标.Clear();
            雷电领域命中次数.Clear();
            雷霆铠甲下次允许重复命中时间 = 0f;
            火焰雨下次允许重复命中时间 = 0f;
            火焰雨已接管物理触发器 = false;
            火焰雨缓存检测半径 = 0f;
            归属玩家 = null;
            归属技能名 = null;
            归属技能引用 = null;
            _缓存目标对象 = null;
            _缓存目标角色 = null;
            _缓存目标碰撞体 = null;

            // A random start angle per use keeps spiral-tracking bullets fired together from
            // following the same path.
            螺旋追踪角度 = UnityEngine.Random.Range(0f, 360f);

            归属玩家角色ID = 0;
            归属玩家名称 = null;
            归属玩家职业 = character.职业.刺客;

            重置附魔箭拖尾();
            // Visual effects from the previous use are removed before the arrow trail and other
            // looks are applied again below. The flame-sword look itself is applied again only in
            // 初始化.
            重置火焰剑外观();

            if (rb2d == null)
            {
                rb2d = GetComponent<Rigidbody2D>();
            }

            if (rb2d != null)
            {
                rb2d.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
            }

            // 检查子弹是否有SpriteRenderer并确保其可见
            if (transform.childCount > 0)
            {
                Transform firstChild = transform.GetChild(0);
                SpriteRenderer firstChildRenderer = firstChild.GetComponent<SpriteRenderer>();
                if (firstChildRenderer != null)
                {
                    // The first child's sprite gets an order of 6, or the limited battle-effect
                    // order for 4 when the bullet has 粒子子弹视觉.
                    int sortingOrder = GetComponent<粒子子弹视觉>() != null ? 层级.限制战斗特效层级(4) : 6;
                    firstChildRenderer.sortingOrder = sortingOrder;
                }
            }

            if (创建音效 != null)
            {
                声音.播放世界音效(创建音效, transform.position);
            }

            if (父技能 != null)
            {
                // A 父技能 that is already set supplies 释放人 before attribution is looked up in the
                // parent chain.
                释放人 = 父技能.释放者;
            }

            尝试从父链继承统计归属();
            应用球状闪电无实体碰撞保护();
            尝试应用附魔箭拖尾();
            应用幻化特效();
            同步外观屏蔽状态();
            确保手里剑投射物可见();

            // Captured after 重置可变参数到原始值, so later lifetime bonuses do not change the stored
            // original.
            originalLifetime = 生命周期;

            if (形态 == 子弹形态.曲线投射)
            {
                InitializeCurve();
            }

            if (形态 == 子弹形态.抛物线)
            {
                if (rb2d != null)
                {
                    // Parabolic bullets are made kinematic with zero velocity and no gravity.
                    // Their motion then comes only from the arc coroutine.
                    rb2d.bodyType = RigidbodyType2D.Kinematic;
                    rb2d.linearVelocity = Vector2.zero;
                    rb2d.angularVelocity = 0f;
                    rb2d.gravityScale = 0f;
                }

                StartCoroutine(延迟启动抛物线());
            }
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Adds only positive bonuses. For example, a 2 s lifetime with 0.5 becomes 3 s, and a damage
    /// multiplier of 100 with 0.25 becomes 125. Damage is truncated to long. Exceptions are
    /// swallowed.
    /// </summary>
    public void 应用技能天赋加成(天赋管理器.技能天赋加成 加成)
    {
        try
        {
            if (加成.存在时间加成比例 > 0f)
            {
                生命周期 *= (1f + 加成.存在时间加成比例);
            }
            if (加成.穿透增加 > 0)
            {
                穿透 += 加成.穿透增加;
            }
            if (加成.伤害加成比例 > 0f)
            {
                伤害倍率 = (long)(伤害倍率 * (1f + 加成.伤害加成比例));
            }

        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// 需要时手动调用以初始化子弹。
    /// </summary>
    public void 初始化(SkillBase skill, character caster)
    {
        try
        {
            父技能 = skill;
            释放人 = caster;
            // The visual helpers run before ownership is resolved, so they see the new skill and
            // caster but the old ownership fields.
            尝试应用附魔箭拖尾();
            应用幻化特效();
            确保手里剑投射物可见();
            if (skill != null)
            {
                // Statistics are attributed to the root skill when the skill points to one.
                // Otherwise the skill itself is used.
                if (skill.归属技能引用 != null)
                {
                    归属技能引用 = skill.归属技能引用;
                    归属技能名 = skill.归属技能引用.技能名;
                }
                else
                {
                    归属技能引用 = skill;
                    归属技能名 = skill.技能名;
                }
            }

            if (caster != null)
            {
                // Player-team casters are traced to a player owner. A pet uses its 宠物主人, or else
                // its Monster.主人. Other summons use the caster of their summoning skill. Each step
                // is taken only when that owner is on the player team, and if none qualifies the
                // caster itself is credited.
                if (caster.角色队伍 == character.队伍.玩家)
                {
                    // ========== 重要：召唤物/宠物应该归属于召唤技能的主人（玩家本体），而不是召唤物本身 ==========
                    // 这样才能正确统计DPS到玩家身上
                    character 玩家主人 = caster;
                    if (caster.类型 == character.角色类型.宠物)
                    {
                        // 宠物类型：优先使用预先设置的宠物主人
                        if (caster.宠物主人 != null && caster.宠物主人.角色队伍 == character.队伍.玩家)
                        {
                            玩家主人 = caster.宠物主人;
                        }
                        else
                        {
                            // 降级方案：通过Monster.主人获取
                            Monster 召唤物 = caster.GetComponent<Monster>();
                            if (召唤物 != null && 召唤物.主人 != null && 召唤物.主人.角色队伍 == character.队伍.玩家)
                            {
                                玩家主人 = 召唤物.主人;
                            }
                        }
                    }
                    else if (caster.召唤技能引用 != null && caster.召唤技能引用.释放者 != null)
                    {
                        // 召唤技能释放的召唤物（鹿/秃鹫/青石傀儡等）也认定为玩家
                        if (caster.召唤技能引用.释放者.角色队伍 == character.队伍.玩家)
                        {
                            玩家主人 = caster.召唤技能引用.释放者;
                        }
                    }

                    归属玩家 = 玩家主人;
                    归属玩家名称 = 玩家主人.Cname;
                    归属玩家职业 = 玩家主人.角色职业;
                }
                else if (caster.种族 == character.角色种族.外神)
                {
                    // 外神召唤物的主人是玩家
                    Monster 召唤物 = caster.GetComponent<Monster>();
                    if (召唤物 != null && 召唤物.主人 != null)
                    {
                        归属玩家 = 召唤物.主人;
                        归属玩家名称 = 召唤物.主人.Cname;
                        归属玩家职业 = 召唤物.主人.角色职业;
                    }
                }
            }

            尝试应用火焰剑外观();

            // Penetration is restored from 原始穿透 on every call, so any penetration added before
            // this call is discarded.
            穿透 = 原始穿透;

            if (形态 == 子弹形态.曲线投射)
            {
                InitializeCurve();
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[子弹Base] 初始化失败: {e.Message}");
        }
    }

    /// <summary>
    /// Fills missing skill and owner fields from the hierarchy. It returns early when a skill
    /// reference and a caster with some ownership are both known. Only the nearest ancestor bullet
    /// is used, and its values go only into empty fields. The nearest ancestor SkillBase is
    /// searched only when no ancestor bullet exists.
    /// </summary>
    private void 尝试从父链继承统计归属()
    {
        bool 已有技能引用 = 父技能 != null || 归属技能引用 != null || !string.IsNullOrEmpty(归属技能名);
        bool 已有释放者或归属 = 释放人 != null && (归属玩家 != null || 归属玩家角色ID > 0 || !string.IsNullOrEmpty(归属玩家名称));
        if (已有技能引用 && 已有释放者或归属)
        {
            return;
        }

        Transform 祖先 = transform.parent;
        while (祖先 != null)
        {
            子弹Base 父级子弹 = 祖先.GetComponent<子弹Base>();
            if (父级子弹 != null && 父级子弹 != this)
            {
                if (释放人 == null)
                {
                    释放人 = 父级子弹.释放人;
                }
                if (父技能 == null)
                {
                    父技能 = 父级子弹.父技能;
                }
                if (归属技能引用 == null)
                {
                    归属技能引用 = 父级子弹.归属技能引用;
                }
                if (string.IsNullOrEmpty(归属技能名))
                {
                    归属技能名 = 父级子弹.归属技能名;
                }
                if (归属玩家 == null)
                {
                    归属玩家 = 父级子弹.归属玩家;
                }
                if (归属玩家角色ID <= 0)
                {
                    归属玩家角色ID = 父级子弹.归属玩家角色ID;
                }
                if (string.IsNullOrEmpty(归属玩家名称))
                {
                    归属玩家名称 = 父级子弹.归属玩家名称;
                }
                // The profession counts as unset when it equals the enum's zero value.
                if (归属玩家职业 == 0)
                {
                    归属玩家职业 = 父级子弹.归属玩家职业;
                }
                同步归属玩家签名(归属玩家);
                return;
            }
            祖先 = 祖先.parent;
        }

        祖先 = transform.parent;
        while (祖先 != null)
        {
            SkillBase 父技能组件 = 祖先.GetComponent<SkillBase>();
            if (父技能组件 != null)
            {
                if (父技能 == null)
                {
                    父技能 = 父技能组件;
                }
                if (释放人 == null)
                {
                    释放人 = 父技能组件.释放者;
                }
                if (归属技能引用 == null)
                {
                    // Prefers the skill's root reference, so child skills credit their top-level
                    // skill.
                    归属技能引用 = 父技能组件.归属技能引用 != null ? 父技能组件.归属技能引用 : 父技能组件;
                }
                if (string.IsNullOrEmpty(归属技能名))
                {
                    归属技能名 = !string.IsNullOrEmpty(父技能组件.归属技能名) ? 父技能组件.归属技能名 : 父技能组件.技能名;
                }
                if (归属玩家 == null)
                {
                    // When no owner is set, the owner is derived from 释放人 through
                    // SkillBase.查找玩家主人, which may itself have been filled just above.
                    归属玩家 = SkillBase.查找玩家主人(释放人);
                }
                同步归属玩家签名(归属玩家);
                return;
            }
            祖先 = 祖先.parent;
        }
    }

    /// <summary>
    /// 初始化通用投射物天赋加成
    /// </summary>
    private void 初始化通用投射物天赋()
    {
        // The flag is set before any change is made and is reset only by OnEnable. Scale and
        // collider growth therefore happen at most once per use, and the scale is saved first as
        // 原始缩放.
        if (通用投射物天赋已初始化 || 释放人 == null || 天赋管理器.Instance == null)
        {
            return;
        }

        通用投射物天赋已初始化 = true;
        原始缩放 = transform.localScale;

        // 穿透训练术：穿透增加（最多+3）
        int 穿透训练 = 天赋管理器.Instance.获取天赋点数(释放人, "node_33_common_pierce_train");
        if (穿透训练 > 0)
        {
            // Each talent point adds one penetration, up to +3.
            int 额外穿透 = Mathf.Min(3, 穿透训练);
            穿透 += 额外穿透;
        }

        if (天赋管理器.Instance.获取天赋点数(释放人, "node_34_common_bounce_research") > 0)
        {
            // The bounce research talent guarantees at least one bounce. Max keeps any larger
            // count already set.
            天赋弹射剩余 = Mathf.Max(天赋弹射剩余, 1);
        }

        if (父技能 != null && 父技能.技能名 == "箭矢雨")
        {
            int 穿透射击 = 天赋管理器.Instance.获取天赋点数(释放人, "node_40_arch_piercing_shot");
            if (穿透射击 > 0)
            {
                // 箭矢雨 gains 3 penetration per talent point.
                穿透 += 3 * 穿透射击;
            }
        }

        // 检查是否是爆炸箭矢
        // 爆炸箭矢强化：每点范围+10%（最多翻倍）
        if (父技能 != null && (父技能.技能名 == "爆裂箭" || 父技能.技能名 == "爆破箭"))
        {
            int 爆炸强化 = 天赋管理器.Instance.获取天赋点数(释放人, "node_39_arch_explosive_arrow");
            if (爆炸强化 > 0)
            {
                // Range grows by 10% per point and is capped at double. For example, 5 points give
                // ×1.5 and 12 points give ×2. The transform and any circle or capsule collider are
                // scaled together so the hit area matches the visual.
                float 范围加成 = Mathf.Min(1f + 0.10f * 爆炸强化, 2.0f);
                transform.localScale *= 范围加成;
                CircleCollider2D col = GetComponent<CircleCollider2D>();
                if (col != null)
                {
                    col.radius *= 范围加成;
                }
                CapsuleCollider2D cap = GetComponent<CapsuleCollider2D>();
                if (cap != null)
                {
                    cap.size *= 范围加成;
                }
            }
        }

        // 弓箭手-精灵之箭（守护精灵）
        if (父技能 != null && 父技能.技能名 == "精灵箭")
        {
            int 守护引导 = 天赋管理器.Instance.获取天赋点数(释放人, "node_42_elf_guide");
            if (守护引导 > 0)
            {
                // Integer division gives one bounce per three points, so fewer than 3 points add
                // nothing.
                天赋弹射剩余 = Mathf.Max(天赋弹射剩余, 守护引导 / 3);
            }
        }
        // With the execute talent, 手里剑 switches to tracking the nearest enemy unless its arc is
        // already running. The target can be null when no living enemy is found.
        if (父技能 != null && 父技能.技能名 == "手里剑" && 天赋管理器.Instance.获取天赋点数(释放人, "node_43_assn_execute") > 0)
        {
            if (!_抛物线协程运行中)
            {
                形态 = 子弹形态.追踪敌人;
                目标 = 查找最近敌人(释放人);
            }
        }

        if (父技能 != null)
        {
            if (父技能.技能名 == "奥数飞弹" || 父技能.技能名 == "奥术飞弹")
            {
                int 额外弹射 = TalentEffectHelper.获取奥数飞弹额外弹射(释放人);
                if (额外弹射 > 0)
                {
                    天赋弹射剩余 = Mathf.Max(天赋弹射剩余, 额外弹射);
                }
            }
        }

        // 法师 - 燃爆符（块2）
        if (父技能 != null && 父技能.技能名 == "燃爆符")
        {
            int 块2爆炸强化 = 天赋管理器.Instance.获取天赋点数(释放人, "node_41_warlock_burst");
            if (块2爆炸强化 > 0)
            {
                float 范围加成 = Mathf.Min(1f + 0.08f * 块2爆炸强化, 2.0f);
                transform.localScale *= 范围加成;
                CircleCollider2D col = GetComponent<CircleCollider2D>();
                if (col != null)
                {
                    col.radius *= 范围加成;
                }
                CapsuleCollider2D cap = GetComponent<CapsuleCollider2D>();
                if (cap != null)
                {
                    cap.size *= 范围加成;
                }
                // Damage rises 5% per point and is truncated. For example, 100 with 4 points
                // becomes 120.
                伤害倍率 = (long)(伤害倍率 * (1f + 0.05f * 块2爆炸强化));
            }
        }

        // 法师 - 寒流（块2）
        if (父技能 != null && 父技能.技能名 == "寒流")
        {
            int 块2寒冰强化 = 天赋管理器.Instance.获取天赋点数(释放人, "node_41_frs_frost_nova");
            if (块2寒冰强化 > 0)
            {
                float 范围加成 = Mathf.Min(1f + 0.08f * 块2寒冰强化, 2.0f);
                transform.localScale *= 范围加成;
                CircleCollider2D col = GetComponent<CircleCollider2D>();
                if (col != null)
                {
                    col.radius *= 范围加成;
                }
                CapsuleCollider2D cap = GetComponent<CapsuleCollider2D>();
                if (cap != null)
                {
                    cap.size *= 范围加成;
                }
            }
        }

        // 死亡骑士 - 骨矛
        if (父技能 != null && 父技能.技能名 == "骨矛" && 释放人 != null && 天赋管理器.Instance != null)
        {
            int 恶性瘟疫 = 天赋管理器.Instance.获取天赋点数(释放人, "node_41_gk_plague_land");
            if (恶性瘟疫 > 0)
            {
                // 骨矛 gains one penetration per three points.
                穿透 += 恶性瘟疫 / 3;
            }
        }

        // 死亡骑士 - 尸爆（块2）
        if (父技能 != null && 父技能.技能名 == "尸爆" && 释放人 != null && 天赋管理器.Instance != null)
        {
            int 块2亡魂回响 = 天赋管理器.Instance.获取天赋点数(释放人, "node_42_necro_soul_echo");
            if (块2亡魂回响 > 0)
            {
                float 范围加成 = Mathf.Min(1f + 0.08f * 块2亡魂回响, 2.0f);
                transform.localScale *= 范围加成;
                CircleCollider2D col = GetComponent<CircleCollider2D>();
                if (col != null)
                {
                    col.radius *= 范围加成;
                }
                CapsuleCollider2D cap = GetComponent<CapsuleCollider2D>();
                if (cap != null)
                {
                    cap.size *= 范围加成;
                }
            }
        }

        // 死亡骑士 - 腐土喷涌（块2）
        if (父技能 != null && 父技能.技能名 == "腐土喷涌" && 释放人 != null && 天赋管理器.Instance != null)
        {
            int 块2墓碑誓词 = 天赋管理器.Instance.获取天赋点数(释放人, "node_43_gk_epitaph");
            if (块2墓碑誓词 > 0)
            {
                float 范围加成 = Mathf.Min(1f + 0.08f * 块2墓碑誓词, 2.0f);
                transform.localScale *= 范围加成;
                CircleCollider2D col = GetComponent<CircleCollider2D>();
                if (col != null)
                {
                    col.radius *= 范围加成;
                }
                CapsuleCollider2D cap = GetComponent<CapsuleCollider2D>();
                if (cap != null)
                {
                    cap.size *= 范围加成;
                }
            }
        }

        // 自动炮台 - 电塔（块2）
        if (父技能 != null && 父技能.技能名 == "电塔" && 释放人 != null)
        {
            int 块2额外链弹 = TalentEffectHelper.获取电塔额外链弹(释放人);
            if (块2额外链弹 > 0)
            {
                天赋弹射剩余 = Mathf.Max(天赋弹射剩余, 块2额外链弹);
            }
        }

        // 自动炮台 - 自爆机器人（块2）
        if (父技能 != null && 父技能.技能名 == "自爆机器人" && 释放人 != null && 天赋管理器.Instance != null)
        {
            int 块2防御矩阵 = 天赋管理器.Instance.获取天赋点数(释放人, "node_43_inv_defense_matrix");
            if (块2防御矩阵 > 0)
            {
                // This range bonus grows 6% per point and is also capped at double.
                float 范围加成 = Mathf.Min(1f + 0.06f * 块2防御矩阵, 2.0f);
                transform.localScale *= 范围加成;
                CircleCollider2D col = GetComponent<CircleCollider2D>();
                if (col != null)
                {
                    col.radius *= 范围加成;
                }
                CapsuleCollider2D cap = GetComponent<CapsuleCollider2D>();
                if (cap != null)
                {
                    cap.size *= 范围加成;
                }
            }
        }

        // 通用技能块2天赋（弓/法块2）
        if (父技能 != null)
        {
            // The generic block runs for every named skill, so its scale stacks with the per-skill
            // blocks above. For example, 爆裂箭 with 3 points (×1.3) and a generic bonus of 0.2 ends
            // at 1.3 × 1.2 = 1.56.
            TalentEffectHelper.应用子弹天赋加成(this, 释放人, 父技能.技能名);
            float 范围加成 = TalentEffectHelper.获取技能范围加成(释放人, 父技能.技能名);
            // The generic range bonus is clamped to the range 0 to 1, which limits this step to at
            // most double size.
            范围加成 = Mathf.Clamp(范围加成, 0f, 1f);
            if (范围加成 > 0f)
            {
                float 缩放倍率 = 1f + 范围加成;
                transform.localScale *= 缩放倍率;
                CircleCollider2D col = GetComponent<CircleCollider2D>();
                if (col != null)
                {
                    col.radius *= 缩放倍率;
                }
                CapsuleCollider2D cap = GetComponent<CapsuleCollider2D>();
                if (cap != null)
                {
                    cap.size *= 缩放倍率;
                }
            }

            // The extra-count bonus is stored as a minimum bounce count.
            int 额外数量 = TalentEffectHelper.获取技能数量加成(释放人, 父技能.技能名);
            if (额外数量 > 0)
            {
                天赋弹射剩余 = Mathf.Max(天赋弹射剩余, 额外数量);
            }
        }

        // 剑圣飞剑穿梭：初始化穿梭参数
        剑圣飞剑可穿梭 = false;
        // 释放人 cannot be null here because of the guard at the top. Shuttling needs a player caster
        // with an enabled sword-saint set, and the bullet must be a sword-saint flying sword.
        if (释放人.类型 == character.角色类型.玩家
            && 释放人.套装层 != null
            && 释放人.套装层.剑圣 != null
            && 释放人.套装层.剑圣.是否启用穿梭()
            && 是否剑圣飞剑子弹())
        {
            剑圣穿梭初始次数 = 剑圣穿梭剩余 = 释放人.套装层.剑圣.获取穿梭次数();
            剑圣穿梭衰减 = 释放人.套装层.剑圣.获取穿梭伤害衰减();
            剑圣穿梭伤害加成 = 释放人.套装层.剑圣.获取穿梭伤害加成();
            // Shuttling is enabled only when the set grants at least one shuttle.
            剑圣飞剑可穿梭 = 剑圣穿梭初始次数 > 0;
        }
    }

    /// <summary>
    /// 手里剑追踪目标查找
    /// 作用：查找距离子弹最近的存活敌方角色
    /// </summary>
    private GameObject 查找最近敌人(character 施法者)
    {
        // Returns the closest living character on the opposing team, or null when there is no
        // caster, no level manager or no target container.
        if (施法者 == null || 层级.Instance == null)
        {
            return null;
        }

        // 根据施法者队伍决定目标容器
        Transform 目标容器 = (施法者.角色队伍 == character.队伍.玩家)
            ? 层级.Instance.敌人层
            : 层级.Instance.玩家层;

        if (目标容器 == null)
        {
            return null;
        }

        GameObject 最近目标 = null;
        float 最近距离 = float.MaxValue;
        Vector3 子弹位置 = transform.position;

        // 遍历容器内所有角色
        for (int i = 0; i < 目标容器.childCount; i++)
        {
            // Only direct children of the container are checked. Children without a character
            // component are skipped.
            character 目标 = 目标容器.GetChild(i).GetComponent<character>();
            if (目标 == null || 目标.状态 == 角色状态.死亡 || 目标.true_hp <= 0)
            {
                continue;
            }

            // 计算距离
            float 目标距离 = (目标.transform.position - 子弹位置).sqrMagnitude;
            // Squared distances are enough for comparison and avoid a square root. On a tie the
            // earlier child is kept.
            if (目标距离 < 最近距离)
            {
                最近距离 = 目标距离;
                最近目标 = 目标.gameObject;
            }
        }

        return 最近目标;
    }
}
