using System.IO;
using System.Text;
using EvbeDor;
using Ionic.Zlib;
using JsonFx.Json;
using UnityExtensions;

/// <summary>
/// Holds the player: loads it through the game state loader, and saves it as the exact reverse of that load
/// (JSON of ToDict, gzipped, Base64, encrypted, as UTF-8 text).
/// </summary>
public class GameStateManager
{
    private readonly IGameState m_loader;

    public GameStateManager(IGameState loader)
    {
        m_loader = loader;
    }

    public Player GamePlayer { get; private set; }

    /// <summary>While false the player is not written (a tutorial step that must be replayed if the game stops).</summary>
    public bool SavingEnabled = true;

    public void Load()
    {
        GamePlayer = m_loader.GetPlayer();
    }

    public void Save()
    {
        if (!SavingEnabled || GamePlayer == null)
        {
            return;
        }
        string json = JsonWriter.Serialize(GamePlayer.ToDict());
        string encoded = EvbeDorUtilities.EncodeBytesToBase64(GZipStream.CompressString(json));
        Directory.CreateDirectory(LocalPath.GameStatePath);
        File.WriteAllBytes(LocalPath.GameStatePath + EvbeDorUtilities.GameStateFileName(), Encoding.UTF8.GetBytes(encoded.Encrypt()));
        GamePlayer gamePlayer = GamePlayer as GamePlayer;
        if (gamePlayer != null)
        {
            gamePlayer.IsDirty = false;
        }
    }

    /// <summary>Saves the player if it changed since the last save.</summary>
    public void SaveIfDirty()
    {
        GamePlayer gamePlayer = GamePlayer as GamePlayer;
        if (gamePlayer != null && gamePlayer.IsDirty)
        {
            Save();
        }
    }
}
