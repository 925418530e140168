/*
 * Holds the UI references for one boss card and swaps the card's background material to show
 * whether it is selected. Call 记录默认材质 before any 设置选中描边 call, because deselecting restores
 * whatever material was cached then. The background Image falls back to the Image on the same
 * object when none is assigned. On Awake the whole-card button is found or added, and the object's
 * Graphic is made a raycast target so clicks reach it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 可复用 Boss 管理卡片脚本。
/// 挂载在 Boss 项目模板物体上，持有 图标 / 底图 / 名称 / 选择按钮 等引用。
/// 加了 [DisallowMultipleComponent] 防止同时挂载多个。
/// </summary>
[DisallowMultipleComponent]
public class Boss项目UI项 : MonoBehaviour
{
    // ══════════════════════════════════════════════════════════════════════
    //  BOSS 类型
    // ══════════════════════════════════════════════════════════════════════
    public 传奇BOSSUI.传奇BOSS类型 Boss类型;

    // ══════════════════════════════════════════════════════════════════════
    //  引用
    // ══════════════════════════════════════════════════════════════════════
    public Image 图标;
    public Image 项目底图;     // 底框 Image（系统卡片）
    public TMPro.TextMeshProUGUI 名称;    // 名称 Text（系统卡片）
    public Button 选择按钮;    // 底部「选择」按钮
    public Button 项目按钮;    // 整体卡片按钮（可为 null）

    // ── 材质缓存 ──
    private Material _默认材质;

    // ══════════════════════════════════════════════════════════════════════
    //  材质操作
    // ══════════════════════════════════════════════════════════════════════

    /// <summary>记录当前底图材质为默认材质（切换前先调用）。</summary>
    public void 记录默认材质()
    {
        var img = 获取项目底图();
        if (img != null) _默认材质 = img.material;
    }

    /// <summary>设置选中状态：选中 → 描边材质；未选中 → 默认材质。</summary>
    public void 设置选中描边(bool 选中, Material 描边材质)
    {
        var img = 获取项目底图();
        if (img == null) return;

        // A selected card with a null outline material is treated as deselected and gets the
        // cached default.
        if (选中 && 描边材质 != null)
            img.material = 描边材质;
        else
            img.material = _默认材质;
    }

    void Awake()
    {
        确保项目按钮可点击();
    }

    public void 确保项目按钮可点击()
    {
        // Lookup order is the assigned reference, then a Button on this object, then a newly added
        // one, so 项目按钮 is non-null after this runs.
        if (项目按钮 == null) 项目按钮 = GetComponent<Button>();
        if (项目按钮 == null) 项目按钮 = gameObject.AddComponent<Button>();
        var graphic = GetComponent<Graphic>();
        if (graphic != null)
        {
            graphic.raycastTarget = true;
            // Only fills an empty targetGraphic, so a target wired in the inspector is kept.
            if (项目按钮.targetGraphic == null) 项目按钮.targetGraphic = graphic;
        }
    }

    // ── 私有辅助 ──
    Image 获取项目底图()
    {
        // The lookup is stored back into the field so later calls skip GetComponent; the result
        // can still be null.
        if (项目底图 != null) return 项目底图;
        项目底图 = GetComponent<Image>();
        return 项目底图;
    }
}
