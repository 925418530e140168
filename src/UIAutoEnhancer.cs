/*
 * Finds Button, Toggle, Slider and, optionally, panel-like Image components and hands each
 * eligible object to UIEnhancementManager.EnhanceUI, spreading the work over frames. A single
 * persistent instance queues a scan on start and on each scene load. QueueSceneScan, DelayedScan
 * and ScanAndEnhanceUICoroutine pass a scene handle along and share the hasQueuedScan,
 * isScanRunning and lastScannedSceneHandle flags to guard against repeated and concurrent scans.
 * ShouldExclude filters every scanned candidate, while the public Enhance methods call the manager
 * directly without that filter.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;

/// <summary>
/// UI自动增强系统 - 这个类负责自动扫描和增强场景中的所有UI元素
/// </summary>
[DefaultExecutionOrder(-100)]
public class UIAutoEnhancer : MonoBehaviour
{
    /// <summary>
    /// Sentinel meaning no scene has been scanned yet; assigning it to lastScannedSceneHandle makes
    /// the next queued scan pass the duplicate check.
    /// </summary>
    private const int InvalidSceneHandle = int.MinValue;

    [Header("自动增强设置")]
    [Tooltip("启用自动增强")]
    public bool enableAutoEnhance = true;
    [Tooltip("启动时自动扫描")]
    public bool scanOnStart = true;
    [Tooltip("场景加载时自动扫描")]
    public bool scanOnSceneLoad = true;
    /// <summary>
    /// The coroutine clamps this to at least 8 even if it is set below the Range in code; with 48
    /// it yields after the 48th, 96th and later visited elements.
    /// </summary>
    [Tooltip("每帧最多处理的元素数量，越小越流畅")]
    [Range(8, 256)]
    public int batchSizePerFrame = 48;
    [Tooltip("扫描时是否包含未激活对象（会显著增加耗时）")]
    public bool includeInactiveObjects = false;
    
    [Header("增强目标")]
    [Tooltip("增强按钮")]
    public bool enhanceButtons = true;
    [Tooltip("增强开关")]
    public bool enhanceToggles = true;
    [Tooltip("增强滑条")]
    public bool enhanceSliders = true;
    [Tooltip("增强面板")]
    public bool enhancePanels = false;
    
    [Header("排除标签")]
    [Tooltip("带有这些标签的对象不会被增强")]
    public string[] excludeTags = new string[0];
    
    private UIEnhancementManager enhancementManager;
    /// <summary>
    /// Set while ScanAndEnhanceUICoroutine walks the components; a second coroutine that finds it
    /// set exits at once.
    /// </summary>
    private bool isScanRunning;
    /// <summary>
    /// Set from QueueSceneScan until DelayedScan finishes or drops the request; while it is set,
    /// further scan requests are ignored rather than stacked.
    /// </summary>
    private bool hasQueuedScan;
    /// <summary>
    /// Records that OnDisable cleared a pending scan, so OnEnable can queue it again.
    /// </summary>
    private bool hasInterruptedScan;
    /// <summary>
    /// Handle of the last scene that was scanned; a request for the same handle is skipped until
    /// ScanAndEnhanceUI resets it.
    /// </summary>
    private int lastScannedSceneHandle = InvalidSceneHandle;
    
    // 单例模式
    public static UIAutoEnhancer Instance { get; private set; }
    
    void Awake()
    {
        // 实现单例模式
        if (Instance == null)
        {
            // Only the first instance keeps itself and survives scene loads; any later copy
            // destroys its whole GameObject in the else branch.
            Instance = this;
            DontDestroyOnLoad(gameObject);
            
            // 确保有UIEnhancementManager
            enhancementManager = FindObjectOfType<UIEnhancementManager>();
            // An existing manager in the loaded scenes is reused; otherwise one is created and
            // kept across scene loads like this object, so the reference stays valid after scene
            // changes.
            if (enhancementManager == null)
            {
                GameObject managerObj = new GameObject("UIEnhancementManager");
                enhancementManager = managerObj.AddComponent<UIEnhancementManager>();
                DontDestroyOnLoad(managerObj);
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    void Start()
    {
        if (scanOnStart && enableAutoEnhance)
        {
            // The initial scan goes through the same queue as scene loads, so it runs a frame
            // later and records the active scene's handle.
            QueueSceneScan(SceneManager.GetActiveScene());
        }
        
        if (scanOnSceneLoad)
        {
            // OnDestroy removes the handler under the same flag, so the two stay paired as long as
            // the flag is not changed in between.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }
    }
    
    void OnDestroy()
    {
        if (scanOnSceneLoad)
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }

    void OnEnable()
    {
        // A scan cut off by a disable is queued again.
        if (hasInterruptedScan)
        {
            hasInterruptedScan = false;
            QueueSceneScan(SceneManager.GetActiveScene());
        }
    }

    void OnDisable()
    {
        // Clears the guards so a scan that is cut off does not block later scans.
        hasInterruptedScan = hasQueuedScan;
        isScanRunning = false;
        hasQueuedScan = false;
    }
    
    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (enableAutoEnhance)
        {
            // With additive loads the loaded scene may not be the active one; DelayedScan then
            // drops this request.
            QueueSceneScan(scene);
        }
    }

    private void QueueSceneScan(Scene scene)
    {
        if (!isActiveAndEnabled || !enableAutoEnhance)
        {
            return;
        }

        // An invalid scene falls back to the active scene's handle.
        int sceneHandle = scene.IsValid() ? scene.handle : SceneManager.GetActiveScene().handle;

        // Example: once a scene has been scanned, its handle is stored, so another request for
        // that same handle returns here, while a newly loaded scene has a different handle and
        // passes.
        if (hasQueuedScan || sceneHandle == lastScannedSceneHandle)
        {
            return;
        }

        hasQueuedScan = true;
        StartCoroutine(DelayedScan(sceneHandle));
    }

    private IEnumerator DelayedScan(int sceneHandle)
    {
        // Waiting one frame moves both the active-scene check and the search past the frame in
        // which the request was made.
        yield return null;

        // If the active scene is no longer the requested one, the request is dropped and the queue
        // flag is cleared so later requests can still run.
        if (sceneHandle != SceneManager.GetActiveScene().handle)
        {
            hasQueuedScan = false;
            yield break;
        }

        yield return ScanAndEnhanceUICoroutine();

        // isScanRunning is still set only when the inner coroutine bailed out because another scan
        // held it; in that case the handle is not recorded, so the scene can be scanned again.
        if (!isScanRunning)
        {
            lastScannedSceneHandle = sceneHandle;
        }

        hasQueuedScan = false;
    }
    
    /// <summary>
    /// 扫描并增强场景中的所有UI元素
    /// </summary>
    public void ScanAndEnhanceUI()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }

        // Clearing the record forces the current scene to be scanned again, but if a scan is
        // already queued this request is still dropped by the queue check.
        lastScannedSceneHandle = InvalidSceneHandle;
        QueueSceneScan(SceneManager.GetActiveScene());
    }
    
    /// <summary>
    /// 协程版本的扫描（避免卡顿）
    /// </summary>
    private IEnumerator ScanAndEnhanceUICoroutine()
    {
        // Exiting here does not set isScanRunning, so DelayedScan still records the scene as
        // scanned.
        if (!enableAutoEnhance || enhancementManager == null)
        {
            yield break;
        }

        if (isScanRunning)
        {
            yield break;
        }

        isScanRunning = true;

        int enhancedCount = 0;
        int processedCount = 0;
        
        // 增强按钮
        if (enhanceButtons)
        {
            var buttons = FindObjectsOfType<Button>(includeInactiveObjects);
            foreach (var button in buttons)
            {
                if (!ShouldExclude(button.gameObject))
                {
                    enhancementManager.EnhanceUI(button.gameObject, UIEnhanceType.Button);
                    enhancedCount++;
                }
                
                processedCount++;
                // processedCount runs across all four kinds, so batches span them, and every
                // visited component counts whether or not it was excluded.
                if (processedCount % Mathf.Max(8, batchSizePerFrame) == 0)
                {
                    yield return null; // 每处理指定批次让出一帧
                }
            }
        }

        // 增强开关
        if (enhanceToggles)
        {
            var toggles = FindObjectsOfType<Toggle>(includeInactiveObjects);
            foreach (var toggle in toggles)
            {
                if (!ShouldExclude(toggle.gameObject))
                {
                    enhancementManager.EnhanceUI(toggle.gameObject, UIEnhanceType.Toggle);
                    enhancedCount++;
                }
                
                processedCount++;
                if (processedCount % Mathf.Max(8, batchSizePerFrame) == 0)
                {
                    yield return null;
                }
            }
        }

        // 增强滑条（只增强滑块部分）
        if (enhanceSliders)
        {
            var sliders = FindObjectsOfType<Slider>(includeInactiveObjects);
            foreach (var slider in sliders)
            {
                if (!ShouldExclude(slider.gameObject))
                {
                    // 增强滑条的滑块（handle）
                    if (!ShouldExclude(slider.handleRect?.gameObject) && slider.handleRect != null)
                    {
                        // Only the handle is enhanced, and both the slider object and its handle
                        // must pass ShouldExclude; a slider without handleRect is counted but gets
                        // nothing.
                        enhancementManager.EnhanceUI(slider.handleRect.gameObject, UIEnhanceType.Slider);
                        enhancedCount++;
                    }
                }
                
                processedCount++;
                if (processedCount % Mathf.Max(8, batchSizePerFrame) == 0)
                {
                    yield return null;
                }
            }
        }
        
        // 增强面板（可选）
        if (enhancePanels)
        {
            var images = FindObjectsOfType<Image>(includeInactiveObjects);
            foreach (var image in images)
            {
                // 只增强可能是面板的图片
                if (image.name.Contains("Panel") || image.name.Contains("Window") || image.name.Contains("Background"))
                {
                    // Every Image counts toward the batch, but only those whose name contains
                    // Panel, Window or Background reach the exclusion check.
                    if (!ShouldExclude(image.gameObject))
                    {
                        enhancementManager.EnhanceUI(image.gameObject, UIEnhanceType.Panel);
                        enhancedCount++;
                    }
                }
                
                processedCount++;
                if (processedCount % Mathf.Max(8, batchSizePerFrame) == 0)
                {
                    yield return null;
                }
            }
        }

        // Skipped if the coroutine is stopped midway; OnDisable also clears this flag, which
        // covers a scan cut off by deactivation.
        isScanRunning = false;
    }
    
    /// <summary>
    /// 判断对象是否应该被排除
    /// </summary>
    private bool ShouldExclude(GameObject obj)
    {
        // A null object counts as excluded, which lets the slider branch pass in a missing handle.
        if (obj == null) return true;

        // Exclude objects already marked as enhanced
        if (obj.GetComponent<UIEnhancedElement>() != null)
        {
            // Objects that already carry UIEnhancedElement are skipped, so a rescan does not
            // enhance them a second time.
            return true;
        }
        
        // 检查名称中是否包含排除关键词
        if (obj.name.Contains("NoEnhance") || obj.name.Contains("忽略增强"))
        {
            return true;
        }

        // 检查排除标签
        foreach (var excludeTag in excludeTags)
        {
            // Blank entries in excludeTags are skipped.
            if (!string.IsNullOrEmpty(excludeTag) && obj.tag == excludeTag)
            {
                return true;
            }
        }
        
        return false;
    }
    
    /// <summary>
    /// 手动增强指定对象（供外部调用）
    /// </summary>
    public void EnhanceObject(GameObject obj, UIEnhanceType type = UIEnhanceType.Button)
    {
        // Bypasses ShouldExclude and the enableAutoEnhance switch; only a null manager or a null
        // object stops it.
        if (enhancementManager != null && obj != null)
        {
            enhancementManager.EnhanceUI(obj, type);
        }
    }
    
    /// <summary>
    /// 手动增强多个对象
    /// </summary>
    public void EnhanceObjects(GameObject[] objects, UIEnhanceType type = UIEnhanceType.Button)
    {
        if (enhancementManager != null && objects != null)
        {
            enhancementManager.EnhanceUIBatch(objects, type);
        }
    }
    
    /// <summary>
    /// 重新扫描场景（编辑器按钮）
    /// </summary>
    [ContextMenu("重新扫描场景")]
    public void RescanScene()
    {
        ScanAndEnhanceUI();
    }
    
    /// <summary>
    /// 清除所有增强效果（编辑器按钮）
    /// </summary>
    [ContextMenu("清除所有增强效果")]
    public void ClearAllEnhancements()
    {
        // 查找所有UIEnhancedElement组件并移除
        var enhancedElements = FindObjectsOfType<UIEnhancedElement>();
        // Without the inactive flag, components on inactive objects are not found and stay.
        // DestroyImmediate removes components at once, so a scan in the same frame no longer sees
        // them. The scene stays recorded as scanned, so re-enhancing needs RescanScene.
        foreach (var element in enhancedElements)
        {
            DestroyImmediate(element);
        }
    }
}
