/*
 * Exposes the private static path field through a read-only static Path property.
 */
using UnityEngine;
using System.IO;

namespace SteamworksTest
{
    public class User : MonoBehaviour
    {
        private static string path;
        public static string Path
        {
            get { return path; }
        }
    }
}
