/*
 * Keeps this object at the same height as 隐藏对象 by copying only its y position, and hides itself
 * once that object is missing or inactive.
 */
using UnityEngine;

public class 跟随隐藏: MonoBehaviour
{
    public GameObject 隐藏对象;
    
    private float 更新间隔 = 0.1f;
    private float 更新计时器 = 0f;
    
    private Transform cachedTransform;
    private Transform 隐藏对象Transform;

    void Start()
    {
        // 缓存Transform以减少GetComponent调用
        cachedTransform = transform;
        if (隐藏对象 != null)
        {
            隐藏对象Transform = 隐藏对象.transform;
        }
    }

    void Update()
    {
        // This check runs every frame. Once this object deactivates, its Update stops, so it stays
        // hidden until something else reactivates it.
        if (隐藏对象 == null || !隐藏对象.activeSelf)
        {
            gameObject.SetActive(false);
            return;
        }
        
        // 使用计时器控制更新频率
        更新计时器 += Time.deltaTime;
        if (更新计时器 < 更新间隔)
            return;
        
        // The timer restarts at zero instead of keeping the overshoot. With 0.016 s frames, the
        // sync happens every 7 frames, about every 0.112 s.
        更新计时器 = 0f;
        
        // 优化位置跟随逻辑
        Vector3 pos = cachedTransform.position;
        pos.y = 隐藏对象Transform.position.y;
        cachedTransform.position = pos;
    }
}
