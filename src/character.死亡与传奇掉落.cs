/*
 * Handles what happens to a character when it takes hits, dies and drops loot, and keeps the
 * numbers behind that in range. 开始死亡 runs a fixed chain of save and revive checks. Only after all
 * of them fail does it mark the character dead. It then settles legendary BOSS drops and pet,
 * summon and killer effects, and starts 死亡事件. Player corpses are moved out of 玩家层, and an empty
 * 玩家层 triggers a team-wipe reload. Health above one layer is stored as a current layer in
 * true_hp/true_maxHP plus 扩展生命剩余层数 queued layers; 尝试消耗扩展生命层 refills from that queue before a death
 * is accepted. The static helpers at the end do saturating, NaN-safe long/int arithmetic used by
 * these calculations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class character : CharacterBase
{
    /// <summary>
    /// Coroutine that plays the hit-flash through 开始受伤 and ends only when that routine clears
    /// _正在受击变色.
    /// </summary>
    private System.Collections.IEnumerator SPUM受击闪烁结束()
    {
        开始受伤();
        // Yields one frame per loop, so the coroutine stays alive for as long as the flash lasts.
        while (_正在受击变色)
        {
            yield return null;
        }

        // Clears the stored handle so other code can see that no flash is running and may start a
        // new one.
        _受击闪烁协程 = null;
    }

    private void 恢复当前显示材质()
    {
        // The base color is worked out again from the active debuffs, so ending a flash returns to
        // frozen, burning or poisoned tint rather than always to the plain one.
        角色颜色 当前显示颜色 = 获取当前显示颜色();
        改变颜色(当前显示颜色);
    }

    private 角色颜色 获取当前显示颜色()
    {
        if (debuff != null)
        {
            // First pass looks only for freeze, so an active freeze debuff wins over burn or
            // poison wherever it sits among the children. Inactive children and children without a
            // Buff are ignored in both passes.
            for (int i = 0; i < debuff.childCount; i++)
            {
                Transform childTransform = debuff.GetChild(i);
                if (childTransform == null || !childTransform.gameObject.activeInHierarchy)
                {
                    continue;
                }

                Buff buffComponent = childTransform.GetComponent<Buff>();
                if (buffComponent == null)
                {
                    continue;
                }

                if (buffComponent.类型 == Buff.buff类型.冻结 || buffComponent.buff名 == "冻结")
                {
                    return 角色颜色.冰冻;
                }
            }

            // Second pass returns the first active burn or poison in child order. If no child
            // matches, the method falls through to 角色颜色.普通, and it does the same when debuff is
            // null.
            for (int i = 0; i < debuff.childCount; i++)
            {
                Transform childTransform = debuff.GetChild(i);
                if (childTransform == null || !childTransform.gameObject.activeInHierarchy)
                {
                    continue;
                }

                Buff buffComponent = childTransform.GetComponent<Buff>();
                if (buffComponent == null)
                {
                    continue;
                }

                if (buffComponent.类型 == Buff.buff类型.燃烧 || buffComponent.buff名 == "燃烧")
                {
                    return 角色颜色.燃烧;
                }
                if (buffComponent.类型 == Buff.buff类型.中毒 || buffComponent.buff名 == "中毒")
                {
                    // When poison is shown by a buff effect instead of a body tint, this poison is
                    // skipped and the scan goes on, so a later burn child can still color the
                    // body.
                    if (使用Buff特效代替全身中毒色())
                    {
                        continue;
                    }
                    return 角色颜色.中毒;
                }
            }
        }

        return 角色颜色.普通;
    }

    private bool 尝试触发凤凰羽毛复活()
    {
        // Only players can be saved by the feather; every other type returns false without asking
        // 饰品词条管理器.
        if (类型 != 角色类型.玩家)
        {
            return false;
        }

        return 饰品词条管理器.Instance != null && 饰品词条管理器.Instance.检查凤凰羽毛复活(this);
    }

    /// <summary>
    /// 强制位移免疫标记。
    /// 由职业/被动体系接管。
    /// </summary>
    public virtual bool 免疫强制位移
    {
        get { return false; }
    }

    /// <summary>
    /// 秒杀/处决免疫标记。
    /// </summary>
    public virtual bool 免疫秒杀与处决
    {
        get { return false; }
    }

    private void 尝试兜底完成玩家死亡归位()
    {
        // Backup path for a dead player that is still parented to 玩家层; it acts only when all three
        // conditions hold.
        if (类型 != 角色类型.玩家 || true_hp > 0 || 状态 != 角色状态.死亡)
        {
            return;
        }

        if (层级.Instance == null || 层级.Instance.玩家层 == null || 层级.Instance.复活区 == null)
        {
            return;
        }

        Transform rootParent = transform.parent;
        if (rootParent != 层级.Instance.玩家层)
        {
            return;
        }

        // A 死亡时间 of zero or less means no death time was recorded. Otherwise the corpse is left
        // alone for 2 seconds after death before being moved.
        if (死亡时间 <= 0f || Time.time - 死亡时间 < 2f)
        {
            return;
        }

        完成玩家死亡归位与团灭检查();
    }

    private void 完成玩家死亡归位与团灭检查()
    {
        // Moves a dead player out of 玩家层, sets its respawn countdown and hides it, then checks
        // whether the team has been wiped.
        if (层级.Instance == null || 层级.Instance.玩家层 == null)
        {
            return;
        }

        if (transform.parent == 层级.Instance.玩家层)
        {
            // Buffs are cleared before reparenting, so nothing from this life carries into the
            // revive area.
            清空自身所有Buff();
            if (层级.Instance.复活区 != null)
            {
                transform.SetParent(层级.Instance.复活区);
            }

            if (对应角色头像UI)
            {
                int respawnSeconds = 30;
                float respawnReduceRate = TalentEffectHelper.获取复活减时加成(this);
                if (respawnReduceRate > 0f)
                {
                    // The base is 30 seconds, and the talent cut may remove at most 70%. A rate of
                    // 0.5 gives round(30×0.5)=15. A rate of 0.9 is capped at a multiplier of 0.3,
                    // which gives 9.
                    respawnSeconds = Mathf.RoundToInt(respawnSeconds * Mathf.Max(0.3f, 1f - respawnReduceRate));
                }

                int respawnExplorerSeconds = 获取探险者复活减时秒数(this);
                if (respawnExplorerSeconds > 0)
                {
                    // Flat seconds are taken off after the percentage cut, with a floor of 3. For
                    // example, 15−5 gives 10, and 9−8 gives 3 rather than 1.
                    respawnSeconds = Mathf.Max(3, respawnSeconds - respawnExplorerSeconds);
                }
                对应角色头像UI.设置复活倒计时(respawnSeconds);
            }

            // Hidden only when it was still under 玩家层, which keeps a second call from reapplying
            // the countdown.
            base.gameObject.SetActive(false);
        }

        // Runs on every call, including when this character had already left 玩家层. When no children
        // remain, the game is saved and the current scene is re-entered.
        if (层级.Instance.玩家层.childCount == 0)
        {
            层级.Instance.存档.保存游戏();
            战斗画面 场景界面 = 层级.Instance.战斗画面.GetComponent<战斗画面>();
            int 目标层数 = 场景界面.当前层数;

            if (GamePlay.Instance.团灭后回退5层)
            {
                // On floor 8 the target becomes 3. On floor 5 or below the target becomes 1.
                目标层数 = 场景界面.当前层数 > 5 ? 场景界面.当前层数 - 5 : 1;
            }

            场景界面.进入场景(场景界面.当前场景, 目标层数, 1);
        }
    }

    public virtual void 开始死亡()
    {
        // Each check below returns early, so their order sets priority: boss protection, extra
        // life layers, already-dead players, then the player revives in turn, and only then the
        // actual death.
        Monster 敌人对象 = GetComponent<Monster>();
        if (敌人对象 != null)
        {
            DLC敌人AI增强.清理死亡敌人(敌人对象);
        }

        Monster challengeBoss = GetComponent<Monster>();
        // A non-legendary challenge BOSS inside its spawn-protection window cannot die. Its hp is
        // raised to at least 1 and it goes back to idle.
        if (challengeBoss != null && challengeBoss.是挑战BOSS && !challengeBoss.是传奇BOSS && 挑战BOSS出生保护到期时间 > Time.time)
        {
            true_hp = System.Math.Max(1L, true_hp);
            状态 = 角色状态.闲置;
            return;
        }

        // When life layers remain, one is consumed and the current layer is refilled, so this call
        // ends without a death.
        if (true_hp <= 0 && 尝试消耗扩展生命层())
        {
            return;
        }

        // A player already marked dead stops here, so the revive checks below are not run a second
        // time for that player.
        if (类型 == 角色类型.玩家 && 状态 == 角色状态.死亡)
        {
            return;
        }

        if (类型 == 角色类型.玩家 && 尝试触发凤凰羽毛复活())
        {
            return;
        }

        if (类型 == 角色类型.玩家 && 尝试触发队友复活词条())
        {
            return;
        }

        if (类型 == 角色类型.玩家 && !忽略替罪触发)
        {
            词条base 替罪词条 = 获取最高数值词条("词条_替罪");
            if (替罪词条 != null && 尝试触发替罪(替罪词条))
            {
                return;
            }
        }
        else if (类型 == 角色类型.玩家 && 忽略替罪触发)
        {
            // The skip flag is one-shot. It suppresses the 替罪 check for this call only, then
            // resets so the next death can trigger it again.
            忽略替罪触发 = false;
        }

        // 商业保险：死亡时根据全身最高数值词条增加金币。
        if (类型 == 角色类型.玩家)
        {
            词条base 商业保险词条 = 获取最高数值词条("词条_商业保险");
            if (商业保险词条 != null && GamePlay.Instance != null)
            {
                // Gold is round(level × 属性增伤百分比), with a minimum of 1. For example, level 40 at
                // 0.25 gives 10. It is paid before the later revive checks, so it is still granted
                // when one of them saves the player.
                int 奖励金币 = Mathf.Max(
                    1,
                    Mathf.RoundToInt(level * 商业保险词条.属性增伤百分比));
                GamePlay.Instance.增加金币(奖励金币);
            }
        }

        // 幻化-欺诈者：死亡时尝试触发替身
        if (类型 == 角色类型.玩家)
        {
            if (this.套装层 != null && this.套装层.欺诈者 != null && this.套装层.欺诈者.尝试触发替身())
            {
                // Health is only lifted to at least 1 here; 状态 is not changed in this branch.
                true_hp = System.Math.Max(1L, true_hp);
                return;
            }
        }

        // 东方神话：尝试触发吞鬼
        if (类型 == 角色类型.玩家 && 东方神话效果辅助.尝试触发吞鬼(this))
        {
            true_hp = System.Math.Max(1L, true_hp);
            状态 = 角色状态.闲置;
            允许行为 = true;
            return;
        }

        // Every save and revive check above runs before this guard. A non-player character already
        // marked dead still goes through them each time it is called.
        if (状态 == 角色状态.死亡)
        {
            return;
        }

        if (类型 == 角色类型.BOSS)
        {
            Monster bossMonster = GetComponent<Monster>();
            if (bossMonster != null && bossMonster.是传奇BOSS)
            {
                long currentHpDead = 获取有效当前生命();
                long currentMaxHpDead = 获取显示用有效最大生命();
                float hpRatioDead = currentMaxHpDead > 0 ? (float)currentHpDead / currentMaxHpDead : 1f;
                // A legendary BOSS above 5% effective health (layers included) refuses to die. It
                // is snapped back to ground level and stops falling, then the method returns.
                if (hpRatioDead > 0.05f)
                {
                    // The ground line scales with the scene. A 场景缩放 of 1.5 puts it at −4.05, and
                    // with no 设置 the line is at −2.7.
                    float groundY = -2.7f * (设置 != null ? 设置.场景缩放 : 1f);
                    if (transform.localPosition.y < groundY)
                    {
                        transform.localPosition = new Vector3(transform.localPosition.x, groundY, transform.localPosition.z);
                    }
                    if (rb != null)
                    {
                        rb.linearVelocity = new Vector2(rb.linearVelocity.x, 0f);
                    }
                    return;
                }
            }
        }

        if (类型 == 角色类型.玩家 && 东方神话效果辅助.尝试触发封神榜复活(this))
        {
            return;
        }

        // From here on the death is committed. The drop settlement below reads 状态 and effective
        // health, so 状态 is set first.
        状态 = 角色状态.死亡;
        if (类型 == 角色类型.玩家)
        {
            清空自身所有Buff();
        }
        // Boss loot is settled before the killer and pet effects, and it is settled even when the
        // pet 诈尸 branch later brings this character back.
        尝试结算传奇BOSS掉落();
        尝试前置结算挑战BOSS();
        if (类型 == 角色类型.玩家 || 类型 == 角色类型.宠物)
        {
            幻化效果辅助.尝试触发出卖(this);
        }

        if (凶手 != null)
        {
            TalentEffectHelper.触发暗杀艺术(凶手);
            TalentEffectHelper.尝试产生墓碑(凶手, transform.position);
            TalentEffectHelper.尝试复活亡灵军团(this, 凶手);
            幻化效果辅助.尝试触发收割(凶手);
        }

        if (类型 == 角色类型.宠物)
        {
            Monster mon = GetComponent<Monster>();
            if (mon != null && mon.主人 != null)
            {
                幻化效果辅助.尝试触发数据回收(this);
                TalentEffectHelper.触发兽王嘶吼(mon.主人);

                if (mon.主人.被动技能 != null && mon.主人.被动技能.技能名字 == "诈尸")
                {
                    // Chance is 0.20 plus 0.03 per owner skill level. At level 5 that is 0.35. A
                    // success restores 30% of max hp (at least 1) and returns before the 亡灵之主
                    // check and the 死亡事件 coroutine.
                    float chance = 0.20f + (mon.主人.被动技能.等级 * 0.03f);
                    if (Random.Range(0f, 1f) < chance)
                    {
                        true_hp = System.Math.Max(1L, 安全四舍五入到Long(true_maxHP * 0.3));
                        状态 = 角色状态.闲置;
                        return;
                    }
                }
            }
            // Reached for every dead pet whose 诈尸 roll did not succeed, including pets without a
            // resolved Monster owner.
            尝试结算亡灵之主宠物消失();
        }

        if (层级.Instance != null && 层级.Instance.玩家层 != null)
        {
            // Scans the live players for a 黑童话 owner whose current summon is this object. Only the
            // first match is told, then the loop stops.
            for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
            {
                character teammateCharacter = 层级.Instance.玩家层.GetChild(i).GetComponent<character>();
                if (teammateCharacter == null || teammateCharacter.套装层 == null || teammateCharacter.套装层.黑童话 == null || teammateCharacter.套装层.黑童话.套装件数 < 1)
                {
                    continue;
                }

                if (teammateCharacter.套装层.黑童话.当前召唤物 == gameObject)
                {
                    teammateCharacter.套装层.黑童话.召唤物死亡();
                    break;
                }
            }
        }

        允许行为 = false;

        // 镜世界：镜像死亡时清理同源镜像技能残留，避免残值泄漏
        if (是镜世界镜像)
        {
            镜世界镜像.清理镜像技能残留(this);
        }

        // Read by 尝试兜底完成玩家死亡归位 to wait 2 seconds before the corpse is moved.
        死亡时间 = Time.time;

        清理受击表现();
        // Stops every running coroutine, the hit flash included, before the death coroutine
        // starts. StartCoroutine cannot run on an inactive GameObject, hence the activeInHierarchy
        // check.
        StopAllCoroutines();
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(死亡事件());
        }
    }

    private character 获取宠物归属主人(Monster mon = null)
    {
        // Owner lookup order: the Monster's 主人, then 宠物主人, then the caster of the summoning skill;
        // if none is set, null.
        if (mon == null)
        {
            mon = GetComponent<Monster>();
        }

        if (mon != null && mon.主人 != null)
        {
            return mon.主人;
        }

        if (宠物主人 != null)
        {
            return 宠物主人;
        }

        if (召唤技能引用 != null && 召唤技能引用.释放者 != null)
        {
            return 召唤技能引用.释放者;
        }

        return null;
    }

    private void 尝试结算亡灵之主宠物消失()
    {
        // The settled flag keeps one pet from spawning skeletons more than once. The flag is set
        // only on the paths that finish, so a missing owner or set leaves it open for a later
        // call.
        if (_亡灵之主宠物消失已结算 || 类型 != 角色类型.宠物)
        {
            return;
        }

        if (GamePlay.Instance == null || !GamePlay.Instance.战斗模式)
        {
            return;
        }

        if (状态 != 角色状态.死亡)
        {
            return;
        }

        // 固定召唤生成的亡灵之主临时骷髅本身不会再次触发亡灵之主套装效果。
        Monster mon = GetComponent<Monster>();
        // The temporary skeleton from this set is marked settled at once, so its own death never
        // chains into more skeletons.
        if (mon != null && mon.召唤技能名 == "亡灵之主_临时骷髅")
        {
            _亡灵之主宠物消失已结算 = true;
            return;
        }

        character ownerCharacter = 获取宠物归属主人(mon);
        if (ownerCharacter == null)
        {
            return;
        }

        int suitCount = 计算亡灵之主套装件数(ownerCharacter);
        if (suitCount < 1 || ownerCharacter.套装层 == null || ownerCharacter.套装层.亡灵之主 == null)
        {
            return;
        }

        // The set layer's count is raised to the recomputed count before summoning, so the summon
        // sees at least the number of pieces the owner has equipped.
        ownerCharacter.套装层.亡灵之主.套装件数 = Mathf.Max(ownerCharacter.套装层.亡灵之主.套装件数, suitCount);
        _亡灵之主宠物消失已结算 = true;
        ownerCharacter.套装层.亡灵之主.宠物死亡时召唤骷髅(transform.position, ownerCharacter);
    }

    private static int 计算亡灵之主套装件数(character 角色)
    {
        if (角色 == null)
        {
            return 0;
        }

        // Counts the five equipped slots (0–5), then refreshes the set layer and takes the larger
        // of the two counts.
        int equippedCount = 0;
        if (角色.头盔 != null && 角色.头盔.套装 == EquipBase.装备套装.亡灵之主) equippedCount++;
        if (角色.衣服 != null && 角色.衣服.套装 == EquipBase.装备套装.亡灵之主) equippedCount++;
        if (角色.裤子 != null && 角色.裤子.套装 == EquipBase.装备套装.亡灵之主) equippedCount++;
        if (角色.手套 != null && 角色.手套.套装 == EquipBase.装备套装.亡灵之主) equippedCount++;
        if (角色.鞋子 != null && 角色.鞋子.套装 == EquipBase.装备套装.亡灵之主) equippedCount++;

        int runtimeCount = 0;
        if (角色.套装层 != null)
        {
            角色.套装层.统计套装();
            runtimeCount = 角色.套装层.获取套装件数(EquipBase.装备套装.亡灵之主);
        }

        return Mathf.Max(equippedCount, runtimeCount);
    }

    private void 尝试结算传奇BOSS掉落()
    {
        // Runs at most once per BOSS, and only once effective health, extra layers included, has
        // reached zero.
        if (传奇掉落已结算 || 类型 != character.角色类型.BOSS)
        {
            return;
        }

        if (获取有效当前生命() > 0)
        {
            return;
        }

        if (凶手 != null)
        {
            // Fires before the target checks and before the settled flag is set. A BOSS that is
            // not a kill target can therefore reach this line again on later calls.
            战神套装.触发击杀BOSS回满(凶手);
        }

        传奇BOSS基类 传奇Boss脚本 = GetComponent<传奇BOSS基类>();
        Monster bossMonster = 传奇Boss脚本 != null ? 传奇Boss脚本 : GetComponent<Monster>();
        // Graveyard bosses use their own path: the script's legendary drop plus an unlock of the
        // next ancient-god difficulty. The generic unlock and chest logic below is skipped.
        if (外域管理.是古神墓地刷怪BOSS(bossMonster))
        {
            if (传奇Boss脚本 != null)
            {
                传奇Boss脚本.掉落传奇装备();
            }
            外域管理.尝试解锁下一古神难度(外域管理.获取当前古神Boss索引());
            传奇掉落已结算 = true;
            return;
        }
        bool 是击杀目标 = 是传奇BOSS击杀目标(bossMonster, 传奇Boss脚本);
        if (bossMonster == null || !是击杀目标)
        {
            return;
        }

        // Any exception is swallowed. If it is thrown before 传奇掉落已结算 is set, the drop stays
        // unsettled.
        try
        {
            尝试记录极境正式通关(传奇Boss脚本, bossMonster);

            if (传奇Boss脚本 != null)
            {
                // Difficulty source order: the script's 选择难度 if it is 2 or more, else the
                // monster's 传奇难度, else the last difficulty picked in the UI. For example, 选择难度 1,
                // 传奇难度 0 and a recent pick of 3 give 3.
                int 解锁难度 = 传奇Boss脚本.选择难度 >= 2 ? 传奇Boss脚本.选择难度 : bossMonster.传奇难度;
                if (解锁难度 <= 0)
                {
                    解锁难度 = 传奇BOSSUI.获取最近选择难度();
                }
                传奇BOSSUI.尝试按顺序解锁下一个(bossMonster, Mathf.Max(1, 解锁难度));
            }
            else
            {
                int 解锁难度 = bossMonster.传奇难度 >= 2 ? bossMonster.传奇难度 : 传奇BOSSUI.获取最近选择难度();
                if (解锁难度 <= 0)
                {
                    解锁难度 = 1;
                }
                传奇BOSSUI.尝试按顺序解锁下一个(bossMonster, Mathf.Max(1, 解锁难度));
            }

            if (传奇Boss脚本 != null)
            {
                传奇Boss脚本.掉落传奇装备();

                int 实际难度 = 传奇Boss脚本.选择难度 >= 2 ? 传奇Boss脚本.选择难度 : bossMonster.传奇难度;
                if (实际难度 <= 0)
                {
                    实际难度 = 传奇BOSSUI.获取最近选择难度();
                }
                实际难度 = Mathf.Max(1, 实际难度);
                // From difficulty 5 up, one extra chest drops, plus the 丰饶 bonus count.
                if (实际难度 >= 5)
                {
                    GameObject 额外宝箱 = 获取传奇额外宝箱预制体(实际难度);
                    if (额外宝箱 != null)
                    {
                        掉落宝箱物品(额外宝箱, 1 + 诸神黄昏词条辅助.获取丰饶额外宝箱());
                    }
                }
            }
            else if (GamePlay.Instance != null && GamePlay.Instance.掉率配置 != null)
            {
                // The compatibility path drops its own difficulty-5 chest. The !已兼容掉落 check below
                // keeps that chest from dropping twice.
                bool 已兼容掉落 = 兼容结算无专属脚本的传奇BOSS掉落(bossMonster);
                if (!已兼容掉落)
                {
                    GamePlay.Instance.掉率配置.掉落物品(transform.position, 1f, 1f);
                }

                int 实际难度 = bossMonster.传奇难度 >= 2 ? bossMonster.传奇难度 : 传奇BOSSUI.获取最近选择难度();
                if (实际难度 >= 5 && !已兼容掉落)
                {
                    GameObject 额外宝箱 = 获取传奇额外宝箱预制体(实际难度);
                    if (额外宝箱 != null)
                    {
                        掉落宝箱物品(额外宝箱, 1 + 诸神黄昏词条辅助.获取丰饶额外宝箱());
                    }
                }
            }

            传奇掉落已结算 = true;

            try
            {
                // The guide call has its own catch, so a failure in the guide never escapes this
                // method.
                新手引导管理器.Instance?.传奇Boss挑战完成();
            }
            catch
            {
            }
        }
        catch (System.Exception)
        {
        }
    }

    private void 尝试记录极境正式通关(传奇BOSS基类 传奇Boss脚本, Monster bossMonster)
    {
        if (bossMonster == null)
        {
            return;
        }

        // The mode and tier come from the BOSS script when there is one, otherwise from the
        // monster's own fields. The tag records which of the two sources was used.
        bool 极境模式 = false;
        int 极境档位 = 0;
        string 上下文标签 = "";
        if (传奇Boss脚本 != null)
        {
            极境模式 = 传奇Boss脚本.是极境模式;
            极境档位 = 传奇Boss脚本.极境档位;
            上下文标签 = "character.尝试结算传奇BOSS掉落";
        }
        else
        {
            极境模式 = bossMonster.传奇极境模式;
            极境档位 = bossMonster.传奇极境档位;
            上下文标签 = "character.尝试结算传奇BOSS掉落(Monster兼容)";
        }

        // Only tiers 1 to 10 in extreme mode are recorded.
        if (!极境模式 || 极境档位 < 1 || 极境档位 > 10)
        {
            return;
        }

        传奇BOSSUI.传奇BOSS类型 极境Boss类型 = 传奇BOSSUI.获取BOSS类型_公开(bossMonster);
        if (!传奇BOSSUI.校验极境通关记录上下文(bossMonster, 极境档位, 极境Boss类型))
        {
            return;
        }

        if (!传奇BOSSUI.判定为玩家击杀传奇挑战(bossMonster, out _))
        {
            return;
        }

        // The clear is done only after a successful record. A failed context or kill check leaves
        // the challenge context in place.
        传奇BOSSUI.记录极境通关(极境档位, 极境Boss类型, 上下文标签);
        传奇BOSSUI.清除传奇挑战上下文();
    }

    /// <summary>
    /// 兼容未挂载专属脚本的传奇BOSS预制体：
    /// 在传奇Boss死亡时，仍按当前难度掉一件对应套装。
    /// </summary>
    private bool 兼容结算无专属脚本的传奇BOSS掉落(Monster bossMonster)
    {
        if (bossMonster == null || GamePlay.Instance == null || GamePlay.Instance.掉率配置 == null)
        {
            return false;
        }

        套装管理 managedSuit = GamePlay.Instance.掉率配置.套装管理;
        if (managedSuit == null)
        {
            return false;
        }

        // A boss-specific pool is tried first, then the shared legendary pool. With no pool, or a
        // null prefab picked at random, it returns false so the caller falls back to the generic
        // drop.
        string boss标识 = 推断传奇BOSS标识_兼容旧预制体(bossMonster);
        List<GameObject> sourcePool = 获取兼容传奇掉落池(managedSuit, boss标识);
        if (sourcePool == null || sourcePool.Count == 0)
        {
            sourcePool = managedSuit.获取传奇BOSS通用套装池();
        }
        if (sourcePool == null || sourcePool.Count == 0)
        {
            return false;
        }

        GameObject pickedPrefab = sourcePool[Random.Range(0, sourcePool.Count)];
        if (pickedPrefab == null)
        {
            return false;
        }

        // Pooled creation under 掉落层 is tried first, and plain Instantiate only when that yields
        // nothing. An object without EquipBase is destroyed and treated as no drop.
        GameObject equipObj = 装备对象池辅助.创建装备(pickedPrefab, Vector3.zero, 层级.Instance != null ? 层级.Instance.掉落层 : null);
        if (equipObj == null)
        {
            equipObj = Instantiate(pickedPrefab);
        }
        if (equipObj == null)
        {
            return false;
        }

        EquipBase equip = equipObj.GetComponent<EquipBase>();
        if (equip == null)
        {
            装备对象池辅助.安全销毁装备(equipObj);
            return false;
        }

        // Difficulty is kept within 1 to 6 before the level range is looked up.
        int 实际难度 = bossMonster.传奇难度 >= 2 ? bossMonster.传奇难度 : 传奇BOSSUI.获取最近选择难度();
        if (实际难度 <= 0)
        {
            实际难度 = 1;
        }
        if (实际难度 > 6)
        {
            实际难度 = 6;
        }

        int 掉落下限;
        int 掉落上限;
        // In extreme mode the range is the UI's 极境等级 up to 200 above it, capped at 3500. For
        // example, 3400 gives 3400–3500.
        if (传奇BOSSUI.Instance != null && 传奇BOSSUI.Instance.是极境模式)
        {
            掉落下限 = 传奇BOSSUI.Instance.极境等级;
            掉落上限 = Mathf.Min(3500, 传奇BOSSUI.Instance.极境等级 + 200);
            if (传奇BOSSUI.Instance.极境等级 >= 3500)
            {
                掉落上限 = 3500;
            }
        }
        else
        {
            传奇BOSS基类.查询掉落等级范围(boss标识, 实际难度, out 掉落下限, out 掉落上限);
        }

        equip.品质 = 7;
        // Random.Range on ints excludes the upper bound, hence the +1. The upper bound is also
        // lifted to at least the lower, so a range like 50..30 gives 50.
        equip.等级 = EquipData.限制装备等级(Random.Range(Mathf.Max(1, 掉落下限), Mathf.Max(Mathf.Max(1, 掉落下限), 掉落上限) + 1));
        equip.生成随机装备数值(false);

        bool 已入库 = false;
        try
        {
            // A throw while stashing counts the same as not being stored, and the item is then put
            // on the ground.
            已入库 = GamePlay.Instance.库存管理 != null && GamePlay.Instance.库存管理.拾取物品入库并按条件出售(equipObj);
        }
        catch
        {
            已入库 = false;
        }

        if (!已入库 && 层级.Instance != null && 层级.Instance.掉落层 != null)
        {
            Vector3 dropPos = base.transform.position;
            // Drops are placed at the boss's position. A boss above y=2 has its item moved down to
            // y=−2.7.
            if (dropPos.y > 2f)
            {
                dropPos.y = -2.7f;
            }

            equipObj.transform.SetParent(层级.Instance.掉落层);
            equipObj.transform.position = dropPos;
        }

        if (实际难度 >= 5)
        {
            GameObject 额外宝箱 = 获取传奇额外宝箱预制体(实际难度);
            if (额外宝箱 != null)
            {
                掉落宝箱物品(额外宝箱, 1 + 诸神黄昏词条辅助.获取丰饶额外宝箱());
            }
        }

        // True means an item was created, whether or not it went into storage; the caller then
        // skips the generic drop and chest.
        return true;
    }

    private static string 推断传奇BOSS标识_兼容旧预制体(Monster bossMonster)
    {
        if (bossMonster == null)
        {
            return "龙";
        }

        // Matches against "Cname|name" in a fixed order, and the first hit wins. A null monster or
        // an unmatched name gives "龙".
        string raw = bossMonster.Cname + "|" + bossMonster.name;
        if (raw.Contains("悲伤小丑") || raw.Contains("小丑"))
        {
            return "小丑";
        }

        if (raw.Contains("毒蛛王"))
        {
            return "毒蛛王";
        }
        if (raw.Contains("深红女爵"))
        {
            return "深红女爵";
        }
        if (raw.Contains("虚空之主"))
        {
            return "虚空之主";
        }
        if (raw.Contains("恐怖小鹿") || raw.Contains("小鹿"))
        {
            return "恐怖小鹿";
        }
        if (raw.Contains("巫女"))
        {
            return "巫女";
        }
        if (raw.Contains("医生"))
        {
            return "医生";
        }
        return "龙";
    }

    private static bool 是传奇BOSS击杀目标(Monster bossMonster, 传奇BOSS基类 传奇Boss脚本)
    {
        // Graveyard bosses are never targets. A script or the 是传奇BOSS flag is enough. A plain
        // challenge BOSS counts only if its combined name contains one of the listed names.
        if (外域管理.是古神墓地刷怪BOSS(bossMonster))
        {
            return false;
        }

        if (传奇Boss脚本 != null)
        {
            return true;
        }

        if (bossMonster == null)
        {
            return false;
        }

        if (bossMonster.是传奇BOSS)
        {
            return true;
        }

        if (!bossMonster.是挑战BOSS)
        {
            return false;
        }

        string raw = bossMonster.Cname + "|" + bossMonster.name;
        return raw.Contains("悲伤小丑")
            || raw.Contains("毒蛛王")
            || raw.Contains("深红女爵")
            || raw.Contains("虚空之主")
            || raw.Contains("恐怖小鹿")
            || raw.Contains("巫女")
            || raw.Contains("医生")
            || raw.Contains("大肌霸龙")
            || raw.Contains("龙王");
    }

    private static List<GameObject> 获取兼容传奇掉落池(套装管理 套装管理, string boss标识)
    {
        if (套装管理 == null)
        {
            return null;
        }

        // Each identifier from 推断传奇BOSS标识_兼容旧预制体 maps to one set. "龙" and any unknown value use
        // the 龙王 set.
        switch (boss标识)
        {
            case "小丑":
                return 套装管理.获取指定套装预制体(EquipBase.装备套装.小丑, 套装管理.小丑套装);
            case "毒蛛王":
                return 套装管理.获取指定套装预制体(EquipBase.装备套装.酒仙, 套装管理.酒仙套装);
            case "医生":
                return 套装管理.获取指定套装预制体(EquipBase.装备套装.符卡, 套装管理.符卡套装);
            case "深红女爵":
                return 套装管理.获取指定套装预制体(EquipBase.装备套装.剑圣, 套装管理.剑圣套装);
            case "虚空之主":
                return 套装管理.获取指定套装预制体(EquipBase.装备套装.愚者, 套装管理.愚者套装);
            case "巫女":
                return 套装管理.获取指定套装预制体(EquipBase.装备套装.恶魔, 套装管理.恶魔套装);
            case "恐怖小鹿":
                return 套装管理.获取指定套装预制体(EquipBase.装备套装.月亮, 套装管理.月亮套装);
            default:
                return 套装管理.获取指定套装预制体(EquipBase.装备套装.龙王, 套装管理.龙王套装);
        }
    }

    public long 获取有效最大生命()
    {
        // Effective max is the current layer, plus full middle layers, plus the final layer. For
        // true_maxHP 1000, 3 layers, a single-layer cap of 1000 and a final layer of 400, that is
        // 1000 + 2×1000 + 400 = 3400.
        long baseMax = Math.Max(1, true_maxHP);
        long totalLayers = Math.Max(0, 扩展生命剩余层数);
        if (totalLayers <= 0)
        {
            return Math.Max(1, baseMax);
        }

        long bonusLayerCount = Math.Max(0, totalLayers - 1);
        long bonusLayerSpace = bonusLayerCount * 扩展生命单层上限;
        long finalLayerHp = Math.Max(1, 扩展生命末层血量);
        return baseMax + bonusLayerSpace + finalLayerHp;
    }

    public long 获取显示用有效最大生命()
    {
        // A stored total, when set, takes priority over the sum worked out from the layers.
        if (扩展生命总上限 > 0)
        {
            return ClampToPositiveLong(扩展生命总上限);
        }

        return 获取有效最大生命();
    }

    public long 获取有效当前生命()
    {
        // Same layer sum as the max, but starting from current hp. With 2 layers left in the
        // example above, that is 1000 + 1000 + 400 = 2400.
        long currentHp = Math.Max(0, true_hp);
        long totalLayers = Math.Max(0, 扩展生命剩余层数);
        if (totalLayers <= 0)
        {
            return currentHp;
        }

        long bonusLayerCount = Math.Max(0, totalLayers - 1);
        long bonusLayerSpace = bonusLayerCount * 扩展生命单层上限;
        long finalLayerHp = Math.Max(1, 扩展生命末层血量);
        return currentHp + bonusLayerSpace + finalLayerHp;
    }

    public void 设置扩展有效最大生命(long 目标有效最大生命, bool 回满当前血量)
    {
        long validMax = ClampToPositiveLong(目标有效最大生命);
        扩展生命总上限 = validMax;
        // A target that fits in one layer is kept without layers: true_maxHP holds all of it.
        if (validMax <= 扩展生命单层上限)
        {
            true_maxHP = validMax;
            if (回满当前血量)
            {
                true_hp = validMax;
            }
            else
            {
                true_hp = ClampLong(true_hp, 0, validMax);
            }

            扩展生命剩余层数 = 0;
            扩展生命末层血量 = validMax;
            return;
        }

        // Otherwise the target is split into full layers plus a remainder. For example, 3400 with
        // a cap of 1000 gives a current layer of 1000, 3 queued layers and a final layer of 400.
        long totalLayers = validMax / 扩展生命单层上限;
        long remainder = validMax % 扩展生命单层上限;
        true_maxHP = 扩展生命单层上限;
        if (回满当前血量)
        {
            true_hp = true_maxHP;
        }
        else
        {
            true_hp = ClampLong(true_hp, 0, true_maxHP);
        }

        // An exact multiple has no partial layer. For example, 3000 gives 2 queued layers and a
        // full final layer, so the sum is still 1000 + 1000 + 1000.
        if (remainder == 0)
        {
            long bonusLayers = Math.Max(0, totalLayers - 1);
            扩展生命剩余层数 = bonusLayers > int.MaxValue ? int.MaxValue : (int)bonusLayers;
            扩展生命末层血量 = 扩展生命单层上限;
            return;
        }

        // The layer count is capped at int.MaxValue because the field is an int.
        扩展生命剩余层数 = totalLayers > int.MaxValue ? int.MaxValue : (int)totalLayers;
        扩展生命末层血量 = remainder;
    }

    public void 回满扩展生命()
    {
        // The bonus is always 0 here, so the refill is just the stored total or the plain max.
        int extraMax = 0;
        if (扩展生命总上限 > 0)
        {
            long target = ClampToPositiveLong(扩展生命总上限 + extraMax);
            设置扩展有效最大生命(target, true);
            return;
        }

        long baseTarget = ClampToPositiveLong(Math.Max(1, true_maxHP) + extraMax);
        true_hp = baseTarget;
    }

    public void 以当前生命上限重置扩展层()
    {
        // Drops all queued layers and makes the current max the whole total, keeping hp within it.
        long singleLayerMax = Math.Max(1, true_maxHP);
        扩展生命总上限 = singleLayerMax;
        扩展生命剩余层数 = 0;
        扩展生命末层血量 = singleLayerMax;
        true_maxHP = singleLayerMax;
        true_hp = ClampLong(true_hp, 0, true_maxHP);
    }

    private bool 尝试消耗扩展生命层()
    {
        if (扩展生命剩余层数 <= 0)
        {
            return false;
        }

        扩展生命剩余层数 -= 1;
        // The counter counts down before the refill. Each step refills a full layer until the
        // count reaches 0, and that last step loads the partial final layer. In the 3400 example
        // the refills go 1000, 1000, 400.
        long nextLayerMax = 扩展生命剩余层数 <= 0 ? Math.Max(1, 扩展生命末层血量) : 扩展生命单层上限;
        true_maxHP = nextLayerMax;
        true_hp = nextLayerMax;
        return true;
    }
    protected static int ClampToIntSafe(long value)
    {
        // Saturates to the int range instead of wrapping.
        if (value > int.MaxValue) return int.MaxValue;
        if (value < int.MinValue) return int.MinValue;
        return (int)value;
    }

    /// <summary>
    /// 安全加法：两个 long 相加不溢出。
    /// 如果会超出 long 范围则返回 long.MaxValue/long.MinValue。
    /// </summary>
    public static long SafeAddInt(long a, long b)
    {
        // 溢出检测
        if (b > 0 && a > long.MaxValue - b) return long.MaxValue;
        // For example, long.MaxValue−5 plus 10 returns long.MaxValue, and a negative overflow
        // returns long.MinValue.
        if (b < 0 && a < long.MinValue - b) return long.MinValue;
        return a + b;
    }

    public static long ClampCombatStat(long value, long minimum = 0)
    {
        // A negative minimum is treated as 0, so the result is never negative.
        long safeMinimum = Math.Max(0, minimum);
        return value < safeMinimum ? safeMinimum : value;
    }

    public static long SafeAddStat(long current, long delta, long minimum = 0)
    {
        // The current value is clamped before the add and the result is clamped again after. For
        // example, current −50 plus 20 with minimum 0 gives 20.
        return ClampCombatStat(SafeAddInt(ClampCombatStat(current, minimum), delta), minimum);
    }

    /// <summary>
    /// 安全乘法：将 float 乘数与 long 相乘后返回 long，避免中间值溢出。
    /// </summary>
    protected long SafeMulInt(long baseVal, float multiplier)
    {
        // The product is computed in double and rounded away from zero. NaN and infinity become 0,
        // and results past the long range saturate.
        return 安全四舍五入到Long((double)baseVal * multiplier);
    }

    /// <summary>
    /// 护盾值上下限：0 ~ 2,000,000,000
    /// </summary>
    public static long Clamp护盾(long value)
    {
        // 护盾上限 is the upper cap; negative values become 0.
        if (value < 0) return 0;
        if (value > 护盾上限) return 护盾上限;
        return value;
    }

    /// <summary>
    /// 安全四舍五入：将 double 四舍五入后转换为 int，防止溢出。
    /// </summary>
    public static int 安全四舍五入到Int(double value)
    {
        // NaN and infinity give 0. Midpoints round away from zero, so 2.5 becomes 3 and −2.5
        // becomes −3, then the result is clamped to int.
        if (double.IsNaN(value) || double.IsInfinity(value)) return 0;
        return ClampToIntSafe((long)System.Math.Round(value, System.MidpointRounding.AwayFromZero));
    }

    public static long 安全四舍五入到Long(double value)
    {
        if (double.IsNaN(value) || double.IsInfinity(value)) return 0;
        // (double)long.MaxValue is 2^63, so >= catches every double past the long range before the
        // cast.
        if (value >= long.MaxValue) return long.MaxValue;
        if (value <= long.MinValue) return long.MinValue;
        return (long)System.Math.Round(value, System.MidpointRounding.AwayFromZero);
    }

    public static double 获取安全平均值(long a, long b)
    {
        // Converting to double before adding keeps the sum from overflowing, at the cost of
        // precision on very large values.
        return ((double)a + (double)b) * 0.5d;
    }

    public static long 获取安全平均整数(long a, long b)
    {
        // The sum saturates, then integer division truncates toward zero. For example, (3, 4)
        // gives 3 and (−3, −4) gives −3.
        return SafeAddInt(a, b) / 2;
    }

    public static int 获取安全平均整数(int a, int b)
    {
        return ClampToIntSafe(获取安全平均整数((long)a, (long)b));
    }

    public static long 安全随机整数包含上限(long minInclusive, long maxInclusive)
    {
        // Bounds may come in either order. If the span overflows, as with long.MinValue to
        // long.MaxValue, range wraps to 1 or less and minValue is returned.
        long minValue = Math.Min(minInclusive, maxInclusive);
        long maxValue = Math.Max(minInclusive, maxInclusive);
        if (minValue == maxValue)
        {
            return minValue;
        }

        long range = maxValue - minValue + 1L;
        if (range <= 1L)
        {
            return minValue;
        }

        double randomValue = UnityEngine.Random.value;
        // Random.value can return exactly 1, which is mapped to the last offset. For 5..8 the
        // range is 4, so a value of 0.6 gives offset 2 and a result of 7.
        long offset = randomValue >= 1d ? (range - 1L) : (long)(randomValue * range);
        return SafeAddInt(minValue, offset);
    }

    public static int 安全随机整数包含上限(int minInclusive, int maxInclusive)
    {
        return ClampToIntSafe(安全随机整数包含上限((long)minInclusive, (long)maxInclusive));
    }

    public static string 格式化非负整数显示(double value)
    {
        if (double.IsNaN(value) || double.IsInfinity(value)) return "0";
        // Rounds up rather than truncating, and negatives show as 0. For example, 2.1 shows "3"
        // and −0.5 shows "0".
        long truncated = (long)System.Math.Ceiling(value);
        if (truncated < 0) truncated = 0;
        return truncated.ToString();
    }
}
