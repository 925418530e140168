using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

/// <summary>
/// Holds no fields, and its Start and Update callbacks are empty, so attaching it adds no
/// behaviour.
/// </summary>
public class 锻造工具项 : MonoBehaviour
{
    #region Unity基础方法
    /// <summary>
    /// Start method is called on the frame when the script is enabled just before any of the Update methods are called the first time.
    /// </summary>
    void Start()
    {
        
    }

    /// <summary>
    /// Update is called every frame, if the MonoBehaviour is enabled.
    /// </summary>
    void Update()
    {
        
    }
    #endregion
}
