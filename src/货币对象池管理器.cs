/*
 * Keeps two UnityEngine.Pool object pools, one for coin pickups and one for diamond pickups, in a
 * single scene-wide instance, and lends out and takes back their GameObjects. Awake builds both
 * pools and gives each drop layer its own sorted Canvas, and Start then pre-fills the pools over
 * several frames. Each object the pools create gets a 货币池标记 pointing back to this manager. The
 * return methods check that marker before releasing, so objects that lack it or carry the wrong
 * type are destroyed instead of pooled. Two hash sets track which objects are lent out, and the
 * static helper class wraps all of this for callers that only know the shared instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// 货币对象池管理器 - 管理金币和钻石的对象池
/// </summary>
public class 货币对象池管理器 : MonoBehaviour
{
    /// <summary>
    /// The drop helpers below set position through the prefab's RectTransform with no null check,
    /// so both currency prefabs need one.
    /// </summary>
    [Header("对象池配置")]
    [Tooltip("金币预制体")]
    public GameObject 金币预制体;
    
    [Tooltip("钻石预制体")]
    public GameObject 钻石预制体;
    
    /// <summary>
    /// Default capacity only sizes the pool's internal storage, and the warm-up coroutine uses it
    /// as the number of instances to pre-create. Once the idle count reaches the maximum, further
    /// released objects are destroyed through the destroy handlers instead of kept.
    /// </summary>
    [Tooltip("金币对象池默认容量")]
    public int 金币池默认容量 = 20;
    
    [Tooltip("金币对象池最大容量")]
    public int 金币池最大容量 = 100;
    
    [Tooltip("钻石对象池默认容量")]
    public int 钻石池默认容量 = 10;
    
    [Tooltip("钻石对象池最大容量")]
    public int 钻石池最大容量 = 50;
    
    /// <summary>
    /// New objects are parented under these layers, released ones are moved back under them, and
    /// each layer gets its own Canvas in 设置掉落层渲染顺序.
    /// </summary>
    [Header("父级容器")]
    [Tooltip("金币掉落物层")]
    public Transform 金币掉落物层;
    
    [Tooltip("钻石掉落物层")]
    public Transform 钻石掉落物层;
    
    [Header("调试信息")]
    [Tooltip("是否启用调试日志")]
    public bool 启用调试日志 = false;
    
    // 对象池引用
    private ObjectPool<GameObject> 金币对象池;
    private ObjectPool<GameObject> 钻石对象池;
    
    // 活跃对象追踪
    private HashSet<GameObject> 活跃金币对象 = new HashSet<GameObject>();
    /// <summary>
    /// Holds the objects currently handed out. The get handlers add to it, and release or destroy
    /// removes from it. Outside code only reads its count, through the status methods.
    /// </summary>
    private HashSet<GameObject> 活跃钻石对象 = new HashSet<GameObject>();
    
    // 协程引用
    private Coroutine _预热协程 = null;
    /// <summary>
    /// Set when the warm-up coroutine finishes, so that a second run exits at once.
    /// </summary>
    private bool _预热完成 = false;
    
    // 单例模式
    private static 货币对象池管理器 _实例;
    /// <summary>
    /// Resolves the instance lazily: before this component's Awake, or after the stored one was
    /// destroyed, it searches the scene. If none exists it logs an error and returns null, and
    /// every caller in the helper class checks for that.
    /// </summary>
    public static 货币对象池管理器 实例
    {
        get
        {
            if (_实例 == null)
            {
                _实例 = FindFirstObjectByType<货币对象池管理器>();
                if (_实例 == null)
                {
                    Debug.LogError("场景中未找到货币对象池管理器！");
                }
            }
            return _实例;
        }
    }
    
    /// <summary>
    /// Accepting _实例 == this covers the case where the 实例 getter found this component before its
    /// Awake ran; without it, that instance would never build its pools. Any other instance
    /// destroys its own GameObject, and its OnDestroy leaves the static reference alone.
    /// </summary>
    private void Awake()
    {
        // 单例初始化
        if (_实例 == null || _实例 == this)
        {
            _实例 = this;
            初始化对象池();
        }
        else if (_实例 != this)
        {
            Debug.LogWarning("检测到重复的货币对象池管理器，销毁多余实例");
            Destroy(gameObject);
        }
    }
    
    private void Start()
    {
        // 启动对象池预热
        if (_预热协程 == null)
        {
            // Warm-up starts in Start rather than Awake, so both pools already exist when the
            // coroutine first calls Get.
            _预热协程 = StartCoroutine(预热对象池_分帧());
        }
    }
    
    /// <summary>
    /// 初始化对象池
    /// </summary>
    private void 初始化对象池()
    {
        // 初始化金币对象池
        金币对象池 = new ObjectPool<GameObject>(
            createFunc: 创建金币对象,
            actionOnGet: 获取金币时的操作,
            actionOnRelease: 释放金币时的操作,
            actionOnDestroy: 销毁金币时的操作,
            collectionCheck: true,
            defaultCapacity: 金币池默认容量,
            maxSize: 金币池最大容量
        );
        
        // 初始化钻石对象池
        钻石对象池 = new ObjectPool<GameObject>(
            createFunc: 创建钻石对象,
            actionOnGet: 获取钻石时的操作,
            actionOnRelease: 释放钻石时的操作,
            actionOnDestroy: 销毁钻石时的操作,
            collectionCheck: true,
            defaultCapacity: 钻石池默认容量,
            maxSize: 钻石池最大容量
        );
        
        // 设置掉落物层的渲染顺序
        设置掉落层渲染顺序(金币掉落物层);
        // Both layers get a Canvas with overridden sorting, so dropped currency draws at sorting
        // order 9 wherever the layers sit in the hierarchy.
        设置掉落层渲染顺序(钻石掉落物层);
        
        if (启用调试日志)
        {
            Debug.Log($"货币对象池初始化完成 - 金币池容量: {金币池默认容量}/{金币池最大容量}, 钻石池容量: {钻石池默认容量}/{钻石池最大容量}");
        }
    }
    
    /// <summary>
    /// 预热对象池，避免运行时卡顿（分帧版本）
    /// </summary>
    private System.Collections.IEnumerator 预热对象池_分帧()
    {
        if (_预热完成)
        {
            _预热协程 = null;
            yield break;
        }

        // Every object is taken out before any is returned. Releasing each one right after getting
        // it would hand back the same instance each time, so only one object would ever be
        // created.
        List<GameObject> 临时金币列表 = new List<GameObject>();
        // At least one of each is created, even when a default capacity is 0 or less.
        int 金币预热数量 = Mathf.Max(1, 金币池默认容量);
        int 钻石预热数量 = Mathf.Max(1, 钻石池默认容量);
        
        // 预创建金币对象，每4个让出一帧
        for (int i = 0; i < 金币预热数量; i++)
        {
            临时金币列表.Add(金币对象池.Get());
            // Yields a frame after every fourth coin, so the default 20 spreads creation over five
            // frames. While this list holds them, the coins also count as active in 活跃金币对象.
            if ((i + 1) % 4 == 0)
            {
                yield return null;
            }
        }
        
        foreach (var obj in 临时金币列表)
        {
            // Each release runs the release handler, which deactivates the object and parents it
            // back under the coin layer.
            金币对象池.Release(obj);
        }
        
        // One more frame passes before the diamonds are created.
        yield return null;
        
        // 预创建钻石对象，每3个让出一帧
        List<GameObject> 临时钻石列表 = new List<GameObject>();
        for (int i = 0; i < 钻石预热数量; i++)
        {
            临时钻石列表.Add(钻石对象池.Get());
            // Yields after every third diamond. With the default 10 the yields come after 3, 6 and
            // 9, so the tenth diamond is created in the same frame as the releases below.
            if ((i + 1) % 3 == 0)
            {
                yield return null;
            }
        }

        foreach (var obj in 临时钻石列表)
        {
            钻石对象池.Release(obj);
        }
        
        // Both fields are set only if the coroutine runs to the end. If it is stopped early, for
        // example because the GameObject is deactivated, the flag stays false.
        _预热完成 = true;
        _预热协程 = null;
        if (启用调试日志)
        {
            Debug.Log($"对象池预热完成 - 金币: {金币预热数量}个, 钻石: {钻石预热数量}个");
        }
    }
    
    /// <summary>
    /// 创建金币对象
    /// </summary>
    private GameObject 创建金币对象()
    {
        // With no prefab the pool hands out null, and each get, release and destroy handler skips
        // null objects.
        if (金币预制体 == null)
        {
            Debug.LogError("金币预制体未设置！");
            return null;
        }
        
        // Objects are parented under the coin layer at creation, so they draw inside that layer's
        // Canvas.
        GameObject 新金币 = Instantiate(金币预制体, 金币掉落物层);
        
        // 添加对象池标记组件
        货币池标记 标记 = 新金币.GetComponent<货币池标记>();
        if (标记 == null)
        {
            标记 = 新金币.AddComponent<货币池标记>();
        }
        标记.设置对象池管理器(this);
        标记.设置货币类型(货币池标记.货币类型.金币);

        if (启用调试日志)
        {
            // The logged count excludes this new object, because the pool runs the get handler
            // only after creation returns.
            Debug.Log($"创建新金币对象，当前活跃数量: {活跃金币对象.Count}");
        }
        
        return 新金币;
    }
    
    /// <summary>
    /// 获取金币时的操作
    /// </summary>
    private void 获取金币时的操作(GameObject obj)
    {
        if (obj != null)
        {
            // Every get registers the object, whether it was just created or reused.
            活跃金币对象.Add(obj);
            obj.SetActive(true);
        }
    }
    
    /// <summary>
    /// 释放金币时的操作
    /// </summary>
    private void 释放金币时的操作(GameObject obj)
    {
        if (obj != null)
        {
            活跃金币对象.Remove(obj);
            
            // 清理动画和状态
            池对象清理工具.强制清理(obj);
            obj.SetActive(false);
            
            // 重置缩放
            RectTransform rect = obj.GetComponent<RectTransform>();
            if (rect != null)
            {
                // DOKill stops tweens targeting this RectTransform before the scale is reset; a
                // running scale tween would otherwise overwrite the reset on later frames.
                rect.DOKill();
                rect.localScale = Vector3.one;
            }
            
            // 重置父级（如果需要）
            if (obj.transform.parent != 金币掉落物层)
            {
                // Callers may reparent the object while it is lent out. Moving it back keeps idle
                // objects under the layer and inside its Canvas.
                obj.transform.SetParent(金币掉落物层);
            }
        }
    }
    
    /// <summary>
    /// 销毁金币时的操作
    /// </summary>
    private void 销毁金币时的操作(GameObject obj)
    {
        // The pool calls this for an object released while the idle count is at maxSize, and for
        // every idle object on Clear. Removing an object that is not in the active set does
        // nothing.
        if (obj != null)
        {
            活跃金币对象.Remove(obj);
            
            if (启用调试日志)
            {
                Debug.Log($"销毁金币对象，剩余活跃数量: {活跃金币对象.Count}");
            }
            
            Destroy(obj);
        }
    }
    
    /// <summary>
    /// 创建钻石对象
    /// </summary>
    private GameObject 创建钻石对象()
    {
        // Follows the coin creation path, using the diamond prefab, the diamond layer and the 钻石
        // marker type.
        if (钻石预制体 == null)
        {
            Debug.LogError("钻石预制体未设置！");
            return null;
        }
        
        GameObject 新钻石 = Instantiate(钻石预制体, 钻石掉落物层);
        
        // 添加对象池标记组件
        货币池标记 标记 = 新钻石.GetComponent<货币池标记>();
        if (标记 == null)
        {
            标记 = 新钻石.AddComponent<货币池标记>();
        }
        标记.设置对象池管理器(this);
        标记.设置货币类型(货币池标记.货币类型.钻石);
        
        if (启用调试日志)
        {
            Debug.Log($"创建新钻石对象，当前活跃数量: {活跃钻石对象.Count}");
        }
        
        return 新钻石;
    }
    
    /// <summary>
    /// 获取钻石时的操作
    /// </summary>
    private void 获取钻石时的操作(GameObject obj)
    {
        if (obj != null)
        {
            活跃钻石对象.Add(obj);
            obj.SetActive(true);
        }
    }
    
    /// <summary>
    /// 释放钻石时的操作
    /// </summary>
    private void 释放钻石时的操作(GameObject obj)
    {
        // Uses the same reset sequence as for coins and ends with the object parented under the
        // diamond layer.
        if (obj != null)
        {
            活跃钻石对象.Remove(obj);
            
            // 清理动画和状态
            池对象清理工具.强制清理(obj);
            obj.SetActive(false);
            
            // 重置缩放
            RectTransform rect = obj.GetComponent<RectTransform>();
            if (rect != null)
            {
                rect.DOKill();
                rect.localScale = Vector3.one;
            }
            
            // 重置父级（如果需要）
            if (obj.transform.parent != 钻石掉落物层)
            {
                obj.transform.SetParent(钻石掉落物层);
            }
        }
    }
    
    /// <summary>
    /// 销毁钻石时的操作
    /// </summary>
    private void 销毁钻石时的操作(GameObject obj)
    {
        if (obj != null)
        {
            活跃钻石对象.Remove(obj);
            
            if (启用调试日志)
            {
                Debug.Log($"销毁钻石对象，剩余活跃数量: {活跃钻石对象.Count}");
            }

            Destroy(obj);
        }
    }
    
    /// <summary>
    /// 获取金币对象
    /// </summary>
    public GameObject 获取金币()
    {
        // The pool is null when Awake never built it, as on a duplicate manager that destroyed
        // itself. Get itself can also return null when the prefab is missing.
        if (金币对象池 == null)
        {
            Debug.LogError("金币对象池未初始化！");
            return null;
        }
        
        GameObject 金币 = 金币对象池.Get();
        return 金币;
    }
    
    /// <summary>
    /// 获取钻石对象
    /// </summary>
    public GameObject 获取钻石()
    {
        if (钻石对象池 == null)
        {
            Debug.LogError("钻石对象池未初始化！");
            return null;
        }
        
        GameObject 钻石 = 钻石对象池.Get();
        return 钻石;
    }
    
    /// <summary>
    /// 归还金币到对象池
    /// </summary>
    public void 归还金币(GameObject obj)
    {
        // A null object, or a missing pool, makes this return without pooling or destroying
        // anything.
        if (obj == null || 金币对象池 == null) return;
        
        // 检查是否来自对象池
        货币池标记 标记 = obj.GetComponent<货币池标记>();
        // Only objects created by a pool and tagged 金币 go back into the coin pool. Anything else,
        // such as a diamond passed here by mistake, is destroyed and never enters the wrong pool.
        // Because collectionCheck is on, releasing an object that is already idle in the pool
        // throws.
        if (标记 == null || !标记.是否来自对象池() || 标记.获取货币类型() != 货币池标记.货币类型.金币)
        {
            // 非对象池对象或类型不匹配，直接销毁
            if (启用调试日志)
            {
                Debug.LogWarning($"尝试归还非对象池金币对象: {obj.name}");
            }
            Destroy(obj);
            return;
        }
        
        金币对象池.Release(obj);
    }
    
    /// <summary>
    /// 归还钻石到对象池
    /// </summary>
    public void 归还钻石(GameObject obj)
    {
        if (obj == null || 钻石对象池 == null) return;
        
        // 检查是否来自对象池
        货币池标记 标记 = obj.GetComponent<货币池标记>();
        // Applies the same check for diamonds: objects without the marker, objects not owned by a
        // pool, and objects typed 金币 are destroyed rather than released.
        if (标记 == null || !标记.是否来自对象池() || 标记.获取货币类型() != 货币池标记.货币类型.钻石)
        {
            // 非对象池对象或类型不匹配，直接销毁
            if (启用调试日志)
            {
                Debug.LogWarning($"尝试归还非对象池钻石对象: {obj.name}");
            }
            Destroy(obj);
            return;
        }
        
        钻石对象池.Release(obj);
    }
    
    /// <summary>
    /// 清空所有对象池
    /// </summary>
    public void 清空对象池()
    {
        // 清空金币对象池
        if (金币对象池 != null)
        {
            // Clear destroys only the idle objects, through the destroy handlers. Objects still
            // lent out stay in the scene, and once the active set is cleared they are no longer
            // counted.
            金币对象池.Clear();
            活跃金币对象.Clear();
        }
        
        // 清空钻石对象池
        if (钻石对象池 != null)
        {
            钻石对象池.Clear();
            活跃钻石对象.Clear();
        }
        
        if (启用调试日志)
        {
            Debug.Log("已清空所有货币对象池");
        }
    }
    
    /// <summary>
    /// 获取对象池状态信息
    /// </summary>
    public string 获取对象池状态()
    {
        // Reports only the lent-out counts, not how many idle objects each pool holds.
        return $"金币对象池 - 活跃: {活跃金币对象.Count}, 钻石对象池 - 活跃: {活跃钻石对象.Count}";
    }
    
    /// <summary>
    /// 获取当前活跃金币数量
    /// </summary>
    public int 获取活跃金币数量()
    {
        return 活跃金币对象.Count;
    }
    
    /// <summary>
    /// 获取当前活跃钻石数量
    /// </summary>
    public int 获取活跃钻石数量()
    {
        return 活跃钻石对象.Count;
    }
    
    /// <summary>
    /// 设置掉落物层的渲染顺序
    /// </summary>
    /// <param name="层">要设置的层级Transform</param>
    private void 设置掉落层渲染顺序(Transform 层)
    {
        // A null layer is skipped, so that currency gets no Canvas of its own.
        if (层 == null) return;
        
        // 确保层上有Canvas
        Canvas canvas = 层.GetComponent<Canvas>();
        if (canvas == null)
        {
            canvas = 层.gameObject.AddComponent<Canvas>();
        }
        
        // 设置为覆盖排序
        canvas.overrideSorting = true;
        canvas.sortingOrder = 9;
        
        // 添加GraphicRaycaster（如果没有的话）
        if (层.GetComponent<GraphicRaycaster>() == null)
        {
            // A nested Canvas needs its own GraphicRaycaster before the UI elements under it can
            // receive pointer events.
            层.gameObject.AddComponent<GraphicRaycaster>();
        }
    }
    
    /// <summary>
    /// Clears both pools. The static reference is dropped only when it points at this object, so
    /// destroying a duplicate does not unset the live manager.
    /// </summary>
    private void OnDestroy()
    {
        清空对象池();
        
        if (_实例 == this)
        {
            _实例 = null;
        }
    }
}

/// <summary>
/// 货币对象池辅助类 - 提供便捷的静态方法
/// </summary>
public static class 货币对象池辅助
{
    /// <summary>
    /// 从对象池创建金币
    /// </summary>
    public static GameObject 创建金币()
    {
        // These helpers go through 实例, which may search the scene, and they return null when no
        // manager exists.
        var 管理器 = 货币对象池管理器.实例;
        if (管理器 == null)
        {
            return null;
        }
        
        return 管理器.获取金币();
    }
    
    /// <summary>
    /// 从对象池创建钻石
    /// </summary>
    public static GameObject 创建钻石()
    {
        var 管理器 = 货币对象池管理器.实例;
        if (管理器 == null)
        {
            return null;
        }
        
        return 管理器.获取钻石();
    }
    
    /// <summary>
    /// 归还金币到对象池
    /// </summary>
    public static void 归还金币(GameObject 金币对象)
    {
        if (金币对象 == null) return;
        
        // 检查是否来自对象池
        var 标记组件 = 金币对象.GetComponent<货币池标记>();
        // For a pool-owned object, the marker routes it by its own recorded type, so a diamond
        // passed here still ends up in the diamond pool. Any other object goes to the manager's
        // 归还金币, which finds no valid marker and destroys it. With no manager, the object is
        // destroyed directly.
        if (标记组件 != null && 标记组件.是否来自对象池())
        {
            标记组件.归还到对象池();
        }
        else
        {
            // 如果不是来自对象池，尝试通过管理器归还
            var 管理器 = 货币对象池管理器.实例;
            if (管理器 != null)
            {
                管理器.归还金币(金币对象);
            }
            else
            {
                // 如果管理器不可用，直接销毁
                UnityEngine.Object.Destroy(金币对象);
            }
        }
    }
    
    /// <summary>
    /// 归还钻石到对象池
    /// </summary>
    public static void 归还钻石(GameObject 钻石对象)
    {
        if (钻石对象 == null) return;
        
        // 检查是否来自对象池
        var 标记组件 = 钻石对象.GetComponent<货币池标记>();
        // Routes diamonds the same way as coins, but logs a warning before destroying when no
        // manager exists.
        if (标记组件 != null && 标记组件.是否来自对象池())
        {
            标记组件.归还到对象池();
        }
        else
        {
            // 如果不是来自对象池，尝试通过管理器归还
            var 管理器 = 货币对象池管理器.实例;
            if (管理器 != null)
            {
                管理器.归还钻石(钻石对象);
            }
            else
            {
                Debug.LogWarning("货币对象池管理器未找到，直接销毁钻石对象");
                UnityEngine.Object.Destroy(钻石对象);
            }
        }
    }
    
    /// <summary>
    /// 掉落金币（替代原有的直接生成方式）
    /// </summary>
    public static void 掉落金币(int 数量, Vector3 掉落位置, GamePlay GamePlay)
    {
        // 边界检查：确保掉落位置在屏幕范围内
        if (ScreenAdapter.Instance != null)
        {
            // When ScreenAdapter exists, the drop point is clamped through it with 0.3f as the
            // second argument; otherwise the point is used as given.
            掉落位置 = ScreenAdapter.Instance.钳制世界坐标(掉落位置, 0.3f);
        }
        
        // 一次生成一个金币
        int 金币数量 = 1;
        // Only one coin is made, so the loop runs once with i = 0. That is also the last index, so
        // the coin gets the whole amount: 数量 = 37 gives one coin worth 37. CeilToInt of an int
        // leaves the value unchanged.
        int 每个金币价值 = (int)Mathf.CeilToInt(数量);
        int 剩余归拾取价值 = 数量;
        
        for (int i = 0; i < 金币数量; i++)
        {
            GameObject 金币 = 创建金币();
            if (金币 == null)
            {
                Debug.LogError("创建金币失败！");
                continue;
            }
            
            // 设置位置（检查坐标有效性）
            if (!float.IsNaN(掉落位置.x) && !float.IsNaN(掉落位置.y) && 
                !float.IsInfinity(掉落位置.x) && !float.IsInfinity(掉落位置.y))
            {
                // If x or y is NaN or infinite, the position is not set, and the coin keeps the
                // position its pooled instance last had.
                金币.GetComponent<RectTransform>().position = 掉落位置;
            }
            
            // 设置金币价值
            货币拾取 拾取 = 金币.GetComponent<货币拾取>();
            // A coin without 货币拾取 is still shown, but it gets no value and no 初始化 call.
            if (拾取 != null)
            {
                if (i == 金币数量 - 1) // 最后一个金币获得剩余价值
                {
                    拾取.设置价值(剩余归拾取价值);
                }
                else
                {
                    拾取.设置价值(每个金币价值);
                    剩余归拾取价值 -= 每个金币价值;
                }
                
                拾取.初始化();
            }
        }
    }
    
    /// <summary>
    /// 掉落钻石（替代原有的直接生成方式）
    /// </summary>
    public static void 掉落钻石(int 数量, Vector3 掉落位置, GamePlay GamePlay)
    {
        // 边界检查：确保掉落位置在屏幕范围内
        if (ScreenAdapter.Instance != null)
        {
            // Diamonds get the same clamping as coins, through ScreenAdapter with 0.3f.
            掉落位置 = ScreenAdapter.Instance.钳制世界坐标(掉落位置, 0.3f);
        }
        
        // 一次生成一个钻石
        int 钻石数量 = 1;
        // As with coins, the loop runs once, and the single diamond carries the full 数量.
        int 每个钻石价值 = (int)Mathf.CeilToInt(数量);
        int 剩余归拾取价值 = 数量;
        
        for (int i = 0; i < 钻石数量; i++)
        {
            GameObject 钻石 = 创建钻石();
            if (钻石 == null)
            {
                Debug.LogError("创建钻石失败！");
                continue;
            }
            
            // 设置位置（检查坐标有效性）
            if (!float.IsNaN(掉落位置.x) && !float.IsNaN(掉落位置.y) && 
                !float.IsInfinity(掉落位置.x) && !float.IsInfinity(掉落位置.y))
            {
                // Invalid coordinates leave the diamond at its last pooled position.
                钻石.GetComponent<RectTransform>().position = 掉落位置;
            }
            
            // 设置钻石价值
            货币拾取 拾取 = 钻石.GetComponent<货币拾取>();
            // A diamond without 货币拾取 gets no value and is not initialized.
            if (拾取 != null)
            {
                if (i == 钻石数量 - 1) // 最后一个钻石获得剩余价值
                {
                    拾取.设置价值(剩余归拾取价值);
                }
                else
                {
                    拾取.设置价值(每个钻石价值);
                    剩余归拾取价值 -= 每个钻石价值;
                }
                
                拾取.初始化();
            }
        }
    }
    
    /// <summary>
    /// 清空货币对象池
    /// </summary>
    public static void 清空对象池()
    {
        var 管理器 = 货币对象池管理器.实例;
        if (管理器 != null)
        {
            // Does nothing when no manager exists.
            管理器.清空对象池();
        }
    }
    
    /// <summary>
    /// 获取对象池状态
    /// </summary>
    public static string 获取对象池状态()
    {
        var 管理器 = 货币对象池管理器.实例;
        if (管理器 != null)
        {
            return 管理器.获取对象池状态();
        }
        // Returns this fixed text instead of null when no manager exists.
        return "货币对象池管理器未找到";
    }
    
    /// <summary>
    /// 获取活跃金币数量
    /// </summary>
    public static int 获取活跃金币数量()
    {
        // Falls back to 0 when no manager exists.
        return 货币对象池管理器.实例?.获取活跃金币数量() ?? 0;
    }
    
    /// <summary>
    /// 获取活跃钻石数量
    /// </summary>
    public static int 获取活跃钻石数量()
    {
        return 货币对象池管理器.实例?.获取活跃钻石数量() ?? 0;
    }
    
    /// <summary>
    /// 检查对象池是否可用
    /// </summary>
    public static bool 对象池管理器可用()
    {
        return 货币对象池管理器.实例 != null;
    }
}
