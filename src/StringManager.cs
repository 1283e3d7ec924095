/*
 * Loads localized strings from an XML resource into a static name-to-text dictionary and serves
 * lookups by name. LoadStrings parses every string node, then ProcessStringReplacements copies
 * each entry into a second dictionary, substituting placeholders from the replacement map, and
 * fires OnLoadStrings. GetString prefers the processed copy. SetReplacement only updates the map,
 * so processed text changes only when ProcessStringReplacements runs again.
 */
using UnityEngine;
using System.Collections.Generic;

public class StringManager : MonoBehaviour
{
    /// <summary>
    /// Raw name-to-text entries; null until a strings file loads, which GetString and
    /// ProcessStringReplacements test for.
    /// </summary>
    static Dictionary<string, string> stringDict;

    static Dictionary<string, string> processedStringDict = new Dictionary<string, string>();
    /// <summary>
    /// Placeholder-to-text pairs, applied only to strings that contain "[BTN_".
    /// </summary>
    static Dictionary<string, string> stringReplacementMap = new Dictionary<string, string>(20);

    static SystemLanguage loadedLanguage;

    // CANCEL until LoadStrings has loaded a strings file.
    public enum AvailableLanguage { English, CANCEL }
    public static AvailableLanguage currentLanguage = AvailableLanguage.CANCEL;

    /// <summary>
    /// Starts as an empty delegate so it can be invoked with no subscribers.
    /// </summary>
    public static System.Action OnLoadStrings = delegate { };

    public static SystemLanguage CurrentLanguage
    {
        get
        {
            return loadedLanguage;
        }
    }

    public static void LoadStrings(SystemLanguage language)
    {
        // For SystemLanguage.English this is "Localized/English/Strings"; a missing file only logs
        // a warning and keeps earlier state.
        string path = "Localized/" + language.ToString() + "/Strings";
        TextAsset stringsFile = (TextAsset)Resources.Load(path, typeof(TextAsset));
        if (stringsFile)
        {
            loadedLanguage = language;
            currentLanguage = AvailableLanguage.English;

            XMLParser parser = new XMLParser();
            XMLNode rootNode = parser.Parse(stringsFile.text);
            // Reads the first resources node; each string node gives its name attribute and text.
            XMLNode resourcesNode = (XMLNode)rootNode.GetNodeList("resources")[0];
            XMLNodeList stringNodes = resourcesNode.GetNodeList("string");
            //populate string dict
            stringDict = new Dictionary<string, string>(stringNodes.Count);
            foreach (XMLNode stringNode in stringNodes)
            {
                string stringName = (string)stringNode["@name"];
                string localizedString = (string)stringNode["_text"];
                // A repeated name is logged and the first value is kept.
                if (stringDict.ContainsKey(stringName))
                {
                    Debug.LogError("Found the same string name twice: " + stringName);
                }
                else
                {
                    stringDict.Add(stringName, localizedString);
                }
            }

            Debug.Log(" Strings loaded: " + stringDict.Count);
            // Processing runs after every successful load, so lookups see substituted text right
            // away.
            ProcessStringReplacements();
        }
        else
        {
            Debug.LogWarning("Could not find Strings file at Resources path " + path);
        }
    }

    /// <summary>
    /// Lookup order: not loaded gives a warning and null; then the processed copy; then the raw
    /// entry; a missing key gives null, logging an error only if warnIfMissing.
    /// </summary>
    public static string GetString(string key, bool warnIfMissing = true)
    {
        if (stringDict == null)
        {
            Debug.LogWarning("Strings not loaded, request for string with key:" + key);
            return null;
        }
        if (processedStringDict.ContainsKey(key))
        {
            return processedStringDict[key];
        }
        if (!stringDict.ContainsKey(key))
        {
            if (warnIfMissing)
            {
                Debug.LogError("Couldn't find string with key: " + key);
            } 
            return null;
        }
 
        return stringDict[key];
    }

    public static bool IsLanguageSupported(SystemLanguage language)
    {
        bool supported = false;
        // Only English returns true; any other language logs a warning and returns false.
        switch (language)
        {
            case SystemLanguage.English:
                {
                    supported = true;
                }
                break;

            default:
                {
                    Debug.LogWarning("Race the Sun does not currently support " + language.ToString() + " localization!");
                }
                break;
        }

        return supported;
    }

	static string ProcessString( string rawValue ) {
		string ProcessedString = rawValue;
		// The "[BTN_" check only decides whether substitution runs; once it does, every key in the
		// map is applied.
		if ( rawValue.Contains("[BTN_") ) {
			ProcessedString = ProcessButtonReplacement( rawValue );
		}
		return ProcessedString;
	}

	static string ProcessButtonReplacement( string rawValue ) {
		// Each key is replaced everywhere in the string, in the map's enumeration order, so later
		// pairs see the output of earlier ones.
		foreach ( KeyValuePair<string,string> OneReplacement in stringReplacementMap ) {
			if ( rawValue.Contains(OneReplacement.Key) ) {
				rawValue = rawValue.Replace( OneReplacement.Key, OneReplacement.Value );
			}
		}
		return rawValue;
	}

    public static void SetReplacement(string key, string val)
    {
        // Adds or overwrites the pair; already processed strings keep their old text until
        // reprocessed.
        if (!stringReplacementMap.ContainsKey(key))
        {
            stringReplacementMap.Add(key, val);
        }
        else
        {
            stringReplacementMap[key] = val;
        }
    }

    public static void ProcessStringReplacements()
    {
        if (stringDict != null)
        {
            // Cleared and refilled from every raw entry so its keys match stringDict.
            processedStringDict.Clear();
            Dictionary<string, string> replacementDict = new Dictionary<string, string>(stringDict.Count);
            foreach (KeyValuePair<string, string> kvp in stringDict)
            {
                string procString = ProcessString(kvp.Value);
                processedStringDict.Add(kvp.Key, procString);
            }

            // Fires after every reprocess, including ones triggered after SetReplacement, not only
            // after loads.
            OnLoadStrings();
        }
        else
        {
            Debug.Log("StringManager.ProcessStringPresplacements called before loading strings!");
        }
    }
}
