using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Ionic.Zlib;
using Parse;

/// <summary>
/// Static key-value store for the whole save; every key must be registered in allSaveKeys during
/// Init so reset, default generation and merging know about it.
/// </summary>
public class SaveGame : MonoBehaviour
{
	public static bool isNewVersion = false;

	static int globalSaveVersion = 8;
	static bool initialized = false;
	public static bool saveVersionWasReset = false;
	public static float upgradedFromVersionString = 0.0f;
	public static bool forceLoadDefaults = false;  // used by stream serializer when reloading after importing to force serialize to use defaults if save line is missing, not logically elegant, but minimizes code changes
	protected static Dictionary<string, object> saveData = new Dictionary<string, object>();
	protected static List<SaveKeySignature> allSaveKeys = new List<SaveKeySignature>();

	public static bool saveGameBroken = false;
	public static bool previousSaveImportedMessage = false;

	public static bool needsReset = false;

	static public Dictionary<string, object> LocalSaveData()
	{
		return SaveGame.saveData;
	}

	public static List<SaveKeySignature> ReadOnlySaveKeys { get { return allSaveKeys; } }

	/// <summary>
	/// Runs once; later calls return at once, so registering keys twice is avoided. Stats keys are
	/// appended by mStatsLogic after the built-in ones.
	/// </summary>
	public static void Init()
	{
		if(initialized) return;

		initialized = true;

		// init all save keys

		allSaveKeys.Add( new SaveKeySignature() { key="death_tip_index", updateType = SaveUpdateType.Greater } );
		// Keys with no type set use the enum's default member, so a later switch on type treats
		// them as that member.
		allSaveKeys.Add( new SaveKeySignature() { key="gameversion", defaultVal = (globalSaveVersion), updateType = SaveUpdateType.Greater } );
		allSaveKeys.Add( new SaveKeySignature() { key="gameversionstring", type = SaveKeyType.String, defaultVal = GameState.VersionString, updateType = SaveUpdateType.Greater } );
		allSaveKeys.Add( new SaveKeySignature() { key="showed_editor_help" } );
		
		allSaveKeys.Add( new SaveKeySignature() { key="opt_music_volume", defaultVal =  100 } );
		allSaveKeys.Add( new SaveKeySignature() { key="opt_sfx_volume", defaultVal =  100 } );
		allSaveKeys.Add( new SaveKeySignature() { key="disable_cloud_save", defaultVal =  0 } ); // bool - 0 = enabled, 1 = disabled
		allSaveKeys.Add( new SaveKeySignature() { key="disable_vsync", defaultVal =  0 } ); // bool - 0 = enabled, 1 = disabled
		allSaveKeys.Add( new SaveKeySignature() { key="send_stats", defaultVal =  0 } ); // bool - 1 = analytics on
		allSaveKeys.Add( new SaveKeySignature() { key="BasicHighscore", type = SaveKeyType.Long, defaultVal = (long)0, updateType = SaveUpdateType.Greater } );
		allSaveKeys.Add( new SaveKeySignature() { key="BasicDailyHighscore", type = SaveKeyType.Long, defaultVal = (long)0, updateType = SaveUpdateType.Greater } );
		allSaveKeys.Add( new SaveKeySignature() { key="ApocalypseHighscore", type = SaveKeyType.Long, defaultVal = (long)0, updateType = SaveUpdateType.Greater } );
		allSaveKeys.Add( new SaveKeySignature() { key="ApocalypseDailyHighscore", type = SaveKeyType.Long, defaultVal = (long)0, updateType = SaveUpdateType.Greater } );
		allSaveKeys.Add( new SaveKeySignature() { key="LabyrinthHighscore", type = SaveKeyType.Long, defaultVal = (long)0, updateType = SaveUpdateType.Greater } );
		allSaveKeys.Add( new SaveKeySignature() { key="LabyrinthDailyHighscore", type = SaveKeyType.Long, defaultVal = (long)0, updateType = SaveUpdateType.Greater } );
		allSaveKeys.Add( new SaveKeySignature() { key="DailyScoreDataTime", type = SaveKeyType.String, defaultVal = string.Empty } );
		allSaveKeys.Add( new SaveKeySignature() { key="DailyScoreDateCode", type = SaveKeyType.Long, defaultVal = (long)-1, updateType = SaveUpdateType.Greater } );

		allSaveKeys.Add( new SaveKeySignature() { key="HasPlayed_Basic", defaultVal = 0, updateType = SaveUpdateType.Greater } );
		allSaveKeys.Add( new SaveKeySignature() { key="HasPlayed_Apocalypse", defaultVal = 0, updateType = SaveUpdateType.Greater } );
		allSaveKeys.Add( new SaveKeySignature() { key="HasPlayed_Labyrinth", defaultVal = 0, updateType = SaveUpdateType.Greater } );
		allSaveKeys.Add( new SaveKeySignature() { key="HasPlayed_Zen", defaultVal = 0, updateType = SaveUpdateType.Greater } );

		GameState.Instance().mStatsLogic.RegisterSaveKeys( allSaveKeys );

		Debug.Log( "Init save count: " + allSaveKeys.Count );
	}

	/// <summary>
	/// Replaces the whole store with the given dictionary, then stamps the current save version and
	/// version string into it.
	/// </summary>
	public static void Load( Dictionary<string, object> keyValues )
	{
		if( keyValues == null )
		{
			Debug.LogError( "SaveGame.Load passed null keyValues!" );
			return;
		}

		Debug.Log( "SaveGame.Load key count: " + keyValues.Count );

		saveData = keyValues;

		// A missing gameversion reads as the current version, so a save without the key is not
		// treated as a version change.
		int gameVersion = GetInt( "gameversion", globalSaveVersion );
		if( gameVersion != globalSaveVersion )
		{
			// invalidate ALL prior scores if the save version changed
			PlayerPrefs.DeleteAll();
			saveVersionWasReset = true;
		}
		SetInt( "gameversion", globalSaveVersion );


		string gameVerString = GameState.VersionString;
		string prevGameVersionString = GetString( "gameversionstring", gameVerString );

		// isNewVersion is set only when a non-empty previous string existed, so a first run with
		// no string does not count as an upgrade.
		if( prevGameVersionString != gameVerString )
		{
			SetString( "gameversionstring", gameVerString );
			
			if( prevGameVersionString != null && prevGameVersionString.Length > 0 )
			{
				isNewVersion = true;
			}
		}

		if( GameState.Instance() )
		{
			GameState.Instance().SendMessage( "SettingsLoaded" );
		}

	}

	/// <summary>
	/// These loaders call Add, so saveData must not already hold the key or Add throws; run them
	/// only on an empty store.
	/// </summary>
	static void LoadIntPlayerPref( string key, int defaultVal )
	{
		saveData.Add( key, PlayerPrefs.GetInt( key, defaultVal ) );
	}

	static void LoadFloatPlayerPref( string key, float defaultVal )
	{
		saveData.Add( key, PlayerPrefs.GetFloat( key, defaultVal ) );
	}

	static void LoadStringPlayerPref( string key, string defaultVal )
	{
		saveData.Add( key, PlayerPrefs.GetString( key, defaultVal ) );
	}

	static void LoadLongPlayerPref( string key, long defaultVal )
	{
		long val = defaultVal;
		// Long values may be stored as a string or, if the string is missing, as an int pref; a
		// non-numeric string makes long.Parse throw.
		string strVal = PlayerPrefs.GetString( key, string.Empty );

		if( strVal.Length > 0 )
		{
			val = long.Parse( strVal );
		}
		else
		{
			val = PlayerPrefs.GetInt( key, (int)defaultVal );
		}

		saveData.Add( key, val );
	}

	public static void LoadKeysFromPlayerPrefs()
	{
		for( int i=0; i<allSaveKeys.Count; i++ )
		{
			SaveKeySignature sig = allSaveKeys[i];

			switch( sig.type )
			{
			case SaveKeyType.Int:
				// The casts need defaultVal boxed as exactly that type; a boxed int in a Long key
				// throws on unboxing. String keys pass defaultVal even when it is null.
				LoadIntPlayerPref( sig.key, (sig.defaultVal!=null)? (int)sig.defaultVal : 0 );
				break;
			case SaveKeyType.Long:
				LoadLongPlayerPref( sig.key, (sig.defaultVal!=null)? (long)sig.defaultVal : 0 );
				break;
			case SaveKeyType.String:
				LoadStringPlayerPref( sig.key, (string)sig.defaultVal );
				break;
			case SaveKeyType.Float:
				LoadFloatPlayerPref( sig.key, (sig.defaultVal!=null)? (float)sig.defaultVal : 0.0f );
				break;
			}
		}
	}

	/// <summary>
	/// Returns false with both scores zero for any name other than Basic, Apocalypse or Labyrinth.
	/// A stale daily score is reported as 0.
	/// </summary>
	public static bool GetLocalScoresForLevel( string worldName, out long daily, out long alltime  )
	{
		bool success = true;

		switch( worldName )
		{
		default:
			Debug.LogError( "GetLocalScoresForLevel passed invalid level name!" );
			daily = 0;
			alltime = 0;
			success = false;
			break;
		case "Basic":
			daily = GetLong( "BasicDailyHighscore", 0 );
			alltime = GetLong( "BasicHighscore", 0 );
			break;
		case "Apocalypse":
			daily = GetLong( "ApocalypseDailyHighscore", 0 );
			alltime = GetLong( "ApocalypseHighscore", 0 );
			break;
		case "Labyrinth":
			daily = GetLong( "LabyrinthDailyHighscore", 0 );
			alltime = GetLong( "LabyrinthHighscore", 0 );
			break;
		}

		if( SaveGame.DailyHighscoreIsDirty() )
		{
			daily = 0;
		}

		return success;
	}

	/// <summary>
	/// With server info, dirty means the stored date code differs from the server's; a missing code
	/// reads as -1 and so always counts as dirty. Without server info it is always dirty.
	/// </summary>
	public static bool DailyHighscoreIsDirty()
	{
		DateTime dailyScoreDateTime = new DateTime();
		double totalHours = 10000;
		if( DateTime.TryParse( SaveGame.GetString( "DailyScoreDataTime", string.Empty ), out dailyScoreDateTime ) )
		{
			// totalHours is computed but not used in the result.
			totalHours = (DateTime.UtcNow - dailyScoreDateTime).TotalHours;
		}

		if( GameState.Instance().serverInfo != null )
		{
			long saveGameDateCode = SaveGame.GetLong( "DailyScoreDateCode", -1 );
			return GameState.Instance().serverInfo.dateCode != saveGameDateCode;
		}

		return true; // can only record highscores in-match now - this will force a 0 display first, then lookup into timeout (a non-match highscore result never gets recorded blah blah)
	}

	public static void RecordDateInfo()
	{
		SaveGame.SetString( "DailyScoreDataTime", System.DateTime.UtcNow.ToString() );
		if( GameState.Instance().serverInfo != null )
			SaveGame.SetLong( "DailyScoreDateCode", GameState.Instance().serverInfo.dateCode );
	}


	// This is most useful for adapting the key inspector list to a dictionary for sending to Load() through an interface that
	// requires the inspector list. Don't use it for storage - use the load option that passes a dictionary directly.
	public static Dictionary<string, object> KeyListToDictionary( SaveKeyValue[] keyValues )
	{
		if( keyValues == null )
		{
			Debug.Log( "KeyListToDictionary passed null array!" );
			return null;
		}

		Dictionary<string, object> dict = new Dictionary<string, object>( keyValues.Length );

		for( int i=0; i<keyValues.Length; i++ )
		{
			SaveKeyValue valueToAdd = keyValues[i];
			if( valueToAdd == null )
			{
				Debug.Log( "KeyListToDictionary passed array with null entry at index " + i );
			}
			else if( !dict.ContainsKey( valueToAdd.Key ) )
			{
				dict.Add( valueToAdd.Key, valueToAdd.Value );
			}
			else
			{
				Debug.LogWarning( "KeyListToDictionary passed list with a duplicate entry! index " + i + " value: " + valueToAdd.Key );
			}
		}

		return dict;
	}

	/// <summary>
	/// Order of the returned array follows the dictionary's enumeration order.
	/// </summary>
	public static SaveKeyValue[] DictionaryToKeyList( Dictionary<string, object> dict )
	{
		SaveKeyValue[] keyValues = new SaveKeyValue[dict.Count];

		int idx = 0;
		foreach( KeyValuePair<string,object> entry in dict )
		{
			keyValues[idx] = new SaveKeyValue() { Key=entry.Key, Value=entry.Value };
			idx++;
		}

		return keyValues;
	}

	/// <summary>
	/// If either side is null the other is returned unchanged. Otherwise the result holds only
	/// registered keys; unregistered keys in either input are dropped.
	/// </summary>
	public static Dictionary<string, object> MergeSaveDataDictionary( Dictionary<string, object> local, Dictionary<string, object> remote )
	{
		if( local == null && remote == null )
		{
			Debug.LogError( "Both save data blobs are NULL" );
			return null;
		}
		else if( local == null )
		{
			Debug.Log( "First save data blob is NULL" );
			return remote;
		}
		else if( remote == null )
		{
			Debug.Log( "Second save data blob is NULL" );
			return local;
		}

		int saveKeyCount = allSaveKeys.Count;
		Debug.Log( "Merging save data. Local keys: " + local.Count + " - Remote keys: " + remote.Count + "default keys: " + saveKeyCount );
		Dictionary<string, object> merged = new Dictionary<string, object>( saveKeyCount );

		// just use default values for any key not present in either local or remote
		for( int i=0; i<saveKeyCount; i++ )
		{
			SaveKeySignature key = allSaveKeys[i];

			string keyString = key.key;
			object localVal = null;
			local.TryGetValue( keyString, out localVal );
			
			object remoteVal = null;
			remote.TryGetValue( keyString, out remoteVal );
			
			// Keys absent on both sides take defaultVal, and a null result is left out of the
			// merged dictionary entirely.
			object newVal = key.defaultVal;
			
			if( localVal == null && remoteVal == null )
			{
				Debug.Log( "Save game merge - didn't find key in local or remote: " + keyString + " assuming default value." );
			}
			else if( localVal == null )
			{
				newVal = remoteVal;
			}
			else if( remoteVal == null )
			{
				newVal = localVal;
			}
			else // both values valid - let key define merge behaviour
			{
				switch( key.updateType )
				{
				// Never and any unknown update type keep the local value.
				default:
				case SaveUpdateType.Never:
					newVal = localVal; // we already made sure there's both a local and remote key, might as well just to default to the local data
					break;
				case SaveUpdateType.Lesser:
					// The casts assume both values are boxed as the key's declared type; a
					// mismatch throws InvalidCastException. Ties keep the local value.
					if( key.type == SaveKeyType.Int )
					{
						newVal = ((int)remoteVal < (int)localVal)? remoteVal : localVal;
					}
					else if( key.type == SaveKeyType.Float )
					{
						newVal = ((float)remoteVal < (float)localVal)? remoteVal : localVal;
					}
					else if( key.type == SaveKeyType.Long )
					{
						newVal = ((long)remoteVal < (long)localVal)? remoteVal : localVal;
					}
					else // string - assume we're using alphabetical sort? weird ass situation with the dates and string type...
					{
						// String comparison here is culture-sensitive ordinal-free CompareTo, so
						// date strings order by text, not by date.
						newVal = (((string)remoteVal).CompareTo( (string)localVal ) < 0)? remoteVal : localVal; // not sure this behaves as expected
					}
					break;
				case SaveUpdateType.Greater:
					if( key.type == SaveKeyType.Int )
					{
						newVal = ((int)remoteVal > (int)localVal)? remoteVal : localVal;
					}
					else if( key.type == SaveKeyType.Float )
					{
						newVal = ((float)remoteVal > (float)localVal)? remoteVal : localVal;
					}
					else if( key.type == SaveKeyType.Long )
					{
						newVal = ((long)remoteVal > (long)localVal)? remoteVal : localVal;
					}
					else // string - assume we're using alphabetical sort? weird ass situation with the dates and string type...
					{
						newVal = (((string)remoteVal).CompareTo( (string)localVal ) > 0)? remoteVal : localVal; // not sure this behaves as expected
					}
					break;
				}
			}

			if( newVal != null )
			{
				merged.Add( keyString, newVal );
			}
		}



		// Objective slots 0 to 2 are read with the indexer, so the slot keys must exist in local,
		// remote and merged or this throws.
		for( int i=0; i<3; i++ )
		{
			object remoteSlot = null;
			string progressKey = PlayerStats.STATNAME_OBJECTIVE_PROGRESS + i;
			string slotKey = PlayerStats.STATNAME_OBJECTIVE_SLOT + i;

			remote.TryGetValue( PlayerStats.STATNAME_OBJECTIVE_SLOT + i, out remoteSlot );

			int mergedSlot = (int)merged[slotKey];
			int localSlot = (int)local[slotKey];
			int remoteSlotInt = (int)remote[slotKey];

			// if the objective slots don't match then the objectives don't match
			if( localSlot != remoteSlotInt )
			{
				// that means we completed an objective and got a new one... so use the remote progress if we just completed that new objective, else use the local progress
				if( mergedSlot == remoteSlotInt )
				{
					merged[progressKey] = remote[progressKey];
					Debug.Log( "merge, using remote objective progress for objective " + i );
				}
				else
				{
					merged[progressKey] = local[progressKey];
					Debug.Log( "merge, using local objective progress for objective " + i );
				}
			}
		}


		// make sure the later key appears first in cases of a level up
		string levelString = PlayerStats.STATNAME_LEVEL;
		string xpToNextLevelString = PlayerStats.STATNAME_XP_TO_NEXT_LEVEL;
		// Level and XP keys must be present in both inputs. When the remote level is higher its
		// XP-to-next replaces whatever the per-key merge picked.
		int localLevel = (int)local[levelString];
		int remoteLevel = (int)remote[levelString];
		int localXPToNext = (int)local[xpToNextLevelString];
		int remoteXPToNext = (int)remote[xpToNextLevelString];

		if( remoteLevel > localLevel )
		{
			merged[xpToNextLevelString] = remoteXPToNext;
		}

		return merged;
	}



	public static void OnLoadFail()
	{
		Debug.LogError( "Load Failed!" );
	}

	public static void OnSaveFail()
	{
		Debug.LogError( "Save Failed!" );
	}

	public static void ResetSaveFile()
	{
		ResetKeys();
		Debug.Log( "Reset Save File" );
	}

	public static void SetInt( string key, int val )
	{
		if( !saveData.ContainsKey( key ) )
		{
			saveData.Add( key, val );
		}
		else
		{
			saveData[ key ] = val;
		}
	}

	/// <summary>
	/// A value stored under another boxed type, such as a long, throws on the int unbox.
	/// </summary>
	public static int GetInt( string key, int defaultVal )
	{
		if( saveData.ContainsKey( key ) && saveData[ key ] != null )
		{
			object obj = saveData[ key ];
			if( obj == null )
			{
				Debug.LogError( "Error: Data is null for key " + key );
				return defaultVal;
			}
			return (int)saveData[ key ];
		}
		return defaultVal;
	}

	public static void SetString( string key, string val )
	{
		if( !saveData.ContainsKey( key ) )
		{
			saveData.Add( key, val );
		}
		else
		{
			saveData[ key ] = val;
		}
	}

	/// <summary>
	/// Returns the stored value even when it is null, and throws if it is not a string.
	/// </summary>
	public static string GetString( string key, string defaultVal )
	{
		if( saveData.ContainsKey( key ) )
		{
			return (string)saveData[ key ];
		}
		return defaultVal;
	}


	public static void SetLong( string key, long val )
	{
		if( !saveData.ContainsKey( key ) )
		{
			saveData.Add( key, val );
		}
		else
		{
			saveData[ key ] = val;
		}
	}

	public static void SetFloat( string key, float val )
	{
		if( !saveData.ContainsKey( key ) )
		{
			saveData.Add( key, val );
		}
		else
		{
			saveData[ key ] = val;
		}
	}

	public static long GetLong( string key, long defaultVal )
	{
		if( saveData.ContainsKey( key ) )
		{
			object val = saveData[ key ];

			if( val == null )
			{
				return defaultVal;
			}
			else if( val.GetType() != typeof( long ) ) // if we get an int out of a save slot, try casting it from an int because sometimes the deserialize gets the wrong type in a agnostic dictionary like this because we dont have real strong typing (which mightve been annoying both with saving and in our sia class declarations as longs vs ints could be a pain maybe)
			{
				long parsed;
				if( val.GetType()==typeof(string) && long.TryParse( (string)val, out parsed ) )
				{
					return parsed;
				}
				else if( val.GetType()==typeof(int) )
				{
					return (int)val;
				}
				else
				{
					Debug.LogError( "Error: Wrong type in GetLong() for key " + key + " Actual Type: " + val.GetType().ToString() );
					return -1;
				}
			}

			return (long)saveData[ key ];
		}
		return defaultVal;
	}

	/// <summary>
	/// Builds an array of every registered key with its default, in registration order.
	/// </summary>
	public static SaveKeyValue[] GetFreshSaveData()
	{
		SaveKeyValue[] saveKeyValues = new SaveKeyValue[allSaveKeys.Count];
		for( int i=0; i<allSaveKeys.Count; i++ )
		{
			saveKeyValues[i] = new SaveKeyValue() { Key=allSaveKeys[i].key, Value=allSaveKeys[i].GetDefault() };
		}
		return saveKeyValues;
	}

	/// <summary>
	/// Save Data to PlayerPrefs and optionally to the cloud
	/// </summary>
	/// <param name="force">Force this data to be saved even we if we think it'll nuke the current save file (used to explicitly set the "reset to default" button rlly) </param>
	/// <param name="saveOnline">should we also save to cloud</param>
	public static IEnumerator SaveInternal( bool force, bool saveOnline, bool forceLocalSaveFileForOnline )
	{
		if( force ) // if force, clear the save broken flag
			saveGameBroken = false;

		if( saveGameBroken )
		{
			Debug.Log( "skipping save because of corrupted save file..." );
			yield break;
		}

		if( GameState.Instance().serverInfo != null )
		{
			SaveGame.SetLong( "DailyScoreDateCode", GameState.Instance().serverInfo.dateCode );
		}

		// put all scores to playerprefs and save
		if( Platform.IsInitialized() )
		{
			bool saveSucceeded = false;
			yield return GameState.Instance().StartCoroutine( Platform.DoSaveLocal( saveData, delegate() { saveSucceeded=true; } ) );
			
			if( saveSucceeded && saveOnline )
			{
				yield return GameState.Instance().StartCoroutine( Platform.DoSaveOnline( saveData, forceLocalSaveFileForOnline, delegate()
				{
					if( Debug.isDebugBuild )
						Debug.Log( "Online save done" );
				}, delegate(string failReason)
				{
					Debug.Log( "Online saved failed. Reason: " + failReason );
				}));
			}
		}
		else
		{
			Debug.Log( "Couldn't save because platform isn't initialized!." );
		}

		// Checked again after saving because the flag may be set while the save coroutines run.
		if( saveGameBroken )
		{
			NGUIManager.Instance().Dialog( StringManager.GetString( "promptHdr_Error" ), "We are very sorry, we had trouble saving your game to disk! Please report this bug to Cylelin with a log file to help track down the cause!" );
		}
	}

	/// <summary>
	/// Returns at once; the save finishes later on GameState's coroutine.
	/// </summary>
	public static void Save( bool force=false, bool saveOnline=false, bool forceLocalVersionForOnline=false )
	{
		GameState.Instance().StartCoroutine( SaveInternal( force, saveOnline, forceLocalVersionForOnline ) );
	}

	/// <summary>
	/// Returns null for null bytes. DTD processing is prohibited and no resolver is set, so the XML
	/// cannot pull in external entities.
	/// </summary>
	public static SaveKeyValue[] ParseLoadedBytes( byte[] bytes )
	{
		SaveKeyValue[] keyValues = null;
		if( bytes != null )
		{
			MemoryStream stm = new MemoryStream( bytes );
			XmlReaderSettings readerSettings = new XmlReaderSettings();
			readerSettings.ProhibitDtd = true;
			readerSettings.XmlResolver = null;
			XmlSerializer deserializer = new XmlSerializer( typeof(SaveGame.SaveKeyValue[]) );
			keyValues = (SaveGame.SaveKeyValue[])deserializer.Deserialize( XmlReader.Create( stm, readerSettings ) );
		}

		return keyValues;
	}

	public static void DebugResetAll()
	{
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		GameState.Instance().mStatsLogic.ResetAllStats( GameState.Instance().mStats );
	}

	/// <summary>
	/// Rebuilds the store from registered defaults; keys not registered are lost.
	/// </summary>
	public static void ResetKeys()
	{
		saveData.Clear();
		for( int i=0; i<allSaveKeys.Count; i++ )
		{
			saveData.Add( allSaveKeys[i].key, allSaveKeys[i].GetDefault() );
		}
	}

	/// <summary>
	/// On load forceLoadDefaults ignores stored data and uses the given default. Both overloads
	/// always return true.
	/// </summary>
	public static bool SerializeItem( ref int val, string key, bool save, int defaultVal )
	{
		if( save ) // saving
		{
			SetInt( key, val );
			return true;
		}
		else // loading
		{
			if( forceLoadDefaults ) {
				val = defaultVal;
			}
			else {
				val = SaveGame.GetInt( key, defaultVal );
			}
		}

		return true;
	}

	public static bool SerializeItem( ref long val, string key, bool save, long defaultVal )
	{
		if( save ) // saving
		{
			SetLong( key, val );
			return true;
		}
		else // loading
		{
			if( forceLoadDefaults ) {
				val = defaultVal;
			}
			else {
				val = SaveGame.GetLong( key, defaultVal );
			}
		}

		return true;
	}

	/// <summary>
	/// Clears the store before a streamed save so only the items serialized afterwards remain.
	/// </summary>
	public static void BeginStreamXMLSerialize()
	{
		saveData.Clear();
	}

	[Serializable]
	public class SaveKeyValue
	{
		[SerializeField]
		public string Key;
		[SerializeField]
		public object Value; // arbitrary value storage
	}
}
