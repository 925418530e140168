/*
 * Holds the poison-coating buff's trigger chance, extra poison stacks and poison effect object.
 */
using UnityEngine;

public class 淬毒BUFF:Buff
{
    /// <summary>触发概率（0~1）</summary>
    public float 触发概率;

    /// <summary>额外中毒层数（叠加到普攻自身1层之后）</summary>
    public float 额外中毒层数;

    public GameObject 中毒BUFF;
}
