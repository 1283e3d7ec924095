/*
 * Sends game events and page views to Google analytics, putting a prefix set by Init in front of
 * each category or page. Nothing is sent while isEnabled is false or in a debug build.
 */
using UnityEngine;

public class Analytics : MonoBehaviour 
{
	public static bool isEnabled = false;
    static string mCategoryPrefix = string.Empty;
	
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	public static void Init(string categoryPrefix)
	{
        mCategoryPrefix = categoryPrefix;
	}
	
	public static void TrackEvent( string category,
								   string action,
								   string opt_label=null,
								   int val=-1 )
	{
		if( !isEnabled )
		{
			return;
		}
		
		if( !Debug.isDebugBuild )
		{
            if (Google.analytics)
            {
                if (mCategoryPrefix != null)
                {
                    category = mCategoryPrefix + category;
                }

				// The label and value go together only when a label is given and val is not the -1
				// default. Otherwise the shorter call passes the label, which may be null.
				if(opt_label != null && val != -1)
				{
					Google.analytics.logEvent( "RaceTheSun", category, action, opt_label, val );
				}
				else
				{
					Google.analytics.logEvent("RaceTheSun", category, action, opt_label);
				}
            }
            else
            {
                Debug.LogError("There was a problem with Google analytics");
            }
		}
	}
	
	public static void TrackPageView( string page )
	{
		if( !isEnabled )
		{
			return;
		}
		
		if( !Debug.isDebugBuild )
		{
            if (mCategoryPrefix != null)
            {
                // The prefix starts empty, so without Init a page "Menu" becomes "/Menu".
                page = mCategoryPrefix + "/" + page;
            }
			if (Google.analytics)
				Google.analytics.logPageView( page );
		}
	}
}
