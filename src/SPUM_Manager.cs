/*
 * Holds settings and references shared across the editor: the sub-managers, the edit and preview
 * prefabs, the animator controller tables, the state, type and package name lists, and the unit
 * folder paths.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SPUM_Manager : MonoBehaviour
{
    public float _version;

    public bool isSaveSamePath = false;

    [Header("Manager")]
    [SerializeField]
    public SPUM_AnimationManager animationManager;
    [SerializeField]
    public SPUM_UIManager UIManager;
    [SerializeField]
    public SPUM_PaginationManager paginationManager;

    public SPUM_Prefabs EditPrefab;
    public SPUM_Prefabs PreviewPrefab;


    public SPUM_Animator[] SPUM_Animator;
    /// <summary>
    /// Created empty, so lookups never start on null; Unity does not serialize dictionaries, so its
    /// entries are not saved with the scene.
    /// </summary>
    public Dictionary<string, RuntimeAnimatorController> SPUM_AnimatorDic = new Dictionary<string,RuntimeAnimatorController>();

    public List<string> StateList = new List<string>();

    public List<string> UnitTypeList = new List<string>();
    public List<string> SpritePackageNameList = new List<string>();

    public Toggle RandomColorButton;

    public List<SpumPackage> spumPackages;
    /// <summary>
    /// Both default folders are project-relative and end in a slash.
    /// </summary>
    public string unitPath = "Assets/SPUM/Resources/Units/";
    public string unitBackUpPath = "Assets/SPUM/Backup/";
}
