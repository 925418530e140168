public partial class EquipBase : EquipData {
    /// <summary>
    /// Builds the special entries in up to three stages that fill 词条列表. For weapons, it first adds
    /// the first legendary fixed entry that 尝试创建词条 accepts, then the initial entry. Then, unless
    /// 跳过随机词条 is set, it may roll one random positive entry and may add negatives. 最新词条 only tracks
    /// whether any entry was added; its value is used only as a null check.
    /// </summary>
    private void 生成特殊词条(bool 跳过随机词条) {
        EquipBase equipBase = this;
        // The list is null-checked again after 确保词条容器, so the entry reads of 词条列表[Count - 1] below
        // never run on a null list.
        equipBase.确保词条容器();
        if (equipBase.词条列表 == null) {
            equipBase.词条列表 = new System.Collections.Generic.List<词条base>();
        }
        词条base 最新词条 = null;
        if (equipBase.类型 == EquipBase.装备类型.武器) {
            System.Collections.Generic.List<global::UnityEngine.GameObject> 传奇词条池 = equipBase.获取传奇固定词条池();
            if (传奇词条池 != null && 传奇词条池.Count > 0) {
                // Walks the legendary pool in order and stops at the first prefab that 尝试创建词条
                // accepts, so at most one legendary entry is added here.
                for (int i = 0; i < 传奇词条池.Count; i++) {
                    if (equipBase.尝试创建词条(传奇词条池[i], false, true, false)) {
                        // After a successful 尝试创建词条, the new entry is read as the last element of
                        // 词条列表.
                        最新词条 = equipBase.词条列表[equipBase.词条列表.Count - 1];
                        break;
                    }
                }
            }
        }

        if (equipBase.尝试添加初始词条()) {
            最新词条 = equipBase.词条列表[equipBase.词条列表.Count - 1];
        }

        if (!跳过随机词条) {
            // Weapons always get a chance at a random entry. Other types get one only when neither
            // the legendary nor the initial step produced an entry.
            if (equipBase.类型 == EquipBase.装备类型.武器 || 最新词条 == null) {
                // The chance grows linearly with quality and is compared against Random.value in
                // [0,1]. For example, 品质 1 gives 0.3 and 品质 3 gives 0.9. From 品质 4 on, the value
                // is at least 1.2, so the roll always succeeds.
                float 触发概率 = 0.3f * (float)equipBase.品质;
                if (global::UnityEngine.Random.value < 触发概率) {
                    // Only 武器, 副手 and 饰品 have branches; any other type makes no random pick even
                    // when the roll succeeds.
                    switch (equipBase.类型) {
                        case EquipBase.装备类型.武器: {
                                System.Collections.Generic.List<global::UnityEngine.GameObject> 武器词条池 = equipBase.获取武器通用词条池();
                                global::UnityEngine.GameObject gameObject = 从词条池随机选取(武器词条池, true);
                                if (equipBase.尝试创建词条(gameObject, true, false, true)) {
                                    最新词条 = equipBase.词条列表[equipBase.词条列表.Count - 1];
                                }

                                break;
                            }
                        case EquipBase.装备类型.副手: {
                                // A missing GamePlay instance or drop config becomes a null pool
                                // passed to 过滤词条池, rather than a null dereference here.
                                装备掉率配置 副手掉率 = GamePlay.Instance != null ? GamePlay.Instance.掉率配置 : null;
                                System.Collections.Generic.List<global::UnityEngine.GameObject> 副手词条池 = 过滤词条池((副手掉率 != null) ? 副手掉率.获取词条池_副手() : null, EquipBase.装备类型.副手, "副手");
                                作弊模式补充测试词条(副手词条池, EquipBase.装备类型.副手);
                                global::UnityEngine.GameObject gameObject2 = 从词条池随机选取(副手词条池, true);
                                if (equipBase.尝试创建词条(gameObject2, true, false, true)) {
                                    最新词条 = equipBase.词条列表[equipBase.词条列表.Count - 1];
                                }

                                break;
                            }
                        case EquipBase.装备类型.饰品: {
                                装备掉率配置 饰品掉率 = GamePlay.Instance != null ? GamePlay.Instance.掉率配置 : null;
                                System.Collections.Generic.List<global::UnityEngine.GameObject> 饰品词条池 = 过滤词条池((饰品掉率 != null) ? 饰品掉率.获取词条池_饰品() : null, EquipBase.装备类型.饰品, "饰品");
                                作弊模式补充测试词条(饰品词条池, EquipBase.装备类型.饰品);
                                global::UnityEngine.GameObject gameObject3 = 从词条池随机选取(饰品词条池, true);
                                if (equipBase.尝试创建词条(gameObject3, true, false, true)) {
                                    最新词条 = equipBase.词条列表[equipBase.词条列表.Count - 1];
                                }
                                break;
                            }
                    }
                }
            }
        }

        if (!跳过随机词条) {
            // Iterates over a snapshot array because 尝试追加一个负面词条 can add entries to 词条列表 while the
            // loop is running.
            词条base[] array = equipBase.词条列表.ToArray();
            foreach (词条base 正面词条 in array) {
                equipBase.尝试追加一个负面词条(正面词条);
            }
        }
    }
    /// <summary>
    /// Only an entry named 词条_增加负面 can trigger a negative. Its 属性增伤百分比, clamped to [0,1], is used
    /// as the chance. For example, 0.25 adds one negative when Random.value is at most 0.25, while
    /// 0 or a negative value never triggers.
    /// </summary>
    private void 尝试追加一个负面词条(词条base 正面词条) {
        if (正面词条 == null || 正面词条.词条名称 != "词条_增加负面") {
            return;
        }

        float 触发概率 = UnityEngine.Mathf.Clamp01(正面词条.属性增伤百分比);
        if (!(触发概率 <= 0f) && !(global::UnityEngine.Random.value > 触发概率)) {
            获取负面buff(false);
        }
    }
    /// <summary>
    /// A count-driven variant of special entry generation. It targets max(1, 品质) entries in total,
    /// so quality 0 or below still aims for one. Legendary entries are added until the target is
    /// reached, then the initial entry. Random positives fill the remaining slots, with an optional
    /// negative inserted between two fill passes.
    /// </summary>
    private void 按品质生成总词条(bool 跳过随机词条) {
        确保词条容器();
        int 目标词条数 = UnityEngine.Mathf.Max(1, 品质);
        if (词条列表 == null) {
            词条列表 = new System.Collections.Generic.List<词条base>();
        }

        if (!跳过随机词条 && 类型 == 装备类型.武器) {
            System.Collections.Generic.List<global::UnityEngine.GameObject> list = 获取传奇固定词条池();
            if (list != null && list.Count > 0) {
                for (int i = 0; i < list.Count; i++) {
                    // Checked before each legendary creation, so a low-quality weapon takes only
                    // as many legendary entries as its target allows. For example, 品质 2 with a
                    // 4-entry pool stops after the total reaches 2.
                    if (获取当前词条总数() >= 目标词条数) {
                        break;
                    }

                    尝试创建词条(list[i], false, true, false);
                }
            }
        }

        // Runs whether or not random entries are skipped, so the initial entry can push the total
        // past the target.
        尝试添加初始词条();
        if (!跳过随机词条) {
            int 尝试次数 = 0;
            // Caps each fill loop at max(target × 20, 40) passes, for example 40 for 品质 1 and 100
            // for 品质 5. The loop also ends as soon as 尝试添加随机正面词条 reports failure.
            int 最大尝试次数 = UnityEngine.Mathf.Max(目标词条数 * 20, 40);
            while (获取当前词条总数() < 目标词条数 && 尝试次数 < 最大尝试次数 && 尝试添加随机正面词条()) {
                尝试次数++;
            }
            if (获取当前词条总数() < 目标词条数) {
                // A negative is only attempted while slots remain, and it is drawn from the
                // 词条_增加负面 entry's chance inside 尝试增加负面词条.
                尝试增加负面词条(目标词条数);
            }
            // The counter is reset so the second fill pass gets its own full budget to cover any
            // slot the negative step did not take.
            尝试次数 = 0;
            while (获取当前词条总数() < 目标词条数 && 尝试次数 < 最大尝试次数 && 尝试添加随机正面词条()) {
                尝试次数++;
            }
        }
    }
    /// <summary>
    /// Rebuilds a weapon's entries from scratch. If the weapon name has a legendary fixed list,
    /// every non-null prefab in that list replaces the current entries and the method returns.
    /// Otherwise one random entry comes from the filtered general weapon pool, with a 20% chance of
    /// an extra exclusive entry.
    /// </summary>
    public void 获取武器buff() {
        装备掉率配置 装备掉率 = GamePlay.Instance.掉率配置;
        System.Collections.Generic.List<UnityEngine.GameObject> 武器通用池 = 过滤词条池(装备掉率 != null ? 装备掉率.获取词条池_武器(this.武器) : null, EquipBase.装备类型.武器,"武器");
        作弊模式补充测试词条(武器通用池, EquipBase.装备类型.武器);
        确保词条容器();
        // Uses null-conditional access, so a missing GamePlay instance or legendary config yields
        // a null pool and falls through to the general pool.
        System.Collections.Generic.List<UnityEngine.GameObject> 固定词条池 = 过滤词条池(GamePlay.Instance?.传奇武器词条配置?.获取固定词条(this.装备名字), EquipBase.装备类型.武器, "传奇武器固定");
        if (固定词条池 != null && 固定词条池.Count > 0) {
            // Clearing happens only after a non-empty fixed pool is confirmed, so an empty pool
            // never wipes existing entries.
            this.词条列表.Clear();
            foreach (UnityEngine.GameObject 词条预制体 in 固定词条池) {
                if (词条预制体 == null) {
                    continue;
                }

                创建词条实例(词条预制体, true, false);
            }

            return;
        }

        // The general pool is built before the fixed-pool check, but it is only needed from here
        // on.
        if (武器通用池 == null || 武器通用池.Count == 0) {
            UnityEngine.Debug.LogWarning("[EquipBase] 场景词条池为空，无法生成武器词条：" + this.装备名字);
            return;
        }

        int 随机索引 = UnityEngine.Random.Range(0, 武器通用池.Count);
        // Clearing is deferred until a pick is certain, so an empty pool leaves the old entries in
        // place and only logs a warning.
        this.词条列表.Clear();
        创建词条实例(武器通用池[随机索引], false, false);
        if (UnityEngine.Random.value < 0.2f) {
            获取额外专属词条();
        }
    }
    /// <summary>
    /// Adds one random entry from the weapon-exclusive pool. If that filtered pool is null or
    /// empty, it falls back to the general weapon pool. If both are empty, nothing is added. It
    /// does not clear 词条列表, so the entry is added on top of whatever 获取武器buff created.
    /// </summary>
    public void 获取额外专属词条() {
        装备掉率配置 装备掉率 = GamePlay.Instance.掉率配置;
        System.Collections.Generic.List<UnityEngine.GameObject> 专属词条池 =
 过滤词条池(装备掉率 != null ? 装备掉率.获取词条池_武器专属(this.武器) : null, EquipBase.装备类型.武器, "武器专属");
        if (专属词条池 == null || 专属词条池.Count == 0)
            专属词条池 = 过滤词条池(装备掉率 != null ? 装备掉率.获取词条池_武器(this.武器) : null, EquipBase.装备类型.武器, "武器通用回退");
        if (专属词条池 != null && 专属词条池.Count > 0) {
            int 随机索引 = UnityEngine.Random.Range(0, 专属词条池.Count);
            创建词条实例(专属词条池[随机索引], false, false);
        }
    }
    /// <summary>
    /// Picks one negative uniformly from the unfiltered negative pool and does nothing if the pool
    /// is missing or empty. Unlike the accessory and off-hand methods, it does not clear 词条列表. 随机
    /// is passed straight through as the third argument of 创建词条实例.
    /// </summary>
    public void 获取负面buff(bool 随机 = false) {
        装备掉率配置 装备掉率 = GamePlay.Instance.掉率配置;
        System.Collections.Generic.List<UnityEngine.GameObject> 负面词条池 = 装备掉率 != null ? 装备掉率.获取词条池_负面() : null;
        if (负面词条池 == null || 负面词条池.Count == 0) {
            return;
        }

        int 随机索引 = UnityEngine.Random.Range(0, 负面词条池.Count);
        创建词条实例(负面词条池[随机索引], false, 随机);
    }
    /// <summary>
    /// Replaces all entries with one uniformly chosen accessory entry. The list is cleared only
    /// when the filtered pool is non-empty, so an empty pool keeps the current entries.
    /// </summary>
    public void 获取饰品buff() {
        装备掉率配置 装备掉率 = GamePlay.Instance.掉率配置;
        System.Collections.Generic.List<UnityEngine.GameObject> 饰品词条池 = 过滤词条池(装备掉率 != null ? 装备掉率.获取词条池_饰品() : null, EquipBase.装备类型.饰品, "饰品");
        作弊模式补充测试词条(饰品词条池, EquipBase.装备类型.饰品);
        确保词条容器();
        if (饰品词条池 == null || 饰品词条池.Count == 0) {
            return;
        }

        int 随机索引 = UnityEngine.Random.Range(0, 饰品词条池.Count);
        this.词条列表.Clear();
        创建词条实例(饰品词条池[随机索引], false, false);
    }
    /// <summary>
    /// Off-hand counterpart of 获取饰品buff, with the same clear-only-when-a-pick-exists rule.
    /// </summary>
    public void 获取护盾buff() {
        装备掉率配置 装备掉率 = GamePlay.Instance.掉率配置;
        System.Collections.Generic.List<UnityEngine.GameObject> 副手词条池 = 过滤词条池(装备掉率 != null ? 装备掉率.获取词条池_副手() : null, EquipBase.装备类型.副手, "副手");
        作弊模式补充测试词条(副手词条池, EquipBase.装备类型.副手);
        确保词条容器();
        if (副手词条池 != null && 副手词条池.Count != 0) {
            int 随机索引 = UnityEngine.Random.Range(0, 副手词条池.Count);
            this.词条列表.Clear();
            创建词条实例(副手词条池[随机索引], false, false);
        }
    }

    /// <summary>
    /// Adds one negative toward the target total and returns true only if the entry count actually
    /// rose. It gives up early when 词条列表 is empty or the target is already met. It also gives up
    /// when no 词条_增加负面 entry exists, or when that entry's clamped chance is zero or misses the
    /// roll.
    /// </summary>
    private bool 尝试增加负面词条(int 目标总词条数) {
        if (词条列表 == null || this.词条列表.Count == 0) {
            return false;
        }

        int 当前总词条数 = 获取当前词条总数();
        if (当前总词条数 >= 目标总词条数) {
            return false;
        }

        词条base 优先负面词条 = null;
        // Only the first 词条_增加负面 in list order is used; any later ones are ignored.
        for (int i = 0; i < this.词条列表.Count; i++) {
            词条base 词条 = this.词条列表[i];
            if (词条 != null && 词条.词条名称 == "词条_增加负面") {
                优先负面词条 = 词条;
                break;
            }
        }

        if (优先负面词条 == null) {
            return false;
        }

        float 触发概率 = UnityEngine.Mathf.Clamp01(优先负面词条.属性增伤百分比);
        if (触发概率 <= 0f) {
            return false;
        }

        if (UnityEngine.Random.value > 触发概率) {
            return false;
        }

        // Success is measured by comparing the totals before and after, not assumed from the call,
        // because 获取负面buff can add nothing when the negative pool is empty.
        int before = 获取当前词条总数();
        获取负面buff(true);
        return 获取当前词条总数() > before;
    }
    /// <summary>
    /// Boosts the strongest positive non-medal entry by the best medal's multiplier and records
    /// that entry's name in the medal's 属性关键词. For example, a 词条_金牌 with 自定义浮点一 = 1.5 turns an
    /// entry with 属性增伤百分比 0.2 into 0.3.
    /// </summary>
    private void 应用勋章词条强化() {
        if (词条列表 == null || this.词条列表.Count == 0) {
            return;
        }

        词条base 勋章词条 = 获取最高勋章词条();
        if (勋章词条 == null) {
            return;
        }

        float 倍率 = UnityEngine.Mathf.Max(1f, 勋章词条.自定义浮点一);
        // 获取最高勋章词条 only returns a medal whose multiplier is above 1. This check repeats that rule
        // before scaling.
        if (倍率 <= 1f) {
            return;
        }

        词条base 可强化词条 = 获取可强化词条(勋章词条);
        if (可强化词条 == null) {
            return;
        }

        if (!string.IsNullOrEmpty(可强化词条.词条名称)) {
            勋章词条.属性关键词 = 可强化词条.词条名称;
        }

        应用词条倍率(可强化词条, 倍率);
    }
    /// <summary>
    /// Finds the medal entry (gold, silver or bronze) with the largest 自定义浮点一. Because the running
    /// best starts at 1 and the comparison is strict, a medal at 1 or below is never returned. When
    /// two medals tie, the first in list order is kept.
    /// </summary>
    private 词条base 获取最高勋章词条() {
        词条base 最佳词条 = null;
        float 最佳倍率 = 1f;
        for (int i = 0; i < this.词条列表.Count; i++) {
            词条base 词条 = this.词条列表[i];
            if (词条 == null || !是勋章词条(词条)) {
                continue;
            }

            float 当前倍率 = UnityEngine.Mathf.Max(1f, 词条.自定义浮点一);
            if (当前倍率 > 最佳倍率) {
                最佳倍率 = 当前倍率;
                最佳词条 = 词条;
            }
        }

        return 最佳词条;
    }
    /// <summary>
    /// Chooses the positive, non-medal entry with the highest 计算词条强度. The running maximum starts at
    /// 0 and the comparison is strict, so an entry whose fields are all zero is never chosen. When
    /// two entries tie, the first in list order is kept.
    /// </summary>
    private 词条base 获取可强化词条(词条base 勋章词条) {
        词条base 最强词条 = null;
        float 最高强度 = 0f;
        for (int i = 0; i < this.词条列表.Count; i++) {
            词条base 词条 = this.词条列表[i];
            if (词条 == null || 词条 == 勋章词条 || 是勋章词条(词条) || !词条.正面词条) {
                continue;
            }

            float 当前强度 = 计算词条强度(词条);
            if (当前强度 > 最高强度) {
                最高强度 = 当前强度;
                最强词条 = 词条;
            }
        }

        return 最强词条;
    }
    private static bool 是勋章词条(词条base 词条) {
        if (词条 == null) {
            return false;
        }

        return 词条.词条名称 == "词条_金牌"
            || 词条.词条名称 == "词条_银牌"
            || 词条.词条名称 == "词条_铜牌";
    }
    /// <summary>
    /// An entry's strength is the largest absolute value among five numeric fields. For example,
    /// 属性增伤百分比 −0.4 and 额外获得数量 3 give a strength of 3, so fields in different units are compared
    /// directly.
    /// </summary>
    private static float 计算词条强度(词条base 词条) {
        if (词条 == null) {
            return 0f;
        }

        float 最大值 = 0f;
        最大值 = UnityEngine.Mathf.Max(最大值, UnityEngine.Mathf.Abs(词条.属性增伤百分比));
        最大值 = UnityEngine.Mathf.Max(最大值, UnityEngine.Mathf.Abs(词条.自定义浮点一));
        最大值 = UnityEngine.Mathf.Max(最大值, UnityEngine.Mathf.Abs(词条.自定义浮点二));
        最大值 = UnityEngine.Mathf.Max(最大值, UnityEngine.Mathf.Abs(词条.吸血衰减率));
        最大值 = UnityEngine.Mathf.Max(最大值, UnityEngine.Mathf.Abs(词条.额外获得数量));
        return 最大值;
    }
    /// <summary>
    /// Multiplies the four float fields in place. 额外获得数量 is scaled only when it is positive,
    /// rounded with Mathf.RoundToInt and floored at 1. For example, 3 × 1.4 = 4.2 becomes 4, and 1
    /// × 1.2 becomes 1.
    /// </summary>
    private static void 应用词条倍率(词条base 词条, float 倍率) {
        if (词条 == null || 倍率 <= 1f) {
            return;
        }

        词条.属性增伤百分比 *= 倍率;
        词条.吸血衰减率 *= 倍率;
        词条.自定义浮点一 *= 倍率;
        词条.自定义浮点二 *= 倍率;
        if (词条.额外获得数量 > 0) {
            词条.额外获得数量 = UnityEngine.Mathf.Max(1, UnityEngine.Mathf.RoundToInt(词条.额外获得数量 * 倍率));
        }
    }
    /// <summary>
    /// Adds one base attribute using the level-1 range rather than the current level's range.
    /// </summary>
    private void 获取额外数值() {
        补齐一个未激活基础属性(false);
    }

    /// <summary>
    /// Must list the same seven mastery types as 获取掌握类属性池, since weighting and mastery top-up
    /// depend on both.
    /// </summary>
    private bool 是否掌握类属性(EquipBase.属性类型 属性) {
        switch (属性) {
            case 属性类型.火焰掌握:
            case 属性类型.冰霜掌握:
            case 属性类型.神圣掌握:
            case 属性类型.黑暗掌握:
            case 属性类型.雷电掌握:
            case 属性类型.毒掌握:
            case 属性类型.宠物掌握:
                return true;
            default:
                return false;
        }
    }

    private System.Collections.Generic.List<EquipBase.属性类型> 获取掌握类属性池() {
        System.Collections.Generic.List<EquipBase.属性类型> 属性池 = new System.Collections.Generic.List<EquipBase.属性类型>();
        属性池.Add(EquipBase.属性类型.火焰掌握);
        属性池.Add(EquipBase.属性类型.冰霜掌握);
        属性池.Add(EquipBase.属性类型.神圣掌握);
        属性池.Add(EquipBase.属性类型.黑暗掌握);
        属性池.Add(EquipBase.属性类型.雷电掌握);
        属性池.Add(EquipBase.属性类型.毒掌握);
        属性池.Add(EquipBase.属性类型.宠物掌握);
        return 属性池;
    }

    /// <summary>
    /// Zeroes the stored value of one attribute. Attributes reported intrinsic to the prefab are
    /// left untouched, so callers cannot wipe them even by mistake. Damage attributes zero both
    /// their minimum and maximum.
    /// </summary>
    private void 清空属性值(EquipBase.属性类型 属性) {
        if (属性是否为预制体固有(属性)) return;
        switch (属性) {
            case EquipBase.属性类型.物理伤害:
                this.最小物理伤害 = 0L;
                this.最大物理伤害 = 0L;
                break;
            case EquipBase.属性类型.魔法伤害:
                this.最小魔法伤害 = 0L;
                this.最大魔法伤害 = 0L;
                break;
            case EquipBase.属性类型.防御:
                this.防御 = 0L;
                break;
            case EquipBase.属性类型.移动速度:
                this.移动速度 = 0f;
                break;
            case EquipBase.属性类型.暴击概率:
                this.暴击概率 = 0f;
                break;
            case EquipBase.属性类型.暴击伤害:
                this.暴击伤害 = 0f;
                break;
            case EquipBase.属性类型.闪避率:
                this.闪避率 = 0f;
                break;
            case EquipBase.属性类型.火焰掌握:
                this.火焰掌握 = 0L;
                break;
            case EquipBase.属性类型.冰霜掌握:
                this.冰霜掌握 = 0L;
                break;
            case EquipBase.属性类型.神圣掌握:
                this.神圣掌握 = 0L;
                break;
            case EquipBase.属性类型.黑暗掌握:
                this.黑暗掌握 = 0L;
                break;
            case EquipBase.属性类型.雷电掌握:
                this.雷电掌握 = 0L;
                break;
            case EquipBase.属性类型.毒掌握:
                this.毒掌握 = 0L;
                break;
            case EquipBase.属性类型.宠物掌握:
                this.宠物掌握 = 0L;
                break;
            case EquipBase.属性类型.吸血:
                this.吸血 = 0L;
                break;
            case EquipBase.属性类型.反弹伤害:
                this.反弹伤害 = 0L;
                break;
            case EquipBase.属性类型.hp:
                this.hp = 0L;
                break;
            case EquipBase.属性类型.hp回复:
                this.hp回复 = 0L;
                break;
            case EquipBase.属性类型.mp:
                this.mp = 0L;
                break;
            case EquipBase.属性类型.mp回复:
                this.mp回复 = 0L;
                break;
            case EquipBase.属性类型.冷却缩减:
                this.冷却缩减 = 0f;
                break;
        }
    }

    /// <summary>
    /// Shuffles the list in place with a Fisher–Yates pass. Each position i, from the end, swaps
    /// with a random index in [0, i]; the integer Random.Range excludes its upper bound, hence i +
    /// 1.
    /// </summary>
    private void 打乱属性列表(System.Collections.Generic.List<EquipBase.属性类型> 属性列表) {
        if (属性列表 == null || 属性列表.Count <= 1) {
            return;
        }

        for (int i = 属性列表.Count - 1; i > 0; i--) {
            int 交换索引 = UnityEngine.Random.Range(0, i + 1);
            EquipBase.属性类型 临时值 = 属性列表[i];
            属性列表[i] = 属性列表[交换索引];
            属性列表[交换索引] = 临时值;
        }
    }

    /// <summary>
    /// Lower numbers are cleared first by 限制基础属性条数. Damage, defence, hp and mp rank high only on
    /// equipment types where they are the main stat. For example, 物理伤害 scores 1000 on a non-staff
    /// weapon but 50 anywhere else.
    /// </summary>
    private int 获取属性保留优先级(EquipBase.属性类型 属性) {
        switch (属性) {
            case 属性类型.物理伤害:
                return this.类型 == 装备类型.武器 && !视为法杖类装备() ? 1000 : 50;
            case 属性类型.魔法伤害:
                return 视为法杖类装备() ? 1000 : 80;
            case 属性类型.防御:
                return this.类型 == 装备类型.衣服
                    || this.类型 == 装备类型.裤子
                    || this.类型 == 装备类型.头盔
                    || this.类型 == 装备类型.副手
                    ? 900
                    : 120;
            case 属性类型.hp:
                return this.类型 == 装备类型.衣服
                    || this.类型 == 装备类型.裤子
                    || this.类型 == 装备类型.头盔
                    || this.类型 == 装备类型.饰品
                    ? 700
                    : 140;
            case 属性类型.mp:
                return 视为法杖类装备() || this.类型 == 装备类型.饰品 ? 650 : 130;
            case 属性类型.火焰掌握:
            case 属性类型.冰霜掌握:
            case 属性类型.神圣掌握:
            case 属性类型.黑暗掌握:
            case 属性类型.雷电掌握:
            case 属性类型.毒掌握:
            case 属性类型.宠物掌握:
                return 500;
            case 属性类型.吸血:
            case 属性类型.反弹伤害:
                return 320;
            case 属性类型.移动速度:
                return 260;
            case 属性类型.暴击概率:
            case 属性类型.暴击伤害:
            case 属性类型.冷却缩减:
                return 220;
            case 属性类型.闪避率:
                return 180;
            case 属性类型.hp回复:
            case 属性类型.mp回复:
                return 160;
            default:
                return 100;
        }
    }

    /// <summary>
    /// Trims active base attributes down to 最大条数 by clearing the lowest-priority ones. A
    /// non-positive limit disables trimming.
    /// </summary>
    private void 限制基础属性条数(int 最大条数) {
        if (最大条数 <= 0) {
            return;
        }

        System.Collections.Generic.List<EquipBase.属性类型> 已生效属性 = new System.Collections.Generic.List<EquipBase.属性类型>();
        System.Array 所有属性 = System.Enum.GetValues(typeof(EquipBase.属性类型));
        for (int i = 0; i < 所有属性.Length; i++) {
            EquipBase.属性类型 属性 = (EquipBase.属性类型)所有属性.GetValue(i);
            if (是否属性已生效(属性)) {
                已生效属性.Add(属性);
            }
        }

        if (已生效属性.Count <= 最大条数) {
            return;
        }

        // Sorts in ascending priority, with ties broken by the enum's integer value, so the order
        // is deterministic. For example, on a helmet, 闪避率 (180) is cleared before 暴击概率 (220),
        // which goes before 防御 (900).
        已生效属性.Sort(delegate (EquipBase.属性类型 左, EquipBase.属性类型 右) {
            int 比较结果 = 获取属性保留优先级(左).CompareTo(获取属性保留优先级(右));
            return 比较结果 != 0 ? 比较结果 : ((int)左).CompareTo((int)右);
        });

        // Intrinsic attributes are skipped without using up the quota. The loop can therefore end
        // with fewer attributes cleared than 待清空数量 if most of the low-priority ones are intrinsic.
        int 待清空数量 = 已生效属性.Count - 最大条数;
        for (int i = 0; i < 已生效属性.Count && 待清空数量 > 0; i++) {
            if (属性是否为预制体固有(已生效属性[i])) continue;
            清空属性值(已生效属性[i]);
            待清空数量--;
        }
    }

    /// <summary>
    /// For quality 7 and above, with an 80% chance, tops mastery attributes up to a random target
    /// of 1 or 2. Each missing mastery replaces a random active non-mastery, non-intrinsic
    /// attribute, so the total attribute count stays about the same.
    /// </summary>
    private void 尝试补足高品质装备掌握属性() {
        if (this.品质 < 7 || UnityEngine.Random.value > 0.8f) {
            return;
        }

        System.Collections.Generic.List<EquipBase.属性类型> 掌握属性池 = 获取掌握类属性池();
        // Shuffling means that which missing masteries get added is random rather than fixed by
        // list order.
        打乱属性列表(掌握属性池);

        System.Collections.Generic.List<EquipBase.属性类型> 已生效掌握属性 = new System.Collections.Generic.List<EquipBase.属性类型>();
        System.Collections.Generic.List<EquipBase.属性类型> 未生效掌握属性 = new System.Collections.Generic.List<EquipBase.属性类型>();
        for (int i = 0; i < 掌握属性池.Count; i++) {
            EquipBase.属性类型 属性 = 掌握属性池[i];
            if (是否属性已生效(属性)) {
                已生效掌握属性.Add(属性);
            } else {
                未生效掌握属性.Add(属性);
            }
        }

        int 目标掌握条数 = UnityEngine.Random.value < 0.5f ? 1 : 2;
        // If the equipment already has at least as many masteries as the target, nothing changes.
        // For example, a target of 2 with one active mastery adds exactly one.
        int 待补充条数 = UnityEngine.Mathf.Max(0, 目标掌握条数 - 已生效掌握属性.Count);
        if (待补充条数 <= 0) {
            return;
        }

        System.Collections.Generic.List<EquipBase.属性类型> 非掌类已生效属性 = new System.Collections.Generic.List<EquipBase.属性类型>();
        System.Array 所有属性 = System.Enum.GetValues(typeof(EquipBase.属性类型));
        for (int i = 0; i < 所有属性.Length; i++) {
            EquipBase.属性类型 属性 = (EquipBase.属性类型)所有属性.GetValue(i);
            if (!是否掌握类属性(属性) && 是否属性已生效(属性) && !属性是否为预制体固有(属性)) {
                非掌类已生效属性.Add(属性);
            }
        }

        打乱属性列表(非掌类已生效属性);

        for (int i = 0; i < 待补充条数; i++) {
            if (未生效掌握属性.Count <= 0) {
                break;
            }

            // When no replaceable attribute is left, the mastery is still added, so the count then
            // grows by one.
            if (非掌类已生效属性.Count > 0) {
                EquipBase.属性类型 待替换属性 = 非掌类已生效属性[0];
                非掌类已生效属性.RemoveAt(0);
                清空属性值(待替换属性);
            }

            EquipBase.属性类型 选中属性 = 未生效掌握属性[0];
            未生效掌握属性.RemoveAt(0);
            // Zeroing first makes the new mastery start from a single increment rolled from the
            // current level's scientific range.
            清空属性值(选中属性);
            应用随机属性增量(选中属性, true);
        }
    }

    /// <summary>
    /// Weighted pick in which each mastery weighs 2.8 and every other attribute weighs 1. For
    /// example, [hp, 火焰掌握, 防御] has a total of 4.8; a roll of 2.4 passes hp (cumulative 1) and lands
    /// on 火焰掌握 (cumulative 3.8). An empty or null pool returns hp.
    /// </summary>
    private EquipBase.属性类型 从属性池随机选择(System.Collections.Generic.List<EquipBase.属性类型> 属性池) {
        if (属性池 == null || 属性池.Count == 0) {
            return EquipBase.属性类型.hp;
        }

        if (属性池.Count == 1) {
            return 属性池[0];
        }

        float 总权重 = 0f;
        for (int i = 0; i < 属性池.Count; i++) {
            总权重 += 是否掌握类属性(属性池[i]) ? 2.8f : 1f;
        }

        float 随机值 = UnityEngine.Random.value * 总权重;
        float 累计权重 = 0f;
        for (int i = 0; i < 属性池.Count; i++) {
            累计权重 += 是否掌握类属性(属性池[i]) ? 2.8f : 1f;
            if (随机值 <= 累计权重) {
                return 属性池[i];
            }
        }

        // Reached only when float rounding leaves the roll just above the final cumulative weight.
        return 属性池[属性池.Count - 1];
    }

    /// <summary>
    /// Counts the attributes with a positive value using the same per-attribute tests as 是否属性已生效;
    /// the two must stay in step. A damage pair counts once.
    /// </summary>
    private int 获取当前属性词条数量() {
        int 数量 = 0;
        if (this.最大物理伤害 > 0 || this.最小物理伤害 > 0) 数量++;
        if (this.最大魔法伤害 > 0 || this.最小魔法伤害 > 0) 数量++;
        if (this.防御 > 0) 数量++;
        if (this.移动速度 > 0f) 数量++;
        if (this.暴击概率 > 0f) 数量++;
        if (this.暴击伤害 > 0f) 数量++;
        if (this.闪避率 > 0f) 数量++;
        if (this.火焰掌握 > 0) 数量++;
        if (this.冰霜掌握 > 0) 数量++;
        if (this.神圣掌握 > 0) 数量++;
        if (this.黑暗掌握 > 0) 数量++;
        if (this.雷电掌握 > 0) 数量++;
        if (this.毒掌握 > 0) 数量++;
        if (this.宠物掌握 > 0) 数量++;
        if (this.吸血 > 0) 数量++;
        if (this.反弹伤害 > 0) 数量++;
        if (this.hp > 0) 数量++;
        if (this.hp回复 > 0) 数量++;
        if (this.mp > 0) 数量++;
        if (this.mp回复 > 0) 数量++;
        if (this.冷却缩减 > 0f) 数量++;
        return 数量;
    }

    private void 按品质补齐基础属性() {
        System.Collections.Generic.List<EquipBase.属性类型> 随机属性池 = 获取随机属性池(false);
        if (随机属性池 == null || 随机属性池.Count == 0) {
            return;
        }

        // The target is capped by the pool size, so each slot can be filled with a distinct
        // attribute. For example, 品质 5 with a 12-attribute pool aims for 5.
        int 目标数量 = UnityEngine.Mathf.Min(UnityEngine.Mathf.Max(1, this.品质), 随机属性池.Count);
        按品质补齐属性词条数量(目标数量, false, false);
    }

    /// <summary>
    /// Adds one increment with a preference for attributes not yet active. When all are active, it
    /// adds to an existing one.
    /// </summary>
    private bool 补齐一个未激活基础属性(bool 使用科学范围) {
        System.Collections.Generic.List<EquipBase.属性类型> 随机属性池 = 获取随机属性池(false);
        if (随机属性池 == null || 随机属性池.Count == 0) {
            return false;
        }

        System.Collections.Generic.List<EquipBase.属性类型> 未生效属性 = new System.Collections.Generic.List<EquipBase.属性类型>();
        for (int i = 0; i < 随机属性池.Count; i++) {
            EquipBase.属性类型 属性 = 随机属性池[i];
            if (!是否属性已生效(属性)) {
                未生效属性.Add(属性);
            }
        }

        System.Collections.Generic.List<EquipBase.属性类型> 优先属性池 = 未生效属性.Count > 0 ? 未生效属性 : 随机属性池;
        EquipBase.属性类型 目标属性 = 从属性池随机选择(优先属性池);
        int 补齐前数量 = 获取当前属性词条数量();
        应用随机属性增量(目标属性, 使用科学范围);
        // 优先属性池 cannot be empty at this point, so the method returns true whenever the pool check
        // above passed, even if no new attribute became active.
        return 获取当前属性词条数量() > 补齐前数量 || 优先属性池.Count > 0;
    }

    private bool 是否属性已生效(EquipBase.属性类型 属性) {
        switch (属性) {
            case EquipBase.属性类型.物理伤害:
                return this.最大物理伤害 > 0 || this.最小物理伤害 > 0;
            case EquipBase.属性类型.魔法伤害:
                return this.最大魔法伤害 > 0 || this.最小魔法伤害 > 0;
            case EquipBase.属性类型.防御:
                return this.防御 > 0;
            case EquipBase.属性类型.移动速度:
                return this.移动速度 > 0f;
            case EquipBase.属性类型.暴击概率:
                return this.暴击概率 > 0f;
            case EquipBase.属性类型.暴击伤害:
                return this.暴击伤害 > 0f;
            case EquipBase.属性类型.闪避率:
                return this.闪避率 > 0f;
            case EquipBase.属性类型.火焰掌握:
                return this.火焰掌握 > 0;
            case EquipBase.属性类型.冰霜掌握:
                return this.冰霜掌握 > 0;
            case EquipBase.属性类型.神圣掌握:
                return this.神圣掌握 > 0;
            case EquipBase.属性类型.黑暗掌握:
                return this.黑暗掌握 > 0;
            case EquipBase.属性类型.雷电掌握:
                return this.雷电掌握 > 0;
            case EquipBase.属性类型.毒掌握:
                return this.毒掌握 > 0;
            case EquipBase.属性类型.宠物掌握:
                return this.宠物掌握 > 0;
            case EquipBase.属性类型.吸血:
                return this.吸血 > 0;
            case EquipBase.属性类型.反弹伤害:
                return this.反弹伤害 > 0;
            case EquipBase.属性类型.hp:
                return this.hp > 0;
            case EquipBase.属性类型.hp回复:
                return this.hp回复 > 0;
            case EquipBase.属性类型.mp:
                return this.mp > 0;
            case EquipBase.属性类型.mp回复:
                return this.mp回复 > 0;
            case EquipBase.属性类型.冷却缩减:
                return this.冷却缩减 > 0f;
            default:
                return false;
        }
    }

    /// <summary>
    /// Repeatedly adds increments, preferring inactive attributes, until the active count reaches
    /// 目标条数. It stops early if the pool becomes empty or after 300 passes. When every pooled
    /// attribute is already active, each pass only strengthens an existing one, so only the
    /// 300-pass cap ends the loop.
    /// </summary>
    private void 按品质补齐属性词条数量(int 目标条数, bool 使用科学范围, bool 仅安全属性池) {
        if (目标条数 <= 0) {
            return;
        }

        int 当前数量 = 获取当前属性词条数量();
        if (当前数量 >= 目标条数) {
            return;
        }

        int 安全保险 = 0;
        while (当前数量 < 目标条数 && 安全保险 < 300) {
            System.Collections.Generic.List<EquipBase.属性类型> 随机属性池 = 获取随机属性池(仅安全属性池);
            if (随机属性池 == null || 随机属性池.Count == 0) {
                break;
            }

            System.Collections.Generic.List<EquipBase.属性类型> 未生效属性 = new System.Collections.Generic.List<EquipBase.属性类型>();
            for (int i = 0; i < 随机属性池.Count; i++) {
                if (!是否属性已生效(随机属性池[i])) {
                    未生效属性.Add(随机属性池[i]);
                }
            }

            System.Collections.Generic.List<EquipBase.属性类型> 优先属性池 = 未生效属性.Count > 0 ? 未生效属性 : 随机属性池;
            EquipBase.属性类型 目标属性 = 从属性池随机选择(优先属性池);
            应用随机属性增量(目标属性, 使用科学范围);

            当前数量 = 获取当前属性词条数量();
            安全保险++;
        }
    }

    /// <summary>
    /// Lists the attributes that can be rolled for this equipment. The safe pool omits crit chance,
    /// crit damage and cooldown reduction. Physical damage is allowed only on non-staff weapons and
    /// magic damage only on staff-like equipment. Any attribute whose scientific range has a
    /// non-positive maximum is dropped.
    /// </summary>
    private System.Collections.Generic.List<EquipBase.属性类型> 获取随机属性池(bool 仅安全属性池) {
        System.Collections.Generic.List<EquipBase.属性类型> 属性池 = new System.Collections.Generic.List<EquipBase.属性类型>();
        System.Array 所有属性 = System.Enum.GetValues(typeof(EquipBase.属性类型));
        for (int i = 0; i < 所有属性.Length; i++) {
            EquipBase.属性类型 属性 = (EquipBase.属性类型)所有属性.GetValue(i);
            if (仅安全属性池 && (属性 == EquipBase.属性类型.暴击概率 || 属性 == EquipBase.属性类型.暴击伤害 || 属性 == EquipBase.属性类型.冷却缩减)) {
                continue;
            }
            if (属性 == EquipBase.属性类型.物理伤害 && (类型 != EquipBase.装备类型.武器 || 视为法杖类装备())) {
                continue;
            }

            if (属性 == EquipBase.属性类型.魔法伤害 && !视为法杖类装备()) {
                continue;
            }

            (float, float) 范围 = 获取属性科学范围(属性);
            if (范围.Item2 <= 0f) {
                continue;
            }

            属性池.Add(属性);
        }

        return 属性池;
    }

    /// <summary>
    /// 给一项属性加一次随机增量。使用科学范围时增量取自当前等级与品质的科学范围；否则取自 1 级时的范围，
    /// 之后由 生成随机装备数值 的等级成长公式放大。伤害取两次随机值，小的加到最小值、大的加到最大值。
    /// </summary>
    private void 应用随机属性增量(EquipBase.属性类型 属性, bool 使用科学范围) {
        int 原等级 = this.等级;
        (float 最小值, float 最大值) 范围;
        // 等级 is swapped to 1 only while reading the range, and finally restores it even if
        // 获取属性科学范围 throws, so the equipment's real level is never left altered.
        try {
            if (!使用科学范围) {
                this.等级 = 1;
            }
            范围 = 获取属性科学范围(属性);
        } finally {
            this.等级 = 原等级;
        }
        if (范围.最大值 <= 0f) {
            return;
        }

        float 增量 = 在范围内随机(范围.最小值, 范围.最大值);
        // Integer stats always gain at least 1, even when the range is below 0.5 and would round
        // to 0.
        long 整数增量 = System.Math.Max(1L, 安全四舍五入到Int(增量));
        switch (属性) {
            case EquipBase.属性类型.物理伤害:
            case EquipBase.属性类型.魔法伤害: {
                    // Two independent rolls keep the minimum damage at or below the maximum. For
                    // example, rolls of 7.4 and 3.6 give 7 and 4, so the minimum gains 4 and the
                    // maximum gains 7.
                    long 另一增量 = System.Math.Max(1L, 安全四舍五入到Int(在范围内随机(范围.最小值, 范围.最大值)));
                    long 小 = System.Math.Min(整数增量, 另一增量);
                    long 大 = System.Math.Max(整数增量, 另一增量);
                    if (属性 == EquipBase.属性类型.物理伤害) {
                        this.最小物理伤害 = 安全相加到Int(this.最小物理伤害, 小);
                        this.最大物理伤害 = 安全相加到Int(this.最大物理伤害, 大);
                    } else {
                        this.最小魔法伤害 = 安全相加到Int(this.最小魔法伤害, 小);
                        this.最大魔法伤害 = 安全相加到Int(this.最大魔法伤害, 大);
                    }
                    break;
                }
            case EquipBase.属性类型.防御:
                this.防御 = 安全相加到Int(this.防御, 整数增量);
                break;
            case EquipBase.属性类型.移动速度:
                // Float attributes take the unrounded increment and have no minimum of 1.
                this.移动速度 += 增量;
                break;
            case EquipBase.属性类型.暴击概率:
                this.暴击概率 += 增量;
                break;
            case EquipBase.属性类型.暴击伤害:
                this.暴击伤害 += 增量;
                break;
            case EquipBase.属性类型.闪避率:
                this.闪避率 += 增量;
                break;
            case EquipBase.属性类型.火焰掌握:
                this.火焰掌握 = 安全相加到Int(this.火焰掌握, 整数增量);
                break;
            case EquipBase.属性类型.冰霜掌握:
                this.冰霜掌握 = 安全相加到Int(this.冰霜掌握, 整数增量);
                break;
            case EquipBase.属性类型.神圣掌握:
                this.神圣掌握 = 安全相加到Int(this.神圣掌握, 整数增量);
                break;
            case EquipBase.属性类型.黑暗掌握:
                this.黑暗掌握 = 安全相加到Int(this.黑暗掌握, 整数增量);
                break;
            case EquipBase.属性类型.雷电掌握:
                this.雷电掌握 = 安全相加到Int(this.雷电掌握, 整数增量);
                break;
            case EquipBase.属性类型.毒掌握:
                this.毒掌握 = 安全相加到Int(this.毒掌握, 整数增量);
                break;
            case EquipBase.属性类型.宠物掌握:
                this.宠物掌握 = 安全相加到Int(this.宠物掌握, 整数增量);
                break;
            case EquipBase.属性类型.吸血:
                this.吸血 = 安全相加到Int(this.吸血, 整数增量);
                break;
            case EquipBase.属性类型.反弹伤害:
                this.反弹伤害 = 安全相加到Int(this.反弹伤害, 整数增量);
                break;
            case EquipBase.属性类型.hp:
                this.hp = 安全相加到Int(this.hp, 整数增量);
                break;
            case EquipBase.属性类型.hp回复:
                this.hp回复 = 安全相加到Int(this.hp回复, 整数增量);
                break;
            case EquipBase.属性类型.mp:
                this.mp = 安全相加到Int(this.mp, 整数增量);
                break;
            case EquipBase.属性类型.mp回复:
                this.mp回复 = 安全相加到Int(this.mp回复, 整数增量);
                break;
            case EquipBase.属性类型.冷却缩减:
                this.冷却缩减 += 增量;
                break;
        }
    }

    /// <summary>
    /// Accepts bounds in either order by swapping them. Near-equal bounds return min directly;
    /// otherwise it uses Unity's float Random.Range, which includes both ends.
    /// </summary>
    private float 在范围内随机(float min, float max) {
        if (max < min) {
            float 临时值 = min;
            min = max;
            max = 临时值;
        }

        if (UnityEngine.Mathf.Approximately(min, max)) {
            return min;
        }

        return UnityEngine.Random.Range(min, max);
    }
}
