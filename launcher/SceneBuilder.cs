using System;
using System.Reflection;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using ThinksquirrelSoftware.Utilities;

/// <summary>
/// Builds in code what the game's Unity scene holds: the root with GameState, the NGUI camera and
/// its screens, the main camera, the prefabs GameState instantiates and the asset library. Art and
/// sounds are blank placeholders. Tests build the game through this class too.
/// </summary>
public partial class SceneBuilder
{
	public GameObject Root;
	public GameObject Prefabs;
	public GameState Game;

	public static SceneBuilder Build()
	{
		SceneBuilder s = new SceneBuilder();
		s.BuildScene();
		return s;
	}

	void BuildScene()
	{
		Prefabs = new GameObject("Prefabs");
		Prefabs.SetActive(false);
		Root = new GameObject("Scene");
		Root.SetActive(false);

		GameObject gameObj = Child(Root, "GameState");
		Game = gameObj.AddComponent<GameState>();
		Game.mStatsLogic = gameObj.AddComponent<PlayerStats>();
		BuildStatsDefinitions(Game.mStatsLogic);
		Game.mMinSunAngle = 0f;
		Game.mMaxSunAngle = 90f;

		GameObject ngui = Child(Root, "NGUICamera");
		NGUIManager mgr = ngui.AddComponent<NGUIManager>();
		ngui.AddComponent<Camera>();
		ngui.AddComponent<AudioListener>();
		BuildScreens(ngui, mgr);

		GameObject cam = Child(Root, "Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<AudioSource>();
		cam.AddComponent<Bloom>();
		cam.AddComponent<BloomOptimized>();
		cam.AddComponent<CameraShake>().cameras.Add(cam.GetComponent<Camera>());
		Game.primaryCamera = cam;
		Game.cameraStartTransform = Child(Root, "CameraStart").transform;
		Game.cameraStartTransform.position = new Vector3(0, 10, -30);
		Game.mPlayerStartPoint = Child(Root, "PlayerStart").transform;
		Child(Root, "introbuilding");
		Game.introTitleText = Child<TextMesh>(Root, "IntroTitle");

		GameObject parse = Child(Root, "ParseInitializer");
		parse.AddComponent<Parse.ParseInitializeBehaviour>();
		parse.SetActive(false);
		Game.ParseInitializer = parse;
		Game.DiffusionObj = Child<Diffusion>(Root, "Diffusion");

		Game.mAssetLibrary = BuildAssetLibrary();
		BuildPrefabs();
		Root.SetActive(true);
	}

	void BuildPrefabs()
	{
		Player player = Child<Player>(Prefabs, "Player");
		GameObject p = player.gameObject;
		p.AddComponent<CharacterController>();
		p.AddComponent<TrailTwist>();
		p.AddComponent<PlaneShadow>();
		GameObject shipPivot = Child(p, "ShipPivot");
		player.mShipPivot = shipPivot.transform;
		player.mShipMesh = Child<MeshRenderer>(shipPivot, "playership");
		GameObject camPivot = Child(p, "PlayerCameraPivot");
		player.mCameraPivot = camPivot.transform;
		player.mCameraRoot = Child(camPivot, "PlayerCameraRoot").transform;
		player.mPowerMeterLevels = new Player.PowerMeterLevel[] { new Player.PowerMeterLevel { mMeterScale = 1f, mSpeedScale = 1f } };
		foreach (string f in new string[] { "wingTipFX_Default", "wingTipFX_Water" })
			typeof(Player).GetField(f).SetValue(player, new GameObject[0]);
		player.mBoosterTrailPlanes = new MeshRenderer[0];
		player.mBoosterJets = new MeshRenderer[0];
		AutoWire(player);
		player.StoryMsgs.BuiltInMessages = new string[] { "story_1", "story_2", "story_3" };
		Game.mPlayerPrefab = player;

		WorldSpawnManager spawner = Child<WorldSpawnManager>(Prefabs, "SpawnManager");
		spawner.mFootprintDebugPrefab = Child(spawner.gameObject, "FootprintDebug");
		Game.mSpawnManagerPrefab = spawner;
		GameObject sun = Child(Prefabs, "SunPivot");
		Child<Light>(sun, "Sun");
		Game.SunPivotPrefab = sun.AddComponent<SunPivot>();
		Game.mMusicGeneratorPrefab = Child<MusicGenerator>(Prefabs, "MusicGenerator");
		Game.editorPrefab = Child<WorldEditor>(Prefabs, "WorldEditor");
		Game.editorPrefab.editorLightPrefab = Child<Light>(Game.editorPrefab.gameObject, "EditorLight");

		RaceTheSunHUD hud = Child<RaceTheSunHUD>(Prefabs, "HUD");
		hud.gameObject.tag = "TheHUD";
		hud.mFadeWhite = new Texture2D(2, 2);
		hud.mWorldEditorGuiSkin = new GUISkin();
		hud.mButtonDefs = new ButtonCollection();
		hud.fadeManager = Child<ScreenFadeManager>(hud.gameObject, "FadeManager");
		Game.mHudTemplate = hud;

		Game.GoogleAnalyticsObjPrefab = Child(Prefabs, "GoogleAnalytics");
		Game.objectPreviewPrefab = Child(Prefabs, "ObjectPreview");
		Game.groundPrefab = Child(Prefabs, "Ground");
		Game.groundPrefab.AddComponent<BoxCollider>().size = new Vector3(1000, 1, 1000);
	}

	GameEventAssetLibrary BuildAssetLibrary()
	{
		GameEventAssetLibrary lib = Child<GameEventAssetLibrary>(Root, "AssetLibrary");
		string[] pickups = { "Coin", "Boost", "Jump", "Shield", "Pain", "RegionWarp" };
		Powerup.PowerupType[] types = { Powerup.PowerupType.PT_Coin, Powerup.PowerupType.PT_Boost, Powerup.PowerupType.PT_Jump,
			Powerup.PowerupType.PT_Shield, Powerup.PowerupType.PT_Pain, Powerup.PowerupType.PT_RegionWarp };
		lib.mSpawnables = new SpawnableRef[pickups.Length + 2];
		lib.mSpawnables[0] = Spawnable("Cube", false);
		lib.mSpawnables[1] = Spawnable("UnitSphere", false);
		for (int i = 0; i < pickups.Length; i++)
		{
			lib.mSpawnables[i + 2] = Spawnable(pickups[i], true);
			Powerup pu = lib.mSpawnables[i + 2].prefab.AddComponent<Powerup>();
			pu.type = types[i];
			pu.touchClip = Clip(pickups[i]);
		}
		string[] mats = { "Default", "White", "Black", "Red", "Blue" };
		lib.mMaterials = new MaterialRefSerialized[mats.Length];
		for (int i = 0; i < mats.Length; i++)
			lib.mMaterials[i] = new MaterialRefSerialized { id = mats[i], material = Mat(mats[i]) };
		lib.mAudioClips = new AudioRef[] { new AudioRef { id = "Blank", audioClip = Clip("Blank") } };
		lib.mMusicClips = new AudioRef[] { new AudioRef { id = "Music", audioClip = Clip("Music") } };
		return lib;
	}

	SpawnableRef Spawnable(string id, bool trigger)
	{
		GameObject go = Child(Prefabs, id);
		go.AddComponent<MeshRenderer>().sharedMaterial = Mat(id);
		go.AddComponent<MeshFilter>();
		go.AddComponent<BoxCollider>().isTrigger = trigger;
		return new SpawnableRef { id = id, prefab = go };
	}

	public static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		return go;
	}

	public static T Child<T>(GameObject parent, string name) where T : Component
	{
		return Child(parent, name).AddComponent<T>();
	}

	public static AudioClip Clip(string name)
	{
		AudioClip clip = new AudioClip();
		clip.name = name;
		return clip;
	}

	public static Material Mat(string name)
	{
		Material m = new Material(Shader.Find("Diffuse"));
		m.name = name;
		return m;
	}

	/// <summary>
	/// Fills each empty inspector field of c (public, or [SerializeField], declared in the game's
	/// classes) that a prefab would wire: a GameObject or Component field gets a child named after
	/// the field, a sound a blank clip, a material or texture a blank one. Arrays are left to the
	/// caller.
	/// </summary>
	public static void AutoWire(Component c)
	{
		for (Type t = c.GetType(); t != null && t.Assembly == typeof(GameState).Assembly; t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
			{
				if (f.IsNotSerialized || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null))
					continue;
				UnityEngine.Object current = f.GetValue(c) as UnityEngine.Object;
				if (current != null)
					continue;
				Type ft = f.FieldType;
				object value = null;
				if (ft == typeof(GameObject))
					value = Child(c.gameObject, f.Name);
				else if (ft == typeof(Transform))
					value = Child(c.gameObject, f.Name).transform;
				else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract)
					value = Child(c.gameObject, f.Name).AddComponent(ft);
				else if (ft == typeof(AudioClip))
					value = Clip(f.Name);
				else if (ft == typeof(Material))
					value = Mat(f.Name);
				else if (ft == typeof(Texture) || ft == typeof(Texture2D))
					value = new Texture2D(2, 2);
				if (value != null)
					f.SetValue(c, value);
			}
		}
	}
}
