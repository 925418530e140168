/*
 * Keeps a set of icon clones under a portrait or health bar matched to the bound character's
 * active buffs and debuffs. Every 0.25 s of unscaled time it resolves the character, collects
 * active Buff components from its buff and then its debuff container, and adds clones of the
 * buff状态项 child until there are enough. Surplus clones are hidden rather than destroyed. Each
 * shown clone's Buff状态项 receives the buff at the same index, with buffs listed before debuffs.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 挂在每个 角色头像/血条 下的 “Buff显示容器” 上：
/// 定时扫描绑定角色的 buff 层/debuff 层（仅激活中的Buff组件），按数量克隆模板实例放在本容器里，
/// UI悬浮提示由 Buff状态项 负责。
///
/// 模板为名为 buff状态项 的子物，启动时隐藏；克隆数量不足时补齐，多余的隐藏。
/// </summary>
public class Buff显示容器 : MonoBehaviour
{
    public character 绑定角色;

    [Tooltip("可选：直接指定角色来源（留空则自动取父级 角色头像/血条 的角色）")]
    public character 指定角色;

    private const float 刷新间隔 = 0.25f;

    private Transform _模板;
    private float _刷新计时器;

    private 角色头像 _头像缓存;
    private 血条 _血条缓存;
    private bool _来源已缓存;

    private void Start()
    {
        _模板 = transform.Find("buff状态项");
        if (_模板 != null)
        {
            if (_模板.GetComponent<Buff状态项>() == null)
            {
                _模板.gameObject.AddComponent<Buff状态项>();
            }

            _模板.gameObject.SetActive(false);
        }

        Canvas canvas = GetComponentInParent<Canvas>();
        // A world-space canvas without a camera gets the main camera so pointer events can reach
        // the icons.
        if (canvas != null && canvas.renderMode == RenderMode.WorldSpace && canvas.worldCamera == null)
        {
            canvas.worldCamera = Camera.main;
        }
    }

    private void Update()
    {
        // Unscaled time keeps refreshing while Time.timeScale is 0.
        _刷新计时器 += Time.unscaledDeltaTime;
        if (_刷新计时器 < 刷新间隔)
        {
            return;
        }

        _刷新计时器 = 0f;

        解析绑定角色();
        刷新显示();
    }

    private readonly List<Transform> _实例表 = new List<Transform>();
    private readonly List<Buff> _收集表 = new List<Buff>();

    private void 解析绑定角色()
    {
        // An explicitly assigned character overrides the parent lookup on every tick.
        if (指定角色 != null)
        {
            绑定角色 = 指定角色;
            return;
        }

        // Parent components are looked up once, but their character is re-read each tick, so
        // reassigning it on the portrait or bar is picked up.
        if (!_来源已缓存)
        {
            _头像缓存 = GetComponentInParent<角色头像>();
            _血条缓存 = GetComponentInParent<血条>();
            _来源已缓存 = true;
        }

        character 角色 = _头像缓存 != null ? _头像缓存.角色 : null;
        if (角色 == null && _血条缓存 != null)
        {
            角色 = _血条缓存.角色;
        }

        绑定角色 = 角色;
    }

    private void 刷新显示()
    {
        if (_模板 == null)
        {
            return;
        }

        _收集表.Clear();

        if (绑定角色 != null)
        {
            收集激活Buff(绑定角色.buff, _收集表);
            收集激活Buff(绑定角色.debuff, _收集表);
        }

        // Clones are only ever added, so the pool stays at the largest count seen so far.
        while (_实例表.Count < _收集表.Count)
        {
            Transform 实例 = Instantiate(_模板, transform, false);
            实例.gameObject.SetActive(true);
            _实例表.Add(实例);
        }

        for (int i = 0; i < _实例表.Count; i++)
        {
            Buff状态项 状态 = _实例表[i].GetComponent<Buff状态项>();
            bool 需要显示 = i < _收集表.Count;

            if (_实例表[i].gameObject.activeSelf != 需要显示)
            {
                _实例表[i].gameObject.SetActive(需要显示);
            }

            if (需要显示 && 状态 != null)
            {
                状态.初始化(_收集表[i]);
            }
        }
    }

    private static void 收集激活Buff(Transform 容器, List<Buff> 结果)
    {
        if (容器 == null)
        {
            return;
        }

        for (int i = 0; i < 容器.childCount; i++)
        {
            Transform 子 = 容器.GetChild(i);
            // Only children active in the hierarchy whose Buff is enabled are counted, so inactive
            // pooled buffs are skipped.
            if (子 == null || !子.gameObject.activeInHierarchy)
            {
                continue;
            }

            Buff buff = 子.GetComponent<Buff>();
            if (buff != null && buff.isActiveAndEnabled)
            {
                结果.Add(buff);
            }
        }
    }
}
