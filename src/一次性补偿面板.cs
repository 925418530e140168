using UnityEngine;

/// <summary>
/// 旧存档的一次性补偿面板。
/// </summary>
public class 一次性补偿面板 : MonoBehaviour
{
}
