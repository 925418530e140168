using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds only inspector references for a boss challenge entry: two state sprites, three labels, a
/// portrait container, a diamond reward and a button image.
/// </summary>
public class 挑战BOSS : MonoBehaviour
{
    public Sprite 已挑战;
    public Sprite 未挑战;
    public TextMeshProUGUI 奖励文本;
    public TextMeshProUGUI 名称;
    public TextMeshProUGUI 挑战文本;
    public Transform 立绘容器;
    public int 奖励钻石;
    public Image 按钮;
}
