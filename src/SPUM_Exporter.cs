/*
 * Defines a checklist entry that pairs a name and an animation clip with a checked flag, and a
 * component that holds export settings with their defaults.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;


[System.Serializable]
public class ListItem
{
    public string name;
    public AnimationClip animationClip;
    public bool isChecked;
}

public class SPUM_Exporter : MonoBehaviour
{
    /// <summary>
    /// Defaults to an empty string rather than null.
    /// </summary>
    public string _sepaName = "";
    public GameObject _unitPrefab;
    public List<ListItem> items = new List<ListItem>();


    public string _imageName;
    public bool _separated;
    /// <summary>
    /// Defaults: each image is 128 by 128 and the full size is 1024 by 1024.
    /// </summary>
    public Vector2 _imageSize = new Vector2(128, 128);
    public Vector2 _fullSize = new Vector2(1024, 1024);
    public float _scaleFactor = 1;
    public int _frameRate = 8;
    public int _frameNumber;
    public bool _advanced;
    public int ImageNumber;
}
