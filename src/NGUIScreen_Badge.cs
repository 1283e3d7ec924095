/*
 * Drives a badge screen for one wing. It lists every ItemID whose enum name contains "Decal",
 * showing unlocked ones with their own name and texture and the rest as locked, and lets a click
 * assign or clear that decal on the wing. Init reads the two projector materials once and sets
 * them from the player's stored leftDecal and rightDecal, where -1 means the default texture.
 * isRightWing picks which stored field and material a click changes. After each click the list is
 * rebuilt so the overlay mark follows the current pick, and the NGUIManager selection is put back
 * by child index.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class NGUIScreen_Badge : MonoBehaviour {

    GameObject decalTemplateObj;
	public NGUI_ListPopulator availableBadgeList;
    public Projector leftWing;
    public Projector rightWing;
    Material leftWingMat;
    Material rightWingMat;

    public bool isRightWing = false;
    public Texture lockedTexture;
    public Texture defaultTexture;

    bool initialized = false;

    /// <summary>
    /// Row click handlers parse the clicked GameObject's name as an index into this list.
    /// </summary>
    List<ItemID> decalList = new List<ItemID>();

	// Use this for initialization
	void Start () {
        Init();
	}

    public void Init() {
        // Guard so materials and decalList are filled only once; repeated Init calls would
        // otherwise append duplicate decal IDs.
        if(!initialized) {
            initialized = true;
            leftWingMat = leftWing.material;
            rightWingMat = rightWing.material;
            if(GameState.Instance()) {
                //initialize wings to current unlocked decals
                PlayerCurrentStats current = GameState.Instance().mStats;
                SetDecalToMaterial(leftWingMat, GetTextureFromInt(current.leftDecal));
                SetDecalToMaterial(rightWingMat, GetTextureFromInt(current.rightDecal));
            }

            string[] names = Enum.GetNames(typeof(ItemID));
            for (int i = 0; i < names.Length; i++) {
                if (names[i].Contains("Decal")) {
                    // Casts the name's position to ItemID, so the fourth enum name gives value 3.
                    decalList.Add((ItemID)i);
                }
            }
        }

        //Show/Hide features based on feature unlocks

        //right wing
        GameState gs = GameState.Instance();
        if (gs) {
            // The left-wing screen is always shown, but the right-wing one only once
            // Feature_BadgeArea2 is unlocked. This check runs on every Init call, not just the
            // first.
            bool showArea = (isRightWing == false) || gs.mStatsLogic.IsItemUnlocked(gs.mStats, ItemID.Feature_BadgeArea2);

            gameObject.SetActive(showArea);
        }
    }

    public void SelectListObject() {
        NGUIManager.SetSelectedObject(availableBadgeList.gameObject);
    }

	void OnEnable(){
        // OnEnable can run before Start, so Init is also triggered from here.
        if (!initialized) { Init(); }
		UpdateDecalList();
	}

	void Update () {
	}

	void UpdateDecalList(){
        if (availableBadgeList == null) {
            Debug.LogError("availableBadgeList was null!");
            return;
        }
        // Stays -1 when no row of the list is currently selected.
        int selectedIndex = -1;
        for (int i = 0; i < availableBadgeList.transform.childCount; ++i) {
            if (NGUIManager.SelectedObject() == availableBadgeList.transform.GetChild(i).gameObject) {
                selectedIndex = i;
                break;
            }
        }

        if(GameState.Instance()) {
            List<Hashtable> decalListHash = new List<Hashtable>();

            PlayerStats statsLogic = GameState.Instance().mStatsLogic;
            PlayerCurrentStats stats = GameState.Instance().mStats;

            //fill with unlocked decals
            for (int i = 0; i < decalList.Count; ++i ) {
                Hashtable decalData = new Hashtable();

                ItemID decalID = decalList[i];
                ItemUnlock unlock = statsLogic.GetItemUnlock(decalID);

                // Decals without an unlock entry get no row at all.
                if(unlock != null) {
                    string decalName = "LOCKED";
                    Texture decalTexture = lockedTexture;
                    if (statsLogic.IsDecalUnlocked(stats, decalID)) {
                        decalName = unlock.mItemName;
                        decalTexture = unlock.mItemTexture;
                    }

                    bool isSelected = false;
                    if (isRightWing) {
                        // Marks the row whose ID equals the decal stored for the wing this screen
                        // edits.
                        isSelected = ((int)unlock.mItemID) == stats.rightDecal;
                    }
                    else {
                        isSelected = ((int)unlock.mItemID) == stats.leftDecal;
                    }

                    decalData["overlay"] = isSelected;
                    decalData["name"] = decalName;
                    decalData["icon"] = decalTexture;
                    // Locked rows get no OnClick, so only unlocked decals can be assigned.
                    if (statsLogic.IsDecalUnlocked(stats, decalID)) {
                        decalData["OnClick"] = new UIEventListener.VoidDelegate(onClickAssignDecal);
                    }

                    decalListHash.Add(decalData);
                }
            }

            availableBadgeList.SetListData(decalListHash);
            availableBadgeList.SetupKeys();
            availableBadgeList.GetComponent<UIGrid>().Reposition();

            if (selectedIndex >= 0) {
                // Restores selection to the same row index after the list is rebuilt.
                NGUIManager.SetSelectedObject(availableBadgeList.transform.GetChild(selectedIndex).gameObject);
            }
        }
	}

	public void SetDecalAssignTab(bool isRight){
        isRightWing = isRight;
    }

	void onClickAssignDecal(GameObject gobj){
        PlayerStats statsLogic = GameState.Instance().mStatsLogic;
        PlayerCurrentStats stats = GameState.Instance().mStats;

        ItemID itemID = decalList[int.Parse(gobj.name)];
        ItemUnlock unlock = statsLogic.GetItemUnlock(itemID);

        // Clicking the decal already on the wing clears it. For example, if rightDecal is 5 and
        // the clicked item is 5, the material gets defaultTexture and rightDecal becomes -1. Any
        // other item replaces it.
        if(isRightWing) {
            if(stats.rightDecal == (int)unlock.mItemID) {
                SetDecalToMaterial(rightWingMat, defaultTexture);
                stats.rightDecal = -1;
            }
            else {
                SetDecalToMaterial(rightWingMat, unlock.mItemTexture);
                stats.rightDecal = (int)unlock.mItemID;
            }
        }
        else {
            if(stats.leftDecal == (int)unlock.mItemID) {
                SetDecalToMaterial(leftWingMat, defaultTexture);
                stats.leftDecal = -1;
            }
            else {
                SetDecalToMaterial(leftWingMat, unlock.mItemTexture);
                stats.leftDecal = (int)unlock.mItemID;
            }
        }
        
        // Rebuild so the overlay flags match the new assignment.
        UpdateDecalList();
	}

    public static void SetDecalToMaterial(Material mat, Texture tex) {
        // The projector's shader reads the decal from its _ShadowTex property.
        mat.SetTexture("_ShadowTex", tex);
    }

    /// <summary>
    /// Turns a stored decal value into a texture. -1 gives defaultTexture, while an ID with no
    /// unlock entry, or a missing GameState, gives null.
    /// </summary>
    Texture GetTextureFromInt(int decalIndex) {
        if(decalIndex == -1) {
            return defaultTexture;
        }
        if(GameState.Instance()) {
            PlayerStats statsLogic = GameState.Instance().mStatsLogic;
            ItemUnlock unlock = statsLogic.GetItemUnlock((ItemID)decalIndex);
            if(unlock == null) {
                return null;
            }
            return unlock.mItemTexture;
        }
        return null;
    }
}
