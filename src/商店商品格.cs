/*
 * A shop item cell: 初始化 binds a config and its shop, loads the purchase count for the current
 * save, then fills the icon, name, description, price, limit text and lock masks. A purchase goes
 * through click_购买. It rolls the limit window forward, checks the limit and the unlock level, and
 * charges through 尝试支付, which returns a 支付记录. It then grants by item kind and passes that record
 * to 退款支付 on any grant failure. Purchase limits count per rolling 18000-second window and are
 * stored in the player save's record list under _存档Key, with ES3 as a read fallback. Update polls
 * the window each frame and redraws the countdown while sold out.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class 商店商品格 : MonoBehaviour
{
    [Header("UI引用")]
    public Image 图标Image;
    public TextMeshProUGUI 名称文本;
    public TextMeshProUGUI 描述文本;
    public TextMeshProUGUI 价格文本;
    public TextMeshProUGUI 限购文本;
    public Button 购买按钮;
    public GameObject 已售罄遮罩;
    public GameObject 未解锁遮罩;
    /// <summary>
    /// Values serialized under the name given in the attribute still load into this renamed field.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("货币图标")]
    public Image 价格图标容器;
    public Sprite 金币图标;
    public Sprite 钻石图标;
    public Sprite 家园币图标;

    /// <summary>
    /// Set by 初始化; almost every method here dereferences it after a null check or assumes it is
    /// set.
    /// </summary>
    [HideInInspector] public 商店商品配置 配置;
    [HideInInspector] public 商店UI 所属商店;

    /// <summary>
    /// 18000 seconds is a 5-hour window, so the "daily" limit actually resets every five hours.
    /// </summary>
    private const long 限购刷新秒数 = 18000L;
    private int _今日已购次数;
    /// <summary>
    /// Built in 初始化; used both as the 商品键 of the save record and as the prefix of the ES3 keys.
    /// </summary>
    private string _存档Key;
    /// <summary>
    /// Written only by 刷新限购显示; Update reads it to decide whether to redraw the countdown each
    /// frame.
    /// </summary>
    private bool _已售罄;
    /// <summary>
    /// Unix seconds at the start of the current limit window; 0 or less is treated as unset and
    /// replaced with the current time by 同步限购窗口状态.
    /// </summary>
    private long _限购窗口起始时间戳;
    /// <summary>
    /// The scale is captured on the first purchase only, so a purchase during a running punch tween
    /// resets to the original scale instead of a mid-tween scale.
    /// </summary>
    private bool _已缓存购买动效基准缩放;
    private Vector3 _购买动效基准缩放 = Vector3.one;

    /// <summary>
    /// True if any of the three holds: the explicit flag, a dedicated blessing prefab, or an item
    /// prefab that carries a 赐福base component.
    /// </summary>
    private bool 是赐福商品配置()
    {
        return 配置 != null && (配置.是赐福商品 || 配置.赐福预制体 != null || (配置.物品预制体 != null && 配置.物品预制体.GetComponent<赐福base>() != null));
    }

    /// <summary>
    /// Prefers the dedicated blessing prefab and falls back to the item prefab, which may also be
    /// null.
    /// </summary>
    private GameObject 获取赐福预制体()
    {
        if (配置 == null)
            return null;
        if (配置.赐福预制体 != null)
            return 配置.赐福预制体;
        return 配置.物品预制体;
    }

    /// <summary>
    /// Legendary means the quality clamps to 3, so any configured value of 3 or more counts, and
    /// there is a non-empty home-item requirement list; such items are paid with home items instead
    /// of currency.
    /// </summary>
    private bool 是传奇赐福商品()
    {
        return 是赐福商品配置()
               && Mathf.Clamp(配置.赐福品质, 0, 3) >= 3
               && 配置.传奇赐福家园物品需求 != null
               && 配置.传奇赐福家园物品需求.Count > 0;
    }

    /// <summary>
    /// Takes the first entry in the draw panel's quality list whose quality matches and whose
    /// multiplier is positive; null entries or non-positive multipliers are skipped. If none is
    /// found, the built-in table applies, e.g. quality 7 clamps to 3 and gives 3.0.
    /// </summary>
    private float 获取赐福品质倍率(int 品质)
    {
        int 品质下标 = Mathf.Clamp(品质, 0, 3);

        赐福抽卡面板 抽卡面板 = 所属商店 != null ? 所属商店.抽卡面板 : null;
        if (抽卡面板 != null && 抽卡面板.品质列表 != null && 抽卡面板.品质列表.Count > 0)
        {
            赐福抽卡面板.卡牌品质 目标品质 = (赐福抽卡面板.卡牌品质)品质下标;
            for (int i = 0; i < 抽卡面板.品质列表.Count; i++)
            {
                赐福抽卡面板.品质配置 配置项 = 抽卡面板.品质列表[i];
                if (配置项 == null)
                    continue;
                if (配置项.品质 != 目标品质)
                    continue;

                if (配置项.数值倍率 > 0f)
                    return 配置项.数值倍率;
            }
        }

        // 默认倍率：普通1 / 稀有1.5 / 史诗2.0 / 传说3.0
        switch (品质下标)
        {
            case 0: return 1f;
            case 1: return 1.5f;
            case 2: return 2.0f;
            default: return 3.0f;
        }
    }

    private int 计算赐福品质数值(int 基础值, int 品质)
    {
        float 倍率 = 获取赐福品质倍率(品质);
        // Example: base 10 at quality 1 gives 10 × 1.5 = 15; base 7 gives 10.5, which
        // Mathf.RoundToInt rounds to the even 10.
        return Mathf.RoundToInt(基础值 * 倍率);
    }

    private int 获取赐福家园币价格()
    {
        if (配置 == null)
            return 0;
        return Mathf.Max(0, 配置.赐福家园币价格);
    }

    /// <summary>
    /// Home-coin settlement is chosen only by a positive home-coin price; when it is chosen, the
    /// gold price is ignored for blessings.
    /// </summary>
    private bool 赐福使用家园币结算()
    {
        return 配置 != null && 配置.赐福家园币价格 > 0;
    }

    private int 获取赐福金币价格()
    {
        if (配置 == null)
            return 0;
        return Mathf.Max(0, 配置.金币价格);
    }

    /// <summary>
    /// The localization key is built from the enum value; a missing translation, or one that comes
    /// back as the key, yields an empty name. Any non-fruit type is treated as an animal product.
    /// </summary>
    private string 获取赐福家园物品名称(赐福家园物品需求 需求)
    {
        if (需求 == null)
            return string.Empty;

        if (需求.类型 == 赐福家园物品需求.物品类型.果实)
        {
            string key = $"家园_果实_{需求.果实类型}";
            string text = I2.Loc.LocalizationManager.GetTranslation(key);
            return (!string.IsNullOrEmpty(text) && text != key) ? text : string.Empty;
        }

        string animalKey = $"家园_产物_{需求.动物产物类型}";
        string animalText = I2.Loc.LocalizationManager.GetTranslation(animalKey);
        return (!string.IsNullOrEmpty(animalText) && animalText != animalKey) ? animalText : string.Empty;
    }

    private Sprite 获取赐福家园物品图标(赐福家园物品需求 需求)
    {
        if (需求 == null)
            return null;

        var 背包 = 家园系统.家园背包管理器.Instance;
        if (背包 == null)
            return null;

        if (需求.类型 == 赐福家园物品需求.物品类型.果实)
        {
            var 配置 = 背包.获取果实配置(需求.果实类型);
            return 配置?.图标;
        }

        var 产物配置 = 背包.获取动物产物配置(需求.动物产物类型);
        return 产物配置?.图标;
    }

    /// <summary>
    /// Returns 0 when the home backpack manager is absent, so any positive requirement then fails
    /// the stock check in 尝试支付.
    /// </summary>
    private int 获取赐福家园物品数量(赐福家园物品需求 需求)
    {
        if (需求 == null)
            return 0;

        var 背包 = 家园系统.家园背包管理器.Instance;
        if (背包 == null)
            return 0;

        if (需求.类型 == 赐福家园物品需求.物品类型.果实)
        {
            return 背包.获取果实数量(需求.果实类型);
        }

        return 背包.获取动物产物数量(需求.动物产物类型);
    }

    /// <summary>
    /// Uses the localized text unless it is empty or echoes the key back, then shows it as a
    /// failure tip and logs it.
    /// </summary>
    private void 显示购买失败提示(string key, string fallback)
    {
        string text = I2.Loc.LocalizationManager.GetTranslation(key);
        if (string.IsNullOrEmpty(text) || text == key)
            text = fallback;

        家园系统.家园提示.显示(text, 家园系统.提示类型.失败);
        Debug.Log("[商店] " + text);
    }

    /// <summary>
    /// Order matters: the key must exist before loading counts, and the count must be loaded before
    /// 刷新显示 reads it. cfg.name is dereferenced, so cfg must not be null.
    /// </summary>
    public void 初始化(商店商品配置 cfg, 商店UI shop)
    {
        配置 = cfg;
        所属商店 = shop;
        // 存档隔离Key：含存档插槽，防止不同存档共享限购次数
        _存档Key = 构建存档隔离Key(cfg.name);
        载入今日购买次数();
        刷新显示();
    }

    /// <summary>
    /// 构建带存档插槽的隔离Key，不同存档的商品限购互相独立
    /// </summary>
    private string 构建存档隔离Key(string 商品名)
    {
        // A slot of -1 (unknown) falls back to the key without a slot, which every save then
        // shares.
        int 插槽 = 获取当前存档位();
        if (插槽 >= 0)
            return $"商店日购_槽{插槽}_{商品名}";
        return "商店日购_" + 商品名; // 降级：当前存档位未知时用旧Key
    }

    /// <summary>
    /// 从存档系统获取当前存档位，-1表示未知
    /// </summary>
    private int 获取当前存档位()
    {
        // Reads the slot from a 存档 component in the scene first, then from the ES3 "SelectSave"
        // key. Exceptions from ES3 are swallowed and yield -1.
        var 存档系统 = Object.FindFirstObjectByType<存档>();
        if (存档系统 != null)
            return 存档系统.序号;

        try
        {
            if (ES3.KeyExists("SelectSave"))
                return ES3.Load<int>("SelectSave", 0);
        }
        catch { }

        return -1;
    }

    private void 刷新显示()
    {
        if (配置 == null)
            return;

        // 图标
        if (图标Image != null && 配置.图标 != null)
        {
            图标Image.sprite = 配置.图标;
        }
        else if (图标Image != null && 是赐福商品配置())
        {
            GameObject 赐福预制体 = 获取赐福预制体();
            赐福base 赐福 = 赐福预制体 != null ? 赐福预制体.GetComponent<赐福base>() : null;
            if (赐福 != null && 赐福.背景图 != null)
                图标Image.sprite = 赐福.背景图;
        }
        else if (图标Image != null && 配置.物品预制体 != null)
        {
            EquipBase eq = 配置.物品预制体.GetComponent<EquipBase>();
            Goodsbase gs = 配置.物品预制体.GetComponent<Goodsbase>();
            if (eq != null && eq.图标 != null)
                图标Image.sprite = eq.图标;
            else if (gs != null && gs.图标 != null)
                图标Image.sprite = gs.图标;
        }

        // 名称
        if (名称文本 != null)
        {
            // The name comes from the translated 显示名Key, else the item prefab name, else "?". A
            // blessing without a key is then overridden by its translated blessing name.
            string displayName = !string.IsNullOrEmpty(配置.显示名Key)
                ? I2.Loc.LocalizationManager.GetTranslation(配置.显示名Key)
                : (配置.物品预制体 != null ? 配置.物品预制体.name : "?");

            if (string.IsNullOrEmpty(配置.显示名Key) && 是赐福商品配置())
            {
                GameObject 赐福预制体 = 获取赐福预制体();
                赐福base 赐福实例 = 赐福预制体 != null ? 赐福预制体.GetComponent<赐福base>() : null;
                if (赐福实例 != null)
                    displayName = I2.Loc.LocalizationManager.GetTranslation($"赐福_{赐福实例.赐福}");
            }

            // 资源描述后缀（如"增加土地:3"）
            if (!string.IsNullOrWhiteSpace(配置.扩展))
                displayName += 配置.扩展;

            名称文本.text = displayName;

            // 批量购买加数量标记
            // 批量购买标记：购买数量 > 1 或钻石礼包数量 > 1
            if (配置.购买数量 > 1)
            {
                名称文本.text += " ×" + 配置.购买数量;
            }
            else if (配置.是钻石礼包 && 配置.获得钻石数 > 0)
            {
                名称文本.text += " ×" + 配置.获得钻石数;
            }
        }

        // 描述
        string desc = "";
        if (是赐福商品配置())
        {
            GameObject 赐福预制体 = 获取赐福预制体();
            赐福base 赐福实例 = 赐福预制体 != null ? 赐福预制体.GetComponent<赐福base>() : null;
            if (赐福实例 != null)
            {
                string 赐福描述模板 = I2.Loc.LocalizationManager.GetTranslation($"赐福描述_{赐福实例.赐福}");
                // Uses the same scaling as the grant in click_购买, so the shown number matches what
                // is granted, e.g. base 20 at quality 2 shows 40. A missing template leaves the
                // description empty.
                int 展示数值 = 计算赐福品质数值(赐福实例.数值, Mathf.Clamp(配置.赐福品质, 0, 3));
                desc = !string.IsNullOrEmpty(赐福描述模板) ? string.Format(赐福描述模板, 展示数值) : "";
            }
        }
        else if (!string.IsNullOrEmpty(配置.描述Key))
        {
            desc = I2.Loc.LocalizationManager.GetTranslation(配置.描述Key) ?? "";
        }

        // Without a separate description field, a non-empty description is appended under the name
        // at 70% size.
        if (描述文本 != null)
            描述文本.text = desc;
        // 无描述文本时追加到名称文本后面
        else if (名称文本 != null && !string.IsNullOrEmpty(desc))
            名称文本.text += "\n<size=70%>" + desc + "</size>";

        // 价格
        刷新价格显示();

        // 限购
        刷新限购显示();

        // 限购次数耗尽 → 禁用购买
        刷新可购状态();
    }

    /// <summary>
    /// Three cases: legendary blessings list home items, other blessings show the home-coin or gold
    /// price, and everything else shows the gold or diamond price.
    /// </summary>
    private void 刷新价格显示()
    {
        if (价格文本 == null) return;

        if (是赐福商品配置())
        {
            if (是传奇赐福商品())
            {
                var 需求列表 = 配置.传奇赐福家园物品需求;
                if (需求列表 != null && 需求列表.Count > 0)
                {
                    string 价格摘要 = string.Empty;
                    // At most the first two entries are summarized, and null or zero entries still
                    // use up one of those slots. With three requirements, the text ends in " ..."
                    // after the first two.
                    int 显示数量 = Mathf.Min(2, 需求列表.Count);
                    for (int i = 0; i < 显示数量; i++)
                    {
                        var 需求 = 需求列表[i];
                        if (需求 == null || 需求.数量 <= 0)
                            continue;

                        if (!string.IsNullOrEmpty(价格摘要))
                            价格摘要 += " + ";

                        价格摘要 += $"{获取赐福家园物品名称(需求)}x{需求.数量}";
                    }

                    if (需求列表.Count > 显示数量)
                        价格摘要 += " ...";

                    价格文本.text = string.IsNullOrEmpty(价格摘要) ? "需家园物品" : 价格摘要;
                    if (价格图标容器 != null)
                        价格图标容器.sprite = 获取赐福家园物品图标(需求列表[0]);
                    return;
                }
            }

            bool 使用家园币 = 赐福使用家园币结算();
            int 金额 = 使用家园币 ? 获取赐福家园币价格() : 获取赐福金币价格();
            价格文本.text = 家园系统.家园工具.格式化数字(金额);

            if (价格图标容器 != null)
            {
                // 优先使用配置的 sprite 引用；未配置家园币图标时取家园管理器的图标
                Sprite 图标 = null;
                if (使用家园币)
                {
                    图标 = 家园币图标;
                    // The icon field takes precedence; without it, the sprite comes from the home
                    // manager's coin icon image, if that exists.
                    if (图标 == null)
                        图标 = 家园系统.家园管理器.Instance?.家园币图标?.sprite;
                }
                else
                {
                    图标 = 金币图标;
                }
                价格图标容器.sprite = 图标;
            }
            return;
        }

        // Any positive gold price means gold; otherwise the diamond price is shown, even if it is
        // 0.
        bool 使用金币 = 配置.金币价格 > 0;
        int 价格 = 使用金币 ? 配置.金币价格 : 配置.钻石价格;
        价格文本.text = 家园系统.家园工具.格式化数字(价格);
        if (价格图标容器 != null)
            价格图标容器.sprite = 使用金币 ? 金币图标 : 钻石图标;
    }

    private void 刷新限购显示()
    {
        if (限购文本 == null) return;
        // A limit of 0 or less means unlimited: the text is hidden and _已售罄 keeps its previous
        // value.
        if (配置.每日限购次数 <= 0)
        {
            限购文本.gameObject.SetActive(false);
            return;
        }
        限购文本.gameObject.SetActive(true);

        // Example: limit 3 with 1 bought shows "2/3"; with 3 bought, it switches to the countdown.
        int 剩余 = 配置.每日限购次数 - _今日已购次数;
        _已售罄 = 剩余 <= 0;
        if (_已售罄)
        {
            // 显示刷新倒计时
            显示刷新倒计时();
        }
        else
        {
            限购文本.text = $"{剩余}/{配置.每日限购次数}";
        }
    }

    private void 显示刷新倒计时()
    {
        if (限购文本 == null) return;

        long 当前时间戳 = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // Example: a window start of 1000 at time 10000 leaves 1000 + 18000 − 10000 = 9000
        // seconds, shown as 02:30:00.
        long 距离刷新秒数 = _限购窗口起始时间戳 + 限购刷新秒数 - 当前时间戳;
        if (距离刷新秒数 <= 0)
        {
            // Once the window has passed, syncing resets the count, and the limit text and button
            // state are redrawn instead of the countdown.
            同步限购窗口状态();
            刷新限购显示();
            刷新可购状态();
            return;
        }

        var 倒计时 = System.TimeSpan.FromSeconds(距离刷新秒数);

        if (倒计时.TotalSeconds <= 0)
        {
            同步限购窗口状态();
            刷新限购显示();
            刷新可购状态();
            return;
        }
        // Only the Hours component is used. The window is at most 5 hours, so the hours never
        // exceed 24.
        int 小时 = 倒计时.Hours;
        int 分钟 = 倒计时.Minutes;
        int 秒 = 倒计时.Seconds;

        限购文本.text = $"{小时:D2}:{分钟:D2}:{秒:D2}";
    }

    private void Update()
    {
        // Syncs every frame, but redraws only when the window start or count changed, so the texts
        // are not rewritten each frame.
        if (配置 != null && 配置.每日限购次数 > 0)
        {
            long 上次窗口起始 = _限购窗口起始时间戳;
            int 上次已购 = _今日已购次数;
            同步限购窗口状态();
            if (上次窗口起始 != _限购窗口起始时间戳 || 上次已购 != _今日已购次数)
            {
                刷新限购显示();
                刷新可购状态();
            }
        }

        // 如果已售罄，每帧更新倒计时
        if (_已售罄 && 配置 != null && 配置.每日限购次数 > 0)
        {
            显示刷新倒计时();
        }
    }

    private void 刷新可购状态()
    {
        // A limit of 0 means never sold out. GamePlay.Instance is read only when an unlock level
        // above 0 is set.
        bool 售罄 = 配置.每日限购次数 > 0 && _今日已购次数 >= 配置.每日限购次数;
        // 冒险等级未满足：0=直接解锁，>0=需要达到该等级
        bool 未解锁 = 配置.解锁冒险等级 > 0 && GamePlay.Instance.冒险等级 < 配置.解锁冒险等级;

        if (已售罄遮罩 != null)
            已售罄遮罩.SetActive(售罄);

        if (未解锁遮罩 != null)
            未解锁遮罩.SetActive(未解锁);

        if (购买按钮 != null)
            购买按钮.interactable = !售罄 && !未解锁;
    }

    public void click_购买()
    {
        Debug.Log("[商店] click_购买 触发");

        if (配置 == null)
        {
            Debug.Log("[商店] 配置为NULL");
            return;
        }

        Debug.Log($"[商店] 商品={配置.name} 是钻石礼包={配置.是钻石礼包} 是资源商品={配置.是资源商品} 物品预制体={(配置.物品预制体 != null ? 配置.物品预制体.name : "NULL")}");

        if (声音.Instance != null)
            声音.Instance.播放UI按钮();

        // Syncing first means a click just after a window ends counts against the new window
        // instead of being rejected as sold out.
        同步限购窗口状态();

        if (配置.每日限购次数 > 0 && _今日已购次数 >= 配置.每日限购次数)
        {
            Debug.Log("[商店] 本轮限购已达上限");
            return;
        }

        if (配置.解锁冒险等级 > 0 && GamePlay.Instance.冒险等级 < 配置.解锁冒险等级)
        {
            Debug.Log("[商店] 尚未解锁此商品");
            return;
        }

        // 扣货币
        if (!尝试支付(out 支付记录 支付记录))
            return;

        // 发放
        Debug.Log("[商店] 开始发放商品");
        // Branch order decides a config that sets several flags: diamond pack, supporter pack,
        // resource, blessing, then plain item prefab.
        if (配置.是钻石礼包)
        {
            Debug.Log("[商店] 发放钻石礼包: " + 配置.获得钻石数);
            GamePlay.Instance.增加钻石(配置.获得钻石数);
            GamePlay.Instance.刷新资源();
        }
        else if (配置.是支持者包装备商品)
        {
            if (层级.Instance == null || 层级.Instance.存档 == null)
            {
                退款支付(支付记录);
                return;
            }

            // The reward call returning false is treated as a full backpack; the payment is then
            // refunded.
            if (!层级.Instance.存档.发放支持者包奖励(false))
            {
                显示购买失败提示("背包_您的背包已满", "背包空间不足");
                退款支付(支付记录);
                return;
            }
        }
        else if (配置.是资源商品)
        {
            if (GamePlay.Instance.资源 != null)
            {
                // 创建一个临时Goodsbase来复用商品自身的数量
                GameObject 临时物 = new GameObject("_临时资源");
                Goodsbase 临时Goods = 临时物.AddComponent<Goodsbase>();
                临时Goods.数量 = 配置.购买数量;
                GamePlay.Instance.资源.转化数量(临时Goods, 配置.对应资源类型);
                Object.Destroy(临时物);
                GamePlay.Instance.资源.刷新资源();
            }
        }
        else if (是赐福商品配置())
        {
            GamePlay.Instance?.规范化赐福状态();

            GameObject 预制体 = 获取赐福预制体();
            // The grant works on an instantiated copy, so scaling 数值 below does not change the
            // prefab asset itself.
            GameObject 临时对象 = 预制体 != null ? Object.Instantiate(预制体) : null;
            赐福base 赐福组件 = 临时对象 != null ? 临时对象.GetComponent<赐福base>() : null;
            if (赐福组件 == null)
            {
                Debug.LogWarning("[商店] 赐福商品缺少有效赐福预制体，已退款");
                if (临时对象 != null)
                    Object.Destroy(临时对象);
                退款支付(支付记录);
                return;
            }

            int 品质下标 = Mathf.Clamp(配置.赐福品质, 0, 3);
            赐福组件.数值 = 计算赐福品质数值(赐福组件.数值, 品质下标);

            // Home-coin payments renew in home coins; gold and home-item payments renew in gold.
            // Service gold is non-zero only when gold was actually paid.
            GamePlay.赐福续费货币类型 续费货币 = 支付记录.类型 == 支付类型.家园币
                ? GamePlay.赐福续费货币类型.家园币
                : GamePlay.赐福续费货币类型.金币;
            int 服务金币 = 支付记录.类型 == 支付类型.金币 ? Mathf.Max(0, 支付记录.数值) : 0;
            GamePlay.Instance.获得赐福(赐福组件, 品质下标, 续费货币, 服务金币);
            Object.Destroy(临时对象);

            // 新手引导：购买祝福完成检测
            try { 新手引导管理器.Instance?.购买赐福完成(); } catch { }
        }
        else if (配置.物品预制体 != null)
        {
            // 预检背包空间
            if (GamePlay.Instance.库存管理.获取空闲仓库格子数量() <= 0)
            {
                Debug.Log(I2.Loc.LocalizationManager.GetTranslation("背包_您的背包已满！"));
                退款支付(支付记录);
                return;
            }

            GameObject 临时对象 = Object.Instantiate(配置.物品预制体);
            Goodsbase 物品组件 = 临时对象.GetComponent<Goodsbase>();
            if (物品组件 != null)
            {
                // The bundle count applies only to prefabs with a Goodsbase; other items are
                // stored as-is.
                物品组件.数量 = 配置.购买数量;
            }
            GamePlay.Instance.库存管理.存放物品(临时对象);
        }

        GamePlay.Instance.刷新资源();

        // 更新限购记录
        if (配置.每日限购次数 > 0)
        {
            _今日已购次数++;
            保存今日购买次数();
        }

        // 按钮动效：短暂缩放脉冲
        if (!_已缓存购买动效基准缩放)
        {
            _购买动效基准缩放 = transform.localScale;
            _已缓存购买动效基准缩放 = true;
        }
        // Kills any running tween and restores the cached scale before punching by 0.2 for 0.3 s
        // (vibrato 5, elasticity 0.5), so rapid clicks do not stack scale changes.
        DG.Tweening.ShortcutExtensions.DOKill(transform);
        transform.localScale = _购买动效基准缩放;
        DG.Tweening.ShortcutExtensions.DOPunchScale(transform, Vector3.one * 0.2f, 0.3f, 5, 0.5f);

        刷新限购显示();
        刷新可购状态();
    }

    private enum 支付类型
    {
        无 = 0,
        金币 = 1,
        钻石 = 2,
        家园币 = 3,
        家园物品 = 4
    }

    /// <summary>
    /// Holds what was charged so that 退款支付 can return exactly the same amount or items.
    /// </summary>
    private struct 支付记录
    {
        public 支付类型 类型;
        public int 数值;
        public System.Collections.Generic.List<赐福家园物品需求> 消耗物品;
    }

    /// <summary>
    /// On failure, it returns false with a default record and nothing charged; on success, the
    /// record describes the charge.
    /// </summary>
    private bool 尝试支付(out 支付记录 记录)
    {
        记录 = default(支付记录);
        if (配置 == null)
            return false;

        if (是赐福商品配置())
        {
            if (是传奇赐福商品())
            {
                var 家园背包 = 家园系统.家园背包管理器.Instance;
                if (家园背包 == null)
                {
                    显示购买失败提示("家园新版_赐福_家园背包未就绪", "家园背包未就绪");
                    return false;
                }

                var 需求列表 = 配置.传奇赐福家园物品需求;
                if (需求列表 == null || 需求列表.Count == 0)
                {
                    显示购买失败提示("家园新版_赐福_需配置传奇兑换物品", "该传说赐福未配置兑换物品");
                    return false;
                }

                // The first pass checks every requirement, so a shortfall fails before any item
                // has been deducted.
                for (int i = 0; i < 需求列表.Count; i++)
                {
                    var 需求 = 需求列表[i];
                    if (需求 == null || 需求.数量 <= 0)
                        continue;

                    if (获取赐福家园物品数量(需求) < 需求.数量)
                    {
                        string 名称 = 获取赐福家园物品名称(需求);
                        string 模板 = I2.Loc.LocalizationManager.GetTranslation("家园新版_赐福_物品不足");
                        string tip = string.IsNullOrEmpty(模板) ? null : string.Format(模板, 名称);
                        if (string.IsNullOrEmpty(tip) || tip.Contains("家园新版_赐福_物品不足"))
                            tip = "家园物品不足：" + 名称;

                        家园系统.家园提示.显示(tip, 家园系统.提示类型.失败);
                        Debug.Log("[商店] " + tip);
                        return false;
                    }
                }

                // Each deducted entry is copied, so the refund uses the amounts actually taken
                // even if the config list changes later.
                var 已扣除 = new System.Collections.Generic.List<赐福家园物品需求>();
                for (int i = 0; i < 需求列表.Count; i++)
                {
                    var 需求 = 需求列表[i];
                    if (需求 == null || 需求.数量 <= 0)
                        continue;

                    bool 扣除成功 = 需求.类型 == 赐福家园物品需求.物品类型.果实
                        ? 家园背包.消耗果实(需求.果实类型, 需求.数量)
                        : 家园背包.消耗动物产物(需求.动物产物类型, 需求.数量);

                    // When a deduction fails mid-way, everything deducted so far is added back
                    // before reporting failure.
                    if (!扣除成功)
                    {
                        // 出现并发变更导致扣除失败时回滚，确保不吞物品
                        for (int j = 0; j < 已扣除.Count; j++)
                        {
                            var 回滚项 = 已扣除[j];
                            if (回滚项.类型 == 赐福家园物品需求.物品类型.果实)
                                家园背包.添加果实(回滚项.果实类型, 回滚项.数量);
                            else
                                家园背包.添加动物产物(回滚项.动物产物类型, 回滚项.数量);
                        }

                        显示购买失败提示("家园新版_赐福_兑换失败", "兑换失败，请重试");
                        return false;
                    }

                    已扣除.Add(new 赐福家园物品需求
                    {
                        类型 = 需求.类型,
                        果实类型 = 需求.果实类型,
                        动物产物类型 = 需求.动物产物类型,
                        数量 = 需求.数量
                    });
                }

                记录 = new 支付记录
                {
                    类型 = 支付类型.家园物品,
                    数值 = 0,
                    消耗物品 = 已扣除
                };
                return true;
            }

            int 价格家园币 = 获取赐福家园币价格();
            int 价格金币 = 获取赐福金币价格();

            if (赐福使用家园币结算())
            {
                if (价格家园币 > 0)
                {
                    var 管理器 = 家园系统.家园管理器.Instance;
                    if (管理器 == null || 管理器.存档数据 == null || 管理器.存档数据.家园币 < 价格家园币)
                    {
                        显示购买失败提示("家园新版_家园币不足", "家园币不足");
                        return false;
                    }

                    bool 扣币成功 = 管理器.消耗家园币(价格家园币);
                    if (!扣币成功)
                    {
                        显示购买失败提示("家园新版_家园币不足", "家园币不足");
                        return false;
                    }
                }

                记录 = new 支付记录 { 类型 = 支付类型.家园币, 数值 = 价格家园币, 消耗物品 = null };
                return true;
            }

            // A gold price of 0 makes the blessing free, recorded as a gold payment of 0.
            if (价格金币 > 0)
            {
                if (!GamePlay.Instance.检查金币余额(价格金币))
                {
                    显示购买失败提示("通用_金币不够", "金币不足");
                    return false;
                }
                GamePlay.Instance.减少金币(价格金币);
            }

            记录 = new 支付记录 { 类型 = 支付类型.金币, 数值 = 价格金币, 消耗物品 = null };
            return true;
        }

        // Normal goods are paid in gold when the gold price is positive, otherwise in diamonds at
        // the diamond price.
        bool 使用金币 = 配置.金币价格 > 0;
        int 价格 = 使用金币 ? 配置.金币价格 : 配置.钻石价格;
        if (使用金币)
        {
            if (!GamePlay.Instance.检查金币余额(价格))
            {
                显示购买失败提示("通用_金币不够", "金币不足");
                return false;
            }
            GamePlay.Instance.减少金币(价格);
            记录 = new 支付记录 { 类型 = 支付类型.金币, 数值 = 价格, 消耗物品 = null };
            return true;
        }

        if (!GamePlay.Instance.检查钻石余额(价格))
        {
            显示购买失败提示("通用_钻石不够", "钻石不足");
            return false;
        }
        GamePlay.Instance.减少钻石(价格);
        记录 = new 支付记录 { 类型 = 支付类型.钻石, 数值 = 价格, 消耗物品 = null };
        return true;
    }

    private void 退款支付(支付记录 记录)
    {
        // 无 and unknown kinds refund nothing; home coins are refunded only when the amount is
        // positive.
        switch (记录.类型)
        {
            case 支付类型.金币:
                GamePlay.Instance.增加金币(记录.数值);
                break;
            case 支付类型.钻石:
                GamePlay.Instance.增加钻石(记录.数值);
                break;
            case 支付类型.家园币:
                if (记录.数值 > 0)
                {
                    家园系统.家园管理器.Instance?.增加家园币(记录.数值);
                }
                break;
            case 支付类型.家园物品:
                var 背包 = 家园系统.家园背包管理器.Instance;
                if (背包 != null && 记录.消耗物品 != null)
                {
                    for (int i = 0; i < 记录.消耗物品.Count; i++)
                    {
                        var 需求 = 记录.消耗物品[i];
                        if (需求 == null || 需求.数量 <= 0)
                            continue;

                        if (需求.类型 == 赐福家园物品需求.物品类型.果实)
                            背包.添加果实(需求.果实类型, 需求.数量);
                        else
                            背包.添加动物产物(需求.动物产物类型, 需求.数量);
                    }
                }
                break;
            default:
                break;
        }
    }

    // ----- 每日限购持久化 -----
    private void 载入今日购买次数()
    {
        // Both fields are reset first, so every return path starts from a clean state.
        _今日已购次数 = 0;
        _限购窗口起始时间戳 = 0;

        long 当前时间戳 = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        // 优先：从存档系统读取（带存档隔离）
        存档类 进度 = 层级.Instance?.存档?.获取当前玩家存档类();
        // The player save record is preferred. Without a matching record, any old ES3 values under
        // the same key prefix are imported and then added to the save list.
        if (进度 != null)
        {
            if (进度.商店限购记录 == null)
                进度.商店限购记录 = new System.Collections.Generic.List<商店限购存档项>();

            商店限购存档项 项 = null;
            for (int i = 0; i < 进度.商店限购记录.Count; i++)
            {
                var 记录 = 进度.商店限购记录[i];
                if (记录 != null && 记录.商品键 == _存档Key)
                {
                    项 = 记录;
                    break;
                }
            }

            // 兼容迁移：旧版本保存在 ES3 中
            if (项 == null)
            {
                long 旧窗口起始 = 0;
                int 旧次数 = 0;
                bool 已迁移 = false;

                try
                {
                    string 窗口Key = _存档Key + "_窗口起始";
                    string 次数Key = _存档Key + "_次数";
                    if (ES3.KeyExists(窗口Key))
                    {
                        旧窗口起始 = ES3.Load<long>(窗口Key);
                        已迁移 = true;
                    }
                    if (ES3.KeyExists(次数Key))
                    {
                        旧次数 = ES3.Load<int>(次数Key);
                        已迁移 = true;
                    }
                }
                catch { }

                // The imported window start is used only if it is positive; otherwise the window
                // starts now. Negative counts are clamped to 0.
                项 = new 商店限购存档项
                {
                    商品键 = _存档Key,
                    窗口起始时间戳 = (已迁移 && 旧窗口起始 > 0) ? 旧窗口起始 : 当前时间戳,
                    已购次数 = Mathf.Max(0, 旧次数)
                };

                进度.商店限购记录.Add(项);
            }

            // A stored start of 0 or less is replaced by now. The following sync resets the count
            // when whole windows have passed since the stored start.
            _限购窗口起始时间戳 = 项.窗口起始时间戳 > 0 ? 项.窗口起始时间戳 : 当前时间戳;
            _今日已购次数 = Mathf.Max(0, 项.已购次数);
            同步限购窗口状态();
            return;
        }

        // 降级：无玩家存档时使用本地 ES3
        try
        {
            string 窗口Key = _存档Key + "_窗口起始";
            string 次数Key = _存档Key + "_次数";

            if (ES3.KeyExists(窗口Key))
                _限购窗口起始时间戳 = ES3.Load<long>(窗口Key);
            else
                _限购窗口起始时间戳 = 当前时间戳;

            if (ES3.KeyExists(次数Key))
                _今日已购次数 = ES3.Load<int>(次数Key);

            同步限购窗口状态();
        }
        catch (System.Exception e)
        {
            Debug.LogWarning($"[商店] 载入购买次数失败: {e.Message}");
            _今日已购次数 = 0;
            _限购窗口起始时间戳 = 当前时间戳;
        }
    }

    private void 同步限购窗口状态()
    {
        // No-op for unlimited items, so their window start stays 0.
        if (配置 == null || 配置.每日限购次数 <= 0)
            return;

        long 当前时间戳 = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        if (_限购窗口起始时间戳 <= 0)
            _限购窗口起始时间戳 = 当前时间戳;

        long 已过秒数 = 当前时间戳 - _限购窗口起始时间戳;
        if (已过秒数 >= 限购刷新秒数)
        {
            // Advances by whole windows so resets stay aligned to the original start. Example:
            // start 100 and now 40000 gives 39900 seconds elapsed and 2 windows, so the new start
            // is 36100 and the next reset is at 54100.
            long 跨过窗口数 = 已过秒数 / 限购刷新秒数;
            _限购窗口起始时间戳 += 跨过窗口数 * 限购刷新秒数;
            _今日已购次数 = 0;
            保存今日购买次数();
        }
    }

    /// <summary>
    /// Finds or creates the record for _存档Key in the current player save and writes the window
    /// start and the count clamped to 0 or more; without a player save, it does nothing.
    /// </summary>
    private void 保存今日购买次数()
    {
        存档类 进度 = 层级.Instance?.存档?.获取当前玩家存档类();
        if (进度 == null)
            return;

        if (进度.商店限购记录 == null)
            进度.商店限购记录 = new System.Collections.Generic.List<商店限购存档项>();

        商店限购存档项 项 = null;
        for (int i = 0; i < 进度.商店限购记录.Count; i++)
        {
            var 记录 = 进度.商店限购记录[i];
            if (记录 != null && 记录.商品键 == _存档Key)
            {
                项 = 记录;
                break;
            }
        }

        if (项 == null)
        {
            项 = new 商店限购存档项 { 商品键 = _存档Key };
            进度.商店限购记录.Add(项);
        }

        项.窗口起始时间戳 = _限购窗口起始时间戳;
        项.已购次数 = Mathf.Max(0, _今日已购次数);
    }
}
