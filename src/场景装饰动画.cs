/*
 * Rotates a decoration about its local Z axis, either spinning at a constant rate or swaying on a
 * sine wave, with the per-frame work driven by a manager instead of a per-object Update. The
 * manager first calls 初始化装饰. It records the resting Z angle and position and derives a phase from
 * the instance ID so that neighbouring plants do not sway in step. For swaying sprites with 轴心在底部
 * set, it also moves the SpriteRenderer onto a new child so rotation pivots about the sprite's
 * base. 驱动动画 then sets an absolute rotation from the given time, so no error builds up between
 * frames.
 */
using UnityEngine;

/// <summary>
/// 场景装饰动画组件（已瘦身至2种）
/// 挂在装饰物上即可获得自动动画效果
/// 由共享动画管理器统一驱动
/// </summary>
public class 场景装饰动画 : MonoBehaviour
{
    public enum 动画类型
    {
        无,
        匀速旋转,
        自然摆动
    }

    [Header("动画设置")]
    [Tooltip("动画类型：匀速旋转（风车翅膀等）/ 自然摆动（芦苇、薰衣草等植物）")]
    public 动画类型 类型 = 动画类型.自然摆动;

    [Header("旋转参数（匀速旋转）")]
    [Tooltip("旋转速度（度/秒），正=逆时针，负=顺时针")]
    public float 旋转速度 = -80f;

    [Header("摆动参数（自然摆动）")]
    [Tooltip("摆动幅度（度）。芦苇建议4-6，薰衣草建议2-4")]
    public float 摆动幅度 = 4f;
    [Tooltip("摆动速度。芦苇建议0.8-1.2，薰衣草建议1.2-1.8")]
    public float 摆动速度 = 1f;

    [Header("摆动轴心（自然摆动）")]
    [Tooltip("勾选后旋转轴心自动取精灵底部（植物根部）；精灵pivot在中心时必须勾选")]
    public bool 轴心在底部 = true;

    [Tooltip("随机相位（运行时由管理器按实例ID自动生成，无需手填）")]
    [HideInInspector]
    public float 随机相位;

    [Tooltip("轴心距精灵底边的偏移（本地单位，0=贴地）。植物可留0")]
    public float 轴心底部偏移 = 0f;

    /// <summary>
    /// 初始Z is the resting angle every rotation is offset from. 轴心已补偿 records that the child sprite
    /// already exists, so a later rebuild does not split the object again.
    /// </summary>
    [HideInInspector] public float 初始Z;
    [HideInInspector] public bool 轴心已补偿;
    [HideInInspector] public Vector3 补偿前本地位置;

    /// <summary>初始化装饰（由管理器重建装饰表时调用）。返回false表示无需动画</summary>
    public bool 初始化装饰()
    {
        初始Z = transform.localEulerAngles.z;
        补偿前本地位置 = transform.localPosition;
        // Instance ID modulo 1000 is scaled to a phase in radians; e.g. ID 12345 gives 345/1000·2π
        // ≈ 2.17. Negative IDs give a negative remainder and phase, which still works as a sine
        // offset.
        随机相位 = GetInstanceID() % 1000 / 1000f * Mathf.PI * 2f;

        if (类型 == 动画类型.自然摆动 && 轴心在底部 && !轴心已补偿)
        {
            SpriteRenderer 源精灵 = GetComponent<SpriteRenderer>();
            // With no sprite there is nothing to re-pivot, so false is returned and the manager
            // leaves this decoration out.
            if (源精灵 == null || 源精灵.sprite == null) return false;
            // This is half the sprite's height in local units; with a centred pivot, raising the
            // child by it puts the sprite's bottom edge on the parent's origin. For example, a
            // sprite 2 units tall gives 1.
            float 底部偏移 = 源精灵.sprite.bounds.size.y * 0.5f;
            GameObject 子精灵物体 = new GameObject(name + "_Sprite");
            子精灵物体.transform.SetParent(transform, false);
            子精灵物体.transform.localPosition = new Vector3(0f, 底部偏移 + 轴心底部偏移, 0f);
            子精灵物体.transform.localRotation = Quaternion.identity;
            子精灵物体.transform.localScale = Vector3.one;
            // The new renderer copies every drawing setting of the original so it looks the same
            // once the original is destroyed.
            SpriteRenderer 子精灵 = 子精灵物体.AddComponent<SpriteRenderer>();
            子精灵.sprite = 源精灵.sprite;
            子精灵.color = 源精灵.color;
            子精灵.flipX = 源精灵.flipX;
            子精灵.flipY = 源精灵.flipY;
            子精灵.sortingOrder = 源精灵.sortingOrder;
            子精灵.sortingLayerID = 源精灵.sortingLayerID;
            子精灵.sharedMaterial = 源精灵.sharedMaterial;
            子精灵.drawMode = 源精灵.drawMode;
            子精灵.size = 源精灵.size;
            子精灵.adaptiveModeThreshold = 源精灵.adaptiveModeThreshold;
            子精灵.tileMode = 源精灵.tileMode;
            DestroyImmediate(源精灵);
            // Lowers the parent by the same offset scaled by its Y scale, so the sprite stays put
            // on screen while the pivot moves to its base. For example, an offset of 1 with a
            // scale of 2 moves the parent down 2.
            transform.localPosition = 补偿前本地位置 - new Vector3(0f, 底部偏移 + 轴心底部偏移, 0f) * transform.localScale.y;
            轴心已补偿 = true;
        }
        // Any type other than 无 needs per-frame driving.
        return 类型 != 动画类型.无;
    }

    /// <summary>由管理器每帧统一驱动（time为Time.time）</summary>
    public void 驱动动画(float 时间)
    {
        if (类型 == 动画类型.匀速旋转)
        {
            // The angle grows linearly with time; e.g. the default −80°/s at t = 2 s gives 初始Z −
            // 160°.
            float 角度 = 初始Z + 旋转速度 * 时间;
            transform.localRotation = Quaternion.Euler(0f, 0f, 角度);
        }
        else if (类型 == 动画类型.自然摆动)
        {
            // 摆动速度 is in cycles per second and 摆动幅度 in degrees. For example, 1 and 4 swing ±4°
            // around 初始Z once per second.
            float 总偏移 = Mathf.Sin(时间 * 摆动速度 * Mathf.PI * 2f + 随机相位) * 摆动幅度;
            float 角度 = 初始Z + 总偏移;
            transform.localRotation = Quaternion.Euler(0f, 0f, 角度);
        }
    }
}
