/*
 * Marks a spawned character as a mirror copy and recolours its sprites so it can be told apart.
 * Awake registers this marker on the sibling character component. 应用变色 and LateUpdate both gather
 * the character's 精灵表 sprites plus every sprite under the "__幻化外观层" child, and put 变色材质 only on
 * sprites still using the plain shader, so materials set by other effects are left alone.
 * OnDestroy undoes the shared state: it clears skill residue, the character's back-reference, the
 * health bar if it tracks this character, and the boss-fight flag for a boss mirror.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 挂在镜世界刷出的 BOSS 身上，把它识别为"镜像 BOSS"。
/// 表现：把角色本体及幻化外观层下的精灵换成变色材质，
/// 让镜世界的镜像与本体在战场上一眼可辨。
/// </summary>
public class 镜像BOSS标记 : MonoBehaviour
{
    public Material 变色材质;

    public bool 是BOSS镜像;
    public bool 用法则神殿数值;
    public string 本体名称;

    /// <summary>数值增益倍率（1 = 无增益）</summary>
    public float 数值增益倍率 = 1f;
    /// <summary>镜像创建时的难度</summary>
    public int 参考难度 = 1;
    /// <summary>镜像创建时的层数</summary>
    public int 参考层数 = 1;

    private void Awake()
    {
        var c = GetComponent<character>();
        if (c != null) c.镜世界镜像标记 = this;
    }

    /// <summary>给精灵挂上变色材质</summary>
    private void 应用变色到精灵(SpriteRenderer 精灵)
    {
        if (精灵 == null || 变色材质 == null) return;
        if (!处于普通材质状态(精灵)) return;
        精灵.sharedMaterial = 变色材质;
    }

    /// <summary>判断精灵当前是否处于"普通/未被别的效果接管"的状态（可安全覆盖材质）</summary>
    private static bool 处于普通材质状态(SpriteRenderer 精灵)
    {
        var mat = 精灵.sharedMaterial;
        // A sprite with no material counts as plain, so it gets recoloured.
        if (mat == null) return true;
        var 沃伽 = GamePlay.Instance != null ? GamePlay.Instance.普通材质 : null;
        // Without GamePlay's reference material there is nothing to compare against, so no sprite
        // is treated as plain and none is overwritten.
        if (沃伽 == null) return false;
        // Shaders are compared rather than material instances, so any material built on the plain
        // shader counts as overwritable.
        return mat.shader == 沃伽.shader;
    }

    /// <summary>收集角色本体 + 幻化外观层下全部精灵</summary>
    private List<SpriteRenderer> 收集全部精灵()
    {
        List<SpriteRenderer> 列表 = new List<SpriteRenderer>();
        var 角色本体 = GetComponent<character>();
        if (角色本体 != null && 角色本体.精灵表 != null)
        {
            foreach (var sr in 角色本体.精灵表)
            {
                if (sr != null) 列表.Add(sr);
            }
        }
        var 幻化层 = transform.Find("__幻化外观层");
        if (幻化层 != null)
        {
            // Passing true includes inactive children, so hidden appearance sprites are recoloured
            // as well.
            列表.AddRange(幻化层.GetComponentsInChildren<SpriteRenderer>(true));
        }
        return 列表;
    }

    /// <summary>公开方法：立即应用变色</summary>
    public void 应用变色()
    {
        var 全部精灵 = 收集全部精灵();
        foreach (var sr in 全部精灵)
        {
            应用变色到精灵(sr);
        }
    }

    /// <summary>
    /// 每帧兜底：重新确认变色材质已挂上，
    /// 防止被其它效果覆盖回普通材质
    /// </summary>
    private void LateUpdate()
    {
        if (变色材质 == null) return;
        var 全部精灵 = 收集全部精灵();
        foreach (var sr in 全部精灵)
        {
            if (sr == null) continue;
            // This runs every frame, so a sprite reset to a plain-shader material is switched back
            // on the next LateUpdate, while sprites on any other shader are skipped.
            if (处于普通材质状态(sr))
            {
                sr.sharedMaterial = 变色材质;
            }
        }
    }

    private void OnDestroy()
    {
        var c = GetComponent<character>();
        if (c != null)
        {
            镜世界镜像.清理镜像技能残留(c);
            // The reference is cleared only while it still points to this marker, so a newer
            // marker on the same character is not unhooked.
            if (c.镜世界镜像标记 == this) c.镜世界镜像标记 = null;
        }
        if (GamePlay.Instance != null && GamePlay.Instance.血条 != null)
        {
            var 血条组件 = GamePlay.Instance.血条.GetComponent<血条>();
            // The health bar is hidden and detached only when it is showing this character; a bar
            // bound to another character is untouched.
            if (血条组件 != null && 血条组件.角色 == c)
            {
                GamePlay.Instance.血条.SetActive(false);
                血条组件.角色 = null;
            }
        }
        if (是BOSS镜像 && GamePlay.Instance != null && GamePlay.Instance.是BOSS战)
        {
            GamePlay.Instance.是BOSS战 = false;
        }
    }
}
