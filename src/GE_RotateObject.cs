/*
 * Rotates a linked object through MovementManager and waits for the rotation to finish.
 * RotateObjectParameters carries the serialized settings. Execute resolves the object and the
 * optional reference, then starts a rotation. It waits the interpolate time, then polls until the
 * instance stops rotating or its rotation ID changes. Both links default to the event source.
 */
using System;
using System.Collections;
using UnityEngine;


[System.Serializable]
public class RotateObjectParameters
{
    [System.Xml.Serialization.XmlAttribute("moveType")]
    public MoveObjectType moveType;

    [System.Xml.Serialization.XmlAttribute("Interpolate_Time")]
    public float Interpolate_Time;

    [System.Xml.Serialization.XmlAttribute("Acceleration")]
    public float Acceleration;

    [System.Xml.Serialization.XmlAttribute("Accelerate_MaxSpeed")]
    public float Accelerate_MaxSpeed;

    [System.Xml.Serialization.XmlAttribute("targetOffsetSpace")]
    public OffsetSpace targetOffsetSpace;

    /// <summary>
    /// Edited as the rotation value and passed with the other settings to StartRotation.
    /// </summary>
    public Vector3Serialized rotationOffset = new Vector3Serialized();
}
[System.Serializable]
public class GE_RotateObject : GameEventBase
{
    public GameObjectLink objectToRotate = new GameObjectLink(GameObjectType.EventSource, string.Empty);
    public GameObjectLink targetObject = new GameObjectLink(GameObjectType.EventSource, string.Empty);
    public RotateObjectParameters rotateParms = new RotateObjectParameters();

    /// <summary>
    /// Created on the first Execute and reused, so Interpolate_Time is read only once per event
    /// instance.
    /// </summary>
    private WaitForSeconds wait;

    public GE_RotateObject()
    {
    }


    public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID)
    {
        GameObject sourceObject = source.gameObject;
        // A destroyed source object ends the event before any lookup.
        if (!sourceObject)
        {
            yield break;
        }
        GameObject moveObject = FindObjectFromLink(objectToRotate, sourceObject, contextID);
        GameObject targetObj = FindObjectFromLink(targetObject, sourceObject, contextID);
        // A missing reference object becomes a null transform passed to StartRotation.
        Transform targetTransform = targetObj ? targetObj.transform : null;
        
        if (!moveObject)
        {
            Debug.Log("GE_Rotate couldn't find object to move: " + eventID);
            yield break;
        }

        SpawnObjectScriptBase scriptable = moveObject.GetComponent<SpawnObjectScriptBase>();
        MovementManager.MovementInstance moveInst = MovementManager.StartRotation(scriptable, targetTransform, rotateParms);
        // If rotationUniqueID changes while waiting, the loop below stops rather than tracking a
        // rotation this event didn't start.
        int rotateID = moveInst.rotationUniqueID;

        if(wait == null)
            wait = new WaitForSeconds(Mathf.Max(0, rotateParms.Interpolate_Time));

        // A negative Interpolate_Time is clamped, giving no fixed wait.
        yield return wait;
        while(moveInst.rotating && (moveInst.rotationUniqueID == rotateID))
        {
            yield return null;
        }
    }

    /// <summary>
    /// Only rotation, move type and interpolate time are edited here; Acceleration,
    /// Accelerate_MaxSpeed and targetOffsetSpace keep their serialized values.
    /// </summary>
    public override void OnGUI()
    {
        base.OnGUI();
        GameEventEditor.DrawHeaderTitle("Rotation Parameters");
        GameEventEditor.DoGUIGameObjectLink("Object To Rotate:", ref objectToRotate);
        GameEventEditor.DoGUIGameObjectLink("Relative to Object", ref targetObject);
        GameEventEditor.DoGUIVector("Rotation:", ref rotateParms.rotationOffset);
        int moveType = (int)rotateParms.moveType;
        GameEventEditor.DoGUIEnum("Move Type:", ref moveType, typeof(MoveObjectType), false);
        rotateParms.moveType = (MoveObjectType)moveType;
        GameEventEditor.DoGUIFloat("Interpolate Time ('Interpolate' mode only):", ref rotateParms.Interpolate_Time, this);
    }
}
