/*
 * Builds a small green sprite effect as children of this object and animates it. 初始化 creates a
 * pulsing core, a larger pulsing halo and seven diamond petals. Update then circles the petals
 * around the centre. Update does nothing until 初始化 has filled the petal array.
 */
using UnityEngine;
using DG.Tweening;

public class 幻化森之妖精特效控制 : MonoBehaviour
{
    // 森系颜色缓存
    private static readonly Color _核心绿 = new Color(0.48f, 0.95f, 0.48f, 0.88f);
    private static readonly Color _花瓣绿 = new Color(0.65f, 1f, 0.55f, 0.7f);
    private static readonly Color _内侧色 = new Color(0.82f, 1f, 0.72f, 0.28f);

    private GameObject[] _花瓣;
    private GameObject _核心;
    private GameObject _内侧光晕;
    private float _角度;

    public void 初始化(character 释放者)
    {
        // 绿色半透明核心
        _核心 = new GameObject("森_核心");
        _核心.transform.SetParent(transform, false);
        _核心.transform.localPosition = Vector3.zero;
        _核心.transform.localScale = Vector3.one * 0.04f;
        var 核心渲染 = _核心.AddComponent<SpriteRenderer>();
        核心渲染.sprite = BOSS_VFX辅助.获取圆形精灵();
        核心渲染.color = _核心绿;
        核心渲染.sortingLayerName = "Default";
        // Sorting orders 20, 19 and 18 draw the core above the petals and the petals above the
        // halo.
        核心渲染.sortingOrder = 20;
        // The core grows from 0.04 to 0.06 over 0.35 seconds and shrinks back, endlessly; SetLink
        // ties the tween to the core object so the tween ends when that object is destroyed.
        _核心.transform.DOScale(0.06f, 0.35f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).SetLink(_核心);

        _内侧光晕 = new GameObject("森_光晕");
        _内侧光晕.transform.SetParent(transform, false);
        _内侧光晕.transform.localPosition = Vector3.zero;
        _内侧光晕.transform.localScale = Vector3.one * 0.14f;
        var 内侧渲染 = _内侧光晕.AddComponent<SpriteRenderer>();
        内侧渲染.sprite = BOSS_VFX辅助.获取圆形精灵();
        内侧渲染.color = _内侧色;
        内侧渲染.sortingLayerName = "Default";
        内侧渲染.sortingOrder = 18;
        _内侧光晕.transform.DOScale(0.18f, 0.55f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).SetLink(_内侧光晕);

        // 菱形花瓣（绿色半透明菱形）
        _花瓣 = new GameObject[7];
        for (int i = 0; i < 7; i++)
        {
            _花瓣[i] = new GameObject($"森_花瓣{i}");
            _花瓣[i].transform.SetParent(transform, false);
            var sr = _花瓣[i].AddComponent<SpriteRenderer>();
            sr.sprite = BOSS_VFX辅助.获取菱形精灵();
            sr.color = _花瓣绿;
            sr.sortingLayerName = "Default";
            sr.sortingOrder = 19;
            // Each petal gets its own random size between 0.03 and 0.045, so the ring looks
            // uneven.
            _花瓣[i].transform.localScale = Vector3.one * UnityEngine.Random.Range(0.03f, 0.045f);
        }
    }

    void Update()
    {
        if (_花瓣 == null) return;

        _角度 += 40f * Time.deltaTime;
        float 半径 = 0.04f;
        for (int i = 0; i < _花瓣.Length; i++)
        {
            if (_花瓣[i] == null) continue;
            // Petals are spaced evenly around the circle; with seven petals each is offset 360/7,
            // about 51.4 degrees, from the previous one.
            float 角度 = (_角度 + 360f / _花瓣.Length * i) * Mathf.Deg2Rad;
            // 柔和浮动
            float 波动 = Mathf.Sin(Time.time * 1.5f + i) * 0.005f;
            _花瓣[i].transform.localPosition = new Vector3(
                Mathf.Cos(角度) * 半径,
                Mathf.Sin(角度) * 半径 + 波动,
                0f
            );
            _花瓣[i].transform.Rotate(0, 0, 60f * Time.deltaTime);
        }
    }
}
