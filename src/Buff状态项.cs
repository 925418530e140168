/*
 * Shows one buff's icon and, while the pointer is over it, fills a single shared tooltip under
 * 通用UI with the localized name, stack count and remaining time. The tooltip and its texts are
 * found once and kept in static fields shared by all icons, and _当前悬停 records which icon owns the
 * tooltip so leaving or disabling another icon does not hide it. While hovered, Update refills the
 * text every 0.25 s of unscaled time and resets the auto-hide component's cdkey. 初始化 is called by
 * the display container on each refresh and rewrites the tooltip immediately when this icon owns
 * it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 挂在“Buff显示容器”下的单个Buff图标上：
/// 代表一个 Buff 实例；鼠标移到图标上时，把名字/层数/剩余时间填进【通用UI/提示框】并显示，
/// 同时重置提示框上[一段时间后隐藏]组件的计时。
/// </summary>
public class Buff状态项 : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Buff 当前Buff { get; private set; }

    private Image _图标;

    // 提示框相关缓存（全局共享：只有一个提示框，但多个图标）
    private static GameObject _提示框缓存;
    private static TextMeshProUGUI _名字缓存;
    private static TextMeshProUGUI _描述缓存;
    private static 一段时间后隐藏 _自动隐藏缓存;
    private static Buff状态项 _当前悬停;

    private bool _鼠标悬停;
    private float _刷新计时器;
    private const float 提示刷新间隔 = 0.25f;

    public void 初始化(Buff buff)
    {
        当前Buff = buff;

        if (_图标 == null)
        {
            _图标 = GetComponent<Image>();
        }

        if (_图标 != null)
        {
            Buff图标配置 配置 = Buff图标配置.获取配置();
            // Without a config asset this uses buff.icon, or a null sprite for a null buff.
            _图标.sprite = 配置 != null ? 配置.查找图标(buff) : (buff != null ? buff.icon : null);
        }

        if (_鼠标悬停 && _当前悬停 == this)
        {
            填充提示内容();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _鼠标悬停 = true;
        _当前悬停 = this;
        // Starting the timer at the interval makes the first Update refresh at once.
        _刷新计时器 = 提示刷新间隔;
        显示提示();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _鼠标悬停 = false;

        // Only the owning icon hides the tooltip; if another icon has already taken ownership, the
        // tooltip stays up.
        if (_当前悬停 == this)
        {
            _当前悬停 = null;
            隐藏提示();
        }
    }

    private void OnDisable()
    {
        // An icon hidden by the container while hovered never gets a pointer exit, so hover state
        // and ownership are cleared here.
        if (_鼠标悬停)
        {
            _鼠标悬停 = false;
            if (_当前悬停 == this)
            {
                _当前悬停 = null;
                隐藏提示();
            }
        }
    }

    private void Update()
    {
        if (!_鼠标悬停)
        {
            return;
        }

        _刷新计时器 += Time.unscaledDeltaTime;
        if (_刷新计时器 < 提示刷新间隔)
        {
            return;
        }

        _刷新计时器 = 0f;

        if (当前Buff == null)
        {
            隐藏提示();
        }
        else
        {
            填充提示内容();
            if (_自动隐藏缓存 != null)
            {
                _自动隐藏缓存.cdkey = 0f;
            }
        }
    }

    private void 显示提示()
    {
        if (当前Buff == null)
        {
            return;
        }

        if (!解析提示框())
        {
            return;
        }

        填充提示内容();

        if (!_提示框缓存.activeSelf)
        {
            _提示框缓存.SetActive(true);
            填充提示内容();
        }

        if (_自动隐藏缓存 != null)
        {
            _自动隐藏缓存.cdkey = 0f;
        }
    }

    private void 隐藏提示()
    {
        if (_提示框缓存 != null && _提示框缓存.activeSelf)
        {
            _提示框缓存.SetActive(false);
        }
    }

    /// <summary>
    /// 查找并缓存 通用UI/提示框 及其名字、描述文本；已缓存时直接返回。
    /// </summary>
    private static bool 解析提示框()
    {
        // The cache counts as ready only when all three references are set; otherwise the search
        // repeats on every show until it succeeds.
        if (_提示框缓存 != null && _名字缓存 != null && _描述缓存 != null)
        {
            return true;
        }

        GameObject 通用UI = GameObject.Find("通用UI");
        Transform 提示 = 通用UI != null ? 通用UI.transform.Find("提示框") : null;
        // At least two children are required, even when the named nodes exist.
        if (提示 == null || 提示.childCount < 2)
        {
            return false;
        }

        _提示框缓存 = 提示.gameObject;

        // 优先按节点名取，取不到再回退按顺序
        Transform 名字节点 = 提示.Find("名字");
        Transform 描述节点 = 提示.Find("描述");
        if (名字节点 == null && 提示.childCount > 0) 名字节点 = 提示.GetChild(0);
        if (描述节点 == null && 提示.childCount > 1) 描述节点 = 提示.GetChild(1);
        _名字缓存 = 名字节点 != null ? 名字节点.GetComponent<TextMeshProUGUI>() : null;
        _描述缓存 = 描述节点 != null ? 描述节点.GetComponent<TextMeshProUGUI>() : null;
        _自动隐藏缓存 = 提示.GetComponent<一段时间后隐藏>();

        // 提示框不拦截射线，避免遮挡图标导致收不到 Pointer Exit
        关闭射线阻挡(_提示框缓存.GetComponent<Graphic>());
        关闭射线阻挡(_名字缓存);
        关闭射线阻挡(_描述缓存);

        // Returns false when either text node lacks a TextMeshProUGUI, although the tooltip object
        // stays cached.
        return _名字缓存 != null && _描述缓存 != null;
    }

    private static void 关闭射线阻挡(Graphic 图形)
    {
        if (图形 != null)
        {
            图形.raycastTarget = false;
        }
    }

    private void 填充提示内容()
    {
        if (当前Buff == null || _名字缓存 == null || _描述缓存 == null)
        {
            return;
        }

        // 本地化：BUFF_名 / buff_名 / 技能_名 / 天赋_名，找不到则回退原名
        string 原Buff名 = !string.IsNullOrEmpty(当前Buff.buff名) ? 当前Buff.buff名 : 当前Buff.类型.ToString();
        float 剩余秒数 = Mathf.Max(0f, 当前Buff.剩余时间);

        string 层数模板 = I2.Loc.LocalizationManager.GetTranslation("通用_层数");
        string 剩余时间模板 = I2.Loc.LocalizationManager.GetTranslation("通用_剩余时间");
        // Fallback templates are used when a key has no translation; {0} receives the stack count
        // or the remaining seconds to one decimal, e.g. "剩余时间: 3.5s".
        if (string.IsNullOrEmpty(层数模板)) 层数模板 = "层数: {0}";
        if (string.IsNullOrEmpty(剩余时间模板)) 剩余时间模板 = "剩余时间: {0}s";

        string 描述 = string.Format(层数模板, 当前Buff.层数) + "\n"
            + string.Format(剩余时间模板, 剩余秒数.ToString("F1"));

        应用文本(_名字缓存, 本地化名称(原Buff名));
        应用文本(_描述缓存, 描述);
    }

    private static void 应用文本(TextMeshProUGUI tmp, string 内容)
    {
        if (tmp == null) return;
        tmp.SetText(内容 ?? string.Empty);
        // Forces the mesh to rebuild now, so the tooltip reflects the new text in this frame.
        tmp.ForceMeshUpdate(true, true);
    }

    private static string 本地化名称(string buff名)
    {
        if (string.IsNullOrEmpty(buff名)) return buff名;
        string[] 候选 =
        {
            "BUFF_" + buff名,
            "buff_" + buff名,
            "技能_" + buff名,
            "天赋_" + buff名,
        };
        foreach (string key in 候选)
        {
            string translation = I2.Loc.LocalizationManager.GetTranslation(key);
            // Candidates are tried in order, so for 燃烧 BUFF_燃烧 is tried first; a translation equal
            // to its key counts as missing.
            if (!string.IsNullOrEmpty(translation) && translation != key) return translation;
        }
        return buff名;
    }
}
