/*
 * Casts a ring of swords around a target point, makes them orbit, then launches each one at the
 * target in turn. 释放技能 must run first: it records 目标位置 and 目标存活, and later coroutines and tween
 * closures read these fields. 执行剑阵攻击 spawns swords at set intervals and starts an orbit tween for
 * each, then kills those tweens in spawn order and starts one flight coroutine per sword. Each
 * flight ends with a forced hit check. If 尝试剑圣穿梭 succeeds, the sword flies back to the caster and
 * checks again before it is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class 剑圣十四斩 : SkillBase
{
    [Header("技能参数")]
    public float 初始生成半径 = 3.25f;      // 剑初始生成距离
    public float 环绕半径 = 1.56f;         // 环绕时的半径
    public float 环绕时间 = 2f;            // 环绕持续时间
    public float 旋转速度 = 360f;          // 环绕期间旋转的总角度
    public float 剑间隔时间 = 0.03f;       // 剑生成间隔时间（极快速）
    public float 剑飞行时间 = 0.5f;        // 剑飞向目标的时间
    public float 聚拢范围 = 0.1f;          // 聚拢到目标时的随机范围
    public float 散射半径 = 2.5f;          // 散射攻击时的随机半径
    public float 发射延迟比例 = 0.5f;      // 环绕时间后延迟发射的比例（0.5表示环绕1秒后才开始发射）
    public float 中心上移偏移 = 0.5f;      // 剑阵中心上移偏移

    /// <summary>
    /// Fixed when the skill is cast, so the orbit centre stays where the target was at that moment.
    /// Every orbit update and each flight fallback read it.
    /// </summary>
    private Vector3 目标位置;             // 目标位置
    /// <summary>
    /// Tells 剑飞向目标 whether it may follow the target's live transform.
    /// </summary>
    private bool 目标存活;               // 目标是否存活

    public override void 生成主描述()
    {
        主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_剑圣十四斩描述");
    }

    public override IEnumerator 释放技能()
    {
        // 寻找最近的敌人
        释放者.查找目标();
        
        // 确定目标位置和存活状态
        if (释放者.目标 != null && 释放者.目标.GetComponent<character>().true_hp > 0)
        {
            // Takes a copy of the position, so later target movement only affects the flight
            // phase.
            目标位置 = 释放者.目标.transform.position;
            目标存活 = true;
        }
        else
        {
            // 如果没有目标，设置为角色前方的位置
            目标位置 = 释放者.transform.position + 释放者.transform.right * 2f;
            // With no living target, every flight uses the stored point 2 units to the caster's
            // right.
            目标存活 = false;
        }
        
        // Waiting here keeps the skill coroutine running until the launches and the final wait
        // have finished.
        yield return StartCoroutine(执行剑阵攻击());
    }

    private IEnumerator 执行剑阵攻击()
    {
        // 存储生成的剑
        List<GameObject> 剑列表 = new List<GameObject>();
        // 存储剑的环绕动画
        List<Tween> 环绕动画列表 = new List<Tween>();
        
        // 间隔等待时间
        WaitForSeconds 剑生成等待 = 协程优化工具.等待(Mathf.Max(0.01f, 剑间隔时间));
        
        // 生成关联数量的剑
        int 实际子弹数量 = Mathf.Max(1, 子弹数量);
        // With 14 swords they are spaced 360/14 ≈ 25.7° apart, so sword 3 sits at ≈77.1°. Spawning
        // lasts about 14 × 0.03 = 0.42 s. The spawn point has no upward offset; the orbit update
        // adds 中心上移偏移 from its first frame.
        for (int i = 0; i < 实际子弹数量; i++)
        {
            // 计算剑的初始角度（均匀分布）
            float 初始角度 = (360f / 实际子弹数量) * i;
            
            // 计算剑的初始位置
            Vector3 剑初始位置 = 目标位置 + Quaternion.Euler(0, 0, 初始角度) * Vector3.right * 初始生成半径;
            
            // 生成剑
            GameObject 剑 = 创建自由子弹(子弹, 剑初始位置);
            // Starts at zero scale so the DOScale in 启动环绕效果 grows the sword from nothing.
            剑.transform.localScale = Vector3.zero;
            
            // 设置子弹生命周期
            子弹Base 子弹组件 = 剑.GetComponent<子弹Base>();
            if (子弹组件 != null)
            {
                // With the defaults and 14 swords this is 2 + 14 × 0.2 + 0.5 = 5.3 s, plus
                // 1.5 s. It covers spawning, orbiting, launching and flying.
                子弹组件.生命周期 = 环绕时间 + 实际子弹数量 * 0.2f + 剑飞行时间 + 1.5f; // 增加生命周期以确保所有剑都能完成完整的动画过程
            }
            
            // 剑列表 and 环绕动画列表 stay index-aligned, so index i finds the matching orbit tween at
            // launch.
            剑列表.Add(剑);
            
            // 启动环绕动画
            Tween 环绕动画 = 启动环绕效果(剑, 初始角度);
            环绕动画列表.Add(环绕动画);
            
            // 短暂等待下一把剑生成
            yield return 剑生成等待;
        }
        
        // 延迟指定比例的环绕时间后再发射剑
        float 延迟时间 = 环绕时间 * 发射延迟比例;
        // With the defaults this waits 2 × 0.5 = 1 s after the last spawn. Each orbit lasts 环绕时间
        // from its own spawn, so the orbits are still running when launching starts.
        yield return 协程优化工具.等待(Mathf.Max(0.01f, 延迟时间));
        
        // 计算发射间隔，把剩余的环绕时间平均分给每把剑
        float 总发射时间 = 环绕时间 * (1 - 发射延迟比例);
        // Example: (2 × 0.5) / 14 ≈ 0.071 s is inside the clamp. With 3 swords, 0.333 s is clamped
        // down to 0.2 s.
        float 发射间隔 = 总发射时间 / Mathf.Max(1, 实际子弹数量);
        
        // 限制发射间隔范围，确保发射过程足够快
        发射间隔 = Mathf.Clamp(发射间隔, 0.05f, 0.2f);
        
        // 按顺序发射剑，确保先生成的剑先飞
        WaitForSeconds 发射间隔等待 = 协程优化工具.等待(发射间隔);
        for (int i = 0; i < 剑列表.Count; i++)
        {
            GameObject 剑 = 剑列表[i];
            // A null sword is skipped with no wait, so the stagger closes up.
            if (剑 != null)
            {
                // 立即停止环绕动画，确保剑可以开始飞行
                if (i < 环绕动画列表.Count && 环绕动画列表[i] != null)
                {
                    // The orbit's OnUpdate writes the position every frame and would override the
                    // flight's local moves if it were left alive.
                    环绕动画列表[i].Kill();
                }
                
                // Not awaited, so the flights overlap, each one starting 发射间隔 after the last. The
                // index decides whether it scatters.
                StartCoroutine(剑飞向目标(剑, i));
                yield return 发射间隔等待;
            }
        }
        
        // 等待所有剑完成飞行和销毁
        yield return 协程优化工具.等待(Mathf.Max(0.01f, 剑飞行时间 + 0.8f));
    }

    /// <summary>
    /// Joins a radius tween (初始生成半径 eases to 环绕半径) and an angle tween (adds 旋转速度 degrees linearly)
    /// over 环绕时间. Both write captured locals, and OnUpdate turns them into a position. The scale
    /// tween is not in the sequence, so killing the sequence leaves it running.
    /// </summary>
    private Tween 启动环绕效果(GameObject 剑, float 初始角度)
    {
        if (剑 == null) return null;
        
        // 剑出现时的动画 - 从0缩放到0.6
        剑.transform.DOScale(Vector3.one * 0.6f, 0.3f).SetEase(Ease.OutBack);
        
        // 创建环绕动画序列
        Sequence 环绕序列 = DOTween.Sequence();
        
        // 当前状态变量
        float 当前半径 = 初始生成半径;
        // Each call gets its own copies of these locals through the closures.
        float 当前角度 = 初始角度;
        
        // 添加半径动画（从生成半径到环绕半径）
        环绕序列.Join(DOTween.To(
            () => 当前半径,
            r => 当前半径 = r,
            环绕半径,
            环绕时间
        ).SetEase(Ease.OutCubic));
        
        // 添加角度动画（持续旋转）
        环绕序列.Join(
            DOTween.To(
                () => 当前角度,
                a => 当前角度 = a,
                当前角度 + 旋转速度,
                环绕时间
            )
            .SetEase(Ease.Linear)
            .OnUpdate(() => {
                // 检查剑是否还存在
                if (剑 == null || !剑.activeInHierarchy)
                {
                    // Killing the whole sequence from inside the callback stops the radius tween
                    // as well, once the sword is deactivated.
                    环绕序列.Kill();
                    return;
                }
                
                // 计算基于当前角度和半径的位置
                Vector3 环绕位置 = 目标位置 + 
                                   Vector3.up * 中心上移偏移 +
                                   Quaternion.Euler(0, 0, 当前角度) * 
                                   Vector3.right * (当前半径);
                
                // 设置剑的位置
                剑.transform.position = 环绕位置;
                
                // 设置剑的旋转，使其沿环绕方向
                float 剑旋转角度 = 当前角度 + 90f;
                // The +90° makes the sword face along its path. At angle 0 it sits right of centre
                // and points up, matching counterclockwise travel when 旋转速度 is positive.
                剑.transform.rotation = Quaternion.AngleAxis(剑旋转角度, Vector3.forward);
            })
        );
        
        return 环绕序列;
    }



    private IEnumerator 剑飞向目标(GameObject 剑, int 索引 = 0)
    {
        // Can be null if the sword was destroyed before launch.
        if (剑 == null) yield break;
        
        // 获取子弹组件
        子弹Base 子弹组件 = 剑.GetComponent<子弹Base>();
        if (子弹组件 != null)
        {
            子弹组件.穿透 = 1; // 设置穿透次数为1
        }
        
        // 计算最终瞄准位置（带随机偏移，实现聚拢/散射）
        Vector3 最终目标位置;
        // 交替聚拢（0,1,3,4...）和散射（2,5,8...）
        bool 是散射 = (索引 % 3) == 2;
        
        // 获取实时目标位置
        Vector3 实时目标位置;
        // Follows the target live only if it was alive at cast time and is still assigned.
        if (目标存活 && 释放者.目标 != null)
        {
            实时目标位置 = 释放者.目标.transform.position;
        }
        else
        {
            实时目标位置 = 目标位置;
        }
        
        // With 14 swords, indices 2, 5, 8 and 11 scatter.
        if (是散射)
        {
            // 散射攻击：基于实时目标位置生成随机半径的瞄准点
            Vector2 随机偏移 = UnityEngine.Random.insideUnitCircle * 散射半径;
            Vector3 散射中心 = 实时目标位置 + new Vector3(随机偏移.x, 随机偏移.y, 0);
            // Converts to the parent's local space because the flight uses DOLocalMove.
            最终目标位置 = 剑.transform.parent != null
                ? 剑.transform.parent.InverseTransformPoint(散射中心)
                : 散射中心;
        }
        else
        {
            // 聚拢攻击：基于实时目标位置的小范围随机偏移
            最终目标位置 = 剑.transform.parent != null
                ? 剑.transform.parent.InverseTransformPoint(实时目标位置)
                : 实时目标位置;
            // The jitter is added in local space, up to ±聚拢范围 on each axis.
            最终目标位置 += new Vector3(
                UnityEngine.Random.Range(-聚拢范围, 聚拢范围),
                UnityEngine.Random.Range(-聚拢范围, 聚拢范围),
                0
            );
        }
        
        // 模拟快速突刺的运动轨迹
        Sequence 剑飞行序列 = DOTween.Sequence();
        
        // 从当前位置直接旋转到目标方向
        Vector3 当前位置 = 剑.transform.localPosition;
        // 计算目标方向（使用Vector2确保返回Vector2类型）
        Vector2 方向向量 = (Vector2)(最终目标位置 - 当前位置).normalized;
        // 正确计算旋转角度，使用标准Z轴旋转
        float 目标角度 = Mathf.Atan2(方向向量.y, 方向向量.x) * Mathf.Rad2Deg;
        
        // 添加快速旋转到目标方向的动画
        剑飞行序列.Append(剑.transform.DORotate(new Vector3(0, 0, 目标角度), 0.05f, RotateMode.Fast));
        
        // 后撤"蓄力"步骤
        Vector3 回撤位置 = (Vector3)((Vector2)当前位置 - 方向向量 * 0.4f);
        // Pulls back 0.4 units against the aim direction. With the defaults the whole flight takes
        // 0.05 + 0.1 + 0.5 = 0.65 s.
        剑飞行序列.Append(剑.transform.DOLocalMove(回撤位置, 0.1f).SetEase(Ease.OutQuad));
        
        // 高速冲刺到目标位置
        剑飞行序列.Append(剑.transform.DOLocalMove(最终目标位置, 剑飞行时间).SetEase(Ease.InCubic));
        
        // 当动画完成时执行的操作
        剑飞行序列.OnComplete(() => {
            // 检查对象是否存在且未被销毁
            if (剑 == null || !剑.activeInHierarchy)
            {
                // An inactive sword, for example one already pooled, gets no hit check.
                return;
            }
            
            if (子弹组件 == null)
            {
                // 如果没有子弹组件，直接归还剑
                子弹对象池辅助.归还子弹(剑);
                // Without 子弹Base no hit logic can run, so the object just goes back to the pool.
                return;
            }

            // 强制触发碰撞检测，确保剑能击中敌人
            子弹组件.强制落点命中检测();
            
            // 检查剑圣穿梭条件，命中即穿梭
            if (子弹组件.尝试剑圣穿梭() && !子弹组件.已销毁)
            {
                // 穿梭成功，创建返回动画（飞回角色当前位置）
                子弹组件.穿透 = 1;
                
                // 使用角色位置作为实时目标（角色在移动后，应该瞄准角色的当前位置）
                Vector3 回程目标世界坐标 = 释放者 != null
                    ? 释放者.transform.position  // 瞄准角色的当前位置
                    : 剑.transform.position + (剑.transform.position - 最终目标位置); // 备用：原路返回
                
                // The return target is the caster's position at the moment of landing, converted
                // to local space for DOLocalMove.
                Vector3 回程目标 = 剑.transform.parent != null
                    ? 剑.transform.parent.InverseTransformPoint(回程目标世界坐标)
                    : 回程目标世界坐标;
                
                // 创建返回动画序列
                Sequence 返回序列 = DOTween.Sequence();
                
                // 计算返回方向（从当前位置（落点）到角色位置）
                Vector2 返回方向 = (Vector2)(回程目标世界坐标 - 剑.transform.position).normalized;
                // The return heading is computed in world space from the landing point. There is
                // no pull-back step on the return trip.
                float 返回角度 = Mathf.Atan2(返回方向.y, 返回方向.x) * Mathf.Rad2Deg;
                
                // 快速旋转到返回方向
                返回序列.Append(剑.transform.DORotate(new Vector3(0, 0, 返回角度), 0.05f, RotateMode.Fast));
                
                // 高速飞回角色位置
                返回序列.Append(剑.transform.DOLocalMove(回程目标, 剑飞行时间).SetEase(Ease.InCubic));
                
                // 返回完成后再次判定，然后销毁
                返回序列.OnComplete(() => {
                    // The sword may have been pooled or deactivated while it was flying back.
                    if (剑 == null || !剑.activeInHierarchy)
                    {
                        return;
                    }
                    
                    // Runs a second hit check at the caster's position, then destroys the sword. A
                    // sword already marked 已销毁 is left alone.
                    if (子弹组件 != null && !子弹组件.已销毁)
                    {
                        // 返回落点再次进行命中检测
                        子弹组件.穿透 = 1; // 继续允许穿透
                        子弹组件.强制落点命中检测();
                        // 检测后销毁剑
                        子弹组件.销毁自己();
                    }
                });
            }
            else
            {
                // 没有穿梭，正常销毁
                子弹组件.销毁自己();
            }
        });
        
        // 等待动画播放完毕
        yield return 剑飞行序列.WaitForCompletion();
    }}
