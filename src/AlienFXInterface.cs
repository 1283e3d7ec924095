using UnityEngine;
using AlienFXManagedWrapper;

public class AlienFXInterface : MonoBehaviour
{
	static bool initialized = false; // a flag tells us if AlienFX lights are enabled or not

	ILightFXController lightFX; // AlienFX controller
	class EventInstance
	{
		public float holdTime;
		public float blendOutTime;
		public float timeLeft;
		public LFX_ColorStruct color;
		public LFX_Position position;
		public int initialBrightness;
	};
	static LFX_ColorStruct colorClear;
	static LFX_ColorStruct colorRed = new LFX_ColorStruct { red = 255, brightness = 255 };
	static LFX_ColorStruct colorGreen = new LFX_ColorStruct { green = 255, brightness = 255 };
	static LFX_ColorStruct colorYellow = new LFX_ColorStruct { red = 255, green = 255, brightness = 255 };
	static LFX_ColorStruct colorViolet = new LFX_ColorStruct { red = 176, green = 114, blue = 224, brightness = 255 };
	static LFX_ColorStruct colorTriBlue = new LFX_ColorStruct { red = 147, green = 224, blue = 233, brightness = 255 };

	static AlienFXInterface instance;
	EventInstance activeEventInstance;


	public enum GameEventType
	{
		Crashed,
		Bump_Left,
		Bump_Right,
		Boost,
		JumpPowerup,
		TriPowerup,
		ShieldPowerup,
	};


	// ⋮ ⋮ ⋮ ⋮ Public Functions ⋮ ⋮ ⋮ ⋮  //

	// Initialize AlienFX interface
	public static void Init()
	{
		InitLightFX();
	}

	// MonoBehavior stuff
	void Update()
	{
		UpdateActiveInstance();
	}

	// ⋮ ⋮ ⋮ ⋮ Private/Protected Functions ⋮ ⋮ ⋮ ⋮  //

	// Initialize AlienFX device
	static void InitLightFX()
	{
		LightFXController lightFX = new LightFXController();
		LFX_Result result = lightFX.LFX_Initialize();

		if (result != LFX_Result.LFX_Success) // check for errors
		{
			UnityEngine.Debug.Log("Error initializing AlienFX: " + result);
		}
		else
		{
			// see if we found any lights
			// if not, its likely that the AlienFX drivers aren't installed
			uint count = 0;
			lightFX.LFX_GetNumDevices(ref count);
			if (count > 0)
			{
				UnityEngine.Debug.Log("AlienFX initialized successfully. Devices: " + count);
				initialized = true;
				lightFX.LFX_Reset();
				lightFX.LFX_Update();
				// The component and controller exist only when devices were found, so every static
				// entry point must check initialized before touching instance.
				instance = GameState.Instance().gameObject.AddComponent<AlienFXInterface>();
				instance.lightFX = lightFX;
			}
			else
			{
				lightFX.LFX_Release();
			}
		}
	}

	// Add an event to our event queue
	static void AddEventInstance(EventInstance eventInst)
	{
		// Only one event is shown at a time; a new event replaces the current one, and the reset
		// clears lights the old event set, which may sit at a different position.
		if (instance.activeEventInstance != null) // if we already have an event going, reset the lights
			instance.lightFX.LFX_Reset();

		// Event lasts hold plus fade, e.g. a crash stays lit 2 s then fades over 2 s, so timeLeft
		// starts at 4.
		eventInst.timeLeft = eventInst.holdTime + eventInst.blendOutTime;
		// Keep the starting brightness, since UpdateActiveInstance overwrites color.brightness
		// every frame and the fade must scale from the original value.
		eventInst.initialBrightness = eventInst.color.brightness;
		instance.activeEventInstance = eventInst;
	}

	public void UpdateActiveInstance()
	{
		EventInstance activeEvent = activeEventInstance;

		if (activeEvent == null)
			return;

		// update the active event instance
		activeEvent.timeLeft = Mathf.Max(0, activeEvent.timeLeft - Time.deltaTime);

		float brightness = 0;
		// Full brightness while timeLeft is still above the fade window, then a linear ramp: a
		// bump (0.5 s hold, 1 s fade) at 0.5 s left gives 0.5 × 255 = 127. A zero fade time stays
		// at 0 instead of dividing by zero.
		if (activeEvent.timeLeft > activeEvent.blendOutTime)
			brightness = 1.0f; // this instance should be "on"
		else if (activeEvent.blendOutTime > 0)
			brightness = activeEvent.timeLeft / activeEvent.blendOutTime; // this instance should be blending out

		activeEventInstance.color.brightness = ((byte)(brightness * activeEvent.initialBrightness));

		// destroy event instance if it's dead
		if (activeEvent.timeLeft <= 0)
		{
			// Reset on expiry so the lights go back to their default state.
			lightFX.LFX_Reset();
			activeEventInstance = null;
		}
		else
		{
			// set lights according to instance values
			lightFX.LFX_Light(activeEvent.position, LightStructToUint(activeEvent.color));
		}

		// update
		lightFX.LFX_Update();
	}


	// ⋮ ⋮ ⋮ ⋮ Game state functions ⋮ ⋮ ⋮ ⋮  //

	// Game event notification
	public static void NotifyGameEvent(GameEventType eventType)
	{
		if (!initialized)
			return;

		switch (eventType)
		{
		case GameEventType.Crashed:
			AddEventInstance(new EventInstance { color = colorRed, holdTime = 2, position = LFX_Position.LFX_Position_AllFX, blendOutTime = 2 });
			break;
		case GameEventType.Bump_Left:
			AddEventInstance(new EventInstance { color = colorRed, holdTime = 0.5f, position = LFX_Position.LFX_Position_AllFX, blendOutTime = 1 });
			break;
		case GameEventType.Bump_Right:
			AddEventInstance(new EventInstance { color = colorRed, holdTime = 0.5f, position = LFX_Position.LFX_Position_AllFX, blendOutTime = 1 });
			break;
		case GameEventType.Boost:
			AddEventInstance(new EventInstance { color = colorYellow, holdTime = 1, position = LFX_Position.LFX_Position_AllLights, blendOutTime = 2f });
			break;
		case GameEventType.JumpPowerup:
			AddEventInstance(new EventInstance { color = colorGreen, holdTime = 1, position = LFX_Position.LFX_Position_AllLights, blendOutTime = 2f });
			break;
		case GameEventType.TriPowerup:
			// No holdTime is set, so it is 0 and the light starts fading at once over 1 s.
			AddEventInstance(new EventInstance { color = colorTriBlue, position = LFX_Position.LFX_Position_AllLights, blendOutTime = 1f });
			break;
		case GameEventType.ShieldPowerup:
			AddEventInstance(new EventInstance { color = colorViolet, holdTime = 1, position = LFX_Position.LFX_Position_AllLights, blendOutTime = 2f });
			break;
		}
	}


	// ⋮ ⋮ ⋮ ⋮ Utilities ⋮ ⋮ ⋮ ⋮  //

	// Converts LFX_ColorStruct to uint
	static uint LightStructToUint(LFX_ColorStruct input)
	{
		// Packs into 0xBBRRGGBB with brightness in the top byte, e.g. full red gives 0xFFFF0000.
		return (uint)input.brightness << 24 | (uint)input.red << 16 | (uint)input.green << 8 | (uint)input.blue;
	}
	
	
	// ⋮ ⋮ ⋮ ⋮ Shutdown ⋮ ⋮ ⋮ ⋮  //

	// Call Shutdown to reset lights, etc
	public static void Shutdown()
	{
		if (initialized)
		{
			instance.lightFX.LFX_Reset();
			instance.lightFX.LFX_Release();
		}
	}

}
