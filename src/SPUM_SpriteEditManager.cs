/*
 * Component marked to run in edit mode that declares no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class SPUM_SpriteEditManager : MonoBehaviour
{

}
