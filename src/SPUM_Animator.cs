/*
 * Serializable pair linking a type string to an animator controller.
 */
using UnityEngine;

[System.Serializable]
public class SPUM_Animator
{    
    public string Type;
    public RuntimeAnimatorController RuntimeAnimator;
        
}
