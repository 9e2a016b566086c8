// Stand-in for Volumetric Light Beam (VLB): beam and dust components as value holders.
using UnityEngine;

namespace VLB
{
    public class VolumetricLightBeam : MonoBehaviour
    {
        public float intensityGlobal = 1f;
        public bool intensityModeAdvanced;
        public bool trackChangesDuringPlaytime;
    }

    public class VolumetricDustParticles : MonoBehaviour
    {
    }
}
