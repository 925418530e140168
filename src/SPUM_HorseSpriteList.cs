/*
 * Component exposing a sprite renderer list that starts empty rather than null.
 */
using System.Collections.Generic;
using UnityEngine;

public class SPUM_HorseSpriteList : MonoBehaviour
{
    public List<SpriteRenderer> _spList  = new List<SpriteRenderer>();

}
