/*
 * Opens chests in batches and turns each opening into one piece of equipment. Each opening draws a
 * random equipment prefab from the drop-rate config and creates it through the pool. It then sets
 * the quality and a level built from the chest level and a cap taken from the name. The equipment
 * goes to the inventory first. If the inventory refuses it, it becomes gold when the drop layer
 * holds too many drops, or a ground drop near the player otherwise. Using the item goes through
 * the quantity popup, or opens one chest without it. A coroutine runs the openings under the
 * inventory's pickup silence and deducts the chests only after every opening has run.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 宝箱：使用后按选择的数量依次开箱，每个宝箱开出一件品质7的装备并放入背包（放不下则掉在地上，地上掉落过多则折算为金币）。
/// 装备等级由宝箱等级和装备等级上限（普通400，污秽500）决定，污秽宝箱有概率开出等同于冒险等级的装备。
/// </summary>
public class 宝箱base : Goodsbase , I有等级
{
    /// <summary>
    /// Upper bound for the adventure-level effect: the rolled level is clamped to 1..3500, and the
    /// same number is inserted into the description.
    /// </summary>
    private const int 污秽宝箱冒险等级特效上限 = 3500;
    /// <summary>
    /// Largest batch, used both as the popup's limit and as the clamp in 批量使用宝箱.
    /// </summary>
    private const int 单次最大使用数量 = 200;


    // 启用时同步等级上限并刷新描述
    private void OnEnable()
    {
        // Clamps the level before building the text, because the description's lower bound is read
        // from 等级 for chests that are neither 污秽 nor 王者.
        同步宝箱等级上限();
        刷新描述文本();
    }

    protected override void Start()
    {
        base.Start();
        刷新描述文本();
    }

    /// <summary>
    /// Reports the description lower bound rather than the raw field, so a 污秽 chest always reports
    /// 400 whatever 等级 holds.
    /// </summary>
    int I有等级.等级 { get { return 获取宝箱描述等级下限(); } }

    public override void 使用物品()
    {
        同步宝箱等级上限();
        刷新描述文本();
        GamePlay.Instance.库存管理.使用物品菜单.SetActive(false);

        // A zero or negative count still closes the menu above, but opens nothing.
        if (数量 <= 0)
        {
            return;
        }

        // 用数量确认UI选择使用个数，选完再批量开箱并消耗宝箱。
        打开数量确认();
    }

    private void 打开数量确认()
    {
        确认使用物品数量UI 弹窗 = 确认使用物品数量UI.获取弹窗();
        if (弹窗 == null)
        {
            // Without a popup, exactly one chest is opened.
            StartCoroutine(批量掉落并消耗(1));
            return;
        }
        string 显示名 = LocalizationManager.GetTranslation(物品名字, true, 0, true, false, null, null, true);
        // GetTranslation returning empty or the key itself counts as untranslated, so the object's
        // name without "(Clone)" is shown instead.
        if (string.IsNullOrEmpty(显示名) || 显示名 == 物品名字)
        {
            显示名 = name.Replace("(Clone)", string.Empty);
        }
        弹窗.打开(this, 批量使用宝箱, 显示名, 单次最大使用数量);
    }

    private void 批量使用宝箱(int 使用数量)
    {
        // Example: a popup value of 0 opens 1 chest, and 500 opens 200.
        使用数量 = Mathf.Clamp(使用数量, 1, 单次最大使用数量);
        StartCoroutine(批量掉落并消耗(使用数量));
    }

    /// <summary>
    /// 开箱装备写入背包前，用掉率表算实际出现概率，让掉率表配置生效。
    /// </summary>
    private System.Collections.IEnumerator 批量掉落并消耗(int 使用数量)
    {
        if (GamePlay.Instance != null && GamePlay.Instance.掉率配置 != null)
        {
            // Drop rates are recomputed once per batch, before any prefab is drawn.
            GamePlay.Instance.掉率配置.计算掉率();
        }

        背包管理 库存 = GamePlay.Instance != null ? GamePlay.Instance.库存管理 : null;
        // Tracks whether silence was started, so the finally block ends it only in that case,
        // including when an opening throws.
        bool 已开始静默 = false;
        try
        {
            if (库存 != null)
            {
                库存.开始批量拾取静默();
                已开始静默 = true;
            }

            for (int i = 0; i < 使用数量; i++)
            {
                // 100 is the ground-drop limit handed to the gold-conversion check.
                发放一件宝箱装备(100);

                // 每8件让出一帧，避免单帧卡顿
                if ((i + 1) % 8 == 0)
                {
                    yield return null;
                }
            }

            // 本批装备全部发放后再消耗宝箱
            消耗当前宝箱组(使用数量);

            // The pickup sound plays once per batch, not once per chest.
            if (声音.Instance != null && 声音.Instance.拾取音效 != null)
            {
                声音.Instance.播放SE(声音.Instance.拾取音效);
            }
        }
        finally
        {
            if (已开始静默 && 库存 != null)
            {
                库存.结束批量拾取静默(true);
            }
        }
    }

    private void 发放一件宝箱装备(int 地面掉落上限)
    {
        // Returns null when there is no config or 50 draws found no EquipBase. That opening is
        // skipped, but the chest is still counted in the deduction after the loop.
        GameObject 装备预制体 = 获取任意装备();
        if (装备预制体 == null)
        {
            Debug.LogError("宝箱使用失败：无法获取可用装备预制体");
            return;
        }

        // 用对象池创建装备
        Transform 掉落层 = 层级.Instance != null ? 层级.Instance.掉落层 : null;
        // Created at the origin under the drop layer, which may be null.
        GameObject 装备实例 = 装备对象池辅助.创建装备(装备预制体, Vector3.zero, 掉落层);
        if (装备实例 == null)
        {
            Debug.LogError("宝箱使用失败：无法创建装备");
            return;
        }

        EquipBase 装备组件 = 装备实例.GetComponent<EquipBase>();
        if (装备组件 == null)
        {
            Debug.LogError("宝箱使用失败：创建的装备缺少EquipBase组件");
            // Without the component, the instance goes back to the pool rather than being
            // destroyed.
            装备对象池辅助.归还装备(装备实例);
            return;
        }

        配置宝箱装备数值(装备组件);

        // Detached to the scene root before the inventory handoff. A ground drop later parents it
        // back under the drop layer.
        装备实例.transform.SetParent(null);

        背包管理 库存 = GamePlay.Instance != null ? GamePlay.Instance.库存管理 : null;
        // True means the inventory took the item, either storing it or selling it by its
        // conditions, so nothing more is done.
        if (库存 != null && 库存.拾取物品入库并按条件出售(装备实例))
        {
            return;
        }

        // 背包放不下且地面掉落物过多时折算为金币
        if (应折算为金币(地面掉落上限))
        {
            if (GamePlay.Instance != null)
            {
                // The gold equals the equipment's 价值, and gems are returned before the object is
                // destroyed so they are not lost with it.
                GamePlay.Instance.增加金币(装备组件.价值);
            }
            // 先退回镶嵌宝石，再销毁装备
            装备组件.出售前退回全部镶嵌宝石到锻造工具小包();

            装备对象池辅助.安全销毁装备(装备实例);
            return;
        }

        创建地面掉落物(装备实例);
    }

    private void 配置宝箱装备数值(EquipBase equipBase)
    {
        // Every chest item gets quality 7, whatever the chest's own quality.
        equipBase.品质 = 7;

        int 装备等级上限 = 获取宝箱装备等级上限();

        int 污秽特效等级;
        // The effect roll comes first; on a hit, the chest-level branches are skipped.
        if (尝试触发污秽宝箱冒险等级特效(out 污秽特效等级))
        {
            equipBase.等级 = 污秽特效等级;
        }
        else if (等级 > 290)
        {
            // 高等级宝箱：贴近上限（上限-60~上限）
            if (等级 >= 装备等级上限)
            {
                // Example: with cap 400 and chest level 400 or more, Random.Range(340, 401) gives
                // an integer from 340 to 400.
                int 下限 = Mathf.Max(1, 装备等级上限 - 60);
                equipBase.等级 = Random.Range(下限, 装备等级上限 + 1);
            }
            else
            {
                // Example: chest level 350 with cap 400 gives 350 plus 0..109, cut to 400.
                equipBase.等级 = Mathf.Min(等级 + Random.Range(0, 110), 装备等级上限);
            }
        }
        else
        {
            // 低等级宝箱：宝箱等级 + 0~98，不超过上限
            if (等级 >= 装备等级上限)
            {
                // Example: with cap 400, the level is an integer from 350 to 400.
                int 下限 = Mathf.Max(1, 装备等级上限 - 50);
                equipBase.等级 = Random.Range(下限, 装备等级上限 + 1);
            }
            else
            {
                // Example: chest level 100 gives 100..198, far below either cap.
                equipBase.等级 = Mathf.Min(等级 + Random.Range(0, 99), 装备等级上限);
            }
        }

        // Stats are rolled last, after quality and level are assigned.
        equipBase.生成随机装备数值(false);
    }

    private bool 应折算为金币(int 地面掉落上限)
    {
        装备掉率配置 掉率配置 = GamePlay.Instance != null ? GamePlay.Instance.掉率配置 : null;
        if (掉率配置 == null)
        {
            // With no config, every item the inventory refuses becomes gold.
            return true;
        }

        // Counts children of the config's transform, which is where 创建地面掉落物 parents each new drop
        // object.
        return 掉率配置.transform.childCount >= 地面掉落上限;
    }

    private void 创建地面掉落物(GameObject 当前装备)
    {
        装备掉率配置 掉率配置 = GamePlay.Instance != null ? GamePlay.Instance.掉率配置 : null;
        if (掉率配置 == null || 掉率配置.掉落物预制体 == null)
        {
            // Without a drop prefab, the equipment is destroyed and no gold is paid.
            装备对象池辅助.安全销毁装备(当前装备);
            return;
        }

        GameObject 新掉落 = Instantiate(掉率配置.掉落物预制体, 掉率配置.transform);
        新掉落.transform.position = 计算宝箱掉落位置();

        掉落物 掉落组件 = 新掉落.GetComponent<掉落物>();
        if (掉落组件 == null)
        {
            Destroy(新掉落);
            装备对象池辅助.安全销毁装备(当前装备);
            return;
        }

        // The equipment is attached before initialisation, and the drop's particle effect is
        // switched off afterwards.
        掉落组件.装备 = 当前装备;
        掉落组件.初始化掉落物();
        掉落组件.关闭粒子特效();

        if (层级.Instance != null && 层级.Instance.掉落层 != null)
        {
            // Only the equipment moves under the drop layer; the drop object stays under the
            // config, where the count check looks.
            当前装备.transform.SetParent(层级.Instance.掉落层);
        }
    }

    private Vector3 计算宝箱掉落位置()
    {
        // The scene scale multiplies both the random offsets and the height floor below.
        float 场景缩放 = 1f;
        if (层级.Instance != null && 层级.Instance.设置UI != null)
        {
            设置UI 设置 = 层级.Instance.设置UI.GetComponent<设置UI>();
            if (设置 != null)
            {
                场景缩放 = 设置.场景缩放;
            }
        }

        Vector3 基准位置 = Vector3.zero;
        if (层级.Instance != null && 层级.Instance.玩家层 != null && 层级.Instance.玩家层.childCount > 0)
        {
            基准位置 = 层级.Instance.玩家层.GetChild(0).position;
            // Example: at scale 1 with the player at y = -4, the base height becomes -2.7.
            基准位置.y = Mathf.Max(基准位置.y, -2.7f * 场景缩放);
        }

        // The offset is ±1 in x and -0.25..0.35 in y, each multiplied by the scale. The result is
        // then clamped by the screen adapter when one exists.
        Vector3 目标位置 = 基准位置 + new Vector3(Random.Range(-1f * 场景缩放, 1f * 场景缩放), Random.Range(-0.25f * 场景缩放, 0.35f * 场景缩放), 0f);
        if (ScreenAdapter.Instance != null)
        {
            目标位置 = ScreenAdapter.Instance.钳制世界坐标(目标位置, 0.3f);
        }

        // Any NaN or infinite coordinate sends the drop to the origin.
        return float.IsNaN(目标位置.x) || float.IsNaN(目标位置.y) || float.IsInfinity(目标位置.x) || float.IsInfinity(目标位置.y)
            ? Vector3.zero
            : 目标位置;
    }

    /// <summary>
    /// Deducts by finding the grid slot whose item, in some warehouse index, is this very object.
    /// Whatever that slot's group cannot cover is passed to the inventory manager's deduction by
    /// name.
    /// </summary>
    private void 消耗当前宝箱组(int 使用数量)
    {
        bool 已消耗 = false;
        int 剩余消耗 = 使用数量;

        Transform 背包容器 = GamePlay.Instance.库存管理.背包容器;
        int 已解锁 = GamePlay.Instance.已解锁仓库;
        int 可见仓库最大序号;
        // When a collection page exists, the scan runs up to 藏品仓库索引. The check inside skips locked
        // indices other than that one.
        if (GamePlay.Instance.获取收藏页库存容器() != null)
        {
            可见仓库最大序号 = GamePlay.藏品仓库索引;
        }
        else
        {
            可见仓库最大序号 = 已解锁;
        }

        if (背包容器 != null)
        {
            foreach (Transform 格子 in 背包容器)
            {
                仓库格子 仓库格子 = 格子.GetComponent<仓库格子>();
                if (仓库格子 == null)
                {
                    continue;
                }

                for (int 序号 = 1; 序号 <= 可见仓库最大序号; 序号++) // 在各仓库中查找本宝箱并扣除
                {
                    if (序号 > 已解锁 && 序号 != GamePlay.藏品仓库索引)
                    {
                        continue;
                    }

                    if (仓库格子.获取对应物品(序号) == gameObject)
                    {
                        // 单组宝箱数量可能大于1，按本组数量扣除，
                        // 不足部分交给物品管理补扣。
                        Goodsbase 当前宝箱物品 = gameObject.GetComponent<Goodsbase>();
                        int 当前组数量 = 当前宝箱物品 != null ? Mathf.Max(0, 当前宝箱物品.数量) : 0;
                        // Example: using 5 chests from a group of 3 deducts 3 here and leaves 2,
                        // so 已消耗 stays false and the 2 are deducted by name afterwards.
                        int 本次扣除 = Mathf.Min(剩余消耗, 当前组数量);
                        if (本次扣除 > 0)
                        {
                            bool 本格已扣除 = 仓库格子.消耗物品(序号, 本次扣除);
                            剩余消耗 = Mathf.Max(0, 剩余消耗 - Mathf.Min(本次扣除, 当前组数量));
                            已消耗 = 本格已扣除 && 剩余消耗 <= 0;
                        }
                        else
                        {
                            已消耗 = 剩余消耗 <= 0;
                        }
                        break;
                    }
                }

                if (已消耗)
                {
                    break;
                }
            }
        }

        if (!已消耗 && 剩余消耗 > 0)
        {
            // The fallback matches by name, quality and level, and failure only logs a warning.
            if (!GamePlay.Instance.库存管理.消耗物品(物品名字, 剩余消耗, 品质, 等级))
            {
                Debug.LogWarning($"使用宝箱后消耗失败：{物品名字} 品质={品质} 等级={等级} 数量={剩余消耗}");
            }
        }
    }

    private GameObject 获取任意装备()
    {
        if (GamePlay.Instance == null || GamePlay.Instance.掉率配置 == null)
        {
            return null;
        }

        // Bounds the redraws so that a config yielding no equipment cannot loop forever.
        int 最大尝试次数 = 50;
        for (int i = 0; i < 最大尝试次数; i++)
        {
            GameObject 候选 = GamePlay.Instance.掉率配置.获取随机掉落物();
            if (候选 != null && 候选.GetComponent<EquipBase>() != null)
            {
                return 候选;
            }
        }

        Debug.LogWarning($"宝箱在{最大尝试次数}次尝试后仍未找到可用的装备预制体");
        return null;
    }

    private int 获取宝箱装备等级上限()
    {
        string 物品名 = string.IsNullOrEmpty(物品名字) ? gameObject.name : 物品名字;
        // An empty 物品名字 falls back to the object's name, and the cap is 500 for names containing
        // 污秽 and 400 otherwise.
        return !string.IsNullOrEmpty(物品名) && 物品名.Contains("污秽") ? 500 : 400;
    }

    /// <summary>
    /// 当前宝箱描述中显示的装备等级下限，同时作为 I有等级.等级 的值。
    /// </summary>
    private int 获取宝箱描述等级下限()
    {
        string 物品名 = string.IsNullOrEmpty(物品名字) ? gameObject.name : 物品名字;
        // 污秽 is checked before 王者; any other chest shows its own level, at least 1.
        if (!string.IsNullOrEmpty(物品名) && 物品名.Contains("污秽"))
        {
            return 400;
        }

        if (!string.IsNullOrEmpty(物品名) && 物品名.Contains("王者"))
        {
            return 300;
        }

        return Mathf.Max(1, 等级);
    }

    private void 同步宝箱等级上限()
    {
        // The clamp only lowers the level, never raises it.
        int 装备等级上限 = 获取宝箱装备等级上限();
        // 宝箱等级不超过本宝箱的装备等级上限
        等级 = Mathf.Min(等级, 装备等级上限);
    }

    /// <summary>
    /// 宝箱描述文本：{0} 替换为本箱的装备等级下限，污秽宝箱另附特效说明
    /// </summary>
    public string 获取提示描述文本()
    {
        // A missing translation falls back to the built-in template.
        string 模板 = LocalizationManager.GetTranslation("副本_宝箱描述", true, 0, true, false, null, null, true);
        if (string.IsNullOrEmpty(模板) || 模板 == "副本_宝箱描述")
        {
            模板 = "获得1件不低{0}级的神器";
        }

        // {0} receives the same lower bound that I有等级.等级 reports.
        string 提示 = string.Format(模板, 获取宝箱描述等级下限());
        if (是污秽宝箱())
        {
            string 特效模板 = LocalizationManager.GetTranslation("副本_污秽宝箱特效", true, 0, true, false, null, null, true);
            if (string.IsNullOrEmpty(特效模板) || 特效模板 == "副本_污秽宝箱特效")
            {
                特效模板 = "10%概率开出等同于冒险等级的装备(最高{0}级)";
            }

            // The effect line is appended on a new line, with 3500 inserted.
            提示 += "\n" + string.Format(特效模板, 污秽宝箱冒险等级特效上限);
        }

        return 提示;
    }

    private void 刷新描述文本()
    {
        string 提示 = 获取提示描述文本();
        // Both descriptions receive identical text.
        主描述 = 提示;
        完整描述 = 提示;
    }

    private bool 是污秽宝箱()
    {
        string 物品名 = string.IsNullOrEmpty(物品名字) ? gameObject.name : 物品名字;
        return !string.IsNullOrEmpty(物品名) && 物品名.Contains("污秽");
    }

    private bool 尝试触发污秽宝箱冒险等级特效(out int 装备等级)
    {
        装备等级 = 0;
        if (!是污秽宝箱())
        {
            return false;
        }

        // Random.Range(0, 100) yields integers 0..99, so values 0..9 pass, which is 10%.
        if (Random.Range(0, 100) >= 10)
        {
            return false;
        }

        // Without a GamePlay instance, the adventure level is taken as 1, giving equipment level
        // 1.
        int 冒险等级 = GamePlay.Instance != null ? GamePlay.Instance.冒险等级 : 1;
        装备等级 = Mathf.Clamp(冒险等级, 1, 污秽宝箱冒险等级特效上限);
        return true;
    }

    /// <summary>
    /// Defaults to 100 and is clamped to the name-based cap on enable and on use.
    /// </summary>
    public int 等级 = 100;
}
