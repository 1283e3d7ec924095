/*
 * Tracks player progression: lifetime and per-round stat counters, XP and levels, item unlocks
 * earned by level, three objective slots and three ability slots. Everything lives in a
 * PlayerCurrentStats object that the PlayerStats component reads and changes; the component itself
 * holds the designer-set tables for levels, objectives, items and abilities. InitializeStats must
 * run first: it sizes the arrays, builds the shared item lookup and then loads through
 * SerializeStats, which both saves and loads by passing fields by reference. During play,
 * UpdateStat feeds counters into the assigned objectives, and completed objectives add pending XP.
 * That XP is later committed by CommitXPAndCheckLevelUp, and DoLevelup then applies the unlocks
 * and raises the level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlayerObjective
{
    /// <summary>
    /// Stat that this objective watches; it is also used as the index into the stat arrays.
    /// </summary>
    public PlayerStatType mType;
    /// <summary>
    /// When true, progress is the total kept for the objective's slot in mCurrentObjectiveTotals,
    /// which can build up across rounds. When false, only the current round's stat counts.
    /// </summary>
    public bool mIsCounterValue;
    public int mValue;
    /// <summary>
    /// XP added to mCurrentRoundPendingXP when the objective completes. FindValidObjectiveIndex
    /// also compares it with the slot number when it weights candidates.
    /// </summary>
    public int mXPReward = 100;
    
    public PlayerObjective(){}
}

[Serializable]
public class RandomObjectiveParms
{
    public PlayerStatType type;
    public int minVal;
    public int maxVal;
    public RandomObjectiveParms(){}
}

[Serializable]
public class RandomObjectiveCollection
{
    public RandomObjectiveParms[] mParms;
    public RandomObjectiveCollection(){}
}

[Serializable]
public class PlayerAbility
{
	/// <summary>
	/// Ability definition. Item is the unlockable that grants it, and ReplaceItem names an older
	/// ability item that this one supersedes in CheckUpgradeAbilities.
	/// </summary>
	public string SpriteName;
	public ItemID Item;
	public ItemID ReplaceItem;
	
	public string Description
	{
		get
		{
			// The localisation key is built from the enum member's name, so with Item ==
			// ItemID.Ability_Magnet the key is "player_Ability_Magnet_desc".
			return StringManager.GetString("player_" + Item + "_desc");
		}
	}
	
	public string Name
	{
		get
		{
			return StringManager.GetString("player_" + Item);
		}
	}
}

[Serializable]
public class ItemUnlock
{
	/// <summary>
	/// Display name and description are looked up under the ItemID name as key, the description
	/// with a "_desc" suffix.
	/// </summary>
	public string mItemName
	{
		get
		{
			return StringManager.GetString(mItemID.ToString());
		}
	}
	
	public string mItemDesc
	{
		get
		{
			return StringManager.GetString(mItemID.ToString() + "_desc");
		}
	}
	
	public ItemID mItemID;
	public Texture mItemTexture;
}

[Serializable]
public class PlayerLevelDefinition
{
    //Level N -> N + 1 requires X amount of XP
    public int requiredXP = 3;
    
    //On reaching this level, you unlock any of the items in this setting.
    public ItemID[] mUnlocks;
}

[Serializable]
public class PlayerCurrentStats
{
    //game stats
    public int Level = 1;
    /// <summary>
    /// XP gathered since the last level-up. CheckLevelup subtracts the next level's requirement
    /// from it and keeps any remainder.
    /// </summary>
    public int mXpTowardsNextLevel = 0;
    
    /// <summary>
    /// Lifetime counters indexed by (int)PlayerStatType, sized to the enum's length in
    /// InitializeStats. Index 0 is never saved or loaded.
    /// </summary>
    public long[] mStatsTotals;
    
    //Current Assigned Abilities
    public int[] mAssignedAbilities = new int[3];
    
    //Current Decal Assignments
    public int leftDecal = -1;
    /// <summary>
    /// Decal choices, where -1 means none. ValidateDecalAssignments clears each one while its badge
    /// area item is locked.
    /// </summary>
    public int rightDecal = -1;
    
    //Current Assigned Objectives (Index into current level's array of objectives)
    public int[] mCurrentObjectives = new int[3];
    /// <summary>
    /// Per-slot progress for counter objectives, parallel to mCurrentObjectives. Each slot holds an
    /// index into mAllObjectives, with -1 meaning empty.
    /// </summary>
    public long[] mCurrentObjectiveTotals;
    
    //If we leveled up during the course of a round, we need to delay displaying the level up screen
    //until after we display the game over screen.
    public bool mPendingLevelup = false;
    
    //Objective State (Completed / not completed)
    public bool[] mObjectiveStates;
    
    //Are items unlocked?
    public bool[] mUnlockedItems;
	/// <summary>
	/// Set to today's date seed at the end of InitializeStats, after the saved value has been
	/// loaded.
	/// </summary>
	public int mSaveDateCode = -1;
    
    //Changes applied during gameplay until finalized.
    public int mCurrentRoundPendingXP = 0;
    /// <summary>
    /// Per-round counters with the same indexing as mStatsTotals; ResetRound zeroes them.
    /// </summary>
    public long[] mCurrentRoundStats;
    
    /// <summary>
    /// Set by a collision and cleared when a region is cleared. If it is still false when a region
    /// clears, that region counts as collision-free.
    /// </summary>
    public bool bCollidedThisRegion = false;
}

public class PlayerStats : MonoBehaviour
{
    /// <summary>
    /// Platform stat keys that SetStat sends for matching stat types. LEVEL is sent on each
    /// level-up.
    /// </summary>
    public const string TRIS_AIR_RUN = "TRIS_AIR_RUN";
    public const string REGIONS_NO_COLLISIONS = "PERFECT_RUN";
    public const string WORLD_PORTALS = "PORTALS";
    public const string CLOUDS_TOUCHED = "CLOUDS_RUN";
    public const string REGIONS_CLEARED_APOC = "APOCALYPSE";
    public const string POINTS_RUN = "POINTS_RUN";
	public const string LEVEL = "FURTHEST";
    
    public static string STATNAME_OBJECTIVE_PROGRESS = "objective_progress_";
    public static string STATNAME_OBJECTIVE_SLOT = "objective_slot_";
    public static string STATNAME_LEVEL = "Stats.Level";
    public static string STATNAME_XP_TO_NEXT_LEVEL = "Stats.XPTowardsNext";
    
    /// <summary>
    /// Designer-set tables. mLevelDefs[i] holds the unlocks granted and the XP needed when moving
    /// from level i+1 to level i+2.
    /// </summary>
    public PlayerLevelDefinition[] mLevelDefs;
    public PlayerObjective[] mAllObjectives;
    public ItemUnlock[] mItemDefs;
    public PlayerAbility[] mAbilityDefs;
    
    public static PlayerObjective[] mDailyObjectives;
    
    /// <summary>
    /// Maps (int)ItemID to an index in mItemDefs, with -1 for items that have no definition. It is
    /// static, so it is built once and shared by every instance; until InitItemLookup runs, item
    /// lookups report nothing as unlocked.
    /// </summary>
    private static int[] mItemLookup = null;
    /// <summary>
    /// Length of PlayerStatType, set in InitializeStats. ResetRound clears this many round
    /// counters, so it clears nothing before initialization.
    /// </summary>
    private int numStats = 0;
    
    private void InitItemLookup()
    {
        if(mItemLookup == null)
        {
            // Every entry starts at -1, so enum values that have no matching definition stay
            // unresolved. A definition whose ID falls outside the enum range is logged and
            // skipped.
            mItemLookup = new int[Enum.GetValues(typeof(ItemID)).Length];
            for(int i = 0; i < mItemLookup.Length; i++)
            {
                mItemLookup[i] = -1;
            }
            
            for(int i = 0; i < mItemDefs.Length; i++)
            {
                int index = (int)mItemDefs[i].mItemID;
                if(index >= 0 && index < mItemLookup.Length)
                {
                    // If two definitions share an ID, the later one wins.
                    mItemLookup[index] = i;
                }
                else
                {
                    Debug.LogError("Error: Item lookup tried to access invalid item index: " + index);
                }
            }
        }
    }
    
    public ItemUnlock GetItemUnlock(ItemID id)
    {
        // Returns null until the lookup is built, so every unlock check fails before
        // InitializeStats runs.
        if(mItemLookup == null)
            return null;
        int myIdx = mItemLookup[(int)id];
        if(myIdx >= 0)
        {
            return mItemDefs[myIdx];
        }
        return null;
    }
    
    public bool IsDecalUnlocked(PlayerCurrentStats stats, ItemID itemID)
    {
        return IsItemUnlocked(stats, itemID);
    }
    
    public bool IsItemUnlocked(PlayerCurrentStats stats, ItemID itemID)
    {
        ItemUnlock unlock = GetItemUnlock(itemID);
        
        // An item counts as unlocked only if it has an ItemUnlock definition and its flag is set
        // in mUnlockedItems.
        return unlock != null && stats.mUnlockedItems[(int)itemID];
    }
	
	//Mange the active powerups the player has assigned
	//Defines whether an ability is active or not. Will deactivate if not currently unlocked.
	public bool IsAbilityActive(PlayerCurrentStats stats, ItemID abilityID)
	{
		// A locked ability is reported inactive even when it is still assigned to a slot.
		if(!IsItemUnlocked(stats, abilityID))
		{
			return false;
		}
		
        for(int i = 0; i < stats.mAssignedAbilities.Length; i++)
        {
            // Slots hold indexes into mAbilityDefs, with -1 marking an empty slot.
            if(stats.mAssignedAbilities[i] != -1 &&  mAbilityDefs[stats.mAssignedAbilities[i]].Item == abilityID)
                return true;
        }
		return false;
	}
	
    //fills the next empty ability slot.
	public bool AutoAssignAbility(PlayerCurrentStats stats, int abilityIdx)
	{
        // Usable slots grow from 1 to 3 with the slot items; a later check raises the count, so
        // AbilitySlot3 alone gives 3.
        int numSlots = 1;
        if(IsItemUnlocked(stats, ItemID.Item_AbilitySlot2))
            numSlots = 2;
        if(IsItemUnlocked(stats, ItemID.Item_AbilitySlot3))
            numSlots = 3;
            
        // If every usable slot is full, the last usable slot is overwritten. For example, with two
        // slots both filled, fillSlot stays 1 and that ability is replaced.
        int fillSlot = numSlots - 1;
        
        for(int i = 0; i < numSlots; i++)
        {
            if(stats.mAssignedAbilities[i] == -1)
            {
                Debug.Log("slot was empty: " + i);
                fillSlot = i;
                break;
            }
        }
        
        SetAbilityActive(stats, abilityIdx, fillSlot, true);
        
		return true;
	}
    
    public int UnlockedAbilities(PlayerCurrentStats stats)
    {
        // Counts the ability slots the player can use. The magnet ability stands in for the first
        // slot, so the result is 0 until it is unlocked.
        if(IsItemUnlocked(stats, ItemID.Item_AbilitySlot3))
            return 3;
        if(IsItemUnlocked(stats, ItemID.Item_AbilitySlot2))
            return 2;
        if(IsItemUnlocked(stats, ItemID.Ability_Magnet))
            return 1;
        return 0;
    }

    public void SetAbilityActive(PlayerCurrentStats stats, int abilityIdx, int slotIdx, bool active)
	{	
	    // Passing false clears the slot to -1 whatever abilityIdx says.
	    if(active)
		{
		    stats.mAssignedAbilities[slotIdx] = abilityIdx;
		}
		else
		{
		    stats.mAssignedAbilities[slotIdx] = -1;
		}
	}
	
    public  bool PlayerHasAttachments(PlayerCurrentStats stats)
    {
        bool hasAbilities = false;
        // True as soon as any slot, usable or not, holds something other than -1.
        foreach(int ability in stats.mAssignedAbilities)
        {
            if(ability  != -1)
            {
                hasAbilities = true;
                break;
            }
        }
        return hasAbilities;
    }
	
    //Level/objective functions
    int TierIndex(PlayerCurrentStats stats)
    {
        // Turns the 1-based level into a 0-based index into mLevelDefs; Level 1 maps to
        // mLevelDefs[0].
        return stats.Level - 1;
    }
    
    public bool IsMaxLevel(PlayerCurrentStats stats)
    {
        // The cap is fixed at 25, not taken from the length of mLevelDefs.
        return stats.Level == GetMaxLevel();
    }
    
    public static int GetMaxLevel()
    {
        return 25;
    }
    
    //Save
    public void SaveToDisk(PlayerCurrentStats stats, bool saveOnline = true) {
        // Writes the fields into SaveGame first and then asks SaveGame to persist them.
        SerializeStats(stats, true);
        SaveGame.Save(false, saveOnline);
    }
	
    public void Load(PlayerCurrentStats stats)
    {
        SerializeStats(stats, false);
    }
	
	public void RegisterSaveKeys(List<SaveKeySignature> keys)
	{
		// Declares every key that SerializeStats reads or writes, with its default value and
		// update rule. The names must match the strings used there, or loads fall back to
		// defaults.
		int level = 1;
		
		keys.Add(new SaveKeySignature() { key = STATNAME_LEVEL, defaultVal = level, updateType = SaveUpdateType.Greater});
		keys.Add(new SaveKeySignature() { key = STATNAME_XP_TO_NEXT_LEVEL, updateType = SaveUpdateType.Greater});
		keys.Add(new SaveKeySignature() { key = "datecode", updateType = SaveUpdateType.Greater });
		keys.Add(new SaveKeySignature(){ key = "leftDecal", defaultVal = -1});
		keys.Add(new SaveKeySignature(){ key = "rightDecal", defaultVal = -1});
		// Three slots each for abilities, objective indexes and objective progress, matching the
		// fixed three-element arrays in PlayerCurrentStats.
		for(int x = 0; x < 3; x++)
		{
			keys.Add(new SaveKeySignature(){ key = "ability_slot_" + x, defaultVal = -1});
			keys.Add(new SaveKeySignature(){ key = STATNAME_OBJECTIVE_SLOT + x, defaultVal = -1, updateType = SaveUpdateType.Greater});
			keys.Add(new SaveKeySignature(){ key = STATNAME_OBJECTIVE_PROGRESS + x, type = SaveKeyType.Long, defaultVal = (long)0, updateType = SaveUpdateType.Greater});
		}
		
        string[] statNames = Enum.GetNames(typeof(PlayerStatType));
        // Starts at 1, so the first PlayerStatType member gets no key; SerializeStats skips the
        // same index.
        for(int i = 1; i < statNames.Length; i++)
        {
            keys.Add(new SaveKeySignature(){key = statNames[i], type = SaveKeyType.Long, updateType = SaveUpdateType.Greater});
        }
		
		//Unlock State		
		for(int i = 0; i < mAllObjectives.Length; i++)
		{
			// One completion flag for each entry in mAllObjectives, keyed by its position in that
			// array.
			keys.Add(new SaveKeySignature(){key = "ObjectiveState_" + i, updateType = SaveUpdateType.Greater});
		}
	}
	
    bool SerializeStats(PlayerCurrentStats stats, bool save)
    {
        // Level is handled first because loading must clamp it and rebuild unlocks before any
        // unlock check below. Abilities, objective filtering and decals all depend on
        // mUnlockedItems.
        SaveGame.SerializeItem(ref stats.Level, PlayerStats.STATNAME_LEVEL, save, 1);
        SaveGame.SerializeItem(ref stats.mXpTowardsNextLevel, PlayerStats.STATNAME_XP_TO_NEXT_LEVEL, save, 0);
		
        if(!save)
        {
            //Fix up the loaded stats to clamp to the actual ranges.
            int maxLevel = GetMaxLevel();
            if(stats.Level > maxLevel)
            {
                Debug.Log("Level exceeded the max!");
                stats.Level = maxLevel;
            }
            
            // Unlocks are not saved; they are rebuilt from the level on every load.
            AutoUnlockItemsFromLevel(stats);
        }
        
        //Stat totals
        string[] statNames = Enum.GetNames(typeof(PlayerStatType));
        // If the enum no longer matches the allocated array, the function returns false before
        // touching abilities, objectives or decals.
        if(statNames.Length != stats.mStatsTotals.Length)
        {
            Debug.LogError("Error trying to serialize player stats!");
            return false;
        }
        
        for(int i = 1; i < statNames.Length; i++)
        {
            SaveGame.SerializeItem(ref stats.mStatsTotals[i], statNames[i], save, 0);
        }
		
        //Abilities
        for(int i = 0; i < stats.mAssignedAbilities.Length; i++)
        {
            SaveGame.SerializeItem(ref stats.mAssignedAbilities[i], "ability_slot_" + i, save, -1);
        }
		
		//Check if player has outdated abilities and upgrade their status.
        if(!save)
        {
            // Assigned abilities are loaded before this call, so the upgrade applies to the saved
            // choice.
            CheckUpgradeAbilities(stats);
        }
        
        //Objectives
        if(!save)
        {
            // Slots are cleared before loading so that the default computed for each slot only
            // counts objectives already loaded into earlier slots, not stale values.
            for(int i = 0; i < stats.mCurrentObjectives.Length; i++)
            {
                stats.mCurrentObjectives[i] = -1;
            }
        }
        
        for(int i = 0; i < stats.mObjectiveStates.Length; i++)
        {
            // Completion flags are stored as 0 or 1 ints and converted back to bool on load.
            int state = stats.mObjectiveStates[i] ? 1 : 0;
            SaveGame.SerializeItem(ref state, "ObjectiveState_" + i, save, 0);
            
            if(!save)
            {
                stats.mObjectiveStates[i] = state == 1;
            }
        }
        
        for(int i = 0; i < stats.mCurrentObjectives.Length; i++)
        {
            // The default is only used when no saved value exists. It is computed on save too,
            // where it has no effect.
            int defaultVal = FindValidObjectiveIndex(stats, i);
            SaveGame.SerializeItem(ref stats.mCurrentObjectives[i], STATNAME_OBJECTIVE_SLOT + i, save, defaultVal);
            SaveGame.SerializeItem(ref stats.mCurrentObjectiveTotals[i], STATNAME_OBJECTIVE_PROGRESS + i, save, 0);
            
            // A loaded objective that is already complete or needs a locked item is replaced and
            // its progress reset. ignoreAssigned is true because the slot itself already holds
            // that index.
            if(!save && stats.mCurrentObjectives[i] > -1 && !ValidateObjective(stats, stats.mCurrentObjectives[i], true))
            {
                Debug.Log("Attempting to fix broken objective. Objective index:" + stats.mCurrentObjectives[i]);
                stats.mCurrentObjectives[i] = FindValidObjectiveIndex(stats, i);
                stats.mCurrentObjectiveTotals[i] = 0;
            }
            
        }
        if(!save)
        {
            // Any slot still empty after loading, including one where no valid objective was
            // found, gets a fresh pick.
            for(int i = 0; i < stats.mCurrentObjectives.Length; i++)
            {
                if(stats.mCurrentObjectives[i] == -1)
                {
                    AssignObjectiveForSlot(i, stats);
                }
            }
        }
            
        SaveGame.SerializeItem(ref stats.mSaveDateCode, "datecode", save, -1);
        SaveGame.SerializeItem(ref stats.leftDecal, "leftDecal", save, -1);
        SaveGame.SerializeItem(ref stats.rightDecal, "rightDecal", save, -1);
        
        ValidateDecalAssignments(stats);
        
        return true;
    }
    
    public void ValidateDecalAssignments(PlayerCurrentStats stats)
    {
        // Decals are cleared when their badge area is locked; this runs after both load and save.
        if(!IsItemUnlocked(stats, ItemID.Feature_BadgeArea1))
            stats.leftDecal = -1;
        if(!IsItemUnlocked(stats, ItemID.Feature_BadgeArea2))
            stats.rightDecal = -1;
    }
    
    //Abilities
    
    public int GetReplacementAbilityIdx(PlayerAbility a, PlayerCurrentStats stats)
    {
        for(int i = 0; i < mAbilityDefs.Length; i++)
        {
            // Returns the first definition that supersedes ability a and whose own item is
            // unlocked, or -1 if there is none.
            if(mAbilityDefs[i].ReplaceItem == a.Item && IsItemUnlocked(stats, mAbilityDefs[i].Item))
            {
                return i;
            }
        }
        return -1;
    }
    
    public void CheckUpgradeAbilities(PlayerCurrentStats stats)
    {
        // Each assigned slot moves at most one step along a replacement chain per call.
        for(int i = 0; i < stats.mAssignedAbilities.Length; i++)
        {
            if(stats.mAssignedAbilities[i] != -1)
            {
                int repl = GetReplacementAbilityIdx(mAbilityDefs[stats.mAssignedAbilities[i]], stats);
                if(repl >= 0)
                {
                    stats.mAssignedAbilities[i] = repl;
                }
            }
        }
    }
    
    public int GetLevelToUnlockItem(ItemID item)
    {
        for(int i = 0; i < mLevelDefs.Length; i++)
        {
            PlayerLevelDefinition def = mLevelDefs[i];
            for(int j = 0; j < def.mUnlocks.Length; j++)
            {
                if(def.mUnlocks[j] == item)
                {
                    // Definition index i is reached at level i+2, matching
                    // AutoUnlockItemsFromLevel. Items in mLevelDefs[0] unlock at level 2, and -1
                    // means no level unlocks the item.
                    return (i + 2);
                }
            }
        }
        return -1;
    }
    
    public void AutoUnlockItemsFromLevel(PlayerCurrentStats stats)
    {
        // Replaces the whole flag array. It is sized from mItemLookup, so InitItemLookup must have
        // run; unlocks not granted by a level definition are lost.
        stats.mUnlockedItems = new bool[mItemLookup.Length];
    //Cycle through the level defs, and unlock hte first (Level - 1)
        for(int i = 0; i < (stats.Level - 1); i++)
        {
            // Applies the unlocks of definitions 0 through Level-2; for example, Level 3 applies
            // definitions 0 and 1.
            for(int j = 0; j < mLevelDefs[i].mUnlocks.Length; j++)
            {
                int index = (int)mLevelDefs[i].mUnlocks[j];
                stats.mUnlockedItems[index] = true;
            }
        }
    }
    
    public void InitializeStats(PlayerCurrentStats stats) {
        Debug.Log("initializing stats...");
        // Sets the array sizes that SerializeStats checks against the enum. Stats must be sized
        // before the load, and the lookup built, or unlock checks fail.
        numStats = Enum.GetValues(typeof(PlayerStatType)).Length;
        stats.mStatsTotals = new long[numStats];
        stats.mCurrentRoundStats = new long[numStats];
        stats.mCurrentObjectiveTotals = new long[3];
        stats.mAssignedAbilities[0] = -1;
        stats.mAssignedAbilities[1] = -1;
        stats.mAssignedAbilities[2] = -1;
        SetPlayerStatLevel(stats, 1);
        InitItemLookup();
		
		int dateSeed = GameState.Instance().GetDateSeed();
		// Seeds the shared GameRandom from the date seed.
		GameRandom.Init(dateSeed);
        // Sized from mAllObjectives so that each objective index has its own completion flag.
        stats.mObjectiveStates = new bool[mAllObjectives.Length];
        
        //get saved version
        SerializeStats(stats, false);
        
        // After the load, the platform layer gets a chance to adjust the stats when it is
        // initialized.
        if(Platform.IsInitialized())
            Platform.StatsPostLoad(stats);
			
		stats.mSaveDateCode = GameState.Instance().GetDateSeed();
    }
    
    public void ResetAllStats(PlayerCurrentStats stats)
    {
        // With forceLoadDefaults set, the load inside InitializeStats takes default values, and
        // those defaults are then saved back.
        SaveGame.ResetKeys();
        SaveGame.forceLoadDefaults = true;
        InitializeStats(stats);
        SaveGame.forceLoadDefaults = false;
        SerializeStats(stats, true);
        SaveGame.Save(true);
        NGUIManager.Instance().screen_Worlds.SetDirty(false, true);
    }
    
    //Hacky reset!
    public void ResetRound(PlayerCurrentStats stats)
    {
        // Only round counters, pending XP and the collision flag are cleared; lifetime totals and
        // objective progress remain.
        for(int i = 0; i  < numStats; i++)
        {
            stats.mCurrentRoundStats[i] = 0;
        }
        
        stats.mCurrentRoundPendingXP = 0;
        
        stats.bCollidedThisRegion = false;
    }
    
    /// <summary>
    /// An objective is rejected if it is already completed or, unless ignoreAssigned is set,
    /// already sits in a slot. Objectives for certain stats also require the related pickup or mode
    /// to be unlocked; all other types pass.
    /// </summary>
    private bool ValidateObjective(PlayerCurrentStats stats, int objectiveIndex, bool ignoreAssigned)
    {
        //already have it?
        if(stats.mObjectiveStates[objectiveIndex])
            return false;
            
        if(!ignoreAssigned && IsAssignedObjective(objectiveIndex, stats))
            return false;
        
        PlayerObjective obj = mAllObjectives[objectiveIndex];
        //filter blocked item types.
        switch(obj.mType)
        {
        case PlayerStatType.WarpsUsed:
            return IsItemUnlocked(stats, ItemID.Pickup_RegionWarp);

        case PlayerStatType.ShieldsUsed:
            return IsItemUnlocked(stats, ItemID.Pickup_Shield);

        case PlayerStatType.JumpPowerupsUsed:
            return IsItemUnlocked(stats, ItemID.Pickup_Jump);
            
        case PlayerStatType.SpeedBoosts_Collected:
            return IsItemUnlocked(stats, ItemID.Pickup_SpeedBoost);

        case PlayerStatType.RegionsCleared_Apocalypse:
            return IsItemUnlocked(stats, ItemID.Feature_ApocalypseMode);
            
        default:
            return true;
        }
    }

    private int FindValidObjectiveIndex(PlayerCurrentStats stats, int slotIdx)
    {
        int numObj = mAllObjectives.Length;
        int[] values = new int[numObj];
        
        // At max level no objective is offered, so slots stay at -1.
        if(IsMaxLevel(stats))
            return -1;
        
        for(int i = 0; i < numObj; i++)
        {
            if(!ValidateObjective(stats, i, false))
            {
                // Rejected objectives get a large negative score so the final pick never selects
                // them.
                values[i] = -10000;
                continue;
            }
            values[i] = 1000;
            PlayerStatType checkType = mAllObjectives[i].mType;
            
            //increase weight for objectives that we have not already assigned
            for(int j = 0; j < stats.mCurrentObjectives.Length; j++)
            {
                // Each slot already holding an objective of the same stat type lowers this
                // candidate's score by one.
                if((stats.mCurrentObjectives[j] >= 0) && (mAllObjectives[stats.mCurrentObjectives[j]].mType == checkType))
                {
                    values[i]--;
                }
            }
            
            //give a minor weight bonus to objectives whose xp value is in sync with the slot number
            int slotNumber = slotIdx + 1;
            // The penalty is 2 per point when the reward is above the 1-based slot number and 1
            // per point below. For example, a reward of 100 in slot 0 gives a delta of 99, so the
            // score becomes 1000 - 198 = 802, less any same-type penalties.
            int deltaVal = mAllObjectives[i].mXPReward - slotNumber;
            if(deltaVal > 0)
            {
                values[i] -= deltaVal * 2;
            }
            
            if(deltaVal < 0)
            {
                values[i] -= -deltaVal;
            }
        }
        
        // Only scores above zero can win, and ties keep the lowest index. If nothing scores
        // positive, the result is -1.
        int highestVal = 0;
        int validIndex = -1;
        for(int i = 0; i < numObj; i++)
        {
            if(values[i] > highestVal)
            {
                highestVal = values[i];
                validIndex = i;
            }
        }
        return validIndex;
    }
    
    public int AssignObjectiveForSlot(int slotIndex, PlayerCurrentStats stats)
    {
        //remove this index from current assignment
        stats.mCurrentObjectives[slotIndex] = -1;
        
        int validIndex = FindValidObjectiveIndex(stats, slotIndex);
        
        stats.mCurrentObjectives[slotIndex] = validIndex;
        stats.mCurrentObjectiveTotals[slotIndex] = 0;
        
        return validIndex;
    }
    
    private bool IsAssignedObjective(int objIndex, PlayerCurrentStats stats)
    {
        // A negative index, meaning an empty slot, is never reported as assigned.
        if(objIndex < 0)
            return false;
        
        for(int i = 0; i < stats.mCurrentObjectives.Length; i++)
        {
            if(stats.mCurrentObjectives[i] == objIndex)
                return true;
        }
        return false;
    }
    
    public void SetStat(PlayerStatType type, bool unlockAchievements)
    {
        // Only the five stat types below have a platform key; any other type returns without
        // reporting.
        string key = string.Empty;
        bool useLifetimeTotal = false;
        switch(type)
        {
        case PlayerStatType.CoinsCollected_InAir:
            key = TRIS_AIR_RUN;
            break;
        case PlayerStatType.Regions_NoCollisions:
            key = REGIONS_NO_COLLISIONS;
            break;
        case PlayerStatType.UserPortalsUsed:
            useLifetimeTotal = true;
            key = WORLD_PORTALS;
            break;
        case PlayerStatType.CloudsTouched:
            key = CLOUDS_TOUCHED;
            break;
        case PlayerStatType.RegionsCleared_Apocalypse:
            key = REGIONS_CLEARED_APOC;
            break;
        default:
            return;
        }
        
        // Reads the GameState's stats object, not a caller's. Portals report the lifetime total,
        // and every other stat reports the current round's value.
        PlayerCurrentStats stats = GameState.Instance().mStats;
        long longVal = GetStat(stats, type, useLifetimeTotal);
        // Values are capped at Int32.MaxValue before being narrowed to int.
        int val = (int)Math.Min((long)System.Int32.MaxValue, longVal);
        Platform.SetStat(key, val, unlockAchievements);
    }
    
    public void UpdateStat(PlayerCurrentStats stats, PlayerStatType type, int deltaAmount)
    {
        if(stats == null)
        {
            Debug.LogError("player current stats was null!");
            return;
        }
        GameState gs = GameState.Instance();
        // While playing or on game over, stats only count in a built-in mode that has
        // leaderboards. In any other state, updates always apply.
        if(gs.mCurrentState == CurrentGameState.GS_Playing
            || gs.mCurrentState == CurrentGameState.GS_GameOver)
        {
            //if we're a builtin mode, we only obey this if
            //the mode actually has leaderboards.
            if(!gs.IsBuiltInMode() || !gs.currentMasterWorldInfo.hasLeaderboards)
            {
                return;
            }
        }

        // Both the round counter and the lifetime counter take the same delta, which can be
        // negative.
        stats.mCurrentRoundStats[(int)type] += deltaAmount;
        stats.mStatsTotals[(int)type] += deltaAmount;
        switch(type)
        {
        // A cleared region with no collision since the last clear also counts one
        // Regions_NoCollisions through a recursive call. The flag is reset either way.
        case PlayerStatType.RegionsCleared:
            if(deltaAmount != 0)
            {
                if(!stats.bCollidedThisRegion)
                {
                    UpdateStat(stats, PlayerStatType.Regions_NoCollisions, 1);
                }
                stats.bCollidedThisRegion = false;
            }
            break;
            
        case PlayerStatType.Collisions:
            // Any collision zeroes both the round and lifetime meteor counts and marks the region
            // as collided.
            if(deltaAmount != 0)
            {
                // collisions set num meteors collected to 0
                stats.mCurrentRoundStats[(int)PlayerStatType.APOCALYPSE_METEORS_COLLECTED] = 0;
                stats.mStatsTotals[(int)PlayerStatType.APOCALYPSE_METEORS_COLLECTED] = 0;
                stats.bCollidedThisRegion = true;
            }
            break;
        }
		
		SetStat(type, true);
		
        int[] objIndices = GetCurrentObjectives(stats);
        
        // Only slots whose objective watches this stat and is not yet complete are updated.
        // Counter progress takes the delta here, while round-based objectives read the round stat
        // directly.
        for(int i = 0; i < objIndices.Length; i++)
        {
            PlayerObjective obj = GetObjective(objIndices[i]);
            
            if(obj != null

            && obj.mType == type
            && !stats.mObjectiveStates[objIndices[i]])
            {
                stats.mCurrentObjectiveTotals[i] += deltaAmount;
                
                // This checks for a level-up from mXpTowardsNextLevel, which only grows when XP is
                // committed. Newly pending XP does not count until then.
                if(CheckObjectiveState(stats, obj, objIndices[i], i))
                {
                    //Check whether we've leveled up...
                    CheckLevelup(stats);
                }
            }
        }
    }
    
    public bool ObjectiveIsComplete(PlayerCurrentStats stats, int objectiveIndex)
    {
        if(objectiveIndex == -1)
            return false;
        // -1 marks an empty slot, which is never reported as complete.
        return stats.mObjectiveStates[objectiveIndex];
    }
    
    public int[] GetCurrentObjectives(PlayerCurrentStats stats)
    {
        //-1 means no objective is running for that slot.
        return stats.mCurrentObjectives;
    }
    
    public PlayerObjective GetObjective(int index)
    {
        if(index < 0)
            return null;
        return mAllObjectives[index];
    }
    
    public float GetScoreMultiplier(PlayerCurrentStats stats)
    {
        return 1.0f;
    }
    
    private bool CheckObjectiveState(PlayerCurrentStats stats, PlayerObjective obj, int objectiveIndex, int slotIndex)
    {
        bool bCompleted;
        if(obj.mIsCounterValue)
        {
            // Completion means reaching mValue, either in the slot's running total or in this
            // round's stat, depending on mIsCounterValue.
            bCompleted = stats.mCurrentObjectiveTotals[slotIndex] >= obj.mValue;
        }
        else
        {
            bCompleted = stats.mCurrentRoundStats[(int)obj.mType] >= obj.mValue;
        }
        
        if(bCompleted)
        {
            if(UnityEngine.Debug.isDebugBuild)
                UnityEngine.Debug.Log("Finished objective: " + obj.mType);
            // XP is granted only on the first completion. The method still returns true for
            // objectives that were already complete.
            if(!stats.mObjectiveStates[objectiveIndex])
            {
                stats.mObjectiveStates[objectiveIndex] = true;
                stats.mCurrentRoundPendingXP += obj.mXPReward;
                if(UnityEngine.Debug.isDebugBuild)
                    UnityEngine.Debug.Log("pending XP: " + stats.mCurrentRoundPendingXP);
            }
            
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Re-checks each assigned slot against the latest values, so objectives met by round stats are
    /// recorded and their XP added.
    /// </summary>
    public void EndRoundFixObjectives(PlayerCurrentStats stats)
    {
        int[] indices = GetCurrentObjectives(stats);
        for(int i = 0; i < indices.Length; i++)
        {
            if(indices[i] >= 0)
            {
                PlayerObjective obj = mAllObjectives[indices[i]];
                CheckObjectiveState(stats, obj, indices[i], i);
            }
        }
    }
    
    public bool CommitXPAndCheckLevelUp(PlayerCurrentStats stats, int xpAmount)
    {
        //commit round xp towards the individual XP counter
        if(!IsMaxLevel(stats))
        {
            // XP is moved from pending into the level counter. At max level nothing moves, and
            // pending XP is left as it is.
            stats.mXpTowardsNextLevel += xpAmount;
            stats.mCurrentRoundPendingXP -= xpAmount;
            
            if(UnityEngine.Debug.isDebugBuild)
                UnityEngine.Debug.Log("Committed " + xpAmount + " towards next level. XpTowardsNextLevel: " + stats.mXpTowardsNextLevel);
            return CheckLevelup(stats);
        }
        return false;
    }
    
    private bool CheckLevelup(PlayerCurrentStats stats)
    {
        if(!IsMaxLevel(stats))
        {
            bool bLeveledUp = true;
            
            //default to current level's requirement (if any XP is left over, then carry it over!)
            int requiredXP = XPRequiredForLevel(stats.Level + 1);
            // Only one level is crossed per call, and the leftover carries over. For example, with
            // a requirement of 3 and 5 XP, the level-up is flagged and 2 XP remain. The level
            // itself only rises in DoLevelup.
            int newValue = stats.mXpTowardsNextLevel - requiredXP;
            bLeveledUp = newValue >= 0;
            if(bLeveledUp)
            {
                stats.mPendingLevelup = true;
                stats.mXpTowardsNextLevel = newValue;
                if(UnityEngine.Debug.isDebugBuild)
                    UnityEngine.Debug.Log("CheckLevelUp returned true. New XPTowardsNextLevel: " + newValue);
                return true;
            }
        }
        return false;
    }
    
    public int XPRequiredForLevel(int level)
    {
        //Level progression ui handles telling us whether we've maxed out or not.
        int levelIdx = level - 2;
        if(levelIdx < mLevelDefs.Length && levelIdx >= 0)
        {
            return mLevelDefs[levelIdx].requiredXP;
        }
        else
        {
            Debug.LogError("XPRequiredForLevel called with level " + level + ", but that data doesn't exist");
            return 1;
        }
    }
    
    public void DoLevelup(PlayerCurrentStats stats)
    {
        //Unlock any items for the current level.
        PlayerLevelDefinition def = GetObjectiveInfoForCurrentLevel(stats);
        for(int i = 0; i < def.mUnlocks.Length; i++)
        {
            if(def.mUnlocks[i] != ItemID.None)
                stats.mUnlockedItems[(int)def.mUnlocks[i]] = true;
        }

        SetPlayerStatLevel(stats, stats.Level + 1);
        stats.mPendingLevelup = false;
        
        // The lifetime seconds-played total is converted to whole minutes for the analytics event.
        int totalMinutes = (int)stats.mStatsTotals[(int)PlayerStatType.SecondsPlayed] / 60;
        Analytics.TrackEvent("Gameplay", "Reached_Level_" + (stats.Level), "Total_Minutes_Played", totalMinutes);
        Analytics.TrackPageView("Reached_Level_" + (stats.Level));
        Kongregate.SubmitStat("LevelAchieved", stats.Level);
        
        //see if we should update our ability sets to the new versions...
        CheckUpgradeAbilities(stats);
		Platform.SetStat(LEVEL, stats.Level, true);
        NGUIManager.Instance().screen_Worlds.SetDirty(false, true);

    }
    
    public PlayerLevelDefinition GetLevelDef(PlayerCurrentStats stats, int level)
    {
        // The level is used as a direct array index, with no offset.
        return mLevelDefs[level];
    }
    
    public void SetPlayerStatLevel(PlayerCurrentStats stats, int level)
    {
        stats.Level = level;
    }
    
    public long GetStat(PlayerCurrentStats stats, PlayerStatType type, bool lifetimeTotal)
    {
        if(lifetimeTotal)
            return stats.mStatsTotals[(int)type];
        else
            return stats.mCurrentRoundStats[(int)type];
    }
    
    public int GetNumObjectivesForCurrentLevel(PlayerCurrentStats stats)
    {    
        return GetCurrentObjectives(stats).Length;
    }

    public PlayerLevelDefinition GetObjectiveInfoForCurrentLevel(PlayerCurrentStats stats)
    {    
        int index = TierIndex(stats);
        // Returns null at max level, where no definition applies.
        if(!IsMaxLevel(stats))
        {
            return mLevelDefs[index];
        }
        return null;
    }
    
    public static string GetObjectiveComparisonDesc(int val)
    {
        // "n0" formats with the current culture's group separators and no decimals; for example,
        // 12345 becomes "12,345" under en-US.
        return string.Empty + val.ToString("n0");
    }
    
    private static string GetFormattedString(string key, params object[] values)
    {
        return string.Format(key, values);
    }
    
    public static string GetObjectiveTypeDescr(PlayerObjective obj)
    {
        // The format string is looked up by stat name plus "_total" for counter objectives or
        // "_round" otherwise, and the formatted target value is inserted.
        return string.Format((obj.mIsCounterValue ? StringManager.GetString(obj.mType.ToString() + "_total")
                 : StringManager.GetString(obj.mType.ToString() + "_round")), GetObjectiveComparisonDesc(obj.mValue));
    }
    
    public static string GetObjectiveDescription(PlayerObjective obj)
    {
        return GetObjectiveTypeDescr(obj);
    }
    
    public bool GetObjectiveProgress(PlayerCurrentStats stats, PlayerObjective obj, int objIndex, int slotIndex, out int progress, out bool bCompleted)
    {
        // Completed objectives report progress -1 and return true.
        bCompleted = stats.mObjectiveStates[objIndex];
        
        if(bCompleted)
        {
            progress = -1;
            return true;
        }
        
        if(obj.mIsCounterValue)
        {
            if(stats.mCurrentObjectiveTotals == null)
            {
                Debug.Log("Objective totals borked");
                progress = 0;
                return false;
            }
            // Progress is narrowed from long to int.
            progress = (int)stats.mCurrentObjectiveTotals[slotIndex];
        }
        else
        {
            progress = (int)stats.mCurrentRoundStats[(int)obj.mType];
        }
        return true;
    }
    
    public void ForceLevelUp(PlayerCurrentStats stats)
    {
        // Raises the level without XP or objectives and rebuilds the unlocks from scratch for the
        // new level.
        if(!IsMaxLevel(stats))
        {
            stats.Level = stats.Level + 1;
            AutoUnlockItemsFromLevel(stats);
            NGUIManager.Instance().screen_Worlds.SetDirty(false, true);
        }
    }
    
    public void ForceToLevelWithObjectives(PlayerCurrentStats stats, int level)
    {
        while(stats.Level < level)
        {
            // Each pass completes up to three, two and one objectives in slots 0, 1 and 2, until
            // the target level is reached. The result is then written to SaveGame without calling
            // SaveGame.Save.
            CompleteSomeObjectives(stats, 0, 3, level);
            CompleteSomeObjectives(stats, 1, 2, level);
            CompleteSomeObjectives(stats, 2, 1, level);
        }
        Debug.Log("Complete! Level: " + stats.Level);
        SerializeStats(stats, true);
    }
    
    public void CompleteSomeObjectives(PlayerCurrentStats stats, int slotIdx, int numToComplete, int levelCap)
    {
        int[] current = GetCurrentObjectives(stats);
        int completed = 0;
        // Each loop pass counts toward numToComplete even if the slot's objective was already
        // complete. The loop stops when the slot empties or the level cap is reached.
        while(current[slotIdx] != -1 && (completed < numToComplete) && stats.Level < levelCap)
        {
            completed++;
            PlayerObjective obj = GetObjective(current[slotIdx]);
            if(obj != null && !ObjectiveIsComplete(stats, current[slotIdx]))
            {
                PlayerStatType fulfillType = obj.mType;
                int fulfillAmt = obj.mValue;
                // The objective is fulfilled by adding its full target through UpdateStat. All
                // pending XP is then committed, and the level is raised if a level-up was flagged.
                // The slot is refilled and the round cleared before the next objective.
                UpdateStat(stats, fulfillType, fulfillAmt);
                if(stats.mCurrentRoundPendingXP > 0)
                {
                    CommitXPAndCheckLevelUp(stats, stats.mCurrentRoundPendingXP);
                    if(stats.mPendingLevelup)
                    {
                        DoLevelup(stats);
                    }
                }
                AssignObjectiveForSlot(slotIdx, stats);
                ResetRound(stats);
            }
        }
    }
    
    public void ForceObjectiveFinish(PlayerCurrentStats stats, int index = -1)
    {
        int[] current = GetCurrentObjectives(stats);
        for(int i = 0; i < current.Length; i++)
        {
            PlayerObjective obj = GetObjective(current[i]);
            // With index -1 only the first incomplete slot is finished; otherwise only the named
            // slot is considered.
            if(index == -1 || index == i)
            {
                if(obj != null && !ObjectiveIsComplete(stats, current[i]))
                {
                    PlayerStatType fulfillType = obj.mType;
                    int fulfillAmt = obj.mValue;
                    Debug.Log("Forcing objective complete: " + i);
                    UpdateStat(stats, fulfillType, fulfillAmt);
                    break;
                }
            }
        }
    }
    
    /// <summary>
    /// Simple key and value pair for a named stat.
    /// </summary>
    public class StatValue
    {
    	public StatValue() { }
    	public string Key { get; set; }
    	public long Value { get; set; }
    }
}
