/*
 * Grows a spherical shockwave from a linked object's position over a duration and fires an event
 * the first time the player crosses into it. Execute optionally spawns a visual sphere from the
 * asset library, or else an empty root object. It attaches a SpawnObjectScriptBase there to host
 * the growth coroutine and waits for DoGrowth. Each frame DoGrowth lerps the radius from
 * startRadius to endRadius. It then tests the player's path since the last frame against the
 * sphere, so a fast move across the surface still counts. Each spawned object is registered for
 * round cleanup.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class GE_Shockwave : GameEventBase
{
    /// <summary>
    /// Radii are in world units and also multiply the prefab's scale for the visual sphere.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute("startRadius")]
    public float startRadius = 0;

    [System.Xml.Serialization.XmlAttribute("endRadius")]
    public float endRadius = 0;
    
    [System.Xml.Serialization.XmlAttribute("drawSphere")]
    public bool drawSphere = false;

    public GameObjectLink sourceObject = new GameObjectLink();

    /// <summary>
    /// Must be positive, because DoGrowth divides by it.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute("duration")]
    public float duration = 1.0f;

    /// <summary>
    /// Empty disables hit detection entirely.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute("hitPlayerEventID")]
    public string hitPlayerEventID = string.Empty;

    /// <summary>
    /// The id "default" keeps the prefab's own material.
    /// </summary>
    public MaterialRef mShockwaveMaterial = new MaterialRef("default", null);

    private static string debugSpherePrefabName = "UnitSphere";

    public GE_Shockwave()
    {
    }

    public override IEnumerator Execute(SpawnObjectScriptBase scriptable, int contextID)
    {
        GameObject source = scriptable.gameObject;
        // Rejecting zero or negative duration keeps DoGrowth's division valid.
        if (duration <= 0)
        {
            Debug.LogError("GE_Shockwave passed non-positive duration. This is not allowed");
            yield break;
        }
        GameObject targetObj = FindObjectFromLink(sourceObject, source, contextID);
        Player player = GameState.Instance().mPlayer;
        Transform playerT = player.transform;
        GameObject explosionRootObj = null;

        if (targetObj)
        {
            // The centre is captured once; the shockwave does not follow the source if it moves.
            Vector3 position = targetObj.transform.position;

            GameObject debugSpherePrefab = null;
            GameObject debugSphere = null;
            Vector3 prefabScale = Vector3.one;
            if (drawSphere)
            {
                GameEventAssetLibrary assetLib = GameState.Instance().mAssetLibrary;
                debugSpherePrefab = assetLib.FindGameObject(debugSpherePrefabName);
                if (debugSpherePrefab)
                {
                    debugSphere = GameObject.Instantiate(debugSpherePrefab, position, Quaternion.identity);
                    if (mShockwaveMaterial.id != "default")
                    {
                        Material mat = assetLib.FindMaterial(mShockwaveMaterial.id);
                        if (mat)
                        {
                            debugSphere.GetComponent<Renderer>().material = mat;
                        }
                    }
                    // The timed destroy removes the sphere 0.1 s after the duration even if the
                    // growth coroutine is cut short.
                    GameObject.Destroy(debugSphere, (duration + 0.1f));
                    explosionRootObj = debugSphere;
                    GameState.Instance().spawnManager.AddRoundCleanupObj(debugSphere);
                    // The prefab's scale, not the instance's, is the unit size that the radius
                    // multiplies.
                    prefabScale = debugSpherePrefab.transform.localScale;
                }
            }

            if (!explosionRootObj)
            {
                // Without a visual sphere, an empty object at the same position still hosts the
                // coroutine.
                explosionRootObj = new GameObject("explosionroot");
                explosionRootObj.transform.position = targetObj.transform.position;
                GameState.Instance().spawnManager.AddRoundCleanupObj(explosionRootObj);
            }

            // Hosting on the new object keeps the growth running if the source is destroyed;
            // DoGrowth stops if this host goes away.
            SpawnObjectScriptBase explosionScriptable = explosionRootObj.AddComponent<SpawnObjectScriptBase>();

            Transform sphereT = debugSphere ? debugSphere.transform : null;
            yield return explosionScriptable.StartCoroutine(DoGrowth(explosionScriptable, scriptable, contextID, position, sphereT, prefabScale, playerT));
            if (debugSphere)
            {
                GameObject.Destroy(debugSphere);
            }
        }
        else
        {
            Debug.LogError("GE_Shockwave couldn't find source object");
        }
    }

    IEnumerator DoGrowth(SpawnObjectScriptBase explosionScriptable, SpawnObjectScriptBase sourceScriptable, int contextID, Vector3 position, Transform sphereT, Vector3 prefabScale, Transform playerT)
    {
        bool hitPlayer = false;
        // Remembering the chunk index lets a hit check whether the source still belongs to the
        // same spawn. If the index changed or the source is gone, the explosion root becomes the
        // event source instead.
        int sourceScriptableChunkIdx = sourceScriptable.spawnedChunkIdx;
        float timeLeft = duration;
        Vector3 lastPlayerPos = playerT.position;
        // The inclusive bound can add a final frame at full radius: duration 1 with deltaTime 0.25
        // runs at timeLeft 1, 0.75, 0.5, 0.25 and 0, so pct is 0, 0.25, 0.5, 0.75 and 1.
        while (timeLeft >= 0)
        {
            if (!playerT ||
                !explosionScriptable)
            {
                yield break;
            }
            float pct = Mathf.Clamp01((duration - timeLeft) / duration);
            // Example: startRadius 0, endRadius 100 and pct 0.25 give radius 25.
            float radius = Mathf.Lerp(startRadius, endRadius, pct);
            if (sphereT)
            {
                sphereT.localScale = (radius * prefabScale);
            }
            Vector3 playerPos = playerT.position;
            // The hit fires at most once per shockwave. The segment test runs only while the
            // player is within radius + 200 of the centre.
            if (!hitPlayer && hitPlayerEventID != string.Empty && ((playerPos - position).magnitude < (radius + 200.0f)))
            {
                if (DoesLineSegmentIntersectSphere(lastPlayerPos, playerPos, position, radius))
                {
                    hitPlayer = true;
                    SpawnObjectScriptBase eventSource;
                    if (sourceScriptable && (sourceScriptable.spawnedChunkIdx == sourceScriptableChunkIdx))
                    {
                        eventSource = sourceScriptable;
                    }
                    else
                    {
                        eventSource = explosionScriptable;
                    }
                    GameEventStateManager.Instance().ExecuteEvent(hitPlayerEventID, eventSource, contextID, true);
                }
                // Debug.DrawLine is only visible in the Scene view.
                Debug.DrawLine(position, playerPos);
            }
            // Updated every frame, so each segment spans exactly one frame of player motion.
            lastPlayerPos = playerPos;
            timeLeft -= Time.deltaTime;
            yield return null;
        }
    }

    public override void OnGUI () {
		  base.OnGUI();
        GameEventEditor.DrawHeaderTitle("Shockwave Parameters");
        GameEventEditor.DoGUIGameObjectLink("Source Object", ref sourceObject);
        GameEventEditor.DoGUIFloat("Start Radius:", ref startRadius, this);
        GameEventEditor.DoGUIFloat("End Radius:", ref endRadius, this);
        GameEventEditor.DoGUIFloat("Duration:", ref duration, this);
        GameEventEditor.DoGUIString("Hit Player Event ID:", ref hitPlayerEventID);
        GameEventEditor.DoGUIBool("Draw Shockwave Sphere: ", ref drawSphere);
        if(drawSphere)
            GameEventEditor.DoGUIMaterial("Shockwave Material: ",ref mShockwaveMaterial, null);
	}

    /// <summary>
    /// Finds the point on the segment closest to the centre by projecting and clamping the
    /// parameter to 0–1. A zero-length segment uses its start point. Example: segment (0,0,0) to
    /// (10,0,0), centre (5,3,0), radius 4: the dot product is 50 and the squared length is 100, so
    /// t = 0.5. The closest point is (5,0,0), and distance squared 9 ≤ 16 gives true.
    /// </summary>
    private bool DoesLineSegmentIntersectSphere(Vector3 LinePointStart, Vector3 LinePointEnd, Vector3 SphereCenter, float SphereRadius)
    {
        Vector3 linesegmentPoint2PointVector = LinePointEnd - LinePointStart;
        float segmentLengthSqr = linesegmentPoint2PointVector.sqrMagnitude;
        Vector3 linesegmentPoint2SphereCenterVector = SphereCenter - LinePointStart;
        float linePointVectorsDotProduct = Vector3.Dot(linesegmentPoint2PointVector, linesegmentPoint2SphereCenterVector);
        float closestPointOnLineProportional = segmentLengthSqr > 0 ? linePointVectorsDotProduct / segmentLengthSqr : 0;
        if (closestPointOnLineProportional < 0)
        {
            closestPointOnLineProportional = 0;
        }
        else if (closestPointOnLineProportional > 1)
        {
            closestPointOnLineProportional = 1;
        }
        Vector3 closestPointOnLineSegment = LinePointStart + closestPointOnLineProportional * (LinePointEnd - LinePointStart);
        Vector3 difference = closestPointOnLineSegment - SphereCenter;
        float distanceSqr = difference.sqrMagnitude;
        // Inclusive, so a segment that just touches the surface counts as a hit.
        return distanceSqr <= (SphereRadius * SphereRadius);
	}
}
