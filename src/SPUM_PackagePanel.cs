/*
 * Component holding a package title label and a reference to one package element.
 */
using UnityEngine;
using UnityEngine.UI;

public class SPUM_PackagePanel : MonoBehaviour
{
    public Text PackageTitle;

    public SPUM_PackageElement spumPackageElement;
    
}
