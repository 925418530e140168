/// <summary>
/// One SPUM sprite package listed in SPUM_Manager.spumPackages.
/// </summary>
[System.Serializable]
public class SpumPackage
{
}
