// Stand-in for the Diffusion social-sharing plugin for Unity: the component holds its event receiver; nothing is shared.
using UnityEngine;

public enum DiffusionPlatform { }

public class Diffusion : MonoBehaviour
{
    public GameObject eventReceiver;
}
