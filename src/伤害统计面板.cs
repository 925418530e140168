/*
 * Shows per-character damage readouts for a training stake (木桩) and keeps them current. 设置木桩 binds
 * a stake, links it back to this panel, wipes its old data and builds one 角色伤害统计项 per character
 * under 层级.Instance.玩家层. Update then runs 刷新伤害统计 every 0.5 s, which first adds items for
 * characters that have joined the player layer and then redraws each item. Closing the panel
 * destroys the items and the stake, hides the health bar and re-enables monster spawning.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class 伤害统计面板 : MonoBehaviour
{
    [Header("容器和预制体")]
    public Transform 角色统计容器;
    public GameObject 角色伤害统计项预制体;
    public GameObject 技能伤害项预制体;

    [Header("按钮")]
    public Button 清空按钮;
    public Button 关闭按钮;

    [Header("木桩引用")]
    public 木桩 当前木桩;

    private List<角色伤害统计项> 角色统计项列表 = new List<角色伤害统计项>();
    private float 刷新计时器 = 0f;
    private const float 刷新间隔 = 0.5f;

    private void Start()
    {
        // 绑定按钮事件
        if (清空按钮 != null)
        {
            清空按钮.onClick.AddListener(点击清空);
        }

        if (关闭按钮 != null)
        {
            关闭按钮.onClick.AddListener(点击关闭);
        }
    }

    private void Update()
    {
        // 每0.5秒刷新一次显示
        刷新计时器 += Time.deltaTime;
        if (刷新计时器 >= 刷新间隔)
        {
            // Reset to zero instead of subtracting the interval, so time past 0.5 s in the
            // crossing frame is not carried over.
            刷新计时器 = 0;
            刷新伤害统计();
        }
    }

    // 设置当前木桩引用
    public void 设置木桩(木桩 木桩实例)
    {
        当前木桩 = 木桩实例;
        if (当前木桩 != null)
        {
            当前木桩.统计面板 = this;
            // 进入木桩模式时立刻清空桶, 避免刷新间隔内把旧桶数据显示到新木桩上
            当前木桩.清空统计();
        }

        // 重新初始化角色统计项
        初始化角色统计项();
        // Refresh at once instead of waiting for the next tick, so the new stake shows
        // immediately.
        刷新伤害统计();
    }

    // 初始化玩家列表中所有角色的伤害统计项
    private void 初始化角色统计项()
    {
        // 清空现有的统计项
        清空所有统计项();

        // 获取玩家层中的所有角色
        if (层级.Instance == null || 层级.Instance.玩家层 == null)
        {
            return;
        }

        // 为每个玩家创建统计项
        if (角色统计容器 == null || 角色伤害统计项预制体 == null)
        {
            return;
        }

        // Only direct children of the player layer are scanned; those without a character
        // component are skipped.
        foreach (Transform 角色Transform in 层级.Instance.玩家层)
        {
            character 角色组件 = 角色Transform.GetComponent<character>();
            if (角色组件 == null) continue;

            GameObject 新统计项 = Instantiate(角色伤害统计项预制体, 角色统计容器);
            角色伤害统计项 统计项组件 = 新统计项.GetComponent<角色伤害统计项>();

            if (统计项组件 != null)
            {
                统计项组件.初始化(角色组件, 当前木桩, 技能伤害项预制体);
                角色统计项列表.Add(统计项组件);
            }
        }
    }

    // 刷新所有角色的伤害统计
    public void 刷新伤害统计()
    {
        // 先检查是否有新添加的角色
        检查并添加新角色();

        // 刷新所有统计项
        foreach (var 统计项 in 角色统计项列表)
        {
            // Destroyed items also compare equal to null in Unity, so stale entries are skipped
            // rather than redrawn.
            if (统计项 != null)
            {
                统计项.刷新显示();
            }
        }
    }

    // 已显示角色的缓存集合
    private readonly HashSet<character> _已有角色缓存 = new HashSet<character>();

    // 检查并添加新进入玩家层的角色
    private void 检查并添加新角色()
    {
        if (层级.Instance == null || 层级.Instance.玩家层 == null)
        {
            return;
        }

        if (角色统计容器 == null || 角色伤害统计项预制体 == null)
        {
            return;
        }

        // 获取当前已显示的角色列表
        _已有角色缓存.Clear();
        // The cache is rebuilt on every call, so a character still in the player layer whose item
        // was destroyed gets a fresh item.
        foreach (var 统计项 in 角色统计项列表)
        {
            if (统计项 != null && 统计项.获取绑定角色() != null)
            {
                _已有角色缓存.Add(统计项.获取绑定角色());
            }
        }

        // 遍历玩家层，添加新角色
        foreach (Transform 角色Transform in 层级.Instance.玩家层)
        {
            // Characters already in the cache are skipped, so repeated refreshes never create a
            // second item for one character.
            character 角色组件 = 角色Transform.GetComponent<character>();
            if (角色组件 == null) continue;

            // 检查角色是否已存在于统计列表中
            if (!_已有角色缓存.Contains(角色组件))
            {
                // 创建新的统计项
                GameObject 新统计项 = Instantiate(角色伤害统计项预制体, 角色统计容器);
                角色伤害统计项 统计项组件 = 新统计项.GetComponent<角色伤害统计项>();

                if (统计项组件 != null)
                {
                    统计项组件.初始化(角色组件, 当前木桩, 技能伤害项预制体);
                    角色统计项列表.Add(统计项组件);
                }
            }
        }
    }

    // 公开的方法供外部调用以刷新数据
    public void 刷新每五秒伤害()
    {
        刷新伤害统计();
    }

    // 按钮事件处理
    public void 点击清空()
    {
        // Stake data is cleared before the items' skill rows and the refresh, so the redraw reads
        // emptied data.
        声音.Instance?.播放UI按钮();
        // 清空木桩的伤害记录
        当前木桩?.清空统计();

        // 刷新所有统计项显示
        foreach (var 统计项 in 角色统计项列表)
        {
            统计项?.清空技能项();
        }

        刷新伤害统计();
    }

    // 按钮关闭点击
    public void 点击关闭()
    {
        声音.Instance?.播放UI按钮();
        // 清空所有统计项
        清空所有统计项();

        // 关闭伤害统计面板GameObject
        gameObject.SetActive(false);

        // 销毁木桩游戏对象，从场景中清除木桩
        if (当前木桩 != null)
        {
            // Nulling the field keeps a later OnEnable from rebuilding against the destroyed
            // stake.
            Destroy(当前木桩.gameObject);
            当前木桩 = null;
        }

        // 关闭血条，避免残留在游戏视野中
        if (GamePlay.Instance != null && GamePlay.Instance.血条 != null)
        {
            血条 血条脚本 = GamePlay.Instance.血条.GetComponent<血条>();
            if (血条脚本 != null)
            {
                血条脚本.角色 = null;
            }
            GamePlay.Instance.血条.SetActive(false);
            GamePlay.Instance.是BOSS战 = false;
        }

        // 恢复刷怪
        if (GamePlay.Instance != null && GamePlay.Instance.刷怪 != null)
        {
            GamePlay.Instance.刷怪.刷怪开关 = true;
        }
    }

    // 清空所有统计项
    private void 清空所有统计项()
    {
        foreach (var 统计项 in 角色统计项列表)
        {
            if (统计项 != null)
            {
                // Destroy takes effect at the end of the frame, but the list is cleared at once,
                // so nothing in it is refreshed again.
                Destroy(统计项.gameObject);
            }
        }
        角色统计项列表.Clear();
    }

    // 在打开面板时刷新数据
    private void OnEnable()
    {
        // 确保每次打开面板时都显示最新数据
        if (当前木桩 != null)
        {
            // 重新初始化角色统计项
            初始化角色统计项();
            // Nothing is rebuilt unless a stake is bound, so a panel enabled before 设置木桩 stays
            // empty until that call.
            刷新伤害统计();
        }
    }
}
