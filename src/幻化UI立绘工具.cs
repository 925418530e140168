/*
 * Reads the UI portrait scale and offset for a character's active skin from a 幻化皮肤偏移 component on
 * the skin's prefab. It also creates centered portrait containers under a parent. The public
 * lookups come in pairs taking a live character or a 角色存档, and read either the general UI fields
 * or the attribute-panel fields. Each returns false with scale 1 and offset zero when the
 * character has no skin or the prefab or component cannot be found.
 */
using UnityEngine;

public static class 幻化UI立绘工具
{
    /// <summary>
    /// The outputs are assigned before any return, so callers can use the defaults even when this
    /// returns false.
    /// </summary>
    public static bool 尝试获取配置(character 角色, out float ui缩放, out Vector3 ui偏移)
    {
        ui缩放 = 1f;
        ui偏移 = Vector3.zero;

        if (角色 == null || !角色.使用幻化)
        {
            return false;
        }

        return 尝试读取通用UI配置(获取幻化预制体(角色.当前幻化ID, 角色.当前幻化资源路径), out ui缩放, out ui偏移);
    }

    public static bool 尝试获取配置(角色存档 角色, out float ui缩放, out Vector3 ui偏移)
    {
        ui缩放 = 1f;
        ui偏移 = Vector3.zero;

        if (角色 == null || !角色.使用幻化)
        {
            return false;
        }

        return 尝试读取通用UI配置(获取幻化预制体(角色.当前幻化ID, 角色.当前幻化资源路径), out ui缩放, out ui偏移);
    }

    public static bool 尝试获取属性框配置(character 角色, out float ui缩放, out Vector3 ui偏移)
    {
        ui缩放 = 1f;
        ui偏移 = Vector3.zero;

        if (角色 == null || !角色.使用幻化)
        {
            return false;
        }

        return 尝试读取属性框配置(获取幻化预制体(角色.当前幻化ID, 角色.当前幻化资源路径), out ui缩放, out ui偏移);
    }

    public static bool 尝试获取属性框配置(角色存档 角色, out float ui缩放, out Vector3 ui偏移)
    {
        ui缩放 = 1f;
        ui偏移 = Vector3.zero;

        if (角色 == null || !角色.使用幻化)
        {
            return false;
        }

        return 尝试读取属性框配置(获取幻化预制体(角色.当前幻化ID, 角色.当前幻化资源路径), out ui缩放, out ui偏移);
    }

    /// <summary>
    /// A RectTransform is added only under a RectTransform parent. It takes the parent's sizeDelta
    /// and is centered on the parent. Position, rotation and scale are then reset to identity.
    /// </summary>
    public static GameObject 创建立绘容器(Transform 父节点, string 名称 = "UI立绘容器")
    {
        GameObject 立绘容器 = new GameObject(名称);
        立绘容器.transform.SetParent(父节点, false);

        RectTransform 父节点Rect = 父节点 as RectTransform;
        if (父节点Rect != null)
        {
            RectTransform 容器Rect = 立绘容器.AddComponent<RectTransform>();
            容器Rect.anchorMin = new Vector2(0.5f, 0.5f);
            容器Rect.anchorMax = new Vector2(0.5f, 0.5f);
            容器Rect.pivot = new Vector2(0.5f, 0.5f);
            容器Rect.sizeDelta = 父节点Rect.sizeDelta;
        }

        立绘容器.transform.localPosition = Vector3.zero;
        立绘容器.transform.localRotation = Quaternion.identity;
        立绘容器.transform.localScale = Vector3.one;
        return 立绘容器;
    }

    /// <summary>
    /// Under a RectTransform parent the position becomes anchoredPosition3D. Otherwise it is
    /// applied as localPosition.
    /// </summary>
    public static GameObject 创建立绘容器带定位(Transform 父节点, Vector3 位置, Vector3 缩放, string 名称 = "UI立绘容器")
    {
        GameObject 立绘容器 = new GameObject(名称);
        立绘容器.transform.SetParent(父节点, false);

        RectTransform 父节点Rect = 父节点 as RectTransform;
        if (父节点Rect != null)
        {
            RectTransform 容器Rect = 立绘容器.AddComponent<RectTransform>();
            容器Rect.anchorMin = new Vector2(0.5f, 0.5f);
            容器Rect.anchorMax = new Vector2(0.5f, 0.5f);
            容器Rect.pivot = new Vector2(0.5f, 0.5f);
            容器Rect.sizeDelta = 父节点Rect.sizeDelta;
            容器Rect.anchoredPosition3D = 位置;
        }
        else
        {
            立绘容器.transform.localPosition = 位置;
        }

        立绘容器.transform.localRotation = Quaternion.identity;
        立绘容器.transform.localScale = 缩放;
        return 立绘容器;
    }

    /// <summary>
    /// Tries Resources.Load with the path first, and falls back to the manager lookup by ID only
    /// when that fails. It returns null when both fail.
    /// </summary>
    private static GameObject 获取幻化预制体(string 幻化ID, string 幻化资源路径)
    {
        GameObject 幻化预制体 = null;

        if (!string.IsNullOrEmpty(幻化资源路径))
        {
            幻化预制体 = Resources.Load<GameObject>(幻化资源路径);
        }

        if (幻化预制体 == null && !string.IsNullOrEmpty(幻化ID) && 幻化管理器.Instance != null)
        {
            幻化base 幻化 = 幻化管理器.Instance.查找幻化(幻化ID);
            if (幻化 != null)
            {
                幻化预制体 = 幻化.获取幻化预制体();
            }
        }

        return 幻化预制体;
    }

    private static bool 尝试读取通用UI配置(GameObject 幻化预制体, out float ui缩放, out Vector3 ui偏移)
    {
        ui缩放 = 1f;
        ui偏移 = Vector3.zero;

        if (幻化预制体 == null)
        {
            return false;
        }

        // 只认“皮肤偏移”组件，避免把别的脚本恰好带有同名字段时误认为皮肤配置。
        幻化皮肤偏移 皮肤偏移 = 幻化预制体.GetComponent<幻化皮肤偏移>();
        if (皮肤偏移 == null)
        {
            return false;
        }

        // The floor keeps a zero or negative setting from hiding or flipping the portrait. For
        // example, 0 becomes 0.01.
        ui缩放 = Mathf.Max(0.01f, 皮肤偏移.UI立绘缩放);
        ui偏移 = 皮肤偏移.UI立绘偏移;
        return true;
    }

    private static bool 尝试读取属性框配置(GameObject 幻化预制体, out float ui缩放, out Vector3 ui偏移)
    {
        ui缩放 = 1f;
        ui偏移 = Vector3.zero;

        if (幻化预制体 == null)
        {
            return false;
        }

        // 属性框立绘单独读取属性框字段，与通用 UI 立绘配置互不影响。
        幻化皮肤偏移 皮肤偏移 = 幻化预制体.GetComponent<幻化皮肤偏移>();
        if (皮肤偏移 == null)
        {
            return false;
        }

        ui缩放 = Mathf.Max(0.01f, 皮肤偏移.属性框立绘缩放);
        ui偏移 = 皮肤偏移.属性框立绘偏移;
        return true;
    }
}
