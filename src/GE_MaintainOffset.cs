/*
 * Keeps one linked object at a fixed world offset from another, per axis. Execute resolves both
 * links and checks that each was found. It then starts MaintainOffset as a coroutine hosted on the
 * moved object's own SpawnObjectScriptBase and returns at once, so the event completes while the
 * following carries on. The follow loop runs every frame until either object is destroyed.
 */
using System.Collections;
using UnityEngine;


[System.Serializable]
public class GE_MaintainOffset : GameEventBase
{
    public GameObjectLink objectToMove = new GameObjectLink();
    public GameObjectLink targetObject = new GameObjectLink();

    /// <summary>
    /// Added to the target's world position on each enabled axis; it is not rotated by the target.
    /// </summary>
    public Vector3Serialized offset = new Vector3Serialized();

    /// <summary>
    /// Each flag chooses whether that axis follows the target; a disabled axis keeps the mover's
    /// own value.
    /// </summary>
    public bool clampX = true;
    public bool clampY = true;
    public bool clampZ = true;

    public GE_MaintainOffset() :
        base()
    {

    }
    public override void OnGUI()
    {
        base.OnGUI();
        GameEventEditor.DrawHeaderTitle("Maintain Offset");
        GameEventEditor.DoGUIGameObjectLink("Object To Move:", ref objectToMove);
        GameEventEditor.DoGUIGameObjectLink("Target Object", ref targetObject);
        GameEventEditor.DoGUIVector("Offset:", ref offset);
        GameEventEditor.DoGUIBool("Maintain X (forward) offset:", ref clampX);
        GameEventEditor.DoGUIBool("Maintain Y (vertical) offset:", ref clampY);
        GameEventEditor.DoGUIBool("Maintain Z (side-to-side) offset:", ref clampZ);

    }
    public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID)
    {
        GameObject sourceObject = source.gameObject;

        GameObject objToMove = FindObjectFromLink(objectToMove, sourceObject, contextID);
        GameObject targetObj = FindObjectFromLink(targetObject, sourceObject, contextID);

        if (objToMove == null)
        {
            Debug.LogError("GE_MaintainObjectOffset couldn't find object to move: " + objectToMove.ToString());
            yield break;
        }
        if (targetObj == null)
        {
            Debug.LogError("GE_MaintainObjectOffset with name [" + eventID + "] couldn't find object to match movement to " + objToMove.ToString());
            yield break;
        }
        SpawnObjectScriptBase scriptable = objToMove.GetComponent<SpawnObjectScriptBase>();
        // The coroutine needs a MonoBehaviour host on the mover, so a mover without
        // SpawnObjectScriptBase only gets a warning.
        if (scriptable)
        {
            // Hosting on the mover ties the follow loop to the mover rather than the event source.
            // The offset is copied into a Vector3 here, so later edits to the field don't affect a
            // running follow.
            scriptable.StartCoroutine(MaintainOffset(objToMove, targetObj, offset.ToVector(), clampX, clampY, clampZ));
        }
        else
        {
            Debug.LogWarning("Couldn't execute GE_MaintainOffset on " + objToMove.name + " because it wasn't a spawnable type.");
        }
    }


    /// <summary>
    /// Example: target at (10,2,0), offset (5,0,1), clampY false and mover y 7 gives a mover
    /// position of (15,7,1).
    /// </summary>
    public IEnumerator MaintainOffset(GameObject moveObject, GameObject targetObject, Vector3 offset, bool clampX, bool clampY, bool clampZ)
    {
        Transform targetT = targetObject.transform;
        // A destroyed GameObject tests as false, which ends the loop.
        while (moveObject && targetObject)
        {
            Vector3 newPos = moveObject.transform.position;
            if (clampX)
            {
                newPos.x = targetT.position.x + offset.x;
            }
            if (clampY)
            {
                newPos.y = targetT.position.y + offset.y;
            }
            if (clampZ)
            {
                newPos.z = targetT.position.z + offset.z;
            }
            moveObject.transform.position = newPos;

            yield return null;
        }
    }
}
