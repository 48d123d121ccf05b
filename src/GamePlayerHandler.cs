/*
 * Loads the saved player state, or builds a fresh default one on first run. When the state file is
 * missing, a new GamePlayer runs its default-state script and an install is tracked through
 * analytics. Otherwise the file's bytes are turned back into a JSON dictionary through several
 * decoding stages, and a new GamePlayer is filled from it. GetFilesToLoad separately names the
 * player type under the key "player".
 */
using System;
using System.Collections.Generic;
using System.IO;
using EvbeDor;
using JsonFx.Json;
using UnityEngine;
using UnityExtensions;
using Ionic.Zlib;

public class GamePlayerHandler : IGameState
{
    public Player GetPlayer()
    {
        String fileDirectoryPath = LocalPath.GameStatePath;
        String fullFilePath = fileDirectoryPath + EvbeDorUtilities.GameStateFileName();

        // Missing file is treated as a first launch, so the install is tracked only on this
        // branch.
        if (!EvbeDorUtilities.CheckForExists(fileDirectoryPath, EvbeDorUtilities.GameStateFileName()))
        {
            GamePlayer playerLaterGetDefaultState = new GamePlayer();
            playerLaterGetDefaultState.RunDefaultStateScript();
            AnalyticsManager.trackInstall();

            return playerLaterGetDefaultState;
        }
        else
        {
            try
            {
                // The stages run in a fixed order, each feeding the next: UTF-8 text, Decrypt,
                // Base64 to bytes, gzip to a JSON string.
                byte[] encodedGameStateBytes = File.ReadAllBytes(fullFilePath);

                if (encodedGameStateBytes != null && encodedGameStateBytes.Length > 0)
                {
                    string data = System.Text.Encoding.UTF8.GetString(encodedGameStateBytes);
                    string gameStateInBase64EncodedString = data.Decrypt();

                    byte[] zippedGameStateBytes = EvbeDorUtilities.DecodeBase64String(gameStateInBase64EncodedString);
                    string gameStateInJSONFormat = GZipStream.UncompressString(zippedGameStateBytes);

					Dictionary<string, object> dictionaryOfGameState = JsonReader.Deserialize<Dictionary
                        <string, object>>(gameStateInJSONFormat);

                    GamePlayer player = new GamePlayer();
                    player.FromDict(new DictionaryExtended(dictionaryOfGameState));

                    return player;
                }
            }
            catch (ZlibException)
            {
				throw new System.SystemException("Invalid Data compression");
            }
        }

        // Reached when the file exists but holds zero bytes, so callers must handle a null player.
        return null;
    }

    public Dictionary<string, string> GetFilesToLoad()
    {
        Dictionary<string, string> filesToLoad = new Dictionary<string, string>();
        // Maps the key "player" to the type name "GamePlayer".
        filesToLoad.Add("player", typeof(GamePlayer).Name);

        return filesToLoad;
    }
}
