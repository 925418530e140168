/*
 * Stores the counts of every player resource as fields, shows each one as text on its 材料base slot,
 * and checks and spends them by 资源类型. Old bag items are folded into these counters once: 判断是否转化
 * looks for any old item name, then 老资源转换新资源 sweeps the unlocked warehouses and adds each matching
 * stack to its counter. After that it destroys the stack and redraws all texts. A slot's child 1
 * holds the icon Image and child 2 the count text. 判断是否有足够 must be called before 扣减资源, which has
 * no failure result.
 */
using UnityEngine;
using I2.Loc;
using TMPro;
using UnityEngine.UI;
using System;

public class 资源UI : MonoBehaviour
{
    /// <summary>
    /// Class-specific item counters, each paired with the *_材料 slot of the same prefix that
    /// displays it.
    /// </summary>
    public int 主教_圣水;
    public int 主教_曲奇;
    public int 冰法师_冰晶蝴蝶;
    public int 冰法师_魔镜;
    public int 狂战士_汉堡;
    public int 狂战士_麻绳;
    public int 忍者_艾草;
    public int 忍者_铁甲将军;
    public int 猎人_宠物摇铃;
    public int 猎人_钓鱼竿;

    public 材料base 主教_圣水_材料;
    public 材料base 主教_曲奇_材料;
    public 材料base 冰法师_冰晶蝴蝶_材料;
    public 材料base 冰法师_魔镜_材料;
    public 材料base 狂战士_汉堡_材料;
    public 材料base 狂战士_麻绳_材料;
    public 材料base 忍者_艾草_材料;
    public 材料base 忍者_铁甲将军_材料;
    public 材料base 猎人_宠物摇铃_材料;
    public 材料base 猎人_钓鱼竿_材料;

    public int 改名卡;
    /// <summary>
    /// The only 64-bit counter, and it is drawn through the long overload of 刷新单个资源.
    /// </summary>
    public Int64 灵魂石;
    public int 简历;
    public int 遗迹钥匙;

    public int 情绪价值;
    public int 树枝;
    public int 松木;
    public int 橡木;
    public int 胡桃;
    public int 银木;
    public int 水;
    public int 废料;
    /// <summary>
    /// Holds the summon cap, not a count. Update and 刷新资源 overwrite it with TalentEffectHelper's
    /// value, and the slot shows it as "occupied/cap".
    /// </summary>
    public int 宠物数量;

    // 情绪价值上限(200)。
    public int 情绪价值上限 = 200;

    public 材料base 改名卡_材料;
    public 材料base 灵魂石_材料;
    public 材料base 简历_材料;
    public 材料base 遗迹钥匙_材料;
    public 材料base 情绪价值_材料;
    public 材料base 树枝_材料;
    public 材料base 松木_材料;
    public 材料base 橡木_材料;
    public 材料base 胡桃_材料;
    public 材料base 银木_材料;
    public 材料base 水_材料;
    public 材料base 废料_材料;
    public 材料base 宠物数量_材料;

    private void OnEnable()
    {
        刷新资源();
    }
    // 召唤物数量上限被天赋/装备修正后,需要立刻反映到资源区的"当前数量/上限"。
    // 缓存上一次显示的 (数量, 占用);只在变化时刷新文本。
    private int _宠物占用数量 = -1;
    /// <summary>
    /// Polls the cap and occupancy every frame and rewrites the slot only when one of them changes.
    /// For example, a cap of 5 and occupancy of 3 show "3/5". The first Update after load still
    /// redraws, because the cache starts at -1.
    /// </summary>
    private void Update()
    {
        int 新上限 = TalentEffectHelper.计算当前宠物总上限();
        int 新占用 = Monster.获取当前召唤物总占用();
        if (新上限 != 宠物数量 || 新占用 != _宠物占用数量)
        {
            宠物数量 = 新上限;
            _宠物占用数量 = 新占用;
            刷新单个资源(_宠物占用数量 + "/" + 宠物数量, 宠物数量_材料);
        }
    }
    // 资源类型枚举：按 UI 显示顺序排列，用于需求匹配、资源扣减、图标获取等方法传参。
    public enum 资源类型
    {
        /// <summary>主教 · 圣水</summary>
        主教_圣水,
        /// <summary>主教 · 曲奇</summary>
        主教_曲奇,
        /// <summary>冰法师 · 冰晶蝴蝶</summary>
        冰法师_冰晶蝴蝶,
        /// <summary>冰法师 · 魔镜</summary>
        冰法师_魔镜,
        /// <summary>狂战士 · 汉堡</summary>
        狂战士_汉堡,
        /// <summary>狂战士 · 麻绳</summary>
        狂战士_麻绳,
        /// <summary>忍者 · 艾草</summary>
        忍者_艾草,
        /// <summary>忍者 · 铁甲将军</summary>
        忍者_铁甲将军,
        /// <summary>猎人 · 宠物摇铃</summary>
        猎人_宠物摇铃,
        /// <summary>猎人 · 钓鱼竿</summary>
        猎人_钓鱼竿,
        /// <summary>改名卡（修改角色名字的普通道具）</summary>
        改名卡,
        /// <summary>灵魂石（通用货币）</summary>
        灵魂石,
        /// <summary>简历（佣兵招募凭证）</summary>
        简历,
        /// <summary>遗迹钥匙（开启遗迹副本）</summary>
        遗迹钥匙,
        /// <summary>情绪价值</summary>
        情绪价值,
        /// <summary>树枝（建造材料）</summary>
        树枝,
        /// <summary>松木（建造材料）</summary>
        松木,
        /// <summary>橡木（建造材料）</summary>
        橡木,
        /// <summary>胡桃（建造材料）</summary>
        胡桃,
        /// <summary>银木（建造材料）</summary>
        银木,
        /// <summary>水（建造材料）</summary>
        水,
        /// <summary>废料（建造材料）</summary>
        废料,
    }

    /// <summary>
    /// 判断当前是否有足够数量的指定资源。
    /// </summary>
    /// <param name="需要数量">需要消耗或要求的数量，通常为正整数</param>
    /// <param name="资源类型">要检查的资源种类，见 <see cref="资源类型"/></param>
    /// <returns>当前资源数量 >= 需要数量时返回 true；否则返回 false。找不到对应资源时返回 false。</returns>
    public bool 判断是否有足够(int 需要数量, 资源UI.资源类型 资源类型)
    {
        switch (资源类型)
        {
            case 资源UI.资源类型.主教_圣水: return 主教_圣水 >= 需要数量;
            case 资源UI.资源类型.主教_曲奇: return 主教_曲奇 >= 需要数量;
            case 资源UI.资源类型.冰法师_冰晶蝴蝶: return 冰法师_冰晶蝴蝶 >= 需要数量;
            case 资源UI.资源类型.冰法师_魔镜: return 冰法师_魔镜 >= 需要数量;
            case 资源UI.资源类型.狂战士_汉堡: return 狂战士_汉堡 >= 需要数量;
            case 资源UI.资源类型.狂战士_麻绳: return 狂战士_麻绳 >= 需要数量;
            case 资源UI.资源类型.忍者_艾草: return 忍者_艾草 >= 需要数量;
            case 资源UI.资源类型.忍者_铁甲将军: return 忍者_铁甲将军 >= 需要数量;
            case 资源UI.资源类型.猎人_宠物摇铃: return 猎人_宠物摇铃 >= 需要数量;
            case 资源UI.资源类型.猎人_钓鱼竿: return 猎人_钓鱼竿 >= 需要数量;
            case 资源UI.资源类型.改名卡: return 改名卡 >= 需要数量;
            // The int requirement is widened to long for comparison with the Int64 balance.
            case 资源UI.资源类型.灵魂石: return 灵魂石 >= 需要数量;
            case 资源UI.资源类型.简历: return 简历 >= 需要数量;
            case 资源UI.资源类型.遗迹钥匙: return 遗迹钥匙 >= 需要数量;
            case 资源UI.资源类型.情绪价值: return 情绪价值 >= 需要数量;
            case 资源UI.资源类型.树枝: return 树枝 >= 需要数量;
            case 资源UI.资源类型.松木: return 松木 >= 需要数量;
            case 资源UI.资源类型.橡木: return 橡木 >= 需要数量;
            case 资源UI.资源类型.胡桃: return 胡桃 >= 需要数量;
            case 资源UI.资源类型.银木: return 银木 >= 需要数量;
            case 资源UI.资源类型.水: return 水 >= 需要数量;
            case 资源UI.资源类型.废料: return 废料 >= 需要数量;
            // Every declared member has a case, so this is reached only by an out-of-range value
            // cast to 资源类型.
            default: return false;
        }
    }

    /// <summary>
    /// 扣减指定资源的数量。数值会被钳位到不低于 0，不会出现负数。
    /// 调用前应自行用 <see cref="判断是否有足够"/> 校验余额，方法本身只负责扣减不返回失败。
    /// </summary>
    /// <param name="扣减数量">要扣减的数量（正整数）</param>
    /// <param name="资源类型">要扣减的资源种类，见 <see cref="资源类型"/></param>
    public void 扣减资源(int 扣减数量, 资源UI.资源类型 资源类型)
    {
        switch (资源类型)
        {
            case 资源UI.资源类型.主教_圣水:
                // Floors at zero. For example, 3 minus 5 gives Max(0, -2) = 0, so overspending
                // silently empties the counter.
                主教_圣水 = Mathf.Max(0, 主教_圣水 - 扣减数量);
                break;
            case 资源UI.资源类型.主教_曲奇:
                主教_曲奇 = Mathf.Max(0, 主教_曲奇 - 扣减数量);
                break;
            case 资源UI.资源类型.冰法师_冰晶蝴蝶:
                冰法师_冰晶蝴蝶 = Mathf.Max(0, 冰法师_冰晶蝴蝶 - 扣减数量);
                break;
            case 资源UI.资源类型.冰法师_魔镜:
                冰法师_魔镜 = Mathf.Max(0, 冰法师_魔镜 - 扣减数量);
                break;
            case 资源UI.资源类型.狂战士_汉堡:
                狂战士_汉堡 = Mathf.Max(0, 狂战士_汉堡 - 扣减数量);
                break;
            case 资源UI.资源类型.狂战士_麻绳:
                狂战士_麻绳 = Mathf.Max(0, 狂战士_麻绳 - 扣减数量);
                break;
            case 资源UI.资源类型.忍者_艾草:
                忍者_艾草 = Mathf.Max(0, 忍者_艾草 - 扣减数量);
                break;
            case 资源UI.资源类型.忍者_铁甲将军:
                忍者_铁甲将军 = Mathf.Max(0, 忍者_铁甲将军 - 扣减数量);
                break;
            case 资源UI.资源类型.猎人_宠物摇铃:
                猎人_宠物摇铃 = Mathf.Max(0, 猎人_宠物摇铃 - 扣减数量);
                break;
            case 资源UI.资源类型.猎人_钓鱼竿:
                猎人_钓鱼竿 = Mathf.Max(0, 猎人_钓鱼竿 - 扣减数量);
                break;
            case 资源UI.资源类型.改名卡:
                改名卡 = Mathf.Max(0, 改名卡 - 扣减数量);
                break;
            case 资源UI.资源类型.灵魂石:
                // Uses Math.Max with 0L, because Mathf.Max has no long overload.
                灵魂石 = Math.Max(0L, 灵魂石 - 扣减数量);
                break;
            case 资源UI.资源类型.简历:
                简历 = Mathf.Max(0, 简历 - 扣减数量);
                break;
            case 资源UI.资源类型.遗迹钥匙:
                遗迹钥匙 = Mathf.Max(0, 遗迹钥匙 - 扣减数量);
                break;
            case 资源UI.资源类型.情绪价值:
                情绪价值 = Mathf.Max(0, 情绪价值 - 扣减数量);
                break;
            case 资源UI.资源类型.树枝:
                树枝 = Mathf.Max(0, 树枝 - 扣减数量);
                break;
            case 资源UI.资源类型.松木:
                松木 = Mathf.Max(0, 松木 - 扣减数量);
                break;
            case 资源UI.资源类型.橡木:
                橡木 = Mathf.Max(0, 橡木 - 扣减数量);
                break;
            case 资源UI.资源类型.胡桃:
                胡桃 = Mathf.Max(0, 胡桃 - 扣减数量);
                break;
            case 资源UI.资源类型.银木:
                银木 = Mathf.Max(0, 银木 - 扣减数量);
                break;
            case 资源UI.资源类型.水:
                水 = Mathf.Max(0, 水 - 扣减数量);
                break;
            case 资源UI.资源类型.废料:
                废料 = Mathf.Max(0, 废料 - 扣减数量);
                break;
        }
    }
    /// 背包里存在任一老资源物品时,执行老资源转换。
    public void 判断是否转化()
    {
        背包管理 背包 = GamePlay.Instance.库存管理;
        if (背包 == null) return;
        // These are the old item names. Each is an exact string that must match 物品.物品名字 in 遍历库存.
        string[] 待检物品 = { "圣水","曲奇","冰晶蝴蝶","魔镜","汉堡","麻绳","艾草","铁甲将军","宠物摇铃","钓鱼杆",
            "道具_改名卡","材料_灵魂石","物品_佣兵简历","材料_遗迹钥匙","物品_简历碎片" };
        foreach (var 名称 in 待检物品)
        {
            try
            {
                // Stops at the first hit, because one conversion sweeps every old item type at
                // once.
                if (背包.获取物品数量(名称) > 0)
                {
                    老资源转换新资源();
                    break;
                }
            }
            catch { /* 物品名可能不在当前数据库,忽略 */ }
        }
    }

    /// 把已解锁仓库里的老资源物品(圣水/曲奇/艾草/物品_简历碎片等)
    /// 折算为新资源。
    public void 老资源转换新资源()
    {
        背包管理 背包 = GamePlay.Instance.库存管理;
        // 只遍历已解锁仓库
        int 已解锁 = Mathf.Clamp(GamePlay.Instance.已解锁仓库, 1, 9);
        for (int 索引 = 0; 索引 < 已解锁; 索引++)
        {
            Transform 当前 = GamePlay.Instance.transform.GetChild(索引);
            if (当前 != null && 当前.childCount > 0)
            {
                遍历库存(当前);
            }
        }
        // The bag UI is redrawn first, then the resource texts, so both show the post-conversion
        // state.
        背包.刷新UI显示();
        刷新资源();
    }

    private void 清理物品的背包格子引用(GameObject 物品)
    {
        if (物品 == null) return;
        var 背包 = GamePlay.Instance.库存管理;
        if (背包 != null)
        {
            // Drops the bag slot's reference before the object is destroyed, so the bag does not
            // keep pointing at a destroyed item.
            背包.清除格子物品引用(物品);
        }
    }

    public void 遍历库存(Transform 库存)
    {
        foreach (Transform 物品格子 in 库存)
        {
            // Children without Goodsbase are skipped.
            Goodsbase 物品 = 物品格子.GetComponent<Goodsbase>();
            if (物品 == null) continue;

            // 只在成功匹配并转化后才销毁物品,未知物品保持原样
            bool 已转化 = false;
            if (物品.物品名字 == "圣水") { 转化数量(物品, 资源类型.主教_圣水); 已转化 = true; }
            if (物品.物品名字 == "曲奇") { 转化数量(物品, 资源类型.主教_曲奇); 已转化 = true; }
            if (物品.物品名字 == "冰晶蝴蝶") { 转化数量(物品, 资源类型.冰法师_冰晶蝴蝶); 已转化 = true; }
            if (物品.物品名字 == "魔镜") { 转化数量(物品, 资源类型.冰法师_魔镜); 已转化 = true; }
            if (物品.物品名字 == "汉堡") { 转化数量(物品, 资源类型.狂战士_汉堡); 已转化 = true; }
            if (物品.物品名字 == "麻绳") { 转化数量(物品, 资源类型.狂战士_麻绳); 已转化 = true; }
            if (物品.物品名字 == "艾草") { 转化数量(物品, 资源类型.忍者_艾草); 已转化 = true; }
            if (物品.物品名字 == "铁甲将军") { 转化数量(物品, 资源类型.忍者_铁甲将军); 已转化 = true; }
            if (物品.物品名字 == "宠物摇铃") { 转化数量(物品, 资源类型.猎人_宠物摇铃); 已转化 = true; }
            if (物品.物品名字 == "钓鱼杆") { 转化数量(物品, 资源类型.猎人_钓鱼竿); 已转化 = true; }
            if (物品.物品名字 == "道具_改名卡") { 转化数量(物品, 资源类型.改名卡); 已转化 = true; }
            if (物品.物品名字 == "材料_灵魂石") { 转化数量(物品, 资源类型.灵魂石); 已转化 = true; }
            if (物品.物品名字 == "物品_佣兵简历") { 转化数量(物品, 资源类型.简历); 已转化 = true; }
            if (物品.物品名字 == "材料_遗迹钥匙") { 转化数量(物品, 资源类型.遗迹钥匙); 已转化 = true; }
            // Fragments do not add one to one; 转化简历 turns them into whole 简历 first.
            if (物品.物品名字 == "物品_简历碎片") { 转化简历(物品); 已转化 = true; }

            if (已转化)
            {
                清理物品的背包格子引用(物品格子.gameObject);
                // Unity defers Destroy to the end of the frame, so the foreach over the children
                // stays valid while stacks are removed.
                Destroy(物品格子.gameObject);
            }
        }
    }
    /// <summary>
    /// Adds the stack's 数量 to the matching counter. Only the first fourteen types have a case, so
    /// 情绪价值 and the building materials are left unchanged.
    /// </summary>
    public void 转化数量(Goodsbase 物品, 资源类型 资源类型)
    {
        switch (资源类型)
        {
            case 资源类型.主教_圣水:
                主教_圣水 += 物品.数量;
                break;
            case 资源类型.主教_曲奇:
                主教_曲奇 += 物品.数量;
                break;
            case 资源类型.冰法师_冰晶蝴蝶:
                冰法师_冰晶蝴蝶 += 物品.数量;
                break;
            case 资源类型.冰法师_魔镜:
                冰法师_魔镜 += 物品.数量;
                break;
            case 资源类型.狂战士_汉堡:
                狂战士_汉堡 += 物品.数量;
                break;
            case 资源类型.狂战士_麻绳:
                狂战士_麻绳 += 物品.数量;
                break;
            case 资源类型.忍者_艾草:
                忍者_艾草 += 物品.数量;
                break;
            case 资源类型.忍者_铁甲将军:
                忍者_铁甲将军 += 物品.数量;
                break;
            case 资源类型.猎人_宠物摇铃:
                猎人_宠物摇铃 += 物品.数量;
                break;
            case 资源类型.猎人_钓鱼竿:
                猎人_钓鱼竿 += 物品.数量;
                break;
            case 资源类型.改名卡:
                改名卡 += 物品.数量;
                break;
            case 资源类型.灵魂石:
                // The int quantity is widened and added to the Int64 balance.
                灵魂石 += 物品.数量;
                break;
            case 资源类型.简历:
                简历 += 物品.数量;
                break;
            case 资源类型.遗迹钥匙:
                遗迹钥匙 += 物品.数量;
                break;
        }
    }

    public void 转化简历(Goodsbase 物品)
    {
        // Rounds up. 120 fragments give (120+49)/50 = 3, 50 give 1, and 0 give 0.
        int 碎片对应 = (物品.数量 + 49) / 50; // Ceiling(Count / 50)
        简历 += 碎片对应;
    }
    public void 刷新资源()
    {
        // The cap is refreshed first, so the "occupied/cap" text below uses the current value.
        宠物数量 = TalentEffectHelper.计算当前宠物总上限();
        刷新单个资源(主教_圣水, 主教_圣水_材料);
        刷新单个资源(主教_曲奇, 主教_曲奇_材料);
        刷新单个资源(冰法师_冰晶蝴蝶, 冰法师_冰晶蝴蝶_材料);
        刷新单个资源(冰法师_魔镜, 冰法师_魔镜_材料);
        刷新单个资源(狂战士_汉堡, 狂战士_汉堡_材料);
        刷新单个资源(狂战士_麻绳, 狂战士_麻绳_材料);
        刷新单个资源(忍者_艾草, 忍者_艾草_材料);
        刷新单个资源(忍者_铁甲将军, 忍者_铁甲将军_材料);
        刷新单个资源(猎人_宠物摇铃, 猎人_宠物摇铃_材料);
        刷新单个资源(猎人_钓鱼竿, 猎人_钓鱼竿_材料);
        刷新单个资源(改名卡, 改名卡_材料);
        刷新单个资源(灵魂石, 灵魂石_材料);
        刷新单个资源(简历, 简历_材料);
        刷新单个资源(遗迹钥匙, 遗迹钥匙_材料);
        刷新单个资源((int)树枝, 树枝_材料);
        刷新单个资源((int)松木, 松木_材料);
        刷新单个资源((int)橡木, 橡木_材料);
        刷新单个资源((int)胡桃, 胡桃_材料);
        刷新单个资源((int)银木, 银木_材料);
        刷新单个资源((int)水, 水_材料);
        刷新单个资源((int)废料, 废料_材料);

        // 宠物 "召唤物占用/上限" 双字段
        _宠物占用数量 = Monster.获取当前召唤物总占用();
        刷新单个资源(_宠物占用数量 + "/" + 宠物数量, 宠物数量_材料);

        刷新情绪价值();
    }

    /// <summary>
    /// Takes long so both int and Int64 counters fit. A missing slot is skipped silently.
    /// </summary>
    public void 刷新单个资源(long 值, 材料base 材料)
    {
        if (材料 == null) return;
        ((TextMeshProUGUI)材料.transform.GetChild(2).GetComponent<TextMeshProUGUI>()).text = 值.ToString();
    }

    /// <summary>
    /// String overload, used for composite text such as "3/5".
    /// </summary>
    public void 刷新单个资源(string 值, 材料base 材料)
    {
        if (材料 == null) return;
        ((TextMeshProUGUI)材料.transform.GetChild(2).GetComponent<TextMeshProUGUI>()).text = 值;
    }
    /// <summary>
    /// Writes 情绪价值 into child 2 of 情绪价值_材料.
    /// </summary>
    public void 刷新情绪价值()
    {
        ((TextMeshProUGUI)情绪价值_材料.transform.GetChild(2).GetComponent<TextMeshProUGUI>()).text = 情绪价值.ToString();
    }

    /// <summary>
    /// Maps a resource type to its display slot. 宠物数量_材料 has no enum member, so it cannot be
    /// obtained here. Values outside the enum return null.
    /// </summary>
    public 材料base 获取材料base(资源UI.资源类型 lei)
    {
        switch (lei)
        {
            case 资源UI.资源类型.主教_圣水:
                return 主教_圣水_材料;
            case 资源UI.资源类型.主教_曲奇:
                return 主教_曲奇_材料;
            case 资源UI.资源类型.冰法师_冰晶蝴蝶:
                return 冰法师_冰晶蝴蝶_材料;
            case 资源UI.资源类型.冰法师_魔镜:
                return 冰法师_魔镜_材料;
            case 资源UI.资源类型.狂战士_汉堡:
                return 狂战士_汉堡_材料;
            case 资源UI.资源类型.狂战士_麻绳:
                return 狂战士_麻绳_材料;
            case 资源UI.资源类型.忍者_艾草:
                return 忍者_艾草_材料;
            case 资源UI.资源类型.忍者_铁甲将军:
                return 忍者_铁甲将军_材料;
            case 资源UI.资源类型.猎人_宠物摇铃:
                return 猎人_宠物摇铃_材料;
            case 资源UI.资源类型.猎人_钓鱼竿:
                return 猎人_钓鱼竿_材料;
            case 资源UI.资源类型.改名卡:
                return 改名卡_材料;
            case 资源UI.资源类型.灵魂石:
                return 灵魂石_材料;
            case 资源UI.资源类型.简历:
                return 简历_材料;
            case 资源UI.资源类型.遗迹钥匙:
                return 遗迹钥匙_材料;
            case 资源UI.资源类型.情绪价值:
                return 情绪价值_材料;
            case 资源UI.资源类型.树枝:
                return 树枝_材料;
            case 资源UI.资源类型.松木:
                return 松木_材料;
            case 资源UI.资源类型.橡木:
                return 橡木_材料;
            case 资源UI.资源类型.胡桃:
                return 胡桃_材料;
            case 资源UI.资源类型.银木:
                return 银木_材料;
            case 资源UI.资源类型.水:
                return 水_材料;
            case 资源UI.资源类型.废料:
                return 废料_材料;
            default:
                return null;
        }
    }

    public Sprite 获取资源图标(材料base 材料)
    {
        // Reads the sprite from the slot's child 1, the icon Image, so the passed 材料 must keep
        // that child layout.
        return ((Image)材料.transform.GetChild(1).GetComponent<Image>()).sprite;
    }
}
