/*
 * Declares an empty component with no fields or behaviour.
 */
using UnityEngine;

public class 终结技特效管理器 : MonoBehaviour
{
}
