/*
 * A Unity settings panel that keeps display, sound and system options in its own fields and pushes
 * them out to scene objects, the save object, the sound singleton, GlobalInput and the window
 * helpers. Most button handlers change one field and then call 刷新页面. 刷新页面 rebuilds tab visibility,
 * check marks, slider values, scene scale and environment visibility from those fields, so the
 * fields are the source of truth. Start repairs the boss-key state, syncs it to GlobalInput,
 * force-applies the window mode and defers volume by one frame. Update runs a capture loop for a
 * two-key boss-key combination and converts Unity KeyCodes into Windows virtual-key codes.
 */
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Runtime.InteropServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class 设置UI : MonoBehaviour
{


    /// <summary>
    /// Keys held during boss-key capture, in press order. Update adds a key on key-down and removes
    /// it on key-up, and capture ends once exactly two are held.
    /// </summary>
    public List<KeyCode> 当前按键列表 = new List<KeyCode>();



    /// <summary>
    /// Every KeyCode value, fetched once so that Update can poll all keys each frame without
    /// calling Enum.GetValues again.
    /// </summary>
    private static readonly KeyCode[] 所有按键缓存 = (KeyCode[])Enum.GetValues(typeof(KeyCode));

    public 设置状态 状态;
    public Sprite 选中材质;
    public Sprite 未选中材质;
    public Image 显示;
    public Image 声音图标;
    public Image 系统;
    public GameObject 完整显示_勾;
    public GameObject 隐藏树木_勾;
    public GameObject 隐藏场景_勾;
    public Slider 缩放控件;
    public Slider UI缩放控件;
    public Slider BGM音量控件;
    public Slider 音效音量控件;
    public GameObject 隐藏时静音_勾;
    public TextMeshProUGUI 老板键文本;
    public GameObject 置顶_勾;
    public GameObject 允许拖拽场景_勾;
    public GameObject 显示伤害数字_勾;
    public GameObject 屏蔽特效_勾;
    public GameObject 禁用传奇BOSS震动_勾;
    public GameObject 显示UI;
    public GameObject 声音UI;
    public GameObject 系统UI;
    /// <summary>
    /// While true, Update polls the keyboard for a new boss key and shows the capture hint in red.
    /// </summary>
    public bool 正在捕获老板键 = false;
    public SystemTray 托盘管理器;
    public Camera 主相机;
    public Camera 副相机;
    public float BGM音量 = 0.5f;
    public float 音效音量 = 0.5f;
    public bool 隐藏后静音 = true;
    public Sprite 普通边框材质;
    public Sprite 选中边框材质;
    [Range(0.5f, 1f)] public float 场景缩放 = 1f;
    [Range(0.7f, 1.2f)] public float UI缩放 = 1f;
    public Transform 缩放层;
    public List<Transform> UI缩放层列表;
    public WindowTransparent 透明;
    public List<GameObject> 树木层;
    public List<GameObject> 地形层;
    public GameObject 锚点;
    public GameObject 场景锚点;
    public WindowsScreenSwitcher 切换;
    /// <summary>
    /// Mode last applied by 应用窗口模式状态, which lets a non-forced call skip work when 是窗口模式 has not
    /// changed.
    /// </summary>
    private bool 已应用窗口模式 = false;
    /// <summary>
    /// Stays false until 应用窗口模式状态 finishes once. Until then, non-forced calls in the first 0.2
    /// seconds of real time return early.
    /// </summary>
    private bool 已初始化显示模式 = false;
    public 显示模式 显示设置;
    /// <summary>
    /// Sentinel for "no boss key". GetBossKeyDisplayText and 尝试从组合文本恢复老板键 treat it, a null or empty
    /// string, and "未设置" all as unset.
    /// </summary>
    private const string BOSS_KEY_NOT_SET = "__NOT_SET__";
    public bool 显示伤害数字;
    public bool 屏蔽特效;
    public bool 禁用传奇BOSS震动;
    public int 当前屏幕序号;
    /// <summary>
    /// Virtual-key codes of the two boss keys. A value of 0 means unknown, and Start then tries to
    /// rebuild both codes from 老板键组合.
    /// </summary>
    public int 监听1;
    public int 监听2;
    public bool 是窗口模式;
    private const int SPI_GETWORKAREA = 48;
    public GameObject 背景;
    public GlobalInput 监听;
    public Transform 角色父级;
    public Transform 控件;
    public 存档 存档;
    public GameObject 单独升级;
    /// <summary>
    /// Text form "Key+Key" built from KeyCode names in Update. 尝试从组合文本恢复老板键 parses this same format
    /// back into codes.
    /// </summary>
    public string 老板键组合 = BOSS_KEY_NOT_SET;
    public bool 允许拖拽场景 = true;
    public bool 允许老板键 = true;
    /// <summary>
    /// Static copies of the instance toggles that other code can read without this component.
    /// 应用运行时开关 compares them with the instance fields to detect a change.
    /// </summary>
    public static bool 特效已屏蔽 = false;
    public static bool 传奇BOSS震动已禁用 = false;

    void Start()
    {
        // 确保老板键设置始终有效
        if (老板键组合 == "未设置" || string.IsNullOrEmpty(老板键组合))
        {
            老板键组合 = BOSS_KEY_NOT_SET;
        }

        // 如果老板键值为0，尝试从当前老板键组合反解，避免0+0监听问题
        if (监听1 == 0 || 监听2 == 0)
        {
            // For example, "LeftControl+Q" parses to 0xA2 and 0x51. The codes are only replaced
            // when both are valid and different.
            if (尝试从组合文本恢复老板键(out int 恢复按键1, out int 恢复按键2))
            {
                监听1 = 恢复按键1;
                监听2 = 恢复按键2;
            }
        }

        // 初始化老板键文本
        老板键文本.text = GetBossKeyDisplayText();

        // 设置缩放范围（场景缩放）
        if (缩放控件 != null)
        {
            缩放控件.minValue = 0.5f;
            缩放控件.maxValue = 1f;
        }

        // 设置UI缩放范围和监听
        if (UI缩放控件 != null)
        {
            UI缩放控件.minValue = 0.7f;
            UI缩放控件.maxValue = 1.2f;
            // The initial value is set silently before the listener exists, so startup does not
            // run 拖拽UI缩放. RemoveAllListeners also drops any inspector-assigned handlers, leaving
            // 拖拽UI缩放 as the only response.
            UI缩放控件.SetValueWithoutNotify(UI缩放);
            UI缩放控件.onValueChanged.RemoveAllListeners();
            UI缩放控件.onValueChanged.AddListener((v) => 拖拽UI缩放());
        }

        // 检查并初始化GlobalInput
        if (监听 == null)
        {
            监听 = GlobalInput.Instance;
            Debug.LogWarning("设置UI: 监听引用为空，尝试从单例获取");
        }

        // 初始化老板键监听
        if (监听 != null && 监听1 != 0 && 监听2 != 0)
        {
            监听.记录快捷1 = 监听1;
            监听.记录快捷2 = 监听2;
            Debug.Log($"设置UI: 已同步老板键到GlobalInput - 按键1:{监听1}, 按键2:{监听2}");
        }
        else
        {
            Debug.LogWarning($"设置UI: 未能同步老板键 - 监听:{监听 != null}, 监听1:{监听1}, 监听2:{监听2}");
        }

        // Passing false only copies the toggles into the static flags; it does not resync existing
        // effects or bosses at startup.
        应用运行时开关(false);

        刷新页面();

        // 强制应用窗口模式（初始化时）
        应用窗口模式状态(true);

        // 初始化窗口置顶状态
        同步窗口置顶状态();

        // 延迟应用音量，等待层级.Instance和存档加载完成
        StartCoroutine(延迟应用音量());
    }

    /// <summary>
    /// If the sound singleton is still missing after the one-frame wait, nothing is applied here.
    /// Volume is then applied by 初始化页面 or the volume sliders instead.
    /// </summary>
    private IEnumerator 延迟应用音量()
    {
        yield return null; // 等待下一帧
        if (声音.Instance != null)
        {
            声音.Instance.应用音量设置();
        }
    }
    /// <summary>
    /// Each tab button sets 状态, and 刷新页面 then shows the matching panel and highlights its icon.
    /// </summary>
    public void Click_显示按钮()
    {
        声音.Instance.播放UI按钮(); // 播放按钮音效
        状态 = 设置状态.显示;
        刷新页面();
    }
    public void Click_声音按钮()
    {
        声音.Instance.播放UI按钮(); // 播放按钮音效
        状态 = 设置状态.声音;
        刷新页面();
    }
    public void Click_系统按钮()
    {
        声音.Instance.播放UI按钮(); // 播放按钮音效
        状态 = 设置状态.系统;
        刷新页面();
    }
    /// <summary>
    /// Each display-mode button sets 显示设置, and 刷新页面 applies it to the renderers through 隐藏环境.
    /// </summary>
    public void Click_完整显示()
    {
        声音.Instance.播放UI按钮(); // 播放按钮音效
        显示设置 = 显示模式.完全显示;
        刷新页面();
        通知显示设置任务完成();
    }
    public void Click_隐藏树木()
    {
        声音.Instance.播放UI按钮(); // 播放按钮音效
        显示设置 = 显示模式.隐藏树木;
        刷新页面();
        通知显示设置任务完成();
    }
    public void Click_隐藏场景()
    {
        声音.Instance.播放UI按钮(); // 播放按钮音效
        显示设置 = 显示模式.隐藏场景;
        刷新页面();
        通知显示设置任务完成();
    }



    /// <summary>
    /// Tells the tutorial manager now, and again on the next frame. Each call swallows exceptions
    /// so a tutorial error never propagates into the setting handler. The coroutine only starts
    /// while this component is active, because Unity cannot run coroutines on an inactive object.
    /// </summary>
    private void 通知显示设置任务完成()
    {
        try
        {
            新手引导管理器.Instance?.切换显示模式完成();
        }
        catch
        {
        }

        if (isActiveAndEnabled)
        {
            StartCoroutine(延迟通知显示设置任务完成());
        }
    }

    /// <summary>
    /// The second pass, one frame later, also asks the tutorial manager to recheck its conditions.
    /// </summary>
    private IEnumerator 延迟通知显示设置任务完成()
    {
        yield return null;
        try
        {
            新手引导管理器.Instance?.切换显示模式完成();
        }
        catch
        {
        }
        try
        {
            新手引导管理器.Instance?.玩家条件变化时立即检查();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Slider handler for scene scale. It clamps the value to 0.5–1, rescales 缩放层 and re-clamps the
    /// drag position.
    /// </summary>
    public void 拖拽缩放()
    {
        float 原场景缩放 = 场景缩放;
        场景缩放 = Mathf.Clamp(缩放控件.value, 0.5f, 1f);
        if (缩放控件.value != 场景缩放)
        {
            缩放控件.value = 场景缩放;
        }
        // 先撤销原来的偏移，再应用新的缩放
        缩放层.position -= new UnityEngine.Vector3(0, 1.3f * 原场景缩放, 0);
        缩放层.position += new UnityEngine.Vector3(0, 1.3f * 场景缩放, 0);
        缩放层.localScale = new UnityEngine.Vector3(场景缩放, 场景缩放, 1);
        try
        {
            // The drag controller's stored position is re-clamped after the scale change and
            // reapplied. The null checks and the empty catch mean the scaling itself stands even
            // without a save or drag controller.
            拖拽场景 拖拽 = 层级.Instance != null && 层级.Instance.存档 != null ? 层级.Instance.存档.拖拽场景 : null;
            if (拖拽 != null)
            {
                拖拽.最后坐标 = 拖拽.钳制坐标(拖拽.最后坐标);
                拖拽.刷新坐标();
            }
        }
        catch
        {
        }
        刷新页面();
        // The tutorial step only counts when the value actually changed.
        if (!Mathf.Approximately(原场景缩放, 场景缩放))
        {
            try
            {
                新手引导管理器.Instance?.缩放战场完成();
            }
            catch
            {
            }
        }
    }
    /// <summary>
    /// Re-applies a stored scale: clamps it and pushes it to the slider and the layer. Unlike 拖拽缩放,
    /// it leaves 缩放层's position and its 1.3 offset untouched.
    /// </summary>
    public void 应用场景缩放()
    {
        场景缩放 = Mathf.Clamp(场景缩放, 0.5f, 1f);
        if (缩放控件 != null)
        {
            缩放控件.value = 场景缩放;
        }
        if (缩放层 != null)
        {
            缩放层.localScale = new UnityEngine.Vector3(场景缩放, 场景缩放, 1);
        }
        try
        {
            拖拽场景 拖拽 = 层级.Instance != null && 层级.Instance.存档 != null ? 层级.Instance.存档.拖拽场景 : null;
            if (拖拽 != null)
            {
                拖拽.最后坐标 = 拖拽.钳制坐标(拖拽.最后坐标);
                拖拽.刷新坐标();
            }
        }
        catch
        {
        }
        刷新页面();
    }

    /// <summary>
    /// Listener installed in Start. It clamps the slider value to 0.7–1.2 before applying it.
    /// </summary>
    public void 拖拽UI缩放()
    {
        if (UI缩放控件 == null) return;
        UI缩放 = Mathf.Clamp(UI缩放控件.value, 0.7f, 1.2f);
        应用UI缩放();
    }

    /// <summary>
    /// Gives every layer in the list the same uniform scale. It then asks ScreenAdapter to pull
    /// their children back on screen.
    /// </summary>
    public void 应用UI缩放()
    {
        if (UI缩放层列表 != null)
        {
            foreach (var 层 in UI缩放层列表)
            {
                if (层 != null)
                {
                    层.localScale = new UnityEngine.Vector3(UI缩放, UI缩放, 1);
                }
            }
        }
        钳制所有UI缩放层();
    }

    /// <summary>
    /// UI缩放改变后，将缩放层内所有子元素钳制到屏幕内
    /// </summary>
    public void 钳制所有UI缩放层()
    {
        if (UI缩放层列表 == null || ScreenAdapter.Instance == null) return;
        foreach (var 层 in UI缩放层列表)
        {
            if (层 != null)
            {
                ScreenAdapter.Instance.钳制缩放层子元素(层, UI缩放);
            }
        }
    }

    /// <summary>
    /// Writes the effects volume into 层级.Instance.存档 and saves the whole game on every slider
    /// change; a failed save is only logged. The value is then copied to the local 存档 reference,
    /// which may be the same object, and applied to the sound singleton.
    /// </summary>
    public void 拖拽音效音量()
    {
        音效音量 = 音效音量控件.value;

        // 直接修改存档引用
        if (层级.Instance != null && 层级.Instance.存档 != null && 层级.Instance.存档.系统存档 != null)
        {
            层级.Instance.存档.系统存档.音效音量 = 音效音量;

            // 立即保存完整存档
            try
            {
                层级.Instance.存档.保存游戏();
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[设置UI] 保存音效音量失败: {ex.Message}");
            }
        }

        // 同步到本地存档引用
        if (this.存档 != null && this.存档.系统存档 != null)
        {
            this.存档.系统存档.音效音量 = 音效音量;
        }

        // 立即应用音量设置
        声音.Instance.应用音量设置();
        刷新页面();
    }
    /// <summary>
    /// Follows the same path as 拖拽音效音量, but for BGM volume.
    /// </summary>
    public void 拖拽BGM音量()
    {
        BGM音量 = BGM音量控件.value;

        // 直接修改存档引用
        if (层级.Instance != null && 层级.Instance.存档 != null && 层级.Instance.存档.系统存档 != null)
        {
            层级.Instance.存档.系统存档.BGM音量 = BGM音量;

            // 立即保存完整存档
            层级.Instance.存档.保存游戏();
        }

        // 同步到本地存档引用
        if (this.存档 != null && this.存档.系统存档 != null)
        {
            this.存档.系统存档.BGM音量 = BGM音量;
        }

        // 立即应用音量设置
        声音.Instance.应用音量设置();
        刷新页面();
    }

    /// <summary>
    /// Toggles muting while hidden. The game is saved only when the local save and its 系统存档 exist.
    /// </summary>
    public void 点击静音()
    {
        声音.Instance.播放UI按钮(); // 播放按钮音效
        隐藏后静音 = !隐藏后静音;

        // 同步到存档
        if (this.存档 != null && this.存档.系统存档 != null)
        {
            this.存档.系统存档.隐藏后静音 = 隐藏后静音;

            // 保存存档
            if (层级.Instance != null && 层级.Instance.存档 != null)
            {
                层级.Instance.存档.保存游戏();
            }
        }

        刷新页面();
    }

    /// <summary>
    /// The background object is shown only in window mode.
    /// </summary>
    private void 同步窗口模式背景显示()
    {
        if (背景 != null)
        {
            背景.SetActive(是窗口模式);
        }
    }

    /// <summary>
    /// A forced re-apply with 用户主动切换 false, so the layout is not reset, followed by a topmost
    /// resync.
    /// </summary>
    public void 强制重新应用窗口模式()
    {
        // 强制重新应用窗口模式
        应用窗口模式状态(true, false);
        同步窗口置顶状态();
    }

    /// <summary>
    /// Passing 用户主动切换 = true makes 应用窗口模式状态 reset the layout when entering window mode. It also
    /// always switches the display, even during the post-load protection period.
    /// </summary>
    public void 点击进入窗口模式()
    {
        声音.Instance.播放UI按钮(); // 播放按钮音效
        是窗口模式 = true;
        应用窗口模式状态(true, true);
        通知显示设置任务完成();
    }
    public void 点击进入透明模式()
    {
        声音.Instance.播放UI按钮(); // 播放按钮音效
        是窗口模式 = false;
        应用窗口模式状态(true, true);
        通知显示设置任务完成();
    }



    /// <summary>
    /// The check mark's current active state decides the new value. The local 存档 and its 系统存档 must
    /// exist, because they are written without null checks.
    /// </summary>
    public void 点击置顶()
    {
        声音.Instance.播放UI按钮(); // 播放按钮音效
        if (置顶_勾.activeSelf)
        {
            置顶_勾.SetActive(false);
            this.存档.系统存档.始终置顶 = false;
        }
        else
        {
            置顶_勾.SetActive(true);
            this.存档.系统存档.始终置顶 = true;
        }

        // 重新应用窗口置顶状态
        同步窗口置顶状态();

        // 切换显示器
        切换.切换当前显示器();

        层级.Instance.存档.保存游戏();
    }


    /// <summary>
    /// Changes the flag only in memory; nothing is saved here.
    /// </summary>
    public void 点击允许拖拽场景()
    {
        声音.Instance.播放UI按钮(); // 播放按钮音效
        允许拖拽场景 = !允许拖拽场景;
        刷新页面();
    }

    public void 点击显示伤害数字()
    {
        声音.Instance.播放UI按钮(); // 播放按钮音效
        显示伤害数字 = !显示伤害数字;
        刷新页面();
        通知显示设置任务完成();
    }

    /// <summary>
    /// Toggles effect blocking. 应用运行时开关(true) pushes the change to existing effects before the
    /// value is stored and the game is saved.
    /// </summary>
    public void Click_屏蔽特效()
    {
        声音.Instance.播放UI按钮();
        屏蔽特效 = !屏蔽特效;
        应用运行时开关(true);
        if (this.存档 != null && this.存档.系统存档 != null)
        {
            this.存档.系统存档.屏蔽特效 = 屏蔽特效;
        }
        if (层级.Instance != null && 层级.Instance.存档 != null)
        {
            层级.Instance.存档.保存游戏();
        }
        刷新页面();
        通知显示设置任务完成();
    }

    /// <summary>
    /// Toggles the legendary-boss shake flag, with the same steps as Click_屏蔽特效. Note that the
    /// global shake sync inside 应用运行时开关 only runs when shaking is being disabled.
    /// </summary>
    public void Click_禁用传奇BOSS震动()
    {
        声音.Instance.播放UI按钮();
        禁用传奇BOSS震动 = !禁用传奇BOSS震动;
        应用运行时开关(true);
        if (this.存档 != null && this.存档.系统存档 != null)
        {
            this.存档.系统存档.禁用传奇BOSS震动 = 禁用传奇BOSS震动;
        }
        if (层级.Instance != null && 层级.Instance.存档 != null)
        {
            层级.Instance.存档.保存游戏();
        }
        刷新页面();
    }

    /// <summary>
    /// Copies the instance toggles into the statics, noting whether each one changed. With false
    /// the method stops after the copy; with true it resyncs only what changed.
    /// </summary>
    public void 应用运行时开关(bool 触发运行时同步 = false)
    {
        bool 特效状态变化 = 特效已屏蔽 != 屏蔽特效;
        bool 震屏状态变化 = 传奇BOSS震动已禁用 != 禁用传奇BOSS震动;
        特效已屏蔽 = 屏蔽特效;
        传奇BOSS震动已禁用 = 禁用传奇BOSS震动;

        if (!触发运行时同步)
        {
            return;
        }

        if (特效状态变化)
        {
            try
            {
                特效屏蔽工具.同步全部();
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[设置UI] 同步特效屏蔽失败: {ex.Message}");
            }
        }

        // The boss shake sync runs only when the flag changed and is now true. Re-enabling shaking
        // just updates the static flag.
        if (!震屏状态变化 || !禁用传奇BOSS震动)
        {
            return;
        }

        try
        {
            传奇BOSS基类.同步全局震屏设置();
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"[设置UI] 同步传奇BOSS震动设置失败: {ex.Message}");
        }
    }

    /// <summary>
    /// Clears old keys and tells GlobalInput that capture has started. Update does the actual
    /// capture.
    /// </summary>
    public void 开始捕获老板键()
    {
        正在捕获老板键 = true;
        当前按键列表.Clear();

        // 设置GlobalInput的老板键捕获状态
        if (监听 != null)
        {
            监听.设置老板键捕获状态(true);
        }
    }

    /// <summary>
    /// Restores 允许老板键 0.3 seconds after capture ends, since Update sets it to false at that moment.
    /// </summary>
    public IEnumerator 延迟允许()
    {
        yield return new WaitForSeconds(0.3f);
        允许老板键 = true;
    }

    void Update()
    {
        if (正在捕获老板键)
        {
            老板键文本.color = Color.red;
            if (老板键文本 != null)
            {
                老板键文本.text = GetBossKeyCaptureText();
            }

            // 捕获按键组合
            foreach (KeyCode key in 所有按键缓存)
            {
                // 只记录按下的键，不消费输入
                if (Input.GetKeyDown(key) && !当前按键列表.Contains(key))
                {
                    int 临时虚拟码 = 转换老板键虚拟键码(key);
                    Debug.Log($"[老板键设置] 捕获按键: {key} -> vkCode={临时虚拟码} (0x{临时虚拟码:X})");
                    当前按键列表.Add(key);
                }
                else if (Input.GetKeyUp(key) && 当前按键列表.Contains(key))
                {
                    当前按键列表.Remove(key);
                }
            }

            // 捕获完成条件：已按住两个键且本帧没有新的按键
            if (当前按键列表.Count == 2 && !Input.anyKeyDown)
            {
                // 立即验证是否为有效的老板键组合
                int 临时键1 = 转换老板键虚拟键码(当前按键列表[0]);
                int 临时键2 = 转换老板键虚拟键码(当前按键列表[1]);

                Debug.Log($"[老板键设置] 最终保存组合: {当前按键列表[0]}+{当前按键列表[1]} -> vkCode {临时键1}+{临时键2}");

                // A combination is rejected if either key maps to 0 or both map to the same code,
                // such as Return and KeypadEnter (both 0x0D). Capture still ends, and the previous
                // boss key is kept.
                if (临时键1 > 0 && 临时键2 > 0 && 临时键1 != 临时键2)
                {
                    // 有效组合，立即保存
                    老板键组合 = 当前按键列表[0].ToString() + "+" + 当前按键列表[1].ToString();
                    监听1 = 临时键1;
                    监听2 = 临时键2;

                    if (监听 != null)
                    {
                        监听.记录快捷1 = 监听1;
                        监听.记录快捷2 = 监听2;
                        监听.重置老板键检测状态(0.35f);
                    }
                }

                // 停止捕获
                正在捕获老板键 = false;
                允许老板键 = false;

                // 停止捕获时通知GlobalInput
                if (监听 != null)
                {
                    监听.设置老板键捕获状态(false);
                }

                StartCoroutine(延迟允许());
                刷新页面();
            }
            return;
        }
        老板键文本.color = Color.white;
    }

    /// <summary>
    /// Cancels any capture in progress, both here and in GlobalInput, and saves. This needs
    /// 层级.Instance.存档 to be non-null.
    /// </summary>
    void OnDisable()
    {
        正在捕获老板键 = false;
        当前按键列表.Clear();

        // 窗口关闭时确保老板键捕获状态被重置
        if (监听 != null)
        {
            监听.设置老板键捕获状态(false);
        }

        // 禁用时保存存档
        if (层级.Instance != null)
        {
            层级.Instance.存档.保存游戏();
        }
    }

    /// <summary>
    /// Every tab icon is reset first, so exactly one icon is highlighted for a known 状态.
    /// </summary>
    public void 刷新菜单颜色()
    {
        显示.sprite = 未选中材质;
        系统.sprite = 未选中材质;
        声音图标.sprite = 未选中材质;
        switch (状态)
        {
            case 设置状态.显示:
                显示.sprite = 选中材质;
                break;
            case 设置状态.声音:
                声音图标.sprite = 选中材质;
                break;
            case 设置状态.系统:
                系统.sprite = 选中材质;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// 完全显示 shows trees and terrain. 隐藏树木 hides only the trees. 隐藏场景 hides both and activates 锚点.
    /// Any other value leaves the renderers as they are.
    /// </summary>
    public void 隐藏环境()
    {
        switch (显示设置)
        {
            case 显示模式.完全显示:
                显示树木();
                显示场景();
                锚点.SetActive(false);
                break;
            case 显示模式.隐藏树木:
                显示场景();
                隐藏树木();
                锚点.SetActive(false);
                break;
            case 显示模式.隐藏场景:
                隐藏树木();
                隐藏场景();
                锚点.SetActive(true);
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Trees are toggled through their SpriteRenderers, including those on inactive children, so
    /// objects activated later keep the chosen state. Terrain is toggled through every Renderer
    /// type.
    /// </summary>
    void 显示树木()
    {
        foreach (GameObject 树木 in 树木层)
        {
            if (树木 == null) continue;
            SpriteRenderer[] 子物体 = 树木.GetComponentsInChildren<SpriteRenderer>(true);
            foreach (SpriteRenderer renderer in 子物体)
            {
                renderer.enabled = true;
            }
        }
    }
    void 隐藏树木()
    {
        foreach (GameObject 树木 in 树木层)
        {
            if (树木 == null) continue;
            SpriteRenderer[] 子物体 = 树木.GetComponentsInChildren<SpriteRenderer>(true);
            foreach (SpriteRenderer renderer in 子物体)
            {
                renderer.enabled = false;
            }
        }
    }
    void 显示场景()
    {
        foreach (GameObject 地形 in 地形层)
        {
            if (地形 == null) continue;
            Renderer[] 渲染器 = 地形.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < 渲染器.Length; i++)
            {
                if (渲染器[i] != null)
                    渲染器[i].enabled = true;
            }
        }
    }
    void 隐藏场景()
    {
        foreach (GameObject 地形 in 地形层)
        {
            if (地形 == null) continue;
            Renderer[] 渲染器 = 地形.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < 渲染器.Length; i++)
            {
                if (渲染器[i] != null)
                    渲染器[i].enabled = false;
            }
        }
    }

    /// <summary>
    /// The topmost state comes from the local save. The method does nothing when the transparency
    /// helper, the save or 系统存档 is missing.
    /// </summary>
    private void 同步窗口置顶状态()
    {
        if (透明 == null || 存档 == null || 存档.系统存档 == null)
        {
            return;
        }

        透明.设置置顶状态(存档.系统存档.始终置顶);
    }

    /// <summary>
    /// Resets scene and UI scale to 1, sets the display mode to full display and switches the
    /// display. It then puts panels back at fixed default positions, realigns the scene to the
    /// taskbar and saves. Besides the button, 应用窗口模式状态 also calls it when the user switches to
    /// window mode.
    /// </summary>
    public void Click_还原布局()
    {
        缩放层.localScale = new UnityEngine.Vector3(1, 1, 1);
        缩放控件.value = 1;
        场景缩放 = 1f;
        UI缩放 = 1f;
        if (UI缩放控件 != null) UI缩放控件.SetValueWithoutNotify(1f);
        应用UI缩放();

        // 重置显示模式为完全显示
        显示设置 = 显示模式.完全显示;
        隐藏环境();

        // 重置显示器
        切换.切换当前显示器();
        // Zeroes the position directly instead of using the offset arithmetic in 拖拽缩放.
        缩放层.localPosition = new UnityEngine.Vector3(0, 0, 0);
        UnityEngine.Vector3 控件默认坐标 = new UnityEngine.Vector3(745f, -152f, 0);
        UnityEngine.Vector3 角色框默认坐标 = new UnityEngine.Vector3(-739f, 0f, 0);
        // 设备切换后原坐标可能已超出新屏幕，必须钳制到可视范围内
        if (ScreenAdapter.Instance != null)
        {
            控件默认坐标 = ScreenAdapter.Instance.钳制UI坐标(控件默认坐标, 2f);
            角色框默认坐标 = ScreenAdapter.Instance.钳制UI坐标(角色框默认坐标, 2f);
        }
        this.控件.localPosition = 控件默认坐标;
        角色父级.localPosition = 角色框默认坐标;

        // 同步角色框父级坐标
        if (角色父级.GetComponent<角色框父级>() != null)
        {
            角色父级.GetComponent<角色框父级>().角色框父级坐标 = 角色框默认坐标;
        }

        // 恢复战场拖拽 - 重置到默认位置
        if (this.存档.拖拽场景 != null)
        {
            this.存档.拖拽场景.最后坐标 = new UnityEngine.Vector3(0f, 0f, 0);
            this.存档.拖拽场景.刷新坐标();
        }

        // 恢复单独角色属性框位置
        层级.Instance.单独角色属性框.GetComponent<RectTransform>().anchoredPosition = new UnityEngine.Vector2(-266f, 40f);

        // 恢复UI尺寸
        层级.Instance.冒险UI.GetComponent<RectTransform>().localScale = new UnityEngine.Vector3(1f, 1f, 1f);

        // 重置为默认UI坐标
        层级.Instance.招募UI.GetComponent<RectTransform>().anchoredPosition = new UnityEngine.Vector3(0f, 45f, 0f);
        层级.Instance.地图UI.GetComponent<RectTransform>().anchoredPosition = new UnityEngine.Vector3(0f, 0f, 0f);
        层级.Instance.背包.GetComponent<RectTransform>().anchoredPosition = new UnityEngine.Vector3(410f, 0f, 0f);
        层级.Instance.设置UI.GetComponent<RectTransform>().anchoredPosition = new UnityEngine.Vector3(0f, 0f, 0f);
        层级.Instance.队伍管理ui.GetComponent<RectTransform>().anchoredPosition = new UnityEngine.Vector3(303f, 37.4f, 0f);
        单独升级.GetComponent<RectTransform>().anchoredPosition = new UnityEngine.Vector3(0f, 0f, 0f);


        // 还原布局时重置锚点，使场景下边框与任务栏顶部对齐
        对齐场景到任务栏();

        层级.Instance.存档.保存游戏();
    }

    /// <summary>
    /// Reads the desktop work area through Win32 SystemParametersInfo(SPI_GETWORKAREA) and takes
    /// the taskbar height as screen height minus work-area height. For example, 1080 − 1040 = 40,
    /// so the screen point (width/2, 40) is converted to world space. The drag position is then
    /// moved by the vertical gap between that point and 场景锚点. Any exception is swallowed.
    /// </summary>
    public void 对齐场景到任务栏()
    {
        if (场景锚点 == null || this.存档.拖拽场景 == null) return;
        try
        {
            RECT rect;
            rect = new RECT();
            if (SystemParametersInfo(SPI_GETWORKAREA, 0, ref rect, 0))
            {
                int 屏幕高度 = Screen.currentResolution.height;
                int 工作区高度 = rect.Bottom - rect.Top;
                int 任务栏高度 = 屏幕高度 - 工作区高度;
                float 锚点世界Y = 场景锚点.transform.position.y;
                Vector3 工作区底世界 = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2f, 任务栏高度, 0));
                float 差值 = 工作区底世界.y - 锚点世界Y;
                Vector3 拖拽坐标 = this.存档.拖拽场景.最后坐标;
                this.存档.拖拽场景.最后坐标 = new Vector3(拖拽坐标.x, 拖拽坐标.y + 差值, 拖拽坐标.z);
                this.存档.拖拽场景.刷新坐标();
            }
        }
        catch { }
    }

    [DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
    private static extern bool SystemParametersInfo(int uAction, int uParam, ref RECT lpvParam, int fuWinIni);

    /// <summary>
    /// Four ints in the same order as the Win32 RECT structure, filled by reference by
    /// SystemParametersInfo.
    /// </summary>
    private struct RECT
    {
        public int Left, Top, Right, Bottom;
    }

    public enum 显示模式
    {
        完全显示 = 0,
        隐藏树木 = 1,
        隐藏场景 = 2,
    }

    public enum 设置状态
    {
        显示 = 0,
        声音 = 1,
        系统 = 2,
    }

    /// <summary>
    /// Rebuilds the panel the way 刷新页面 does. It also sets the UI scale slider silently, applies
    /// volume and switches the display, but it does not sync the window-mode background.
    /// </summary>
    public void 初始化页面()
    {
        刷新菜单颜色();
        显示UI.SetActive(状态 == 设置状态.显示);
        声音UI.SetActive(状态 == 设置状态.声音);
        系统UI.SetActive(状态 == 设置状态.系统);
        完整显示_勾.SetActive(显示设置 == 显示模式.完全显示);
        隐藏树木_勾.SetActive(显示设置 == 显示模式.隐藏树木);
        隐藏场景_勾.SetActive(显示设置 == 显示模式.隐藏场景);
        缩放控件.value = 场景缩放;
        if (UI缩放控件 != null) UI缩放控件.SetValueWithoutNotify(UI缩放);
        音效音量控件.SetValueWithoutNotify(音效音量);
        BGM音量控件.SetValueWithoutNotify(BGM音量);

        // 应用音量设置
        if (声音.Instance != null)
        {
            声音.Instance.应用音量设置();
        }
        隐藏时静音_勾.SetActive(隐藏后静音);
        老板键文本.text = GetBossKeyDisplayText();
        置顶_勾.SetActive(存档.系统存档.始终置顶);
        允许拖拽场景_勾.SetActive(允许拖拽场景);
        显示伤害数字_勾.SetActive(显示伤害数字);
        if (屏蔽特效_勾 != null) 屏蔽特效_勾.SetActive(屏蔽特效);
        if (禁用传奇BOSS震动_勾 != null) 禁用传奇BOSS震动_勾.SetActive(禁用传奇BOSS震动);
        应用运行时开关(false);
        缩放层.localScale = new UnityEngine.Vector3(场景缩放, 场景缩放, 1);
        切换.切换当前显示器();
        隐藏环境();
    }
    /// <summary>
    /// All three unset forms produce the localized "not set" text, or "Not Set" when no translation
    /// is found.
    /// </summary>
    private string GetBossKeyDisplayText()
    {
        if (老板键组合 == BOSS_KEY_NOT_SET || string.IsNullOrEmpty(老板键组合) || 老板键组合 == "未设置")
        {
            string notSetText = LocalizationManager.GetTranslation("设置_未设置");
            if (!string.IsNullOrEmpty(notSetText))
            {
                return notSetText;
            }
            return "Not Set";
        }

        return 老板键组合;
    }

    /// <summary>
    /// When no translation is found, the hint falls back to the localization key text itself.
    /// </summary>
    private string GetBossKeyCaptureText()
    {
        string captureHint = LocalizationManager.GetTranslation("设置_老板键捕获提示");
        if (!string.IsNullOrEmpty(captureHint))
        {
            return captureHint;
        }
        return "设置_老板键捕获提示";
    }

    /// <summary>
    /// Expects exactly one '+'. Both names are trimmed and parsed with Enum.TryParse, which is
    /// case-sensitive in this overload. The result is valid only when both keys map to different
    /// non-zero codes.
    /// </summary>
    private bool 尝试从组合文本恢复老板键(out int 键1, out int 键2)
    {
        键1 = 0;
        键2 = 0;

        if (string.IsNullOrEmpty(老板键组合) || 老板键组合 == BOSS_KEY_NOT_SET || 老板键组合 == "未设置")
        {
            return false;
        }

        string[] 部分 = 老板键组合.Split(new[] { '+' });
        if (部分.Length != 2)
        {
            return false;
        }

        if (!Enum.TryParse(部分[0].Trim(), out KeyCode 临时按键1) || !Enum.TryParse(部分[1].Trim(), out KeyCode 临时按键2))
        {
            return false;
        }

        键1 = 转换老板键虚拟键码(临时按键1);
        键2 = 转换老板键虚拟键码(临时按键2);
        return 键1 > 0 && 键2 > 0 && 键1 != 键2;
    }

    /// <summary>
    /// Maps a Unity KeyCode to a Windows virtual-key code. Keys not handled here, such as mouse
    /// buttons, return 0, which the callers treat as invalid.
    /// </summary>
    private int 转换老板键虚拟键码(KeyCode key)
    {
        switch (key)
        {
            case KeyCode.LeftShift: return 0xA0;
            case KeyCode.RightShift: return 0xA1;
            case KeyCode.LeftControl: return 0xA2;
            case KeyCode.RightControl: return 0xA3;
            case KeyCode.LeftAlt: return 0xA4;
            case KeyCode.RightAlt: return 0xA5;
            case KeyCode.LeftWindows: return 0x5B;
            case KeyCode.RightWindows: return 0x5C;
            case KeyCode.Return:
            case KeyCode.KeypadEnter: return 0x0D;
            case KeyCode.Space: return 0x20;
            case KeyCode.Escape: return 0x1B;
            case KeyCode.Tab: return 0x09;
            case KeyCode.Backspace: return 0x08;
            case KeyCode.UpArrow: return 0x26;
            case KeyCode.DownArrow: return 0x28;
            case KeyCode.LeftArrow: return 0x25;
            case KeyCode.RightArrow: return 0x27;
            case KeyCode.Insert: return 0x2D;
            case KeyCode.Delete: return 0x2E;
            case KeyCode.Home: return 0x24;
            case KeyCode.End: return 0x23;
            case KeyCode.PageUp: return 0x21;
            case KeyCode.PageDown: return 0x22;
        }

        // Letters and digits map onto contiguous ranges. For example, C is 0x41 + 2 = 0x43, and
        // F15 is 0x70 + 14 = 0x7E.
        if (key >= KeyCode.A && key <= KeyCode.Z)
            return 0x41 + ((int)key - (int)KeyCode.A);

        if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9)
            return 0x30 + ((int)key - (int)KeyCode.Alpha0);

        if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9)
            return 0x60 + ((int)key - (int)KeyCode.Keypad0);

        if (key >= KeyCode.F1 && key <= KeyCode.F15)
            return 0x70 + ((int)key - (int)KeyCode.F1);

        // Punctuation keys use the standard Windows OEM virtual-key values.
        switch (key)
        {
            case KeyCode.Minus: return 189;
            case KeyCode.Equals: return 187;
            case KeyCode.LeftBracket: return 219;
            case KeyCode.RightBracket: return 221;
            case KeyCode.Backslash: return 220;
            case KeyCode.Semicolon: return 186;
            case KeyCode.Quote: return 222;
            case KeyCode.Comma: return 188;
            case KeyCode.Period: return 190;
            case KeyCode.Slash: return 191;
            case KeyCode.BackQuote: return 192;
            case KeyCode.CapsLock: return 20;
            case KeyCode.ScrollLock: return 145;
            case KeyCode.Numlock: return 144;
            case KeyCode.Pause: return 19;
            case KeyCode.Print: return 42;
            default: return 0;
        }
    }


    /// <summary>
    /// Rebuilds every widget from the fields. The local 存档 and 系统存档 must exist, because they are
    /// read without null checks.
    /// </summary>
    public void 刷新页面()
    {
        刷新菜单颜色();
        显示UI.SetActive(状态 == 设置状态.显示);
        声音UI.SetActive(状态 == 设置状态.声音);
        系统UI.SetActive(状态 == 设置状态.系统);
        完整显示_勾.SetActive(显示设置 == 显示模式.完全显示);
        隐藏树木_勾.SetActive(显示设置 == 显示模式.隐藏树木);
        隐藏场景_勾.SetActive(显示设置 == 显示模式.隐藏场景);
        缩放控件.value = 场景缩放;
        音效音量控件.SetValueWithoutNotify(音效音量);
        BGM音量控件.SetValueWithoutNotify(BGM音量);
        隐藏时静音_勾.SetActive(隐藏后静音);
        老板键文本.text = GetBossKeyDisplayText();
        置顶_勾.SetActive(存档.系统存档.始终置顶);
        允许拖拽场景_勾.SetActive(允许拖拽场景);
        显示伤害数字_勾.SetActive(显示伤害数字);
        if (屏蔽特效_勾 != null) 屏蔽特效_勾.SetActive(屏蔽特效);
        if (禁用传奇BOSS震动_勾 != null) 禁用传奇BOSS震动_勾.SetActive(禁用传奇BOSS震动);
        应用运行时开关(false);
        缩放层.localScale = new UnityEngine.Vector3(场景缩放, 场景缩放, 1);
        隐藏环境();

        // 同步背景显示状态（确保窗口模式正确）
        同步窗口模式背景显示();
    }

    /// <summary>
    /// Guards against early or redundant calls. Before the first run, non-forced calls in the first
    /// 0.2 seconds are skipped, and non-forced calls are also skipped when the mode is unchanged or
    /// less than 1 second has passed.
    /// </summary>
    private void 应用窗口模式状态(bool 强制 = false, bool 用户主动切换 = false)
    {
        // 防止游戏启动早期调用系统API导致闪退
        if (!已初始化显示模式 && Time.realtimeSinceStartup <= 0.2f && !强制)
        {
            return;
        }

        if (!强制 && 已应用窗口模式 == 是窗口模式)
        {
            return; // 模式未改变，跳过
        }

        // 游戏启动后1秒内不应用窗口模式（避免闪退）
        if (!强制 && Time.realtimeSinceStartup < 1f)
        {
            return;
        }

        bool 已在读档保护期 = false;
        try
        {
            // While the save reports its post-load protection period (argument 8f), the display
            // switch below is skipped unless the change came from the user.
            已在读档保护期 = 存档.处于读档后性能保护期(8f);
        }
        catch { }

        同步窗口模式背景显示();

        if (是窗口模式)
        {
            // 进入窗口模式

            int 宽度 = Screen.currentResolution.width;
            int 高度 = Screen.currentResolution.height;

            // 计算窗口大小：优先1920x1080，大于1920x1080则最大1920x1080
            int 窗口宽度 = 宽度 >= 1920 ? 1920 : 宽度;
            int 窗口高度 = 高度 >= 1080 ? 1080 : 高度;

            if (用户主动切换)
            {
                // The layout is reset before the resolution changes, and only when the user chose
                // window mode.
                Click_还原布局();
            }

            Screen.SetResolution(窗口宽度, 窗口高度, FullScreenMode.Windowed);

            if (透明 != null)
            {
                透明.进入窗口模式();
            }
        }
        else
        {
            // 进入透明模式 - 强制无边框全屏
            int 宽度 = Screen.currentResolution.width;
            int 高度 = Screen.currentResolution.height;
            // Transparent mode uses borderless full-screen at the monitor's current resolution.
            Screen.SetResolution(宽度, 高度, FullScreenMode.FullScreenWindow);

            if (透明 != null)
            {
                透明.退出窗口模式();
            }
        }

        // 重新计算窗口位置并切换显示器
        if (切换 != null)
        {
            if (用户主动切换 || !已在读档保护期)
            {
                切换.切换当前显示器();
            }
        }

        // 应用窗口置顶设置
        同步窗口置顶状态();

        // Records the applied mode, so later non-forced calls can skip when nothing changed.
        已应用窗口模式 = 是窗口模式;
        已初始化显示模式 = true;
    }

}
