/*
 * Spawns a pooled copy of a spawnable from the world definition as a game event, and can place and
 * parent it relative to a linked object. Execute looks the spawnable up by ID and takes a copy
 * from the spawn manager. It then names and attaches the copy, may fire a further event on it, and
 * starts DoRecycleAfterTime on the copy when the lifetime is positive. FindParentScriptable finds
 * the nearest scriptable ancestor so the copy is recycled along with it. OnGUI edits the fields,
 * with IconPicked as the picker's callback.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class GE_Spawn : GameEventBase
{
	/// <summary>
	/// Takes effect only when relativeToObj resolves to an object at run time.
	/// </summary>
	[XmlAttribute("attachToRelativeObj")]
	public bool attachToRelativeObj = true;

	public Vector3Serialized offset = new Vector3Serialized();

	public SpawnableObjectReference spawnObjRef = new SpawnableObjectReference();

	public GameObjectLink relativeToObj = new GameObjectLink();

	[XmlAttribute("spawnedObjectName")]
	public string spawnedObjectName = string.Empty;

	/// <summary>
	/// Seconds before the copy is recycled; zero or any negative value schedules no recycle.
	/// </summary>
	[XmlAttribute("lifetime")]
	public float lifetime = 30f;

	[XmlAttribute("spawnFireEvent")]
	public string fireEvent = string.Empty;

	/// <summary>
	/// Walks from t itself up through its parents and returns the first SpawnObjectScriptBase
	/// found, or null once the root is passed.
	/// </summary>
	private SpawnObjectScriptBase FindParentScriptable(Transform t)
	{
		for (Transform current = t; current; current = current.parent)
		{
			SpawnObjectScriptBase component = current.gameObject.GetComponent<SpawnObjectScriptBase>();
			if (component)
			{
				return component;
			}
		}
		return null;
	}

	public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID)
	{
		GameObject sourceObject = source.gameObject;
		GameObject relativeTo = GameEventBase.FindObjectFromLink(this.relativeToObj, sourceObject, contextID);
		if (this.spawnObjRef.objectID == null)
		{
			Debug.LogError("GE_Spawn: invalid state for spawning");
			yield break;
		}
		else
		{
			WorldDefinition worldDef = GameState.Instance().worldDef;
			if (worldDef == null)
			{
				yield break;
			}
			else
			{
				int spawnObjIndex = worldDef.GetSpawnObjectIndex(this.spawnObjRef.objectID);
				if (spawnObjIndex < 0)
				{
					Debug.LogWarning(string.Concat("Couldn't find spawn object for GE_Spawn event: ", this.spawnObjRef.objectID));
					yield break;
				}
				else
				{
					SpawnObjectInfo info = worldDef.ObjectDefinitions[spawnObjIndex];
					GameObject refObj = (info != null ? info.prefab : null);
					if (refObj == null)
					{
						Debug.LogError(string.Concat("Couldn't find ref object: ", this.spawnObjRef.objectID));
						yield break;
					}
					else
					{
						// With no relative object the offset is used as a world position with
						// identity rotation. With one, the offset is turned into that object's
						// local frame and the prefab's rotation is applied after the object's.
						// E.g. offset (0,0,2) on an object at (10,0,0) facing +X gives (12,0,0).
						Vector3 offsetV3 = this.offset.ToVector();
						Vector3 position = offsetV3;
						Quaternion rotation = Quaternion.identity;
						if (relativeTo)
						{
							rotation = relativeTo.transform.rotation * refObj.transform.rotation;
							position = relativeTo.transform.position + relativeTo.transform.TransformDirection(offsetV3);
						}
						WorldSpawnManager spawnManager = GameState.Instance().spawnManager;
						SpawnObjectScriptBase copy = spawnManager.GetBuildingFromBucket(spawnObjIndex, position, rotation, true);
						if (copy)
						{
							copy.noEarlyCull = true;
							GameState.Instance().spawnManager.AddRoundCleanupObj(copy.gameObject);
							if (this.spawnedObjectName != string.Empty)
							{
								// The context ID is appended, so the name "Crate" in context 3
								// gives "Crate3".
								copy.gameObject.name = string.Concat(this.spawnedObjectName, contextID);
							}
							else if (Debug.isDebugBuild)
							{
								copy.gameObject.name = string.Concat(info.name, " (GE_Spawn)");
							}
							if (this.attachToRelativeObj && relativeTo)
							{
								copy.transform.parent = relativeTo.transform;
								// Linking the copy to the nearest scriptable ancestor lets it be
								// recycled when that ancestor is, and not only when its lifetime
								// ends.
								SpawnObjectScriptBase scriptableParent = this.FindParentScriptable(relativeTo.transform);
								if (scriptableParent)
								{
									scriptableParent.AddNotifyOnRecycle(copy);
									copy.recycleSelfWhenParentRecycled = true;
								}
							}
							if (this.fireEvent != string.Empty)
							{
								// The fired event runs with the copy as its source and a context
								// ID of -1.
								GameEventStateManager.Instance().ExecuteEvent(this.fireEvent, copy, -1, true);
							}
							if (this.lifetime > 0f)
							{
								// The timer runs as a coroutine on the copy itself, so it is bound
								// to the copy rather than to this event.
								copy.StartCoroutine(this.DoRecycleAfterTime(this.lifetime, copy, spawnObjIndex));
							}
						}
						else
						{
							Debug.LogError(string.Concat("Couldn't spawn copy of object from GE_Spawn. Object: ", this.spawnObjRef.objectID));
						}
					}
				}
			}
		}
	}

	private IEnumerator DoRecycleAfterTime(float delay, SpawnObjectScriptBase obj, int classIdx)
	{
		yield return new WaitForSeconds(delay);
		// Skips a copy that is already destroyed or recycled, e.g. through a recycled parent. The
		// copy is detached from the relative object before it goes back to the pool.
		if (obj && !obj.recycled)
		{
			obj.myTransform.parent = null;
			GameState.Instance().spawnManager.RecycleBuildingIntoBucket(obj, classIdx, true, false);
		}
	}

	[OnDeserialized]
	private void OnDeserialize(StreamingContext sc)
	{
		// A deserialized null becomes an empty string, so Execute's comparison with string.Empty
		// treats it as no name.
		if (this.spawnedObjectName == null)
		{
			this.spawnedObjectName = string.Empty;
		}
	}

	public void IconPicked(int index)
	{
		// Callback from the editor's icon picker; index is a position in iconList_Spawnables.
		this.spawnObjRef.objectID = GameState.Instance().editor.iconList_Spawnables[index].id;
	}

	public override void OnGUI()
	{
		base.OnGUI();
		GameEventEditor.DrawHeaderTitle("Spawn Parameters");
		WorldEditor editor = GameState.Instance().editor;
		int index = editor.FindSpawnableIndex(this.spawnObjRef.objectID);
		if (editor.DrawPickerIcon(editor.iconList_Spawnables, index, "Spawn Object", true))
		{
			editor.DoIconPick(editor.iconList_Spawnables, true, false, true, index, this.IconPicked);
		}
		GameEventEditor.DoGUIVector("Offset: ", ref this.offset);
		// When the link is null the remaining fields are not drawn on that pass.
		if (this.relativeToObj == null)
		{
			Debug.Log("relativeToObj is null?!");
			return;
		}
		GameEventEditor.DoGUIGameObjectLink("Relative To Object:", ref this.relativeToObj);
		GameEventEditor.DoGUIBool("Attach To Relative Object", ref this.attachToRelativeObj);
		GameEventEditor.DoGUIString("Spawned Object Name: ", ref this.spawnedObjectName, 150f);
		GameEventEditor.DoGUIString("Spawned Game Event: ", ref this.fireEvent, 150f);
		GameEventEditor.DoGUIFloat("Object Lifetime: (-1 for infinite)", ref this.lifetime, this);
	}
}
