/*
 * Records which prefab an instance came from and when it was marked, for object-pool bookkeeping.
 * It only reports pool origin while a source prefab is still set.
 */
using UnityEngine;

public class 装备池标记 : MonoBehaviour
{
    [Header("对象池信息")]
    [SerializeField] private GameObject 原始预制体;
    [SerializeField] private float 标记时间;
    [SerializeField] private bool 来自对象池;
    
    public void 设置原始预制体(GameObject 预制体)
    {
        原始预制体 = 预制体;
        来自对象池 = true;
        标记时间 = Time.time;
    }
    
    public GameObject 获取原始预制体()
    {
        return 原始预制体;
    }
    
    public bool 是否来自对象池()
    {
        return 来自对象池 && 原始预制体 != null;
    }
    
    public void 重置标记()
    {
        标记时间 = Time.time;
    }
    
    public float 获取标记时间()
    {
        return 标记时间;
    }
    
    public void 清理标记()
    {
        原始预制体 = null;
        来自对象池 = false;
        标记时间 = 0f;
    }
    
    private void OnDestroy()
    {
        原始预制体 = null;
    }
}
