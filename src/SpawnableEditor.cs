/*
 * Edits one SpawnObjectInfo in an immediate-mode GUI window with a live 3D preview rendered to a
 * texture. Init must run first: it creates the render texture, instantiates the preview rig, binds
 * its camera and builds the first preview. Edits that change the object call UpdateSpawnObject,
 * which destroys the old preview, has the world definition rebuild the prefab, instantiates it
 * under the rig and refreshes the editor's icon. Icon picks start through WorldEditor and are
 * answered by the Notify methods. Cleanup tears everything down and destroys the component.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnableEditor : MonoBehaviour {
	
	/// <summary>
	/// Owning world editor; it supplies the world definition, the icon lists and the picker, and is
	/// told when this window closes.
	/// </summary>
	WorldEditor editor;
	
	SpawnObjectInfo spawnObjInfo;
	
	RenderTexture objPreviewTexture;
	
	/// <summary>
	/// Live copy of the built prefab, replaced on every UpdateSpawnObject.
	/// </summary>
	GameObject spawnedPreview;

	GameObject objPreviewRoot;
	
	GameObject previewCamera;

	/// <summary>
	/// Keyboard focus is requested on the first DrawGUI only; later calls just raise the window.
	/// </summary>
	bool focusedWindow;

	/// <summary>
	/// -1 means no child is selected; "Add Child Object" sets it to the index the new child will
	/// take before that child exists.
	/// </summary>
	int selectedChildIndex = -1;

	SpawnObjectChild selectedChild = null;

	/// <summary>
	/// Index into worldDef.ObjectDefinitions, also used to index editor.iconList_Spawnables; -1
	/// means the child's id matched no definition.
	/// </summary>
	int selectedChildSpawnableIndex = 0;

	int currentPrimitiveIndex = 0;

	/// <summary>
	/// True from the "Add Child Object" click until the pick returns or is cancelled; it makes
	/// NotifySelectedSpawnable append a new child instead of retargeting the selected one.
	/// </summary>
	bool selectingChildObjectID = false;

	/// <summary>
	/// Slot whose icon UpdateSpawnObject asks the editor to redraw.
	/// </summary>
	int editingSpawnableIndex;

	Rect viewportRect;

	/// <summary>
	/// Vector2.zero marks "no drag in progress", so the first held frame only records the position.
	/// </summary>
	Vector2 previewWindowMousePosLast;

	Vector2 childListSliderPos = Vector2.zero;

	
	/// <summary>
	/// Must be called once before DrawGUI; every other method relies on the fields set here.
	/// </summary>
	public void Init(SpawnObjectInfo spawnInfo, int index, WorldEditor worldEdit) {
		editor = worldEdit;

		editingSpawnableIndex = index;
		
		objPreviewTexture = new RenderTexture(480, 360, 16, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
		objPreviewTexture.Create();
		
		objPreviewRoot = Instantiate(GameState.Instance().objectPreviewPrefab);
		previewCamera = objPreviewRoot.transform.FindChild("CameraRoot/EditorPreviewCamera").gameObject;
		if(previewCamera) {
			Camera cam = previewCamera.GetComponent<Camera>();
			cam.targetTexture = objPreviewTexture;
			// Matches the camera to the texture shape: 480 / 360 gives an aspect of about 1.333.
			cam.aspect = (float)objPreviewTexture.width / (float)objPreviewTexture.height;
			//needed for collective CameraShake...
			ThinksquirrelSoftware.Utilities.CameraShake.instance.cameras.Add(cam);
		}

		spawnObjInfo = spawnInfo;
		selectedChild = null;

		// -1 means the stored primitiveID is not in the asset library; SelectPrimitive(0) then
		// replaces it with the first entry and rebuilds.
		currentPrimitiveIndex = FindPrimitiveIndexFromId(spawnInfo.primitiveID);
		if(currentPrimitiveIndex == -1){
			Debug.Log("Primitive was invalid, setting to index 0..");
			SelectPrimitive(0);
		}

		UpdateSpawnObject();
	}
	

	/// <summary>
	/// Meant to be called each GUI pass; it also records this window as the editor's active
	/// overlay.
	/// </summary>
	public void DrawGUI(Rect r) {

		if(!focusedWindow) {
			GUI.FocusWindow(WorldEditor.WINDOW_ID_OBJECTEDITOR);
			focusedWindow = true;
		}

		GUI.BringWindowToFront(WorldEditor.WINDOW_ID_OBJECTEDITOR);
		editor.drawingOverlayWindowID = WorldEditor.WINDOW_ID_OBJECTEDITOR;

		GUI.Window(WorldEditor.WINDOW_ID_OBJECTEDITOR,
		           r,
		           DrawWindow,
		           string.Empty
		           );
	}
	
	
	/// <summary>
	/// Linear search of the asset library; returns the first matching index, or -1 if none match.
	/// </summary>
	int FindPrimitiveIndexFromId(string primitiveID) {
		GameEventAssetLibrary assetLib = GameState.Instance().mAssetLibrary;

		int returnVal = -1;
		
		for(int i = 0; i < assetLib.mSpawnables.Length; i++) {
			if(assetLib.mSpawnables[i].id == primitiveID) {
				returnVal = i;
				break;
			}
		}

		return returnVal;
	}


	/// <summary>
	/// Same search over the world's object definitions; -1 when the id is absent.
	/// </summary>
	int FindSpawnableIndexFromID(string spawnableID) {
		int returnVal = -1;

		for(int i = 0; i < editor.worldDef.ObjectDefinitions.Count; i++) {
			if(editor.worldDef.ObjectDefinitions[i].id == spawnableID) {
				returnVal = i;
				break;
			}
		}

		return returnVal;
	}
	

	/// <summary>
	/// GUI.enabled is saved at entry and restored at the end, and is off while the editor's picker
	/// is open.
	/// </summary>
	void DrawWindow(int windowID) {

		bool guiEnable = GUI.enabled;

		GUI.enabled = !editor.DrawingPicker();

		if(!objPreviewTexture) {
			return;
		}

		float w = (float)objPreviewTexture.width;
		
		GameEventEditor.DrawHeaderTitle("Object Editor");

		Rect lastRect = GUILayoutUtility.GetLastRect();

		if(GUI.Button(new Rect(lastRect.x, lastRect.y, 100, lastRect.height), "<- BACK")) {
			Cleanup();
		}
		
		// Deleting defers Cleanup until every layout group is closed; while true, the children
		// column is skipped.
		bool cleanup = false;
		
		GUILayout.BeginHorizontal();
		
		GUILayout.BeginVertical(GUILayout.Width(w+10));
		editor.DrawPickerIcon(objPreviewTexture, string.Empty, string.Empty, true);

		// Layout rects are only valid during Repaint, so the viewport is cached then and read
		// right below.
		if(Event.current.type == EventType.Repaint) {
			viewportRect = GUILayoutUtility.GetLastRect();
		}

		Vector2 m = Event.current.mousePosition;

		// Input is handled only on the Repaint event, so zoom and orbit are applied once per GUI
		// frame and not once per event.
		if(Event.current.type == EventType.Repaint 
		   && viewportRect.Contains(m)) {
			// Wheel input moves the camera along its local z; the sum is capped at -0.1. Example:
			// z = -3 with axis 0.2 gives -2; z = -0.5 with axis 0.2 gives 0.5, capped to -0.1.
			float zoomDiff = cInput.GetAxis("MouseZoom") * 5.0f;
			if(zoomDiff != 0) {
				Vector3 newPos = previewCamera.transform.localPosition;
				float zDiff = newPos.z;

				zDiff = Mathf.Min(-0.1f, zDiff + zoomDiff);

				previewCamera.transform.localPosition = new Vector3(newPos.x, newPos.y, zDiff);
			}
			if(Input.GetMouseButton(0)) {
				Vector2 mouseDiff = m - previewWindowMousePosLast;
				// The delta in GUI pixels drives the orbit; no rotation happens on the frame the
				// drag starts.
				if(mouseDiff != Vector2.zero && previewWindowMousePosLast != Vector2.zero) {
					editor.RotatePreviewCamera(mouseDiff, previewCamera);
				}
				this.previewWindowMousePosLast = m;
			}
			else {
				previewWindowMousePosLast = Vector2.zero;
			}
		}
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("ID:");
		spawnObjInfo.id = GUILayout.TextField(spawnObjInfo.id, GUILayout.MinWidth(150), GUILayout.ExpandWidth(true)); 
		GameEventEditor.DoGUIString("Event:", ref spawnObjInfo.GameEventName, 150);

		if(GUILayout.Button("Test")) {
			UpdateSpawnObject();

			// Rebuilds first so the events run on the freshly instantiated preview, if one was built.
			if(spawnedPreview) {
				GameEventStateManager.Instance().ExecuteEventsForSpawnObject(spawnedPreview.GetComponent<SpawnObjectScriptBase>(), spawnObjInfo, 0.0f);
			}
		}
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.BeginVertical();

		GUILayout.BeginHorizontal();
		// Icon lookup reuses the library index on iconList_Primitives, so both are read with the
		// same index.
		int primitiveInx = FindPrimitiveIndexFromId(spawnObjInfo.primitiveID);
		Texture iconTexture = null;
		if(primitiveInx >= 0) {
			iconTexture = editor.iconList_Primitives[primitiveInx].tex;
		}
		if(editor.DrawPickerIcon(iconTexture,
		                        spawnObjInfo.primitiveID,
		                        "Primitive:",
		                        false)) {
			// The pick result arrives later through NotifySelectedPrimitive.
			editor.StartPrimitivePick();
		}
		
		GameEventEditor.DoGUIMaterial("Material: ", ref spawnObjInfo.material, null);
		GUILayout.EndHorizontal();

		// Only this toggle triggers a rebuild here; the collision flag and name are stored without
		// one.
		bool applyToChildrenChanged = GameEventEditor.DoGUIBool("Apply Material To Children: ", ref spawnObjInfo.mMaterialOverrideChildren);

		GameEventEditor.DoGUIBool("No collision (performance)", ref spawnObjInfo.noCollision);
		if(applyToChildrenChanged) {
			UpdateSpawnObject();
		}

		GameEventEditor.DoGUIString("Epitaph name:", ref spawnObjInfo.name, 150);
		
		GUI.color = Color.red;
		if(GUILayout.Button("DELETE OBJECT")) {
			editor.RemoveObjectClass(spawnObjInfo);
			cleanup = true;
		}
		GUI.color = Color.white;

		GUILayout.Label("Object Complexity: " + spawnObjInfo.complexity);

		GUILayout.EndVertical();
		GUILayout.BeginVertical();

		bool transformChanged = false;
		// Each call comes before the OR so every vector field is still drawn after an earlier one
		// reports a change.
		transformChanged = GameEventEditor.DoGUIVector("Offset:", ref spawnObjInfo.offset);
		transformChanged = GameEventEditor.DoGUIVector("Rotation:", ref spawnObjInfo.rotation) || transformChanged;
		transformChanged = GameEventEditor.DoGUIVector("Scale:", ref spawnObjInfo.scale) || transformChanged;

		bool componentChanged = false;
		if(spawnObjInfo.prefab) {
			SpawnObjectScriptBase component = spawnObjInfo.prefab.GetComponent<SpawnObjectScriptBase>();
			if(component) {
				// Edits go to the component on the prefab, not on the preview copy; a true result
				// rebuilds the preview.
				componentChanged = component.DrawGUI();
			}
		}
		
		if(transformChanged || componentChanged) {
			UpdateSpawnObject();
		}

		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
		
		GUILayout.EndVertical();

		if(cleanup == false) {
			GUILayout.BeginVertical(GUILayout.ExpandWidth(true));
			
			GameEventEditor.DrawHeaderTitle("CHILDREN OBJECTS");

			childListSliderPos = GUILayout.BeginScrollView(childListSliderPos, "scrollview_styled", GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));
			
			for(int i=0; i<spawnObjInfo.childrenSpawnInfos.Count; i++) {

				if(GUILayout.Button(spawnObjInfo.childrenSpawnInfos[i].id, "ListButton")) {
					// Clicking the selected child again clears the whole selection.
					if(selectedChildIndex == i) {
						selectedChildIndex = -1;
						selectedChild = null;
						selectedChildSpawnableIndex = -1;
					}
					else {
						this.SelectCurrentChild(i);
					}
				}
				
				if(selectedChildIndex == i) {
					GUILayout.BeginHorizontal();
					
					// Seen when the child's id matched no definition; the child is retargeted to
					// the first definition.
					if(selectedChildSpawnableIndex == -1) {
						Debug.LogError("Error: don't know what spawnable object index is selected...");
						SelectCurrentChildSpawnable(0);
					}
					else {
						Texture t = null;
						string tooltip = "unassigned";
						if(selectedChildSpawnableIndex >= 0) {
							t = editor.iconList_Spawnables[selectedChildSpawnableIndex].tex;
							tooltip = editor.iconList_Spawnables[selectedChildSpawnableIndex].id;
						}
						if(editor.DrawPickerIcon(t,
						                         tooltip,
						                         "Spawnable:",
						                         false)) {
							// The pick is tagged with the child's hash code; the result comes back
							// through NotifySelectedSpawnable.
							editor.DoIconPick(editor.iconList_Spawnables, true, true, true, selectedChild.GetHashCode());
						}

						GUILayout.BeginVertical();

						if(GameEventEditor.DoGUIVector("Rotation:", ref selectedChild.localRotation)) {
							UpdateSpawnObject();
						}
						
						if(GameEventEditor.DoGUIVector("Offset:", ref selectedChild.localPosition)) {
							UpdateSpawnObject();
						}
						
						if(GameEventEditor.DoGUIVector("Scale:", ref selectedChild.localScale)) {
							UpdateSpawnObject();
						}
						
						GameEventEditor.DoGUIFloat("Event Delay:", ref selectedChild.eventDelay, selectedChild);

						GUI.color = Color.red;
						if(GUILayout.Button("REMOVE", GUILayout.ExpandWidth(true))) {
							// After removal, index i holds the next child, which becomes selected;
							// if the last child was removed, selection clears. Example: removing
							// index 1 of 3 selects the former index 2. The groups are closed and
							// the loop left because the list changed.
							spawnObjInfo.childrenSpawnInfos.RemoveAt(i);
							SelectCurrentChild(i);

							UpdateSpawnObject();
							GUI.color = Color.white;
							GUILayout.EndVertical();
							GUILayout.EndHorizontal();
							//exit loop
							break;
						}
						GUI.color = Color.white;
						GUILayout.EndVertical();
					}
					//end of the entire child selection
					GUILayout.EndHorizontal();
				}
			}
			
			if(GUILayout.Button("Add Child Object")) {
				this.selectingChildObjectID = true;
				this.selectedChildIndex = spawnObjInfo.childrenSpawnInfos.Count;
				// The -1 tag marks this pick as adding a child rather than editing one.
				editor.DoIconPick(editor.iconList_Spawnables, true, true, true, -1);
			}
			
			GUILayout.EndScrollView();
			
			GUILayout.EndVertical();
		}

		GUILayout.EndHorizontal();
		
		if(cleanup) {
			Cleanup();
		}

		GUI.enabled = guiEnable;
	}

	void OnMaterialChanged() {
		UpdateSpawnObject();
	}

	/// <summary>
	/// Wraps out-of-range indices: -1 becomes the last entry and Length becomes 0. Clearing
	/// primitiveData makes the rebuild start from the new primitive.
	/// </summary>
	void SelectPrimitive(int index) {
		GameEventAssetLibrary assetLib = GameState.Instance().mAssetLibrary;
		if(index < 0) {
			index = assetLib.mSpawnables.Length - 1;
		}
		if(index > assetLib.mSpawnables.Length - 1) {
			index = 0;
		}
		
		currentPrimitiveIndex = index;

		spawnObjInfo.primitiveID = assetLib.mSpawnables[index].id;

		spawnObjInfo.primitiveData = null;

		this.UpdateSpawnObject();
	}

	
	/// <summary>
	/// An out-of-range index clears the selection and leaves selectedChildSpawnableIndex as it was.
	/// </summary>
	void SelectCurrentChild(int childIndex) {
		selectedChild = null;
		selectedChildIndex = -1;

		if(childIndex >= 0 && childIndex < spawnObjInfo.childrenSpawnInfos.Count) {
			selectedChild = spawnObjInfo.childrenSpawnInfos[childIndex];
			selectedChildIndex = childIndex;

			selectedChildSpawnableIndex = FindSpawnableIndexFromID(selectedChild.id);
		}
	}
	
	
	/// <summary>
	/// Wraps the index like SelectPrimitive, points the selected child at that definition's id and
	/// rebuilds; selectedChild must be non-null.
	/// </summary>
	void SelectCurrentChildSpawnable(int spawnableIndex) {
		List<SpawnObjectInfo> spawnables = editor.worldDef.ObjectDefinitions;
		int numSpawnables = spawnables.Count;
		if(spawnableIndex < 0) {
			spawnableIndex = numSpawnables - 1;
		}
		if(spawnableIndex > numSpawnables - 1) {
			spawnableIndex = 0;
		}
		
		selectedChildSpawnableIndex = spawnableIndex;
		
		selectedChild.id = spawnables[spawnableIndex].id;
		
		this.UpdateSpawnObject();
	}
	
	
	/// <summary>
	/// Any change that affects the built object goes through here.
	/// </summary>
	void UpdateSpawnObject() {
		
		if(spawnedPreview) {
			Object.Destroy(spawnedPreview);
		}
		spawnedPreview = null;

		// Construction is expected to fill spawnObjInfo.prefab; when it stays empty no preview
		// exists but the icon is still refreshed.
		editor.worldDef.ConstructSpawnObjectPrefab(spawnObjInfo);

		if(spawnObjInfo.prefab) {
			spawnedPreview = Instantiate(spawnObjInfo.prefab);

			spawnedPreview.SetActive(true);


			spawnedPreview.transform.parent = this.objPreviewRoot.transform;
			// Offset and rotation are applied to the copy here; this method does not set its
			// scale.
			spawnedPreview.transform.localPosition = spawnObjInfo.offset.ToVector();
			spawnedPreview.transform.localRotation = Quaternion.Euler(spawnObjInfo.rotation.ToVector());

			Camera cam = objPreviewRoot.transform.FindChild("CameraRoot/EditorPreviewCamera").gameObject.GetComponent<Camera>();
			
			editor.AutoAdjustPreviewCamera(spawnedPreview, cam, 4.0f);
		}

		editor.UpdateSpawnableIcon(editingSpawnableIndex);
	}
	
	
	/// <summary>
	/// Runs every frame: the bounds start as a zero-size box at the preview root and grow to every
	/// renderer except TrailRenderers. The camera's parent, its orbit pivot, moves to their centre,
	/// so zoom and rotation stay relative to the object.
	/// </summary>
	void UpdateCameraFocus() {
		if(spawnedPreview && previewCamera) {
			Bounds completeBounds = new Bounds(spawnedPreview.transform.position, Vector3.zero);
			Renderer[] renderers = spawnedPreview.GetComponentsInChildren<Renderer>();
			foreach(Renderer renderer in renderers) {
				if((renderer as TrailRenderer) != null) {
					continue;
				}
				completeBounds.Encapsulate(renderer.bounds);
			}
			Transform parent = previewCamera.transform.parent;
			if(parent) {
				parent.position = completeBounds.center;
			}
		}
	}
	
	void Update () {
		this.UpdateCameraFocus();
	}
	
	GameEventAssetLibrary AssetLibrary() {
		return GameState.Instance().mAssetLibrary;
	}

	/// <summary>
	/// Only a pending add-child pick needs undoing; other picks change nothing until confirmed.
	/// </summary>
	public void NotifyCancelPick() {
		if(this.selectingChildObjectID) {
			this.selectingChildObjectID = false;
		}
	}
	
	/// <summary>
	/// In add mode a new child with the picked id is appended and selected, then
	/// SelectCurrentChildSpawnable sets its id and index. Otherwise the selected child is
	/// retargeted. The preview is rebuilt at each step.
	/// </summary>
	public void NotifySelectedSpawnable(int index) {
		if(this.selectingChildObjectID) {
			this.selectingChildObjectID = false;

			SpawnObjectChild newChild = new SpawnObjectChild();
			newChild.id = editor.worldDef.ObjectDefinitions[index].id;
			spawnObjInfo.childrenSpawnInfos.Add(newChild);

			this.selectedChildIndex = spawnObjInfo.childrenSpawnInfos.Count - 1;
			this.selectedChild = spawnObjInfo.childrenSpawnInfos[this.selectedChildIndex];

			UpdateSpawnObject();
		}

		if(this.selectedChild != null) {
			SelectCurrentChildSpawnable(index);
		}
		else {
			Debug.LogError("Err, this shouldn't happen...");
		}

		this.UpdateSpawnObject();
	}

	/// <summary>
	/// Unlike SelectPrimitive, no wrapping is done and currentPrimitiveIndex is left unchanged.
	/// </summary>
	public void NotifySelectedPrimitive(int index) {
		this.spawnObjInfo.primitiveID = AssetLibrary().mSpawnables[index].id;
		this.spawnObjInfo.primitiveData = null;

		this.UpdateSpawnObject();
	}
	
	/// <summary>
	/// Indices above the last material are rejected with an error before anything changes.
	/// </summary>
	public void NotifySelectedMaterial(int index) {
		if(index > this.AssetLibrary().mMaterials.Length - 1) {
			Debug.LogError("Tried to select material outside of valid range!");
			return;
		}
		
		MaterialRefSerialized mat = this.AssetLibrary().mMaterials[index];
		
		// A null library entry keeps the current material but still rebuilds.
		if(mat != null) {
			this.spawnObjInfo.material.id = mat.id;
			this.spawnObjInfo.material.material = mat.material;
		}
		
		this.UpdateSpawnObject();
	}


	/// <summary>
	/// Releases the preview rig, its camera registration and the texture, tells the editor unless
	/// asked not to, and finally destroys this component.
	/// </summary>
	public void Cleanup(bool notifyMainEditor = true) {
		
		if(previewCamera) {
			ThinksquirrelSoftware.Utilities.CameraShake.instance.cameras.Remove(previewCamera.GetComponent<Camera>());
		}
		
		Object.Destroy(objPreviewRoot);
		
		if(objPreviewTexture) {
			objPreviewTexture.DiscardContents();
			objPreviewTexture.Release();
			objPreviewTexture = null;
		}

		if(notifyMainEditor) {
			editor.NotifySpawnableEditorClosed();
		}

		Object.Destroy(this);
	}	
}
