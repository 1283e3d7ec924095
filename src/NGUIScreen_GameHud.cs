/*
 * Runs the in-round HUD: the score with a background that shifts as the score grows, pickup
 * counters, assigned ability icons, and a row of combo pips. AddTriComboPip starts a coroutine
 * that lights the next pip. When the count reaches Player.TRI_COMBO_COUNT_MAX it starts
 * ComboFilledSequenced, which raises doingTriLevelupSequence so any later pip coroutines wait
 * until that sweep ends. InitMultiplierComboPrefab detaches the pip prefab and fills the grid, and
 * ResetTriComboCount needs those grid children to exist before it indexes them. OnEnable wires the
 * pause, resume, camera, main-menu and jump buttons, and their handlers forward to the game state
 * or the player.
 */
using UnityEngine;
using System.Collections;

public class NGUIScreen_GameHud : NGUIScreen_Base
{
    [System.Serializable]
    public class PickupHudObject
    {
        public GameObject model;
        public UILabel counterLabel;
        public GameObject holder;
    }
    
    /// <summary>
    /// UpdatePickupCount indexes this array directly, so every slot index it receives must exist
    /// here and have its fields assigned.
    /// </summary>
    public PickupHudObject[] pickupSlots = new PickupHudObject[3];
    
    [System.Serializable]
    public class AbilityHudObject
    {
        public UISprite icon;
        public GameObject holder;
    }
    
    /// <summary>
    /// UpdateAbilities always walks three slots, so this array needs at least three entries, each
    /// with an icon and a holder.
    /// </summary>
    public AbilityHudObject[] abilitySlots = new AbilityHudObject[3];
    
    public GameObject hudMsgObj;
    public Transform hudMsgAnim;
    
    public GameObject multiplierPipPrefab;
    public GameObject[] multiplierPips;
    public UIGrid multiplierPipGrid;
    public UISprite multiplierBG;
    
    // count of multipliers collected once at the 
    // MAX multipliers, it begins counting back up
    int comboCountCurrent = 0;
    
    /// <summary>
    /// True while ComboFilledSequenced runs, and AddTriPipInternal spins on it each frame. ResetHud
    /// clears it because stopping the sweep part-way skips the line that would reset it.
    /// </summary>
    bool doingTriLevelupSequence = false;
    
    public UILabel scoreLabel;
    public UILabel multiplierLabel;
    public UILabel messageLabel;
    
    public GameObject multiplierRoot;
    
    public GameObject pauseButton;
    public GameObject resumeButton;
    public GameObject cameraToggleButton;
    public GameObject mainMenuButton;
    public GameObject portalIndicatorObj;

    public UILabel cameraModeLabel;
    
    public UILabel extraScoreTemplate;
    
    public Transform scoreBGParent;
    public float scoreBGShiftPerDigit;
    public int scoreBGMinDigits;
    
    public UIButton jumpButton;
    
    /// <summary>
    /// Gives controller selection to the resume button only while paused, and no default selection
    /// otherwise.
    /// </summary>
    public override GameObject GetDefaultSelectedButton()
    {
        if(Game().Paused()) return resumeButton;
        return null;
    }
    
    /// <summary>
    /// With a game present, only the multiplier root is shown or hidden, based on the unlock.
    /// Without one, the ability slots and combo pips are filled so the screen still shows content.
    /// Listeners are assigned with '=', so enabling again replaces them instead of stacking them.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        // Does work only while the prefab still has a parent, so later enables add no extra pips.
        InitMultiplierComboPrefab();
        if(Game())
        {
            PlayerStats stats = Game().mStatsLogic;
            PlayerCurrentStats current = Game().mStats;
            bool bMultiplierFeatureUnlocked = stats.IsItemUnlocked(current, ItemID.Feature_Multiplier);
            
            multiplierRoot.SetActive(bMultiplierFeatureUnlocked);
        }
        else
        {
            UpdateAbilities();
            ResetTriComboCount();
        }
        
        pauseButton.SetActive(false);
        
        UIEventListener.Get(pauseButton).onClick = OnClickPause;
        UIEventListener.Get(resumeButton).onClick = OnClickResume;
        UIEventListener.Get(cameraToggleButton).onClick = onClickCameraToggle;
        UIEventListener.Get(mainMenuButton).onClick = OnClickMain;
        UIEventListener.Get(jumpButton.gameObject).onPress = OnPressJump;
        // The template stays hidden, and AddPoints shows only its clones.
        if (extraScoreTemplate.gameObject.activeSelf)
        {
            extraScoreTemplate.gameObject.SetActive(false);
        }
    }
    
    public void ActivatePause()
    {
       NGUIManager.ActivateCodeEvent("Pause_Activate");
       NGUIManager.SetSelectedObject(resumeButton);
        UpdateCameraModeLabel();

    }
    
    public bool ShowJumpButton()
    {
        return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
    }
    /// <summary>
    /// On platforms other than Android and iOS, the jump button's active state is left as it is.
    /// </summary>
    public void OnUpdateJumpVisibility()
    {
        Player player = ThePlayer();
        if(player && ShowJumpButton())
        {
            int numJumps = player.NumJumpPowerups;
            
            jumpButton.gameObject.SetActive(numJumps > 0);
        }
    }
    
    public void OnClickPause(GameObject source)
    {
        Game().SetPaused(true);
    }
    
    public void OnClickResume( GameObject source)
    {
        Game().SetPaused(false);
    }
    
    public void onClickCameraToggle(GameObject source)
    {   
        if(Game().mPlayer)
        {
            Game().mPlayer.ToggleCameraMode();
            UpdateCameraModeLabel();   
        }
    }

    void UpdateCameraModeLabel()
    {
        if (cameraModeLabel)
        {
            // Camera modes other than these two leave the label text unchanged.
            switch (Game().currentCameraMode)
            {
                case CameraMode.Default:
                    cameraModeLabel.text = "Default";
                    break;
                case CameraMode.FirstPerson:
                    cameraModeLabel.text = "First Person";
                    break;
            }
        }
    }
    
    /// <summary>
    /// onPress fires on both press and release, and state is true only on press, so each touch
    /// gives one jump.
    /// </summary>
    public void OnPressJump(GameObject source, bool state)
    {
        Player player = ThePlayer();
        if(player && state)
        {
            player.DoJump();
        }
    }
    
    public void OnClickMain(GameObject source)
    {
        // OK unpauses the game before loading the launch screen. Cancel only closes the dialog.
        NGUIManager.Instance().Dialog(
            StringManager.GetString("promptHdr_QuitRound", true),
            StringManager.GetString("promptMsg_QuitRound", true),
            DialogType.OK_CANCEL,
            delegate() 
            {
                Game().SetPaused(false);
                // ok, go to main menu
                GameState.Instance().GotoLaunchScreen(true);
            },
            delegate() 
            {
                // cancel, don't do anything
            },
            null);
    }
    
    public void InitMultiplierComboPrefab()
    {
        // Setting parent to null keeps the world transform, which changes localScale. The saved
        // scale is put back because ResetTriComboCount copies it onto every pip. Detaching the
        // prefab also keeps it out of the grid's child count and layout.
        if(multiplierPipPrefab.transform.parent)
        {
            Vector3 tmpInitialScale = multiplierPipPrefab.transform.localScale;
            multiplierPipPrefab.transform.parent = null;
            multiplierPipPrefab.transform.localScale = tmpInitialScale;
            // The template stays inactive, and each clone is activated after AddChild.
            multiplierPipPrefab.SetActive(false);
            
            SetupTriComboGrid();
        }
    }
    
    public void SetupTriComboGrid()
    {
        // Tops the grid up with clones and never removes any. For example, a max of 5 with 2
        // existing children adds 3 pips.
        int neededPips = Player.TRI_COMBO_COUNT_MAX;
        int nPipsCount = multiplierPipGrid.transform.childCount;
        
        while(nPipsCount < neededPips)
        {
            GameObject newObj = NGUITools.AddChild(multiplierPipGrid.gameObject, multiplierPipPrefab);
            newObj.SetActive(true);
            nPipsCount++;
        }
        
        multiplierPipGrid.Reposition();
    }
    
    /// <summary>
    /// Each pip needs "ActiveVisual" and "UnactiveVisual" children, or FindChild returns null and
    /// the .gameObject access throws. The grid needs at least TRI_COMBO_COUNT_MAX children.
    /// </summary>
    public void ResetTriComboCount()
    {
        InitMultiplierComboPrefab();
        // A string StopCoroutine only stops coroutines started by name, which is how
        // AddTriComboPip starts the sweep.
        StopCoroutine("ComboFilledSequenced");
        
        int neededPips = Player.TRI_COMBO_COUNT_MAX;
        Transform gridT = multiplierPipGrid.transform;

        for(int i = 0; i < neededPips; i++)
        {
            var pipObj = gridT.GetChild(i).gameObject;
            
            GameObject activeVisual = pipObj.transform.FindChild("ActiveVisual").gameObject;
            activeVisual.SetActive(false);
            UISprite unactiveVisual = pipObj.transform.FindChild("UnactiveVisual").gameObject.GetComponent<UISprite>();
            
            if(unactiveVisual)
            {
                unactiveVisual.color = Color.black;
                unactiveVisual.gameObject.SetActive(true);
            }
            
            pipObj.transform.localScale = multiplierPipPrefab.transform.localScale;
        }
        
        comboCountCurrent = 0;
    }
    
    /// <summary>
    /// The index is captured before the increment. With a max of 3, the third call lights pip 2,
    /// starts the sweep and resets the count to 0. That pip lights at once, because the coroutine
    /// runs to its first yield before the sweep raises the flag.
    /// </summary>
    public void AddTriComboPip()
    {
        StartCoroutine(AddTriPipInternal(comboCountCurrent));
        comboCountCurrent++;
        
        if(comboCountCurrent == Player.TRI_COMBO_COUNT_MAX)
        {
            StartCoroutine("ComboFilledSequenced");
            comboCountCurrent = 0;
        }
    }
    
    /// <summary>
    /// Sends OnClick to the pip's "Activate" child, so whatever components on that child handle
    /// OnClick play the lit state.
    /// </summary>
    IEnumerator AddTriPipInternal(int index)
    {
        while(doingTriLevelupSequence)
        {
            yield return null;
        }
            
        Transform pipT = multiplierPipGrid.transform.GetChild(index);
        GameObject activator = pipT.FindChild("Activate").gameObject;
        activator.SendMessage("OnClick");
    }
    
    /// <summary>
    /// Clones the hidden template at its own position and parent, writes the points with group
    /// separators (12345 becomes "12,345" under an English culture), sends OnClick to start its
    /// components, and destroys the clone after one second.
    /// </summary>
    public void AddPoints(int points)
    {
        GameObject pointObj = GameObject.Instantiate(extraScoreTemplate.gameObject, extraScoreTemplate.transform.position, extraScoreTemplate.transform.rotation);
        pointObj.transform.parent = extraScoreTemplate.transform.parent;
        pointObj.SetActive(true);
        
        pointObj.GetComponent<UILabel>().text = "" + points.ToString("n0");
        
        pointObj.SendMessage("OnClick");
        
        GameObject.Destroy(pointObj, 1f);
    }
    
    /// <summary>
    /// Sweeps every grid child, including any beyond the max, one every 0.15 seconds, so 5 pips
    /// take about 0.75 seconds.
    /// </summary>
    IEnumerator ComboFilledSequenced()
    {
        doingTriLevelupSequence = true;
        float delay = 0.15f;
                
        for(int i = 0; i < multiplierPipGrid.transform.childCount; i++)
        {
            Transform t = multiplierPipGrid.transform.GetChild(i);
            GameObject deactivator = t.FindChild("Filled").gameObject;
            deactivator.SendMessage("OnClick");
            yield return new WaitForSeconds(delay);
        }
        
        doingTriLevelupSequence = false;
    }
    
    /// <summary>
    /// An amount of 0 hides the model and the counter, and a max of 0 hides the whole holder. An
    /// amount of 2 with a max of 5 shows "2/5".
    /// </summary>
    public void UpdatePickupCount(int index, int amount, int max)
    {
        if(!pickupSlots[index].counterLabel || !pickupSlots[index].model)
        {
            Debug.LogError("tried to update hud counter for slot " + index + " but that slot wasn't setup!");
            return;
        }
        
        pickupSlots[index].model.SetActive(amount > 0);
        pickupSlots[index].counterLabel.gameObject.SetActive(amount > 0);
        pickupSlots[index].counterLabel.text = "" + amount + "/" + max;
        
        pickupSlots[index].holder.SetActive(max > 0);
    }
    
    /// <summary>
    /// With no player, amountToShow stays 3, so all three holders show the "mag-ability" sprite.
    /// With a player, the holders show only for indices below the unlocked count, so 1 unlocked
    /// shows only slot 0. An assigned id below 0 hides that slot's icon.
    /// </summary>
    public void UpdateAbilities()
    {
        Player player = ThePlayer();
        
        int amountToShow = 3;
        
        for(int abilityListIndex = 0; abilityListIndex < 3; abilityListIndex++)
        {
            string newSpriteName = null;
            
            if(player)
            {
                amountToShow = player.StatsLogic().UnlockedAbilities(player.Stats());
                int abilityId = player.Stats().mAssignedAbilities[abilityListIndex];
                
                if(abilityId >= 0)                      //If it's lower than 0 then it's not an actual ability (nothing is assigned)
                {
                    // A non-negative id is used as a direct index into mAbilityDefs.
                    PlayerAbility playerAbility = player.StatsLogic().mAbilityDefs[abilityId];
                    newSpriteName = playerAbility.SpriteName;
                }
                
                
            }
            else
            {
                newSpriteName = "mag-ability"; 
            }
            
            if(newSpriteName != null)
            {
                abilitySlots[abilityListIndex].icon.spriteName = newSpriteName;
                abilitySlots[abilityListIndex].icon.gameObject.SetActive(true);
            }
            else
            {
                abilitySlots[abilityListIndex].icon.gameObject.SetActive(false);
            }
            
            
            abilitySlots[abilityListIndex].holder.SetActive(amountToShow > abilityListIndex);
        }
    }
    
    /// <summary>
    /// Stops and disables every tweener on the multiplier background and restores white, so a tween
    /// halted part-way does not leave it tinted. The message animation is parked at y -300 with its
    /// z kept.
    /// </summary>
    public void ResetHud()
    {
        UITweener[] allTweeners = multiplierBG.GetComponents<UITweener>();
        
        foreach(var t in allTweeners)
        {
            t.StopAllCoroutines();
            t.enabled = false;
        }
        
        multiplierBG.color = Color.white;
            
        
        NGUIManager.ActivateCodeEvent("GameHud_Reset");
        hudMsgAnim.localPosition = new Vector3(0, -300, hudMsgAnim.localPosition.z);
        ResetTriComboCount();
        
        doingTriLevelupSequence = false;
    }
    
    public void Update()
    {
        // Only moves the background once the digit count passes the minimum; e.g. min 6, shift 10,
        // 8 digits gives x = 20. At or below the minimum it sits at x = 0.
        int digits = scoreLabel.text.ToString().Length;
        // Length counts every character in the label, so any separators or other symbols also
        // count as digits.
        if(digits > scoreBGMinDigits)
        {
            float currentOffsetX = ((float)digits - scoreBGMinDigits) * scoreBGShiftPerDigit;
            // The two-argument Vector3 constructor sets z to 0.
            scoreBGParent.localPosition = new Vector3(currentOffsetX, scoreBGParent.localPosition.y);
        }
        else
        {
            scoreBGParent.localPosition = new Vector3(0, scoreBGParent.localPosition.y);
        }
    }
    public void HudMessageDeactivated()
    {
        hudMsgObj.SetActive(false);
    }
}
