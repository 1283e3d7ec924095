// Stand-in for AlienFXManagedWrapper (Dell Alienware LightFX SDK wrapper): the controller works but reports no devices.
using System.Collections.Generic;

namespace AlienFXManagedWrapper
{
    public enum LFX_Result { LFX_Success, LFX_Failure, LFX_Error_NoInit, LFX_Error_NoDevs }

    public enum LFX_Position { LFX_Position_AllLights, LFX_Position_AllFX }

    public struct LFX_ColorStruct
    {
        public byte red, green, blue, brightness;
    }

    public interface ILightFXController
    {
        LFX_Result LFX_Initialize();
        LFX_Result LFX_GetNumDevices(ref uint numDevices);
        LFX_Result LFX_Reset();
        LFX_Result LFX_Update();
        LFX_Result LFX_Light(LFX_Position position, uint color);
        LFX_Result LFX_Release();
    }

    public class LightFXController : ILightFXController
    {
        // Colour set per position since the last reset (0xBBRRGGBB).
        public readonly Dictionary<LFX_Position, uint> Lights = new Dictionary<LFX_Position, uint>();

        public LFX_Result LFX_Initialize() => LFX_Result.LFX_Success;
        public LFX_Result LFX_GetNumDevices(ref uint numDevices) { numDevices = 0; return LFX_Result.LFX_Success; }
        public LFX_Result LFX_Reset() { Lights.Clear(); return LFX_Result.LFX_Success; }
        public LFX_Result LFX_Update() => LFX_Result.LFX_Success;
        public LFX_Result LFX_Light(LFX_Position position, uint color) { Lights[position] = color; return LFX_Result.LFX_Success; }
        public LFX_Result LFX_Release() { Lights.Clear(); return LFX_Result.LFX_Success; }
    }
}
