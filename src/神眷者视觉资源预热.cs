/*
 * Runs once before the first scene loads. It looks up a fixed list of shaders by name and creates
 * a hidden, persistent material for each one found, keeping those shaders loaded for later use.
 */
using UnityEngine;

/// <summary>
/// 神眷者分包兜底：在场景加载前主动预热所需 Shader。
/// </summary>
public static class 神眷者视觉资源预热
{
    private static readonly string[] 目标Shader名称 =
    {
        "Sprites/Default",
        "Universal Render Pipeline/Particles/Unlit",
        "Particles/Standard Unlit",
        "Legacy Shaders/Particles/Additive"
    };

    private static bool 已预热;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void 预热()
    {
        if (已预热)
        {
            return;
        }

        已预热 = true;

        for (int i = 0; i < 目标Shader名称.Length; i++)
        {
            Shader shader = Shader.Find(目标Shader名称[i]);
            if (shader == null)
            {
                continue;
            }

            Material material = new Material(shader);
            Object.DontDestroyOnLoad(material);
            // These flags keep the unreferenced material from being unloaded or saved.
            material.hideFlags = HideFlags.DontUnloadUnusedAsset | HideFlags.HideAndDontSave;
        }
    }
}
