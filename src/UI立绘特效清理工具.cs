/*
 * Turns a character GameObject hierarchy into a still display copy for UI. It first swaps
 * status-effect sprite materials back to GamePlay's normal material, then calls 池对象清理工具.强制清理. Next
 * it stops and hides every particle system, trail, line and audio source in the hierarchy,
 * inactive children included. Only when 禁用角色行为 is true does it also disable the root's character
 * script and shut off 2D bodies and colliders.
 */
using UnityEngine;

/// <summary>
/// 处理进入商店、结算等 UI 立绘前使用的清理工具。
/// 默认只做纯显示清理，不改变 collider、不禁用脚本、不改变其他角色状态。
/// </summary>
public static class UI立绘特效清理工具
{
    public static void 处理为UI立绘(GameObject 根对象, bool 禁用角色行为 = false)
    {
        if (根对象 == null)
        {
            return;
        }

        清理运行时状态材质(根对象);
        池对象清理工具.强制清理(根对象);

        ParticleSystem[] 粒子系统 = 根对象.GetComponentsInChildren<ParticleSystem>(true);
        for (int i = 0; i < 粒子系统.Length; i++)
        {
            ParticleSystem 粒子 = 粒子系统[i];
            if (粒子 == null)
            {
                continue;
            }

            var main = 粒子.main;
            // Clearing playOnAwake and loop and disabling emission keep the system from producing
            // particles again if the object is re-enabled or played later.
            main.playOnAwake = false;
            main.loop = false;

            var emission = 粒子.emission;
            emission.enabled = false;

            // Passing true also stops child systems and clears their live particles. Clear(true)
            // then removes anything still left in the system and its children.
            粒子.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            粒子.Clear(true);

            ParticleSystemRenderer 渲染器 = 粒子.GetComponent<ParticleSystemRenderer>();
            if (渲染器 != null)
            {
                渲染器.enabled = false;
            }
        }

        TrailRenderer[] 拖尾列表 = 根对象.GetComponentsInChildren<TrailRenderer>(true);
        for (int i = 0; i < 拖尾列表.Length; i++)
        {
            TrailRenderer 拖尾 = 拖尾列表[i];
            if (拖尾 == null)
            {
                continue;
            }

            拖尾.Clear();
            拖尾.emitting = false;
            拖尾.enabled = false;
        }

        LineRenderer[] 线条列表 = 根对象.GetComponentsInChildren<LineRenderer>(true);
        for (int i = 0; i < 线条列表.Length; i++)
        {
            LineRenderer 线条 = 线条列表[i];
            if (线条 == null)
            {
                continue;
            }

            // Setting positionCount to 0 drops all stored points, as well as hiding the renderer.
            线条.positionCount = 0;
            线条.enabled = false;
        }

        AudioSource[] 音频列表 = 根对象.GetComponentsInChildren<AudioSource>(true);
        for (int i = 0; i < 音频列表.Length; i++)
        {
            AudioSource 音频 = 音频列表[i];
            if (音频 == null)
            {
                continue;
            }

            音频.Stop();
            音频.enabled = false;
        }

        if (禁用角色行为)
        {
            // The character script is looked up on the root only, whereas bodies and colliders
            // come from the whole hierarchy.
            character 角色脚本 = 根对象.GetComponent<character>();
            if (角色脚本 != null)
            {
                角色脚本.enabled = false;
            }

            Rigidbody2D[] 刚体列表 = 根对象.GetComponentsInChildren<Rigidbody2D>(true);
            for (int i = 0; i < 刚体列表.Length; i++)
            {
                Rigidbody2D 刚体 = 刚体列表[i];
                if (刚体 == null)
                {
                    continue;
                }

                // Velocities and gravity are zeroed before simulation is switched off, so a body
                // that is later simulated again starts at rest.
                刚体.linearVelocity = Vector2.zero;
                刚体.angularVelocity = 0f;
                刚体.gravityScale = 0f;
                刚体.simulated = false;
            }

            Collider2D[] 碰撞体列表 = 根对象.GetComponentsInChildren<Collider2D>(true);
            for (int i = 0; i < 碰撞体列表.Length; i++)
            {
                Collider2D 碰撞体 = 碰撞体列表[i];
                if (碰撞体 == null)
                {
                    continue;
                }

                碰撞体.enabled = false;
            }
        }
    }

    private static void 清理运行时状态材质(GameObject 根对象)
    {
        // Without a normal material to swap in, sprite materials are left untouched.
        if (GamePlay.Instance == null || GamePlay.Instance.普通材质 == null)
        {
            return;
        }

        SpriteRenderer[] 精灵列表 = 根对象.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < 精灵列表.Length; i++)
        {
            SpriteRenderer 精灵 = 精灵列表[i];
            if (精灵 == null || 精灵.sharedMaterial == null)
            {
                continue;
            }

            if (是运行时状态材质(精灵.sharedMaterial))
            {
                精灵.sharedMaterial = GamePlay.Instance.普通材质;
            }
        }
    }

    private static bool 是运行时状态材质(Material 材质)
    {
        if (材质 == null || GamePlay.Instance == null)
        {
            return false;
        }

        // Checks the material against the five status materials held by GamePlay and against
        // 东方神话效果辅助.是法天相地描边材质.
        return 是同一材质或其实例(材质, GamePlay.Instance.受击材质) ||
               是同一材质或其实例(材质, GamePlay.Instance.中毒材质) ||
               是同一材质或其实例(材质, GamePlay.Instance.冻结材质) ||
               是同一材质或其实例(材质, GamePlay.Instance.燃烧材质) ||
               是同一材质或其实例(材质, GamePlay.Instance.赐福材质) ||
               东方神话效果辅助.是法天相地描边材质(材质);
    }

    private static bool 是同一材质或其实例(Material 当前, Material 模板)
    {
        // Unity names a material copied through Renderer.material "<name> (Instance)", so the
        // name-prefix test matches such a copy to its template. It also matches any other material
        // whose name begins with the template's name.
        return 模板 != null && 当前 != null && (当前 == 模板 || 当前.name.StartsWith(模板.name));
    }
}
