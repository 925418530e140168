/*
 * Hides its own game object once more than cdtime seconds of unscaled time have passed, restarting
 * the count from zero on every enable.
 */
using UnityEngine;

public class 一段时间后隐藏 : MonoBehaviour
{
    public float cdtime = 3f;
    public float cdkey;

    void OnEnable()
    {
        cdkey = 0;

    }

    // Update is called once per frame
    void Update()
    {
        cdkey += Time.unscaledDeltaTime;
        if (cdkey > cdtime)
        {
            gameObject.SetActive(false);
        }
    }



}
