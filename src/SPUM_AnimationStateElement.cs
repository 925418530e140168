using UnityEngine;

/// <summary>
/// One row of SPUM_AnimationStatePanel, instantiated from StateElementPrefab.
/// </summary>
public class SPUM_AnimationStateElement : MonoBehaviour
{
}
