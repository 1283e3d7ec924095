// Stand-in for the Kongregate web API bridge: stats are recorded (for tests) and logged; nothing is sent.
using System.Collections.Generic;
using UnityEngine;

public static class Kongregate
{
    public static readonly List<KeyValuePair<string, int>> SubmittedStats = new List<KeyValuePair<string, int>>();

    public static void SubmitStat(string name, int value)
    {
        SubmittedStats.Add(new KeyValuePair<string, int>(name, value));
        Debug.Log("Kongregate stat: " + name + " = " + value);
    }
}
