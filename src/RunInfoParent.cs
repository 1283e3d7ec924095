/*
 * A component whose only member is a continueBtn GameObject reference, assignable in the
 * Inspector.
 */
using UnityEngine;

public class RunInfoParent : MonoBehaviour
{
    public GameObject continueBtn;
}
