// Counters of the round being played, shared by GameState and Player. A new instance each round,
// so the defaults are the round-start values.
public class CurrentRoundStats {
	public long score;
	public long currentRegionScore;

	public float distance;
	public float prevXPos;
	public float lastFrameDistance;
	public float currentRoundDistanceTraveledInAir;
	public float pointRemainder;
	public float trisCollectedInAir;
	public float roundStartTime;

	public int intDistance;
	public int intAirDistance;
	public int multiplier;
	public int currentRoundMaxMultiplier;
	public int triComboCount;
	public int trisCollected;
	public int trisCollectedThisRegion;
	public int extraPoints;
	public int numJumpPowerups;
	public int numShieldPowerups;
	public int barrelRollsThisRegion;
	public int currentRegionSpeedBoostsCollected;

	public bool bCurrentRegionTurnedLeft;
	public bool bCurrentRegionTurnedRight;
	public bool enteredPortal;
}
