using System;
using System.IO;
using UnityEngine;

namespace EvbeDor
{
    public static class EvbeDorUtilities
    {
        private static readonly DateTime s_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static string EncodeBytesToBase64(byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }

        public static byte[] DecodeBase64String(string base64)
        {
            return Convert.FromBase64String(base64);
        }

        /// <summary>Seconds since the Unix epoch.</summary>
        public static long CurrentTimeStamp()
        {
            return (long)GetCurrentTime();
        }

        /// <summary>Seconds since the Unix epoch, with their fraction.</summary>
        public static double GetCurrentTime()
        {
            return (DateTime.UtcNow - s_epoch).TotalSeconds;
        }

        public static DateTime ConvertFromUnixTimestamp(long timestamp)
        {
            return s_epoch.AddSeconds(timestamp);
        }

        public static bool CheckForExists(string directoryPath, string fileName)
        {
            return File.Exists(Path.Combine(directoryPath, fileName));
        }

        public static string GameStateFileName()
        {
            return "player.dat";
        }

        /// <summary>The key of the logged-in player, kept since the last login; empty before one.</summary>
        public static string getPlayerKey()
        {
            return PlayerPrefs.GetString(EvbeDorConstants.PlayerKeyPref, string.Empty);
        }

        public static string CurrentDevicePlatform()
        {
            return SystemInfo.operatingSystem;
        }
    }

    /// <summary>The folders of the player's files; each ends with a separator, as callers append file names.</summary>
    public static class LocalPath
    {
        public static string DataPath
        {
            get { return Application.persistentDataPath + "/data/"; }
        }

        public static string GameStatePath
        {
            get { return Application.persistentDataPath + "/state/"; }
        }

        public static string DLCPath
        {
            get { return Application.persistentDataPath + "/dlc/"; }
        }

        public static string TempPath
        {
            get { return Application.temporaryCachePath + "/"; }
        }
    }

    public static class EvbeDorConstants
    {
        public static string VersionInfoFileName = "version.dat";
        public static string PlayerKeyPref = "PLAYER_KEY";
    }
}
