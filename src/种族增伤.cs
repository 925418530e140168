/*
 * Data component pairing a race with flat and percentage damage bonuses.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class 种族增伤 : MonoBehaviour
{
    public character.角色种族 种族;
    public int 具体增伤;
    public float 增伤百分比;
}
