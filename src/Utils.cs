/*
 * Converts a byte array to Color32 values, taking each run of four bytes as r, g, b, a; eight
 * bytes give two colors.
 */
using UnityEngine;
using Steamworks;

public static class Utils
{
    public static Color32[] ByteArrayToColorArray(byte[] bytes)
    {
        Color32[] colors = new Color32[bytes.Length / 4];
        for (int i = 0; i < bytes.Length; i += 4)
        {
            Color32 c = new Color32(bytes[i], bytes[i+1], bytes[i+2], bytes[i+3]);
            colors[i / 4] = c;
        }
        return colors;
    }
}
