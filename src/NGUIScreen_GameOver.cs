/*
 * Runs the end-of-round screen. OnEnable acts only in the GS_GameOver state. On the first entry
 * into that state it starts DoEndGameSequence, which opens the left and right panels, fills and
 * cycles the run stats, counts the score up, completes objectives with optional hints, and finally
 * enables Play Again. NotifyRoundFinished resets the submission flags and, when the platform and
 * game allow it, submits the score, and the callbacks from that submission write the rank label.
 * lastGameState is refreshed in OnDisable, which stops the sequence from restarting when the
 * screen is re-enabled during the same game over.
 */
using UnityEngine;
using System.Collections;

using System.Text;

public class NGUIScreen_GameOver : NGUIScreen_Base 
{
    /// <summary>
    /// Compared in OnEnable against the current state to detect a fresh entry into game over.
    /// </summary>
    private CurrentGameState lastGameState = CurrentGameState.GS_Unititialized;
    /// <summary>
    /// Incremented on each end sequence and written to SaveGame under "death_tip_index".
    /// </summary>
    private int nDeathTipIndex;
    public NGUIScreen_ObjectivesPanel objectivesPanel;
    public UILabel scoreLabel;
    /// <summary>
    /// Guards the '+=' registrations in OnEnable so the leaderboard and share handlers are added
    /// only once.
    /// </summary>
    bool initialized = false;
    bool gotNewHighScore = false;
    bool showingPlayerScreen = false;
    
    bool showedObjectivesHint = false;
    /// <summary>
    /// Set by ScoreSubmitted or NotifySubmittedScore, and cleared at the start of every
    /// NotifyRoundFinished.
    /// </summary>
    public bool submittedScore = false;
    public bool shouldCalculateRank = false;

    public GameObject runInfoParent;
    public GameObject configureShipBtn;
    public GameObject playAgainBtn;
    public GameObject leaderboardBtn;
    public GameObject shareBtn;
    public UILabel rankLabel;
    public UILabel countdownLabel;
    
    public UILabel endGameRunStatsLabel;
    public UILabel endGameEpitaph;
    public UILabel highscoreBanner;
    
    /// <summary>
    /// Set by ActivatePlayAgainBtn and cleared in OnDisable. It decides whether
    /// GetDefaultSelectedButton returns the play-again button.
    /// </summary>
    bool showPlayAgain = false;
    
    /// <summary>
    /// Filled by UpdateRoundStatsScreen and cycled onto the label by DoStatsLabelUpdates.
    /// </summary>
    string[] endGameStats;
    int endGameStatsIndex = 0;
    
    public override void OnEnable()
    {
        base.OnEnable();
        
        GameState game = GameState.Instance();
        // Falls back to the UI manager's state when no GameState instance exists.
        CurrentGameState currentState = game ? game.mCurrentState : NGUIManager.Instance().mCurrentState;
        
        if(currentState != CurrentGameState.GS_GameOver) return;

        StopCoroutine("CalculateRankDelayed");

        shareBtn.SetActive(false);
        
        if(!initialized)
        {
            initialized = true;
            
            UIEventListener.Get(leaderboardBtn).onClick += onClickGameOver_GotoLeaderboards;
            UIEventListener.Get(shareBtn).onClick += onClickGameOver_Share;
        }
        
        // The leaderboard button shows only when a game exists, it has world info, and that world
        // has leaderboards.
        leaderboardBtn.SetActive(game && game.currentMasterWorldInfo != null && game.currentMasterWorldInfo.hasLeaderboards);
        
        // OnDisable copies the game's state into lastGameState. If the screen is hidden and shown
        // again while still in game over, the states match and the sequence is not replayed. A new
        // round changes the state, so the next game over runs it again.
        bool isNewState = lastGameState != currentState;
        
        if(isNewState && currentState == CurrentGameState.GS_GameOver)
        {
            lastGameState = currentState;
            StartCoroutine("DoEndGameSequence");
            
            if(game)
            {
                game.BetweenRoundRelayCheck();
            }
        }
    }
    
    void Update()
    {
        string countdownText = string.Empty;
        // When GetCountdownText reports false, the label is blanked instead of keeping stale text.
        if(NGUIScreen_Leaderboards.GetCountdownText(out countdownText))
        {
            countdownLabel.text = "World Reset: " + countdownText;   
        }
        else
        {
            countdownLabel.text = string.Empty;   
        }
    }
    
    void OnPlayerPanelDismissed()
    {
        showingPlayerScreen = false;
    }
    
    /// <summary>
    /// Stops the stat cycling, which was started by name so the string stop works, and clears the
    /// play-again selection flag.
    /// </summary>
    public override void OnDisable()
    {
        base.OnDisable();
        
        GameState game = GameState.Instance();
        if(game)
            lastGameState = game.mCurrentState;
        
        StopCoroutine("DoStatsLabelUpdates");
        showPlayAgain = false;
    }
    
    void onClickGameOver_PlayAgain(GameObject obj)
    {
        if(Game())
        {
            Game().NotifyPlayerRestart();
        }
    }
    
    void onClick_Main(GameObject obj)
    {
        if(Game())
        {
            Game().GotoLaunchScreen(true);
        }
    }
    
    /// <summary>
    /// Coroutines cannot start on an inactive object, so text is written at once when requested or
    /// when the screen is hidden. Otherwise the label is sent OnClick and changes 0.25 seconds
    /// later.
    /// </summary>
    public void SetRankLabelText(string text, bool instant = false)
    {
        if(instant || !gameObject.activeInHierarchy)
        {
            rankLabel.text = text;
            return;
        }
        
        StartCoroutine(DoSetRankLableText(text));
    }
    
    IEnumerator DoSetRankLableText(string text)
    {
        rankLabel.gameObject.SendMessage("OnClick");
        yield return new WaitForSeconds(.25f);
        
        rankLabel.text = text;
    }
    
    
    void ScoreSubmitted()
    {
        submittedScore = true;
        
        if (Debug.isDebugBuild)
        {
            Debug.Log("Score submitted successfully. Calulating rank next...");
        }
    }
    
    void ScoreFailed(string reason)
    {
        SetRankLabelText("Score submission error!");
        shouldCalculateRank = false;
        Debug.Log("Score submission error: " + reason);
    }
    
    void OnScoreUpload()
    {
        SetRankLabelText("Submitted Score. Calculating Rank...");
    }
    
    /// <summary>
    /// A rank of 0 or below is shown as an error. A rank of 1234 shows "Daily Rank: 1,234".
    /// </summary>
    void OnRankCalculated(int rank)
    {
        if(rank > 0)
        {
            SetRankLabelText("Daily Rank: " + rank.ToString("n0"));
        }
        else
        {
            SetRankLabelText("Error Calculating Rank.");
        }
    }
    
    void OnScoreUploadFailed(string reason)
    {
        Debug.Log("Failed to submit score! Reason:\n" + reason);
        SetRankLabelText("Failed to submit score:\n" + reason);
    }

    /// <summary>
    /// Submission needs both an initialized Platform and the game's approval. The coroutine runs on
    /// the GameState object, so it does not depend on this screen staying active. OnScoreUpload,
    /// OnRankCalculated and OnScoreUploadFailed then update the rank label.
    /// </summary>
    public void NotifyRoundFinished( string deathMessage, bool newHighScore  )
    {
        submittedScore = false;
        shouldCalculateRank = false;
        gotNewHighScore = newHighScore;
        endGameEpitaph.text = deathMessage;
        GameState game = Game();
        
        bool shouldSubmit = Platform.IsInitialized() && game.ShouldSubmitHighscore();
        
        if(shouldSubmit)
        {
            SetRankLabelText("Submitting Score...", true);
            Game().StartCoroutine(Platform.SubmitScore(game.currentMasterWorldInfo, game.mPlayer.Score(), OnScoreUpload, OnRankCalculated, OnScoreUploadFailed));
        }
        else
        {
            SetRankLabelText(string.Empty, true);
        }
    }
    
    public void NotifySubmittedScore()
    {
        submittedScore = true;
    }
    
    public void CalulateRankFailed(string message)
    {
        SetRankLabelText(message);
    }

    /// <summary>
    /// Shows only when the level is at most 1, the hint has not been shown by this instance, and at
    /// least two rounds have been played. For example, a third round at level 1 highlights the
    /// objectives after 0.5 seconds. The coroutine then waits until the highlight closes.
    /// </summary>
    public IEnumerator DoObjectivesHint()
    {
        Player p = ThePlayer();
        int roundsPlayed = (int) p.StatsLogic().GetStat(p.Stats(),PlayerStatType.RoundsPlayed,true);
        if(p.Stats().Level > 1 || showedObjectivesHint || roundsPlayed < 2)
            yield break;
        yield return new WaitForSeconds(.5f);
        NGUIManager.Instance().DoScreenHighlight(objectivesPanel.objectivesCenterObj,StringManager.GetString("explain_tasks",true),true,.6f);
        
        showedObjectivesHint = true;
        
        while(NGUIManager.isShowingHighlight)
            yield return null;        
    }
    
    /// <summary>
    /// Hides the configure button for 0.75 seconds, then shows it, highlights it and locks
    /// selection to it. OnClickGameOver_PlayerScreen releases that lock.
    /// </summary>
    IEnumerator DoAssignAbilitiesHint()
    {
        configureShipBtn.SetActive(false);
        
        yield return new WaitForSeconds(.75f);
        
        configureShipBtn.SetActive(true);
        NGUIManager.Instance().DoScreenHighlight(configureShipBtn,"Select the \"Configure Ship\" button to assign the Magnet ability.",false,.5f);
        NGUIManager.Instance().LockSelectionToButton(configureShipBtn);
        
        while(NGUIManager.isShowingHighlight)
            yield return null;
    }
    
    /// <summary>
    /// Setting showingPlayerScreen stops ActivatePlayAgainBtn from moving selection away from the
    /// player screen. The selection lock is always released.
    /// </summary>
    void OnClickGameOver_PlayerScreen()
    {
        showingPlayerScreen = true;
        
        if(RaceTheSunHUD.Instance())
            NGUIManager.Instance().EndScreenHighlight();
        NGUIManager.Instance().UnlockButtonSelection();
    }

    void onClickGameOver_GotoLeaderboards(GameObject obj)
    {
        Game().ActivateLeaderboard(Game().currentMasterWorldInfo);
    }
    
    /// <summary>
    /// A new high score uses the high-score template. Otherwise Random.Range with int bounds
    /// returns 0 or 1, which picks the time-based or region-based template. param2 carries the
    /// formatted death method or stays empty.
    /// </summary>
    void onClickGameOver_Share(GameObject obj)
    {
        Player player = GameState.Instance().mPlayer;
        string message = string.Empty;
        if(gotNewHighScore)
        {
            string template = StringManager.GetString("social_HighScore", true);
            message = string.Format(template, player.Score());
        }
        else
        {
            int sharePreference = Random.Range(0,2); //2 choices of what to share
            string tmpBase = string.Empty;
            string param1 = string.Empty;
            string param2 = string.Empty;
            
            if(!string.IsNullOrEmpty(player.DeathMethod))
                param2 = string.Format(StringManager.GetString("social_MethodofDeath", true), player.DeathMethod);
                
            switch(sharePreference)
            {
                default:
                case 0: // time based
                tmpBase = StringManager.GetString("social_TimeBased", true);
                param1 = player.LatestRoundTime().ToString() + " " + StringManager.GetString("social_Seconds", true);
                break;
                case 1: // region based
                tmpBase = StringManager.GetString("social_RegionBased", true);
                param1 = player.Stage().ToString();
                break;
                case 2: // score based
                tmpBase = StringManager.GetString("social_ScoreBased", true);
                param1 = player.Score().ToString();
                break;
            }
            
            message = string.Format(tmpBase, param1, param2);
        }
        
    }
    
    /// <summary>
    /// With no player, fixed sample values fill the score and four stat lines, and the high-score
    /// banner is left untouched. The score label is first set to the final score, and then
    /// DoScoreCountUp restarts it from 0 over two seconds.
    /// </summary>
    public void UpdateRoundStatsScreen(GameState game)
    {
        Player player = game ? game.mPlayer : null;
        long score = player ? player.Score() : 12121212;
        
        
        NGUIManager.UpdateLabel("ScoreLabel", "" + score.ToString("n0"));
        StartCoroutine(DoScoreCountUp(0f, 2f, score));
        
        if(player)
        {
            // new way of displaying stats
            endGameStats = new string[5];
            endGameStats[0] = "Regions Cleared: " + GameState.Instance().spawnManager.CurrentStage().ToString("n0");
            endGameStats[1] = "Tris Collected: " + player.LastRoundCoinsCollected().ToString("n0");
            endGameStats[2] = "Tri Points:" + player.ExtraPoints().ToString("n0");
            endGameStats[3] = "Max Multiplier: " + player.LastRoundMaxMultiplier().ToString("n0");
            endGameStats[4] = "Distance Traveled: " + ((int)player.Distance()).ToString("n0");
            
            string highscoreText = string.Empty;
            if(gotNewHighScore)
            {
                if(Debug.isDebugBuild)
                    Debug.Log("Got new highscore.");
                highscoreText = "NEW HIGHSCORE";
                
                NGUIManager.ActivateCodeEvent("DoHighscoreAnim");
            }
            
            highscoreBanner.text = highscoreText;
        }
        else
        {
            endGameStats = new string[4];
            endGameStats[0] = "Tris Collected: 15454";
            endGameStats[1] = "Tri Points: 115,151,515";
            endGameStats[2] = "Max Multiplier: 15";
            endGameStats[3] = "Distance Traveled: 151,351,884";
        }

    }
    
    /// <summary>
    /// Clamps t to the range 0 to 1. From 0 to 1000 with t = 0.25 gives 250.
    /// </summary>
    double lerpDouble(double from, double to, double t)
    {
         if(t < 0)
             return from;
         if(t > 1)
             return to;
         return (to - from) * t + from;
    }    
    
    /// <summary>
    /// The fraction is elapsed time over duration. With a duration of 2, after 0.5 seconds the
    /// label shows 25% of the score. The last frame can push the fraction past 1, which lerpDouble
    /// clamps. The final assignment guarantees the exact score, even when the duration is 0 and the
    /// loop never runs.
    /// </summary>
    IEnumerator DoScoreCountUp(float delay, float duration, long score)
    {
        yield return new WaitForSeconds(delay);
        
        UILabel label = this.scoreLabel.GetComponent<UILabel>();
        label.text = "0";
        
        float timeLeft = duration;
        
        while(timeLeft > 0)
        {
            timeLeft -= Time.deltaTime;
            long scoreVal = (long)lerpDouble(0, score, (duration - timeLeft) / duration);
            label.text = scoreVal.ToString("n0");
            yield return null;
        }
        
        label.text = score.ToString("n0");
    }
    
    /// <summary>
    /// The index is incremented before each display, so with 5 entries the order is 1, 2, 3, 4, 0
    /// and then repeats. Each line appears 0.25 seconds after the OnClick and stays for 3 seconds.
    /// The loop runs until OnDisable stops it.
    /// </summary>
    IEnumerator DoStatsLabelUpdates()
    {
        endGameStatsIndex = 0;
        if(endGameRunStatsLabel == null)
        {
            Debug.Log("Couldn't find end game stats label!");
            yield break;
        }
        
        while(endGameStats != null)
        {
            endGameStatsIndex = ++endGameStatsIndex % endGameStats.Length;
            endGameRunStatsLabel.gameObject.SendMessage("OnClick");
            yield return new WaitForSeconds(.25f);
            endGameRunStatsLabel.text = endGameStats[endGameStatsIndex];
            yield return new WaitForSeconds(3);
        }
    }
    
    
    /// <summary>
    /// Waits one second between the left and right panels. The objectives hint runs only when a
    /// RaceTheSunHUD instance exists. Without a player, the configure button and a fixed rank text
    /// are shown instead.
    /// </summary>
    IEnumerator DoEndGameSequence()
    {
        configureShipBtn.SetActive(false);
        
        NGUIManager.ActivateCodeEvent("DeathScreen_Left_Activate");
        UpdateRoundStatsScreen(Game());
        
        StartCoroutine("DoStatsLabelUpdates");
        
        yield return new WaitForSeconds(1f);
        
        Player p =  ThePlayer();
        
        NGUIManager.ActivateCodeEvent("DeathScreen_Right_Activate");
        
        nDeathTipIndex++;
        SaveGame.SetInt("death_tip_index", nDeathTipIndex);
        
        
        if(RaceTheSunHUD.Instance())
            yield return StartCoroutine(DoObjectivesHint());
        
        if(p)
        {            
            // The level is read before objectives complete, so crossing level 5 this round can be
            // detected. For example, going from 4 to 5 triggers the ability hint, while going from
            // 5 to 6 does not.
            int startLevel = p.Stats().Level;
            p.StatsLogic().EndRoundFixObjectives(p.Stats());
            
            yield return StartCoroutine(objectivesPanel.DoCompleteObjectives());
            
            // cool, move to the next set of objectives
            objectivesPanel.DoSwapObjectives();
            
            int newLevel = p.Stats().Level;
            p.StatsLogic().SaveToDisk(p.Stats(),true);
            
            // brand spankin' new goals for this round, maybe new ship unlocked
            objectivesPanel.UpdateConfigureShipBtnVis();
            if(newLevel >= 5 && startLevel < 5)
            {
                yield return StartCoroutine(DoAssignAbilitiesHint());
            }
            objectivesPanel.UpdateSelectedAbilities(p);
        }
        else
        {
            configureShipBtn.SetActive(true);
            SetRankLabelText("Current Rank: #9");
        }
        
        ActivatePlayAgainBtn();
        if (Debug.isDebugBuild) Debug.Log("ActivatePlayAgainBtn");
    }
    
    /// <summary>
    /// Finds the buttons by scene name and assigns listeners with '=', so repeated calls replace
    /// them. Play Again takes selection only when neither the player screen nor a highlight is up,
    /// which leaves focus with the hint.
    /// </summary>
    public void ActivatePlayAgainBtn()
    {
        NGUIManager.ActivateCodeEvent("DeathScreen_RestartBtn_Activate");
        
        GameObject playAgain = GameObject.Find("PlayAgainBtn");
        if(playAgain)
        {
            UIEventListener.Get(playAgain).onClick = onClickGameOver_PlayAgain;
            showPlayAgain = true;
            if(!showingPlayerScreen && !NGUIManager.isShowingHighlight)
                NGUIManager.SetSelectedObject(playAgain);
        }
        
        GameState game = Game();
        if(game)
        {
            leaderboardBtn.SetActive(game.currentMasterWorldInfo != null && game.currentMasterWorldInfo.hasLeaderboards);
        }
        
        UIEventListener.Get(GameObject.Find("HomeBtn")).onClick = onClick_Main;
        
    }
    
    public override GameObject GetDefaultSelectedButton()
    {
        if(showPlayAgain) return playAgainBtn;
        
        return null;
    }
}
