/*
 * Component whose Start and Update are empty, so it adds no behaviour.
 */
using UnityEngine;

public class 创建效果 : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
