// Stand-in for AssetKits' Particle Image (AssetKits.ParticleImage, a UI particle emitter): a plain
// holder of what code sets; nothing is emitted or drawn.
using UnityEngine;

namespace AssetKits.ParticleImage
{
    public class ParticleImage : MonoBehaviour
    {
        public Color startColor = Color.white;

        /// <summary>Nothing is emitted here, so there is nothing to stop.</summary>
        public void Stop(bool stopAndClear)
        {
        }
    }
}
