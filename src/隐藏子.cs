/*
 * On enable, deactivates each direct child of this object; grandchildren keep their own state.
 */
using UnityEngine;

public class 隐藏子 : MonoBehaviour
{
    private void OnEnable() {
         for (int i = 0; i < transform.childCount; i++) {
            transform.GetChild(i).gameObject.SetActive(false);
        }
    }
}
