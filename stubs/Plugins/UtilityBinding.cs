// Plain stand-in for the native utility plug-in (UtilityBinding), not the plug-in itself: the bundle version is this
// client's, fixed here as a Unity build setting would be; the session token is the hex SHA-256 of the player key.
using System;
using System.Security.Cryptography;
using System.Text;

public static class UtilityBinding
{
    /// <summary>The client's bundle version (Unity's PlayerSettings.bundleVersion; there is no Unity build here).</summary>
    private const string BundleVersion = "1.0.0";

    public static string getBundleVersion() => BundleVersion;

    public static string getSessionToken(string playerKey)
    {
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(playerKey))).ToLowerInvariant();
    }
}
