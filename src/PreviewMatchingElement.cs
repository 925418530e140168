using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One preview Image of SPUM_PreviewMatchingList, keyed by its cleaned name.
/// </summary>
[System.Serializable]
public class PreviewMatchingElement
{
    public string Structure;
    public Image image;
    public Color Color;
}
