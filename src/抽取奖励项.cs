/*
 * Holds the UI references and a quality value for one drawn reward entry.
 */
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class 抽取奖励项 : MonoBehaviour
{
    public Image 奖励图标;
    public Image 背景颜色;
    public TextMeshProUGUI 奖励名;
    public TextMeshProUGUI 奖励内容;
    [HideInInspector]
    public int 品质;
}
