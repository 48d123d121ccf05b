using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh player for each test: no objects, an empty data folder.</summary>
static class World
{
    public static void Reset()
    {
        EngineLoop.Reset();
        Application.DataFolder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) EngineLoop.Step();
    }

    /// <summary>Boots the game as host/ does.</summary>
    public static GameLoader Boot()
    {
        Reset();
        return new GameObject("GameLoader").AddComponent<GameLoader>();
    }
}
