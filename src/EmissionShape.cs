/// <summary>
/// Where UIParticleSystem spawns its particles within emissionArea.
/// </summary>
public enum EmissionShape
{
    Point,
    Rectangle,
    Circle,
    Edge
}
