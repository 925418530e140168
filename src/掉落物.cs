/*
 * Runs one dropped item in the UI. It is built either from an equipment object carrying EquipBase
 * or Goodsbase, or as a resource drop with a given sprite, and quality picks its material and
 * colours. Clicking or hovering hands the item to the inventory. On success the drop flies to an
 * anchor and destroys itself; on failure a localized full-inventory warning appears beside it. One
 * tween field is shared so each new move kills the last one. An equipment drop destroys itself
 * whenever its equipment or that equipment's components go missing.
 */
using System.Collections;
using System.Collections.Generic;
using AssetKits.ParticleImage;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class 掉落物 : MonoBehaviour
{
    public GameObject 装备;

    public Image 图标;

    public List<Material> 材质表;

    public ParticleImage 粒子;

    public Image 光柱;

    /// <summary>
    /// Set only after the inventory accepts the item; it blocks repeat pickups and makes OnDisable
    /// destroy the drop.
    /// </summary>
    public bool 已拾取;
    // 是否是资源掉落物（树枝/松木/橡木/废料等）
    public bool 是资源掉落物 = false;

    /// <summary>
    /// Filled lazily on the first Update and never reset, so the component check runs once per
    /// drop.
    /// </summary>
    private bool _装备组件已缓存;
    private bool _装备组件有效;
    
    // 资源类型（仅资源掉落物使用）
    public 资源UI.资源类型 资源类型;
    
    // 复用动画系统
    private Tween 当前移动动画;
    private const float 动画复用阈值 = 0.1f;

    /// <summary>
    /// Destroys the drop if the equipment, both item components or the icon is missing. When both
    /// components exist, EquipBase wins.
    /// </summary>
    public void 初始化掉落物()
    {
        // 先检查装备对象是否存在，避免空引用异常
        if (装备 == null)
        {
            Destroy(gameObject);
            return;
        }

        // 更安全的检查：支持直接装备掉落与物品化掉落
        EquipBase equipBase = 装备.GetComponent<EquipBase>();
        Goodsbase goodsbase = 装备.GetComponent<Goodsbase>();

        if (equipBase == null && goodsbase == null)
        {

            Destroy(gameObject);
            return;
        }

        // 检查图标是否存在
        if (equipBase != null)
        {
            if (equipBase.图标 == null)
            {
                Destroy(gameObject);
                return;
            }

            图标.sprite = equipBase.图标;
            设置外观(equipBase.品质);
        }
        else if (goodsbase != null)
        {
            if (goodsbase.图标 == null)
            {
                Destroy(gameObject);
                return;
            }

            图标.sprite = goodsbase.图标;
            设置外观(goodsbase.品质);
        }

        关闭粒子特效();
        StartCoroutine(弹动());
    }

    public void 关闭粒子特效()
    {
        // 检查粒子对象是否存在，避免空引用异常
        if (粒子 == null)
        {
            return;
        }

        // Stops the particles, destroys their object and clears the field, so later calls from
        // pickup or OnDestroy return early.
        粒子.Stop(true);
        Destroy(粒子.gameObject);
        粒子 = null;
    }

    // 资源掉落物初始化（树枝/松木/橡木/废料等）
    public void 初始化资源掉落物(Sprite 指定图标, int 品质)
    {
        // The flag is set first so Update, clicks and hovering all return early and never destroy
        // the drop for having no equipment.
        是资源掉落物 = true;
        装备 = null;  // 资源掉落物不需要装备对象

        if (指定图标 == null)
        {
            Destroy(gameObject);
            return;
        }

        图标.sprite = 指定图标;
        设置外观(品质);
        关闭粒子特效();
    }

    private void 设置外观(int 品质)
    {
        // Quality 1 maps to material index 0, so quality must be between 1 and the material count
        // or this indexing throws.
        图标.material = 材质表[品质 - 1];

        // Qualities 3 and up show the light pillar; lower ones hide it.
        if (品质 >= 3)
        {
            光柱.gameObject.SetActive(true);
        }
        else
        {
            光柱.gameObject.SetActive(false);
        }

        // 检查粒子对象是否存在，避免空引用异常
        if (粒子 == null)
        {
            return;
        }

        // Qualities 1 and 2 tint only the particles, 3 to 7 also tint the pillar, and any other
        // value leaves both colours as they were.
        switch (品质)
        {
            case 1:
                粒子.startColor = new Color(1, 1, 1);
                break;
            case 2:
                粒子.startColor = new Color(0.68f,0.95f,0.33f);
                break;
            case 3 :
                粒子.startColor = new Color(0.63f,0.88f,1);
                光柱.color = new Color(0.63f,0.88f,1);
                break;
            case 4 :
                粒子.startColor = new Color(0.94f,0.78f,0.98f);
                光柱.color = new Color(0.94f,0.78f,0.98f);
                break;
            case 5 :
                粒子.startColor = new Color(0.96f,0.76f,0.3f);
                光柱.color = new Color(0.96f,0.76f,0.3f);
                break;
            case 6 :
                粒子.startColor = new Color(1f,0.4f,0.4f);
                光柱.color = new Color(1f,0.4f,0.4f);
                break;
            case 7 :
                粒子.startColor = new Color(1f,0f,0.8f);
                光柱.color = new Color(1f,0f,0.8f);
                break;
        }
    }

    public IEnumerator 弹动()
    {
        // The start position is captured first, so the drop rises 0.6 units over 0.5 s and then
        // returns to where it began over another 0.5 s.
        Vector3 本地坐标 = this.transform.localPosition;
        RectTransform rt = this.GetComponent<RectTransform>();
        
        // 终止之前的动画
        if (当前移动动画 != null && 当前移动动画.IsActive()) {
            当前移动动画.Kill();
        }
        
        // 创建新动画（弹动动画）
        当前移动动画 = rt.DOLocalMove(本地坐标 + new Vector3(0, 0.6f, 0), 0.5f);

        yield return new WaitForSeconds(0.5f);
        
        // 终止弹动动画
        if (当前移动动画 != null && 当前移动动画.IsActive()) {
            当前移动动画.Kill();
        }
        
        // 创建回到原点的动画
        当前移动动画 = rt.DOLocalMove(本地坐标, 0.5f);
    }

    // Unity事件：掉落物被点击时触发
    public void Click_掉落物()
    {
        Click_掉落物(false);
    }

    /// <summary>
    /// Passing true skips the auto-sell attempt and goes straight to normal pickup.
    /// </summary>
    public void Click_掉落物(bool 跳过自动拾取代理)
    {
        if (是资源掉落物)
        {
            return;
        }

        // 自动拾取开关开启时：优先尝试自动出售；若被屏蔽则继续正常拾取
        背包管理 当前库存 = GamePlay.Instance != null ? GamePlay.Instance.库存管理 : null;
        // Auto-sell is tried only when it isn't skipped, the inventory exists and its auto-pickup
        // flag is on; on success the method returns without playing the pickup sound.
        if (!跳过自动拾取代理 && 当前库存 != null && 当前库存.自动拾取装备 && 当前库存.尝试拾取后自动出售(this))
        {
            return;
        }

        // 拾取逻辑
        if (!已拾取 && 装备 != null)
        {
            // Stops the bounce coroutine and any tweens on this transform so they can't fight the
            // fly-to-anchor move.
            DOTween.Kill(transform);
            StopAllCoroutines();

            if (装备.transform.parent != null)
            {
                // The equipment is detached before the inventory call; if storing fails, it is
                // re-parented under the drop layer.
                装备.transform.SetParent(null);
            }

            GamePlay.Instance.验证当前选择仓库();

            bool 放入成功 = GamePlay.Instance.库存管理 != null &&
                             GamePlay.Instance.库存管理.拾取物品入库并按条件出售(装备);

            if (放入成功)
            {
                // This reads the anchor's world position, which the world-space DOMove below
                // needs.
                Vector2 目标位置 = GamePlay.Instance.锚点.GetComponent<RectTransform>().position;
                已拾取 = true;

                关闭粒子特效();
                if (光柱 != null)
                {
                    光柱.gameObject.SetActive(false);
                }

                try
                {
                    新手引导管理器.Instance?.拾取掉落物完成();
                }
                catch
                {
                    // 忽略通知异常，避免影响拾取动画与销毁
                }

                优化移动动画(目标位置, 1f, () =>
                {
                    // Unity's overloaded null check skips the destroy if the drop was already
                    // destroyed before the tween finished.
                    if (this != null && gameObject != null)
                    {
                        Destroy(gameObject);
                    }
                });
            }
            else
            {

                if (层级.Instance?.掉落层 != null)
                {
                    装备.transform.SetParent(层级.Instance.掉落层);
                }

                // Tries the key with the exclamation mark, then without it, then a literal text. A
                // result that is empty, equals the key or still starts with the key prefix counts
                // as untranslated.
                string 提示文案 = I2.Loc.LocalizationManager.GetTranslation("背包_您的背包已满！", true);
                if (string.IsNullOrEmpty(提示文案) || 提示文案 == "背包_您的背包已满！")
                {
                    提示文案 = I2.Loc.LocalizationManager.GetTranslation("背包_您的背包已满", true);
                }
                if (string.IsNullOrEmpty(提示文案) || 提示文案.StartsWith("背包_"))
                {
                    提示文案 = "仓库已满";
                }

                GamePlay.Instance.警告文字.SetActive(true);
                GamePlay.Instance.警告文字.GetComponent<TextMeshProUGUI>().text = 提示文案;
                // Puts the warning 0.5 units above this drop in world space.
                GamePlay.Instance.警告文字.GetComponent<RectTransform>().position =
                    GetComponent<RectTransform>().position + new Vector3(0, 0.5f, 0);
            }
        }

        // Plays on success, on a full inventory, and even when the drop was already picked or has
        // no equipment.
        声音.Instance.播放SE(声音.Instance.拾取音效);
    }

    // Unity事件：鼠标进入掉落物区域时触发
    private void OnMouseEnter()
    {
        if (是资源掉落物)
        {
            return;
        }

        if (已拾取 || !gameObject.activeInHierarchy)
        {
            // 已拾取或已失活，阻止点击
            return;
        }

        // 检查装备对象是否存在，避免空引用异常
        if (装备 == null)
        {
            Destroy(gameObject);
            return;
        }

        // 检查装备组件是否存在
        if (装备.GetComponent<EquipBase>() == null && 装备.GetComponent<Goodsbase>() == null)
        {
            Destroy(gameObject);
            return;
        }

        Click_掉落物();
    }

    /// <summary>
    /// Hands the object and slot index to the inventory, which tries to merge with an item of the
    /// same name before using an empty slot.
    /// </summary>
    public bool 尝试放入库存(Transform kc, GameObject 物品, int index)
    {
        // 先尝试合并到已有同名物品，再考虑空格
        return GamePlay.Instance.库存管理.尝试合并或存放物品(物品, index);
    }

    // 清理容器中的空引用子节点
    private void 清理容器空引用(Transform 容器)
    {
        // Children are gathered first and destroyed afterwards, so removing them doesn't shift
        // indices during the loop.
        List<Transform> 待删除 = new List<Transform>();

        for (int i = 0; i < 容器.childCount; i++)
        {
            Transform 子节点 = 容器.GetChild(i);
            // 检查 Transform 组件是否有效
            if (子节点 == null || (子节点.gameObject == null))
            {
                待删除.Add(子节点);
            }
        }

        // 删除空引用
        foreach (Transform 子节点 in 待删除)
        {
            if (子节点 != null)
            {
                DestroyImmediate(子节点.gameObject);
            }
        }
    }

    // 计算容器中实际的物品数量（过滤空引用）
    private int 计算实际物品数量(Transform 容器)
    {
        int 数量 = 0;
        // Counts only children whose Transform and game object pass Unity's null check.
        for (int i = 0; i < 容器.childCount; i++)
        {
            Transform 子节点 = 容器.GetChild(i);
            if (子节点 != null && 子节点.gameObject != null)
            {
                数量++;
            }
        }
        return 数量;
    }

    private void Update()
    {
        if (是资源掉落物 || 已拾取)
        {
            return;
        }

        // 检查装备对象是否存在
        if (装备 == null)
        {
            Destroy(gameObject);
            return;
        }

        if (!_装备组件已缓存)
        {
            _装备组件有效 = 装备.GetComponent<EquipBase>() != null || 装备.GetComponent<Goodsbase>() != null;
            _装备组件已缓存 = true;
        }

        if (!_装备组件有效)
        {
            // 如果既没有EquipBase也没有Goodsbase组件，自动销毁
            Destroy(gameObject);
            return;
        }
    }

    void OnDestroy()
    {
        // 清理协程
        StopAllCoroutines();

        // 清理粒子效果
        关闭粒子特效();

        // 清理动画
        if (transform != null)
        {
            // Kills any tweens still targeting this transform so none run on a destroyed object.
            DOTween.Kill(transform);
        }

        // 清理引用
        装备 = null;
        图标 = null;
    }

    // 优化移动动画
    private void 优化移动动画(Vector3 目标位置, float 持续时间, System.Action 完成回调 = null)
    {
        // 终止之前的动画
        if (当前移动动画 != null && 当前移动动画.IsActive())
        {
            当前移动动画.Kill();
        }

        RectTransform rt = GetComponent<RectTransform>();
        // 创建新动画
        当前移动动画 = rt.DOMove(目标位置, 持续时间);
        
        if (完成回调 != null)
        {
            当前移动动画.OnComplete(() => 完成回调());
        }
    }
    
    // 封装动画调用，支持复用
    public void 移动到(Vector3 目标位置, float 持续时间, System.Action 完成回调 = null)
    {
        优化移动动画(目标位置, 持续时间, 完成回调);
    }
    
    // 当掉落物物体被复用或禁用时，清理动画
    void OnDisable()
    {
        // A drop that is disabled after pickup, for example before its fly animation ends, is
        // destroyed at once instead of kept for reuse.
        if (当前移动动画 != null && 当前移动动画.IsActive())
        {
            当前移动动画.Kill();
        }
        
        // 如果已经拾取，自动销毁
        if (已拾取)
        {
            Destroy(gameObject);
        }
    }
}
