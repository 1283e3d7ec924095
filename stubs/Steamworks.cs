// Stand-in for Steamworks.NET: only the namespace, so `using Steamworks;` compiles.
namespace Steamworks
{
    internal static class SteamworksPlaceholder { }
}
