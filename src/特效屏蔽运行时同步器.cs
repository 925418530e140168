/*
 * Turns off visual effects across the scene while the setting 设置UI.特效已屏蔽 is on, and turns back on
 * only what it turned off once the setting goes off. Disabling runs either all in one frame (立即同步)
 * or spread over frames by a coroutine. Both paths go through the same record-and-disable helpers,
 * which add each object to a List plus a HashSet so it is recorded once. 恢复全部 walks those lists to
 * re-enable everything and then empties them. Sprites are blocked only if they sit under a 特效根标记
 * root or if 应屏蔽该精灵 accepts them, and a character's own sprite or a sprite on its direct child is
 * never hidden.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// 特效屏蔽运行时同步器：
/// - 关闭时恢复被屏蔽的粒子系统与渲染器；
/// - 开启时禁用场景中的粒子系统、拖尾、线段与特效精灵；
/// - 角色本体及其直接子节点上的精灵不受影响。
/// </summary>
public sealed class 特效屏蔽运行时同步器 : MonoBehaviour
{
    /// <summary>
    /// Each entry is matched case-insensitively as a substring of the sprite's own name and of
    /// every ancestor's name, so a short entry like "fx" hits any name containing those two
    /// letters.
    /// </summary>
    private static readonly string[] 特效关键词 =
    {
        "特效",
        "粒子",
        "拖尾",
        "轨迹",
        "法阵",
        "光环",
        "脉冲",
        "闪电",
        "电弧",
        "爆炸",
        "碎片",
        "雾",
        "雾气",
        "烟",
        "烟雾",
        "射线",
        "光柱",
        "火花",
        "冲击",
        "涟漪",
        "符卡",
        "宣言",
        "光晕",
        "白心",
        "核心",
        "spell",
        "vfx",
        "fx",
        "effect",
        "particle",
        "trail",
        "beam",
        "flash",
        "impact",
        "pulse",
        "smoke",
        "spark",
        "explosion"
    };

    private static readonly StringBuilder _路径构建器 = new StringBuilder(256);
    /// <summary>
    /// Each blocked type has a List and a HashSet; the list is appended only when HashSet.Add
    /// succeeds, so the two hold the same objects with no duplicates.
    /// </summary>
    private readonly List<ParticleSystem> _被屏蔽粒子 = new List<ParticleSystem>();
    private readonly HashSet<ParticleSystem> _被屏蔽粒子集 = new HashSet<ParticleSystem>();
    private readonly List<SpriteRenderer> _被屏蔽精灵 = new List<SpriteRenderer>();
    private readonly HashSet<SpriteRenderer> _被屏蔽精灵集 = new HashSet<SpriteRenderer>();
    private readonly List<TrailRenderer> _被屏蔽拖尾 = new List<TrailRenderer>();
    private readonly HashSet<TrailRenderer> _被屏蔽拖尾集 = new HashSet<TrailRenderer>();
    private readonly List<LineRenderer> _被屏蔽线段 = new List<LineRenderer>();
    private readonly HashSet<LineRenderer> _被屏蔽线段集 = new HashSet<LineRenderer>();
    /// <summary>
    /// Tells 请求全量同步 whether a restore is due when the setting is off.
    /// </summary>
    private bool _上一帧已屏蔽;
    /// <summary>
    /// Non-null while the frame-spread scan runs, which stops a second scan from starting.
    /// </summary>
    private Coroutine _全量同步协程;
    /// <summary>
    /// Each scan stage yields one frame after every 96th element, so 200 particle systems yield
    /// after items 96 and 192 and that stage spans three frames.
    /// </summary>
    private const int 分帧批量大小 = 96;

    private void Awake()
    {
        // Seeded from the setting rather than from what was disabled, so a later off-request may
        // call 恢复全部 on empty lists, which does nothing.
        _上一帧已屏蔽 = 设置UI.特效已屏蔽;
    }

    private void OnEnable()
    {
        bool 当前状态 = 设置UI.特效已屏蔽;
        _上一帧已屏蔽 = 当前状态;
    }

    public void 立即同步()
    {
        // Runs in one frame in this order: particles, then marked roots, then lines, trails and
        // filtered sprites; it marks the state as blocked whatever the setting is.
        禁用全部粒子系统();
        处理全部特效根();
        处理全部启发式特效对象();
        _上一帧已屏蔽 = true;
    }

    public void 请求全量同步()
    {
        // Setting off: restore once if the last state was blocked, and stop any running scan so it
        // cannot disable objects after the restore.
        if (!设置UI.特效已屏蔽)
        {
            if (_上一帧已屏蔽)
            {
                恢复全部();
                _上一帧已屏蔽 = false;
            }
            if (_全量同步协程 != null)
            {
                StopCoroutine(_全量同步协程);
                _全量同步协程 = null;
            }
            return;
        }
        // An on-request during a running scan is ignored.
        if (_全量同步协程 != null)
        {
            return;
        }
        _全量同步协程 = StartCoroutine(分帧全量同步());
    }

    private IEnumerator 分帧全量同步()
    {
        // Each stage searches when it starts, including inactive objects, so objects created
        // during earlier yields are caught by later stages only.
        ParticleSystem[] 粒子列表 = FindObjectsByType<ParticleSystem>(
            FindObjectsInactive.Include,
            FindObjectsSortMode.None
        );
        for (int i = 0; i<粒子列表.Length; i++)
        {
            记录并禁用粒子系统(粒子列表[i]);
            if ((i+1)%分帧批量大小 == 0)
            {
                yield return null;
            }
        }

        特效根标记[] 特效根列表 = FindObjectsByType<特效根标记>(
            FindObjectsInactive.Include,
            FindObjectsSortMode.None
        );
        for (int i = 0; i<特效根列表.Length; i++)
        {
            特效根标记 根标记 = 特效根列表[i];
            // Objects destroyed during a yield compare equal to null, and the batch count still
            // advances for them.
            if (根标记 != null)
            {
                处理根对象(根标记.gameObject, true);
            }
            if ((i+1)%分帧批量大小 == 0)
            {
                yield return null;
            }
        }

        LineRenderer[] 线段列表 = FindObjectsByType<LineRenderer>(
            FindObjectsInactive.Include,
            FindObjectsSortMode.None
        );
        for (int i = 0; i<线段列表.Length; i++)
        {
            记录并禁用单个渲染器(线段列表[i], _被屏蔽线段, _被屏蔽线段集);
            if ((i+1)%分帧批量大小 == 0)
            {
                yield return null;
            }
        }

        TrailRenderer[] 拖尾列表 = FindObjectsByType<TrailRenderer>(
            FindObjectsInactive.Include,
            FindObjectsSortMode.None
        );
        for (int i = 0; i<拖尾列表.Length; i++)
        {
            记录并禁用单个渲染器(拖尾列表[i], _被屏蔽拖尾, _被屏蔽拖尾集);
            if ((i+1)%分帧批量大小 == 0)
            {
                yield return null;
            }
        }

        SpriteRenderer[] 精灵列表 = FindObjectsByType<SpriteRenderer>(
            FindObjectsInactive.Include,
            FindObjectsSortMode.None
        );
        for (int i = 0; i<精灵列表.Length; i++)
        {
            SpriteRenderer 精灵 = 精灵列表[i];
            // Unlike sprites under marked roots, these go through the keyword and marker filter.
            if (应屏蔽该精灵(精灵))
            {
                记录并禁用单个渲染器(精灵, _被屏蔽精灵, _被屏蔽精灵集);
            }
            if ((i+1)%分帧批量大小 == 0)
            {
                yield return null;
            }
        }

        // Reached only when the scan finishes; a stopped scan is cleared in 请求全量同步 instead.
        _全量同步协程 = null;
        _上一帧已屏蔽 = true;
    }

    public void 恢复全部()
    {
        // Each restore empties its list and set, so the next blocking pass records afresh.
        恢复粒子系统();
        恢复渲染器(_被屏蔽精灵, _被屏蔽精灵集);
        恢复渲染器(_被屏蔽拖尾, _被屏蔽拖尾集);
        恢复渲染器(_被屏蔽线段, _被屏蔽线段集);
    }

    /// <summary>
    /// Disables every particle system, trail and line under the root, inactive ones included;
    /// sprites are all hidden when 强制隐藏精灵 is true, otherwise only those 应屏蔽该精灵 accepts.
    /// </summary>
    public void 处理根对象(GameObject 根对象, bool 强制隐藏精灵)
    {
        if (根对象 == null)
        {
            return;
        }

        禁用粒子系统(根对象.GetComponentsInChildren<ParticleSystem>(true));
        记录并禁用渲染器(根对象.GetComponentsInChildren<TrailRenderer>(true), _被屏蔽拖尾, _被屏蔽拖尾集);
        记录并禁用渲染器(根对象.GetComponentsInChildren<LineRenderer>(true), _被屏蔽线段, _被屏蔽线段集);

        SpriteRenderer[] 精灵列表 = 根对象.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i<精灵列表.Length; i++)
        {
            SpriteRenderer 精灵 = 精灵列表[i];
            if (精灵 == null)
            {
                continue;
            }
            if (!强制隐藏精灵 && !应屏蔽该精灵(精灵))
            {
                continue;
            }

            // Character body rule: a sprite on the nearest character's own transform or its direct
            // child is kept, while one two levels below is hidden; without this check forced
            // hiding would hide the character itself.
            character 角色 = 精灵.GetComponentInParent<character>(true);
            bool 是角色本体精灵 = 角色 != null &&
                (精灵.transform == 角色.transform || 精灵.transform.parent == 角色.transform);
            if (!是角色本体精灵)
            {
                记录并禁用单个渲染器(精灵, _被屏蔽精灵, _被屏蔽精灵集);
            }
        }
    }

    private void 禁用全部粒子系统()
    {
        ParticleSystem[] 粒子列表 = FindObjectsByType<ParticleSystem>(
            FindObjectsInactive.Include,
            FindObjectsSortMode.None
        );
        禁用粒子系统(粒子列表);
    }

    private void 处理全部特效根()
    {
        特效根标记[] 特效根列表 = FindObjectsByType<特效根标记>(
            FindObjectsInactive.Include,
            FindObjectsSortMode.None
        );
        for (int i = 0; i<特效根列表.Length; i++)
        {
            特效根标记 根标记 = 特效根列表[i];
            if (根标记 == null)
            {
                continue;
            }
            处理根对象(根标记.gameObject, true);
        }
    }

    private void 处理全部启发式特效对象()
    {
        LineRenderer[] 线段列表 = FindObjectsByType<LineRenderer>(
            FindObjectsInactive.Include,
            FindObjectsSortMode.None
        );
        记录并禁用渲染器(线段列表, _被屏蔽线段, _被屏蔽线段集);

        TrailRenderer[] 拖尾列表 = FindObjectsByType<TrailRenderer>(
            FindObjectsInactive.Include,
            FindObjectsSortMode.None
        );
        记录并禁用渲染器(拖尾列表, _被屏蔽拖尾, _被屏蔽拖尾集);

        SpriteRenderer[] 精灵列表 = FindObjectsByType<SpriteRenderer>(
            FindObjectsInactive.Include,
            FindObjectsSortMode.None
        );
        for (int i = 0; i<精灵列表.Length; i++)
        {
            SpriteRenderer 精灵 = 精灵列表[i];
            if (!应屏蔽该精灵(精灵))
            {
                continue;
            }
            记录并禁用单个渲染器(精灵, _被屏蔽精灵, _被屏蔽精灵集);
        }
    }

    private void 记录并禁用粒子系统(ParticleSystem 粒子)
    {
        if (粒子 == null)
        {
            return;
        }
        // Every system is stopped and cleared, children included, but only those that were playing
        // are recorded, so stopped ones are not replayed on restore.
        bool 正在播放 = 粒子.isPlaying;
        粒子.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        粒子.Clear(true);
        if (正在播放 && _被屏蔽粒子集.Add(粒子))
        {
            _被屏蔽粒子.Add(粒子);
        }
    }

    private void 禁用粒子系统(ParticleSystem[] 粒子列表)
    {
        for (int i = 0; i<粒子列表.Length; i++)
        {
            记录并禁用粒子系统(粒子列表[i]);
        }
    }

    private void 恢复粒子系统()
    {
        for (int i = _被屏蔽粒子.Count-1; i >= 0; i--)
        {
            ParticleSystem 粒子 = _被屏蔽粒子[i];
            if (粒子 == null)
            {
                continue;
            }
            // Restarts children too; systems destroyed since recording are skipped.
            粒子.Play(true);
        }
        _被屏蔽粒子.Clear();
        _被屏蔽粒子集.Clear();
    }

    private static bool 应屏蔽该精灵(SpriteRenderer 精灵)
    {
        // Already disabled sprites are never recorded, so a restore cannot switch them on.
        if (精灵 == null || !精灵.enabled)
        {
            return false;
        }

        character 角色 = 精灵.GetComponentInParent<character>(true);
        if (角色 != null &&
            (精灵.transform == 角色.transform || 精灵.transform.parent == 角色.transform))
        {
            return false;
        }

        // Walks from the sprite itself up to the scene root; the first keyword match in any name
        // decides.
        Transform 当前节点 = 精灵.transform;
        while (当前节点 != null)
        {
            string 节点名称 = 当前节点.name;
            if (!string.IsNullOrEmpty(节点名称))
            {
                for (int i = 0; i<特效关键词.Length; i++)
                {
                    if (节点名称.IndexOf(特效关键词[i], System.StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }
                }
            }
            当前节点 = 当前节点.parent;
        }

        // Without a keyword match, a 特效根标记 on the sprite or any ancestor, active or not, still
        // marks it.
        return 精灵.GetComponentInParent<特效根标记>(true) != null;
    }

    private static void 记录并禁用渲染器<T>(
        T[] 渲染器列表,
        List<T> 已屏蔽列表,
        HashSet<T> 已屏蔽集
    ) where T : Renderer
    {
        for (int i = 0; i<渲染器列表.Length; i++)
        {
            记录并禁用单个渲染器(渲染器列表[i], 已屏蔽列表, 已屏蔽集);
        }
    }

    private static void 记录并禁用单个渲染器<T>(
        T 渲染器,
        List<T> 已屏蔽列表,
        HashSet<T> 已屏蔽集
    ) where T : Renderer
    {
        // Skipping disabled renderers means a restore re-enables only what this class turned off.
        if (渲染器 == null || !渲染器.enabled)
        {
            return;
        }
        if (已屏蔽集.Add(渲染器))
        {
            已屏蔽列表.Add(渲染器);
        }
        // Disabled even when already recorded, so one that was turned back on elsewhere is turned
        // off again.
        渲染器.enabled = false;
    }

    private static void 恢复渲染器<T>(List<T> 已屏蔽列表, HashSet<T> 已屏蔽集) where T : Renderer
    {
        for (int i = 已屏蔽列表.Count-1; i >= 0; i--)
        {
            T 渲染器 = 已屏蔽列表[i];
            if (渲染器 == null)
            {
                continue;
            }
            渲染器.enabled = true;
        }
        已屏蔽列表.Clear();
        已屏蔽集.Clear();
    }
}
