/*
 * Holds sixteen Inspector-assigned lists of GameObjects, one list per character class field, with
 * no logic of its own, so every use of these lists lives in other classes.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;

public class 升级材料管理 : MonoBehaviour
{

    public List<GameObject> 暗影猎手;
    public List<GameObject> 冰法师;
    public List<GameObject> 发明家;
    public List<GameObject> 火焰术士;
    public List<GameObject> 剑宗;
    public List<GameObject> 精灵游侠;
    public List<GameObject> 狂战士;
    public List<GameObject> 雷法师;
    public List<GameObject> 猎人;
    public List<GameObject> 骑士;
    public List<GameObject> 气宗;
    public List<GameObject> 忍者;
    public List<GameObject> 神眷者;
    public List<GameObject> 死灵法师;
    public List<GameObject> 死亡骑士;
    public List<GameObject> 主教;
}
