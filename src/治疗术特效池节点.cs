/*
 * Caches every SpriteRenderer in the hierarchy together with its color at that moment, plus every
 * ParticleSystem, inactive children included. The arrays stay empty until 初始化 runs; after that,
 * 初始颜色[i] holds the color of 精灵渲染器[i].
 */
using UnityEngine;

public sealed class 治疗术特效池节点 : MonoBehaviour
{
    public SpriteRenderer[] 精灵渲染器 = System.Array.Empty<SpriteRenderer>();
    public Color[] 初始颜色 = System.Array.Empty<Color>();
    public ParticleSystem[] 粒子系统列表 = System.Array.Empty<ParticleSystem>();

    public void 初始化()
    {
        精灵渲染器 = GetComponentsInChildren<SpriteRenderer>(true);
        初始颜色 = new Color[精灵渲染器.Length];
        for (int i = 0; i < 精灵渲染器.Length; i++)
        {
            初始颜色[i] = 精灵渲染器[i] != null ? 精灵渲染器[i].color : Color.white;
        }

        粒子系统列表 = GetComponentsInChildren<ParticleSystem>(true);
    }
}
