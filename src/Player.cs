/*
 * Drives the ship in a forward-running race: Update reads input, advances the power meter,
 * distance and score, and then calls DoPhysics, which turns steering into a velocity, adds a hover
 * spring and gravity and moves the CharacterController. Building contacts, clouds and powerup
 * touches arrive through callbacks and can start coroutines for shield saves, region warps, death
 * and camera moves. While those run, flags such as InShieldOrPortalEvent, bDead and bDoingIntro
 * suspend normal movement. Per-round numbers live in the CurrentRoundStats given to StartRound,
 * and lifetime stats go through the PlayerStats logic held by the GameState singleton.
 * InitGameMode must run once before StartRound, and a round ends through Die, NotifySunWentDown or
 * ForceGameOver, which share EndRoundCommon.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Player : MonoBehaviour
{
    /// <summary>
    /// Combo length that triggers a multiplier level-up in NotifyTouchedPowerup; it is a mutable
    /// static, so a change applies to every Player.
    /// </summary>
    public static int TRI_COMBO_COUNT_MAX = 5;

    /// <summary>
    /// Both accessors go to the GameState singleton on each call and return whatever stats objects
    /// it holds at that moment; StatsLogic supplies the rules (UpdateStat, IsItemUnlocked,
    /// IsAbilityActive) and Stats the data they act on.
    /// </summary>
    public PlayerStats StatsLogic()
    {
        return GameState.Instance().mStatsLogic;
    }

    public PlayerCurrentStats Stats()
    {
        return GameState.Instance().mStats;
    }
    
    /// <summary>
    /// The pickup counts live on roundStats, the CurrentRoundStats object handed to StartRound, so
    /// these properties work only after a round has started; DoJump, DoShieldEvent and the powerup
    /// handlers change the counts through them.
    /// </summary>
    public int NumJumpPowerups
    {
        get { return roundStats.numJumpPowerups; }
        set { roundStats.numJumpPowerups = value; }
    }
    
    public int NumShieldPowerups
    {
        get { return roundStats.numShieldPowerups; }
        set { roundStats.numShieldPowerups = value; }
    }

    /// <summary>
    /// Light level set by other code: UpdatePowerMeter drains the meter toward it, Update ends the
    /// round when it is 0 while the ship is slow, and the stuck-crash check in DoPhysics runs only
    /// while it is above 0.
    /// </summary>
    public float CurrentLightLevel
    {
        get { return mCurrentLightLevel; }
        set { mCurrentLightLevel = value; }
    }

    /// <summary>
    /// Power meter fill from 0 to 1 that trails mCurrentLightLevel; SolarEnergyDepleted treats 0.01
    /// or less as empty.
    /// </summary>
    private float mCurrentPowerLevelScale = 1f;

    private float mCurrentLightLevel = 1f;

    /// <summary>
    /// Fraction of the base speed added per stage in the speed formulas below.
    /// </summary>
    public float perStageSpeedIncrease = 0.2f;
    public float Distance()
    {
        return roundStats.distance;
    }
    public long Score()
    {
        return roundStats.score;
    }
    public int TriComboCount()
    {
        return roundStats.triComboCount;
    }
    public int Multiplier()
    {
        return roundStats.multiplier;
    }
    public int CurrentRegionTrisCollected()
    {
        return roundStats.trisCollectedThisRegion;
    }
    public int LastRoundCoinsCollected()
    {
        return roundStats.trisCollected;
    }

    public int LastRoundMaxMultiplier()
    {
        return roundStats.currentRoundMaxMultiplier;
    }

    public int ExtraPoints()
    {
        return roundStats.extraPoints;
    }

    public MusicGenerator MusicGenerator()
    {
        return mMusicGenerator;
    }

    /// <summary>
    /// The stage index comes from the spawn manager; StartRound treats -1 as the state before the
    /// first region, when it shows the intro sky message.
    /// </summary>
    public int Stage()
    {
        return GameState.Instance().SpawnManager().CurrentStage();
    }

    /// <summary>
    /// Returns true only for a new all-time best on the level's save key; the daily key is updated
    /// in the same pass but does not affect the result. Worlds without leaderboards save nothing
    /// and return false. Each key keeps the larger of the stored and new score, e.g. stored 5000
    /// and score 4200 leave 5000 and return false.
    /// </summary>
    private bool SetHighscoreIfNecessary(long score)
    {
        bool newLocalHigh = false;
        bool newDailyHigh = false;

        WorldInfo wi = GameState.Instance().currentMasterWorldInfo;

        if (wi.hasLeaderboards == false)
            return false;

        string saveKey;
		string saveKeyDaily;
        if (GameState.Instance().GetSaveKeysForLevel(wi, out saveKey, out saveKeyDaily))
        {
            long org = SaveGame.GetLong(saveKey, 0);
            newLocalHigh = score > org;
            SaveGame.SetLong(saveKey, (score > org ? score : org));

            // daily score
            long orgDaily = 0;
            // When the daily record is marked dirty, the stored daily value is ignored and the
            // score is compared against 0, so any positive score becomes the new daily best.
            bool dayOverride = SaveGame.DailyHighscoreIsDirty();
            if (!dayOverride)
				orgDaily = SaveGame.GetLong(saveKeyDaily, 0);
            newDailyHigh = score > orgDaily;
			SaveGame.SetLong(saveKeyDaily, (score > orgDaily ? score : orgDaily));

            // tracking points
            int scoreInt = (int)Math.Min(int.MaxValue, score);
            // The platform stat takes an int, so the long score is clamped to int.MaxValue first.
            Platform.SetStat(PlayerStats.POINTS_RUN, scoreInt, true);
			SaveGame.RecordDateInfo();
        }
        return newLocalHigh;
    }

    /// <summary>
    /// Speed cap for the current stage from the definition's base speed: base × (1 + stage ×
    /// perStageSpeedIncrease), never above absoluteMaxSpeed. Example: base 100, stage 2 and
    /// increase 0.2 give 140; stage -1 gives 80.
    /// </summary>
    public float CurrentStageSpeed()
    {
        return Mathf.Min(absoluteMaxSpeed, playerDef.maxSpeed * (1f + (Stage() * perStageSpeedIncrease)));
    }

    /// <summary>
    /// Same formula applied to the eased maxSpeed field, which DoPhysics moves toward the
    /// power-meter or boost target, so this cap rises and falls with solar power;
    /// UpdatePlayerDesiredVelocity uses it to limit forward speed.
    /// </summary>
    public float CurrentMaxSpeed()
    {
        return Mathf.Min(absoluteMaxSpeed, maxSpeed * (1f + (Stage() * perStageSpeedIncrease)));
    }

    /// <summary>
    /// The ground blur uses this as its full-speed reference; it scales the stage speed by the
    /// boost factor whether or not a boost is active.
    /// </summary>
    public float CurrentMaxSpeed_Boosted()
    {
        return CurrentStageSpeed() * mPowerupBoostMaxSpeedScale;
    }

    /// <summary>
    /// Called on each stage change with the new index. The "region" game variable is one-based,
    /// e.g. stage 2 sets 3. Stats, the bonus and the RegionCleared event run only past the starting
    /// stage, or when returning from a portal world, so the first spawn of a round does not count
    /// as a clear. The music is told about stage - 1 every time.
    /// </summary>
    public void AdvanceToStage(int stage)
    {
        int startIndex = 0;

        if (GameState.Instance().overrideParms != null)
            startIndex = GameState.Instance().overrideParms.startStageIndex;

        GameState.Instance().SetGameVar("region", (float)(stage+1));
        
        if(stage > startIndex || GameState.Instance().returningFromPortalWorld) // Dont trigger on first spawn
        {
            // The perfect bonus needs the HUD, since GiveExtraPoints and SetPlayerMessage write to
            // it.
            if (hudObj != null && Stats().bCollidedThisRegion == false)
            {
                PerfectRegionBonus();
            }
           
            StatsLogic().UpdateStat(Stats(), PlayerStatType.RegionsCleared, 1);

            // move current region stats into historical data
            StatsLogic().UpdateStat(Stats(), PlayerStatType.CoinsCollected_Region, -roundStats.trisCollectedThisRegion);
            StatsLogic().UpdateStat(Stats(), PlayerStatType.SpeedBoostsCollected_Region, -roundStats.currentRegionSpeedBoostsCollected);
            StatsLogic().UpdateStat(Stats(), PlayerStatType.Score_Region, (int)-roundStats.currentRegionScore);
            StatsLogic().UpdateStat(Stats(), PlayerStatType.BarrelRolls_Region, -roundStats.barrelRollsThisRegion);

            // The region-based counters are decided before the per-region fields are zeroed below.
            // A region with no right turn counts as a left-only clear and vice versa, so a region
            // with no turning at all counts for both.
            if (roundStats.trisCollectedThisRegion == 0)
                StatsLogic().UpdateStat(Stats(), PlayerStatType.Regions_NoTris, 1);

            if (!roundStats.bCurrentRegionTurnedRight)
                StatsLogic().UpdateStat(Stats(), PlayerStatType.RegionsCleared_TurnLeft, 1);

            if (!roundStats.bCurrentRegionTurnedLeft)
                StatsLogic().UpdateStat(Stats(), PlayerStatType.RegionsCleared_TurnRight, 1);

            if (GameState.Instance().IsApocalypseMode())
            {
                StatsLogic().UpdateStat(Stats(), PlayerStatType.RegionsCleared_Apocalypse, 1);
            }

            // Per-region tallies restart at zero for the next region; this must follow the stat
            // updates above that read them.
            roundStats.trisCollectedThisRegion = 0;
            roundStats.currentRegionScore = 0;
            roundStats.barrelRollsThisRegion = 0;
            roundStats.currentRegionSpeedBoostsCollected = 0;

            roundStats.bCurrentRegionTurnedLeft = false;
            roundStats.bCurrentRegionTurnedRight = false;

            Platform.StoreStats();
     
            StartCoroutine(EndStageMessage());

            GameEventStateManager.Instance().ExecuteEvent("RegionCleared", scriptComponent, -1, false);
        }

        mMusicGenerator.EndStage(stage - 1);
    }

    void PerfectRegionBonus()
    {
        // Worth 1000 base points before the multipliers applied in GiveExtraPoints; the message
        // shows for 3 seconds at priority 0.
        int pointsForClearingWithoutCollision = 1000;
        GiveExtraPoints(pointsForClearingWithoutCollision);

        SetPlayerMessage("PERFECT REGION!", 3, 0);
    }

    private IEnumerator EndStageMessage()
    {
        yield return new WaitForSeconds(1f);

        yield return new WaitForSeconds(2f);
    }

    /// <summary>
    /// The sky text is "Region" plus the one-based number with no space, e.g. stage 2 shows
    /// "Region3"; nothing is shown for stage 0. The text stays half a second past the stage start.
    /// </summary>
    public void BeginStageMessage(float timeToStageStart)
    {
        if(Stage() > 0)
            AddSkyMessage("Region" + (Stage()+1), timeToStageStart + 0.5f, 0.5f, 1f);
    }

    public float MaxSpeedDefault()
    {
        return playerDef.maxSpeed;
    }

    public float LastFrameDist()
    {
        return roundStats.lastFrameDistance;
    }

    /// <summary>
    /// Non-null messages are dropped while the player holds jumps and the HUD shows its jump
    /// button. A message replaces the current one only at equal or higher priority; null always
    /// passes and clears. Each accepted call bumps mPlayerMsgIndex, so timers of older messages no
    /// longer clear the label. Example: a priority-10 message blocks a later priority-5 one until
    /// its timer resets the priority to -1.
    /// </summary>
    public void SetPlayerMessage(string sMessage, float nForTime = -1, int nPriority = 0, bool doBlink = false)
    {
        if(sMessage != null && NumJumpPowerups > 0 && NGUIManager.Instance().gameHUD.ShowJumpButton())
        {
            return;
        }
        if(nPriority >= nPlayerMessagePriority || sMessage == null)
        {
            mPlayerMsgIndex++;
            StartCoroutine(SetPlayerMessageForTime(sMessage, nForTime, mPlayerMsgIndex, doBlink));
            nPlayerMessagePriority = nPriority;
        }        
    }
    
    /// <summary>
    /// A positive nForTime clears the label after that many seconds, but only if no newer message
    /// arrived in the meantime; zero or negative keeps the text until it is replaced or cleared
    /// with null.
    /// </summary>
    private IEnumerator SetPlayerMessageForTime(string sMessage, float nForTime, int msgIndex, bool doBlink)
    {
        if(!hudObj)
        {
            Debug.LogError("SetPlayerMessageForTime called with no hud!");
            yield break;
        }

        hudObj.messageLabel.text = sMessage;
        if (sMessage != null)
        {
            NGUIManager.ActivateCodeEvent("Hud_Message_Activate");
        }
        
        // The blink routine is started and stopped by name, so any blink from an earlier message
        // stops here before a new one may start.
        StopCoroutine("DoBlinkPlayerMessage");
        
        if(doBlink)
            StartCoroutine("DoBlinkPlayerMessage");
        
        if(nForTime > 0)
        {
            yield return new WaitForSeconds(nForTime);
            if(mPlayerMsgIndex == msgIndex)
            {
                hudObj.messageLabel.text = string.Empty;
                sPlayerMessage = null;
                nPlayerMessagePriority = -1;
                
                DeactivateHudMessage();
            }
        }
		else if (sMessage == null && sPlayerMessage != null) {
			DeactivateHudMessage();
		}
        
        sPlayerMessage = sMessage;
    }

    /// <summary>
    /// When the message object is already inactive in the hierarchy, it is switched off directly
    /// instead of firing the deactivate event.
    /// </summary>
    private void DeactivateHudMessage()
    {
        if (!hudObj.hudMsgObj.activeInHierarchy)
        {
            hudObj.hudMsgObj.gameObject.SetActive(false);
            return;
        }
        
        NGUIManager.ActivateCodeEvent("Hud_Message_Deactivate");
    }
    
    /// <summary>
    /// Captures the label text once and alternates it with empty text every half second until
    /// stopped by name.
    /// </summary>
    private IEnumerator DoBlinkPlayerMessage()
    {
        string msg = hudObj.messageLabel.text;
        while(true)
        {
            hudObj.messageLabel.text = msg;
            yield return new WaitForSeconds(0.5f);
            hudObj.messageLabel.text = string.Empty;
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Places the text where the ship will be when the visibility time ends: ahead by current
    /// forward speed × duration, at height 200 plus 100 per second beyond 4. Example: speed 100 and
    /// duration 7 put it 700 ahead at y 500. The object is rotated around the ship by rotation
    /// degrees, fades in from fog colour over one second to a colour visibilityPct of the way to
    /// its material colour, and is destroyed once the ship passes it. Returns null when there is no
    /// prefab.
    /// </summary>
    public GameObject AddSkyMessage(string sMessage, float nVisibilityDuration, float rotation = 0f, float visibilityPct = 1f, Vector3? overridePosition = null, GameObject overridePrefab = null)
    {
        GameObject prefab = overridePrefab ? overridePrefab : SkyMessageTemplate;
        if(prefab)
        {
            float shipSpeed = mDesiredVelocity.x;
            float offsetAhead = shipSpeed * nVisibilityDuration;            
            float offsetAboveMin = Mathf.Max(0, (nVisibilityDuration - 4) * 100);

            Vector3 position = new Vector3(transform.position.x + offsetAhead, 200f + offsetAboveMin, transform.position.z);

            // An override position replaces the computed one completely.
            if (overridePosition != null)
                position = overridePosition.Value;

            GameObject obj = Instantiate(prefab,position, prefab.transform.rotation);
            obj.transform.RotateAround(transform.position, Vector3.up, rotation);
            TextMesh mesh = obj.GetComponent<TextMesh>();
            MeshRenderer meshRenderer = obj.GetComponent<MeshRenderer>();
            mesh.text = sMessage;

            Color endColor = (Color32)Color.Lerp(RenderSettings.fogColor * 0.8f, meshRenderer.sharedMaterial.color, visibilityPct);
            StartCoroutine(LerpTextObjectColor(meshRenderer, RenderSettings.fogColor * 0.8f, endColor, 1.0f));

            // The object is registered for round cleanup as well as the pass check, so it is
            // removed by whichever comes first.
            GameState.Instance().spawnManager.AddRoundCleanupObj(obj);
            StartCoroutine(CleanupObjectWhenPlayerPasses(obj));

            return obj;
        }

        return null;
    }

    /// <summary>
    /// Fades linearly over time seconds; renderer.material gives the object its own material copy.
    /// The fade stops early if the renderer is destroyed.
    /// </summary>
    IEnumerator LerpTextObjectColor(MeshRenderer renderer, Color startColor, Color targetColor, float time)
    {
        float tTotal = time;
        while (time > 0f)
        {
            time -= Time.deltaTime;
            float pct = (tTotal - time) / tTotal;

            if (!renderer)
                yield break;

            renderer.material.color = Color.Lerp(startColor, targetColor, pct);

            yield return null;
        }
    }

    /// <summary>
    /// Checks once per second and also stops on game over, so objects still ahead at the end are
    /// destroyed.
    /// </summary>
    IEnumerator CleanupObjectWhenPlayerPasses(GameObject obj)
    {
        while (transform.position.x < obj.transform.position.x && GameState.Instance().mCurrentState != CurrentGameState.GS_GameOver)
            yield return new WaitForSeconds(1f);

        if(obj)
            Destroy(obj);
    }

    /// <summary>
    /// -1 means no decal was chosen and gives the default texture; any other value is treated as an
    /// ItemID and yields null when no unlock exists for it.
    /// </summary>
    private Texture GetTextureFromInt(int decalIndex)
    {
        if (decalIndex == -1)
        {
            return defaultTexture;
        }

        ItemUnlock unlock = StatsLogic().GetItemUnlock((ItemID)decalIndex);
        if (unlock == null)
            return null;

        return unlock.mItemTexture;
    }

    /// <summary>
    /// The scale is clamped to 0.05–5 and then doubled for the model, e.g. 1 gives a local scale of
    /// 2.
    /// </summary>
    public void SetupPlayerScale(float scale)
    {
        scale = Mathf.Clamp(scale, 0.05f, 5f);
        Transform playerModelTransform = transform.Find("ShipPivot/playership");
        playerModelTransform.localScale = new Vector3(scale, scale, scale) * 2f;
    }

    public Transform InitializeCameraRoot(Vector3 localPosition, Quaternion localRotation)
    {
        Transform cameraRoot = transform.FindChild("PlayerCameraPivot/PlayerCameraRoot");
        cameraRoot.localPosition = localPosition;
        cameraRoot.localRotation = localRotation;

        return cameraRoot;
    }

    /// <summary>
    /// Wraps an angle into -180..180, e.g. 350 becomes -10; the roll and camera code read Euler
    /// angles in 0..360 and need them in signed form.
    /// </summary>
    public float clamp180(float angle)
    {
        while (angle > 180) angle -= 360;
        while (angle < -180) angle += 360;
        return angle;
    }

    /// <summary>
    /// Hides or shows only the ship pivot and, once it is set up, the plane shadow; the controller
    /// and its collisions stay active.
    /// </summary>
    public void SetVisible(bool visible)
    {
        mShipPivot.gameObject.SetActive(visible);

        PlaneShadow planeShadow = GetComponent<PlaneShadow>();
        if (planeShadow && planeShadow.IsSetup)
        {
            planeShadow.SetEnabled(visible);
        }
    }

    /// <summary>
    /// Scales the current time scale and clamps the result to 0.25–2, e.g. 1.5 applied twice gives
    /// 2.25, stored as 2.
    /// </summary>
    public void UpdateTimeFactor(float scalar)
    {
        float newTimeScale = Mathf.Clamp(scalar * Time.timeScale, 0.25f, 2f);
        Time.timeScale = newTimeScale;
        SetPlayerMessage("Time Scale: " + Time.timeScale, 1f, 10);
    }

    /// <summary>
    /// Later checks override earlier ones, so JumpMaster2 gives 3 even without JumpMaster; with
    /// neither ability the cap is 1 or 0 by the Pickup_Jump unlock.
    /// </summary>
    public int MaxJumps()
    {
        PlayerStats logic = StatsLogic();
        PlayerCurrentStats stats = Stats();

        int maxJumps = 0;
        // Set max jump count
        maxJumps = logic.IsItemUnlocked(stats, ItemID.Pickup_Jump) ? 1 : 0;

        if (logic.IsAbilityActive(stats, ItemID.Ability_JumpMaster))
            maxJumps = 2;

        if (logic.IsAbilityActive(stats, ItemID.Ability_JumpMaster2))
            maxJumps = 3;

        return maxJumps;
    }

    /// <summary>
    /// Same tiering as MaxJumps, applied to shields.
    /// </summary>
    public int MaxShields()
    {
        PlayerStats logic = StatsLogic();
        PlayerCurrentStats stats = Stats();

        int maxShields = 0;

        // Set max shield count
        maxShields = logic.IsItemUnlocked(stats, ItemID.Pickup_Shield) ? 1 : 0;

        if (StatsLogic().IsAbilityActive(Stats(), ItemID.Ability_ShieldMaster))
            maxShields = 2;

        if (StatsLogic().IsAbilityActive(Stats(), ItemID.Ability_ShieldMaster2))
            maxShields = 3;

        return maxShields;
    }

    /// <summary>
    /// HUD slot 0 shows jumps and slot 1 shows shields, each as current count over maximum.
    /// </summary>
    private void UpdateHUD_Jumps()
    {
        int currJumps = roundStats.numJumpPowerups;

        int maxJumps = MaxJumps();

        hudObj.UpdatePickupCount(0, currJumps, maxJumps);
        hudObj.OnUpdateJumpVisibility();
    }

    private void UpdateHUD_Shields()
    {
        int maxShields = MaxShields();

        hudObj.UpdatePickupCount(1, roundStats.numShieldPowerups, maxShields);
    }

    /// <summary>
    /// Restores the FOV. When a camera root is set, the primary camera is detached from whatever
    /// parent it has, including the death pivot, before that pivot is destroyed.
    /// </summary>
    public void CleanupRound()
    {
        Camera.main.fieldOfView = mCameraDefaultFOV;
        if(mCameraRoot)
            GameState.Instance().primaryCamera.transform.parent = null;
        if(deathCamPivot)
            Destroy(deathCamPivot);

        DiscardDeathScreenshot();
    }

    /// <summary>
    /// After a one-second delay, shows a random story line at a fixed world position for seven
    /// seconds at half visibility.
    /// </summary>
    private IEnumerator IntroSkyMessage()
    {
        yield return new WaitForSeconds(1f);

        if (StoryMsgs)
            AddSkyMessage(StoryMsgs.GetRandomMessage(), 7.0f, 0f, 0.5f, new Vector3(316, 178, 228), SkyMessageTemplate_Intro);
    }

    /// <summary>
    /// Without Feature_Multiplier the start is 1. Otherwise the highest StartingMultiplier unlock
    /// wins and gives its tier plus one, e.g. StartingMultiplier3 gives 4 when StartingMultiplier4
    /// and 5 are locked.
    /// </summary>
    public int GetStartMultiplier()
    {
        int startMult = 1;
        if (StatsLogic().IsItemUnlocked(Stats(), ItemID.Feature_Multiplier))
        {
            if (StatsLogic().IsItemUnlocked(Stats(), ItemID.StartingMultiplier5))
                startMult = 6;
            else if (StatsLogic().IsItemUnlocked(Stats(), ItemID.StartingMultiplier4))
                startMult = 5;
            else if (StatsLogic().IsItemUnlocked(Stats(), ItemID.StartingMultiplier3))
                startMult = 4;
            else if (StatsLogic().IsItemUnlocked(Stats(), ItemID.StartingMultiplier2))
                startMult = 3;
            else if (StatsLogic().IsItemUnlocked(Stats(), ItemID.StartingMultiplier1))
                startMult = 2;
        }
        return startMult;
    }

    /// <summary>
    /// One-time setup that StartRound relies on: it caches the transform, controller, HUD, camera
    /// and music generator, and adds the script component and coin audio source. Calling it again
    /// would add further components and rescale the controller a second time.
    /// </summary>
    public void InitGameMode(PlayerDefinition PlayerDef)
    {
        if (UnityEngine.Debug.isDebugBuild)
        {
            Debug.Log("Player.InitGameMode");
        }
        if (StatsLogic() == null)
        {
            Debug.Log("StatsLogic() returned null in Player.Init()!");
        }
        if (Stats() == null)
        {
            Debug.Log("Stats() returned null in Player.InitGameMode()!");
        }

        myT = transform;
        GameState.Instance().mPlayer = this;

        character = GetComponent<CharacterController>();
        scriptComponent = gameObject.AddComponent<SpawnObjectScriptBase>();
        playerDef = PlayerDef;
        hudObj = NGUIManager.Instance().gameHUD;
        mCameraDefaultFOV = Camera.main.fieldOfView;
        mCameraDefaultAspect = Camera.main.aspect;
        mCamera = Camera.main.transform;
        desiredFloatHeight = playerDef.floatHeight;

        GameState.Instance().GetCameraStartCoords(out mCameraStartPos, out mCameraStartRot);
        mHorizonOffset = GameState.Instance().sunPivot.mHorizonRootObjOffset;

        mCoinAudioSource = gameObject.AddComponent<AudioSource>();

        mMusicGenerator = GameState.Instance().mMusicGenerator;

        RaceTheSunHUD.Instance().SetPlayer(this);

        if (mGroundBlurPrefab)
            mGroundBlurObj = Instantiate(mGroundBlurPrefab);

        float scale = playerDef.playerScale;
        // Extra height the scaled controller needs, computed before the height itself is scaled:
        // (scale × h)/2 − h/2. Example: height 2 and scale 2 give 1; StartRound moves the
        // controller up by this amount.
        scaleHeightOffset = ((scale * character.height)/2) - (character.height)/2;
        SetupPlayerScale(scale);
        
        character.height *= scale;
        character.radius *= scale;

        InitWingtipFX();
    }

    /// <summary>
    /// Resets the ship, camera, materials, meters and flags for a new round using the given stats
    /// object, which the pickup properties and scoring then write into. InitGameMode must have run
    /// first. The method ends with the ship already moving at CurrentMaxSpeed and the intro
    /// coroutine running.
    /// </summary>
    public void StartRound(CurrentRoundStats roundStats, PlayerDefinition PlayerDef)
    {
        StopCoroutine("DoDeathSequence");

        this.roundStats = roundStats;

        activatedHud = false;
        touchedCloud = false;

        Transform playerStart = GameState.Instance().mPlayerStartPoint;
        myT.position = playerStart.position;
        myT.rotation = playerStart.rotation;
        mShipPivot.localRotation = Quaternion.identity;

        // Skipping the intro starts the ship two grid cells further along x.
        if(GameState.Instance().worldDef.skipIntro)
            myT.position += new Vector3(GameState.Instance().spawnManager.GridSize() * 2, 0, 0);
        
        mCamera.position = mCameraStartPos;
        mCamera.rotation = mCameraStartRot;
        InitializeCameraRoot(PlayerDef.cameraOffset.ToVector(), Quaternion.Euler(PlayerDef.cameraRotation.ToVector()));
        //Tell the render list to recalculate rendering
        bool jumpPowerupMeshVisible = mJumpPowerupMesh.enabled;
        mJumpPowerupMesh.enabled = true;
        
        mJumpPowerupMesh.enabled = jumpPowerupMeshVisible;
        
        bool shieldPowerupMeshVisible = mShieldPowerupMesh.enabled;
        mShieldPowerupMesh.enabled = true;
        mShieldPowerupMesh.enabled = shieldPowerupMeshVisible;

        character.Move(new Vector3(0, scaleHeightOffset, 0));

        roundStats.prevXPos = myT.position.x;

        // The projector materials are copied, so the per-player decals set below change only this
        // ship's copies and not the shared material asset.
        Material leftDecalMatTemp = new Material(leftProjector.material);
        leftProjector.material = leftDecalMatTemp;
        Material rightDecalMatTemp = new Material(rightProjector.material);
        rightProjector.material = rightDecalMatTemp;

        leftDecalMat = leftProjector.material;
        rightDecalMat = rightProjector.material;

        NGUIScreen_Badge.SetDecalToMaterial(leftDecalMat, GetTextureFromInt(Stats().leftDecal));
        NGUIScreen_Badge.SetDecalToMaterial(rightDecalMat, GetTextureFromInt(Stats().rightDecal));

        // The glow material is copied once per round and shared by the glow mesh and both booster
        // jets, so UpdatePowerMeter tints all three through one material.
        if (mGlowMesh)
            shipGlowMaterial = Instantiate(mGlowMesh.material);
        else
            Debug.Log("mGlowMesh was null!");

        mGlowMesh.material = shipGlowMaterial;
        this.mBoosterJets[0].material = shipGlowMaterial;
        this.mBoosterJets[1].material = shipGlowMaterial;

        trailTwister = GetComponent<TrailTwist>();
        twistMaterial = twistShaderMesh.material;

        if (mTurnJets)
            mTurnJets.SetActive(StatsLogic().IsAbilityActive(Stats(), ItemID.Ability_TurningJets));
        else
            Debug.Log("mTurnJets were null!");

        bRacing = true;

        maxSpeedTarget = playerDef.maxSpeed;

        hudObj.portalIndicatorObj.SetActive(GameState.Instance().inPortalWorld);

        mShieldPowerupMesh.enabled = NumShieldPowerups > 0;
        mJumpPowerupMesh.enabled = NumJumpPowerups > 0;



        roundStats.bCurrentRegionTurnedLeft = false;
        roundStats.bCurrentRegionTurnedRight = false;

        // The meter starts at its top level, and UpdatePowerMeter(0) runs with light at 1 to
        // refresh the meter display.
        mCurrentPowerMeterLevel = mPowerMeterLevels.Length - 1;
        mReducedPowerTime = 0f;

        mCurrentLightLevel = 1.0f;
        UpdatePowerMeter(0f);

        SetVisible(true);

        // Re-enables the collision between buildings and layer 11 that DeathSequence turns off.
        Physics.IgnoreLayerCollision(GameState.LAYER_BUILDINGS, 11, false);

        // Coroutines started by name in the previous round are stopped, so they cannot move the
        // camera or change the FOV during this one.
        StopCoroutine("DoGameOverCameraSequence");
        StopCoroutine("LerpCameraFOVInternal");

        mTurnAccel = 0;
        mDesiredVelocity = Vector3.zero;
        mPowerupBoostTimeLeft = 0f;

        roundStats.lastFrameDistance = 0f;

        StopCoroutine("DoIntroSequence");
        sunWentDownThisRound = false;

        // Resets FOV, detaches the camera from the last round's death pivot and destroys that
        // pivot before the intro reattaches the camera.
        CleanupRound();

        bDead = false;

        mGryoWheel = 0f;
        // Null clears any leftover message regardless of priority.
        SetPlayerMessage(null);

        UpdateHUD_Jumps();
        UpdateHUD_Shields();

        if(Stage() == -1)
            StartCoroutine(IntroSkyMessage());

        // Restarted so that only one ground-follow loop runs.
        StopCoroutine("UpdateHorizonAndGround");
        StartCoroutine("UpdateHorizonAndGround");

        StartCoroutine("DoIntroSequence");

        // maxSpeed is set before the velocity is computed from it; the stage factor in
        // CurrentMaxSpeed still applies.
        maxSpeed = playerDef.maxSpeed;
        mDesiredVelocity = new Vector3(CurrentMaxSpeed(), 0, 0);
    }

    public void ResetHud()
    {
        UpdateMultiplierHud();
        hudObj.UpdateAbilities();
        hudObj.ResetHud();
    }

    public int LatestRoundTime()
    {
        return latestRoundTime;
    }
    
    /// <summary>
    /// The round time is whole seconds since roundStats.roundStartTime, truncated. bReadyToRestart
    /// stays false until DoGameOverCameraSequence sets it 1.5 seconds into the death camera.
    /// </summary>
    public void EndRound()
    {
        bReadyToRestart = false;
        bRacing = false;
        
        latestRoundTime = (int)(Time.time - roundStats.roundStartTime);
		
        Analytics.TrackEvent("Gameplay", "Finished_Round", "dist", (int)roundStats.distance);
        Analytics.TrackEvent("Gameplay", "Finished_Round", "Round_Time", latestRoundTime);
        Analytics.TrackEvent("Gameplay", "Finished_Round", "Regions_Cleared", Stage());
        Analytics.TrackEvent("Gameplay", "Finished_Round", "Score", (int)Score());
        Analytics.TrackEvent("Gameplay", "Finished_Round", "ExtraPoints", ExtraPoints());
        
        StartCoroutine("DoDeathSequence");
        StopCoroutine("CountRoundTimePlayed");
        Platform.StoreStats();
    }
    
    private bool HitActionKey()
    {
        return cInput.GetButtonDown("Action");
    }

    private bool WantsAccelerate()
    {
        return cInput.GetButton("Action");
    }
    
    /// <summary>
    /// Moves start toward target by at most speed and lands exactly on the target when closer.
    /// Example: 10 toward 13 with step 2 gives 12, then 13. The step is expected to be
    /// non-negative.
    /// </summary>
    public static float LinearLerp(float start, float target, float speed)
    {
        float delta = target - start;
        float val = start + Mathf.Sign(delta) * speed;
        if(Mathf.Abs(delta) <= speed) val = target;
        return val;
    }

    /// <summary>
    /// True while a portal entry, shield event or region warp owns the ship; Update and DoPhysics
    /// skip input and movement then, and the coroutines move the ship themselves.
    /// </summary>
    public bool InShieldOrPortalEvent { get { return enteringPortal || inShieldCoroutine || inWarpCoroutine; } }

    /// <summary>
    /// Per-frame movement, called at the end of Update: eases maxSpeed, builds the steering
    /// velocity, adds hover spring and gravity, moves the controller, then handles roll, camera
    /// tilt, pending jumps, HUD reveal and the stuck crash. A zero deltaTime returns early, so the
    /// divisions by deltaTime below never see zero.
    /// </summary>
    private void DoPhysics()
    {
        if(playerDef == null)
            return;

        float deltaTime = Time.deltaTime;

        if(deltaTime == 0f)
            return;

        // Scrapes add to stuckFactor (OnControllerColliderHit); it decays by one per second, never below 0.
        stuckFactor = Mathf.Max(0f, stuckFactor - Time.deltaTime);

        // Without an active boost, the target speed follows the current power meter level's speed
        // scale; a boost sets the target itself in NotifyTouchedPowerup, and EndBooster restores
        // it.
        if(mPowerupBoostTimeLeft <= 0)
        {
            maxSpeedTarget = playerDef.maxSpeed * mPowerMeterLevels[mCurrentPowerMeterLevel].mSpeedScale;
        }

        //Don't take any physics and input actions while on shield or portal events
        if (InShieldOrPortalEvent)
        {
            return;
        }

        // Speed rises toward the target at 200 per second and falls at 50 per second. Example:
        // maxSpeed 100, target 60 and deltaTime 0.02 give 99.
        if( maxSpeedTarget != maxSpeed )
        {
            float speed = 200f;
            if(maxSpeedTarget < maxSpeed) 
                speed = 50f;
            
            maxSpeed = LinearLerp(maxSpeed, maxSpeedTarget, speed*deltaTime);
        }

        if (!bDead && bRacing)
        {
            UpdatePlayerDesiredVelocity();
        }

        RaycastHit hitInfo;
        Vector3 gravity = Physics.gravity;

        Vector3 playerPos = myT.position;
        playerPos.y += character.center.y;

        float feetHeight = character.height * 0.5f;
        float desiredHeight = desiredFloatHeight + feetHeight;

        // The ray is as long as the ship's height above 0; when nothing is hit, that height is
        // taken as the distance to the surface.
        float testLength = Mathf.Abs(myT.position.y);
        float raycastDistance = testLength;
        if(testLength > 0)
        {
            if(Physics.Raycast(playerPos, Vector3.down, out hitInfo, testLength, (1 << GameState.LAYER_BUILDINGS) | (1 << GameState.LAYER_GROUND)))
            {
                raycastDistance = hitInfo.distance;
            }
        }

        // Below the hover height a spring pushes up with reboundForce × depth minus reboundDamping
        // × vertical velocity, clamped to 0–100. Example: 2 units low and still, with the
        // defaults, gives 50 × 2 = 100.
        float heightDiff = raycastDistance - desiredHeight;
        float rebounder = 0f;
        if (heightDiff < 0.0f)
        {
            float zv = reboundDamping * mDesiredVelocity.y;
            rebounder = Mathf.Clamp(reboundForce * -heightDiff - zv, 0f, 100f);
        }

        // During the intro, gravity and the spring are off and the ship is pinned at hover height.
        if (bDoingIntro && !bDead)
        {
            gravity = Vector3.zero;
            rebounder = 0f;
            myT.position = new Vector3(myT.position.x, desiredHeight, myT.position.z);
        }

        // Airborne means more than one unit above hover height; distance and pickup stats use this
        // flag.
        isInAir = (heightDiff > 1.0f);

        //gravity will be in m/s so need to convert  to m/frame
        mDesiredVelocity += (gravity + new Vector3(0, rebounder, 0)) * deltaTime;

        Vector3 prevPosition = myT.position;
        Vector3 deltaPosition = mDesiredVelocity * deltaTime;

        //Prevent going through the ground when falling back down after jumping
        float floatTweak = desiredHeight * 0.65f;
        // The step is cut short when it would take the ship below 65% of the hover height, e.g. a
        // hover height of 10 keeps y at 6.5 or more.
        float distToBottom = deltaPosition.y + myT.position.y - floatTweak;
        if (distToBottom < 0)
        {
            deltaPosition.y -= distToBottom;
        }

        character.Move(deltaPosition);
        Vector3 lastFrameMove = myT.position - prevPosition;
        Vector3 measuredVelocity = lastFrameMove / deltaTime;

        // When the controller moved the ship up faster than intended, such as when sliding up a
        // slope, that upward speed is kept so the spring does not fight it.
        if (measuredVelocity.y > mDesiredVelocity.y)
        {
            mDesiredVelocity.y = measuredVelocity.y;
        }

        UpdateGroundBlur();

        if(bRacing && !bDoingIntro)
        {
        
            #region orientation control

            // Maximum bank in degrees; steering input maps linearly onto it.
            float roll = 45f;
			
            float planeRoll = clamp180(mShipPivot.localRotation.eulerAngles.z);
            float deltaRoll = planeRoll - lastFrameRoll;
            float rollSpeed = deltaRoll / Time.deltaTime;
            UpdateTrailTwist(rollSpeed);
            lastFrameRoll = planeRoll;

            // While banked, steering against the current bank is weakened by (1 − |roll|/60); at
            // 30° it works at half strength, and at 60° or more the bank does not move against the
            // input.
            float turnAccelScale = Mathf.Clamp(Mathf.Abs(planeRoll)/60.0f, 0, 1);
            float turnAccelScaleInvert = 1-turnAccelScale;

            float targetRoll = -mTurnAccel * roll;
            // Each frame the target bank moves 5 × deltaTime of the way from the current roll
            // toward the input bank, clamped to ±45°.
            float bankSpeed = Mathf.Clamp(Time.deltaTime * 5.0f, 0, 1);

            targetRoll = targetRoll * bankSpeed + planeRoll * (1 - bankSpeed);
            targetRoll = Mathf.Clamp(targetRoll, -roll, roll);

            // A barrel roll turns a full 360° in half a second and overrides normal banking until
            // it is done.
            if (doingBarrelRoll)
            {
                barrelRollPct += Time.deltaTime * 2;

                if (barrelRollPct > 1)
                {
                    doingBarrelRoll = false;
                }

                float barrelDir = 360 * barrelRollDirection * barrelRollPct;

                mShipPivot.eulerAngles = new Vector3(0, mShipPivot.eulerAngles.y, barrelDir);
            }
            else
            {
                float deltaToAdd = targetRoll - planeRoll;

                if (mTurnAccel != 0 && Mathf.Sign(mTurnAccel) != Mathf.Sign(deltaToAdd))
                {
                    deltaToAdd = deltaToAdd * turnAccelScaleInvert;
                }

                mShipPivot.Rotate(Vector3.forward, deltaToAdd, Space.Self);
            }

            // Pitch is cleared each frame, so the pivot only yaws and rolls.
            mShipPivot.eulerAngles = new Vector3(0, mShipPivot.eulerAngles.y, mShipPivot.eulerAngles.z);
            planeRoll = clamp180(mShipPivot.eulerAngles.z);

            // The wingtip effect on a side shows past 90% of the maximum bank, 40.5°, and only
            // when the ship is grounded and not rolling.
            UpdateWingtipFX(1, planeRoll < -roll * 0.9f && !isInAir && !doingBarrelRoll);
            UpdateWingtipFX(0, planeRoll > roll * 0.9f && !isInAir && !doingBarrelRoll);
            
            if(mCamera && !bDoingIntro)
            {
                // Camera roll follows sideways speed, 5° at full strafe speed, plus the inverse of
                // mGryoWheel.
                float strafeRel = (measuredVelocity.z / playerDef.maxStrafeSpeed);
                float targetRot = clamp180(strafeRel * 5.0f);
                targetRot += -mGryoWheel;

                float currentRot = clamp180(mCamera.localRotation.eulerAngles.z);
                float delta = targetRot - currentRot;
                mCamera.Rotate(Vector3.forward, delta, Space.Self);
            }

            #endregion

            #region Jump Powerup
            // A pending jump from Update is used here only while jumps remain; bPendingAction is
            // cleared at the end of every call either way.
            if(roundStats.numJumpPowerups > 0 && bPendingAction)
            {
                DoJump();
                bPendingAction = false;
            }
            #endregion

            #region slide tutorial
            // hide until ship advanced after tapping go
            if(!hudObj.gameObject.activeInHierarchy && roundStats.distance > 500)
            {
                // The HUD appears once the ship passes 500 distance, with a steering hint during
                // the first two rounds played.
                NGUIManager.ActivateCodeEvent("GameHud_Activate");
                if(StatsLogic().GetStat(Stats(), PlayerStatType.RoundsPlayed, true) < 2)
                    HintManager.TryHint(HintType.Steer);

                activatedHud = true;
            }
            #endregion
            
            #region check collision
            // A stuck crash needs more than 5 distance, forward controller speed below 10% of the
            // base speed, death enabled, no shield event, a living ship and light above 0. A held
            // shield takes the hit instead of death.
            if (roundStats.distance > 5 && character.velocity.x < MinSpeed() && bNoDeath == false && !inShieldCoroutine && !bDead && CurrentLightLevel > 0)
            {
                if(NumShieldPowerups > 0)
                    StartCoroutine(DoShieldEvent());
                else
                {
                    Debug.Log("stuck crash");
                    mDesiredVelocity = Vector3.zero;
                    Die();
                }
            }
            #endregion
        }

        // Falling below y -200 goes straight to the launch screen without the death path.
        if(myT.position.y < -200f)
        {
            FellOutOfWorld();
        }
        bPendingAction = false;
    }

    /// <summary>
    /// Every quarter second the horizon root and ground object are moved under the ship at y 0.
    /// </summary>
    private IEnumerator UpdateHorizonAndGround()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.25f);

            Vector3 posUnderPlayer = transform.position;
            posUnderPlayer.y = 0;

            GameObject horizonRoot = GameState.Instance().mHorizonRoot;
            if (horizonRoot)
                horizonRoot.transform.position = posUnderPlayer;

            GameObject ground = GameState.Instance().mGroundObject;
            ground.transform.position = posUnderPlayer;
        }
    }

    /// <summary>
    /// The twist is -0.25 × roll speed, or -0.15 × roll speed during a barrel roll, clamped to ±150
    /// and then averaged half-and-half with last frame's value. Example: a roll speed of 200°/s
    /// from rest gives -50, stored as -25. The shader gets the negated value in radians.
    /// </summary>
    private void UpdateTrailTwist(float rollSpeed)
    {
        float twistValue = -rollSpeed * 0.25f;
        float lerpInSpeed = 0.5f;

        if (doingBarrelRoll)
        {
            twistValue = -rollSpeed * 0.15f;
        }

        float maxTwist = 150.0f;
        twistValue = Mathf.Clamp(twistValue, -maxTwist, maxTwist);
        currentTwistValue = twistValue * lerpInSpeed + currentTwistValue * (1 - lerpInSpeed);

        trailTwister.twistValue = currentTwistValue;

        twistMaterial.SetFloat("_Amount", -currentTwistValue * Mathf.Deg2Rad);
    }
    
    public void NotifyHitCloud()
    {
        StatsLogic().UpdateStat(Stats(), PlayerStatType.CloudsTouched, 1);
    }

    // Clouds are triggers on LAYER_CLOUDS (WorldSpawnManager); the first one in a round brings the hint.
    void OnTriggerEnter(Collider c)
    {
        if (c.gameObject.layer != GameState.LAYER_CLOUDS)
            return;
        // touchedCloud is reset by StartRound, so the hint is tried at the first cloud of each
        // round; every cloud adds to the stat.
        if (!touchedCloud)
            HintManager.TryHint(HintType.AvoidClouds);
        touchedCloud = true;
        NotifyHitCloud();
    }

    /// <summary>
    /// Velocity as the controller reports it, not mDesiredVelocity.
    /// </summary>
    public Vector3 MeasuredVelocity()
    {
        return character.velocity;
    }

    private void FellOutOfWorld()
    {
        GameState.Instance().GotoLaunchScreen(true);
    }

    /// <summary>
    /// Pausing shows the game HUD if it is not up yet. Unpausing blocks the action key for 0.05
    /// seconds, so the press that resumes play does not also jump.
    /// </summary>
    public void SetPaused(bool paused)
    {
        if(paused)
        {
            if(!activatedHud)
            {
                NGUIManager.ActivateCodeEvent("GameHud_Activate");
                activatedHud = true;
            }
        }
        else
        {
            actionDebounce = Time.time + 0.05f;
        }
    }

    /// <summary>
    /// Picks the water or default wingtip effects by the world's ground type; UpdateWingtipFX
    /// toggles the chosen pair.
    /// </summary>
    private void InitWingtipFX()
    {
        if (GameState.Instance().spawnManager.worldDef.groundIsWater)
        {
            wingTipFX[0] = wingTipFX_Water[0];
            wingTipFX[1] = wingTipFX_Water[1];
        }
        else
        {
            wingTipFX[0] = wingTipFX_Default[0];
            wingTipFX[1] = wingTipFX_Default[1];
        }
    }

    /// <summary>
    /// Toggles only on change, using wingTipStates to skip repeated SetActive calls.
    /// </summary>
    private void UpdateWingtipFX(int index, bool state)
    {
        if (wingTipStates[index] != state)
        {
            wingTipFX[index].SetActive(state);
            wingTipStates[index] = state;
        }
    }

    /// <summary>
    /// 10% of the base speed, e.g. 10 for base 100; used by the stuck crash and the sunset end.
    /// </summary>
    private float MinSpeed()
    {
        return playerDef.maxSpeed * 0.1f;
    }

    /// <summary>
    /// One row of the power meter table; the index derived from the fill level picks the speed
    /// scale that DoPhysics reads.
    /// </summary>
    [Serializable]
    public class PowerMeterLevel
    {
        public float mMeterScale;
        public float mSpeedScale;
    }

    public float maxSpeedDefault;
    public float strafeAccel;
    public float maxStrafeSpeed;
    public float strafeBrakeAccel;
    public float strafeBrakeFriction;
    public float accel;
    public float desiredFloatHeight;
    private bool isInAir;
    public float absoluteMaxSpeed;
    /// <summary>
    /// Current speed cap before the stage factor, eased toward maxSpeedTarget in each physics step.
    /// </summary>
    private float maxSpeed;
    private float maxSpeedTarget;
    public float mPointsPerDistance;
    public float mInputAccelPerSec;
    public float mInputBlendOutFactor;
    public Transform mShipPivot;
    public MeshRenderer mShipMesh;
    public Transform mCameraPivot;
    public MeshRenderer mMeterMesh;
    public MeshRenderer mGlowMesh;
    public GameObject mTurnJets;
    [NonSerialized]
    public Material shipGlowMaterial;

    public AudioClip mMeterSound;
    public AudioClip Sound_UseShield;
    public AudioClip mTriLevelupSound;
    public AudioClip mPowerupGrabSound1;
    public AudioClip mPowerupGrabSound2;
    private int mPowerupGrabSoundIdx = 0;
    public AudioSource engineAudioSource;

    public float switchBackAccelIncrease = 1.0f;
    public Color meterBlinkColor;
    public GameObject[] wingTipFX_Default = new GameObject[2];
    public GameObject[] wingTipFX_Water = new GameObject[2];
    /// <summary>
    /// The active wingtip pair, filled by InitWingtipFX; wingTipStates mirrors their active flags.
    /// </summary>
    private GameObject[] wingTipFX = new GameObject[2];
    private bool[] wingTipStates = new bool[2];
    public MeshRenderer[] mBoosterTrailPlanes = new MeshRenderer[2];
    public MeshRenderer[] mBoosterJets = new MeshRenderer[2];

    public float mPowerupJumpImpulse = 100;
    public float mTurningJetsMod = 1.25f;

    TrailTwist trailTwister;
    public MeshRenderer twistShaderMesh;
    Material twistMaterial;
    float currentTwistValue;

    private Transform myT;
    private Transform mCamera;
    private Vector3 mCameraVelocity;
    public Transform mCameraRoot;
    public Transform mGroundMesh;
    public TextMesh mDistanceHUD;
    public ParticleSystem mParticlePrefab;
    public GameObject mMagnetFXPrefab;
    [NonSerialized]
    public NGUIScreen_GameHud hudObj;
    /// <summary>
    /// Intended velocity in world space. Steering writes x and z, while the spring, gravity and
    /// jumps write y, and the controller moves by it each frame.
    /// </summary>
    public Vector3 mDesiredVelocity = Vector3.zero;
    
    public Vector3 mHorizonOffset;
    
    public GameObject mGroundBlurPrefab;
    private GameObject mGroundBlurObj;
    public GameObject wingTipFX_WaterPrefab;

    private PlayerDefinition playerDef;
    private float scaleHeightOffset;
    /// <summary>
    /// Grows by 0.1 per building contact and drops by one per second, never below 0; above 0.2, a
    /// contact is checked for a crash even when it is not head-on.
    /// </summary>
    private float stuckFactor;

    public MeshRenderer mJumpPowerupMesh;
    public MeshRenderer mShieldPowerupMesh;
    
    public GameObject mShieldPortalPrefab;
    
    private bool inShieldCoroutine = false;
    private bool inWarpCoroutine = false;
    
    public GameObject mWarpPortalPrefab;
    
    public float mPowerupBoostTime;
    public float mPowerupBoostMaxSpeedScale;
    public float mPowerupBoostAccelScale;
    /// <summary>
    /// Seconds of boost left, counted down in UpdatePlayerDesiredVelocity, which calls EndBooster
    /// at zero.
    /// </summary>
    private float mPowerupBoostTimeLeft = 0;

    public string gameEventTest = string.Empty;
    
    public GameObject SkyMessageTemplate;
    public GameObject SkyMessageTemplate_Intro;

    public ParticleSystem mDeathFXTemplate;
    public GameObject spawnedDeathFX;
    public ParticleSystem mDeathEmberFXTemplate;

    public bool bNoDeath = false;

    public StoryMessages StoryMsgs;

    private Vector3 mCameraStartPos;
    private Quaternion mCameraStartRot;
    
    private float barrelRollPct = 0;
    private bool doingBarrelRoll = false;
    private float barrelRollDirection = 0f;

    private float lastFrameRoll = 0;

    private string deathMethodStr = string.Empty;
    private string scoreString = string.Empty;
    
    /// <summary>
    /// Per-round numbers shared with the rest of the game; StartRound replaces this object.
    /// </summary>
    [NonSerialized]
    public CurrentRoundStats roundStats;

    [NonSerialized]
    public MusicGenerator mMusicGenerator;

    public float mCameraDefaultFOV;
    public float mCameraDefaultAspect;

    public AudioClip Sound_ScrapeBuilding;
    public AudioClip Sound_Crashed;
    public AudioClip Sound_Jumped;

    private AudioSource mCoinAudioSource;

    private CharacterController character;

    bool sunWentDownThisRound = false;
    
    /// <summary>
    /// Levels run from empty at index 0 to full at the last index.
    /// </summary>
    public PowerMeterLevel[] mPowerMeterLevels;
    int mCurrentPowerMeterLevel;
    float mReducedPowerTime = 0.0f;

    float mTimeInShadow = 0.0f;

    /// <summary>
    /// Set by Update when the action key is pressed with jumps in hand, and consumed or cleared in
    /// the same frame's DoPhysics.
    /// </summary>
    bool bPendingAction = false;

    /// <summary>
    /// Increases with each accepted message; a message's timer clears the label only when this
    /// still equals its own index.
    /// </summary>
    int mPlayerMsgIndex = 0;

    bool bRacing = false;
    public bool bReadyToRestart = false;
    bool bDead = false;
    bool enteringPortal = false;

    /// <summary>
    /// Time.time before which the action key is ignored; set by SetPaused.
    /// </summary>
    float actionDebounce = 0f;
    bool bDoingIntro = false;

    bool activatedHud;
    bool touchedCloud;
    GameObject deathCamPivot;

    float mGryoWheel;
    float mTurnAccel;

    string sPlayerMessage;
    /// <summary>
    /// Set to -1 after a timed message expires, so any message is accepted.
    /// </summary>
    int nPlayerMessagePriority = 0;

    float mLastGlanceTime = 0;
    
    bool usedGamepad = false;
    
    [NonSerialized]
    public Ray mRayToSun;

    public Projector leftProjector;
	private Material leftDecalMat;
    public Projector rightProjector;
	private Material rightDecalMat;

    public Texture defaultTexture;
    
    /// <summary>
    /// Hover spring strength and damping used in DoPhysics.
    /// </summary>
    public float reboundForce = 50f;
    public float reboundDamping = 0.5f;
    
    [NonSerialized]
    public SpawnObjectScriptBase scriptComponent;

    private int latestRoundTime = 0;
    
    private Texture2D deathScreenshot;

    /// <summary>
    /// Per-frame driver. Input is read first, the GS_GameOver return skips scoring and physics, and
    /// DoPhysics runs last, so distance and points measure the previous frame's move. Edit mode, a
    /// missing definition and shield, warp or portal events skip everything.
    /// </summary>
    void Update()
    {
        if (playerDef == null || GameState.Instance().mCurrentState == CurrentGameState.GS_EditMode)
            return;

        //Don't take any physics and input actions while on shield or portal events
        if (InShieldOrPortalEvent)
        {
            return;
        }

        GameState gameState = GameState.Instance();
        CurrentGameState state = gameState.mCurrentState;

        // A press counts only when unpaused, with jumps held, and after the unpause debounce.
        if(!gameState.Paused() && HitActionKey() && NumJumpPowerups > 0 && Time.time > actionDebounce)
            bPendingAction = true;

        if(!gameState.Paused() && cInput.GetButtonDown("CameraToggle"))
        {
            ToggleCameraMode();
        }

		if(engineAudioSource)
		{
			// Engine pitch follows forward speed over base speed, clamped to 0.25–1.5; e.g. 150
			// over 100 gives 1.5.
			float accelScale = mDesiredVelocity.x / MaxSpeedDefault();
			engineAudioSource.pitch = Mathf.Clamp(accelScale, 0.25f, 1.5f);
		}

        if(state == CurrentGameState.GS_GameOver)
            return;

        if(state == CurrentGameState.GS_Playing)
        {
            UpdatePowerMeter(Time.deltaTime);

            // With no light left and speed under MinSpeed, the round ends by sunset;
            // NotifySunWentDown sets bDead.
            if(CurrentLightLevel == 0 && mDesiredVelocity.x < MinSpeed() )
            {
                NotifySunWentDown();
            }

            float prevDist = roundStats.distance;
            UpdateDistanceTraveled();

            // Frame distance counts only while the ship is alive, moving and racing; points come
            // from it at mPointsPerDistance each, except during a shield event.
            if(!bDead && mDesiredVelocity != Vector3.zero && bRacing)
            {
                roundStats.lastFrameDistance = Mathf.Max(0, roundStats.distance - prevDist);
            }
            else
            {
                roundStats.lastFrameDistance = 0;
            }

            if(!inShieldCoroutine)
                AddPoints(roundStats.lastFrameDistance * mPointsPerDistance);

            // The score text updates every other frame.
            if(Time.frameCount % 2 == 0)
                hudObj.scoreLabel.text = roundStats.score.ToString("n0");
        }
                
        bool winDevCheats = false; 

        // Debug-build keys: T runs the test event, U forces the next stage, S, G, J and E grant
        // powerups, D dies, C multiplies the score by ten, W warps, L levels up and O finishes an
        // objective.
        if(Debug.isDebugBuild || winDevCheats)
        {
            // Trigger Event
            if(Input.GetKeyDown(KeyCode.T) && gameEventTest != string.Empty)
            {
                GameEventStateManager.Instance().ExecuteEvent(gameEventTest, scriptComponent);
            }

            // Spawn Stage
            if(Input.GetKeyDown(KeyCode.U))
            {
                GameState.Instance().SpawnManager().OverrideStage(Stage() + 1);
                SetPlayerMessage("Stage Override: " + Stage(), 3, 10, true);
            }

            // give powerups
            if(Input.GetKeyDown(KeyCode.S))
                NotifyTouchedPowerup(Powerup.PowerupType.PT_Boost, null);

            if(Input.GetKeyDown(KeyCode.G))
                NotifyTouchedPowerup(Powerup.PowerupType.PT_Coin, null);

            if(Input.GetKeyDown(KeyCode.J))
                NotifyTouchedPowerup(Powerup.PowerupType.PT_Jump, null);

            if(Input.GetKeyDown(KeyCode.D))
                Die();

            if(Input.GetKeyDown(KeyCode.C))
            {
                roundStats.score = roundStats.score * 10;
            }

            if(Input.GetKeyDown(KeyCode.E))
                NotifyTouchedPowerup(Powerup.PowerupType.PT_Shield, null);

            if(Input.GetKeyDown(KeyCode.W))
                StartCoroutine(DoRegionWarp());

            // level up
            if(Input.GetKeyUp(KeyCode.L))
            {
                StatsLogic().ForceLevelUp(Stats());
                StatsLogic().AutoUnlockItemsFromLevel(Stats());
                SetPlayerMessage("Forced Player Level: " + Stats().Level, 1, 10);
            }
            if(Input.GetKeyUp( KeyCode.O))
            {
                // complete objective
                StatsLogic().ForceObjectiveFinish(Stats());
            }
        }

        DoPhysics();
    }

    /// <summary>
    /// Only forward x progress counts, so moving back adds nothing. Lifetime stats get whole units:
    /// going from 9.8 to 10.3 adds 1 to the DistanceTraveled stat. Airborne distance is tracked the
    /// same way. The method is skipped during the intro, and DoIntroSequence resets prevXPos at its
    /// end.
    /// </summary>
    private void UpdateDistanceTraveled()
    {
        if(bDoingIntro)
            return;

        float delta = Mathf.Max(0, myT.position.x - roundStats.prevXPos);
        roundStats.distance += delta;

        int newIntDistance = (int)roundStats.distance;
        if(newIntDistance != roundStats.intDistance )
        {
            int incVal = newIntDistance - roundStats.intDistance;
            roundStats.intDistance = newIntDistance;

            StatsLogic().UpdateStat(Stats(), PlayerStatType.DistanceTraveled, incVal);
        }

        if(IsInAir())
        {
            roundStats.currentRoundDistanceTraveledInAir += delta;
            int newIntDistInAir = (int)roundStats.currentRoundDistanceTraveledInAir;
            if(newIntDistInAir != roundStats.intAirDistance )
            {
                int incVal = newIntDistInAir - roundStats.intAirDistance;
                roundStats.intAirDistance = newIntDistInAir;

                StatsLogic().UpdateStat(Stats(), PlayerStatType.DistanceTraveled_InAir, incVal);
            }
        }

        roundStats.prevXPos = myT.position.x;
    }

    /// <summary>
    /// Builds the x/z velocity from input. Forward speed grows by accel, scaled while boosting, up
    /// to CurrentMaxSpeed. Sideways speed decays with friction when not steering and gains input ×
    /// strafeAccel, with strafe limits that grow with forward speed. The vertical component is
    /// kept.
    /// </summary>
    private void UpdatePlayerDesiredVelocity()
    {
        float turnAccel = 0;

        float forwardAccel = accel;
        float maxSpeed = CurrentMaxSpeed();
        
        float strafeAccel = playerDef.strafeAccel;
        float maxStrafeSpeed = playerDef.maxStrafeSpeed;
        float strafeBrakeFriction = playerDef.strafeBrakeFriction;

        Vector3 localFwd = myT.forward;
        Vector3 localRight = myT.right;

        float dot = Vector3.Dot(mDesiredVelocity, localFwd);
        // Speed is measured relative to the base speed. Above 1, the strafe speed cap grows by
        // half the excess and strafe acceleration by a fifth, e.g. 1.4 gives 1.2 and 1.08; below
        // 1, both shrink in proportion.
        float pctMaxSpeed = dot / playerDef.maxSpeed;

        if (mPowerupBoostTimeLeft > 0f)
        {
            mPowerupBoostTimeLeft -= Time.deltaTime;
            forwardAccel *= mPowerupBoostAccelScale;
            if (mPowerupBoostTimeLeft <= 0f)
            {
                EndBooster();
            }
        }

        float strafeAccelScale = pctMaxSpeed;
        float turnAccelScale = pctMaxSpeed;

        if (pctMaxSpeed > 1)
        {
            strafeAccelScale = 1 + (pctMaxSpeed - 1) * .5f;
            turnAccelScale = 1 + (pctMaxSpeed - 1) * .2f;           
        }

        maxStrafeSpeed *= strafeAccelScale;
        strafeAccel *= turnAccelScale;
        strafeBrakeFriction *= pctMaxSpeed;

        if (Debug.isDebugBuild)
        {
			if(Input.GetKey(KeyCode.LeftShift))
            {
                strafeAccel *= 2;
            }
        }

        // On phones a held touch steers by its x position: the centre is zero, and 60% of the
        // half-width reaches a full turn. Example: a touch at 80% of the screen width gives
        // 0.6/0.6 = 1.
        bool clickMouseToSteer = Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android;

        bool wantsPlayerInput = true;
        if(clickMouseToSteer)
        {
            if(Input.GetMouseButton(0))
            {
                float mouseX = Mathf.Clamp((Input.mousePosition.x / Screen.width - 0.5f) * 2, -1, 1);

                float deadZone = 0.6f;
                if (mouseX > 0)
                    turnAccel = Mathf.Min(mouseX / deadZone, 1f);
                else
                    turnAccel = Mathf.Max(mouseX / deadZone, -1f);

                wantsPlayerInput = false;
            }
        }    

        if(wantsPlayerInput)
        {
            // gamepad/keyboard input
            turnAccel = RTSInput.GetAxis("Horiz");
            // Axis values are stretched so that 0.95 already counts as a full turn; any turn past
            // 0.05 marks the region as turned that way.
            turnAccel = Mathf.Clamp(turnAccel / 0.95f, -1.0f, 1.0f);
            
            if(turnAccel > 0.05)
            {
                roundStats.bCurrentRegionTurnedRight = true;
            }
            
            if(turnAccel < -0.05)
            {
                roundStats.bCurrentRegionTurnedLeft = true;
            }

            // The first partial, non-zero axis value is reported once as analog input.
            if (!usedGamepad && turnAccel != 0 && Mathf.Abs(turnAccel) < 1)
            {
                usedGamepad = true;
                Analytics.TrackEvent("Gameplay", "Input", "Used_Analog_Input", -1);
            }
        }

        // A barrel roll starts when steering opposes the current sideways motion and the gap
        // between normalised sideways speed and input exceeds 1.8. Example: drifting at full
        // strafe speed one way (1) while steering 0.9 the other way gives 1.9. Mathf.Sign of 0 is
        // 1.
        float shipRelStr = -character.velocity.z / playerDef.maxStrafeSpeed;
        float shipRelSign = Mathf.Sign(shipRelStr);

        if(!doingBarrelRoll && shipRelSign != Mathf.Sign(turnAccel) && Mathf.Abs( shipRelStr - turnAccel) > 1.8f)
        {
            doingBarrelRoll = true;
            barrelRollPct = 0;
            barrelRollDirection = -Mathf.Sign(turnAccel);
            roundStats.barrelRollsThisRegion++;
            StatsLogic().UpdateStat(Stats(), PlayerStatType.BarrelRolls, 1);
            StatsLogic().UpdateStat(Stats(), PlayerStatType.BarrelRolls_Region, 1);
        }

        float deltaTime = Time.deltaTime;

        // No steering for the first 10 distance or during the intro.
        if (Distance() < 10 || bDoingIntro)
            turnAccel = 0;

        // Brake friction applies only without input: full steering removes it and half steering
        // halves it.
        float magTurnAccel = 1.0f - Mathf.Min(Mathf.Abs(turnAccel),1.0f);

        strafeBrakeFriction *= magTurnAccel;

        // Forward speed only grows here; above the cap it is set to the cap.
        dot += forwardAccel * deltaTime;

        // update local desired velocity based on max speed & accel
        if(dot > maxSpeed)
        {
            dot = maxSpeed;
        }

        Vector3 newLocalFwd = dot * localFwd; 
        float newLocalStrafeVel = Vector3.Dot(mDesiredVelocity, localRight);
        newLocalStrafeVel *= (1.0f - deltaTime * strafeBrakeFriction);

        mTurnAccel = turnAccel;
        // Turning Jets multiply the input strength by mTurningJetsMod, 1.25 by default, after the
        // turn flags above were set.
        if(StatsLogic().IsAbilityActive(Stats(), ItemID.Ability_TurningJets))
            mTurnAccel *= mTurningJetsMod;

        float appliedTurnAccel = mTurnAccel;

        float tempPct = Mathf.Min(1.0f, Mathf.Abs(newLocalStrafeVel / maxStrafeSpeed));

        // Steering against the current drift is boosted by 1 + switchBackAccelIncrease × drift
        // fraction; steering with it is tapered by sqrt(1 − p²), e.g. drift at 60% of the cap
        // leaves 80% of the push.
        if(Mathf.Abs(mTurnAccel) > 0.05f && Mathf.Abs(newLocalStrafeVel) > 0.01f && Mathf.Sign(mTurnAccel) != Mathf.Sign(newLocalStrafeVel))
        {
            float strafeScale = 1.0f + switchBackAccelIncrease * tempPct;
            
            appliedTurnAccel *= strafeScale;
        }
        else
        {
            float strafeScale = 1.0f;

            if(tempPct > 0.01f)
            {
                strafeScale = Mathf.Sqrt (1.0f - tempPct * tempPct);
            }
            appliedTurnAccel *= strafeScale;
        }

        newLocalStrafeVel += appliedTurnAccel * strafeAccel * deltaTime;

        // Sideways speed is capped at the scaled strafe maximum in either direction.
        if(Mathf.Abs(newLocalStrafeVel) > maxStrafeSpeed)
            newLocalStrafeVel = (Mathf.Sign(newLocalStrafeVel) * maxStrafeSpeed);

        Vector3 newLocalRightVel = newLocalStrafeVel * localRight;

        mDesiredVelocity = newLocalFwd + newLocalRightVel + (Vector3.up * mDesiredVelocity.y);
    }

    /// <summary>
    /// Ends the round without the crash effects of DeathSequence: bDead is set first, then the
    /// shared end-of-round work runs.
    /// </summary>
    public void NotifySunWentDown()
    {
        bDead = true;
        EndRoundCommon("The sun went down and you ran out of solar energy.");
        
        Analytics.TrackEvent("Gameplay", "SunSet");

    }
    
    /// <summary>
    /// Crash sequence: collisions between buildings and layer 11 are turned off, one frame passes,
    /// and speed is capped at 50 for the drift. The round is then ended, death effects are spawned
    /// and the ship is hidden. StartRound turns the collision back on.
    /// </summary>
    private IEnumerator DeathSequence(string deathMessage)
    {
        Physics.IgnoreLayerCollision(GameState.LAYER_BUILDINGS, 11, true);
        yield return new WaitForEndOfFrame();

        float maxDeathVelocity = 50f;
        if (mDesiredVelocity.magnitude > maxDeathVelocity)
            mDesiredVelocity = mDesiredVelocity.normalized * maxDeathVelocity;

        roundStats.lastFrameDistance = 0;
        EndRoundCommon(deathMessage);

        // The main death effect is destroyed after 10 seconds; the embers are left to round
        // cleanup.
        if(mDeathFXTemplate)
        {
            spawnedDeathFX = Instantiate(mDeathFXTemplate.gameObject, myT.position, myT.rotation);
            GameState.Instance().spawnManager.AddRoundCleanupObj(spawnedDeathFX);
            Destroy(spawnedDeathFX, 10);
        }

        if(mDeathEmberFXTemplate)
        {
            GameObject embers = Instantiate(mDeathEmberFXTemplate.gameObject, myT.position, myT.rotation);
            GameState.Instance().spawnManager.AddRoundCleanupObj(embers);
        }

        SetVisible(false);

        yield return null;
    }

    /// <summary>
    /// Copies the screen into a new texture; ReadPixels reads the active render target, so the
    /// result depends on when in the frame this runs.
    /// </summary>
    public void CaptureDeathScreenshot()
    {
        deathScreenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        deathScreenshot.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0);
        deathScreenshot.Apply();
    }

    /// <summary>
    /// Writes the PNG to the fixed endgame path and destroys the texture.
    /// </summary>
    public void WriteDeathScreenshot()
    {
        if( deathScreenshot )
        {
            System.IO.File.WriteAllBytes(GameState.ENDGAME_SCREENSHOT_PATH, deathScreenshot.EncodeToPNG());

            Destroy(deathScreenshot);
        }
    }

    public void DiscardDeathScreenshot()
    {
        if(deathScreenshot)
        {
            Destroy(deathScreenshot);
            deathScreenshot = null;
        }
    }
    
    public string DeathMethod { get { return deathMethodStr; } }

    /// <summary>
    /// Only the first call of a round acts. A non-empty method becomes both the death message and
    /// DeathMethod; otherwise a generic message is used and DeathMethod is empty.
    /// </summary>
    public void Die(string deathMethod = null)
    {
        if (!bDead)
        {
            string deathMessage = "Death: Inevitable, yet unexpected.";
            if(deathMethod != null && deathMethod != string.Empty)
            {
                deathMethodStr = deathMethod;
                deathMessage = "\nMethod of death: \n" + deathMethod;
            }
            else
            {
                deathMethodStr = string.Empty;
            }

            bDead = true;

            StartCoroutine(DeathSequence(deathMessage));
            AlienFXInterface.NotifyGameEvent(AlienFXInterface.GameEventType.Crashed);
        }
    }

    /// <summary>
    /// Skips the bDead check and the crash sequence and goes straight to the shared end-of-round
    /// work.
    /// </summary>
    public void ForceGameOver(string message)
    {
        EndRoundCommon(message);
    }

    /// <summary>
    /// Shared end of a round for crash, sunset and forced game over. It stops the meter blink, ends
    /// a boost and saves high scores. It also tells the game-over screen and GameState, hides the
    /// powerup meshes while keeping their counts, and widens the FOV by 10 over 0.8 seconds.
    /// </summary>
    private void EndRoundCommon(string deathMessage)
    {
        StopCoroutine("BlinkMeter");
        bDead = true;
        if (mPowerupBoostTimeLeft > 0f)
        {
            EndBooster();
        }
        // sendHighscore
        long score = roundStats.score;

        bool newHighscore = SetHighscoreIfNecessary(score);

        NGUIScreen_GameOver screenGameOver = NGUIManager.Instance().screen_GameOver.GetComponent<NGUIScreen_GameOver>();

        screenGameOver.NotifyRoundFinished(deathMessage, newHighscore);
        
        DisableJumpPowerup(true);
        DisableShieldPowerup(true);
        
        GameState.Instance().NotifyPlayerDied();
        mMusicGenerator.PlayerDied();
        
        if(Debug.isDebugBuild)
            Debug.Log("player died");

        LerpCameraFov(mCameraDefaultFOV + 10, 0.8f);
    }

    /// <summary>
    /// Death camera: the camera is parented to a new pivot at the ship with its local x set to -80,
    /// and the pivot turns by (5, 90, -45) over four seconds with smoothstep. Velocity loses
    /// deltaTime of itself each frame. The loop runs until the turn is done and speed is under 0.1.
    /// The pivot is kept in deathCamPivot for CleanupRound to remove.
    /// </summary>
    private IEnumerator DoDeathSequence()
    {
        GameObject camPivot = new GameObject();
        deathCamPivot = camPivot;
        camPivot.transform.position = myT.position;
        camPivot.transform.parent = myT;

        Camera.main.transform.parent = camPivot.transform;

        Quaternion startRot = camPivot.transform.rotation;
        Quaternion targetRot = camPivot.transform.rotation * Quaternion.Euler(new Vector3(5, 90, -45));

        Vector3 camLocalPos = Camera.main.transform.localPosition;
        camLocalPos.x = -80;
        Camera.main.transform.localPosition = camLocalPos;

        float cameraLerpTime = 4;
        float lerpLeft = cameraLerpTime;
        float lerpPct = 0;

        StartCoroutine("DoGameOverCameraSequence");

        while(mDesiredVelocity.sqrMagnitude > 0.01f || lerpLeft > 0)
        {
            yield return new WaitForEndOfFrame();

            lerpLeft -= Time.deltaTime;

            lerpPct = Mathf.Min(((cameraLerpTime - lerpLeft) / cameraLerpTime), 1f);
            lerpPct = Mathf.SmoothStep(0, 1, lerpPct);
            camPivot.transform.rotation = Quaternion.Slerp(startRot, targetRot, lerpPct);

            mDesiredVelocity = mDesiredVelocity * (1 - Time.deltaTime);
        }

        mDesiredVelocity = Vector3.zero;
    }

    /// <summary>
    /// Waits 0.1 seconds so that a shield event started by the same hit can spare the multiplier;
    /// the HUD flash shows only when the ship survived.
    /// </summary>
    private IEnumerator DetermineHitMultiplier()
    {
        yield return new WaitForSeconds(0.1f);
        if(!inShieldCoroutine)
        {
            ResetMultiplier(!bDead);
        }
    }
    /// <summary>
    /// Contacts whose normal is within 40° of up count as ground and are ignored. So is anything in
    /// the first 10 distance, while dead, or during a portal entry. A head-on or stuck contact with
    /// a building confirmed ahead crashes the ship or uses a shield; otherwise the ship bounces.
    /// Each contact adds to stuckFactor, and at most one set of scrape effects fires per 0.1
    /// seconds.
    /// </summary>
    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
        float ramEndedPct = Mathf.Cos(40*Mathf.Deg2Rad );
        bool ramEnded = Vector3.Dot(hit.normal, Vector3.up) > ramEndedPct;

        if(!ramEnded && !Dead() && !enteringPortal && hit.gameObject && hit.gameObject.CompareTag(WorldSpawnManager.TAG_BUILDINGS))
        {
            if(roundStats.distance <= 10)
                return;

            bool isRecentlyGlancing = Time.time - mLastGlanceTime < 0.1f;
            
            Vector3 colliderCenter = myT.position + myT.rotation * character.center;
            
            Vector3 toPoint = hit.point - colliderCenter;
            toPoint.y = 0f;
            toPoint.Normalize();

            Vector3 normal = hit.normal;
            normal.y = 0f;
            normal.Normalize();

            bool bDeathFromCollision = false;

            var dotProdToPlayerMovementDir = Vector3.Dot(toPoint, mDesiredVelocity.normalized);
			const float playerCrashCosineTolerance = 0.75f;
            // Head-on means the contact lies within about 41° of the direction of travel (cosine
            // 0.75). Repeated scraping also qualifies, since the check reads stuckFactor before
            // this contact adds to it: the fourth contact in quick succession sees about 0.3.
            if((dotProdToPlayerMovementDir > playerCrashCosineTolerance) || stuckFactor > 0.2f)
            {
                int layerMask = 1 << GameState.LAYER_BUILDINGS;

                Vector3 rayVert = new Vector3(0, character.height * 0.5f, 0);
                Vector3 playerBackCharacterPivot = myT.position + new Vector3(-2, 0, 0);

                RaycastHit cast;
                // Two rays start two units behind the ship, at the base and at half height, and
                // reach 8 units forward; only a building along them confirms the crash.
                if(Physics.Raycast(playerBackCharacterPivot, myT.forward, out cast, 8f, layerMask) || Physics.Raycast(playerBackCharacterPivot + rayVert, myT.forward, out cast, 8f, layerMask))
                {
                    if(bNoDeath == false && !inShieldCoroutine) // Always trigger shield when running into buildings
                    {
                        if(NumShieldPowerups > 0)
                        {
                            StartCoroutine(DoShieldEvent());
                        }
                        else
                        {
                            string deathMethod = null;
                            if(hit.gameObject)
                            {
                                SpawnObjectInfo soInfo = GameState.Instance().spawnManager.GetSpawnableDefFromObj(hit.gameObject);
                                if(soInfo != null && soInfo.name != null)
                                {
                                    deathMethod = soInfo.name;
                                }
                            }
                            Die(deathMethod);
                            bDeathFromCollision = true;

                            if(Sound_Crashed)
                            {
                                MusicGenerator().PlayOneShotFX(Sound_Crashed, Camera.main.GetComponent<AudioSource>());
                            }
                            RaceTheSunHUD.Instance().DoScreenFade(Color.white, 0, 0, 1.5f);
                        }
                    }
                }
            }
            
            Vector3 velBefore = mDesiredVelocity;
			if (!bDeathFromCollision)
			{
				// A survived hit keeps 80% of the velocity and blends in 20% of it reflected off
				// the contact direction; the upward part is capped at the jump impulse.
				Vector3 reflected = Vector3.Reflect(mDesiredVelocity, -toPoint);
				float rebound = 0.2f;

				mDesiredVelocity = reflected * rebound + mDesiredVelocity * (1f - rebound);

				if(mDesiredVelocity.y > mPowerupJumpImpulse)
				{
						if(Debug.isDebugBuild)
							Debug.Log("Clamping vertical impusle");
						mDesiredVelocity.y = mPowerupJumpImpulse;
				}
			
				// toPoint.z > 0 reports a left bump, otherwise a right one.
				if(toPoint.z > 0)
				{
						AlienFXInterface.NotifyGameEvent(AlienFXInterface.GameEventType.Bump_Left);
				}
				else
				{
						AlienFXInterface.NotifyGameEvent(AlienFXInterface.GameEventType.Bump_Right);
				}
			}
            
            stuckFactor += 0.1f;
            const float sunGlanceSpeedRatio = 0.8f;
            if(!isRecentlyGlancing && !inShieldCoroutine)
            {
                mLastGlanceTime = Time.time;

                StatsLogic().UpdateStat(Stats(), PlayerStatType.Collisions, 1);

                if(!Dead() && Sound_ScrapeBuilding)
                {
                    MusicGenerator().PlayOneShotFX(Sound_ScrapeBuilding, Camera.main.GetComponent<AudioSource>());
                }

                if(!bDead)
                {
                    GameEventStateManager.Instance().ExecuteEvent("CameraShakes.GlanceObstacle", scriptComponent);
                }
                else
                {
                    GameEventStateManager.Instance().ExecuteEvent("CameraShakes.Crash", scriptComponent);
                }

                // If the hit cost more than 20% of forward speed, the sun pivot is told of a
                // glance.
                if(mDesiredVelocity.x < (velBefore.x * sunGlanceSpeedRatio))
                {
                    GameState.Instance().sunPivot.GlancedBuilding();
                }
                
                if(mParticlePrefab)
                {
                    GameObject pfx = Instantiate(mParticlePrefab.gameObject, hit.point, Quaternion.LookRotation(-toPoint));
                    pfx.transform.parent = myT;
                    Destroy(pfx, 4);
                }

                StartCoroutine(DetermineHitMultiplier());
            }
        }
    }

    /// <summary>
    /// Region warp: collisions go off and the ship is hidden while the camera pulls up 20 and back
    /// 50, turning to face the ship over one second. After a white fade, the spawn manager moves
    /// the ship through the region. The camera then orbits a temporary pivot at the new position
    /// for a second and slides back to the camera root, and play resumes at CurrentMaxSpeed.
    /// inWarpCoroutine holds for the whole sequence.
    /// </summary>
    private IEnumerator DoRegionWarp()
    {
        inWarpCoroutine = true;
        StatsLogic().UpdateStat(Stats(), PlayerStatType.WarpsUsed, 1);

        mDesiredVelocity = Vector3.zero;
        character.detectCollisions = false;

        SetVisible(false);

        Vector3 localPos = Camera.main.transform.localPosition;
        Quaternion localRot = Camera.main.transform.localRotation;

        Vector3 startPos = Camera.main.transform.position;

        Vector3 targetPos = Camera.main.transform.position + Vector3.up * 20f - myT.forward * 50;
        Quaternion startRot = Camera.main.transform.rotation;

        Quaternion targetRot = startRot * Quaternion.Euler(new Vector3(0, 0, 90));
        
        Vector3 shipPos = myT.position;
        
        float lerp = 0;
        while(lerp < 1)
        {
            // The look-at rotation is worked out and then undone each frame, so the blend aims at
            // the ship from the camera's current position.
            Quaternion original = Camera.main.transform.rotation;
            Camera.main.transform.LookAt(myT);
            targetRot = Camera.main.transform.rotation;
            Camera.main.transform.rotation = original;

            Camera.main.transform.rotation = Quaternion.Slerp(startRot, targetRot, lerp);
            Camera.main.transform.position = Vector3.Lerp(startPos, targetPos, lerp);

            yield return new WaitForEndOfFrame();

            lerp += (Time.deltaTime / 1f);
        }
        
        RaceTheSunHUD.Instance().DoScreenFade(Color.white, 1, 1, 1.0f);

        myT.position = shipPos;

        yield return new WaitForSeconds(1f);
        GameState.Instance().SpawnManager().WarpPlayerThroughRegion();

        // Play PS
        if(mWarpPortalPrefab != null)
        {
            GameObject portal = Instantiate(mWarpPortalPrefab, transform.position, Quaternion.identity);
            // The portal effect's collider is disabled so that it cannot register contacts.
            portal.GetComponent<Collider>().enabled = false;
            Destroy(portal, 5f);
        }

        // Return Camera!
        shipPos = transform.position;
        
        lerp = 0;
        
        GameObject dummy = new GameObject();
        dummy.transform.position = shipPos;
        Camera.main.transform.parent = dummy.transform;
        
        startRot = dummy.transform.rotation;
        startPos = Camera.main.transform.localPosition;
        
        Quaternion dummyTargtRot = dummy.transform.rotation * Quaternion.AngleAxis(30, Vector3.up) * Quaternion.AngleAxis(10, Vector3.right);
        
        while(lerp < 1)
        {
            // The ship is held at its new position during the orbit.
            transform.position = shipPos;
            
            float lerpPct = Mathf.SmoothStep(0, 1, lerp);
            
            dummy.transform.rotation = Quaternion.Slerp(startRot, dummyTargtRot, lerpPct);

            yield return new WaitForEndOfFrame();
            lerp += (Time.deltaTime / 1f);
        }

        yield return new WaitForSeconds(0.5f);

        StartCoroutine(DoCameraSlideToPlayer(1.0f));

        Camera.main.transform.localRotation = localRot;
        Camera.main.transform.localPosition = localPos;
        // The slide sets the camera in world space, so it can leave the pivot, which goes.
        Camera.main.transform.parent = null;
        Destroy(dummy);
        
        mDesiredVelocity.x = CurrentMaxSpeed();
        character.detectCollisions = true;
        SetVisible(true);
        inWarpCoroutine = false;
    }

    /// <summary>
    /// Shield save: uses one shield, hides the ship and swings the camera out for 1.5 seconds. It
    /// then searches upward for open space, moves the ship there and sweeps the camera across over
    /// one second. Play resumes at CurrentMaxSpeed with a climb of 10% of that speed. Collisions
    /// are off and inShieldCoroutine is set throughout.
    /// </summary>
    private IEnumerator DoShieldEvent()
    {
        MusicGenerator().PlayOneShotFX(Sound_UseShield, Camera.main.GetComponent<AudioSource>());
        
        StatsLogic().UpdateStat(Stats(), PlayerStatType.ShieldsUsed, 1);

        inShieldCoroutine = true;
        mDesiredVelocity = Vector3.zero;
        character.detectCollisions = false;
        
        // The shield mesh is hidden when the last shield is used.
        roundStats.numShieldPowerups--;
        if(roundStats.numShieldPowerups == 0)
            DisableShieldPowerup(true);
        
        UpdateHUD_Shields();

        SetVisible(false);
        Destroy(Instantiate(mShieldPortalPrefab, transform.position, transform.rotation), 5);

        Vector3 shipPos = transform.position;

        Camera.main.transform.parent = null;
        Quaternion startRot = Camera.main.transform.rotation;

        Quaternion targetRot = startRot * Quaternion.Euler(new Vector3(0, 90, 0));

        Transform cameraT = Camera.main.transform;

        Vector3 offset = Vector3.left * 30f + Vector3.up * 37f + Vector3.forward * 50;
        Vector3 startPos = cameraT.position;
        Vector3 targetPos = cameraT.position + offset;
    
        float minSpawnAboveHeight = 30f;

        float cameraLerpTimeOne = 1.5f;
        float lerp = 0;
        while(lerp < 1)
        {
            transform.position = shipPos;
            cameraT.position = Vector3.Lerp(startPos, targetPos, lerp);
            cameraT.LookAt(shipPos);

            yield return new WaitForEndOfFrame();
            lerp += (Time.deltaTime / cameraLerpTimeOne);
        }

        yield return new WaitForSeconds(0.25f);

        cameraT.position = targetPos;

        yield return new WaitForEndOfFrame();

        lerp = 0;
        startPos = cameraT.position;
        bool isValidLocation = false;
        Vector3 testPosition = transform.position;

        Ray ray = new Ray();
        int layerMask = 1 << GameState.LAYER_BUILDINGS;

        // The search rises by a growing step: first 30 above, then 60 more (90), then 90 more
        // (180), and so on. A spot is clear when no building lies on a line from 25 behind to 225
        // ahead and a 30-radius sphere cast forward on the default layers hits nothing.
        float testHeight = minSpawnAboveHeight;
        while (!isValidLocation)
        {
            testPosition += (Vector3.up * testHeight);
            ray.origin = testPosition;
            ray.direction = transform.forward;

            if (Physics.Linecast(testPosition - transform.forward * 25, testPosition + transform.forward * 225, layerMask) ||
                    Physics.SphereCast(ray, 30f))
            {
                testHeight += minSpawnAboveHeight;

                targetPos = Camera.main.transform.position + Vector3.up * minSpawnAboveHeight;
                continue;
            }

            isValidLocation = true;
        }


        startRot = cameraT.rotation;

        Vector3 moveStart = shipPos;
        shipPos = testPosition;
        transform.position = shipPos;

        Destroy(Instantiate(mShieldPortalPrefab, transform.position, transform.rotation), 5);

        float moveUpTime = 2f;

        // The camera root is destroyed two seconds after the planned move time, after the camera
        // has been unparented.
        GameObject camRoot = new GameObject();
        camRoot.transform.position = moveStart;
        Destroy(camRoot, moveUpTime + 2f);

        cameraT.parent = camRoot.transform;

        startPos = moveStart;
        targetPos = shipPos;
        startRot = camRoot.transform.rotation;
        targetRot = startRot * Quaternion.AngleAxis(-90, Vector3.up) * Quaternion.AngleAxis(30, Vector3.right);

        float timeTotal = 1f;
        float time = timeTotal;

        while (time > 0)
        {
            time -= Time.deltaTime;
            float pct = (timeTotal - time) / timeTotal;

            pct = Mathf.SmoothStep(0, 1, pct);
            camRoot.transform.rotation = Quaternion.Slerp(startRot, targetRot, pct);
            camRoot.transform.position = Vector3.Lerp(startPos, targetPos, pct);

            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(1f);
        cameraT.transform.parent = null;
        StartCoroutine(DoCameraSlideToPlayer(0.75f));

        character.detectCollisions = true;

        mDesiredVelocity.x = CurrentMaxSpeed();
        mDesiredVelocity.y = mDesiredVelocity.x * 0.1f;
        SetVisible(true);
        inShieldCoroutine = false;
	}
    
    public bool ReadyToRestart()
    {
        return bReadyToRestart;
    }
    
    public bool Dead()
    {
        return bDead;
    }
    
    /// <summary>
    /// Stops racing and hides the ship; enteringPortal then blocks input and physics through
    /// InShieldOrPortalEvent.
    /// </summary>
    public void NotifyEnteringPortal()
    {
        StatsLogic().UpdateStat(Stats(), PlayerStatType.UserPortalsUsed, 1);

        mDesiredVelocity = Vector3.zero;
        SetVisible(false);
    
        bRacing = false;
        
        enteringPortal = true;
    }
    
    /// <summary>
    /// Dead ships grab nothing. The jump and shield caps start at 1 here and rise to 2 or 3 with
    /// the Master abilities; the unlock checks of MaxJumps and MaxShields are not applied. Every
    /// other type is always grabbable.
    /// </summary>
    public bool CanGrabPowerup(Powerup.PowerupType type)
    {
        if(Dead())
            return false;

        switch (type)
        {
            case Powerup.PowerupType.PT_Boost:
                return true;
            case Powerup.PowerupType.PT_Coin:
                return true;
            case Powerup.PowerupType.PT_Jump:
                {
                    int maxJumps = 1;
                    if (StatsLogic().IsAbilityActive(Stats(), ItemID.Ability_JumpMaster))
                        maxJumps = 2;

                    if (StatsLogic().IsAbilityActive(Stats(), ItemID.Ability_JumpMaster2))
                        maxJumps = 3;

                    return NumJumpPowerups < maxJumps;
                }
            case Powerup.PowerupType.PT_Pain:
                return true;
            case Powerup.PowerupType.PT_Shield:
            {
                int maxShields = 1;
                if(StatsLogic().IsAbilityActive(Stats(), ItemID.Ability_ShieldMaster))
                    maxShields = 2;
                if(StatsLogic().IsAbilityActive(Stats(), ItemID.Ability_ShieldMaster2))
                    maxShields = 3;
                return NumShieldPowerups < maxShields;
            }
            case Powerup.PowerupType.PT_RegionWarp:
                return true;
        }

        return true;
    }
    
    /// <summary>
    /// Applies one pickup by type, then plays the touch sound and one of the two grab sounds. The
    /// debug keys call this with no touch sound.
    /// </summary>
    public void NotifyTouchedPowerup(Powerup.PowerupType type, AudioClip touchSound)
    {
		float coinPitch = 1f;

        if (type == Powerup.PowerupType.PT_Boost)
        {
            // A boost resets the timer, widens the FOV by 10, raises the target speed to the
            // boosted scale and adds a five-second sky tint blend. The "Daylight Extended!"
            // message shows only while fewer than five boosts have been collected.
            mPowerupBoostTimeLeft = mPowerupBoostTime;
            LerpCameraFov(mCameraDefaultFOV + 10, 0.4f);
            GameEventStateManager.Instance().ExecuteEvent("CameraShakes.SpeedBoost", scriptComponent);
            maxSpeedTarget = playerDef.maxSpeed * mPowerupBoostMaxSpeedScale;
            if (StatsLogic().GetStat(Stats(), PlayerStatType.SpeedBoosts_Collected, true) < 5)
            {
                SetPlayerMessage("Daylight Extended!", 2f, 0, true);
            }

            GameState.Instance().sunPivot.GotSpeedBoost();
            
            mMusicGenerator.PlayerStartedSpeedPowerup();
            
            StatsLogic().UpdateStat(Stats(), PlayerStatType.SpeedBoosts_Collected, 1);
            StatsLogic().UpdateStat(Stats(), PlayerStatType.SpeedBoostsCollected_Region, 1);
            roundStats.currentRegionSpeedBoostsCollected++;

            if(IsInAir())
            {
                StatsLogic().UpdateStat(Stats(), PlayerStatType.SpeedBoostsCollected_InAir, 1);
                roundStats.trisCollectedInAir += 1f;
            }

            LightOverride lightOverride = new LightOverride();
            lightOverride.mBlendInTime = 0.5f;
            lightOverride.mBlendOutTime = 1f;
            lightOverride.mDuration = 5f;
            lightOverride.mBlendWeight = 0.03f;

            lightOverride.mOverrideSkyColor = true;
            lightOverride.mSkyColor = new ColorSerialized((byte)0, (byte)0, (byte)255, 255);
            GameState.Instance().sunPivot.AddColorOverride(lightOverride);

            AlienFXInterface.NotifyGameEvent(AlienFXInterface.GameEventType.Boost);
        }

        if (type == Powerup.PowerupType.PT_Jump)
        {
            if(mJumpPowerupMesh)
            {
                mJumpPowerupMesh.enabled = true;
            }
            NumJumpPowerups++;

            if(hudObj && hudObj.ShowJumpButton())
            {
                SetPlayerMessage(null);
            }

            if(hudObj && !hudObj.ShowJumpButton())
            {
                HintManager.TryHint(HintType.Jump);
            }

            UpdateHUD_Jumps();
            AlienFXInterface.NotifyGameEvent(AlienFXInterface.GameEventType.JumpPowerup);
        }

        if (type == Powerup.PowerupType.PT_Coin)
        {
			const float pitchIncrementPct = 1f/12f; // dom key of 1/2 steps
			// Each combo step raises the coin pitch by 1/12, e.g. a combo of 3 plays at 1.25.
			float pitchOffset = roundStats.triComboCount * pitchIncrementPct;
            coinPitch = 1f + pitchOffset;

            // Worth 100 base points before multipliers.
            int oneCoinPointValue = 100;
            GiveExtraPoints(oneCoinPointValue);

            StatsLogic().UpdateStat(Stats(), PlayerStatType.CoinsCollected, 1);
            roundStats.trisCollected++;
            
            StatsLogic().UpdateStat(Stats(), PlayerStatType.CoinsCollected_Region, 1);
            roundStats.trisCollectedThisRegion++;
            
            if(IsInAir())
            {
                StatsLogic().UpdateStat(Stats(), PlayerStatType.CoinsCollected_InAir, 1);
                roundStats.trisCollectedInAir += 1;
            }
            
            
            // With the multiplier feature each coin adds a combo pip; reaching TRI_COMBO_COUNT_MAX
            // levels up the multiplier, and LevelUpMultiplier zeroes the combo.
            int maxTriCount = TRI_COMBO_COUNT_MAX;
            if(StatsLogic().IsItemUnlocked(Stats(), ItemID.Feature_Multiplier))
            {
                
                roundStats.triComboCount++;
                hudObj.AddTriComboPip();
                if(roundStats.triComboCount == maxTriCount)
                {
                    LevelUpMultiplier();
                }
            }
            
            AlienFXInterface.NotifyGameEvent(AlienFXInterface.GameEventType.TriPowerup);
        }

        if(type == Powerup.PowerupType.PT_Pain)
        {
            // Pain cuts velocity to a quarter and lowers the multiplier.
            mDesiredVelocity = mDesiredVelocity * 0.25f;
            GameState.Instance().sunPivot.HitPainPowerup();
            StartCoroutine(DoPainEffect());
            GameEventStateManager.Instance().ExecuteEvent("HitPainObject", scriptComponent);
            
            StatsLogic().UpdateStat(Stats(), PlayerStatType.Collisions, 1);
            
            ResetMultiplier();
        }

        if(type == Powerup.PowerupType.PT_Shield)
        {
            NumShieldPowerups++;

            if(mShieldPowerupMesh)
            {
                mShieldPowerupMesh.enabled = true;
            }

            UpdateHUD_Shields();
            AlienFXInterface.NotifyGameEvent(AlienFXInterface.GameEventType.ShieldPowerup);   
        }

        if(type == Powerup.PowerupType.PT_RegionWarp)
        {
            if(Debug.isDebugBuild)
                Debug.Log("Doing region warp");

            Powerup_RandomSpawner.lastTimeUsedRegionWarp = Time.time;
            StartCoroutine(DoRegionWarp());
        }

		if (touchSound)
		{
			// At normal pitch the camera's audio source plays the sound; a raised coin pitch goes
			// through the dedicated coin source, so the camera source keeps its pitch.
			if (coinPitch == 1f)
			{
				MusicGenerator().PlayOneShotFX(touchSound, Camera.main.GetComponent<AudioSource>());
			}
			else
			{
				mCoinAudioSource.pitch = coinPitch;
				MusicGenerator().PlayOneShotFX(touchSound, mCoinAudioSource);
			}
		}

        // alternate between the two power-grab sounds to make the powerups more lively
        mPowerupGrabSoundIdx = 1 - mPowerupGrabSoundIdx;
        AudioClip pgs = mPowerupGrabSoundIdx == 0 ? mPowerupGrabSound1 : mPowerupGrabSound2;
        if(pgs)
        {
            MusicGenerator().PlayOneShotFX(pgs, Camera.main.GetComponent<AudioSource>());
        }
    }

    public void TriggerMagnetEffect()
    {
        GameObject prefab = Instantiate(mMagnetFXPrefab, mShipPivot.transform.position, transform.rotation);
        prefab.transform.parent = transform;
        Destroy(prefab, 0.75f);
    }

    public bool IsInAir()
    {
        return isInAir;
    }
    
    /// <summary>
    /// Drops the multiplier by 5 but not below the start multiplier, e.g. 12 to 7, or 8 to 3 with a
    /// start of 3. The combo and HUD are reset only when Feature_Multiplier is unlocked.
    /// </summary>
    void ResetMultiplier(bool flashHud = true)
    {
        roundStats.multiplier = Mathf.Max(roundStats.multiplier - 5, GetStartMultiplier());

        if(StatsLogic().IsItemUnlocked(Stats(), ItemID.Feature_Multiplier))
        {
            roundStats.triComboCount = 0;
            hudObj.ResetTriComboCount();

            if(flashHud)
            {
                SetPlayerMessage("MULTIPLIER REDUCED!", 3, 5, true);
                NGUIManager.ActivateCodeEvent("Multiplier_Downgrade");
            }

            UpdateMultiplierHud();
        }
    }

    void UpdateMultiplierHud()
    {
        hudObj.multiplierLabel.text = roundStats.multiplier.ToString("n0");
    }
    
    /// <summary>
    /// MultiplierReached counts once per new round maximum, so dropping and climbing back to an
    /// earlier value adds nothing.
    /// </summary>
    void LevelUpMultiplier()
    {
        roundStats.triComboCount = 0;
        roundStats.multiplier += 1;

        if (roundStats.multiplier > roundStats.currentRoundMaxMultiplier)
        {
            roundStats.currentRoundMaxMultiplier = roundStats.multiplier;
            StatsLogic().UpdateStat(Stats(), PlayerStatType.MultiplierReached, 1);
        }
        
        UpdateMultiplierHud();
        NGUIManager.ActivateCodeEvent("Multiplier_Levelup");
        MusicGenerator().PlayOneShotFX(mTriLevelupSound, Camera.main.GetComponent<AudioSource>());
    }

    /// <summary>
    /// A quick zoom: the FOV narrows by 5 over 0.1 seconds, then returns over 0.5.
    /// </summary>
    IEnumerator DoPainEffect()
    {
        float currentFOV = mCamera.GetComponent<Camera>().fieldOfView;

        LerpCameraFov(currentFOV - 5, 0.1f);

        yield return new WaitForSeconds(0.5f);

        LerpCameraFov(currentFOV, 0.5f);
    }

    /// <summary>
    /// Adds points × multiplier to extraPoints, sends the base points through AddPoints, which
    /// applies both multipliers, and shows that total on the HUD. Example: 100 points at multiplier
    /// 3 and score multiplier 1 add 300 to both extraPoints and the score.
    /// </summary>
    void GiveExtraPoints(int points)
    {
        float multiplier = roundStats.multiplier;

        int totalPoints = (int)(points * multiplier);
        roundStats.extraPoints += totalPoints;
        AddPoints(points);

        hudObj.AddPoints((int)(totalPoints*StatsLogic().GetScoreMultiplier(Stats())));
    }

    /// <summary>
    /// Fractional points pile up in pointRemainder, and only whole points reach the score once it
    /// exceeds 1. Example: 3.7 banks 3 and keeps 3.7 % 3 = 0.7. The round, region and no-attachment
    /// score stats gain the same amount.
    /// </summary>
    void AddPoints(float points)
    {
        float totalPoints = points * StatsLogic().GetScoreMultiplier(Stats()) * roundStats.multiplier;
        roundStats.pointRemainder += totalPoints;
        if(roundStats.pointRemainder > 1f)
        {
            int intPoints = (int)roundStats.pointRemainder;
            roundStats.pointRemainder = roundStats.pointRemainder % intPoints;
            roundStats.score += intPoints;
            StatsLogic().UpdateStat(Stats(), PlayerStatType.Score, intPoints);
            
            roundStats.currentRegionScore += intPoints;
            StatsLogic().UpdateStat(Stats(), PlayerStatType.Score_Region, intPoints);
            
            if(!StatsLogic().PlayerHasAttachments(Stats()))
            {
                StatsLogic().UpdateStat(Stats(), PlayerStatType.Score_NoAttachments, intPoints);
            }
        }
    }
    
    /// <summary>
    /// Shows or hides the booster trail planes.
    /// </summary>
    private void EnabledBoosters(bool bEnabled)
    {
        foreach(MeshRenderer mesh in mBoosterTrailPlanes)
        {
            mesh.enabled = bEnabled;
        }
    }
    /// <summary>
    /// Restores the base target speed; the FOV is eased back only when the ship is alive, since
    /// EndRoundCommon sets its own.
    /// </summary>
    private void EndBooster()
    {
        maxSpeedTarget = playerDef.maxSpeed;
        if (!bDead)
        {
            LerpCameraFov(mCameraDefaultFOV, 1.75f);
        }
        if (mMusicGenerator)
            mMusicGenerator.PlayerEndingSpeedPowerup();
    }

    /// <summary>
    /// With visualsOnly the count is kept and only the mesh is hidden.
    /// </summary>
    private void DisableJumpPowerup(bool visualsOnly)
    {
        if(!visualsOnly)
        {
            NumJumpPowerups = 0;
        }

        mJumpPowerupMesh.enabled = false;
    }

    private void DisableShieldPowerup(bool visualsOnly)
    {
        if(!visualsOnly)
        {
            NumShieldPowerups = 0;
        }

        mShieldPowerupMesh.enabled = false;
    }
    
    /// <summary>
    /// Needs a jump in hand and no shield or warp in progress. It sets the upward speed to the jump
    /// impulse rather than adding to it, and a jump while airborne counts as a double jump. The
    /// last jump hides the mesh.
    /// </summary>
    public void DoJump()
    {
        if (inWarpCoroutine || inShieldCoroutine)
            return;

        if(NumJumpPowerups <= 0)
            return;

        if(IsInAir())
        {
            StatsLogic().UpdateStat(Stats(), PlayerStatType.DoubleJumps, 1);
        }

        mDesiredVelocity.y = mPowerupJumpImpulse;
        NumJumpPowerups--;

		if(NumJumpPowerups == 0)
		{
			DisableJumpPowerup(true);
		}

        if(Sound_Jumped)
        {
            MusicGenerator().PlayOneShotFX(Sound_Jumped, Camera.main.GetComponent<AudioSource>());
        }
        
        mMusicGenerator.PlayerJumped();
        
        Analytics.TrackEvent("Gameplay", "Used_Jump");
        StatsLogic().UpdateStat(Stats(), PlayerStatType.JumpPowerupsUsed, 1);
        GameEventStateManager.Instance().ExecuteEvent("DoJump", scriptComponent);

        UpdateHUD_Jumps();
    }

    /// <summary>
    /// The fade is started by name so the previous one can be stopped by name; the new fade starts
    /// from the current FOV, so only one runs at a time.
    /// </summary>
    private void LerpCameraFov(float endVal, float lerpTime)
    {
        StopCoroutine("LerpCameraFOVInternal");
        LerpParms parms = new LerpParms();
        parms.endVal = endVal;
        parms.lerpTime = lerpTime;
        StartCoroutine("LerpCameraFOVInternal", parms); 
    }

    public class LerpParms
    {
        public float endVal;
        public float lerpTime;
    }
    
    /// <summary>
    /// Removes the ground blur and death effects only when the GameObject itself was deactivated.
    /// </summary>
    void OnDisable()
    {
        if(!this.gameObject.activeSelf) // Quitting game
        {
            if(mGroundBlurObj)
                Destroy(mGroundBlurObj);

            if(spawnedDeathFX)
                Destroy(spawnedDeathFX);
        }
    }

    /// <summary>
    /// Linear fade from the FOV at the start to endVal; a lerpTime of 0 or less changes nothing.
    /// </summary>
    private IEnumerator LerpCameraFOVInternal(LerpParms parms)
    {
        float startVal = Camera.main.fieldOfView;
        float timeLeft = parms.lerpTime;
        while (timeLeft > 0)
        {
            timeLeft = Mathf.Max(timeLeft - Time.deltaTime, 0);
            float pct = (parms.lerpTime - timeLeft) / parms.lerpTime;

            float val = Mathf.Lerp(startVal, parms.endVal, pct);
            Camera.main.fieldOfView = val;

            yield return new WaitForEndOfFrame();
        }
    }
    /// <summary>
    /// After 1.5 seconds the death screen opens and a restart is allowed.
    /// </summary>
    private IEnumerator DoGameOverCameraSequence()
    {
        yield return new WaitForSeconds(1.5f);
        NGUIManager.ActivateCodeEvent("DeathScreen_Activate");
        bReadyToRestart = true;
    }

    /// <summary>
    /// Waits until the ship is at least 10 units ahead of the camera on x. The camera then slides
    /// onto the root while the ship's bank eases from -45° to 0 with 1 − t², e.g. -33.75° at half
    /// time. bDoingIntro keeps the ship hovering with steering off until the end. prevXPos is reset
    /// so the intro path is not counted as distance.
    /// </summary>
    private IEnumerator DoIntroSequence()
    {
        bDoingIntro = true;
        Transform cameraT = Camera.main.transform;
        
        while(myT.position.x - Camera.main.transform.position.x < 10)
        {
            yield return null;
        }

        GameEventStateManager.Instance().ExecuteEvent("CameraShakes.Small", scriptComponent);

        float transitionTime = 1.0f;

        // Skipped intros use 0.01 seconds, so the slide is nearly instant.
        if (GameState.Instance().worldDef.skipIntro)
            transitionTime = 0.01f;
        
        StartCoroutine(DoCameraSlideToPlayer(transitionTime));
        
        // Slide camera down / Ship up
        
        float timeLeft = transitionTime;
        while(timeLeft > 0)
        {
            yield return null;
            
            timeLeft = Mathf.Max(0, timeLeft - Time.deltaTime);
            float pct = (transitionTime - timeLeft) / transitionTime;
            float shipRotPct = 1 - pct * pct;
            mShipPivot.transform.localRotation = Quaternion.Euler(new Vector3(0,0,-45*shipRotPct));
        }
        
        cameraT.parent = mCameraRoot;

        if(GameState.Instance().currentCameraMode == CameraMode.FirstPerson)
            SetCameraMode(CameraMode.FirstPerson);

        bDoingIntro = false;
        roundStats.prevXPos = transform.position.x;
    }

    /// <summary>
    /// Blends from the camera's current pose to the camera root over transitionTime with
    /// smoothstep, following the root as it moves, then parents the camera to it. The start pose is
    /// taken before the first yield.
    /// </summary>
    private IEnumerator DoCameraSlideToPlayer(float transitionTime)
    {
        Transform cameraT = Camera.main.transform;
        
        Vector3 startPos = cameraT.position;
        Quaternion startRot = cameraT.rotation;
        
        float timeLeft = transitionTime;
        while(timeLeft > 0)
        {
            yield return null;
            
            timeLeft = Mathf.Max(0, timeLeft - Time.deltaTime);
            float pct = (transitionTime - timeLeft) / transitionTime;
            float camPct = Mathf.SmoothStep(0, 1, pct);
            
            Camera.main.transform.rotation = Quaternion.Slerp(startRot, mCameraRoot.transform.rotation, camPct);
            Camera.main.transform.position = Vector3.Lerp(startPos, mCameraRoot.transform.position, camPct);
        }
        
        Camera.main.transform.parent = mCameraRoot;
    }

    /// <summary>
    /// Blur alpha is the square of speed over the boosted maximum, e.g. half speed gives 0.25, and
    /// the texture scrolls with speed. Direction and position update only above speed 1, so a
    /// stopped ship keeps its last blur orientation.
    /// </summary>
    void UpdateGroundBlur()
    {
        if(mGroundBlurObj)
        {
            Vector3 speedDir = mDesiredVelocity;
            speedDir.y = 0;
            float speed = speedDir.magnitude;
            float blend = Mathf.Clamp(speed / CurrentMaxSpeed_Boosted(), 0, 1);
            blend *= blend;

            Material mat = mGroundBlurObj.GetComponent<Renderer>().material;

            Color tintColor = mat.GetColor("_TintColor");

            tintColor = new Color(tintColor.r, tintColor.g, tintColor.b, blend);
            mat.SetColor("_TintColor", tintColor);

            Vector2 offset = mat.GetTextureOffset("_MainTex");
            float offsetSpeed = 0.02f;
            offset.y -= offsetSpeed * speed * Time.deltaTime;
            mat.SetTextureOffset("_MainTex", offset);

            if(speed > 1)
            {
                mGroundBlurObj.transform.rotation = Quaternion.LookRotation(speedDir);
                Vector3 blurPos = transform.position;
                blurPos.y = 0.1f;
                mGroundBlurObj.transform.position = blurPos;
            }
        }
    }
    
    // base 1 + extras
    private float ShadowPowerDepleteTime()
    {
        // Each battery ability that is both unlocked and active adds 2 seconds, giving 1, 3 or 5;
        // UpdatePowerMeter drains a full meter in that many seconds.
        float time = 1;
        if(StatsLogic().IsItemUnlocked(Stats(), ItemID.Ability_Battery) 
            && StatsLogic().IsAbilityActive(Stats(), ItemID.Ability_Battery))
            time = time + 2;

        if(StatsLogic().IsItemUnlocked(Stats(), ItemID.Ability_Battery2) 
            && StatsLogic().IsAbilityActive(Stats(), ItemID.Ability_Battery2))
            time = time + 2;

        return time;
    }

    /// <summary>
    /// The meter fill follows the light level: it jumps up at once when light is higher and drains
    /// toward it at 1/ShadowPowerDepleteTime per second, while a boost forces full light. The level
    /// index is fill × (levels − 1), truncated; e.g. fill 0.6 with five levels gives 2, which sets
    /// speed in DoPhysics. Tints and messages mark the empty state and recovery.
    /// </summary>
    void UpdatePowerMeter(float deltaTime)
    {
        Color meterColor = Color.white;
        Color shipColor = new Color(0.19f, 0.19f, 0.19f, 1f); 

        Color shadeGlowGray = shipColor;
        
        if(mPowerupBoostTimeLeft > 0)
        {
            shadeGlowGray = new Color(0.51f, 0.51f, 0.51f);
        }

        bool wasDepleted = SolarEnergyDepleted();

        if(mPowerupBoostTimeLeft > 0)
        {
            mCurrentLightLevel = 1f;
        }

        // Nothing is recomputed while the fill already equals the light level, so the level index
        // stays as last set.
        if(mCurrentLightLevel != mCurrentPowerLevelScale )
        {
            if(mCurrentLightLevel < 0.99f)
                mReducedPowerTime += deltaTime;
            else 
                mReducedPowerTime = 0;

            if(GameState.Instance().sunPivot.SunIsSet() && !sunWentDownThisRound)
            {
                sunWentDownThisRound = true;
                StatsLogic().UpdateStat(Stats(), PlayerStatType.SunsetsReached, 1);
            }


            int cachedPowerMeterLevel = mPowerMeterLevels.Length - 1;
            if(mCurrentLightLevel < 1.0f || mCurrentLightLevel > mCurrentPowerLevelScale)
            {
                float depleteSpeed = 1.0f / ShadowPowerDepleteTime();

                if(mCurrentLightLevel > mCurrentPowerLevelScale)
                {
                    mCurrentPowerLevelScale = mCurrentLightLevel;
                }

                // With zero deltaTime, as in StartRound, the fill snaps to the light level.
                if(deltaTime == 0)
                {
                    mCurrentPowerLevelScale = mCurrentLightLevel;
                }
                else
                {
                    mCurrentPowerLevelScale = LinearLerp(mCurrentPowerLevelScale, mCurrentLightLevel, depleteSpeed*deltaTime);
                }
                cachedPowerMeterLevel = (int)(mCurrentPowerLevelScale * (mPowerMeterLevels.Length - 1));
            }

            // The meter texture offset runs from 0.1 when empty to 0.5 when full.
            float pct = Mathf.Lerp(0.1f, 0.5f, mCurrentPowerLevelScale);
            mMeterMesh.material.SetTextureOffset("_MainTex", new Vector3(pct, 0));

            mCurrentPowerMeterLevel = cachedPowerMeterLevel;
        }

        // The first empty frame shows an untimed, priority-10 blinking message and starts
        // BlinkMeter, but only when a meter sound is assigned; leaving the empty state clears the
        // message with null.
        if(SolarEnergyDepleted())
        {
            shadeGlowGray = Color.black;
            meterColor = meterBlinkColor;

            // first time depleted! yeah
            if(!wasDepleted && mMeterSound)
            {
                SetPlayerMessage("[Solar Energy Depleted!]", -1, 10, true);
                StartCoroutine("BlinkMeter");
            }            
        }
        else if(wasDepleted)
        {
            // player achieved first power level!
            SetPlayerMessage(null, -1, 0);

            StopCoroutine("BlinkMeter");
        }
        
        mMeterMesh.gameObject.GetComponent<Renderer>().material.color = meterColor;

        if(shipGlowMaterial)
            shipGlowMaterial.SetColor("_TintColor", shadeGlowGray);

        twistMaterial.SetColor("_TintColor", shadeGlowGray);
    }

    /// <summary>
    /// Flips meterBlinkColor between red and clear every half second with a beep; UpdatePowerMeter
    /// applies that colour each frame while the meter is empty.
    /// </summary>
    IEnumerator BlinkMeter()
    {
        while(true)
        {
            MusicGenerator().PlayOneShotFX(mMeterSound, Camera.main.GetComponent<AudioSource>());
            meterBlinkColor = Color.red;
            yield return new WaitForSeconds(0.5f);
            
            meterBlinkColor = Color.clear;
            yield return new WaitForSeconds(0.5f);
        }
    }

    public bool SolarEnergyDepleted()
    {
        return mCurrentPowerLevelScale <= 0.01f;
    }

    private void EnableBoosterJets(bool enabled)
    {
        foreach(MeshRenderer renderer in mBoosterJets)
            renderer.enabled = enabled;
    }
    
    // Camera Swapping

    public void ToggleCameraMode()
    {
        CameraMode mode = GameState.Instance().currentCameraMode;
        if (mode == CameraMode.Default)
        {
            SetCameraMode(CameraMode.FirstPerson);
        }
        else if (mode == CameraMode.FirstPerson)
        {
            SetCameraMode(CameraMode.Default);
        }
    }

    /// <summary>
    /// Default mode uses the definition's camera offset and rotation with the ship visible; first
    /// person hides the ship and puts the camera at local (0, 2, 4). The choice is stored on
    /// GameState, which DoIntroSequence reads to re-apply first person.
    /// </summary>
    private void SetCameraMode(CameraMode mode)
    {
        Vector3 offset = Vector3.zero;
        Quaternion rotation = Quaternion.identity;

        switch(mode)
        {
            case CameraMode.Default:
            {
                mShipPivot.gameObject.SetActive(true);

                //Set new mode values
                offset = playerDef.cameraOffset.ToVector();
                rotation = Quaternion.Euler(playerDef.cameraRotation.ToVector());
            }
            break;
            case CameraMode.FirstPerson:
            {
                mShipPivot.gameObject.SetActive(false);
                
                //Set new mode values
                offset = new Vector3(0, 2, 4);
                rotation = Quaternion.identity;
            }
            break;
        }

        //Set pivot
        InitializeCameraRoot(offset, rotation);

        //Set state
        GameState.Instance().currentCameraMode = mode;
    }

}
