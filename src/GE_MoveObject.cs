/*
 * Moves a linked object through MovementManager and waits for the move to finish.
 * MoveObjectParameters holds the serialized settings: mode, interpolation time, acceleration, max
 * speed, offset, offset space and facing. Execute resolves the mover and the optional target, and
 * passes the parameters to MovementManager.StartMovement. It then waits the interpolation time and
 * polls each frame until the returned instance stops moving or its movement ID changes.
 */
using System;
using System.Collections;
using UnityEngine;

[System.Serializable]
public class MoveObjectParameters
{
    [System.Xml.Serialization.XmlAttribute("moveType")]
    public MoveObjectType moveType;

    /// <summary>
    /// Besides its use in Interpolate mode, this also sets the fixed wait in Execute, clamped to at
    /// least 0.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute("Interpolate_Time")]
    public float Interpolate_Time;

    /// <summary>
    /// Labelled in the editor as used only in Accelerate mode, like Accelerate_MaxSpeed.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute("Acceleration")]
    public float Acceleration;

    [System.Xml.Serialization.XmlAttribute("Accelerate_MaxSpeed")]
    public float Accelerate_MaxSpeed;

    [System.Xml.Serialization.XmlAttribute("targetOffsetSpace")]
    public OffsetSpace targetOffsetSpace;

    [System.Xml.Serialization.XmlAttribute("faceMovementDirection")]
    public bool faceMovementDirection;

    /// <summary>
    /// Edited in the inspector together with targetOffsetSpace; the editor label says the space is
    /// taken as world when there is no target.
    /// </summary>
    public Vector3Serialized offset = new Vector3Serialized();
}

[System.Serializable]
public class GE_MoveObject : GameEventBase
{
    public GameObjectLink objectToMove = new GameObjectLink();
    public GameObjectLink targetObject = new GameObjectLink();
    public MoveObjectParameters moveParms = new MoveObjectParameters();
    /// <summary>
    /// Created on the first Execute and reused afterwards, so Interpolate_Time is read only once
    /// per event instance; later edits don't change the wait.
    /// </summary>
    private WaitForSeconds wait;

    public GE_MoveObject()
    {
    }

    public override void OnGUI()
    {
        base.OnGUI();
        GameEventEditor.DrawHeaderTitle("MOVEMENT");
        GameEventEditor.DoGUIGameObjectLink("Object To Move:", ref objectToMove);
        GameEventEditor.DoGUIGameObjectLink("Target Object", ref targetObject);
        GameEventEditor.DoGUIVector("Offset:", ref moveParms.offset);
        int offsetSpaceTmp = (int)moveParms.targetOffsetSpace;
        GameEventEditor.DoGUIEnum("Offset Space (assumed to be 'world' if there is no target object):",
                                  ref offsetSpaceTmp, typeof (OffsetSpace), false);
        moveParms.targetOffsetSpace = (OffsetSpace) offsetSpaceTmp;

        GameEventEditor.DoGUIBool("Face Movement Direction: ", ref moveParms.faceMovementDirection);
        int moveTypeTmp = (int)moveParms.moveType;
        GameEventEditor.DoGUIEnum("Move Type:", ref moveTypeTmp, typeof(MoveObjectType), false);
        moveParms.moveType = (MoveObjectType) moveTypeTmp;

        GameEventEditor.DoGUIFloat("Interpolate Time ('Interpolate' mode only):", ref moveParms.Interpolate_Time, this);
        GameEventEditor.DoGUIFloat("Acceleration ('Accelerate' mode only):", ref moveParms.Acceleration, this);
        GameEventEditor.DoGUIFloat("Max Speed ('Accelerate' mode only):", ref moveParms.Accelerate_MaxSpeed, this);
    }

    public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID)
    {
        GameObject sourceObject = source.gameObject;
        GameObject objToMove = FindObjectFromLink(objectToMove, sourceObject, contextID);
        // The target may be null; it is passed on to StartMovement as is.
        GameObject target = FindObjectFromLink(targetObject, sourceObject, contextID);

        if (objToMove == null)
        {
            Debug.LogWarning("GE_MoveObject couldn't find object to move: " + objectToMove.type + "[" + objectToMove.optionalObjectName + "]");
            yield break;
        }

        // A mover without SpawnObjectScriptBase yields null here, which is still passed to
        // StartMovement.
        SpawnObjectScriptBase scriptable = objToMove.GetComponent<SpawnObjectScriptBase>();
        MovementManager.MovementInstance moveInst = MovementManager.StartMovement(scriptable, target, moveParms);
        // If the instance's movementUniqueID changes while waiting, the loop below stops, so this
        // event does not keep waiting on a movement it didn't start.
        int moveID = moveInst.movementUniqueID;

        if(wait == null)
            wait = new WaitForSeconds(Mathf.Max(0, moveParms.Interpolate_Time));

        // Always waits this long before polling: an Interpolate_Time of 1.5 waits 1.5 s, and a
        // negative one waits 0.
        yield return wait;
        while (moveInst.moving && (moveInst.movementUniqueID == moveID))
        {
            yield return null;
        }
    }

    /// <summary>
    /// Bundles mover, target and parameters; the constructor stores references, so the
    /// MoveObjectParameters object is shared with its creator rather than copied.
    /// </summary>
    public class MovementParms
    {
        public GameObject m_moveObject;
        public GameObject m_targetObj;
        public MoveObjectParameters mParms;

        public MovementParms(GameObject mover, GameObject target, MoveObjectParameters moveParms)
        {
            m_moveObject = mover;
            m_targetObj = target;
            mParms = moveParms;
        }
    }
}
