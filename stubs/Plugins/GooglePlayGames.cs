// Plain stand-in for the Google Play Games plug-in, not the plug-in itself: Activate records that the platform is
// active (Instance) and, with DebugLogEnabled, logs it; no Play Games service is reached.
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static bool DebugLogEnabled { get; set; }

        /// <summary>The active platform; null until Activate.</summary>
        public static PlayGamesPlatform Instance { get; private set; }

        public static PlayGamesPlatform Activate()
        {
            if (Instance == null)
            {
                Instance = new PlayGamesPlatform();
            }
            if (DebugLogEnabled)
            {
                Debug.Log("[PlayGames] Activate: platform active");
            }
            return Instance;
        }
    }
}
