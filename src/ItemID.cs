// Items the player unlocks by level (abilities, features, pickups, starting multipliers, wing
// decals). Values must be 0..N-1 in declaration order: arrays are indexed by them and the badge
// screen takes the decals by their position among the names. The names are string keys.
public enum ItemID {
	Undefined,
	None,

	Ability_Battery,
	Ability_Battery2,
	Ability_JumpMaster,
	Ability_JumpMaster2,
	Ability_Magnet,
	Ability_ShieldMaster,
	Ability_ShieldMaster2,
	Ability_TurningJets,

	Feature_ApocalypseMode,
	Feature_LabyrinthMode,
	Feature_BadgeArea1,
	Feature_BadgeArea2,
	Feature_Multiplier,

	Item_AbilitySlot2,
	Item_AbilitySlot3,

	Pickup_Jump,
	Pickup_RegionWarp,
	Pickup_Shield,
	Pickup_SpeedBoost,

	StartingMultiplier1,
	StartingMultiplier2,
	StartingMultiplier3,
	StartingMultiplier4,
	StartingMultiplier5,

	Decal_1,
	Decal_2,
	Decal_3,
	Decal_4,
	Decal_5,
	Decal_6,
	Decal_7,
	Decal_8,
}
