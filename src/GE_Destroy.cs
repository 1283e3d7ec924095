/*
 * Game event that removes the object resolved from its link, relative to the source and context.
 * If the object has a SpawnObjectScriptBase with a class index of 0 or more, it goes back to the
 * spawn manager's bucket for that class, unless it is already recycled. Any other object is
 * destroyed immediately.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

[System.Serializable]
public class GE_Destroy : GameEventBase
{
	public GameObjectLink objectToDelete = new GameObjectLink();

	public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID)
	{
		var srcObject = source.gameObject;
		var t = GameEventBase.FindObjectFromLink(objectToDelete, srcObject, contextID);
        if (t)
        {
			var scriptable = t.GetComponent<SpawnObjectScriptBase>();
			if (scriptable)
			{
				WorldSpawnManager sm = GameState.Instance().spawnManager;
				// If the spawn manager is missing or the class index is negative, the object is
				// destroyed instead of recycled.
				if (sm && scriptable.classIdx >= 0)
				{
					if (!scriptable.recycled)
					{
						sm.RecycleBuildingIntoBucket(scriptable, scriptable.classIdx);
					}
				}
				else
				{
					GameObject.DestroyImmediate(t);
				}
			}
			else
			{
				GameObject.DestroyImmediate(t);
			}
        }
	    else
	    {
	        Debug.Log("GE_Destroy passed null object");
	    }
		yield return null;
	}

	public override void OnGUI()
	{
		base.OnGUI();
		GameEventEditor.DrawHeaderTitle("Destroy Parameters");
		GameEventEditor.DoGUIGameObjectLink("Object To Delete:", ref objectToDelete);
	}
}
