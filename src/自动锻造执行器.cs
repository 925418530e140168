using UnityEngine;

/// <summary>
/// 锻造台UI 的自动锻造：锻造台UI.获取自动锻造器 按需挂到锻造台上并回填 锻造台。
/// </summary>
public class 自动锻造执行器 : MonoBehaviour
{
    public 锻造台UI 锻造台;
}
