using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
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

        /// <summary>The signature of a message body with the session's salt, shared with the server: hex SHA-256 of body and salt.</summary>
        public static string calculateServerChecksum(byte[] postData, string security_salt)
        {
            byte[] salted = new byte[postData.Length + Encoding.UTF8.GetByteCount(security_salt)];
            postData.CopyTo(salted, 0);
            Encoding.UTF8.GetBytes(security_salt).CopyTo(salted, postData.Length);
            return Convert.ToHexString(SHA256.HashData(salted)).ToLowerInvariant();
        }

        public static bool IsNetworkNotAvailable()
        {
            return !NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>The asset quality the downloads are for ("sd" or "hd"), as last chosen.</summary>
        public static string DeviceTypeKey { get; private set; } = "sd";

        /// <summary>Takes the asset quality again from the player's choice.</summary>
        public static void ResetDeviceTypeKey()
        {
            DeviceTypeKey = PlayerPrefs.GetString("ass-t", "sd");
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

    public enum ServerType { GalnovoLive, GameServer, EvbeDor }

    public enum RequestType { GET, POST }

    public static class EvbeDorConstants
    {
        public static string VersionInfoFileName = "version.dat";
        public static string PlayerKeyPref = "PLAYER_KEY";
        public static string GameServerClientId = "game-client";

        /// <summary>The base address of the game's servers: a setting (GAME_SERVER_URL), pointed at this machine.</summary>
        public static string ServerUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://127.0.0.1:8642/";
    }

    /// <summary>The RC4 stream cipher of the server's payloads, keyed with the session token.</summary>
    public class RC4
    {
        private readonly byte[] m_key;

        public RC4(string key)
        {
            m_key = Encoding.UTF8.GetBytes(key);
        }

        /// <summary>Deciphers (or, the cipher being symmetric, enciphers) the data.</summary>
        public byte[] Decrypt(byte[] data)
        {
            byte[] s = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                s[i] = (byte)i;
            }
            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + s[i] + m_key[i % m_key.Length]) & 255;
                byte swap = s[i]; s[i] = s[j]; s[j] = swap;
            }
            byte[] result = new byte[data.Length];
            for (int n = 0, i = 0, j = 0; n < data.Length; n++)
            {
                i = (i + 1) & 255;
                j = (j + s[i]) & 255;
                byte swap = s[i]; s[i] = s[j]; s[j] = swap;
                result[n] = (byte)(data[n] ^ s[(s[i] + s[j]) & 255]);
            }
            return result;
        }
    }
}
