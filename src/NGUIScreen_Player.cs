/*
 * Drives the player screen, a horizontal strip of pages under pageParent: abilities, one or two
 * badge screens, and stats. SetPage and the browse overrides pick a page and set a target offset,
 * which Update eases pageParent toward each frame. UpdateOffset adds a drag offset to the chosen
 * page's resting offset. The abilities page is rebuilt from the stats definitions, and
 * abilityListLookup maps each shown row to its definition index so onClickAssignAbility can toggle
 * that ability in or out of the three slots. OnScreenExit saves the stats and notifies the spawn
 * manager.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;


public class NGUIScreen_Player : NGUIScreen_Base, IHorizontalDraggable
{
	GameObject abilityTemplateObj;

	// our 3 ui ability slots
	public GameObject[] abilitySlots = new GameObject[3];

	// camera position for looking at ship
	public Transform   shipRightAnchor;
	public Transform   shipLeftAnchor;
	public Transform   shipScalar;
	public float       shipAnchorDistanceDefault;
	
	public NGUI_ListPopulator abilitiesList;
	public GameObject	abilitiesPage;

	public NGUIScreen_Badge badgesLeftScreen;
	public NGUIScreen_Badge badgesRightScreen;

    public NGUIScreen_Stats statsScreen;

    public GameObject shipRenderModel;

    /// <summary>
    /// OnEnable builds this with 4 pages when the right badge screen is active and 3 otherwise.
    /// </summary>
    GameObject[] pages;

    public GameObject pageParent;
    public GameObject btn_Next;
    public GameObject btn_Prev;

    /// <summary>
    /// Starts at -1, so the first SetPage call always counts as a change.
    /// </summary>
    int currentPage = -1;

	
	// an actual modifiable lookup indexing to the PlayerAbilities of the stats
	public Dictionary<int, int> abilityListLookup = new Dictionary<int, int>();

	/// <summary>
	/// currentPageOffset is where pageParent is moving to. desiredOffset is the resting offset of
	/// the chosen page, and drag offsets are added to it.
	/// </summary>
	private Vector3 currentPageOffset;
	private Vector3 desiredOffset;

	void Start ()
	{
	}


	public override GameObject GetDefaultSelectedButton()
	{
		return abilitiesList.gameObject;
	}

	public void Update()
	{
        if (currentPageOffset != pageParent.transform.localPosition)
        {
            // Moves a fraction deltaTime*10 of the remaining distance, about a sixth per frame at
            // 60 fps, so the motion slows as it nears the target.
            Vector3 tmpOffset = Vector3.Lerp(pageParent.transform.localPosition, currentPageOffset, Time.deltaTime * 10);

            // Within one unit it snaps to the target, so the check above fails from then on and
            // the easing stops.
            if ((currentPageOffset - tmpOffset).magnitude < 1)
            {
                tmpOffset = currentPageOffset;
            }

            pageParent.transform.localPosition = tmpOffset;
        }

        // Runs only when the ship root's layer differs from the GUI ship layer. It then moves the
        // root and every child holding a Renderer or Projector to that layer; other children keep
        // their layer.
        if (shipScalar.gameObject.layer != GameState.LAYER_GUISHIP)
        {
            shipScalar.gameObject.layer = GameState.LAYER_GUISHIP;
			Renderer[] shipRenderers = shipScalar.gameObject.GetComponentsInChildren<Renderer>();
			
			foreach(Renderer renderer in shipRenderers)
			{
				renderer.gameObject.layer = GameState.LAYER_GUISHIP;
			}
			// set the shadow projector on the ship as well
			Projector[] shipProjectors = shipScalar.gameObject.GetComponentsInChildren<Projector>();
			foreach(Projector projector in shipProjectors)
			{
				projector.gameObject.layer = GameState.LAYER_GUISHIP;
			}
        }
	}

	public override void OnEnable()
    {
		pageParent.transform.localPosition = Vector3.zero;

		UpdateAbilitiesList();

		badgesLeftScreen.Init();
		badgesRightScreen.Init();
        statsScreen.Init();

        // hax. only 2 screens for mobile
        if (badgesRightScreen.gameObject.activeSelf)
        {
            pages = new GameObject[] { abilitiesPage, badgesLeftScreen.gameObject, badgesRightScreen.gameObject, statsScreen.gameObject };
        }
        else
        {
            pages = new GameObject[] { abilitiesPage, badgesLeftScreen.gameObject, statsScreen.gameObject };
        }
        // The grid must be laid out before SetPage, which reads each page's localPosition to find
        // its offset.
        pageParent.GetComponent<UIGrid>().Reposition();
        
        base.OnEnable();
        
        // SetPage does nothing if currentPage is already 0 from an earlier visit.
        SetPage(0);


	}

    public override void BrowseRight()
    {
        SetPage(currentPage + 1);
    }

    public override void BrowseLeft()
    {
        SetPage(currentPage - 1);
    }

    public void SetPage(int page)
    {
        // Out-of-range pages clamp to the ends, so BrowseRight on the last page and BrowseLeft on
        // the first change nothing.
        page = Mathf.Clamp(page, 0, pages.Length-1);

        if(page != currentPage)
        {
            pages[page].SetActive(true);

            currentPage = page;
            // The parent moves by the negated page position so that the page sits at the origin. A
            // page at x 800 gives a target x of -800.
            currentPageOffset = -pages[page].transform.localPosition;
			desiredOffset = currentPageOffset;

            btn_Next.SetActive(page < pages.Length-1);
            btn_Prev.SetActive(page > 0);

            if (page == 0)
            {
                NGUIManager.SetSelectedObject(abilitiesList.gameObject);
            }
            else
            {
                // Pages after the first must handle a SelectListObject message, because
                // SendMessage with default options reports an error when no receiver exists.
                pages[page].SendMessage("SelectListObject");
            }
        }
    }


	/// <summary>
	/// Rebuilds the ability list one frame later instead of at once.
	/// </summary>
	IEnumerator UpdateAbilities_Deferred()
	{
		// wait for lists to populate, or something
		yield return null;
	
		UpdateAbilitiesList();
	}

	/// <summary>
	/// Drag offsets are measured from the chosen page's resting offset and do not add up across
	/// calls. Update then eases toward the result.
	/// </summary>
	public void UpdateOffset(Vector3 offset)
	{
		currentPageOffset = desiredOffset + offset;
	}
		
	/// <summary>
	/// Rebuilds the slot icons, the ability rows and abilityListLookup from the stats, and keeps
	/// the selected row by its child index.
	/// </summary>
	void UpdateAbilitiesList()
	{
	
		int listSelectedIndex = -1;
		
		// Records which row was selected, so the same child index can be selected again after
		// SetListData replaces the data.
		for(int listItemChild = 0; listItemChild < abilitiesList.transform.childCount; ++listItemChild)
		{
			GameObject child = abilitiesList.transform.GetChild(listItemChild).gameObject;
			
			if(NGUIManager.SelectedObject() == child)
			{
				listSelectedIndex = listItemChild;
				// Maintain inner list selection
				break;
			}
		}
	
		List<System.Collections.Hashtable> data = new List<System.Collections.Hashtable>();

		if (GameState.Instance())
		{
			PlayerStats statsLogic		= GameState.Instance().mStatsLogic;
			PlayerCurrentStats stats	= GameState.Instance().mStats;
	
			// update slot icons
			UpdateAbilitySlotIcon(0, null, statsLogic.IsItemUnlocked(stats, ItemID.Ability_Magnet));
			
			UpdateAbilitySlotIcon(1, null, statsLogic.IsItemUnlocked(stats, ItemID.Item_AbilitySlot2));
			UpdateAbilitySlotIcon(2, null, statsLogic.IsItemUnlocked(stats, ItemID.Item_AbilitySlot3));
			

			// clear out lookup table
			abilityListLookup.Clear();
			
			int currentAbility = 0;
			
			for (int i = 0; i < statsLogic.mAbilityDefs.Length; i++)
			{
				PlayerAbility currentAbilityDef		= statsLogic.mAbilityDefs[i];
				int idx 							= i;
				int replacementIdx					= statsLogic.GetReplacementAbilityIdx(currentAbilityDef, stats);
				bool usesReplacement				= false;
				bool isHidden						= false;

				// A definition that has a replacement is shown as that replacement, and its row
				// maps to the replacement's index. A definition with no replacement is hidden when
				// its own ReplaceItem is set. Example: def 0 returns replacement 2, and def 2 has
				// ReplaceItem set and no replacement of its own. Row 0 then maps to 2, and def 2
				// gets no row of its own.
				if(replacementIdx != -1)
				{
					usesReplacement 			= true;

					idx							= replacementIdx;
					currentAbilityDef			= statsLogic.mAbilityDefs[idx];
				}
				else
				{
					isHidden					= !(currentAbilityDef.ReplaceItem == ItemID.Undefined);
				}
				
				bool unlocked = statsLogic.IsItemUnlocked(stats, currentAbilityDef.Item);
				
				string abilityName			= "LOCKED";
				string abilityDesc			= "";
				string abilityIconName		= "locked-ability";
				
				ItemUnlock unlock			= statsLogic.GetItemUnlock(currentAbilityDef.Item);
				
				// A row shows LOCKED with the locked icon unless the item is unlocked and has an
				// unlock entry.
				if (unlock != null && unlocked)
				{
					abilityName				= currentAbilityDef.Name;
					abilityDesc				= currentAbilityDef.Description;
					abilityIconName			= currentAbilityDef.SpriteName;
				}

				bool isListed				= usesReplacement || !isHidden;

				if(isListed)
				{
					// A locked ability that is assigned to a slot puts the locked icon in that
					// slot.
					int assignedAbilitySlot = PlayerAssignedAbilitySlot(statsLogic, stats, idx);

					if(assignedAbilitySlot >= 0)
					{
						// apply special overlay to ability slot
						UpdateAbilitySlotIcon(assignedAbilitySlot, abilityIconName, true);
					}


					System.Collections.Hashtable abilityData = new System.Collections.Hashtable();

					abilityData["name"] = abilityName;
					abilityData["description"] = abilityDesc;
					abilityData["icon"] = abilityIconName;
					abilityData["overlay"] = assignedAbilitySlot >= 0;

					data.Add(abilityData);

					// Row numbers count only listed definitions, so row 1 can map to definition 3
					// when earlier definitions are hidden.
					abilityListLookup.Add(currentAbility, idx);

					currentAbility++;
				}
			}
		}
		else
		{
			// debug stuff
			System.Collections.Hashtable abilityData1 = new System.Collections.Hashtable();
			abilityData1["name"] = "Attachment 1";
			abilityData1["description"] = "Attachment 1 description. Isn't this awesome?!";
			abilityData1["icon"] = "battery-ability";
			abilityData1["overlay"] = true;

			System.Collections.Hashtable abilityData2 = new System.Collections.Hashtable();
			abilityData2["name"] = "Attachment 2";
			abilityData2["description"] = "Attachment 2 description. Isn't this awesome?!";
			abilityData2["icon"] = "mag-ability";
			abilityData2["overlay"] = false;

			data.Add(abilityData1);
			data.Add(abilityData2);
		}

		abilitiesList.SetListData(data);		
	
		if(listSelectedIndex >= 0)
		{
			NGUIManager.SetSelectedObject(abilitiesList.transform.GetChild(listSelectedIndex).gameObject);
		}
	}


	/// <summary>
	/// Shows the named icon, or the none sprite when iconName is null, and shows or hides the slot.
	/// slotIdx must be 0 to 2.
	/// </summary>
	void UpdateAbilitySlotIcon(int slotIdx, string iconName, bool slotActive)
	{
		GameObject	abilitySlot = abilitySlots[slotIdx];

		// icon
		GameObject icon = abilitySlot.transform.FindChild("icon").gameObject;

		if (iconName != null)
		{
			icon.GetComponent<UISprite>().spriteName = iconName;
		}
		else
		{
			icon.GetComponent<UISprite>().spriteName = "none";
		}

		// active check
		abilitySlot.SetActive(slotActive);
	}


	void onClickAssignAbility(GameObject obj)
	{
		// The clicked row's object name is its row number, which abilityListLookup maps to a
		// definition index. Numbers outside the lookup are ignored, and a name that is not a
		// number makes int.Parse throw.
		int idx = int.Parse(obj.name);

		if(abilityListLookup == null)
		{
			return;
		}

		if(idx < 0 || idx > abilityListLookup.Count - 1)
		{
			return;
		}

		int actualIdx			= abilityListLookup[idx];

		if (GameState.Instance())
		{
			PlayerStats statsLogic	= GameState.Instance().mStatsLogic;
			PlayerCurrentStats stats	= GameState.Instance().mStats;
		
			PlayerAbility ability	= statsLogic.mAbilityDefs[actualIdx];
	
			// cannot assign an ability that is not unlocked
			if (statsLogic.IsItemUnlocked(stats, ability.Item))
			{
				// see if ability assigned
				int abilityAssigned = PlayerAssignedAbilitySlot(statsLogic, stats, actualIdx);

				if(Debug.isDebugBuild)
				{
					Debug.Log("assigned slot: " + abilityAssigned);
				}

				// unassign ability
				if (abilityAssigned != -1)
				{
					// An assigned ability is removed from the slot it holds, and an unassigned one
					// is placed by AutoAssignAbility, so each click toggles it.
					statsLogic.SetAbilityActive(stats, actualIdx, abilityAssigned, false);
				}
				// assign ability
				else
				{
					statsLogic.AutoAssignAbility(stats, actualIdx);
				}

				// Update the ui

				UpdateAbilitiesList();

			}
		}
	}

	/// <summary>
	/// Returns the first of the three slots that holds abilityIndex, or -1 when none does.
	/// </summary>
	int PlayerAssignedAbilitySlot(PlayerStats statsLogic, PlayerCurrentStats stats, int abilityIndex)
	{
		int	retVal	= -1;

		for (int i = 0; i < 3; ++i)
		{
			if (stats.mAssignedAbilities[i] == abilityIndex)
			{
				retVal = i;
				break;
			}
		}

		return retVal;
	}
	
	
	public override void OnScreenExit()
	{
		base.OnScreenExit();

		// save data since we change abilities here
		if (Game())
		{
			// Abilities changed on this screen are written to disk here.
			Game().mStatsLogic.SaveToDisk(GameState.Instance().mStats, false);
			if(Game().spawnManager)
			{
				Game().spawnManager.NotifyAbilitiesChanged();
			}
		}
	
		NGUIManager.Instance().OnPlayerPanelExit();
	}
}
