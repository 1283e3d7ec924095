/*
 * Drives a horizontal carousel of world previews. Each WorldInfo gets a WorldPreviewObject whose
 * instantiated preview sits along x under a shared root, and the root slides so the selected world
 * is shown. Init sets the listener and destroys old previews. Adding, removing or refreshing
 * worlds runs SelectWorldAtIndex, which clamps the index, updates the arrow buttons, notifies the
 * listener, starts precaching, rebuilds every preview and sets the side badges. Precache callbacks
 * and OnWorldInfoUpdated rebuild single previews. Update eases the root toward its target each
 * frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class WorldBrowser : MonoBehaviour, IHorizontalDraggable
{
	// UI refs - assigned through the inspector
	public GameObject previewPrefab;
	public GameObject loadingPreviewPrefab;
	public Texture worldLockedIcon;
	/// <summary>
	/// Set through SetDirty. When true, the next selection pass precaches every world again; the
	/// flag is cleared after that pass.
	/// </summary>
	private bool bWorldListPrecacheIsDirty = false;
	/// <summary>
	/// When true, the next pass refills the item data of existing non-loading previews; the flag is
	/// cleared after that pass.
	/// </summary>
	private bool bWorldListUnlocksDirty = false;
	public UILabel loadingLabel;
	public NGUI_ListPopulator.ListItemLookup[] itemLookup;
	public GameObject btn_Prev;
	public GameObject btn_Next;

	// cached values
	public float previewObjectSpacing = 830.0f;
	[SerializeField] private GameObject leftBadge;
	[SerializeField] private GameObject rightBadge;

	[System.NonSerialized]
	public bool showNewBadges = true;
	
	// position
	Vector3 targetSelectorOffset = Vector3.zero;
	Vector3 desiredOffset = Vector3.zero;
	private int selectedWorldIndex = 0;
	public int SelectedWorldIndex { get { return this.selectedWorldIndex; } }

	[System.NonSerialized]
	public WorldInfo selectedWorldInfo = null;

	private WorldBrowserListener listener = null;
	private WorldBrowserListener owner;

	List<WorldPreviewObject> previewObjs = new List<WorldPreviewObject>(100);
	private GameObject previewObjRoot = null;

	public void Init(WorldBrowserListener owner)
	{
		this.listener = owner;

		if (previewPrefab && previewPrefab.activeSelf)
		{
			if (this.previewObjRoot == null)
			{
				// The template's parent becomes the root that later instances are placed under and
				// that Update slides.
				this.previewObjRoot = previewPrefab.transform.parent.gameObject;
			}
			NGUI_ListPopulator.SetupPrefab(previewPrefab, itemLookup);
		}

		if (loadingPreviewPrefab && loadingPreviewPrefab.activeSelf)
			loadingPreviewPrefab.SetActive(false);

		loadingLabel.gameObject.SetActive(false);

		// Previews from an earlier run are destroyed before the list is cleared, so none stay in
		// the scene.
		for (int i = 0; i < previewObjs.Count; ++i)
		{
			if (previewObjs[i] != null &&
				previewObjs[i].previewGameObject)
				Destroy(previewObjs[i].previewGameObject);
		}
		previewObjs.Clear();

	}

	private void ShowBadge(GameObject badge, bool show)
	{
		if (badge != null)
		{
			badge.SetActive(show);
		}
	}

	/// <summary>
	/// Matches by reference rather than by value, so a separate but equal WorldInfo counts as a
	/// different world. Returns -1 when the world is not found.
	/// </summary>
	private int FindWorldPreviewIndex(WorldInfo info)
	{
		for (int i = 0; i < previewObjs.Count; ++i)
		{
			if (previewObjs[i] != null &&
				ReferenceEquals(previewObjs[i].worldInfo, info))
			{
				return i;
			}
		}

		return -1;
	}
	
	public void SetDirty(bool precacheStateDirty, bool unlocksDirty)
	{
		this.bWorldListPrecacheIsDirty = precacheStateDirty;
		this.bWorldListUnlocksDirty = unlocksDirty;
	}
	
	public void AddOrUpdateWorldInfo(WorldInfo info, bool selectWorld = false)
	{
		// A world that is already present is not added twice, but the list is still refreshed.
		if (FindWorldPreviewIndex(info) == -1)
		{
			previewObjs.Add(new WorldPreviewObject
					{
						worldInfo = info,
						currentPrecacheState = info.precacheMetadataState
					});

			// Restores a valid selection when it had become -1, as InitializeWithInfoList leaves
			// it after an empty list.
			if (SelectedWorldIndex == -1)
			{
				this.selectedWorldIndex = 0;
			}
		}
		RefreshList();

		if (selectWorld)
		{
			TrySelectWorldInfo(info);
		}
	}

	public void RemoveWorldInfo(WorldInfo info)
	{
		int index = FindWorldPreviewIndex(info);

		if (index != -1)
		{
			if (previewObjs[index].previewGameObject)
				Destroy(previewObjs[index].previewGameObject);
			// The following RefreshList moves the later previews into the freed slot.
			previewObjs.RemoveAt(index);
		}
		RefreshList();
	}

	public void InitializeWithInfoList(NGUIScreen_Worlds eventListener, List<WorldInfo> worldInfoList, int selectIndex, bool showBadges)
	{
		this.showNewBadges = showBadges;
		Init(eventListener);

		loadingLabel.gameObject.SetActive(false);

		for (int i = 0; i < previewObjs.Count; ++i)
		{
		if (previewObjs[i].previewGameObject)
		{
			Destroy(previewObjs[i].previewGameObject);
		}
			previewObjs.Clear();
		}
		foreach (WorldInfo info in worldInfoList)
		{
			AddOrUpdateWorldInfo(info);
		}

		// -1 means keep the previous selection. The result is capped at the last index, which is
		// -1 when the list is empty.
		if (selectIndex == -1)
		{
			selectIndex = selectedWorldIndex;
		}

		selectedWorldIndex = Mathf.Min(selectIndex, previewObjs.Count - 1);

		if (selectIndex != -1)
		{
			// SelectWorldAtIndex clamps again, so an index past the end selects the last world.
			SelectWorldAtIndex(selectIndex);
		}
	}
	
	public void OnWorldInfoUpdated(WorldInfo info, Hashtable itemData)
	{
		for (int i = 0; i < previewObjs.Count; ++i)
		{
			if (ReferenceEquals(previewObjs[i].worldInfo, info))
			{
				SetupPreviewObject(i);
				previewObjs[i].currentPrecacheState = info.precacheMetadataState;
			}
		}
	}

	public void RefreshList()
	{
		SelectWorldAtIndex(selectedWorldIndex);
	}

	private void SelectWorldAtIndex(int worldIndex)
	{
		// disable the loading label; since we're precaching potentially large things at any time
		// and since we're setting up the preview objects before the list is visible we lock the 
		// main thread during that time, resulting in the loading text on screen...
		loadingLabel.gameObject.SetActive(false);

		if (!this.previewObjRoot)
		{
			Debug.LogError("previewObjRoot was null in WorldBrowser!");
			return;
		}

		if (previewObjs.Count == 0)
		{
			return;
		}

		// Out-of-range requests select the nearest end; for example, 7 with five worlds selects
		// index 4.
		worldIndex = Mathf.Clamp(worldIndex, 0, previewObjs.Count - 1);

		if (btn_Prev)
			btn_Prev.SetActive(worldIndex > 0);
		if (btn_Next)
			btn_Next.SetActive(worldIndex < previewObjs.Count - 1);

		selectedWorldInfo = previewObjs[worldIndex].worldInfo;
		selectedWorldIndex = worldIndex;

		// need to tween this simultaneously with the camera
		targetSelectorOffset = new Vector3(-(worldIndex * previewObjectSpacing), 0, 0);
		desiredOffset = targetSelectorOffset;

		if (listener != null)
		{
			listener.NotifyWorldSelected(selectedWorldInfo);
		}

		for (int i = 0; i < this.previewObjs.Count; ++i)
		{
			WorldInfo world = this.previewObjs[i].worldInfo;
			if (world == null)
			{
				Debug.LogError("World info was null in previewObjs in world browser!");
				continue;
			}

			// Worlds that are not yet precached request their details, as do all worlds while the
			// precache flag is dirty. WorldInfoPrecached is the callback.
			if (world.precacheMetadataState == WorldInfo.PrecacheState.NotPrecached ||
				bWorldListPrecacheIsDirty)
			{
				Platform.PrecacheWorldInfoDetails(world, this.WorldInfoPrecached);
			}

			SetupPreviewObject(i);
		}

		// Both flags are cleared only after every preview has been rebuilt with them.
		bWorldListPrecacheIsDirty = false;
		bWorldListUnlocksDirty = false;

		bool hasNewWorldsLeft = false;
		bool hasNewWorldsRight = false;
		for (int i = 0; i < previewObjs.Count; ++i)
		{
			WorldInfo world = this.previewObjs[i].worldInfo;
			if (!ShouldShowNewBadge(world))
				continue;
			
			// The selected world itself counts toward neither side's badge.
			if (worldIndex < i)
				hasNewWorldsRight = true;
			else if (worldIndex > i)
				hasNewWorldsLeft = true;
		}

		ShowBadge(leftBadge, hasNewWorldsLeft);
		ShowBadge(rightBadge, hasNewWorldsRight);
	}
	
	private bool ShouldShowNewBadge(WorldInfo world)
	{
		if (!showNewBadges)
			return false;	// ie this is a user-levels list	
		
		string playedKey = GetSaveKeyForLevel(world);
		// hasPlayed stays -1 for locked worlds, so they never show a badge. Unlocked worlds read
		// the saved flag, which defaults to 0. The two named levels are forced to 1. Only a value
		// of 0 shows the badge.
		int hasPlayed = -1;
		if (GameUtilities.WorldIsUnlocked(world))
			hasPlayed = SaveGame.GetInt(playedKey, 0);
		
		if (world.localFile.name == "Basic" || world.localFile.name == "Credits")
			hasPlayed = 1;
	
		// if no save value is found then hasPlayed == 0, but if it has been played then it has already been set to 1!
		// the basic level should never be new!
		// same goes for the locked levels, otherwise any unfinished game has a new badge!
		
		if (hasPlayed == 1)
			return false; //Hide badge	
		else if (hasPlayed == -1)
			return false; //Hide badge
		else
			return (hasPlayed == 0); //Show Badge
	}

	private void WorldInfoPrecached(WorldInfo info)
	{
		// Ignored while the browser is inactive or until precaching has finished. Only the first
		// preview for that world is rebuilt.
		if (this.gameObject.activeInHierarchy &&
			info.precacheMetadataState == WorldInfo.PrecacheState.Precached)
		{
			for (int i = 0; i < previewObjs.Count; i++)
			{
				if (ReferenceEquals(previewObjs[i].worldInfo, info))
				{
					SetupPreviewObject(i);
					break;
				}
			}
		}
	}

	private void SetupPreviewObject(int worldIndex)
	{
		if (worldIndex >= previewObjs.Count)
		{
			Debug.LogError("SetupPreviewObject called out of bounds!");
			return;
		}

		WorldInfo worldInfo = previewObjs[worldIndex].worldInfo;
		if (previewObjs[worldIndex].worldInfo == null)
		{
			Debug.LogError("SetupPreviewObject called with no worldInfo");
			return;
		}

		WorldPreviewObject previewObj = previewObjs[worldIndex];

		// A precache state change since the last setup discards the old instance, so a loading
		// placeholder is swapped for the real preview, or back.
		bool matchingState = (previewObj.currentPrecacheState == worldInfo.precacheMetadataState);

		// if the state doesn't match, throw away the old preview object. this allows us to swap off the loading
		// info in the list
		if (!matchingState && previewObj.previewGameObject != null)
		{
			UnityEngine.Object.Destroy(previewObj.previewGameObject);
			previewObj.previewGameObject = null;
		}

		bool isLoading = (worldInfo.precacheMetadataState == WorldInfo.PrecacheState.Loading);
		bool isLocked = !GameUtilities.WorldIsUnlocked(worldInfo);
		bool setupInfo = false;

		if (isLoading)
		{
			if (previewObj.previewGameObject == null)
			{
				previewObj.previewGameObject = UnityEngine.Object.Instantiate(loadingPreviewPrefab);
				setupInfo = true;
			}
		}
		else
		{
			if (previewObj.previewGameObject == null)
			{
				previewObj.previewGameObject = UnityEngine.Object.Instantiate(previewPrefab);
				setupInfo = true;
			}

			// Item data is filled for new instances or when unlocks are dirty. Loading
			// placeholders never receive item data.
			if (bWorldListUnlocksDirty || setupInfo)
			{
				Hashtable levelInfo = new Hashtable();
				levelInfo.Add("texture", worldInfo.previewTexture);
				levelInfo.Add("name", worldInfo.name);
				levelInfo.Add("author", "loading..");
				levelInfo.Add("description", worldInfo.description);
                levelInfo.Add("lockicon", false);

				// User worlds with a rating of 0 or more get the rating, with two decimals, before
				// the description; for example, 4.5 becomes 4.50. The level-editor mode skips both
				// this and the author line.
				if (worldInfo.rating >= 0 && !worldInfo.IsBuiltInWorld() && NGUIManager.Instance().screen_Worlds.Mode != WorldBrowseMode.LevelEditor)
				{
					levelInfo["description"] = (StringManager.GetString("menuPlay_rating", true) + ": " + string.Format("{0:0.00}", worldInfo.rating)+"\n"+worldInfo.description);
				}
				if (!worldInfo.IsBuiltInWorld() && NGUIManager.Instance().screen_Worlds.Mode != WorldBrowseMode.LevelEditor)
				{
					levelInfo.Add("createdby", true);
					levelInfo["author"] = worldInfo.author;
				}
				else
				{
					levelInfo["author"] = false;
				}

				levelInfo.Add("showBadge", ShouldShowNewBadge(worldInfo));

				if (isLocked)
				{
					String lockedLabel = StringManager.GetString("menuLocked_details", true);
					if (worldInfo.requiredItemID != ItemID.Undefined)
					{
						lockedLabel = string.Format(StringManager.GetString("menuLocked_level", true),
							GameState.Instance().mStatsLogic.GetLevelToUnlockItem(worldInfo.requiredItemID));
					}

					// A locked world replaces the whole table with a fresh one: no texture, a
					// locked title, the lock icon and no badge. When an item is required, the
					// description names the level that unlocks it.
					levelInfo = new Hashtable();
					levelInfo.Add("texture", null);
					levelInfo.Add("name", StringManager.GetString("menuLocked", true));
					levelInfo.Add("author", (string.Empty))  ;
					levelInfo.Add("description", lockedLabel);
					levelInfo.Add("lockicon", true);
					levelInfo.Add("showBadge", false);
				}

				NGUI_ListPopulator.SetupPrefabInstanceWithItemData(levelInfo, itemLookup, previewObj.previewGameObject);
			}
			
		}

		previewObj.currentPrecacheState = worldInfo.precacheMetadataState;
		GameObject go = previewObj.previewGameObject;
		// Only new instances are parented and reset; existing ones keep their transform apart from
		// the name and position.
		if (setupInfo)
		{
			go.transform.parent = previewObjRoot.transform;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
		}
		// Named and placed by index on every pass, so removing a world moves the ones after it up.
		go.name = worldIndex.ToString();
		go.transform.localPosition = new Vector3(worldIndex * previewObjectSpacing, 0.0f, 0.0f);

		// Only the selected preview and its direct neighbours stay active; for example, selection
		// 3 keeps 2, 3 and 4 active.
		bool isActive = Mathf.Abs(selectedWorldIndex - worldIndex) < 2;
		go.SetActive(isActive);
	}

	void Update ()
	{
		if (previewObjRoot && targetSelectorOffset != previewObjRoot.transform.localPosition)
		{
			// Each frame the root moves a fraction of the remaining gap (Time.deltaTime times 10).
			// It snaps to the target once it is under one unit away, so it ends exactly on target.
			Vector3 newOffset = Vector3.Lerp(previewObjRoot.transform.localPosition, targetSelectorOffset, Time.deltaTime * 10.0f);
			
			if ((targetSelectorOffset - newOffset).magnitude < 1)
			{
				newOffset = targetSelectorOffset;
			}
			previewObjRoot.transform.localPosition = newOffset;
		}
	}

	public void TryUpdateSelection(int indexDelta)
	{
		if (previewObjs.Count == 0)
		{
			return;
		}

		// The clamp and the equality check make presses past either end do nothing.
		int newIndex = Mathf.Clamp(selectedWorldIndex + indexDelta, 0, previewObjs.Count - 1);
		if (newIndex != selectedWorldIndex)
		{
			selectedWorldIndex = newIndex;
			SelectWorldAtIndex(selectedWorldIndex);
		}
	}

	public void OnWorld_Next()
	{
		TryUpdateSelection(+1);
	}
	public void OnWorld_Prev()
	{
		TryUpdateSelection(-1);
	}

	public void UpdateOffset(Vector3 offset)
	{
		// The offset is added to the resting offset rather than to the current target, so repeated
		// calls don't accumulate.
		targetSelectorOffset = desiredOffset + offset;
	}
	
	public static string GetSaveKeyForLevelName(string name)
	{
		// Save key for the played flag that ShouldShowNewBadge reads for unlocked worlds.
		return "HasPlayed_"+name;
	}
	public static string GetSaveKeyForLevel(WorldInfo world)
	{
		string levelName = Platform.GetWorldPlayedSaveKey(world);
		return GetSaveKeyForLevelName(levelName);
	}

	public void TrySelectWorldInfo(WorldInfo info)
	{
		int index = FindWorldPreviewIndex(info);
		if (index >= 0)
		{
			SelectWorldAtIndex(index);
		}
	}
}
