using UnityEngine;

/// <summary>
/// SPUM 角色预制体上的动画组件：character 通过它播放 SPUM 动画。
/// </summary>
public class SPUM_Prefabs : MonoBehaviour
{
    public Animator _anim;
}
