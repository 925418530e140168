using UnityEngine;

public partial class 子弹Base : MonoBehaviour
{
    // 占位: the battle part writes the real damage routine here.
    public virtual void 造成伤害(character 伤害目标)
    {
    }
}
