/*
 * Component with empty Start and Update; attaching it changes nothing.
 */
using UnityEngine;

public class 施法效果 : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
