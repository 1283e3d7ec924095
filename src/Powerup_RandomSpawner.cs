// Random pickup placement. Only the region-warp timestamp exists: Player.NotifyTouchedPowerup records
// when a warp pickup was last used (Time.time); nothing reads it yet.
public class Powerup_RandomSpawner {
	public static float lastTimeUsedRegionWarp;
}
