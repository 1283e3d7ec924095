// Stand-in for UnityEngine.VR (Unity engine VR support): head tracking does nothing without a headset.
namespace UnityEngine.VR
{
    public static class InputTracking
    {
        public static void Recenter() { }
    }
}
