// Stand-in for Cinemachine (Unity.Cinemachine): cameras that hold the lens and weights set on them.
using UnityEngine;

namespace Unity.Cinemachine
{
    public struct LensSettings
    {
        public float OrthographicSize;
    }

    public class CinemachineCamera : MonoBehaviour
    {
        public LensSettings Lens;
    }

    public class CinemachineMixingCamera : MonoBehaviour
    {
        public float Weight0 = 1;
        public float Weight1;
    }
}
