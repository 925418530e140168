/*
 * Greys out buttons and graphics and shows a hover tooltip on disabled buttons, for use while
 * 外域管理.是伊甸园场景 reports the battle screen's current scene. The static methods swap in a
 * caller-supplied greyscale material and turn off interactability. They store each object's
 * original material and ColorBlock in static dictionaries so a later call with 禁用 false can put
 * them back. Disabling a button also attaches this component, whose pointer handlers open the
 * tooltip box with localized text and hide it on exit or when the component is disabled.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class 伊甸园按钮禁用提示 : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public const string 本地化Key = "伊甸园_无法战斗提示";

    private const string 默认提示文本 = "伊甸园无法战斗，请更换副本";

    /// <summary>
    /// Originals are recorded only on the first disable of an object, so repeated disables never
    /// overwrite them with the greyscale material.
    /// </summary>
    private static readonly Dictionary<Button, Material> 原始材质 = new Dictionary<Button, Material>();

    private static readonly Dictionary<Button, ColorBlock> 原始颜色 = new Dictionary<Button, ColorBlock>();

    private static readonly Dictionary<Graphic, Material> 原始图形材质 = new Dictionary<Graphic, Material>();

    public GameObject 提示框对象;

    private static Button _主界面冒险按钮缓存;

    private GameObject _提示框缓存;

    private static string 取提示文本()
    {
        string translation = LocalizationManager.GetTranslation("伊甸园_无法战斗提示");
        // Falls back to the built-in text when the translation is blank or the lookup returns the
        // key itself, which is what happens when no translation exists.
        if (string.IsNullOrWhiteSpace(translation) || translation == "伊甸园_无法战斗提示")
        {
            return "伊甸园无法战斗，请更换副本";
        }
        return translation;
    }

    public static bool 当前副本为伊甸园()
    {
        // Without a hierarchy or battle screen this reports false, so callers will not grey
        // anything.
        if (层级.Instance == null || 层级.Instance.战斗画面 == null)
        {
            return false;
        }
        战斗画面 component = 层级.Instance.战斗画面.GetComponent<战斗画面>();
        return component != null && 外域管理.是伊甸园场景(component.当前场景);
    }

    public static void 设置按钮禁用(Button button, bool 禁用, Material 黑白材质, GameObject 提示框)
    {
        if (button == null)
        {
            return;
        }
        // targetGraphic may be null or a non-Image graphic; in that case the Image on the button's
        // own object is used instead.
        Image image = button.targetGraphic as Image;
        if (image == null)
        {
            image = button.GetComponent<Image>();
        }
        if (禁用)
        {
            if (image != null && !原始材质.ContainsKey(button))
            {
                原始材质[button] = image.material;
            }
            if (!原始颜色.ContainsKey(button))
            {
                原始颜色[button] = button.colors;
            }
            if (image != null && 黑白材质 != null)
            {
                image.material = 黑白材质;
            }
            ColorBlock colors = button.colors;
            // A white disabled tint leaves the button's colours untouched, so the greyscale
            // material alone shows the disabled look.
            colors.disabledColor = Color.white;
            button.colors = colors;
            button.interactable = false;
            // An existing component is reused; the tooltip box may be null, in which case 解析提示框
            // searches the scene when the pointer enters.
            伊甸园按钮禁用提示 伊甸园按钮禁用提示2 = button.GetComponent<伊甸园按钮禁用提示>();
            if (伊甸园按钮禁用提示2 == null)
            {
                伊甸园按钮禁用提示2 = button.gameObject.AddComponent<伊甸园按钮禁用提示>();
            }
            伊甸园按钮禁用提示2.提示框对象 = 提示框;
            return;
        }
        // Only values captured by an earlier disable are restored; for a button never disabled,
        // only interactable is set.
        if (image != null && 原始材质.TryGetValue(button, out var value))
        {
            image.material = value;
        }
        if (原始颜色.TryGetValue(button, out var value2))
        {
            button.colors = value2;
        }
        button.interactable = true;
    }

    public static void 设置图形禁用(Graphic 图形, bool 禁用, Material 黑白材质)
    {
        if (图形 != null)
        {
            if (禁用)
            {
                if (!原始图形材质.ContainsKey(图形))
                {
                    原始图形材质[图形] = 图形.material;
                }
                if (黑白材质 != null)
                {
                    图形.material = 黑白材质;
                }
            }
            else if (原始图形材质.TryGetValue(图形, out var value))
            {
                图形.material = value;
            }
        }
    }

    public static void 应用主界面冒险按钮(bool 禁用, Material 黑白材质, GameObject 提示框)
    {
        设置按钮禁用(查找主界面冒险按钮(), 禁用, 黑白材质, 提示框);
    }

    public static Button 查找主界面冒险按钮()
    {
        // Unity's == null is also true for a destroyed button, so a destroyed cached button
        // triggers a fresh search.
        if (_主界面冒险按钮缓存 != null)
        {
            return _主界面冒险按钮缓存;
        }
        Transform transform = ((层级.Instance != null && 层级.Instance.战斗画面 != null) ? 层级.Instance.战斗画面.transform : null);
        if (transform == null)
        {
            return null;
        }
        // Inactive children are included so the button is found even while its panel is hidden.
        Button[] componentsInChildren = transform.GetComponentsInChildren<Button>(includeInactive: true);
        foreach (Button button in componentsInChildren)
        {
            // Matching uses persistent onClick entries set up in the editor; listeners added from
            // code with AddListener are not counted.
            if (按钮绑定方法(button, "手动_进入地图按钮"))
            {
                _主界面冒险按钮缓存 = button;
                return button;
            }
        }
        return null;
    }

    private static bool 按钮绑定方法(Button 按钮, string 方法名)
    {
        if (按钮 == null || string.IsNullOrEmpty(方法名))
        {
            return false;
        }
        int persistentEventCount = 按钮.onClick.GetPersistentEventCount();
        for (int i = 0; i < persistentEventCount; i++)
        {
            if (按钮.onClick.GetPersistentMethodName(i) == 方法名)
            {
                return true;
            }
        }
        return false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // The tooltip only appears while the button is non-interactable, so a re-enabled button
        // stays silent.
        if (按钮处于禁用状态())
        {
            GameObject gameObject = 解析提示框();
            if (gameObject != null)
            {
                gameObject.SetActive(value: true);
                TextMeshProUGUI componentInChildren = gameObject.GetComponentInChildren<TextMeshProUGUI>(includeInactive: true);
                if (componentInChildren != null)
                {
                    componentInChildren.text = 取提示文本();
                }
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        收起提示框();
    }

    private void OnDisable()
    {
        收起提示框();
    }

    private bool 按钮处于禁用状态()
    {
        Button component = GetComponent<Button>();
        return component != null && !component.interactable;
    }

    private GameObject 解析提示框()
    {
        // Lookup order is: the assigned box, then the cached box, then a child of the 通用UI object.
        if (提示框对象 != null)
        {
            return 提示框对象;
        }
        if (_提示框缓存 != null)
        {
            return _提示框缓存;
        }
        GameObject gameObject = GameObject.Find("通用UI");
        if (gameObject != null)
        {
            Transform transform = gameObject.transform.Find("不能战斗提示框");
            if (transform != null)
            {
                _提示框缓存 = transform.gameObject;
                return _提示框缓存;
            }
        }
        // GameObject.Find only returns active objects, and this last-resort result is not cached.
        return GameObject.Find("不能战斗提示框");
    }

    private void 收起提示框()
    {
        // Only the assigned or cached box is hidden; if neither is set, nothing happens.
        GameObject gameObject = ((提示框对象 != null) ? 提示框对象 : _提示框缓存);
        if (gameObject != null)
        {
            gameObject.SetActive(value: false);
        }
    }
}
