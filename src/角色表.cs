/*
 * A MonoBehaviour that only holds data: thirteen pairs of fields, each pair being a GameObject
 * list and an int under one name prefix, from 刺客 to 牧师. It has no methods, so every value is set
 * in the Inspector or by other code.
 */
using System.Collections.Generic;
using UnityEngine;

public class 角色表 : MonoBehaviour
{
    /// <summary>
    /// Each list is paired with the int declared right after it under the same prefix. If nothing
    /// assigns the int, it stays 0.
    /// </summary>
    public List<GameObject> 刺客立绘表;
    public int 刺客默认最大值;

    public List<GameObject> 守墓人立绘表;
    public int 守墓人默认最大值;

    public List<GameObject> 死亡骑士立绘表;
    public int 死亡骑士默认最大值;

    public List<GameObject> 死灵法师立绘表;
    public int 死灵法师默认最大值;

    public List<GameObject> 弓箭手立绘表;
    public int 弓箭手默认最大值;

    public List<GameObject> 精灵游侠立绘表;
    public int 精灵游侠默认最大值;

    public List<GameObject> 战士立绘表;
    public int 战士默认最大值;

    public List<GameObject> 骑士立绘表;
    public int 骑士默认最大值;

    public List<GameObject> 武僧立绘表;
    public int 武僧默认最大值;

    public List<GameObject> 剑宗立绘表;
    public int 剑宗默认最大值;

    public List<GameObject> 法师立绘表;
    public int 法师默认最大值;

    public List<GameObject> 炼金术士立绘表;
    public int 炼金术士默认最大值;

    public List<GameObject> 牧师立绘表;
    public int 牧师默认最大值;

}
