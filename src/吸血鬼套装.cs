/*
 * Drives the vampire set's visual halo and reports its heal bonus. 吸血鬼套装 polls the equipped piece
 * count each frame and, when it changes, creates or destroys one halo object that follows the
 * wearer. The halo is animated by 吸血鬼套装光环控制, which orbits three red dots and spawns short-lived
 * rising blood particles through coroutines. The heal bonus and the four description strings share
 * the same tiers: 25%, 45%, 65% and 90%.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class 吸血鬼套装 : 套装效果
{
    GameObject _光环实例;
    /// <summary>
    /// Last piece count seen by Update. It starts at 0, so the first frame with any pieces equipped
    /// counts as a change and shows the halo.
    /// </summary>
    int _上次件数;

    void Update()
    {
        if (释放人 == null) return;

        // 套装件数变化时更新光环
        if (套装件数 != _上次件数)
        {
            // Stored before acting, so the halo is created or removed only on the frame the count
            // changes, not every frame.
            _上次件数 = 套装件数;
            if (套装件数 >= 1)
                确保显示光环();
            else
                移除光环();
        }
    }

    void OnDisable()
    {
        移除光环();
        // Resetting to 0 makes Update treat the count as changed after the component is
        // re-enabled, so the halo destroyed here gets rebuilt.
        _上次件数 = 0;
    }

    void OnDestroy()
    {
        移除光环();
    }

    void 确保显示光环()
    {
        // This guard makes the method idempotent, so at most one halo exists per set component.
        if (_光环实例 != null || 释放人 == null) return;

        // 跟随穿戴者的统一特效容器；特效屏蔽时为 null，不显示光环
        _光环实例 = AffixVFXHelper.创建统一特效容器("吸血鬼光环", 释放人.transform.position, 释放人.transform);
        // When no container comes back, no controller or activation effect is added; the next
        // count change tries again.
        if (_光环实例 == null) return;
        _光环实例.AddComponent<吸血鬼套装光环控制>().初始化();
        AffixVFXHelper.播放吸血鬼套装激活特效(释放人.transform.position);
    }

    void 移除光环()
    {
        if (_光环实例 != null)
        {
            UnityEngine.Object.Destroy(_光环实例);
            _光环实例 = null;
        }
    }

    public void 触发吸血特效(Vector3 目标位置)
    {
        if (释放人 == null) return;
    }

    public void 触发治疗特效(float 治疗量)
    {
        if (释放人 == null) return;
    }

    /// <summary>
    /// Tiers by piece count: 1–2 pieces give 0.25, 3 give 0.45, 4 give 0.65, 5 or more give 0.90,
    /// and 0 gives nothing. For example, 套装件数 = 4 fails the first check and returns 0.65.
    /// </summary>
    public float 获取吸血治疗加成()
    {
        if (套装件数 >= 5) return 0.90f;
        if (套装件数 >= 4) return 0.65f;
        if (套装件数 >= 3) return 0.45f;
        if (套装件数 >= 1) return 0.25f;
        return 0f;
    }

    public override void 主描述刷新()
    {
        string 模板 = I2.Loc.LocalizationManager.GetTranslation("套装_吸血鬼_基础", true, 0, true, false, null, null, true) ?? string.Empty;
        // Every tier reuses the same base template with only the number changed; each number
        // equals the matching 获取吸血治疗加成 fraction times 100.
        主描述 = string.Format(模板, 25);
    }

    public override void 三件效果()
    {
        string 模板 = I2.Loc.LocalizationManager.GetTranslation("套装_吸血鬼_基础", true, 0, true, false, null, null, true) ?? string.Empty;
        三件描述 = string.Format(模板, 45);
    }

    public override void 四件效果()
    {
        string 模板 = I2.Loc.LocalizationManager.GetTranslation("套装_吸血鬼_基础", true, 0, true, false, null, null, true) ?? string.Empty;
        四件描述 = string.Format(模板, 65);
    }

    public override void 五件效果()
    {
        string 模板 = I2.Loc.LocalizationManager.GetTranslation("套装_吸血鬼_基础", true, 0, true, false, null, null, true) ?? string.Empty;
        五件描述 = string.Format(模板, 90);
    }
}

public class 吸血鬼套装光环控制 : MonoBehaviour
{
    static readonly Color _暗红 = new Color(0.75f, 0.05f, 0.05f, 0.65f);
    static readonly Color _鲜红 = new Color(1f, 0.15f, 0.15f, 0.5f);

    float _角度;
    GameObject[] _环绕点;
    float _下次粒子时间;

    public void 初始化()
    {
        // Must run right after AddComponent, because Update indexes this array without checking
        // the array itself for null.
        _环绕点 = new GameObject[3];
        for (int i = 0; i < _环绕点.Length; i++)
        {
            _环绕点[i] = new GameObject("吸血鬼光点");
            _环绕点[i].transform.SetParent(transform, false);
            var sr = _环绕点[i].AddComponent<SpriteRenderer>();
            sr.sprite = BOSS_VFX辅助.获取圆形精灵();
            sr.color = Color.Lerp(_暗红, _鲜红, UnityEngine.Random.value * 0.4f);
            sr.sortingOrder = 11;
            _环绕点[i].transform.localScale = Vector3.one * UnityEngine.Random.Range(0.036f, 0.052f);
        }
        // The first blood particle appears 0.3 s after creation.
        _下次粒子时间 = Time.time + 0.3f;
    }

    void Update()
    {
        _角度 += 70f * Time.deltaTime;
        float 半径 = 0.22f;
        for (int i = 0; i < _环绕点.Length; i++)
        {
            if (_环绕点[i] == null) continue;
            // Dots sit 360/3 = 120° apart and the ring turns at 70°/s. The y radius is scaled by
            // 0.6, giving an ellipse 0.22 wide and 0.132 tall, plus a sine bob of up to 0.03
            // offset by index so the dots bob out of step.
            float 角 = (_角度 + 360f / _环绕点.Length * i) * Mathf.Deg2Rad;
            float y = Mathf.Sin(Time.time * 2.5f + i) * 0.03f;
            _环绕点[i].transform.localPosition = new Vector3(Mathf.Cos(角) * 半径, Mathf.Sin(角) * 半径 * 0.6f + y, 0f);
        }

        if (Time.time >= _下次粒子时间)
        {
            // Each particle schedules the next one after a random 0.25–0.5 s, so several particle
            // coroutines can run at once.
            _下次粒子时间 = Time.time + UnityEngine.Random.Range(0.25f, 0.5f);
            StartCoroutine(血液粒子上升());
        }
    }

    System.Collections.IEnumerator 血液粒子上升()
    {
        float x = UnityEngine.Random.Range(-0.18f, 0.18f);
        // Each particle starts just below the halo centre at a random x within ±0.18.
        Color 颜色 = Color.Lerp(_暗红, new Color(1f, 0.2f, 0.2f, 0.55f), UnityEngine.Random.value * 0.5f);
        GameObject go = BOSS_VFX辅助.创建2D粒子("血粒子", BOSS_VFX辅助.获取圆形精灵(), 颜色, UnityEngine.Random.Range(0.010f, 0.020f), transform, new Vector3(x, -0.12f, 0f), 10);
        if (go == null) yield break;
        SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
        float 时长 = UnityEngine.Random.Range(0.45f, 0.7f);
        float t = 0f;
        float 速 = UnityEngine.Random.Range(0.28f, 0.5f);
        // The loop also stops early if the particle object has already been destroyed.
        while (t < 时长 && go != null)
        {
            t += Time.deltaTime;
            // p runs from 0 to 1 over the lifetime, so alpha fades linearly from the start alpha
            // to 0. Meanwhile the particle rises at 速 units/s and sways sideways with a sin(4t)
            // wobble.
            float p = t / 时长;
            go.transform.localPosition += Vector3.up * 速 * Time.deltaTime;
            go.transform.localPosition += Vector3.right * Mathf.Sin(t * 4f) * 0.15f * Time.deltaTime;
            if (sr != null) { var c = sr.color; c.a = 颜色.a * (1f - p); sr.color = c; }
            yield return null;
        }
        if (go != null) UnityEngine.Object.Destroy(go);
    }
}
