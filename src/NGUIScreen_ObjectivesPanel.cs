using UnityEngine;
using System.Collections;
using System.Linq;

/// <summary>
/// The three objective slots with their progress, the player level and XP, and the equipped
/// abilities. Shown on the game-over screen (and the pause menu).
/// </summary>
public class NGUIScreen_ObjectivesPanel : MonoBehaviour
{
	public GameObject objectivesCenterObj;
	public UILabel[] objectiveLabels = new UILabel[3];
	public UILabel[] progressLabels = new UILabel[3];
	public GameObject[] completedMarks = new GameObject[3];
	public UISprite[] abilityIcons = new UISprite[3];
	public UILabel levelLabel;
	public UILabel xpLabel;
	public UILabel levelUpLabel;

	void OnEnable()
	{
		levelUpLabel.text = string.Empty;
		// Stats exist only once the game has finished loading.
		if (GameState.Instance() && GameState.Instance().mStats != null) UpdateObjectives();
	}

	// Marks each objective finished this round, commits its XP and applies the level-ups it
	// brings, one step at a time.
	public IEnumerator DoCompleteObjectives()
	{
		PlayerStats logic = GameState.Instance().mStatsLogic;
		PlayerCurrentStats stats = GameState.Instance().mStats;
		UpdateObjectives();

		int[] current = logic.GetCurrentObjectives(stats);
		for (int i = 0; i < current.Length; i++) {
			PlayerObjective obj = logic.GetObjective(current[i]);
			if (obj == null || !logic.ObjectiveIsComplete(stats, current[i])) continue;

			yield return new WaitForSeconds(0.5f);
			completedMarks[i].SetActive(true);
			int xp = obj.mXPReward;
			while (logic.CommitXPAndCheckLevelUp(stats, xp) || stats.mPendingLevelup) {
				xp = 0;
				// The definition of the level being left holds the items it unlocks.
				PlayerLevelDefinition def = logic.GetObjectiveInfoForCurrentLevel(stats);
				logic.DoLevelup(stats);
				levelUpLabel.text += (levelUpLabel.text.Length > 0 ? "\n" : "") + "LEVEL UP! Unlocked: " + string.Join(", ", def.mUnlocks.Where(u => u != ItemID.None).Select(u => logic.GetItemUnlock(u).mItemName));
				UpdateLevel();
				yield return new WaitForSeconds(0.5f);
			}
			UpdateLevel();
		}
	}

	// Gives the finished slots new objectives. Their runs start with the next round.
	public void DoSwapObjectives()
	{
		PlayerStats logic = GameState.Instance().mStatsLogic;
		PlayerCurrentStats stats = GameState.Instance().mStats;
		int[] current = logic.GetCurrentObjectives(stats);
		bool[] fresh = new bool[current.Length];
		for (int i = 0; i < current.Length; i++) {
			if (fresh[i] = logic.ObjectiveIsComplete(stats, current[i])) logic.AssignObjectiveForSlot(i, stats);
		}
		UpdateObjectives(fresh);
	}

	// The configure-ship button shows once an ability can be equipped.
	public void UpdateConfigureShipBtnVis()
	{
		PlayerStats logic = GameState.Instance().mStatsLogic;
		bool show = logic.UnlockedAbilities(GameState.Instance().mStats) > 0;
		NGUIManager.Instance().screen_GameOver.GetComponent<NGUIScreen_GameOver>().configureShipBtn.SetActive(show);
	}

	public void UpdateSelectedAbilities(Player p)
	{
		PlayerStats logic = p.StatsLogic();
		PlayerCurrentStats stats = p.Stats();
		int unlocked = logic.UnlockedAbilities(stats);
		for (int i = 0; i < abilityIcons.Length; i++) {
			int ability = stats.mAssignedAbilities[i];
			bool show = ability >= 0 && i < unlocked;
			if (show) abilityIcons[i].spriteName = logic.mAbilityDefs[ability].SpriteName;
			abilityIcons[i].gameObject.SetActive(show);
		}
	}

	// A fresh slot's round objective shows no progress: the round just played is not its run.
	void UpdateObjectives(bool[] fresh = null)
	{
		PlayerStats logic = GameState.Instance().mStatsLogic;
		PlayerCurrentStats stats = GameState.Instance().mStats;
		int[] current = logic.GetCurrentObjectives(stats);
		for (int i = 0; i < objectiveLabels.Length; i++) {
			PlayerObjective obj = logic.GetObjective(current[i]);
			completedMarks[i].SetActive(false);
			if (obj == null) {
				objectiveLabels[i].text = string.Empty;
				progressLabels[i].text = string.Empty;
				continue;
			}
			int progress;
			bool completed;
			logic.GetObjectiveProgress(stats, obj, current[i], i, out progress, out completed);
			if (fresh != null && fresh[i] && !obj.mIsCounterValue) progress = 0;
			objectiveLabels[i].text = PlayerStats.GetObjectiveDescription(obj);
			progressLabels[i].text = completed ? "Complete" : progress.ToString("n0") + " / " + obj.mValue.ToString("n0");
		}
		UpdateLevel();
	}

	void UpdateLevel()
	{
		PlayerStats logic = GameState.Instance().mStatsLogic;
		PlayerCurrentStats stats = GameState.Instance().mStats;
		levelLabel.text = "Level " + stats.Level;
		xpLabel.text = logic.IsMaxLevel(stats) ? string.Empty : stats.mXpTowardsNextLevel + " / " + logic.XPRequiredForLevel(stats.Level + 1) + " XP";
	}
}
