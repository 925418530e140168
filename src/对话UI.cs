using UnityEngine;

/// <summary>
/// 新手引导的对话框，挂在 任务UI.对话UI 上。
/// </summary>
public class 对话UI : MonoBehaviour
{
}
