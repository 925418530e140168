/*
 * Static entry points that turn an acquired equipment item, skill, passive, affix, profession or
 * forging material into an unlock on 图鉴管理器.Instance. Each one first returns on null input or a
 * missing manager, then reads a name field or enum from the component. It calls the matching
 * unlock method inside a try/catch that logs a warning. The GameObject overloads fetch the
 * component and forward to the typed versions, and the two character methods route a character's
 * profession, skills, worn items and their affixes through those same calls.
 */
using System;
using UnityEngine;

/// <summary>
/// 图鉴解锁触发器
/// 监听玩家获得物品、技能、词条等操作，自动更新图鉴解锁状态
/// </summary>
public static class 图鉴解锁触发器
{
    // ==================== 装备解锁 ====================

    /// <summary>
    /// 装备获取时触发 - 解锁装备和套装图鉴
    /// </summary>
    public static void 触发装备解锁(EquipBase 装备) {
        // With no manager instance the unlock is dropped, not kept for later.
        if ( 装备 == null || 图鉴管理器.Instance == null ) return;

        try {
            // 解锁装备图鉴
            string 装备名 = 装备.装备名字;
            if ( !string.IsNullOrEmpty(装备名) ) {
                图鉴管理器.Instance.解锁装备图鉴(装备名);
            }

            // 解锁套装图鉴
            if ( 装备.套装 != EquipBase.装备套装.无套装 ) {
                // The set key is the enum member's name from ToString. 无套装 is excluded, so an item
                // without a set unlocks only itself.
                string 套装名 = 装备.套装.ToString();
                图鉴管理器.Instance.解锁套装图鉴(套装名);
            }
        } catch ( Exception ex ) {
            Debug.LogWarning($"[图鉴触发器] 装备解锁失败: {ex.Message}");
        }
    }

    /// <summary>
    /// 装备获取时（GameObject 版本）
    /// </summary>
    public static void 触发装备解锁(GameObject 装备对象) {
        if ( 装备对象 == null ) return;
        EquipBase 装备 = 装备对象.GetComponent<EquipBase>();
        if ( 装备 != null ) {
            触发装备解锁(装备);
        }
    }

    // ==================== 技能解锁 ====================

    /// <summary>
    /// 技能获取时触发 - 解锁技能图鉴
    /// </summary>
    public static void 触发技能解锁(SkillBase 技能) {
        if ( 技能 == null || 图鉴管理器.Instance == null ) return;

        try {
            string 技能名 = 技能.技能名;
            if ( !string.IsNullOrEmpty(技能名) ) {
                图鉴管理器.Instance.解锁技能图鉴(技能名);
            }
        } catch ( Exception ex ) {
            Debug.LogWarning($"[图鉴触发器] 技能解锁失败: {ex.Message}");
        }
    }

    /// <summary>
    /// 被动技能获取时触发
    /// </summary>
    public static void 触发被动技能解锁(被动技能 技能) {
        if ( 技能 == null || 图鉴管理器.Instance == null ) return;

        try {
            // Passives use 技能名字 and share the skill set with SkillBase names, so an equal name
            // from either source counts as one entry.
            string 技能名 = 技能.技能名字;
            if ( !string.IsNullOrEmpty(技能名) ) {
                图鉴管理器.Instance.解锁技能图鉴(技能名);
            }
        } catch ( Exception ex ) {
            Debug.LogWarning($"[图鉴触发器] 被动技能解锁失败: {ex.Message}");
        }
    }

    /// <summary>
    /// 技能获取时（GameObject 版本）
    /// </summary>
    public static void 触发技能解锁(GameObject 技能对象) {
        if ( 技能对象 == null ) return;

        // 检查是否是普通技能
        SkillBase 技能 = 技能对象.GetComponent<SkillBase>();
        // SkillBase takes precedence: an object carrying both components is unlocked through
        // SkillBase only, because the return skips the passive check.
        if ( 技能 != null ) {
            触发技能解锁(技能);
            return;
        }

        // 检查是否是被动技能
        被动技能 被动 = 技能对象.GetComponent<被动技能>();
        if ( 被动 != null ) {
            触发被动技能解锁(被动);
        }
    }

    // ==================== 词条解锁 ====================

    /// <summary>
    /// 词条获取时触发 - 解锁词条图鉴
    /// </summary>
    public static void 触发词条解锁(词条base 词条) {
        if ( 词条 == null || 图鉴管理器.Instance == null ) return;

        try {
            string 词条名 = 词条.词条名称;
            if ( !string.IsNullOrEmpty(词条名) ) {
                图鉴管理器.Instance.解锁词条图鉴(词条名);
            }
        } catch ( Exception ex ) {
            Debug.LogWarning($"[图鉴触发器] 词条解锁失败: {ex.Message}");
        }
    }

    // ==================== 职业解锁 ====================

    /// <summary>
    /// 职业获取时触发 - 解锁职业图鉴
    /// </summary>
    public static void 触发职业解锁(character.职业 职业) {
        if ( 图鉴管理器.Instance == null ) return;

        try {
            图鉴管理器.Instance.解锁职业图鉴(职业);
        } catch ( Exception ex ) {
            Debug.LogWarning($"[图鉴触发器] 职业解锁失败: {ex.Message}");
        }
    }

    // ==================== 锻造材料解锁 ====================

    /// <summary>
    /// 锻造材料获取时触发 - 解锁锻造材料图鉴
    /// </summary>
    public static void 触发锻造材料解锁(GameObject 材料对象) {
        if ( 材料对象 == null || 图鉴管理器.Instance == null ) return;

        try {
            // The key is GoodData.物品名字; an object without GoodData is ignored without a log.
            GoodData goodData = 材料对象.GetComponent<GoodData>();
            if ( goodData != null ) {
                string 材料名 = goodData.物品名字;
                if ( !string.IsNullOrEmpty(材料名) ) {
                    图鉴管理器.Instance.解锁锻造材料图鉴(材料名);
                }
            }
        } catch ( Exception ex ) {
            Debug.LogWarning($"[图鉴触发器] 锻造材料解锁失败: {ex.Message}");
        }
    }

    // ==================== 批量处理 ====================

    /// <summary>
    /// 玩家初始化时批量解锁（从存档加载）
    /// </summary>
    public static void 触发角色技能解锁(character 角色) {
        if ( 角色 == null || 图鉴管理器.Instance == null ) return;

        try {
            // 解锁职业
            触发职业解锁(角色.角色职业);

            // 解锁技能
            if ( 角色.普攻 != null ) {
                // Each skill slot is checked for null separately, so a missing slot does not stop
                // the later ones.
                触发技能解锁(角色.普攻);
            }
            if ( 角色.战技 != null ) {
                触发技能解锁(角色.战技);
            }
            if ( 角色.终结技 != null ) {
                触发技能解锁(角色.终结技);
            }
            if ( 角色.被动技能 != null ) {
                触发被动技能解锁(角色.被动技能);
            }
        } catch ( Exception ex ) {
            Debug.LogWarning($"[图鉴触发器] 角色技能解锁失败: {ex.Message}");
        }
    }

    /// <summary>
    /// 角色装备穿戴时批量解锁
    /// </summary>
    public static void 触发角色装备解锁(character 角色) {
        if ( 角色 == null || 图鉴管理器.Instance == null ) return;

        try {
            // 解锁当前装备
            if ( 角色.装备层 != null ) {
                // These are the eight slot transforms in a fixed order; null slots are skipped in
                // the loop below.
                Transform[] 所有装备槽 = new Transform[] {
                    角色.装备层.武器,
                    角色.装备层.副手,
                    角色.装备层.衣服,
                    角色.装备层.裤子,
                    角色.装备层.鞋子,
                    角色.装备层.饰品,
                    角色.装备层.手套,
                    角色.装备层.头盔
                };

                foreach ( var 装备槽 in 所有装备槽 ) {
                    if ( 装备槽 != null && 装备槽.childCount > 0 ) {
                        // Only a slot's first child is treated as the worn item; any further
                        // children are not examined.
                        var 装备对象 = 装备槽.GetChild(0).gameObject;
                        EquipBase 装备 = 装备对象.GetComponent<EquipBase>();
                        if ( 装备 != null ) {
                            触发装备解锁(装备);

                            // 解锁装备上的词条
                            if ( 装备.词条容器 != null && 装备.词条容器.childCount > 0 ) {
                                // Every child of 词条容器 that has a 词条base is unlocked. Each nested
                                // call has its own try/catch, so one failing affix logs a warning
                                // and the loop continues.
                                for ( int i = 0; i < 装备.词条容器.childCount; i++ ) {
                                    var 词条对象 = 装备.词条容器.GetChild(i).gameObject;
                                    词条base 词条 = 词条对象.GetComponent<词条base>();
                                    if ( 词条 != null ) {
                                        触发词条解锁(词条);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        } catch ( Exception ex ) {
            Debug.LogWarning($"[图鉴触发器] 角色装备解锁失败: {ex.Message}");
        }
    }
}
