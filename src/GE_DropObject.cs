/*
 * Drops a linked object under scaled gravity, starting from the event source's measured velocity.
 * Execute samples the source's position over three frames and averages those per-frame velocities.
 * It scales the average and unparents the target. It then integrates gravity on every frame where
 * time advances, until the object's world y reaches zero or below.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class GE_DropObject : GameEventBase
{
    /// <summary>
    /// Multiplier on Physics.gravity applied every frame; for example 0.5 halves the downward
    /// acceleration.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute("gravityScale")]
    public float gravityScale = 1.0f;

    /// <summary>
    /// Scales the averaged source velocity before the fall begins: 0 drops from rest and 1 keeps
    /// the full measured velocity.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute("addParentVelocityFactor")]
    public float addParentVelocityFactor = 1.0f;

    public GameObjectLink objectToDrop = new GameObjectLink();

    public GE_DropObject()
    {
    }

    public override void OnGUI()
    {
        base.OnGUI();
        GameEventEditor.DrawHeaderTitle("Drop Parameters");
        GameEventEditor.DoGUIGameObjectLink("Object To Drop:", ref objectToDrop);
        GameEventEditor.DoGUIFloat("Inheret Parent Velocity Factor", ref addParentVelocityFactor, this);
        GameEventEditor.DoGUIFloat("Gravity Scale", ref gravityScale, this);
    }

    public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID)
    {
        GameObject sourceObject = source.gameObject;
        GameObject objToDrop = FindObjectFromLink(this.objectToDrop, sourceObject, contextID);
        if (objToDrop)
        {
            // Three samples, each spanning one frame; the array length sets both how many frames
            // are waited and the averaging divisor.
            Vector3[] frameVel = new Vector3[3];
            var frames = frameVel.Length;
            for (int i = 0; i < frames; ++i)
            {
                float beforeTime = Time.timeSinceLevelLoad;
                Vector3 posBefore = sourceObject.transform.position;

                // wait until next frame
                yield return null;

                Vector3 posAfter = sourceObject.transform.position;
                Vector3 diff = posAfter - posBefore;
                float timeDiff = Time.timeSinceLevelLoad - beforeTime;
                // A frame with no elapsed time contributes zero instead of dividing by zero;
                // moving 0.5 units in 0.02 s gives 25 units per second.
                frameVel[i] = timeDiff > 0 ? diff / timeDiff : Vector3.zero;
            }

            // compute average speed over frame count
            Vector3 velocity = Vector3.zero;
            for (int i = 0; i < frames; ++i)
            {
                velocity += frameVel[i];
            }
            // Zero samples from frames with no elapsed time still count in the divisor, which
            // lowers the average.
            velocity /= frames;

            // apply inherited velocity factor
            velocity *= addParentVelocityFactor;

            // Unparenting happens after sampling, so the source no longer carries the object
            // during the fall.
            objToDrop.transform.parent = null;

            while (true)
            {
                // timescale < 0 OR deltaTime ~= 0
                while (Time.deltaTime == 0.0f)
                {
                    yield return null;
                }

                Vector3 accelDue2Gravity = Physics.gravity*gravityScale;
                // Velocity is updated before position, so each step moves by the
                // already-accelerated velocity.
                velocity += accelDue2Gravity*Time.deltaTime;
                objToDrop.transform.position = objToDrop.transform.position + velocity*Time.deltaTime;
                // The fall ends at or below world y = 0; the object is left where that step placed
                // it, not snapped to zero.
                if (objToDrop.transform.position.y <= 0)
                    break;
                // wait until next frame
                yield return null;
            }
        }
        else
        {
            Debug.LogError("GE_DropObject couldn't find object!");
        }

        // wait until next frame
        yield return null;
    }
}
