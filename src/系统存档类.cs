/// <summary>
/// Serializable system settings: audio volumes, display and window options, boss-key and scale
/// values, and the next character ID to hand out.
/// </summary>
[System.Serializable]
public class 系统存档类{

    // 音频设置
    public float BGM音量 = 0.5f;
    public float 音效音量 = 0.5f;

    // 显示设置
    public 设置UI.显示模式 显示设置;
    public bool 始终置顶;
    public bool 屏蔽特效;
    public bool 禁用传奇BOSS震动;

    // 窗口订制设置
    public bool 隐藏后静音 = true;
    public string 老板键组合 = "__NOT_SET__"; // 首次运行后台初始化默认快捷键，并保留用户后续自定义值
    public bool 允许拖拽场景 = true;
    public bool 显示伤害数字 = true;
    public bool 允许老板键 = true;
    public float 场景缩放 = 1f; // 场景缩放倍数（0.5-2.5）
    public float UI缩放 = 1f; // UI缩放倍数（0.5-2.5）
    public int 下一个角色ID = 1; // 角色ID计数器，用于生成稳定的角色ID

    // 其他系统设置
    public int 当前屏幕序号;
    public int 监听1;
    public int 监听2;
    public bool 是窗口模式; // true=开启窗口模式，false=非窗口模式
    public int 窗口配置版本; // 旧存档缺省为0，第一次升级时初始化启动框窗口默认值
}
