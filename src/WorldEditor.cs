/*
 * Runs an in-game world editor. It loads a world definition from file, lets the user edit world
 * settings, object definitions, spawn patterns and events, and then saves the world or test-plays
 * it. Each frame, OnGUI clips and scales immediate-mode GUI into the HUD safe region and draws the
 * global controls, the mode controls and the current mode's content; Update handles camera
 * movement and mouse placement in the pattern editor. SetState is where modes change: it tears
 * down the old mode's objects before building the new one's. One icon-picker overlay serves
 * several flows, and the list that iconList_Current points at decides where a pick goes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Callback given the index of the icon chosen in the picker; DoIconPick stores one and
/// IconPickerPicked calls it after its own routing.
/// </summary>
public delegate void IconPickedDelegate(int index);

public class WorldEditor : MonoBehaviour {

		/// <summary>
		/// Fixed GUI.Window ids; drawingOverlayWindowID holds whichever of them was drawn in the
		/// last GUI pass.
		/// </summary>
		public static int WINDOW_ID_ICONPICKER = 1;
		public static int WINDOW_ID_OBJECTEDITOR = 2;
		public static int WINDOW_ID_TESTDIALOG = 3;
		public static int WINDOW_ID_NAMEINPUT = 4;
	
		/// <summary>
		/// Editor modes. Uninitialized is the value before any mode is entered, and ExitEditor sets
		/// it so the current mode is cleaned up without a new one being built.
		/// </summary>
		public enum WorldEditorState {
			Uninitialized,

			WorldEdit,
			SpawnObjectEdit,
			PatternEditor,
			EventEditor,
		}

		// that enumeration's pretty long, huh.
		// what could possibly need all those?
		public enum PatternEditMode {
			/// <summary>
			/// AddBuilding places the current class at a clicked or dragged cell, RemoveBuilding
			/// deletes a clicked building, and PickBuildingType copies a clicked building's class
			/// into the placement class, then switches back to AddBuilding.
			/// </summary>
			AddBuilding,
			RemoveBuilding,
			PickBuildingType,
		}
		
		/// <summary>
		/// Reset to -1 at the start of each DrawEditorGui and set when the icon picker or test
		/// dialog window is drawn; Update skips pattern mouse handling unless it is -1, so clicks
		/// on an overlay don't also place buildings.
		/// </summary>
		public int drawingOverlayWindowID = -1;
		/// <summary>
		/// Index into currentPattern.spawnObjects of the building under the cursor, or -1;
		/// recomputed every Update while in the pattern editor.
		/// </summary>
		private int objectUnderMouseSpawnInfoIdx = -1;
		
		/// <summary>
		/// Fixed block for the global controls; its height also sets where the mode controls panel
		/// starts in DrawEditorGui.
		/// </summary>
		private Rect buttonAreaRect = new Rect(0,0, controlsWidth, 320);

		private PatternEditMode patternEditMode;
	
		// spawning
		private string currentEventID = string.Empty;
		
		private GameObject objectUnderMouse;
		public Light editorLightPrefab;
		/// <summary>
		/// Instance made from editorLightPrefab in Init and destroyed in ExitEditor.
		/// </summary>
		private Light editorLight;
		
		private WorldEditorState editorState;
		
		// data

		[System.NonSerialized]
		public WorldDefinition worldDef;
		/// <summary>
		/// Name and folder of the loaded world, set by LoadWorldDef and reused for saving, test
		/// play and the preview image.
		/// </summary>
		private string currentWorldFilename;
		private string currentWorldFilepath;
	
		GameEventEditor eventEditor;
		SpawnableEditor spawnableEditor;

		/// <summary>
		/// currentPattern is the entry SelectSpawnPattern picks from patternCollection;
		/// currentPatternComplexity is the sum of the complexity of its valid objects and gates
		/// AddBuildingAtSpace.
		/// </summary>
		ChunkSpawnPattern currentPattern;
		SpawnPatternCollection patternCollection;
		float currentPatternComplexity;
		
		/// <summary>
		/// Editor copy of the ground, moved 10000 units along -X in Init; grid cells and building
		/// positions are all computed relative to its position.
		/// </summary>
		private GameObject groundReference;
		private GameObject selectionBox;
		private GameObject eventBoxPrefab;
		private GameObject spawnErrorPrefab;
		
		Vector3 lastMousePos = Vector3.zero;

	
		/// <summary>
		/// Cell under the cursor this frame and last frame; a row of -1 means the cursor was not
		/// over the ground.
		/// </summary>
		GridPoint lastGridPoint = new GridPoint(-1,-1);
		GridPoint currentPoint = new GridPoint(-1,-1);
	
		// ================================================================================

		// Spawnable editor
		private GameObject objPreviewRoot;
		private GameObject objPreviewObject;
		
		int objPreviewIndex;
		/// <summary>
		/// objPreviewTexture receives the player preview camera in world-settings mode;
		/// iconRenderTexture exists only for the span of one RenderPrefabIcon call.
		/// </summary>
		RenderTexture objPreviewTexture, iconRenderTexture;

		// Flag for "return GUI to original state when done being messed with"
		bool bGUIWasEnabled;
		/// <summary>
		/// Single-slot save of GUI.enabled: PushGUIEnabledState and PopGUIEnabledState go in pairs,
		/// and a second push before a pop overwrites the saved value (and logs an error).
		/// </summary>
		bool pushedGUIEnabledState;

		// Return non-null when we're doing a test-play of a world
		GameEnvironmentOverride testOverrideParms = null;
	

		
		// ================================================================================
		static float controlsWidth = 250;
				
		/// <summary>
		/// Region the editor draws into; its x and y are added to the content rect to get the
		/// absolute rect used for windows and mouse tests.
		/// </summary>
		public static Rect GetEditorWindowRect() {
			return RaceTheSunHUD.Instance().safeRegionRect;
		}
		
		private Rect modeControlsRect;
		private Vector2 worldParmsSliderPos = Vector2.zero;
		
		/// <summary>
		/// Rebuilt every GUI pass: the content area to the right of the controls column, local to
		/// the safe region.
		/// </summary>
		public Rect modeContentRect;
		
		// includes all content area borders (top for events, side for group ...)
		public Rect modeContentRectWithBorders;

		/// <summary>
		/// DoSave compares the save folder against this to decide which author name is written.
		/// </summary>
		public static string builtInWorldDir = "./Assets/Resources/Worlds/";

		/// <summary>
		/// Scene objects for the current pattern, indexed by grid space index; a new array of
		/// subdivisions-squared slots is made on each entry into the pattern editor.
		/// </summary>
		private GameObject[] mSpawnedBuildingsByGridIdx;
		/// <summary>
		/// -1 means no class is selected; changed through SetPlacementObject, the arrow keys, the
		/// picker, or the clamp in DrawControls_PatternEditor.
		/// </summary>
		private int currentClassIdx = 0; // type of object to spawn

		private string currentPlacementObjectName;

		/// <summary>
		/// Raised by every GetNewBuilding call, lowered on removal, and zeroed by DeleteBuildings.
		/// </summary>
		private int currentPatternBuildingCount = 0;

		private bool drawFileNameInput;
		/// <summary>
		/// Set at the end of each GUI pass; Update accepts zoom and ground placement only while it
		/// is true.
		/// </summary>
		private bool mouseInContentArea;
		private RaceTheSunHUD theHud;
		private System.IO.FileInfo[] userWorldFiles;

		/// <summary>
		/// Maps each object definition index to its id. RemoveObjectClass uses the indices from
		/// before a removal to find each pattern object's class again by id, then rebuilds the map;
		/// LoadWorldDef and ObjectNameChosen keep it in step with ObjectDefinitions.
		/// </summary>
		private Dictionary<int, string> mSpawnObjectIdReference = new Dictionary<int, string>();


		/// <summary>
		/// Prepares the editor scene before any world is loaded: the light, a collidable copy of
		/// the ground offset from the game's own ground (which is hidden), a camera looking down on
		/// the grid, and editor render settings. The help prompt is shown only when the save game
		/// has no record of showing it, and that flag is written right away.
		/// </summary>
		public void Init()
		{
			if (editorLightPrefab) {
				editorLight = GameObject.Instantiate(editorLightPrefab.gameObject).GetComponent<Light>();
			}

			float gridSize = SpawnPatternUtils.mGridSize;
		
			theHud = RaceTheSunHUD.Instance();
		
			// setup ground
			groundReference = GameObject.Instantiate(GameState.Instance().groundPrefab);
			groundReference.GetComponent<MeshRenderer>().enabled = true;
		
			// Update finds the hovered cell by raycasting against the ground, so the ground needs
			// a collider; when the prefab has none, a mesh collider is built from its mesh.
			if (groundReference.GetComponent<Collider>() == null) {
				MeshCollider groundCollider = groundReference.AddComponent<MeshCollider>();
				groundCollider.sharedMesh = groundReference.GetComponent<MeshFilter>().sharedMesh;
			}
		
			GameState.Instance().mGroundObject.SetActive(false);
		
			Vector3 offset = new Vector3(-10000,0,0);
			groundReference.transform.position = Vector3.zero + offset;
			
			float halfGridSize = gridSize/2;
			// With grid size G, the camera sits at (-10100, 900, G/2) and looks at (-10000 +
			// 0.35G, 0, G/2), so it faces +X and down onto the grid's centre line.
			Camera.main.transform.position = new Vector3(-100, 900, halfGridSize) + offset;
			Camera.main.transform.LookAt(offset + new Vector3(gridSize * 0.35f, 0 , halfGridSize));
		
			RenderSettings.fog  = false;
			eventBoxPrefab = GameState.Instance().mSpawnManagerPrefab.mFootprintDebugPrefab;
			spawnErrorPrefab = GameState.Instance().spawnErrorPrefab;
		
			QualitySettings.shadowDistance = 4000;
			
			// Show editor help screen
			if (SaveGame.GetInt("showed_editor_help", 0) == 0) {
				
				ShowHelpScreen();
				
				// Save that we've shown the help screen so we don't keep prompting
				SaveGame.SetInt("showed_editor_help", 1);
				SaveGame.Save(false, false, false);
			}
		}
		
		/// <summary>
		/// OK opens the help page in the browser; Cancel closes the dialog.
		/// </summary>
		void ShowHelpScreen() {
			// Show the editor help page
			NGUIManager.Instance().Dialog(
				StringManager.GetString("promptHdr_EditorHelp"),
				StringManager.GetString("promptMsg_EditorHelp"),
				DialogType.OK_CANCEL,
				new GenericDialogMessage(OnShowHelpPage),
				new GenericDialogMessage(OnCancelHelp),
				null
			);
		}
		
		void OnShowHelpPage() {
			Application.OpenURL("http://editor-help.example/racethesun/editor");
		}
		
		void OnCancelHelp() {
			NGUIManager.Instance().DialogClose();
		}

		
		/// <summary>
		/// Records GUI.enabled so a block of buttons can change it freely and PopGUIEnabledState
		/// can put it back afterwards.
		/// </summary>
		void PushGUIEnabledState() {
			if (pushedGUIEnabledState) {
				Debug.LogError("Oops, called PushGUIEnabledState twice!");
			}
			pushedGUIEnabledState = true;
			bGUIWasEnabled = GUI.enabled;
		}
		
		void PopGUIEnabledState() {
			pushedGUIEnabledState = false;
			GUI.enabled = bGUIWasEnabled;
		}

		
		
		/// <summary>
		/// Closes the picker overlay; the spawnable editor is told about the cancel only when a
		/// pick was actually open.
		/// </summary>
		void CancelIconPick() {
			if (iconList_Current != null) {
				iconList_Current = null;
				if (spawnableEditor) {
					spawnableEditor.NotifyCancelPick();
				}
			}
		}

		/// <summary>
		/// The picker is closed on every call, but cleanup of the old mode and setup of the new one
		/// run only when the state changes. For example, going from PatternEditor to WorldEdit
		/// destroys the pattern buildings, then builds the player preview and applies the stored
		/// player scale.
		/// </summary>
		public void SetState(WorldEditorState state) {

			CancelIconPick();
		
			// clean up the old editor
			if (state != editorState) {
				switch(editorState) {
					case WorldEditorState.WorldEdit:
						CleanupSpawnObjectPreview();
						break;
					case WorldEditorState.EventEditor:
						Destroy(eventEditor);
						eventEditor = null;
						break;
					case WorldEditorState.PatternEditor:
						ClearPattern();
						break;
					case WorldEditorState.SpawnObjectEdit:
						// Icons are re-rendered when object mode is left, so changes made to
						// definitions show in the picker lists.
						SetupSpawnableIcons();
						
						if (spawnableEditor) {
							spawnableEditor.Cleanup(false);
							Destroy(spawnableEditor);
						}
						break;
					default:
						break;
				}
			
				// load up the new state
				switch(state) {
					case WorldEditorState.WorldEdit:
						SetupPlayerPreview();
						// SetupPlayerPreview has to run first, because SetPlayerScale reads the
						// preview object it creates.
						SetPlayerScale(worldDef.playerDef.playerScale);
						break;
					case WorldEditorState.SpawnObjectEdit:
						// Object mode opens straight into the spawnable picker; IconPickerPicked
						// then opens the spawnable editor for the chosen definition or the name
						// dialog for a new one.
						DoIconPick(iconList_Spawnables, false, true, false);
						break;
					case WorldEditorState.EventEditor:
						eventEditor = ScriptableObject.CreateInstance<GameEventEditor>();
						eventEditor.eventContainer = worldDef.gameEvents;
						break;
					case WorldEditorState.PatternEditor:
						if (worldDef != null) {
							// One slot per grid space: with S subdivisions per side there are S*S
							// slots, indexed by the space index stored in each spawn object. The
							// first pattern is selected if none has been selected yet.
							mSpawnedBuildingsByGridIdx = new GameObject[WorldSpawnManager.mChunkSubgridSubdivisions * WorldSpawnManager.mChunkSubgridSubdivisions];
							if (currentPatternIndex == -1) {
								currentPatternIndex = 0;
							}
							SelectSpawnPattern(currentPatternIndex);
						}
						break;
					default:
						break;
				}
			}
			
			// Assigned last so that the cleanup switch above still sees the previous state.
			editorState = state;
		}

		/// <summary>
		/// Returns the centre of a grid space in world space, with the row stepping along X and the
		/// column along Z. Example: subdivision size 10, space at row 2 and column 3 gives
		/// basePosition + (25, 0, 35).
		/// </summary>
		public static Vector3 GetWorldPosition(int gridIdx, Vector3 basePosition) {
			float gridSize = SpawnPatternUtils.GetSubdivSize();
			int row, col;
			SpawnPatternUtils.GetSpaceRowCol(gridIdx, out row, out col);
			
			float halfSize = gridSize/2;
			float offsetX = row * gridSize;
			float offsetZ = col * gridSize;
			return basePosition + new Vector3(offsetX + halfSize, 0, offsetZ + halfSize);
		}

		/// <summary>
		/// Places one building of the current class at a cell. Nothing happens if the pattern
		/// already has an object at that space, no class is selected, the space is taken, or the
		/// complexity limit is reached. The pattern data is updated first; then a scene object is
		/// spawned at subDivOrigin and recorded under the space index.
		/// </summary>
		void AddBuildingAtSpace(GridPoint point, Vector3 subDivOrigin, WorldDefinition world) {
			ushort spaceIndex = (ushort) WorldSpawnManager.GetSpaceIndex(point.row, point.col);
			
			int existingIdx = SpawnPatternUtils.GetObjectIndexAtGridIndex(currentPattern, spaceIndex);
			if (existingIdx != -1) {
				return;
			}
			
			if (currentClassIdx < 0) {
				return;
			}
			
			bool isSpaceTaken = SpawnPatternUtils.IsSpaceTaken(point.row, point.col, currentPattern);
			
			// Compared before the new object is counted; the caller in Update recomputes the
			// complexity after the placement.
			bool underMaxComplexity = (currentPatternComplexity < SpawnPatternUtils.maxComplexity);
			
			bool placeObject = false;
			
			if (underMaxComplexity && !isSpaceTaken) {
				placeObject = true;
			}
			
			if (placeObject) {
				SpawnPatternUtils.UpdateBuildingState(currentClassIdx, spaceIndex, currentPattern, false, world);
				
				GameObject newBuilding = GetNewBuilding(currentClassIdx);
				if (!newBuilding) {
					Debug.LogError("Error, GetNewBuilding returned null");
					return;
				}
				
				mSpawnedBuildingsByGridIdx[spaceIndex] = newBuilding;
				newBuilding.transform.position = subDivOrigin;
			}
		}

		/// <summary>
		/// Instantiates the prefab for a class. An invalid class gets the error prefab, and the
		/// result is null when the chosen prefab is unset. The counter is raised before the prefab
		/// check.
		/// </summary>
		GameObject GetNewBuilding(int classIdx) {
			GameObject prefab = null;
			// An index outside the definitions, such as one left stale (or -1) after a class was
			// removed, spawns the error prefab instead of throwing an exception.
			if (!IsValidObjectDefIndex(classIdx)) {
				Debug.LogWarning("Pattern has building that references object index " + classIdx + " but there aren't that many object definitions for this world.");
				prefab = spawnErrorPrefab;
			}
			else {
				prefab = worldDef.ObjectDefinitions[classIdx].prefab;
			}
			
			++currentPatternBuildingCount;
			
			if (prefab) {
				GameObject newBuilding = GameObject.Instantiate(prefab);
				// Update's hover raycast treats only objects on this layer as pattern buildings.
				newBuilding.layer = GameState.LAYER_BUILDINGS;
				
				MakeVisible(newBuilding);
				
				return newBuilding;
			}
			
			return null;
		}
		
		/// <summary>
		/// Handles editor input and does nothing while a dialog is open. The GUI-space mouse
		/// position is computed here for the GUI code, and MovementManager is updated at the end of
		/// every frame that passes the early returns.
		/// </summary>
		void Update()
		{
			if (gameObject == null)
				return;
				
			if (NGUIManager.Instance().DialogIsActive()) {
				return;
			}
			
			// Unity's mouse y runs up from the bottom of the screen, so it is flipped and then
			// divided by the GUI scale. Example: screen height 1080, scale 2, mouse at (400, 1000)
			// gives (200, 40).
			mousePosGUI = Input.mousePosition;
			mousePosGUI.y = Screen.height - mousePosGUI.y;
			mousePosGUI.x /= theHud.guiScaleFactor;
			mousePosGUI.y /= theHud.guiScaleFactor;
			
			if (editorState == WorldEditorState.WorldEdit) {
				if (objPreviewObject) {
					Player p = objPreviewObject.GetComponent<Player>();
					// The camera root is re-applied every frame so edits to the camera offset and
					// rotation fields show in the preview at once.
					p.InitializeCameraRoot(worldDef.playerDef.cameraOffset.ToVector(), Quaternion.Euler(worldDef.playerDef.cameraRotation.ToVector()));
				}
			}
			
			// Pattern input is skipped while an overlay window (picker or test dialog) was drawn
			// in the last GUI pass.
			if (editorState == WorldEditorState.PatternEditor && drawingOverlayWindowID == -1) {
				float gridSize = SpawnPatternUtils.GetSubdivSize();
				int displayableIconCount = worldDef.ObjectDefinitions.Count;
				
				// handle left / right
				int newClassIdx = currentClassIdx;
				if (Input.GetKeyDown(KeyCode.RightArrow)) {
					// The index wraps in both directions. With 3 definitions, Right from 2 goes to
					// 0, and Left from 0 goes to 2. With zero definitions the index stays.
					newClassIdx = displayableIconCount > 0 ? (newClassIdx + 1) % displayableIconCount : newClassIdx;
				}
				if (Input.GetKeyDown(KeyCode.LeftArrow)) {
					--newClassIdx;
					if (newClassIdx < 0) {
						newClassIdx = displayableIconCount - 1;
					}
				}
				
				if (newClassIdx != currentClassIdx) {
					SetPlacementObject(newClassIdx);
				}
				
				// A middle-button drag pans one unit per pixel: mouse x moves the camera along
				// world Z and mouse y along -X. Example: dragging up 5 pixels moves the camera 5
				// units toward -X.
				if (Input.GetMouseButton(2)) {
				
					Vector2 diff = Input.mousePosition - lastMousePos;
					Vector3 change = new Vector3(-diff.y, 0, diff.x);
			
					Camera.main.transform.position = Camera.main.transform.position + change;
				}
				
				// The scroll axis moves the camera along its view direction, 10 units per step,
				// and only while the cursor is over the content area.
				float newZoom = cInput.GetAxis("MouseZoom") * 10;
				
				if (newZoom != 0 && mouseInContentArea) {
					Vector3 fwd = Camera.main.transform.forward * newZoom;
					Camera.main.transform.position = Camera.main.transform.position + fwd;
				}
				// Stored after panning so that next frame's drag delta is measured from here.
				lastMousePos = Input.mousePosition;
			
				bool placeObject = Input.GetMouseButtonDown(0);
				// Dragging only counts once the cursor has entered a different cell, so holding
				// the button in one cell does not repeat the placement each frame. The cell is
				// compared below, once currentPoint holds this frame's cell.
				bool dragObject = Input.GetMouseButton(0);
				
				Ray inRay = Camera.main.ScreenPointToRay(Input.mousePosition);
			
				objectUnderMouse = null;
				objectUnderMouseSpawnInfoIdx = -1;
			

				// if they mouse over an object, we need to know about that as well
				RaycastHit hitInfo;
				// Any collider may be hit. The hit is walked up to its root, because buildings are
				// instantiated as root objects and their colliders may sit on children; roots that
				// are not on the buildings layer are dropped.
				if (Physics.Raycast(inRay, out hitInfo, 10000f)) {
					objectUnderMouse = hitInfo.collider.gameObject;
					
					while(objectUnderMouse.transform.parent != null) {
						objectUnderMouse = objectUnderMouse.transform.parent.gameObject;
					}
					
					if (objectUnderMouse.layer == GameState.LAYER_BUILDINGS) {
						// Maps the scene object back to its entry in spawnObjects.
						objectUnderMouseSpawnInfoIdx = FindObjectPatternIndex(objectUnderMouse);
					}
					else {
						objectUnderMouse = null;
					}
				}
			
				switch (patternEditMode) {
					case PatternEditMode.AddBuilding :
						Vector3 groundOrigin = groundReference.transform.position;
						// Restricted to the ground layer so a building under the cursor doesn't
						// hide which cell it stands in.
						int groundMask = 1 << GameState.LAYER_GROUND;
						if (mouseInContentArea && Physics.Raycast(inRay, out hitInfo, 10000f, groundMask)) {
					
							// mouse pos relative to grid subdiv
							Vector3 relativeMousePos = hitInfo.point - groundOrigin;
					
							// Cells come from truncating the offset from the ground origin.
							// Example: grid size 10 and a hit 37 along X and 12 along Z gives cell
							// (3, 1), whose centre is at offset (35, 15).
							int currentGridCellX = (int)(relativeMousePos.x/gridSize);
							int currentGridCellY = (int)(relativeMousePos.z/gridSize);
					
							float offsetX = currentGridCellX * gridSize + gridSize/2;
							float offsetY = currentGridCellY * gridSize + gridSize/2;
							
							// The preview sits at the cell centre plus the class's own offset, the
							// spot AddBuildingAtSpace then receives as the building position.
							if (currentClassIdx < worldDef.ObjectDefinitions.Count && currentClassIdx >= 0) {
								selectionBox.transform.position = groundOrigin + new Vector3 (offsetX, 0, offsetY) + worldDef.ObjectDefinitions[currentClassIdx].offset.ToVector();
							}
							
							
							// X maps to row and Z to column, the inverse of the mapping in
							// GetWorldPosition.
							currentPoint.row = currentGridCellX;
							currentPoint.col = currentGridCellY;
						
							// A click always tries to place; a held button places again only after
							// the cursor enters a different cell.
							if (placeObject || (dragObject && !GridPointsAreEqual(lastGridPoint, currentPoint))) {
								AddBuildingAtSpace(currentPoint, selectionBox.transform.position, worldDef);
								CalculatePatternComplexity(currentPattern);
							}
						}
						else {
							// The cursor is off the ground or outside the content area, so the
							// cell is marked -1 and the preview is parked at the origin.
							currentPoint = new GridPoint(-1, -1);
							
							selectionBox.transform.position = Vector3.zero;
						}
						break;
					case PatternEditMode.RemoveBuilding :
						// Clears the pattern's entry at the building's grid space through
						// UpdateBuildingState (class -1, removal set), then destroys the scene
						// object stored at that grid index and recomputes complexity.
						if (placeObject && objectUnderMouseSpawnInfoIdx != -1) {
							
							WorldObj spawnInfo = currentPattern.spawnObjects[objectUnderMouseSpawnInfoIdx];
							
							int gridIdx = spawnInfo.gridIdx;
							SpawnPatternUtils.UpdateBuildingState(-1, gridIdx, currentPattern, true, worldDef);
						
							if (mSpawnedBuildingsByGridIdx[gridIdx]) {
								Destroy(mSpawnedBuildingsByGridIdx[gridIdx]);
								objectUnderMouseSpawnInfoIdx = -1;
								
								--currentPatternBuildingCount;
								CalculatePatternComplexity(currentPattern);
							}
						}
						break;
					case PatternEditMode.PickBuildingType :
						// Copies the clicked building's class into the placement class and
						// switches back to Add mode.
						if (placeObject && objectUnderMouseSpawnInfoIdx != -1) {
						
							WorldObj pickedInfo = currentPattern.spawnObjects[objectUnderMouseSpawnInfoIdx];
							
							int classIdx = pickedInfo.classIdx;
							SetPlacementObject(classIdx);
							patternEditMode = PatternEditMode.AddBuilding;
						}
						break;
				}
			
				// Saved after the switch so that next frame's drag test compares against this
				// frame's cell.
				CopyGridPoint(currentPoint, lastGridPoint);
			}
			
			// Runs after editor input in every editor state.
			MovementManager.UpdateAll();
		}
		
		/// <summary>
		/// Sets the class to place and rebuilds the cursor preview. An out-of-range value,
		/// including -1, is kept as the index but gives an empty name, and UpdateSelectionObject
		/// then falls back to a plain box. The name comes from the spawnable icon list, whose
		/// entries follow the order of ObjectDefinitions.
		/// </summary>
		void SetPlacementObject(int classIdx) {
			
			
			int displayableIconCount = worldDef.ObjectDefinitions.Count;
			
			currentClassIdx = classIdx;
			if (currentClassIdx >= 0 && currentClassIdx < displayableIconCount) {
				currentPlacementObjectName = iconList_Spawnables[currentClassIdx].id;
			}
			else {
				currentPlacementObjectName = string.Empty;
			}
			
			UpdateSelectionObject();
			
		}
		
		/// <summary>
		/// Builds a cell-sized marker: an empty root with the footprint prefab as a child, shifted
		/// by minus half a cell in X and Z, so that placing the root at a cell centre puts the
		/// child at the cell's corner.
		/// </summary>
		GameObject SpawnSelectionBox(Color color) {
			float gridSize = SpawnPatternUtils.GetSubdivSize();
			
			float halfSize= gridSize/2;
			GameObject buildingBox = new GameObject();
			
			GameObject eventBox = GameObject.Instantiate(eventBoxPrefab);
			eventBox.transform.parent = buildingBox.transform;
			eventBox.transform.localPosition = new Vector3(-halfSize,0,-halfSize);
		
			MeshRenderer renderer = eventBox.GetComponentInChildren<MeshRenderer>();
			if (renderer != null) {
				// Assigning through .material gives this renderer its own material instance, so
				// the tint leaves the prefab's shared material alone.
				renderer.material.color = color;
			}
		
			if (buildingBox == null) {
				Debug.LogError("Error spawning Selection Box");
			}
			
			return buildingBox;
		}
		
		/// <summary>
		/// Null while an event id is set or the class index is invalid; callers then fall back to a
		/// plain box.
		/// </summary>
		GameObject GetCurrentBuildingPrebab() {
			if (currentEventID != string.Empty) {
				return null;
			}
			
			if (worldDef != null && IsValidObjectDefIndex(currentClassIdx) && worldDef.ObjectDefinitions[currentClassIdx] != null) {
				return worldDef.ObjectDefinitions[currentClassIdx].prefab;
			}
			
			return null;
		}
		
		/// <summary>
		/// Replaces the cursor preview with a copy of the current class's prefab when there is one.
		/// Otherwise it uses a box, red while an event id is set and white when not. It runs on
		/// every class change so the preview always matches the class.
		/// </summary>
		void UpdateSelectionObject() {
			// remove old event box
			if (selectionBox != null) {
				Destroy(selectionBox);
			}
			
			// spawn new event box
			GameObject prefab = GetCurrentBuildingPrebab();
			if (prefab) {
				selectionBox = GameObject.Instantiate(prefab);
				
				MakeVisible(selectionBox);
				
				selectionBox.name = selectionBox.name + "_selection_object";
				selectionBox.SetActive(true);
			}
			else {
				Color boxColor = currentEventID != string.Empty ? Color.red : Color.white;
				selectionBox = SpawnSelectionBox(boxColor);
			}
		}


		


		/// <summary>
		/// Destroys the scene objects only; the array slots and the pattern data stay as they are.
		/// </summary>
		void DeleteBuildings() {
			if (mSpawnedBuildingsByGridIdx != null) {
				foreach(GameObject building in mSpawnedBuildingsByGridIdx) {
					if (building) {
						Destroy(building);
					}
				}
			}
			currentPatternBuildingCount = 0;
		}
		
		/// <summary>
		/// Besides removing the scene buildings, zeroes every entry of the current pattern's
		/// footprint array, which is pattern data.
		/// </summary>
		void ClearPattern() {
			DeleteBuildings();
			if (currentPattern != null) {
				for(int i = 0; i < currentPattern.mSpawnFootprint.Length; ++i) {
					currentPattern.mSpawnFootprint[i] = 0;
				}
			}
		}
		
		/// <summary>
		/// Rebuilds the scene objects from a pattern's spawn list. Each entry is spawned at its
		/// grid centre plus its class offset and stored by grid index; an invalid class gets no
		/// offset and spawns the error prefab. Null entries are logged and skipped, and complexity
		/// is recomputed at the end.
		/// </summary>
		void UpdatePatternSpawn(ChunkSpawnPattern p) {
			DeleteBuildings();
			for(int i = 0; i < p.spawnObjects.Count; ++i) {
				if (p.spawnObjects[i] == null) {
					Debug.LogError("Patterns's spawnObjects list at index " + i + " was null!");
					continue;
				}
				int classIdx = p.spawnObjects[i].classIdx;
				GameObject building = GetNewBuilding(classIdx);
				if (building) {
					Vector3 offset = Vector3.zero;
					if (IsValidObjectDefIndex(classIdx)) {
						offset = worldDef.ObjectDefinitions[classIdx].offset.ToVector();
					}
					building.transform.position = GetWorldPosition(p.spawnObjects[i].gridIdx, groundReference.transform.position) + offset;
					mSpawnedBuildingsByGridIdx[p.spawnObjects[i].gridIdx] = building;
				}
				else {
					Debug.Log("Couldn't spawn object for pattern, at object definition index " + classIdx);
				}
			}
			
			CalculatePatternComplexity(p);
		}
		
		/// <summary>
		/// Sums definition complexity over the pattern's objects; objects with an invalid class
		/// index add nothing. Example: objects of complexity 2, 2 and 5 give 9.
		/// </summary>
		void CalculatePatternComplexity(ChunkSpawnPattern p) {
			
			float complexity = 0;
			for(int i = 0; i < p.spawnObjects.Count; ++i) {
				if (IsValidObjectDefIndex(p.spawnObjects[i].classIdx)) {
					complexity += worldDef.ObjectDefinitions[p.spawnObjects[i].classIdx].complexity;
				}
			}
			
			currentPatternComplexity = complexity;
		}
		
		/// <summary>
		/// Works in two steps: it finds the grid slot holding the object, then the first spawn
		/// entry with that grid index. It returns -1 when the object is not a current building or
		/// no entry has that grid index.
		/// </summary>
		int FindObjectPatternIndex(GameObject obj) {
			
			for(int i = 0; i < mSpawnedBuildingsByGridIdx.Length; ++i) {
				if (mSpawnedBuildingsByGridIdx[i] && mSpawnedBuildingsByGridIdx[i] == obj) {
					// found object - get grid position
					for(int j = 0; j < currentPattern.spawnObjects.Count; ++j) {
						if (currentPattern.spawnObjects[j].gridIdx == i) {
							return j;
						}
					}
				}
			}
			
			return -1;
		}
		
		/// <summary>
		/// Loads a world and resets the editor state for it: the sun, the pickable icon lists
		/// (which renders icons), placement class 0, event state and the id map. When returning
		/// from a test play, the override restores the editor mode and pattern. It returns false,
		/// changing nothing, when the file or its world definition can't be read.
		/// </summary>
		public bool LoadWorldDef(string fileName, string folder, GameEnvironmentOverride returningOverrideParms = null) {
		
			WorldSaveData saveData = WorldSaveLoad.LoadFromFile(fileName, true, folder);
			if (saveData != null && saveData.worldDef != null) {
				worldDef = saveData.worldDef;
				patternCollection = worldDef.patterns;
				currentWorldFilename = fileName;
				currentWorldFilepath = folder;
				
				GameState.Instance().sunPivot.ResetRound(worldDef);
				// Runs the sun's Update once right away so its state follows the new world before
				// the next frame.
				GameState.Instance().sunPivot.SendMessage("Update");

				SetupPickableLists();
				// Class 0 is chosen even for a world with no definitions; SetPlacementObject then
				// keeps the index with an empty name.
				SetPlacementObject(0);
			
				UpdateSelectionObject();
				
				GameEventStateManager.Instance().Reset(worldDef);
				
				if (returningOverrideParms != null) {
					// SetState runs before SelectSpawnPattern because entering the pattern editor
					// creates the building array that SelectSpawnPattern fills.
					SetState(returningOverrideParms.returnToEditModeEditorState);
					
					if (returningOverrideParms.patternIndex >= 0) {
						SelectSpawnPattern(returningOverrideParms.patternIndex);
					}
					
				}
			

				// Rebuilt on each load so the keys match the loaded definitions' indices.
				mSpawnObjectIdReference.Clear();
				for(int i = 0; i < worldDef.ObjectDefinitions.Count; ++i) {
					mSpawnObjectIdReference.Add(i, worldDef.ObjectDefinitions[i].id);
				}
				
				return true;
			}
			else {
				Debug.Log("Sorry, couldn't load that world file! Do you have the latest version of the game installed?");
			}
			return false;
		}

		/// <summary>
		/// Sources for the picker. iconList_Spawnables follows the order of ObjectDefinitions and
		/// ends with an extra 'ADD' entry, so its last index stands for the add button.
		/// </summary>
		public List<PickableObject> iconList_Spawnables = new List<PickableObject>();
		public List<PickableObject> iconList_Primitives = new List<PickableObject>();
		public List<PickableObject> iconList_Materials = new List<PickableObject>();
		
		/// <summary>
		/// Assigned, not added to, on each DoIconPick call, so only the latest pick's callback
		/// fires.
		/// </summary>
		public event IconPickedDelegate iconPickedDelegate;
		
		/// <summary>
		/// Non-null while the picker overlay is shown; which list it points at decides how
		/// IconPickerPicked routes a pick. It is set back to null when a pick is made or cancelled.
		/// </summary>
		List<PickableObject> iconList_Current;
		int lastPickedItemIndex;
		bool iconList_ShowCancel = false;
		bool iconList_showSelection = false;
		
		/// <summary>
		/// Opens the picker overlay on a list and replaces the pick callback; a null callback
		/// clears any earlier one.
		/// </summary>
		public void DoIconPick(List<PickableObject> list, bool showCancelButton, bool showAddButton, bool showCurrentSelection, int currentSelection = -1, IconPickedDelegate pickedDelegate = null) {
			iconList_Current = list;
			iconList_ShowCancel = showCancelButton;
			iconPickedDelegate = pickedDelegate;
		}

		
		/// <summary>
		/// Tears the editor down in order. SetState(Uninitialized) first runs the current mode's
		/// cleanup; then comes the optional save, the removal of the editor's scene objects, the
		/// world's own cleanup, and finally the hand-back to GameState.
		/// </summary>
		public void ExitEditor(bool save, bool gotoLaunchScreen) {
			SetState(WorldEditorState.Uninitialized); // cleanup
			Destroy(selectionBox);
			
			RenderSettings.fog = true;
			
			if (save) {
				DoSave(currentWorldFilename, currentWorldFilepath);
				
				if (gotoLaunchScreen) {
					Debug.Log ("Saving preview image: " + currentWorldFilename + ", " + currentWorldFilepath);
					// Respawns the first pattern's buildings so the preview photo shows them.
					GenerateFreshWorldDef();
					
					// Worlds in the built-in folder get no preview image.
					if (!currentWorldFilepath.Contains(GameState.BUILTIN_WORLD_DIR))
						SavePreviewImage(currentWorldFilename, currentWorldFilepath);
				}
			}
			
			// cleanup spawnable editor if one exists...
			if (spawnableEditor) {
				spawnableEditor.Cleanup(false);
			}
			
			if (editorLight) {
				Destroy(editorLight.gameObject);
			}
			
			if (groundReference) {
				Destroy(groundReference);
			}
			
			if (mSpawnedBuildingsByGridIdx != null) {
				foreach(GameObject building in mSpawnedBuildingsByGridIdx) {
					Destroy(building);
				}
			}
				
			if (worldDef != null) {
				worldDef.Cleanup();
			}
			ClearPattern();
			
			CleanupPlayerPreview();
			
			GameState.Instance().EndEditMode(gotoLaunchScreen);
		}
		
// =================================================================================================
		public bool DrawingPicker() {
			// True while the picker overlay is open; DrawEditorGui disables the mode content under
			// it.
			return (iconList_Current != null);
		}

		/// <summary>
		/// Writes the current worldDef to file. The author is set to the logged-in user's name when
		/// there is one, and replaced with a fixed name for saves to the built-in folder, since
		/// that check comes second.
		/// </summary>
		private void DoSave(string fileName, string folder) {
			WorldSaveData data = new WorldSaveData();
			data.worldDef = this.worldDef;
			
			Debug.Log("Saving World:" + fileName + " (folder: " + folder + ")");
			
			if (CylelinUser.parseUser != null) {
				worldDef.worldAuthor = CylelinUser.parseUser.username;
			}
			
			if (folder == builtInWorldDir) {
				worldDef.worldAuthor = "Cylelin";
			}
			
			WorldSaveLoad.SaveToFile(fileName, folder, data);
		}

		/// <summary>
		/// Lays out one GUI pass: global controls top left, mode controls under them, mode content
		/// to the right. Example: w 1280 gives a 250-wide controls column and content at x 250 with
		/// width 1030. modeContentRectWithBorders adds the window offset for windows and mouse
		/// tests.
		/// </summary>
		public void DrawEditorGui(float w, float h) {
		
			if (theHud == null) {
				return;
			}
			
			if (NGUIManager.DrawingDialog()) {
				return;
			}
			
			float windowX = GetEditorWindowRect().x;
			float windowY = GetEditorWindowRect().y;
			
			modeControlsRect = new Rect(0, buttonAreaRect.height, controlsWidth, h - buttonAreaRect.height);
			modeContentRect = new Rect(controlsWidth, 0, w - controlsWidth, h);
			
			modeContentRectWithBorders = new Rect(modeContentRect);
			modeContentRectWithBorders.x += windowX;
			modeContentRectWithBorders.y += windowY;
			
			// Cleared on every pass; whichever overlay draws below sets it, and Update reads it on
			// the next frame.
			drawingOverlayWindowID = -1;
		
			GUI.skin = theHud.mWorldEditorGuiSkin;
				
			DrawEditorGlobalControls(buttonAreaRect);
			DrawModeControlsRect(modeControlsRect);
			
			GUI.enabled = !drawFileNameInput;
			
			bool drawingSubDialog = false;
			
			GUI.enabled = !drawingSubDialog;
			
			GUILayout.BeginArea(modeContentRect);
			float contentW = modeContentRect.width;
			float contentH = modeContentRect.height;
			
			// The mode content is disabled while the event overlay, the picker or the test dialog
			// is up; GUI.enabled is restored before those overlays draw.
			GUI.enabled = !GameEventEditor.DrawingOverlay() && !DrawingPicker() && testOverrideParms == null;
			
			switch (editorState) {
				case WorldEditorState.WorldEdit :
					if (worldDef != null) {
						DrawWorldParmsEditor(contentW, contentH);
					}
					break;
				case WorldEditorState.SpawnObjectEdit :
					if (spawnableEditor) {
						GUI.depth++;
						spawnableEditor.DrawGUI(modeContentRectWithBorders);
						GUI.depth--;
					}
					break;
				case WorldEditorState.PatternEditor:
					DrawPatternEditorContentStuff(modeContentRectWithBorders);
					break;
				case WorldEditorState.EventEditor :
					DrawEventEditor(contentW, contentH);
					break;
			}
			
			GUI.enabled = true;

			if (iconList_Current != null) {
				DrawIconPicker(modeContentRectWithBorders);
			}
			GameEventEditor.DoColorPicker(w, h);
			
			if (testOverrideParms != null) {
				// The test dialog is forced in front of the content and marked as this pass's
				// overlay.
				GUI.BringWindowToFront(WINDOW_ID_TESTDIALOG);
				drawingOverlayWindowID = WINDOW_ID_TESTDIALOG;
				GUI.Window (WINDOW_ID_TESTDIALOG, modeContentRectWithBorders, DrawTestModeDialog, string.Empty);
			}
			
			if (drawingObjectNameInput) {
				GUI.Window (WINDOW_ID_NAMEINPUT, modeContentRectWithBorders, DrawNameInput, string.Empty);
			}

			GUILayout.EndArea();
			
			// Measured after drawing, so the next Update knows whether the cursor is over the
			// content area.
			mouseInContentArea = modeContentRectWithBorders.Contains(mousePosGUI);
		}
		
		/// <summary>
		/// Disables the active mode's button, and every mode button before a world is loaded, then
		/// restores GUI.enabled.
		/// </summary>
		void DrawModeButton(string desc, WorldEditorState state) {
			bool oldState = GUI.enabled;
			
			GUI.enabled = (worldDef != null) && (editorState != state);
			
			if (GUILayout.Button(desc)) {
				SetState(state);
			}
			
			GUI.enabled = oldState;
		}
		
		string objectNameInput;
		bool drawingObjectNameInput = false;
		
		/// <summary>
		/// Modal window for naming a new object class: Create adds the definition through
		/// ObjectNameChosen, and Cancel clears the test parameters and returns to the spawnable
		/// picker.
		/// </summary>
		void DrawNameInput(int windowID) {
		
			GUI.Box(new Rect(0, 0, modeContentRect.width, modeContentRect.height), "box");
		
			Rect itemRect = new Rect(modeContentRect.width/2-200, modeContentRect.height/2 - 100, 400, 200);
			GUI.Box(itemRect, string.Empty, "boxBG");
			
			GUILayout.BeginArea(itemRect);
			
			GameEventEditor.DrawHeaderTitle ("Create Object:");
			
			GameEventEditor.DoGUIString("Name: ", ref objectNameInput, 150);
			
			GUILayout.FlexibleSpace();
			
			if (GUILayout.Button("Create")) {
				drawingObjectNameInput = false;
				ObjectNameChosen(objectNameInput);
			}
			
			if (GUILayout.Button("Cancel")) {
				testOverrideParms = null;
				drawingObjectNameInput = false;

				DoIconPick(iconList_Spawnables, false, true, false);
				
			}
			
			GUILayout.EndArea();
			
		}
		
		/// <summary>
		/// Collects the start region and the pattern override for a test play. Go passes them to
		/// DoTestPattern with the region raised to at least 0; Cancel closes the dialog by clearing
		/// testOverrideParms.
		/// </summary>
		void DrawTestModeDialog(int windowID) {

			GUI.Box(new Rect(0, 0, modeContentRect.width, modeContentRect.height), "boxBG");
		
			Rect itemRect = new Rect(modeContentRect.width/2-200, modeContentRect.height/2 - 100, 400, 200);
			GUI.Box(itemRect, string.Empty);
			
			GUILayout.BeginArea(itemRect);
			
			GameEventEditor.DrawHeaderTitle ("Test Parameters:");
			
			GameEventEditor.DoGUIInt("Begin Region: ", ref testOverrideParms.startStageIndex, testOverrideParms);
			GameEventEditor.DoGUIInt("Force Pattern Index (-1 for no override):", ref testOverrideParms.patternIndex, testOverrideParms);

			GUILayout.FlexibleSpace();
			
			if (GUILayout.Button("Go!")) {

				DoTestPattern(testOverrideParms.patternIndex - 1, Mathf.Max(0, testOverrideParms.startStageIndex));
			}
			
			if (GUILayout.Button("Cancel")) {
				testOverrideParms = null;
			}
			
			GUILayout.EndArea();
		}
		
		/// <summary>
		/// Bounds check used before ObjectDefinitions is indexed by a stored class index, since
		/// pattern entries can hold -1 after RemoveObjectClass fails to find their class again.
		/// </summary>
		bool IsValidObjectDefIndex(int idx) {
			return idx >= 0 && idx < worldDef.ObjectDefinitions.Count;
		}
		
		/// <summary>
		/// Draws a tag beside the cursor saying what a click would do in the current mode, plus the
		/// hovered cell's coordinates. Both are shown only when the cursor was over a cell last
		/// frame or is over a building. The Test Pattern button starts a test play at the current
		/// pattern's minimum region.
		/// </summary>
		void DrawPatternEditorContentStuff(Rect contentAreaRect) {

		
			if (lastGridPoint.row != -1 || objectUnderMouseSpawnInfoIdx != -1) {
				
				GUI.color = Color.black;
		
				{
					float xpos = mousePosGUI.x - contentAreaRect.x;
					float ypos = mousePosGUI.y - contentAreaRect.y;
		
					SpawnObjectInfo objInfo = null;
		
					// objInfo stays null for a building whose class index is invalid, and the
					// Remove label then reports it as broken.
					if (objectUnderMouseSpawnInfoIdx >= 0 && IsValidObjectDefIndex(currentPattern.spawnObjects[objectUnderMouseSpawnInfoIdx].classIdx)) {
						objInfo = worldDef.ObjectDefinitions[currentPattern.spawnObjects[objectUnderMouseSpawnInfoIdx].classIdx];
					}
				
					switch (patternEditMode) {
						case PatternEditMode.AddBuilding:
							if (currentClassIdx == -1) {
								GUI.Label(new Rect(xpos, ypos+20,200, 50), "No Object Type Selected");
							}
							else {
								GUI.Label(new Rect(xpos, ypos+20, 200, 50), "Add " + (currentPlacementObjectName));
							}
							break;
						case PatternEditMode.RemoveBuilding:
							if (objInfo != null) {
								GUI.Label(new Rect(xpos, ypos+20, 200, 50), "Remove " + objInfo.id);
							}
							else {
								GUI.Label(new Rect(xpos, ypos+20, 200, 50), "Remove Broken Object");
							}
							break;
							
						case PatternEditMode.PickBuildingType:
							if (objInfo != null) {
								GUI.Label(new Rect(xpos, ypos+20, 200, 50), "Select " + objInfo.id);
							}
							break;
					}
		
					GUI.Box(new Rect(xpos, ypos, 10,10), string.Empty);
				}
				
				// Shown as (column, row).
				string coordStr = "(" + currentPoint.col + "," + currentPoint.row + ")";
				GUI.Label(new Rect(0, contentAreaRect.y + contentAreaRect.height - 50, 100, 50), coordStr);
				
				GUI.color = Color.white;
			}
		
			if (GUI.Button(new Rect(contentAreaRect.width - 150, 10, 120, 50), "Test Pattern")) {
				
				// A negative minimum region is raised to 0.
				int overrideStageIndex = worldDef.patterns.mPatterns[currentPatternIndex].mMinStage;
				DoTestPattern(currentPatternIndex, Mathf.Max(0, overrideStageIndex));
			}

		}
		
		/// <summary>
		/// Starts a test play on the same file. The override records the pattern, the start region
		/// and that the editor should return to the pattern editor; LoadWorldDef reads it later to
		/// restore both.
		/// </summary>
		void DoTestPattern(int patternIndex, int startStageIndex) {
		
			GameEnvironmentOverride parms = new GameEnvironmentOverride();
			parms.patternIndex = patternIndex;
			parms.startStageIndex = startStageIndex;
			
			parms.fileName = currentWorldFilename;
			parms.filePath = currentWorldFilepath;
			
			parms.returnToEditModeEditorState = WorldEditorState.PatternEditor;
			
			WorldInfo testWorld = new WorldInfo();
			LocalFile testFile = new LocalFile();
			testFile.folder = currentWorldFilepath;
			testFile.name = currentWorldFilename;
			testWorld.localFile = testFile;
				
			// Saving first means the game loads the file with the current edits, and the editor
			// scene is torn down before game mode starts.
			ExitEditor(true, false);
			                                 
			GameState.Instance().EnterGameMode(
				testWorld,
				parms, 
				delegate {
					Debug.Log("Successfully loaded level in test mode. Exiting editor...");
				},
				delegate {
				}
			);
			
		}
		
		void DeactivatePattern() {
		}

		// controls that are always present
		public void DrawEditorGlobalControls(Rect buttonAreaRect) {
			GUI.Box(buttonAreaRect, string.Empty, "boxBG");
			
			GUILayout.BeginArea(buttonAreaRect);
			
			GUILayout.BeginVertical();
			GameEventEditor.DrawHeaderTitle("SIMPLEX EDITOR");
			
			GUILayout.BeginHorizontal();
			if (GUILayout.Button("BACK")) {
				DoQuitSequence();
			}
			
			bool oldState = GUI.enabled;
			GUI.enabled = !(worldDef == null);
			if (GUILayout.Button("SAVE")) {
				DoSave(currentWorldFilename, currentWorldFilepath);
			}
			GUI.enabled = oldState;
			
			GUILayout.EndHorizontal();
			
			GUILayout.EndVertical();
			
			if (GUILayout.Button ("TEST")) {
				testOverrideParms = new GameEnvironmentOverride();
				testOverrideParms.startStageIndex = 0;
				testOverrideParms.patternIndex = -1;
			}

	
			GUILayout.Box(string.Empty, "dividerwhite", GUILayout.Height(1), GUILayout.ExpandWidth(true));			
			 
			 
			// ================================================================
			
			GameEventEditor.DrawHeaderTitle("EDITOR MODE");
			DrawModeButton("World Settings", WorldEditorState.WorldEdit);
			DrawModeButton("Objects", WorldEditorState.SpawnObjectEdit);
			DrawModeButton("Patterns", WorldEditorState.PatternEditor);
			DrawModeButton("Events", WorldEditorState.EventEditor);
			
			GUILayout.EndArea();
		}
		
		
		/// <summary>
		/// The first callback saves and exits to the launch screen, the second does nothing, and
		/// the third exits without saving.
		/// </summary>
		void DoQuitSequence() {
		
			NGUIManager.Instance().Dialog(
				StringManager.GetString("promptHdr_SavePrompt"),
				StringManager.GetString("promptMsg_SavePrompt"),
				DialogType.YES_NO_CANCEL,
				new GenericDialogMessage(delegate(){
					ExitEditor(true, true);
				}),
			    new GenericDialogMessage(delegate(){
				}),
			    new GenericDialogMessage(delegate(){
					ExitEditor(false, true);
				})
			);
			
		}
		
		/// <summary>
		/// World and object modes draw nothing in this column.
		/// </summary>
		public void DrawModeControlsRect(Rect areaRect) {
			GUI.Box(areaRect, string.Empty, "boxBG");
			GUILayout.BeginArea(areaRect);
		
			switch(editorState) {
				case WorldEditorState.WorldEdit:
					break;
				case WorldEditorState.PatternEditor:
					DrawControls_PatternEditor();
					break;
				case WorldEditorState.EventEditor:
					if (eventEditor) {
						eventEditor.DrawControls();
					}
					break;
			}
		
			GUILayout.EndArea();
		}

		
		/// <summary>
		/// Copies by loading and re-saving rather than copying bytes. It returns false when the
		/// source can't be loaded; otherwise it returns the save's result.
		/// </summary>
		bool CopyWorldFile(string sourceFilename, string sourceDirectory, string targetFileName, string targetFileDirectory) {
			WorldSaveData saveData = WorldSaveLoad.LoadFromFile(sourceFilename, true, sourceDirectory);
			if (saveData != null) {
				return WorldSaveLoad.SaveToFile(targetFileName, targetFileDirectory, saveData);
			}
			return false;
		}

		/// <summary>
		/// Drops everything from the first dot on before loading, so 'forest.world' loads as
		/// 'forest', then opens the world settings mode.
		/// </summary>
		public bool LoadWorld(string fileName, string filePath) {
			// hah... replicate what a file open would be doing...
			string fn = fileName.Split('.')[0];
			
			if (LoadWorldDef(fn, filePath)) {
				SetState(WorldEditorState.WorldEdit);
				return true;
			}
			else {
				Debug.LogError("Couldn't load world def: " + filePath + fileName);
				return false;
			}
		}
		
		void DrawEventEditor(float w, float h) {
			if (eventEditor) {
				eventEditor.DrawContent(w, h);
			}
		}
		
		/// <summary>
		/// Binds world and player fields by ref, so edits go into worldDef as they are made.
		/// </summary>
		void DrawWorldParmsEditor(float w, float h) {
			
			GUI.Box(new Rect(0,0, w, h), string.Empty);
			
			worldParmsSliderPos = GUILayout.BeginScrollView(worldParmsSliderPos);

			GameEventEditor.DrawHeaderTitle("BASIC WORLD PARAMETERS");
			
			GameEventEditor.DoGUIString("World Name", ref worldDef.worldName, 150);
			GameEventEditor.DoGUIString("World Description", ref worldDef.worldDescription, 150);
			GameEventEditor.DoGUIColor("Ambient Light", ref worldDef.ambientLightColorDefault, -1);
			
			GameEventEditor.DoGUIFloat("Default Sunlight Intensity:", ref worldDef.sunLightDefaultIntensity, worldDef);
			GameEventEditor.DoGUIFloat("Sun Begin Rotation:", ref worldDef.sunBeginRotation, worldDef);
			GameEventEditor.DoGUIFloat("Sun Rotation (around UP axis):", ref worldDef.sunRotationAroundUp, worldDef);
			GameEventEditor.DoGUIFloat("Sun Rotation Rate/Second (Degrees):", ref worldDef.sunRotationRate, worldDef);
			GameEventEditor.DoGUIInt("Region pattern length override (-1=infinite):", ref worldDef.stageLengthOverride, worldDef);
			GameEventEditor.DoGUIBool("Skip Intro Sequence:", ref worldDef.skipIntro);
			
			GameEventEditor.DrawHeaderTitle("SKY COLORS");
			
			GUILayout.BeginHorizontal();
			
			GUILayout.BeginVertical();
			int colorIdx = 0;
			foreach(SkyColorMoment moment in worldDef.skyColors) {
				GUILayout.BeginHorizontal();
				if (GUILayout.Button("Remove")) {
					// The list changed during the foreach, so the list's draw stops for this frame
					// to avoid an invalid enumerator; its open row is closed first.
					worldDef.skyColors.Remove(moment);
					GUILayout.EndHorizontal();
					break;
				}
				GameEventEditor.DoGUIFloat("Sun Angle:", ref moment.mTime, moment);
				GameEventEditor.DoGUIColor("Sky Color:", ref moment.mSkyColor, colorIdx);
				GameEventEditor.DoGUIColor("Sunset Color:", ref moment.mSunsetColor, colorIdx);
				GUILayout.EndHorizontal();
				++colorIdx;
			}
			GUILayout.EndVertical();
			
			GUILayout.BeginVertical();
			GUILayout.Label("Test Sun Position:");
			sunSliderPct = GUILayout.VerticalSlider(sunSliderPct, 0f, 1f);
			GUILayout.EndVertical();
			
			GUILayout.EndHorizontal();
			
			if (GUILayout.Button("Add Sky Color", GUILayout.ExpandWidth(false))) {
				worldDef.skyColors.Add(new SkyColorMoment());
			}
			
			GameEventEditor.DrawHeaderTitle("MATERIALS");
			
			GUILayout.BeginHorizontal();
			
			GameEventEditor.DoGUIMaterial("Sky Material: ", ref worldDef.skyMaterial, null);
			GameEventEditor.DoGUIMaterial("Ground Material: ", ref worldDef.groundMaterial, null);

			GUILayout.EndHorizontal();
			
			
			GameEventEditor.DrawHeaderTitle("PLAYER");
			GUILayout.BeginHorizontal();
			
			GUILayout.BeginVertical();
			GameEventEditor.DoGUIFloat("Max Speed", ref worldDef.playerDef.maxSpeed, worldDef.playerDef);
			GameEventEditor.DoGUIFloat("Forward Acceleration", ref worldDef.playerDef.acceleration, worldDef.playerDef);
			
			GameEventEditor.DoGUIFloat("Strafe Acceleration", ref worldDef.playerDef.strafeAccel, worldDef.playerDef);
			GameEventEditor.DoGUIFloat("Strafe Max Speed", ref worldDef.playerDef.maxStrafeSpeed, worldDef.playerDef);
			GameEventEditor.DoGUIFloat("Strafe Friction", ref worldDef.playerDef.strafeBrakeFriction, worldDef.playerDef);
			
			// Player scale goes through a temporary copy because a change must also rescale the
			// preview through SetPlayerScale.
			float tempValue = worldDef.playerDef.playerScale;
			GameEventEditor.DoGUIFloat("Player Scale", ref tempValue, worldDef);
			if (tempValue != worldDef.playerDef.playerScale) {
				SetPlayerScale(tempValue);
			}
			
			GameEventEditor.DoGUIFloat("Hover Height:", ref worldDef.playerDef.floatHeight, worldDef);
			
			GameEventEditor.DoGUIVector("Camera Offset Position:", ref worldDef.playerDef.cameraOffset);
			GameEventEditor.DoGUIVector("Camera Offset Rotation:", ref worldDef.playerDef.cameraRotation);
			GUILayout.EndVertical();
			
			GUILayout.BeginVertical();
			Rect previewRect = GUILayoutUtility.GetRect(512, 320);
			if (objPreviewTexture) {
				GUI.DrawTexture(previewRect, objPreviewTexture);
			}
			
			GUILayout.EndVertical();
			
			GUILayout.EndHorizontal();
			
			GameEventEditor.DrawHeaderTitle("Misc. Parameters");
			
			GameEventEditor.DoGUIBool("Spawn Clouds (occasionally)", ref worldDef.spawnClouds);
			GameEventEditor.DoGUIBool("Always Spawn Clouds", ref worldDef.alwaysSpawnClouds);
			GameEventEditor.DoGUIFloat("Cloud Density (0-1)", ref worldDef.cloudDensity, worldDef);
			
			GameEventEditor.DoGUIBool("Show Horizon", ref worldDef.showHorizon);
			GameEventEditor.DoGUIBool("Show Ground", ref worldDef.showGround);
			GameEventEditor.DoGUIBool("Use Water as Ground", ref worldDef.groundIsWater);
			GameEventEditor.DoGUIBool("Sun Never Moves", ref worldDef.ignoreShadows);
			GameEventEditor.DoGUIBool("Override Music,", ref worldDef.overrideMusic);
			
			if (worldDef.overrideMusic) {
				GameEventEditor.DoGUIMusicReference("Music", ref worldDef.overrideMusicId);
			}
			
			GUILayout.EndScrollView();
				
		}
		
		/// <summary>
		/// Builds the world-settings preview: a 512x320 render texture, the preview rig, and a
		/// player instance parented to the rig. The rig's camera, with the main camera's field of
		/// view and aspect, renders into the texture that DrawWorldParmsEditor draws.
		/// </summary>
		private void SetupPlayerPreview()
		{
			objPreviewTexture = new RenderTexture(512, 320, 16, RenderTextureFormat.Default);
			objPreviewTexture.Create();
			
			objPreviewRoot = GameObject.Instantiate(GameState.Instance().objectPreviewPrefab);
			
			GameObject cameraNode = objPreviewRoot.transform.FindChild("CameraRoot/EditorPreviewCamera").gameObject;
			if (cameraNode) {
				cameraNode.GetComponent<Camera>().targetTexture = objPreviewTexture;
				Camera cam = cameraNode.GetComponentInChildren<Camera>();
				cam.fieldOfView = Camera.main.fieldOfView;
				cam.aspect = Camera.main.aspect;
			}
			
			
			GameObject playerPrefabObj = GameState.Instance().mPlayerPrefab.gameObject;
			objPreviewObject = GameObject.Instantiate(playerPrefabObj, objPreviewRoot.transform.position, objPreviewRoot.transform.rotation * playerPrefabObj.transform.rotation);
			objPreviewObject.transform.parent = objPreviewRoot.transform;
			
			
			Player player = objPreviewObject.GetComponent<Player>();
			Transform root = player.InitializeCameraRoot(worldDef.playerDef.cameraOffset.ToVector(),
			                                             Quaternion.Euler(worldDef.playerDef.cameraRotation.ToVector()));
			
			// Parenting to the player's camera root with zero local position and rotation puts the
			// preview camera exactly at the configured camera pose.
			cameraNode.transform.parent = root;
			cameraNode.transform.localPosition = Vector3.zero;
			cameraNode.transform.localRotation = Quaternion.identity;
		}
		
		/// <summary>
		/// Clears RenderTexture.active before destroying the rig and releasing the texture.
		/// </summary>
		private void CleanupPlayerPreview() {
			if (objPreviewRoot) {
				RenderTexture.active = null;
				Destroy(objPreviewRoot);
			}
			if (objPreviewTexture) {
				objPreviewTexture.DiscardContents();
				objPreviewTexture.Release();
			}
		}

		/// <summary>
		/// Orbits by rotating the camera's parent: the horizontal delta yaws around world up and
		/// the vertical delta pitches around the parent's own X axis, which keeps the view from
		/// rolling.
		/// </summary>
		public void RotatePreviewCamera(Vector2 delta, GameObject cameraObj)
		{
			Transform cameraRoot = cameraObj.transform.parent;
			cameraRoot.Rotate(new Vector3(0, delta.x, 0), Space.World);
			cameraRoot.Rotate(new Vector3(delta.y, 0, 0), Space.Self);
		}
		
		/// <summary>
		/// Frames an object. The bounds start at the object's position and grow to cover its
		/// enabled renderers, leaving out trails and particles. The radius is the length of the
		/// extents times the factor, and the camera backs off along its parent's -Z by the radius
		/// over sin(fov). Example: extents length 5, factor 2, field of view 30 gives radius 10 and
		/// distance 20.
		/// </summary>
		public void AutoAdjustPreviewCamera(GameObject focusObject, Camera cam, float radiusBoundsFactor = 4f)
		{
			// I f*cking HATE unity's "just arrange all our stuff in an ungodly heirarchy for no damn reason!" inspector logic,
			// especially since the two things I have to deal most with are cameras and particle systems, which ALSO HAVE EXTRA SUPER-SLOW
			// particle renderers attached!!!!!!!  OMG NO EXTRA BOUNDS!  DAMN YOU UNITY!!!
			Bounds b = new Bounds(focusObject.transform.position, Vector3.zero);
			foreach(Renderer r in focusObject.GetComponentsInChildren<Renderer>()) {
				if (r as TrailRenderer == null && r as ParticleSystemRenderer == null && r.enabled) {
					b.Encapsulate(r.bounds);
				}
			}
			
			Vector3 c = b.center;
			float radius = b.extents.magnitude * radiusBoundsFactor;
			float dist = radius / (Mathf.Sin(cam.fieldOfView * Mathf.Deg2Rad));
			
			cam.transform.parent.position = c;
			cam.transform.localPosition = new Vector3(0,0,-dist);
		}

		
		[System.NonSerialized]
		public float sunSliderPct = 0.5f;

		/// <summary>
		/// Applies the scale to the preview player and stores it in the player definition;
		/// objPreviewObject must already exist, so SetupPlayerPreview has to run first.
		/// </summary>
		private void SetPlayerScale(float scale)
		{
			Player p = objPreviewObject.GetComponent<Player>();
			
			
			if (p) {
				p.SetupPlayerScale(scale);
			}
			
			worldDef.playerDef.playerScale = scale;
		}
		
		/// <summary>
		/// Adds a SpawnableEditor component to this object and initialises it on one definition;
		/// SetState and ExitEditor clean it up.
		/// </summary>
		private void SetupSpawnObjectPreview(int objectDefIndex) {
			if (objectDefIndex >= worldDef.ObjectDefinitions.Count) {
				Debug.LogError("Erorr: SetupSpawnObjectPreview called with out-of-range index!");
				return;
			}
			
			spawnableEditor = gameObject.AddComponent<SpawnableEditor>();
			
			if (worldDef.ObjectDefinitions.Count == 0) {
				worldDef.ObjectDefinitions.Add(new SpawnObjectInfo());
			}
			
			SpawnObjectInfo info = worldDef.ObjectDefinitions[objectDefIndex];
			spawnableEditor.Init(info, objectDefIndex, this);
		}
		
		/// <summary>
		/// Re-renders the icons so edits show, then reopens the spawnable picker.
		/// </summary>
		public void NotifySpawnableEditorClosed() {
			SetupSpawnableIcons();
			
			
			DoIconPick(iconList_Spawnables, false, true, false);
		}

		public void DoPrimitivePick(int currentSelection) {
			DoIconPick(iconList_Primitives, true, false, true, currentSelection);
		}
		
		/// <summary>
		/// Instantiates the preview rig at the given position and returns its camera, or a null
		/// camera when the child path is not found.
		/// </summary>
		void SpawnPreviewObjectRig(out GameObject previewRootObj, out Camera spawnedCamera, Vector3 pos) {
			previewRootObj = GameObject.Instantiate(GameState.Instance().objectPreviewPrefab,
				pos,
				GameState.Instance().objectPreviewPrefab.transform.rotation
			);
		
			
			spawnedCamera = null;
			Transform cameraNode = previewRootObj.transform.FindChild("CameraRoot/EditorPreviewCamera");
			if (cameraNode) {
				GameObject obj = cameraNode.gameObject;
				spawnedCamera = obj.GetComponent<Camera>();
			}
			else {
				Debug.Log ("Couldn't find EditorPreviewCamera when rendering icon");
			}
			
		}
		
		/// <summary>
		/// Destroys the preview objects and releases the texture, also dropping the reference to
		/// it.
		/// </summary>
		private void CleanupSpawnObjectPreview() {
			Destroy(objPreviewRoot);
			Destroy(objPreviewObject);
			
			if (objPreviewTexture) {
				objPreviewTexture.DiscardContents();
				objPreviewTexture.Release();
				objPreviewTexture = null;
			
				RenderTexture.active = null;
			}
		}
		
		/// <summary>
		/// Leaves the new texture as RenderTexture.active, which is what ReadPixels in
		/// RenderPrefabIcon reads from.
		/// </summary>
		bool CreateIconRenderTexture() {
			iconRenderTexture = new RenderTexture(ICON_TEXTURE_SIZE, ICON_TEXTURE_SIZE, 16, RenderTextureFormat.Default);
			iconRenderTexture.Create();
			RenderTexture.active = iconRenderTexture;
			return true;
		}
		
		void DestroyIconRenderTexture() {
			if (iconRenderTexture) {
				RenderTexture.active = null;
				iconRenderTexture.DiscardContents();
				iconRenderTexture.Release();
				iconRenderTexture = null;
			}
		}
		
		private static int ICON_TEXTURE_SIZE = 128;
		
		/// <summary>
		/// GetComponentsInChildren without the include-inactive flag finds components on active
		/// objects only, so children that are themselves inactive stay hidden.
		/// </summary>
		static void MakeVisible(GameObject obj) {
			// make these visible  (this is a glitch with instantiate / or folks turning off layer rendering on child objects)
			obj.SetActive(true);
			var renderers = obj.GetComponentsInChildren<Renderer>();
			for (int i = 0; i < renderers.Length; ++i) {
				renderers[i].enabled = true;
			}
			var colliders = obj.GetComponentsInChildren<Collider>();
			for (int i = 0; i < colliders.Length; ++i) {
				colliders[i].enabled = true;
			}
		}
		
		/// <summary>
		/// Renders one prefab to a 128x128 icon. The rig is spawned at (-20000, -40000, 0), far
		/// from the editor scene, and the prefab is placed at its offset and framed with factor 2.
		/// After one render the pixels are copied into a new Texture2D. DestroyImmediate removes
		/// the rig at once instead of at frame end, because icons are rendered in loops.
		/// </summary>
		Texture2D RenderPrefabIcon(GameObject prefab, Vector3 offset) {
			CreateIconRenderTexture();
			GameObject previewRootObj;
			Camera spawnedCamera;
			
			Texture2D icon = new Texture2D(ICON_TEXTURE_SIZE, ICON_TEXTURE_SIZE);
			
			SpawnPreviewObjectRig(out previewRootObj, out spawnedCamera, new Vector3(-20000, -40000, 0));
			
			GameObject spawnedObject = GameObject.Instantiate(prefab,
					previewRootObj.transform.position,
					previewRootObj.transform.rotation * prefab.transform.rotation
				);
				
			spawnedObject.transform.parent = previewRootObj.transform;
			spawnedObject.transform.localPosition = offset;
			MakeVisible(spawnedObject);
			
			spawnedCamera.targetTexture = iconRenderTexture;
			spawnedCamera.aspect = (float)iconRenderTexture.width/(float)iconRenderTexture.height;
			
			AutoAdjustPreviewCamera(spawnedObject, spawnedCamera, 2f);
			
			spawnedCamera.Render();
			
			// ReadPixels copies from RenderTexture.active, which CreateIconRenderTexture set;
			// Apply uploads the copied pixels.
			icon.ReadPixels(new Rect(0f, 0f, (float)iconRenderTexture.width, (float)iconRenderTexture.height), 0, 0 );
			icon.Apply();
			
			
			spawnedCamera.targetTexture = null;
			previewRootObj.SetActive(false);
			DestroyImmediate(previewRootObj);
			
			DestroyIconRenderTexture();
			
			return icon;
		}
		
		/// <summary>
		/// Re-renders one definition's icon in place, since icon list index and definition index
		/// match; a definition with no prefab keeps its old icon.
		/// </summary>
		public void UpdateSpawnableIcon(int index) {
			SpawnObjectInfo info = worldDef.ObjectDefinitions[index];

			if (info.prefab) {
				Texture2D icon = RenderPrefabIcon(info.prefab, info.offset.ToVector());
				iconList_Spawnables[index] = new PickableObject(info.id, icon);
			}
		}
		
		/// <summary>
		/// Rebuilds the whole spawnable list from ObjectDefinitions. Each definition's prefab is
		/// constructed before its icon is rendered, and the 'ADD' entry is appended last, where
		/// IconPickerPicked expects the add button.
		/// </summary>
		void SetupSpawnableIcons() {
			iconList_Spawnables.Clear();
			foreach(SpawnObjectInfo info in worldDef.ObjectDefinitions) {
				Texture2D icon = null;

				worldDef.ConstructSpawnObjectPrefab(info, -1, true);
				
				if (info.prefab) {
					icon = RenderPrefabIcon(info.prefab, info.offset.ToVector());
				}
				
				iconList_Spawnables.Add(new PickableObject(info.id, icon));
			}
			iconList_Spawnables.Add(new PickableObject("ADD", null));
			
		}

		/// <summary>
		/// Material icons use each library material's main texture. An entry lacking a material or
		/// a texture id is skipped with an error, except one with id 'default', which is listed
		/// with no texture. The spawnable list is rebuilt at the end.
		/// </summary>
		private void SetupPickableLists() {
			GameEventAssetLibrary assetLibrary = GameState.Instance().mAssetLibrary;
			
			iconList_Materials.Clear();
			foreach(MaterialRefSerialized mat in assetLibrary.mMaterials) {
				Texture tex = null;
				if (mat.material && mat.mainTextureID != string.Empty) {
					tex = mat.material.GetTexture(mat.mainTextureID);
				}
				else if (mat.id != "default") {
					Debug.LogError("Error: Material in primitive library has no material, or no primary texture specified: " + mat.id);
					continue;
				}
					
				iconList_Materials.Add(
					new PickableObject(mat.id, tex)
				);
			}
			
			// Primitive icons are only rendered once and kept for later loads. Material icons are
			// listed afresh on every load.
			if (iconList_Primitives.Count == 0) {
			
				foreach(SpawnableRef shape in assetLibrary.mSpawnables) {
					
					Texture2D icon = null;
					if (shape.prefab) {
						icon = RenderPrefabIcon(shape.prefab, Vector3.zero);
					}
					
					iconList_Primitives.Add (new PickableObject(shape.id, icon));
		
				}
			}
			
			SetupSpawnableIcons();
		}
		
		
		
		/// <summary>
		/// An out-of-range index draws an empty button with no texture instead of throwing.
		/// </summary>
		public bool DrawPickerIcon(List<PickableObject> iconList, int index, string title, bool sizeToTexture) {
			Texture tex = index >= 0 && index < iconList.Count ? iconList[index].tex : null;
			string itemID = index >= 0 && index < iconList.Count ? iconList[index].id : string.Empty;
			return DrawPickerIcon(tex, itemID, title, sizeToTexture);
		}
		
		public string materiarPicker_resultID = string.Empty;
		
		/// <summary>
		/// Draws one picker tile: a button captioned with the id, with the texture on top. The tile
		/// is 28 wider and 50 taller than the image, which is inset by half the extra width on both
		/// axes. Example: a 100x100 image gets a 128x150 tile with the image at (14, 14).
		/// </summary>
		public bool DrawPickerIcon(Texture tex, string itemID, string title, bool sizeToTexture = false) {
			float iw = 100, ih = 100;
			
			if (tex && sizeToTexture) {
				iw = tex.width;
				ih = tex.height;
			}
			
			float allotW = iw + 28;
			float allotH = ih + 50;
			
			float texOffsetW = (allotW - iw)/2;
			
			GUILayout.BeginVertical();
			if (title != string.Empty) {
				GUILayout.Label(title);
			}
			
			bool buttonHit = false;
			
			Rect rt = GUILayoutUtility.GetRect(allotW, allotH, GUILayout.ExpandWidth(false), GUILayout.ExpandHeight(false));
			buttonHit = GUI.Button(rt, itemID, "pickericon");
			if (tex) {
				Rect tr = new Rect(rt.x + texOffsetW, rt.y + texOffsetW, iw, ih);
				GUI.DrawTexture(tr, tex, ScaleMode.StretchToFill);
				if (tr.Contains(Event.current.mousePosition)) {
					SelectHoverIcon(itemID);
				}
			}
			
			GUILayout.EndVertical();

			return buttonHit;
		}
		
		string selectedIconID = null;
		void SelectHoverIcon(string itemID) {
			if (itemID != selectedIconID) {
				selectedIconID = itemID;
			}
		}
		
		private Vector2 iconPickerScrollPos = Vector2.zero;
		
		/// <summary>
		/// Brings the picker window to the front, gives it focus, and marks it as this pass's
		/// overlay so Update ignores pattern clicks under it.
		/// </summary>
		void DrawIconPicker(Rect areaRect) {
			GUI.BringWindowToFront(WINDOW_ID_ICONPICKER);
			GUI.FocusWindow(WINDOW_ID_ICONPICKER);
			drawingOverlayWindowID = WINDOW_ID_ICONPICKER;
			GUI.Window(WINDOW_ID_ICONPICKER, areaRect, DrawIconPickerWindow, string.Empty);
		}
		
		/// <summary>
		/// Lays icons out in rows of as many 128-wide columns as fit after 30-unit margins on each
		/// side. Example: width 1030 leaves 970, giving 7 columns and an 896-wide list. A pick
		/// routes the index, closes the picker and stops drawing the grid for this pass.
		/// </summary>
		void DrawIconPickerWindow(int windowID) {
			
			float w = modeContentRect.width;
			float h = modeContentRect.height;
			
			GUI.Box(new Rect(0,0,w,h), string.Empty);
			float itemWidth = 128;
			
			
			int listSize = iconList_Current.Count;
			
			
			// total area minus
			float sideMargin = 30;
			float availableWidth = w - (sideMargin * 2);
			int columnCount = (int)(availableWidth/itemWidth);
			
			float pickerWidth = columnCount * itemWidth;
			
			if (iconList_ShowCancel && GUILayout.Button("<-- BACK", GUILayout.MaxWidth(100))) {
				CancelIconPick();
				return;
			}
			
			iconPickerScrollPos = GUILayout.BeginScrollView(iconPickerScrollPos, GUILayout.Width(pickerWidth + 20));
			int i = 0;
			
			while (i < listSize) {
				bool broke = false;
				GUILayout.BeginHorizontal();
				for (int col = 0; col < columnCount; ++col) {
					if (i >= listSize) { continue; }
					
					string itemID = iconList_Current[i].id;
					Texture tex = iconList_Current[i].tex;
					if (DrawPickerIcon(tex, itemID, string.Empty, false)) {
						IconPickerPicked(i);
						// Cleared only after IconPickerPicked, because that method routes the pick
						// by comparing iconList_Current with each list.
						iconList_Current = null;
						broke = true;
	
						break;
					}
	
					++i;
				}
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();
				
				if (broke) {
					break;
				}
			}

			GUILayout.EndScrollView();
			
		}
		/// <summary>
		/// Appends a new definition with the given id, records it in the id map under its new
		/// index, and opens the spawnable editor on it.
		/// </summary>
		private void ObjectNameChosen(string name) {
			
			SpawnObjectInfo newInfo = new SpawnObjectInfo();
			newInfo.id = name;
			worldDef.ObjectDefinitions.Add(newInfo);
			
			int objectIndex = worldDef.ObjectDefinitions.Count-1;
			if (spawnableEditor) {
				spawnableEditor.NotifySelectedSpawnable(objectIndex);
			}
			
			mSpawnObjectIdReference.Add(objectIndex, name);
			
			SetupSpawnObjectPreview(objectIndex);
		}
		
		
		/// <summary>
		/// Routes a pick by the list that was open. Spawnables set the placement class in the
		/// pattern editor; in object mode they open the name dialog (last index, the 'ADD' entry)
		/// or select that definition. Materials write the chosen id and library material into the
		/// MaterialRef being edited, and primitives go to the spawnable editor. The caller's
		/// callback then gets the same index.
		/// </summary>
		private void IconPickerPicked(int index) {

			if (iconList_Current == iconList_Spawnables) {
				if (editorState == WorldEditorState.PatternEditor) {
					SetPlacementObject(index);
				}
				else if (editorState == WorldEditorState.SpawnObjectEdit) {
					// if the index = the "+" button... add new object...
					if (index == iconList_Spawnables.Count - 1) {
						drawingObjectNameInput = true;
						objectNameInput = string.Empty;
					}
					else if (spawnableEditor != null) {
						spawnableEditor.NotifySelectedSpawnable(index);
					}
					else {
						SetupSpawnObjectPreview(index);
					}
				}
			}
			else if (iconList_Current == iconList_Materials) {
				if (mSelectingMaterial != null) {
					mSelectingMaterial.id = iconList_Materials[index].id;
		 			mSelectingMaterial.material = GameState.Instance().mAssetLibrary.FindMaterial(iconList_Materials[index].id);
		 			
					if (spawnableEditor) {
						spawnableEditor.NotifySelectedMaterial(index);
					}
				}

			}
			else if (iconList_Current == iconList_Primitives) {
				if (spawnableEditor) {
					spawnableEditor.NotifySelectedPrimitive(index);
				}
				else {
					Debug.LogError("Selected primitve from outside of spawnable editor. Don't know what I think about that...");
				}
			}
			
			if (iconPickedDelegate != null) {
				iconPickedDelegate(index);
			}
		}
		
		/// <summary>
		/// Opens the primitives list without changing the callback or the cancel flag.
		/// </summary>
		public void StartPrimitivePick() {
			iconList_Current = iconList_Primitives;
		}
 		
 		/// <summary>
 		/// Removes a definition and its icon, then re-points pattern entries by id. Each old index
 		/// is turned into its id through the map, which still holds pre-removal indices, and that
 		/// id is searched for in the shortened list. Example: [a, b, c], remove b: class 2 becomes
 		/// 1, class 1 becomes -1. The map is rebuilt only afterwards.
 		/// </summary>
 		void RemoveObjectClass(int index) {
 			
			worldDef.ObjectDefinitions.RemoveAt(index);
			iconList_Spawnables.RemoveAt(index);
			
			foreach(ChunkSpawnPattern p in worldDef.patterns.mPatterns) {
				// iterate through spawninfos
				for (int i = 0; i < p.spawnObjects.Count; ++i) {
					string objectID;
					mSpawnObjectIdReference.TryGetValue(p.spawnObjects[i].classIdx, out objectID);
					int newClassIdx = FindSpawnableIndex(objectID);
					p.spawnObjects[i].classIdx = newClassIdx;
					if (newClassIdx < 0) {
						Debug.Log("Error when trying to fixup class indices: object in spawn pattern has invalid class index!");
					}
				}
			}
			
			// fixup mSpawnObjectIdReference
			
			mSpawnObjectIdReference.Clear();
			for(int i = 0; i < worldDef.ObjectDefinitions.Count; ++i) {
				mSpawnObjectIdReference.Add(i, worldDef.ObjectDefinitions[i].id);
			}
			
 		}
 		
 		/// <summary>
 		/// Linear search for the first definition with this id, or -1 when there is none.
 		/// </summary>
 		public int FindSpawnableIndex(string id) {
 			for(int i = 0; i < worldDef.ObjectDefinitions.Count; ++i) {
 				if (worldDef.ObjectDefinitions[i].id == id) {
 					return i;
 				}
 				
 			}
 			
 			return -1;
 		}
 		
 		/// <summary>
 		/// Matches by reference, so only the exact object held in ObjectDefinitions is removed.
 		/// </summary>
 		public void RemoveObjectClass(SpawnObjectInfo spawnInfo) {
 			for(int i = 0; i < worldDef.ObjectDefinitions.Count; ++i) {
 				if (spawnInfo == worldDef.ObjectDefinitions[i]) {
 					RemoveObjectClass(i);
 					break;
				}
			}
 		}
		
		/// <summary>
		/// Pattern numbers are shown one-based while indexes are zero-based. Prev, Next and typed
		/// numbers all go through SelectSpawnPattern, which clamps, so Prev on the first pattern
		/// selects it again and respawns its buildings.
		/// </summary>
		void DrawControls_PatternEditor() {
			GUILayout.Box(string.Empty, "dividerwhite", GUILayout.Height(1), GUILayout.ExpandWidth(true));
			GameEventEditor.DrawHeaderTitle("PATTERN: " + (currentPatternIndex+1) + " / " + patternCollection.mPatterns.Count);
			
			// pattern list controls
			GUILayout.BeginHorizontal();
			if (GUILayout.Button("Prev", GUILayout.ExpandWidth(true))) {
				SelectSpawnPattern(currentPatternIndex-1);
			}
			
			int uiIndex = currentPatternIndex+1;
			GameEventEditor.DoGUIInt(":", ref uiIndex, worldDef);
			if (uiIndex-1 != currentPatternIndex) {
				SelectSpawnPattern(uiIndex-1);
			}
			
			GUILayout.FlexibleSpace();
			if (GUILayout.Button("Next", GUILayout.ExpandWidth(true))) {
				SelectSpawnPattern(currentPatternIndex+1);
			}
			
			GUILayout.EndHorizontal();
			
			if (currentPatternIndex >= 0) {
				ChunkSpawnPattern p = worldDef.patterns.mPatterns[currentPatternIndex];
				GameEventEditor.DoGUIFloat("pattern frequency:", ref p.mStageFrequency, p);
			
			}
			
			// Each placement mode's button is disabled while that mode is active; the push/pop
			// pair restores GUI.enabled for the rest of the panel.
			PushGUIEnabledState();
			
			GUILayout.Label("Object Placement Mode:");
			GUILayout.BeginHorizontal();
				GUI.enabled = !(patternEditMode == PatternEditMode.AddBuilding);
				if (GUILayout.Button("Add")) {
					patternEditMode = PatternEditMode.AddBuilding;
				}
				GUI.enabled = !(patternEditMode == PatternEditMode.RemoveBuilding);
				if (GUILayout.Button("Remove")) {
					patternEditMode = PatternEditMode.RemoveBuilding;
				}
				
				GUI.enabled = !(patternEditMode == PatternEditMode.PickBuildingType);
				if (GUILayout.Button("Select Type")) {
					patternEditMode = PatternEditMode.PickBuildingType;
				}
				
			GUILayout.EndHorizontal();
			
			PopGUIEnabledState();

			GUILayout.BeginHorizontal();
				if (GUILayout.Button("New", GUILayout.ExpandWidth(true))) {
					// New patterns go right after the current one.
					InsertSpawnPattern(currentPatternIndex+1);
				}
				if (GUILayout.Button("Delete", GUILayout.ExpandWidth(true))) {
					NGUIManager.Instance().Dialog(
						StringManager.GetString("promptHdr_DeletePattern"),
						StringManager.GetString("promptMsg_DeletePattern"),
						DialogType.OK_CANCEL,
						new GenericDialogMessage(delegate() {
							// Runs only on confirm, with the pattern index current at that moment.
							DeleteSpawnPattern(currentPatternIndex);
						}),
			    		null,
			    		null
					);
				}
			GUILayout.EndHorizontal();

			// Turns red at or over the same limit that stops AddBuildingAtSpace.
			if (currentPatternComplexity >= SpawnPatternUtils.maxComplexity) {
				GUI.color = Color.red;
			}
			GUILayout.Label("Pattern Complexity: " + currentPatternComplexity + "/" + SpawnPatternUtils.maxComplexity);
			
			GUI.color = Color.white;
			
			
			GameEventEditor.DoGUIInt("Min Region:", ref currentPattern.mMinStage, currentPattern);
			
			GameEventEditor.DoGUIInt("Max Region: (-1 infinite)", ref currentPattern.mMaxStage, currentPattern);
			
			GameEventEditor.DoGUIInt("Pattern Sequence Next:", ref currentPattern.mNextPatternUserInput, currentPattern);
			
			GUI.color = Color.white;
			
			// A stale class index is clamped back to 0 before the icon list is read; with no
			// definitions the placement class becomes -1, which stops AddBuildingAtSpace from
			// placing anything.
			if (worldDef.ObjectDefinitions.Count > 0) {
				if (currentClassIdx < 0 || currentClassIdx >= worldDef.ObjectDefinitions.Count) {
					currentClassIdx = 0;
				}
				PickableObject currentPickableObject = iconList_Spawnables[currentClassIdx];
				if (currentPickableObject != null) {
					if (DrawPickerIcon(currentPickableObject.tex, currentPickableObject.id, string.Empty, false)) {
						DoIconPick(iconList_Spawnables, true, false, true, currentClassIdx);
					}
				}
			}
			else {
				GUILayout.Label("No Object definitions found!");
				currentClassIdx = -1;
			}

		}
		
		/// <summary>
		/// Links are read from nextPatternIdx and written through mNextPatternUserInput. With five
		/// patterns, deleting index 2 turns a link to 2 into -1 and a link to 4 into 3. The
		/// selection stays on the same index or moves to the new last one, and an emptied list gets
		/// one fresh pattern so there is always one to edit.
		/// </summary>
		void DeleteSpawnPattern(int deleteIndex) {
			// any patterns that referenced this one (or later in the list), should point to nothing
			foreach(ChunkSpawnPattern pattern in worldDef.patterns.mPatterns) {
				if (pattern.nextPatternIdx == deleteIndex) {
					Debug.Log ("Note: Removed pattern that was referenced by another one as a sequence...");
					pattern.mNextPatternUserInput = -1;
				}
				
				if (pattern.nextPatternIdx > deleteIndex) {
					pattern.mNextPatternUserInput--;
				}
				
			}
			
			worldDef.patterns.mPatterns.RemoveAt(deleteIndex);
			
			int newCount = worldDef.patterns.mPatterns.Count;
			if (newCount > 0) {
			
				int newIdx = Mathf.Min(deleteIndex, newCount-1);
				
				SelectSpawnPattern(newIdx);
			}
			else {
				
				worldDef.patterns.mPatterns.Add(SpawnPatternUtils.GetNewSpawnPattern());
				
				SelectSpawnPattern(0);
				
			}
		}

		/// <summary>
		/// Example: inserting at 3 turns a link to 3 into 4 and leaves a link to 2 alone, so every
		/// link still names the same pattern after the insert.
		/// </summary>
		void InsertSpawnPattern(int insertIndex) {
			// move any patterns that referenced this one later in the list
			foreach(ChunkSpawnPattern pattern in worldDef.patterns.mPatterns) {
				if (pattern.nextPatternIdx >= insertIndex) {
					pattern.mNextPatternUserInput++;
				}
			}
			
			worldDef.patterns.mPatterns.Insert(insertIndex, SpawnPatternUtils.GetNewSpawnPattern());
			SelectSpawnPattern(insertIndex);
		}		
		
		public Vector3 mousePosGUI = Vector3.zero;
	
	
		bool GridPointsAreEqual(GridPoint a, GridPoint b) {
			return (a.col == b.col && a.row == b.row);
		}
		
		void CopyGridPoint(GridPoint source, GridPoint dest) {
			dest.col = source.col;
			dest.row = source.row;
		}
		
		/// <summary>
		/// -1 until the pattern editor is first entered; kept across mode changes, so coming back
		/// shows the same pattern.
		/// </summary>
		int currentPatternIndex = -1;
		
		/// <summary>
		/// Clamps into range (with 4 patterns, -1 becomes 0 and 7 becomes 3), then respawns the
		/// selected pattern's buildings. mSpawnedBuildingsByGridIdx must already exist, and
		/// entering the pattern editor through SetState creates it.
		/// </summary>
		void SelectSpawnPattern(int index) {
			index = Mathf.Clamp(index, 0, patternCollection.mPatterns.Count-1);
			currentPatternIndex = index;
			currentPattern = patternCollection.mPatterns[currentPatternIndex];
			
			UpdatePatternSpawn(currentPattern);
		}
		
		/// <summary>
		/// Returns the texture of the definition's material from the asset library, or null when
		/// the material isn't found or has no main texture id.
		/// </summary>
		private static Texture GetObjectDefIcon(SpawnObjectInfo info) {
			GameEventAssetLibrary assetLibrary = GameState.Instance().mAssetLibrary;


			MaterialRefSerialized matRef = assetLibrary.FindMaterialRef(info.material.id);
			if (matRef != null && matRef.material != null && matRef.mainTextureID != string.Empty) {
				return matRef.material.GetTexture(matRef.mainTextureID);
			}
			
			return null;
		}
		
		/// <summary>
		/// Opens the material picker and waits for it to close inside a coroutine.
		/// </summary>
		public void DoMaterialPick(Component finishedMessageObj = null, string finishedMessage = "", MaterialRef forMaterial = null) {
			StartCoroutine(DoMaterialPick_Coroutine(finishedMessageObj, finishedMessage, forMaterial));
		}
		
		MaterialRef mSelectingMaterial = null;

		/// <summary>
		/// Polls once per frame until a pick or a cancel clears iconList_Current; during the wait,
		/// IconPickerPicked writes into mSelectingMaterial. Afterwards the finished message goes
		/// out with materiarPicker_resultID as its argument, and the target is cleared.
		/// </summary>
		public IEnumerator DoMaterialPick_Coroutine(Component finishedMessageObj = null, string finishedMessage = "", MaterialRef forMaterial = null) {
			iconList_Current = iconList_Materials;
			mSelectingMaterial = forMaterial;
			while(iconList_Current != null) {
				yield return null;
			}
			
			if (finishedMessageObj) {
				
				finishedMessageObj.SendMessage(finishedMessage, materiarPicker_resultID);
			}
			
			mSelectingMaterial = null;
		}
		
		/// <summary>
		/// Readies the scene for the preview photo: it clears the current pattern, enters the
		/// pattern editor, and respawns the first pattern's buildings at their grid positions.
		/// </summary>
		void GenerateFreshWorldDef()
		{
			ClearPattern();
			
			ChunkSpawnPattern firstPattern = worldDef.patterns.mPatterns[0];
			// Entering the pattern editor spawns the current pattern; its copies are deleted, so
			// only the copies spawned below stand in the preview.
			SetState(WorldEditorState.PatternEditor);
			DeleteBuildings();
			for(int i = 0; i < firstPattern.spawnObjects.Count; ++i) {
				int classIdx = firstPattern.spawnObjects[i].classIdx;
				GameObject building = GetNewBuilding(classIdx);
				if (building) {
					building.transform.position = GetWorldPosition(firstPattern.spawnObjects[i].gridIdx, groundReference.transform.position) + (IsValidObjectDefIndex(classIdx) ? worldDef.ObjectDefinitions[classIdx].offset.ToVector() : Vector3.zero);
					mSpawnedBuildingsByGridIdx[firstPattern.spawnObjects[i].gridIdx] = building;
				}
			}
			
			CalculatePatternComplexity(firstPattern);
		}
		
		/// <summary>
		/// Takes an 800x600 photo from a rig at (-9200, 150, 40), inside the range of the editor
		/// ground near x -10000, turned to (30, 320, 0). Every rig child other than CameraRoot is
		/// removed first. The pixels are PNG-encoded and written next to the world file, then the
		/// rig and texture are torn down.
		/// </summary>
		void SavePreviewImage(string filename, string fileFolder)
		{
			int photoW = 800;
			int photoH = 600;
			
			
			RenderTexture photoTexture = new RenderTexture(photoW, photoH, 16, RenderTextureFormat.Default);
			photoTexture.Create();
			// ReadPixels below copies from this active texture.
			RenderTexture.active = photoTexture;
			
			
			GameObject previewRig;
			Camera cam;
			SpawnPreviewObjectRig(out previewRig, out cam, new Vector3(-9200, 150, 40));
			
			previewRig.transform.rotation = Quaternion.Euler(30, 320, 0);
			
			cam.name = "SCREENSHOT_CAM";
			
			cam.transform.localRotation = Quaternion.identity;
			cam.transform.parent.localRotation = Quaternion.identity;
			
			
			// Children are gathered first and destroyed afterwards, so the transform is not
			// changed while it is being enumerated.
			List<Transform> trash = new List<Transform>();
			foreach(Transform t in previewRig.transform) {
				if (t == previewRig) { continue; }
				if (t.name.Equals("CameraRoot")) {
				}
				else {
					trash.Add(t);
				}
			}
			for (int i = 0; i < trash.Count; ++i)  {
				GameObject.Destroy(trash[i].gameObject);
			}
			trash.Clear();
			
			cam.targetTexture = photoTexture;
			cam.aspect = (float)photoTexture.width/(float)photoTexture.height;
			
			cam.Render();
		
			
			Texture2D newPhoto = new Texture2D(photoW, photoH);
			newPhoto.ReadPixels(new Rect(0f, 0f, (float)photoTexture.width, (float)photoTexture.height), 0, 0 );
			
			// encode output
			byte[] newPhotoData = newPhoto.EncodeToPNG();
			WritePreviewFile(newPhotoData, filename, fileFolder);
			
			// cleanup temp ui scene shit
			cam.targetTexture = null;
			previewRig.SetActive(false);
			GameObject.DestroyImmediate(previewRig);
			
			RenderTexture.active = null;
			
			photoTexture.DiscardContents();
			photoTexture.Release();
			photoTexture = null;
		}
		
		/// <summary>
		/// Writes the PNG as the world's name plus '.png' in the world's folder; folders under the
		/// cloud directory get no file.
		/// </summary>
		void WritePreviewFile(byte[] imgData, string worldFilename, string worldDir) {
			
			if(worldDir.Contains(GameState.STEAM_CLOUD_DIR))
			{
			}else{
				string filePath = System.IO.Path.Combine(worldDir, worldFilename + ".png");
				// Create truncates an existing file, so a shorter image written over a longer one
				// leaves no old bytes at the end.
				System.IO.FileStream file = new System.IO.FileStream(filePath, System.IO.FileMode.Create);
				file.Write(imgData, 0, imgData.Length);
				file.Close();
			}
		}
		/// <summary>
		/// Clips the GUI to the HUD safe region, scales all drawing by the HUD's GUI scale factor,
		/// and restores the previous matrix afterwards.
		/// </summary>
		void OnGUI() {
			float w = theHud.safeRegionRect.width;
			float h = theHud.safeRegionRect.height;
			GUI.BeginGroup(theHud.safeRegionRect);
			Matrix4x4 oldMatrix = GUI.matrix;
			GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(theHud.guiScaleFactor, theHud.guiScaleFactor, 1.0f));
			DrawEditorGui(w, h);
			GUI.matrix = oldMatrix;
			GUI.EndGroup();
		}
	
}
