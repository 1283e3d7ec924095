// Stand-in for the Google Analytics plugin for Unity: `Google.analytics` records events and page views
// (for tests) and logs them; nothing is sent.
using System.Collections.Generic;
using UnityEngine;

public class Google
{
    public static GoogleAnalytics analytics = new GoogleAnalytics();
}

public class GoogleAnalytics
{
    public static readonly List<string> Calls = new List<string>();

    public static implicit operator bool(GoogleAnalytics a) => a != null;

    public void logEvent(string app, string category, string action, string label) => Record("event", app, category, action, label);
    public void logEvent(string app, string category, string action, string label, int value) => Record("event", app, category, action, label, value.ToString());
    public void logPageView(string page) => Record("pageview", page);

    static void Record(params string[] parts)
    {
        string call = string.Join("|", parts);
        Calls.Add(call);
        Debug.Log("GoogleAnalytics: " + call);
    }
}
