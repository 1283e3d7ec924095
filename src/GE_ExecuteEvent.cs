/*
 * Runs another event named by a path through GameEventStateManager, using the same source object.
 * It uses either a fresh context or the caller's context. Execute does not wait on anything
 * returned by ExecuteEvent; it yields a single frame afterwards. An empty path only logs an error.
 */
using System.Collections;
using System.ComponentModel;
using UnityEngine;

[System.Serializable]
public class GE_ExecuteEvent : GameEventBase
{
    /// <summary>
    /// When false, the triggered event gets context -1 instead of the caller's context ID.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute("shareParentContext")]
    [DefaultValue(false)]
    public bool shareParentContext = false;

    [System.Xml.Serialization.XmlAttribute("eventPath")]
    public string eventPath = string.Empty;

    public GE_ExecuteEvent()
    {
    }

    public override void OnGUI()
    {
        base.OnGUI();
        GameEventEditor.DrawHeaderTitle("Execute Event Parameters");
        GameEventEditor.DoGUIString("Event Path: ", ref eventPath);
        GameEventEditor.DoGUIBool("Share Context(advanced): ", ref shareParentContext);
    }

    public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID)
    {
        if (eventPath != string.Empty)
        {
            if (!shareParentContext)
            {
                contextID = -1;
            }

            // The final argument is passed as true to ExecuteEvent, as in the other events that
            // trigger events by ID.
            GameEventStateManager.Instance().ExecuteEvent(eventPath, source, contextID, true);
        }
        else
        {
            Debug.LogError("GE_ExecuteEvent had no supplied eventPath: " + eventID);
        }
        yield return null;
    }
}
