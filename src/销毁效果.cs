/*
 * Component with empty Start and Update, so it has no effect.
 */
using UnityEngine;

public class 销毁效果 : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
