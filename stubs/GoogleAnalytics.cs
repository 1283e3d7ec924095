// Stand-in for the Google Analytics plugin for Unity: `Google.analytics` logs events and page views; nothing is sent.
using UnityEngine;

public class Google
{
    public static GoogleAnalytics analytics = new GoogleAnalytics();
}

public class GoogleAnalytics
{
    public static implicit operator bool(GoogleAnalytics a) => a != null;

    public void logEvent(string app, string category, string action, string label) => Record("event", app, category, action, label);
    public void logEvent(string app, string category, string action, string label, int value) => Record("event", app, category, action, label, value.ToString());
    public void logPageView(string page) => Record("pageview", page);

    static void Record(params string[] parts) => Debug.Log("GoogleAnalytics: " + string.Join("|", parts));
}
