using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Shows a "skin effect" label for a character whose skin or transmog carries an effect. Hovering
/// the label fills a shared tooltip with that effect's name and description. 刷新 toggles the label's
/// own GameObject from the effect type. Hover reads the character from 单独角色属性框 and writes into the
/// 通用UI/提示框 object, whose references are cached in static fields after the first successful lookup.
/// </summary>
public class 皮肤特效UI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public static 皮肤特效UI Instance { get; private set; }

    private TextMeshProUGUI _标签文本;
    /// <summary>
    /// Guards so Instance and the label text are set up once per component.
    /// </summary>
    private bool _已初始化;

    /// <summary>
    /// These static references are shared by every instance and outlive any single label.
    /// </summary>
    private static GameObject _提示框;
    private static TextMeshProUGUI _名字;
    private static TextMeshProUGUI _描述;
    private static 一段时间后隐藏 _自动隐藏;

    private void Awake()
    {
        初始化组件();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void 初始化组件()
    {
        if (_已初始化)
        {
            return;
        }

        // Set here, so the most recently initialized label becomes Instance. OnDestroy clears it
        // only if it is still this one.
        Instance = this;

        Transform labelTransform = transform.Find("Text (TMP)");
        // Prefers a direct child named "Text (TMP)"; otherwise it takes the first TMP text in the
        // children, inactive ones included.
        _标签文本 = labelTransform != null
            ? labelTransform.GetComponent<TextMeshProUGUI>()
            : GetComponentInChildren<TextMeshProUGUI>(true);

        if (_标签文本 != null && string.IsNullOrEmpty(_标签文本.text))
        {
            _标签文本.text = "皮肤特效";
        }

        _已初始化 = true;
    }

    public void 刷新(character 角色)
    {
        // 刷新 can run before Awake on an inactive object, so initialization is ensured here too.
        初始化组件();
        bool 显示 = 角色穿着有效果皮肤(角色);
        // SetActive is called only when the state actually changes.
        if (gameObject.activeSelf != 显示)
        {
            gameObject.SetActive(显示);
        }
    }

    public static bool 角色穿着有效果皮肤(character 角色)
    {
        return 获取当前幻化效果类型(角色) != 幻化效果类型.无;
    }

    // 使用幻化时优先用当前幻化查找器配置的效果类型；
    // 否则按角色自身的皮肤解析效果类型。
    private static 幻化效果类型 获取当前幻化效果类型(character 角色)
    {
        if (角色 == null)
        {
            return 幻化效果类型.无;
        }

        // A transmog's effect is used only when it is found and not 无. Otherwise the skin-based
        // lookup in 幻化效果辅助 decides.
        if (角色.使用幻化 && !string.IsNullOrEmpty(角色.当前幻化ID))
        {
            幻化base 幻化 = 幻化管理器.Instance != null
                ? 幻化管理器.Instance.查找幻化(角色.当前幻化ID)
                : null;
            if (幻化 != null && 幻化.效果类型 != 幻化效果类型.无)
            {
                return 幻化.效果类型;
            }
        }

        return 幻化效果辅助.获取幻化效果类型(角色);
    }

    // 获取当前生效的幻化实例（查找器配置）：优先用角色上的使用中幻化，
    // 其次用层级当前（可切换）的角色存档状态。无幻化时返回 null。
    private static 幻化base 获取当前幻化(character 角色)
    {
        if (角色 == null)
        {
            return null;
        }

        string 幻化ID = null;
        if (角色.使用幻化 && !string.IsNullOrEmpty(角色.当前幻化ID))
        {
            幻化ID = 角色.当前幻化ID;
        }
        else
        {
            // Unlike 获取当前幻化效果类型, this falls back to the character's save record, looked up by
            // Cname, when the character itself has no active transmog.
            角色存档 存档 = 层级.Instance != null && 层级.Instance.存档 != null
                ? 层级.Instance.存档.获取角色存档(角色.Cname)
                : null;
            if (存档 != null && 存档.使用幻化 && !string.IsNullOrEmpty(存档.当前幻化ID))
            {
                幻化ID = 存档.当前幻化ID;
            }
        }

        if (string.IsNullOrEmpty(幻化ID))
        {
            return null;
        }

        return 幻化管理器.Instance != null ? 幻化管理器.Instance.查找幻化(幻化ID) : null;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        character 角色 = 获取面板角色();
        幻化效果类型 效果 = 获取当前幻化效果类型(角色);
        // With no effect, hovering shows nothing.
        if (效果 == 幻化效果类型.无)
        {
            return;
        }

        显示提示(获取当前幻化(角色), 效果);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        隐藏提示();
    }

    private void OnDisable()
    {
        隐藏提示();
    }

    private static character 获取面板角色()
    {
        if (层级.Instance == null || 层级.Instance.单独角色属性框 == null)
        {
            return null;
        }

        return 层级.Instance.单独角色属性框.对应角色;
    }

    private static bool 解析提示框()
    {
        if (_提示框 != null)
        {
            return true;
        }

        // GameObject.Find only finds active objects, so 通用UI must be active for the first lookup
        // to succeed.
        GameObject 通用UI = GameObject.Find("通用UI");
        Transform 提示框 = 通用UI != null ? 通用UI.transform.Find("提示框") : null;
        // The tooltip needs at least two children: child 0 for the name and child 1 for the
        // description.
        if (提示框 == null || 提示框.childCount < 2)
        {
            return false;
        }

        _提示框 = 提示框.gameObject;
        _名字 = 提示框.GetChild(0).GetComponent<TextMeshProUGUI>();
        _描述 = 提示框.GetChild(1).GetComponent<TextMeshProUGUI>();
        _自动隐藏 = 提示框.GetComponent<一段时间后隐藏>();
        return _名字 != null && _描述 != null;
    }

    // 悬浮提示使用幻化实例（查找器配置）的本地化名称与描述；
    // 无描述时退回到效果类型对应的描述文本。
    private static void 显示提示(幻化base 幻化, 幻化效果类型 效果)
    {
        if (!解析提示框())
        {
            return;
        }

        string 名称 = 幻化 != null ? 幻化.获取显示名称文本() : string.Empty;
        string 描述 = 幻化 != null ? 幻化.获取显示描述文本() : string.Empty;
        // With no transmog or an empty description, the effect type's description key is used
        // instead.
        if (string.IsNullOrEmpty(描述))
        {
            string 描述Key = 幻化base.获取效果描述Key(效果);
            if (!string.IsNullOrEmpty(描述Key))
            {
                string 翻译 = LocalizationManager.GetTranslation(描述Key, true, 0, true, false, null, null, true);
                // The translation is used when it is non-empty and differs from the key; otherwise
                // the raw key is shown.
                描述 = !string.IsNullOrEmpty(翻译) && 翻译 != 描述Key ? 翻译 : 描述Key;
            }
        }

        _名字.text = 名称;
        _描述.text = 描述;
        _提示框.SetActive(true);
    }

    private static void 隐藏提示()
    {
        // Runs on pointer exit and on disable, so the tooltip does not stay open after the label
        // is hidden.
        if (_提示框 != null && _提示框.activeSelf)
        {
            _提示框.SetActive(false);
        }
    }
}
