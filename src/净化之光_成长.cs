/*
 * Sets the sibling SkillBase description to one localized string, and separately keeps an object
 * and its first child unrotated by resetting both to identity on any frame where either has
 * turned.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;


public class 净化之光_成长 : 技能成长 
{
    public override void 生成主描述()
    {
        this.GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("技能_净化之光描述");
    }
}

public class 绝对角度 : MonoBehaviour
{
    
    private void Update()
    {
        Quaternion 父级角度 = transform.rotation;
        Quaternion 子级角度 = transform.GetChild(0).transform.rotation;
        if (父级角度 != Quaternion.identity || 子级角度 != Quaternion.identity)
        {
            transform.rotation = Quaternion.identity;
            transform.GetChild(0).transform.rotation = Quaternion.identity;
        }
    }
}
