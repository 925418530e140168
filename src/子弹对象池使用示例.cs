/*
 * Demonstrates the bullet creation helper through Inspector context-menu entries. The entries fire
 * one bullet, fire a timed batch through a coroutine, spawn a ring around the fire point, clear
 * all bullets, and read the active count. After each creation it fills in the caster and parent
 * skill on the 子弹Base component when the spawned object has one.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 子弹对象池使用示例
/// 演示如何实现和使用子弹对象池系统
/// </summary>
public class 子弹对象池使用示例 : MonoBehaviour
{
    [Header("示例配置")]
    public GameObject 子弹预制体;
    public int 子弹数量 = 5;
    public float 子弹间隔 = 0.1f;
    public Transform 发射点;

    [Header("技能属性")]
    public character 释放人;
    public SkillBase 父技能;

    /// <summary>
    /// 示例1：发射单个子弹
    /// </summary>
    public void 发射单个子弹示例()
    {
        // Both the prefab and the fire point are needed to spawn.
        if (子弹预制体 == null || 发射点 == null)
        {
            return;
        }

        // 使用对象池创建子弹
        GameObject 子弹 = 子弹对象池辅助.创建子弹(子弹预制体, 发射点.position, 发射点.rotation);

        if (子弹 != null)
        {
            子弹Base 子弹脚本 = 子弹.GetComponent<子弹Base>();
            if (子弹脚本 != null)
            {
                子弹脚本.释放人 = 释放人;
                子弹脚本.父技能 = 父技能;
            }
        }
    }

    /// <summary>
    /// 示例2：批量发射子弹
    /// </summary>
    public void 批量发射子弹示例()
    {
        StartCoroutine(批量发射协程());
    }

    private IEnumerator 批量发射协程()
    {
        // Each pass spawns one bullet and then waits 子弹间隔 seconds. Five bullets at 0.1 s therefore
        // spread over about half a second.
        for (int i = 0; i < 子弹数量; i++)
        {
            // 在发射点周围随机生成
            Vector3 位置 = 发射点.position + new Vector3(
                UnityEngine.Random.Range(-1f, 1f),
                UnityEngine.Random.Range(-1f, 1f),
                0f
            );

            // 随机旋转
            Quaternion 旋转 = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 360));
            // The bullet is placed up to 1 unit off the fire point on each axis. The int overload
            // of Random.Range yields whole-degree angles from 0 to 359.
            GameObject 子弹 = 子弹对象池辅助.创建子弹(子弹预制体, 位置, 旋转);

            if (子弹 != null)
            {
                子弹Base 子弹脚本 = 子弹.GetComponent<子弹Base>();
                if (子弹脚本 != null)
                {
                    子弹脚本.释放人 = 释放人;
                    子弹脚本.父技能 = 父技能;
                    // These assignments replace the prefab's own values for every bullet in the
                    // batch.
                    子弹脚本.伤害倍率 = 100;
                    子弹脚本.穿透 = 1;
                    子弹脚本.子弹速度 = 10f;
                    子弹脚本.生命周期 = 3f;
                }
            }

            // 等待指定时间
            yield return new WaitForSeconds(子弹间隔);
        }
    }

    /// <summary>
    /// 示例3：环形发射（使用对象池）
    /// </summary>
    public void 环形发射示例()
    {
        // Rejecting zero or negative counts keeps the division below from producing an infinite
        // step.
        if (子弹数量 <= 0)
        {
            Debug.LogWarning("子弹数量必须大于0");
            return;
        }

        // Bullets are spaced evenly around a full circle. Example: 5 bullets give a 72° step at
        // 0°, 72°, 144°, 216° and 288°.
        float 角度步长 = 360f / 子弹数量;

        for (int i = 0; i < 子弹数量; i++)
        {
            // 计算每个子弹的位置（围绕发射点）
            float 当前角度 = i * 角度步长; Vector3 方向 = new Vector3(
                Mathf.Cos(当前角度 * Mathf.Deg2Rad),
                Mathf.Sin(当前角度 * Mathf.Deg2Rad),
                0f
            );

            // Each bullet sits on a circle of radius 2 units around the fire point.
            Vector3 位置 = 发射点.position + 方向 * 2f;
            // With forward fixed to +Z and up set to 方向, the bullet's local Y axis points outward
            // along its spoke.
            GameObject 子弹 = 子弹对象池辅助.创建子弹(子弹预制体, 位置, Quaternion.LookRotation(Vector3.forward, 方向));

            if (子弹 != null)
            {
                子弹Base 子弹脚本 = 子弹.GetComponent<子弹Base>();
                if (子弹脚本 != null)
                {
                    子弹脚本.释放人 = 释放人;
                    子弹脚本.父技能 = 父技能;
                }
            }
        }
    }

    /// <summary>
    /// 示例4：清理所有子弹
    /// </summary>
    public void 清理所有子弹示例()
    {
        子弹对象池辅助.清空所有子弹();
    }

    /// <summary>
    /// 示例5：查看子弹状态
    /// </summary>
    public void 检查子弹状态()
    {
        int 活跃数量 = 子弹对象池辅助.获取活跃子弹数量();
    }

    // 快速测试菜单方法
    [ContextMenu("测试发射单个子弹")]
    private void 测试发射单个子弹()
    {
        发射单个子弹示例();
    }

    [ContextMenu("测试批量发射")]
    private void 测试批量发射()
    {
        批量发射子弹示例();
    }

    [ContextMenu("测试环形发射")]
    private void 测试环形发射()
    {
        环形发射示例();
    }

    [ContextMenu("测试清理子弹")]
    private void 测试清理子弹()
    {
        清理所有子弹示例();
    }

    [ContextMenu("检查子弹状态")]
    private void 测试检查状态()
    {
        检查子弹状态();
    }
}
