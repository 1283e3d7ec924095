/*
 * Declares a serializable achievement record with a public API_NAME and icons, name and
 * description settable only inside the class, plus an empty SteamStats component.
 */
using UnityEngine;

[System.Serializable]
public class Achievement
{
    public string API_NAME;
    public Texture2D AchievedIcon
    {
        get;
        private set;

    }

    public Texture2D UnachievedIcon
    {
        get;
        private set;

    }

    public string Name
    {
        get;
        private set;
    }

    public string Description
    {
        get;
        private set;
    }

}


public class SteamStats : MonoBehaviour
{
}
