/*
 * Picks a random child of the group and runs it, repeating while the group's repeat check allows.
 * A child that is null or fails its requirements costs one frame instead of running.
 */
using System.Collections;

[System.Serializable]
public class GE_ExecuteRandomEvent : GameEventGroup
{
    public GE_ExecuteRandomEvent()
    {
    }

    public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID)
    {
        bool repeat = true;
        int repeatCount = 0;
        float startTime = UnityEngine.Time.time;
        while (repeat)
        {
            int index = GameRandom.Range(0, this.events.Count);
            GameEventBase ge = this.events[index];
            if (ge != null && ge.MeetsRequirements())
            {
                // The child is awaited, so the repeat check below runs only after it finishes.
                yield return source.StartCoroutine(ge.Execute(source, contextID));
            }
            else
            {
                yield return null;
            }
            // The count passed is the number of completed picks minus one, because the increment
            // follows; the first check sees 0.
            repeat = CheckShouldRepeat(source.gameObject, contextID, repeatCount, startTime);
            repeatCount++;
        }
        yield return null;
    }
}
