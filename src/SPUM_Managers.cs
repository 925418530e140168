using UnityEngine;

/// <summary>
/// SPUM 编辑器界面的各个管理器，由 SPUM_Manager 在 Inspector 里引用。
/// </summary>
public class SPUM_AnimationManager : MonoBehaviour
{
}

public class SPUM_UIManager : MonoBehaviour
{
}

public class SPUM_PaginationManager : MonoBehaviour
{
}
