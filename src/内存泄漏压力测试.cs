/*
 * Stress-tests memory by spawning bullets, particles and summons at fixed intervals around this
 * object until a time limit or the F9 key stops the run. 开始测试 resets the counters and starts one
 * spawn coroutine per enabled type that has a prefab. Bullets and summons also get delayed removal
 * coroutines. 停止测试 stops every coroutine and logs the counts together with figures from a 内存监控工具,
 * which Start finds or creates. OnGUI shows live progress while a run is active.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 内存泄漏压力测试工具
/// 用法：在场景中添加此脚本，设置参数后运行
/// </summary>
public class 内存泄漏压力测试 : MonoBehaviour
{
    [Header("测试配置")]
    [Tooltip("测试持续时间（秒）")]
    public float 测试时长 = 600f;
    
    [Tooltip("是否自动开始测试")]
    public bool 自动开始 = false;
    
    [Header("子弹测试")]
    [Tooltip("是否测试子弹")]
    public bool 测试子弹 = true;
    [Tooltip("子弹预制体")]
    public GameObject 子弹预制体;
    [Tooltip("子弹生成间隔（秒）")]
    public float 子弹生成间隔 = 0.1f;
    
    [Header("粒子测试")]
    [Tooltip("是否测试粒子特效")]
    public bool 测试粒子 = true;
    [Tooltip("粒子预制体")]
    public GameObject 粒子预制体;
    [Tooltip("粒子生成间隔（秒）")]
    public float 粒子生成间隔 = 0.5f;
    
    [Header("召唤物测试")]
    [Tooltip("是否测试召唤物")]
    public bool 测试召唤物 = true;
    [Tooltip("召唤物预制体")]
    public GameObject 召唤物预制体;
    [Tooltip("召唤物生成间隔（秒）")]
    public float 召唤物生成间隔 = 2f;
    [Tooltip("召唤物存活时间（秒）")]
    public float 召唤物存活时间 = 5f;
    
    [Header("统计信息")]
    public int 已生成子弹数 = 0;
    public int 已生成粒子数 = 0;
    public int 已生成召唤物数 = 0;
    /// <summary>
    /// 测试运行时间 is measured with scaled Time.time, so a changed time scale speeds up or slows down
    /// the run.
    /// </summary>
    public float 测试运行时间 = 0f;
    
    private bool 测试运行中 = false;
    private float 测试开始时间 = 0f;
    private 内存监控工具 内存监控;
    
    void Start()
    {
        // 查找或创建内存监控工具
        内存监控 = FindObjectOfType<内存监控工具>();
        // When no monitor exists in the scene, one is created with its panel shown, so the report
        // always has a source unless creation fails.
        if (内存监控 == null)
        {
            GameObject 监控对象 = new GameObject("内存监控工具");
            内存监控 = 监控对象.AddComponent<内存监控工具>();
            内存监控.显示面板 = true;
        }
        
        if (自动开始)
        {
            开始测试();
        }
    }
    
    void Update()
    {
        // 检查测试时长
        if (测试运行中)
        {
            测试运行时间 = Time.time - 测试开始时间;
            // The run ends on the first frame at or past 测试时长; a 600 s limit stops on the first
            // frame after 600 s.
            if (测试运行时间 >= 测试时长)
            {
                停止测试();
            }
        }
        
        // F9键开始/停止测试
        if (Input.GetKeyDown(KeyCode.F9))
        {
            // F9 toggles the run: it stops a running test and otherwise starts a new one with
            // reset counters.
            if (测试运行中)
            {
                停止测试();
            }
            else
            {
                开始测试();
            }
        }
    }
    
    /// <summary>
    /// 开始压力测试
    /// </summary>
    public void 开始测试()
    {
        // The guard keeps a second start from launching duplicate spawn coroutines.
        if (测试运行中)
        {
            Debug.LogWarning("[压力测试] 测试已在运行中");
            return;
        }
        
        Debug.Log("[压力测试] 开始测试");
        测试运行中 = true;
        测试开始时间 = Time.time;
        测试运行时间 = 0f;
        
        // 重置统计
        已生成子弹数 = 0;
        已生成粒子数 = 0;
        已生成召唤物数 = 0;
        
        // 开始各项测试
        if (测试子弹 && 子弹预制体 != null)
        {
            // Each spawn type runs only when both its toggle is on and its prefab is assigned; a
            // missing prefab silently skips it.
            StartCoroutine(子弹生成协程());
        }
        
        if (测试粒子 && 粒子预制体 != null)
        {
            StartCoroutine(粒子生成协程());
        }
        
        if (测试召唤物 && 召唤物预制体 != null)
        {
            StartCoroutine(召唤物生成协程());
        }
    }
    
    /// <summary>
    /// 停止压力测试
    /// </summary>
    public void 停止测试()
    {
        if (!测试运行中)
        {
            Debug.LogWarning("[压力测试] 测试未运行");
            return;
        }
        
        Debug.Log("[压力测试] 停止测试");
        // Clearing the flag ends the spawn loops, and the StopAllCoroutines call below also
        // cancels any pending 延迟销毁子弹 and 延迟杀死召唤物 waits. Objects scheduled with Destroy(obj, t) are
        // still removed, because the engine holds that timer.
        测试运行中 = false;
        
        // 停止所有协程
        StopAllCoroutines();
        
        // 输出测试报告
        输出测试报告();
    }
    
    /// <summary>
    /// 子弹生成协程
    /// </summary>
    IEnumerator 子弹生成协程()
    {
        while (测试运行中)
        {
            // 在随机位置生成子弹
            Vector3 生成位置 = transform.position + Random.insideUnitSphere * 5f;
            // insideUnitSphere * 5 places each spawn at most 5 units from this object.
            GameObject 子弹 = Instantiate(子弹预制体, 生成位置, Quaternion.identity);
            
            // 设置子弹存活时间
            子弹Base 子弹脚本 = 子弹.GetComponent<子弹Base>();
            // A 子弹Base bullet is removed through its own 销毁自己 after 1 to 3 s; any other object is
            // destroyed directly after the same span.
            if (子弹脚本 != null)
            {
                // 使用延迟销毁
                StartCoroutine(延迟销毁子弹(子弹脚本, Random.Range(1f, 3f)));
            }
            else
            {
                // 如果没有子弹脚本，直接延迟销毁物体
                Destroy(子弹, Random.Range(1f, 3f));
            }
            
            已生成子弹数++;
            // With the default 0.1 s interval the loop spawns about 10 bullets a second, limited
            // by frame timing, which is roughly 6000 over a 600 s run.
            yield return new WaitForSeconds(子弹生成间隔);
        }
    }
    
    /// <summary>
    /// 粒子生成协程
    /// </summary>
    IEnumerator 粒子生成协程()
    {
        while (测试运行中)
        {
            // 在随机位置生成粒子
            Vector3 生成位置 = transform.position + Random.insideUnitSphere * 5f;
            GameObject 粒子 = Instantiate(粒子预制体, 生成位置, Quaternion.identity);
            
            已生成粒子数++;
            yield return new WaitForSeconds(粒子生成间隔);
        }
    }
    
    /// <summary>
    /// 召唤物生成协程
    /// </summary>
    IEnumerator 召唤物生成协程()
    {
        while (测试运行中)
        {
            // 在随机位置生成召唤物
            Vector3 生成位置 = transform.position + Random.insideUnitSphere * 5f;
            GameObject 召唤物 = Instantiate(召唤物预制体, 生成位置, Quaternion.identity);
            
            // 设置召唤物存活时间
            character 角色 = 召唤物.GetComponent<character>();
            // A summon with a character component is killed through 开始死亡 so that its normal death
            // logic runs; otherwise the GameObject is destroyed after 召唤物存活时间.
            if (角色 != null)
            {
                // 使用延迟杀死
                StartCoroutine(延迟杀死召唤物(角色, 召唤物存活时间));
            }
            else
            {
                // 如果没有角色脚本，直接延迟销毁物体
                Destroy(召唤物, 召唤物存活时间);
            }
            
            已生成召唤物数++;
            yield return new WaitForSeconds(召唤物生成间隔);
        }
    }
    
    /// <summary>
    /// 延迟销毁子弹
    /// </summary>
    IEnumerator 延迟销毁子弹(子弹Base 子弹, float 延迟)
    {
        yield return new WaitForSeconds(延迟);
        // Unity's overloaded null check also catches a bullet that was destroyed before the delay
        // ended.
        if (子弹 != null)
        {
            子弹.销毁自己();
        }
    }
    
    /// <summary>
    /// 延迟杀死召唤物
    /// </summary>
    IEnumerator 延迟杀死召唤物(character 角色, float 延迟)
    {
        yield return new WaitForSeconds(延迟);
        if (角色 != null)
        {
            角色.开始死亡();
        }
    }
    
    /// <summary>
    /// 输出测试报告
    /// </summary>
    void 输出测试报告()
    {
        Debug.Log("========== 压力测试报告 ==========");
        Debug.Log(string.Format("测试时长: {0:F1} 秒", 测试运行时间));
        Debug.Log(string.Format("生成子弹: {0} 个", 已生成子弹数));
        Debug.Log(string.Format("生成粒子: {0} 个", 已生成粒子数));
        Debug.Log(string.Format("生成召唤物: {0} 个", 已生成召唤物数));
        
        if (内存监控 != null)
        {
            // These three figures appear only when a monitor was found or created in Start.
            Debug.Log(string.Format("当前内存: {0:F2} MB", 内存监控.获取当前内存MB()));
            Debug.Log(string.Format("内存增长速率: {0:F2} MB/分钟", 内存监控.获取内存增长速率()));
            Debug.Log(string.Format("GC频率: {0:F1} 次/分钟", 内存监控.获取GC频率()));
        }
        
        Debug.Log("==================================");
    }
    
    void OnGUI()
    {
        if (!测试运行中)
        {
            return;
        }
        
        // The style is built on every OnGUI call and only while a run is active.
        GUIStyle 样式 = new GUIStyle(GUI.skin.box);
        样式.fontSize = 14;
        样式.alignment = TextAnchor.MiddleLeft;
        
        string 文本 = "压力测试运行中...\n";
        文本 += string.Format("运行时间: {0:F1}s / {1:F0}s\n", 测试运行时间, 测试时长);
        文本 += string.Format("子弹: {0} | 粒子: {1} | 召唤物: {2}\n", 已生成子弹数, 已生成粒子数, 已生成召唤物数);
        文本 += "按 F9 停止测试";
        
        // The box is 100 px tall and placed 110 px above the bottom edge, leaving a 10 px margin
        // at the bottom left.
        GUI.Box(new Rect(10, Screen.height - 110, 400, 100), 文本, 样式);
    }
}
