/*
 * Runs the gem-fusion panel of the forging bag. It mirrors the forging inventory as grid cells and
 * takes three gems in slots 合成1..3. It rolls success from a quality table plus a scrap (废料) bonus.
 * On success it stores a copy of one input, one quality higher, back into inventory; on failure it
 * destroys slots 1 and 3 and adds scrap. Automatic mode runs a coroutine that refills the slots
 * from inventory stacks sharing a name|quality|core key and repeats the same single-fusion path.
 * Every change in stock is followed by 刷新工具包, which also re-runs the button binding and visual
 * state.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;

/// <summary>
/// Slot contents, the produced-item reference, the auto-run flags and the preferred auto target are
/// shared by the manual and automatic paths. Any change to one path must leave these fields
/// consistent for the other.
/// </summary>
public class 锻造工具包 : MonoBehaviour
{
    [Header("锻造格子预制体")]
    public Transform 容器;
    public GameObject 锻造格子预制体;
    public GameObject 鼠标落点项;//可选
    public 锻造台UI 锻造台;
    [Header("拖拽图片")]
    public GameObject 拖拽图片;
    public GameObject 说明UI;
    public Transform 成功概率;
    public Transform 合成结果;
    [Header("宝石合成台相关")]
    public 宝石合成台项 合成1;
    public 宝石合成台项 合成2;
    public 宝石合成台项 合成3;
    public TextMeshProUGUI 废料文本;
    /// <summary>
    /// Output slot. After a success it shows 出品物品 if that object exists, otherwise the new gem.
    /// </summary>
    public 宝石合成台项 出品项;
    /// <summary>
    /// Set by 存放锻造材料 either to the newly parented object or to the existing stack it was merged
    /// into.
    /// </summary>
    public GameObject 出品物品; // 保存合成出来的装备
    public GameObject 当前拖拽物品;
    public GameObject 提示同品质;
    [Header("临时合成容器")]
    public Transform 临时合成容器;
    [Header("锻造台按钮")]
    public UnityEngine.UI.Button 开始合成按钮;
    public UnityEngine.UI.Button 自动合成按钮;
    public GameObject 自动合成勾;
    public UnityEngine.UI.Button 停止按钮;
    /// <summary>
    /// Realtime seconds waited between auto rounds, on top of the frame always yielded. A value of
    /// 0 or less skips the wait.
    /// </summary>
    [SerializeField] private float 自动合成间隔 = 0.03f;

    /// <summary>
    /// Top gem quality. The fusion and selection checks in this class compare against the literal
    /// 7, which equals this value.
    /// </summary>
    public const int 宝石最高品质 = 7;

    // 保存按钮原始颜色（用于恢复）
    private UnityEngine.UI.Image 开始合成按钮底图;
    private TextMeshProUGUI 开始合成按钮文本;
    private UnityEngine.UI.Outline 开始合成按钮描边;
    /// <summary>
    /// Becomes true after the first capture. Later calls then never overwrite the originals with
    /// highlighted colors.
    /// </summary>
    private bool 开始合成按钮视觉已缓存 = false;
    private Color 开始合成按钮原背景色 = Color.white;
    private Color 开始合成按钮原文字色 = Color.white;
    private bool 开始合成按钮原描边启用 = false;
    private Color 开始合成按钮原描边颜色 = Color.clear;
    private Vector2 开始合成按钮原描边距离 = Vector2.zero;

    /// <summary>
    /// Same cache for the auto button. Its visual update only ever restores these values.
    /// </summary>
    private UnityEngine.UI.Image 自动合成按钮底图;
    private TextMeshProUGUI 自动合成按钮文本;
    private UnityEngine.UI.Outline 自动合成按钮描边;
    private bool 自动合成按钮视觉已缓存 = false;
    private Color 自动合成按钮原背景色 = Color.white;
    private Color 自动合成按钮原文字色 = Color.white;
    private bool 自动合成按钮原描边启用 = false;
    private Color 自动合成按钮原描边颜色 = Color.clear;
    private Vector2 自动合成按钮原描边距离 = Vector2.zero;

    /// <summary>
    /// 自动合成开关开启 is the mode the player toggled. 自动合成中 is true only while 自动合成流程 is running. The
    /// start button, stop button and click_合成 branch on them separately.
    /// </summary>
    private Coroutine 自动合成协程;
    private Coroutine 合成成功演出协程;
    private bool 自动合成开关开启;
    private bool 自动合成中;
    /// <summary>
    /// Captured when a success pulse starts, so 重置合成成功演出状态 can restore scale and rotation even if
    /// the coroutine is cut short.
    /// </summary>
    private RectTransform 成功演出出品项Rect;
    private RectTransform 成功演出结果Rect;

    /// <summary>
    /// Called after any inventory count change made here, so GamePlay knows the forging stock
    /// differs. It does nothing when no GamePlay instance exists.
    /// </summary>
    private void 通知锻造库存变更()
    {
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.标记锻造库存已变更();
        }
    }

    /// <summary>
    /// Falls back in two steps: translation, then the given fallback, then the key itself. For
    /// example, if "合成_成功提示" has no translation, the result is "合成成功!".
    /// </summary>
    private string 本地化(string key, string fallback = null)
    {
        string translated = LocalizationManager.GetTranslation(key);
        if (!string.IsNullOrEmpty(translated))
        {
            return translated;
        }
        return fallback ?? key;
    }

    private void 播放按钮音效()
    {
        if (声音.Instance != null)
        {
            声音.Instance.播放UI按钮();
        }
    }

    private void 播放错误音效()
    {
        if (声音.Instance != null)
        {
            声音.Instance.播放SE(声音.Instance.错误UI);
        }
    }

    // 调试开关
    private bool 启用详细日志 = false;

    /// <summary>
    /// Shows the hint object and, if it has a TMP label, replaces that text with the localized
    /// same-quality hint.
    /// </summary>
    public void 显示同品质提示()
    {
        if (!提示同品质) return;
        TextMeshProUGUI prompt = 提示同品质.GetComponentInChildren<TextMeshProUGUI>();
        if (prompt != null)
        {
            prompt.text = 本地化("合成_请选择同品质", "<color=#FFEA00>请选择同品质宝石材料，且宝石品质必须不等于7</color>");
        }
        提示同品质.SetActive(true);
    }

    /// <summary>
    /// Sets raycastTarget on every Graphic under the drag image, inactive ones included, and sets
    /// the CanvasGroup blocking and interactable flags. Passing false lets pointer events pass
    /// through the dragged image to whatever lies beneath.
    /// </summary>
    public void 配置拖拽图片射线(bool 可阻挡射线)
    {
        if (拖拽图片 == null) return;

        UnityEngine.UI.Graphic[] graphics = 拖拽图片.GetComponentsInChildren<UnityEngine.UI.Graphic>(true);
        foreach (UnityEngine.UI.Graphic graphic in graphics)
        {
            if (graphic == null) continue;
            graphic.raycastTarget = 可阻挡射线;
        }

        CanvasGroup group = 拖拽图片.GetComponent<CanvasGroup>();
        if (group != null)
        {
            group.blocksRaycasts = 可阻挡射线;
            group.interactable = 可阻挡射线;
        }
    }

    /// <summary>
    /// Resolves button references from child paths as early as possible. OnEnable repeats it
    /// because the panel can be shown again later.
    /// </summary>
    private void Awake()
    {
        自动绑定按钮引用();
    }

    /// <summary>
    /// Each time the panel opens, it returns anything left in the input slots, hides the result and
    /// probability labels, clears the output slot and redraws scrap and cells. 更新自动合成按钮状态 also
    /// binds the click listeners here.
    /// </summary>
    void OnEnable()
    {   
        自动绑定按钮引用();
        更新自动合成按钮状态();
        配置拖拽图片射线(false);
        
        // 清空合成位置的材料和图标
        if (合成1 != null && 合成1.对应材料 != null)
        {
            合成1.回归材料();
        }
        if (合成2 != null && 合成2.对应材料 != null)
        {
            合成2.回归材料();
        }
        if (合成3 != null && 合成3.对应材料 != null)
        {
            合成3.回归材料();
        }

        // 清空出品位置的材料和图标
        合成结果.gameObject.SetActive(false);
        成功概率.gameObject.SetActive(false);

        // Cleared on every open so a product from an earlier session is not shown as the latest
        // result.
        出品项.对应材料 = null;
        出品项.刷新();
        
        // 刷新废料显示
        更新废料显示();
        
        刷新工具包();
    }

    /// <summary>
    /// Stops auto-fusion silently and forgets its target. It then puts any animated transforms back
    /// to their captured scale and rotation before returning unfused slot materials to inventory.
    /// </summary>
    void OnDisable()
    {
        停止自动合成(false, false, true);
        重置合成成功演出状态();
        // 返还未合成的材料
        if (合成1 != null && 合成1.对应材料 != null)
        {
            合成1.回归材料();
        }
        if (合成2 != null && 合成2.对应材料 != null)
        {
            合成2.回归材料();
        }
        if (合成3 != null && 合成3.对应材料 != null)
        {
            合成3.回归材料();
        }
        合成结果.gameObject.SetActive(false);
    }

    /// <summary>
    /// Gathers children with a count above 0 and merges duplicates into one stack. It drops emptied
    /// entries, sorts, writes the new order back as sibling indices and redraws the grid.
    /// </summary>
    public void 整理工具包()
    {
        Transform 物品容器 = GamePlay.Instance.锻造工具小包库存;

        // 收集所有有效的物品（数量大于0）
        List<GameObject> 有效物品 = new List<GameObject>();

        for (int i = 0; i < 物品容器.childCount; i++)
        {
            Transform 子物体 = 物品容器.GetChild(i);
            if (子物体 != null && 子物体.gameObject != null)
            {
                Goodsbase goodsbase = 子物体.GetComponent<Goodsbase>();
                if (goodsbase != null && goodsbase.数量 > 0)
                {
                    有效物品.Add(子物体.gameObject);
                    if(启用详细日志)Debug.Log($"[整理调试] 收集到物品: {goodsbase.物品名字}, 数量: {goodsbase.数量}");
                }
            }
        }

        if(启用详细日志)Debug.Log($"[整理调试] 总共收集到 {有效物品.Count} 个物品");

        // 先合并相同名称和品质的物品
        合并同名同品质材料(有效物品);
        
        // 移除已合并的物品
        有效物品.RemoveAll(item => item == null || item.GetComponent<Goodsbase>().数量 <= 0);

        // Gems come before other items. Gems sort by core enum value ascending, then quality
        // descending; other items sort by quality descending. Example: gems (core 0, q3), (core 0,
        // q5), (core 1, q7) sort as q5, q3, then the core 1 gem. List.Sort is not stable, so equal
        // keys may swap.
        有效物品.Sort((a, b) => {
            // 获取物品组件
            Goodsbase goodsbaseA = a.GetComponent<Goodsbase>();
            Goodsbase goodsbaseB = b.GetComponent<Goodsbase>();

            // 获取镶嵌材料组件
            镶嵌材料 mosaicA = a.GetComponent<镶嵌材料>();
            镶嵌材料 mosaicB = b.GetComponent<镶嵌材料>();

            // 如果都是镶嵌材料，优先按照核心分类排序
            if (mosaicA != null && mosaicB != null)
            {
                // 首先按核心分类排序
                int coreComparison = ((int)mosaicA.核心).CompareTo((int)mosaicB.核心);
                if (coreComparison != 0)
                {
                    return coreComparison;
                }

                // 核心相同，按品质排序 (降序)
                return mosaicB.品质.CompareTo(mosaicA.品质);
            }
            // 如果一个是镶嵌材料，另一个不是，镶嵌材料排在前面
            else if (mosaicA != null && mosaicB == null)
            {
                return -1;
            }
            else if (mosaicA == null && mosaicB != null)
            {
                return 1;
            }

            // 如果都不是镶嵌材料，按品质排序（从高到低）
            return goodsbaseB.品质.CompareTo(goodsbaseA.品质);
        });

        // 按排序后的顺序重新排列
        for (int i = 0; i < 有效物品.Count; i++)
        {
            GameObject item = 有效物品[i];
            // Moving items 0..n-1 into place in order leaves every child not in the list, such as
            // emptied stacks, after them.
            item.transform.SetSiblingIndex(i);  // 将物品按照排序后的顺序重新排列
        }
        
        声音.Instance.播放UI按钮();

        刷新工具包();
    }

    /// <summary>
    /// 合并相同名称和品质的材料
    /// </summary>
    private void 合并同名同品质材料(List<GameObject> 材料列表)
    {
        // 按唯一键分组（名称+品质组合）
        Dictionary<string, List<GameObject>> 分组 = new Dictionary<string, List<GameObject>>();
        
        foreach (GameObject 材料 in 材料列表)
        {
            if (材料 == null) continue;
            
            Goodsbase goodsbase = 材料.GetComponent<Goodsbase>();
            if (goodsbase == null) continue;

            // 获取唯一标识符
            string 唯一键 = "";
            
            if (材料.GetComponent<镶嵌材料>() != null)
            {
                // 镶嵌材料使用：物品名字_品质 作为唯一键
                唯一键 = $"镶嵌_{goodsbase.物品名字}_{goodsbase.品质}";
                if(启用详细日志)Debug.Log($"[合并调试] 镶嵌材料: {goodsbase.物品名字}, 品质: {goodsbase.品质}, 唯一键: {唯一键}");
            }
            else if (材料.GetComponent<锻造材料base>() != null)
            {
                // 锻造材料只使用物品名称作为唯一键
                唯一键 = "锻造_" + goodsbase.物品名字;
                if(启用详细日志)Debug.Log($"[合并调试] 锻造材料: {goodsbase.物品名字}, 唯一键: {唯一键}");
            }
            else
            {
                // 不是镶嵌材料或锻造材料，跳过
                if(启用详细日志)Debug.Log($"[合并调试] 未识别的材料类型: {goodsbase.物品名字}");
                continue;
            }

            // 添加到分组
            if (!分组.ContainsKey(唯一键))
            {
                分组[唯一键] = new List<GameObject>();
            }
            分组[唯一键].Add(材料);
            if(启用详细日志)Debug.Log($"[合并调试] 添加到分组: {唯一键}, 当前分组数量: {分组[唯一键].Count}");
        }

        // 处理每个分组，合并相同的材料
        foreach (List<GameObject> 分组物品 in 分组.Values)
        {
            if (分组物品.Count > 1)
            {
                if(启用详细日志)Debug.Log($"[合并调试] 开始合并分组，数量: {分组物品.Count}");
                合并材料分组(分组物品);
            }
        }
    }

    /// <summary>
    /// 合并材料分组中的相同材料
    /// </summary>
    private void 合并材料分组(List<GameObject> 分组)
    {
        if (分组.Count <= 1) return;

        GameObject 保留对象 = 分组[0];
        Goodsbase 保留数据 = 保留对象.GetComponent<Goodsbase>();
        if (保留数据 == null) return;

        int 总数量 = 保留数据.数量;

        // 将其他对象的数量合并到第一个对象，然后销毁其他对象
        for (int i = 1; i < 分组.Count; i++)
        {
            GameObject 其他对象 = 分组[i];
            if (其他对象 == null) continue;

            Goodsbase 其他数据 = 其他对象.GetComponent<Goodsbase>();
            if (其他数据 != null)
            {
                总数量 += 其他数据.数量;
                // 销毁要到帧末才生效，先清零，使刷新与整理不再把它算作一格
                其他数据.数量 = 0;
                // 安全销毁宝石
                装备池标记 pool = 其他对象.GetComponent<装备池标记>();
                // Objects that came from the equipment pool go back to the pool instead of being
                // destroyed.
                if (pool != null && pool.是否来自对象池())
                {
                    装备对象池辅助.归还装备(其他对象);
                }
                else
                {
                    Destroy(其他对象);
                }
            }
        }

        // 设置保留对象的数量
        保留数据.数量 = 总数量;
    }

    /// <summary>
    /// Stops any running auto-fusion and clears its target before the bag closes.
    /// </summary>
    public void click_关闭()
    {
        停止自动合成(false, false, true);
        声音.Instance.播放UI按钮();
        GamePlay.Instance.库存管理.关闭锻造小包();
    }

    public void click_打开说明()
    {
        声音.Instance.播放UI按钮();
        说明UI.SetActive(true);
    }
    
    public void click_说明_关闭()
    {
        声音.Instance.播放UI按钮();
        说明UI.SetActive(false);
    }

    /// <summary>
    /// Each frame, shows the success rate only while all three slots hold a material. The quality
    /// comes from slot 1, and the current scrap is added as percentage points.
    /// </summary>
    void Update()
    {
        // 检查是否有宝石材料在合成位置
        bool 有宝石材料 = 合成1 != null && 合成2 != null && 合成3 != null && 
                          合成1.对应材料 != null && 合成2.对应材料 != null && 合成3.对应材料 != null;
        
        // 安全检查：确保材料的物理存在
        if (有宝石材料)
        {
            // 额外安全检查：确保材料对象未被销毁
            if (合成1.对应材料.gameObject == null || 合成2.对应材料.gameObject == null || 合成3.对应材料.gameObject == null)
            {
                有宝石材料 = false;
            }
        }
        
        if (有宝石材料)
        {
            成功概率.gameObject.SetActive(true);
            // 使用材料选择品质计算概率
            int 品质 = 合成1.对应材料.品质;
            // Inputs of quality 7 or more cannot be fused, so the label shows the max-level text
            // instead of a percentage.
            if (品质 >= 7)
            {
                TextMeshProUGUI 文本=成功概率.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();
                文本.text = 本地化("合成_成功率满级", "<color=#FF6266>已满级可放逐</color>");
            }
            else
            {
                // 显示成功概率（包含废料加成）
                int 废料 = GamePlay.Instance != null && GamePlay.Instance.资源 != null ? GamePlay.Instance.资源.废料 : 0;
                // Example: quality 3 with 25 scrap gives 40 + 25 = 65%. Quality 1 with 50 scrap
                // gives 120, which is capped at 100.
                int 概率 = 计算成功概率(品质) + 废料;
                if (概率 > 100) 概率 = 100;
                TextMeshProUGUI 文本=成功概率.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();
                文本.text = 概率.ToString() + "%";
            }
        }
        else
        {
            成功概率.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Base success percent per input quality: 1→70, 2→55, 3→40, 4→20, 5→10, 6→5. Any value of 7 or
    /// more gives 100, and 0 or negative gives 0.
    /// </summary>
    int 计算成功概率(int 品质)
    {
        switch (品质)
        {
            case 1: return 70;
            case 2: return 55;
            case 3: return 40;
            case 4: return 20;
            case 5: return 10;
            case 6: return 5;
            default:
                if (品质 >= 7) return 100;
                return 0;
        }
    }

    /// <summary>
    /// Adds an external bonus and clamps to 0..100. Example: quality 2 with a bonus of 60 gives 55
    /// + 60 = 115, clamped to 100.
    /// </summary>
    public int 获取宝石合成成功概率(int 材料品质, int 额外成功率加成 = 0)
    {
        return Mathf.Clamp(计算成功概率(材料品质) + 额外成功率加成, 0, 100);
    }

    /// <summary>
    /// 计算合成金币消耗
    /// 品质7起需要金币，每高一级消耗乘5
    /// </summary>
    public long 计算合成金币消耗(int 材料品质)
    {
        if (材料品质 < 7) return 0;
        
        long 基础金币 = 10000; // 品质7的基础金币
        for (int i = 0; i < 材料品质 - 7; i++)
        {
            基础金币 *= 5; // 每提升一级，消耗增加5倍
        }
        return 基础金币;
    }

    /// <summary>
    /// Only flips the mode and stops a run that is in progress. Turning it on does not start
    /// fusing; the next click_合成 starts the loop.
    /// </summary>
    public void click_自动合成()
    {
        播放按钮音效();
        自动合成开关开启 = !自动合成开关开启;
        if (!自动合成开关开启 && 自动合成中)
        {
            停止自动合成(false, false, true);
        }
        更新自动合成按钮状态();
    }

    /// <summary>
    /// Stops the loop but keeps the mode on. The stop message appears only if a run was actually
    /// active.
    /// </summary>
    public void click_停止()
    {
        播放按钮音效();
        停止自动合成(true, false, true);
    }

    /// <summary>
    /// Does nothing while a run is active. In auto mode it tries to start the loop and plays the
    /// error sound if nothing could be filled. Otherwise it performs one manual fusion.
    /// </summary>
    public void click_合成()
    {
        if (自动合成中)
        {
            // 自动合成过程中按下开始合成，不做任何操作
            return;
        }

        if (自动合成开关开启)
        {
            播放按钮音效();
            if (!尝试开始自动合成())
            {
                播放错误音效();
            }
            return;
        }

        尝试执行合成(true);
    }

    /// <summary>
    /// Returns false with nothing changed when a slot is empty, the slot 1 quality is 7 or more, or
    /// gold is short. Once the roll happens it returns true whether the roll succeeds or fails,
    /// which lets the auto loop continue after a failed roll. The parameter hides the method of the
    /// same name, hence the call through this.
    /// </summary>
    private bool 尝试执行合成(bool 播放按钮音效)
    {
        if (播放按钮音效)
        {
            this.播放按钮音效();
        }

        if (合成1.对应材料 == null || 合成2.对应材料 == null || 合成3.对应材料 == null)
        {
            播放错误音效();
            return false; // 材料为空，无法合成
        }

        if (合成1.对应材料.gameObject == null || 合成2.对应材料.gameObject == null || 合成3.对应材料.gameObject == null)
        {
            播放错误音效();
            return false; // 材料对象已被销毁，无法合成
        }

        // 检查品质
        镶嵌材料 材料1 = 合成1.对应材料;
        镶嵌材料 材料2 = 合成2.对应材料;
        镶嵌材料 材料3 = 合成3.对应材料;

        int 材料品质 = 材料1.品质;
        if (材料品质 >= 7)
        {
            播放错误音效();
            return false; // 最高品质无法合成
        }

        // 检查高品质宝石材料是否需要扣除金币
        long 合成成本 = 计算合成金币消耗(材料品质);
        bool 需要扣除金币 = 合成成本 > 0;
        
        if (需要扣除金币)
        {
            // GamePlay's gold methods take int, so the long cost is capped at int.MaxValue before
            // the balance check and the deduction.
            if (GamePlay.Instance == null || !GamePlay.Instance.检查金币余额((int)Mathf.Min(合成成本, int.MaxValue)))
            {
                播放错误音效();
                return false;
            }
        }

        // 计算成功概率（包含废料加成）
        int 废料 = GamePlay.Instance != null && GamePlay.Instance.资源 != null ? GamePlay.Instance.资源.废料 : 0;
        // Uses the same formula as the on-screen label, so the shown percentage matches the roll.
        int 成功概率 = Mathf.Clamp(计算成功概率(材料品质) + 废料, 0, 100);

        // 随机判定是否成功
        if (UnityEngine.Random.Range(0, 100) < 成功概率)
        {
            // The new gem is created and stored before gold and scrap are charged.
            处理合成成功(材料1, 材料2, 材料3, 材料品质);
            
            // 合成成功后扣除金币
            if (需要扣除金币 && GamePlay.Instance != null)
            {
                GamePlay.Instance.减少金币((int)Mathf.Min(合成成本, int.MaxValue));
            }
            
            // 成功后扣除废料
            if (材料品质 < 7 && GamePlay.Instance != null && GamePlay.Instance.资源 != null)
            {
                int 当前废料 = GamePlay.Instance.资源.废料;
                // A success consumes 50 scrap per input quality, never taking the total below 0.
                // Example: quality 3 with 30 scrap deducts 30, leaving 0.
                int 需扣除 = 50 * 材料品质;
                int 实际扣除 = Mathf.Min(当前废料, 需扣除);
                GamePlay.Instance.资源.废料 = Mathf.Max(0, 当前废料 - 实际扣除);
            }
            
            // 更新废料显示
            更新废料显示();
            
            // 更新合成结果显示：成功
            合成结果.gameObject.SetActive(true);
            TextMeshProUGUI 文本 = 合成结果.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();
            文本.text = $"<color=#ADF354>{本地化("合成_成功提示", "合成成功!")}</color>";
            播放合成成功演出();
            // 新手引导：通知MISSION_006宝石合成完成
            try
            {
                新手引导管理器.Instance?.宝石合成完成();
            }
            catch { }
        }
        else
        {
            处理合成失败(材料1, 材料2, 材料3, 材料品质);
            
            // 失败后增加废料
            if (材料品质 < 7 && GamePlay.Instance != null && GamePlay.Instance.资源 != null)
            {
                // A failure gives 2 scrap per input quality. Example: quality 4 adds 8, which
                // raises the next shown chance by 8 points.
                GamePlay.Instance.资源.废料 += 材料品质 * 2;
            }
            
            // 更新废料显示
            更新废料显示();
            
            // 更新合成结果显示：失败
            合成结果.gameObject.SetActive(true);
            TextMeshProUGUI 文本 = 合成结果.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();
            文本.text = $"<color=#FF6266>{本地化("合成_失败提示", "合成失败!")}</color>";
        }

        刷新工具包();
        return true;
    }

    /// <summary>
    /// Clones the chosen input gem, so the clone keeps its core. It sets quality to input+1, capped
    /// at 7, recomputes attributes for that quality and sets the count to 1. It stores the clone
    /// into inventory, where it may be stacked and destroyed, then destroys all three inputs and
    /// empties the slots.
    /// </summary>
    void 处理合成成功(Goodsbase 材料1, Goodsbase 材料2, Goodsbase 材料3, int 材料品质)
    {
        // 确定合成后的宝石类型
        GameObject 合成宝石 = 确定合成结果类型(材料1, 材料2, 材料3);

        // 品质+1
        int 新品质 = Mathf.Clamp(材料品质 + 1, 1, 7);

        GameObject 新宝石 = Instantiate(合成宝石);
        
        // 新宝石沿用原宝石的核心属性，按新品质匹配数值
        镶嵌材料 新宝石组件 = 新宝石.GetComponent<镶嵌材料>();
        
        // 使用公共方法设置品质并同步核心属性
        新宝石组件.品质 = 新品质;
        新宝石组件.根据品质匹配属性();
        
        新宝石组件.数量 = 1;

        存放锻造材料(新宝石);
        if (出品项 != null)
        {
            宝石合成台项 slot = 出品项.GetComponent<宝石合成台项>();
            if (slot != null)
            {
                镶嵌材料 barecomponent = null;
                if (出品物品 != null)
                {
                    barecomponent = 出品物品.GetComponent<镶嵌材料>();
                }
                // If the clone was stacked onto an existing item, 存放锻造材料 destroyed it and pointed
                // 出品物品 at the stack. The output slot therefore prefers 出品物品.
                slot.对应材料 = barecomponent != null ? barecomponent : 新宝石.GetComponent<镶嵌材料>();
                slot.刷新();
            }
        }
        // 消耗掉原来的基础宝石
        if (材料1 != null && 材料1.gameObject != null)
        {
            Destroy(材料1.gameObject);
        }
        if (材料2 != null && 材料2.gameObject != null)
        {
            Destroy(材料2.gameObject);
        }
        if (材料3 != null && 材料3.gameObject != null)
        {
            Destroy(材料3.gameObject);
        }

        合成1.对应材料 = null;
        合成2.对应材料 = null;
        合成3.对应材料 = null;
        合成1.刷新();
        合成2.刷新();
        合成3.刷新();
    }
    
    /// <summary>
    /// The slot 2 gem stays on the table, so the next attempt needs only two more gems of the same
    /// kind.
    /// </summary>
    void 处理合成失败(Goodsbase 材料1, Goodsbase 材料2, Goodsbase 材料3, int 材料品质)
    {
        // 合成失败时消耗第一和第三个材料，第二个材料保留在合成台上
        Destroy(材料1.gameObject);
        Destroy(材料3.gameObject);

        合成1.对应材料 = null;
        合成3.对应材料 = null;
        合成1.刷新();
        合成3.刷新();
    }
    
    /// <summary>
    /// Picks the input whose core appears most often as the template for the result. Example: cores
    /// A, B, B pick material 2; A, B, A pick material 1. When all three differ, each input is
    /// chosen with equal chance, because Range(0, 3) yields 0, 1 or 2.
    /// </summary>
    GameObject 确定合成结果类型(Goodsbase 材料1, Goodsbase 材料2, Goodsbase 材料3)
    {
        // 检查前三个材料的核心属性
        镶嵌材料.核心属性 核心1 = 材料1.GetComponent<镶嵌材料>().核心;
        镶嵌材料.核心属性 核心2 = 材料2.GetComponent<镶嵌材料>().核心;
        镶嵌材料.核心属性 核心3 = 材料3.GetComponent<镶嵌材料>().核心;

        // 检查是否三个宝石核心相同
        if (核心1 == 核心2 && 核心2 == 核心3)
        {
            return 材料1.gameObject;
        }
        // 检查是否只有两个宝石核心相同（材料1和材料2核心相同）
        else if (核心1 == 核心2 && 核心1 != 核心3)
        {
            return 材料1.gameObject;
        }
        // 检查是否只有两个宝石核心相同（材料1和材料3核心相同）
        else if (核心1 == 核心3 && 核心1 != 核心2)
        {
            return 材料1.gameObject;
        }
        // 检查是否只有两个宝石核心相同（材料2和材料3核心相同）
        else if (核心2 == 核心3 && 核心2 != 核心1)
        {
            return 材料2.gameObject;
        }
        // 如果三个宝石核心都不同，随机选择一个
        else
        {
            int 随机索引 = UnityEngine.Random.Range(0, 3);
            switch (随机索引)
            {
                case 0: return 材料1.gameObject;
                case 1: return 材料2.gameObject;
                case 2: return 材料3.gameObject;
                default: return 材料1.gameObject;
            }
        }
    }



    /// <summary>
    /// Reads the source container in this order of preference: the GamePlay forging inventory, then
    /// 临时合成容器, then 容器. It reuses existing cells for the first min(cells, items) entries, creates
    /// cells for the rest and hides the surplus. It ends by refreshing button states.
    /// </summary>
    public void 刷新工具包()
    {
        if (容器 == null) return;

        Transform 源库存容器 = null;
        if (GamePlay.Instance != null && GamePlay.Instance.锻造工具小包库存 != null)
        {
            源库存容器 = GamePlay.Instance.锻造工具小包库存;
        }
        else if (临时合成容器 != null)
        {
            源库存容器 = 临时合成容器;
        }
        else
        {
            源库存容器 = 容器;
        }

        // 清理可能的空引用
        if (GamePlay.Instance != null && GamePlay.Instance.锻造工具小包管理器 != null)
        {
            GamePlay.Instance.锻造工具小包管理器.清理空引用();
        }

        // 先收集所有有效的材料物体（数量大于0）
        List<Goodsbase> 材料列表 = new List<Goodsbase>();
        if (源库存容器 != null)
        {
            for (int i = 0; i < 源库存容器.childCount; i++)
            {
                Transform 子物体 = 源库存容器.GetChild(i);
                if (子物体 == null) continue;

                Goodsbase 材料 = 子物体.GetComponent<Goodsbase>();
                if (材料 == null) continue;

                // 只保留数量大于0的材料
                if (材料.数量 > 0)
                {
                    材料列表.Add(材料);
                }
            }
        }

        // 计算现有格子和库存中有效材料的数量
        int 材料数量 = 材料列表.Count;
        int 现存格子数量 = 容器.childCount;

        // 首先更新现有格子的显示
        int 更新数量 = Mathf.Min(现存格子数量, 材料数量);
        for (int i = 0; i < 更新数量; i++)
        {
            Transform 格子 = 容器.GetChild(i);
            宝石格子项 格子项 = 格子.GetComponent<宝石格子项>();
            // A child without the cell component is replaced by a freshly created cell appended
            // under 容器.
            if (格子项 == null)
            {
                // 销毁无效格子并创建新的
                Destroy(格子.gameObject);
                格子项 = Instantiate(锻造格子预制体, 容器).GetComponent<宝石格子项>();
            }
            // The scroll-forwarding component is added only when absent, so repeated refreshes
            // never stack duplicates.
            if(格子项 && 格子项.gameObject.GetComponent<新功能.通用.ForwardScrollToParent>() == null){格子项.gameObject.AddComponent<新功能.通用.ForwardScrollToParent>();}

            格子.gameObject.SetActive(true);
            更新格子显示(格子项, 材料列表[i]);
        }

        // 然后创建新格子来显示剩余的材料
        for (int i = 更新数量; i < 材料数量; i++)
        {
            // 创建新的格子
            宝石格子项 新格子项 = Instantiate(锻造格子预制体, 容器).GetComponent<宝石格子项>();
            if(新格子项 && 新格子项.gameObject.GetComponent<新功能.通用.ForwardScrollToParent>() == null){新格子项.gameObject.AddComponent<新功能.通用.ForwardScrollToParent>();}
            更新格子显示(新格子项, 材料列表[i]);
            if(启用详细日志)
            {
                Goodsbase 已存材料 = 材料列表[i];
                Debug.Log($"[刷新工具包] 新增格子 {i}: {已存材料.物品名字}, 数量: {已存材料.数量}, 品质: {已存材料.品质}");
            }
        }

        // 隐藏多余的格子
        for (int i = 材料数量; i < 现存格子数量; i++)
        {
            Transform 格子 = 容器.GetChild(i);
            格子.gameObject.SetActive(false);
        }

        更新自动合成按钮状态();
    }

    /// <summary>
    /// Binds one cell to an item: icon, formatted count, quality background, and back-references to
    /// the item and to this toolkit for the cell's own handlers.
    /// </summary>
    void 更新格子显示(宝石格子项 格子项, Goodsbase gb)
    {
        格子项.图标.sprite = gb.图标;
        格子项.数量.text = GamePlay.Instance != null ? GamePlay.Instance.获取符号法显示文本(gb.数量) : gb.数量.ToString();
        格子项.对应物品 = gb;
        格子项.锻造工具包 = this;
        格子项.背景颜色.color = 锻造提示工具.获取品质背景颜色(gb.品质);
    }

    void 更新废料显示()
    {
        if (废料文本 != null)
        {
            int 废料值 = GamePlay.Instance != null && GamePlay.Instance.资源 != null ? GamePlay.Instance.资源.废料 : 0;
            废料文本.text = GamePlay.Instance != null ? GamePlay.Instance.获取符号法显示文本(废料值) : 废料值.ToString();
        }
    }

    /// <summary>
    /// Removes one unit, never going below 0, and destroys the object at 0. It notifies GamePlay
    /// only when the count actually changed, so an item already at 0 triggers no notification.
    /// </summary>
    public void 消耗材料(Goodsbase 材料)
    {
        int 原数量 = 材料.数量;
        材料.数量 = Mathf.Max(材料.数量 - 1, 0);

        if (材料.数量 <= 0 && 材料.gameObject != null)
        {
            Destroy(材料.gameObject);
        }

        if (材料.数量 != 原数量)
        {
            通知锻造库存变更();
        }
    }

    /// <summary>
    /// Puts an item into the forging inventory. If an existing child has the same 背包管理 merge key,
    /// it adds the incoming count to that child and destroys the incoming object; otherwise it
    /// reparents the item with local position and scale reset. Either way it sets 出品物品, redraws and
    /// notifies.
    /// </summary>
    public void 存放锻造材料(GameObject 物品)
    {
        if (物品 == null) return;

        Goodsbase goodsbase = 物品.GetComponent<Goodsbase>();
        if (goodsbase == null) return;
        // The collection unlock fires before stacking, so it sees the incoming object even when
        // that object is destroyed by a merge.
        图鉴解锁触发器.触发锻造材料解锁(物品);

        // Unlike 刷新工具包, 容器 is preferred over 临时合成容器 here.
        Transform 锻造库存容器 = null;
        if (GamePlay.Instance != null && GamePlay.Instance.锻造工具小包库存 != null)
        {
            锻造库存容器 = GamePlay.Instance.锻造工具小包库存;
        }
        else if (容器 != null)
        {
            锻造库存容器 = 容器;
        }
        else if (临时合成容器 != null)
        {
            锻造库存容器 = 临时合成容器;
        }
        else
        {
            // 安全回退：确保始终能找到一个容器
            临时合成容器 = new GameObject("临时合成容器").transform;
            临时合成容器.SetParent(this.transform, false);
            锻造库存容器 = 临时合成容器;
        }

        if (锻造库存容器 == null) return;

        // 检查是否已存在相同物品，如果存在则堆叠
        string 目标合并键 = 背包管理.获取物品合并键(goodsbase);
        for (int i = 0; i < 锻造库存容器.childCount; i++)
        {
            Transform child = 锻造库存容器.GetChild(i);
            if (child == null || child.gameObject == null) continue;

            Goodsbase existingItem = child.GetComponent<Goodsbase>();
            if (existingItem == null) continue;

            if (背包管理.获取物品合并键(existingItem) == 目标合并键)
            {
                // 找到相同物品，增加数量
                existingItem.数量 += goodsbase.数量;
                // 播放放置音效
                if (声音.Instance != null)
                {
                    声音.Instance.播放SE(声音.Instance.放置音效);
                }
                // 设置出品物品为堆叠后的对象
                出品物品 = existingItem.gameObject;

                // 销毁新物品
                Destroy(物品);

                // 刷新显示
                刷新工具包();

                通知锻造库存变更();

                return;
            }
        }

        // 如果没有相同物品，添加到库存容器
        物品.transform.SetParent(锻造库存容器);
        物品.transform.localPosition = Vector3.zero;
        物品.transform.localScale = Vector3.one;

        // 播放放置音效
        if (声音.Instance != null)
        {
            声音.Instance.播放SE(声音.Instance.放置音效);
        }

        // 设置出品物品
        出品物品 = 物品;

        // 刷新显示
        刷新工具包();

        通知锻造库存变更();
    }

    /// <summary>
    /// Fills only references that are still null, trying child paths in the listed order. The first
    /// path that yields a component wins.
    /// </summary>
    private void 自动绑定按钮引用()
    {
        if (开始合成按钮 == null)
        {
            开始合成按钮 = 获取子物体按钮("合成") ??
                           获取子物体按钮("开始") ??
                           获取子物体按钮("升级宝石面板/开始");
        }

        if (自动合成按钮 == null)
        {
            自动合成按钮 = 获取子物体按钮("合成台/自动合成") ??
                        获取子物体按钮("自动合成") ??
                        获取子物体按钮("合成台/自动合成/开关") ??
                        获取子物体按钮("自动合成/开关") ??
                        获取子物体按钮("100倍") ??
                        获取子物体按钮("100倍/开关") ??
                        获取子物体按钮("升级宝石面板/100倍") ??
                        获取子物体按钮("升级宝石面板/100倍/开关");
        }

        if (自动合成勾 == null)
        {
            自动合成勾 = 获取子物体节点("合成台/自动合成/勾") ??
                        获取子物体节点("自动合成/勾") ??
                        获取子物体节点("合成台/自动合成/开关/勾") ??
                        获取子物体节点("自动合成/开关/勾") ??
                        获取子物体节点("100倍/开关/勾") ??
                        获取子物体节点("升级宝石面板/100倍/开关/勾");
        }

        if (停止按钮 == null)
        {
            停止按钮 = 获取子物体按钮("停止") ??
                     获取子物体按钮("升级宝石面板/停止");
        }
    }

    /// <summary>
    /// Runs the binding, listener and visual-cache steps on every state refresh, because the panel
    /// can be toggled off and on without this component's lifecycle being relied on.
    /// </summary>
    private void 确保自动合成按钮已初始化()
    {
        // 场景中的宝石合成面板本体会被整扇关闭/打开，不能依赖
        // 锻造工具包.OnEnable/Awake 长期留在运行态
        自动绑定按钮引用();
        绑定按钮事件();
        初始化开始合成按钮视觉();
        初始化自动合成按钮视觉();
    }

    /// <summary>
    /// The path is relative to this transform. The method returns null if the path is missing.
    /// </summary>
    private UnityEngine.UI.Button 获取子物体按钮(string 路径)
    {
        Transform child = transform.Find(路径);
        if (child == null)
        {
            return null;
        }
        return child.GetComponent<UnityEngine.UI.Button>();
    }

    private GameObject 获取子物体节点(string 路径)
    {
        Transform child = transform.Find(路径);
        if (child == null)
        {
            return null;
        }
        return child.gameObject;
    }

    private void 绑定按钮事件()
    {
        // This runs on every state refresh, so each listener is removed before it is added and
        // one click calls its handler once.
        if (开始合成按钮 != null)
        {
            开始合成按钮.onClick.RemoveListener(click_合成);
            开始合成按钮.onClick.AddListener(click_合成);
        }

        if (自动合成按钮 != null)
        {
            自动合成按钮.onClick.RemoveListener(click_自动合成);
            自动合成按钮.onClick.AddListener(click_自动合成);
        }

        if (停止按钮 != null)
        {
            停止按钮.onClick.RemoveListener(click_停止);
            停止按钮.onClick.AddListener(click_停止);
        }
    }

    /// <summary>
    /// While a run is active, start is disabled and stop is enabled; otherwise the reverse. The
    /// checkmark mirrors the toggle, not whether a run is active. When no checkmark was bound, the
    /// fallback path search happens again on every call.
    /// </summary>
    private void 更新自动合成按钮状态()
    {
        确保自动合成按钮已初始化();

        if (开始合成按钮 != null)
        {
            开始合成按钮.interactable = !自动合成中;
        }

        if (自动合成按钮 != null)
        {
            // 自动合成按钮不能在开关关闭并取消确认态后灰掉，否则玩家无法再次开启。
            自动合成按钮.interactable = true;
        }

        if (自动合成勾 != null)
        {
            自动合成勾.SetActive(自动合成开关开启);
        }
        else
        {
            // 备用：尝试直接查找自动合成开关的勾选图标
            GameObject 备用勾 = transform.Find("合成台/自动合成/开关/勾")?.gameObject ??
                        transform.Find("自动合成/开关/勾")?.gameObject;
            if (备用勾 != null)
            {
                备用勾.SetActive(自动合成开关开启);
            }
        }

        if (停止按钮 != null)
        {
            停止按钮.interactable = 自动合成中;
        }

        更新开始合成按钮视觉状态();
        更新自动合成按钮视觉状态();
    }

    /// <summary>
    /// Takes the image from targetGraphic or else from the button's own Image, and the label from
    /// children including inactive ones. An Outline is added disabled when missing, so adding it
    /// leaves the look unchanged. The originals are captured once, after these lookups.
    /// </summary>
    private void 初始化开始合成按钮视觉()
    {
        if (开始合成按钮 == null) return;

        // 缓存按钮底图
        if (开始合成按钮底图 == null)
        {
            开始合成按钮底图 = 开始合成按钮.targetGraphic as UnityEngine.UI.Image;
        }
        if (开始合成按钮底图 == null)
        {
            开始合成按钮底图 = 开始合成按钮.GetComponent<UnityEngine.UI.Image>();
        }

        // 缓存按钮文字
        if (开始合成按钮文本 == null)
        {
            开始合成按钮文本 = 开始合成按钮.GetComponentInChildren<TextMeshProUGUI>(true);
        }

        // 创建文字描边组件
        if (开始合成按钮文本 != null && 开始合成按钮描边 == null)
        {
            开始合成按钮描边 = 开始合成按钮文本.GetComponent<UnityEngine.UI.Outline>();
            if (开始合成按钮描边 == null)
            {
                开始合成按钮描边 = 开始合成按钮文本.gameObject.AddComponent<UnityEngine.UI.Outline>();
                开始合成按钮描边.enabled = false;
            }
        }

        // 缓存原始颜色
        if (!开始合成按钮视觉已缓存)
        {
            if (开始合成按钮底图 != null)
            {
                开始合成按钮原背景色 = 开始合成按钮底图.color;
            }
            if (开始合成按钮文本 != null)
            {
                开始合成按钮原文字色 = 开始合成按钮文本.color;
            }
            if (开始合成按钮描边 != null)
            {
                开始合成按钮原描边启用 = 开始合成按钮描边.enabled;
                开始合成按钮原描边颜色 = 开始合成按钮描边.effectColor;
                开始合成按钮原描边距离 = 开始合成按钮描边.effectDistance;
            }
            开始合成按钮视觉已缓存 = true;
        }
    }

    /// <summary>
    /// Applies the warm highlight while auto-fusion runs and restores the captured originals
    /// otherwise.
    /// </summary>
    private void 更新开始合成按钮视觉状态()
    {
        初始化开始合成按钮视觉();
        if (!开始合成按钮视觉已缓存) return;

        if (自动合成中)
        {
            // 自动合成开启时：暖金背景 + 深棕文字 + 奶油白描边
            if (开始合成按钮底图 != null)
            {
                开始合成按钮底图.color = new Color32(255, 190, 82, 255);  // #FFBE52
            }
            if (开始合成按钮文本 != null)
            {
                开始合成按钮文本.color = new Color32(88, 31, 0, 255);     // #58 1F 00
            }
            if (开始合成按钮描边 != null)
            {
                开始合成按钮描边.enabled = true;
                开始合成按钮描边.effectColor = new Color32(255, 248, 196, 255);
                开始合成按钮描边.effectDistance = new Vector2(2f, -2f);
            }
        }
        else
        {
            // 恢复按钮原始颜色
            if (开始合成按钮底图 != null)
            {
                开始合成按钮底图.color = 开始合成按钮原背景色;
            }
            if (开始合成按钮文本 != null)
            {
                开始合成按钮文本.color = 开始合成按钮原文字色;
            }
            if (开始合成按钮描边 != null)
            {
                开始合成按钮描边.enabled = 开始合成按钮原描边启用;
                开始合成按钮描边.effectColor = 开始合成按钮原描边颜色;
                开始合成按钮描边.effectDistance = 开始合成按钮原描边距离;
            }
        }
    }

    private void 初始化自动合成按钮视觉()
    {
        UnityEngine.UI.Selectable 按钮引用 = 自动合成按钮;
        if (按钮引用 == null) return;

        // 缓存按钮底图
        if (自动合成按钮底图 == null)
        {
            自动合成按钮底图 = 按钮引用.targetGraphic as UnityEngine.UI.Image;
        }
        if (自动合成按钮底图 == null)
        {
            自动合成按钮底图 = 按钮引用.GetComponent<UnityEngine.UI.Image>();
        }

        // 缓存按钮文字
        if (自动合成按钮文本 == null)
        {
            自动合成按钮文本 = 按钮引用.GetComponentInChildren<TextMeshProUGUI>(true);
        }

        // 创建文字描边组件
        if (自动合成按钮文本 != null && 自动合成按钮描边 == null)
        {
            自动合成按钮描边 = 自动合成按钮文本.GetComponent<UnityEngine.UI.Outline>();
            if (自动合成按钮描边 == null)
            {
                自动合成按钮描边 = 自动合成按钮文本.gameObject.AddComponent<UnityEngine.UI.Outline>();
                自动合成按钮描边.enabled = false;
            }
        }

        // 缓存原始颜色
        if (!自动合成按钮视觉已缓存)
        {
            if (自动合成按钮底图 != null)
            {
                自动合成按钮原背景色 = 自动合成按钮底图.color;
            }
            if (自动合成按钮文本 != null)
            {
                自动合成按钮原文字色 = 自动合成按钮文本.color;
            }
            if (自动合成按钮描边 != null)
            {
                自动合成按钮原描边启用 = 自动合成按钮描边.enabled;
                自动合成按钮原描边颜色 = 自动合成按钮描边.effectColor;
                自动合成按钮原描边距离 = 自动合成按钮描边.effectDistance;
            }
            自动合成按钮视觉已缓存 = true;
        }
    }

    /// <summary>
    /// The auto button has no highlighted state, so this always writes back the captured originals.
    /// </summary>
    private void 更新自动合成按钮视觉状态()
    {
        初始化自动合成按钮视觉();
        if (!自动合成按钮视觉已缓存) return;

        // 恢复自动合成按钮原始颜色
        if (自动合成按钮底图 != null)
        {
            自动合成按钮底图.color = 自动合成按钮原背景色;
        }
        if (自动合成按钮文本 != null)
        {
            自动合成按钮文本.color = 自动合成按钮原文字色;
        }
        if (自动合成按钮描边 != null)
        {
            自动合成按钮描边.enabled = 自动合成按钮原描边启用;
            自动合成按钮描边.effectColor = 自动合成按钮原描边颜色;
            自动合成按钮描边.effectDistance = 自动合成按钮原描边距离;
        }
    }

    private Vector3 成功演出出品原始缩放 = Vector3.one;
    private Quaternion 成功演出出品原始旋转 = Quaternion.identity;
    private Vector3 成功演出结果原始缩放 = Vector3.one;

    /// <summary>
    /// Resets the transforms before stopping an earlier pulse. Otherwise the new pulse would
    /// capture the mid-animation scale as its baseline.
    /// </summary>
    private void 播放合成成功演出()
    {
        播放合成成功烟花特效();

        if (合成成功演出协程 != null)
        {
            重置合成成功演出状态();
            StopCoroutine(合成成功演出协程);
            合成成功演出协程 = null;
        }
        合成成功演出协程 = StartCoroutine(合成成功演出流程());
    }

    private void 播放合成成功烟花特效()
    {
        Vector3 特效位置 = 获取合成成功特效位置();
        AffixVFXHelper.播放暴击风暴特效(特效位置);
        AffixVFXHelper.播放复活触发特效(特效位置);
        AffixVFXHelper.播放资源获取特效(特效位置, true);
    }

    /// <summary>
    /// Takes the output slot position, falling back to the result label, then this object. It
    /// converts that UI point to screen space with a null camera, then to world space at the main
    /// camera's |z| + 6 and flattens z to 0. Example: a camera at z = −10 gives depth 16. Without a
    /// main camera, the UI position is returned unchanged.
    /// </summary>
    private Vector3 获取合成成功特效位置()
    {
        Vector3 目标界面位置 = 出品项 != null ? 出品项.transform.position
            : 合成结果 != null ? 合成结果.position
            : transform.position;

        Camera 相机 = Camera.main;
        if (相机 == null)
        {
            return 目标界面位置;
        }

        Vector3 屏幕位置 = RectTransformUtility.WorldToScreenPoint(null, 目标界面位置);
        float 距离 = Mathf.Abs(相机.transform.position.z) + 6f;
        Vector3 世界位置 = 相机.ScreenToWorldPoint(new Vector3(屏幕位置.x, 屏幕位置.y, 距离));
        世界位置.z = 0f;
        return 世界位置;
    }

    /// <summary>
    /// Runs for 0.55 s on unscaled time, so it also plays while timeScale is 0. The output scale
    /// follows 1 + 0.22·sin(πt), peaking at 1.22 halfway. Rotation wobbles ±5° through two cycles.
    /// The result label scale follows 1 + 0.12·sin(1.5πt), which ends at 0.88, so the final reset
    /// is what returns it to normal size.
    /// </summary>
    IEnumerator 合成成功演出流程()
    {
        成功演出出品项Rect = 出品项 != null ? 出品项.transform as RectTransform : null;
        成功演出结果Rect = 合成结果 != null ? 合成结果 as RectTransform : null;
        成功演出出品原始缩放 = 成功演出出品项Rect != null ? 成功演出出品项Rect.localScale : Vector3.one;
        成功演出出品原始旋转 = 成功演出出品项Rect != null ? 成功演出出品项Rect.localRotation : Quaternion.identity;
        成功演出结果原始缩放 = 成功演出结果Rect != null ? 成功演出结果Rect.localScale : Vector3.one;

        const float 演出总时长 = 0.55f;
        float 已过时间 = 0f;

        while (已过时间 < 演出总时长)
        {
            已过时间 += Time.unscaledDeltaTime;
            float 进度 = Mathf.Clamp01(已过时间 / 演出总时长);
            float 缩放倍率 = 1f + Mathf.Sin(进度 * Mathf.PI) * 0.22f;
            float 结果倍率 = 1f + Mathf.Sin(进度 * Mathf.PI * 1.5f) * 0.12f;

            if (成功演出出品项Rect != null)
            {
                成功演出出品项Rect.localScale = 成功演出出品原始缩放 * 缩放倍率;
                成功演出出品项Rect.localRotation = 成功演出出品原始旋转 * Quaternion.Euler(0f, 0f, Mathf.Sin(进度 * Mathf.PI * 4f) * 5f);
            }
            if (成功演出结果Rect != null)
            {
                成功演出结果Rect.localScale = 成功演出结果原始缩放 * 结果倍率;
            }

            yield return null;
        }

        重置合成成功演出状态();
        合成成功演出协程 = null;
    }

    /// <summary>
    /// Writes back the captured scale and rotation. It is used at the end of a pulse, when a pulse
    /// restarts, and on disable.
    /// </summary>
    private void 重置合成成功演出状态()
    {
        if (成功演出出品项Rect != null)
        {
            成功演出出品项Rect.localScale = 成功演出出品原始缩放;
            成功演出出品项Rect.localRotation = 成功演出出品原始旋转;
        }
        if (成功演出结果Rect != null)
        {
            成功演出结果Rect.localScale = 成功演出结果原始缩放;
        }
    }

    /// <summary>
    /// Clears slots whose contents are mixed and remembers the remaining slot key as the preferred
    /// target, or null when the slots are empty. It refuses at quality 7 or more, fills the slots,
    /// stops any old coroutine without losing that target and then starts the loop. A false return
    /// makes click_合成 play the error sound.
    /// </summary>
    private bool 尝试开始自动合成()
    {
        确保自动合成按钮已初始化();

        确保当前合成槽可用于自动合成(out string 当前标识, out int? 当前品质);
        自动合成优先标识 = 当前品质.HasValue ? 当前标识 : null;

        if (当前品质.HasValue && 当前品质.Value >= 7)
        {
            显示合成状态文本(本地化("锻造_已满级", "已满级"), "#FFD36B");
            return false;
        }

        if (!尝试自动补齐合成槽())
        {
            显示合成状态文本(本地化("锻造_材料不足停止", "材料不足，自动停止"), "#FFD36B");
            return false;
        }

        停止自动合成(false, false, false);
        自动合成中 = true;
        更新自动合成按钮状态();
        自动合成协程 = StartCoroutine(自动合成流程());
        return true;
    }

    /// <summary>
    /// 显示提示 shows the stop message only if a run was active. 重置开关 turns the mode off. 重置目标 forgets
    /// the preferred key.
    /// </summary>
    private void 停止自动合成(bool 显示提示, bool 重置开关 = false, bool 重置目标 = true)
    {
        if (自动合成协程 != null)
        {
            StopCoroutine(自动合成协程);
            自动合成协程 = null;
        }

        var 之前自动合成中 = 自动合成中;
        自动合成中 = false;

        if (重置目标)
        {
            自动合成优先标识 = null;
        }

        if (重置开关)
        {
            自动合成开关开启 = false;
        }

        更新自动合成按钮状态();

        if (显示提示 && 之前自动合成中)
        {
            显示合成状态文本(本地化("锻造_停止自动合成", "停止自动合成"), "#FFD36B");
        }
    }

    /// <summary>
    /// Each round: fill the slots, wait a frame and the interval, recheck that the run is still
    /// active, fuse once, wait a frame, clean up and redraw, then check whether any group of three
    /// remains. The loop exits on a failed fill, a refused fusion, nothing left, or deactivation.
    /// </summary>
    private IEnumerator 自动合成流程()
    {
        // 自动合成开关开启期间会一直检查当前合成台
        // 槽位满3且标识一致即自动执行合成，单次合成的完整流程不变
        while (自动合成中 && gameObject.activeInHierarchy)
        {
            if (!尝试自动补齐合成槽())
            {
                停止自动合成(false, false, true);
                显示合成状态文本(本地化("锻造_材料不足停止", "材料不足，自动停止"), "#FFD36B");
                yield break;
            }

            // 等一帧，确保材料已挂载到合成台
            yield return null;

            if (自动合成间隔 > 0f)
            {
                yield return new WaitForSecondsRealtime(自动合成间隔);
            }

            if (!自动合成中 || !gameObject.activeInHierarchy)
            {
                yield break;
            }

            // 自动执行合成（不播放按钮音效）
            if (!尝试执行合成(false))
            {
                停止自动合成(false, false, true);
                yield break;
            }

            // 等一帧，让宝石系统完成结算（物品挂载、销毁等）再检查
            yield return null;

            // 清理空引用确保最新状态
            if (GamePlay.Instance != null && GamePlay.Instance.锻造工具小包管理器 != null)
            {
                GamePlay.Instance.锻造工具小包管理器.清理空引用();
            }

            刷新工具包();

            // 检查库存是否还有可以合成的宝石
            if (!还有可自动合成的宝石())
            {
                停止自动合成(false, false, true);
                显示合成状态文本(本地化("锻造_自动合成完成", "自动合成完成！"), "#ADF354");
                yield break;
            }
        }

        // Reached when the loop condition fails, for example after the object becomes inactive, so
        // the flags and buttons still end up reset.
        停止自动合成(false, false, true);
    }

    /// <summary>
    /// Keeps the current slot key if the slots plus inventory reach three of it. Otherwise it
    /// returns the slot contents and uses the preferred key if inventory alone still has three, or
    /// else picks the best key. It then places copies of enough units to fill three slots. Example:
    /// one "X|3|2" in a slot with one more in stock totals 2, so the slot is emptied and another
    /// target is chosen.
    /// </summary>
    private bool 尝试自动补齐合成槽()
    {
        if (!确保当前合成槽可用于自动合成(out string 当前合成标识, out int? 当前合成品质))
        {
            return false;
        }

        // 只看当前合成槽里已有几个。开关开启后，槽里被手动塞进的旧宝石不会阻拦自动补齐。
        List<镶嵌材料> 现有材料 = 获取当前合成材料();
        int 当前已放入数量 = 现有材料.Count;
        if (现有材料.Count >= 3)
        {
            return true;
        }

        string 目标标识;
        if (当前合成品质.HasValue && 当前合成目标可自动补齐(当前合成标识, 当前已放入数量))
        {
            自动合成优先标识 = 当前合成标识;
            目标标识 = 当前合成标识;
        }
        else
        {
            if (现有材料.Count > 0)
            {
                清空当前合成槽();
                现有材料 = 获取当前合成材料();
                当前合成标识 = null;
                当前合成品质 = null;
            }

            // 优先沿用前一轮合成目标，避免刚合成出来的新宝石立即成为下一轮目标
            int 目标品质;
            if (!string.IsNullOrEmpty(自动合成优先标识))
            {
                if (!当前合成目标可自动补齐(自动合成优先标识, 0))
                {
                    自动合成优先标识 = null;
                    if (!尝试选择自动合成目标标识(out 目标标识, out 目标品质))
                    {
                        return false;
                    }
                }
                else
                {
                    目标标识 = 自动合成优先标识;
                    目标品质 = 获取自动合成标识品质(目标标识);
                }
            }
            else
            {
                if (!尝试选择自动合成目标标识(out 目标标识, out 目标品质))
                {
                    return false;
                }
            }
        }

        List<自动合成来源> 来源列表 = 构建自动合成来源列表(目标标识);
        // After a failed roll, slot 2 still holds a gem, so only two are needed.
        int 需要填充数 = 3 - 现有材料.Count;
        List<镶嵌材料> 可放入材料 = 选择自动合成材料(来源列表, 需要填充数);
        if (可放入材料.Count < 需要填充数)
        {
            return false;
        }

        for (int i = 0; i < 可放入材料.Count; i++)
        {
            if (!放入首个空合成槽(可放入材料[i]))
            {
                return false;
            }
        }

        return 获取当前合成材料().Count >= 3;
    }

    /// <summary>
    /// Adds the remaining counts of every matching stack to the number already placed. Example: two
    /// stacks of 1 plus 1 in a slot gives 3, which is enough.
    /// </summary>
    private bool 当前合成目标可自动补齐(string 目标标识, int 已放入数量)
    {
        if (string.IsNullOrEmpty(目标标识))
        {
            return false;
        }

        List<自动合成来源> 来源列表 = 构建自动合成来源列表(目标标识);
        int 可用总数 = 0;
        foreach (var 来源 in 来源列表)
        {
            可用总数 += 来源.剩余数量;
        }

        return 可用总数 + 已放入数量 >= 3;
    }

    /// <summary>
    /// Reads the middle field of the name|quality|core key. Example: "X|4|2" gives 4. The result is
    /// 0 when the field is absent or not a number.
    /// </summary>
    private int 获取自动合成标识品质(string 标识)
    {
        if (string.IsNullOrEmpty(标识))
        {
            return 0;
        }

        string[] 分段 = 标识.Split('|');
        return 分段.Length >= 2 && int.TryParse(分段[1], out int 品质) ? 品质 : 0;
    }

    /// <summary>
    /// If the slots are mixed, it returns them to inventory and checks again. Empty slots count as
    /// consistent, so the second check normally passes.
    /// </summary>
    private bool 确保当前合成槽可用于自动合成(out string 标识, out int? 品质)
    {
        if (当前合成台材料一致(out 标识, out 品质))
        {
            return true;
        }

        清空当前合成槽();
        return 当前合成台材料一致(out 标识, out 品质);
    }

    /// <summary>
    /// Resets the whole table: slot materials go back to stock, the output slot is cleared, the
    /// labels are hidden and the grid is redrawn.
    /// </summary>
    private void 清空当前合成槽()
    {
        // 开启自动合成时，把已经挂在槽里的材料回收回库存
        if (合成1 != null && 合成1.对应材料 != null)
        {
            合成1.回归材料();
        }
        if (合成2 != null && 合成2.对应材料 != null)
        {
            合成2.回归材料();
        }
        if (合成3 != null && 合成3.对应材料 != null)
        {
            合成3.回归材料();
        }

        if (出品项 != null)
        {
            出品项.对应材料 = null;
            出品项.刷新();
        }

        if (合成结果 != null)
        {
            合成结果.gameObject.SetActive(false);
        }

        if (成功概率 != null)
        {
            成功概率.gameObject.SetActive(false);
        }

        刷新工具包();
    }

    /// <summary>
    /// Consistent means every filled slot has the same quality and an identical key, compared
    /// ordinally. With nothing placed, it returns true with both outputs null.
    /// </summary>
    private bool 当前合成台材料一致(out string 标识, out int? 品质)
    {
        标识 = null;
        品质 = null;

        List<镶嵌材料> 当前材料 = 获取当前合成材料();
        for (int i = 0; i < 当前材料.Count; i++)
        {
            if (当前材料[i] == null) continue;

            if (!品质.HasValue)
            {
                品质 = 当前材料[i].品质;
                标识 = 获取自动合成宝石标识(当前材料[i]);
                continue;
            }

            if (品质.Value != 当前材料[i].品质)
            {
                return false;
            }

            string 当前标识 = 获取自动合成宝石标识(当前材料[i]);
            if (string.IsNullOrEmpty(当前标识) || !string.Equals(标识, 当前标识, System.StringComparison.Ordinal))
            {
                return false;
            }
        }

        return true;
    }
    /// <summary>
    /// Lists slot materials in slot order 1, 2, 3, skipping empty slots, so the list holds 0 to 3
    /// entries.
    /// </summary>
    private List<镶嵌材料> 获取当前合成材料()
    {
        List<镶嵌材料> 材料列表 = new List<镶嵌材料>(3);

        if (合成1 != null && 合成1.对应材料 != null)
        {
            材料列表.Add(合成1.对应材料);
        }
        if (合成2 != null && 合成2.对应材料 != null)
        {
            材料列表.Add(合成2.对应材料);
        }
        if (合成3 != null && 合成3.对应材料 != null)
        {
            材料列表.Add(合成3.对应材料);
        }

        return 材料列表;
    }

    /// <summary>
    /// Sums stack counts per key for gems below quality 7. Among keys with at least three units, it
    /// takes the highest quality and breaks ties by ordinal key order. Example: "A|2|0" ×5 and
    /// "B|3|1" ×3 picks B. When no key qualifies, the default pair has a null key and the method
    /// returns false.
    /// </summary>
    private bool 尝试选择自动合成目标标识(out string 目标标识, out int 目标品质)
    {
        目标标识 = null;
        目标品质 = 0;

        Transform 源库存容器 = 获取锻造库存源容器();
        if (源库存容器 == null)
        {
            return false;
        }

        Dictionary<string, (int 品质, int 总数量)> 候选统计 = new Dictionary<string, (int, int)>();

        for (int i = 0; i < 源库存容器.childCount; i++)
        {
            Transform 子物体 = 源库存容器.GetChild(i);
            if (子物体 == null) continue;

            镶嵌材料 材料 = 子物体.GetComponent<镶嵌材料>();
            Goodsbase 素材 = 子物体.GetComponent<Goodsbase>();
            if (材料 == null || 素材 == null || 素材.数量 <= 0 || 材料.品质 >= 7)
            {
                continue;
            }

            string 标识 = 获取自动合成宝石标识(材料, 素材);
            if (string.IsNullOrEmpty(标识))
            {
                continue;
            }

            if (!候选统计.TryGetValue(标识, out (int 品质, int 总数量) 当前统计))
            {
                当前统计 = (材料.品质, 0);
            }

            当前统计.总数量 += 素材.数量;
            候选统计[标识] = 当前统计;
        }

        var 最佳候选 = System.Linq.Enumerable.FirstOrDefault(
            System.Linq.Enumerable.ThenBy(System.Linq.Enumerable.OrderByDescending(System.Linq.Enumerable.Where(候选统计, x => x.Value.总数量 >= 3), x => x.Value.品质),
            x => x.Key,
            System.StringComparer.Ordinal));

        if (string.IsNullOrEmpty(最佳候选.Key))
        {
            return false;
        }

        目标标识 = 最佳候选.Key;
        目标品质 = 最佳候选.Value.品质;
        return true;
    }

    /// <summary>
    /// Returns the stacks matching the key in sibling order, each with its current count. Callers
    /// rebuild the list each time, so the counting done later never touches stored state.
    /// </summary>
    private List<自动合成来源> 构建自动合成来源列表(string 目标标识)
    {
        List<自动合成来源> 来源列表 = new List<自动合成来源>();

        Transform 源库存容器 = 获取锻造库存源容器();
        if (源库存容器 == null || string.IsNullOrEmpty(目标标识))
        {
            return 来源列表;
        }

        for (int i = 0; i < 源库存容器.childCount; i++)
        {
            Transform 子物体 = 源库存容器.GetChild(i);
            if (子物体 == null) continue;

            镶嵌材料 材料 = 子物体.GetComponent<镶嵌材料>();
            Goodsbase 素材 = 子物体.GetComponent<Goodsbase>();
            if (材料 == null || 素材 == null || 素材.数量 <= 0)
            {
                continue;
            }

            if (!string.Equals(获取自动合成宝石标识(材料, 素材), 目标标识, System.StringComparison.Ordinal))
            {
                continue;
            }

            来源列表.Add(new 自动合成来源
            {
                材料 = 材料,
                剩余数量 = 素材.数量
            });
        }

        return 来源列表;
    }

    /// <summary>
    /// Unlike 刷新工具包, this never reads 临时合成容器, so the single copies placed in slots are not counted
    /// as stock.
    /// </summary>
    private Transform 获取锻造库存源容器()
    {
        if (GamePlay.Instance != null && GamePlay.Instance.锻造工具小包库存 != null)
        {
            return GamePlay.Instance.锻造工具小包库存;
        }
        return 容器;
    }

    /// <summary>
    /// Passing the Goodsbase avoids a second lookup. Without one, the name part is empty.
    /// </summary>
    private string 获取自动合成宝石标识(镶嵌材料 材料, Goodsbase 物品 = null)
    {
        if (材料 == null)
        {
            return null;
        }

        物品 ??= 材料.GetComponent<Goodsbase>();
        string 名称 = 物品 != null ? 物品.物品名字 : string.Empty;
        return $"{名称}|{材料.品质}|{(int)材料.核心}";
    }

    /// <summary>
    /// Takes units greedily from the first sources, repeating a stack up to its count. Example:
    /// needing 3 from stacks of 2 and 5 gives [first, first, second]. Fewer than needed are
    /// returned when stock runs short.
    /// </summary>
    private List<镶嵌材料> 选择自动合成材料(List<自动合成来源> 来源列表, int 需要数量)
    {
        List<镶嵌材料> 已选材料 = new List<镶嵌材料>(需要数量);
        if (需要数量 <= 0)
        {
            return 已选材料;
        }

        for (int i = 0; i < 来源列表.Count; i++)
        {
            if (已选材料.Count >= 需要数量)
            {
                break;
            }

            自动合成来源 来源 = 来源列表[i];
            if (来源.材料 == null || 来源.剩余数量 <= 0)
            {
                continue;
            }

            while (来源.剩余数量 > 0 && 已选材料.Count < 需要数量)
            {
                已选材料.Add(来源.材料);
                来源.剩余数量 -= 1;
            }
        }

        return 已选材料;
    }

    /// <summary>
    /// Clones the stack into the temp container (or this object) as a one-count item, takes one
    /// unit from the stack and binds the clone to the first empty slot. Cloning before 消耗材料 keeps
    /// the clone independent of the stack, which that call may destroy.
    /// </summary>
    private bool 放入首个空合成槽(镶嵌材料 源材料)
    {
        if (源材料 == null || 源材料.gameObject == null)
        {
            return false;
        }

        宝石合成台项 目标槽 = null;
        if (合成1 != null && 合成1.对应材料 == null)
        {
            目标槽 = 合成1;
        }
        else if (合成2 != null && 合成2.对应材料 == null)
        {
            目标槽 = 合成2;
        }
        else if (合成3 != null && 合成3.对应材料 == null)
        {
            目标槽 = 合成3;
        }

        if (目标槽 == null)
        {
            return false;
        }

        Transform 挂载容器 = 临时合成容器 != null ? 临时合成容器 : transform;
        GameObject 材料对象 = Instantiate(源材料.gameObject, 挂载容器);
        Goodsbase 材料物品 = 材料对象.GetComponent<Goodsbase>();
        if (材料物品 != null)
        {
            材料物品.数量 = 1;
        }

        消耗材料(源材料);
        目标槽.对应材料 = 材料对象.GetComponent<镶嵌材料>();
        目标槽.刷新();
        刷新工具包();

        return 目标槽.对应材料 != null;
    }

    /// <summary>
    /// Slots that still hold a gem, such as slot 2 after a failure, count as work left. Otherwise
    /// it checks the preferred key first and then any key with three units.
    /// </summary>
    private bool 还有可自动合成的宝石()
    {
        if (获取当前合成材料().Count > 0)
        {
            return true;
        }

        if (!string.IsNullOrEmpty(自动合成优先标识))
        {
            return 当前合成目标可自动补齐(自动合成优先标识, 0);
        }

        return 尝试选择自动合成目标标识(out _, out _);
    }

    /// <summary>
    /// Shows a colored message in the result label. It does nothing if the label or its text is
    /// missing.
    /// </summary>
    void 显示合成状态文本(string 文本, string 颜色Hex)
    {
        if (合成结果 == null) return;
        TextMeshProUGUI 文本组件 = 合成结果.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();
        if (文本组件 == null) return;

        合成结果.gameObject.SetActive(true);
        文本组件.text = $"<color={颜色Hex}>{文本}</color>";
    }

    // 整理按钮点击事件（需绑定到 UI 按钮）
    public void click_整理锻造小包()
    {
        整理工具包();

        声音.Instance.播放UI按钮();

    }


    [HideInInspector] public int 自动合成额外成功率加成 = 0;
    [HideInInspector] public bool 自动合成静默模式 = false;

    /// <summary>
    /// Key of the gem kind the auto run is working through. Reusing it across rounds keeps freshly
    /// made higher-quality gems from becoming the next target. Stopping with 重置目标 clears it.
    /// </summary>
    private string 自动合成优先标识 = null;
    /// <summary>
    /// Per-call tally of one inventory stack and how many of its units are still unpicked.
    /// </summary>
    private sealed class 自动合成来源
    {
        public 镶嵌材料 材料;
        public int 剩余数量;
    }
}
