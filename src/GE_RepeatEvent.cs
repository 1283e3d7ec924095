/*
 * Repeatedly runs another event, found by path, until an end condition is met. The condition is a
 * number of runs, elapsed time, or the source falling a distance behind the player along x. The
 * target event is looked up once and cached on this instance. Each run is awaited when its
 * requirements pass; otherwise one frame passes. The loop also ends if the source is destroyed.
 */
using System.Collections;

[System.Serializable]
public class GE_RepeatEvent : GameEventBase
{
    public enum EndCondition
    {
        RepeatCount,
        FixedTime,
        DistanceBehindPlayer
    }


    [System.Xml.Serialization.XmlAttribute("endCondition")]
    public EndCondition endCondition = EndCondition.RepeatCount;

    /// <summary>
    /// Meaning depends on endCondition: a run count, seconds, or distance along x.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute("endConditionParm")]
    public float endConditionParm = 0;

    [System.Xml.Serialization.XmlAttribute("event")]
    public string eventPath = string.Empty;

    /// <summary>
    /// Kept across Execute calls; once set, later changes to eventPath are not picked up.
    /// </summary>
    private GameEventBase cachedEvent = null;

    public GE_RepeatEvent()
    {
    }

    public override void OnGUI()
    {
        base.OnGUI();
        GameEventEditor.DrawHeaderTitle("Repeat Event Parameters");
        GameEventEditor.DoGUIString("Event path: ", ref eventPath);
        int endConditionTmp = (int)endCondition;
        GameEventEditor.DoGUIEnum("End Condition:", ref endConditionTmp, typeof(EndCondition), false);
        endCondition = (EndCondition)endConditionTmp;
        GameEventEditor.DoGUIFloat("End Condition Parameter:", ref endConditionParm, this);
    }

    public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID)
    {
        int repeatedCount = 0;
        float startTime = UnityEngine.Time.time;

        GameEventStateManager evtManager = GameEventStateManager.Instance();
        Player p = GameState.Instance().mPlayer;
        if (cachedEvent == null)
        {
            if (eventPath != string.Empty)
            {
                cachedEvent = evtManager.FindEventFromPath(eventPath);
            }
            else
            {
                UnityEngine.Debug.LogError("GE_RepeatEvent had no supplied eventPath: " + eventID);
            }
        }
        // Without a player the distance below is 0, so a non-negative DistanceBehindPlayer
        // parameter never ends the loop by distance.
        UnityEngine.Transform playerT = p ? p.transform : null;
        if(cachedEvent != null)
        {
            while (true)
            {
                if (cachedEvent.MeetsRequirements())
                {
                    yield return source.StartCoroutine(cachedEvent.Execute(source, contextID));
                }
                else
                {
                    yield return null;
                }

                // opportunity for the source object to be deleted (if it's spawned)
                if(!source || source.gameObject == null)
                    break;

                // Positive when the source is behind the player on x; player x 120 and source x
                // 100 give 20.
                float distPastPlayer = playerT ? playerT.position.x - source.myTransform.position.x : 0;
                repeatedCount++;
                // Strictly greater, so a parameter of 3 gives four runs (counts 1 to 4, and 4 > 3
                // breaks), and 0 gives one run.
                if (endCondition == EndCondition.RepeatCount && repeatedCount > endConditionParm)
                    break;
                // Elapsed time counts from Execute's start and includes time spent inside runs; it
                // is checked only after each run.
                if (endCondition == EndCondition.FixedTime && (UnityEngine.Time.time - startTime) > endConditionParm)
                    break;
                if (endCondition == EndCondition.DistanceBehindPlayer && distPastPlayer > endConditionParm)
                    break;
            }
        }

        yield return null;
    }


}
