/*
 * Debug button handlers that add currencies, resources, characters or gear to the running game,
 * raise levels, or toggle the 一刀必杀 flag, mostly through the GamePlay.Instance and 层级.Instance
 * singletons. Generated items follow one path: a prefab is picked, instantiated, given quantity,
 * quality or level, then passed to 库存管理.尝试合并或存放物品, and the copy is destroyed when that call
 * returns false. Gear built around a chosen 词条 goes through 获取适配装备预制体, which maps the 词条 to an
 * equipment prefab using 从装备列表取随机 and a chain of fallbacks. Characters come from 创建职业角色, which
 * picks a portrait prefab by 职业, sets fields, adds random skills and then refreshes stats.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 金手指类 - 用于游戏开发和测试阶段的快速资源添加
/// 包含增加金币、钻石、经验等功能
/// </summary>
public class 金手指 : MonoBehaviour
{
        /// <summary>
        /// Matched exactly against 物品名字 of entries in 物品管理.物品表 by 发放支持者幻化测试物品, which grants one
        /// copy per key; keys not found in the table are logged and skipped.
        /// </summary>
        private static readonly string[] 支持者幻化物品键 = new string[]
        {
                "幻化_支持者包_森之妖精",
                "幻化_支持者包_火法师",
                "幻化_支持者包_白毛修女",
                "幻化_支持者包_魅魔"
        };

    /// <summary>
    /// 升级材料管理脚本引用
    /// </summary>
    public 升级材料管理 材料管理;
    
    /// <summary>
    /// 转职UI引用
    /// </summary>
    public 转职UI 转职UI;
    
    /// <summary>
    /// 可升级职业列表
    /// </summary>
    public List<character.职业> 可升级职业;
    
    /// <summary>
    /// 职业1引用
    /// </summary>
    public character.职业 职业1;
    
    /// <summary>
    /// 职业2引用
    /// </summary>
    public character.职业 职业2;

    /// <summary>
    /// 资源UI引用
    /// </summary>
    public 资源UI 资源ui;

    /// <summary>
    /// 自定义物品表
    /// </summary>
    public List<GameObject> 自定义物品表;

    /// <summary>
    /// Prefers the inspector-assigned 资源ui and falls back to GamePlay.Instance.资源; returns null
    /// when neither exists, and every caller then returns early without changing any resource.
    /// </summary>
    private 资源UI GetResourceUI()
    {
        if (资源ui != null)
        {
            return 资源ui;
        }

        if (GamePlay.Instance != null)
        {
            return GamePlay.Instance.资源;
        }

        return null;
    }
    
    /// <summary>
    /// 增加金币按钮点击事件
    /// 增加500,000金币和家园币，并发放支持者幻化物品与随机副手
    /// </summary>
        public void Click_增加金币()
        {
                GamePlay.Instance.增加金币(500000);
                // The ?. skips the 家园币 grant silently when no 家园管理器 instance exists, while the 金币
                // grant above has already happened.
                家园系统.家园管理器.Instance?.增加家园币(500000L);
                
                // 将支持者包的4个幻化物品直接加入背包
                发放支持者幻化测试物品();
                // Returns silently when the inventory, 掉率配置 or 装备管理 is missing, so the currency
                // grants above still stand.
                发放随机副手();
        }
    
    /// <summary>
    /// 增加钻石按钮点击事件
    /// 增加500,000钻石，并发放不重样词条装备
    /// </summary>
    public void Click_增加钻石()
    {
        GamePlay.Instance.增加钻石(500000);
            // Runs after the 钻石 grant; it returns without effect when 掉率配置, its 词条池 or the 词条
            // prefab list is missing or empty.
            发放50件不重样特殊词条装备();
    }

        public void Click_一键获取特殊词条装备()
        {
            发放特殊技能词条装备();
        }
    
    /// <summary>
    /// 增加灵魂石按钮点击事件
    /// 直接增加500,000灵魂石到玩家账户
    /// </summary>
    public void Click_增加灵魂石()
    {
        资源UI 资源界面 = GetResourceUI();
        if (资源界面 == null)
        {
            return;
        }

        // The field is changed first and 刷新资源 is called after it, the same order as in
        // Click_加所有资源.
        资源界面.灵魂石 += 500000;
        资源界面.刷新资源();
    }

    public void Click_加冒险等级()
    {
        // 增加冒险等级
        GamePlay.Instance.冒险等级 += 5;
        
        // 立即结算所有角色的累积经验
        if (层级.Instance != null && 层级.Instance.玩家层 != null)
        {
            // Children without a character component are skipped; 结算累积经验 runs only after 冒险等级 has
            // already been raised by 5.
            foreach (Transform 角色物体 in 层级.Instance.玩家层)
            {
                character 角色组件 = 角色物体.GetComponent<character>();
                if (角色组件 != null)
                {
                    角色组件.结算累积经验();
                }
            }
        }
    }


    public void Click_加队友等级()
    {
        if(层级.Instance.玩家层.childCount > 0)
        {
            foreach (Transform player in 层级.Instance.玩家层)
            {
                // Each child of 玩家层 is raised through GM批量升级 with 20 and false.
                player.GetComponent<character>().GM批量升级(20, false);
            }
        }
    }

    public void Click_开启一刀必杀()
    {
        // Only the flag on GamePlay is set here; the code that reads it lives elsewhere.
        GamePlay.Instance.一刀必杀 = true;
    }

    public void Click_关闭一刀必杀()
    {
        GamePlay.Instance.一刀必杀 = false;
    }

    public void Click_加所有资源()
    {
        资源UI 资源界面 = GetResourceUI();
        if (资源界面 == null)
        {
            return;
        }

        // The same 999 is added to every listed field, and 刷新资源 is called once after all the
        // additions.
        int 数量 = 999;
        资源界面.主教_圣水 += 数量;
        资源界面.主教_曲奇 += 数量;
        资源界面.冰法师_冰晶蝴蝶 += 数量;
        资源界面.冰法师_魔镜 += 数量;
        资源界面.狂战士_汉堡 += 数量;
        资源界面.狂战士_麻绳 += 数量;
        资源界面.忍者_艾草 += 数量;
        资源界面.忍者_铁甲将军 += 数量;
        资源界面.猎人_宠物摇铃 += 数量;
        资源界面.猎人_钓鱼竿 += 数量;
        资源界面.改名卡 += 数量;
        资源界面.灵魂石 += 数量;
        资源界面.简历 += 数量;
        资源界面.遗迹钥匙 += 数量;
        资源界面.树枝 += 数量;
        资源界面.松木 += 数量;
        资源界面.橡木 += 数量;
        资源界面.胡桃 += 数量;
        资源界面.银木 += 数量;
        资源界面.水 += 数量;
        资源界面.废料 += 数量;
        资源界面.宠物数量 += 数量;
        资源界面.情绪价值 += 数量;
        资源界面.刷新资源();
    }
    
    /// <summary>
    /// 获得所有套装按钮点击事件
    /// 生成所有套装到背包
    /// </summary>
    public void Click_获得所有套装()
    {
        if (GamePlay.Instance == null)
        {
            Debug.LogError("[金手指] 无法生成套装：GamePlay实例为空");
            return;
        }
        
        // 调用GamePlay的生成所有套装方法
        GamePlay.Instance.生成所有套装到背包();
    }
    
    /// <summary>
    /// 获得全职业队友按钮点击事件
    /// 生成每个职业的队友（随机立绘、随机技能）
    /// </summary>
    public void Click_获得全职业队友()
    {
        // 职业列表
        character.职业[] 职业列表 = new character.职业[]
        {
            character.职业.刺客, character.职业.忍者, character.职业.暗影猎手, character.职业.守墓人,
            character.职业.死亡骑士, character.职业.死灵法师, character.职业.弓箭手, character.职业.猎人,
            character.职业.精灵游侠, character.职业.战士, character.职业.狂战士, character.职业.骑士,
            character.职业.武僧, character.职业.剑宗, character.职业.气宗, character.职业.法师,
            character.职业.冰法师, character.职业.雷法师, character.职业.炼金术士, character.职业.发明家,
            character.职业.火焰术士, character.职业.牧师, character.职业.主教, character.职业.神眷者
        };

        // Counts only non-null results, so a 职业 with no portrait, a prefab without a character
        // component, or an exception in 创建职业角色 lowers the count without stopping the loop; with
        // the 24 entries above the count is at most 24.
        int 创建数量 = 0;
        foreach (var 职业 in 职业列表)
        {
            var 角色 = 创建职业角色(职业);
            if (角色 != null)
            {
                创建数量++;
            }
        }

        if (层级.Instance != null && 层级.Instance.角色框父级 != null)
        {
            // The container is refreshed once, after all characters exist, rather than once per
            // creation.
            层级.Instance.角色框父级.刷新容器();
        }
        
        Debug.Log($"[金手指] 成功创建 {创建数量} 个全职业队友（含转职后职业）");
    }

    private GameObject 创建职业角色(character.职业 职业)
    {
        // Any exception is logged and turns into a null return; an object already instantiated
        // under 玩家层 before the exception is not destroyed here.
        try
        {
            var 立绘表 = 获取职业立绘表(职业);
            if (立绘表 == null || 立绘表.Count == 0)
            {
                Debug.LogWarning($"[金手指] 职业 {职业} 没有可用的立绘");
                return null;
            }

            // The int overload of Random.Range excludes its maximum, so the index is 0 to Count-1;
            // the same index is saved in 立绘索引 below.
            int 立绘索引 = UnityEngine.Random.Range(0, 立绘表.Count);
            var 角色物体 = Instantiate(立绘表[立绘索引], 层级.Instance.玩家层);
            if (角色物体 == null) return null;

            var 角色类 = 角色物体.GetComponent<character>();
            if (角色类 == null)
            {
                Destroy(角色物体);
                return null;
            }

            角色类.角色ID = 层级.Instance.存档.生成角色ID();
            角色类.角色职业 = 职业;
            角色类.立绘索引 = 立绘索引;
            // 立绘职业 is set to the requested 职业 even when the portrait table is shared, e.g. 忍者
            // draws from 刺客立绘表 but records 忍者.
            角色类.立绘职业 = 职业;
            角色类.立绘职业已设置 = true;
            // The int Range excludes 8, so 品质 is 3 to 7.
            角色类.品质 = UnityEngine.Random.Range(3, 8);
            角色类.level = 1;
            角色类.角色队伍 = character.队伍.玩家;
            角色类.类型 = character.角色类型.玩家;
            // Runs only after 职业, 品质 and level are assigned.
            角色类.初始化属性();

            // The scale falls back to 1 when the 设置UI component is missing; with 场景缩放 = 2, x lands
            // in -6..6 and y in -2..2.
            float 场景缩放 = 层级.Instance.设置UI.GetComponent<设置UI>()?.场景缩放 ?? 1f;
            角色物体.transform.localPosition = new Vector3(
                UnityEngine.Random.Range(-3f, 3f) * 场景缩放,
                UnityEngine.Random.Range(-1f, 1f) * 场景缩放,
                0f
            );

            var rb = 角色物体.GetComponent<Rigidbody2D>();
            if (rb != null) rb.gravityScale = 0f;

            var sortingGroup = 角色物体.GetComponentInChildren<UnityEngine.Rendering.SortingGroup>();
            if (sortingGroup != null) sortingGroup.sortingOrder = 12;

            // Skills are assigned before 刷新被动和装备属性, then HP and MP are filled to the refreshed
            // maxima, and 实例化技能 runs last.
            分配角色技能(角色类, 职业);

            角色类.刷新被动和装备属性();
            角色类.true_hp = 角色类.true_maxHP;
            角色类.true_mp = 角色类.true_maxMP;
            角色类.实例化技能();

            return 角色物体;
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[金手指] 创建职业角色失败: {e.Message}");
            return null;
        }
    }

    /// <summary>
    /// Returns null when 层级 or its 角色表 is missing or the 职业 is not listed; 创建职业角色 then logs a
    /// warning and skips it. Several 职业 share one table, e.g. 冰法师 and 雷法师 both use 法师立绘表.
    /// </summary>
    private List<GameObject> 获取职业立绘表(character.职业 职业)
    {
        if (层级.Instance == null || 层级.Instance.角色表 == null)
            return null;

        switch (职业)
        {
            case character.职业.刺客: return 层级.Instance.角色表.刺客立绘表;
            case character.职业.忍者: return 层级.Instance.角色表.刺客立绘表;
            case character.职业.暗影猎手: return 层级.Instance.角色表.刺客立绘表;
            case character.职业.守墓人: return 层级.Instance.角色表.守墓人立绘表;
            case character.职业.死亡骑士: return 层级.Instance.角色表.死亡骑士立绘表;
            case character.职业.死灵法师: return 层级.Instance.角色表.死灵法师立绘表;
            case character.职业.弓箭手: return 层级.Instance.角色表.弓箭手立绘表;
            case character.职业.猎人: return 层级.Instance.角色表.弓箭手立绘表;
            case character.职业.精灵游侠: return 层级.Instance.角色表.精灵游侠立绘表;
            case character.职业.战士: return 层级.Instance.角色表.战士立绘表;
            case character.职业.狂战士: return 层级.Instance.角色表.战士立绘表;
            case character.职业.骑士: return 层级.Instance.角色表.骑士立绘表;
            case character.职业.武僧: return 层级.Instance.角色表.武僧立绘表;
            case character.职业.剑宗: return 层级.Instance.角色表.剑宗立绘表;
            case character.职业.气宗: return 层级.Instance.角色表.武僧立绘表;
            case character.职业.法师: return 层级.Instance.角色表.法师立绘表;
            case character.职业.冰法师: return 层级.Instance.角色表.法师立绘表;
            case character.职业.雷法师: return 层级.Instance.角色表.法师立绘表;
            case character.职业.炼金术士: return 层级.Instance.角色表.炼金术士立绘表;
            case character.职业.发明家: return 层级.Instance.角色表.炼金术士立绘表;
            case character.职业.火焰术士: return 层级.Instance.角色表.炼金术士立绘表;
            case character.职业.牧师: return 层级.Instance.角色表.牧师立绘表;
            case character.职业.主教: return 层级.Instance.角色表.牧师立绘表;
            case character.职业.神眷者: return 层级.Instance.角色表.牧师立绘表;
            default: return null;
        }
    }
    
    /// <summary>
    /// 获得自定义物品按钮点击事件
    /// 生成自定义物品表中的所有物品
    /// </summary>
    public void Click_获得自定义物品()
    {
        // An unassigned or empty list is logged and nothing else happens.
        if (自定义物品表 == null || 自定义物品表.Count == 0)
        {
            Debug.LogWarning("[金手指] 自定义物品表为空");
            return;
        }
        
        if (GamePlay.Instance == null || GamePlay.Instance.库存管理 == null)
        {
            Debug.LogError("[金手指] 无法获取库存管理");
            return;
        }

        int 成功数量 = 0;
        foreach (var 物品预制体 in 自定义物品表)
        {
            if (物品预制体 == null) continue;

            // Each prefab is instantiated with no parent; the inventory call below decides where
            // the copy ends up.
            GameObject 新物品 = Instantiate(物品预制体);
            Goodsbase 物品 = 新物品.GetComponent<Goodsbase>();
            if (物品 != null)
            {
                // Random here is UnityEngine.Random with int arguments, so 数量 is 8 to 20.
                物品.数量 = Random.Range(8, 21);
            }
            
            // The counter counts prefabs stored, not item quantities; a failed copy is destroyed
            // so it does not stay in the scene.
            if (GamePlay.Instance.库存管理.尝试合并或存放物品(新物品))
            {
                成功数量++;
            }
            else
            {
                Destroy(新物品);
                Debug.LogWarning($"[金手指] 物品 {物品预制体.name} 放入背包失败");
            }
        }
        
        Debug.Log($"[金手指] 成功获得 {成功数量} 种自定义物品");
    }

        private void 发放支持者幻化测试物品()
        {
                if (GamePlay.Instance == null || GamePlay.Instance.库存管理 == null)
                {
                        Debug.LogError("[金手指] 无法发放支持者幻化物品：库存管理不可用");
                        return;
                }

                // Both the 物品管理 reference and its 物品表 must exist and be non-empty, or nothing is
                // granted.
                var 物品列表 = GamePlay.Instance.物品管理 != null ? GamePlay.Instance.物品管理.物品表 : null;
                if (物品列表 == null || 物品列表.Count == 0)
                {
                        Debug.LogWarning("[金手指] 无法发放支持者幻化物品：物品管理表为空");
                        return;
                }

                int 成功数量 = 0;
                foreach (var 物品名 in 支持者幻化物品键)
                {
                        if (string.IsNullOrEmpty(物品名)) continue;

                        Goodsbase 目标物品 = null;
                        // Linear search; only the first entry whose 物品名字 equals the key is used,
                        // and null entries are skipped.
                        foreach (var 物品 in 物品列表)
                        {
                                if (物品 == null) continue;
                                if (物品.物品名字 == 物品名)
                                {
                                        目标物品 = 物品;
                                        break;
                                }
                        }

                        if (目标物品 == null)
                        {
                                Debug.LogWarning($"[金手指] 未在物品表找到幻化物品: {物品名}");
                                continue;
                        }

                        GameObject 新物品 = Instantiate(目标物品.gameObject);
                        Goodsbase 新物品脚本 = 新物品 != null ? 新物品.GetComponent<Goodsbase>() : null;
                        if (新物品脚本 != null)
                        {
                                // The copy is forced to a quantity of 1 whatever the table entry
                                // holds.
                                新物品脚本.数量 = 1;
                        }

                        if (新物品 != null && GamePlay.Instance.库存管理.尝试合并或存放物品(新物品))
                        {
                                成功数量++;
                                continue;
                        }

                        if (新物品 != null)
                        {
                                Destroy(新物品);
                        }
                        Debug.LogWarning($"[金手指] 发放幻化物品失败: {物品名}");
                }

                // The total is reported against the key array length, so the log reads 0/4 to 4/4.
                Debug.Log($"[金手指] 增加金币附带发放支持者幻化物品，成功 {成功数量}/{支持者幻化物品键.Length}");
        }

        private void 发放随机副手()
        {
            if (GamePlay.Instance == null || GamePlay.Instance.库存管理 == null)
            {
                return;
            }

            var 掉率配置 = GamePlay.Instance.掉率配置;
            var 装备管理实例 = 掉率配置 != null ? 掉率配置.装备管理 : null;
            if (装备管理实例 == null)
            {
                return;
            }

            // 盾 and 副手 entries are pooled, skipping nulls, and each entry has an equal chance;
            // with 3 shields and 2 off-hands each has a 1/5 chance.
            var 候选 = new List<GameObject>();
            if (装备管理实例.盾 != null)
            {
                foreach (var 装备 in 装备管理实例.盾)
                {
                    if (装备 != null) 候选.Add(装备.gameObject);
                }
            }
            if (装备管理实例.副手 != null)
            {
                foreach (var 装备 in 装备管理实例.副手)
                {
                    if (装备 != null) 候选.Add(装备.gameObject);
                }
            }

            if (候选.Count == 0)
            {
                return;
            }

            var 选中预制体 = 候选[Random.Range(0, 候选.Count)];
            if (选中预制体 == null)
            {
                return;
            }

            var 新物品 = Instantiate(选中预制体);
            var 装备组件 = 新物品 != null ? 新物品.GetComponent<EquipBase>() : null;
            if (装备组件 != null)
            {
                // 品质 and 等级 come from 掉率配置 and are clamped to at least 1 before 生成随机装备数值(false)
                // uses them.
                int 品质 = 掉率配置 != null ? 掉率配置.判断品质() : 1;
                int 等级 = 掉率配置 != null ? 掉率配置.获取等级() : 1;

                装备组件.品质 = Mathf.Max(1, 品质);
                装备组件.等级 = Mathf.Max(1, 等级);
                装备组件.生成随机装备数值(false);
            }

            if (新物品 != null && GamePlay.Instance.库存管理.尝试合并或存放物品(新物品))
            {
                return;
            }

            if (新物品 != null)
            {
                Destroy(新物品);
            }
        }

    /// <summary>
    /// Builds up to 50 pieces of gear, each with a different 词条: candidates are de-duplicated by
    /// name, split into 特殊效果 and other types, shuffled, and the 特殊效果 group fills the 50 slots
    /// first.
    /// </summary>
    private void 发放50件不重样特殊词条装备()
    {
        var 主控 = GamePlay.Instance;
        if (主控 == null || 主控.库存管理 == null)
        {
            return;
        }

        var 掉率配置实例 = 主控.掉率配置;
        var 词条池 = 掉率配置实例 != null ? 掉率配置实例.词条池 : null;
        if (掉率配置实例 == null || 词条池 == null)
        {
            return;
        }

        var 词条预制体列表 = 掉率配置实例.获取全部词条预制体();
        if (词条预制体列表 == null || 词条预制体列表.Count == 0)
        {
            return;
        }

        var 特殊词条候选 = new List<GameObject>();
        var 常规词条候选 = new List<GameObject>();
        // Names come from 获取词条唯一名, so two prefabs sharing a 词条名称 give one candidate, and the first
        // in list order wins.
        var 已加入名称 = new HashSet<string>();

        for (int i = 0; i < 词条预制体列表.Count; i++)
        {
            var 词条预制体 = 词条预制体列表[i];
            if (词条预制体 == null) continue;

            var 词条组件 = 词条预制体.GetComponent<词条base>();
            if (词条组件 == null) continue;

            string 唯一名 = 获取词条唯一名(词条预制体);
            if (string.IsNullOrEmpty(唯一名)) continue;
            if (已加入名称.Contains(唯一名)) continue;

            已加入名称.Add(唯一名);

            if (词条组件.类型 == 词条base.词条类型.特殊效果)
            {
                特殊词条候选.Add(词条预制体);
            }
            else
            {
                常规词条候选.Add(词条预制体);
            }
        }

        // Shuffling before truncation makes the chosen subset vary between calls.
        打乱列表(特殊词条候选);
        打乱列表(常规词条候选);

        var 生成词条列表 = new List<GameObject>();
        // With 12 特殊效果 and 80 other candidates, all 12 are taken and then 38 others, for 50 in
        // total.
        for (int i = 0; i < 特殊词条候选.Count && 生成词条列表.Count < 50; i++)
        {
            生成词条列表.Add(特殊词条候选[i]);
        }

        for (int i = 0; i < 常规词条候选.Count && 生成词条列表.Count < 50; i++)
        {
            生成词条列表.Add(常规词条候选[i]);
        }

        if (生成词条列表.Count == 0)
        {
            return;
        }

        int 成功数量 = 0;
        for (int i = 0; i < 生成词条列表.Count; i++)
        {
            var 词条预制体 = 生成词条列表[i];
            // The 分类 from 词条池 decides which equipment kind the 词条 goes on.
            var 分类 = 词条池.获取词条分类(词条预制体);
            var 装备预制体 = 获取适配装备预制体(分类, 词条预制体, 掉率配置实例.装备管理, 掉率配置实例);
            if (装备预制体 == null) continue;

            GameObject 新装备 = Instantiate(装备预制体);
            EquipBase 装备脚本 = 新装备 != null ? 新装备.GetComponent<EquipBase>() : null;
            if (装备脚本 == null)
            {
                if (新装备 != null) Destroy(新装备);
                continue;
            }

            // 品质 is fixed at 7; 等级 follows 冒险等级 but is at least 1, so 冒险等级 0 gives 1. 初始词条 is set
            // before 生成随机装备数值(true) runs.
            装备脚本.品质 = 7;
            装备脚本.等级 = Mathf.Max(1, 主控.冒险等级);
            装备脚本.初始词条 = 词条预制体;
            装备脚本.生成随机装备数值(true);

            if (主控.库存管理.尝试合并或存放物品(新装备))
            {
                成功数量++;
            }
            else if (新装备 != null)
            {
                Destroy(新装备);
            }
        }

        // Entries with no fitting prefab or no EquipBase are counted as failures against the list
        // size.
        Debug.Log($"[金手指] 生成不重样词条装备 {成功数量}/{生成词条列表.Count}");
    }

    /// <summary>
    /// Grants one 品质 7 item per name in the fixed list below, matched only by 词条名称 with no
    /// prefab-name fallback, in prefab-list order with no shuffle or cap.
    /// </summary>
    private void 发放特殊技能词条装备()
    {
        var 主控 = GamePlay.Instance;
        if (主控 == null || 主控.库存管理 == null)
        {
            return;
        }

        var 掉率配置实例 = 主控.掉率配置;
        var 词条池 = 掉率配置实例 != null ? 掉率配置实例.词条池 : null;
        if (掉率配置实例 == null || 词条池 == null)
        {
            return;
        }

        var 词条预制体列表 = 掉率配置实例.获取全部词条预制体();
        if (词条预制体列表 == null || 词条预制体列表.Count == 0)
        {
            return;
        }

        var 指定词条名单 = new HashSet<string>
        {
            "武器词条_剑魂",
            "词条_万剑归宗",
            "词条_球状闪电",
            "词条_雷霆链",
            "词条_元素炸弹",
            "词条_烈焰风暴",
            "词条_神圣裁决",
            "词条_天使之翼",
            "词条_影分身之术",
            "词条_色诱之术",
            "词条_致命暗袭",
            "词条_亡者之握",
            "词条_灵魂裂变",
            "词条_血怒狂化",
            "词条_圣盾守护",
            "词条_气海爆发",
            "词条_穿甲弹",
            "词条_自然共鸣箭",
            "饰品_凤凰羽毛",
            "饰品_龙牙项链"
        };

        var 生成词条列表 = new List<GameObject>();
        var 已加入名称 = new HashSet<string>();
        for (int i = 0; i < 词条预制体列表.Count; i++)
        {
            var 词条预制体 = 词条预制体列表[i];
            if (词条预制体 == null) continue;

            var 词条组件 = 词条预制体.GetComponent<词条base>();
            if (词条组件 == null) continue;

            string 词条名 = 词条组件.词条名称;
            if (string.IsNullOrEmpty(词条名)) continue;
            if (!指定词条名单.Contains(词条名)) continue;
            if (已加入名称.Contains(词条名)) continue;

            已加入名称.Add(词条名);
            生成词条列表.Add(词条预制体);
        }

        if (生成词条列表.Count == 0)
        {
            return;
        }

        int 成功数量 = 0;
        for (int i = 0; i < 生成词条列表.Count; i++)
        {
            var 词条预制体 = 生成词条列表[i];
            var 分类 = 词条池.获取词条分类(词条预制体);
            var 装备预制体 = 获取适配装备预制体(分类, 词条预制体, 掉率配置实例.装备管理, 掉率配置实例);
            if (装备预制体 == null) continue;

            GameObject 新装备 = Instantiate(装备预制体);
            EquipBase 装备脚本 = 新装备 != null ? 新装备.GetComponent<EquipBase>() : null;
            if (装备脚本 == null)
            {
                if (新装备 != null) Destroy(新装备);
                continue;
            }

            装备脚本.品质 = 7;
            装备脚本.等级 = Mathf.Max(1, 主控.冒险等级);
            装备脚本.初始词条 = 词条预制体;
            装备脚本.生成随机装备数值(true);

            if (主控.库存管理.尝试合并或存放物品(新装备))
            {
                成功数量++;
            }
            else if (新装备 != null)
            {
                Destroy(新装备);
            }
        }

        // Called after the loop, so 词条_色诱之术 can arrive a second time, in addition to any copy made
        // in the loop.
        bool 发放成功_色诱之术 = 发放指定词条测试装备("词条_色诱之术");
        Debug.Log($"[金手指] 生成特殊技能词条装备 {成功数量}/{生成词条列表.Count}，色诱之术保底装备={(发放成功_色诱之术 ? "成功" : "失败")}");
    }

    /// <summary>
    /// Unlike the batch methods, 初始词条 is left null and the 词条 is added afterwards when random
    /// generation did not produce it. Returns true only when the item reaches the inventory, even
    /// if the forced attach failed.
    /// </summary>
    private bool 发放指定词条测试装备(string 目标词条名称)
    {
        if (string.IsNullOrEmpty(目标词条名称))
        {
            return false;
        }

        var 主控 = GamePlay.Instance;
        if (主控 == null || 主控.库存管理 == null)
        {
            return false;
        }

        var 掉率配置实例 = 主控.掉率配置;
        var 词条池 = 掉率配置实例 != null ? 掉率配置实例.词条池 : null;
        var 词条预制体列表 = 掉率配置实例 != null ? 掉率配置实例.获取全部词条预制体() : null;
        if (掉率配置实例 == null || 词条池 == null || 词条预制体列表 == null || 词条预制体列表.Count == 0)
        {
            return false;
        }

        GameObject 目标词条预制体 = null;
        for (int i = 0; i < 词条预制体列表.Count; i++)
        {
            var 词条预制体 = 词条预制体列表[i];
            if (词条预制体 == null) continue;

            var 词条组件 = 词条预制体.GetComponent<词条base>();
            if (词条组件 == null) continue;

            // Takes the first prefab whose 词条名称 matches exactly.
            if (词条组件.词条名称 != 目标词条名称) continue;

            目标词条预制体 = 词条预制体;
            break;
        }

        if (目标词条预制体 == null)
        {
            Debug.LogWarning($"[金手指] 未找到目标词条预制体: {目标词条名称}");
            return false;
        }

        var 分类 = 词条池.获取词条分类(目标词条预制体);
        var 装备预制体 = 获取适配装备预制体(分类, 目标词条预制体, 掉率配置实例.装备管理, 掉率配置实例);
        if (装备预制体 == null)
        {
            Debug.LogWarning($"[金手指] 未找到适配装备预制体: {目标词条名称}");
            return false;
        }

        GameObject 新装备 = Instantiate(装备预制体);
        EquipBase 装备脚本 = 新装备 != null ? 新装备.GetComponent<EquipBase>() : null;
        if (装备脚本 == null)
        {
            if (新装备 != null) Destroy(新装备);
            return false;
        }

        装备脚本.品质 = 7;
        装备脚本.等级 = Mathf.Max(1, 主控.冒险等级);
        装备脚本.初始词条 = null;
        装备脚本.生成随机装备数值(true);

        if (!装备拥有指定词条(装备脚本, 目标词条名称))
        {
            if (!强制附加词条(装备脚本, 目标词条预制体))
            {
                Debug.LogWarning($"[金手指] 强制附加词条失败: {目标词条名称}");
            }
        }

        // The price is recalculated after the possible attach, so it reflects the final 词条列表.
        装备脚本.计算价格();

        bool 放入成功 = 主控.库存管理.尝试合并或存放物品(新装备);
        if (!放入成功 && 新装备 != null)
        {
            Destroy(新装备);
        }

        if (放入成功)
        {
            Debug.Log($"[金手指] 已额外发放测试装备，确保包含词条: {目标词条名称}");
        }

        return 放入成功;
    }

    /// <summary>
    /// Linear scan of 词条列表 comparing 词条名称; a null list, empty name or null equipment gives false.
    /// </summary>
    private bool 装备拥有指定词条(EquipBase 装备组件, string 目标词条名称)
    {
        if (装备组件 == null || string.IsNullOrEmpty(目标词条名称) || 装备组件.词条列表 == null)
        {
            return false;
        }

        for (int i = 0; i < 装备组件.词条列表.Count; i++)
        {
            var 词条组件 = 装备组件.词条列表[i];
            if (词条组件 == null) continue;
            if (词条组件.词条名称 == 目标词条名称)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Instantiates the 词条 under the container from 标准化词条容器, resets its local transform, links 父装备,
    /// appends it to 词条列表 (creating the list if null) and only then calls 初次生产属性. A prefab without
    /// 词条base is destroyed and gives false.
    /// </summary>
    private bool 强制附加词条(EquipBase 装备组件, GameObject 词条预制体)
    {
        if (装备组件 == null || 词条预制体 == null)
        {
            return false;
        }

        Transform 目标容器 = 装备组件.标准化词条容器();
        if (目标容器 == null)
        {
            return false;
        }

        GameObject 新词条实例 = Instantiate(词条预制体, 目标容器);
        if (新词条实例 == null)
        {
            return false;
        }

        新词条实例.transform.localPosition = Vector3.zero;
        新词条实例.transform.localRotation = Quaternion.identity;
        新词条实例.transform.localScale = Vector3.one;

        var 词条组件 = 新词条实例.GetComponent<词条base>();
        if (词条组件 == null)
        {
            Destroy(新词条实例);
            return false;
        }

        词条组件.父装备 = 装备组件;
        if (装备组件.词条列表 == null)
        {
            装备组件.词条列表 = new List<词条base>();
        }

        装备组件.词条列表.Add(词条组件);
        词条组件.初次生产属性();
        return true;
    }

    /// <summary>
    /// Uses 词条名称 when it is set and the GameObject name otherwise; a null prefab gives "", which
    /// the caller skips.
    /// </summary>
    private string 获取词条唯一名(GameObject 词条预制体)
    {
        if (词条预制体 == null)
        {
            return "";
        }

        var 词条组件 = 词条预制体.GetComponent<词条base>();
        if (词条组件 != null && !string.IsNullOrEmpty(词条组件.词条名称))
        {
            return 词条组件.词条名称;
        }

        return 词条预制体.name;
    }

    /// <summary>
    /// Fisher–Yates shuffle in place; for 3 items, i=2 swaps with j in 0..2 and then i=1 swaps with
    /// j in 0..1.
    /// </summary>
    private void 打乱列表(List<GameObject> 列表)
    {
        if (列表 == null || 列表.Count <= 1)
        {
            return;
        }

        for (int i = 列表.Count - 1; i > 0; i--)
        {
            // i + 1 is needed because the int Range excludes its maximum, so j covers 0..i and an
            // element may stay where it is.
            int j = Random.Range(0, i + 1);
            var 临时 = 列表[i];
            列表[i] = 列表[j];
            列表[j] = 临时;
        }
    }

    /// <summary>
    /// Returns an equipment prefab for the 词条 based on its 分类, and null when every fallback is
    /// empty; callers skip that 词条.
    /// </summary>
    private GameObject 获取适配装备预制体(词条池配置.词条分类 分类, GameObject 词条预制体, 装备管理 装备管理实例, 装备掉率配置 掉率)
    {
        string 词条名称 = 词条预制体 != null ? 词条预制体.GetComponent<词条base>()?.词条名称 : null;
        // These two names go on a staff whatever their 分类, falling back in order to 掉率.杖, a random
        // 剑, then 掉率.剑.
        if (词条名称 == "词条_球状闪电" || 词条名称 == "词条_雷霆链")
        {
            var 指定杖 = 从装备列表取随机(装备管理实例 != null ? 装备管理实例.法杖 : null);
            if (指定杖 == null)
            {
                指定杖 = 掉率 != null ? 掉率.杖 : null;
            }
            if (指定杖 == null)
            {
                指定杖 = 从装备列表取随机(装备管理实例 != null ? 装备管理实例.剑 : null);
            }
            if (指定杖 == null) return 掉率 != null ? 掉率.剑 : null;
            return 指定杖;
        }

        switch (分类)
        {
            // 饰品 falls back only to the 副手 list, with no 掉率 fallback, so it can return null.
            case 词条池配置.词条分类.饰品:
                var 饰品装备 = 从装备列表取随机(装备管理实例 != null ? 装备管理实例.饰品 : null);
                if (饰品装备 == null)
                {
                    饰品装备 = 从装备列表取随机(装备管理实例 != null ? 装备管理实例.副手 : null);
                }
                return 饰品装备;

            // 副手 falls back to the 盾 list and can also return null.
            case 词条池配置.词条分类.副手:
                var 副手装备 = 从装备列表取随机(装备管理实例 != null ? 装备管理实例.副手 : null);
                if (副手装备 == null)
                {
                    副手装备 = 从装备列表取随机(装备管理实例 != null ? 装备管理实例.盾 : null);
                }
                return 副手装备;

            // Weapon cases fall back to a single 掉率 prefab; 斧 and 长柄 fall back to 掉率.剑.
            case 词条池配置.词条分类.武器斧:
                var 指定斧 = 从装备列表取随机(装备管理实例 != null ? 装备管理实例.斧 : null);
                if (指定斧 == null) return 掉率 != null ? 掉率.剑 : null;
                return 指定斧;

            case 词条池配置.词条分类.武器长柄:
                var 指定长柄 = 从装备列表取随机(装备管理实例 != null ? 装备管理实例.长柄 : null);
                if (指定长柄 == null) return 掉率 != null ? 掉率.剑 : null;
                return 指定长柄;

            case 词条池配置.词条分类.武器法杖:
                var 指定杖 = 从装备列表取随机(装备管理实例 != null ? 装备管理实例.法杖 : null);
                if (指定杖 == null) return 掉率 != null ? 掉率.杖 : null;
                return 指定杖;

            case 词条池配置.词条分类.武器弓:
                var 指定弓 = 从装备列表取随机(装备管理实例 != null ? 装备管理实例.弓 : null);
                if (指定弓 == null) return 掉率 != null ? 掉率.弓 : null;
                return 指定弓;

            case 词条池配置.词条分类.武器剑:
                var 指定剑 = 从装备列表取随机(装备管理实例 != null ? 装备管理实例.剑 : null);
                if (指定剑 == null) return 掉率 != null ? 掉率.剑 : null;
                return 指定剑;

            case 词条池配置.词条分类.武器通用:
            case 词条池配置.词条分类.负面:
            // Unlisted 分类, 武器通用 and 负面 try random 剑, 斧, 长柄, 法杖 and 弓, then 掉率.剑, 杖 and 弓, stopping
            // at the first non-null.
            default:
                var 通用武器 = 从装备列表取随机(装备管理实例 != null ? 装备管理实例.剑 : null);
                通用武器 ??= 从装备列表取随机(装备管理实例 != null ? 装备管理实例.斧 : null);
                通用武器 ??= 从装备列表取随机(装备管理实例 != null ? 装备管理实例.长柄 : null);
                通用武器 ??= 从装备列表取随机(装备管理实例 != null ? 装备管理实例.法杖 : null);
                通用武器 ??= 从装备列表取随机(装备管理实例 != null ? 装备管理实例.弓 : null);
                通用武器 ??= 掉率 != null ? 掉率.剑 : null;
                通用武器 ??= 掉率 != null ? 掉率.杖 : null;
                通用武器 ??= 掉率 != null ? 掉率.弓 : null;
                return 通用武器;
        }
    }

    /// <summary>
    /// Gives a random non-null prefab, or null only when the list is null, empty or holds only
    /// nulls.
    /// </summary>
    private GameObject 从装备列表取随机(List<EquipBase> 列表)
    {
        if (列表 == null || 列表.Count == 0)
        {
            return null;
        }

        // Up to six random picks tolerate null slots; in a list of 4 with 3 nulls, all six miss
        // with chance 0.75^6, about 0.18, and the scan below then finds the one valid entry.
        for (int i = 0; i < 6; i++)
        {
            var 装备 = 列表[Random.Range(0, 列表.Count)];
            if (装备 != null)
            {
                return 装备.gameObject;
            }
        }

        for (int i = 0; i < 列表.Count; i++)
        {
            if (列表[i] != null)
            {
                return 列表[i].gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Instantiates one random prefab from each non-empty table under 技能表; an empty or missing
    /// table leaves that slot unchanged.
    /// </summary>
    private void 分配角色技能(character 角色类, character.职业 职业)
    {
        if (层级.Instance == null || 层级.Instance.技能管理器 == null) return;

        var 普攻表 = 层级.Instance.技能管理器.获得技能表(职业, "普通攻击");
        var 被动表 = 层级.Instance.技能管理器.获得技能表(职业, "被动技能");
        var 战技表 = 层级.Instance.技能管理器.获得技能表(职业, "战技");

        if (角色类.技能表 == null)
        {
            // A 技能表 child is created when the character has none, so instantiated skills always
            // get a parent.
            GameObject 技能表物体 = new GameObject("技能表");
            技能表物体.transform.SetParent(角色类.transform);
            角色类.技能表 = 技能表物体.transform;
        }

        if (普攻表 != null && 普攻表.Count > 0)
        {
            int 选中索引 = Random.Range(0, 普攻表.Count);
            var 普攻物体 = Instantiate(普攻表[选中索引], 角色类.技能表);
            SkillBase 普攻技能 = 普攻物体.GetComponent<SkillBase>();
            if (普攻技能 != null)
            {
                // 释放者 is set for 普攻 and 战技 only; the 被动技能 below is stored without it.
                普攻技能.释放者 = 角色类;
                角色类.普攻 = 普攻技能;
            }
        }

        if (被动表 != null && 被动表.Count > 0)
        {
            int 选中索引 = Random.Range(0, 被动表.Count);
            var 被动物体 = Instantiate(被动表[选中索引], 角色类.技能表);
            被动技能 被动技能实例 = 被动物体.GetComponent<被动技能>();
            if (被动技能实例 != null)
            {
                角色类.被动技能 = 被动技能实例;
            }
        }

        if (战技表 != null && 战技表.Count > 0)
        {
            int 选中索引 = Random.Range(0, 战技表.Count);
            var 战技物体 = Instantiate(战技表[选中索引], 角色类.技能表);
            SkillBase 战技技能 = 战技物体.GetComponent<SkillBase>();
            if (战技技能 != null)
            {
                战技技能.释放者 = 角色类;
                角色类.战技 = 战技技能;
            }
        }
    }
}
