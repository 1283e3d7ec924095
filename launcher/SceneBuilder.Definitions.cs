// The PlayerStats inspector data: level steps with their unlocks, the objective pool, item and ability definitions.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class SceneBuilder
{
	// Unlocks per level step: entry i is reached at level i + 2 (PlayerStats.GetLevelToUnlockItem), 24 steps for levels 2..25.
	static readonly string[] LevelUnlocks = {
		"Feature_Multiplier Pickup_SpeedBoost",      // 2
		"Pickup_Jump",                               // 3
		"Ability_Magnet",                            // 4
		"Feature_BadgeArea1 Decal_1",                // 5
		"StartingMultiplier1",                       // 6
		"Pickup_Shield",                             // 7
		"Ability_JumpMaster",                        // 8
		"Feature_ApocalypseMode",                    // 9
		"Item_AbilitySlot2 Decal_2",                 // 10
		"Ability_Battery",                           // 11
		"StartingMultiplier2",                       // 12
		"Pickup_RegionWarp",                         // 13
		"Ability_ShieldMaster Decal_3",              // 14
		"Feature_BadgeArea2 Decal_4",                // 15
		"Ability_TurningJets",                       // 16
		"StartingMultiplier3",                       // 17
		"Feature_LabyrinthMode",                     // 18
		"Item_AbilitySlot3 Decal_5",                 // 19
		"Ability_JumpMaster2",                       // 20
		"StartingMultiplier4 Decal_6",               // 21
		"Ability_Battery2",                          // 22
		"Ability_ShieldMaster2 Decal_7",             // 23
		"StartingMultiplier5",                       // 24
		"Decal_8",                                   // 25
	};

	// Objective pool, one list per XP reward (1, 2, 3): "<PlayerStatType>_<round|total> value".
	// FindValidObjectiveIndex prefers reward == slot number and ties go to the lower index, so each
	// slot walks its list in order. The rewards (102 XP) cover the 94 XP needed to reach level 25.
	// _Region stats are rolled back at each region end, so they are only used as round objectives.
	static readonly string[][] ObjectiveTable = {
		new[] { "Score_round 1000", "CoinsCollected_round 10", "DistanceTraveled_round 2000", "RoundsPlayed_total 3",
			"BarrelRolls_total 3", "RegionsCleared_total 2", "SpeedBoosts_Collected_round 2", "CoinsCollected_total 50",
			"JumpPowerupsUsed_round 2", "Score_round 5000", "CloudsTouched_total 5", "ShieldsUsed_total 2",
			"DistanceTraveled_total 20000", "CoinsCollected_InAir_round 3", "RegionsCleared_total 5", "WarpsUsed_total 2",
			"SecondsPlayed_total 600" },
		new[] { "Score_round 3000", "CoinsCollected_round 25", "BarrelRolls_round 3", "RegionsCleared_round 2",
			"DistanceTraveled_round 5000", "SpeedBoosts_Collected_total 10", "CoinsCollected_Region_round 15", "JumpPowerupsUsed_total 5",
			"Regions_NoCollisions_round 2", "RegionsCleared_TurnLeft_total 5", "ShieldsUsed_round 2", "RegionsCleared_Apocalypse_total 2",
			"Score_Region_round 5000", "SunsetsReached_total 3", "WarpsUsed_round 2", "CoinsCollected_total 500",
			"Score_round 20000" },
		new[] { "Score_round 8000", "CoinsCollected_round 50", "RegionsCleared_round 3", "DistanceTraveled_InAir_total 2000",
			"Regions_NoTris_total 2", "BarrelRolls_Region_round 5", "SpeedBoostsCollected_InAir_total 3", "Regions_NoCollisions_round 3",
			"RegionsCleared_TurnRight_total 10", "JumpPowerupsUsed_round 3", "RegionsCleared_Apocalypse_round 3", "Score_NoAttachments_round 10000",
			"ShieldsUsed_total 5", "WarpsUsed_total 3", "RegionsCleared_round 5", "Score_round 50000",
			"CoinsCollected_total 2000" },
	};

	// Abilities: item, sprite, the item it upgrades (Undefined for a base ability).
	static readonly (ItemID item, string sprite, ItemID replaces)[] AbilityTable = {
		(ItemID.Ability_Magnet, "mag-ability", ItemID.Undefined),
		(ItemID.Ability_JumpMaster, "jump-ability", ItemID.Undefined),
		(ItemID.Ability_JumpMaster2, "jump2-ability", ItemID.Ability_JumpMaster),
		(ItemID.Ability_Battery, "battery-ability", ItemID.Undefined),
		(ItemID.Ability_Battery2, "battery2-ability", ItemID.Ability_Battery),
		(ItemID.Ability_ShieldMaster, "shield-ability", ItemID.Undefined),
		(ItemID.Ability_ShieldMaster2, "shield2-ability", ItemID.Ability_ShieldMaster),
		(ItemID.Ability_TurningJets, "jets-ability", ItemID.Undefined),
	};

	static void BuildStatsDefinitions(PlayerStats stats)
	{
		// XP for each step rises every five levels: 2, 3, 4, 5, 6.
		stats.mLevelDefs = new PlayerLevelDefinition[LevelUnlocks.Length];
		for (int i = 0; i < LevelUnlocks.Length; i++) {
			stats.mLevelDefs[i] = new PlayerLevelDefinition {
				requiredXP = 2 + i / 5,
				mUnlocks = Array.ConvertAll(LevelUnlocks[i].Split(' '), Enum.Parse<ItemID>)
			};
		}

		var objectives = new List<PlayerObjective>();
		for (int xp = 1; xp <= ObjectiveTable.Length; xp++) {
			foreach (string entry in ObjectiveTable[xp - 1]) {
				string[] parts = entry.Split(' ');
				int cut = parts[0].LastIndexOf('_');
				objectives.Add(new PlayerObjective {
					mType = Enum.Parse<PlayerStatType>(parts[0].Substring(0, cut)),
					mIsCounterValue = parts[0].Substring(cut + 1) == "total",
					mValue = int.Parse(parts[1]),
					mXPReward = xp
				});
			}
		}
		stats.mAllObjectives = objectives.ToArray();

		// One definition per real item; decals carry a blank texture for the wing projectors.
		var items = new List<ItemUnlock>();
		foreach (ItemID id in Enum.GetValues(typeof(ItemID))) {
			if (id == ItemID.Undefined || id == ItemID.None) continue;
			Texture tex = id.ToString().StartsWith("Decal_") ? new Texture2D(1, 1) { name = id.ToString() } : null;
			items.Add(new ItemUnlock { mItemID = id, mItemTexture = tex });
		}
		stats.mItemDefs = items.ToArray();

		stats.mAbilityDefs = Array.ConvertAll(AbilityTable, a => new PlayerAbility { Item = a.item, SpriteName = a.sprite, ReplaceItem = a.replaces });
	}
}
