// Stand-in for the Kongregate web API bridge: stats are logged; nothing is sent.
using UnityEngine;

public static class Kongregate
{
    public static void SubmitStat(string name, int value) => Debug.Log("Kongregate stat: " + name + " = " + value);
}
