// Whether the player owns a purchasable item (DLC).
public enum ItemOwnershipState {
	Owned,
	NotOwned,
	Included,
}
