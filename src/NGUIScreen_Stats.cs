/*
 * Fills a list of player statistics. Init calls UpdateStatList. When a GameState exists, it clears
 * the list, adds one row per stat through SetNewNameAndNumber, and then refreshes the list's keys
 * and grid layout. The basic high score and the general counters are always shown. The apocalypse
 * and labyrinth high scores appear only when those features are unlocked.
 */
using UnityEngine;
using System.Text;

public class NGUIScreen_Stats : MonoBehaviour
{
	GameObject statsTemplateObj;
	public NGUI_ListPopulator statsList;
    public void Init()
    {
        UpdateStatList();
    }

    private void UpdateStatList()
    {
        // Leaves the list untouched when there is no GameState instance.
        if (GameState.Instance())
        {
            PlayerStats playerStats = GameState.Instance().mStatsLogic;
            PlayerCurrentStats currentStats = GameState.Instance().mStats;

            // On the first call, detaches the template child from the list and hides it, so
            // DeleteAllChildren below cannot destroy it. Later calls reuse the cached reference.
            if (statsTemplateObj == null)
            {
                statsTemplateObj = statsList.transform.FindChild("StatsTemplate").gameObject;
                statsTemplateObj.transform.parent = null;
                statsTemplateObj.SetActive(false);
            }

            NGUIManager.DeleteAllChildren(statsList.gameObject);

            // The "n0" format adds group separators and no decimals; for example, 1234567 shows as
            // 1,234,567 in an en-US culture.
            SetNewNameAndNumber(StringManager.GetString("menuStats_BasicHighScore", true), SaveGame.GetLong("BasicHighscore", 0).ToString("n0"));

            bool APOC_STATE = GameState.Instance().mStatsLogic.IsItemUnlocked(
                GameState.Instance().mStats, ItemID.Feature_ApocalypseMode);

            if (APOC_STATE)
            {
                SetNewNameAndNumber(StringManager.GetString("menuStats_ApocHighScore", true), SaveGame.GetLong("ApocalypseHighscore", 0).ToString("n0"));
            }

            bool LAB_STATE = GameState.Instance().mStatsLogic.IsItemUnlocked(
                GameState.Instance().mStats, ItemID.Feature_LabyrinthMode);

            if (LAB_STATE)
            {
                SetNewNameAndNumber(StringManager.GetString("menuStats_LabyrinthHighScore", true), SaveGame.GetLong("LabyrinthHighscore", 0).ToString("n0"));
            }
            SetNewNameAndNumber(StringManager.GetString("menuStats_Rounds", true), playerStats.GetStat(currentStats, PlayerStatType.RoundsPlayed, true).ToString("n0"));
            // Converts seconds to hours with two decimals; for example, 5400 seconds gives 5400 /
            // 3600 = 1.50.
            SetNewNameAndNumber(StringManager.GetString("menuStats_Hours", true), (playerStats.GetStat(currentStats, PlayerStatType.SecondsPlayed, true) / 3600f).ToString("0.00"));
            SetNewNameAndNumber(StringManager.GetString("menuStats_Tris", true), playerStats.GetStat(currentStats,PlayerStatType.CoinsCollected, true).ToString("n0"));
            SetNewNameAndNumber(StringManager.GetString("menuStats_Points", true), playerStats.GetStat(currentStats,PlayerStatType.Score, true).ToString("n0"));
            SetNewNameAndNumber(StringManager.GetString("menuStats_Regions", true), playerStats.GetStat(currentStats,PlayerStatType.RegionsCleared, true).ToString("n0"));
            SetNewNameAndNumber(StringManager.GetString("menuStats_Boosts", true), playerStats.GetStat(currentStats,PlayerStatType.SpeedBoosts_Collected, true).ToString("n0"));
            SetNewNameAndNumber(StringManager.GetString("menuStats_Rolls", true), playerStats.GetStat(currentStats,PlayerStatType.BarrelRolls, true).ToString("n0"));
            SetNewNameAndNumber(StringManager.GetString("menuStats_Jumps", true), playerStats.GetStat(currentStats,PlayerStatType.JumpPowerupsUsed, true).ToString("n0"));
            SetNewNameAndNumber(StringManager.GetString("menuStats_Portals", true), playerStats.GetStat(currentStats,PlayerStatType.UserPortalsUsed, true).ToString("n0"));
            SetNewNameAndNumber(StringManager.GetString("menuStats_Distance", true), playerStats.GetStat(currentStats,PlayerStatType.DistanceTraveled, true).ToString("n0"));

            // Refreshes keys and grid layout only after every row exists, so navigation and
            // positions cover the whole list.
            statsList.SetupKeys();
            statsList.GetComponent<UIGrid>().Reposition();
        }
    }

    public void SelectListObject()
    {
        NGUIManager.SetSelectedObject(statsList.gameObject);
    }

    private void SetNewNameAndNumber(string name, string val)
    {
        // Creates each row as a clone of the list's prefab item and names it after the label. Its
        // stats_name and stats_description child labels receive the name and the value.
        GameObject newStatObj = NGUITools.AddChild(statsList.gameObject, statsList.prefabItem);
        newStatObj.SetActive(true);
        newStatObj.name = name;

        GameObject nameLabelObj = newStatObj.transform.FindChild("stats_name").gameObject;
        nameLabelObj.GetComponent<UILabel>().text = name;

        GameObject numberLabelObj = newStatObj.transform.FindChild("stats_description").gameObject;
        numberLabelObj.GetComponent<UILabel>().text = val;
    }
}
