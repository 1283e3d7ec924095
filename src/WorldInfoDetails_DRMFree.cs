// Precache data the DRM-free platform keeps in WorldInfo.platformDetails (none so far).
public class WorldInfoDetails_DRMFree {
}
