/*
 * Runs one character's per-frame behaviour. Each frame it clears the hit tint, periodically
 * re-checks the physics layer and keeps bodies under the player container dynamic. It then
 * throttles the rest to a per-type logic interval. Each throttled pass re-selects skills, and once
 * per accumulated second it applies MP/HP regen and the equipped affix effects. It also guards
 * against falling out of the scene, runs set bonuses such as the rabbit spawn and the summon, and
 * fires the heal talent. Healing generally goes through 应用白毛修女治疗加成 and then 应用受治疗降低修正, whose last
 * step is 外域管理.调整治疗量. The timers and cooldown timestamps these steps rely on are fields shared
 * across calls.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class character : CharacterBase
{
    public virtual void Update()
    {
        // The hit tint is timed with unscaled time, so it still clears while the time scale is
        // slowed or paused.
        if (_正在受击变色 && Time.unscaledTime >= _受击还原时间)
            结束受击变色();

        float delta = Time.deltaTime;

        // This check uses raw frame time outside the throttled logic, so it still runs for a dead
        // player whose frame ends early further down.
        阵营层级自愈计时器 += delta;
        if (阵营层级自愈计时器 >= 阵营层级自愈间隔秒)
        {
            阵营层级自愈计时器 = 0f;
            运行时自愈阵营层级();
        }

        // Only characters parented directly under the player container, and not in the 伊甸园睡觉倒地中
        // state, have their Rigidbody2D forced back to dynamic, simulated and gravity 1 every
        // frame.
        if (层级.Instance != null &&
            transform.parent == 层级.Instance.玩家层 &&
            !伊甸园睡觉倒地中)
        {
            // _rb已查找 remembers a failed lookup, so GetComponent is not repeated every frame when
            // there is no Rigidbody2D.
            if (rb == null && !_rb已查找)
            {
                rb = GetComponent<Rigidbody2D>();
                _rb已查找 = true;
            }

            if (rb != null)
            {
                // Each property is compared before it is assigned, so values that are already
                // correct are not rewritten every frame.
                if (rb.bodyType != RigidbodyType2D.Dynamic)
                    rb.bodyType = RigidbodyType2D.Dynamic;
                if (!rb.simulated)
                    rb.simulated = true;
                if (rb.gravityScale != 1f)
                    rb.gravityScale = 1f;
            }
        }
        // A dead player only runs the death fallback; regen, affixes, set bonuses and animation
        // below are all skipped for it.
        if (类型 == 角色类型.玩家 && 状态 == 角色状态.死亡)
        {
            尝试兜底完成玩家死亡归位();
            return;
        }
        更新愚者降智头顶特效();
        // These visual and state refreshes are skipped during the protection window that
        // 处于读档后性能保护期(8f) reports.
        if (类型 == 角色类型.玩家 && 允许行为 && !存档.处于读档后性能保护期(8f))
        {
            幻化特效管理器.刷新角色常驻特效(this);
            幻化效果辅助.更新战争女神状态(this, delta);
        }
        // Logic interval by type: 0.08 s for pets, 0.05 s for players and 0.12 s for every other
        // type.
        float 逻辑间隔 = 类型 == 角色类型.宠物 ? 0.08f : (类型 == 角色类型.玩家 ? 0.05f : 0.12f);
        逻辑更新计时器 += delta;
        if (逻辑更新计时器 < 逻辑间隔)
        {
            return;
        }
        // The whole accumulated time, not one frame's delta, feeds the timers below. At 60 fps a
        // player passes 0.05 after three frames (about 0.0501), and the timer restarts at zero, so
        // the overshoot is dropped.
        float 实际逻辑延迟 = 逻辑更新计时器;
        逻辑更新计时器 = 0f;
        
        技能获取计时器 += 实际逻辑延迟;
        // Skill reselection is limited to once per 0.1 s of logic time; with the 0.12 s interval
        // of other types it is allowed on every pass.
        bool 允许重评估技能 = 技能获取计时器 >= 0.1f;

        // With a pending skill, reselection only happens while that skill is still cooling down
        // (CDkey below CDtime), so a ready skill is kept.
        if (当前待施法技能)
        {
            if (当前待施法技能.CDkey < 当前待施法技能.CDtime)
            {
                if (允许重评估技能)
                {
                    获取待释放技能();
                    技能获取计时器 = 0f;
                }
            }
        }
        else
        {
            if (允许重评估技能)
            {
                获取待释放技能();
                技能获取计时器 = 0f;
            }
        }

        // 允许重评估技能 was computed before the calls above reset 技能获取计时器, so an attacking character
        // with a target can reselect twice in the same pass.
        if (允许行为 &&
            状态 != 角色状态.死亡 &&
            状态 != 角色状态.受伤 &&
            目标 != null &&
            状态 == 角色状态.攻击 &&
            允许重评估技能)
        {
            获取待释放技能();
            技能获取计时器 = 0f;
        }
        
        // The regen and affix block below runs once this exceeds one second of logic time. It then
        // restarts at zero.
        计时器 += 实际逻辑延迟;

        if (计时器 > 1f)
        {
            计时器 = 0f;
            if (太极领域 != null)
            {
                true_mp += 太极领域.魔法回复;
            }
            true_mp += true_MP回复;
            // The talent bonus is a fraction of the base MP regen. For example, true_MP回复 10 with
            // a bonus of 0.25 adds 10 × 0.25 = 2.5 more, rounded by 安全四舍五入到Long.
            float 额外蓝量恢复 = TalentEffectHelper.获取蓝量加成(this);
            if (额外蓝量恢复 > 0f)
            {
                true_mp += 安全四舍五入到Long(true_MP回复 * 额外蓝量恢复);
            }

            // HP regen order: the set multiplier, then 应用白毛修女治疗加成, then the healing reduction, and
            // the 青春苹果 multiplier last, so that multiplier acts on the already reduced value. For
            // example, 100 with a set bonus of 0.2 becomes 120 before the later steps.
            long 本次HP回复 = true_HP回复;
            if (类型 == 角色类型.玩家 && 套装层 != null && 套装层.星辰祭司 != null && 套装层.星辰祭司.套装件数 >= 1)
            {
                float 治疗加成 = 套装层.星辰祭司.获取受治疗加成();
                本次HP回复 = 安全四舍五入到Long(本次HP回复 * (1f + 治疗加成));
            }
            本次HP回复 = 应用白毛修女治疗加成(本次HP回复);
            本次HP回复 = 应用受治疗降低修正(本次HP回复);
            float 青春苹果倍率 = 诸神黄昏效果辅助.获取青春苹果回复倍率(this);
            if (青春苹果倍率 > 0f)
            {
                本次HP回复 = 安全四舍五入到Long(本次HP回复 * (1f + 青春苹果倍率));
            }

            // HP is capped here, before the blessing MP and the MP cap that follow.
            true_hp = Math.Min(true_hp + 本次HP回复, true_maxHP);
            if (角色队伍 == 队伍.玩家)
            {
                if (GamePlay.Instance.赐福 == GamePlay.全局赐福.自然之王赐福)
                {
                    true_mp += (int)GamePlay.Instance.赐福数值;
                }
            }
            if (true_mp > true_maxMP)
            {
                true_mp = true_maxMP;
            }

            if (按玩家面板结算 && 副手词条管理器.Instance != null)
            {
                副手词条管理器.Instance.检查祝福香炉(this);
            }
            // true_hp was capped by the regen step, so this branch only sees overflow added after
            // it, for example by 检查祝福香炉. That overflow is clamped to int and offered to 尝试召唤流星.
            if (true_hp > true_maxHP)
            {
                if (类型 == 角色类型.玩家 &&
                    套装层 != null &&
                    套装层.星辰祭司 != null)
                {
                    int 溢出治疗 = ClampToIntSafe(true_hp - true_maxHP);
                    if (套装层.星辰祭司.尝试召唤流星(溢出治疗))
                    {
                        套装层.星辰祭司.释放流星();
                    }
                }

                true_hp = true_maxHP;
            }
            // Affixes only run for 按玩家面板结算 characters that are alive. Because they sit inside the
            // once-per-second pass, every cooldown below is checked at roughly one-second steps.
            if (按玩家面板结算 && 状态 != 角色状态.死亡)
            {
                var 词条列表 = 获取所有装备词条();
                foreach (var 词条 in 词条列表)
                {
                    if (词条 == null) continue;
                    switch (词条.词条名称)
                    {
                        case "词条_生命涌泉":
                            // While active, this heals every pass. For example, max HP 2000 at
                            // 0.02 gives 40 per pass. A negative percentage is clamped to 0 and
                            // then raised to the floor of 1.
                            if (Time.time < 生命涌泉效果结束时间)
                            {
                                long 额外治疗 = Math.Max(1L, 安全四舍五入到Long(true_maxHP * Mathf.Max(0f, 词条.属性增伤百分比)));
                                额外治疗 = 应用白毛修女治疗加成(额外治疗);
                                额外治疗 = 应用受治疗降低修正(额外治疗);
                                true_hp = Math.Min(true_hp + 额外治疗, true_maxHP);
                            }
                            break;
                        case "词条_魔力泉源":
                            if (Time.time < 魔力泉源效果结束时间)
                            {
                                long 额外蓝量 = Math.Max(1L, 安全四舍五入到Long(true_maxMP * Mathf.Max(0f, 词条.属性增伤百分比)));
                                true_mp = Math.Min(true_mp + 额外蓝量, true_maxMP);
                            }
                            break;
                        case "词条_急救本能":
                            // Fires below 30% of max HP, at most once per 30 s. For example, max
                            // 1000 and HP 250 qualifies because 250 is below 300.
                            if (true_hp < true_maxHP * 0.3f && Time.time - 急救本能上次触发时间 >= 30f)
                            {
                                急救本能上次触发时间 = Time.time;
                                long 急救回血 = Math.Max(1L, 安全四舍五入到Long(true_maxHP * 词条.属性增伤百分比));
                                急救回血 = 应用白毛修女治疗加成(急救回血);
                                急救回血 = 应用受治疗降低修正(急救回血);
                                true_hp = Math.Min(true_hp + 急救回血, true_maxHP);
                                if (GamePlay.Instance != null)
                                {
                                    GamePlay.Instance.发射飞字(transform.position, 伤害数字.伤害类型.治疗, "!" + 急救回血.ToString());
                                }
                                AffixVFXHelper.播放急救本能特效(transform.position);
                            }
                            break;
                        case "词条_时间裂缝":
                            // Every 45 s this sets CDkey to CDtime on every SkillBase under the
                            // character, including inactive ones. This matches the ready state
                            // checked in Update; skills with no cooldown are skipped.
                            if (Time.time - 时间裂缝上次触发时间 >= 45f)
                            {
                                时间裂缝上次触发时间 = Time.time;
                                var 全部技能 = GetComponentsInChildren<SkillBase>(true);
                                if (全部技能 != null)
                                {
                                    foreach (var 技能 in 全部技能)
                                    {
                                        if (技能 == null || 技能.CDtime <= 0f) continue;
                                        技能.CDkey = 技能.CDtime;
                                    }
                                }
                                AffixVFXHelper.播放时间裂缝特效(transform.position);
                            }
                            break;
                        case "词条_伪人":
                            // Every 15 s this takes 30% of a random living teammate's current HP
                            // (1000 HP gives 300) and runs it through defence, TalentShieldTracker
                            // and then true_护盾. The remainder is removed from the teammate and,
                            // after this character's healing reduction, added to its own HP.
                            if (Time.time - 伪人上次偷取时间 >= 15f)
                            {
                                伪人上次偷取时间 = Time.time;
                                character 目标队友 = 获取随机存活队友();
                                if (目标队友 != null)
                                {
                                    int 偷取伤害 = Mathf.Max(1, Mathf.RoundToInt(目标队友.true_hp * 0.3f));
                                    long 偷取实伤 = Math.Max(0L, (long)计算防御后伤害(目标队友, 偷取伤害, this));
                                    if (偷取实伤 > 0)
                                    {
                            TalentShieldTracker 护盾 = 目标队友.GetComponent<TalentShieldTracker>();
                                        if (护盾 != null) 护盾.AbsorbShield(ref 偷取实伤);
                                        if (目标队友.true_护盾 > 0L) {
                                            // Shield split: 300 damage against a shield of 120
                                            // passes 180 through and empties the shield, while
                                            // against a shield of 500 it leaves 200 shield and
                                            // passes nothing.
                                            if (偷取实伤 >= 目标队友.true_护盾) {
                                                偷取实伤 -= 目标队友.true_护盾;
                                                目标队友.true_护盾 = 0L;
                                            }
                                            else {
                                                目标队友.true_护盾 -= 偷取实伤;
                                                偷取实伤 = 0L;
                                            }
                                        }
                                        long 本次偷取扣血 = 偷取实伤;
                                        目标队友.扣除生命值(本次偷取扣血, this);
                                        本次偷取扣血 = 应用受治疗降低修正(本次偷取扣血);
                                        true_hp = Math.Min(true_maxHP, true_hp + 本次偷取扣血);
                                        AffixVFXHelper.播放伪人偷取特效(目标队友.transform.position, transform.position);
                                    }
                                }
                            }
                            break;
                        case "词条_披萨":
                            if (Time.time - 披萨上次生成时间 >= 40f)
                            {
                                披萨上次生成时间 = Time.time;
                                // Stock is capped at 10 and increases even when the pickup object
                                // cannot be spawned.
                                披萨库存 = Mathf.Min(10, 披萨库存 + 1);
                                if (词条.披萨图片 != null && 层级.Instance != null && 层级.Instance.掉落层 != null)
                                {
                                    Vector3 投放位置 = transform.position;
                                    GameObject 披萨道具 = new GameObject("披萨道具");
                                    披萨道具.transform.SetParent(层级.Instance.掉落层, false);
                                    披萨道具.transform.position = 投放位置;
                                    披萨道具.transform.localScale = Vector3.one * 0.9f;

                                    SpriteRenderer sr = 披萨道具.AddComponent<SpriteRenderer>();
                                    sr.sprite = 词条.披萨图片;
                                    sr.sortingLayerName = "Default";

                                    // The trigger circle of radius 0.3 gives the spawned 披萨道具
                                    // component its contact area; 回血比例 carries the affix
                                    // percentage to it.
                                    CircleCollider2D col = 披萨道具.AddComponent<CircleCollider2D>();
                                    col.isTrigger = true;
                                    col.radius = 0.3f;

                                    global::披萨道具 道具脚本 = 披萨道具.AddComponent<global::披萨道具>();
                                    道具脚本.召唤者 = this;
                                    道具脚本.回血比例 = 词条.属性增伤百分比;
                                }
                            }
                            break;
                        case "词条_振金盾":
                            // This counts regen passes, not seconds. The burst fires on the tenth
                            // pass once some absorbed damage is stored; with nothing stored, the
                            // count keeps growing and fires on the first pass after damage is
                            // absorbed.
                            振金盾释放计时++;
                            if (振金盾释放计时 >= 10f && 振金盾累积吸收伤害 > 0f)
                            {
                                int 总伤害 = Mathf.Max(1, Mathf.RoundToInt(振金盾累积吸收伤害));
                                AffixVFXHelper.播放振金盾冲击特效(transform.position);
                                if (层级.Instance != null && 层级.Instance.敌人层 != null)
                                {
                                    foreach (Transform 敌人Transform in 层级.Instance.敌人层)
                                    {
                                        var 敌人角色 = 敌人Transform.GetComponent<character>();
                                        if (敌人角色 == null || 敌人角色.状态 == 角色状态.死亡) continue;
                                        // Only living enemies within 2.8 world units are hit, each
                                        // taking the stored total after its own defence and
                                        // shields.
                                        if (Vector3.Distance(transform.position, 敌人角色.transform.position) > 2.8f) continue;

                                        float 该目标受伤 = 计算防御后伤害(敌人角色, 总伤害, this);
                                        if (该目标受伤 <= 0f) continue;

                                        TalentShieldTracker 护盾 = 敌人角色.GetComponent<TalentShieldTracker>();
                                        long 真实伤害 = Math.Max(0L, (long)Math.Round(该目标受伤));
                                        if (护盾 != null) 护盾.AbsorbShield(ref 真实伤害);
                                        if (敌人角色.true_护盾 > 0L) {
                                            if (真实伤害 >= 敌人角色.true_护盾) {
                                                真实伤害 -= 敌人角色.true_护盾;
                                                敌人角色.true_护盾 = 0L;
                                            }
                                            else {
                                                敌人角色.true_护盾 -= 真实伤害;
                                                真实伤害 = 0L;
                                            }
                                        }
                                        敌人角色.扣除生命值(真实伤害, this);
                                    }
                                }
                                // Both the stored damage and the pass count restart after every
                                // burst.
                                振金盾累积吸收伤害 = 0f;
                                振金盾释放计时 = 0f;
                            }
                            break;
                        case "饰品_变形者面具":
                            if (饰品词条管理器.Instance != null)
                            {
                                饰品词条管理器.Instance.检查变形者面具(this, 词条);
                            }
                            break;
                        case "词条_净化之光":
                            if (Time.time - 净化之光上次触发时间 >= 20f)
                            {
                                净化之光上次触发时间 = Time.time;
                                清除所有负面BUFF();
                                AffixVFXHelper.播放净化之光特效(transform.position);
                            }
                            break;
                        case "词条_末日倒计时":
                            // Adds one stack per 30 s, stopping at 5 stacks.
                            if (Time.time - 末日倒计时上次叠层时间 >= 30f && 末日倒计时层数 < 5)
                            {
                                末日倒计时上次叠层时间 = Time.time;
                                末日倒计时层数 = 末日倒计时层数 + 1;
                                if (GamePlay.Instance != null)
                                {
                                    GamePlay.Instance.发射飞字(
                                        transform.position,
                                        伤害数字.伤害类型.普通,
                                        string.Format(取本地化飞字("飞字_层数提示", "{0}层!"), 末日倒计时层数));
                                }
                            }
                            break;
                    }
                }
            }
        }

        // Fall guard: below a local y of -7, players snap to -4.27, and BOSS and pet types snap to
        // -2.7 × 场景缩放 (1 when 设置 is null), with vertical velocity zeroed. Every other type starts
        // dying.
        if (transform.localPosition.y < -7f)
        {
            if (类型 == 角色类型.BOSS || 类型 == 角色类型.宠物 || 类型 == 角色类型.玩家)
            {
                Vector3 位置 = transform.localPosition;
                位置.y = 类型 == 角色类型.玩家
                    ? -4.27f
                    : -2.7f * (设置?.场景缩放 ?? 1f);
                transform.localPosition = 位置;
                if (rb != null) rb.linearVelocity = new Vector2(rb.linearVelocity.x, 0);
            }
            else
            {
                开始死亡();
            }
        }

        // The first trigger is scheduled 6–20 s ahead. Per-character capacity is min(count, 5),
        // and coins per rabbit are 5, 10, 15 or 20 for counts 1–2, 3, 4 and 5+; for example, count
        // 4 gives capacity 4 and 15 coins.
        if (魔术师套装数量 > 0)
        {
            if (_魔术师下次触发时间 < 0f)
            {
                重置魔术师触发时间(true);
            }

            if (Time.time >= _魔术师下次触发时间)
            {
                int 虚拟金币可吸收数 = Mathf.Min(魔术师套装数量, 5);
                int 每次的虚拟金币数 = 5;
                if (魔术师套装数量 >= 3)
                {
                    每次的虚拟金币数 = 10;
                }
                if (魔术师套装数量 >= 4)
                {
                    每次的虚拟金币数 = 15;
                }
                if (魔术师套装数量 >= 5)
                {
                    每次的虚拟金币数 = 20;
                }

                int 本人兔子数 = 0;
                int 总兔子数 = 0;
                foreach (Transform item in GamePlay.Instance.兔子层)
                {
                    兔子 component = item.GetComponent<兔子>();
                    if (component != null)
                    {
                        总兔子数++;
                        if (component.拥有者 == this)
                        {
                            本人兔子数++;
                        }
                    }
                }

                // The team-wide rabbit cap sums each player's min(count, 5), so two wearers with 2
                // and 5 pieces allow 7 rabbits in total.
                int 玩家总可吸收兔子上限 = 0;
                foreach (Transform item in 层级.Instance.玩家层)
                {
                    character component = item.GetComponent<character>();
                    if (component != null && component.魔术师套装数量 > 0)
                    {
                        玩家总可吸收兔子上限 += Mathf.Min(component.魔术师套装数量, 5);
                    }
                }

                int childCount = 层级.Instance.敌人层.childCount;
                // A random enemy child is picked and, if it is not a BOSS, it is killed and a
                // rabbit is spawned. Picking a BOSS still reschedules. A child without a character
                // component leaves the schedule untouched, so it retries on the next pass.
                if (childCount > 0 && 本人兔子数 < 虚拟金币可吸收数 && 总兔子数 < 玩家总可吸收兔子上限)
                {
                    int index = UnityEngine.Random.Range(0, childCount);
                    GameObject gameObject = 层级.Instance.敌人层.GetChild(index).gameObject;
                    if (gameObject.GetComponent<character>())
                    {
                        if (gameObject.GetComponent<character>().类型 != character.角色类型.BOSS)
                        {
                            gameObject.GetComponent<character>().开始死亡();
                            兔子 兔子 = GamePlay.Instance.创建兔子();
                            兔子.拥有者 = this;
                            兔子.收获金币 = 每次的虚拟金币数;
                            兔子.transform.SetParent(GamePlay.Instance.兔子层);
                            // The rabbit lands at a random x within ±1.5 × 场景缩放 and a local y of
                            // 1.
                            兔子.transform.localPosition = new Vector3(UnityEngine.Random.Range(-1.5f * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放, 1.5f * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放), 1f, 0f);
                            兔子.transform.localScale = Vector3.one;
                        }

                        重置魔术师触发时间(false);
                    }
                }
                else
                {
                    重置魔术师触发时间(false);
                }
            }
        }
        else
        {
            // -1 marks the trigger as unscheduled, so equipping the set again starts with the
            // first 6–20 s delay.
            _魔术师下次触发时间 = -1f;
            魔术师倒计时 = 0f;  
        }

        if (角色队伍 == 队伍.玩家 && 状态 != 角色状态.死亡)
        {
            // The heal talent fires every 5 s of logic time while its amount is positive; the
            // timer only advances while that holds.
            int 治疗术治疗量 = TalentEffectHelper.获取治疗术治疗量(this);
            if (治疗术治疗量 > 0)
            {
                治疗术计时器 += 实际逻辑延迟;
                if (治疗术计时器 >= 5f)
                {
                    治疗术计时器 = 0f;
                    执行治疗术天赋(治疗术治疗量);
                }
            }
        }
        if (类型 == 角色类型.玩家 && 套装层 != null && 套装层.血族亲王 != null && 套装层.血族亲王.套装件数 >= 1)
        {
            套装层.血族亲王.更新状态();
        }

        if (类型 == 角色类型.玩家 &&
            套装层 != null &&
            套装层.黑童话 != null &&
            套装层.黑童话.套装件数 >= 1)
        {
            套装层.黑童话.初始召唤();
            if (套装层.黑童话.当前召唤物 != null && 状态 != 角色状态.死亡)
            {
                套装层.黑童话.更新召唤物行为(Time.deltaTime);
                套装层.黑童话.上次行动时间 += Time.deltaTime;
                
                if (套装层.黑童话.上次行动时间 >= 套装层.黑童话.获取行动间隔())
                {
                    套装层.黑童话.上次行动时间 = 0f;
                    bool 本次有动作 = false;

                    // In normal form the summon heals the living player with the lowest HP ratio;
                    // in wolf form it hits a random enemy child.
                    if (!套装层.黑童话.是狼人形态)
                    {
                        long 治疗量 = 套装层.黑童话.计算治疗量();
                        if (治疗量 > 0 && 层级.Instance != null)
                        {
                            character 最低血量队友 = null;
                            // Starting at 1.0 with a strict comparison means allies at full HP are
                            // never chosen; if everyone is full, nothing is healed and no action
                            // is reported.
                            float 最低比例 = 1.0f;
                            foreach (Transform child in 层级.Instance.玩家层)
                            {
                                character p = child.GetComponent<character>();
                                if (p != null && p.状态 != 角色状态.死亡 && p.true_hp > 0)
                                {
                                    // A character with max HP of 0 counts as full.
                                    float ratio = p.true_maxHP > 0 ? (float)p.true_hp / (float)p.true_maxHP : 1.0f;
                                    if (ratio < 最低比例)
                                    {
                                        最低比例 = ratio;
                                        最低血量队友 = p;
                                    }
                                }
                            }

                            if (最低血量队友 != null)
                            {
                                治疗量 = 应用白毛修女治疗加成(治疗量);
                                // The caster's 白毛修女 bonus applies first, then the target's own
                                // healing reduction.
                                治疗量 = 最低血量队友.应用受治疗降低修正(治疗量);
                                最低血量队友.true_hp = Math.Min(最低血量队友.true_maxHP, 最低血量队友.true_hp + 治疗量);
                                if (GamePlay.Instance != null)
                                {
                                    GamePlay.Instance.发射飞字(最低血量队友.transform.position, 伤害数字.伤害类型.治疗, 治疗量.ToString());
                                }
                                黑童话朝向目标(套装层.黑童话, 最低血量队友.transform);
                                本次有动作 = true;
                            }
                        }
                    }
                    else
                    {
                        int 伤害值 = 套装层.黑童话.计算狼人伤害();
                        if (伤害值 > 0 && 层级.Instance != null && 层级.Instance.敌人层.childCount > 0)
                        {
                            int index = UnityEngine.Random.Range(0, 层级.Instance.敌人层.childCount);
                            Transform targetT = 层级.Instance.敌人层.GetChild(index);
                            character target = targetT.GetComponent<character>();
                            if (target != null && target.状态 != 角色状态.死亡 && target.true_hp > 0)
                            {
                                float 该目标受伤 = 计算防御后伤害(target, 伤害值, this);
                                if (该目标受伤 > 0)
                                {
                                    TalentShieldTracker 护盾 = target.GetComponent<TalentShieldTracker>();
                                    long 真实伤害 = Math.Max(0L, (long)Math.Round(该目标受伤));
                                    if (护盾 != null) 护盾.AbsorbShield(ref 真实伤害);
                                    if (target.true_护盾 > 0L) {
                                        if (真实伤害 >= target.true_护盾) {
                                            真实伤害 -= target.true_护盾;
                                            target.true_护盾 = 0L;
                                        }
                                        else {
                                            target.true_护盾 -= 真实伤害;
                                            真实伤害 = 0L;
                                        }
                                    }
                                    // Damage is clamped to int once, and the same value is
                                    // recorded, deducted and shown.
                                    int 最终输出 = ClampToIntSafe(真实伤害);
                                    伤害统计工具.记录伤害(this, target, 最终输出, "黑童话套装", false, null, 0, null, character.职业.刺客, null, false);
                                    target.扣除生命值(最终输出, this);
                                    if (GamePlay.Instance != null)
                                    {
                                        GamePlay.Instance.发射飞字(target.transform.position, 伤害数字.伤害类型.普通, 最终输出.ToString());
                                    }
                                    黑童话朝向目标(套装层.黑童话, target.transform);
                                    本次有动作 = true;
                                }
                            }
                        }
                    }
                    套装层.黑童话.驱动召唤物动画(本次有动作);
                }
            }
        }

        // Animation is stepped every 0.05 s of frame time, independent of the per-type logic
        // interval.
        动画更新计时器 += Time.deltaTime;
        if (动画更新计时器 >= 0.05f)
        {
            动画更新计时器 = 0f;
            处理动画();
        }
        
        if (类型 == 角色类型.玩家)
        {
            镜世界词条辅助.尝试触发挖矿(this);
        }
    }

    /// <summary>
    /// Layer self-heal: for characters under the player, enemy or pet containers, it compares the
    /// GameObject layer with the cached Player or Monster layer for its team and calls 同步阵营标签和层级
    /// only on a mismatch. A layer name that does not exist (index below 0) skips the check.
    /// </summary>
    private void 运行时自愈阵营层级()
    {
        if (层级.Instance == null)
        {
            return;
        }

        bool 位于战场容器中 = transform.parent == 层级.Instance.玩家层
            || transform.parent == 层级.Instance.敌人层
            || transform.parent == 层级.Instance.宠物层;
        if (!位于战场容器中)
        {
            return;
        }

        int 理想阵营层级 = 获取缓存阵营层级(角色队伍 == 队伍.玩家);
        if (理想阵营层级 < 0)
        {
            return;
        }

        if (gameObject.layer != 理想阵营层级)
        {
            同步阵营标签和层级();
        }
    }

    /// <summary>
    /// int.MinValue marks a layer index as not yet looked up; a -1 result from NameToLayer is
    /// cached too, so it is not queried again.
    /// </summary>
    private static int 获取缓存阵营层级(bool 玩家阵营)
    {
        if (_玩家层级缓存 == int.MinValue)
            _玩家层级缓存 = LayerMask.NameToLayer("Player");
        if (_怪物层级缓存 == int.MinValue)
            _怪物层级缓存 = LayerMask.NameToLayer("Monster");
        return 玩家阵营 ? _玩家层级缓存 : _怪物层级缓存;
    }

    /// <summary>
    /// Flips the summon horizontally while keeping the size of its x scale, facing positive when
    /// the target's x is at or right of the summon.
    /// </summary>
    private static void 黑童话朝向目标(黑童话套装 套装, Transform 目标)
    {
        if (套装 == null || 套装.当前召唤物 == null || 目标 == null)
        {
            return;
        }

        Transform 召唤物 = 套装.当前召唤物.transform;
        float 横向差值 = 目标.position.x - 召唤物.position.x;
        Vector3 缩放 = 召唤物.localScale;
        float 绝对缩放 = Mathf.Abs(缩放.x);
        缩放.x = 横向差值 >= 0f ? 绝对缩放 : -绝对缩放;
        召唤物.localScale = 缩放;
    }

    /// <summary>
    /// Heals the lowest-ratio living player. The chain is: the 圣殿 talent and general heal bonus
    /// (only when 天赋管理器 exists), a crit roll, 白毛修女, a flat 圣光圣经 addition, then the target's healing
    /// reduction. The capped HP change then feeds the shield and link effects using the HP from
    /// before the heal.
    /// </summary>
    private void 执行治疗术天赋(int 治疗量)
    {
        if (层级.Instance == null || 层级.Instance.玩家层 == null)
        {
            return;
        }

        Transform 玩家层 = 层级.Instance.玩家层;
        if (玩家层.childCount == 0) return;

        character 最低血量队友 = null;
        float 最低比例 = 1.0f;

        for (int i = 0; i < 玩家层.childCount; i++)
        {
            character p = 玩家层.GetChild(i).GetComponent<character>();
            if (p != null && p.状态 != 角色状态.死亡 && p.true_hp > 0)
            {
                float ratio = (float)p.true_hp / p.true_maxHP;
                if (ratio < 最低比例)
                {
                    最低比例 = ratio;
                    最低血量队友 = p;
                }
            }
        }

        if (最低血量队友 != null)
        {
            long 治疗值 = 治疗量;
            if (天赋管理器.Instance != null)
            {
                float 圣殿加成 = 天赋管理器.Instance.获取天赋浮点加成(this, "node_41_priest_sanctuary");
                if (圣殿加成 > 0f)
                {
                    治疗值 = 安全四舍五入到Long(治疗值 * (1f + 圣殿加成));
                }

                float 通用治疗加成 = TalentEffectHelper.获取治疗加成(this);
                if (通用治疗加成 > 0f)
                {
                    治疗值 = 安全四舍五入到Long(治疗值 * (1f + 通用治疗加成));
                }
            }

            bool 暴击 = false;
            float 实际治疗暴击概率 = 计算实际暴击概率(true_暴击概率, 0f);
            // The crit chance is clamped to 0–1 for the roll, and a crit changes both the number's
            // style and its "!+" prefix.
            if (实际治疗暴击概率 > 0f && UnityEngine.Random.value < Mathf.Clamp01(实际治疗暴击概率))
            {
                暴击 = true;
                float 治疗暴击倍率 = 计算暴击倍率(true_暴击伤害, 0f, 计算暴击率溢出加成(实际治疗暴击概率, 4f));
                治疗值 = Mathf.RoundToInt(治疗值 * 治疗暴击倍率);
            }
            治疗值 = 应用白毛修女治疗加成(治疗值);

            if (副手词条管理器.Instance != null)
            {
                治疗值 += 副手词条管理器.Instance.检查圣光圣经(this, 最低血量队友);
            }
            治疗值 = 最低血量队友.应用受治疗降低修正(治疗值);

            long 治疗前血量 = 最低血量队友.true_hp;
            最低血量队友.true_hp = Math.Min(最低血量队友.true_hp + 治疗值, 最低血量队友.true_maxHP);
            // The shield effect receives the heal clamped to int, while the life link gets the
            // full long value.
            TalentEffectHelper.尝试应用圣光盾(this, 最低血量队友, (int)Math.Min(治疗值, int.MaxValue));
            TalentEffectHelper.尝试应用生命链接(this, 最低血量队友, 治疗前血量, 治疗值);
            if (暴击)
            {
                TalentEffectHelper.触发仁慈(this);
            }
            // The statistic adds the computed heal, not the HP actually restored after the cap:
            // 500 on a target missing 200 still adds 500.
            治疗统计 += 治疗值;

            if (饰品词条管理器.Instance != null)
            {
                饰品词条管理器.Instance.检查灵魂链接项链(this, 治疗值);
            }

            if (GamePlay.Instance != null)
            {
                伤害数字.伤害类型 类型 = 暴击 ? 伤害数字.伤害类型.暴击 : 伤害数字.伤害类型.治疗;
                string 飞字文本 = 暴击 ? "!+" + 治疗值.ToString() : 治疗值.ToString();
                GamePlay.Instance.发射飞字(最低血量队友.transform.position, 类型, 飞字文本);
            }

            播放治疗术特效(最低血量队友);
        }
    }

    /// <summary>
    /// Returns the value unchanged when it is not positive or the multiplier is at most 1;
    /// otherwise the result is at least 1. For example, 100 × 1.5 gives 150.
    /// </summary>
    public long 应用白毛修女治疗加成(long 治疗值)
    {
        if (治疗值 <= 0L)
        {
            return 治疗值;
        }

        float 治疗倍率 = 幻化效果辅助.获取治疗倍率(this);
        if (治疗倍率 <= 1f)
        {
            return 治疗值;
        }

        return Math.Max(1L, 安全四舍五入到Long(治疗值 * 治疗倍率));
    }

    /// <summary>
    /// The int overload widens the value, applies the long version and clamps the result back into
    /// int range.
    /// </summary>
    public int 应用白毛修女治疗加成(int 治疗值)
    {
        return ClampToIntSafe(应用白毛修女治疗加成((long)治疗值));
    }

    /// <summary>
    /// The first schedule lands 6–20 s ahead and later ones 17.5–22.5 s ahead; the visible
    /// countdown restarts both times.
    /// </summary>
    private void 重置魔术师触发时间(bool 初次)
    {
        魔术师倒计时 = 0f;
        if (初次)
        {
            _魔术师下次触发时间 = Time.time + UnityEngine.Random.Range(6f, 20f);
            return;
        }

        _魔术师下次触发时间 = Time.time + 20f + UnityEngine.Random.Range(-2.5f, 2.5f);
    }
    
    /// <summary>
    /// The percentage is clamped to 0–1, and zero percentages or durations are ignored. The end
    /// time only extends and the percentage only rises, so 0.5 for 3 s followed by 0.2 for 10 s
    /// gives 50% for 10 s.
    /// </summary>
    public void 设置受治疗降低(float 百分比, float 持续时间)
    {
        float 修正后百分比 = Mathf.Clamp01(百分比);
        if (修正后百分比 <= 0f || 持续时间 <= 0f) return;
        
        float 新的结束时间 = Time.time + 持续时间;
        if (新的结束时间 >= 受治疗降低结束时间)
        {
            受治疗降低结束时间 = 新的结束时间;
        }
        受治疗降低百分比 = Mathf.Max(受治疗降低百分比, 修正后百分比);
    }
    
    /// <summary>
    /// An expired reduction is cleared here, lazily, when healing is next applied. For example, 200
    /// under a 0.3 reduction becomes 140 before 外域管理.调整治疗量.
    /// </summary>
    public long 应用受治疗降低修正(long 治疗值)
    {
        if (治疗值 <= 0) return 治疗值;
        if (Time.time >= 受治疗降低结束时间)
        {
            受治疗降低百分比 = 0f;
            return 外域管理.调整治疗量(治疗值, this);
        }
        float 乘数 = 1f - Mathf.Clamp01(受治疗降低百分比);
        return 外域管理.调整治疗量(Math.Max(0L, 安全四舍五入到Long(治疗值 * 乘数)), this);
    }

    public int 应用受治疗降低修正(int 治疗值)
    {
        return ClampToIntSafe(应用受治疗降低修正((long)治疗值));
    }

    /// <summary>
    /// Prefers the bullet layer and falls back to 对象池父层路由 when the scene layers are not available.
    /// </summary>
    private static Transform 获取治疗术特效父层()
    {
        if (层级.Instance != null && 层级.Instance.子弹层 != null)
        {
            return 层级.Instance.子弹层;
        }
        return 对象池父层路由.获取子弹父层();
    }

    /// <summary>
    /// The loaded prefab is kept in a static field, so once a load succeeds, later calls return
    /// immediately.
    /// </summary>
    private static void 懒加载治疗术特效预制体()
    {
        if (_治疗祷言预制体 != null) return;
        _治疗祷言预制体 = Resources.Load<GameObject>("治疗祷言特效");
        if (_治疗祷言预制体 == null)
            _治疗祷言预制体 = Resources.Load<GameObject>("治疗祷言特效");
    }
}
