/*
 * Each time this object is enabled, deactivates every GameObject in the 提示 list.
 */
using System.Collections.Generic;
using UnityEngine;

public class 隐藏全部难度提示 : MonoBehaviour
{
    public List<GameObject> 提示;
    private void OnEnable() {
        for (int i = 0; i < 提示.Count; i++) {
            提示[i].SetActive(false);
        }
    }
}
