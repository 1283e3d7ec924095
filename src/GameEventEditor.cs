/*
 * Draws an in-game editor for a tree of game events with Unity's immediate-mode GUI, along with
 * static helpers that each draw one field and write the result back through a ref parameter.
 * DrawContent rebuilds the path from the container's root group down through each selected child
 * on every call, then shows the deepest two or three levels side by side as scrolling columns. A
 * modal event-type picker and a colour-picker window sit on top of the columns; both are driven by
 * static flags, so only one of each can be open at a time. The text-field helpers share a static
 * dictionary that keeps the text being typed, keyed by object and property name, so text that does
 * not parse yet is kept from one frame to the next.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.ComponentModel;

public class GameEventEditor : ScriptableObject
{
    /// <summary>
    /// Scroll position of the type picker's list, kept in a field because the GUI is rebuilt on
    /// every frame.
    /// </summary>
    Vector2 eventTypesSliderPos = Vector2.zero;
    [NonSerialized]
    public GameEventsCollection eventContainer;

    /// <summary>
    /// Tint for the button of the current choice in the enum and asset-reference lists; GUI.color
    /// is set back to white after each button.
    /// </summary>
    static Color selectedEventColor = Color.gray;    
    /// <summary>
    /// Together with SelectedColorPropertyTitle, picks out which colour field the open picker
    /// edits, so fields with the same title in an array are told apart.
    /// </summary>
    static int SelectedColorPropertyArrayIndex = 0;
    /// <summary>
    /// Working copy changed by the picker's sliders; DoGUIColor copies it back into the matching
    /// field on each call.
    /// </summary>
    static ColorSerialized colorPickerValue;
    static Vector2 objectRefPickerOffset = Vector2.zero;
    static Vector2 audioRefPickerOffset = Vector2.zero;
    static Vector2 musicRefPickerOffset = Vector2.zero;
    /// <summary>
    /// While true, DrawContent disables the columns' controls and draws the type picker over them.
    /// </summary>
    static bool showingEventTypePicker = false;
    /// <summary>
    /// Empty means no colour picker is open; DrawingOverlay and DoColorPicker test this.
    /// </summary>
    static string SelectedColorPropertyTitle = string.Empty;
    
    /// <summary>
    /// Event that gets the chosen type through AddChild; a null target just closes the picker.
    /// </summary>
    static GameEventBase eventTypePickerTarget = null;
    GameEventBase selectedEvent = null;
    static MaterialRef MaterialSelectorSelection;

    /// <summary>
    /// DrawContent calls this whenever GameEventsCollection.allEventTypes is still null.
    /// </summary>
    public void Init()
    {
        GameEventsCollection.InitializeEventTypes();
    }
    
    /// <summary>
    /// Modal list of event types. A box covering the whole screen goes behind a centred 400x500
    /// panel; for example w=1000 and h=800 put the panel at (300,150).
    /// </summary>
    public void OnGUIEventTypes(float w, float h)
    {
        GUI.Box(new Rect(0, 0, Screen.width, Screen.height), string.Empty);
       
        float PANEL_W = 400;
        float PANEL_H = 500;
        Rect eventTypePickerPanelRect = new Rect(w / 2 - PANEL_W / 2, h / 2 - PANEL_H / 2, PANEL_W, PANEL_H);
        GUI.Box(eventTypePickerPanelRect, string.Empty, "boxBG");

        GUILayout.BeginArea(eventTypePickerPanelRect);
        GUILayout.Label("Add Event:");
        eventTypesSliderPos = GUILayout.BeginScrollView(eventTypesSliderPos, GUILayout.MaxWidth(PANEL_W - 30));
        foreach (System.Type t in GameEventsCollection.allEventTypes)
        {
            // Type.IsSubclassOf is false for GameEventBase itself, so only derived types get a
            // button. A click closes the picker even when there is no target.
            if (t.IsSubclassOf(typeof(GameEventBase)) && GUILayout.Button(t.ToString()))
            {
                if (eventTypePickerTarget != null)
                {
                    eventTypePickerTarget.AddChild(t);
                }
                showingEventTypePicker = false;
            }
        }
        GUILayout.EndScrollView();

        // Cancel closes the picker without adding anything and leaves eventTypePickerTarget as it
        // was.
        if (GUILayout.Button("Cancel"))
        {
            showingEventTypePicker = false;
        }

        GUILayout.EndArea();
    }
    
    /// <summary>
    /// only Top Level active events in eventEditingPath are drawn for the editor
    /// such that when a GameEventGroup / MultiGameEvent is selected, it will 
    /// step into hierarchy
    /// </summary>
    static Vector2[] eventEditorScrollPos = new Vector2[5];
    /// <summary>
    /// Index is depth in the tree: 0 is the root group. The same index is used into
    /// eventEditorScrollPos.
    /// </summary>
    static List<GameEventBase> eventEditingPath = new List<GameEventBase>();
    
    /// <summary>
    /// Draws the editing columns, the Back button and, if open, the type picker. The selected-child
    /// chain is read again on every call, so a selection made inside a column's OnGUI appears on
    /// the next frame.
    /// </summary>
    public void DrawContent(float w, float h)
    {
        if (eventContainer == null)
        {
            return;
        }

        if (GameEventsCollection.allEventTypes == null)
        {
            Init();
        }

        eventEditingPath.Clear();
        {
            GameEventBase eventSelectIt = eventContainer.rootGroup;
            // The walk stops at the first event whose GetSelectedChild returns null.
            while (eventSelectIt != null)
            {
                eventEditingPath.Add(eventSelectIt);
                eventSelectIt = eventSelectIt.GetSelectedChild();
            }
        }
        // One scroll position per depth, grown when the path runs deeper than any before.
        if (eventEditorScrollPos.Length < eventEditingPath.Count)
        {
            // Array.Resize keeps the positions already stored for shallower depths.
            Array.Resize(ref eventEditorScrollPos, eventEditingPath.Count);
        }

        // Saved so that disabling the columns under the picker does not leak into other GUI code.
        bool restoreGUIenabled = GUI.enabled;
        GUI.enabled = !showingEventTypePicker;

        // Number of columns shown at once: 3 when w is at least 950, otherwise 2.
        int MAX_ACTIVE = 3;
        
        if (w < 950)
        {
            MAX_ACTIVE = 2;
        }
        
        // Shows only the deepest columns; a path of 5 with MAX_ACTIVE 3 gives firstActive 2, so
        // depths 2, 3 and 4 are drawn.
        int firstActive = Mathf.Max(0, eventEditingPath.Count - MAX_ACTIVE);
        
        GUI.Box(new Rect(0, 0, w, h), string.Empty);
        GUILayout.BeginHorizontal();
        {   
            float totalWidth = 0;
            for (int nn = firstActive; nn < eventEditingPath.Count; ++nn)
            {
                // Groups get a 300-pixel column, and any other event takes all the width left.
                // With w=1200, two groups and then an event give 300, 300 and 600. The 2-pixel
                // dividers are not counted in totalWidth.
                float COL_W = 350;
                if (eventEditingPath[nn] is GameEventGroup)
                {
                    COL_W = 300;
                }
                
                if (!(eventEditingPath[nn] is GameEventGroup))
                {
                    COL_W = w - totalWidth;
                }
                totalWidth += COL_W;
                
                // Thin divider; its rect, read back with GetLastRect, places the background box of
                // the column just to its right.
                GUILayout.Box(string.Empty, "dividerwhite",
                              GUILayout.ExpandHeight(true), 
                              GUILayout.Width(2));
    
                Rect lastR = GUILayoutUtility.GetLastRect();
                Rect r = new Rect(lastR.x + lastR.width, 
                                  lastR.y, 
                                  COL_W, 
                                  lastR.height);
    
                GUI.Box(r, string.Empty);
    
                GUILayout.BeginVertical(GUILayout.Width(COL_W - 10));
                // One scroll position per depth, so each column keeps its own scroll.
                eventEditorScrollPos[nn] = GUILayout.BeginScrollView(eventEditorScrollPos[nn]);
                
                eventEditingPath[nn].OnGUI();
                
                GUILayout.EndScrollView();
                GUILayout.EndVertical();
            }
        }
        GUILayout.EndHorizontal();
        
        //if we are viewing deeper into the "subtree" of editable event groups show "<-Back" control
        if (firstActive != 0)
        {
            // Shown only when shallower levels are hidden; drawn at the top left over the columns.
            if (GUI.Button(new Rect(0, 0, 75, 40),"<-Back"))
            {
                // Walks from the deepest event upward and stops at the first one whose
                // SetSelectedChild(-1) returns true.
                for (int nn = eventEditingPath.Count - 1; nn >= 0; --nn)
                {
                    if (eventEditingPath[nn].SetSelectedChild(-1))
                    {
                        break;
                    }
                }
            }
        }
        
        // Restored before the picker is drawn, so the picker's own buttons stay enabled.
        GUI.enabled = restoreGUIenabled;
        
        if (showingEventTypePicker)
        {
            // Drawn last so it sits on top of the columns.
            OnGUIEventTypes(w, h);
        }
    }

    public void DrawControls()
    {
    
    }

    void SelectEventGroup(GameEventBase theGroup)
    {
        selectedEvent = null;
    }

    /// <summary>
    /// Only when the selection changes: calls OnGUI_Selected and empties the whole text cache, so
    /// text typed for the old event is not shown for the new one.
    /// </summary>
    void SelectEvent(GameEventBase theEvent)
    {
        if (theEvent != selectedEvent)
        {
            theEvent.OnGUI_Selected();
            mStringEditValues.Clear();
        }
        selectedEvent = theEvent;
    }
    
    /// <summary>
    /// Only sets the static flag and target; the picker appears the next time DrawContent runs.
    /// </summary>
    public static void ShowEventTypePicker(GameEventBase sourceEvent)
    {
        showingEventTypePicker = true;
        eventTypePickerTarget = sourceEvent;
    }
    
    /// <summary>
    /// Replaces the container with a new one and drops the selection, which belonged to the old
    /// tree.
    /// </summary>
    public void CreateNew()
    {
        eventContainer = GameEventsCollection.CreateContainerInstance();
        selectedEvent = null;
    }
    
    public static WorldEditor GetEditor()
    {
        return GameState.Instance().editor;
    }
    
    private void NotifySelectedSpawnable(int index)
    {
    }

    
    /// <summary>
    /// Lists every spawnable id in the asset library as a button and tints the current one; a click
    /// stores that id. The scroll offset is static, so all object-reference lists share it.
    /// </summary>
    public static void DoGUIObjectRef(string title, ref SpawnableObjectReference objRef)
    {
        GUILayout.Label(title);
        
        SpawnableRef[] prototypesAvail = GameState.Instance().mAssetLibrary.mSpawnables;
    
        objectRefPickerOffset = GUILayout.BeginScrollView(objectRefPickerOffset,
                                    GUILayout.Height(200));
       
        GUILayout.BeginVertical();    
        foreach (SpawnableRef protoRef in prototypesAvail)
        {
            if (objRef.objectID == protoRef.id)
            {
                GUI.color = selectedEventColor;
            }
            
            if (GUILayout.Button(protoRef.id, "boxbg",
                GUILayout.Width(150)))
            {
                objRef.objectID = protoRef.id;
            }
            GUI.color = Color.white;
        }
        GUILayout.EndVertical();
        
        GUILayout.EndScrollView();
    }
    
    /// <summary>
    /// Same pattern for audio clips. When clipID equals string.Empty the condition holds for the
    /// first clip, so it is assigned at once; later entries no longer match, so the field defaults
    /// to the first clip in the list.
    /// </summary>
    public static void DoGUIAudioReference(string title, ref string clipID)
    {
        GUILayout.Label(title);

        AudioRef[] clipsAvail = GameState.Instance().mAssetLibrary.mAudioClips;
        
        audioRefPickerOffset = GUILayout.BeginScrollView(audioRefPickerOffset,
                                    GUILayout.Height(200));
       
        GUILayout.BeginVertical();    
        foreach (AudioRef protoRef in clipsAvail)
        {
            if (clipID == protoRef.id)
            {
                GUI.color = selectedEventColor;
            }
            
            if (GUILayout.Button(protoRef.id, "boxbg",
                GUILayout.Width(150)) || clipID == string.Empty)
            {
                clipID = protoRef.id;
            }
            GUI.color = Color.white;
        }
        GUILayout.EndVertical();
        
        GUILayout.EndScrollView();
    }

    /// <summary>
    /// Same as DoGUIAudioReference but reads the music clip list and keeps its own scroll offset.
    /// </summary>
    public static void DoGUIMusicReference(string title, ref string clipID)
    {
        GUILayout.Label(title);
        AudioRef[] clipsAvail = GameState.Instance().mAssetLibrary.mMusicClips;
        musicRefPickerOffset = GUILayout.BeginScrollView(musicRefPickerOffset, GUILayout.Height(200));
        GUILayout.BeginVertical();    
        foreach (AudioRef protoRef in clipsAvail)
        {
            if (clipID == protoRef.id)
            {
                GUI.color = selectedEventColor;
            }

            if (GUILayout.Button(protoRef.id, "boxbg", GUILayout.Width(150))
                || clipID == string.Empty)
            {
                clipID = protoRef.id;
            }
            GUI.color = Color.white;
        }
        GUILayout.EndVertical();
        GUILayout.EndScrollView();
    }
    
    public static void DoGUIGameObjectLink(string title, ref GameObjectLink link)
    {
        // A null name is replaced before TextField uses it, and a warning is logged.
        if (link.optionalObjectName == null)
        {
            Debug.LogWarning("Warning: GameObjectLink.optionalObjectName was null!");
            link.optionalObjectName = string.Empty;
        }
        
        GUILayout.BeginVertical();
        
        //enum choice for "current" or "player" or "named object"
        int typeInt = (int)link.type;
        // The enum goes through an int because DoGUIEnum works on indices.
        DoGUIEnum(title, ref typeInt, typeof(GameObjectType));
        link.type = (GameObjectType)typeInt;
        //spacing
        GUILayoutUtility.GetRect(new GUIContent(string.Empty), 
                                 GUIStyle.none,
                                 GUILayout.Width(200));
        //textbox for "named object" case
        if (link.type == GameObjectType.NamedObject)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Object ID:");
            link.optionalObjectName = GUILayout.TextField(link.optionalObjectName, GUILayout.MinWidth(200));
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }
        
        GUILayout.EndVertical();
    }
    
    /// <summary>
    /// Draws one button per enum name and stores the clicked index in val. Index nn is turned into
    /// a value with Enum.ToObject, so labels match only for enums numbered 0, 1, 2 and so on.
    /// Labels come from GetDescription: for A and [Description("Bee")] B the buttons read "A" and
    /// "Bee".
    /// </summary>
    public static void DoGUIEnum(string title, ref int val, Type enumType, bool displayVertical = false)
    {
        GUILayout.BeginVertical();
        GUILayout.Label(title);
        
        string[] names = Enum.GetNames(enumType);

        for (int nn = 0; nn < names.Length; ++nn)
        {
            if (val == nn)
            {
                GUI.color = selectedEventColor;   
            }
            
            System.Enum enumVal = System.Enum.ToObject(enumType, nn) as Enum;
            string drawName = EnumHelper.GetDescription(enumVal);
            if (GUILayout.Button(drawName, "boxBG"))
            {
                val = nn;
            }
            
            GUI.color = Color.white;
        }
        
        GUILayout.EndVertical();
    }
    
    /// <summary>
    /// True while the colour picker is open, so callers can tell an overlay is being drawn.
    /// </summary>
    public static bool DrawingOverlay()
    {
        return SelectedColorPropertyTitle != string.Empty;
    }
    
    /// <summary>
    /// Opens a centred 250x500 window, moved right by the editor window's x, as long as a colour
    /// field is selected.
    /// </summary>
    public static void DoColorPicker(float w, float h)
    {
        if (SelectedColorPropertyTitle != string.Empty)
        {            
            float PANEL_W = 250;
            float PANEL_H = 500;
            Rect colorPickerPanelRect = new Rect(w / 2 - PANEL_W / 2, h / 2 - PANEL_H / 2, PANEL_W, PANEL_H);
            
            colorPickerPanelRect.x += WorldEditor.GetEditorWindowRect().x;
            
            GUI.Window(0, colorPickerPanelRect, DrawColorPickerWindow, string.Empty, "boxbg");
        }
    }
    
    /// <summary>
    /// Window body: a 250x250 swatch made by tinting a white texture with the current value, then
    /// four 0-255 sliders. The (int) cast truncates, so a slider at 127.8 stores 127.
    /// </summary>
    static void DrawColorPickerWindow(int windowID)
    {   
        Rect panelRect = new Rect(0, 0, 250, 500);
        GUI.Box(panelRect, string.Empty, "boxbg");
        GUILayout.BeginArea(panelRect);
        
        GUILayout.BeginVertical();
        
        RaceTheSunHUD hudInst = RaceTheSunHUD.Instance();
        
        GUILayout.Label(SelectedColorPropertyTitle);
        Texture tex = hudInst.mFadeWhite;
        Rect r = GUILayoutUtility.GetRect(250, 250);
        GUI.color = colorPickerValue.ToColor();
        GUI.DrawTexture(r, tex);    
        GUI.color = Color.white;
        
        GUILayout.BeginHorizontal();
        GUILayout.Label("R");
        colorPickerValue.r = (int)GUILayout.HorizontalSlider(colorPickerValue.r, 0, 255, GUILayout.Width(150));
        GUILayout.Label(colorPickerValue.r.ToString());
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        
        GUILayout.BeginHorizontal();
        GUILayout.Label("G");
        colorPickerValue.g = (int)GUILayout.HorizontalSlider(colorPickerValue.g, 0, 255, GUILayout.Width(150));
        GUILayout.Label(colorPickerValue.g.ToString());
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        
        GUILayout.BeginHorizontal();
        GUILayout.Label("B");
        colorPickerValue.b = (int)GUILayout.HorizontalSlider(colorPickerValue.b, 0, 255, GUILayout.Width(150));
        GUILayout.Label(colorPickerValue.b.ToString());
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("A");
        colorPickerValue.a = (int)GUILayout.HorizontalSlider(colorPickerValue.a, 0, 255, GUILayout.Width(150));
        GUILayout.Label(colorPickerValue.a.ToString());
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        
        GUILayout.EndVertical();

        // Closing needs no copy step, because DoGUIColor has already written the value back on
        // each frame.
        if (GUILayout.Button("Ok"))
        {
            SelectedColorPropertyTitle = string.Empty;
        }
        
        GUILayout.EndArea();
    }

    /// <summary>
    /// Three text fields with cached text keyed by title plus "x", "y" or "z" and by val. If any
    /// part fails to parse, all three become 0 and the row turns red. Returns true when any part
    /// differs from its value on entry.
    /// </summary>
    public static bool DoGUIVector(string title, ref Vector3Serialized val)
    {
        GUILayout.Label(title);
        GUILayout.BeginHorizontal();

        float oldX = val.x;
        float oldY = val.y;
        float oldZ = val.z;
        
        string propX = title + "x";
        string propY = title + "y";
        string propZ = title + "z";
        
        string outValX = GetPropertyStringValue(propX, val.x.ToString(), val);
        string outValY = GetPropertyStringValue(propY, val.y.ToString(), val);
        string outValZ = GetPropertyStringValue(propZ, val.z.ToString(), val);
        
        bool parseXsuccess = float.TryParse(outValX, out val.x);
        bool parseYsuccess = float.TryParse(outValY, out val.y);
        bool parseZsuccess = float.TryParse(outValZ, out val.z);
        if (!parseXsuccess || !parseYsuccess || !parseZsuccess)
        {
            val.x = 0;
            val.y = 0;
            val.z = 0;
            GUI.color = Color.red;
        }

        // Multiplying by 2 doubles every channel, which brightens the red, green and blue text for
        // x, y and z.
        GUI.contentColor = Color.red * 2.0f;
        GUI.SetNextControlName(propX + val.GetHashCode());
        SetPropertyStringValue(propX, val, GUILayout.TextField(outValX, GUILayout.MinWidth(60)));
        GUI.contentColor = Color.green * 2.0f;
        GUI.SetNextControlName(propY + val.GetHashCode());
        SetPropertyStringValue(propY, val, GUILayout.TextField(outValY, GUILayout.MinWidth(60)));
        GUI.contentColor = Color.blue * 2.0f;
        GUI.SetNextControlName(propZ + val.GetHashCode());
        SetPropertyStringValue(propZ, val, GUILayout.TextField(outValZ, GUILayout.MinWidth(60)));
        
        GUI.color = Color.white;
        GUI.contentColor = Color.white;
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        return oldX != val.x || oldY != val.y || oldZ != val.z;
    }
    
    /// <summary>
    /// Swatch button; a click opens the picker by setting its title and index and copying val in.
    /// While both match this field, val is overwritten with the picker's value on every call, so
    /// slider changes show at once.
    /// </summary>
    public static void DoGUIColor(string title, ref ColorSerialized val, int optionalPropertyArrayIndex = -1)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(title);
        Rect r = GUILayoutUtility.GetRect(30, 30);
        GUI.Box(r,string.Empty,"boxbg");
        GUI.color = val.ToColor();
        Texture tex = RaceTheSunHUD.Instance().mFadeWhite;
        GUIContent content = new GUIContent(tex);
        if (GUI.Button(r, content, "colorpickbutton"))
        {
            SelectedColorPropertyTitle = title;
            SelectedColorPropertyArrayIndex = optionalPropertyArrayIndex;
            colorPickerValue = val;
        }
        
        GUI.color = Color.white;
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        
        if (SelectedColorPropertyTitle == title 
            && SelectedColorPropertyArrayIndex == optionalPropertyArrayIndex)
        {
            val = colorPickerValue;
        }
    }
    
    /// <summary>
    /// The cached text is parsed on every call, so val follows whatever is typed; text that does
    /// not parse sets val to 0 and turns the row red. The text is always stored back, so the entry
    /// stays until SelectEvent clears the cache.
    /// </summary>
    public static void DoGUIFloat(string title, ref float val, object parentObject)
    {
        GUILayout.BeginHorizontal();

        GUILayout.Label(title, GUILayout.ExpandWidth(true));
        
        string outVal = GetPropertyStringValue(title, val.ToString(), parentObject);
        bool parseSuccess = float.TryParse(outVal, out val);
        if (!parseSuccess)
        {
            GUI.color = Color.red;
            val = 0;
        }
        outVal = GUILayout.TextField(outVal, GUILayout.MinWidth(60));
        SetPropertyStringValue(title, parentObject, outVal);
        GUI.color = Color.white;
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }
    
    /// <summary>
    /// Shows the material's main texture as a picker icon when the asset library finds a material
    /// for the id. A click hands the choice to the editor with the callback name
    /// "OnMaterialChanged"; materialRef is not changed here.
    /// </summary>
    public static void DoGUIMaterial(string title, ref MaterialRef materialRef, UnityEngine.Component optionalCallbackObj = null)
    {
        GUILayout.BeginHorizontal();

        MaterialRefSerialized matRef = GameState.Instance().mAssetLibrary.FindMaterialRef(materialRef.id);

        Texture mainTexture = null;
        if (matRef != null && matRef.material)
        {
            mainTexture = matRef.material.GetTexture(matRef.mainTextureID);
        }

        if (GetEditor().DrawPickerIcon(mainTexture, materialRef.id, title, false))
        {
            GetEditor().DoMaterialPick(optionalCallbackObj, "OnMaterialChanged", materialRef);
        }
        
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }
    
    /// <summary>
    /// Integer field with a default range of plus or minus one million; returns true when val ends
    /// up different from its value on entry. Typing "12a" gives red and 0 with the text kept; "12"
    /// then gives 12; "2000000" becomes 1000000.
    /// </summary>
    public static bool DoGUIInt(
        string title, ref int val, 
        object forObject, int minVal = -1000000, int maxVal = 1000000)
    {
        int startVal = val;
        GUILayout.BeginHorizontal();
        GUILayout.Label(title);
        string tfName = title + forObject.GetHashCode();

        GUI.SetNextControlName(tfName);
        
        string stringVal = val.ToString();
        string outVal = GetPropertyStringValue(title, stringVal, forObject);

        string newOutVal = GUILayout.TextField(outVal, GUILayout.Width(50));
        
        // The typed text is cached only while it fails to parse, so the user can keep editing it,
        // e.g. a lone "-" before the digits. Once it parses, or the field shows the integer
        // unchanged, the entry is dropped and the field shows the integer again, kept within
        // minVal and maxVal.
        if (newOutVal != outVal)
        {
            bool parseSuccess = int.TryParse(newOutVal, out val);
            if (!parseSuccess)
            {
                GUI.color = Color.red;
                val = 0;                
                SetPropertyStringValue(title, forObject, newOutVal);
            }
            else
            {
                val = Mathf.Clamp(val, minVal, maxVal);
                ClearPropertyStringValue(title, forObject);
            }
        }
        else if (outVal == stringVal)
        {
            ClearPropertyStringValue(title, forObject);
        }
        
        GUI.color = Color.white;
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        bool dataChanged = (val != startVal);
        return dataChanged;
    }
    
    /// <summary>
    /// Toggle whose return value reports whether the click changed val.
    /// </summary>
    public static bool DoGUIBool(string title, ref bool val)
    {
        bool startVal = val;
        GUILayout.BeginHorizontal();
        val = GUILayout.Toggle(val, title);
        GUILayout.EndHorizontal();
        return val != startVal;
    }
    
    /// <summary>
    /// A null val is shown as empty text, so on the first call it comes back as string.Empty and
    /// the method returns true even with no typing.
    /// </summary>
    public static bool DoGUIString(string title, ref string val, float minWidth = 150)
    {
        string startVal = val;
        
        GUILayout.BeginHorizontal();
        GUILayout.Label(title);
        string workVal = val != null ? val : string.Empty;
        val = GUILayout.TextField(workVal, GUILayout.MinWidth(minWidth));
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        return val != startVal;
    }
    
    /// <summary>
    /// Text being typed, keyed by the edited object and the property name. DoGUIInt removes its
    /// entries once they parse, float and vector entries stay, and SelectEvent empties it all.
    /// </summary>
    static Dictionary<ObjectPropertyKey, string> mStringEditValues = 
        new Dictionary<ObjectPropertyKey, string>();
    
    /// <summary>
    /// A missing key is seeded with defaultValue, so the first read stores the current value as
    /// text.
    /// </summary>
    public static string GetPropertyStringValue(string propertyName, string defaultValue, object forObject)
    {
        ObjectPropertyKey key = new ObjectPropertyKey(forObject, propertyName);
        if (mStringEditValues.ContainsKey(key))
        {
            return mStringEditValues[key];
        }
        else
        {
            mStringEditValues.Add(key, defaultValue);
            return defaultValue;
        }
    }
    
    /// <summary>
    /// Does nothing when there is no entry.
    /// </summary>
    public static void ClearPropertyStringValue(string propertyName, object forObject)
    {
        ObjectPropertyKey key = new ObjectPropertyKey(forObject, propertyName);
        if (mStringEditValues.ContainsKey(key))
        {
            mStringEditValues.Remove(key);
        }
    }

    /// <summary>
    /// Adds the entry or overwrites it.
    /// </summary>
    public static void SetPropertyStringValue(string propertyName, object forObject, string val)
    {
        ObjectPropertyKey key = new ObjectPropertyKey(forObject, propertyName);
        if (mStringEditValues.ContainsKey(key))
        {
            mStringEditValues[key] = val;
        }
        else
        {
            mStringEditValues.Add(key, val);
        }
    }
    
    public static bool drawingMaterialPreview = false;

    /// <summary>
    /// Full-width header box drawn in the "AreaHeader" style.
    /// </summary>
    public static void DrawHeaderTitle(string title)
    {
        GUILayout.Box(title, "AreaHeader", GUILayout.ExpandWidth(true));
    }
    
    void OnEnable()
    {
        // HideAndDontSave keeps the instance out of the hierarchy and out of saved scenes.
        hideFlags = HideFlags.HideAndDontSave;
    }
}

/// <summary>
/// Extension that returns an enum value's DescriptionAttribute text, else its name, else null.
/// </summary>
public static class EnumHelper
{
    public static string GetDescription(this Enum value)
    {
        Type type = value.GetType();

        // Enum.GetName returns null for a value with no member of its own, such as an undefined
        // number, and the method then returns null.
        string name = Enum.GetName(type, value);
        if (name != null)
        {
            FieldInfo fieldInfo = type.GetField( name );
            if (fieldInfo != null)
            {
                object attrObj = Attribute.GetCustomAttribute(fieldInfo, typeof(DescriptionAttribute));
                DescriptionAttribute attr = attrObj as DescriptionAttribute;
                if (attr != null)
                {
                    return attr.Description;
                }
            }
            return name;
        }
        return null;
    }
}
