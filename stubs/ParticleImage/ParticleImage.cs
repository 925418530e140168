// Stand-in for AssetKits' Particle Image (a UI particle emitter): a plain holder of what code sets.
using UnityEngine;

namespace AssetKits.ParticleImage
{
    public class ParticleImage : MonoBehaviour
    {
    }
}
