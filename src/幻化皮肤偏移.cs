/*
 * Inspector-set skin values: a left-facing-art flag, a local offset, two portrait scale and offset
 * pairs, and a damage-entry offset.
 */
using UnityEngine;

public class 幻化皮肤偏移 : MonoBehaviour
{
    [Tooltip("素材默认朝左的皮肤勾选（如东方神话/诸神黄昏DLC包）：原生模式按朝左素材的翻转约定处理朝向")]
    public bool 素材朝左;
    public Vector3 本地偏移 = Vector3.zero;
    public float UI立绘缩放 = 1f;
    public Vector3 UI立绘偏移 = Vector3.zero;
    public float 属性框立绘缩放 = 1f;
    public Vector3 属性框立绘偏移 = Vector3.zero;
    public Vector3 伤害项偏移 = Vector3.zero;
}
