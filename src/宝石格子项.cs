/*
 * Shows one stored material in the forge toolkit (icon, rarity background, count) and moves
 * one-count copies of it into the three synthesis slots, the forge's material slots, or the
 * sockets of the equipment placed in the forge. Input arrives three ways: 鼠标进入/鼠标离开 show or hide
 * tooltip panels and set 当前进入, a right-click in Update quick-adds to the first free target, and
 * 开始拖拽/拖拽中/拖拽结束 track a drag so that 放置物品 can act on 锻造工具包.鼠标落点项. Every placement clones the
 * source under a container, sets the clone's 数量 to 1, calls 消耗材料 on the source stack, assigns the
 * clone to the target, refreshes that target and then calls 刷新工具包. The drag state lives on 锻造工具包
 * as 当前拖拽物品 and 鼠标落点项, so 开始拖拽 must run before 放置物品. Socketing a gem also writes it into the
 * equipment's matching 镶嵌宝石N field, refreshes the inlay attributes and saves the game.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 宝石库格子项组件，代表锻造工具包中的单个宝石格子
/// </summary>
public class 宝石格子项: MonoBehaviour
{
    // 格子项的显示属性
    public Image 图标;           // 物品图标显示
    public Image 背景颜色;        // 稀有度背景颜色
    public TextMeshProUGUI 数量;  // 数量显示文本
    /// <summary>
    /// Every hover, drag and quick-add path reads this, and 验证物品显示一致性 compares the 图标, 数量 and 背景颜色
    /// displays against it.
    /// </summary>
    public Goodsbase 对应物品;    // 格子对应的物品

    // 格子项的功能属性
    public 锻造工具包 锻造工具包;    // 所属的锻造工具包引用

    /// <summary>
    /// Clearing the hover flag at start means a right-click does nothing until the pointer has
    /// entered this cell.
    /// </summary>
    private void Start()
    {
        当前进入 = false;
    }
    /// <summary>
    /// 鼠标进入格子时显示物品详情
    /// </summary>
    public void 鼠标进入()
    {
        // With no item nothing is shown, but 当前进入 still becomes true at the end; Update checks the
        // item itself before it acts.
        if (对应物品)
        {
            // 层级.Instance may be absent, so both shared panels fall back to null and each later
            // use of them is null-guarded.
            Transform 物品提示 = 层级.Instance != null ? 层级.Instance.物品提示 : null;
            GameObject 装备提示框 = 层级.Instance != null ? 层级.Instance.装备提示框 : null;
            
            // Forge materials come first: an item carrying 锻造材料base gets the dedicated material
            // tooltip, and the generic item and equipment panels are hidden before it so that only
            // one panel is visible.
            锻造材料base 锻造材料 = 对应物品.GetComponent<锻造材料base>();
            if (锻造材料 != null)
            {
                // 禁用旧的材料提示框
                if (物品提示 != null)
                {
                    物品提示.gameObject.SetActive(false);
                }
                if (装备提示框 != null)
                {
                    装备提示框.SetActive(false);
                }
                // 显示锻造材料提示
                if (锻造材料提示框.instance != null)
                {
                    锻造材料提示框.instance.显示材料信息(对应物品, 锻造材料);
                }
            }
            else
            {
                // 隐藏锻造材料提示
                if (锻造材料提示框.instance != null)
                {
                    // The gem branch hides the material tooltip, so a tooltip left from a
                    // previously hovered material does not stay on screen.
                    锻造材料提示框.instance.gameObject.SetActive(false);
                }
                // 检查是否是宝石类型的镶嵌材料
                镶嵌材料 镶嵌材料 = 对应物品.GetComponent<镶嵌材料>();
                // Items that are neither kind show no tooltip, but the hover flag is still set
                // before the early return.
                if (镶嵌材料 == null)
                {
                    // 既不是锻造材料也不是镶嵌材料，隐藏所有提示
                    if (物品提示 != null)
                    {
                        物品提示.gameObject.SetActive(false);
                    }
                    if (装备提示框 != null)
                    {
                        装备提示框.SetActive(false);
                    }
                    当前进入 = true;
                    return;
                }
                if (镶嵌材料 != null)
                {
                    // 使用锻造材料提示框显示宝石信息，只启用宝石相关元素
                    Transform 提示框 = 物品提示;
                    // Without the shared item panel there is nowhere to draw gem details; the
                    // hover still counts for right-click.
                    if (提示框 == null)
                    {
                        当前进入 = true;
                        return;
                    }
                    
                    // 直接使用 物品提示 对象本身
                    if (提示框 != null)
                    {
                        提示框.gameObject.SetActive(true);
                    }
                    // 使用子物体索引访问：0=物品图标, 1=物品名字, 2=物品描述, 4=物品品质
                    
                    // 设置物品图标 - 子物体索引0
                    if (镶嵌材料 != null)
                    {
                        // GetChild throws when the index is out of range, so the item panel must
                        // keep at least five children in the order this code expects; child 3 is
                        // left untouched.
                        Image 图标显示 = 提示框.GetChild(0).GetComponent<Image>();
                        if (图标显示 != null)
                        {
                            图标显示.sprite = 对应物品.图标;
                            图标显示.gameObject.SetActive(true);
                        }
                        
                        // 设置物品名字 - 子物体索引1
                        string 品质名称 = 锻造提示工具.获取品质本地化文本(对应物品.品质);
                        // The name line is the localized quality label, then one space, then the
                        // translated item name.
                        string 物品名称 = I2.Loc.LocalizationManager.GetTranslation(对应物品.物品名字);
                        TextMeshProUGUI 名称显示 = 提示框.GetChild(1).GetComponent<TextMeshProUGUI>();
                        if (名称显示 != null)
                        {
                            名称显示.text = $"{品质名称} {物品名称}";
                        }
                        
                        // 生成并设置物品描述 - 委托给锻造提示工具
                        string 描述文本 = 锻造提示工具.生成镶嵌材料描述(镶嵌材料);

                        TextMeshProUGUI 描述显示 = 提示框.GetChild(2).GetComponent<TextMeshProUGUI>();
                        if (描述显示 != null)
                        {
                            描述显示.text = 描述文本;
                        }
                        
                        // 设置物品品质 - 子物体索引4
                        TextMeshProUGUI 品质显示 = 提示框.GetChild(4).GetComponent<TextMeshProUGUI>();
                        if (品质显示 != null)
                        {
                            // The quality line is tinted with the same color used for the cell's
                            // rarity background, converted to a six-digit RGB hex string for a
                            // TextMeshPro color tag; for example, pure red becomes "FF0000". The
                            // value after the colon is the raw numeric 品质, not a translated label.
                            string 颜色十六进制 = ColorUtility.ToHtmlStringRGB(锻造提示工具.获取品质背景颜色(对应物品.品质));
                            品质显示.text = $"<color=#{颜色十六进制}>{I2.Loc.LocalizationManager.GetTranslation("背包_品质")}:{对应物品.品质}</color>";
                        }
                    }
                }
            }
        }
        // Set after all branches so that the right-click in Update works while the pointer stays
        // over this cell.
        当前进入 = true;
    }

    // 验证当前显示是否与实际物品匹配
    private bool 验证物品显示一致性()
    {
        // 如果正在拖拽物品，显示不匹配是正常的
        if (锻造工具包 != null && 锻造工具包.当前拖拽物品 != null)
        {
            // 放置物品 only does something when a drag is active, so while dragging the checks below
            // are skipped; the real checks matter only when no drag is in progress.
            return true;
        }
        
        if (对应物品 == null)
        {
            // An empty cell counts as inconsistent, so 放置物品 redraws the toolkit instead of acting.
            return false;
        }
        
        // 验证图标是否匹配
        if (图标.sprite != 对应物品.图标)
        {
            Debug.LogWarning($"[显示验证] 图标不一致: UI显示={图标.sprite?.name}, 实际物品={对应物品.图标?.name}");
            return false;
        }
        
        // 验证数量是否匹配
        if (数量.text != 对应物品.数量.ToString())
        {
            // The count is compared as text, so the label must hold exactly the integer's ToString
            // form to pass.
            Debug.LogWarning($"[显示验证] 数量不一致: UI显示={数量.text}, 实际物品={对应物品.数量}");
            return false;
        }
        
        // 验证背景颜色是否匹配
        Color 期望颜色 = 锻造提示工具.获取品质背景颜色(对应物品.品质);
        // The background must match the color that 获取品质背景颜色 gives for the item's current quality;
        // a quality change without a redraw fails here.
        if (背景颜色.color != 期望颜色)
        {
            Debug.LogWarning($"[显示验证] 背景颜色不一致: UI显示={背景颜色.color}, 期望颜色={期望颜色}");
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// 鼠标离开格子时隐藏物品详情
    /// </summary>
    public void 鼠标离开()
    {
        // Only the generic item panel and the material panel are hidden here.
        if (层级.Instance != null && 层级.Instance.物品提示 != null)
        {
            层级.Instance.物品提示.gameObject.SetActive(false);
        }
        // 隐藏锻造材料提示
        if (锻造材料提示框.instance != null)
        {
            锻造材料提示框.instance.gameObject.SetActive(false);
        }
        // Clearing the flag stops right-click quick add from acting after the pointer has left.
        当前进入 = false;
    }

    /// <summary>
    /// True while the pointer is over this cell; set by 鼠标进入 and cleared by 鼠标离开 and Start. Update
    /// reads it to gate the right-click.
    /// </summary>
    public bool 当前进入;
    /// <summary>
    /// Gems first try a free socket on the equipment in the forge. If no socket takes them, they go
    /// to the first empty synthesis slot, provided the quality matches. Forge materials, while the
    /// forge is active, go into the first empty 材料项 under 锻造材料容器.
    /// </summary>
    private void Update()
    {
       //快速添加
        if (Input.GetKeyDown(KeyCode.Mouse1) && 对应物品 && 当前进入 == true)
        {
            if (对应物品.GetComponent<镶嵌材料>())
            {
                // A false result also covers a forge that is hidden or holds no equipment, so the
                // gem falls through to the synthesis slots.
                if (尝试快速镶嵌到首个可用槽位())
                {
                    return;
                }
                // The synthesis slots take gems of one quality only; a mismatch aborts here
                // without an error sound.
                if (!检查品质一致性())
                {
                    return;
                }
                Goodsbase 物品 = 对应物品;
                // Slots are tried in the order 1, 2, 3, and only the first empty one is filled.
                // For example, with slot 1 occupied and slots 2 and 3 empty, the clone goes to
                // slot 2.
                if (锻造工具包.合成1.对应材料 == null)
                {
                    Transform 临时容器 = 锻造工具包.临时合成容器;
                    GameObject 物品对象 = Instantiate(物品.gameObject, 临时容器);
                    物品对象.GetComponent<Goodsbase>().数量 = 1;
                    锻造工具包.消耗材料(物品);
                    声音.Instance.播放SE(声音.Instance.放置音效);
                    // The slot holds the clone and not the cell's own item, so the stack shown in
                    // the toolkit stays separate from what the slot holds.
                    锻造工具包.合成1.GetComponent<宝石合成台项>().对应材料 = 物品对象.GetComponent<镶嵌材料>();
                    锻造工具包.合成1.GetComponent<宝石合成台项>().刷新();
                    锻造工具包.刷新工具包();
                    return;
                }
                else if (锻造工具包.合成2.对应材料 == null)
                {
                    Transform 临时容器 = 锻造工具包.临时合成容器;
                    GameObject 物品对象 = Instantiate(物品.gameObject, 临时容器);
                    物品对象.GetComponent<Goodsbase>().数量 = 1;
                    锻造工具包.消耗材料(物品);
                    声音.Instance.播放SE(声音.Instance.放置音效);
                    锻造工具包.合成2.GetComponent<宝石合成台项>().对应材料 = 物品对象.GetComponent<镶嵌材料>();
                    锻造工具包.合成2.GetComponent<宝石合成台项>().刷新();
                    锻造工具包.刷新工具包();
                    return;
                }
                else if (锻造工具包.合成3.对应材料 == null)
                {
                    Transform 临时容器 = 锻造工具包.临时合成容器;
                    GameObject 物品对象 = Instantiate(物品.gameObject, 临时容器);
                    物品对象.GetComponent<Goodsbase>().数量 = 1;
                    锻造工具包.消耗材料(物品);
                    声音.Instance.播放SE(声音.Instance.放置音效);
                    锻造工具包.合成3.GetComponent<宝石合成台项>().对应材料 = 物品对象.GetComponent<镶嵌材料>();
                    锻造工具包.合成3.GetComponent<宝石合成台项>().刷新();
                    锻造工具包.刷新工具包();
                    return;
                }
                
            }
            // A gem also reaches this line when all three synthesis slots are full; it only acts
            // if the item also carries 锻造材料base.
            if (对应物品.GetComponent<锻造材料base>() && 锻造工具包.锻造台.gameObject.activeSelf)
            {
                Goodsbase 物品 = 对应物品;
                // 快速添加材料到锻造台
                foreach (Transform 子 in 锻造工具包.锻造台.锻造材料容器)
                {
                    // Children without 材料项 are skipped, and the container's child order decides
                    // which empty slot is filled.
                    材料项 指定材料项 = 子.GetComponent<材料项>();
                    if (指定材料项 != null && 指定材料项.材料 == null)
                    {
                        Transform 临时容器 = 锻造工具包.锻造台.临时材料容器;
                        GameObject 物品对象 = Instantiate(物品.gameObject, 临时容器);
                        物品对象.GetComponent<Goodsbase>().数量 = 1;
                        锻造工具包.消耗材料(物品);
                        声音.Instance.播放SE(声音.Instance.放置音效);
                        // 重置该材料项的词条状态
                        指定材料项.重置指定词条状态();
                        指定材料项.材料 = 物品对象.GetComponent<锻造材料base>();
                        指定材料项.刷新();
                        锻造工具包.刷新工具包();
                        return;
                    }
                }
                // Every 材料项 is occupied, so the error sound plays and nothing changes.
                声音.Instance.播放SE(声音.Instance.错误UI);
            }
        }
    }
    /// <summary>
    /// 放置拖拽的物品到鼠标落点的格子
    /// </summary>
    public void 放置物品()
    {
        // 强制验证UI显示一致性
        if (!验证物品显示一致性())
        {
            // On a mismatch the toolkit is redrawn and this drop is abandoned; the player has to
            // drag again.
            Debug.LogWarning($"[宝石格子项] 拖拽操作检测到显示不一致，刷新UI后重试");
            锻造工具包.刷新工具包();
            return;
        }
        // The synthesis result is hidden before any branch runs, even when nothing ends up being
        // placed.
        锻造工具包.合成结果.gameObject.SetActive(false);
        // The components on the hovered target pick the branch: a gem onto 宝石合成台项, a forge
        // material onto 材料项, or a gem onto 镶嵌项.
        if (锻造工具包.当前拖拽物品 && 锻造工具包.鼠标落点项 != null)
        {
            // 将宝石放入合成项
            if (锻造工具包.当前拖拽物品.GetComponent<镶嵌材料>() && 锻造工具包.鼠标落点项.GetComponent<宝石合成台项>() != null)
            {
                // 检查品质一致性 reads 品质 from this cell's 对应物品, the stack the drag started on. A quality
                // mismatch or any drop on the output slot plays the error sound and shows the
                // same-quality hint.
                if (!检查品质一致性()||锻造工具包.鼠标落点项.GetComponent<宝石合成台项>().是导出项)
                {
                    声音.Instance.播放SE(声音.Instance.错误UI);
                    锻造工具包.显示同品质提示();
                    return;
                }
                if(锻造工具包.鼠标落点项.GetComponent<宝石合成台项>().是导出项)
                {
                    return; // 导出项不能放置宝石
                }
                // An occupied slot is swapped: its current gem goes back through 存放锻造材料 before the
                // new clone is placed.
                if (锻造工具包.鼠标落点项.GetComponent<宝石合成台项>().对应材料 != null)
                {
                    锻造工具包.存放锻造材料(锻造工具包.鼠标落点项.GetComponent<宝石合成台项>().对应材料.gameObject);
                }
                锻造工具包.鼠标落点项.GetComponent<宝石合成台项>().对应材料 = null;
                // This follows the same clone-and-consume pattern as quick add: a one-count copy
                // under 临时合成容器, then 消耗材料 on the dragged stack.
                Goodsbase 物品 = 锻造工具包.当前拖拽物品.GetComponent<Goodsbase>();
                Transform 临时容器 = 锻造工具包.临时合成容器;
                GameObject 物品对象 = Instantiate(物品.gameObject, 临时容器);
                物品对象.GetComponent<Goodsbase>().数量 = 1;
                锻造工具包.消耗材料(物品);
                声音.Instance.播放SE(声音.Instance.放置音效);
                锻造工具包.鼠标落点项.GetComponent<宝石合成台项>().对应材料 = 物品对象.GetComponent<镶嵌材料>();
                锻造工具包.鼠标落点项.GetComponent<宝石合成台项>().刷新();
                锻造工具包.刷新工具包();
            }
            // 将锻造材料放入材料项
            else if (锻造工具包.当前拖拽物品.GetComponent<锻造材料base>() && 锻造工具包.鼠标落点项.GetComponent<材料项>() != null)
            {
                // Any previous material is returned, the slot's entry state is reset, and a
                // one-count clone under the forge's 临时材料容器 takes its place.
                材料项 当前材料项 = 锻造工具包.鼠标落点项.GetComponent<材料项>();
                if (当前材料项.材料 != null)
                {
                    锻造工具包.存放锻造材料(当前材料项.材料.gameObject);
                }
                当前材料项.材料 = null;
                // 重置该材料项的词条状态
                当前材料项.重置指定词条状态();
                Goodsbase 物品 = 锻造工具包.当前拖拽物品.GetComponent<Goodsbase>();
                Transform 临时容器 = 锻造工具包.锻造台.临时材料容器;
                GameObject 物品对象 = Instantiate(物品.gameObject, 临时容器);
                物品对象.GetComponent<Goodsbase>().数量 = 1;
                锻造工具包.消耗材料(物品);
                声音.Instance.播放SE(声音.Instance.放置音效);
                当前材料项.材料 = 物品对象.GetComponent<锻造材料base>();
                当前材料项.刷新();
                锻造工具包.刷新工具包();
            }
            else if (锻造工具包.当前拖拽物品.GetComponent<镶嵌材料>() && 锻造工具包.鼠标落点项.GetComponent<镶嵌项>())
            {
                镶嵌项 镶嵌槽 = 锻造工具包.鼠标落点项.GetComponent<镶嵌项>();
                // No equipment in the forge means there are no sockets to fill, so the drop
                // returns silently.
                if (锻造工具包.锻造台?.置入装备 == null) return;
                
                EquipBase 装备 = 锻造工具包.锻造台.置入装备;
                
                // 检查是否可以镶嵌（孔数量和品质限制）
                if (装备.品质 < 镶嵌槽.镶嵌索引)
                {
                    // A socket index above the equipment's 品质 is locked. For example, 品质 3 allows
                    // sockets 1 to 3, so a drop on socket 4 plays the error sound.
                    声音.Instance.播放SE(声音.Instance.错误UI);
                    return;
                }
                
                // 检查是否已经开孔
                bool 已开孔 = 镶嵌槽.镶嵌索引 switch
                {
                    1 => 装备.开孔1,
                    2 => 装备.开孔2,
                    3 => 装备.开孔3,
                    4 => 装备.开孔4,
                    5 => 装备.开孔5,
                    6 => 装备.开孔6,
                    7 => 装备.开孔7,
                    _ => false
                };
                
                // Socket indexes outside 1 to 7 map to false and are rejected like an undrilled
                // hole.
                if (!已开孔)
                {
                    声音.Instance.播放SE(声音.Instance.错误UI);
                    return;
                }
                
                // 如果槽位非空，将现有镶嵌材料放回容器
                if (镶嵌槽.材料 != null && 镶嵌槽.材料.gameObject != null)
                {
                    // 返还到锻造材料容器
                    锻造工具包.存放锻造材料(镶嵌槽.材料.gameObject);
                    
                    // 清除装备中的记录
                    switch (镶嵌槽.镶嵌索引)
                    {
                        // Clearing the matching 镶嵌宝石N field keeps the equipment's record in step
                        // with the slot once the old gem has been returned.
                        case 1: 装备.镶嵌宝石1 = null; break;
                        case 2: 装备.镶嵌宝石2 = null; break;
                        case 3: 装备.镶嵌宝石3 = null; break;
                        case 4: 装备.镶嵌宝石4 = null; break;
                        case 5: 装备.镶嵌宝石5 = null; break;
                        case 6: 装备.镶嵌宝石6 = null; break;
                        case 7: 装备.镶嵌宝石7 = null; break;
                    }
                }
                镶嵌槽.材料 = null;
                
                // 创建新的镶嵌材料
                Goodsbase 物品 = 锻造工具包.当前拖拽物品.GetComponent<Goodsbase>();
                if (物品 == null) return;
                
                Transform 装备容器 = 锻造工具包.锻造台.置入装备.transform;
                if (装备容器 == null) return;
                
                // Socketed gems are cloned under the equipment's own transform, unlike synthesis
                // and forge placements, which use the temporary containers.
                GameObject 物品对象 = Instantiate(物品.gameObject, 装备容器);
                if (物品对象 == null) return;
                
                Goodsbase 新物品组件 = 物品对象.GetComponent<Goodsbase>();
                镶嵌材料 镶嵌材料 = 物品对象.GetComponent<镶嵌材料>();
                
                if (新物品组件 != null)
                {
                    新物品组件.数量 = 1; // 镶嵌材料固定为1个
                }
                
                if (镶嵌材料 == null)
                {
                    // A clone without 镶嵌材料 is destroyed before 消耗材料 runs, so the source stack is
                    // left as it was.
                    Destroy(物品对象);
                    return;
                }
                
                // 消耗材料
                锻造工具包.消耗材料(物品);
                声音.Instance.播放SE(声音.Instance.放置音效);
                
                // 分配到槽位
                镶嵌槽.材料 = 镶嵌材料;
                
                // 记录到装备中
                switch (镶嵌槽.镶嵌索引)
                {
                    // The new gem is written to the equipment field that matches the socket index,
                    // the counterpart of the clearing switch above.
                    case 1: 装备.镶嵌宝石1 = 镶嵌材料; break;
                    case 2: 装备.镶嵌宝石2 = 镶嵌材料; break;
                    case 3: 装备.镶嵌宝石3 = 镶嵌材料; break;
                    case 4: 装备.镶嵌宝石4 = 镶嵌材料; break;
                    case 5: 装备.镶嵌宝石5 = 镶嵌材料; break;
                    case 6: 装备.镶嵌宝石6 = 镶嵌材料; break;
                    case 7: 装备.镶嵌宝石7 = 镶嵌材料; break;
                }
                
                // 标记需要重新刷新镶嵌槽，避免重复刷新
                镶嵌槽.标记需要刷新();
                
                // 立即刷新镶嵌槽显示
                镶嵌槽.刷新镶嵌();
                
                // 标记镶嵌属性需要更新并刷新装备属性
                装备.标记镶嵌属性需要更新();
                // 刷新装备的镶嵌属性以应用镶嵌材料加成
                装备.刷新镶嵌属性();

                // 刷新UI
                锻造工具包.刷新工具包();
                
                // 保存游戏
                层级.Instance.存档.保存游戏();
                
                // 通知新手引导管理器镶嵌完成
                if (新手引导管理器.Instance != null)
                {
                    // This line and the save and achievement count around it run only after a gem
                    // has actually been socketed, never on the rejected paths above; the tutorial
                    // manager is optional.
                    新手引导管理器.Instance.镶嵌完成();
                }

                // Steam成就统计 - 累计镶嵌次数
                Steam成就管理器.记录镶嵌宝石(1);
            }
        }
    }
    
    /// <summary>
    /// 尝试快速镶嵌到首个可用的镶嵌槽位
    /// </summary>
    /// <returns>是否成功镶嵌</returns>
    private bool 尝试快速镶嵌到首个可用槽位()
    {
        // Returning false when the forge is missing, hidden or empty lets Update fall back to the
        // synthesis slots.
        if (锻造工具包?.锻造台 == null || !锻造工具包.锻造台.gameObject.activeSelf)
        {
            return false; // 没有激活的装备，无法镶嵌
        }

        EquipBase 装备 = 锻造工具包.锻造台.置入装备;
        if (装备 == null)
        {
            return false;
        }

        // 遍历所有镶嵌槽位
        foreach (Transform 槽位变换 in 锻造工具包.锻造台.挖孔容器)
        {
            // Children of 挖孔容器 without 镶嵌项 are ignored.
            镶嵌项 镶嵌槽 = 槽位变换.GetComponent<镶嵌项>();
            if (镶嵌槽 == null) continue;

            // 检查装备品质是否足够镶嵌到该槽位
            if (装备.品质 < 镶嵌槽.镶嵌索引) continue;

            // 检查该槽位是否已经开孔
            bool 已开孔 = 镶嵌槽.镶嵌索引 switch
            {
                1 => 装备.开孔1,
                2 => 装备.开孔2,
                3 => 装备.开孔3,
                4 => 装备.开孔4,
                5 => 装备.开孔5,
                6 => 装备.开孔6,
                7 => 装备.开孔7,
                _ => false
            };

            // Only a drilled, quality-permitted, empty socket is chosen. The first one in child
            // order wins, and no later socket is tried even if that single attempt fails.
            if (!已开孔) continue;

            // 检查该槽位是否为空
            bool 槽位为空 = 镶嵌槽.材料 == null;

            // 找到可用的镶嵌槽，执行镶嵌操作
            if (槽位为空)
            {
                return 尝试镶嵌到槽位(镶嵌槽);
            }
        }

        // False here means every socket was locked, undrilled or already filled.
        return false; // 没有找到可用的槽位
    }
    
    /// <summary>
    /// 尝试镶嵌到指定的镶嵌槽位
    /// </summary>
    /// <param name="镶嵌槽">目标镶嵌槽位</param>
    /// <returns>是否成功镶嵌</returns>
    private bool 尝试镶嵌到槽位(镶嵌项 镶嵌槽)
    {
        // This repeats the caller's checks, so it holds for any slot passed in; the gem placed
        // comes from this cell's 对应物品 rather than from a dragged object.
        if (镶嵌槽 == null || 锻造工具包?.锻造台?.置入装备 == null)
        {
            return false;
        }
        
        EquipBase 装备 = 锻造工具包.锻造台.置入装备;
        
        // 检查是否可以镶嵌（孔数量和品质限制）
        if (装备.品质 < 镶嵌槽.镶嵌索引)
        {
            // When called from the quick-add scan, these error sounds do not play, because that
            // caller only passes slots that already passed the same checks.
            声音.Instance.播放SE(声音.Instance.错误UI);
            return false;
        }
        
        // 检查是否已经开孔
        bool 已开孔 = 镶嵌槽.镶嵌索引 switch
        {
            1 => 装备.开孔1,
            2 => 装备.开孔2,
            3 => 装备.开孔3,
            4 => 装备.开孔4,
            5 => 装备.开孔5,
            6 => 装备.开孔6,
            7 => 装备.开孔7,
            _ => false
        };
        
        if (!已开孔)
        {
            声音.Instance.播放SE(声音.Instance.错误UI);
            return false;
        }
        
        // 如果槽位非空，将现有镶嵌材料放回容器
        if (镶嵌槽.材料 != null && 镶嵌槽.材料.gameObject != null)
        {
            // 返还到锻造材料容器
            锻造工具包.存放锻造材料(镶嵌槽.材料.gameObject);
            
            // 清除装备中的记录
            switch (镶嵌槽.镶嵌索引)
            {
                case 1: 装备.镶嵌宝石1 = null; break;
                case 2: 装备.镶嵌宝石2 = null; break;
                case 3: 装备.镶嵌宝石3 = null; break;
                case 4: 装备.镶嵌宝石4 = null; break;
                case 5: 装备.镶嵌宝石5 = null; break;
                case 6: 装备.镶嵌宝石6 = null; break;
                case 7: 装备.镶嵌宝石7 = null; break;
            }
        }
        镶嵌槽.材料 = null;
        
        // 创建新的镶嵌材料
        Goodsbase 物品 = 对应物品;
        if (物品 == null) return false;
        
        Transform 装备容器 = 装备.transform;
        if (装备容器 == null) return false;
        
        // This is the same sequence as the socket branch of 放置物品: clone under the equipment, force
        // 数量 to 1, destroy clones lacking 镶嵌材料, consume, record the gem in the slot and in the
        // 镶嵌宝石N field, refresh, then save.
        GameObject 物品对象 = Instantiate(物品.gameObject, 装备容器);
        if (物品对象 == null) return false;
        
        Goodsbase 新物品组件 = 物品对象.GetComponent<Goodsbase>();
        镶嵌材料 镶嵌材料 = 物品对象.GetComponent<镶嵌材料>();
        
        if (新物品组件 != null)
        {
            新物品组件.数量 = 1; // 镶嵌材料固定为1个
        }
        
        if (镶嵌材料 == null)
        {
            Destroy(物品对象);
            return false;
        }
        
        // 消耗材料
        锻造工具包.消耗材料(物品);
        声音.Instance.播放SE(声音.Instance.放置音效);
        
        // 分配到槽位
        镶嵌槽.材料 = 镶嵌材料;
        
        // 记录到装备中
        switch (镶嵌槽.镶嵌索引)
        {
            case 1: 装备.镶嵌宝石1 = 镶嵌材料; break;
            case 2: 装备.镶嵌宝石2 = 镶嵌材料; break;
            case 3: 装备.镶嵌宝石3 = 镶嵌材料; break;
            case 4: 装备.镶嵌宝石4 = 镶嵌材料; break;
            case 5: 装备.镶嵌宝石5 = 镶嵌材料; break;
            case 6: 装备.镶嵌宝石6 = 镶嵌材料; break;
            case 7: 装备.镶嵌宝石7 = 镶嵌材料; break;
        }
        
        // 标记需要重新刷新镶嵌槽，避免重复刷新
        镶嵌槽.标记需要刷新();
        
        // 立即刷新镶嵌槽显示
        镶嵌槽.刷新镶嵌();
        
        // 标记镶嵌属性需要更新并刷新装备属性
        装备.标记镶嵌属性需要更新();
        // 刷新装备的镶嵌属性以应用镶嵌材料加成
        装备.刷新镶嵌属性();

        // 刷新UI
        锻造工具包.刷新工具包();
        
        // 保存游戏
        层级.Instance.存档.保存游戏();
        
        // 通知新手引导管理器镶嵌完成
        if (新手引导管理器.Instance != null)
        {
            新手引导管理器.Instance.镶嵌完成();
        }

        // Steam成就统计 - 累计镶嵌次数
        Steam成就管理器.记录镶嵌宝石(1);
        
        // True only after the gem is in place and the game is saved; every earlier exit returns
        // false.
        return true;
    }
    
    /// <summary>
    /// 检查合成器中已存在的其他材料品质一致性
    /// </summary>
    private bool 检查品质一致性()
    {
        // This cell's 品质 is compared against the gems in the three synthesis slots, ignoring the
        // slot under the pointer because a drop there replaces its content.
        int 当前格子品质 = 对应物品.品质;

        // 跳过鼠标落点所在的合成格子，因为该格子的材料将被替换
        GameObject 鼠标落点 = 锻造工具包.鼠标落点项;

        // 收集其他合成格子中材料的品质
        int? 合成格子品质 = null;

        // 检查合成1（跳过鼠标落点格子）
        if (鼠标落点 != 锻造工具包.合成1.gameObject && 锻造工具包.合成1.对应材料 != null)
        {
            // The first occupied slot sets the reference quality, and later slots must equal it.
            // For example, with slot 1 at quality 2, slot 2 as the drop target and slot 3 empty,
            // the reference is 2, so a quality-2 gem passes and a quality-3 gem fails.
            合成格子品质 = 锻造工具包.合成1.对应材料.品质;
        }

        // 检查合成2（跳过鼠标落点格子）
        if (鼠标落点 != 锻造工具包.合成2.gameObject && 锻造工具包.合成2.对应材料 != null)
        {
            if (合成格子品质 == null)
            {
                合成格子品质 = 锻造工具包.合成2.对应材料.品质;
            }
            else if (合成格子品质 != 锻造工具包.合成2.对应材料.品质)
            {
                // Two other slots already disagree, so any new gem is refused whatever its own
                // quality.
                return false;
            }
        }

        // 检查合成3（跳过鼠标落点格子）
        if (鼠标落点 != 锻造工具包.合成3.gameObject && 锻造工具包.合成3.对应材料 != null)
        {
            if (合成格子品质 == null)
            {
                合成格子品质 = 锻造工具包.合成3.对应材料.品质;
            }
            else if (合成格子品质 != 锻造工具包.合成3.对应材料.品质)
            {
                return false;
            }
        }

        // 如果没有其他材料，不需要检查一致性
        if (合成格子品质 == null)
        {
            // With no other gem present, any quality is allowed.
            return true;
        }

        // 检查当前格子品质是否与其他材料一致
        return 当前格子品质 == 合成格子品质;
    }

    /// <summary>
    /// 开始拖拽物品
    /// 激活拖拽图片，设置拖拽状态
    /// </summary>
    public void 开始拖拽()
    {
        
        // The drag image copies this cell's displayed sprite, and 当前拖拽物品 is set to the item's
        // GameObject, which 放置物品 later reads for its components.
        锻造工具包.拖拽图片.SetActive(true);
        锻造工具包.拖拽图片.GetComponent<Image>().sprite = 图标.sprite;
        // 设置拖拽状态
        锻造工具包.当前拖拽物品 = 对应物品.gameObject;
    }

    /// <summary>
    /// 拖拽过程中跟随鼠标移动
    /// 使拖拽图片跟随鼠标位置更新
    /// </summary>
    public void 拖拽中()
    {
        // 计算世界坐标位置
        Vector3 世界坐标 = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        // 检查坐标是否有效
        if (float.IsNaN(世界坐标.x) || float.IsNaN(世界坐标.y) ||
            float.IsInfinity(世界坐标.x) || float.IsInfinity(世界坐标.y))
        {
            // NaN or infinite coordinates skip this frame and leave the image at its last
            // position.
            return;
        }

        // ScreenToWorldPoint with the mouse position's z of 0 returns the camera's depth, so z is
        // set to 0 explicitly.
        锻造工具包.拖拽图片.GetComponent<RectTransform>().position = new Vector3(世界坐标.x, 世界坐标.y, 0);
    }

    /// <summary>
    /// 拖拽结束
    /// 放置物品，隐藏拖拽图片并清除拖拽状态
    /// </summary>
    public void 拖拽结束()
    {
        // Placement runs while 当前拖拽物品 is still set, because 放置物品 and its consistency check both
        // read it; clearing it afterwards ends the drag whatever the outcome.
        放置物品();
        // 1. 隐藏拖拽图片
        锻造工具包.拖拽图片.SetActive(false);

        // 2. 清除拖拽状态
        锻造工具包.当前拖拽物品 = null;
    }
}
