/*
 * Implements a world browser screen that feeds a WorldBrowser and rebuilds a button grid when the
 * selected world changes. The first enable for a Mode starts the browser with an empty list and
 * asks the platform for world infos, which arrive one at a time through OnWorldInfoFetched; later
 * enables only refresh. The button handlers act on worldBrowser.selectedWorldInfo to play, edit,
 * create, duplicate, delete, unsubscribe, rate or open leaderboards, mostly through dialogs whose
 * callbacks run later. EnableScreenWithMode clears initialization when the mode changes, so the
 * next enable reloads the browser.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class NGUIScreen_Worlds : NGUIScreen_Base, WorldBrowserListener
{
    /// <summary>
    /// Marks the placeholder LoadingWorld entry by its folder value; OnClick_Play refuses to start
    /// any world whose folder equals it.
    /// </summary>
    public const string LOADING_SPECIAL_FOLDER = "loading";

    public UIGrid buttonGrid;
    public GameObject backBtn;
    public WorldBrowser worldBrowser;

    private bool worldListDirty = false;
    /// <summary>
    /// Is true only while DLCUpdated runs its refresh, so a NotifyWorldSelected call during that
    /// refresh rebuilds the grid even for an unchanged selection.
    /// </summary>
    private bool dlcIsDirty = false;

    bool initialized = false;
    
    WorldInfo lastSelectedWorld;
    
    public WorldBrowseMode Mode { get; set; }

    /// <summary>
    /// Defines a placeholder entry for the loading state, with a rating of -1 and the special
    /// loading folder.
    /// </summary>
    WorldInfo LoadingWorld = new WorldInfo
    {
        name = "Loading...",
        description = string.Empty,
        previewImgFile = string.Empty,
        author = string.Empty,
        showInMainMenu = true,
        rating = -1,
        localFile = new LocalFile
        {
            folder = LOADING_SPECIAL_FOLDER,
            name = string.Empty
        }
    }; 

    public override void OnEnable()
    {
        if(!initialized)
        {
            initialized = true;
            List<WorldInfo> tempWorlds = new List<WorldInfo>();
            // Starts the browser with an empty list; the last argument is true only in BuiltIn
            // mode.
            worldBrowser.InitializeWithInfoList(this,tempWorlds,0,Mode == WorldBrowseMode.BuiltIn);

            // Passes each fetched info to OnWorldInfoFetched, which adds it to the browser or
            // updates its existing entry.
            Platform.DownloadUGCWorldInfos(Mode, OnWorldInfoFetched);
        }
        else
        {
            worldBrowser.RefreshList();
        }

        if(worldBrowser.selectedWorldInfo == null)
        {
            Debug.LogError("DownloadUGCWorldInfos should have populated built-in world list immediately, but didnt.");
        }

        base.OnEnable();
    }

    void OnWorldInfoFetched(WorldInfo newInfo)
    {
        worldBrowser.AddOrUpdateWorldInfo(newInfo, false);
    }

    public void SetDirty(bool precacheDirty, bool unlocksDirty)
    {
        worldBrowser.SetDirty(precacheDirty, unlocksDirty);
    }

    public void RefreshAll()
    {
        worldBrowser.RefreshList();
    }

    public override GameObject GetDefaultSelectedButton()
    {
        // Returns the first grid button. It falls back to null, with a log message, when the grid
        // is missing or has no children.
        if (buttonGrid && buttonGrid.transform.childCount > 0)
        {
            return buttonGrid.transform.GetChild(0).gameObject;
        }

        Debug.Log("WorldBrowserBase didn't have any buttons in the grid for GetDefaultSelectedButton");
        return null;
    }

    public override void BrowseLeft()
    {
        worldBrowser.OnWorld_Prev();
    }

    public override void BrowseRight()
    {
        worldBrowser.OnWorld_Next();
    }

	public void DLCUpdated()
	{
        dlcIsDirty = true;
        RefreshAll();
        dlcIsDirty = false;
	}
	
	public void NotifyWorldSelected(WorldInfo selectedWorld)
	{

        // Rebuilds the grid only on a new selection or during a DLC refresh; selecting the same
        // world again keeps the current buttons.
        if (selectedWorld != lastSelectedWorld || dlcIsDirty)
        {
            SetupButtonGrid(selectedWorld);

        }
        
        lastSelectedWorld = selectedWorld;
    }
    
    protected void SetupButtonGrid(WorldInfo selectedWorld)
    {
        if (!gameObject.activeInHierarchy)
        {
            Debug.LogWarning("SetupButtonGrid Called when not active in hierarchy!");
        }
        // Gets the button data from the platform for the selected world and the current Mode; the
        // populator rebuilds the grid from those hashtables.
        NGUI_ListPopulator populator = buttonGrid.GetComponent<NGUI_ListPopulator>();
        if (populator)
        {
            List<System.Collections.Hashtable> buttonList = 
                Platform.GetButtonDataForWorldInfo(selectedWorld, Mode);
            populator.SetListData(buttonList);
        }
        else
        {
            Debug.LogWarning("NGUIScreen_Worlds.SetButtonGrid couldn't find list populator!");
        }
    }

    public void OnClick_Play(GameObject src)
    {
        WorldInfo selectedWorld = worldBrowser.selectedWorldInfo;
        
        // Ignores locked worlds and the loading placeholder. Built-in worlds start directly; other
        // worlds are downloaded in a coroutine that calls WorldLaunched on success.
        bool unlocked = GameUtilities.WorldIsUnlocked(selectedWorld);
        if (!unlocked)
        {
            return;
        }
        
        if (selectedWorld.localFile.folder == LOADING_SPECIAL_FOLDER)
        {
            return;
        }
        
        if (selectedWorld.IsBuiltInWorld())
        {
            PlayBuiltInMode(selectedWorld);
        }
        else
        {
            StartCoroutine(Platform.DownloadAndPlayUGCLevel(selectedWorld, 
                WorldLaunched, 
                delegate() { } /*No Action on fail, DownloadAndPlayUGCLevel will display error*/));
        }
    }

    public void OnClick_Remove(GameObject source)
    {
        NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_Unsubscribe", true),
            StringManager.GetString("promptMsg_Unsubscribe", true), DialogType.OK_CANCEL,
            delegate()
            {
                // Runs only on confirm and reads selectedWorldInfo at that moment, not at the time
                // of the click.
                Platform.UnsubscribeFromLevel(worldBrowser.selectedWorldInfo, UnsubscribeComplete, UnsubscribeFailed);
            }, null, null);
    }
    
    public void OnClick_Delete(GameObject obj)
    {
        // Captures the world at click time for the file names, while the final removal below uses
        // selectedWorldInfo as it is at confirm time.
        WorldInfo toDelete = worldBrowser.selectedWorldInfo;
        
        NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_DeleteWorld", true),
                                      string.Format(StringManager.GetString("promptMsg_DeleteWorld", true),toDelete.localFile.name),                              
                                     DialogType.OK_CANCEL, 
                                      delegate() { Platform.DeleteCloudFile(Platform.GetCloudDirectory()+toDelete.localFile.name + ".xml");
                                        // Deletes the xml cloud file unconditionally and the png
                                        // only if it exists. The entry is then removed from the
                                        // browser exactly as after an unsubscribe.
                                        if(Platform.CloudFileExists(Platform.GetCloudDirectory()+toDelete.localFile.name + ".png")){
                                            Platform.DeleteCloudFile(Platform.GetCloudDirectory()+toDelete.localFile.name + ".png");
                                            }
                                        UnsubscribeComplete(worldBrowser.selectedWorldInfo); },
                                      delegate() { }, null);
    }
    
    private void UnsubscribeComplete(WorldInfo toRemove)
    {
        Debug.Log("Unsubscribe succeeded.");
        // Serves both the unsubscribe success path and the delete path.
        worldBrowser.RemoveWorldInfo(toRemove);
    }

    public override void OnScreenExit()
    {
        base.OnScreenExit();
    }
    
    private void UnsubscribeFailed()
    {
        Debug.LogWarning("Unsubscribe from level failed.");
    }
    
    public void OnClick_Leaderboard(GameObject obj)
    {
		if(Game ())
		{
	        bool unlocked = GameUtilities.WorldIsUnlocked(worldBrowser.selectedWorldInfo);
	        if (!unlocked)
	        {
	            return;
	        }
	        
	        Game().ActivateLeaderboard(worldBrowser.selectedWorldInfo);
		}
    }

    public void OnClick_Rate(GameObject obj)
    {
        NGUIManager.Instance().RatingDialog(StringManager.GetString("promptHdr_RateLevel", true), 3.0f, 1.0f, 5.0f, 5, delegate(float value) {
            // Submits the chosen value in a coroutine for the world that is selected when the
            // dialog returns.
            StartCoroutine(Platform.SubmitUserRating(worldBrowser.selectedWorldInfo, value));
        }, null);
    }
	
	public void OnClick_New(GameObject obj)
    {
        NGUIManager.Instance().DialogWithInput(StringManager.GetString("promptHdr_EditorCreate", true), StringManager.GetString("promptMsg_EditorCreate", true), true, true,
        delegate(string targetFileName)
        {
            // Returns the error text for the input dialog to show, or an empty string on success;
            // a missing GameState also returns empty.
            if (!GameState.Instance())
            {
                return string.Empty;
            }

            string invalidErrorMessage = string.Empty;
            if(!GameUtilities.ValidateFileName(targetFileName, out invalidErrorMessage))
            {
                return invalidErrorMessage;
            }

            WorldDefinition worldDef = new WorldDefinition();
            worldDef.worldName = targetFileName;
            WorldSaveData worldData = new WorldSaveData();
            worldData.worldDef = worldDef;

            // Builds a new world from an empty WorldDefinition named after the file and saves it
            // to the user world directory. On success, a default texture is saved, the entry is
            // added, and OnClick_Edit runs on the browser's current selection.
            if (WorldSaveLoad.SaveToFile(targetFileName, GameState.USER_WORLD_DIR, worldData))
            {
                GameUtilities.SaveDefaultTexture(targetFileName);

                // add to world list
                LocalWorldData data = new LocalWorldData(
                    targetFileName,
                    string.Empty,
                    targetFileName,
                    GameState.USER_WORLD_DIR,
                    false,
                    true,
                    false,
                    ItemID.Undefined,
                    false);


                worldBrowser.AddOrUpdateWorldInfo(data, true);

                OnClick_Edit(null);
            }
            else
            {
                // Shows an error dialog when the save fails, yet still returns an empty string to
                // the input dialog.
                NGUIManager.Instance().Dialog("ERROR", 
                    "Sorry, there was an error saving that file! Please contact support if the problem persists.",
                    DialogType.OK, null, null, null);
            }

            return string.Empty;
            
        }, 
        delegate() { });
    }

    public void OnClick_Edit(GameObject obj)
    {
        GameState gameState = GameState.Instance();

        Debug.Log("Entering editor mode...");
    

        if (gameState)
        {
            WorldInfo selected = worldBrowser.selectedWorldInfo;

            if(selected == null)
            {
                Debug.LogError("No selected worldInfo?!");
                return;
            }
            if(selected.localFile == null)
            {
                Debug.LogError("No localFile for worldInfo?!");
                return;
            }

            // Notifies edit mode before the load, so a failed load below must undo it through
            // ExitEditor and EndEditMode.
            Game().NotifyPlayerEditMode();

            if (gameState.editor.LoadWorld(selected.localFile.name, selected.localFile.folder))
            {
                // On success, hides this screen and records it as the screen to return to from the
                // editor.
                gameObject.SetActive(false);
                NGUIManager.returnToMenuActiveScreen = gameObject;
            }
            else
            {
                NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_LoadingError", true),
                    StringManager.GetString("promptMsg_LoadLevelApology", true), DialogType.OK, null, null, null);

                gameState.editor.ExitEditor(false,false);
                gameState.EndEditMode(false);
            }
        }
    }

    public void OnClick_Duplicate(GameObject obj)
    { 
        NGUIManager.Instance().DialogWithInput("DUPLICATE WORLD", "Please choose a filename", true, true,
        delegate(string targetFileName)
        {
            WorldInfo worldInfo = worldBrowser.selectedWorldInfo;
            string invalidErrorMessage = string.Empty;
            if(!GameUtilities.ValidateFileName(targetFileName, out invalidErrorMessage))
            {
                return invalidErrorMessage;
            }

            WorldSaveData data = WorldSaveLoad.LoadFromFile(worldInfo.localFile.name, true, worldInfo.localFile.folder, false);
            if(data != null)
            {
                // Clears the shared id so the copy does not carry the source world's
                // communitySharedID.
                data.worldDef.communitySharedID = string.Empty;

                // The copy is listed only once it is saved; a failed save returns the error text.
                bool returnVal = WorldSaveLoad.SaveToFile(targetFileName, GameState.USER_WORLD_DIR, data);
                if (!returnVal)
                {
                    return "Unknown Error. Please check your log file for details. ";
                }

                GameUtilities.SaveDefaultTexture(targetFileName);

                // add to world list
                LocalWorldData newData = new LocalWorldData(
                    targetFileName,
                    string.Empty,
                    targetFileName,
                    GameState.USER_WORLD_DIR,
                    false,
                    true,
                    false,
                    ItemID.Undefined,
                    false);


                worldBrowser.AddOrUpdateWorldInfo(newData, true);

                return string.Empty;
            }
            else
            {
                return "Unknown error while loading that file!";
            }
        },
        delegate() {   });
    }
    
    public void PlayBuiltInMode(WorldInfo info)
    {
        // Passes WorldLaunched as the success callback, so the screen hides only after the game
        // mode has been entered.
        GameState.Instance().EnterGameMode(info, null, delegate() { WorldLaunched(); } , null);
    }

    public void WorldLaunched()
    {
        // Hides the screen and stores it as returnToMenuActiveScreen; both the built-in and the
        // downloaded play paths use this.
        gameObject.SetActive(false);
        NGUIManager.returnToMenuActiveScreen = gameObject;
    }

    public void EnableScreenWithMode(WorldBrowseMode mode)
    {
        // Keeps the current mode when given Default. A different mode clears initialized, so the
        // next OnEnable starts the browser and the download for it.
        if(mode != WorldBrowseMode.Default)
        {
            if(mode != Mode)
            {
                initialized = false;
            }
            Mode = mode;
        }
        EnableScreen();
    }
}
