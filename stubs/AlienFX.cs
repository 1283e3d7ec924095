// Stand-in for AlienFXManagedWrapper (Dell Alienware LightFX SDK wrapper): the controller works but reports no devices.
namespace AlienFXManagedWrapper
{
    public enum LFX_Result { LFX_Success }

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
        public LFX_Result LFX_Initialize() => LFX_Result.LFX_Success;
        public LFX_Result LFX_GetNumDevices(ref uint numDevices) { numDevices = 0; return LFX_Result.LFX_Success; }
        public LFX_Result LFX_Reset() => LFX_Result.LFX_Success;
        public LFX_Result LFX_Update() => LFX_Result.LFX_Success;
        /// <summary>
        /// Position and color are ignored here and success is always returned, whereas the real SDK
        /// call sets the color of the lights at that position.
        /// </summary>
        public LFX_Result LFX_Light(LFX_Position position, uint color) => LFX_Result.LFX_Success;
        public LFX_Result LFX_Release() => LFX_Result.LFX_Success;
    }
}
