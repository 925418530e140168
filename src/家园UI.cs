/*
 * Controls the home panel: it is shown and hidden by sliding its anchoredPosition between 显示坐标 and
 * a point off-screen to the left, and the fishing manager is muted whenever it is hidden or
 * disabled. It also prices the next land clearing from how many buildings are no longer 未开垦 and
 * writes that price onto each uncleared building. 计算情绪价值上限 sums occupant-based bonuses from
 * buildings into the emotion cap and pet count on GamePlay's resources.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class 家园UI : MonoBehaviour
{
    public Transform 建筑容器;
    
    public Sprite 树枝图标; 
    public Sprite 松木图标;
    public Sprite 橡木图标;
    public Sprite 胡桃图标;
    public Sprite 银木图标;
    
    public int 当前开垦价格 = 100;
    public List<Material> 建筑材质 = new List<Material>();
    
    [Header("显示控制")]
    public Vector2 显示坐标 = Vector2.zero; // 显示时的坐标
    /// <summary>
    /// Added on top of canvas width plus panel width when computing how far to slide left.
    /// </summary>
    public float 额外隐藏距离 = 400f;       // 隐藏时额外移出的距离
    /// <summary>
    /// Lower bound for the slide distance; half of it also serves as Awake's off-screen test.
    /// </summary>
    public float 最小隐藏距离 = 800f;       // 至少移出的距离
    public bool 初始隐藏 = true;
    public Sprite 木牌;
    
    public int 选择建筑索引;
    public GameObject 修建UI, 建筑属性UI;
    public Transform 修建容器;
    public GameObject 修建_信息框;
    public TextMeshProUGUI 修建_信息文本;
    public Sprite 未修建贴图;
    private RectTransform _rect;
    private CanvasScaler _画布缩放器;
    private Canvas _画布;
    private bool _当前显示;
    private bool _初始化完成;
    /// <summary>
    /// An initial X beyond half of 最小隐藏距离 (400 with defaults) is treated as off-screen, so only its
    /// Y is kept for the shown position.
    /// </summary>
    private void Awake()
    {
        // 缓存组件
        _rect = GetComponent<RectTransform>();
        _画布缩放器 = GetComponentInParent<CanvasScaler>();
        _画布 = GetComponentInParent<Canvas>();

        // 兼容：若界面在场景初始化时被偏移，避免误用离屏坐标作为显示坐标
        if (_rect != null)
        {
            if (Mathf.Abs(_rect.anchoredPosition.x) > 最小隐藏距离 * 0.5f)
            {
                if (显示坐标 == Vector2.zero)
                {
                    显示坐标 = new Vector2(0f, _rect.anchoredPosition.y);
                }
            }
            else if (显示坐标 == Vector2.zero)
            {
                显示坐标 = _rect.anchoredPosition;
            }
        }
    }

    private void Start()
    {
        if (初始隐藏)
        {
            // Hides instantly at startup when 初始隐藏 is set.
            隐藏家园(true);
        }
        else
        {
            显示家园();
        }
        _初始化完成 = true;
    }

    private void OnEnable()
    {
        if (建筑容器 != null)
        {
            计算开垦价格();
        }

        // OnEnable runs before Start on first activation, so the panel is already moved off-screen
        // before Start runs.
        if (!_初始化完成 && 初始隐藏)
        {
            隐藏家园(true);
        }
    }

    private void OnDisable()
    {
        家园系统.捕鱼管理器.Instance?.设置静音(true);
    }
    public void 初始化家园()
    {
        if (建筑容器 == null) return;
        foreach (Transform t in 建筑容器)
        {
            if (t == null) continue;
            建筑项 b = t.GetComponent<建筑项>();
            if (b == null) continue;
            // Every building in the container is reset to uncleared and redrawn.
            b.状态 = 建筑项.建筑状态.未开垦;
            b.显示未开垦();
        }
    }

    public void 计算开垦价格()
    {
        if (建筑容器 == null) return;
        int 已开垦 = 0;
        for (int i = 0; i < 建筑容器.childCount; i++)
        {
            var b = 建筑容器.GetChild(i).GetComponent<建筑项>();
            if (b == null) continue;
            if (b.状态 != 建筑项.建筑状态.未开垦) 已开垦++;
        }

        // Worked prices before the discount: 0 cleared gives 200; 1 gives 200 × 1.778 ≈ 356; 11
        // gives 80000 × 1.2247 ≈ 97976.
        if (已开垦 == 0)
        {
            当前开垦价格 = 200;
        }
        else if (已开垦 <= 10)
        {
            当前开垦价格 = Mathf.RoundToInt(200 * Mathf.Pow(1.778f, 已开垦));
        }
        else
        {
            float 基准值 = 80000;
            float 平滑因子 = 1.2247f;
            当前开垦价格 = Mathf.RoundToInt(基准值 * Mathf.Pow(平滑因子, 已开垦 - 10));
        }

        // 折价：原价的 25%
        
        当前开垦价格 = Mathf.Max(1, Mathf.RoundToInt(当前开垦价格 * 0.25f));

        for (int i = 0; i < 建筑容器.childCount; i++)
        {
            var b = 建筑容器.GetChild(i).GetComponent<建筑项>();
            if (b == null) continue;
            // Only uncleared buildings show a price label; cleared ones keep whatever text they
            // have.
            if (b.状态 == 建筑项.建筑状态.未开垦)
            {
                if (b.开坑价格 != null)
                {
                    if (GamePlay.Instance != null)
                    {
                        b.开坑价格.text = GamePlay.Instance.获取符号法显示文本(当前开垦价格);
                    }
                    else
                    {
                        b.开坑价格.text = 当前开垦价格.ToString();
                    }
                }
            }
        }
    }
    
    public void click_隐藏家园()
    {
        声音.Instance.播放UI按钮();
        var 管理器 = 家园系统.家园管理器.Instance;
        if (管理器 != null)
        {
            // The home manager's hide is preferred; the local slide is used only when no manager
            // exists.
            管理器.隐藏家园();
        }
        else
        {
            隐藏家园();
        }

        if (家园系统.家园背包管理器.Instance != null)
        {
            家园系统.家园背包管理器.Instance.关闭背包();
        }
    }
    
    public void click_返回()
    {
        声音.Instance.播放UI按钮();
        修建UI.SetActive(false);
    }
    
    /// <summary>
    /// 是否处于“已显示”状态（逻辑态）
    /// </summary>
    public bool 是否已显示 => _当前显示;

    /// <summary>
    /// 将面板移动到显示位置
    /// </summary>
    public void 显示家园()
    {
        if (_rect == null) _rect = GetComponent<RectTransform>();
        if (_rect == null) return;

        // Showing only moves the panel back; it does not change its active state.
        _rect.anchoredPosition = 显示坐标;
        _当前显示 = true;
        家园系统.捕鱼管理器.Instance?.设置静音(false);
    }

    /// <summary>
    /// 将面板移动到屏幕外隐藏位置
    /// </summary>
    /// <param name="立即">是否立即隐藏</param>
    public void 隐藏家园(bool 立即 = false)
    {
        if (_rect == null) _rect = GetComponent<RectTransform>();
        if (_rect == null) return;

        // 计算离屏距离：向左移出屏幕
        float 画布宽 = 获取画布宽度();
        // Width falls back from rect width to sizeDelta and then to 800 when a value is under 10.
        float 宽度 = Mathf.Abs(_rect.rect.width);
        if (宽度 < 10f)
        {
            宽度 = Mathf.Abs(_rect.sizeDelta.x);
        }
        if (宽度 < 10f) 宽度 = 800f; // 兜底
        // Example: canvas 1920, panel 1000, extra 400 gives 3320, more than 800, so X becomes
        // 显示坐标.x - 3320 with Y unchanged.
        float 隐藏距离 = Mathf.Max(画布宽 + 宽度 + 额外隐藏距离, 最小隐藏距离);
        _rect.anchoredPosition = new Vector2(显示坐标.x - 隐藏距离, 显示坐标.y);
        _当前显示 = false;
        家园系统.捕鱼管理器.Instance?.设置静音(true);
    }

    /// <summary>
    /// 获取画布参考宽度，用于计算离屏距离
    /// </summary>
    private float 获取画布宽度()
    {
        // 思路：优先用当前 Canvas 的实际像素宽度
        // 说明：CanvasScaler 的 referenceResolution 只是“参考分辨率”，并不等于运行时真实的像素尺寸
        if (_画布 == null)
            _画布 = GetComponentInParent<Canvas>();

        // Canvas pixel width is tried first, then the scaler's reference width, then the screen
        // width.
        if (_画布 != null)
            return _画布.pixelRect.width;

        if (_画布缩放器 == null)
            _画布缩放器 = GetComponentInParent<CanvasScaler>();

        if (_画布缩放器 != null)
            return _画布缩放器.referenceResolution.x;

        return Screen.width;
    }

    public void click_信息_关闭()
    {
        声音.Instance.播放UI按钮();
        修建_信息框.SetActive(false);
    }
    
    public void 计算情绪价值上限()
    {
        // Base values: emotion cap 200 and pet count 10 before any building bonus.
        int 最终情绪上限 = 200;
        int 总宠物数量 = 10; // 初始宠物上限
        
        if (建筑容器 == null)
        {
            if (GamePlay.Instance != null)
            {
                // Without a container the base values are written directly.
                GamePlay.Instance.资源.情绪价值上限 = 最终情绪上限;
                GamePlay.Instance.资源.宠物数量 = 总宠物数量;
            }
            return;
        }

        foreach (Transform 子物体 in 建筑容器)
        {
            建筑项 建筑 = 子物体.GetComponent<建筑项>();
            if (建筑 == null) continue;
            
            // 魅魔会所增加情绪价值上限：每个已入驻者 +15 + 每级 +5
            if (建筑.建筑名称 == "魅魔会所")
            {
                建筑项 实例化 = 建筑;
                int 已入驻数量 = 0;
                if (实例化.入住角色1 != null) 已入驻数量++;
                if (实例化.入住角色2 != null) 已入驻数量++;
                if (实例化.入住角色3 != null) 已入驻数量++;
                if (实例化.入住角色4 != null) 已入驻数量++;
                
                if (已入驻数量 > 0)
                {
                    // Per occupant: 15 at level 1 plus 5 per extra level, so two occupants at
                    // level 3 add 2 × 25 = 50.
                    int 单个加成 = 15 + 5 * (实例化.建筑等级 - 1);
                    最终情绪上限 += 单个加成 * 已入驻数量;
                }
            }
            
            // 处理宠物上限增加
            if (建筑.类型 == 建筑项.建筑类型.增益)
            {
                if (建筑.增益 == 建筑项.增益属性.宠物数量)
                {
                    建筑项 实例化 = 建筑;
                    int 已入驻数量 = 0;
                    if (实例化.入住角色1 != null) 已入驻数量++;
                    if (实例化.入住角色2 != null) 已入驻数量++;
                    if (实例化.入住角色3 != null) 已入驻数量++;
                    if (实例化.入住角色4 != null) 已入驻数量++;

                    if (已入驻数量 > 0)
                    {
                        // Per occupant: base value plus per-level upgrade, e.g. 2 + 1 × (3 - 1) =
                        // 4, so three occupants add 12 pets.
                        int 单个加成 = 建筑.整数增益or产出 + 建筑.升级_整数增益or产出 * (实例化.建筑等级 - 1);
                        总宠物数量 += 单个加成 * 已入驻数量;
                    }
                }
            }
        }
        
        GamePlay.Instance.资源.情绪价值上限 = 最终情绪上限;
        GamePlay.Instance.资源.宠物数量 = 总宠物数量;
    }
    
}
