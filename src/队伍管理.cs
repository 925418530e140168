/*
 * Builds and pages the team roster panel. Each full refresh gathers every character GameObject
 * under 玩家层, 待战区 and 复活区 into 角色表 and sorts fielded characters ahead of benched ones, then by the
 * chosen sort mode. It works out the page count, destroys the old cards and creates one 队伍管理项 card
 * with a cloned portrait for each character on the current page. 刷新 is the single entry point,
 * called from OnEnable, the page arrows and the sort buttons. It skips the rebuild when the 上次*
 * snapshot still matches and 需要刷新UI is false, then updates the count text, the page text and the
 * single-character attribute frame.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public class 队伍管理 : MonoBehaviour
{
    /// <summary>
    /// Base scale for the portrait shell when the portrait comes from a 幻化 source. It is multiplied
    /// by the facing sign and by the per-character multiplier in 创建角色UI立绘.
    /// </summary>
    private const float 队伍项幻化立绘缩放 = 0.51f;

    /// <summary>
    /// Base vertical offset of the 幻化 portrait shell; the per-character 幻化UI偏移 is added to it.
    /// </summary>
    private const float 队伍项幻化立绘Y偏移 = 0.33f;

    public GameObject 队伍管理项;

    public Transform 容器;

    public Sprite 红材质;

    public GameObject 提示框;

    public TextMeshProUGUI 提示文本;

    public TextMeshProUGUI 总人数文本;

    public TextMeshProUGUI 出战人数文本;

    public TextMeshProUGUI 页数文本;

    public character 选择角色;

    public Sprite 左灰色;
    public Sprite 右灰色;

    public Sprite 左正常;
    public Sprite 右正常;

    public Image 左按钮;
    public Image 右按钮;

    /// <summary>
    /// One-based page index. 刷新 clamps it into the range 1 to 总页数.
    /// </summary>
    public int 当前选择页面 = 1;

    public List<GameObject> 角色表 = new List<GameObject>();

    // 排序方式枚举
    public enum 角色排序方式 { 品质, 等级, 职业 }

    // 当前排序方式（默认品质）
    [HideInInspector]
    public 角色排序方式 当前排序方式 = 角色排序方式.品质;

    // 排序按钮（在面板中拖拽赋值）
    public Button 排序按钮_品质;
    public Button 排序按钮_等级;
    public Button 排序按钮_职业;
    // 选中/未选中Sprite（可选）
    public Sprite 排序按钮选中;
    public Sprite 排序按钮未选中;

    public int 每页显示数量 = 8;
    /// <summary>
    /// Recomputed on every full refresh and never left below 1, so page text and arrow checks
    /// always have at least one page.
    /// </summary>
    public int 总页数 = 1;


    
    /// <summary>
    /// Snapshot of the list as last rendered. 刷新 compares it element by element to decide whether
    /// the rebuild can be skipped.
    /// </summary>
    private List<GameObject> 上次角色表 = new List<GameObject>();
    /// <summary>
    /// The -1 sentinels can never equal a real page or count, so the first 刷新 after a reset always
    /// rebuilds and always rewrites the count text.
    /// </summary>
    private int 上次当前页面 = -1;
    private int 上次总页数 = -1;
    private int 上次出战人数 = -1;
    private int 上次总人数 = -1;
    /// <summary>
    /// When true, 刷新 rebuilds even if every snapshot value matches. The end of a full 刷新 clears it.
    /// </summary>
    private bool 需要刷新UI = true;
    private Dictionary<GameObject, GameObject> 立绘缓存 = new Dictionary<GameObject, GameObject>();



    /// <summary>
    /// Resets the snapshot so the refresh below always rebuilds. It selects the first character in
    /// 玩家层, else the first in 复活区; if both are empty, 选择角色 keeps whatever it held before.
    /// </summary>
    private void OnEnable()
    {
        // 重置刷新标志
        需要刷新UI = true;
        
        // 清空缓存避免卡片不更新
        上次角色表.Clear();
        上次当前页面 = -1;
        上次总页数 = -1;
        上次出战人数 = -1;
        上次总人数 = -1;
        // 优先选择玩家层中的角色，如果玩家层为空则选择复活区的角色
        if (层级.Instance.玩家层.childCount > 0)
        {
            选择角色 = 层级.Instance.玩家层.GetChild(0).GetComponent<character>();
        }
        else if (层级.Instance.复活区.childCount > 0)
        {
            选择角色 = 层级.Instance.复活区.GetChild(0).GetComponent<character>();
        }

        当前选择页面 = 1;

        // 显示左右键
        if (左按钮 != null && 右按钮 != null)
        {
            左按钮.gameObject.SetActive(true);
            右按钮.gameObject.SetActive(true);
        }

        刷新();
    }


    private void OnDisable()
    {
        // Destroys the cards so none persist while the panel is hidden. 关闭队伍管理 also reaches this
        // path through SetActive(false).
        清空容器并清理孤儿();
    }




    public void Click_左()
    {

        // Bounds are enforced here rather than by disabling the arrow, because 更新分页按钮状态 keeps both
        // arrows interactable.
        if (当前选择页面 > 1 && 总页数 > 1)
        {
            当前选择页面--;
            刷新();
        }

    }


    public void Click_右()
    {
        // Only advances while a later page exists; with one page the click does nothing.
        if (当前选择页面 < 总页数 && 总页数 > 1)
        {
            当前选择页面++;
            刷新();
        }

    }

    /// <summary>
    /// 点击"品质"排序按钮 - 绑定到 Inspector
    /// </summary>
    public void click_排序_品质()
    {
        // The sort handlers jump back to page one and set 需要刷新UI. Changing only the sort mode
        // leaves the page, counts and list unchanged, so without the flag 刷新 would return early.
        声音.Instance?.播放UI按钮();
        当前排序方式 = 角色排序方式.品质;
        当前选择页面 = 1;
        需要刷新UI = true;
        刷新排序按钮状态();
        刷新();
    }

    /// <summary>
    /// 点击"等级"排序按钮 - 绑定到 Inspector
    /// </summary>
    public void click_排序_等级()
    {
        声音.Instance?.播放UI按钮();
        当前排序方式 = 角色排序方式.等级;
        当前选择页面 = 1;
        需要刷新UI = true;
        刷新排序按钮状态();
        刷新();
    }

    /// <summary>
    /// 点击"职业"排序按钮 - 绑定到 Inspector
    /// </summary>
    public void click_排序_职业()
    {
        声音.Instance?.播放UI按钮();
        当前排序方式 = 角色排序方式.职业;
        当前选择页面 = 1;
        需要刷新UI = true;
        刷新排序按钮状态();
        刷新();
    }

    /// <summary>
    /// 刷新排序按钮的选中状态（通过Sprite切换）
    /// </summary>
    private void 刷新排序按钮状态()
    {
        // If either sprite is unassigned, no button image is touched.
        if (排序按钮选中 == null || 排序按钮未选中 == null) return;

        if (排序按钮_品质 != null)
            排序按钮_品质.GetComponent<Image>().sprite = (当前排序方式 == 角色排序方式.品质) ? 排序按钮选中 : 排序按钮未选中;
        if (排序按钮_等级 != null)
            排序按钮_等级.GetComponent<Image>().sprite = (当前排序方式 == 角色排序方式.等级) ? 排序按钮选中 : 排序按钮未选中;
        if (排序按钮_职业 != null)
            排序按钮_职业.GetComponent<Image>().sprite = (当前排序方式 == 角色排序方式.职业) ? 排序按钮选中 : 排序按钮未选中;
    }

    public void 刷新()
    {
        // 计算当前总人数
        int currentActiveCount = 层级.Instance.玩家层.childCount + 层级.Instance.复活区.childCount;
        int currentTotalCount = 层级.Instance.待战区.childCount + 层级.Instance.复活区.childCount + 层级.Instance.玩家层.childCount;

        // 检查是否真的需要刷新
        if (!需要刷新UI &&
            当前选择页面 == 上次当前页面 &&
            currentActiveCount == 上次出战人数 &&
            currentTotalCount == 上次总人数 &&
            角色表.Count == 上次角色表.Count)
        {
            // 检查角色表内容是否相同
            bool 内容相同 = true;
            for (int i = 0; i < 角色表.Count; i++)
            {
                if (i >= 上次角色表.Count || 角色表[i] != 上次角色表[i])
                {
                    内容相同 = false;
                    break;
                }
            }
            
            if (内容相同)
            {
                return; // 没有变化，跳过刷新
            }
        }

        // Rebuilt from scratch in hierarchy order: 玩家层, then 待战区, then 复活区, before sorting.
        角色表.Clear();
        
        // 添加所有可用角色（玩家层、待战区、复活区）
        if (层级.Instance.玩家层.childCount > 0)
        {
            foreach (Transform child in 层级.Instance.玩家层)
            {
                角色表.Add(child.gameObject);
            }
        }
        
        if (层级.Instance.待战区.childCount > 0)
        {
            foreach (Transform child in 层级.Instance.待战区)
            {
                角色表.Add(child.gameObject);
            }
        }
        
        if (层级.Instance.复活区.childCount > 0)
        {
            foreach (Transform child in 层级.Instance.复活区)
            {
                角色表.Add(child.gameObject);
            }
        }

        // 根据当前排序方式对角色列表进行排序
        // 排序优先级：上场角色优先（玩家层和复活区） > 待战角色
        // 然后按当前排序方式排序
        刷新排序按钮状态();

        // List.Sort is not stable, so pairs that compare as 0 may swap. Entries with no character
        // component also compare as 0. Example: a fielded 品质 2 character sorts before a 品质 6
        // character in 待战区, whatever the mode.
        角色表.Sort((goA, goB) =>
        {
            var charA = goA != null ? goA.GetComponent<character>() : null;
            var charB = goB != null ? goB.GetComponent<character>() : null;

            if (charA == null || charB == null) return 0;

            // 首先：上场角色优先于待战角色
            bool isOnFieldA = goA.transform.parent != 层级.Instance.待战区;
            bool isOnFieldB = goB.transform.parent != 层级.Instance.待战区;

            if (isOnFieldA != isOnFieldB)
            {
                // A在场上，B在待战区 -> A排在前面
                return isOnFieldA ? -1 : 1;
            }

            // 根据排序方式执行不同的排序逻辑
            switch (当前排序方式)
            {
                // Higher 品质 first, then higher level. Example: 品质 5 at lv 3 comes before 品质 4 at
                // lv 20.
                case 角色排序方式.品质:
                    // 品质优先，相同品质按等级降序
                    if (charA.品质 != charB.品质)
                        return charB.品质.CompareTo(charA.品质);
                    return charB.level.CompareTo(charA.level);

                case 角色排序方式.等级:
                    // 等级优先，相同等级按品质降序
                    if (charA.level != charB.level)
                        return charB.level.CompareTo(charA.level);
                    return charB.品质.CompareTo(charA.品质);

                // Ascending by the underlying enum integer, so the declaration order of the
                // profession enum sets the display order.
                case 角色排序方式.职业:
                    // 职业枚举值升序排列
                    int profA = (int)charA.角色职业;
                    int profB = (int)charB.角色职业;
                    if (profA != profB)
                        return profA.CompareTo(profB);
                    // 相同职业按品质降序
                    return charB.品质.CompareTo(charA.品质);

                default:
                    return 0;
            }});

        int 合格数量 = 角色表.Count;
        // Example: 17 characters at 8 per page gives ceil(2.125) = 3 pages. An empty list gives 0,
        // which is raised to 1.
        总页数 = Mathf.CeilToInt((float)合格数量 / 每页显示数量);
        if (总页数 == 0)
        {
            总页数 = 1;
        }

        // Keeps the page valid after the list shrinks. For example, being on page 3 when only 2
        // pages remain moves to page 2.
        当前选择页面 = Mathf.Clamp(当前选择页面, 1, 总页数);

        更新分页按钮状态();
        // Destroys all existing cards before the current page's cards are created, so cards never
        // accumulate across refreshes.
        回收立绘到缓存();
        显示当前页面角色();
        
        // 只在角色数量变化时更新计数
        if (currentActiveCount != 上次出战人数 || currentTotalCount != 上次总人数)
        {
            更新UI文本();
        }
        更新页数文本();
        显示角色属性框();
        
        // 更新缓存
        上次角色表.Clear();
        上次角色表.AddRange(角色表);
        上次当前页面 = 当前选择页面;
        上次总页数 = 总页数;
        上次出战人数 = currentActiveCount;
        上次总人数 = currentTotalCount;
        需要刷新UI = false;
    }

    private void 回收立绘到缓存()
    {
        清空容器并清理孤儿();
    }

    /// <summary>
    /// Destroys the 容器 children back to front. It then searches the whole scene, inactive objects
    /// included, for 队伍管理项 cards and destroys each one that is not under this panel's transform.
    /// Unity defers Destroy to the end of the frame.
    /// </summary>
    private void 清空容器并清理孤儿()
    {
        if (容器 != null)
        {
            for (int i = 容器.childCount - 1; i >= 0; i--)
            {
                Destroy(容器.GetChild(i).gameObject);
            }
        }

        var 全部队伍项 = FindObjectsOfType<队伍管理项>(true);
        foreach (var 项 in 全部队伍项)
        {
            if (项.transform.IsChildOf(transform))
            {
                continue;
            }
            Destroy(项.gameObject);
        }
    }

    /// <summary>
    /// 标记需要强制刷新UI（用于角色被随机替换等情况）
    /// </summary>
    public void 标记需要刷新()
    {
        需要刷新UI = true;
    }

    /// <summary>
    /// Both arrows stay visible and clickable, and the sprite alone signals whether a page exists
    /// in that direction. The click handlers do the real bounds check.
    /// </summary>
    private void 更新分页按钮状态()
    {
        // 添加空检查
        if (左按钮 == null || 右按钮 == null)
        {
            Debug.LogWarning("[队伍管理] 翻页按钮引用为空，无法更新按钮状态");
            return;
        }
        
        // 按钮始终显示，不隐藏
        左按钮.gameObject.SetActive(true);
        右按钮.gameObject.SetActive(true);

        // 判断是否可以点击左按钮
        if (当前选择页面 > 1 && 总页数 > 1)
        {
            左按钮.sprite = 左正常;
        }
        else
        {
            左按钮.sprite = 左灰色;
        }

        // 判断是否可以点击右按钮
        if (当前选择页面 < 总页数 && 总页数 > 1)
        {
            右按钮.sprite = 右正常;
        }
        else
        {
            右按钮.sprite = 右灰色;
        }
        
        // 确保按钮可交互
        Button 左按钮组件 = 左按钮.GetComponent<Button>();
        Button 右按钮组件 = 右按钮.GetComponent<Button>();
        if (左按钮组件 != null) 左按钮组件.interactable = true;
        if (右按钮组件 != null) 右按钮组件.interactable = true;

    }


    private void 显示当前页面角色()
    {
        // Example: page 2 with 8 per page and 13 characters shows indices 8 to 12.
        int 开始索引 = (当前选择页面 - 1) * 每页显示数量;
        int 结束索引 = Mathf.Min(开始索引 + 每页显示数量, 角色表.Count);
        for (int i = 开始索引; i < 结束索引; i++)
        {
            GameObject darwCharacter = 角色表[i];
            // Anything not parented to 待战区 is treated as fielded, including characters in 复活区.
            bool 是否已上场 = (darwCharacter.transform.parent != 层级.Instance.待战区);
            创建立绘(darwCharacter, 是否已上场);
        }
    }

    private void 更新UI文本()
    {

        // The fielded limit shown is the literal 4 and is not read from any setting.
        int 计算出战人数 = 层级.Instance.玩家层.childCount + 层级.Instance.复活区.childCount;

        string 上场文本 = LocalizationManager.GetTranslation("队伍_出战人数");
        string 固定文本 = 上场文本 + 计算出战人数.ToString() + "/" + 4.ToString();
        出战人数文本.text = 固定文本;

        int 待战人数 = 层级.Instance.待战区.childCount + 层级.Instance.复活区.childCount + 层级.Instance.玩家层.childCount;
        // Current roster size over the capacity from 获取总人数.
        总人数文本.text = 待战人数.ToString() + "/" + 获取总人数().ToString();
    }


    private void 更新页数文本()
    {
        // 添加空检查
        if (页数文本 != null)
        {
            页数文本.text = 当前选择页面.ToString() + "/" + 总页数.ToString();
        }
    }


    private void 显示角色属性框()
    {
        背包管理.调试标记背包阶段开始("队伍管理.显示角色属性框");
        // The Stopwatch only runs while 背包管理 tracing is on, so every timing log below is skipped
        // otherwise.
        Stopwatch computed = null;
        if (背包管理.调试_背包打开追踪中)
            computed = Stopwatch.StartNew();

        // With no selected character, the frame is hidden and nothing else is refreshed.
        if (选择角色 == null)
        {
            // 没有角色时隐藏属性框
            层级.Instance.单独角色属性框.gameObject.SetActive(false);
            return;
        }

        // 情况A：背包已打开（两个框都是激活状态）
        // 只需要在单独角色属性框场景里填充角色数据，不要碰 UI属性框
        if (层级.Instance.背包.activeSelf && 层级.Instance.单独角色属性框.gameObject.activeSelf)
        {
            层级.Instance.单独角色属性框.gameObject.SetActive(true);

            if (层级.Instance.单独角色属性框.对应角色 != 选择角色)
            {
                层级.Instance.单独角色属性框.对应角色 = 选择角色;
                层级.Instance.单独角色属性框.刷新();
                if (computed != null)
                    Debug.LogError($"[背包打开追踪] 会话#{背包管理.调试_背包打开追踪序号} 打开后{背包管理.获取背包打开追踪已持续秒数():F3}s 队伍管理.显示角色属性框-属性框刷新完成 | 角色={选择角色.Cname} | 耗时={computed.ElapsedMilliseconds}ms");

                // 天赋界面如果已打开，同步最新角色
                if (层级.Instance.天赋UI != null && 层级.Instance.天赋UI.activeSelf)
                {
                    天赋UI 天赋界面 = 层级.Instance.天赋UI.GetComponent<天赋UI>();
                    if (天赋界面 != null)
                    {
                        天赋界面.刷新(true);
                        if (computed != null)
                            Debug.LogError($"[背包打开追踪] 会话#{背包管理.调试_背包打开追踪序号} 打开后{背包管理.获取背包打开追踪已持续秒数():F3}s 队伍管理.显示角色属性框-天赋刷新完成 | 角色={选择角色.Cname} | 耗时={computed.ElapsedMilliseconds}ms");
                    }
                }
            }

            背包管理.调试标记背包阶段结束("队伍管理.显示角色属性框");
            return;
        }

        // 情况B：背包没有打开（或单独角色属性框没有激活）
        // 需要主动打开属性框
        层级.Instance.单独角色属性框.gameObject.SetActive(true);
        GamePlay.Instance.Q弹UI(层级.Instance.单独角色属性框.transform);
        层级.Instance.单独角色属性框.对应角色 = 选择角色;
        层级.Instance.单独角色属性框.刷新();
        if (computed != null)
            Debug.LogError($"[背包打开追踪] 会话#{背包管理.调试_背包打开追踪序号} 打开后{背包管理.获取背包打开追踪已持续秒数():F3}s 队伍管理.显示角色属性框-属性框刷新完成 | 角色={选择角色.Cname} | 耗时={computed.ElapsedMilliseconds}ms");

        // 天赋UI如果已打开，也刷新
        if (层级.Instance.天赋UI != null && 层级.Instance.天赋UI.activeSelf)
        {
            天赋UI 天赋界面 = 层级.Instance.天赋UI.GetComponent<天赋UI>();
            if (天赋界面 != null)
            {
                天赋界面.刷新(true);
                if (computed != null)
                    Debug.LogError($"[背包打开追踪] 会话#{背包管理.调试_背包打开追踪序号} 打开后{背包管理.获取背包打开追踪已持续秒数():F3}s 队伍管理.显示角色属性框-天赋刷新完成 | 角色={选择角色.Cname} | 耗时={computed.ElapsedMilliseconds}ms");
            }
        }

        背包管理.调试标记背包阶段结束("队伍管理.显示角色属性框");
    }

    public int 获取总人数()
    {
        // Capacity grows by one every two adventure levels through integer division, capped at
        // 100. Example: level 7 gives 3 + 3 = 6.
        int 冒险等级 = GamePlay.Instance.冒险等级;
        return Mathf.Min(3 + 冒险等级 / 2, 100);
    }


    /// <summary>
    /// Creates one card under 容器 for the character GameObject passed as 立绘. Without 容器 nothing is
    /// instantiated.
    /// </summary>
    public void 创建立绘(GameObject 立绘, bool 已上场)
    {
        if (容器 == null)
        {
            Debug.LogError("[队伍管理] 容器未设置，已阻止克隆创建以避免污染根目录。");
            return;
        }

        队伍管理项 新队伍管理项 = Instantiate(this.队伍管理项, 容器).GetComponent<队伍管理项>();
        新队伍管理项.对应角色 = 立绘.GetComponent<character>();
        新队伍管理项.队伍管理 = this;

        // A card prefab without a portrait slot hosts the portrait on its own transform.
        if (新队伍管理项.立绘容器 == null)
        {
            Debug.LogWarning("[队伍管理] 立绘容器未设置，使用项自身作为父级。");
            新队伍管理项.立绘容器 = 新队伍管理项.transform;
        }

        // A failed portrait still produces a card with name, level and buttons.
        GameObject 新角色 = 创建角色UI立绘(新队伍管理项.对应角色, 新队伍管理项.立绘容器);
        if (新角色 == null)
        {
            Debug.LogWarning("[队伍管理] 创建立绘失败: " + (新队伍管理项.对应角色 != null ? 新队伍管理项.对应角色.Cname : "null"));
        }

        // The plain name is replaced by a colour-tagged version keyed on 品质 1 to 7; any other
        // value reuses the 7 colour.
        新队伍管理项.名字.text = 新队伍管理项.对应角色.Cname;
        新队伍管理项.名字.text = 新队伍管理项.对应角色.品质 switch
        {
            1 => $"<color=#FFFFFF>{新队伍管理项.对应角色.Cname}</color>",
            2 => $"<color=#ADF354>{新队伍管理项.对应角色.Cname}</color>",
            3 => $"<color=#A0E2FF>{新队伍管理项.对应角色.Cname}</color>",
            4 => $"<color=#EEC9F9>{新队伍管理项.对应角色.Cname}</color>",
            5 => $"<color=#F5C24D>{新队伍管理项.对应角色.Cname}</color>",
            6 => $"<color=#FF6266>{新队伍管理项.对应角色.Cname}</color>",
            7 => $"<color=#FF00CF>{新队伍管理项.对应角色.Cname}</color>",
            _ => $"<color=#FF00CF>{新队伍管理项.对应角色.Cname}</color>"
        };
        新队伍管理项.等级.text = "lv." + 新队伍管理项.对应角色.level;

        // 显示职业
        if (新队伍管理项.职业文本 != null)
        {
            新队伍管理项.职业文本.text = LocalizationManager.GetTranslation("职业_" + 新队伍管理项.对应角色.角色职业.ToString());
        }

        // Only fielded cards get the red button and the 待机 label. Benched cards keep the prefab's
        // defaults.
        if (已上场)
        {
            新队伍管理项.上场按钮.sprite = 红材质;
            新队伍管理项.上场文本.text = LocalizationManager.GetTranslation("队伍_待机");
        }

        新队伍管理项.刷新品质显示();
        新队伍管理项.刷新锁定显示();
        新队伍管理项.绑定锁定开关();
    }

    /// <summary>
    /// Returns the cloned portrait, or null when there is no character, no parent, or nothing to
    /// clone. The shell is created before the null checks on the clone sources.
    /// </summary>
    private static GameObject 创建角色UI立绘(character 对应角色, Transform 父容器)
    {
        if (对应角色 == null || 父容器 == null) return null;

        // 确保以原始外观为准，再拿幻化资源生成独立UI立绘副本
        对应角色.改变颜色(character.角色颜色.普通);

        bool 使用幻化UI = false;
        Vector3 初始缩放 = Vector3.one;
        GameObject 新角色 = null;

        GameObject 容器外壳 = 幻化UI立绘工具.创建立绘容器(父容器, "");

        if (对应角色.使用幻化 && !string.IsNullOrEmpty(对应角色.当前幻化资源路径))
        {
            GameObject 幻化预制体 = Resources.Load<GameObject>(对应角色.当前幻化资源路径);
            if (幻化预制体 != null)
            {
                新角色 = Instantiate(幻化预制体, 容器外壳.transform);
                初始缩放 = 幻化预制体.transform.localScale;
                使用幻化UI = true;
            }
        }

        // Fallback order: the __幻化外观层 child when 使用幻化 is set, then the character's first child.
        // Finding the 外观层 still counts as a 幻化 portrait for scaling and animation.
        if (新角色 == null)
        {
            Transform 角色图 = null;
            if (对应角色.使用幻化)
            {
                角色图 = 对应角色.transform.Find("__幻化外观层");
                if (角色图 != null) 使用幻化UI = true;
            }
            if (角色图 == null && 对应角色.transform.childCount > 0)
            {
                角色图 = 对应角色.transform.GetChild(0);
            }
            if (角色图 == null) return null;

            新角色 = Instantiate(角色图.gameObject, 容器外壳.transform);
            初始缩放 = 角色图.localScale;
        }

        UI立绘特效清理工具.处理为UI立绘(新角色, true);

        新角色.SetActive(true);
        新角色.transform.localRotation = Quaternion.identity;

        // The search includes inactive children, so every sprite renderer in the clone is switched
        // on.
        SpriteRenderer[] 渲染组件 = 新角色.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < 渲染组件.Length; i++)
        {
            if (渲染组件[i] != null) 渲染组件[i].enabled = true;
        }

        Animator 动画组件 = 新角色.GetComponent<Animator>();
        if (动画组件 != null)
        {
            动画组件.enabled = true;
            // 幻化 sources use the 闲置 state name and plain clones use IDLE. Playback restarts at
            // time 0 on layer 0.
            动画组件.Play(使用幻化UI ? "闲置" : "IDLE", 0, 0f);
        }

        if (使用幻化UI)
        {
            // A negative source x scale gives facing 1, otherwise -1. The out parameters are
            // always assigned by 尝试获取配置, so the multiplier and offset come from it. Example:
            // multiplier 1 and zero offset give a shell scale of (±0.51, 0.51, 0.51) at y 0.33.
            float 水平朝向 = 初始缩放.x < 0 ? 1f : -1f;
            float 幻化缩放倍数 = 1f;
            Vector3 幻化UI偏移 = Vector3.zero;
            幻化UI立绘工具.尝试获取配置(对应角色, out 幻化缩放倍数, out 幻化UI偏移);
            容器外壳.transform.localScale = new Vector3(队伍项幻化立绘缩放 * 水平朝向 * 幻化缩放倍数, 队伍项幻化立绘缩放 * 幻化缩放倍数, 队伍项幻化立绘缩放 * 幻化缩放倍数);
            容器外壳.transform.localPosition = new Vector3(0f, 队伍项幻化立绘Y偏移, 0f) + 幻化UI偏移;
            新角色.transform.localScale = Vector3.one;
            新角色.transform.localPosition = Vector3.zero;
        }
        else
        {
            // Plain clones keep unit scale and no offset, on both the shell and the clone.
            容器外壳.transform.localScale = Vector3.one;
            容器外壳.transform.localPosition = Vector3.zero;
            新角色.transform.localScale = new Vector3(1, 1, 1);
            新角色.transform.localPosition = Vector3.zero;
        }

        // Order 19 keeps the portrait drawn above the translucent card background.
        SortingGroup sortingGroup = 新角色.GetComponent<SortingGroup>();
        if (sortingGroup == null)
        {
            sortingGroup = 新角色.AddComponent<SortingGroup>();
        }
        sortingGroup.sortingOrder = 19; // 确保角色在半透明背景之上

        return 新角色;
    }


    // 关闭界面

    public void 关闭队伍管理()
    {
        // Deactivating the panel also triggers OnDisable, which runs the card cleanup a second
        // time.
        声音.Instance.播放UI按钮();

        清空容器并清理孤儿();
        gameObject.SetActive(false);
        层级.Instance.单独角色属性框.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the next milestone level. At level 90 and above the milestone is 100, so no tooltip
    /// appears.
    /// </summary>
    public void 进入人数()
    {
        int 冒险等级 = 获取下一个冒险等级();
        if (冒险等级 < 100)
        {
            提示框.SetActive(true);
            提示文本.text =$"{LocalizationManager.GetTranslation("技能提示_下一次提升")}\n {LocalizationManager.GetTranslation("通用_冒险等级")}{冒险等级.ToString()}\n {LocalizationManager.GetTranslation("雇佣_佣兵总数")}+1";
        }
    }

    public void 离开人数()
    {
        提示框.SetActive(false);
    }

    /// <summary>
    /// Milestones are 5, 10, 15, 20, 25, 35, 45, 55, 70, 90 and 100. Example: level 27 returns 35,
    /// and level 90 or higher returns 100.
    /// </summary>
    public int 获取下一个冒险等级()
    {
        if (GamePlay.Instance.冒险等级 < 5)
            return 5;
        else if (GamePlay.Instance.冒险等级 >= 5 && GamePlay.Instance.冒险等级 < 10)
            return 10;
        else if (GamePlay.Instance.冒险等级 >= 10 && GamePlay.Instance.冒险等级 < 15)
            return 15;
        else if (GamePlay.Instance.冒险等级 >= 15 && GamePlay.Instance.冒险等级 < 20)
            return 20;
        else if (GamePlay.Instance.冒险等级 >= 20 && GamePlay.Instance.冒险等级 < 25)
            return 25;
        else if (GamePlay.Instance.冒险等级 >= 25 && GamePlay.Instance.冒险等级 < 35)
            return 35;
        else if (GamePlay.Instance.冒险等级 >= 35 && GamePlay.Instance.冒险等级 < 45)
            return 45;
        else if (GamePlay.Instance.冒险等级 >= 45 && GamePlay.Instance.冒险等级 < 55)
            return 55;
        else if (GamePlay.Instance.冒险等级 >= 55 && GamePlay.Instance.冒险等级 < 70)
            return 70;
        else if (GamePlay.Instance.冒险等级 >= 70 && GamePlay.Instance.冒险等级 < 90)
            return 90;
        else
            return 100;
    }
}
