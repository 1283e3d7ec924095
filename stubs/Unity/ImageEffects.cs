// Stand-in for UnityStandardAssets.ImageEffects (Unity Standard Assets image effects): components that only carry `enabled`.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Bloom : MonoBehaviour { }
    public class BloomOptimized : MonoBehaviour { }
}
