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

	public static void Build()
	{
		new SceneBuilder().BuildScene();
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
		Game.mPlayerStartPoint.rotation = Quaternion.Euler(0, 90, 0);	// the ship flies along +x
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
		// Solar power levels, empty to full: an empty meter stops the ship (the sunset end).
		float[] speedScales = { 0f, 0.55f, 0.7f, 0.85f, 1f };
		player.mPowerMeterLevels = new Player.PowerMeterLevel[speedScales.Length];
		for (int i = 0; i < speedScales.Length; i++)
			player.mPowerMeterLevels[i] = new Player.PowerMeterLevel { mMeterScale = i / 4f, mSpeedScale = speedScales[i] };
		// Left/right pairs; the ground blur needs a renderer, the decal projectors a material.
		player.wingTipFX_Default = new GameObject[] { Child(p, "wingTipFX_L"), Child(p, "wingTipFX_R") };
		player.wingTipFX_Water = new GameObject[] { Child(p, "wingTipFX_Water_L"), Child(p, "wingTipFX_Water_R") };
		player.mBoosterTrailPlanes = new MeshRenderer[] { Child<MeshRenderer>(p, "boosterTrail_L"), Child<MeshRenderer>(p, "boosterTrail_R") };
		player.mBoosterJets = new MeshRenderer[] { Child<MeshRenderer>(p, "boosterJet_L"), Child<MeshRenderer>(p, "boosterJet_R") };
		player.mGroundBlurPrefab = Child(Prefabs, "GroundBlur");
		player.mGroundBlurPrefab.AddComponent<MeshRenderer>().material = Mat("GroundBlur");
		player.leftProjector = Child<Projector>(p, "leftProjector");
		player.leftProjector.material = Mat("leftDecal");
		player.rightProjector = Child<Projector>(p, "rightProjector");
		player.rightProjector.material = Mat("rightDecal");
		// Tuning an artist would set: units a second, points a unit.
		player.accel = 100f;
		player.absoluteMaxSpeed = 600f;
		player.mPointsPerDistance = 0.1f;
		player.mPowerupBoostTime = 3f;
		player.mPowerupBoostMaxSpeedScale = 1.5f;
		player.mPowerupBoostAccelScale = 3f;
		Physics.gravity = new Vector3(0, -50, 0);	// the project's setting: a jump pickup (impulse 100) lasts 4 s
		player.mWarpPortalPrefab = Child(Prefabs, "WarpPortal");
		player.mWarpPortalPrefab.AddComponent<BoxCollider>().isTrigger = true;
		p.layer = 11;
		foreach (string f in new string[] { "SkyMessageTemplate", "SkyMessageTemplate_Intro" })
		{
			GameObject sky = Child(Prefabs, f);
			sky.AddComponent<TextMesh>();
			sky.AddComponent<MeshRenderer>().sharedMaterial = Mat(f);
			typeof(Player).GetField(f).SetValue(player, sky);
		}
		AutoWire(player);
		player.StoryMsgs.BuiltInMessages = new string[] { "story_1", "story_2", "story_3" };
		Game.mPlayerPrefab = player;

		WorldSpawnManager spawner = Child<WorldSpawnManager>(Prefabs, "SpawnManager");
		spawner.mFootprintDebugPrefab = Child(spawner.gameObject, "FootprintDebug");
		// A cloud: a blank box from the ground to y 40 that the ship flies into.
		spawner.mCloudPrefab = Child(Prefabs, "Cloud");
		spawner.mCloudPrefab.layer = GameState.LAYER_CLOUDS;
		spawner.mCloudPrefab.AddComponent<MeshRenderer>().sharedMaterial = Mat("Cloud");
		BoxCollider cloudBox = spawner.mCloudPrefab.AddComponent<BoxCollider>();
		cloudBox.isTrigger = true;
		cloudBox.center = new Vector3(0, 20, 0);
		cloudBox.size = new Vector3(120, 40, 120);
		spawner.mPowerupPrefabs = new PowerupPrefabInfo[] { PickupUnlock("Boost", ItemID.Pickup_SpeedBoost), PickupUnlock("Jump", ItemID.Pickup_Jump),
			PickupUnlock("Shield", ItemID.Pickup_Shield), PickupUnlock("RegionWarp", ItemID.Pickup_RegionWarp) };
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
		Child<Camera>(Child(Game.objectPreviewPrefab, "CameraRoot"), "EditorPreviewCamera");
		// The editor's ground: its top face at y 0 covers the 960x960 pattern grid from the origin.
		Game.groundPrefab = Child(Prefabs, "Ground");
		Game.groundPrefab.layer = GameState.LAYER_GROUND;
		Game.groundPrefab.AddComponent<MeshRenderer>();
		Game.groundPrefab.AddComponent<MeshFilter>();
		BoxCollider groundBox = Game.groundPrefab.AddComponent<BoxCollider>();
		groundBox.center = new Vector3(480, -0.5f, 480);
		groundBox.size = new Vector3(1000, 1, 1000);
		Game.mGroundObject = Child(Root, "Ground");
		Game.spawnErrorPrefab = Child(Prefabs, "SpawnError");
		Child<MeshRenderer>(Game.spawnErrorPrefab, "box");
		Game.spawnErrorPrefab.AddComponent<BoxCollider>().size = new Vector3(15, 15, 15);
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
		{
			// Each with a blank main texture, the editor's picker icon.
			lib.mMaterials[i] = new MaterialRefSerialized { id = mats[i], material = Mat(mats[i]), mainTextureID = "_MainTex" };
			lib.mMaterials[i].material.mainTexture = new Texture2D(2, 2);
		}
		lib.mAudioClips = new AudioRef[] { new AudioRef { id = "Blank", audioClip = Clip("Blank") } };
		lib.mMusicClips = new AudioRef[] { new AudioRef { id = "Music", audioClip = Clip("Music") } };
		return lib;
	}

	PowerupPrefabInfo PickupUnlock(string id, ItemID unlock)
	{
		return new PowerupPrefabInfo { Prefab = Game.mAssetLibrary.FindGameObject(id), mRequiredItemUnlock = unlock };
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

	// What a field of type t holds for the object go: go itself, its Transform, or a new component of type t.
	static object Part(GameObject go, Type t)
	{
		return t == typeof(GameObject) ? go : t == typeof(Transform) ? go.transform : go.AddComponent(t);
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
				if (ft == typeof(GameObject) || (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract))
					value = Part(Child(c.gameObject, f.Name), ft);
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
