/*
 * Keeps an attached object placed on a host transform every LateUpdate, or recycles it once the
 * host is gone or inactive. In world-follow mode it sets a fixed small scale whose x sign follows
 * the host's facing. It then moves the object so that its anchor, or else the centre of its
 * sprites' bounds, lands on the host position plus the offset. In local mode it just reapplies the
 * local offset and prefab scale. Each sync also pins every sorting group and sprite to the
 * "Default" layer at order 1.
 */
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// 血月附着物独立校正器
/// 只跟随挂载宿主。
/// </summary>
public class 血月附着缩放校正 : MonoBehaviour
{
    private const string 固定渲染层名称 = "Default";
    public const float 血月眼球缩放倍率 = 0.6f;

    public Transform 宿主;
    public Vector3 期望局部偏移;
    public bool 以世界坐标跟随;
    /// <summary>
    /// Used only in local-follow mode. World-follow mode uses the fixed pet scale instead.
    /// </summary>
    public Vector3 预制体本地缩放 = Vector3.one;
    private 寄生物 寄生物组件;
    private SpriteRenderer[] 附着精灵列表;
    private 子弹池标记 池标记;
    public static readonly Vector3 宠物附着固定缩放 = new Vector3(0.3f, 0.3f, 0.3f);
    private const int 附着物固定渲染层级 = 1;

    private bool 宿主已失效()
    {
        return 宿主 == null || !宿主.gameObject.activeInHierarchy;
    }

    private void 回收附着物()
    {
        if (池标记 == null)
        {
            池标记 = GetComponent<子弹池标记>();
        }

        // Pooled instances are handed back to the bullet pool instead of being destroyed.
        if (池标记 != null)
        {
            子弹对象池辅助.归还子弹(gameObject);
            return;
        }

        Destroy(gameObject);
    }

    private void 同步附着物渲染层级()
    {
        SortingGroup[] sortingGroups = GetComponentsInChildren<SortingGroup>(true);
        for (int i = 0; i < sortingGroups.Length; i++)
        {
            SortingGroup sortingGroup = sortingGroups[i];
            if (sortingGroup == null)
            {
                continue;
            }

            sortingGroup.sortingLayerName = 固定渲染层名称;
            sortingGroup.sortingOrder = 附着物固定渲染层级;
        }

        // The renderer list is fetched once and reused. It is fetched again only while it is
        // empty.
        if (附着精灵列表 == null || 附着精灵列表.Length == 0)
        {
            附着精灵列表 = GetComponentsInChildren<SpriteRenderer>(true);
        }

        for (int i = 0; i < 附着精灵列表.Length; i++)
        {
            SpriteRenderer spriteRenderer = 附着精灵列表[i];
            if (spriteRenderer == null)
            {
                continue;
            }

            spriteRenderer.sortingLayerName = 固定渲染层名称;
            spriteRenderer.sortingOrder = 附着物固定渲染层级;
        }
    }

    private Vector3 获取宿主基准点()
    {
        if (宿主 == null)
        {
            return Vector3.zero;
        }

        return 宿主.position;
    }

    private Vector3 获取附着物可视中心偏移()
    {
        SpriteRenderer[] 精灵列表 = GetComponentsInChildren<SpriteRenderer>(true);
        Bounds 总包围盒 = default;
        bool 已初始化 = false;

        for (int i = 0; i < 精灵列表.Length; i++)
        {
            SpriteRenderer 精灵 = 精灵列表[i];
            if (精灵 == null || 精灵.sprite == null)
            {
                continue;
            }

            if (!已初始化)
            {
                总包围盒 = 精灵.bounds;
                已初始化 = true;
                continue;
            }

            总包围盒.Encapsulate(精灵.bounds);
        }

        if (!已初始化)
        {
            return Vector3.zero;
        }

        // Gives the world-space vector from the root to the centre of all sprite bounds combined.
        // It is zero when no renderer has a sprite.
        return 总包围盒.center - transform.position;
    }

    private Vector3 获取附着物锚点偏移()
    {
        if (寄生物组件 == null)
        {
            寄生物组件 = GetComponent<寄生物>();
        }

        if (寄生物组件 != null && 寄生物组件.子弹锚点 != null)
        {
            Vector3 根节点到锚点偏移 = transform.InverseTransformPoint(寄生物组件.子弹锚点.position);
            // This round trip gives the world vector from the root to the anchor, the same as
            // anchor.position minus transform.position.
            return transform.TransformVector(根节点到锚点偏移);
        }

        return 获取附着物可视中心偏移();
    }

    public void 立即同步()
    {
        if (宿主已失效())
        {
            回收附着物();
            return;
        }

        if (以世界坐标跟随)
        {
            // The host's x-scale sign flips both the offset's x and this object's x-scale, so the
            // attachment mirrors when the host turns around.
            float 镜像符号 = Mathf.Sign(宿主.lossyScale.x);
            if (Mathf.Abs(镜像符号) < 0.0001f)
            {
                镜像符号 = 1f;
            }

            Vector3 修正后局部偏移 = new Vector3(期望局部偏移.x * 镜像符号, 期望局部偏移.y, 0f);
            transform.localScale = new Vector3(Mathf.Abs(宠物附着固定缩放.x) * 镜像符号, 宠物附着固定缩放.y, 宠物附着固定缩放.z);
            Vector3 目标世界位置 = 获取宿主基准点() + 修正后局部偏移;
            transform.position = 目标世界位置;
            // The object is first placed at the target, so the anchor or bounds are measured
            // there. It is then shifted so the anchor itself sits on the target.
            transform.position = 目标世界位置 - 获取附着物锚点偏移();
            同步附着物渲染层级();
            return;
        }

        transform.localPosition = 期望局部偏移;
        transform.localScale = 预制体本地缩放;
        同步附着物渲染层级();
    }

    private void LateUpdate()
    {
        // Running in LateUpdate lets the attachment follow positions that hosts set during Update.
        立即同步();
    }
}
